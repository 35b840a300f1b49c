/*
 * Shows the RPMS and source (CCDA) adverse reactions that the caller flagged IsSelected in two
 * grids, and turns context-menu choices into reconciliation actions on a reconciled list and data
 * grid that the caller owns. These are changed in place. The constructor copies the flagged items
 * and clears their flags; OK and Cancel set the flags on every shown item before closing the host
 * window. RPMS actions stamp an action text on the first reconciled row whose causative agent
 * matches case-insensitively, then refresh the grid. Source actions either open the edit dialog or
 * add a "don't add" marker, adding a new reconciled row when none matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using sydeLor.ViewModel;
using sydeLor.ViewModel.Allergies;
using CSS_Patient;
using MSC.VC.Common;
using VB = Microsoft.VisualBasic;
using WB = Microsoft.Win32;
using sydeLor.Service;
using Microsoft.Windows.Controls;
using DataGrid = Microsoft.Windows.Controls.DataGrid;


namespace sydeLor.Views.Allergies
{
    /// <summary>
    /// ViewAllergyDetails view - shows the contents of the source and rpms ViewModels
    /// and provides the context menu, etc (most user actions are handled within this view).
    /// </summary>
    public partial class ViewAllergyDetails 
    {
        /// <summary>
        /// Its UnlockedVisitSelected flag decides whether any context-menu item is enabled.
        /// </summary>
        private readonly CIRPaneViewModel _cirPaneVM;
        /// <summary>
        /// Reads VCInit.VCPatient() again on each access rather than caching it.
        /// </summary>
        private ICSS_Patient Patient { get { return VCInit.VCPatient(); } }
        private readonly AllergyRpcCalls _allergyRpcCalls = AllergyRpcCalls.Get();
        /// <summary>
        /// Holds only the RPMS items flagged at construction; it is the RPMS grid's ItemsSource.
        /// </summary>
        private readonly List<RPMSAdverseViewModel> _rpmsAllergyVm;
        /// <summary>
        /// Holds only the source items flagged at construction; it is the source grid's
        /// ItemsSource.
        /// </summary>
        private readonly List<SourceAdverseReactionViewModel> _srcAllergyVm;
        /// <summary>
        /// Caller's reconciled list; the edit dialogs receive it, and the don't-add path may append
        /// to it.
        /// </summary>
        private readonly List<ReconciledAdverseViewModel> _reconciledAdverseViewModel;
        /// <summary>
        /// Grid that shows the reconciled rows; handlers walk its Items and call Refresh after
        /// editing rows.
        /// </summary>
        private readonly DataGrid _reconciledDataGrid;

        public ViewAllergyDetails(CIRPaneViewModel cirPaneVM, IEnumerable<RPMSAdverseViewModel> rpmsAllergyViewModel, IEnumerable<SourceAdverseReactionViewModel> sourceAllergyViewModel, 
                                    List<ReconciledAdverseViewModel> reconciledAdverseViewModel, ref DataGrid reconciledAdverseDataGrid)
        {
            InitializeComponent();
            _cirPaneVM = cirPaneVM;
            _reconciledAdverseViewModel = reconciledAdverseViewModel;
            _reconciledDataGrid = reconciledAdverseDataGrid;
            // The header label is left unchanged when the patient has no name.
            if (!string.IsNullOrEmpty(Patient.Name))
                PatientInfo.Content = "Patient: " + Patient.Name + " | HR#: " + Patient.HRN;
            //initiation
            _rpmsAllergyVm = new List<RPMSAdverseViewModel>();
            _srcAllergyVm = new List<SourceAdverseReactionViewModel>();
            // On an exception a message box is shown, and the grids bind whatever had been copied
            // up to that point.
            try
            {
                foreach (var tmp in rpmsAllergyViewModel.Where(a => a.IsSelected))
                    _rpmsAllergyVm.Add(tmp);

                foreach (var tmp in sourceAllergyViewModel.Where(a => a.IsSelected))
                    _srcAllergyVm.Add(tmp);
            }
            catch (Exception e)
            {
                MessageBox.Show((e.InnerException ?? e).ToString());

            }
            RpmsAllergyGrid.ItemsSource = _rpmsAllergyVm;
            SourceAllergyGrid.ItemsSource = _srcAllergyVm;
            // Clears IsSelected on every item now shown in either grid.
            SelectItems(false);

        }
        private void AllergyChangeActionHandler(object sender, RoutedEventArgs e)
        {


        }

        private void AllergyDiscontinueActionHandler(object sender, RoutedEventArgs e)
        {


        }

        private void AllergyHistoryActionHandler(object sender, RoutedEventArgs e)
        {


        }

        private void AllergyRenewActionHandler(object sender, RoutedEventArgs e)
        {

        }
        private void ViewDetailsOK_Click(object sender, RoutedEventArgs e)
        {
            // Sets IsSelected to true on every shown item; CancelAll_Click does the same, so both
            // buttons leave the same flag state.
            SelectItems(true);
            Window win = Window.GetWindow(this);
            if (win != null)
                win.Close();
        }
        private void CancelAll_Click(object sender, RoutedEventArgs e)
        {
            SelectItems(true);
            Window win = Window.GetWindow(this);
            if (win != null)
                win.Close();

        }

        private void RpmsARChangeActionHandler(object sender, RoutedEventArgs e)
        {
            var dataGrid = RpmsAllergyGrid;
            // Uses SelectedItem, while the other RPMS handlers read CurrentItem.
            var rpmsAdverseViewModel = (RPMSAdverseViewModel)dataGrid.SelectedItem;

            var view = new AdverseReactionEditView();
            // Passes the RPMS item with a null source item; the CCDA add path passes the reverse.
            var viewModel = new AdverseReactionEditViewModel(_reconciledAdverseViewModel, rpmsAdverseViewModel, null)
            {
                Title = Keys.WindowTitles.EditAdverseReaction, 
                Owner = view,
                Action = "RPMS: Changed",
                CloseCallback = () => view.Close()
            };
            view.DataContext = viewModel;
            // The edit dialog is shown modally over this view's parent window.
            view.ShowDialog((Window)Parent);
        }
        
        private void CdaArContextMenu_OnOpened(object sender, RoutedEventArgs e)
        {
            // The source menu only gets its items enabled or disabled; its visibility is never
            // changed here.
            EnableDisableContextMenuOptions(sender, SourceAllergyGrid.SelectedItems.Count);
        }

        private void RpmsArContextMenu_OnOpened(object sender, RoutedEventArgs e)
        {
            EnableDisableContextMenuOptions(sender, RpmsAllergyGrid.SelectedItems.Count);

            var contextMenu = sender as ContextMenu;
            var dataGrid = RpmsAllergyGrid;
            // Visibility follows the grid's current row, which need not be the only selected one.
            var adverseReactions = (RPMSAdverseViewModel)dataGrid.CurrentItem;
            
            if (adverseReactions == null || contextMenu == null)
                return;
            var status = adverseReactions.Status;
            foreach (var item in contextMenu.Items)
            {
                // Status must equal the upper-cased key exactly: "ACTIVE" hides Reactivate and
                // shows Inactivate, "INACTIVE" does the reverse, and any other status leaves
                // visibility as it was.
                if (status == Keys.CirContextMenuItems.Active.ToUpper())
                {
                    if (((MenuItem)item).Header.ToString() == Keys.CirContextMenuItems.Reactivate)
                        ((MenuItem)item).Visibility = Visibility.Collapsed;
                    else if (((MenuItem)item).Header.ToString() == Keys.CirContextMenuItems.Inactivate)
                        ((MenuItem)item).Visibility = Visibility.Visible;
                }
                else if (status == Keys.CirContextMenuItems.Inactive.ToUpper())
                    if (((MenuItem)item).Header.ToString() == Keys.CirContextMenuItems.Inactivate)
                        ((MenuItem)item).Visibility = Visibility.Collapsed;
                    else if (((MenuItem)item).Header.ToString() == Keys.CirContextMenuItems.Reactivate)
                        ((MenuItem)item).Visibility = Visibility.Visible;
            }
            
        }

        private void EnableDisableContextMenuOptions(object sender, int selectedCount)
        {
            var contextMenu = sender as ContextMenu;

            if (contextMenu != null)
                foreach (var item in contextMenu.Items)
                    ((MenuItem)item).IsEnabled = _cirPaneVM.UnlockedVisitSelected && selectedCount > 0;
        }

        private void RpmsARReviewedNoActionHandler(object sender, RoutedEventArgs e)
        {
        }

        private void RpmsArEnteredInErrorActionHandler(object sender, RoutedEventArgs e)
        {
            var dataGrid = RpmsAllergyGrid;
            var rpmsAdverseViewModel = (RPMSAdverseViewModel)dataGrid.CurrentItem;

            if (rpmsAdverseViewModel == null)
                return;
            // The default response is a single space, so accepting the prompt unchanged returns "
            // ", which is not empty.
            var result = VB.Interaction.InputBox("If " + rpmsAdverseViewModel.CausativeAgent + " was Entered in Error, please provide a comment", "Entered in Error", " ", -1, -1);
            // Interaction.InputBox returns an empty string when the user cancels, so nothing
            // changes in that case.
            if (result.Length == 0)
                return;
            // Only the first row whose causative agent matches case-insensitively is updated; if
            // none matches, only the refresh runs.
            foreach (ReconciledAdverseViewModel item in _reconciledDataGrid.Items)
            {
                if (item.CausativeAgent.ToUpper() != rpmsAdverseViewModel.CausativeAgent.ToUpper())
                    continue;
                item.Action = "RPMS: Entered In Error";
                item.EnteredInErrorComment = result;
                break;
            }
            // Rows were edited in place, so the grid must re-read its items to show the new Action
            // text.
            _reconciledDataGrid.Items.Refresh();
        }

        private void RpmsArReactivateHandler(object sender, RoutedEventArgs e)
        {
            var item = sender as MenuItem;
            var dataGrid = RpmsAllergyGrid;
            var rpmsAdverseViewModel = (RPMSAdverseViewModel)dataGrid.CurrentItem;

            if (rpmsAdverseViewModel == null || item == null)
                return;
            // Same matching rule as Entered in Error: first case-insensitive agent match, no
            // comment prompt.
            foreach (ReconciledAdverseViewModel tmp_item in _reconciledDataGrid.Items)
            {
                if (tmp_item.CausativeAgent.ToUpper() != rpmsAdverseViewModel.CausativeAgent.ToUpper())
                    continue;
                tmp_item.Action = "RPMS: Reactivate";
                break;
            }
            _reconciledDataGrid.Items.Refresh();
        }

        private void RpmsArInactivateHandler(object sender, RoutedEventArgs e)
        {

        }

        private void RpmsArInactivateReason1(object sender, RoutedEventArgs e)
        {
            var item = sender as MenuItem;
            var dataGrid = RpmsAllergyGrid;
            var rpmsAdverseViewModel = (RPMSAdverseViewModel)dataGrid.CurrentItem;
            if (rpmsAdverseViewModel == null || item == null)
                return;
            // Marks the first matching reconciled row with the "No Longer Allergic" inactivation
            // reason.
            foreach (ReconciledAdverseViewModel tmp_item in _reconciledDataGrid.Items)
            {
                if (tmp_item.CausativeAgent.ToUpper() != rpmsAdverseViewModel.CausativeAgent.ToUpper())
                    continue;
                tmp_item.Action = "RPMS: Inactivate No Longer Allergic";
                break;
            }
            _reconciledDataGrid.Items.Refresh();
        }

        private void RpmsArInactivateReason2(object sender, RoutedEventArgs e)
        {
            var item = sender as MenuItem;
            var dataGrid = RpmsAllergyGrid;
            var rpmsAdverseViewModel = (RPMSAdverseViewModel)dataGrid.CurrentItem;
            if (rpmsAdverseViewModel == null || item == null)
                return;
            // Marks the first matching reconciled row with the "Reaction is Tolerable"
            // inactivation reason.
            foreach (ReconciledAdverseViewModel tmp_item in _reconciledDataGrid.Items)
            {
                if (tmp_item.CausativeAgent.ToUpper() != rpmsAdverseViewModel.CausativeAgent.ToUpper())
                    continue;
                tmp_item.Action = "RPMS: Inactivate Reaction is Tolerable";
                break;
            }
            _reconciledDataGrid.Items.Refresh();
        }

        private void CdaArAddActionMenuItemHandler(object sender, RoutedEventArgs e)
        {
            var sourceAdverseReactionViewModel = (SourceAdverseReactionViewModel)SourceAllergyGrid.SelectedItem;
            var dontAddRedundant = false;

            // The flag becomes true if any reconciled entry with the same agent already carries
            // either don't-add marker in its Action.
            foreach (ReconciledAdverseViewModel item in _reconciledAdverseViewModel)
                if (item.CausativeAgent.ToUpper() == sourceAdverseReactionViewModel.CausativeAgent.ToUpper())
                    if (item.Action.Contains(Keys.MenuOptions.DontAddNotClinicallySignificant) ||
                        item.Action.Contains(Keys.MenuOptions.DontAddRedundant))
                        dontAddRedundant = true;

            // The duplicate check is skipped for agents marked don't-add, so such an agent can
            // still be opened for adding.
            if (!dontAddRedundant && _allergyRpcCalls.AdverseReactionExists(sourceAdverseReactionViewModel.CausativeAgent.ToUpper(), _reconciledAdverseViewModel))
            {
                MessageBox.Show("An entry already exists for " + sourceAdverseReactionViewModel.CausativeAgent + ".");
                return;
            }

            var view = new AdverseReactionEditView();
            // CanAdd carries the don't-add flag into the dialog.
            var viewModel = new AdverseReactionEditViewModel(_reconciledAdverseViewModel, null, sourceAdverseReactionViewModel)
            {
                Title = Keys.WindowTitles.EditAdverseReaction,   
                Owner = view,
                Action = "CCDA: Add",
                CanAdd = dontAddRedundant,
                CloseCallback = () => view.Close() 
            };
            view.DataContext = viewModel;
            view.ShowDialog((Window)Parent);
        }

        private void CdaArDontAddRedundantActionHandler(object sender, RoutedEventArgs e)
        {
            UpdateReconciledActionWithCcdaDontAdd(Keys.MenuOptions.DontAddRedundant);
        }

        private void CdaArDontAddNotSignificantActionHandler(object sender, RoutedEventArgs e)
        {
            UpdateReconciledActionWithCcdaDontAdd(Keys.MenuOptions.DontAddNotClinicallySignificant);
        }

        /// <summary>
        /// Finds a reconciled row for the grid's current source item, either by full agent name or
        /// by the same first word. For example, "Penicillin G" and "penicillin V" match because
        /// both start with "penicillin". The matching row gets exactly one don't-add marker; if no
        /// row matches, a new row is created.
        /// </summary>
        private void UpdateReconciledActionWithCcdaDontAdd(string actionMessage)
        {
            var dataGrid = SourceAllergyGrid;
            var has_na_comment = false;
            var sar = (SourceAdverseReactionViewModel)dataGrid.CurrentItem;
            foreach (ReconciledAdverseViewModel item in _reconciledDataGrid.Items)
            {
                var is_used = false;
                var tmp1 = item.CausativeAgent.Trim().Split(' ');
                var tmp2 = sar.CausativeAgent.Trim().Split(' ');

                // The first-word comparison is case-insensitive and ignores leading and trailing
                // spaces.
                if (tmp1[0].ToUpper() == tmp2[0].ToUpper())
                    is_used = true;
                if (item.CausativeAgent.ToUpper() == sar.CausativeAgent.ToUpper() || is_used)
                {
                    // The "/Don't Add" suffixes are removed from the matching row only.
                    item.Action = item.Action.Replace("/" + Keys.MenuOptions.DontAddNotClinicallySignificant, "");
                    item.Action = item.Action.Replace("/" + Keys.MenuOptions.DontAddRedundant, "");

                    // If the marker is already present after stripping, the method returns without
                    // refreshing the grid.
                    if (item.Action.Contains(actionMessage))
                        return;
                    // For example, an Action of "X/A" given marker B becomes "X/B", because any
                    // old marker was stripped first.
                    item.Action = item.Action + "/" + actionMessage;

                    has_na_comment = true;
                    // Only the first matching row is changed.
                    break;
                }
            }
            if (sar == null)
                return;

            // With no match, a new row is built from the source item's agent, allergy type and
            // reaction, with the marker as its action.
            if (!has_na_comment)
            {
                _reconciledAdverseViewModel.Add(new ReconciledAdverseViewModel
                {
                    CausativeAgent = sar.CausativeAgent,
                    Event = sar.TypeOfAllergy,
                    SignsSymptoms = sar.Reaction,
                    Action = actionMessage
                });
            }
            // The grid is rebound to the list before refreshing, so a newly added row is shown.
            _reconciledDataGrid.ItemsSource = _reconciledAdverseViewModel;
            _reconciledDataGrid.Items.Refresh();
        }
        /// <summary>
        /// Applies the same flag to every item in both copied lists.
        /// </summary>
        private void SelectItems(bool selected)
        {
            foreach (var item in _rpmsAllergyVm)
                item.IsSelected = selected;
            foreach (var item in _srcAllergyVm)
                item.IsSelected = selected;
        }
    }
}
