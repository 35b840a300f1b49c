/*
 * Replaces the text of a care plan, goal note, visit instruction or OB note. Where the view model
 * offers templates, the Templates button lists those of the instruction's kind; choosing one runs
 * the view model's TemplateSelectionCommand, which fills the new text from the template dialog.
 */
using System.Windows;
using System.Windows.Controls;
using NORVOTRO.Base;
using NORVOTRO.Model.Repository;
using NORVOTRO.Util;
using NORVOTRO.ViewModel;

namespace NORVOTRO.View
{
    /// <summary>
    /// Interaction logic for ReplaceInstructionView.xaml
    /// </summary>
    public partial class ReplaceInstructionView : BaseDialogView
    {
        public ReplaceInstructionView()
        {
            InitializeComponent();
        }

        private void BaseDialogView_Loaded(object sender, RoutedEventArgs e)
        {
            var vm = (ReplaceInstructionViewModel)DataContext;
            if (!vm.ShowTemplate)
                return;
            var kind = vm.CellName == "Goal" ? "GOAL" : vm.CellName == "CarePlan" ? "CARE" : "VISIT";
            foreach (var template in ProblemRepos.GetTemplates(kind))
                TemplatesContext.Items.Add(new MenuItem { Header = template.Piece("^", 2), Command = vm.TemplateSelectionCommand, CommandParameter = template });
        }

        private void BtnTemplates_Click(object sender, RoutedEventArgs e)
        {
            TemplatesContext.PlacementTarget = BtnTemplates;
            TemplatesContext.IsOpen = true;
        }
    }
}
