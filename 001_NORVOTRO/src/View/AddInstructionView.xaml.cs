/*
 * Code-behind for a dialog that offers template entries for the cell being edited. When the window
 * loads, it reads CellName from its AddInstructionViewModel. It then fills the InstContext menu
 * with the matching templates, each bound to the view model's TemplateSelectionCommand. A button
 * click opens that menu over the window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using NORVOTRO.Base;

using NORVOTRO.Interface.View;
using NORVOTRO.Interface.ViewModel;
using NORVOTRO.ViewModel;
using System.Windows.Documents;
using System.Windows.Media.Imaging;
using NORVOTRO.Model.Repository;
using NORVOTRO.Model;
using NORVOTRO.Util;

namespace NORVOTRO.View
{
    /// <summary>
    /// Interaction logic for AddInstructionView.xaml
    /// </summary>
    public partial class AddInstructionView : BaseDialogView
    {
        public AddInstructionView()
        {
            InitializeComponent();
            // Runs after InitializeComponent because TxtInstruction only exists once the markup is
            // loaded.
            this.TxtInstruction.Focus();
        }

        private AddInstructionViewModel _vm;
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // DataContext must already hold an AddInstructionViewModel when the window loads, as
            // set through Context before showing. A CellName other than Goal, CarePlan or Visit
            // leaves the menu without items.
            _vm = (AddInstructionViewModel)DataContext;
            if (_vm.CellName == "Goal")
            {
                // Load Templates for GOALS
                List<string> ITEMS = ProblemRepos.GetTemplates("GOAL");
                LoadContextMenu(InstContext, ITEMS);
            }

            if (_vm.CellName == "CarePlan")
            {
                // Load Templates for CAREPLANS
                List<string> ITEMS = ProblemRepos.GetTemplates("CARE");
                LoadContextMenu(InstContext, ITEMS);
            }

            if (_vm.CellName == "Visit")
            {
                // Load Templates from Encounter
                List<string> ITEMS = ProblemRepos.GetTemplates("VISIT");
                LoadContextMenu(InstContext, ITEMS);
            }
        }

        /// <summary>
        /// Builds the menu as a Templates header, then one item per template, then a Cancel entry.
        /// The header and Cancel carry no command.
        /// </summary>
        private void LoadContextMenu(ContextMenu contextMenu, List<string> templates)
        {
            Brush menuBackground = this.Background;
            MenuItem instructionsItem = new MenuItem() { Header = "Templates", Background = menuBackground };
            contextMenu.Items.Add(instructionsItem);
            foreach (string rec in templates)
            {
                try
                {
                    // Populate context menu with "Templates" list
                    // Bind the commands to the AddInstructionViewModel
                    MenuItem item = new MenuItem()
                    {
                        DataContext = _vm,
                        CommandParameter = rec + "^" + contextMenu.Name.Substring(0, 2),
                        Header = rec.Piece("^", 2),
                        Icon = new System.Windows.Controls.Image() { Source = new BitmapImage(new Uri("pack://application:,,,/NORVOTRO;component/Images/List.ico")), Width = 15, Height = 25 },
                        Command = _vm.TemplateSelectionCommand
                    };
                    contextMenu.Items.Add(item);
                }
                catch (Exception ex)
                {
                    // A failing entry, such as one on a menu whose name is shorter than two
                    // characters, is reported and skipped while the remaining entries still load.
                    MessageBox.Show(ex.Message, "Load Context Menu error");
                }
            }
            {
                MenuItem cancelItem = new MenuItem() { Header = "Cancel", Background = menuBackground };
                contextMenu.Items.Add(cancelItem);
            }
        }
        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            // Anchors the menu to the window before opening it.
            InstContext.PlacementTarget = this;
            InstContext.IsOpen = true;
        }
    }
}
