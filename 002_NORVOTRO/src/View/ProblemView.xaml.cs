/*
 * The dialog that adds or edits a problem over its ProblemViewModel. Two things cannot be bound:
 * which care-planning grid the user works in (the view model's SelectedGridColumn, read by its
 * delete command) is taken from the grid that gets the focus, and an education topic's check box
 * is handed to the view model by its mnemonic.
 */
using System.Windows;
using System.Windows.Controls;
using NORVOTRO.Base;
using NORVOTRO.ViewModel;

namespace NORVOTRO.View
{
    /// <summary>
    /// Interaction logic for ProblemView.xaml
    /// </summary>
    public partial class ProblemView : BaseDialogView
    {
        public ProblemView()
        {
            InitializeComponent();
        }

        private void CvgGrid_GotFocus(object sender, RoutedEventArgs e)
        {
            if (DataContext is ProblemViewModel pvm)
                pvm.SelectedGridColumn = (string)((FrameworkElement)sender).Tag;
        }

        private void EducationCheckBox_Click(object sender, RoutedEventArgs e)
        {
            var cb = (CheckBox)sender;
            ((ProblemViewModel)DataContext).UpdateEducationsByMnemonic(cb.Content.ToString().ToUpper(), cb.IsChecked == true);
        }
    }
}
