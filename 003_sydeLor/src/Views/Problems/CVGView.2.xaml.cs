/*
 * Code-behind for a dialog bound to CVGViewModel. After the window is first rendered, the GN, CP
 * or VI textbox named by SelectedColumn gets focus with the caret at the end. Leaving each textbox
 * calls the matching save method on the view model. Each education checkbox click copies the list
 * box's selection into SelectedEdSubtopics and shows cbGrid only when that selection is not empty.
 * The duration box accepts digits only.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using sydeLor.ViewModel.Problems;
using System.Linq;

namespace sydeLor.Views.Problems
{
    /// <summary>
    /// Interaction logic for CVGView.xaml
    /// </summary>
    public partial class CVGView : BaseDialogView
    {
        private CVGViewModel _vm;
        public CVGView()
        {
            InitializeComponent();
            // Read again in ContentRendered, so _vm follows the DataContext in effect once the
            // window is shown.
            _vm = (CVGViewModel)DataContext;
        }

        private void BaseDialogView_ContentRendered(object sender, EventArgs e)
        {
            _vm = (CVGViewModel)DataContext;
            // Any other value, null included, leaves focus where WPF puts it by default.
            switch (_vm.SelectedColumn)
            {
                case "GN":
                    txtGN.Focus();
                    txtGN.CaretIndex = txtGN.Text.Length;
                    break;
                case "CP":
                    txtCP.Focus();
                    txtCP.CaretIndex = txtCP.Text.Length;
                    break;
                case "VI":
                    txtVI.Focus();
                    txtVI.CaretIndex = txtVI.Text.Length;
                    break;
            }
        }
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            // Visibility depends on the list box's whole current selection, not on the clicked
            // checkbox's own state.
            System.Collections.IList items = lbEducation.SelectedItems;
            if (items.Count == 0)
            {
                cbGrid.Visibility = Visibility.Collapsed;
            }
            else
            {
                cbGrid.Visibility = Visibility.Visible;
            }
            // Swaps in a fresh list on every click; each selected item must be an EducationRecord
            // or Cast throws.
            _vm.SelectedEdSubtopics = (from _tx 
                                      in lbEducation.SelectedItems.Cast<sydeLor.Model.Problems.EducationRecord>() 
                                      select _tx).ToList();
        }
        private void VIText_LostFocus(object sender, RoutedEventArgs e)
        {
            _vm.SaveVI();
        }
        private void GNText_LostFocus(object sender, RoutedEventArgs e)
        {
            _vm.SaveGN();
        }
        private void CPText_LostFocus(object sender, RoutedEventArgs e)
        {
            _vm.SaveCP();
        }
        //Restricts input in textboxes, eg.digitsOnly
        private void EducationDuration_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {

            // Matches any non-digit run, so input "7" passes while "a" or "-" sets Handled and is
            // dropped.
            Regex regex = new Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }
    }
}
