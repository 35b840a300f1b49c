/*
 * Lets the user act on the selected RPMS and source medications and collect the results before
 * committing them. The constructor keeps only the selected items, clears their IsSelected flags
 * and binds them to two grids. Context-menu actions pass these lists to MedsOrderProcessor, which
 * adds results to a pending list. OK merges the pending results into the reconciled list the
 * caller passed in. Cancel undoes each pending action through the processor instead. Both buttons
 * set the flags back to true and close the window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using sydeLor.Service.Helpers;
using sydeLor.ViewModel;
using sydeLor.ViewModel.Medications;
using DataGrid = Microsoft.Windows.Controls.DataGrid;

namespace sydeLor.Views
{
    public partial class ViewDetails
    {
        #region Member Variables
        private readonly CIRPaneViewModel _cirPaneVM;
        private readonly List<RPMSMedViewModel> _rpmsMedsViewModels = new List<RPMSMedViewModel>(); 
        private readonly List<SourceMedicationViewModel> _sourceMedsViewModels = new List<SourceMedicationViewModel>();
        /// <summary>
        /// Holds only the results of actions taken in this window, and nothing else adds to it
        /// here. It is not cleared on either exit path.
        /// </summary>
        private readonly List<ReconciledMedicationsViewModel> _pendingMedsViewModels = new List<ReconciledMedicationsViewModel>();
        /// <summary>
        /// The caller's own list, so OK changes it in place for the caller.
        /// </summary>
        private readonly List<ReconciledMedicationsViewModel> _reconciledMedsViewModels;
        private readonly MedsOrderProcessor _medsOrderProcessor; 
        #endregion Member Variables

        public ViewDetails(CIRPaneViewModel cirPaneVM, IEnumerable<RPMSMedViewModel> rpmsMedsViewModels, IEnumerable<SourceMedicationViewModel> sourceMedsViewModels, List<ReconciledMedicationsViewModel> reconciledMedsViewModels, MedsOrderProcessor medsOrderProcessor)
        {
            InitializeComponent();
            _cirPaneVM = cirPaneVM;
            _medsOrderProcessor = medsOrderProcessor;
            // With no patient name the label is not set, so it keeps whatever the markup gives it.
            if (!string.IsNullOrEmpty(_medsOrderProcessor.Patient.Name))
            {
                PatientInfo.Content = "Patient: " + _medsOrderProcessor.Patient.Name + " | HR#: " + _medsOrderProcessor.Patient.HRN;
            }
            _reconciledMedsViewModels = reconciledMedsViewModels;
            try
            {
                // filter out non-selected records
                foreach (var m in rpmsMedsViewModels.Where(m => m.IsSelected))
                    _rpmsMedsViewModels.Add(m);
                foreach (var m in sourceMedsViewModels.Where(m => m.IsSelected))
                    _sourceMedsViewModels.Add(m);
            }
            catch (Exception err)
            {
                // The inner exception is shown when there is one. Either list may be left partly
                // filled, and the grids are still bound below.
                MessageBox.Show((err.InnerException ?? err).ToString());
            }

            // Clears the flags on the kept items only. Items that were not selected are already
            // false.
            SelectItems(false);
            RpmsMedicationDetailsGrid.ItemsSource = _rpmsMedsViewModels;
            SourceMedicationDetailsGrid.ItemsSource = _sourceMedsViewModels;
        }

        void CancelAll_Click(object sender, RoutedEventArgs e)
        {
            // Each pending action is undone through the processor before the flags are restored
            // and the window closes.
            foreach (var crvm in _pendingMedsViewModels)
                _medsOrderProcessor.CancelReconciledAction(crvm);
            SelectItems(true);
            var window = Window.GetWindow(this);
            if (window != null)
                window.Close();
        }

        void ViewDetailsOK_Click(object sender, RoutedEventArgs e)
        {
            // Move reconciled meds from pending collection to reconciled collection.
            // If view model already exists, clean artifacts of that view model first

            try
            {
                foreach (var crvm in _pendingMedsViewModels)
                {
                    // A match already in the reconciled list is replaced rather than added a
                    // second time.
                    var existingViewModel = DataGridHelpers.FindReconciledMed(crvm, _reconciledMedsViewModels);
                    if (existingViewModel == null)
                        _reconciledMedsViewModels.Add(crvm);
                    else
                    {
                        var medViewModelInd = _reconciledMedsViewModels.IndexOf(existingViewModel);
                        _medsOrderProcessor.CancelReconciledAction(existingViewModel);
                        // Cancelling the old action before overwriting it at the same index keeps
                        // the list order. For example, reconciled [A, B] with pending B' matching
                        // B: B's action is cancelled and the list becomes [A, B'].
                        _reconciledMedsViewModels[medViewModelInd] = crvm;
                    }
                }
            }
            catch (Exception err)
            {
                // After an error the window still closes. Pending items handled before the failure
                // stay merged.
                MessageBox.Show((err.InnerException ?? err).ToString());
            }
            SelectItems(true);
            var window = Window.GetWindow(this);
            if (window != null)
                window.Close();
        }

        void MedsChangeActionHandler(object sender, RoutedEventArgs e)
        {
            // The change, discontinue, renew and reviewed handlers act on the RPMS list. The add
            // handlers act on the source list. Every handler puts its results in the pending list.
            _medsOrderProcessor.EditSelectedMeds(_rpmsMedsViewModels, _pendingMedsViewModels);
        }

        void MedsDiscontinueActionHandler(object sender, RoutedEventArgs e)
        {
            _medsOrderProcessor.DCSelectedMeds(_rpmsMedsViewModels, _pendingMedsViewModels);
        }

        void MedsAddNVActionHandler(object sender, RoutedEventArgs e)
        {
            var menuItem = sender as MenuItem;
            if (menuItem == null)
                return;
            // The first argument is true here and false in the OP handler. That flag is the only
            // difference between the two add handlers.
            _medsOrderProcessor.AddSelectedMeds(true, _sourceMedsViewModels, _pendingMedsViewModels);
        }

        void MedsAddOPActionHandler(object sender, RoutedEventArgs e)
        {
            var menuItem = sender as MenuItem;
            if (menuItem == null)
                return;
            _medsOrderProcessor.AddSelectedMeds(false, _sourceMedsViewModels, _pendingMedsViewModels);
        }

        void RpmsContextMenu_OnOpened(object sender, RoutedEventArgs e)
        {
            // Enable state is worked out each time the menu opens, from the grid's current
            // selection count.
            EnableDisableContextMenuOptions(sender, RpmsMedicationDetailsGrid.SelectedItems.Count);
        }

        void SourceContextMenu_OnOpened(object sender, RoutedEventArgs e)
        {
            EnableDisableContextMenuOptions(sender, SourceMedicationDetailsGrid.SelectedItems.Count);
        }

        void MedsRenewActionHandler(object sender, RoutedEventArgs e)
        {
            _medsOrderProcessor.RenewSelectedMeds(_rpmsMedsViewModels, _pendingMedsViewModels);
        }

        void MedsReviewedNoActionHandler(object sender, RoutedEventArgs e)
        {
            _medsOrderProcessor.ReviewdNoActionSelectedMeds(_rpmsMedsViewModels, _pendingMedsViewModels);
        }

        void MedsDontAddDiscontinueActionHandler(object sender, RoutedEventArgs e)
        {
            // The two "don't add" actions are given both lists, unlike the other actions.
            _medsOrderProcessor.DontAddDiscontinueSelectedMeds(_sourceMedsViewModels, _rpmsMedsViewModels,
                _pendingMedsViewModels);
        }

        void MedsDontAddDuplicateActionHandler(object sender, RoutedEventArgs e)
        {
            _medsOrderProcessor.DontAddRedundantSelectedMeds(_sourceMedsViewModels, _rpmsMedsViewModels,
                _pendingMedsViewModels);
        }

        /// <summary>
        /// Sets the flag on every item in both kept lists. Items left out by the constructor's
        /// filter are not touched.
        /// </summary>
        private void SelectItems(bool selected)
        {
            foreach (RPMSMedViewModel medViewModel in _rpmsMedsViewModels)
            {
                medViewModel.IsSelected = selected;
            }
            foreach (SourceMedicationViewModel sourceMedsViewModel in _sourceMedsViewModels)
            {
                sourceMedsViewModel.IsSelected = selected;
            }

        }

        private void EnableDisableContextMenuOptions(object sender, int selectedCount)
        {
            var contextMenu = sender as ContextMenu;
            if (contextMenu != null)
            {
                foreach (MenuItem menuItem in contextMenu.Items)
                    menuItem.IsEnabled = _cirPaneVM.UnlockedVisitSelected && selectedCount > 0;
            }
        }
    }
}
