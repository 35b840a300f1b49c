/*
 * Runs the medication reconciliation actions: add, edit, renew, discontinue, cancel and mark as
 * reviewed. It opens modal dialogs and writes each outcome onto reconciled medication view models.
 * Most ordering entry points first check the encounter provider's authority with
 * CanPerformMedOrder, then take a patient-wide lock through LockForOrdering. That lock is kept in
 * static state, so later calls reuse it until UnlockPatient releases it. Per-order actions then
 * validate the action with the server, lock the order itself, and show order-check and DEA/CII
 * results before opening a dialog. Only a dialog that closes with a result causes the new
 * MedsOrder, action code and order IDs to be written to the reconciled item; other paths unlock
 * the order again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using sydeLor.Model;
using sydeLor.Model.Medications;
using sydeLor.Service;
using sydeLor.Service.Helpers;
using sydeLor.Service.Medications;
using sydeLor.Views.Medications;
using MSC.VC.Common;
using CDACommon.Service.Message;
using CDACommon.VueCentric;
using NORVOTRO.Model;
using static MSC.VC.Common.MFunctions;
using static CDACommon.VueCentric.Context;

namespace sydeLor.ViewModel.Medications
{
    // This class contains controller logic, and operates on models and view models. It deals with mechanical aspects of MVC (wiring views to
    // models and performing actions). It does no interactive calls to RPCs, and should use helper classes for any utility/calculation work (so this
    // class is as narrowly focused on the MVC aspect as possible).
    public static class MedsOrderProcessor
    {
        /// <summary>
        /// Patient handle recorded when the patient lock was last requested. UnlockPatient releases
        /// this stored handle rather than the current context patient, then resets it to 0.
        /// </summary>
        private static int LockedPatientIEN;

        /// <summary>
        /// True while the ordering lock on LockedPatientIEN is held. Because it is static, every
        /// call and dialog shares it, and LockForOrdering only asks the server for a lock while
        /// this is false.
        /// </summary>
        public static bool PatientLocked { get; private set; }
        /// <summary>
        /// Show a dialog to add a new outpatient medication. Set a view model's properties to operate said view. Lock the patient to prevent race conditions.
        /// Check keys to ensure the user has proper keys and sig settings before an order is able to be placed. 
        /// </summary>
        /// <param name="isOutside">Whether the medication order is for VA or not</param>
        /// <param name="reconciledMedicationsViewModels">The VM of reconciled meds and its properties, which includes which data should be displayed and how</param>
        /// <param name="owner">What window is holding the UI browser</param>
        /// <param name="settings">MedOrderSettings.DefaultSettings</param>
        public static void AddMed(bool isOutside, IList<ReconciledMedicationsViewModel> reconciledMedicationsViewModels, Window owner = null,
                            MedOrderSettings settings = MedOrderSettings.DefaultSettings)
        
        {
            string errorMsg;

            // Outside medications skip the authority check entirely. For other orders, errorMsg
            // carries the text of the first check that failed.
            if (!isOutside && !CanPerformMedOrder(Encounter.Provider, out errorMsg))
            {
                MessageService.ErrorMessage(errorMsg, "Ordering Restrictions");
                return;
            }

            // On failure LockForOrdering has already shown any error, so nothing more happens
            // here. On success the patient lock stays held after this method returns, until
            // UnlockPatient is called.
            if (LockForOrdering()) // Lock the patient while editing, to prevent other edits
            {
                MedicationModel med;
                MedsOrder medOrder;

                // No source medication is passed, so the dialog starts from an empty
                // MedicationModel and no RxNorm lookup or search takes place.
                if (DoMedAdd(isOutside, null, out med, out medOrder, owner, settings))
                {
                    ReconciledMedicationsViewModel reconViewModel = med.ToReconciledMedicationsViewModel();
                    // The SIG shown in the reconciled list is replaced with the SIG calculated by
                    // the saved dialog.
                    reconViewModel.Medication.SIG = med.SIGCalculated;
                    // Outside adds are recorded as AddOutside and the rest as AddOutpatient.
                    // CancelReconciledAction later reads this code through IsOrderAction to decide
                    // whether the placed order must be discontinued.
                    reconViewModel.RpmsActionCode = isOutside ? RpmsActions.AddOutside : RpmsActions.AddOutpatient;
                    reconViewModel.MedsOrder = medOrder;
                    // The medication is given the new order's ID so the reconciled row points at
                    // the order the dialog produced.
                    reconViewModel.Medication.OrderId = medOrder.ID;
                    reconciledMedicationsViewModels.Add(reconViewModel);
                }
            }
        }

        /// <summary>
        /// Add a selected medication either outpatient or VA.
        /// Check for locked orders &amp; keys before allowing an order action
        /// </summary>
        /// <param name="isNonVa"></param>
        /// <param name="sourceMedications"></param>
        /// <param name="reconciledMedicationsViewModels"></param>
        /// <param name="owner"></param>
        /// <param name="settings"></param>
        /// Adds Source Medication to session, Displays Name &amp; SIG
        public static void AddSelectedMeds(bool isNonVa, IEnumerable<SourceMedicationViewModel> sourceMedications, IList<ReconciledMedicationsViewModel> reconciledMedicationsViewModels,
                                          Window owner, MedOrderSettings settings)
        {
            // Starts as null because CanPerformMedOrder never runs on the non-VA path; a null
            // message makes the else branch below show nothing.
            string errorMsg = null;

            // Short-circuit order matters: non-VA adds bypass authorization, and the patient lock
            // is only requested once authorization has passed or been skipped.
            if ((isNonVa || CanPerformMedOrder(Encounter.Provider, out errorMsg)) && LockForOrdering())
            {
                try
                {
                    // Each selected source medication gets its own dialog, one after another. A
                    // cancelled dialog only skips that item; the loop carries on with the next.
                    foreach (var smVM in sourceMedications.Where(x => x.IsSelected))
                    {
                        MedicationModel med;
                        MedsOrder medOrder;

                        if (DoMedAdd(isNonVa, smVM, out med, out medOrder, owner, settings))
                        {
                            // The duplicate check runs only after DoMedAdd has returned true, so
                            // the dialog is shown even for a medication already on the reconciled
                            // list. Only the list entry is skipped.
                            if (MedicationHelpers.SourceMedAlreadyAddedToReconcilePane(smVM, reconciledMedicationsViewModels))
                                MessageService.InfoMessage(smVM.Medication + " has already been added to the list of reconciled medications.");
                            else
                            {
                                var reconViewModel = med.ToReconciledMedicationsViewModel();
                                reconViewModel.Medication = med;
                                reconViewModel.Medication.SIG = med.SIGCalculated;
                                reconViewModel.CcdaActionCode = isNonVa ? CcdaActions.AddedOutsideMed : CcdaActions.AddedOutpatientMed; // set action based on Dialog Type
                                // The chosen action is copied back onto the source row as well, so
                                // the source list reflects what was done with it.
                                smVM.CcdaAction = reconViewModel.CcdaActionCode;
                                reconViewModel.MedsOrder = medOrder;
                                reconViewModel.Medication.OrderId = medOrder.ID;
                                reconciledMedicationsViewModels.Add(reconViewModel);
                            }
                        }
                    }
                }
                catch (Exception ee)
                {
                    // Any exception ends the loop. Items added before it stay in the list, the
                    // remaining selected items are not processed, and the patient lock stays held.
                    MessageService.ErrorMessage(ee);
                }
            }
            else
            {
                // errorMsg is only filled when CanPerformMedOrder ran and failed, so a lock
                // failure alone adds no second message here.
                if (!string.IsNullOrEmpty(errorMsg))
                {
                    MessageService.ErrorMessage(errorMsg);
                }
            }
        }

        /// <summary>
        /// This method is called when a reconciled action is being cancelled. If the action placed an order, that order is
        /// discontinued as entered in error. For actions other than a discontinue, the order is unlocked afterwards.
        /// </summary>
        /// <param name="reconItem"></param>
        public static void CancelReconciledAction(ReconciledMedicationsViewModel reconItem)
        {
            // The "Entered in error" reason is looked up on every call, before the check below,
            // even when the item turns out to have no order action.
            string dcReason = MedsRpcCalls.GetDCReasonIEN("Entered in error");

            // Items with no order action in either code (a document medication's added order is
            // in CcdaActionCode) are left alone. This method never changes RpmsActionCode;
            // ReviewdNoActionSelectedMeds sets it afterwards.
            if (reconItem.RpmsActionCode.IsOrderAction() || reconItem.CcdaActionCode.IsOrderAction())
            {
                if (reconItem.RpmsActionCode == RpmsActions.Discontinued)
                {
                    DCOrder(reconItem.MedsOrder, dcReason);
                }
                else
                {
                    DCOrder(reconItem.MedsOrder, dcReason);
                    MedsRpcCalls.UnlockOrder(reconItem.MedsOrder);
                }
            }
        }
        
        // This iterates through the List of Meds calling the CancelReconciledAction method to remove actions from each item
        public static void CancelReconciledActions(IEnumerable<ReconciledMedicationsViewModel> reconciledMedicationsViewModels)
        {
            // Items are cancelled one at a time, and an exception from one item stops the rest.
            foreach (var reconciledMedicationsViewModel in reconciledMedicationsViewModels)
                CancelReconciledAction(reconciledMedicationsViewModel);
        }

        /// <summary>
        /// Discontinue a medication.  This is primarily intended to be used when reconciling medications 
        /// (i.e., not when initially ordering a medication and realizing your mistake).
        /// </summary>
        /// <param name="rpmsMedsViewModels"></param>
        /// <param name="reconciledMedicationsViewModels"></param>
        /// <param name="owner"></param>
        public static void DCSelectedMeds(IList<RPMSMedViewModel> rpmsMedsViewModels, IList<ReconciledMedicationsViewModel> reconciledMedicationsViewModels,
                                        Window owner)
        {
            string errMsg;

            // Unlike adding, discontinuing has no outside-medication bypass, so the authority
            // check always runs.
            if (!CanPerformMedOrder(Encounter.Provider, out errMsg))
            {
                MessageService.ErrorMessage(errMsg, "Ordering Restrictions");
                return;
            }

            var valid = true;

            if (LockForOrdering())
            {
                foreach (var selectedRpmsMed in rpmsMedsViewModels.Where(rm => rm.IsSelected))
                {
                    // The matching reconciled item is the one that receives the discontinue
                    // outcome. Its Owner is set so dialogs opened from it have a parent window.
                    var reconItem = MedicationHelpers.RPMSGetReconcileMed(selectedRpmsMed, reconciledMedicationsViewModels);
                    reconItem.Owner = owner;

                    if (LockForOrdering())
                    {
                        var medOrder = MedsRpcCalls.GetMedsOrderByMedicationModel(reconItem.Medication, true);
                                
                        // When no order is found, validation and order locking are skipped and
                        // valid stays true, so the discontinue dialog still opens. DCOrder then
                        // returns at once because the order is null.
                        if (medOrder != null)
                        {
                            string message;
                            // "DC" is the action code sent for server validation. A rejection is
                            // shown to the user and keeps the reason dialog from opening.
                            valid = ValidateOrderAction(medOrder.ID, "DC", out message);
                                    
                            if (!valid)
                                MessageService.InfoMessage(medOrder.Text + "\r\n\r\n- cannot be changed.\r\n\r\nReason: " + message, "Unable to Renew Order");
                            else
                                valid = OrderIsLocked(medOrder, "RN");
                        }

                        // The reason dialog opens only when validation and locking passed.
                        // Cancelling it leads to the unlock branch, the same as a failed check.
                        if (valid)
                            valid = ShowDiscontinue(reconItem, owner);

                        if (valid)
                        {
                            // The reason IEN comes from the choice that ShowDiscontinue stored on
                            // reconItem.DiscontinueReason when the dialog was saved.
                            DCOrder(medOrder, reconItem.DiscontinueReason.SIEN);
                            reconItem.MedsOrder = medOrder;
                            // CancelReconciledAction checks for this code later if the reconciled
                            // action is withdrawn.
                            reconItem.RpmsActionCode = RpmsActions.Discontinued;
                        }
                        else
                            MedsRpcCalls.UnlockOrder(medOrder);
                    }
                }
            }
        }

        /// <summary>
        /// Opens the medication dialog for adding a new medication, prefilled from the source medication when one is given.
        /// Uses Model Medication.cs to store properties
        /// </summary>
        /// <param name="isNonVa">VA or non VA medication</param>
        /// <param name="sourceVM"></param>
        /// <param name="medication">The saved medication. Uses Model Medications.cs as reference</param>
        /// <param name="medOrder">Stores the medications order properties. See Model Medications.MedsOrder.cs </param>
        /// <param name="owner"></param>
        /// <param name="settings">shows default settings</param>
        /// <returns>Returns true or false depending on if a medication is being saved</returns>
        public static bool DoMedAdd(bool isNonVa, SourceMedicationViewModel sourceVM, out MedicationModel medication, out MedsOrder medOrder, Window owner = null,
                                    MedOrderSettings settings = MedOrderSettings.DefaultSettings)
        {
            // saved is captured by the CloseCallback closure, so after ShowDialog returns it tells
            // whether the dialog closed with a medication.
            bool saved = false;
            medication = null;

            // The order type chosen here drives the dialog definitions that are loaded, the
            // order-check namespace and the prefill's OrderType.
            var orderType = isNonVa ? OrderType.NonVA : OrderType.Outpatient;

            var vw = new MedicationEditView {Owner = owner};

            MedicationViewModel vm;
            if (isNonVa)
            {
                // Dialog definitions for the matching order type are loaded before the view model
                // is created.
                MedsRpcCalls.LoadDialogDefinitions(OrderType.NonVA);
                vm = new MedicationViewModel(vw, MedicationViewModel.Mode.NonVa) {Title = "Add Non-VA Medication", OrderSettings = settings};
            }
            else
            {
                MedsRpcCalls.LoadDialogDefinitions(OrderType.Outpatient);
                vm = new MedicationViewModel(vw, MedicationViewModel.Mode.New) {Title = "Add Outpatient Medication", OrderSettings = settings};
            }

            // Display-time order checks appear as an info message before the dialog opens, and
            // only when order checks are enabled on the server.
            OrderCheckDisplay(MedsOrderValidation.DialogIDFromOrderType(orderType));

            // A null medication means the dialog was cancelled. Closing the window ends the modal
            // ShowDialog call further down.
            vm.CloseCallback = med =>
            {
                saved = med != null;
                vw.Close();
            };

            MedicationModel prefill;
            if (sourceVM != null)
            {
                // The prefill is built from the outside source. Its RxNorm code is resolved to an
                // orderable item, and on a match the display name becomes that item's name.
                prefill = MedicationModel.FromCdaMedViewModel(sourceVM);

                prefill.OrderableItem = MedsRpcCalls.GetOrderableByRxNorm(prefill.RxNorm);
                if (prefill.OrderableItem != null)
                    prefill.Name = prefill.OrderableItem.Str;
            }
            else
                prefill = new MedicationModel();

            // Set after both branches, so the prefill always carries the order type of the dialog.
            prefill.OrderType = orderType;
            vm.Medication = prefill;

            // A known orderable item identifies the drug, which allows a DEA/controlled-substance
            // check before the dialog is shown.
            if (!string.IsNullOrEmpty(vm.Medication.OrderableItem?.SIEN))
            {
                // New for 2.6
                var orderableItemIEN = int.Parse(prefill.OrderableItem.SIEN);
                var providerIEN = Encounter.Provider;
                var checkOverrides = false;

                // The IEN was parsed with int.Parse, so a non-numeric IEN throws out of this
                // method. Override checking is off. A warning is shown and the add continues; an
                // error is shown and the add stops with both outputs null and false returned.
                var validationResult = MedsOrderValidation.CanOrderDEA(orderableItemIEN, providerIEN, checkOverrides);
                      
                if (validationResult.Result == ResultType.Warning)
                    validationResult.ShowMessage();
                else if (validationResult.Result == ResultType.Error)
                {
                    validationResult.ShowMessage();
                    medication = null;
                    medOrder = null;
                    return false;
                }
            }
            // If we were not passed a valid OrderableItem, allow user to look in the database for matching meds
            else if (sourceVM != null)
            {
                // Reached only for a source medication whose RxNorm lookup found nothing. The user
                // is told and then picks an orderable item in the search dialog.
                MessageService.InfoMessage("The medication '" + sourceVM.Medication + "' could not be located by its RxNorm code.\n\nPlease select the correct medication manually", "Select Medication");

                vm.Medication.OrderableItem = SearchForMedInteractive(sourceVM.Medication, owner, isNonVa);
                vm.Medication = vm.Medication;

                // A cancelled search or a result without an IEN ends the add. medication is
                // already null because it was cleared at the start.
                if (string.IsNullOrWhiteSpace(vm.Medication.OrderableItem?.SIEN))
                {
                    medOrder = null;
                    return false;
                }
            }
            
            // A blank add with no orderable item reaches the dialog without any DEA check.
            vw.DataContext = vm;
            vw.ShowDialog(owner);
            // medOrder is read from the view model even when the dialog was cancelled, so callers
            // rely on it only when the method returns true.
            medOrder = vm.MedsOrder;

            // medication stays null unless the close callback saw a non-null medication.
            if (saved)
                medication = vm.Medication;

            return saved;
        }

        /// <summary>
        /// Opens the medication dialog for editing a selected/highlighted medication. Locks the patient order while editing, to prevent
        /// other edits. Unlocks if nothing was changed. Uses Model Medication.cs to store properties
        /// </summary>
        /// <param name="rmedVM"></param>
        /// <param name="medOrder">Stores the medications order properties. See Model Medications.MedsOrder.cs </param>
        /// <param name="owner"></param>
        /// <returns>Returns true or false depending on if a medication is being edited</returns>
        public static bool DoMedEdit(RPMSMedViewModel rmedVM, ref MedsOrder medOrder, Window owner)
        {
            // Set only inside the close callback, when the edit dialog returns a medication.
            bool edited = false;
            // When no current order is found, nothing is shown and the method returns false.
            var medOrderTemp = MedsRpcCalls.GetMedsOrderByMedicationModel(rmedVM.Medication, true);

            if (medOrderTemp != null)
            {
                MedsRpcCalls.LoadDialogDefinitions(rmedVM.Medication.OrderType);

                string message;
                // "XX" is the change action. ValidateOrderAction also runs the complex-order check
                // for exactly this code.
                bool valid = ValidateOrderAction(medOrderTemp.ID, "XX", out message);

                if (valid)
                    valid = OrderIsLocked(medOrderTemp, "XX");
                else
                    MessageService.InfoMessage(medOrderTemp.Text + "\r\n\r\n- cannot be changed.\r\n\r\nReason: " + message, "Unable to Change Order");

                if (valid)
                {
                    // The display-time order-check namespace follows the medication type: "PSO"
                    // for OP and "PSI" for IP. Other types show no display-time checks.
                    if (rmedVM.MedicationType == "OP")
                        OrderCheckDisplay("PSO");
                    else if (rmedVM.MedicationType == "IP")
                        OrderCheckDisplay("PSI");

                    // Fills the Package, CIIOrdering and ValidationResultDEA fields that the
                    // checks below read, using the encounter provider and the patient's inpatient
                    // status.
                    MedsRpcCalls.GetMedsOrderExtendedInfo(medOrderTemp, Encounter.Provider, Context.Patient.IsInpatient);

                    // These checks exclude each other. Disabled CII ordering blocks outright.
                    // Otherwise any DEA result is shown and blocks only when it is an Error. The
                    // IMO check runs only when neither of those applies.
                    if (medOrderTemp.Package.StartsWith("PS") && (medOrderTemp.CIIOrdering == false))
                    {
                        //show that CII ordering is disabled
                        MessageService.ErrorMessage("This facility has disabled the ordering of CII medications.\r\n" + medOrderTemp.Text, "CII ordering disabled");
                        valid = false;
                    }
                    else if (medOrderTemp.Package.StartsWith("PS") && (medOrderTemp.ValidationResultDEA.Result != ResultType.None))
                    {
                        // For 2.6: If a CII ordering is not allowed, show that result BEFORE showing the dialog
                        medOrderTemp.ValidationResultDEA.ShowMessage();

                        if (medOrderTemp.ValidationResultDEA.Result == ResultType.Error)
                            valid = false;
                    }
                    else if (!IMOActionValidation("X", medOrderTemp, ref message, 'X'))
                    {
                        MessageService.ErrorMessage(message, "Inpatient medication order on outpatient authorization required");
                        valid = false;
                    }
                }

                if (valid)
                {
                    // vm holds the view and vw holds the view model, the reverse of the naming
                    // used in DoMedAdd.
                    var vm = new MedicationEditView();
                    // The dialog works on a clone, so a cancelled edit leaves rmedVM.Medication
                    // untouched. Only a non-null close replaces it.
                    var vw = new MedicationViewModel(vm, MedicationViewModel.Mode.Edit) { Title = "Edit Medication", Medication = rmedVM.Medication.Clone() };
                    vm.DataContext = vw;

                    vw.CloseCallback = m =>
                    {
                        if (m != null)
                        {
                            rmedVM.Medication = m;
                            edited = true;
                        }
                        vm.Close();
                    };

                    vm.ShowDialog(owner);
                    // The caller's medOrder is updated through ref from whatever order the view
                    // model holds after the dialog.
                    medOrder = vw.MedsOrder;
                }

                // Every path that did not end in a saved edit, validation failures included,
                // releases the order lock.
                if (!edited)
                    MedsRpcCalls.UnlockOrder(medOrderTemp);
            }

            return edited;
        }

        /// <summary>
        /// Dont add and discontinued actions for medications which are being reconciled
        /// </summary>
        /// <param name="sourceMedications"></param>
        /// <param name="reconciledMeds"></param>
        public static void DontAddDiscontinueSelectedMeds(IList<SourceMedicationViewModel> sourceMedications, IList<ReconciledMedicationsViewModel> reconciledMeds)
        {
            // Marks the selected source medications with the Discontinued CCDA action through the
            // helper. No order is placed and no lock is taken.
            MedicationHelpers.SourceMedsSetReconcileAction(sourceMedications, reconciledMeds, CcdaActions.Discontinued);
        }


        /// <summary>
        /// Dont add and redundant actions for medications which are being reconciled
        /// </summary>
        /// <param name="sourceMedications"></param>
        /// <param name="reconciledMeds"></param>
        public static void DontAddRedundantSelectedMeds(IList<SourceMedicationViewModel> sourceMedications, IList<ReconciledMedicationsViewModel> reconciledMeds)
        {
            // Same as the discontinue variant, with the Redundant CCDA action instead.
            MedicationHelpers.SourceMedsSetReconcileAction(sourceMedications, reconciledMeds, CcdaActions.Redundant);
        }

        // looks at rpmsMedsViewModels(reference) and checks if each medication is selected. Gets the selected meds RPMS information, then displays the meds RPMS/reconciled info
        public static void EditSelectedMeds(IList<RPMSMedViewModel> rpmsMedsViewModels,
                                           IList<ReconciledMedicationsViewModel> reconciledMedicationsViewModels,
                                           Window owner)
        {
            string errorMsg;

            // Authorization is checked once for the whole batch, before any item is edited.
            if (!CanPerformMedOrder(Encounter.Provider, out errorMsg))
            {
                MessageService.ErrorMessage(errorMsg, "Ordering Restrictions");
                return;
            }

            if (LockForOrdering())
            {
                foreach (var selectedRpmsMed in rpmsMedsViewModels.Where(sm => sm.IsSelected))
                {
                    MedsOrder medOrder = null;

                    // medOrder starts as null for each item and is filled by DoMedEdit only when
                    // the edit is saved.
                    if (DoMedEdit(selectedRpmsMed, ref medOrder, owner))
                    {
                        var reconItem = MedicationHelpers.RPMSGetReconcileMed(selectedRpmsMed, reconciledMedicationsViewModels);
                        // DoMedEdit has already placed the edited medication on the RPMS row, so
                        // that model becomes the reconciled item's medication.
                        var prevMedPrefill = selectedRpmsMed.Medication;

                        reconItem.Medication = prevMedPrefill;
                        reconItem.Medication.SIG = prevMedPrefill.SIGCalculated;
                        reconItem.Status = prevMedPrefill.Status;
                        reconItem.RpmsActionCode = RpmsActions.Changed;
                        reconItem.MedsOrder = medOrder;
                        // Order matters: OriginalID and OrderAction take the pre-edit order ID
                        // before OrderId is overwritten. For example, an old ID of 100 and a new
                        // order ID of 200 give OriginalID 100, OrderAction 100 and OrderId 200.
                        reconItem.MedsOrder.OriginalID = reconItem.Medication.OrderId;
                        reconItem.Medication.OrderAction = reconItem.Medication.OrderId;
                        reconItem.Medication.OrderId = medOrder.ID;
                    }
                }
            }
        }

        /// <summary>
        /// This method performs the renew function under meds actions when reconciling medications.  It saves the information into a MedsOrder (see the method
        /// that called this).  This iterates through each medication that is being renewed, and if that medication is selected.
        /// This gets a reconciled medication/reconViewModel by calling the within-consumer-object method RPMSGetReconcileMed.
        /// Before renewing, the method validates whether the order can be renewed, an order action, an IMO order, and complex.
        /// It then checks for a SNOMED concept id for the order and asks for one if it is missing.
        /// From there, the renewal dialog box is displayed for editing. After renewing a medication the order is updated,
        /// reconViewModel.RenewFields is set to the order's renewFields, reconViewModel.MedsOrder is set to the order,
        /// and the reconViewModel.RPMSActionCode is changed to indicate the medication was renewed. 
        /// If the renew field is not set, the reconViewModel.RenewFields is null, and the order is unlocked.
        /// </summary>
        /// <param name="rpmsMedsViewModels"></param>
        /// <param name="reconciledMedicationsViewModels"></param>
        /// <param name="owner"></param>
        public static void RenewSelectedMeds(IList<RPMSMedViewModel> rpmsMedsViewModels,
                                           IList<ReconciledMedicationsViewModel> reconciledMedicationsViewModels,
                                           Window owner)
        {
            // CanPerformMedOrder is not called here. Each selected item goes through its own chain
            // of stages, and each stage runs only if valid is still true after the one before it.
            foreach (var selectedRpmsMed in rpmsMedsViewModels.Where(rm => rm.IsSelected))
            {
                // failedStage names the stage and failedStep the step within it, for the error
                // message in the outer catch. For example, an exception inside the renewal dialog
                // is reported as "the Renewal Dialog Box(1)".
                var failedStage = "";
                var failedStep = "";
                var reconItem = MedicationHelpers.RPMSGetReconcileMed(selectedRpmsMed, reconciledMedicationsViewModels);

                // Dialog definitions are loaded per item because each item's order type can
                // differ.
                MedsRpcCalls.LoadDialogDefinitions(reconItem.Medication.OrderType);
                reconItem.Owner = owner;

                var valid = LockForOrdering();

                // When the patient is not locked (LockForOrdering has shown why) or no current order
                // is found, the item is skipped without any further message.
                MedsOrder medOrder = MedsRpcCalls.GetMedsOrderByMedicationModel(reconItem.Medication, true);

                if (valid && medOrder != null)
                {
                    // The inner catches only label the stage and rethrow, so every failure reaches
                    // the outer catch, which clears the renewal fields, unlocks the order and
                    // reports.
                    try
                    {
                        MedsOrderRenewalFields renewFields = null;
                        string message;
                        try
                        {
                            failedStep = "1";
                            // "RN" is the renew action code for server validation.
                            valid = ValidateOrderAction(medOrder.ID, "RN", out message);

                        }
                        catch (Exception)
                        {
                            failedStage = "Can Renew Validation";
                            throw;
                        }

                        // The order lock is only requested after validation passes. A rejection
                        // shows the server's reason instead.
                        if (valid)
                            valid = OrderIsLocked(medOrder, "RN");
                        else
                            MessageService.InfoMessage(medOrder.Text + "\r\n\r\n- cannot be changed.\r\n\r\nReason: " + message, "Unable to Renew Order");

                        if (valid)
                        {
                            try
                            {
                                
                                failedStep = "1";
                                // Fills Package, CIIOrdering and ValidationResultDEA, which the
                                // exclusive CII, DEA and IMO chain below reads, in the same way as
                                // editing.
                                MedsRpcCalls.GetMedsOrderExtendedInfo(medOrder, Encounter.Provider, Context.Patient.IsInpatient);

                                if (medOrder.Package.StartsWith("PS") && (medOrder.CIIOrdering == false))
                                {
                                    //show that CII ordering is disabled
                                    failedStep = "2";
                                    MessageService.ErrorMessage("This facility has disabled the ordering of CII medications.\r\n" + medOrder.Text, "CII ordering disabled");
                                    valid = false;
                                }
                                else if (medOrder.Package.StartsWith("PS") && (medOrder.ValidationResultDEA.Result != ResultType.None))
                                {
                                    // For 2.6: If a CII renew is not allowed, show that result BEFORE showing the dialog
                                    medOrder.ValidationResultDEA.ShowMessage();

                                    if (medOrder.ValidationResultDEA.Result == ResultType.Error)
                                        valid = false;
                                }
                                else if (!IMOActionValidation("RENEW^", medOrder, ref message, 'C'))
                                {
                                    failedStep = "4";
                                    MessageService.ErrorMessage(message, "Inpatient medication order on outpatient authorization required");
                                    valid = false;
                                }
                               
                            }
                            catch (Exception)
                            {
                                failedStage = "Order Package & IMO";
                                throw;
                            }
                        }

                        if (valid)
                        {
                            try
                            {
                                failedStep = "1";
                                // CreateRenewFields runs the server's renew order checks and
                                // parses the order's current renewal values. OrderChecks then
                                // presents the checks and can stop the renewal.
                                renewFields = CreateRenewFields(medOrder);
                                failedStep = "2";
                                valid = MedsOrderValidation.OrderChecks(owner, renewFields.OrderChecks);
                            }
                            catch (Exception)
                            {
                                failedStage = "Order Checks";
                                throw;
                            }
                        }

                       if (valid)
                        {
                            try
                            {
                                failedStep = "1";
                                // Only orders in a package starting with "PSO" need a SNOMED
                                // concept, and only when the order has none yet.
                                if (medOrder.Package.StartsWith("PSO") && !MedsRpcCalls.DoesOrderHaveSNOMEDConceptID(medOrder.ID))
                                {
                                    failedStep = "2";
                                    var snmdLookupForm = new SNMDLookupViewModel(owner);
                                    failedStep = "3";
                                    failedStep = "4";
                                    string sctid;

                                    // When the lookup returns true, an empty concept blocks the
                                    // renewal; otherwise the outcome depends on storing the
                                    // concept on the order. When it returns false, valid is left
                                    // as it was.
                                    if (snmdLookupForm.Execute(Context.Patient.Handle.ToString(), Context.Encounter.Handle.ToString(), medOrder.ID,medOrder.Text,out sctid))
                                    {
                                        failedStep = "5";
                                        if (string.IsNullOrEmpty(sctid))
                                            valid = false;
                                        else
                                            valid = MedsRpcCalls.SnoMedPutConceptID(medOrder.ID, sctid);
                                    }

                                    failedStep = "6";
                                }
                            }
                            catch (Exception)
                            {
                                failedStage = "SNOMED Validation";
                                throw;
                            }

                        }

                        if (valid)
                        {
                            try
                            {
                                failedStep = "1";
                                // An IMO order is treated as IMO when the encounter is at a valid
                                // IMO location and dated after today. Otherwise the patient's
                                // inpatient status decides.
                                if (MedsRpcCalls.IsIMOOrder(medOrder.ID))
                                {
                                    failedStep = "2";
                                    var fmToday = DateFunctions.FMDateToDate(Context.FMToday);
                                    failedStep = "3";
                                    medOrder.TreatAsIMOOrder = (MedsRpcCalls.IsValidIMOLoc(Context.Encounter.Location, Context.Patient.Handle.ToString()))
                                        && Context.Encounter.DateTime > fmToday;

                                    failedStep = "4";
                                    if (!medOrder.TreatAsIMOOrder)
                                    {
                                        failedStep = "5";
                                        medOrder.TreatAsIMOOrder = Context.Patient.IsInpatient;
                                        failedStep = "6";
                                    }
                                }
                                // The complex flag is set for every order, IMO or not; RenewOrder
                                // reads it to choose the complex argument of the renew RPC.
                                medOrder.IsComplexOrder = MedsRpcCalls.IsComplexOrder(medOrder.ID);
                            }
                            catch (Exception)
                            {
                                failedStage = "Complex Order Validation";
                                throw;
                            }
                        }

    
                        if (valid)
                        {
                            try
                            {
                                failedStep = "1";
                                // The renewal dialog gets reconItem.Medication itself, not a
                                // clone. The result only tells whether it closed with a
                                // medication.
                                valid = ShowRenew(reconItem.Medication, owner);
                                failedStep = "2";
                            }
                            catch (Exception)
                            {
                                failedStage = "the Renewal Dialog Box";
                                throw;
                            }
                        }

                        if (valid)
                        {
                            try
                            {
                                failedStep = "1";
                                // Through ref, RenewOrder may replace medOrder for non-complex
                                // orders, so the reconciled item receives the order it returns.
                                RenewOrder(ref medOrder, renewFields);
                                failedStep = "2";

                                reconItem.RenewFields = renewFields;
                                failedStep = "3";

                                reconItem.MedsOrder = medOrder;
                                failedStep = "4";

                                reconItem.RpmsActionCode = RpmsActions.Renew;
                                failedStep = "5";

                            }
                            catch (Exception)
                            {
                                failedStage = "Order Renewal";
                                throw;
                            }
                        }
                        else
                        {
                            // Any failed stage ends here: renewal fields are cleared and the order
                            // lock is released.
                            reconItem.RenewFields = null;                
                            MedsRpcCalls.UnlockOrder(medOrder);
                        }
                    }
                    catch (Exception exc)
                    {
                        // Same cleanup as a failed stage. The message then names the stage and
                        // step, the patient and the medication, so the user knows the renewal was
                        // not saved.
                        reconItem.RenewFields = null;
                        MedsRpcCalls.UnlockOrder(medOrder);
                        var errMsg = "Error processing " + failedStage + "(" + failedStep + ")\nThe Renewal Order was not saved." +
                            "\n  Patient: " + Context.Patient.Name + "\n  Medication: " + medOrder.Medication.Name;
                        MessageService.ErrorMessage(errMsg, exc, "Renewal Error");
                    }
                }
            }
        }

        // Does a similar thing to the Cancel method (clears actions), but by RPMS selection. 
        public static void ReviewdNoActionSelectedMeds(IList<RPMSMedViewModel> rpmsMedsViewModels,
                                            IList<ReconciledMedicationsViewModel> reconciledMedicationsViewModels)
        {
            foreach (var selectedRpmsMed in rpmsMedsViewModels.Where(rm => rm.IsSelected))
            {
                var reconItem = MedicationHelpers.RPMSGetReconcileMed(selectedRpmsMed, reconciledMedicationsViewModels);

                // Items with no recorded action are skipped without a prompt.
                if (reconItem.RpmsActionCode != RpmsActions.None)
                {
                    var question = "Remove the reconciled changes for " + selectedRpmsMed.MedicationName + " ?";
                    var title = "Remove Reconciliation Change";

                    // Only an answer of Yes cancels the action and marks the item reviewed; No and
                    // Cancel leave it as it was.
                    if (MessageService.Ask(question, QuestionType.YesNoCancel, title, true) == InteractionResult.Yes)
                    {
                        CancelReconciledAction(reconItem);
                        reconItem.RpmsActionCode = RpmsActions.ReviewedNoAction;
                    }
                }
            }
        }

        // This opens the search for medication dialog in the UI browser
        public static StringId SearchForMedInteractive(string searchString, Window owner, bool isNonVa, string title = "Search Medications")
        {
            // Returns SelectedOrderableItem as it stands when the dialog closes. DoMedAdd treats a
            // result without an IEN as a cancelled search.
            var searchForMeds = new MedSearchViewModel(searchString, isNonVa) { Title = title };
            var searchForMedView = new MedSearchView { DataContext = searchForMeds };
            // The callback closes the window, which ends the modal ShowDialog call below.
            searchForMeds.CloseCallback = () => searchForMedView.Close();

            searchForMedView.ShowDialog(owner);

            return searchForMeds.SelectedOrderableItem;
        }
        public static void UnlockPatient()
        {
            // Does nothing unless a lock is held for a positive handle. Both fields are reset
            // afterwards, so a second call does nothing and the next LockForOrdering requests a
            // fresh lock.
            if (!PatientLocked || LockedPatientIEN < 1) return;
            MedsRpcCalls.UnlockPatient(LockedPatientIEN);
            LockedPatientIEN = 0;
            PatientLocked = false;
        }

        // Checks whether an action may be taken on an IMO order for the given event type
        private static bool AllowActionOnIMO(char evtTyp)
        {
            // An action is allowed when the encounter is at a valid IMO location and dated after
            // today. Inpatients have only this route; other patients are also allowed for event
            // types 'A' and 'T'.
            var allowOnIMO = false;

            // For 2.6: Check to see if IMO validation passes (replaces ValidIML method)
            var fmToday = DateFunctions.FMDateToDate(Context.FMToday);

            if (Context.Patient.IsInpatient)
            {
                if (MedsRpcCalls.IsValidIMOLoc(Context.Encounter.Location, Context.Patient.Handle.ToString())
                        && ((Context.Encounter.DateTime > fmToday)))
                    allowOnIMO = true;
            }
            else    // Outpatient & Outside meds 
            {
                if (MedsRpcCalls.IsValidIMOLoc(Context.Encounter.Location, Context.Patient.Handle.ToString())
                        && ((Context.Encounter.DateTime > fmToday)))
                    allowOnIMO = true;
                else 
                {
                    // string.Contains(char) is true only for 'A' or 'T'.
                    if ("AT".Contains(evtTyp))
                        allowOnIMO = true;
                }
            }
            
            return allowOnIMO;
        }

        /// <summary>
        /// Returns true exactly when reason is left empty; otherwise reason holds the text to show
        /// the user.
        /// </summary>
        private static bool AuthorizedToRequest(int person, out string reason)
        {
            //check the ORELSE OR OREMAS flag
            string tmpstr;

            var str = MedsRpcCalls.GetUserInfo(person);

            /* Returns:
            1. $$NAME^XUSER(DIEN)_U_  User Name
            2. DA_U_                  Internal entry number
            3. PSOTYP_U_              Provider Type (for CPRS's benefit, I think; also an OE/RR desk)
            4. PSONPI_U_              Valid NPI
            5. XUA4A7(200,DA,53.2)_U_ Provider key (PROVIDER)
            6. ORI_U_                 value of following:
                                      0 - no keys
                                      1 - ORELSE
                                      2 - OREMAS
                                      5 - ORELSE & OREMAS                          */
            reason = "";
            // Fields are split on "^", so index 4 is the fifth piece and index 5 the sixth. A
            // reply with fewer than six pieces throws, and so does a non-numeric sixth piece.
            var str2 = str.Split('^');

            if (str2[4] == "0")
                reason = "The user selected for this encounter must hold the PROVIDER key to enter orders.";
            else
            {
                // Value 0 and value 5 always refuse. Values 1 and 2 consult the ORPF RESTRICT
                // REQUESTOR parameter: 2 refuses when it is 1 or 2, and 1 refuses only when it is
                // 2. Any other value passes.
                switch (Convert.ToInt32(str2[5]))
                {
                    case 0:
                        reason = "The user selected for this encounter has no authorization to enter orders.";
                        break;
                    case 5:
                        reason = "The user selected for this encounter has conflicting security keys for order entry authorization.";
                        break;
                    case 2:
                        tmpstr = MedsRpcCalls.GetParam("ORPF RESTRICT REQUESTOR", true);
                        // Convert.ToInt32 throws on a non-numeric parameter value.
                        if (new [] {1, 2}.Contains(Convert.ToInt32(tmpstr)))
                            reason = "Holders of the ORELSE security key are not permitted to enter orders.";
                        break;
                    case 1:
                        tmpstr = MedsRpcCalls.GetParam("ORPF RESTRICT REQUESTOR", true);
                        if (Convert.ToInt32(tmpstr) == 2)
                            reason = "Holders of the OREMAS security key are not permitted to enter orders.";
                        break;
                }
            }

            return string.IsNullOrEmpty(reason);
        }

        private static bool AuthorizedUser()
        {
            // InvalidOrderKeys runs first and shows its own message when it fails. The user's
            // NoOrdering flag is only checked after it passes.
            return (!InvalidOrderKeys()) && (!User.NoOrdering);
        }

        private static bool CanPerformMedOrder(int providerIen, out string errorMsg)
        {
            // Two checks run in sequence: the server-side medication authority check, then the key
            // and parameter check. The first failure's message is returned through errorMsg.
            bool pass = MedsRpcCalls.CheckAuthForMeds(providerIen, out errorMsg);
            if (!pass)
                return false;

            pass = AuthorizedToRequest(providerIen, out errorMsg);
            if (!pass)
                return false;

            return true;
        }

        private static MedsOrderRenewalFields CreateRenewFields(MedsOrder order)
        {
            var renewFields = new MedsOrderRenewalFields();

            // The check ID keeps the part of the order ID before ";" and appends ";1", so
            // "12345;3" becomes "12345;1".
            MedsRpcCalls.DoOrderChecks(renewFields.OrderChecks, Piece(order.ID, ";") + ";1", "ORWDXC RENEW", Context.Patient.Handle.ToString());

            // The first line of the reply holds "^"-separated field values, and any further lines
            // are comment text.
            var getAnswers = MedsRpcCalls.RenewFields(order.ID);

            renewFields.Order = order;
            renewFields.OrderText = order.Text;
            var getFields = getAnswers[0];

            // For example, "2^T^T+90^3^W^15;MAIN^1" gives BaseType 2, StartTime "T", StopTime
            // "T+90", Refills 3, Pickup "W", Pharmacy 15, PharmacyName "MAIN" and CMF true.
            // Non-numeric numbers fall back to StrToIntDef's default.
            renewFields.BaseType = Utility.StrToIntDef(Piece(getFields, U));
            renewFields.StartTime = Piece(getFields, U, 2);
            renewFields.StopTime = Piece(getFields, U, 3);
            renewFields.Refills = Utility.StrToIntDef(Piece(getFields, U, 4));
            renewFields.Pickup = Piece(getFields, U, 5);
            renewFields.Pharmacy = Utility.StrToIntDef(Piece(Piece(getFields, U, 6), ";"));
            renewFields.PharmacyName = Piece(Piece(getFields, U, 6), ";", 2);
            // CMF is true for any non-zero integer.
            renewFields.CMF = Utility.StrToIntDef(Piece(getFields, U, 7)) != 0;
            // getFields is reused to gather the comment lines.
            getFields = "";

            for (var i = 1; i < getAnswers.Count; i++)
                Utility.AppendText(ref getFields, getAnswers[i]);

            renewFields.Comments = getFields;

            return renewFields;
        }

        private static void DCOrder(MedsOrder order, string reason)
        {
            if (order == null) 
                return;

            // A signature is required when one already exists for the order and its ActionOn text
            // does not contain "DC".
            var esigRequired = ESig.ExistsForOrder(order.ID) && !order.ActionOn.Contains("DC");
            // The order's current ID is kept as OriginalID before the discontinue goes out.
            order.OriginalID = order.ID;
            var provider = Encounter.Provider;

            // Signing is offered only when the encounter provider is the current user and that
            // user can sign orders. The next check withdraws it if the server says no signature is
            // needed.
            if ((provider == User.Handle) && User.CanSignOrders)
                order.CanSign = BEHESigService.TxSignState.Pass_and_Sign;
            else
                order.CanSign = BEHESigService.TxSignState.Unable_to_Sign;

            // See if above routine forget to determine whether this really needs signature and tries to force a signature
            if (MedsRpcCalls.OrderRequiresSignature(order.ID) == false && order.CanSign == BEHESigService.TxSignState.Pass_and_Sign)
                order.CanSign = BEHESigService.TxSignState.Unable_to_Sign;

            // For 2.6: Check to see if a discontinue order needs to go to an ancillary package (see ORCDAD1)
            int ancillaryFlag; //  store the ancillary flag that gets set in the RPC
            MedsRpcCalls.DCOrder(order, provider, Encounter.Location, reason, esigRequired, out ancillaryFlag);
            // The ancillary flag set by the server is kept on the order as DCType.
            order.DCType = ancillaryFlag;
        }

        // If order is IMO, check order action, write warning to order-able, prevent saving if not permitted
        private static bool IMOActionValidation(string action, MedsOrder order, ref string x, char eventType)
        {
            var res = true;
            var y = "";
            // The first character of action plus ID selects the change/copy branch. The "RENEW"
            // piece selects the renewal branch, with the ID as piece 2. For example, "RENEW^" with
            // "123;1" gives "RENEW^123;1", so piece 1 is "RENEW" and piece 2 is "123;1".
            var baseString = action + order.ID;
            if ("XC".Contains(baseString[0]))
            {
                if (order.IsIMO)
                {
                    if (!AllowActionOnIMO(eventType))
                    {
                        if (action == "X") y = "change";
                        if (action == "C") y = "copy";
                        // On refusal, x is replaced with the order text and the reason, returned
                        // through ref for the caller to show.
                        x = MedsRpcCalls.GetOrderText(order.ID) + "\r\n\r\n" + (string.Format("You cannot {0} the clinical medication order.", y));
                        res = false;
                    }
                    else
                    {
                        if (Context.Patient.IsInpatient)
                        {
                            if (action == "X") y = "changing";
                            if (action == "C") y = "copying";

                            // For inpatients the user is warned, with x appended, and only Cancel
                            // blocks the action.
                            if (MessageService.Ask("You are " + y + " Clinic Orders. The New orders will be saved as Clinic Orders and MAY NOT be available in BCMA" + "\r\n\r\n" + x, QuestionType.YesNoCancel, "IMO Warning", true) == InteractionResult.Cancel)
                                res = false;
                        }
                    }
                }
            }

            if (MFunctions.Piece(baseString, U, 1) == "RENEW")
            {
                //  check the order to be renewed
                var id = MFunctions.Piece(baseString, U, 2);
                // The IMO flag is refreshed from the server for the order being renewed.
                order.IsIMO = MedsRpcCalls.IsIMOOrder(id);

                if (order.IsIMO)
                {
                    if (!AllowActionOnIMO(eventType))
                    {
                        x = MedsRpcCalls.GetOrderText(id) + "\r\n\r\n" + (string.Format("You cannot {0} the clinical medication order.", "renew"));
                        // On refusal the renewal branch releases the order lock itself.
                        MedsRpcCalls.UnlockOrder(order);
                        res = false;
                    }
                    else
                    {
                        if (Context.Patient.IsInpatient)
                        {
                            if (MessageService.Ask("You are renewing Clinic Orders. The New orders will be saved as Clinic Orders and MAY NOT be available in BCMA" + "\r\n\r\n" + x, QuestionType.YesNoCancel, "IMO Warning", true) == InteractionResult.Cancel)
                                res = false;
                        }
                    }
                }
            }
            return res;
        }

        private static bool InvalidOrderKeys()
        {
            // An order role of 5 counts as conflicting keys. The message is shown on every call
            // that finds it.
            var orderKeyInvalid = User.OrderRole == 5;
            if (orderKeyInvalid)
                MessageService.ErrorMessage("You have two or more mutually exclusive order entry keys (ORES, ORELSE, or OREMAS)." + "\r\n" + "This must be resolved before you can take actions on orders.", "Conflicting Keys");
            return orderKeyInvalid;
        }

        // Checks to see if a patient is locked. if not, locks the patient for ordering
        private static bool LockForOrdering()
        {
            // An existing lock is reused without a server call. The handle is recorded even when
            // locking fails, but UnlockPatient ignores it while PatientLocked is false.
            if (!PatientLocked)
            {
                string errorMsg;
                PatientLocked = MedsRpcCalls.LockPatientForOrdering(Context.Patient.Handle, out errorMsg);
                LockedPatientIEN = Context.Patient.Handle;
                if (!PatientLocked && !string.IsNullOrEmpty(errorMsg))
                    MessageService.ErrorMessage(errorMsg, "Unable to Lock");
            }

            return PatientLocked;
        }

        #region OrderChecks

        /// <summary>
        /// nameSpace is the package used for display-time checks, either from DialogIDFromOrderType
        /// or the "PSO"/"PSI" codes used when editing.
        /// </summary>
        private static void OrderCheckDisplay(string nameSpace)
        {
            if (MedsRpcCalls.OrderChecksEnabled())
            {
                var info = MedsRpcCalls.OrderChecksOnDisplay(Context.Patient.Handle, nameSpace);
                if (!string.IsNullOrEmpty(info))
                    MessageService.InfoMessage(info, "Order Checks");
            }
        }

        #endregion

        /// <summary>
        /// True means the caller may proceed, either because no order lock is needed or because one
        /// was obtained.
        /// </summary>
        private static bool OrderIsLocked(MedsOrder order, string action)
        {
            // Check Locking
            // If action a Renew, then we just needed lock on patient, actions that change a signed order need to lock order and ask for Esig
            if (MedsOrderConstants.OrderLockingActionCodes.Contains(action) && ESig.ExistsForOrder(order.ID))
                return true;

            string errMsg;
            // When locking fails, the server's message is shown with the order text. An empty
            // message gives a silent false.
            if (MedsRpcCalls.LockOrder(order, out errMsg)) return true;

            if (!string.IsNullOrEmpty(errMsg))
                MessageService.ErrorMessage(errMsg + "\r\n\r\n" + MedsRpcCalls.GetOrderText(order.ID), "Unable to Lock Order");

            return false;
        }

        // Renews the order, treating an IMO order as such when the encounter location and date allow it.
        private static void RenewOrder(ref MedsOrder order, MedsOrderRenewalFields renewFields)
        {
            // A null order does nothing and sends no renewal.
            if (order == null) 
                return;

            // The IMO decision repeats the one in RenewSelectedMeds: a valid IMO location with an
            // encounter after today, or else inpatient status.
            if (order.IsIMO)
            {
                var fmToday = DateFunctions.FMDateToDate(Context.FMToday);

                order.TreatAsIMOOrder = (MedsRpcCalls.IsValidIMOLoc(Context.Encounter.Location, Context.Patient.Handle.ToString()))
                    && ((Context.Encounter.DateTime > fmToday));

                if (!order.TreatAsIMOOrder)
                    order.TreatAsIMOOrder = Context.Patient.IsInpatient;
            }

            // For 2.6: Always include location & service & timing parameters 
            if (order.IsComplexOrder)
            {
                // The second argument is 1 for complex orders and 0 otherwise. The third is the
                // encounter date as a double for IMO treatment and 0 otherwise.
                if (order.TreatAsIMOOrder)
                    MedsRpcCalls.RenewOrder(renewFields, 1, Convert.ToDouble(Context.Encounter.DateTime));
                else
                    MedsRpcCalls.RenewOrder(renewFields, 1, 0);
            }
            else
            {
                if (order.TreatAsIMOOrder)
                    MedsRpcCalls.RenewOrder(renewFields, 0, Convert.ToDouble(Context.Encounter.DateTime));
                else
                    MedsRpcCalls.RenewOrder(renewFields, 0, 0);

                // Only non-complex renewals replace the caller's order with renewFields.Order;
                // complex renewals keep the order that was passed in.
                order = renewFields.Order;
            }
        }

        private static bool ShowDiscontinue(ReconciledMedicationsViewModel reconItem, Window owner)
        {
            var result = false;
            var dlg = new DiscontinueViewModel(reconItem.Medication);
            StringId selectedReason = null;
            // ListDCReasons can hand back a default reason through ref, which is preselected when
            // present.
            dlg.Reasons = MedsRpcCalls.ListDCReasons(ref selectedReason);
            if (selectedReason != null)
                dlg.Reason = selectedReason;
            var view = new DiscontinueView();
            // The window closes first and then result is set; ShowDialog has returned by the time
            // result is read.
            dlg.CloseCallback = save =>
            {
                view.Close();
                result = save;
            };
            view.DataContext = dlg;
            view.ShowDialog(owner);
            // The chosen reason is stored on the reconciled item only when the dialog was saved.
            if (result)
                reconItem.DiscontinueReason = dlg.Reason;
            return result;
        }

        private static bool ShowRenew(MedicationModel medication, Window owner)
        {
            var result = false;
            var vw = new MedicationEditView {Owner = owner};
            var dlg = new MedicationViewModel(vw, MedicationViewModel.Mode.Renew) { Title = "Renew Order", Medication = medication };
            
            vw.DataContext = dlg;

            // Any non-null medication counts as a completed renewal dialog.
            dlg.CloseCallback = m =>
            {
                if (m != null)
                {
                    result = true;
                }
                vw.Close();
            };
            vw.ShowDialog(owner);
            return result;
        }

        /// <summary>
        /// Validates that the action may be taken on the order. Changes to complex orders are validated separately,
        /// and complex inpatient orders require a new order instead.
        /// </summary>
        private static bool ValidateOrderAction(string id, string action, out string errMsg)
        {
            // An empty message from the server means the action is allowed.
            errMsg = MedsRpcCalls.ValidateOrderActionNature(id, action, Encounter.Provider, "");
            var pass = string.IsNullOrEmpty(errMsg);
            // The extra complex-order check applies only to the "XX" change action.
            if (pass && action == "XX")
                pass = MedsRpcCalls.ValidateComplexOrderAct(id, out errMsg);
            if (!pass)
            {
                // A message containing "COMPLEX-PSI", from either check, is replaced with plain
                // guidance to enter a new order.
                if (errMsg.Contains("COMPLEX-PSI"))
                    errMsg = "You can not take this action on a complex medication.\r\nYou must enter a new order.";
            }
            return pass;
        }
    }
}
