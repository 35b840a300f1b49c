/*
 * Serves as the code-behind of the problem-list view: it keeps the view model from DataContext
 * changes, turns header clicks and data updates into custom comparer sorts, and forwards info
 * requests and row double clicks. Every sort goes through SortDataGrid, which flips the column's
 * direction and installs MultiColumnSort (priority, then status, then narrative) for the
 * HasInstructions column or ColumnSort for any other column. Selection flows from the grid on the
 * active tab into the view model, and the info buttons and the detail window read it from there.
 * The view model field must be set by a DataContext change before any button, toggle or
 * double-click handler runs, since they read it without a null check.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using NORVOTRO.Model;
using NORVOTRO.Model.Repository;
using NORVOTRO.ViewModel;
using CDACommon.Service.Message;
using static CDACommon.VueCentric.Context;

namespace NORVOTRO.View
{
    /// <summary>
    /// Interaction logic for MainView.xaml
    /// </summary>
    public partial class MainView : UserControl
    {
        /// <summary>
        /// Set only by MainView_DataContextChanged and read by the button, toggle and double-click
        /// handlers.
        /// </summary>
        private MainViewModel _mvm;
        /// <summary>
        /// Holds the last detail window opened, so a second double click does nothing while that
        /// window is active.
        /// </summary>
        private ProblemDetailWindow _pw;
        


        public MainView()
        {
            InitializeComponent();
            // Subscribing here is what fills _mvm, because the DataContext is normally assigned
            // after construction.
            DataContextChanged += MainView_DataContextChanged;
            IPL.ToolTip = AppVersion();
        }


        private void MainView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // A DataContext that is not a MainViewModel makes this cast throw, so the view only
            // works with that view model.
            this._mvm = (MainViewModel) e.NewValue;
            var grid = sender as DataGrid;
            if (grid != null)
            {
                var contextMenu = (ContextMenu) grid.FindResource("ColumnHeaderContextMenu");
                contextMenu.DataContext = this.DataContext;
            }
        }

        /// <summary>
        /// Builds the version text shown as tooltip.
        /// </summary>
        /// <returns></returns>
        private static string AppVersion()
        {
            Version version = Assembly.GetExecutingAssembly().GetName().Version;
            // A null version adds nothing to the concatenation, so the tooltip then reads just the
            // prefix.
            return "NORVOTRO Ver: " + (version == null ? null : version.ToString());
        }

        /// <summary>
        /// Opens a modal info window. Applies rules & supports multiple selections.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnInfo_Click(object sender, RoutedEventArgs e)
        {
            // Only the single selected problem is used here; with nothing selected the host still
            // gets an INFOBUTTON event, but with an empty payload.
            ProblemViewModel pvm = this._mvm.SelectedProblemViewModel;
            if (pvm == null)
                Session.EventFireLocal("INFOBUTTON", "");
            else
                if (pvm.Problem.SNOMEDConceptID != "")
                    Session.EventFireLocal("INFOBUTTON", "TYPE=SNOMED^CODE=" + pvm.Problem.SNOMEDConceptID + "^NAME=" + pvm.Problem.SNOMEDDesc + "^SYSTEM=INFO_BUTTON");
                else
                    Session.EventFireLocal("INFOBUTTON", "TYPE=ICD^CODE=" + pvm.Problem.ICD + "^NAME=" + pvm.Problem.SNOMEDDesc + "^SYSTEM=INFO_BUTTON");
        }

        /// <summary>
        /// Opens an Expert Doc info window. Current Selection only
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnEdInfo_Click(object sender, RoutedEventArgs e)
        {
            // Builds the same caret-separated KEY=VALUE payload as btnInfo_Click, led by
            // NOTIFYINFOCLOSE and with SYSTEM=ED_BUTTON instead of INFO_BUTTON. The SNOMED code is
            // chosen whenever the concept ID is not the empty string, otherwise the ICD code. NAME
            // is always the SNOMED description.
            ProblemViewModel pvm = this._mvm.SelectedProblemViewModel;
            if (pvm == null)
                Session.EventFireLocal("INFOBUTTON", "");
            else
                if (pvm.Problem.SNOMEDConceptID != "")
                    Session.EventFireLocal("INFOBUTTON", "NOTIFYINFOCLOSE^TYPE=SNOMED^CODE=" + pvm.Problem.SNOMEDConceptID + "^NAME=" + pvm.Problem.SNOMEDDesc + "^SYSTEM=ED_BUTTON");
                else
                    Session.EventFireLocal("INFOBUTTON", "NOTIFYINFOCLOSE^TYPE=ICD^CODE=" + pvm.Problem.ICD + "^NAME=" + pvm.Problem.SNOMEDDesc + "^SYSTEM=ED_BUTTON");
        }
        
        /// <summary>
        /// Causes re-sorting of the current grid as soon as the underlying data's "SelectedProblemViewModel" is changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void APDataGrid_TargetUpdated(object sender, DataTransferEventArgs e)
        {
            var datagrid = sender as DataGrid;
            //reset sorting...
            if (datagrid != null && datagrid.Items.Count > 0)
            {
                // The HasInstructions column is the one that triggers the combined
                // priority/status/narrative sort in SortDataGrid.
                var datagridColumn = datagrid.Columns.FirstOrDefault(x => x.SortMemberPath == "HasInstructions");
                // SortDataGrid clears this column's arrow after sorting, so its direction reads as
                // null on every update and each update sorts ascending again rather than
                // alternating.
                SortDataGrid(datagrid, datagridColumn);
            }

            // Marking the update handled keeps it from bubbling further once the grid has been
            // re-sorted.
            e.Handled = true;
        }

        /// <summary>
        /// Handles the Sorting event for each of the DataGridColumns in the DataGrid. Forces a particular sorting.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DataGridColumn_Sorting(object sender, DataGridSortingEventArgs e)
        {
            var datagrid = sender as DataGrid;
            // Routes the header click into the custom comparers. Leaving e.Handled false would let
            // the grid also apply its own SortDescriptions sort.
            SortDataGrid(datagrid, e.Column);
            e.Handled = true;
        }

        /// <summary>
        /// Sorts the data grid.
        /// </summary>
        /// <param name="datagrid">The datagrid.</param>
        /// <param name="column">The column.</param>
        private void SortDataGrid(DataGrid datagrid, DataGridColumn column)
        {
            try
            {
                if (datagrid != null)
                {
                    // The cast to ListCollectionView below needs ItemsSource to produce that view
                    // type; any other view throws and is reported by the catch.
                    var dataview = CollectionViewSource.GetDefaultView(datagrid.ItemsSource);
                    // Flips the column's current arrow, and no arrow counts as Descending. Null or
                    // Descending becomes Ascending, and Ascending becomes Descending, so a first
                    // click always sorts ascending.
                    var direction = (column.SortDirection ?? ListSortDirection.Descending) == ListSortDirection.Descending
                        ? ListSortDirection.Ascending : ListSortDirection.Descending;
                    foreach (DataGridColumn c in datagrid.Columns)
                    {
                        if (c != column)
                            c.SortDirection = null;
                    }
                    column.SortDirection = direction;
                    // Deferring the refresh makes the clear and the comparer change cause a single
                    // re-sort when the block is disposed, not one per change.
                    using (dataview.DeferRefresh())
                    {
                        // Removes any property-based sort descriptions so that only the custom
                        // comparer set below decides the order.
                        dataview.SortDescriptions.Clear();
                        if (column.SortMemberPath == "HasInstructions")
                        {
                            ((ListCollectionView)dataview).CustomSort = new MultiColumnSort(direction);
                            // Clearing the HasInstructions arrow and marking Priority, Status and
                            // ProviderNarrative instead shows the user which columns actually
                            // ordered the rows.
                            SetColumnDirectionArrow(datagrid, "HasInstructions", null);
                            SetColumnDirectionArrow(datagrid, "Priority", direction);
                            // Only the grid named ProblemsCore gets a Status arrow, although
                            // status is still a secondary key on every grid.
                            if (datagrid.Name == "ProblemsCore")
                                SetColumnDirectionArrow(datagrid, "Status", direction);
                            SetColumnDirectionArrow(datagrid, "ProviderNarrative", direction);
                        }
                        else
                        {
                            ((ListCollectionView)dataview).CustomSort = new ColumnSort(direction, column);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The error is shown and not rethrown, so a failed sort leaves the application
                // running.
                MessageService.ErrorMessage(ex, "Sort Error: " + column.SortMemberPath);
            }
        }

        /// <summary>
        /// Sets the column direction arrow.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="sortColumn">The sort column.</param>
        /// <param name="direction">The direction.</param>
        private void SetColumnDirectionArrow(DataGrid sender, string sortColumn, ListSortDirection? direction)
        {
            // Every column sharing the sort member path is updated. A null direction removes the
            // header arrow, and nothing here changes the row order.
            foreach (var column in sender.Columns.Where(x => x.SortMemberPath == sortColumn))
            {
                column.SortDirection = direction;
            }
        }
        
        /// <summary>
        /// Previewing and marking handled any mouse double clicks on the datagrid unless they are
        /// on sortable column headers
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.Input.MouseButtonEventArgs"/> instance containing the event data.</param>
        private void DataGrid_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Matches on the full type name of the visual that was clicked; for example, a
            // System.Windows.Shapes.Path contains "Shapes.Path".
            string myType = e.OriginalSource.GetType().ToString();
            if (myType.Contains("ClassicBorderDecorator") ||
                myType.Contains("Shapes.Path") ||
                myType.Contains("Rectangle"))
            {
                // Marking these double clicks handled in the preview phase is what keeps them from
                // being acted on as row double clicks.
                e.Handled = true;
            }
        }

        /// <summary>
        /// Opens the problem detail Window upon the double clicking of one of the backgrounds of a datagrid row
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.Input.MouseButtonEventArgs"/> instance containing the event data.</param>
        private void DataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Nothing opens without a selected problem, and an already active detail window blocks
            // a second one.
            if (_mvm.SelectedProblemViewModel == null) return;
            if (_pw != null && _pw.IsActive) return;
            // Fetches the detail lines for the problem's IEN and the current patient; the window
            // binds directly to this list of strings.
            List<string> problem =
                ProblemRepos.GetProblemDetails(_mvm.SelectedProblemViewModel.Problem.IEN,
                    Patient.Handle);
            this._pw = new ProblemDetailWindow {DataContext = problem};
            if (!_pw.IsActive)
                _pw.ShowDialog();
        }

        /// <summary>
        /// Handles the SelectionChanged event of the DataGrid control.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.Controls.SelectionChangedEventArgs"/> instance containing the event data.</param>
        private void DataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            //NOTE: For some magical reason the event args originate in the tabcontrol...which we need to compare to
            var source = e.OriginalSource as TabControl;
            var dgSender = sender as DataGrid;
            // Only the grid whose parent ProblemTab is the selected tab updates the view model, so
            // grids on hidden tabs cannot overwrite the selection. A parent that is not a
            // ProblemTab makes this cast throw.
            if (dgSender != null && (ProblemTab) dgSender.Parent == tcMainTabControl.SelectedValue)
            {
                // A change raised by the grid itself while rows are selected stops here, so
                // ancestors such as the tab control do not react to it.
                if (source == null && dgSender.SelectedItems.Count > 0) //needed to stop the tabcontrol from firing DataGrid selection changes
                    e.Handled = true;
                // Copies all selected rows, in selection order, into the view model; when nothing
                // is selected this is an empty list, not null. The grid's current row becomes the
                // view model's selected problem (a null row leaves it as it was).
                List<ProblemViewModel>
                    pvmList = dgSender.SelectedItems.Cast<ProblemViewModel>().ToList();
                ((MainViewModel) DataContext).SelectedProblemViewModels = pvmList;
                ((MainViewModel) DataContext).SelectedProblemViewModel = (ProblemViewModel) dgSender.SelectedItem;
            }
        }

        /// <summary>
        /// Handles the Checked event of the OnsetDateVisible control.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void OnsetDateVisible_Click(object sender, RoutedEventArgs e)
        {
            // Each toggle flips the stored flag instead of reading the menu item's state, so the
            // flag and the menu check must start in agreement and each click must reach the
            // handler exactly once.
            this._mvm.IsOnsetDateVisible = !this._mvm.IsOnsetDateVisible;
        }

        /// <summary>
        /// Handles the Checked event of the CommentsVisible control.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void CommentsVisible_Click(object sender, RoutedEventArgs e)
        {
            this._mvm.IsCommentsVisible = !this._mvm.IsCommentsVisible;
        }

        /// <summary>
        /// Handles the Checked event of the FreqVisible control.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void FreqVisible_Click(object sender, RoutedEventArgs e)
        {
            this._mvm.IsFreqVisible = !this._mvm.IsFreqVisible;
        }

        /// <summary>
        /// Handles the Checked event of the PHxVisible control.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void PHxVisible_Click(object sender, RoutedEventArgs e)
        {
            this._mvm.IsPHxVisible = !this._mvm.IsPHxVisible;
        }

        /// <summary>
        /// Handles the Checked event of the PIPVisible control.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void PIPVisible_Click(object sender, RoutedEventArgs e)
        {
            this._mvm.IsPIPVisible = !this._mvm.IsPIPVisible;
        }

        /// <summary>
        /// Handles the Checked event of the IPVisible control.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void IPVisible_Click(object sender, RoutedEventArgs e)
        {
            this._mvm.IsIPVisible = !this._mvm.IsIPVisible;
        }

        /// <summary>
        /// Handles the Checked event of the POVVisible control.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void POVVisible_Click(object sender, RoutedEventArgs e)
        {
            this._mvm.IsPOVVisible = !this._mvm.IsPOVVisible;
        }

        /// <summary>
        /// Handles the Checked event of the ICDVisible control.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void ICDVisible_Click(object sender, RoutedEventArgs e)
        {
            this._mvm.IsICDVisible = !this._mvm.IsICDVisible;
        }

        private void TabItem_ContextMenuClosing(object sender, ContextMenuEventArgs e)
        {
        }

        /// <summary>
        /// Multis the column sort.
        /// </summary>
        public class MultiColumnSort : System.Collections.IComparer
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="MultiColumnSort"/> class.
            /// </summary>
            /// <param name="direction">The direction.</param>
            public MultiColumnSort(ListSortDirection direction)
            {
                Direction = direction;
            }

            /// <summary>
            /// Gets the direction.
            /// </summary>
            /// <value>The direction.</value>
            public ListSortDirection Direction { get; private set; }

            /// <summary>
            /// Strings the compare.
            /// </summary>
            /// <param name="s1">The s1.</param>
            /// <param name="s2">The s2.</param>
            /// <returns></returns>
            private int StringCompare(string s1, string s2)
            {
                // Uses an ordinal comparison, so uppercase sorts before lowercase ("Zebra" before
                // "apple", since 'Z' is 90 and 'a' is 97), and the arguments are swapped when
                // Direction is Descending.
                return Direction == ListSortDirection.Ascending ? String.Compare(s1, s2, StringComparison.Ordinal) : String.Compare(s2, s1, StringComparison.Ordinal);
            }
            
            /// <summary>
            /// Compares the specified ProblemViewModel for Priority & Status.
            /// </summary>
            /// <param name="x">The x.</param>
            /// <param name="y">The y.</param>
            /// <returns></returns>
            public int Compare(object x, object y)
            {
                // Both items must be ProblemViewModel instances with a non-null Problem and
                // Status, because the as casts give null and the member access below would then
                // throw.
                int rtn;
                if (Direction == ListSortDirection.Ascending)
                {
                    ProblemViewModel pvmX = x as ProblemViewModel;
                    ProblemViewModel pvmY = y as ProblemViewModel;
                    // A missing priority counts as 999, so unprioritized problems follow
                    // prioritized ones when ascending; for example, priorities 2, none and 1 sort
                    // as 1, 2, none.
                    int iX = pvmX.Priority ?? 999;
                    int iY = pvmY.Priority ?? 999;
                    rtn = iX.CompareTo(iY);

                    if (rtn == 0) //secondary sort Status
                    {
                        string sX = pvmX.Problem.Status.Name;
                        string sY = pvmY.Problem.Status.Name;
                        rtn = StringCompare(sX, sY);
                    }

                    if (rtn == 0) //tertiary sort ProviderNarrative
                    {
                        // Provider narrative breaks the remaining ties by ordinal comparison,
                        // giving a repeatable order among problems with equal priority and status.
                        rtn = String.Compare(pvmX.ProviderNarrative, pvmY.ProviderNarrative, StringComparison.Ordinal);
                    }
                }
                else
                {
                    ProblemViewModel pvmX = x as ProblemViewModel;
                    ProblemViewModel pvmY = y as ProblemViewModel;
                    // The same 999 default applies here, so with Y compared to X the unprioritized
                    // problems come first; for example, 2, none and 1 sort as none, 2, 1.
                    int iX = pvmX.Priority ?? 999;
                    int iY = pvmY.Priority ?? 999;
                    rtn = iY.CompareTo(iX);

                    if (rtn == 0) //secondary sort Status
                    {
                        string sX = pvmX.Problem.Status.Name;
                        string sY = pvmY.Problem.Status.Name;
                        rtn = StringCompare(sX, sY);
                    }

                    if (rtn == 0) //tertiary sort ProviderNarrative
                    {
                        // Swapping the arguments makes the narrative tie-break run in descending
                        // ordinal order.
                        rtn = String.Compare(pvmY.ProviderNarrative, pvmX.ProviderNarrative, StringComparison.Ordinal);
                    }
                }

                return rtn;
            }
        }

        /// <summary>
        /// Column sorter for a ProblemViewModel & DataGridColumn
        /// </summary>
        public class ColumnSort : System.Collections.IComparer
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="ColumnSort"/> class.
            /// </summary>
            /// <param name="direction">The direction.</param>
            /// <param name="column">The column.</param>
            public ColumnSort(ListSortDirection direction, DataGridColumn column)
            {
                Direction = direction;
                Column = column;
            }

            /// <summary>
            /// Gets the direction.
            /// </summary>
            /// <value>The direction.</value>
            public ListSortDirection Direction { get; private set; }

            /// <summary>
            /// Gets the column.
            /// </summary>
            /// <value>The column.</value>
            public DataGridColumn Column { get; private set; }

            /// <summary>
            /// Strings the compare.
            /// </summary>
            /// <param name="s1">The s1.</param>
            /// <param name="s2">The s2.</param>
            /// <returns></returns>
            private int StringCompare(string s1, string s2)
            {
                // Ordinal comparison, with the operands swapped for Descending, like
                // MultiColumnSort.StringCompare.
                return Direction == ListSortDirection.Ascending ? String.Compare(s1, s2, StringComparison.Ordinal) : String.Compare(s2, s1, StringComparison.Ordinal);
            }

            /// <summary>
            /// Bools the compare.
            /// </summary>
            /// <param name="b1">if set to <c>true</c> [b1].</param>
            /// <param name="b2">if set to <c>true</c> [b2].</param>
            /// <returns></returns>
            private int BoolCompare(bool b1, bool b2)
            {
                // False sorts before true when ascending, so problems without the flag come first;
                // descending puts flagged problems first.
                if (this.Direction == ListSortDirection.Ascending)
                    return b1.CompareTo(b2);
                return b2.CompareTo(b1);
            }
            /// <summary>
            /// Compares the specified ProblemViewModel's based upon the column header
            /// </summary>
            /// <param name="x">The x.</param>
            /// <param name="y">The y.</param>
            /// <returns></returns>
            int System.Collections.IComparer.Compare(object x, object y)
            {
                // Direct casts throw for items that are not ProblemViewModel, and the catch below
                // reports that.
                var pvmX = (ProblemViewModel)x;
                var pvmY = (ProblemViewModel)y;
                int rtn;
                try
                {
                    // Dispatches on the header's display text, so a header renamed in XAML falls
                    // to the default case and the column stops affecting order. A header that is
                    // not a string throws and is caught.
                    switch ((string)this.Column.Header)
                    {
                        case "Status":
                            string sX = pvmX.Problem.Status.Name;
                            string sY = pvmY.Problem.Status.Name;
                            rtn = StringCompare(sX, sY);
                            break;
                        case "Provider Narrative":
                            string pnX = pvmX.ProviderNarrative;
                            string pnY = pvmY.ProviderNarrative;
                            rtn = StringCompare(pnX, pnY);
                            break;
                        case "Priority":
                            // A missing priority becomes 999, which places it last when ascending
                            // and first when descending.
                            int iX = pvmX.Priority ?? 999;
                            int iY = pvmY.Priority ?? 999;
                            rtn = Direction == ListSortDirection.Ascending ? iX.CompareTo(iY) : iY.CompareTo(iX);
                            break;
                        case "Onset Date":
                            // A missing onset date becomes IPDate.MinValue, so undated problems
                            // sort before dated ones when ascending.
                            IPDate iDX = pvmX.OnsetDate ?? IPDate.MinValue;
                            IPDate iDY = pvmY.OnsetDate ?? IPDate.MinValue;
                            rtn = Direction == ListSortDirection.Ascending
                                ? IPDate.Compare(iDX, iDY)
                                : IPDate.Compare(iDY, iDX);
                            break;
                        case "Comments":
                            string sA = pvmX.Comments;
                            string sB = pvmY.Comments;
                            rtn = StringCompare(sA, sB);
                            break;
                        case "IP":
                            var iX1 = pvmX.IsDBInpatientDx;
                            var iY1 = pvmY.IsDBInpatientDx;
                            rtn = BoolCompare(iX1, iY1);
                            break;
                        case "PIP":
                            var iX2 = pvmX.IsPrenatal;
                            var iY2 = pvmY.IsPrenatal;
                            rtn = BoolCompare(iX2, iY2);
                            break;                            
                        case "POV":
                            var iX3 = pvmX.IsPOV;
                            var iY3 = pvmY.IsPOV;
                            rtn = BoolCompare(iX3, iY3);
                            break;
                        case "PHx":
                            var iX4 = pvmX.IsPersonalHistory;
                            var iY4 = pvmY.IsPersonalHistory;
                            rtn = BoolCompare(iX4, iY4);
                            break;
                        case "IEN":
                            var iX0 = (int) pvmX.Problem.IEN;
                            var iY0 = (int) pvmY.Problem.IEN;
                            rtn = Direction == ListSortDirection.Ascending ? iX0.CompareTo(iY0) : iY0.CompareTo(iX0);
                            break;
                        case "ICD":
                            string sQ = pvmX.Problem.CombinedICD;
                            string sR = pvmY.Problem.CombinedICD;
                            rtn = StringCompare(sQ, sR);
                            break;
                        case "Freq":
                            int xX = pvmX.Problem.Frequency;
                            int yY = pvmY.Problem.Frequency;
                            // The integer comparison is flipped directly for Descending, the same
                            // way as for Priority and IEN.
                            rtn = Direction == ListSortDirection.Ascending ? xX.CompareTo(yY) : yY.CompareTo(xX);
                            break;
                        default:
                            // Unknown headers make every pair equal, so sorting on such a column
                            // leaves no defined order from this comparer.
                            rtn = 0;
                            break;
                    }
                }
                catch (Exception ex)
                {
                    // Each failing comparison is reported and the pair is treated as equal, so the
                    // sort still completes.
                    MessageService.ErrorMessage(ex, string.Format("Comparer Error: {0}", this.Column.Header));
                    rtn = 0;
                }
                return rtn;
            }
        }
    }
}
