/*
 * Details panel view model for medication reconciliation, pairing RPMS and source medication view
 * models through the DetailsViewModel base. It re-exposes the injected provider's action commands
 * under Meds names. Pending actions collect in PendingMedsViewModels. On save they are merged into
 * the reconciled list passed to the constructor, and any earlier action for the same medication is
 * cancelled and replaced. On cancel, every pending action is cancelled through MedsOrderProcessor.
 */
using sydeLor.Service;
using sydeLor.Service.Helpers;
using CDACommon.Service.Message;
using System;
using System.Collections.Generic;
using System.Windows.Input;
namespace sydeLor.ViewModel.Medications {
    public class MedDetailsViewModel : DetailsViewModel<RPMSMedViewModel, SourceMedicationViewModel> {
        private IProvideMedicationReconcileCommands _medCommandProvider;
        private IList<ReconciledMedicationsViewModel> _reconciledMedications;
        private List<ReconciledMedicationsViewModel> _pendingMedsViewModels = new List<ReconciledMedicationsViewModel>();

        public MedDetailsViewModel(IProvideMedicationReconcileCommands commandProvider,
            IEnumerable<RPMSMedViewModel> rpmsObjects,
            IEnumerable<SourceMedicationViewModel> sourceObjects,
            IList<ReconciledMedicationsViewModel> reconciledMedsList)
            : base(commandProvider, rpmsObjects, sourceObjects) {
            _medCommandProvider = commandProvider;
            // Kept by reference, so saving edits the caller's list in place and that list must
            // accept additions and replacements.
            _reconciledMedications = reconciledMedsList;
        }
        public ICommand MedsAddNVCommand {
            get {
                return _medCommandProvider.MedsAddNVCommand;
            }
        }
        public ICommand MedsAddOPCommand {
            get {
                return _medCommandProvider.MedsAddOPCommand;
            }
        }
        /// <summary>
        /// Maps to the provider's RPMS change command; this and the discontinue, duplicate and
        /// reviewed commands below rename provider commands rather than adding behavior.
        /// </summary>
        public ICommand MedsChangeCommand {
            get {
                return _medCommandProvider.RpmsChangeCommand;
            }
        }
        public ICommand MedsDiscontinueCommand {
            get {
                return _medCommandProvider.MedsDiscontinueCommand;
            }
        }
        public ICommand MedsDontAddDiscontinueCommand {
            get {
                return _medCommandProvider.SourceDoNotAddDiscontinueCommand;
            }
        }
        public ICommand MedsDontAddDuplicateCommand {
            get {
                return _medCommandProvider.SourceDoNotAddRedundantCommand;
            }
        }
        public ICommand MedsRenewCommand {
            get {
                return _medCommandProvider.MedsRenewCommand;
            }
        }
        public ICommand MedsReviewedNoActionCommand {
            get {
                return _medCommandProvider.RpmsReviewedNoActionCommand;
            }
        }
        public List<ReconciledMedicationsViewModel> PendingMedsViewModels {
            get {
                return _pendingMedsViewModels;
            }
            set {
                _pendingMedsViewModels = value;
                NotifyPropertyChanged("PendingMedsViewModels");
            }
        }
        /// <summary>
        /// Override hook for the base class's cancel step, which drops every pending action.
        /// </summary>
        protected override void BeforeCancel() {
            CancelPendingMedications();
        }
        /// <summary>
        /// Override hook for the base class's save step, which folds pending actions into the
        /// reconciled list.
        /// </summary>
        protected override void BeforeSave() {
            SavePendingMedications();
        }
        private void CancelPendingMedications() {
            // The pending list is not cleared here, so it still holds the cancelled entries
            // afterwards.
            foreach (var rm in PendingMedsViewModels)
                MedsOrderProcessor.CancelReconciledAction(rm);
        }
        private void SavePendingMedications() {
            try {
                foreach (var pm in PendingMedsViewModels) {
                    // Looks for an entry already in the reconciled list for the same medication;
                    // with none, the pending action is simply appended.
                    var prev = MedicationHelpers.FindReconciledMed(pm, _reconciledMedications);
                    if (prev == null)
                        _reconciledMedications.Add(pm);
                    else {
                        // The index is taken before the old action is cancelled, so the new action
                        // keeps its position; for example, a match at index 2 is replaced at index
                        // 2 and the list length does not change.
                        var pos = _reconciledMedications.IndexOf(prev);
                        // Cancelling the earlier action before overwriting it leaves a single
                        // action per medication.
                        MedsOrderProcessor.CancelReconciledAction(prev);
                        this._reconciledMedications[pos] = pm;
                    }
                }                
            }
            catch (Exception ex) {
                // The error is shown and swallowed, and actions merged before the failure stay in
                // the list, so it can be left partly updated.
                MessageService.ErrorMessage(ex);
            }
        }
    }
}
