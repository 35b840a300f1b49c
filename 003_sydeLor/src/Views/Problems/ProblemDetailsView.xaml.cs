/*
 * Keeps the window centred on the same point when its size changes, by moving Top and Left by half
 * of each change. It also copies each problem grid's current selection into the IsSelected flag of
 * that grid's source or RPMS problem records. The two selection handlers work the same way, each
 * on its own record type.
 */
using System.Windows;
using sydeLor.Model.Problems;
using sydeLor.ViewModel.Problems;

namespace sydeLor.Views.Problems
{
    /// <summary>
    /// Interaction logic for ProblemDetailsView.xaml
    /// </summary>
    public partial class ProblemDetailsView
    {
        public ProblemReconciliationViewModel CirPaneProblemViewModel;
        public ProblemDetailsView()
        {
            InitializeComponent();
        }

        private void BaseDialogView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (e.HeightChanged)
            {
                // Moving by half the change keeps the centre still. For example, if the height
                // grows from 400 to 500, Top moves up by 50 and the window spreads 50 above and 50
                // below.
                Top += ((e.PreviousSize.Height - e.NewSize.Height) / 2);
            }
            if (e.WidthChanged)
            {
                Left += ((e.PreviousSize.Width - e.NewSize.Width) / 2);
            }

        }

        private void SourceProblemsGrid_OnSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            var grid = sender as Microsoft.Windows.Controls.DataGrid;
            if (grid != null)
            {
                // Every flag is cleared first, so rows that were deselected go back to false
                // before the selected ones are set. The typed foreach casts each item, so every
                // item in this grid must be a SourceProblemRecord.
                foreach (SourceProblemRecord r in grid.Items)
                    r.IsSelected = false;
                foreach (SourceProblemRecord r in grid.SelectedItems)
                    r.IsSelected = true;
            }
        }

        private void RpmsProblemsGrid_OnSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            var grid = sender as Microsoft.Windows.Controls.DataGrid;
            if (grid != null)
            {
                // Same two passes as the source grid, with every item cast to RpmsProblemRecord.
                foreach (RpmsProblemRecord r in grid.Items)
                    r.IsSelected = false;
                foreach (RpmsProblemRecord r in grid.SelectedItems)
                    r.IsSelected = true;
            }
        }
    }
}
