/*
 * Code-behind for the problem dialog, whose handlers mostly read the ProblemViewModel from
 * DataContext and write view-level state back into it. Resizing keeps the window's centre in
 * place, and tooltip-opening handlers turn the selected qualifier records into tooltip text.
 * Right-clicks and selection changes on the note and plan grids record which grid is active with a
 * two-letter code, and selection changes also ask the repository whether the current user may
 * delete the chosen row.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using sydeLor.Model.Problems;
using sydeLor.ViewModel.Problems;

namespace sydeLor.Views.Problems
{
    public partial class ProblemView : BaseDialogView
    {
        public ProblemView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Moves the window by half of each size change so its centre stays put; for example, a
        /// height drop from 600 to 500 adds 50 to Top.
        /// </summary>
        private void BaseDialogView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (e.HeightChanged)
            {
                this.Top += (e.PreviousSize.Height - e.NewSize.Height) / 2;
            }

            if (e.WidthChanged)
            {
                this.Left += (e.PreviousSize.Width - e.NewSize.Width) / 2;
            }
        }

        private void FindingSite_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            // The cast throws if DataContext is not a ProblemViewModel, so the view must always be
            // bound to one.
            ProblemViewModel viewModel = (ProblemViewModel)this.DataContext;

            // When the list is null or empty, SelectedFindingSites is left as it was, so the
            // tooltip keeps its earlier text.
            if (viewModel.FindingSites != null && viewModel.FindingSites.Count > 0)
            {
                List<QualifierRecord> selectedFindingSite = viewModel.FindingSites.FindAll(qr => qr.IsSelected == true);
                if (selectedFindingSite.Count > 0)
                {
                    // A header line is followed by one CRLF-separated line per selected term, so
                    // two selected sites give three lines of tooltip.
                    string toolTipMsg = "__Finding Site__";
                    foreach (QualifierRecord record in selectedFindingSite)
                    {
                        toolTipMsg += "\r\n" + record.Term;
                    }
                    viewModel.SelectedFindingSites = toolTipMsg;
                }
                else
                {
                    // This is reached only when the list has entries but none is selected.
                    viewModel.SelectedFindingSites = "None selected";
                }
            }
        }

        private void ClinicalCourse_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            ProblemViewModel viewModel = (ProblemViewModel)this.DataContext;

            if (viewModel.ClinicalCourses != null && viewModel.ClinicalCourses.Count > 0)
            {
                List<QualifierRecord> selectedClinicalCourse = viewModel.ClinicalCourses.FindAll(qr => qr.IsSelected == true);
                if (selectedClinicalCourse.Count > 0)
                {
                    // Uses the same format and the same null-or-empty rule as the finding-site
                    // tooltip, with its own header.
                    string toolTipMsg = "#__Clinical Course__#";
                    foreach (QualifierRecord record in selectedClinicalCourse)
                    {
                        toolTipMsg += "\r\n" + record.Term;
                    }
                    viewModel.SelectedClinicalCourses = toolTipMsg;
                }
                else
                {
                    viewModel.SelectedClinicalCourses = "None selected";
                }
            }
        }

        private void GoalNotesGrid_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            ProblemViewModel viewModel = (ProblemViewModel)this.DataContext;
            // Uses the same code that the matching SelectionChanged handler sets, so both paths
            // mark the same grid as active.
            viewModel.SelectedGridColumn = "GN";
        }

        private void CarePlansGrid_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            ProblemViewModel viewModel = (ProblemViewModel)this.DataContext;
            viewModel.SelectedGridColumn = "CP";
        }

        private void VisitInstructionsGrid_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            ProblemViewModel viewModel = (ProblemViewModel)this.DataContext;
            viewModel.SelectedGridColumn = "VI";
        }

        private void ActivitiesGrid_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            ProblemViewModel viewModel = (ProblemViewModel)this.DataContext;
            viewModel.SelectedGridColumn = "AC";
        }

        private void GoalNotesGrid_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Marking the preview event handled keeps the left press from reaching the grid, so a
            // left click does not select rows there.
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

        private void GoalNotesGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ProblemViewModel viewModel = (ProblemViewModel)this.DataContext;
            viewModel.SelectedGridColumn = "GN";
            // Passes the selected goal note's IEN and the current user's handle, as a string, to
            // the repository and stores the answer in ProviderCanDelete; this relies on
            // SelectedGoalNote being set when the event fires.
            viewModel.ProviderCanDelete = viewModel.ProblemRepo.ProviderCanDelete(viewModel.SelectedGoalNote.IEN, FENLEVEL.VC.Common.VCInit.VCUser().Handle.ToString());
        }

        private void CarePlansGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ProblemViewModel viewModel = (ProblemViewModel)this.DataContext;
            viewModel.SelectedGridColumn = "CP";
            // Does the same check as the goal-note handler, but for the selected care plan.
            viewModel.ProviderCanDelete = viewModel.ProblemRepo.ProviderCanDelete(viewModel.SelectedCarePlan.IEN, FENLEVEL.VC.Common.VCInit.VCUser().Handle.ToString());
        }
    }
}
