/*
 * Builds the right-click menu for one cell of a problem row, where CellName ("Visit", "OBNote",
 * "Goal", "CarePlan" or "ProviderText") decides which kind of entry every guard and action works
 * on. The Can* properties act as the can-execute predicates of the commands. Each command opens a
 * dialog whose CloseCallback does the real work. For a data change, the order is fixed: call the
 * repository, and only on success register an RPCActionSnapShot with POVVM.ChangeManager, patch
 * the problem view model's in-memory provider lists, reload the problem, and finally run the
 * refresh callback that arrived as the command parameter. The target entries are read lazily from
 * POVVM.SelectedProblemViewModel and cached for the life of the menu instance.
 */
using System;
using System.Linq;
using System.Windows.Input;
using NORVOTRO.Base;
using NORVOTRO.Model;
using NORVOTRO.Model.Repository;
using NORVOTRO.Util;
using NORVOTRO.View;
using CDACommon.VueCentric;

namespace NORVOTRO.ViewModel
{
    /// <summary>
    /// Each instance serves a single cell. It is built with the owning POV view model and the row's
    /// ProblemViewModel, then positioned through Left and Top and tagged with CellName before its
    /// commands are used.
    /// </summary>
    public class POVChildMenuViewModel : BaseViewModel
    {
        /// <summary>
        /// Supplies three things: SelectedProblemViewModel, from which the selected entries are
        /// read; ChangeManager, where every rollback snapshot is registered; and MVM, used after
        /// provider text is added.
        /// </summary>
        private POVViewModel POVVM { get; set; }
        /// <summary>
        /// Left and Top are copied onto the add and replace dialogs so that they open at the menu
        /// position. The delete and inactivate confirmation dialogs are shown without them.
        /// </summary>
        public double Left { get; set; }
        public double Top { get; set; }
        /// <summary>
        /// Compared by exact string everywhere. With a value outside the five known names, every
        /// Can* guard returns false except CanAdd, which returns true.
        /// </summary>
        public string CellName { get; set; }

        /// <summary>
        /// Backing field for TargetPI. Once it holds an entry it is returned unchanged, so a later
        /// change of selection does not move the target of this menu.
        /// </summary>
        private PlanningInstruction _targetPI;

        /// <summary>
        /// Resolves lazily from the current selection: "Goal" takes SelectedGoalNote and "CarePlan"
        /// takes SelectedCarePlan. Any other cell gets whatever the setter stored, which is null by
        /// default. The public setter lets a caller fix the target before the first read.
        /// </summary>
        public PlanningInstruction TargetPI
        {
            get
            {
                if (_targetPI != null)
                    return _targetPI;
                // While the cached value is still null, the lookup runs again on every read. A
                // selection made after the first read is therefore picked up then.
                switch (CellName)
                {
                    case "Goal":
                        if (POVVM.SelectedProblemViewModel != null)
                            _targetPI = POVVM.SelectedProblemViewModel.SelectedGoalNote;
                        break;
                    case "CarePlan":
                        if (POVVM.SelectedProblemViewModel != null)
                            _targetPI = POVVM.SelectedProblemViewModel.SelectedCarePlan;
                        break;
                }

                return _targetPI;
            }
            set => _targetPI = value;
        }

        private VisitInstruction _targetVI;

        /// <summary>
        /// Same lazy, cache-once pattern as TargetPI, but only for the "Visit" cell, where it uses
        /// SelectedVisitInstruction. For other cells it stays null. There is no setter, so the
        /// value can come only from the selection.
        /// </summary>
        private VisitInstruction TargetVI
        {
            get
            {
                if (_targetVI != null)
                    return _targetVI;
                if (CellName != "Visit")
                    return _targetVI;
                if (POVVM.SelectedProblemViewModel != null)
                {
                    _targetVI = POVVM.SelectedProblemViewModel.SelectedVisitInstruction;
                }

                return _targetVI;
            }
        }

        private VisitInstruction _targetOB;

        /// <summary>
        /// Lazy, cache-once lookup of SelectedOBNote, made only for the "OBNote" cell. Every other
        /// cell leaves it null.
        /// </summary>
        private VisitInstruction TargetOB
        {
            get
            {
                if (_targetOB != null)
                    return _targetOB;
                if (CellName != "OBNote")
                    return _targetOB;
                if (POVVM.SelectedProblemViewModel != null)
                {
                    _targetOB = POVVM.SelectedProblemViewModel.SelectedOBNote;
                }

                return _targetOB;
            }
        }

        /// <summary>
        /// The row this menu was opened on, as passed to the constructor. It owns the provider
        /// text, Problem.IEN, the in-memory lists that are patched after each change, and the
        /// reload. The selected entries themselves come from POVVM.SelectedProblemViewModel
        /// instead.
        /// </summary>
        private ProblemViewModel TargetProblemViewModel { get; set; }

        /// <summary>
        /// Inactivation is offered only for entries that are already signed. Visit and OB note read
        /// the live selection directly, while Goal and CarePlan go through the cached TargetPI. As
        /// the inactivation works on TargetPI, Visit and OB note also need it set. For example, a
        /// signed goal note gives true, and an unsigned one or no selection gives false.
        /// </summary>
        private bool CanInactivate
        {
            get
            {
                switch (CellName)
                {
                    case "Visit":
                        if (POVVM.SelectedProblemViewModel.SelectedVisitInstruction == null) return false;
                        return POVVM.SelectedProblemViewModel.SelectedVisitInstruction.IsSigned && TargetPI != null;
                    case "OBNote":
                        if (POVVM.SelectedProblemViewModel.SelectedOBNote == null) return false;
                        return POVVM.SelectedProblemViewModel.SelectedOBNote.IsSigned && TargetPI != null;
                    case "CarePlan":
                    case "Goal":
                        if (TargetPI == null) return false;
                        return TargetPI.IsSigned;
                }

                return false;
            }
        }

        /// <summary>
        /// ProviderText is settled first with its own text rule. The second switch handles the
        /// entry types, each of which first rejects an empty selection or one whose IEN marks it as
        /// a seed problem.
        /// </summary>
        private bool CanDelete
        {
            get
            {
                switch (CellName)
                {
                    case "ProviderText":
                        // Null, empty and a single space all count as "no text". For example, " "
                        // gives false and "Monitor BP" gives true. CanReplace uses the same rule,
                        // and CanAdd uses its exact opposite.
                        if (string.IsNullOrEmpty(TargetProblemViewModel.POVProviderText)) return false;
                        return TargetProblemViewModel.POVProviderText != " ";
                }

                bool isSeedProblem;
                switch (CellName)
                {
                    case "Visit":
                        // Visit instructions and OB notes compare the IEN with -88888. Goal notes
                        // and care plans compare it with -99999.
                        isSeedProblem = POVVM.SelectedProblemViewModel.SelectedVisitInstruction == null ||
                                        POVVM.SelectedProblemViewModel.SelectedVisitInstruction.IEN ==
                                        -88888L;
                        if (isSeedProblem) return false;
                        var userCanDelete = POVVM.SelectedProblemViewModel.SelectedVisitInstruction.UserCanDelete;
                        // The & binds tighter than ||, so this reads as: text present AND
                        // (unsigned OR (not locked AND user may delete)). For example, text "Take
                        // with food", IsUnSigned false, IsLocked false and UserCanDelete true
                        // gives true. The same case with IsLocked true gives false.
                        return !string.IsNullOrEmpty(
                                   POVVM.SelectedProblemViewModel.SelectedVisitInstruction.Texts.Value) &&
                               (POVVM.SelectedProblemViewModel.SelectedVisitInstruction.IsUnSigned ||
                                !POVVM.SelectedProblemViewModel.SelectedVisitInstruction.IsLocked & userCanDelete);
                    case "OBNote":
                        isSeedProblem = POVVM.SelectedProblemViewModel.SelectedOBNote == null ||
                                        POVVM.SelectedProblemViewModel.SelectedOBNote.IEN == -88888L;
                        if (isSeedProblem) return false;
                        userCanDelete = POVVM.SelectedProblemViewModel.SelectedOBNote.UserCanDelete;
                        // Same rule as for visit instructions: non-empty text, and either
                        // unsigned, or unlocked with the user's delete permission.
                        return !string.IsNullOrEmpty(POVVM.SelectedProblemViewModel.SelectedOBNote.Texts.Value) &&
                               (POVVM.SelectedProblemViewModel.SelectedOBNote.IsUnSigned ||
                                !POVVM.SelectedProblemViewModel.SelectedOBNote.IsLocked & userCanDelete);
                    case "Goal":
                        isSeedProblem = POVVM.SelectedProblemViewModel.SelectedGoalNote == null ||
                                        POVVM.SelectedProblemViewModel.SelectedGoalNote.IEN ==
                                        -99999L;
                        if (isSeedProblem) return false;
                        userCanDelete = POVVM.SelectedProblemViewModel.SelectedGoalNote.UserCanDelete;
                        // For goal notes and care plans, text and lock state are not checked. The
                        // entry is deletable when it is unsigned or when UserCanDelete is set, and
                        // the | operator evaluates both sides.
                        return POVVM.SelectedProblemViewModel.SelectedGoalNote.IsUnSigned | userCanDelete;
                    case "CarePlan":
                        isSeedProblem = POVVM.SelectedProblemViewModel.SelectedCarePlan == null ||
                                        POVVM.SelectedProblemViewModel.SelectedCarePlan.IEN ==
                                        -99999L;
                        if (isSeedProblem) return false;
                        userCanDelete = POVVM.SelectedProblemViewModel.SelectedCarePlan.UserCanDelete;
                        return POVVM.SelectedProblemViewModel.SelectedCarePlan.IsUnSigned | userCanDelete;
                }

                return false;
            }
        }

