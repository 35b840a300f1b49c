/*
 * Records one change to a problem's care plans, goal notes, visit instructions, OB notes,
 * education records or provider text, together with what is needed to reverse it, and turns that
 * into an undo command. The constructor stores the cloned object, the previous text and the new
 * IEN. Callers then set any Old* record the action needs and call SetUpRollbackOperation. It
 * dispatches on InstructionType and then ActionPerformed to fill RollbackCommand and
 * RollbackParameter. Rollback later executes that command, which writes through ProblemRepos,
 * edits PVM's lists, reloads the problem and finally invokes Callback when one is set.
 */
using System;
using System.Runtime;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using NORVOTRO.Base;
using System.Collections.Generic;
using NORVOTRO.Model;
using NORVOTRO.Utility;
using System.Windows.Input;
using NORVOTRO.Windows;
using NORVOTRO.Model.Repository;
using MSC.VC.Common;
using System.Linq;
using CIA_CSS;
namespace NORVOTRO.ViewModel
{
    /// <summary>
    /// Each instance holds at most one prepared undo. It works against the single ProblemViewModel
    /// in PVM, whose Problem, ProviderInfo and LoginProviderLatestInfo collections the rollbacks
    /// mutate and reload.
    /// </summary>
    public class RPCActionSnapShot : BaseViewModel
    {
        #region private properties

        /// <summary>
        /// Builds a fresh NewEncounter on every read. Encounter.IEN and Encounter.ProviderIEN are
        /// therefore taken when a rollback runs, not when the snapshot was created.
        /// </summary>
        private NewEncounter Encounter
        {
            get
            {
                return new NewEncounter();
            }
        }

        /// <summary>
        /// Fetched from VCInit on each read. Its HostDateTime stamps restored education records and
        /// replaced plans at rollback time, not at snapshot time.
        /// </summary>
        private ICSS_Session Session
        {
            get
            {
                return VCInit.VCSession();
            }
        }
        #endregion

        #region public properties
        /// <summary>
        /// The view model whose problem is restored. Several rollbacks return early when it is
        /// null, but only after their repository call has already been made; the others dereference
        /// it without a check.
        /// </summary>
        public ProblemViewModel PVM { get; set; }
        public long OldIEN { get; set; }
        /// <summary>
        /// IEN of the record the action produced. The education update rollback removes the entry
        /// with this IEN. The care-plan replace rollback deletes the instruction with this IEN
        /// while reactivating the old plan.
        /// </summary>
        public long NewIEN { get; set; }
        /// <summary>
        /// Text before the action. Instruction update and inactivate rollbacks restore it after
        /// stripping CR-LF pairs and trimming. The provider-text delete and replace rollbacks
        /// assign it back unchanged.
        /// </summary>
        public string PreviousText { get; set; }
        /// <summary>
        /// Second key of the dispatch in SetUpRollbackOperation. A combination of InstructionType
        /// and action without a case leaves RollbackCommand null.
        /// </summary>
        public RPCAction ActionPerformed { get; set; }
        public bool IsSelected { get; set; }
        /// <summary>
        /// Copy of the affected object before the action. Setup casts it to PlanningInstruction,
        /// VisitInstruction or EducationRecord according to InstructionType, so a mismatched
        /// runtime type throws InvalidCastException during setup.
        /// </summary>
        public object ClonedTarget { get; set; }
        public IPLType TargetType { get; set; }
        public IPLType TargetPropertyType { get; set; }
        /// <summary>
        /// Read only by the care-plan logical delete and replace setups, and it must be assigned
        /// before SetUpRollbackOperation for them. Those setups write IType onto this same instance
        /// rather than a copy.
        /// </summary>
        public PlanningInstruction OldPlanningInstruction { get; set; }
        public VisitInstruction OldVisitInstruction { get; set; }
        public VisitInstruction OldOBNote { get; set; }
        /// <summary>
        /// Put back by the education update rollback when no Callback is set. Setup captures the
        /// reference, so it must be assigned before SetUpRollbackOperation.
        /// </summary>
        public EducationRecord OldEducationRecord { get; set; }
        /// <summary>
        /// Defaults to None, which SetUpRollbackOperation passes over, leaving no rollback
        /// prepared.
        /// </summary>
        private InstructionType _instructionType = InstructionType.None;
        public InstructionType InstructionType { get { return _instructionType; } set { _instructionType = value; } }
        public string ActionExplanation { get; set; }
        public string RollbackExplanation { get; set; }
        /// <summary>
        /// Invoked last after a rollback's local updates. In the education, care-plan,
        /// visit-instruction and OB-note update rollbacks and in the care-plan replace rollback,
        /// whether it is null also selects which in-memory repair path runs.
        /// </summary>
        public Action Callback { get; set; }
        /// <summary>
        /// Null until SetUpRollbackOperation reaches a setup. Each setup replaces it with a command
        /// from GetCommand whose can-execute delegate returns true.
        /// </summary>
        public ICommand RollbackCommand { get; set; }
        /// <summary>
        /// Built by the same setup as RollbackCommand and handed back to it by Rollback.
        /// </summary>
        public CVGCommandParameter RollbackParameter { get; set; }

