/*
 * Code-behind for the problem dialog. It keeps the window centred as it resizes and builds tooltip
 * text from the selected clinical courses and finding sites. It also records in ProblemViewModel
 * which grid the user last used. Right-click or selection sets SelectedGridColumn to CP, GN, VI or
 * AC. Selection in the goal-note and care-plan grids also asks ProblemRecordsRepository whether
 * the current user may delete the chosen record. All four grids swallow left mouse presses.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using sydeLor.ViewModel.Problems;
using sydeLor.Service.ProblemSupport;
using FENLEVEL.VC.Common.VueCentric;
using sydeLor.Model.Problems;

namespace sydeLor.Views.Problems
{
    public partial class ProblemView : BaseDialogView
    {
        public ProblemView()
        {
            this.InitializeComponent();
        }

        private void BaseDialogView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (e.HeightChanged)
            {
                // Moving by half the size change keeps the centre fixed: shrinking from 600 to 500
                // pixels tall moves Top down by 50.
                this.Top = this.Top + (e.PreviousSize.Height - e.NewSize.Height) / 2;
            }
            if (e.WidthChanged)
            {
                this.Left = this.Left + (e.PreviousSize.Width - e.NewSize.Width) / 2;
            }
        }

        private void ClinicalCourse_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            var vm = (ProblemViewModel)this.DataContext;
            // With no clinical courses loaded, the tooltip text is left as it was.
            if (vm.ClinicalCourses != null && vm.ClinicalCourses.Count > 0)
            {
                var selectedClinicalCourses = vm.ClinicalCourses.FindAll(qr => qr.IsSelected == true);
                if (selectedClinicalCourses.Count > 0)
                {
                    // A header line, then one term per line; two selected courses give the header
                    // plus two CRLF-separated terms.
                    var txt = "#__Clinical Course__#";
                    foreach (var clinicaCourse in selectedClinicalCourses)
                    {
                        txt = txt + "\r\n" + clinicaCourse.Term;
                    }
                    vm.SelectedClinicalCourses = txt;
                }
                else
                {
                    vm.SelectedClinicalCourses = "None selected";
                }
            }
        }

        /// <summary>
        /// Same steps as the clinical course tooltip, but the result goes to SelectedFindingSites
        /// under its own header.
        /// </summary>
        private void FindingSite_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            var vm = (ProblemViewModel)this.DataContext;
            if (vm.FindingSites != null && vm.FindingSites.Count > 0)
            {
                var selectedFindingSites = vm.FindingSites.FindAll(qr => qr.IsSelected == true);
                if ( selectedFindingSites.Count > 0)
                {
                    var txt = "__Finding Site__";
                    foreach(var finingSite  in selectedFindingSites)
                    {
                        txt = txt + "\r\n" + finingSite.Term;
                    }
                    vm.SelectedFindingSites = txt;
                }
                else
                {
                    vm.SelectedFindingSites = "None selected";
                }
            }
        }

        private void CarePlansGrid_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            var vm = (ProblemViewModel)this.DataContext;
            // Right-click only records which grid was used; ProviderCanDelete is not recalculated
            // here.
            vm.SelectedGridColumn = "CP";
        }

        private void GoalNotesGrid_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            var vm = (ProblemViewModel)this.DataContext;
            vm.SelectedGridColumn = "GN";
        }

        private void GoalNotesGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var vm = (ProblemViewModel)this.DataContext;
            vm.SelectedGridColumn = "GN";
            // Deletion permission is rechecked on every new selection, using the goal note's IEN
            // and the current user's handle.
            vm.ProviderCanDelete = ProblemRecordsRepository.ProviderCanDelete(vm.SelectedGoalNote.IEN, Context.User.Handle.ToString());
        }
        private void CarePlansGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var vm = (ProblemViewModel)this.DataContext;
            vm.SelectedGridColumn = "CP";
            // Same check for care plans; whichever of the two grids changed selection last decides
            // ProviderCanDelete.
            vm.ProviderCanDelete = ProblemRecordsRepository.ProviderCanDelete(vm.SelectedCarePlan.IEN, Context.User.Handle.ToString());
        }

        /// <summary>
        /// The visit instruction and activity grids have no selection handler, so only
        /// SelectedGridColumn changes for them.
        /// </summary>
        private void VisitInstructionsGrid_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            var vm = (ProblemViewModel)this.DataContext;
            vm.SelectedGridColumn = "VI";
        }
        private void ActivitiesGrid_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            var vm = (ProblemViewModel)this.DataContext;
            vm.SelectedGridColumn = "AC";
        }

        private void GoalNotesGrid_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Marking the press handled keeps left clicks from reaching the grid's rows and cells,
            // so they cannot select or edit; right-click still reaches the handlers above.
            e.Handled = true;
        }
        private void CarePlansGrid_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }
        private void VisitInstructionsGrid_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        private void ActivitiesGrid_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }
    }
}