        /// <summary>
        /// Filled from Context.User in the constructor. Its IEN is stamped as the provider on
        /// logical-delete copies, and it is compared against when a fallback visit instruction or
        /// OB note is chosen after a delete.
        /// </summary>
        private readonly ProviderRecord _loginProvider = new ProviderRecord();

        /// <summary>
        /// Visit instructions and OB notes can be replaced only while unsigned. Goal notes and care
        /// plans only need a selection, signed or not. Provider text needs non-blank text.
        /// </summary>
        public bool CanReplace
        {
            get
            {
                switch (CellName)
                {
                    case "ProviderText":
                        if (string.IsNullOrEmpty(TargetProblemViewModel.POVProviderText)) return false;
                        return TargetProblemViewModel.POVProviderText != " ";
                    case "Visit":
                        if (POVVM.SelectedProblemViewModel.SelectedVisitInstruction == null) return false;
                        return !POVVM.SelectedProblemViewModel.SelectedVisitInstruction.IsSigned;
                    case "OBNote":
                        if (POVVM.SelectedProblemViewModel.SelectedOBNote == null) return false;
                        return !POVVM.SelectedProblemViewModel.SelectedOBNote.IsSigned;
                    case "CarePlan":
                        return POVVM.SelectedProblemViewModel.SelectedCarePlan != null;
                    case "Goal":
                        return POVVM.SelectedProblemViewModel.SelectedGoalNote != null;
                }

                return false;
            }
        }

        /// <summary>
        /// Signing needs an unsigned entry whose IEN is not the seed value of its type. Visit
        /// instructions and OB notes also need non-empty text, for example IEN 17 with text "Rest"
        /// and unsigned gives true. Goal notes and care plans skip the text check.
        /// </summary>
        private bool CanSign
        {
            get
            {
                switch (CellName)
                {
                    case "Visit":
                        if (POVVM.SelectedProblemViewModel.SelectedVisitInstruction == null) return false;
                        return POVVM.SelectedProblemViewModel.SelectedVisitInstruction.IEN !=
                               -88888L &&
                               !string.IsNullOrEmpty(POVVM.SelectedProblemViewModel.SelectedVisitInstruction.Texts
                                   .Value) &&
                               POVVM.SelectedProblemViewModel.SelectedVisitInstruction.IsUnSigned;
                    case "OBNote":
                        if (POVVM.SelectedProblemViewModel.SelectedOBNote == null) return false;
                        return POVVM.SelectedProblemViewModel.SelectedOBNote.IEN !=
                               -88888L &&
                               !string.IsNullOrEmpty(POVVM.SelectedProblemViewModel.SelectedOBNote.Texts.Value) &&
                               POVVM.SelectedProblemViewModel.SelectedOBNote.IsUnSigned;
                    case "Goal":
                        if (POVVM.SelectedProblemViewModel.SelectedGoalNote == null) return false;
                        return POVVM.SelectedProblemViewModel.SelectedGoalNote.IEN !=
                               -99999L &&
                               POVVM.SelectedProblemViewModel.SelectedGoalNote.IsUnSigned;
                    case "CarePlan":
                        if (POVVM.SelectedProblemViewModel.SelectedCarePlan == null) return false;
                        return POVVM.SelectedProblemViewModel.SelectedCarePlan.IEN != -99999L &&
                               POVVM.SelectedProblemViewModel.SelectedCarePlan.IsUnSigned;
                }

                return false;
            }
        }

        /// <summary>
        /// Every non-ProviderText cell may always add. Provider text may be added only while it is
        /// null, empty or a single space, so exactly one of CanAdd and CanDelete/CanReplace holds
        /// for that cell.
        /// </summary>
        private bool CanAdd
        {
            get
            {
                if (CellName != "ProviderText") return true;
                return string.IsNullOrEmpty(TargetProblemViewModel.POVProviderText) ||
                       TargetProblemViewModel.POVProviderText == " ";
            }
        }

        /// <summary>
        /// Context.User is read once here. Later changes to the logged-in user are not reflected in
        /// _loginProvider for this menu instance.
        /// </summary>
        public POVChildMenuViewModel(POVViewModel povVM, ProblemViewModel pvm)
        {
            POVVM = povVM;
            TargetProblemViewModel = pvm;
            _loginProvider.IEN = Context.User.Handle;
            _loginProvider.Name = Context.User.Name;
        }

        /// <summary>
        /// The command parameter is expected to be the refresh callback (Action). Any other type
        /// becomes null through the as cast. The problem is marked for update before the text is
        /// cleared.
        /// </summary>
        public ICommand DeleteProviderTextCommand
        {
            get
            {
                return GetCommand("DeleteProviderTextCommand",
                    cp =>
                    {
                        var func = cp as Action;
                        MainViewModel.AppendToUpdateDictionary(TargetProblemViewModel.Problem.IEN);
                        DeletePOVProviderText(func);
                    },
                    _ => CanDelete);
            }
        }

        /// <summary>
        /// Nothing is marked for update here. The replace dialogs mark the problem only after the
        /// user confirms new text.
        /// </summary>
        public ICommand ExecuteShowReplaceWindowCommand
        {
            get
            {
                return GetCommand("ExecuteShowReplaceWindowCommand",
                    c =>
                    {
                        var func = c as Action;
                        ExecuteShowReplaceWindow(func);
                    },
                    _ => CanReplace);
            }
        }

        /// <summary>
        /// Marks the problem for update before the confirmation dialog is shown, so it stays marked
        /// even if the user cancels.
        /// </summary>
        public ICommand ExecuteInactivateCommand
        {
            get
            {
                return GetCommand("ExecuteInactivateCommand",
                    cp =>
                    {
                        MainViewModel.AppendToUpdateDictionary(TargetProblemViewModel.Problem.IEN);
                        var func = cp as Action;
                        ExecuteInactivate(func);
                    },
                    _ => CanInactivate);
            }
        }

        /// <summary>
        /// Opens the add dialog for the cell type. Marking for update happens inside the dialog
        /// callback once text is entered.
        /// </summary>
        public ICommand ExecuteOpenAddWindowCommand
        {
            get
            {
                return GetCommand("ExecuteOpenAddWindowCommand",
                    c =>
                    {
                        var func = c as Action;
                        ExecuteOpenAddWindow(func);
                    },
                    _ => CanAdd);
            }
        }

        /// <summary>
        /// Guarded by the same CanDelete rule as the provider-text delete. The problem is marked
        /// for update before the delete dialog appears.
        /// </summary>
        public ICommand ExecuteDeleteCommand
        {
            get
            {
                return GetCommand("ExecuteDeleteCommand",
                    cp =>
                    {
                        MainViewModel.AppendToUpdateDictionary(TargetProblemViewModel.Problem.IEN);
                        var func = cp as Action;
                        ExecuteDelete(func);
                    },
                    _ => CanDelete);
            }
        }

        /// <summary>
        /// Runs in this order: sign, then the callback, then RePopulateCVGs on the row. The
        /// callback and the repopulation run even when ExecuteSign returned without signing.
        /// </summary>
        public ICommand ExecuteSignCommand
        {
            get
            {
                return GetCommand("ExecuteSignCommand",
                    cp =>
                    {
                        ExecuteSign();
                        var func = cp as Action;
                        func?.Invoke();

                        TargetProblemViewModel.RePopulateCVGs();
                    },
                    _ => CanSign);
            }
        }

        /// <summary>
        /// Each branch re-checks the entry's own CanSign before touching Signing. If the entry
        /// refuses, nothing is enqueued and no error is raised.
        /// </summary>
        private void ExecuteSign()
        {
            switch (CellName)
            {
                case "Visit":
                    if (TargetVI == null) return;
                    if (TargetVI.CanSign())
                    {
                        // Enqueue comes before Sign, and each type carries its own RPCAction code:
                        // Sign for visit instructions and SignOBNote for OB notes.
                        Signing.Enqueue(TargetVI, (int) RPCAction.Sign);
                        Signing.Sign(TargetVI);
                    }

                    break;
                case "OBNote":
                    if (TargetOB == null) return;
                    if (TargetOB.CanSign())
                    {
                        Signing.Enqueue(TargetOB, (int) RPCAction.SignOBNote);
                        Signing.Sign(TargetOB);
                    }

                    break;
                case "Goal":
                case "CarePlan":
                {
                    if (TargetPI == null) return;
                    if (!TargetPI.CanSign()) return;
                    // The Goal cell maps to SignGoalNote. The only other cell that reaches here,
                    // CarePlan, maps to SignCarePlan.
                    var sn = CellName == "Goal" ? (int) RPCAction.SignGoalNote : (int) RPCAction.SignCarePlan;
                    Signing.Enqueue(TargetPI, sn);
                    Signing.Sign(TargetPI);
                    break;
                }
            }
        }

        /// <summary>
        /// Only blanks the text in memory, leaving "" behind, which CanAdd then treats as empty. No
        /// repository call or rollback snapshot is made for provider text.
        /// </summary>
        private void DeletePOVProviderText(Action callback)
        {
            MainViewModel.AppendToUpdateDictionary(TargetProblemViewModel.Problem.IEN);
            TargetProblemViewModel.POVProviderText = "";
            callback.Invoke();
        }