        /// <summary>
        /// Stores only snapshot data. OldIEN, the Old* records and the command stay unset until the
        /// caller assigns them and calls SetUpRollbackOperation.
        /// </summary>
        public RPCActionSnapShot(ProblemViewModel pvm, Action callback, object clonedObject, RPCAction action, string explanation, string rollbackExplanation, IPLType target, IPLType propertyType, InstructionType instType, string previousText, long newIEN)
        {
            PVM = pvm;
            Callback = callback;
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

        #region Rollback Method
        /// <summary>
        /// Calls Execute directly with the stored parameter, without consulting CanExecute. Does
        /// nothing if setup was never run or had no case for this action.
        /// </summary>
        public void Rollback()
        {
            if (RollbackCommand != null)
            {
                RollbackCommand.Execute(RollbackParameter);
            }
        }

        /// <summary>
        /// Must run after the constructor and after any Old* property the chosen path reads.
        /// GoalNote and CarePlan share one family of setups, whose commands branch on
        /// InstructionType inside. Calling this again rebuilds and replaces both the command and
        /// the parameter.
        /// </summary>
        public void SetUpRollbackOperation()
        {
            switch (InstructionType)
            {
                case InstructionType.GoalNote:
                case InstructionType.CarePlan:
                    SetupCPRollback();
                    break;
                case InstructionType.VisitIns:
                    SetupVIRollback();
                    break;
                case InstructionType.ProviderText:
                    SetupPTRollback();
                    break;
                case InstructionType.Education:
                    SetupEDRollback();
                    break;
                case InstructionType.OBNote:
                    SetupOBRollback();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Only Add and Update have education rollbacks; every other action leaves RollbackCommand
        /// unset.
        /// </summary>
        private void SetupEDRollback()
        {
            switch (ActionPerformed)
            {
                case RPCAction.Add:
                    SetupEDAddRollback();
                    break;
                case RPCAction.Update:
                    SetupEDUpdateRollback();
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Rollback registered for an education Add. It appends the cloned record to the problem's
        /// Educations and sends it to ProblemRepos.AddVisitEducation under the encounter's IEN.
        /// </summary>
        private void SetupEDAddRollback()
        {
            CVGCommandParameter p = new CVGCommandParameter
            {
                TargetEducation = (EducationRecord)ClonedTarget
            };
            RollbackParameter = p;
            RollbackCommand = GetCommand("RollbackCommand", rollbackParameter =>
            {
                // The as-cast yields null for any argument that is not a CVGCommandParameter, and
                // the command then does nothing. Rollback passes RollbackParameter, which this
                // setup made a CVGCommandParameter.
                CVGCommandParameter param = rollbackParameter as CVGCommandParameter;
                if (param == null)
                {
                    return;
                }
                // The record is appended before its IEN is cleared. Because it is the same object,
                // the list entry also carries IEN 0 when AddVisitEducation is called.
                param.TargetEducation.IsSelected = true;
                PVM.Problem.Educations.Add(param.TargetEducation);
                param.TargetEducation.IEN = 0;
                // Encounter here is a NewEncounter constructed at this moment.
                ProblemRepos.AddVisitEducation(PVM.Problem, new[] { param.TargetEducation }, Encounter.IEN);
                // PVM.Problem is replaced by what LoadProblem returns, and RePopulateCVGs then
                // runs against that reloaded problem. The same pair closes most rollbacks below.
                PVM.Problem = PVM.MVM.LoadProblem(PVM.Problem);
                PVM.RePopulateCVGs();
                if (Callback != null)
                {
                    Callback();
                }
            }, rollbackParameter =>
            {
                return true;
            });
        }

        /// <summary>
        /// OldEducationRecord and NewIEN are copied into the parameter at setup. Later changes to
        /// those properties do not reach it, although the no-callback branch reads NewIEN live.
        /// </summary>
        private void SetupEDUpdateRollback()
        {
            CVGCommandParameter p = new CVGCommandParameter
            {
                TargetEducation = OldEducationRecord,
                EducationIEN = NewIEN
            };
            RollbackParameter = p;
            RollbackCommand = GetCommand("RollbackCommand", rollbackParameter =>
            {
                CVGCommandParameter param = rollbackParameter as CVGCommandParameter;
                if (param == null)
                {
                    return;
                }
                if (PVM == null)
                {
                    return;
                }
                // With a Callback, only the entry whose IEN equals param.EducationIEN is removed.
                // Without one, the NewIEN entry is removed and the old record is added back,
                // stamped with Session.HostDateTime. Neither branch calls ProblemRepos; the change
                // is made on PVM.Problem.Educations before the reload.
                if (Callback != null)
                {
                    var oldEducation = PVM.Problem.Educations.FirstOrDefault(e => e.IEN == param.EducationIEN);
                    if (oldEducation != null)
                    {
                        PVM.Problem.Educations.Remove(oldEducation);
                    }

                }
                else
                {
                    // Reads the NewIEN property as it is now, not the copy captured in the
                    // parameter.
                    var newEducation = PVM.Problem.Educations.FirstOrDefault(e => e.IEN == NewIEN);
                    if (newEducation != null)
                    {
                        PVM.Problem.Educations.Remove(newEducation);
                    }
                    param.TargetEducation.EducationDate = Session.HostDateTime;
                    PVM.Problem.Educations.Add(param.TargetEducation);
                }
                PVM.Problem = PVM.MVM.LoadProblem(PVM.Problem);
                PVM.RePopulateCVGs();
                if (Callback != null)
                {
                    Callback();
                }
            }, rollbackParameter =>
            {
                return true;
            });
        }

        /// <summary>
        /// One setup family serves care plans and goal notes. Each command picks the goal-note or
        /// care-plan collections by this snapshot's InstructionType.
        /// </summary>
        private void SetupCPRollback()
        {
            switch (ActionPerformed)
            {
                case RPCAction.Delete:
                    SetupCPDeleteRollback();
                    break;
                case RPCAction.Update:
                    SetupCPUpdateRollback();
                    break;
                case RPCAction.Replace:
                    SetupCPReplaceRollback();
                    break;
                case RPCAction.Add:
                    SetupCPAddRollback();
                    break;
                case RPCAction.LogicalDelete:
                    SetupCPLogicalDeleteRollback();
                    break;
                case RPCAction.Inactivate:
                    SetupCPInactivateRollback();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Uses OldPlanningInstruction itself, so setting IType mutates the caller's object, and a
        /// null value fails here with NullReferenceException.
        /// </summary>
        private void SetupCPLogicalDeleteRollback()
        {
            CVGCommandParameter p = new CVGCommandParameter();
            var tCP = OldPlanningInstruction;
            tCP.IType = InstructionType;
            p.TargetPI = tCP;
            RollbackParameter = p;
            RollbackCommand = GetCommand("RollbackCommand", rollbackParameter =>
            {
                CVGCommandParameter param = rollbackParameter as CVGCommandParameter;
                if (param == null)
                {
                    return;
                }
                // The restore is sent before the PVM check. With a null PVM the repository restore
                // still happens, and only the local lists and Callback are skipped.
                ProblemRepos.LogicalDeleteRestorePlan(param.TargetPI);
                if (PVM == null)
                {
                    return;
                }
                // The restored plan is appended to the login list. The displayed list is filled
                // only when empty, and then with the login list's first entry. For example, login
                // [A] and displayed [] become login [A, P] and displayed [A].
                if (InstructionType == InstructionType.GoalNote)
                {
                    PVM.LoginProviderLatestInfo.InUnitGoalNotes.Add(param.TargetPI);
                    if (PVM.ProviderInfo.InUnitGoalNotes.Count == 0)
                    {
                        PVM.ProviderInfo.InUnitGoalNotes.Add(PVM.LoginProviderLatestInfo.InUnitGoalNotes[0]);
                    }
                }
                else
                {
                    PVM.LoginProviderLatestInfo.InUnitCarePlans.Add(param.TargetPI);
                    if (PVM.ProviderInfo.InUnitCarePlans.Count == 0)
                    {
                        PVM.ProviderInfo.InUnitCarePlans.Add(PVM.LoginProviderLatestInfo.InUnitCarePlans[0]);
                    }
                }
                PVM.Problem = PVM.MVM.LoadProblem(PVM.Problem);
                PVM.RePopulateCVGs();
                if (Callback != null)
                {
                    Callback();
                }
            }, rollbackParameter =>
            {
                return true;
            });
        }

        private void SetupCPInactivateRollback()
        {
            CVGCommandParameter p = new CVGCommandParameter();
            // Works on the result of Clone() rather than on ClonedTarget directly, so the text and
            // IType written here go onto that result.
            var tCP = ((PlanningInstruction)ClonedTarget).Clone();
            // Only CR-LF pairs are removed, before trimming. For example, ' Step one' + CRLF +
            // 'Step two ' becomes 'Step oneStep two'; a lone CR or LF stays.
            tCP.Texts.Value = PreviousText.Replace("\r\n", "").Trim();
            tCP.IType = InstructionType;
            p.TargetPI = tCP;
            RollbackParameter = p;
            RollbackCommand = GetCommand("RollbackCommand", rollbackParameter =>
            {
                CVGCommandParameter param = rollbackParameter as CVGCommandParameter;
                if (param == null)
                {
                    return;
                }
                // Recomputed from PreviousText on every execution, so a change to PreviousText
                // after setup still takes effect.
                param.TargetPI.Texts.Value = PreviousText.Replace("\r\n", "").Trim();
                ProblemRepos.ReactivatePlan(param.TargetPI);
                if (PVM == null)
                {
                    return;
                }
                // Only the displayed ProviderInfo list is touched on this path;
                // LoginProviderLatestInfo keeps whatever entry it had.
                switch (InstructionType)
                {
                    case InstructionType.GoalNote:
                        // Only slot 0 is compared and replaced, and only when the displayed
                        // list has entries.
                        if (PVM.ProviderInfo.InUnitGoalNotes.Count > 0 && PVM.ProviderInfo.InUnitGoalNotes[0].IEN == param.TargetPI.IEN)
                        {
                            PVM.ProviderInfo.InUnitGoalNotes[0] = param.TargetPI;
                        }
                        break;
                    case InstructionType.CarePlan:
                        if (PVM.ProviderInfo.InUnitCarePlans.Count > 0 && PVM.ProviderInfo.InUnitCarePlans[0].IEN == param.TargetPI.IEN)
                        {
                            PVM.ProviderInfo.InUnitCarePlans[0] = param.TargetPI;
                        }
                        break;
                    default:
                        break;
                }
                PVM.Problem = PVM.MVM.LoadProblem(PVM.Problem);
                PVM.RePopulateCVGs();
                if (Callback != null)
                {
                    Callback();
                }
            }, rollbackParameter => { return true; });
        }

        /// <summary>
        /// Rollback for a hard delete: the plan is recreated with AddCarePlan. ClonedTarget is used
        /// without cloning, so the new IEN is written back into that object.
        /// </summary>
        private void SetupCPDeleteRollback()
        {
            CVGCommandParameter p = new CVGCommandParameter();
            var tCP = (PlanningInstruction)ClonedTarget;
            p.TargetPI = tCP;
            RollbackParameter = p;
            RollbackCommand = GetCommand("RollbackCommand", rollbackParameter =>
            {
                CVGCommandParameter param = rollbackParameter as CVGCommandParameter;
                if (param == null)
                {
                    return;
                }
                var result = ProblemRepos.AddCarePlan(param.TargetPI);
                // When StatusOk is not true, nothing further happens: no list change, no reload
                // and no Callback. On success result.Code becomes the plan's IEN, so later lookups
                // by IEN find this record.
                if (result.StatusOk == true)
                {
                    param.TargetPI.IEN = result.Code;
                    // Same rule as the logical delete rollback: append to the login list, and fill
                    // the displayed list from the login list's first entry only when it is empty.
                    if (InstructionType == InstructionType.GoalNote)
                    {
                        PVM.LoginProviderLatestInfo.InUnitGoalNotes.Add(param.TargetPI);
                        if (PVM.ProviderInfo.InUnitGoalNotes.Count == 0)
                        {
                            PVM.ProviderInfo.InUnitGoalNotes.Add(PVM.LoginProviderLatestInfo.InUnitGoalNotes[0]);
                        }
                    }
                    else
                    {
                        PVM.LoginProviderLatestInfo.InUnitCarePlans.Add(param.TargetPI);
                        if (PVM.ProviderInfo.InUnitCarePlans.Count == 0)
                        {
                            PVM.ProviderInfo.InUnitCarePlans.Add(PVM.LoginProviderLatestInfo.InUnitCarePlans[0]);
                        }
                    }
                    PVM.Problem = PVM.MVM.LoadProblem(PVM.Problem);
                    PVM.RePopulateCVGs();
                    if (Callback != null)
                    {
                        Callback();
                    }
                }
            }, rollbackParameter =>
            {
                return true;
            });
        }

        /// <summary>
        /// Rollback for an add. The repository delete uses the clone's own IType and IEN, while the
        /// list branch below follows this snapshot's InstructionType, so the two must agree for
        /// local and stored state to match.
        /// </summary>
        private void SetupCPAddRollback()
        {
            CVGCommandParameter p = new CVGCommandParameter();
            var tCP = (PlanningInstruction)ClonedTarget;
            p.TargetPI = tCP;
            RollbackParameter = p;
            RollbackCommand = GetCommand("RollbackCommand", rollbackParameter =>
            {
                CVGCommandParameter param = rollbackParameter as CVGCommandParameter;
                if (param == null)
                {
                    return;
                }
                ProblemRepos.DeleteInstruction(param.TargetPI.IType, param.TargetPI.IEN);
                if (InstructionType == InstructionType.GoalNote)
                {
                    // Entries with the clone's IEN are removed from the login list, the displayed
                    // list and PVM.GoalNotes. Each lookup removes at most one matching entry.
                    var lfoundedGoalNote = PVM.LoginProviderLatestInfo.InUnitGoalNotes.FirstOrDefault(g => g.IEN == param.TargetPI.IEN);
                    if (lfoundedGoalNote != null)
                    {
                        PVM.LoginProviderLatestInfo.InUnitGoalNotes.Remove(lfoundedGoalNote);
                    }
                    var foundedGoalNote = PVM.ProviderInfo.InUnitGoalNotes.FirstOrDefault(g => g.IEN == param.TargetPI.IEN);
                    if (foundedGoalNote != null)
                    {
                        PVM.ProviderInfo.InUnitGoalNotes.Remove(foundedGoalNote);

                    }
                    // If the removal emptied the displayed list, the login list's first remaining
                    // goal note takes its place; when both are empty nothing is added. For
                    // example, displayed [X] and login [X, Y] end as displayed [Y].
                    if (PVM.ProviderInfo.InUnitGoalNotes.Count == 0 && PVM.LoginProviderLatestInfo.InUnitGoalNotes.Count != 0)
                    {
                        PVM.ProviderInfo.InUnitGoalNotes.Add(PVM.LoginProviderLatestInfo.InUnitGoalNotes[0]);
                    }
                    // PVM.GoalNotes is a separate collection from the two provider lists and is
                    // pruned by the same IEN.
                    var foundedGoalNote1 = PVM.GoalNotes.FirstOrDefault(g => g.IEN == param.TargetPI.IEN);
                    if (foundedGoalNote1 != null)
                    {
                        PVM.GoalNotes.Remove(foundedGoalNote1);
                    }
                }
                else
                {
                    var lfoundedCarePlan = PVM.LoginProviderLatestInfo.InUnitCarePlans.FirstOrDefault(c => c.IEN == param.TargetPI.IEN);
                    if (lfoundedCarePlan != null)
                    {
                        PVM.LoginProviderLatestInfo.InUnitCarePlans.Remove(lfoundedCarePlan);
                    }
                    var foundedCarePlan = PVM.ProviderInfo.InUnitCarePlans.FirstOrDefault(c => c.IEN == param.TargetPI.IEN);
                    if (foundedCarePlan != null)
                    {
                        PVM.ProviderInfo.InUnitCarePlans.Remove(foundedCarePlan);
                    }
                    // Same refill rule for care plans: an emptied displayed list takes the login
                    // list's first remaining care plan.
                    if (PVM.ProviderInfo.InUnitCarePlans.Count == 0 && PVM.LoginProviderLatestInfo.InUnitCarePlans.Count != 0)
                    {
                        PVM.ProviderInfo.InUnitCarePlans.Add(PVM.LoginProviderLatestInfo.InUnitCarePlans[0]);
                    }
                    var foundedCarePlan1 = PVM.CarePlans.FirstOrDefault(c => c.IEN == param.TargetPI.IEN);
                    if (foundedCarePlan1 != null)
                    {
                        PVM.CarePlans.Remove(foundedCarePlan1);
                    }
                }
                PVM.Problem = PVM.MVM.LoadProblem(PVM.Problem);
                PVM.RePopulateCVGs();
                if (Callback != null)
                {
                    Callback();
                }
            }, rollbackParameter =>
            {
                return true;
            });
        }

        /// <summary>
        /// Rollback for an edit. The clone, carrying the previous text, is written back with
        /// AddCarePlan while keeping its existing IEN.
        /// </summary>
        private void SetupCPUpdateRollback()
        {
            CVGCommandParameter p = new CVGCommandParameter();
            var tCP = ((PlanningInstruction)ClonedTarget).Clone();
            tCP.Texts.Value = PreviousText.Replace("\r\n", "").Trim();
            tCP.IType = InstructionType;
            p.TargetPI = tCP;
            RollbackParameter = p;
            RollbackCommand = GetCommand("RollbackCommand", rollbackParameter =>
            {
                CVGCommandParameter param = rollbackParameter as CVGCommandParameter;
                if (param == null)
                {
                    return;
                }
                param.TargetPI.Texts.Value = PreviousText.Replace("\r\n", "").Trim();
                ProblemRepos.AddCarePlan(param.TargetPI);
                // With a Callback, the instruction named by the parameter's GoalNoteIEN or
                // CarePlanIEN is deleted. Slot 0 of the displayed list is then swapped for the
                // restored plan when its IEN matches, which needs that list to hold at least one
                // entry.
                if (Callback != null)
                {
                    if (param.TargetPI.IType == InstructionType.GoalNote)
                    {
                        ProblemRepos.DeleteInstruction(InstructionType.GoalNote, param.GoalNoteIEN);
                    }
                    else if (param.TargetPI.IType == InstructionType.CarePlan)
                    {
                        ProblemRepos.DeleteInstruction(InstructionType.CarePlan, param.CarePlanIEN);
                    }
                    // The repository calls above have already run by this point; a null PVM only
                    // skips the local updates, the reload and Callback.
                    if (PVM == null)
                    {
                        return;
                    }
                    switch (InstructionType)
                    {
                        case InstructionType.GoalNote:
                            if (PVM.ProviderInfo.InUnitGoalNotes[0].IEN == param.TargetPI.IEN)
                            {
                                PVM.ProviderInfo.InUnitGoalNotes[0] = param.TargetPI;

                            }
                            break;
                        case InstructionType.CarePlan:
                            if (PVM.ProviderInfo.InUnitCarePlans[0].IEN == param.TargetPI.IEN)
                            {
                                PVM.ProviderInfo.InUnitCarePlans[0] = param.TargetPI;
                            }
                            break;
                        default:
                            break;
                    }
                    PVM.Problem = PVM.MVM.LoadProblem(PVM.Problem);
                    PVM.RePopulateCVGs();
                    if (Callback != null)
                    {
                        Callback();
                    }
                }
                else
                {
                    // Without a Callback, nothing is deleted. The login list's entry with the
                    // plan's IEN is taken out and the restored plan is inserted at index 0.
                    if (PVM == null)
                    {
                        return;
                    }
                    switch (InstructionType)
                    {
                        case InstructionType.GoalNote:
                            // Removal and reinsertion happen together and only when the IEN is
                            // found; otherwise the login list is left as it was.
                            var tFoundedGoalNote = PVM.LoginProviderLatestInfo.InUnitGoalNotes.FirstOrDefault(g => g.IEN == param.TargetPI.IEN);
                            if (tFoundedGoalNote != null)
                            {
                                PVM.LoginProviderLatestInfo.InUnitGoalNotes.Remove(tFoundedGoalNote);
                                PVM.LoginProviderLatestInfo.InUnitGoalNotes.Insert(0, param.TargetPI);
                            }
                            break;
                        case InstructionType.CarePlan:
                            var tFoundedCarePlan = PVM.LoginProviderLatestInfo.InUnitCarePlans.FirstOrDefault(c => c.IEN == param.TargetPI.IEN);
                            if (tFoundedCarePlan != null)
                            {
                                PVM.LoginProviderLatestInfo.InUnitCarePlans.Remove(tFoundedCarePlan);
                                PVM.LoginProviderLatestInfo.InUnitCarePlans.Insert(0, param.TargetPI);

                            }
                            break;
                        default:
                            break;
                    }
                    PVM.Problem = PVM.MVM.LoadProblem(PVM.Problem);
                    PVM.RePopulateCVGs();
                    if (Callback != null)
                    {
                        Callback();
                    }
                }
            }, rollbackParameter => { return true; });
        }

        /// <summary>
        /// Rollback for a replacement: the old plan is reactivated and the record numbered NewIEN
        /// is deleted. For example, a care plan with NewIEN 57 puts 57 into CarePlanIEN, so the
        /// rollback deletes care-plan instruction 57; a goal note uses GoalNoteIEN instead.
        /// </summary>
        private void SetupCPReplaceRollback()
        {
            CVGCommandParameter p = new CVGCommandParameter();
            var oldCP = OldPlanningInstruction;
            // As in the logical delete setup, the caller's OldPlanningInstruction object receives
            // IType, and that type decides which IEN field holds NewIEN.
            oldCP.IType = InstructionType;
            p.TargetPI = oldCP;
            if (oldCP.IType == InstructionType.CarePlan)
            {
                p.CarePlanIEN = NewIEN;
            }
            else if (oldCP.IType == InstructionType.GoalNote)
            {
                p.GoalNoteIEN = NewIEN;
            }
            RollbackParameter = p;
            RollbackCommand = GetCommand("RollbackCommand", rollbackParameter =>
            {
                CVGCommandParameter param = rollbackParameter as CVGCommandParameter;
                if (param == null)
                {
                    return;
                }
                // Both branches make the same two repository calls, reactivate and then delete.
                // They differ only in how the local lists are repaired.
                if (Callback != null)
                {
                    ProblemRepos.ReactivatePlan(param.TargetPI);
                    if (param.TargetPI.IType == InstructionType.GoalNote)
                    {
                        ProblemRepos.DeleteInstruction(InstructionType.GoalNote, param.GoalNoteIEN);
                    }
                    else if (param.TargetPI.IType == InstructionType.CarePlan)
                    {
                        ProblemRepos.DeleteInstruction(InstructionType.CarePlan, param.CarePlanIEN);
                    }
                    if (PVM == null)
                    {
                        return;
                    }
                    switch (InstructionType)
                    {
                        case InstructionType.GoalNote:
                            // With a Callback, the old plan is appended to the login list and
                            // entries with the replacement's IEN are dropped from both lists. An
                            // emptied displayed list is refilled from the login list's first
                            // entry.
                            PVM.LoginProviderLatestInfo.InUnitGoalNotes.Add(param.TargetPI);
                            var tFoundedGoalNote = PVM.LoginProviderLatestInfo.InUnitGoalNotes.FirstOrDefault(g =>
                                g.IEN == param.GoalNoteIEN);
                            if (tFoundedGoalNote != null)
                            {
                                PVM.LoginProviderLatestInfo.InUnitGoalNotes.Remove(tFoundedGoalNote);
                            }
                            var tFoundedGoalNote1 = PVM.ProviderInfo.InUnitGoalNotes.FirstOrDefault(g =>
                                g.IEN == param.GoalNoteIEN);
                            if (tFoundedGoalNote1 != null)
                            {
                                PVM.ProviderInfo.InUnitGoalNotes.Remove(tFoundedGoalNote1);

                            }
                            if (PVM.ProviderInfo.InUnitGoalNotes.Count == 0)
                            {
                                PVM.ProviderInfo.InUnitGoalNotes.Add(PVM.LoginProviderLatestInfo.InUnitGoalNotes[0]);
                            }
                            break;
                        case InstructionType.CarePlan:
                            PVM.LoginProviderLatestInfo.InUnitCarePlans.Add(param.TargetPI);
                            var tFoundedCarePlan = PVM.LoginProviderLatestInfo.InUnitCarePlans.FirstOrDefault(g => g.IEN == param.CarePlanIEN);
                            if (tFoundedCarePlan != null)
                            {
                                PVM.LoginProviderLatestInfo.InUnitCarePlans.Remove(tFoundedCarePlan);
                            }
                            var tFoundedCarePlan1 = PVM.ProviderInfo.InUnitCarePlans.FirstOrDefault(c => c.IEN == param.CarePlanIEN);
                            if (tFoundedCarePlan1 != null)
                            {
                                PVM.ProviderInfo.InUnitCarePlans.Remove(tFoundedCarePlan1);

                            }
                            if (PVM.ProviderInfo.InUnitCarePlans.Count == 0)
                            {
                                PVM.ProviderInfo.InUnitCarePlans.Add(PVM.LoginProviderLatestInfo.InUnitCarePlans[0]);
                            }
                            break;
                        default:
                            break;
                    }
                    PVM.Problem = PVM.MVM.LoadProblem(PVM.Problem);
                    PVM.RePopulateCVGs();
                    if (Callback != null)
                    {
                        Callback();
                    }
                }
                else
                {
                    ProblemRepos.ReactivatePlan(param.TargetPI);
                    if (param.TargetPI.IType == InstructionType.GoalNote)
                    {
                        ProblemRepos.DeleteInstruction(InstructionType.GoalNote, param.GoalNoteIEN);
                    }
                    else if (param.TargetPI.IType == InstructionType.CarePlan)
                    {
                        ProblemRepos.DeleteInstruction(InstructionType.CarePlan, param.CarePlanIEN);
                    }
                    if (PVM == null)
                    {
                        return;
                    }
                    switch (InstructionType)
                    {
                        case InstructionType.GoalNote:
                            // Without a Callback, the login list drops the NewIEN entry, and the
                            // restored plan is appended with SignedDate set to
                            // Session.HostDateTime. The displayed ProviderInfo list is not changed
                            // on this path.
                            var tFoundedGoalNote = PVM.LoginProviderLatestInfo.InUnitGoalNotes.FirstOrDefault(g => g.IEN == NewIEN);
                            if (tFoundedGoalNote != null)
                            {
                                PVM.LoginProviderLatestInfo.InUnitGoalNotes.Remove(tFoundedGoalNote);

                            }
                            param.TargetPI.SignedDate = Session.HostDateTime;
                            PVM.LoginProviderLatestInfo.InUnitGoalNotes.Add(param.TargetPI);
                            break;
                        case InstructionType.CarePlan:
                            var tFoundedCarePlan1 = PVM.LoginProviderLatestInfo.InUnitCarePlans.FirstOrDefault(c => c.IEN == NewIEN);
                            if (tFoundedCarePlan1 != null)
                            {
                                PVM.LoginProviderLatestInfo.InUnitCarePlans.Remove(tFoundedCarePlan1);
                            }
                            param.TargetPI.SignedDate = Session.HostDateTime;
                            PVM.LoginProviderLatestInfo.InUnitCarePlans.Add(param.TargetPI);
                            break;
                        default:
                            break;
                    }
                    PVM.Problem = PVM.MVM.LoadProblem(PVM.Problem);
                    PVM.RePopulateCVGs();
                    if (Callback != null)
                    {
                        Callback();
                    }
                }
            }, rollbackParameter =>
            {
                return true;
            });
        }

        /// <summary>
        /// Delete and LogicalDelete share one rollback; Replace and Inactivate prepare none, so
        /// RollbackCommand stays null for them.
        /// </summary>
        private void SetupVIRollback()
        {
            switch (ActionPerformed)
            {
                case RPCAction.Update:
                    SetupVIUpdateRollback();
                    break;
                case RPCAction.Add:
                    SetupVIAddRollback();
                    break;
                case RPCAction.Delete:
                    SetupVIDeleteRollback();
                    break;
                case RPCAction.LogicalDelete:
                    SetupVIDeleteRollback();
                    break;
                case RPCAction.Replace:
                    break;
                case RPCAction.Inactivate:
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Rollback for an add: deletes the visit instruction by the clone's IEN, then prunes that
        /// IEN from the login list, the displayed list and PVM.VisitInstructions.
        /// </summary>
        private void SetupVIAddRollback()
        {
            CVGCommandParameter p = new CVGCommandParameter();
            var tVI = (VisitInstruction)ClonedTarget;
            p.TargetVI = tVI;
            RollbackParameter = p;
            RollbackCommand = GetCommand("RollbackCommand", rollbackParameter =>
            {
                CVGCommandParameter param = rollbackParameter as CVGCommandParameter;
                if (param == null)
                {
                    return;
                }
                ProblemRepos.DeleteInstruction(InstructionType.VisitIns, param.TargetVI.IEN);
                var lfoundedVisitInstruction = PVM.LoginProviderLatestInfo.InUnitVisitInstructions.FirstOrDefault(v => v.IEN == param.TargetVI.IEN);
                if (lfoundedVisitInstruction != null)
                {
                    PVM.LoginProviderLatestInfo.InUnitVisitInstructions.Remove(lfoundedVisitInstruction);
                }
                var foundedVisitInstruction = PVM.ProviderInfo.InUnitVisitInstructions.FirstOrDefault(g => g.IEN == param.TargetVI.IEN);
                if (foundedVisitInstruction != null)
                {
                    PVM.ProviderInfo.InUnitVisitInstructions.Remove(foundedVisitInstruction);
                }
                var foundedVisitInstruction1 = PVM.VisitInstructions.FirstOrDefault(g => g.IEN == param.TargetVI.IEN);
                if (foundedVisitInstruction1 != null)
                {
                    PVM.VisitInstructions.Remove(foundedVisitInstruction1);
                }
                // The problem is reloaded and repopulated twice. The refill check below runs after
                // the first pair, and the second pair runs after any refill.
                PVM.Problem = PVM.MVM.LoadProblem(PVM.Problem);
                PVM.RePopulateCVGs();
                // The refill happens only when the displayed list is empty, PVM.VisitInstructions
                // has an entry, and that entry's ProviderIEN equals the ProviderIEN of a freshly
                // built NewEncounter.
                if (PVM.ProviderInfo.InUnitVisitInstructions.Count == 0 && PVM.VisitInstructions.Count > 0 && PVM.VisitInstructions[0].ProviderIEN == Encounter.ProviderIEN)
                {
                    PVM.ProviderInfo.InUnitVisitInstructions.Add(PVM.VisitInstructions[0]);
                }
                PVM.Problem = PVM.MVM.LoadProblem(PVM.Problem);
                PVM.RePopulateCVGs();
                if (Callback != null)
                {
                    Callback();
                }
            }, rollbackParameter =>
            {
                return true;
            });
        }

        /// <summary>
        /// Shared by Delete and LogicalDelete: the cloned instruction is recreated as a new record.
        /// </summary>
        private void SetupVIDeleteRollback()
        {
            CVGCommandParameter p = new CVGCommandParameter();
            var tVI = (VisitInstruction)ClonedTarget;
            p.TargetVI = tVI;
            RollbackParameter = p;
            RollbackCommand = GetCommand("RollbackCommand", rollbackParameter =>
            {
                CVGCommandParameter param = rollbackParameter as CVGCommandParameter;
                if (param == null)
                {
                    return;
                }
                var instruction = param.TargetVI;
                // Clearing the IEN makes AddVisitInstruction create a record. result.Code becomes
                // the new IEN only when the add succeeded.
                instruction.IEN = 0;
                var result = ProblemRepos.AddVisitInstruction(instruction);
                if (result.StatusOk != true)
                {
                    return;
                }
                instruction.IEN = result.Code;
                // The same instruction object, not copies, goes to index 0 of all three lists.
                PVM.LoginProviderLatestInfo.InUnitVisitInstructions.Insert(0, instruction);
                PVM.ProviderInfo.InUnitVisitInstructions.Insert(0, instruction);
                PVM.VisitInstructions.Insert(0, instruction);
                PVM.Problem = PVM.MVM.LoadProblem(PVM.Problem);
                PVM.RePopulateCVGs();
                if (Callback != null)
                {
                    Callback();
                }
            }, rollbackParameter =>
            {
                return true;
            });
        }

        /// <summary>
        /// Rollback for an edit. Unlike the delete rollback, which clears IEN before the same
        /// AddVisitInstruction call, the clone keeps its IEN here.
        /// </summary>
        private void SetupVIUpdateRollback()
        {
            var oldVI = ((VisitInstruction)ClonedTarget).Clone();
            oldVI.Texts.Value = PreviousText.Replace("\r\n", "").Trim();
            CVGCommandParameter p = new CVGCommandParameter
            {
                TargetVI = oldVI
            };
            RollbackParameter = p;
            RollbackCommand = GetCommand("RollbackCommand", rollbackParameter =>
            {
                CVGCommandParameter param = rollbackParameter as CVGCommandParameter;
                if (param == null)
                {
                    return;
                }
                param.TargetVI.Texts.Value = PreviousText.Replace("\r\n", "").Trim();
                // The write happens before the PVM check, so it still runs when PVM is null.
                ProblemRepos.AddVisitInstruction(param.TargetVI);
                if (PVM == null)
                {
                    return;
                }
                // With a Callback, slot 0 of the displayed list is replaced when its IEN matches,
                // which needs at least one entry. Without one, the matching login-list entry is
                // removed and the restored copy inserted at index 0.
                if (Callback != null)
                {
                    if (PVM.ProviderInfo.InUnitVisitInstructions[0].IEN == param.TargetVI.IEN)
                    {
                        PVM.ProviderInfo.InUnitVisitInstructions[0] = param.TargetVI;
                    }
                    PVM.Problem = PVM.MVM.LoadProblem(PVM.Problem);
                    PVM.RePopulateCVGs();
                    if (Callback != null)
                    {
                        Callback();
                    }
                }
                else
                {
                    var tFounded = PVM.LoginProviderLatestInfo.InUnitVisitInstructions.FirstOrDefault(v =>
                                        v.IEN == param.TargetVI.IEN);
                    if (tFounded != null)
                    {
                        PVM.LoginProviderLatestInfo.InUnitVisitInstructions.Remove(tFounded);
                        PVM.LoginProviderLatestInfo.InUnitVisitInstructions.Insert(0, param.TargetVI);

                    }
                    PVM.Problem = PVM.MVM.LoadProblem(PVM.Problem);
                    PVM.RePopulateCVGs();
                    if (Callback != null)
                    {
                        Callback();
                    }
                }
            }, rollbackParameter =>
            {
                return true;
            });
        }

        /// <summary>
        /// Replace and Delete both restore the previous text through SetupPTDelete; Update prepares
        /// no rollback.
        /// </summary>
        private void SetupPTRollback()
        {
            switch (ActionPerformed)
            {
                case RPCAction.Add:
                    SetupPTAddRollback();
                    break;
                case RPCAction.Replace:
                    SetupPTDelete();
                    break;
                case RPCAction.Delete:
                    SetupPTDelete();
                    break;
                case RPCAction.Update:
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Clears the provider text, saves the problem and reloads it. The parameter carries no
        /// record and the command does not read it, and RePopulateCVGs is not called afterwards.
        /// </summary>
        private void SetupPTAddRollback()
        {
            CVGCommandParameter p = new CVGCommandParameter();
            RollbackParameter = p;
            RollbackCommand = GetCommand("RollbackCommand", rollbackParameter =>
            {
                PVM.ProviderText = "";
                ProblemRepos.UpdateProblem(PVM.Problem);
                PVM.Problem = PVM.MVM.LoadProblem(PVM.Problem);
                if (Callback != null)
                {
                    Callback();
                }
            }, rollbackParameter =>
            {
                return true;
            });
        }

        /// <summary>
        /// Writes PreviousText back verbatim, with no CR-LF stripping unlike the instruction
        /// rollbacks, then saves and reloads the problem.
        /// </summary>
        private void SetupPTDelete()
        {
            CVGCommandParameter p = new CVGCommandParameter();
            RollbackParameter = p;
            RollbackCommand = GetCommand("RollbackCommand", rollbackParameter =>
            {
                PVM.ProviderText = PreviousText;
                ProblemRepos.UpdateProblem(PVM.Problem);
                PVM.Problem = PVM.MVM.LoadProblem(PVM.Problem);
                if (Callback != null)
                {
                    Callback();
                }
            }, rollbackParameter =>
            {
                return true;
            });
        }

        /// <summary>
        /// Mirrors the visit-instruction dispatch: Delete and LogicalDelete share a rollback, and
        /// Replace and Inactivate prepare none.
        /// </summary>
        private void SetupOBRollback()
        {
            switch (ActionPerformed)
            {
                case RPCAction.Update:
                    SetupOBUpdateRollback();
                    break;
                case RPCAction.Add:
                    SetupOBAddRollback();
                    break;
                case RPCAction.Delete:
                    SetupOBDeleteRollback();
                    break;
                case RPCAction.LogicalDelete:
                    SetupOBDeleteRollback();
                    break;
                case RPCAction.Replace:
                    break;
                case RPCAction.Inactivate:
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// OB notes use the VisitInstruction type but live in InUnitOBNotes and PVM.OBNotes, and
        /// are removed through DeleteOBNote rather than DeleteInstruction.
        /// </summary>
        private void SetupOBAddRollback()
        {
            CVGCommandParameter p = new CVGCommandParameter();
            var tOB = (VisitInstruction) ClonedTarget;
            p.TargetOB = tOB;
            RollbackParameter = p;
            RollbackCommand = GetCommand("RollbackCommand", rollbackParameter =>
            {
                CVGCommandParameter param = rollbackParameter as CVGCommandParameter;
                if (param == null)
                {
                    return;
                }
                ProblemRepos.DeleteOBNote(param.TargetOB.IEN);
                var lfoundedOBNote = PVM.LoginProviderLatestInfo.InUnitOBNotes.FirstOrDefault(v => v.IEN == param.TargetOB.IEN);
                if (lfoundedOBNote != null)
                {
                    PVM.LoginProviderLatestInfo.InUnitOBNotes.Remove(lfoundedOBNote);
                }
                var foundedOBNote = PVM.ProviderInfo.InUnitOBNotes.FirstOrDefault(g => g.IEN == param.TargetOB.IEN);
                if (foundedOBNote != null)
                {
                    PVM.ProviderInfo.InUnitOBNotes.Remove(foundedOBNote);
                }
                var foundedOBNote1 = PVM.OBNotes.FirstOrDefault(g => g.IEN == param.TargetOB.IEN);
                if (foundedOBNote1 != null)
                {
                    PVM.OBNotes.Remove(foundedOBNote1);
                }
                // Same double reload and provider check as the visit-instruction add rollback,
                // here refilling an empty InUnitOBNotes from the first entry of PVM.OBNotes.
                PVM.Problem = PVM.MVM.LoadProblem(PVM.Problem);
                PVM.RePopulateCVGs();
                if (PVM.ProviderInfo.InUnitOBNotes.Count == 0 && PVM.OBNotes.Count > 0 && PVM.OBNotes[0].ProviderIEN == Encounter.ProviderIEN)
                {
                    PVM.ProviderInfo.InUnitOBNotes.Add(PVM.OBNotes[0]);
                }
                PVM.Problem = PVM.MVM.LoadProblem(PVM.Problem);
                PVM.RePopulateCVGs();
                if (Callback != null)
                {
                    Callback();
                }
            }, rollbackParameter =>
            {
                return true;
            });
        }

        /// <summary>
        /// Recreates the note as a new record, then puts that one object at index 0 of the login,
        /// displayed and PVM.OBNotes lists.
        /// </summary>
        private void SetupOBDeleteRollback()
        {
            CVGCommandParameter p = new CVGCommandParameter();
            var tOB = (VisitInstruction)ClonedTarget;
            p.TargetOB = tOB;
            RollbackParameter = p;
            RollbackCommand = GetCommand("RollbackCommand", rollbackParameter =>
            {

                CVGCommandParameter param = rollbackParameter as CVGCommandParameter;
                if (param == null)
                {
                    return;
                }
                var instruction = param.TargetOB;
                instruction.IEN = 0;
                var result = ProblemRepos.AddOBNote(instruction);
                // The note's IEN is set to result.Code, the value AddOBNote returned.
                instruction.IEN = result.Code;
                PVM.LoginProviderLatestInfo.InUnitOBNotes.Insert(0, instruction);
                PVM.ProviderInfo.InUnitOBNotes.Insert(0, instruction);
                PVM.OBNotes.Insert(0, instruction);
                PVM.Problem = PVM.MVM.LoadProblem(PVM.Problem);
                PVM.RePopulateCVGs();
                if (Callback != null)
                {
                    Callback();
                }
            }, rollbackParameter =>
            {
                return true;
            });
        }

        /// <summary>
        /// Same shape as the visit-instruction update rollback. AddOBNote is called with the
        /// clone's IEN kept. Then either slot 0 of the displayed list is swapped (with a Callback)
        /// or the login-list entry is moved to the front.
        /// </summary>
        private void SetupOBUpdateRollback()
        {
            var oldOB = ((VisitInstruction)ClonedTarget).Clone();
            oldOB.Texts.Value = PreviousText.Replace("\r\n", "").Trim();
            CVGCommandParameter p = new CVGCommandParameter
            {
                TargetOB = oldOB
            };
            RollbackParameter = p;
            RollbackCommand = GetCommand("RollbackCommand", rollbackParameter =>
            {
                CVGCommandParameter param = rollbackParameter as CVGCommandParameter;
                if (param == null)
                {
                    return;
                }
                param.TargetOB.Texts.Value = PreviousText.Replace("\r\n", "").Trim();
                ProblemRepos.AddOBNote(param.TargetOB);
                if (PVM == null)
                {
                    return;
                }
                if (Callback != null)
                {
                    // Reads slot 0 directly, so this path needs InUnitOBNotes to hold at least one
                    // note.
                    if (PVM.ProviderInfo.InUnitOBNotes[0].IEN == param.TargetOB.IEN)
                    {
                        PVM.ProviderInfo.InUnitOBNotes[0] = param.TargetOB;
                    }
                    PVM.Problem = PVM.MVM.LoadProblem(PVM.Problem);
                    PVM.RePopulateCVGs();
                    if (Callback != null)
                    {
                        Callback();
                    }
                }
                else
                {
                    var founded = PVM.LoginProviderLatestInfo.InUnitOBNotes.FirstOrDefault(v =>
                                        v.IEN == param.TargetOB.IEN);
                    if (founded != null)
                    {
                        PVM.LoginProviderLatestInfo.InUnitOBNotes.Remove(founded);
                        PVM.LoginProviderLatestInfo.InUnitOBNotes.Insert(0, param.TargetOB);

                    }
                    PVM.Problem = PVM.MVM.LoadProblem(PVM.Problem);
                    PVM.RePopulateCVGs();
                    if (Callback != null)
                    {
                        Callback();
                    }
                }
            }, rollbackParameter =>
            {
                return true;
            });
        }
        #endregion

        #endregion
    }
}
