/*
 * Records one change to a problem's care plans, goal notes, visit instructions, OB notes or
 * provider text, and builds an ICommand that reverses it. A caller constructs the snapshot with
 * the cloned target, the action and the earlier text, sets any extra state such as
 * OldPlanningInstruction, and then calls SetUpRollbackOperation. That method picks a setup method
 * first by InstructionType and then by ActionPerformed. Each setup method packs the target into
 * RollbackParameter and assigns RollbackCommand a lambda, which Rollback later runs. Every lambda
 * calls ProblemRepos to undo the change, edits the lists on PVM (LoginProviderLatestInfo,
 * ProviderInfo and the visible collections) to match, reloads PVM.Problem through
 * PVM.MVM.LoadProblem, and invokes Callback last.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;

using NORVOTRO.Base;
using NORVOTRO.Model;
using CDACommon.VueCentric;

using NORVOTRO.View;

using NORVOTRO.ViewModel;
using System.Collections.Generic;

namespace NORVOTRO.ViewModel
{
    /// <summary>
    /// Each setup method uses GetCommand, inherited from BaseViewModel, passing a name, an execute
    /// lambda and a can-execute lambda. Every can-execute lambda here returns true.
    /// </summary>
    public class RPCActionSnapShot : RescindableAction
    {
        /// <summary>
        /// PVM is the view model whose lists are edited and whose Problem is reloaded after each
        /// undo. The add, delete and provider-text lambdas use it without a null check, so it must
        /// be set for those actions.
        /// </summary>
        public ProblemViewModel PVM { get; set; }
        public long OldIEN { get; set; }
        /// <summary>
        /// Only the Replace rollback reads this value, as the IEN of the replacement record. It is
        /// copied into CarePlanIEN or GoalNoteIEN so the replacement can be deleted, and it is
        /// matched against LoginProviderLatestInfo when Callback is null.
        /// </summary>
        public long NewIEN { get; set; }
        /// <summary>
        /// Holds the text from before the change. Update and Inactivate rollbacks strip every
        /// "\r\n" pair and trim it, so "Walk daily\r\nafter meals " becomes "Walk dailyafter
        /// meals". Provider-text rollbacks use it unchanged. Because Replace is called on it
        /// directly, it must be non-null for the update and inactivate actions.
        /// </summary>
        public string PreviousText { get; set; }

        /// <summary>
        /// Second-level key for SetUpRollbackOperation. A combination that has no case leaves
        /// RollbackCommand null.
        /// </summary>
        public NORVOTRO.Model.RPCAction ActionPerformed { get; set; }


        /// <summary>
        /// Cast to PlanningInstruction for goal notes and care plans, and to VisitInstruction for
        /// visit instructions and OB notes; a mismatched type makes setup throw
        /// InvalidCastException. Add and delete setups use the object as it is, while update and
        /// inactivate setups call Clone() on it first.
        /// </summary>
        public object ClonedTarget { get; set; }
        public NORVOTRO.Model.IPLType TargetType { get; set; }
        public NORVOTRO.Model.IPLType TargetPropertyType { get; set; }

        /// <summary>
        /// Not set by the constructor. LogicalDelete and Replace setups read this instead of
        /// ClonedTarget, so it must be assigned before SetUpRollbackOperation is called.
        /// </summary>
        public NORVOTRO.Model.PlanningInstruction OldPlanningInstruction { get; set; }

        public NORVOTRO.Model.VisitInstruction OldVisitInstruction { get; set; }

        public NORVOTRO.Model.VisitInstruction OldOBNote { get; set; }
        /// <summary>
        /// None matches no case in SetUpRollbackOperation, so a snapshot left at None keeps
        /// RollbackCommand null.
        /// </summary>
        private InstructionType _instructionType = InstructionType.None;
        public InstructionType InstructionType { 
            get { return _instructionType; }
            set { _instructionType = value; }
        }

        public string ActionExplanation { get; set; }
        public string RollbackExplanation { get; set; }
        /// <summary>
        /// Runs last in each rollback, after the problem is reloaded. In the care-plan update and
        /// replace undos and in the visit-instruction and OB update undos, whether it is null also
        /// decides which list edits are made.
        /// </summary>
        public Action Callback { get; set; }

        /// <summary>
        /// Assigned only by the setup methods, and it stays null until SetUpRollbackOperation
        /// matches a case.
        /// </summary>
        public ICommand RollbackCommand { get; set; }

        /// <summary>
        /// Built alongside RollbackCommand and handed to it by Rollback. Every lambda that reads it
        /// returns early if it is not a CVGCommandParameter.
        /// </summary>
        public NORVOTRO.Model.CVGCommandParameter RollbackParameter { get; set; }

        /// <summary>
        /// Only stores the values; no command exists until SetUpRollbackOperation runs. For
        /// LogicalDelete and Replace, OldPlanningInstruction must be set separately before that
        /// call.
        /// </summary>
        public RPCActionSnapShot(ProblemViewModel pvm, Action callback, object clonedObject, NORVOTRO.Model.RPCAction action, string explanation, string rollbackExplanation, IPLType target,
            IPLType propertyType, NORVOTRO.Model.InstructionType instType, string previousText, long newIEN = 0)
        {
            PVM = pvm;
            this.Callback = callback;
            ClonedTarget = clonedObject;
            ActionPerformed = action;
            ActionExplanation = explanation;
            RollbackExplanation = rollbackExplanation;
            TargetType = target;
            TargetPropertyType = propertyType;
            InstructionType = instType;
            NewIEN = newIEN;
            PreviousText = previousText;
        }

        /// <summary>
        /// Runs the command with the parameter captured at setup time. It does nothing if setup
        /// never ran or no case matched.
        /// </summary>
        public override void Rollback()
        {
            if (RollbackCommand != null)
                RollbackCommand.Execute(RollbackParameter);
        }

        /// <summary>
        /// GoalNote and CarePlan share one path because both are PlanningInstruction records. The
        /// inner methods branch on InstructionType only where the goal-note and care-plan lists
        /// differ.
        /// </summary>
        public void SetUpRollbackOperation()
        {
            switch (InstructionType)
            {
                case NORVOTRO.Model.InstructionType.GoalNote:
                case NORVOTRO.Model.InstructionType.CarePlan:
                    SetupCPRollback();
                    break;
                case NORVOTRO.Model.InstructionType.VisitIns:
                    SetupVIRollback();
                    break;
                case NORVOTRO.Model.InstructionType.ProviderText:
                    SetupPTRollback();
                    break;
                case NORVOTRO.Model.InstructionType.OBNote:
                    SetupOBRollback();
                    break;
            }
        }

        /// <summary>
        /// Covers all six actions for planning instructions. Delete and LogicalDelete get separate
        /// undos here: Delete re-adds the record through AddCarePlan, while LogicalDelete restores
        /// the existing record through LogicalDeleteRestorePlan.
        /// </summary>
        private void SetupCPRollback()
        {
            switch (ActionPerformed)
            {
                case NORVOTRO.Model.RPCAction.Delete:
                    SetupCPDeleteRollback();
                    break;
                case NORVOTRO.Model.RPCAction.Update:
                    SetupCPUpdateRollback();
                    break;
                case NORVOTRO.Model.RPCAction.Replace:
                    SetupCPReplaceRollback();
                    break;
                case NORVOTRO.Model.RPCAction.Add:
                    SetupCPAddRollback();
                    break;
                case NORVOTRO.Model.RPCAction.Inactivate:
                    SetupCPInactivateRollback();
                    break;
                case NORVOTRO.Model.RPCAction.LogicalDelete:
                    SetupCPLogicalDeleteRollback();
                    break;
            }
        }

        /// <summary>
        /// Undoes a logical delete by restoring OldPlanningInstruction through
        /// LogicalDeleteRestorePlan. Unlike SetupCPDeleteRollback, no new code comes back, so the
        /// record keeps its IEN.
        /// </summary>
        private void SetupCPLogicalDeleteRollback()
        {
            var cpp = new NORVOTRO.Model.CVGCommandParameter();

            var pi = OldPlanningInstruction;
            // The restored record carries the snapshot's InstructionType. The same value picks the
            // goal-note or care-plan lists below.
            pi.IType = InstructionType;
            cpp.TargetPI = pi;
            RollbackParameter = cpp;
            // The can-execute lambda always returns true, so the command never disables itself.
            RollbackCommand = GetCommand("RollbackCommand", (rollbackParameter) =>
            {
                var param = rollbackParameter as NORVOTRO.Model.CVGCommandParameter;
                if (param == null)
                    return;

                NORVOTRO.Model.Repository.ProblemRepos.LogicalDeleteRestorePlan(param.TargetPI);
                if (PVM != null)
                {
                    if (InstructionType == NORVOTRO.Model.InstructionType.GoalNote)
                    {
                        // The restored item is appended to the login provider's list. ProviderInfo
                        // is seeded from that list's first entry only when ProviderInfo is empty,
                        // so an existing entry there is left alone. Index 0 is valid because the
                        // Add has just made the list non-empty.
                        PVM.LoginProviderLatestInfo.InUnitGoalNotes.Add(param.TargetPI);
                        if (PVM.ProviderInfo.InUnitGoalNotes.Count == 0)
                            PVM.ProviderInfo.InUnitGoalNotes.Add(PVM.LoginProviderLatestInfo.InUnitGoalNotes[0]);
                    }
                    else
                    {
                        PVM.LoginProviderLatestInfo.InUnitCarePlans.Add(param.TargetPI);
                        if (PVM.ProviderInfo.InUnitCarePlans.Count == 0)
                            PVM.ProviderInfo.InUnitCarePlans.Add(PVM.LoginProviderLatestInfo.InUnitCarePlans[0]);

                    }

                    // The reload comes after the local list edits and before RePopulateCVGs, the
                    // same order every rollback in this class follows.
                    PVM.Problem = PVM.MVM.LoadProblem(PVM.Problem);

                    PVM.RePopulateCVGs();
                    if (Callback != null)
                    Callback();

                }
            }, (rollbackParameter) =>
            {
                return true;
            });
        }
        /// <summary>
        /// Undoes an inactivation by calling ReactivatePlan on a clone of the target whose text is
        /// set back to PreviousText. The result of that call is not examined, and the local refresh
        /// runs after it in every case.
        /// </summary>
        private void SetupCPInactivateRollback()
        {
            var cpp = new NORVOTRO.Model.CVGCommandParameter();

            var pi = ((NORVOTRO.Model.PlanningInstruction)ClonedTarget).Clone();
            pi.Texts.Value = PreviousText.Replace("\r\n", "").Trim();
            pi.IType = InstructionType;
            cpp.TargetPI = pi;
            RollbackParameter = cpp;
            RollbackCommand = GetCommand("RollbackCommand", (rollbackParameter) =>
            {
                var param = rollbackParameter as NORVOTRO.Model.CVGCommandParameter;
                if (param == null)
                    return;

                // The text is set again at run time from the current PreviousText. A change to
                // that property made after setup therefore still reaches ReactivatePlan.
                param.TargetPI.Texts.Value = PreviousText.Replace("\r\n", "").Trim();
                var CPResult = NORVOTRO.Model.Repository.ProblemRepos.ReactivatePlan(param.TargetPI);
                if (PVM != null)
                {

                    switch (InstructionType)
                    {
                        case InstructionType.GoalNote:
                            // Only the first ProviderInfo entry is compared and replaced, and
                            // only when the goal-note list here, or the care-plan list below,
                            // holds at least one entry.
                            if (PVM.ProviderInfo.InUnitGoalNotes.Count > 0 && PVM.ProviderInfo.InUnitGoalNotes[0].IEN == param.TargetPI.IEN)
                                PVM.ProviderInfo.InUnitGoalNotes[0] = param.TargetPI;
                            break;
                        case InstructionType.CarePlan:
                            if (PVM.ProviderInfo.InUnitCarePlans.Count > 0 && PVM.ProviderInfo.InUnitCarePlans[0].IEN == param.TargetPI.IEN)
                                PVM.ProviderInfo.InUnitCarePlans[0] = param.TargetPI;
                            break;
                    }

                    PVM.Problem = PVM.MVM.LoadProblem(PVM.Problem);

                    PVM.RePopulateCVGs();
                    if (Callback != null)
                    Callback();
                }
            }, (rollbackParameter) =>
            {
                return true;
            });
        }
        /// <summary>
        /// Undoes a hard delete by adding the cloned record back with AddCarePlan and taking the
        /// returned Code as its IEN. For example, a deleted care plan with IEN 120 that comes back
        /// with Code 245 is put into the lists with IEN 245.
        /// </summary>
        private void SetupCPDeleteRollback()
        {
            var cpp = new NORVOTRO.Model.CVGCommandParameter();

            var pi = (NORVOTRO.Model.PlanningInstruction)ClonedTarget;
            cpp.TargetPI = pi;
            RollbackParameter = cpp;
            RollbackCommand = GetCommand("RollbackCommand", (rollbackParameter) =>
            {
                var param = rollbackParameter as NORVOTRO.Model.CVGCommandParameter;
                if (param == null)
                    return;

                var CPResult = NORVOTRO.Model.Repository.ProblemRepos.AddCarePlan(param.TargetPI);
                // Everything else depends on StatusOk being true. A false or null status skips the
                // IEN update, the list edits, the reload and Callback.
                if (CPResult.StatusOk.HasValue && CPResult.StatusOk.Value)
                {
                    param.TargetPI.IEN = CPResult.Code;
                    if (InstructionType == NORVOTRO.Model.InstructionType.GoalNote)
                    {
                        PVM.LoginProviderLatestInfo.InUnitGoalNotes.Add(param.TargetPI);
                        if (PVM.ProviderInfo.InUnitGoalNotes.Count == 0)
                            PVM.ProviderInfo.InUnitGoalNotes.Add(PVM.LoginProviderLatestInfo.InUnitGoalNotes[0]);
                    }
                    else
                    {
                        PVM.LoginProviderLatestInfo.InUnitCarePlans.Add(param.TargetPI);
                        if (PVM.ProviderInfo.InUnitCarePlans.Count == 0)
                            PVM.ProviderInfo.InUnitCarePlans.Add(PVM.LoginProviderLatestInfo.InUnitCarePlans[0]);

                    }

                    PVM.Problem = PVM.MVM.LoadProblem(PVM.Problem);

                    PVM.RePopulateCVGs();
                    if (Callback != null)
                    Callback();
                }
            }, (rollbackParameter) =>
            {
                return true;
            });
        }

        /// <summary>
        /// Undoes an add by deleting the record on the server by its IType and IEN. It then removes
        /// the record by IEN from LoginProviderLatestInfo, ProviderInfo and the visible GoalNotes
        /// or CarePlans collection.
        /// </summary>
        private void SetupCPAddRollback()
        {
            var cpp = new NORVOTRO.Model.CVGCommandParameter();

            var pi = (NORVOTRO.Model.PlanningInstruction)ClonedTarget;
            cpp.TargetPI = pi;
            RollbackParameter = cpp;
            RollbackCommand = GetCommand("RollbackCommand", (rollbackParameter) =>
            {
                var param = rollbackParameter as NORVOTRO.Model.CVGCommandParameter;
                if (param == null)
                    return;

                // The delete's result is not examined, and the local removals below run after it
                // regardless.
                NORVOTRO.Model.Repository.ProblemRepos.DeleteInstruction(param.TargetPI.IType, param.TargetPI.IEN);

                if (InstructionType == NORVOTRO.Model.InstructionType.GoalNote)
                {
                    var existingPI = PVM.LoginProviderLatestInfo.InUnitGoalNotes.FirstOrDefault(g => g.IEN == param.TargetPI.IEN);
                    if (existingPI != null)
                        PVM.LoginProviderLatestInfo.InUnitGoalNotes.Remove(existingPI);

                    var PIinProvider = PVM.ProviderInfo.InUnitGoalNotes.FirstOrDefault(g => g.IEN == param.TargetPI.IEN);
                    if (PIinProvider != null)
                        PVM.ProviderInfo.InUnitGoalNotes.Remove(PIinProvider);

                    // After the removal, ProviderInfo is refilled from the first login-provider
                    // entry only when one remains. If both lists end up empty, ProviderInfo stays
                    // empty.
                    if (PVM.ProviderInfo.InUnitGoalNotes.Count == 0 && PVM.LoginProviderLatestInfo.InUnitGoalNotes.Count != 0)
                        PVM.ProviderInfo.InUnitGoalNotes.Add(PVM.LoginProviderLatestInfo.InUnitGoalNotes[0]);

                    // Matching by IEN rather than by reference also finds an object in the visible
                    // collection that differs from param.TargetPI.
                    var addedAlready = PVM.GoalNotes.FirstOrDefault(cp => cp.IEN == param.TargetPI.IEN);
                    if (addedAlready != null)
                        PVM.GoalNotes.Remove(addedAlready);
                }
                else
                {
                    var existingPI = PVM.LoginProviderLatestInfo.InUnitCarePlans.FirstOrDefault(g => g.IEN == param.TargetPI.IEN);
                    if (existingPI != null)
                        PVM.LoginProviderLatestInfo.InUnitCarePlans.Remove(existingPI);

                    var PIinProvider = PVM.ProviderInfo.InUnitCarePlans.FirstOrDefault(g => g.IEN == param.TargetPI.IEN);
                    if (PIinProvider != null)
                        PVM.ProviderInfo.InUnitCarePlans.Remove(PIinProvider);

                    if (PVM.ProviderInfo.InUnitCarePlans.Count == 0 && PVM.LoginProviderLatestInfo.InUnitCarePlans.Count != 0)
                        PVM.ProviderInfo.InUnitCarePlans.Add(PVM.LoginProviderLatestInfo.InUnitCarePlans[0]);

                    var addedAlready = PVM.CarePlans.FirstOrDefault(cp => cp.IEN == param.TargetPI.IEN);
                    if (addedAlready != null)
                        PVM.CarePlans.Remove(addedAlready);
                }

                PVM.Problem = PVM.MVM.LoadProblem(PVM.Problem);

                PVM.RePopulateCVGs();
                if (Callback != null)
                Callback();
            }, (rollbackParameter) =>
            {
                return true;
            });
    }

        /// <summary>
        /// Undoes a text update by sending a clone with the earlier text back through AddCarePlan.
        /// What happens next depends on Callback. With it, DeleteInstruction runs on GoalNoteIEN or
        /// CarePlanIEN and the first ProviderInfo entry is swapped if its IEN matches. Without it,
        /// the matching login-provider entry is replaced and moved to the front.
        /// </summary>
        private void SetupCPUpdateRollback()
        {
            var cpp = new NORVOTRO.Model.CVGCommandParameter();

            var pi = ((NORVOTRO.Model.PlanningInstruction)ClonedTarget).Clone();
            pi.Texts.Value = PreviousText.Replace("\r\n", "").Trim();
            pi.IType = InstructionType;
            cpp.TargetPI = pi;
            RollbackParameter = cpp;
            RollbackCommand = GetCommand("RollbackCommand", (rollbackParameter) =>
            {
                var param = rollbackParameter as NORVOTRO.Model.CVGCommandParameter;
                if (param == null)
                    return;


                param.TargetPI.Texts.Value = PreviousText.Replace("\r\n", "").Trim();
                NORVOTRO.Model.Repository.ProblemRepos.AddCarePlan(param.TargetPI);
                if (Callback != null)
                {
                    if(param.TargetPI.IType == InstructionType.GoalNote)
                        NORVOTRO.Model.Repository.ProblemRepos.DeleteInstruction(NORVOTRO.Model.InstructionType.GoalNote, param.GoalNoteIEN);
                    else if (param.TargetPI.IType == InstructionType.CarePlan)
                        NORVOTRO.Model.Repository.ProblemRepos.DeleteInstruction(NORVOTRO.Model.InstructionType.CarePlan, param.CarePlanIEN);

                    if (PVM != null)
                    {

                        switch (InstructionType)
                        {
                            case NORVOTRO.Model.InstructionType.GoalNote:
                                // This swap needs ProviderInfo to hold at least one entry of the
                                // current type, or the index throws.
                                if(PVM.ProviderInfo.InUnitGoalNotes[0].IEN == param.TargetPI.IEN)
                                    PVM.ProviderInfo.InUnitGoalNotes[0] = param.TargetPI;
                                break;
                            case NORVOTRO.Model.InstructionType.CarePlan:
                                if (PVM.ProviderInfo.InUnitCarePlans[0].IEN == param.TargetPI.IEN)
                                    PVM.ProviderInfo.InUnitCarePlans[0] = param.TargetPI;
                                break;
                        }

                        PVM.Problem = PVM.MVM.LoadProblem(PVM.Problem);

                        PVM.RePopulateCVGs();
                        if (Callback != null)
                            Callback();
                    }
                }
                else
                {
                    if (PVM != null)
                    {
                        switch (InstructionType)
                        {
                            case NORVOTRO.Model.InstructionType.GoalNote:
                                // Removing the entry and then inserting at index 0 puts the
                                // restored object first. The seeding code in the other rollbacks
                                // reads LoginProviderLatestInfo at index 0.
                                var gnPI = PVM.LoginProviderLatestInfo.InUnitGoalNotes.FirstOrDefault(g => g.IEN == param.TargetPI.IEN);
                                if (gnPI != null)
                                {
                                    PVM.LoginProviderLatestInfo.InUnitGoalNotes.Remove(gnPI);
                                    PVM.LoginProviderLatestInfo.InUnitGoalNotes.Insert(0, param.TargetPI);
                                }
                                break;
                            case InstructionType.CarePlan:
                                var cpPI = PVM.LoginProviderLatestInfo.InUnitCarePlans.FirstOrDefault(g => g.IEN == param.TargetPI.IEN);
                                if (cpPI != null)
                                {
                                    PVM.LoginProviderLatestInfo.InUnitCarePlans.Remove(cpPI);
                                    PVM.LoginProviderLatestInfo.InUnitCarePlans.Insert(0, param.TargetPI);
                                }
                                break;
                        }

                        PVM.Problem = PVM.MVM.LoadProblem(PVM.Problem);

                        PVM.RePopulateCVGs();
                        if (Callback != null)
                            Callback();
                    }

                }
            }, (rollbackParameter) =>
            {
                return true;
            });
        }

        /// <summary>
        /// Undoes a replacement, where OldPlanningInstruction is the record that was replaced and
        /// NewIEN is its replacement. The old record is reactivated and the replacement is deleted
        /// by the IEN captured here. TargetPI.IEN is not used for the delete because it belongs to
        /// the old record.
        /// </summary>
        private void SetupCPReplaceRollback()
        {
            var cpp = new NORVOTRO.Model.CVGCommandParameter();

            var pi = OldPlanningInstruction;
            pi.IType = InstructionType;
            cpp.TargetPI = pi;
            // Only CarePlan and GoalNote store NewIEN. Any other IType leaves both IEN fields
            // untouched, and the deletes below are skipped for it.
            if (pi.IType == InstructionType.CarePlan)
                cpp.CarePlanIEN = NewIEN;
            else if (pi.IType == InstructionType.GoalNote)
                cpp.GoalNoteIEN = NewIEN;
            RollbackParameter = cpp;
            RollbackCommand = GetCommand("RollbackCommand", (rollbackParameter) =>
            {
                var param = rollbackParameter as NORVOTRO.Model.CVGCommandParameter;
                if (param == null)
                    return;

                if (Callback != null)
                {
                    NORVOTRO.Model.Repository.ProblemRepos.ReactivatePlan(param.TargetPI);
                    if (param.TargetPI.IType == InstructionType.GoalNote)
                        NORVOTRO.Model.Repository.ProblemRepos.DeleteInstruction(NORVOTRO.Model.InstructionType.GoalNote, param.GoalNoteIEN);
                    else if (param.TargetPI.IType == InstructionType.CarePlan)
                        NORVOTRO.Model.Repository.ProblemRepos.DeleteInstruction(NORVOTRO.Model.InstructionType.CarePlan, param.CarePlanIEN);

                    if (PVM != null)
                    {

                        switch (InstructionType)
                        {
                            case NORVOTRO.Model.InstructionType.GoalNote:
                                // With Callback set, the old record is appended, the replacement
                                // is removed from both lists by GoalNoteIEN, and ProviderInfo is
                                // reseeded if it is left empty. The Add at the start keeps index 0
                                // valid for that reseed.
                                PVM.LoginProviderLatestInfo.InUnitGoalNotes.Add(param.TargetPI);
                                var goalNoteToBeDeleted = PVM.LoginProviderLatestInfo.InUnitGoalNotes.FirstOrDefault(g => g.IEN == param.GoalNoteIEN);
                                if (goalNoteToBeDeleted != null)
                                    PVM.LoginProviderLatestInfo.InUnitGoalNotes.Remove(goalNoteToBeDeleted);
                                var goalNoteInProvider = PVM.ProviderInfo.InUnitGoalNotes.FirstOrDefault(g => g.IEN == param.GoalNoteIEN);
                                if (goalNoteInProvider != null)
                                    PVM.ProviderInfo.InUnitGoalNotes.Remove(goalNoteInProvider);
                                if (PVM.ProviderInfo.InUnitGoalNotes.Count == 0)
                                    PVM.ProviderInfo.InUnitGoalNotes.Add(PVM.LoginProviderLatestInfo.InUnitGoalNotes[0]);
                                break;
                            case NORVOTRO.Model.InstructionType.CarePlan:
                                // The care-plan branch mirrors the goal-note branch, keyed on
                                // CarePlanIEN.
                                PVM.LoginProviderLatestInfo.InUnitCarePlans.Add(param.TargetPI);
                                var cpToBeDeleted = PVM.LoginProviderLatestInfo.InUnitCarePlans.FirstOrDefault(g => g.IEN == param.CarePlanIEN);
                                if (cpToBeDeleted != null)
                                    PVM.LoginProviderLatestInfo.InUnitCarePlans.Remove(cpToBeDeleted);
                                var cpInProvider = PVM.ProviderInfo.InUnitCarePlans.FirstOrDefault(cp => cp.IEN == param.CarePlanIEN);
                                if (cpInProvider != null)
                                    PVM.ProviderInfo.InUnitCarePlans.Remove(cpInProvider);
                                if (PVM.ProviderInfo.InUnitCarePlans.Count == 0)
                                    PVM.ProviderInfo.InUnitCarePlans.Add(PVM.LoginProviderLatestInfo.InUnitCarePlans[0]);
                                break;
                        }

                        PVM.Problem = PVM.MVM.LoadProblem(PVM.Problem);

                        PVM.RePopulateCVGs();
                        if (Callback != null)
                            Callback();
                    }
                }
                else
                {
                    NORVOTRO.Model.Repository.ProblemRepos.ReactivatePlan(param.TargetPI);
                    if (param.TargetPI.IType == InstructionType.GoalNote)
                        NORVOTRO.Model.Repository.ProblemRepos.DeleteInstruction(NORVOTRO.Model.InstructionType.GoalNote, param.GoalNoteIEN);
                    else if (param.TargetPI.IType == InstructionType.CarePlan)
                        NORVOTRO.Model.Repository.ProblemRepos.DeleteInstruction(NORVOTRO.Model.InstructionType.CarePlan, param.CarePlanIEN);

                    if (PVM != null)
                    {
                        switch (InstructionType)
                        {
                            case NORVOTRO.Model.InstructionType.GoalNote:
                                // Without Callback, the replacement is found directly by NewIEN.
                                // The old record is re-added with SignedDate set to
                                // Context.Session.HostDateTime, which overwrites its previous
                                // signing date.
                                var gnPI = PVM.LoginProviderLatestInfo.InUnitGoalNotes.FirstOrDefault(g => g.IEN == NewIEN);
                                if (gnPI != null)
                                    PVM.LoginProviderLatestInfo.InUnitGoalNotes.Remove(gnPI);
                                param.TargetPI.SignedDate = Context.Session.HostDateTime;
                                PVM.LoginProviderLatestInfo.InUnitGoalNotes.Add(param.TargetPI);

                                break;
                            case NORVOTRO.Model.InstructionType.CarePlan:
                                var cpPI = PVM.LoginProviderLatestInfo.InUnitCarePlans.FirstOrDefault(cp => cp.IEN == NewIEN);
                                if (cpPI != null)
                                    PVM.LoginProviderLatestInfo.InUnitCarePlans.Remove(cpPI);
                                param.TargetPI.SignedDate = Context.Session.HostDateTime;
                                PVM.LoginProviderLatestInfo.InUnitCarePlans.Add(param.TargetPI);
                                break;
                        }

                        PVM.Problem = PVM.MVM.LoadProblem(PVM.Problem);

                        PVM.RePopulateCVGs();
                        if (Callback != null)
                            Callback();
                    }

                }
            }, (rollbackParameter) =>
            {
                return true;
            });
        }


        /// <summary>
        /// Visit instructions treat Delete and LogicalDelete alike: both re-add the record as a new
        /// one. Replace and Inactivate have no case, so RollbackCommand stays null for them.
        /// </summary>
        private void SetupVIRollback()
        {
            switch (ActionPerformed)
            {
                case NORVOTRO.Model.RPCAction.Update:
                    SetupVIUpdateRollback();
                    break;
                case NORVOTRO.Model.RPCAction.Add:
                    SetupVIAddRollback();
                    break;
                case NORVOTRO.Model.RPCAction.Delete:
                    SetupVIDeleteRollback();
                    break;
                case NORVOTRO.Model.RPCAction.LogicalDelete:
                    SetupVIDeleteRollback();
                    break;
            }

        }

        /// <summary>
        /// Undoes an added visit instruction by deleting it on the server by IEN and then removing
        /// it by IEN from all three local lists.
        /// </summary>
        private void SetupVIAddRollback()
        {
            var cpp = new NORVOTRO.Model.CVGCommandParameter();

            var vi = (NORVOTRO.Model.VisitInstruction)ClonedTarget;
            cpp.TargetVI = vi;
            RollbackParameter = cpp;
            RollbackCommand = GetCommand("RollbackCommand", (rollbackParameter) =>
            {
                var param = rollbackParameter as NORVOTRO.Model.CVGCommandParameter;
                if (param == null)
                    return;
                // The delete's result is not examined, and the removals run after it regardless.
                NORVOTRO.Model.Repository.ProblemRepos.DeleteInstruction(NORVOTRO.Model.InstructionType.VisitIns, param.TargetVI.IEN);

                var existingVI = PVM.LoginProviderLatestInfo.InUnitVisitInstructions.FirstOrDefault(v => v.IEN == param.TargetVI.IEN);
                if (existingVI != null)
                    PVM.LoginProviderLatestInfo.InUnitVisitInstructions.Remove(existingVI);
                var existingVI1 = PVM.ProviderInfo.InUnitVisitInstructions.FirstOrDefault(g => g.IEN == param.TargetVI.IEN);
                if (existingVI1 != null)
                    PVM.ProviderInfo.InUnitVisitInstructions.Remove(existingVI1);
                var existingVI2 = PVM.VisitInstructions.FirstOrDefault(g => g.IEN == param.TargetVI.IEN);
                if (existingVI2 != null)
                    PVM.VisitInstructions.Remove(existingVI2);

                // The first reload and repopulate run before the ProviderInfo check, so that check
                // reads PVM.VisitInstructions after the removal. The second pass runs after
                // ProviderInfo may have been refilled.
                PVM.Problem = PVM.MVM.LoadProblem(PVM.Problem);
                PVM.RePopulateCVGs();

                // ProviderInfo is refilled with the first visible instruction only when that
                // instruction's ProviderIEN equals Context.Encounter.Provider. An instruction from
                // another provider is not placed in ProviderInfo here.
                if (PVM.ProviderInfo.InUnitVisitInstructions.Count == 0 && PVM.VisitInstructions.Count > 0)
                    if (PVM.VisitInstructions[0].ProviderIEN == Context.Encounter.Provider)
                        PVM.ProviderInfo.InUnitVisitInstructions.Add(PVM.VisitInstructions[0]);

                PVM.Problem = PVM.MVM.LoadProblem(PVM.Problem);
                PVM.RePopulateCVGs();
                if (Callback != null)
                Callback();

            }, (rollbackParameter) =>
            {
                return true;
            });
        }

        /// <summary>
        /// Undoes a delete or logical delete by re-adding the stored instruction as a new record.
        /// </summary>
        private void SetupVIDeleteRollback()
        {
            var cpp = new NORVOTRO.Model.CVGCommandParameter();

            var vi = (NORVOTRO.Model.VisitInstruction)ClonedTarget;
            cpp.TargetVI = vi;
            RollbackParameter = cpp;
            RollbackCommand = GetCommand("RollbackCommand", (rollbackParameter) =>
            {
                var param = rollbackParameter as NORVOTRO.Model.CVGCommandParameter;
                if (param == null)
                    return;
                var vin = param.TargetVI;
                // The IEN is set to 0 before AddVisitInstruction and, when the add succeeded,
                // replaced by the returned Code. The same variable is then inserted at index 0 of
                // all three lists, so the restored instruction appears first everywhere.
                vin.IEN = 0;
                var viRes = NORVOTRO.Model.Repository.ProblemRepos.AddVisitInstruction(vin);
                if (viRes.StatusOk != true)
                    return;
                vin.IEN = viRes.Code;
                PVM.LoginProviderLatestInfo.InUnitVisitInstructions.Insert(0, vin);
                PVM.ProviderInfo.InUnitVisitInstructions.Insert(0, vin);
                PVM.VisitInstructions.Insert(0, vin);


                PVM.Problem = PVM.MVM.LoadProblem(PVM.Problem);
                PVM.RePopulateCVGs();
                if (Callback != null)
                Callback();

            }, (rollbackParameter) =>
            {
                return true;
            });
        }

        /// <summary>
        /// Undoes a text update by sending a clone with the trimmed earlier text through
        /// AddVisitInstruction. Unlike the delete undo, the record keeps its IEN.
        /// </summary>
        private void SetupVIUpdateRollback()
        {
            var vi = ((NORVOTRO.Model.VisitInstruction)ClonedTarget).Clone();
            vi.Texts.Value = PreviousText.Replace("\r\n", "").Trim();
            var cp = new NORVOTRO.Model.CVGCommandParameter()
            {
                TargetVI = vi
            };
            RollbackParameter = cp;
            RollbackCommand = GetCommand("RollbackCommand", (rollbackParameter) =>
            {
                var param = rollbackParameter as NORVOTRO.Model.CVGCommandParameter;
                if (param == null)
                    return;

                param.TargetVI.Texts.Value = PreviousText.Replace("\r\n", "").Trim();
                NORVOTRO.Model.Repository.ProblemRepos.AddVisitInstruction(param.TargetVI);
                if (PVM != null)
                {
                    // Callback decides the list edit. With it, the first ProviderInfo entry is
                    // swapped if its IEN matches, which needs ProviderInfo to hold at least one
                    // instruction. Without it, the matching login-provider entry is replaced and
                    // moved to the front.
                    if (Callback != null)
                    {
                        if (PVM.ProviderInfo.InUnitVisitInstructions[0].IEN == param.TargetVI.IEN)
                            PVM.ProviderInfo.InUnitVisitInstructions[0] = param.TargetVI;

                        PVM.Problem = PVM.MVM.LoadProblem(PVM.Problem);

                        PVM.RePopulateCVGs();
                        if (Callback != null)
                            Callback();
                    }
                    
                    else
                    {
                        var latestVI = PVM.LoginProviderLatestInfo.InUnitVisitInstructions.FirstOrDefault(v => v.IEN == param.TargetVI.IEN);
                        if (latestVI != null)
                        {
                            PVM.LoginProviderLatestInfo.InUnitVisitInstructions.Remove(latestVI);
                            PVM.LoginProviderLatestInfo.InUnitVisitInstructions.Insert(0, param.TargetVI);
                        }
                        
                        PVM.Problem = PVM.MVM.LoadProblem(PVM.Problem);

                        PVM.RePopulateCVGs();
                        if (Callback != null)
                            Callback();
                    }
                }
            }, (rollbackParameter) =>
            {
                return true;
            });
        }


        /// <summary>
        /// Provider text has no Update or LogicalDelete case. Delete and Replace share one undo
        /// that writes PreviousText back, and Add clears the text.
        /// </summary>
        private void SetupPTRollback()
        {
            switch (ActionPerformed)
            {
                case NORVOTRO.Model.RPCAction.Add:
                    SetupPTAddRollback();
                    break;
                case NORVOTRO.Model.RPCAction.Delete:
                    SetupPTDelete();
                    break;
                case NORVOTRO.Model.RPCAction.Replace:
                    SetupPTDelete();
                    break;

            }
        }

        /// <summary>
        /// The lambda ignores RollbackParameter and works only from PVM and Callback. Unlike the
        /// instruction rollbacks, it does not call RePopulateCVGs.
        /// </summary>
        private void SetupPTAddRollback()
        {
            var cpp = new NORVOTRO.Model.CVGCommandParameter();
            RollbackParameter = cpp;

            RollbackCommand = GetCommand("RollbackCommand", (rollbackParameter) =>
            {
                PVM.ProviderText = "";
                // UpdateProblem is called after ProviderText is set. PVM.Problem is then replaced
                // with what LoadProblem returns.
                NORVOTRO.Model.Repository.ProblemRepos.UpdateProblem(PVM.Problem);
                PVM.Problem = PVM.MVM.LoadProblem(PVM.Problem);
                if (Callback != null)
                    Callback();

            }, (rollbackParameter) =>
            {
                return true;
            });

        }


        /// <summary>
        /// Restores PreviousText exactly as recorded, without the line-break stripping the
        /// instruction updates apply.
        /// </summary>
        private void SetupPTDelete()
        {
            var cpp = new NORVOTRO.Model.CVGCommandParameter();
            RollbackParameter = cpp;

            RollbackCommand = GetCommand("RollbackCommand", (rollbackParameter) =>
            {
                PVM.ProviderText = PreviousText;
                NORVOTRO.Model.Repository.ProblemRepos.UpdateProblem(PVM.Problem);
                PVM.Problem = PVM.MVM.LoadProblem(PVM.Problem);
                if(Callback != null)
                    Callback();
            }, (rollbackParameter) =>
            {
                return true;
            });

        }

        /// <summary>
        /// Mirrors the visit-instruction dispatch, but every undo goes through the OB note calls of
        /// ProblemRepos and the InUnitOBNotes and OBNotes lists.
        /// </summary>
        private void SetupOBRollback()
        {
            switch (ActionPerformed)
            {
                case NORVOTRO.Model.RPCAction.Update:
                    SetupOBUpdateRollback();
                    break;
                case NORVOTRO.Model.RPCAction.Add:
                    SetupOBAddRollback();
                    break;
                case NORVOTRO.Model.RPCAction.Delete:
                    SetupOBDeleteRollback();
                    break;
                case NORVOTRO.Model.RPCAction.LogicalDelete:
                    SetupOBDeleteRollback();
                    break;
            }
        }

        /// <summary>
        /// Undoes an added OB note. DeleteOBNote takes the whole note rather than a type and an
        /// IEN, and the note is then removed by IEN from the three OB lists.
        /// </summary>
        private void SetupOBAddRollback()
        {
            var cpp = new NORVOTRO.Model.CVGCommandParameter();

            var ob = (NORVOTRO.Model.VisitInstruction)ClonedTarget;
            cpp.TargetOB = ob;
            RollbackParameter = cpp;
            RollbackCommand = GetCommand("RollbackCommand", (rollbackParameter) =>
            {
                var param = rollbackParameter as NORVOTRO.Model.CVGCommandParameter;
                if (param == null)
                    return;
                NORVOTRO.Model.Repository.ProblemRepos.DeleteOBNote(param.TargetOB);
                
                var existingVI = PVM.LoginProviderLatestInfo.InUnitOBNotes.FirstOrDefault(v => v.IEN == param.TargetOB.IEN);
                if (existingVI != null)
                    PVM.LoginProviderLatestInfo.InUnitOBNotes.Remove(existingVI);
                var existingVI1 = PVM.ProviderInfo.InUnitOBNotes.FirstOrDefault(g => g.IEN == param.TargetOB.IEN);
                if (existingVI1 != null)
                    PVM.ProviderInfo.InUnitOBNotes.Remove(existingVI1);
                var existingVI2 = PVM.OBNotes.FirstOrDefault(g => g.IEN == param.TargetOB.IEN);
                if (existingVI2 != null)
                    PVM.OBNotes.Remove(existingVI2);

                PVM.Problem = PVM.MVM.LoadProblem(PVM.Problem);
                PVM.RePopulateCVGs();
                // As with visit instructions, ProviderInfo is refilled only with a first OB note
                // whose ProviderIEN equals Context.Encounter.Provider. The check runs after the
                // first reload, so it reads the lists after the removal.
                if (PVM.ProviderInfo.InUnitOBNotes.Count == 0 && PVM.OBNotes.Count > 0)
                    if (PVM.OBNotes[0].ProviderIEN == Context.Encounter.Provider)
                        PVM.ProviderInfo.InUnitOBNotes.Add(PVM.OBNotes[0]);

                PVM.Problem = PVM.MVM.LoadProblem(PVM.Problem);
                PVM.RePopulateCVGs();

                if (Callback != null)
                    Callback();

            }, (rollbackParameter) =>
            {
                return true;
            });
        }

        /// <summary>
        /// Re-adds a deleted or logically deleted OB note as a new record. The IEN is zeroed before
        /// AddOBNote, the returned Code becomes its IEN, and the note is inserted first in all
        /// three OB lists.
        /// </summary>
        private void SetupOBDeleteRollback()
        {
            var cpp = new NORVOTRO.Model.CVGCommandParameter();

            var vi = (NORVOTRO.Model.VisitInstruction)ClonedTarget;
            cpp.TargetOB = vi;
            RollbackParameter = cpp;
            RollbackCommand = GetCommand("RollbackCommand", (rollbackParameter) =>
            {
                var param = rollbackParameter as NORVOTRO.Model.CVGCommandParameter;
                if (param == null)
                    return;
                var vin = param.TargetOB;
                vin.IEN = 0;
                var viRes = NORVOTRO.Model.Repository.ProblemRepos.AddOBNote(vin);
                vin.IEN = viRes.Code;
                PVM.LoginProviderLatestInfo.InUnitOBNotes.Insert(0, vin);
                PVM.ProviderInfo.InUnitOBNotes.Insert(0, vin);
                PVM.OBNotes.Insert(0, vin);

                PVM.Problem = PVM.MVM.LoadProblem(PVM.Problem);
                PVM.RePopulateCVGs();
                if (Callback != null)
                Callback();

            }, (rollbackParameter) =>
            {
                return true;
            });
        }

        /// <summary>
        /// Undoes an OB note text update by sending a clone with the trimmed earlier text through
        /// AddOBNote, keeping its IEN.
        /// </summary>
        private void SetupOBUpdateRollback()
        {
            var vi = ((NORVOTRO.Model.VisitInstruction)ClonedTarget).Clone();
            vi.Texts.Value = PreviousText.Replace("\r\n", "").Trim();
            var cp = new NORVOTRO.Model.CVGCommandParameter()
            {
                TargetOB = vi
            };
            RollbackParameter = cp;
            RollbackCommand = GetCommand("RollbackCommand", (rollbackParameter) =>
            {
                var param = rollbackParameter as NORVOTRO.Model.CVGCommandParameter;
                if (param == null)
                    return;

                param.TargetOB.Texts.Value = PreviousText.Replace("\r\n", "").Trim();
                NORVOTRO.Model.Repository.ProblemRepos.AddOBNote(param.TargetOB);
                if (PVM != null)
                {
                    // With Callback set, only the first ProviderInfo OB note is compared and
                    // swapped, so that list must not be empty. Without Callback, the matching
                    // login-provider note is replaced and moved to the front.
                    if (Callback != null)
                    {
                        if (PVM.ProviderInfo.InUnitOBNotes[0].IEN == param.TargetOB.IEN)
                            PVM.ProviderInfo.InUnitOBNotes[0] = param.TargetOB;

                        PVM.Problem = PVM.MVM.LoadProblem(PVM.Problem);
                        PVM.RePopulateCVGs();
                        if (Callback != null)
                            Callback();
                    }
                    else
                    {
                        var latestVI = PVM.LoginProviderLatestInfo.InUnitOBNotes.FirstOrDefault(v => v.IEN == param.TargetOB.IEN);
                        if (latestVI != null)
                        {
                            PVM.LoginProviderLatestInfo.InUnitOBNotes.Remove(latestVI);
                            PVM.LoginProviderLatestInfo.InUnitOBNotes.Insert(0, param.TargetOB);
                        }
                        PVM.Problem = PVM.MVM.LoadProblem(PVM.Problem);
                        PVM.RePopulateCVGs();
                        if (Callback != null)
                            Callback();
                    }
                }
            }, (rollbackParameter) =>
            {
                return true;
            });
        }
    }
}