        /// <summary>
        /// The title depends on whether the cell is "Goal"; every other cell gets the care-plan
        /// wording. Both ask for a comment, and both describe the entry through TargetPI.
        /// </summary>
        private void ExecuteInactivate(Action callback)
        {
            var vm = new ConfirmDialogViewModel();
            if (CellName == "Goal")
            {
                vm.Title = "Inactivate Goal Note?";
                vm.ItemDesc = TargetPI.Texts.Value;
                vm.GetComment = true;
            }
            else
            {
                vm.Title = "Inactivate Care Plan?";
                vm.ItemDesc = TargetPI.Texts.Value;
                vm.GetComment = true;
            }

            vm.Message = "Are you sure that you wish to Inactivate ?";
            var dlg = new ConfirmDialogView
            {
                Context = vm
            };
            // The dialog is closed first. Only a true result passes the typed comment on to the
            // inactivation, so cancelling changes nothing.
            vm.CloseCallback = cd =>
            {
                dlg.Close();
                if (cd)
                    InactivatePlanningInstruction(vm.Comment, callback);
            };
            dlg.ShowDialog();
        }

        /// <summary>
        /// Fills the shared delete dialog from the selected entry of the cell type. If nothing is
        /// selected it returns before the dialog is shown. LogicalDelete starts from the entry's
        /// signed state.
        /// </summary>
        private void ExecuteDelete(Action callback)
        {
            var vm = new CarePlanDeleteViewModel();
            switch (CellName)
            {
                case "Goal":
                    if (POVVM.SelectedProblemViewModel.SelectedGoalNote == null) return;
                    // A signed entry leads to the entered-in-error (logical) path, and an unsigned
                    // one to the direct delete path.
                    vm.LogicalDelete = TargetPI.IsSigned;
                    vm.ItemText = POVVM.SelectedProblemViewModel.SelectedGoalNote.Texts.ToString();
                    vm.Title = "Delete Goal Note";
                    break;
                case "CarePlan":
                    if (POVVM.SelectedProblemViewModel.SelectedCarePlan == null) return;
                    vm.LogicalDelete = TargetPI.IsSigned;
                    vm.ItemText = POVVM.SelectedProblemViewModel.SelectedCarePlan.Texts.ToString();
                    vm.Title = "Delete Care Plan";
                    break;
                case "Visit":
                    if (POVVM.SelectedProblemViewModel.SelectedVisitInstruction == null) return;
                    vm.LogicalDelete = TargetVI.IsSigned;
                    vm.ItemText = POVVM.SelectedProblemViewModel.SelectedVisitInstruction.Texts.ToString();
                    vm.Title = "Delete Visit Instruction";
                    break;
                case "OBNote":
                    if (POVVM.SelectedProblemViewModel.SelectedOBNote == null) return;
                    vm.LogicalDelete = TargetOB.IsSigned;
                    vm.ItemText = POVVM.SelectedProblemViewModel.SelectedOBNote.Texts.ToString();
                    vm.Title = "Delete OB Note";
                    break;
            }

            vm.QueryText = "Delete entry?";
            var dlg = new CarePlanDeleteView
            {
                Context = vm
            };
            // A null result from the dialog means it was cancelled, and nothing is deleted.
            vm.CloseCallback = pr =>
            {
                dlg.Close();
                if (pr == null) return;
                switch (CellName)
                {
                    case "Goal":
                    {
                        // LogicalDelete, DeleteType and OtherReason are read back from the dialog
                        // model at close, so their values at that moment decide which delete path
                        // runs.
                        DeleteCarePlan(vm.LogicalDelete, vm.DeleteType, vm.OtherReason, callback);
                        break;
                    }
                    case "CarePlan":
                    {
                        DeleteCarePlan(vm.LogicalDelete, vm.DeleteType, vm.OtherReason, callback);
                        break;
                    }
                    case "Visit":
                    {
                        DeleteVisitInstruction(vm.LogicalDelete, vm.OtherReason, callback);
                        break;
                    }
                    case "OBNote":
                    {
                        DeleteOBNote(vm.LogicalDelete, vm.OtherReason, callback);
                        break;
                    }
                }
            };
            dlg.ShowDialog();
        }

        /// <summary>
        /// Sends the status change for TargetPI. Only on success does it record an Inactivate
        /// snapshot whose rollback text says the instruction will be reactivated, and then it
        /// reloads and refreshes.
        /// </summary>
        private void InactivatePlanningInstruction(string comment, Action callback)
        {
            var logStr = CellName == "Goal" ? "Inactivated a goal note." : "Inactivated a care planning instruction.";
            var instructionType = (CellName == "Goal"
                ? InstructionType.GoalNote
                : InstructionType.CarePlan);
            // TargetPI itself is stamped with the type, the encounter provider, the patient and
            // the host time before it is sent.
            TargetPI.IType = instructionType;
            TargetPI.ProviderIEN = Context.Encounter.Provider;
            TargetPI.PatientIEN = Context.Patient.Handle;
            TargetPI.Event = Context.Session.HostDateTime;
            // The "I" status code and the user's comment are passed with the instruction. Any
            // result other than StatusOk true leaves the menu without a snapshot, reload or
            // callback.
            var result = ProblemRepos.ChangeCarePlanStatus(TargetPI, "I", comment);

            if (result.StatusOk != true) return;

            var newPi = TargetPI;
            // Line breaks are collapsed to spaces and the ends are trimmed. For example, "Walk
            // daily\r\nLog steps " becomes "Walk daily Log steps".
            newPi.Texts.Value = TargetPI.Texts.Value.Replace("\r\n", " ").Trim();
            // result.Code goes into the snapshot along with the instruction, and OldIEN records
            // the inactivated entry's IEN.
            var snapShot = new RPCActionSnapShot(TargetProblemViewModel, callback, newPi, RPCAction.Inactivate,
                logStr, "Rolling back will reactivate the following Instruction--> " + TargetPI.Texts.Value,
                IPLType.PlanningInstruction, IPLType.InstructionText, instructionType,
                "", result.Code)
            {
                OldIEN = newPi.IEN
            };
            POVVM.ChangeManager.RegisterRPCAction(snapShot);

            // The reload runs before the callback, so the callback sees the updated problem.
            TargetProblemViewModel.ReloadProblemPreserveEducations();
            callback.Invoke();
        }

        /// <summary>
        /// Signed entries are marked entered in error with a type and reason. Unsigned entries are
        /// removed outright.
        /// </summary>
        private void DeleteCarePlan(bool logicalDelete, string deleteType, string otherReason, Action callback)
        {
            if (logicalDelete)
                LogicalDeleteCarePlan(deleteType, otherReason, callback);
            else
                DirectUnsignedDeletePlanningInstruction(callback);
        }

        /// <summary>
        /// The entered-in-error call must succeed before anything is recorded. Its arguments are
        /// the delete type and the reason from the dialog.
        /// </summary>
        private void LogicalDeleteCarePlan(string deleteType, string otherReason, Action callback)
        {
            var result = ProblemRepos.SetCarePlanEnteredInError(TargetPI, deleteType, otherReason);
            if (result.StatusOk != true) return;

            var logStr = CellName == "Goal" ? "Deleted a goal note." : "Deleted a care planning instruction.";
            var instructionType = (CellName == "Goal"
                ? InstructionType.GoalNote
                : InstructionType.CarePlan);

            // The snapshot gets a clone stamped with the login user as provider, the patient, the
            // host time and the original signed date. The original TargetPI is kept separately as
            // OldPlanningInstruction.
            var newPi = TargetPI.Clone();
            newPi.IType = instructionType;
            newPi.ProviderIEN = _loginProvider.IEN;
            newPi.PatientIEN = Context.Patient.Handle;
            newPi.Event = Context.Session.HostDateTime;
            newPi.SignedDate = TargetPI.SignedDate;
            newPi.Texts.Value = TargetPI.Texts.Value.Replace("\r\n", " ").Trim();
            var snapShot = new RPCActionSnapShot(TargetProblemViewModel, callback, newPi,
                RPCAction.LogicalDelete, logStr, "Rolling back will restore the previous Instruction--> " +
                                                 TargetPI.Texts.Value, IPLType.PlanningInstruction, IPLType.InstructionText,
                instructionType, "")
            {
                OldIEN = TargetPI.IEN,
                OldPlanningInstruction = TargetPI
            };
            // The old instruction is re-stamped with the problem, the patient, its own provider as
            // both provider and enterer, its author, today's host date and the instruction type,
            // so the rollback has a complete record to restore.
            snapShot.OldPlanningInstruction.ProblemIEN = TargetProblemViewModel.Problem.IEN;
            snapShot.OldPlanningInstruction.PatientIEN = Context.Patient.Handle;
            snapShot.OldPlanningInstruction.ProviderIEN = TargetPI.ProviderIEN;
            snapShot.OldPlanningInstruction.EnteredDate = Context.Session.HostDateTime.Date;
            snapShot.OldPlanningInstruction.EnteredByIEN = TargetPI.ProviderIEN;
            snapShot.OldPlanningInstruction.Author = TargetPI.Author;
            snapShot.OldPlanningInstruction.IType = instructionType;
            snapShot.OldPlanningInstruction.Event = Context.Session.HostDateTime;
            POVVM.ChangeManager.RegisterRPCAction(snapShot);

            // The deleted IEN is removed from the login provider's list and from ProviderInfo. If
            // ProviderInfo ends up empty while the login list still has entries, the head of the
            // login list is copied in.
            if (CellName == "Goal")
            {
                var oldNote = TargetProblemViewModel.LoginProviderLatestInfo.InUnitGoalNotes.FirstOrDefault(g => g.IEN == TargetPI.IEN);
                if (oldNote != null)
                    TargetProblemViewModel.LoginProviderLatestInfo.InUnitGoalNotes.Remove(oldNote);
                oldNote = TargetProblemViewModel.ProviderInfo.InUnitGoalNotes.FirstOrDefault(g => g.IEN == TargetPI.IEN);
                if (oldNote != null)
                    TargetProblemViewModel.ProviderInfo.InUnitGoalNotes.Remove(oldNote);
                // For example, if ProviderInfo held only the deleted note and the login list now
                // holds [B, C], then B is added to ProviderInfo.
                if (TargetProblemViewModel.ProviderInfo.InUnitGoalNotes.Count == 0 &&
                    TargetProblemViewModel.LoginProviderLatestInfo.InUnitGoalNotes.Count != 0)
                    TargetProblemViewModel.ProviderInfo.InUnitGoalNotes.Add(TargetProblemViewModel
                        .LoginProviderLatestInfo.InUnitGoalNotes[0]);
            }
            else
            {
                var oldNote = TargetProblemViewModel.LoginProviderLatestInfo.InUnitCarePlans.FirstOrDefault(c => c.IEN == TargetPI.IEN);
                if (oldNote != null)
                    TargetProblemViewModel.LoginProviderLatestInfo.InUnitCarePlans.Remove(oldNote);
                oldNote = TargetProblemViewModel.ProviderInfo.InUnitCarePlans.FirstOrDefault(c => c.IEN == TargetPI.IEN);
                if (oldNote != null)
                    TargetProblemViewModel.ProviderInfo.InUnitCarePlans.Remove(oldNote);
                if (TargetProblemViewModel.ProviderInfo.InUnitCarePlans.Count == 0 &&
                    TargetProblemViewModel.LoginProviderLatestInfo.InUnitCarePlans.Count != 0)
                    TargetProblemViewModel.ProviderInfo.InUnitCarePlans.Add(TargetProblemViewModel
                        .LoginProviderLatestInfo.InUnitCarePlans[0]);
            }

            TargetProblemViewModel.ReloadProblemPreserveEducations();
            callback.Invoke();
        }

