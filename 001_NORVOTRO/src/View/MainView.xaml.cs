/*
 * Code-behind for a WPF user control that shows a patient's problem lists in data grids and passes
 * user actions to a MainViewModel taken from its DataContext when the control loads. The info
 * buttons raise local session events that carry the selected problem's SNOMED code, or its ICD
 * code when the SNOMED ID is empty. Column sorting goes through SortDataGrid, from header clicks
 * and from binding updates. SortDataGrid installs a comparer on the grid's default collection
 * view: MultiColumnSort for the HasInstructions column and ColumnSort for every other column. It
 * also sets the arrows on the column headers. A double-click on a row opens a modal window filled
 * with details fetched from the repository. The handlers other than Loaded read _mvm, so the
 * Loaded event must run before them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Windows.Controls;
using MSC.VC.Common;
using NORVOTRO.Model;
using NORVOTRO.Model.Repository;
using NORVOTRO.ViewModel;
using System.Windows;
using System.Windows.Controls;
using CIA_CSS;
using System.Reflection;
using MSC.vcControls.Controls;
using System.ComponentModel;
using System.Windows.Input;
using CSS_Patient;
using System.Collections;
using System.Windows.Data;
using DataGrid = Microsoft.Windows.Controls.DataGrid;
using DataGridColumn = Microsoft.Windows.Controls.DataGridColumn;
using DataGridSortingEventArgs = Microsoft.Windows.Controls.DataGridSortingEventArgs;

namespace NORVOTRO.View
{
    /// <summary>
    /// Interaction logic for MainView.xaml
    /// </summary>
    public partial class MainView : UserControl
    {
        /// <summary>
        /// Cached view model, set only in IPL_Loaded; every handler that uses it assumes the Loaded
        /// event has already run.
        /// </summary>
        MainViewModel _mvm;
        /// <summary>
        /// The last detail window opened by a double-click, kept so a second click while it is
        /// still active does not open another one.
        /// </summary>
        ProblemDetailWindow _pw;

        /// <summary>
        /// Each read asks VCInit for the session rather than caching it; the info buttons use it to
        /// raise their local events.
        /// </summary>
        ICSS_Session Session
        {
            get { return VCInit.VCSession(); }
        }

        /// <summary>
        /// Read on each use, like Session; its Handle identifies the patient when problem details
        /// are fetched.
        /// </summary>
        ICSS_Patient Patient
        {
            get { return VCInit.VCPatient(); }
        }

        #region Constructor

        public MainView()
        {
            InitializeComponent();
            DataContextChanged += new DependencyPropertyChangedEventHandler(MainView_DataContextChanged);
        }

        void MainView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The DataContext is passed on only when the sender is a DataGrid; for any other
            // sender nothing happens.
            DataGrid dg = sender as DataGrid;
            if (dg != null)
            {
                // FindResource searches the grid and its ancestors and throws if the key is not
                // found. A context menu sits outside the visual tree, so it is given the
                // DataContext explicitly to let its items bind to the view model.
                ContextMenu cm = (ContextMenu)dg.FindResource("ColumnHeaderContextMenu");
                cm.DataContext = DataContext;
            }
        }

        private void IPL_Loaded(object sender, RoutedEventArgs e)
        {
            // The cast throws if the DataContext is anything other than a MainViewModel.
            _mvm = (MainViewModel)DataContext;
            IPL.ToolTip = AppVersion();
        }

        static string AppVersion()
        {
            // Reads the version of the assembly that contains this code, so the tooltip shows the
            // prefix followed by the four-part major.minor.build.revision number.
            Assembly asm = Assembly.GetExecutingAssembly();
            AssemblyName asmName = asm.GetName();
            Version asmVersion = asmName.Version;
            return ("NORVOTRO Ver: " + asmVersion);
        }
        #endregion

        private void btnInfo_Click(object sender, RoutedEventArgs e)
        {
            // With nothing selected the event is still fired, but with an empty payload.
            ProblemViewModel pvm = _mvm.SelectedProblemViewModel;
            if (pvm == null)
            {
                Session.EventFireLocal("INFOBUTTON", "");
                return;
            }

            // Only an empty ID falls back to ICD. The payload is a list of KEY=VALUE pairs
            // separated by carets, such as TYPE, CODE, NAME and SYSTEM.
            if (pvm.Problem.SNOMEDConceptID != "")
            {
                Session.EventFireLocal("INFOBUTTON", "TYPE=SNOMED^CODE=" + pvm.Problem.SNOMEDConceptID +
                                       "^NAME=" + pvm.Problem.SNOMEDDesc + "^SYSTEM=INFO_BUTTON");
            }
            else
            {
                // The NAME field still takes SNOMEDDesc in this ICD branch.
                Session.EventFireLocal("INFOBUTTON", "TYPE=ICD^CODE=" + pvm.Problem.ICD +
                                       "^NAME=" + pvm.Problem.SNOMEDDesc + "^SYSTEM=INFO_BUTTON");
            }
        }

        /// <summary>
        /// Same event and fallback rules as btnInfo_Click, but the payload starts with the extra
        /// NOTIFYINFOCLOSE token and ends with SYSTEM=ED_BUTTON instead of INFO_BUTTON.
        /// </summary>
        private void btnEdInfo_Click(object sender, RoutedEventArgs e)
        {
            ProblemViewModel pvm = _mvm.SelectedProblemViewModel;
            if (pvm == null)
            {
                Session.EventFireLocal("INFOBUTTON", "");
                return;
            }

            if (pvm.Problem.SNOMEDConceptID != "")
            {
                Session.EventFireLocal("INFOBUTTON", "NOTIFYINFOCLOSE^TYPE=SNOMED^CODE=" + pvm.Problem.SNOMEDConceptID +
                                       "^NAME=" + pvm.Problem.SNOMEDDesc + "^SYSTEM=ED_BUTTON");
            }
            else
            {
                Session.EventFireLocal("INFOBUTTON", "NOTIFYINFOCLOSE^TYPE=ICD^CODE=" + pvm.Problem.ICD +
                                       "^NAME=" + pvm.Problem.SNOMEDDesc + "^SYSTEM=ED_BUTTON");
            }
        }

        #region Events

        /// <summary>
        /// Runs when a binding on the grid pushes a new value to its target. After each reload of
        /// rows, the combined HasInstructions sort is applied again; an empty grid is left as it
        /// is.
        /// </summary>
        private void APDataGrid_TargetUpdated(object sender, System.Windows.Data.DataTransferEventArgs e)
        {
            DataGrid dg = sender as DataGrid;
            if (dg != null)
            {
                if (dg.Items.Count > 0)
                {
                    // FirstOrDefault yields null when no column has this sort path.
                    DataGridColumn dgc_HasInstructions = dg.Columns.FirstOrDefault(x => x.SortMemberPath == "HasInstructions");
                    SortDataGrid(dg, dgc_HasInstructions);
                }
            }
            // Marks the event handled so it stops bubbling to parent elements.
            e.Handled = true;
        }

        /// <summary>
        /// Setting Handled keeps the DataGrid from applying its own built-in sort after the custom
        /// comparer is installed.
        /// </summary>
        private void DataGridColumn_Sorting(object sender, DataGridSortingEventArgs e)
        {
            DataGrid dg = sender as DataGrid;
            SortDataGrid(dg, e.Column);
            e.Handled = true;
        }
        
        private void SortDataGrid(DataGrid datagrid, DataGridColumn column)
        {
            try
            {
                if(datagrid != null)
                {
                    // The default view is shared by every control bound to the same collection, so
                    // the sort shows in all of them.
                    ICollectionView dataView = CollectionViewSource.GetDefaultView(datagrid.ItemsSource);
                    // Toggle rule: a column with no arrow or a descending arrow becomes Ascending,
                    // and an ascending one becomes Descending. For example, three clicks on Status
                    // give Ascending, then Descending, then Ascending.
                    ListSortDirection direction = (column.SortDirection != ListSortDirection.Ascending) ? ListSortDirection.Ascending : ListSortDirection.Descending;
                    // Clears the arrow on every other column, so only the sorted column, or the
                    // set chosen below, shows one.
                    foreach (DataGridColumn c in datagrid.Columns)
                    {
                        if (c != column)
                            c.SortDirection = null;
                    }
                    column.SortDirection = direction;

                    // DeferRefresh holds off re-sorting until the using block ends, so clearing
                    // the descriptions and setting the comparer cause a single refresh.
                    using (dataView.DeferRefresh())
                    {
                        // Removes any property-based sort descriptions so the comparer alone
                        // decides the order.
                        dataView.SortDescriptions.Clear();

                        // The HasInstructions column triggers the three-key sort instead of
                        // sorting on its own value. The casts to ListCollectionView throw if the
                        // view is of another type.
                        if (column.SortMemberPath == "HasInstructions")
                        {
                            ((ListCollectionView)dataView).CustomSort = new MultiColumnSort(direction);

                            // Moves the arrow from HasInstructions to the columns whose keys
                            // MultiColumnSort uses. Because the HasInstructions arrow is set back
                            // to null, the toggle above computes Ascending again the next time
                            // this column is sorted.
                            SetColumnDirectionArrow(datagrid, "HasInstructions", null);
                            SetColumnDirectionArrow(datagrid, "Priority", direction);
                            // Only the grid named ProblemsCore gets a Status arrow.
                            if (datagrid.Name == "ProblemsCore")
                                SetColumnDirectionArrow(datagrid, "Status", direction);
                            SetColumnDirectionArrow(datagrid, "ProviderNarrative", direction);
                        }
                        else
                        {
                            ((ListCollectionView)dataView).CustomSort = new ColumnSort(direction, column);
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                // Any exception inside the sort is shown in an error dialog with its message and
                // stack trace instead of propagating.
                Utility.ShowError("Sort Error: " + column.SortMemberPath + "  " + ex.Message + "\r\r" + ex.StackTrace, "MainViewModel SortDataGrid");
            }
        }

        private void SetColumnDirectionArrow(DataGrid sender, string sortColumn, ListSortDirection? direction)
        {
            // Several columns may share a sort path, and all of them get the arrow; if none match,
            // nothing changes.
            var dc = sender.Columns.Where(x => x.SortMemberPath == sortColumn);
            foreach (DataGridColumn c in dc)
            {
                c.SortDirection = direction;
            }
        }

        //This ensures that double clicking on a cell's decorations in a datagrid does not make
        //the cell enter edit mode
        private void DataGrid_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // OriginalSource is the innermost element that was hit, such as a border decorator or
            // a shape in the cell template, rather than the cell itself.
            object o = e.OriginalSource;
            string s = o.GetType().ToString();

            // Plain substring tests on the full type name, so System.Windows.Shapes.Rectangle, or
            // any type whose name contains one of these words, matches. Handling the preview event
            // stops the double-click from reaching the grid.
            if (s.Contains("ClassicBorderDecorator") || s.Contains("Shapes.Path") || s.Contains("Rectangle"))
            { e.Handled = true; }
        }

        //This displays the problem detail window when the user double click on any column in a problem
        private void DataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            //No problem selected so dont allow
            if (_mvm.SelectedProblemViewModel == null)
                return;

            //The user might click down twice faster than it takes to display the modal dialog
            if (_pw != null && _pw.IsActive)
                return;

            // Detail lines are fetched for the selected problem's IEN and the current patient
            // before the window is built; the list becomes the window's DataContext.
            List<string> details = ProblemRepos.GetProblemDetails(_mvm.SelectedProblemViewModel.Problem.IEN, Patient.Handle);

            _pw = new ProblemDetailWindow();
            _pw.DataContext = details;
            // ShowDialog blocks until the window closes, so the method does not return while the
            // details are on screen.
            if (!_pw.IsActive)
                _pw.ShowDialog();
        }
        #endregion

        #region Datagrid events
        private void DataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            //Need to get the data from the datagrid sender override the MainViewModelSelected to override anything bound by another selection like the Delete button
            TabControl tabControl = e.OriginalSource as TabControl;

            DataGrid dg = sender as DataGrid;
            if (dg != null)
            {
                //Ignore edit cell selection change in a datagrid
                if (tabControl == null && dg.SelectedItems.Count > 0)
                { e.Handled = true; }

                // Every selected item is cast to ProblemViewModel, and Cast throws if any item is
                // of another type. The whole list replaces the selection on the DataContext, so a
                // multi-row selection reaches the view model intact.
                List<ProblemViewModel> lpvm = dg.SelectedItems.Cast<ProblemViewModel>().ToList();
                ((MainViewModel)DataContext).SelectedProblemViewModels = lpvm;
            }
        }

        private void InactiveTab_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Reloads the inactive problems each time the mouse button is released over the tab,
            // not only on the first visit.
            _mvm.LoadInactiveProblems();
        }

        #region Toolbar menu events
        private void OnsetDateVisible_Click(object sender, RoutedEventArgs e)
        {
            // Each toolbar handler flips one column-visibility flag on the view model, so clicking
            // twice restores the previous state.
            _mvm.IsOnsetDateVisible = !_mvm.IsOnsetDateVisible;
        }

        private void CommentsVisible_Click(object sender, RoutedEventArgs e)
        {
            _mvm.IsCommentsVisible = !_mvm.IsCommentsVisible;
        }

        private void FreqVisible_Click(object sender, RoutedEventArgs e)
        {
            _mvm.IsFreqVisible = !_mvm.IsFreqVisible;
        }

        private void PHxVisible_Click(object sender, RoutedEventArgs e)
        {
            _mvm.IsPHxVisible = !_mvm.IsPHxVisible;
        }

        private void PIPVisible_Click(object sender, RoutedEventArgs e)
        {
            _mvm.IsPIPVisible = !_mvm.IsPIPVisible;
        }

        private void IPVisible_Click(object sender, RoutedEventArgs e)
        {
            _mvm.IsIPVisible = !_mvm.IsIPVisible;
        }

        private void POVVisible_Click(object sender, RoutedEventArgs e)
        {
            _mvm.IsPOVVisible = !_mvm.IsPOVVisible;
        }

        private void ICDVisible_Click(object sender, RoutedEventArgs e)
        {
            _mvm.IsICDVisible = !_mvm.IsICDVisible;
        }
        #endregion

        #region Context menu events
        private void TabItem_ContextMenuClosing(object sender, ContextMenuEventArgs e)
        {
            //Since this event gets fired whenever any of the tabs context menus is closed we need to reload
            _mvm.LoadProblems();
        }
        #endregion
        #endregion

        #region IComparer
        /// <summary>
        /// Three-key comparer: priority first, then status name, then provider narrative, with
        /// every key following Direction. For example, ascending with priorities 1, null and 3
        /// gives 1, 3, then the null row; descending gives the null row, 3, then 1.
        /// </summary>
        public class MultiColumnSort : IComparer
        {
            public MultiColumnSort(ListSortDirection direction)
            {
               this.Direction = direction;
            }

            public ListSortDirection Direction { get; private set; }

            /// <summary>
            /// Swaps the arguments when not ascending, so the same call yields the reversed order.
            /// The comparison ignores case, uses the invariant culture, and ranks null before any
            /// string.
            /// </summary>
            private int StringCompare(string s1, string s2)
            {
                if (this.Direction != ListSortDirection.Ascending)
                {
                    return String.Compare(s2, s1, StringComparison.InvariantCultureIgnoreCase);
                }
                return String.Compare(s1, s2, StringComparison.InvariantCultureIgnoreCase);
            }

            public int Compare(object x, object y)
            {
                int result;
                if(this.Direction == ListSortDirection.Ascending)
                {
                    ProblemViewModel pvm_x = x as ProblemViewModel;
                    ProblemViewModel pvm_y = y as ProblemViewModel;

                    // A null priority is mapped to 999, so it sorts after lower priorities when
                    // ascending and ahead of them when descending.
                    int piorityX = pvm_x.Priority ?? 999;
                    int piorityY = pvm_y.Priority ?? 999;
                    result = piorityX.CompareTo(piorityY);

                    if (result == 0)
                    {
                        // Status is checked only to break a priority tie, and StringCompare
                        // already applies the direction.
                        string sx = pvm_x.Problem.Status.Name;
                        string sy = pvm_y.Problem.Status.Name;
                        result = StringCompare(sx, sy);
                    }

                    // Narrative is the last tie-breaker; it is compared x first here, and y first
                    // in the descending branch.
                    if (result == 0)
                    {
                        //sort alphabetically
                        result = string.Compare(pvm_x.ProviderNarrative, pvm_y.ProviderNarrative, StringComparison.InvariantCultureIgnoreCase);
                    }
                }
                else
                {
                    ProblemViewModel pvm_x = x as ProblemViewModel;
                    ProblemViewModel pvm_y = y as ProblemViewModel;

                    int piorityX = pvm_x.Priority ?? 999;
                    int piorityY = pvm_y.Priority ?? 999;
                    // Operands are swapped so higher priorities come first.
                    result = piorityY.CompareTo(piorityX);

                    if (result == 0)
                    {
                        string sx = pvm_x.Problem.Status.Name;
                        string sy = pvm_y.Problem.Status.Name;
                        result = StringCompare(sx, sy);
                    }

                    if (result == 0)
                    {
                        //sort alphabetically
                        result = string.Compare(pvm_y.ProviderNarrative, pvm_x.ProviderNarrative, StringComparison.InvariantCultureIgnoreCase);
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Single-key comparer chosen by the clicked column's header text; every key follows
        /// Direction.
        /// </summary>
        public class ColumnSort : IComparer
        {
            public ColumnSort(ListSortDirection direction, DataGridColumn column)
            {
                this.Direction = direction;
                this.Column = column;
            }

            public ListSortDirection Direction { get; private set; }
            public DataGridColumn Column { get; private set; }

            private int StringCompare(string s1, string s2)
            {
                if (this.Direction != ListSortDirection.Ascending)
                {
                    return String.Compare(s2, s1, StringComparison.InvariantCultureIgnoreCase);
                }
                return String.Compare(s1, s2, StringComparison.InvariantCultureIgnoreCase);
            }

            /// <summary>
            /// Ascending puts false before true, because bool.CompareTo ranks false lower;
            /// descending reverses that.
            /// </summary>
            private int BoolCompare(bool b1, bool b2)
            {
                if (this.Direction == ListSortDirection.Ascending)
                {
                    return b1.CompareTo(b2);
                }
                return b2.CompareTo(b1);
            }

            int IComparer.Compare(object x, object y)
            {
                // The direct casts throw for any other item type, and they run before the try
                // block, so that exception is not caught here.
                ProblemViewModel pvm_x = (ProblemViewModel)x;
                ProblemViewModel pvm_y = (ProblemViewModel)y;

                int result;
                try
                {
                    // Matches on the header caption, not on SortMemberPath, so a header must equal
                    // one of these strings exactly to sort. A header that is not a string makes
                    // the cast throw, which is caught below.
                    switch ((string)Column.Header)
                    {
                        case "IEN":
                            // IEN is converted to int before comparing.
                            int ix = (int)pvm_x.Problem.IEN;
                            int iy = (int)pvm_y.Problem.IEN;
                            result = this.Direction == ListSortDirection.Ascending ? ix.CompareTo(iy) : iy.CompareTo(ix);
                            break;

                        case "Status":
                            string statusX = pvm_x.Problem.Status.Name;
                            string statusY = pvm_y.Problem.Status.Name;
                            result = StringCompare(statusX, statusY);
                            break;

                        case "Provider Narrative":
                            string narrativeX = pvm_x.ProviderNarrative;
                            string narrativeY = pvm_y.ProviderNarrative;
                            result = StringCompare(narrativeX, narrativeY);
                            break;

                        case "Priority":
                            int piorityX = pvm_x.Priority ?? 999;
                            int piorityY = pvm_y.Priority ?? 999;
                            result = this.Direction == ListSortDirection.Ascending ? piorityX.CompareTo(piorityY) : piorityY.CompareTo(piorityX);
                            break;

                        case "Onset Date":
                            // A missing onset date becomes IPDate.MinValue, so undated problems
                            // come first when ascending and last when descending.
                            IPDate idx = pvm_x.OnsetDate ?? IPDate.MinValue;
                            IPDate idy = pvm_y.OnsetDate ?? IPDate.MinValue;
                            result = this.Direction == ListSortDirection.Ascending ? IPDate.Compare(idx, idy) : IPDate.Compare(idy, idx);
                            break;

                        case "Comments":
                            string commentsX = pvm_x.Comments;
                            string commentsY = pvm_y.Comments;
                            result = StringCompare(commentsX, commentsY);
                            break;

                        case "PHx":
                            bool phxX = pvm_x.IsPersonalHistory;
                            bool phxY = pvm_y.IsPersonalHistory;
                            result = BoolCompare(phxX, phxY);
                            break;

                        case "PIP":
                            bool pipX = pvm_x.IsPrenatal;
                            bool pipY = pvm_y.IsPrenatal;
                            result = BoolCompare(pipX, pipY);
                            break;

                        case "IP":
                            bool ipX = pvm_x.IsDBInpatientDx;
                            bool ipY = pvm_y.IsDBInpatientDx;
                            result = BoolCompare(ipX, ipY);
                            break;

                        case "ICD":
                            string icdX = pvm_x.Problem.CombinedICD;
                            string icdY = pvm_y.Problem.CombinedICD;
                            result = StringCompare(icdX, icdY);
                            break;

                        case "POV":
                            bool povX = pvm_x.IsPOV;
                            bool povY = pvm_y.IsPOV;
                            result = BoolCompare(povX, povY);
                            break;

                        case "Freq":
                            int fx = (int)pvm_x.Problem.Frequency;
                            int fy = (int)pvm_y.Problem.Frequency;
                            result = this.Direction == ListSortDirection.Ascending ? fx.CompareTo(fy) : fy.CompareTo(fx);
                            break;

                        // Any header not listed here makes all rows compare as equal.
                        default:
                            result = 0;
                            break;
                    }  
                }
                catch (Exception err)
                {
                    // The failing pair is reported and then treated as equal, so the sort can
                    // carry on.
                    Utility.ShowError("Comparer Error: " + Column.Header + "\r\r" + err.StackTrace, "MainViewModel Comparer");
                    return 0;
                }
                return result;
            }
        }
        #endregion
    }
}
