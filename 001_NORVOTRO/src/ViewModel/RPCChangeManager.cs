/*
 * Tracks, per problem, the texts of goal notes, care plans, visit instructions, OB notes and
 * education mnemonics, so that later edits can be turned into change records. The constructor
 * takes two identical snapshots from the problem view models. The active set is kept in step with
 * each action passed to RegisterRPCAction, through SyncInstruction. The original set stays as
 * built and is read only by ProblemInstructionHasChanged, which compares two managers. The
 * GetChanged methods compare the current objects in the view models with the active set, return
 * DTOs for entries whose text differs, and stamp new entries with patient, provider and time.
 * Registered actions sit on a stack that Rollback unwinds, undoing only the selected ones.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using NORVOTRO.Base;
using NORVOTRO.Model;
using CIA_CSS;
using CSS_Encounter;
using CSS_Patient;
using MSC.VC.Common;

namespace NORVOTRO.ViewModel
{
    /// <summary>
    /// The GetChanged methods and SyncInstruction share the same active dictionaries, so the
    /// actions registered before a GetChanged call decide what that call reports.
    /// </summary>
    public sealed class RPCChangeManager : BaseViewModel
    {
        /// <summary>
        /// Fetched again from VCInit on every access; here it only supplies the patient handle
        /// stamped on changed instructions.
        /// </summary>
        private ICSS_Patient Patient { get { return VCInit.VCPatient(); } }
        /// <summary>
        /// Builds a new NewEncounter on every access, so each read of ProviderIEN, ProviderName or
        /// IEN below uses its own instance.
        /// </summary>
        private NewEncounter Encounter { get { return new NewEncounter(); } }
        /// <summary>
        /// Fetched again on every access; used only for the HostDateTime stamped on changed
        /// entries.
        /// </summary>
        private ICSS_Session Session { get { return VCInit.VCSession(); } }
        /// <summary>
        /// Active texts, one dictionary per kind. The outer key is the problem IEN and the inner
        /// key the instruction IEN (the education IEN for educations). The value is the text with
        /// line breaks turned into spaces and trimmed, or the mnemonic for educations.
        /// SyncInstruction edits these, and the GetChanged methods compare current texts against
        /// them.
        /// </summary>
        private readonly Dictionary<long, Dictionary<long, string>> _actvCPDic = new Dictionary<long, Dictionary<long, string>>();
        private readonly Dictionary<long, Dictionary<long, string>> _actvGNDic = new Dictionary<long, Dictionary<long, string>>();
        private readonly Dictionary<long, Dictionary<long, string>> _actvVIDic = new Dictionary<long, Dictionary<long, string>>();
        private readonly Dictionary<long, Dictionary<long, string>> _actvEDDic = new Dictionary<long, Dictionary<long, string>>();
        private readonly Dictionary<long, Dictionary<long, string>> _actvOBDic = new Dictionary<long, Dictionary<long, string>>();

        /// <summary>
        /// Original texts, filled with the same content as the active ones but held in separate
        /// dictionaries, so edits to the active set leave them untouched; in this class they are
        /// written only by the constructor.
        /// </summary>
        private readonly Dictionary<long, Dictionary<long, string>> _origCPDic = new Dictionary<long, Dictionary<long, string>>();
        private readonly Dictionary<long, Dictionary<long, string>> _origGNDic = new Dictionary<long, Dictionary<long, string>>();
        private readonly Dictionary<long, Dictionary<long, string>> _origVIDic = new Dictionary<long, Dictionary<long, string>>();
        private readonly Dictionary<long, Dictionary<long, string>> _origEDDic = new Dictionary<long, Dictionary<long, string>>();
        private readonly Dictionary<long, Dictionary<long, string>> _origOBDic = new Dictionary<long, Dictionary<long, string>>();

        /// <summary>
        /// These return the backing dictionaries themselves, and the static comparison reads
        /// another manager's originals through them.
        /// </summary>
        private Dictionary<long, Dictionary<long, string>> ActvGNDic { get { return _actvGNDic; } }
        private Dictionary<long, Dictionary<long, string>> ActvCPDic { get { return _actvCPDic; } }
        private Dictionary<long, Dictionary<long, string>> ActvVIDic { get { return _actvVIDic; } }
        private Dictionary<long, Dictionary<long, string>> ActvEDDic { get { return _actvEDDic; } }
        private Dictionary<long, Dictionary<long, string>> ActvOBDic { get { return _actvOBDic; } }
        private Dictionary<long, Dictionary<long, string>> OrigGNDic { get { return _origGNDic; } }
        private Dictionary<long, Dictionary<long, string>> OrigCPDic { get { return _origCPDic; } }
        private Dictionary<long, Dictionary<long, string>> OrigVIDic { get { return _origVIDic; } }
        private Dictionary<long, Dictionary<long, string>> OrigEDDic { get { return _origEDDic; } }
        private Dictionary<long, Dictionary<long, string>> OrigOBDic { get { return _origOBDic; } }

        /// <summary>
        /// Registered actions with the newest on top; Rollback pops down to a given count.
        /// </summary>
        private readonly Stack<RescindableAction> _rescindableActions = new Stack<RescindableAction>();
        public Stack<RescindableAction> RescindableActions { get { return _rescindableActions; } }

        /// <summary>
        /// Every view model given to the constructor, including those it skips when building
        /// dictionaries; RescindingDeletion walks this list.
        /// </summary>
        private readonly List<ProblemViewModel> _pvms;

        /// <summary>
        /// Builds both snapshots only for view models whose problem exists, has a non-zero IEN and
        /// HasSNOMED. Problems of the other view models get no entries, so the GetChanged methods
        /// report nothing for them unless SyncInstruction adds an entry later.
        /// </summary>
        public RPCChangeManager(IEnumerable<ProblemViewModel> pvms)
        {
            _pvms = pvms.ToList();
            // Names the section being built, so the error message can say where a failure
            // happened.
            string methodName = "";
            // One catch covers the whole loop. After a failure the remaining view models are not
            // processed, and dictionaries already added stay as they are.
            try
            {
                foreach (var pvm in pvms)
                {
                    if (pvm.Problem != null && pvm.Problem.IEN != 0 && pvm.HasSNOMED)
                    {
                        methodName = "Goal Dictionary";
                        var instrGNDic = new Dictionary<long, string>();
                        var instrGNOrig = new Dictionary<long, string>();
                        foreach (var instruction in pvm.LoginProviderLatestInfo.InUnitGoalNotes)
                        {
                            // Line breaks become spaces and the text is trimmed; blank texts are
                            // skipped, and for a repeated IEN only the first text is kept.
                            // Example: "Rest\r\nwell " is stored as "Rest well".
                            string text = instruction.Texts.Value.Replace("\r\n", " ").Trim();
                            if (text.Length > 0 && !instrGNDic.ContainsKey(instruction.IEN))
                            {
                                instrGNDic.Add(instruction.IEN, text);//check by ien. No ien means it was deleted.
                                instrGNOrig.Add(instruction.IEN, text);//check by ien. No ien means it was deleted.
                            }
                        }
                        // If two view models share a problem IEN, the first one's dictionaries are
                        // kept and the later ones are dropped, for the active and original sets
                        // together.
                        if (!ActvGNDic.ContainsKey(pvm.Problem.IEN))
                        {
                            ActvGNDic.Add(pvm.Problem.IEN, instrGNDic);
                            OrigGNDic.Add(pvm.Problem.IEN, instrGNOrig);
                        }

                        methodName = "Care Plan Dictionary";
                        var instrCPDic = new Dictionary<long, string>();
                        var instrCPOrig = new Dictionary<long, string>();
                        foreach (var instruction in pvm.LoginProviderLatestInfo.InUnitCarePlans)
                        {
                            string text = instruction.Texts.Value.Replace("\r\n", " ").Trim();
                            if (text.Length > 0 && !instrCPDic.ContainsKey(instruction.IEN))
                            {
                                instrCPDic.Add(instruction.IEN, text);//check by ien. No ien means it was deleted.
                                instrCPOrig.Add(instruction.IEN, text);//check by ien. No ien means it was deleted.
                            }
                        }
                        if (!ActvCPDic.ContainsKey(pvm.Problem.IEN))
                        {
                            ActvCPDic.Add(pvm.Problem.IEN, instrCPDic);
                            OrigCPDic.Add(pvm.Problem.IEN, instrCPOrig);
                        }

                        methodName = "Visit Dictionary";
                        var instrVIDic = new Dictionary<long, string>();
                        var instrVIOrig = new Dictionary<long, string>();
                        // Visit instructions and OB notes are read from ProviderInfo, while goal
                        // notes and care plans come from LoginProviderLatestInfo.
                        foreach (var instruction in pvm.ProviderInfo.InUnitVisitInstructions)
                        {
                            string text = instruction.Texts.Value.Replace("\r\n", " ").Trim();
                            if (text.Length > 0 && !instrVIDic.ContainsKey(instruction.IEN))
                            {
                                instrVIDic.Add(instruction.IEN, text);//check by ien. No ien means it was deleted.
                                instrVIOrig.Add(instruction.IEN, text);//check by ien. No ien means it was deleted.
                            }
                        }
                        if (!ActvVIDic.ContainsKey(pvm.Problem.IEN))
                        {
                            ActvVIDic.Add(pvm.Problem.IEN, instrVIDic);
                            OrigVIDic.Add(pvm.Problem.IEN, instrVIOrig);
                        }

                        methodName = "OB Note";
                        var instrOBDic = new Dictionary<long, string>();
                        var instrOBOrig = new Dictionary<long, string>();
                        foreach (var instruction in pvm.ProviderInfo.InUnitOBNotes)
                        {
                            string text = instruction.Texts.Value.Replace("\r\n", " ").Trim();
                            if (text.Length > 0 && !instrOBDic.ContainsKey(instruction.IEN))
                            {
                                instrOBDic.Add(instruction.IEN, text);//check by ien. No ien means it was deleted.
                                instrOBOrig.Add(instruction.IEN, text);//check by ien. No ien means it was deleted.
                            }
                        }
                        if (!ActvOBDic.ContainsKey(pvm.Problem.IEN))
                        {
                            ActvOBDic.Add(pvm.Problem.IEN, instrOBDic);
                            OrigOBDic.Add(pvm.Problem.IEN, instrOBOrig);
                        }

                        methodName = "Education";
                        var instrEDDic = new Dictionary<long, string>();
                        var instrEDOrig = new Dictionary<long, string>();
                        foreach (var inxEd in pvm.Problem.Educations)
                        {
                            // Educations are keyed by their IEN and hold the mnemonic unchanged.
                            // Entries with IEN 0 are left out, so educations not yet saved are
                            // absent from the snapshot, and GetChangedEducations reports them as
                            // added.
                            if (inxEd.IEN != 0 && !instrEDDic.ContainsKey(inxEd.IEN))
                            {
                                instrEDDic.Add(inxEd.IEN, inxEd.EdMneumonic);//check by ien. No ien means it was deleted.
                                instrEDOrig.Add(inxEd.IEN, inxEd.EdMneumonic);//check by ien. No ien means it was deleted.
                            }
                        }
                        if (pvm.Problem.IEN != 0 && !ActvEDDic.ContainsKey(pvm.Problem.IEN))
                        {
                            ActvEDDic.Add(pvm.Problem.IEN, instrEDDic);
                            OrigEDDic.Add(pvm.Problem.IEN, instrEDOrig);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The message carries the section name, the exception message and the stack trace,
                // and construction still completes.
                ShowMessage("RPCChangeManager Constructor: Section: " + methodName + " has an error: " + ex.Message + "\r\n\r\nStack Trace\r\n" + ex.StackTrace, "RPCChangeManager Constructor");
            }
        }

        /// <summary>
        /// Pushes the action, folds its effect into the active dictionaries, and then calls
        /// SetUpRollbackOperation on it. The push happens even when SyncInstruction exits early or
        /// reports an error.
        /// </summary>
        public void RegisterRPCAction(RPCActionSnapShot rpcAction)
        {
            RescindableActions.Push(rpcAction);
            SyncInstruction(rpcAction);
            rpcAction.SetUpRollbackOperation();
        }

        /// <summary>
        /// Pops until the stack holds rollbackToCount actions, calling Rollback on selected ones
        /// newest first and putting unselected ones back on top. Example: bottom to top A, B, C, D
        /// with a count of 1 and only C selected rolls back C and leaves A, B, D, so the final
        /// count can exceed rollbackToCount. A count at or above the stack size pops nothing.
        /// </summary>
        public void Rollback(int rollbackToCount = 0)//uses stack.
        {
            var selectedFalseList = new List<RescindableAction>();
            while (RescindableActions.Count > rollbackToCount)
            {
                var actn = RescindableActions.Pop();
                if (actn.IsSelected)
                {
                    actn.Rollback();
                }
                else
                {
                    selectedFalseList.Insert(0, actn);
                }
            }
            // Unselected actions are collected oldest first, so pushing them back in that order
            // keeps their original stack order.
            foreach (var action in selectedFalseList)
            {
                RescindableActions.Push(action);
            }
        }

        /// <summary>
        /// Takes back the deletion marks set in the problem dialog on the tracked problems' care
        /// plans, goal notes, visit instructions and OB notes; nothing was sent to the server for them.
        /// </summary>
        public void RescindingDeletion()
        {
            // Walks every view model given to the constructor, not just the tracked ones, and
            // resets both pairs of collections to DeleteStatus.Empty; the stack and the
            // dictionaries are not touched.
            foreach (var problem in _pvms.Select(p => p.Problem))
            {
                foreach (var pi in problem.CarePlans.Concat(problem.GoalNotes))
                    pi.IPStatus = DeleteManager.DeleteStatus.Empty;
                foreach (var vi in problem.VisitInstructions.Concat(problem.OBNotes))
                    vi.VIStatus = DeleteManager.DeleteStatus.Empty;
            }
        }

        /// <summary>
        /// For each tracked problem that also appears in pvms, pairs each recorded goal text with
        /// the current goal note of the same IEN and reports the note if the two texts differ.
        /// Matching notes are modified in place (problem, patient, type and event time), and the
        /// DTO holds that same object. Untracked problems, and notes whose IEN was never recorded,
        /// are not reported.
        /// </summary>
        public IEnumerable<PlanningInstructionDTO> GetChangedGoalInstructions(List<ProblemViewModel> pvms)
        {
            var changedGNList = new List<PlanningInstructionDTO>();
            foreach (var goalList in ActvGNDic)
            {
                foreach (var problem in pvms)
                {
                    if (goalList.Key == problem.Problem.IEN)
                    {
                        foreach (var goalItem in goalList.Value)
                        {
                            foreach (var inxGN in problem.LoginProviderLatestInfo.InUnitGoalNotes)
                            {
                                // Every space and line break is removed before comparing, so edits
                                // that only change spacing are not reported. Example: recorded
                                // "Walk daily" and current "Walk\r\ndaily" both become
                                // "Walkdaily".
                                string existing = inxGN.Texts.Value.Replace("\r\n", "").Replace(" ", "").Trim();
                                string modified = goalItem.Value.Replace("\r\n", "").Replace(" ", "").Trim();
                                if (inxGN.IEN == goalItem.Key && existing != modified)
                                {
                                    inxGN.ProblemIEN = problem.Problem.IEN;
                                    inxGN.PatientIEN = Patient.Handle;
                                    inxGN.IType = InstructionType.GoalNote;
                                    inxGN.Event = Session.HostDateTime;
                                    // An IEN of 0 can only match a recorded key of 0, which the
                                    // constructor or an Add or Replace sync can store. Such a note
                                    // is sent as new, stamped with the provider and author and
                                    // without previous text.
                                    if (inxGN.IEN == 0)
                                    {
                                        inxGN.ProviderIEN = Encounter.ProviderIEN;
                                        inxGN.Author = Encounter.ProviderName;
                                        // The DTO references the instruction object itself, so the
                                        // stamps above also show on the view model's note.
                                        var objInx = new PlanningInstructionDTO { PlanningInstruction = inxGN };
                                        changedGNList.Add(objInx);
                                    }
                                    else
                                    {
                                        // The previous text sent is the recorded value, with its
                                        // spaces kept.
                                        var objInx = new PlanningInstructionDTO { PlanningInstruction = inxGN, PreviousText = goalItem.Value };
                                        changedGNList.Add(objInx);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return changedGNList;
        }

        /// <summary>
        /// Uses the same matching as the goal-note method, over InUnitCarePlans and the active care
        /// plan dictionary, and stamps InstructionType.CarePlan. An existing care plan carries its
        /// recorded text as PreviousText.
        /// </summary>
        public IEnumerable<PlanningInstructionDTO> GetChangedCarePlanInstructions(List<ProblemViewModel> pvms)
        {
            var changedCPList = new List<PlanningInstructionDTO>();
            foreach (var CPList in ActvCPDic)
            {
                foreach (var problem in pvms)
                {
                    if (CPList.Key == problem.Problem.IEN)
                    {
                        foreach (var cpItem in CPList.Value)
                        {
                            foreach (var inxCP in problem.LoginProviderLatestInfo.InUnitCarePlans)
                            {
                                string existing = inxCP.Texts.Value.Replace("\r\n", "").Replace(" ", "").Trim();
                                string modified = cpItem.Value.Replace("\r\n", "").Replace(" ", "").Trim();
                                if (inxCP.IEN == cpItem.Key && existing != modified)
                                {
                                    inxCP.ProblemIEN = problem.Problem.IEN;
                                    inxCP.PatientIEN = Patient.Handle;
                                    inxCP.IType = InstructionType.CarePlan;
                                    inxCP.Event = Session.HostDateTime;
                                    if (inxCP.IEN == 0)
                                    {
                                        inxCP.ProviderIEN = Encounter.ProviderIEN;
                                        inxCP.Author = Encounter.ProviderName;
                                        var objInx = new PlanningInstructionDTO { PlanningInstruction = inxCP };
                                        changedCPList.Add(objInx);
                                    }
                                    else
                                    {
                                        var objInx = new PlanningInstructionDTO { PlanningInstruction = inxCP, PreviousText = cpItem.Value };
                                        changedCPList.Add(objInx);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return changedCPList;
        }

        /// <summary>
        /// Uses the same matching on visit instructions but returns a single DTO. Each match
        /// overwrites the one before, so the last match in loop order is returned, or null when
        /// nothing changed. Only a new instruction (IEN 0) is stamped with visit, problem, patient,
        /// provider and entry date; an existing one is returned unchanged with its recorded text.
        /// </summary>
        public VisitInstructionDTO GetChangedOrInsertedVisitInstruction(List<ProblemViewModel> pvms)
        {
            VisitInstructionDTO visInxObj = null;
            foreach (var VIList in ActvVIDic)
            {
                foreach (var problem in pvms)
                {
                    if (VIList.Key == problem.Problem.IEN)
                    {
                        foreach (var viItem in VIList.Value)
                        {
                            foreach (var inxVI in problem.ProviderInfo.InUnitVisitInstructions)
                            {
                                string existing = inxVI.Texts.Value.Replace("\r\n", "").Replace(" ", "").Trim();
                                string modified = viItem.Value.Replace("\r\n", "").Replace(" ", "").Trim();
                                if (inxVI.IEN == viItem.Key && existing != modified)
                                {
                                    if (inxVI.IEN == 0)
                                    {
                                        inxVI.VisitIEN = Encounter.IEN;
                                        inxVI.ProblemIEN = problem.Problem.IEN;
                                        inxVI.PatientIEN = Patient.Handle;
                                        inxVI.ProviderIEN = Encounter.ProviderIEN;
                                        inxVI.EnteredDate = Session.HostDateTime;
                                        visInxObj = new VisitInstructionDTO { VisitInstruction = inxVI };
                                    }
                                    else
                                    {
                                        visInxObj = new VisitInstructionDTO { VisitInstruction = inxVI, PreviousText = viItem.Value };
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return visInxObj;
        }

        /// <summary>
        /// Works like the visit instruction method, over InUnitOBNotes and the active OB note
        /// dictionary, and likewise returns the last match or null.
        /// </summary>
        public VisitInstructionDTO GetChangedOrInsertedOBNote(List<ProblemViewModel> pvms)
        {
            VisitInstructionDTO visObjOB = null;
            foreach (var OBList in ActvOBDic)
            {
                foreach (var problem in pvms)
                {
                    if (OBList.Key == problem.Problem.IEN)
                    {
                        foreach (var obItem in OBList.Value)
                        {
                            foreach (var inxOB in problem.ProviderInfo.InUnitOBNotes)
                            {
                                string existing = inxOB.Texts.Value.Replace("\r\n", "").Replace(" ", "").Trim();
                                string modified = obItem.Value.Replace("\r\n", "").Replace(" ", "").Trim();
                                if (inxOB.IEN == obItem.Key && existing != modified)
                                {
                                    if (inxOB.IEN == 0)
                                    {
                                        inxOB.VisitIEN = Encounter.IEN;
                                        inxOB.ProblemIEN = problem.Problem.IEN;
                                        inxOB.PatientIEN = Patient.Handle;
                                        inxOB.ProviderIEN = Encounter.ProviderIEN;
                                        inxOB.EnteredDate = Session.HostDateTime;
                                        visObjOB = new VisitInstructionDTO { VisitInstruction = inxOB };
                                    }
                                    else
                                    {
                                        visObjOB = new VisitInstructionDTO { VisitInstruction = inxOB, PreviousText = obItem.Value };
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return visObjOB;
        }


        /// <summary>
        /// Reports education additions and removals for each tracked problem found in pvms,
        /// comparing mnemonics exactly, case included. Example: recorded {12: "A", 15: "B"} against
        /// current educations A (IEN 12) and C (IEN 0) yields a new record for C with IEN 0, and a
        /// removal record for B with IEN 15 and PreviousValue "B".
        /// </summary>
        public List<EducationRecordDTO> GetChangedEducations(ObservableCollection<ProblemViewModel> pvms)
        {
            var edList = new List<EducationRecordDTO>();
            foreach (var edSavedList in ActvEDDic)
            {
                foreach (var problem in pvms)
                {
                    if (edSavedList.Key == problem.Problem.IEN)
                    {
                        // Education changes are found by the entries, not by the counts, so one
                        // entry swapped for another reports both the addition and the removal.
                        bool added = problem.Problem.Educations.Any(e => e.IEN == 0);
                        // A recorded mnemonic counts as removed when no current education carries
                        // it, whatever the IENs are.
                        bool removed = edSavedList.Value.Any(s => problem.Problem.Educations.All(e => e.EdMneumonic != s.Value));
                        if (added || removed)
                        {
                            if (added)
                            {
                                foreach (var ed in problem.Problem.Educations)
                                {
                                    if (ed.IEN == 0)
                                    {
                                        // New records take the education's own topic, plus the
                                        // current host time and the encounter's provider.
                                        var edRecord = new EducationRecord
                                        {
                                            IEN = 0,
                                            ProblemIEN = problem.Problem.IEN,
                                            EducationDate = Session.HostDateTime,
                                            ProviderIEN = Encounter.ProviderIEN,
                                            EdMneumonic = ed.EdMneumonic,
                                            Topic = ed.Topic
                                        };
                                        var edObj = new EducationRecordDTO { EducationRecord = edRecord };
                                        edList.Add(edObj);
                                    }
                                }
                            }
                            if (removed)
                            {

                                foreach (var edSaved in edSavedList.Value)
                                {
                                    // The removal test compares mnemonics exactly, while the topic
                                    // lookup below compares them in upper case.
                                    if (problem.Problem.Educations.All(e => (e.EdMneumonic) != edSaved.Value))
                                    {
                                        var edRecord = new EducationRecord
                                        {
                                            IEN = edSaved.Key,
                                            ProblemIEN = problem.Problem.IEN,
                                            EducationDate = Session.HostDateTime,
                                            ProviderIEN = Encounter.ProviderIEN,
                                            EdMneumonic = edSaved.Value,
                                            Topic = problem.EdSubtopics.FirstOrDefault(e=>e.EdMneumonic.ToUpper() == edSaved.Value.ToUpper()).Topic
                                        };
                                        // Removal records keep the saved IEN and repeat the
                                        // mnemonic as PreviousValue; the new records above have
                                        // neither.
                                        var edObj = new EducationRecordDTO { EducationRecord = edRecord, PreviousValue = edRecord.EdMneumonic };
                                        edList.Add(edObj);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return edList;
        }

        /// <summary>
        /// Compares the original snapshots of two managers for one problem IEN; educations are not
        /// compared. It returns false when either manager lacks any of the four kinds for that
        /// problem, and true when any kind differs in count. Otherwise it compares texts after
        /// sorting each list by length.
        /// </summary>
        public static bool ProblemInstructionHasChanged(long ien, RPCChangeManager c1, RPCChangeManager c2)
        {
            if (!c1.OrigGNDic.ContainsKey(ien) || !c2.OrigGNDic.ContainsKey(ien))
            {
                return false;
            }
            if (!c1.OrigCPDic.ContainsKey(ien) || !c2.OrigCPDic.ContainsKey(ien))
            {
                return false;
            }
            if (!c1.OrigVIDic.ContainsKey(ien) || !c2.OrigVIDic.ContainsKey(ien))
            {
                return false;
            }
            if (!c1.OrigOBDic.ContainsKey(ien) || !c2.OrigOBDic.ContainsKey(ien))
            {
                return false;
            }
            if (c1.OrigGNDic[ien].Count != c2.OrigGNDic[ien].Count)
            {
                return true;
            }
            if (c1.OrigCPDic[ien].Count != c2.OrigCPDic[ien].Count)
            {
                return true;
            }
            if (c1.OrigVIDic[ien].Count != c2.OrigVIDic[ien].Count)
            {
                return true;
            }
            if (c1.OrigOBDic[ien].Count != c2.OrigOBDic[ien].Count)
            {
                return true;
            }

            // Ordering by text length lets the lists be compared without regard to IEN or
            // dictionary order. Example: {1: "ab", 2: "c"} and {7: "c", 8: "ab"} both sort to "c",
            // "ab" and count as unchanged.
            Comparison<KeyValuePair<long, string>> c = (x, y) => x.Value.Length.CompareTo(y.Value.Length);

            //sort c1
            var sortedC1_GN = c1.OrigGNDic[ien].ToList();
            sortedC1_GN.Sort(c);
            var sortedC2_GN = c2.OrigGNDic[ien].ToList();
            sortedC2_GN.Sort(c);
            for (int i = 0; i < sortedC1_GN.Count; i++)
            {
                if (sortedC1_GN[i].Value.Trim() != sortedC2_GN[i].Value.Trim())
                {
                    return true;
                }
            }
            // The counts were checked equal above, so indexing the second list with the first
            // list's count stays in range.
            int count = c1.OrigCPDic[ien].Count;
            var sortedC1_CP = c1.OrigCPDic[ien].ToList();
            sortedC1_CP.Sort(c);
            var sortedC2_CP = c2.OrigCPDic[ien].ToList();
            sortedC2_CP.Sort(c);
            for (int i = 0; i < count; i++)
            {
                var item1 = sortedC1_CP[i];
                var item2 = sortedC2_CP[i];
                if (item1.Value.Trim() != item2.Value.Trim())
                {
                    return true;
                }
            }
            count = c1.OrigVIDic[ien].Count;
            var sortedC1_VI = c1.OrigVIDic[ien].ToList();
            sortedC1_VI.Sort(c);
            var sortedC2_VI = c2.OrigVIDic[ien].ToList();
            sortedC2_VI.Sort(c);
            for (int i = 0; i < count; i++)
            {
                var item1 = sortedC1_VI[i];
                var item2 = sortedC2_VI[i];
                if (item1.Value.Trim() != item2.Value.Trim())
                {
                    return true;
                }
            }
            count = c1.OrigOBDic[ien].Count;
            var sortedC1_OB = c1.OrigOBDic[ien].ToList();
            sortedC1_OB.Sort(c);
            var sortedC2_OB = c2.OrigOBDic[ien].ToList();
            sortedC2_OB.Sort(c);
            for (int i = 0; i < count; i++)
            {
                var item1 = sortedC1_OB[i];
                var item2 = sortedC2_OB[i];
                if (item1.Value.Trim() != item2.Value.Trim())
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Brings one active dictionary in step with a registered action. It uses the cloned
        /// target's problem IEN, its IEN and its text, or the mnemonic for educations. Errors
        /// inside the update are shown in a message rather than thrown.
        /// </summary>
        private void SyncInstruction(RPCActionSnapShot rpcAction)
        {
            var activeTexts = new Dictionary<long, Dictionary<long, string>>();
            long problemIEN = 0;
            long instrIEN = 0;
            var actionPerformed = rpcAction.ActionPerformed;
            var previous = string.Empty;
            string debugValue = "";
            // ProviderText actions leave the dictionaries unchanged. Any type not listed here
            // keeps problemIEN at 0 and stops at the check below.
            switch (rpcAction.InstructionType)
            {
                case InstructionType.GoalNote:
                    debugValue = "GoalNote";
                    problemIEN = ((PlanningInstruction)rpcAction.ClonedTarget).ProblemIEN;
                    instrIEN = ((PlanningInstruction)rpcAction.ClonedTarget).IEN;
                    var previousTextGN = ((PlanningInstruction)rpcAction.ClonedTarget).Texts.Value;
                    // Line breaks are removed here rather than turned into spaces as in the
                    // constructor. The GetChanged comparisons strip both, so either form compares
                    // equal.
                    previous = previousTextGN.Replace("\r\n", "");
                    activeTexts = ActvGNDic;
                    break;
                case InstructionType.CarePlan:
                    debugValue = "CarePlan";
                    problemIEN = ((PlanningInstruction)rpcAction.ClonedTarget).ProblemIEN;
                    instrIEN = ((PlanningInstruction)rpcAction.ClonedTarget).IEN;
                    var previousTextCP = ((PlanningInstruction)rpcAction.ClonedTarget).Texts.Value;
                    previous = previousTextCP.Replace("\r\n", "");
                    activeTexts = ActvCPDic;
                    break;
                case InstructionType.VisitIns:
                    debugValue = "VisitIns";
                    problemIEN = ((VisitInstruction)rpcAction.ClonedTarget).ProblemIEN;
                    instrIEN = ((VisitInstruction)rpcAction.ClonedTarget).IEN;
                    var previousTextVI = ((VisitInstruction)rpcAction.ClonedTarget).Texts.Value;
                    previous = previousTextVI.Replace("\r\n", "");
                    activeTexts = ActvVIDic;
                    break;
                case InstructionType.Education:
                    debugValue = "Education";
                    problemIEN = ((EducationRecord)rpcAction.ClonedTarget).ProblemIEN;
                    instrIEN = ((EducationRecord)rpcAction.ClonedTarget).IEN;
                    var previousTextED = ((EducationRecord)rpcAction.ClonedTarget).EdMneumonic;
                    previous = previousTextED.Replace("\r\n", "");
                    activeTexts = ActvEDDic;
                    break;
                case InstructionType.OBNote:
                    debugValue = "OBNote";
                    problemIEN = ((VisitInstruction)rpcAction.ClonedTarget).ProblemIEN;
                    instrIEN = ((VisitInstruction)rpcAction.ClonedTarget).IEN;
                    var previousTextOB = ((VisitInstruction)rpcAction.ClonedTarget).Texts.Value;
                    previous = previousTextOB.Replace("\r\n", "");
                    activeTexts = ActvOBDic;
                    break;
                case InstructionType.ProviderText:
                    return;
            }
            // A target without a problem IEN cannot be placed in any dictionary, so a message is
            // shown and nothing changes.
            if (problemIEN == 0)
            {
                ShowMessage("SyncInstruction ProblemIEN is empty.  InstructionType: " + debugValue, "SyncInstruction");
                return;
            }
            try
            {
                switch (actionPerformed)
                {
                    case RPCAction.Delete:
                    case RPCAction.Inactivate:
                    case RPCAction.LogicalDelete:
                        // Removals use the action's OldIEN rather than the clone's IEN; a missing
                        // problem or entry is ignored.
                        if (activeTexts.ContainsKey(problemIEN) && activeTexts[problemIEN].ContainsKey(rpcAction.OldIEN))
                        {
                            activeTexts[problemIEN].Remove(rpcAction.OldIEN);
                        }
                        break;
                    case RPCAction.Add:
                    case RPCAction.Replace:
                        if (!activeTexts.ContainsKey(problemIEN))
                        {
                            activeTexts.Add(problemIEN, new Dictionary<long, string>());
                        }
                        // An existing entry for the same IEN keeps its text, so Add and Replace
                        // only fill gaps, creating the problem's dictionary if needed.
                        if (!activeTexts[problemIEN].ContainsKey(instrIEN))
                        {
                            activeTexts[problemIEN].Add(instrIEN, previous);
                        }
                        break;
                    case RPCAction.Update:
                        // Update only overwrites an entry that already exists. Afterwards the
                        // recorded text equals the clone's, so a GetChanged call reports the
                        // instruction only if the current text differs from it.
                        if (activeTexts.ContainsKey(problemIEN) && activeTexts[problemIEN].ContainsKey(instrIEN))
                        {
                            activeTexts[problemIEN][instrIEN] = previous;
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                ShowMessage("SyncInstruction has an error: " + ex.Message + "\r\n\r\nrpcAction.InstructionType " + debugValue + "\r\n\r\nActionType " + actionPerformed + "\r\n\r\nStack Trace\r\n" + ex.StackTrace, "SyncInstruction");
            }
        }
    }
}