        /// <summary>
        /// Each branch opens a dialog pre-filled with the current text and does its work in
        /// CloseCallback. A null newText means the dialog was cancelled.
        /// </summary>
        private void ExecuteShowReplaceWindow(Action callback)
        {
            switch (CellName)
            {
                case "ProviderText":
                {
                    // Provider text is replaced only in memory: the row's text is set, the problem
                    // is marked, and the row is reloaded. No repository call or snapshot is made.
                    var vm = new ReplaceProviderTextViewModel
                    {
                        Title = "Replace Provider Text",
                        OldText = TargetProblemViewModel.POVProviderText,
                        NewText = TargetProblemViewModel.POVProviderText
                    };
                    var dlg = new ReplaceProviderTextView
                    {
                        DataContext = vm,
                        Left = Left,
                        Top = Top
                    };
                    vm.CloseCallback = newText =>
                    {
                        dlg.Close();
                        if (newText == null) return;
                        TargetProblemViewModel.POVProviderText = newText;
                        MainViewModel.AppendToUpdateDictionary(TargetProblemViewModel.Problem.IEN);
                        TargetProblemViewModel.ReloadProblemPreserveEducations();
                        callback.Invoke();
                    };
                    dlg.ShowDialog();
                    break;
                }
                case "Visit":
                {
                    // The DTO wraps the selected visit instruction and, after confirmation, the
                    // cleaned replacement text.
                    var pi = new VisitInstructionDTO {VisitInstruction = POVVM.SelectedProblemViewModel.SelectedVisitInstruction};

                    var vm = new ReplaceInstructionViewModel
                    {
                        Title = "Replace a Visit Instruction",
                        ShowTemplate = CellName != "ProviderText",
                        CellName = CellName,
                        NewText = pi.VisitInstruction.Texts.Value,
                        OldText = pi.VisitInstruction.Texts.Value,
                        EnteredDate = pi.VisitInstruction.EnteredDate
                    };
                    var dlg = new ReplaceInstructionView
                    {
                        DataContext = vm,
                        Left = Left,
                        Top = Top
                    };
                    vm.CloseCallback = newText =>
                    {
                        dlg.Close();
                        if (newText == null) return;
                        // Line breaks are flattened before the text is stored or sent. For
                        // example, "Hydrate\r\nRest " becomes "Hydrate Rest".
                        newText = newText.Replace("\r\n", " ").Trim();
                        pi.ReplacingText = newText;
                        MainViewModel.AppendToUpdateDictionary(TargetProblemViewModel.Problem.IEN);
                        // The callback runs only when the replacement reports true, so a failed
                        // repository call leaves the view unrefreshed.
                        if (ReplaceVisitInstruction(newText, pi.VisitInstruction, callback))
                            callback.Invoke();
                    };
                    dlg.ShowDialog();
                    break;
                }
                case "OBNote":
                {
                    // The OB note replace works like the visit one, but the template option is
                    // turned off.
                    var pi = new VisitInstructionDTO {VisitInstruction = POVVM.SelectedProblemViewModel.SelectedOBNote};

                    var vm = new ReplaceInstructionViewModel
                    {
                        Title = "Replace a OB Note",
                        ShowTemplate = false,
                        CellName = CellName,
                        NewText = pi.VisitInstruction.Texts.Value,
                        OldText = pi.VisitInstruction.Texts.Value,
                        EnteredDate = pi.VisitInstruction.EnteredDate
                    };
                    var dlg = new ReplaceInstructionView
                    {
                        DataContext = vm,
                        Left = Left,
                        Top = Top
                    };
                    vm.CloseCallback = newText =>
                    {
                        dlg.Close();
                        if (newText == null) return;
                        newText = newText.Replace("\r\n", " ").Trim();
                        pi.ReplacingText = newText;
                        MainViewModel.AppendToUpdateDictionary(TargetProblemViewModel.Problem.IEN);
                        if (ReplaceOBNote(newText, pi.VisitInstruction, callback))
                            callback.Invoke();
                    };
                    dlg.ShowDialog();
                    break;
                }
                // Both "Goal" and "CarePlan" land here. Only "Goal" selects the goal note, and
                // anything else takes the selected care plan.
                default:
                {
                    var pi = new PlanningInstructionDTO
                        {
                            PlanningInstruction = CellName == "Goal" ? POVVM.SelectedProblemViewModel.SelectedGoalNote : POVVM.SelectedProblemViewModel.SelectedCarePlan
                        }
                        ;

                    var vm = new ReplaceInstructionViewModel
                    {
                        Title = CellName == "Goal" ? "Replace a Goal Note" : "Replace a Care Planning Instruction",
                        ShowTemplate = CellName != "ProviderText",
                        CellName = CellName,
                        NewText = pi.PlanningInstruction.Texts.Value,
                        OldText = pi.PlanningInstruction.Texts.Value,
                        RecStatus = pi.PlanningInstruction.RecStatus,
                        EnteredDate = pi.PlanningInstruction.EnteredDate
                    };
                    var dlg = new ReplaceInstructionView
                    {
                        DataContext = vm,
                        Left = Left,
                        Top = Top
                    };
                    vm.CloseCallback = newText =>
                    {
                        dlg.Close();
                        if (newText == null) return;
                        newText = newText.Replace("\r\n", " ").Trim();
                        pi.ReplacingText = newText;
                        MainViewModel.AppendToUpdateDictionary(TargetProblemViewModel.Problem.IEN);
                        if (ReplacePlanningInstruction(newText, pi.PlanningInstruction, callback))
                            callback.Invoke();
                    };
                    dlg.ShowDialog();
                    break;
                }
            }
        }

        /// <summary>
        /// Provider text uses its own dialog and is stored only in memory. The other cells share
        /// the instruction dialog and are dispatched by CellName once text comes back.
        /// </summary>
        private void ExecuteOpenAddWindow(Action callback)
        {
            if (CellName == "ProviderText")
            {
                var vm = new AddProviderTextViewModel();
                var dlg = new AddProviderTextView
                {
                    DataContext = vm,
                    Left = Left,
                    Top = Top
                };
                vm.CloseCallback = providerText =>
                {
                    dlg.Close();
                    if (providerText == null) return;
                    TargetProblemViewModel.POVProviderText = providerText;
                    MainViewModel.AppendToUpdateDictionary(TargetProblemViewModel.Problem.IEN);
                    TargetProblemViewModel.ReloadProblemPreserveEducations();
                    callback.Invoke();
                    // Signature preparation runs only after the new provider text is stored, the
                    // row is reloaded and the callback has run.
                    POVVM.MVM.PrepareSignature(null);
                };
                dlg.ShowDialog();
            }
            else
            {
                var vm = new AddInstructionViewModel
                {
                    Title = GetTitle(),
                    CellName = CellName
                };
                var dlg = new AddInstructionView
                {
                    DataContext = vm,
                    Left = Left,
                    Top = Top
                };
                // A null result means the dialog was cancelled. Otherwise the problem is marked
                // for update before the add is attempted, even if the add later fails.
                vm.CloseCallback = instructionText =>
                {
                    dlg.Close();
                    if (instructionText == null) return;
                    MainViewModel.AppendToUpdateDictionary(TargetProblemViewModel.Problem.IEN);

                    // An unrecognised CellName matches no case, so the dialog closes and nothing
                    // is added.
                    switch (CellName)
                    {
                        case "CarePlan":
                        case "Goal":
                            AddPlanningInstruction(instructionText, callback);
                            break;
                        case "Visit":
                            AddVisitInstruction(instructionText, callback);
                            break;
                        case "OBNote":
                            AddOBNote(instructionText, callback);
                            break;
                    }
                };
                dlg.ShowDialog();
            }
        }

