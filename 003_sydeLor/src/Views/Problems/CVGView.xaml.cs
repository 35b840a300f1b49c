/*
 * Edits three text boxes (txtVI, txtGN, txtCP) and a multi-select education list against the
 * CVGViewModel in the DataContext. When content first renders, the box matching SelectedColumn
 * gets focus with the caret at its end. Each box saves through its own view-model method on losing
 * focus. Checking education items copies the list's selection into SelectedEdSubtopics and shows
 * the duration entry only while something is selected. That entry accepts digits only.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using sydeLor.ViewModel.Problems;
using sydeLor.Model.Problems;
using sydeLor.Service.ProblemSupport;
using sydeLor.BIL;
using FENLEVEL.VC.Common.VueCentric;
using System.Text.RegularExpressions;

namespace sydeLor.Views.Problems
{
    public partial class CVGView : BaseDialogView
    {
        CVGViewModel _vm;

        public CVGView()
        {
            this.InitializeComponent();
            // Read again once content renders, so the handlers use whatever DataContext is set by
            // then.
            _vm = (CVGViewModel)this.DataContext;
        }

        private void BaseDialogView_ContentRendered(object sender, EventArgs e)
        {
            //  There should never be a null viewmodel
            _vm = (CVGViewModel)this.DataContext;
            // Any other SelectedColumn value leaves focus wherever WPF placed it.
            switch (_vm.SelectedColumn)
            {
                case "GN":
                    //  When opened for GN, focus the textbox
                    txtGN.Focus();
                    txtGN.CaretIndex = txtGN.Text.Length;//  puts cursor at end
                    break;
                case "CP":
                    //  When opened for CP, focus the textbox
                    txtCP.Focus();
                    txtCP.CaretIndex = txtCP.Text.Length;//  puts cursor at end
                    break;
                case "VI":
                    //  When opened for VI, focus the textbox
                    txtVI.Focus();
                    txtVI.CaretIndex = txtVI.Text.Length;//  puts cursor at end
                    break;
            }
        }

        private void EducationDuration_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Input containing any non-digit is marked handled and dropped: typing "5" passes,
            // while "-" or "." is rejected.
            Regex _regex = new Regex("[^0-9]+");
            e.Handled = _regex.IsMatch(e.Text);
        }

        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            var xx = lbEducation.SelectedItems;
            // Hiding the duration grid when nothing is checked keeps a duration from being entered
            // without a subtopic.
            cbGrid.Visibility = xx.Count == 0 ? Visibility.Collapsed : Visibility.Visible;
            _vm.SelectedEdSubtopics = lbEducation.SelectedItems.Cast<EducationRecord>().ToList();
        }

        private void CPText_LostFocus(object sender, RoutedEventArgs e)
        {
            _vm.SaveCP();
        }

        private void GNText_LostFocus(object sender, RoutedEventArgs e)
        {
            _vm.SaveGN();
        }

        private void VIText_LostFocus(object sender, RoutedEventArgs e)
        {
            _vm.SaveVI();
        }
    }
}