        /// <summary>
        /// Builds the add dialog title from CellName. An unknown name gives an empty title.
        /// </summary>
        private string GetTitle()
        {
            switch (CellName)
            {
                case "Goal":
                    return "Goal Note";
                case "Visit":
                    return "Visit Instruction";
                case "CarePlan":
                    return "Care Plan";
                case "ProviderText":
                    return "Provider Text";
                case "OBNote":
                    return "OB Note";
            }

            return "";
        }

        /// <summary>
        /// Returns false, and registers nothing, when the repository reports false. On success the
        /// caller invokes the callback, and the same callback is also kept in the snapshot.
        /// </summary>
        private bool ReplaceVisitInstruction(string replacingText, VisitInstruction oldPI, Action callback)
        {
            // The request keeps the old IEN and VisitIEN so the repository knows which instruction
            // is being replaced. The text is the cleaned replacement.
            var pi = new VisitInstruction(InstructionType.VisitIns)
            {
                IEN = oldPI.IEN, ProblemIEN = TargetProblemViewModel.Problem.IEN,
                PatientIEN = Context.Patient.Handle, VisitIEN = oldPI.VisitIEN,
                Texts = {Value = replacingText}
            };
            var result = ProblemRepos.ReplaceVisitInstruction(pi);
            var newPi = pi;
            // The IEN returned in result.Code is written onto the new instruction before the
            // status is checked.
            newPi.IEN = result.Code;

            if (result.StatusOk is false) return false;

            // The Replace snapshot holds the new instruction, the previous one as
            // OldVisitInstruction, both IENs and the replacement text.
            var snapShot = new RPCActionSnapShot(TargetProblemViewModel, callback,
                newPi, RPCAction.Replace,
                "Replaced a visit instruction.",
                "Rolling back will recover the previous Instruction--> " + oldPI.Texts.Value, IPLType.VisitInstruction, IPLType.InstructionText, InstructionType.VisitIns,
                pi.Texts.Value, result.Code)
            {
                OldIEN = oldPI.IEN,
                NewIEN = pi.IEN,
                OldVisitInstruction = oldPI
            };
            // The previous instruction is re-stamped with the problem, patient, current user and
            // today's host date so the rollback can recover it.
            snapShot.OldVisitInstruction.ProblemIEN = TargetProblemViewModel.Problem.IEN;
            snapShot.OldVisitInstruction.PatientIEN = Context.Patient.Handle;
            snapShot.OldVisitInstruction.ProviderIEN = Context.User.Handle;
            snapShot.OldVisitInstruction.EnteredDate = Context.Session.HostDateTime.Date;

            POVVM.ChangeManager.RegisterRPCAction(snapShot);

            // The old IEN is removed from both provider lists. If ProviderInfo becomes empty, it
            // is refilled from the head of the login list before the new instruction is inserted,
            // so it receives the entry that was there before.
            var oldVi =
                TargetProblemViewModel.LoginProviderLatestInfo.InUnitVisitInstructions.FirstOrDefault(
                    g => g.IEN == oldPI.IEN);
            if (oldVi != null)
                TargetProblemViewModel.LoginProviderLatestInfo.InUnitVisitInstructions.Remove(oldVi);
            oldVi = TargetProblemViewModel.ProviderInfo.InUnitVisitInstructions.FirstOrDefault(g => g.IEN == oldPI.IEN);
            if (oldVi != null)
                TargetProblemViewModel.ProviderInfo.InUnitVisitInstructions.Remove(oldVi);
            if (TargetProblemViewModel.ProviderInfo.InUnitVisitInstructions.Count == 0 &&
                TargetProblemViewModel.LoginProviderLatestInfo.InUnitVisitInstructions.Count != 0)
                TargetProblemViewModel.ProviderInfo.InUnitVisitInstructions.Insert(0,
                    TargetProblemViewModel.LoginProviderLatestInfo.InUnitVisitInstructions[0]);

            // The replacement goes to the front of the login provider's list, then the row is
            // reloaded.
            TargetProblemViewModel.LoginProviderLatestInfo.InUnitVisitInstructions.Insert(0, newPi);
            TargetProblemViewModel.ReloadProblemPreserveEducations();

            return true;
        }

        /// <summary>
        /// Mirrors ReplaceVisitInstruction for OB notes, using the OB note repository call,
        /// snapshot fields and lists.
        /// </summary>
        private bool ReplaceOBNote(string replacingText, VisitInstruction oldPI, Action callback)
        {
            var pi = new VisitInstruction(InstructionType.OBNote)
            {
                IEN = oldPI.IEN, ProblemIEN = TargetProblemViewModel.Problem.IEN,
                PatientIEN = Context.Patient.Handle, VisitIEN = oldPI.VisitIEN,
                Texts = {Value = replacingText}
            };
            var result = ProblemRepos.ReplaceOBNote(pi);
            var newPi = pi;
            newPi.IEN = result.Code;

            if (result.StatusOk is false) return false;

            var snapShot = new RPCActionSnapShot(TargetProblemViewModel, callback,
                newPi, RPCAction.Replace,
                "Replaced a OB Note.",
                "Rolling back will recover the previous OB Note--> " + oldPI.Texts.Value, IPLType.OBNote, IPLType.InstructionText, InstructionType.OBNote,
                pi.Texts.Value, result.Code)
            {
                OldIEN = oldPI.IEN,
                NewIEN = pi.IEN,
                OldOBNote = oldPI
            };
            snapShot.OldOBNote.ProblemIEN = TargetProblemViewModel.Problem.IEN;
            snapShot.OldOBNote.PatientIEN = Context.Patient.Handle;
            snapShot.OldOBNote.ProviderIEN = Context.User.Handle;
            snapShot.OldOBNote.EnteredDate = Context.Session.HostDateTime.Date;
            POVVM.ChangeManager.RegisterRPCAction(snapShot);

            var oldVi = TargetProblemViewModel.LoginProviderLatestInfo.InUnitOBNotes.FirstOrDefault(g => g.IEN == oldPI.IEN);
            if (oldVi != null)
                TargetProblemViewModel.LoginProviderLatestInfo.InUnitOBNotes.Remove(oldVi);
            oldVi = TargetProblemViewModel.ProviderInfo.InUnitOBNotes.FirstOrDefault(g => g.IEN == oldPI.IEN);
            if (oldVi != null)
                TargetProblemViewModel.ProviderInfo.InUnitOBNotes.Remove(oldVi);
            // As with visit instructions, this fallback runs before the new OB note is inserted at
            // the head of the login list.
            if (TargetProblemViewModel.ProviderInfo.InUnitOBNotes.Count == 0 &&
                TargetProblemViewModel.LoginProviderLatestInfo.InUnitOBNotes.Count != 0)
                TargetProblemViewModel.ProviderInfo.InUnitOBNotes.Insert(0,
                    TargetProblemViewModel.LoginProviderLatestInfo.InUnitOBNotes[0]);

            TargetProblemViewModel.LoginProviderLatestInfo.InUnitOBNotes.Insert(0, newPi);
            TargetProblemViewModel.ReloadProblemPreserveEducations();

            return true;
        }

        /// <summary>
        /// Unlike visit instructions, the replacement is built as a fresh record with IEN 0,
        /// stamped with the current user as provider, enterer and author. The old IEN is passed to
        /// the repository separately.
        /// </summary>
        private bool ReplacePlanningInstruction(string replacingText, PlanningInstruction oldPI, Action callback)
        {
            var logStr = CellName == "Goal"
                ? "Replaced a goal note."
                : "Replaced a care planning instruction.";
            var instructionType = (CellName == "Goal"
                ? InstructionType.GoalNote
                : InstructionType.CarePlan);
            var pi = new PlanningInstruction
            {
                IEN = 0, ProblemIEN = TargetProblemViewModel.Problem.IEN, PatientIEN = Context.Patient.Handle,
                ProviderIEN = Context.User.Handle, EnteredDate = Context.Session.HostDateTime.Date,
                EnteredByIEN = Context.User.Handle, Author = Context.User.Name, IType = instructionType,
                Event = Context.Session.HostDateTime, Texts = {Value = replacingText}
            };
            // The new instruction and the old IEN go to ReplaceCarePlan. A false status returns
            // before any snapshot or list change.
            var result = ProblemRepos.ReplaceCarePlan(pi, oldPI.IEN);

            if (result.StatusOk is false) return false;

            var newPi = pi;
            newPi.IEN = result.Code;
            var snapShot = new RPCActionSnapShot(TargetProblemViewModel, callback,
                newPi, RPCAction.Replace, logStr,
                "Rolling back will recover the previous Instruction--> " +
                oldPI.Texts.Value, IPLType.PlanningInstruction, IPLType.InstructionText, instructionType,
                pi.Texts.Value, result.Code)
            {
                OldIEN = oldPI.IEN,
                NewIEN = pi.IEN,
                OldPlanningInstruction = oldPI
            };
            // The previous instruction is re-stamped with the current user and the host time, so
            // the rollback sees it as entered by this user.
            snapShot.OldPlanningInstruction.ProblemIEN = TargetProblemViewModel.Problem.IEN;
            snapShot.OldPlanningInstruction.PatientIEN = Context.Patient.Handle;
            snapShot.OldPlanningInstruction.ProviderIEN = Context.User.Handle;
            snapShot.OldPlanningInstruction.EnteredDate = Context.Session.HostDateTime.Date;
            snapShot.OldPlanningInstruction.EnteredByIEN = Context.User.Handle;
            snapShot.OldPlanningInstruction.Author = Context.User.Name;
            snapShot.OldPlanningInstruction.IType = instructionType;
            snapShot.OldPlanningInstruction.Event = Context.Session.HostDateTime;
            POVVM.ChangeManager.RegisterRPCAction(snapShot);
            // The new instruction is inserted before the old one is removed, so when ProviderInfo
            // becomes empty the head of the login list, now the replacement, is what is copied
            // into it.
            if (CellName == "Goal")
            {
                TargetProblemViewModel.LoginProviderLatestInfo.InUnitGoalNotes.Insert(0, newPi);
                var oldNote =
                    TargetProblemViewModel.LoginProviderLatestInfo.InUnitGoalNotes.FirstOrDefault(g =>
                        g.IEN == oldPI.IEN);
                if (oldNote != null)
                    TargetProblemViewModel.LoginProviderLatestInfo.InUnitGoalNotes.Remove(oldNote);
                oldNote = TargetProblemViewModel.ProviderInfo.InUnitGoalNotes.FirstOrDefault(g => g.IEN == oldPI.IEN);
                if (oldNote != null)
                    TargetProblemViewModel.ProviderInfo.InUnitGoalNotes.Remove(oldNote);
                if (TargetProblemViewModel.ProviderInfo.InUnitGoalNotes.Count == 0)
                    TargetProblemViewModel.ProviderInfo.InUnitGoalNotes.Insert(0,
                        TargetProblemViewModel.LoginProviderLatestInfo.InUnitGoalNotes[0]);
            }
            else
            {
                TargetProblemViewModel.LoginProviderLatestInfo.InUnitCarePlans.Insert(0, newPi);
                var oldNote =
                    TargetProblemViewModel.LoginProviderLatestInfo.InUnitCarePlans.FirstOrDefault(c =>
                        c.IEN == oldPI.IEN);
                if (oldNote != null)
                    TargetProblemViewModel.LoginProviderLatestInfo.InUnitCarePlans.Remove(oldNote);
                oldNote = TargetProblemViewModel.ProviderInfo.InUnitCarePlans.FirstOrDefault(c => c.IEN == oldPI.IEN);
                if (oldNote != null)
                    TargetProblemViewModel.ProviderInfo.InUnitCarePlans.Remove(oldNote);
                if (TargetProblemViewModel.ProviderInfo.InUnitCarePlans.Count == 0)
                    TargetProblemViewModel.ProviderInfo.InUnitCarePlans.Insert(0,
                        TargetProblemViewModel.LoginProviderLatestInfo.InUnitCarePlans[0]);
            }

            TargetProblemViewModel.ReloadProblemPreserveEducations();

            return true;
        }

        /// <summary>
        /// Creates a goal note or care plan for the encounter provider. After a successful
        /// AddCarePlan it records an Add snapshot whose rollback deletes the instruction.
        /// </summary>
        private void AddPlanningInstruction(string enteredText, Action callback)
        {
            var logStr = CellName == "Goal" ? "Created a goal note." : "Created a care planning instruction.";
            var instructionType = (CellName == "Goal"
                ? InstructionType.GoalNote
                : InstructionType.CarePlan);

            var pi = new PlanningInstruction
            {
                IEN = 0, ProblemIEN = TargetProblemViewModel.Problem.IEN, PatientIEN = Context.Patient.Handle,
                ProviderIEN = Context.Encounter.Provider, EnteredDate = Context.Session.HostDateTime.Date,
                Author = Context.Encounter.ProviderName, IType = instructionType, Event = Context.Session.HostDateTime,
                Texts =
                {
                    Value = enteredText
                }
            };
            var result = ProblemRepos.AddCarePlan(pi);
            // If AddCarePlan does not report true, the method returns without a snapshot, list
            // change, reload or callback.
            if (result.StatusOk != true) return;

            var newPi = pi;
            newPi.IEN = result.Code;
            var snapShot = new RPCActionSnapShot(TargetProblemViewModel, callback, newPi, RPCAction.Add, logStr,
                "Rolling back will delete the following Instruction--> " + pi.Texts.Value, IPLType.PlanningInstruction, IPLType.InstructionText,
                instructionType, "", result.Code);
            POVVM.ChangeManager.RegisterRPCAction(snapShot);
            // The new entry always heads the login provider's list. It enters ProviderInfo only
            // when that list was empty.
            if (CellName == "Goal")
            {
                TargetProblemViewModel.LoginProviderLatestInfo.InUnitGoalNotes.Insert(0, newPi);
                if (TargetProblemViewModel.ProviderInfo.InUnitGoalNotes.Count == 0)
                    TargetProblemViewModel.ProviderInfo.InUnitGoalNotes.Add(newPi);
            }
            else if (CellName == "CarePlan")
            {
                TargetProblemViewModel.LoginProviderLatestInfo.InUnitCarePlans.Insert(0, newPi);
                if (TargetProblemViewModel.ProviderInfo.InUnitCarePlans.Count == 0)
                    TargetProblemViewModel.ProviderInfo.InUnitCarePlans.Add(newPi);
            }

            TargetProblemViewModel.ReloadProblemPreserveEducations();
            callback.Invoke();
        }

        /// <summary>
        /// Builds a visit instruction from the current encounter: visit, date, facility, location
        /// and provider. EnteredDate keeps the full host time, not just the date.
        /// </summary>
        private void AddVisitInstruction(string enteredText, Action callback)
        {
            var pi = new VisitInstruction(InstructionType.VisitIns)
            {
                IEN = 0,
                VisitIEN = Context.Encounter.Handle,
                VisitDate = Context.Encounter.DateTime,
                Facility = Context.Site.FacilityID,
                Location = Context.Encounter.LocationName,
                ProblemIEN = TargetProblemViewModel.Problem.IEN,
                PatientIEN = Context.Patient.Handle,
                ProviderIEN = Context.Encounter.Provider,
                EnteredDate = Context.Session.HostDateTime,
                ProviderName = Context.Encounter.ProviderName,
                Texts =
                {
                    Value = enteredText
                }
            };
            var result = ProblemRepos.AddVisitInstruction(pi);
            // If AddVisitInstruction does not report true, the method returns without a snapshot,
            // list change, reload or callback.
            if (result.StatusOk != true) return;

            var newPi = pi;
            newPi.IEN = result.Code;
            var snapShot = new RPCActionSnapShot(TargetProblemViewModel, callback, newPi, RPCAction.Add,
                "Created a visit instruction.", "Rolling back will delete the following Instruction--> " + pi.Texts.Value, IPLType.VisitInstruction, IPLType.InstructionText,
                InstructionType.VisitIns,
                "", result.Code);
            POVVM.ChangeManager.RegisterRPCAction(snapShot);
            // Unlike planning instructions, the new visit instruction is put at the front of both
            // provider lists, whether or not ProviderInfo already had entries.
            TargetProblemViewModel.LoginProviderLatestInfo.InUnitVisitInstructions.Insert(0, newPi);
            TargetProblemViewModel.ProviderInfo.InUnitVisitInstructions.Insert(0, newPi);
            TargetProblemViewModel.ReloadProblemPreserveEducations();
            callback.Invoke();
        }

        /// <summary>
        /// Same as AddVisitInstruction, but typed as an OB note and sent through AddOBNote.
        /// </summary>
        private void AddOBNote(string enteredText, Action callback)
        {
            var pi = new VisitInstruction(InstructionType.OBNote)
            {
                IEN = 0,
                VisitIEN = Context.Encounter.Handle,
                VisitDate = Context.Encounter.DateTime,
                Facility = Context.Site.FacilityID,
                Location = Context.Encounter.LocationName,
                ProblemIEN = TargetProblemViewModel.Problem.IEN,
                PatientIEN = Context.Patient.Handle,
                ProviderIEN = Context.Encounter.Provider,
                EnteredDate = Context.Session.HostDateTime,
                ProviderName = Context.Encounter.ProviderName,
                Texts =
                {
                    Value = enteredText
                }
            };
            var result = ProblemRepos.AddOBNote(pi);
            if (result.StatusOk != true) return;

            var newPi = pi;
            newPi.IEN = result.Code;
            var snapShot = new RPCActionSnapShot(TargetProblemViewModel, callback, newPi, RPCAction.Add,
                "Created a OB Note.", "Rolling back will delete the following Instruction--> " + pi.Texts.Value, 
                IPLType.OBNote, IPLType.InstructionText, InstructionType.OBNote,"", result.Code);
            POVVM.ChangeManager.RegisterRPCAction(snapShot);
            TargetProblemViewModel.LoginProviderLatestInfo.InUnitOBNotes.Insert(0, newPi);
            TargetProblemViewModel.ProviderInfo.InUnitOBNotes.Insert(0, newPi);
            TargetProblemViewModel.ReloadProblemPreserveEducations();
            callback.Invoke();
        }

        /// <summary>
        /// Removes an unsigned goal note or care plan by IEN. On success it takes the entry out of
        /// Signing, records a Delete snapshot that can restore the text, and patches both lists.
        /// </summary>
        private void DirectUnsignedDeletePlanningInstruction(Action callback)
        {
            var logStr = CellName == "Goal" ? "Deleted a goal note." : "Deleted a care planning instruction.";
            var instructionType =
                (CellName == "Goal" ? InstructionType.GoalNote : InstructionType.CarePlan);
            // The IEN to delete comes from the row's own selection. The list lookups below use
            // POVVM's selected problem instead.
            var plan = CellName == "Goal"
                ? TargetProblemViewModel.SelectedGoalNote
                : TargetProblemViewModel.SelectedCarePlan;
            var piIen = plan.IEN;
            var result = ProblemRepos.DeleteInstruction(instructionType, piIen);
            if (result.StatusOk != true) return;

            // Removing the deleted entry from Signing happens only after the repository confirms
            // the delete.
            Signing.Remove(plan);

            // The rollback record is a new instruction with IEN 0 that carries the flattened text
            // of TargetPI, the encounter provider and offset host times.
            var pi = new PlanningInstruction
            {
                IEN = 0, PatientIEN = Context.Patient.Handle, ProblemIEN = TargetProblemViewModel.Problem.IEN,
                ProviderIEN = Context.Encounter.Provider,
                EnteredDate = Context.Session.HostDateTime.AddMinutes(3),
                Author = Context.Encounter.ProviderName, IType = instructionType, Event = Context.Session.HostDateTime.AddMinutes(2),
                Texts =
                {
                    Value = TargetPI.Texts.Value.Replace("\r\n", " ").Trim()
                }
            };
            var snapShot = new RPCActionSnapShot(TargetProblemViewModel, callback, pi, RPCAction.Delete, logStr,
                "Rolling back will restore the previous Instruction--> " + TargetPI.Texts.Value, IPLType.PlanningInstruction, IPLType.InstructionText,
                instructionType, "") {OldIEN = TargetPI.IEN};
            POVVM.ChangeManager.RegisterRPCAction(snapShot);

            // The same removal and fallback as in the logical delete, but the matching IEN comes
            // from POVVM's currently selected goal note or care plan.
            if (CellName == "Goal")
            {
                var oldNote = TargetProblemViewModel.LoginProviderLatestInfo.InUnitGoalNotes.FirstOrDefault(g => g.IEN == POVVM.SelectedProblemViewModel.SelectedGoalNote.IEN);
                if (oldNote != null)
                    TargetProblemViewModel.LoginProviderLatestInfo.InUnitGoalNotes.Remove(oldNote);
                oldNote = TargetProblemViewModel.ProviderInfo.InUnitGoalNotes.FirstOrDefault(g => g.IEN == POVVM.SelectedProblemViewModel.SelectedGoalNote.IEN);
                if (oldNote != null)
                    TargetProblemViewModel.ProviderInfo.InUnitGoalNotes.Remove(oldNote);
                if (TargetProblemViewModel.ProviderInfo.InUnitGoalNotes.Count == 0 && TargetProblemViewModel
                        .LoginProviderLatestInfo.InUnitGoalNotes.Count != 0)
                    TargetProblemViewModel.ProviderInfo.InUnitGoalNotes.Add(TargetProblemViewModel
                        .LoginProviderLatestInfo.InUnitGoalNotes[0]);
            }
            else
            {
                var oldNote = TargetProblemViewModel.LoginProviderLatestInfo.InUnitCarePlans.FirstOrDefault(c => c.IEN == POVVM.SelectedProblemViewModel.SelectedCarePlan.IEN);
                if (oldNote != null)
                    TargetProblemViewModel.LoginProviderLatestInfo.InUnitCarePlans.Remove(oldNote);
                oldNote = TargetProblemViewModel.ProviderInfo.InUnitCarePlans.FirstOrDefault(c => c.IEN == POVVM.SelectedProblemViewModel.SelectedCarePlan.IEN);
                if (oldNote != null)
                    TargetProblemViewModel.ProviderInfo.InUnitCarePlans.Remove(oldNote);
                if (TargetProblemViewModel.ProviderInfo.InUnitCarePlans.Count == 0 && TargetProblemViewModel
                        .LoginProviderLatestInfo.InUnitCarePlans.Count != 0)
                    TargetProblemViewModel.ProviderInfo.InUnitCarePlans.Add(TargetProblemViewModel
                        .LoginProviderLatestInfo.InUnitCarePlans[0]);
            }

            TargetProblemViewModel.ReloadProblemPreserveEducations();
            callback.Invoke();
        }

        /// <summary>
        /// A signed instruction is marked entered in error with the dialog reason. An unsigned one
        /// is deleted outright.
        /// </summary>
        private void DeleteVisitInstruction(bool logicalDelete, string otherReason, Action callback)
        {
            if (logicalDelete)
                LogicalDeleteVisitInstruction(otherReason, callback);
            else
                DirectDeleteVisitInstruction(callback);
        }

        /// <summary>
        /// Chooses the OB note delete path the same way as for visit instructions: logical when
        /// signed, direct otherwise.
        /// </summary>
        private void DeleteOBNote(bool logicalDelete, string otherReason, Action callback)
        {
            if (logicalDelete)
                LogicalDeleteOBNote(otherReason, callback);
            else
                DirectDeleteOBNote(callback);
        }

        /// <summary>
        /// Deletes the row's selected visit instruction by IEN. Only on success is it taken out of
        /// Signing, recorded as a Delete snapshot, and removed from the lists.
        /// </summary>
        private void DirectDeleteVisitInstruction(Action callback)
        {
            var targetVi = TargetProblemViewModel.SelectedVisitInstruction;
            var viIen = targetVi.IEN;
            var result = ProblemRepos.DeleteInstruction(InstructionType.VisitIns, viIen);
            if (result.StatusOk != true) return;

            Signing.Remove(targetVi);

            // The rollback record is a new visit instruction with IEN 0 for the current encounter,
            // carrying TargetVI's flattened text.
            var pi = new VisitInstruction(InstructionType.VisitIns)
            {
                IEN = 0, PatientIEN = Context.Patient.Handle, ProblemIEN = TargetProblemViewModel.Problem.IEN,
                ProviderIEN = Context.Encounter.Provider,
                EnteredDate = Context.Session.HostDateTime.AddMinutes(3),
                ProviderName = Context.Encounter.ProviderName, VisitIEN = Context.Encounter.Handle,
                Texts =
                {
                    Value = TargetVI.Texts.Value.Replace("\r\n", " ").Trim()
                }
            };
            var snapShot = new RPCActionSnapShot(TargetProblemViewModel, callback, pi, RPCAction.Delete,
                "Deleted a Visit instruction.", "Rolling back will restore the previous Instruction--> " + TargetVI.Texts.Value, IPLType.VisitInstruction, IPLType.InstructionText,
                InstructionType.VisitIns, "") {OldIEN = TargetVI.IEN};
            POVVM.ChangeManager.RegisterRPCAction(snapShot);
            // The entry is removed from three places: the login provider list, the row's
            // VisitInstructions and ProviderInfo.
            var oldVi = TargetProblemViewModel.LoginProviderLatestInfo.InUnitVisitInstructions.FirstOrDefault(v => v.IEN == viIen);
            if (oldVi != null)
                TargetProblemViewModel.LoginProviderLatestInfo.InUnitVisitInstructions.Remove(oldVi);
            oldVi = TargetProblemViewModel.VisitInstructions.FirstOrDefault(v => v.IEN == viIen);
            if (oldVi != null)
                TargetProblemViewModel.VisitInstructions.Remove(oldVi);
            oldVi = TargetProblemViewModel.ProviderInfo.InUnitVisitInstructions.FirstOrDefault(v => v.IEN == viIen);
            if (oldVi != null)
                TargetProblemViewModel.ProviderInfo.InUnitVisitInstructions.Remove(oldVi);
            // When ProviderInfo is empty but the row still has visit instructions, the first one
            // for the current encounter is added, and only if the login user is its provider. For
            // example, an entry on this visit by another provider is not added.
            if (TargetProblemViewModel.ProviderInfo.InUnitVisitInstructions.Count == 0 &&
                TargetProblemViewModel.VisitInstructions.Count > 0)
            {
                var newVi =
                    TargetProblemViewModel.VisitInstructions.FirstOrDefault(v => v.VisitIEN == pi.VisitIEN);
                if ((newVi != null) && (newVi.ProviderIEN == _loginProvider.IEN))
                    TargetProblemViewModel.ProviderInfo.InUnitVisitInstructions.Add(newVi);
            }
            TargetProblemViewModel.ReloadProblemPreserveEducations();
            callback.Invoke();
        }

        /// <summary>
        /// The entered-in-error call gets an empty delete type and the reason from the dialog.
        /// Nothing else happens unless it reports true.
        /// </summary>
        private void LogicalDeleteVisitInstruction(string otherReason, Action callback)
        {
            var result = ProblemRepos.SetVisitInstructionEnteredInError(TargetVI, "", otherReason);
            if (result.StatusOk != true) return;

            // The snapshot gets a clone stamped with the login user as provider and the encounter
            // provider's name. The original keeps its own provider and name as
            // OldVisitInstruction.
            var targetVi = TargetVI.Clone();
            targetVi.ProviderIEN = _loginProvider.IEN;
            targetVi.PatientIEN = Context.Patient.Handle;
            targetVi.SignedDate = TargetVI.SignedDate;
            targetVi.ProviderName = Context.Encounter.ProviderName;
            targetVi.Texts.Value = TargetVI.Texts.Value.Replace("\r\n", " ").Trim();
            targetVi.VisitIEN = TargetVI.VisitIEN;
            var snapShot = new RPCActionSnapShot(TargetProblemViewModel, callback, targetVi, RPCAction.LogicalDelete,
                "Deleted a visit instruction.", "Rolling back will restore the previous Instruction--> " + TargetVI.Texts.Value, IPLType.VisitInstruction, IPLType.InstructionText,
                InstructionType.VisitIns, "") {OldIEN = TargetVI.IEN, OldVisitInstruction = TargetVI};
            snapShot.OldVisitInstruction.ProblemIEN = TargetProblemViewModel.Problem.IEN;
            snapShot.OldVisitInstruction.PatientIEN = Context.Patient.Handle;
            snapShot.OldVisitInstruction.ProviderIEN = TargetVI.ProviderIEN;
            snapShot.OldVisitInstruction.EnteredDate = Context.Session.HostDateTime.Date;
            snapShot.OldVisitInstruction.ProviderName = TargetVI.ProviderName;

            POVVM.ChangeManager.RegisterRPCAction(snapShot);
            var oldVi = TargetProblemViewModel.LoginProviderLatestInfo.InUnitVisitInstructions.FirstOrDefault(v => v.IEN == TargetVI.IEN);
            if (oldVi != null)
                TargetProblemViewModel.LoginProviderLatestInfo.InUnitVisitInstructions.Remove(oldVi);
            oldVi = TargetProblemViewModel.VisitInstructions.FirstOrDefault(v => v.IEN == TargetVI.IEN);
            if (oldVi != null)
                TargetProblemViewModel.VisitInstructions.Remove(oldVi);
            oldVi = TargetProblemViewModel.ProviderInfo.InUnitVisitInstructions.FirstOrDefault(v => v.IEN == TargetVI.IEN);
            if (oldVi != null)
                TargetProblemViewModel.ProviderInfo.InUnitVisitInstructions.Remove(oldVi);
            // Here the reload runs before the ProviderInfo fallback, so a fallback entry added
            // below is not part of that reload.
            TargetProblemViewModel.ReloadProblemPreserveEducations();
            if (TargetProblemViewModel.ProviderInfo.InUnitVisitInstructions.Count == 0 &&
                TargetProblemViewModel.VisitInstructions.Count > 0)
            {
                // The fallback picks the first row entry on the deleted instruction's visit, and
                // only if it belongs to the login user.
                var newVi =
                    TargetProblemViewModel.VisitInstructions.FirstOrDefault(v => v.VisitIEN == targetVi.VisitIEN);
                if (newVi != null && newVi.ProviderIEN == _loginProvider.IEN)
                    TargetProblemViewModel.ProviderInfo.InUnitVisitInstructions.Add(newVi);
            }

            callback.Invoke();
        }

        /// <summary>
        /// Mirrors the visit-instruction logical delete for OB notes, using SetOBNoteEnteredInError
        /// and the OBNotes lists.
        /// </summary>
        private void LogicalDeleteOBNote(string otherReason, Action callback)
        {
            var result = ProblemRepos.SetOBNoteEnteredInError(TargetOB, "", otherReason);
            if (result.StatusOk != true) return;

            var targetOb = TargetOB.Clone();
            targetOb.ProviderIEN = _loginProvider.IEN;
            targetOb.PatientIEN = Context.Patient.Handle;
            targetOb.SignedDate = TargetOB.SignedDate;
            targetOb.ProviderName = Context.Encounter.ProviderName;
            targetOb.Texts.Value = TargetOB.Texts.Value.Replace("\r\n", " ").Trim();
            targetOb.VisitIEN = TargetOB.VisitIEN;
            var snapShot = new RPCActionSnapShot(TargetProblemViewModel, callback, targetOb, RPCAction.LogicalDelete,
                "Deleted a OB note.", "Rolling back will restore the previous OB note--> " + TargetOB.Texts.Value, IPLType.OBNote, IPLType.InstructionText,
                InstructionType.OBNote, "") {OldIEN = TargetOB.IEN, OldOBNote = TargetOB};
            snapShot.OldOBNote.ProblemIEN = TargetProblemViewModel.Problem.IEN;
            snapShot.OldOBNote.PatientIEN = Context.Patient.Handle;
            snapShot.OldOBNote.ProviderIEN = TargetOB.ProviderIEN;
            snapShot.OldOBNote.EnteredDate = Context.Session.HostDateTime.Date;
            snapShot.OldOBNote.ProviderName = TargetOB.ProviderName;
            POVVM.ChangeManager.RegisterRPCAction(snapShot);

            var oldVi = TargetProblemViewModel.LoginProviderLatestInfo.InUnitOBNotes.FirstOrDefault(v => v.IEN == TargetOB.IEN);
            if (oldVi != null)
                TargetProblemViewModel.LoginProviderLatestInfo.InUnitOBNotes.Remove(oldVi);
            oldVi = TargetProblemViewModel.OBNotes.FirstOrDefault(v => v.IEN == TargetOB.IEN);
            if (oldVi != null)
                TargetProblemViewModel.OBNotes.Remove(oldVi);
            oldVi = TargetProblemViewModel.ProviderInfo.InUnitOBNotes.FirstOrDefault(v => v.IEN == TargetOB.IEN);
            if (oldVi != null)
                TargetProblemViewModel.ProviderInfo.InUnitOBNotes.Remove(oldVi);
            TargetProblemViewModel.ReloadProblemPreserveEducations();
            if (TargetProblemViewModel.ProviderInfo.InUnitOBNotes.Count == 0 &&
                TargetProblemViewModel.OBNotes.Count > 0)
            {
                var newVi =
                    TargetProblemViewModel.OBNotes.FirstOrDefault(v => v.VisitIEN == targetOb.VisitIEN);
                if (newVi != null && newVi.ProviderIEN == _loginProvider.IEN)
                    TargetProblemViewModel.ProviderInfo.InUnitOBNotes.Add(newVi);
            }

            callback.Invoke();
        }

        /// <summary>
        /// Unlike the other direct deletes, the whole selected OB note is passed to DeleteOBNote
        /// rather than a type and an IEN.
        /// </summary>
        private void DirectDeleteOBNote(Action callback)
        {
            var targetOb = TargetProblemViewModel.SelectedOBNote;
            var result = ProblemRepos.DeleteOBNote(targetOb);
            if (result.StatusOk != true) return;

            Signing.Remove(targetOb);

            // The rollback record is a new OB note with IEN 0 for the current encounter, carrying
            // TargetOB's flattened text.
            var pi = new VisitInstruction(InstructionType.OBNote)
            {
                IEN = 0, PatientIEN = Context.Patient.Handle, ProblemIEN = TargetProblemViewModel.Problem.IEN,
                ProviderIEN = Context.Encounter.Provider,
                EnteredDate = Context.Session.HostDateTime.AddMinutes(3),
                ProviderName = Context.Encounter.ProviderName,
                VisitIEN = Context.Encounter.Handle,
                Texts =
                {
                    Value = TargetOB.Texts.Value.Replace("\r\n", " ").Trim()
                }
            };
            var snapShot = new RPCActionSnapShot(TargetProblemViewModel, callback, pi, RPCAction.Delete,
                "Deleted a OB Note.", "Rolling back will restore the previous OB Note--> " + TargetOB.Texts.Value, IPLType.OBNote, IPLType.InstructionText,
                InstructionType.OBNote, "") { OldIEN = TargetOB.IEN };
            POVVM.ChangeManager.RegisterRPCAction(snapShot);
            // The matching IEN comes from POVVM's selected OB note and is removed from the login
            // list, the row's OBNotes and ProviderInfo.
            var oldVi = TargetProblemViewModel.LoginProviderLatestInfo.InUnitOBNotes.FirstOrDefault(v => v.IEN == POVVM.SelectedProblemViewModel.SelectedOBNote.IEN);
            if (oldVi != null)
                TargetProblemViewModel.LoginProviderLatestInfo.InUnitOBNotes.Remove(oldVi);
            oldVi = TargetProblemViewModel.OBNotes.FirstOrDefault(v => v.IEN == POVVM.SelectedProblemViewModel.SelectedOBNote.IEN);
            if (oldVi != null)
                TargetProblemViewModel.OBNotes.Remove(oldVi);
            oldVi = TargetProblemViewModel.ProviderInfo.InUnitOBNotes.FirstOrDefault(v => v.IEN == POVVM.SelectedProblemViewModel.SelectedOBNote.IEN);
            if (oldVi != null)
                TargetProblemViewModel.ProviderInfo.InUnitOBNotes.Remove(oldVi);
            // An emptied ProviderInfo is refilled only with an OB note on the current encounter
            // whose provider is the login user. Then the row is reloaded and the callback runs.
            if (TargetProblemViewModel.ProviderInfo.InUnitOBNotes.Count == 0 &&
                TargetProblemViewModel.OBNotes.Count > 0)
            {
                var newOb = TargetProblemViewModel.OBNotes.FirstOrDefault(v =>
                    v.VisitIEN == pi.VisitIEN);
                if (newOb != null && newOb.ProviderIEN == _loginProvider.IEN)
                    TargetProblemViewModel.ProviderInfo.InUnitOBNotes.Add(newOb);
            }

            TargetProblemViewModel.ReloadProblemPreserveEducations();
            callback.Invoke();
        }
    }
}
