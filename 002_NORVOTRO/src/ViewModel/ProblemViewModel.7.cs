/*
 * Shows one problem's related records by filtering shared lists in
 * Constants.Instance.LoginProviderLatestInfo down to the IENs or reference numbers the Problem
 * carries, and splits each kind into the signed-in provider's entries and one-per-author entries
 * by others. Save, inactivate and delete commands open modal dialogs whose Init callbacks run when
 * the user finishes; on success they update both LoginProviderLatestInfo and ProviderInfo, then
 * raise property-changed notices. Nearly every list here is recomputed on each get, so bound views
 * change only after a notification. Refresh and inactivation reload Problem through MHAService,
 * then RePopulateCVGs rebuilds display fields and the per-day latest lists in ProviderInfo.
 */
using NORVOTRO.Base;
using NORVOTRO.Helper;
using NORVOTRO.Interface.ViewModel;
using NORVOTRO.Model;
using NORVOTRO.Model.Repository;
using NORVOTRO.Notification;
using NORVOTRO.State;
using NORVOTRO.View;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows.Input;

namespace NORVOTRO.ViewModel
{
    [DebuggerDisplay("{Problem.IEN} - {ProviderNarrative}")]
    public partial class ProblemViewModel : BaseViewModel, ICloseCommandProvider, ISaveCommandProvider, IComparable<ProblemViewModel>
    {
        /// <summary>
        /// Matches by exact provider name against LoginProvider.Name. No status filter is applied,
        /// unlike goal notes and care plans, so every instruction linked to the problem appears.
        /// </summary>
        public List<VisitInstruction> ProviderInstructions => VisitInstructions.Where(v => v.ProviderName == Constants.Instance.LoginProvider.Name).ToList();

        /// <summary>
        /// Grouping on StringId of provider name and IEN keeps one row per pair: two copies of IEN
        /// 12 from the same other provider collapse to whichever comes first in VisitInstructions
        /// order.
        /// </summary>
        public List<VisitInstruction> OtherInstructions => VisitInstructions.Where(v => v.ProviderName != Constants.Instance.LoginProvider.Name).GroupBy(x => new StringId(x.ProviderName, x.IEN)).
                                                            Select(x => x.FirstOrDefault()).ToList();
        
        /// <summary>
        /// Keeps only RecStatus "A" entries by the signed-in author; a new list is built on every
        /// read.
        /// </summary>
        public List<PlanningInstruction> ProviderGoalNotes => GoalNotes.Where(g => g.Author == Constants.Instance.LoginProvider.Name && g.RecStatus =="A").ToList();

        /// <summary>
        /// Other authors' "A" notes, one per author-and-IEN pair, newest EnteredDate first.
        /// Duplicates are dropped before sorting, so the copy kept is the first in GoalNotes order,
        /// not necessarily the newest.
        /// </summary>
        public List<PlanningInstruction> OtherGoalNotes => GoalNotes.Where(g => g.Author != Constants.Instance.LoginProvider.Name && g.RecStatus == "A").GroupBy(x => new StringId(x.Author, x.IEN)).
                                                            Select(x => x.FirstOrDefault()).OrderByDescending(d => d.EnteredDate).ToList();

        /// <summary>
        /// Same rule as ProviderGoalNotes, applied to the problem's care plans.
        /// </summary>
        public List<PlanningInstruction> ProviderCarePlans => CarePlans.Where(c => c.Author == Constants.Instance.LoginProvider.Name && c.RecStatus == "A").ToList();

        /// <summary>
        /// Same dedup-then-sort as OtherGoalNotes, over CarePlans.
        /// </summary>
        public List<PlanningInstruction> OtherCarePlans => CarePlans.Where(c => c.Author != Constants.Instance.LoginProvider.Name && c.RecStatus =="A").
                                                        GroupBy(x => new StringId(x.Author, x.IEN)).Select(x => x.FirstOrDefault()).OrderByDescending(d => d.EnteredDate).ToList();

        /// <summary>
        /// Subset of the signed-in provider's instructions whose Action is Change.
        /// </summary>
        public List<VisitInstruction> ProviderChangedInstructions => VisitInstructions.Where(v => v.Action == VisitInstructionAction.Change && v.ProviderName == Constants.Instance.LoginProvider.Name).ToList();

        /// <summary>
        /// Consults with Status "A" ordered by the signed-in provider, in Services order.
        /// </summary>
        public List<Service> ProviderCurrentConsult => Services.Where(s => s.ProviderName == Constants.Instance.LoginProvider.Name && s.Status == "A").ToList();
        /// <summary>
        /// The key is provider name plus ProviderIEN, not the consult itself, so each other
        /// provider contributes exactly one "A" consult: the first one met in Services.
        /// </summary>
        public List<Service> OtherCurrentConsult => Services.Where(s => s.ProviderName != Constants.Instance.LoginProvider.Name && s.Status == "A").GroupBy(x => new StringId(x.ProviderName, (long)x.ProviderIEN)).Select(x => x.FirstOrDefault()).ToList();

        /// <summary>
        /// One MHAService per view model; it loads the problem and provider instructions and
        /// carries out copy and split.
        /// </summary>
        private MHAService MVM { get; } = new MHAService();

        /// <summary>
        /// Orders first by Problem.IEN and, for equal IENs, by ProviderNarrative. For example, IEN
        /// 5 against IEN 7 gives a negative result whatever the narratives. A null other sorts
        /// before this instance.
        /// </summary>
        public int CompareTo(ProblemViewModel other)
        {
            if (other == null) return 1;
            var b = Problem.IEN.CompareTo(other.Problem.IEN);
            return b == 0 ? ProviderNarrative.CompareTo(other.ProviderNarrative) : b;
        }

        #region Record Viewmodels
        /// <summary>
        /// Each qualifier list pairs the problem's stored entries with the matching loaded
        /// reference records through QualifierHelper, and builds a fresh list on every read.
        /// </summary>
        public List<QualifierViewModel> Accompanyings => QualifierHelper.ToQualifierViewModel(Problem.Accompanyings, Constants.Instance.LoadedAccompanyingQualifierRecords);

        public List<QualifierViewModel> Causatives => QualifierHelper.ToQualifierViewModel(Problem.Causatives, Constants.Instance.LoadedCausativeSubstanceQualifierRecords);

        public List<QualifierViewModel> Durations => QualifierHelper.ToQualifierViewModel(Problem.Durations, Constants.Instance.LoadedDurationQualifierRecords);

        public List<QualifierViewModel> Episodicities => QualifierHelper.ToQualifierViewModel(Problem.Episodicities, Constants.Instance.LoadedEpisodicityQualifierRecords);

        public List<QualifierViewModel> Related => QualifierHelper.ToQualifierViewModel(Problem.Relateds, Constants.Instance.LoadedRelatedQualifierRecords);

        public List<QualifierViewModel> Likelihoods => QualifierHelper.ToQualifierViewModel(Problem.Likelihoods, Constants.Instance.LoadedLikelihoodQualifierRecords);

        public List<QualifierViewModel> Severities => QualifierHelper.ToQualifierViewModel(Problem.Severities, Constants.Instance.LoadedSeverityQualifierRecords);

        public List<QualifierViewModel> Acuities => QualifierHelper.ToQualifierViewModel(Problem.Acuities, Constants.Instance.LoadedAcuityQualifierRecords);

        public List<QualifierViewModel> Laterality => QualifierHelper.ToQualifierViewModel(Problem.Laterality, Constants.Instance.LoadedLateralityQualifierRecords);

        /// <summary>
        /// Takes CLProblems rows with Qualifier "29" whose SuppressFlag is not "1", then copies
        /// IsSelected from the loaded forecast-history record with the same SNOMED concept ID. The
        /// returned HealingRecord objects are written to on every read.
        /// </summary>
        public List<HealingRecord> Healings
        {
            get
            {
                var healings = CLProblems.Where(clp => clp.Qualifier == "29" && clp.SuppressFlag != "1").Select(hr => hr.HealingRecord).ToList();
                foreach (var h in healings)
                {
                    var fh =
                        Constants.Instance.LoadedForecastHistoryRecords.FirstOrDefault(
                            f => f.SNOMEDConceptID == h.SNOMEDConceptID);
                    if (fh != null)
                    {
                        h.IsSelected = fh.IsSelected;
                    }
                    else
                    {
                        // With no matching forecast-history record the flag is cleared, so a true
                        // left from an earlier read cannot survive.
                        h.IsSelected = false;
                    }
                }
                return healings;
            }
        }
        /// <summary>
        /// Same pattern as Healings for Qualifier "30" rows, taking IsSelected from
        /// LoadedTreatmentRecords by SNOMED concept ID.
        /// </summary>
        public List<TreatmentRecord> SelectedTreatments
        {
            get
            {
                var selectedTreatments = CLProblems.Where(clp => clp.Qualifier == "30" && clp.SuppressFlag != "1").Select(tr => tr.TreatmentRecord).ToList();
                foreach(var t in selectedTreatments)
                {
                    var tr = Constants.Instance.LoadedTreatmentRecords.FirstOrDefault(
                            f => f.SNOMEDConceptID == t.SNOMEDConceptID);
                    if (tr != null)
                    {
                        t.IsSelected = tr.IsSelected;
                    }
                    else
                    {
                        t.IsSelected = false;
                    }
                }
                return selectedTreatments;
            }
        }
        /// <summary>
        /// Inner join on SNOMED concept ID that returns the loaded EducationRecord, not the
        /// CLProblems row. A "22" row with no loaded match drops out, and a row matching two loaded
        /// records appears twice.
        /// </summary>
        public List<EducationRecord> EducationRecords => CLProblems.Where(clp => clp.Qualifier == "22" && clp.SuppressFlag != "1").Join(Constants.Instance.LoadedEducationRecords,
                                                        e => e.SNOMEDConceptID, l => l.SNOMEDConceptID, (e, l) => l).ToList();

        /// <summary>
        /// With no Problem the whole InUnitGoalNotes list is returned. Otherwise only shared notes
        /// whose IEN appears in Problem.GoalNotes are kept, so the shared list supplies the data
        /// and the problem supplies membership.
        /// </summary>
        public List<PlanningInstruction> GoalNotes => Problem == null ? Constants.Instance.LoginProviderLatestInfo.InUnitGoalNotes : Constants.Instance.LoginProviderLatestInfo.InUnitGoalNotes.Where(g => Problem.GoalNotes.Any(p => p.IEN == g.IEN))
            .ToList();

        /// <summary>
        /// Same membership filter as GoalNotes, keyed on the IENs in
        /// Problem.CarePlanningActivities.
        /// </summary>
        public List<PlanningInstruction> CarePlans => Problem == null ? Constants.Instance.LoginProviderLatestInfo.InUnitCarePlans : Constants.Instance.LoginProviderLatestInfo.InUnitCarePlans.Where(c => Problem.CarePlanningActivities.Any(p => p.IEN == c.IEN))
            .ToList();

        /// <summary>
        /// Comments are tied to the problem by their ProblemIEN, not by a list held on Problem.
        /// </summary>
        public List<CommentRecord> CommentRecords => Problem == null ? Constants.Instance.LoginProviderLatestInfo.ProblemCommentRecords : Constants.Instance.LoginProviderLatestInfo.ProblemCommentRecords.Where(p => p.ProblemIEN == Problem.IEN).ToList();
        #endregion

        /// <summary>
        /// Visit instructions are matched by IEN against Problem.VisitInstructions; the provider
        /// and other splits above all read through this property.
        /// </summary>
        public List<VisitInstruction> VisitInstructions => Problem == null ? Constants.Instance.LoginProviderLatestInfo.InUnitVisitInstructions : Constants.Instance.LoginProviderLatestInfo.InUnitVisitInstructions.Where(v => Problem.VisitInstructions.Any(p => p.IEN == v.IEN)).ToList();


        #region Planning Activities
        /// <summary>
        /// Same IEN membership filter, over the shared InUnitOBNotes.
        /// </summary>
        public List<PlanningInstruction> OBNotes => Problem == null ? Constants.Instance.LoginProviderLatestInfo.InUnitOBNotes : Constants.Instance.LoginProviderLatestInfo.InUnitOBNotes.Where(p => Problem.OBNotes.Any(o => o.IEN == p.IEN)).ToList();
        #endregion

        #region Consults/Services


        /// <summary>
        /// Consults are matched by ReferenceNumber, not by IEN.
        /// </summary>
        public List<Service> Services => Problem == null ? Constants.Instance.LoginProviderLatestInfo.Services : Constants.Instance.LoginProviderLatestInfo.Services.Where(s => Problem.Services.Any(p => p.ReferenceNumber == s.ReferenceNumber)).ToList();
        
        /// <summary>
        /// Only Status "A" consults, newest ConsultDate first.
        /// </summary>
        public List<Service> CurrentConsult => Services.Where(s=>s.Status=="A").OrderByDescending(d=> d.ConsultDate).ToList();
        /// <summary>
        /// All linked consults regardless of status, newest first.
        /// </summary>
        public List<Service> OrderedServices => Services.OrderByDescending(d => d.ConsultDate).ToList();

        #endregion

        #region Save Commands
        /// <summary>
        /// Save Comment Command
        /// </summary>
        public ICommand SaveCommentCommand
        {
            // Each command getter asks the base for a command by name, bound to the private
            // handler that follows it.
            get
            {
                return GetCommand("SaveCommentCommand", SaveComment);
            }
        }

        /// <summary>
        /// Opens CommentView modally with a new ProblemCommentViewModel seeded from this problem's
        /// comments; the history pane is shown only when comments exist. All work after the dialog
        /// happens in the Init callback, which receives a non-null view model on save and null on
        /// cancel.
        /// </summary>
        private void SaveComment(object param)
        {
            ProblemCommentViewModel cmtVM = new ProblemCommentViewModel();
            CommentView cmtV = new CommentView();
            cmtVM.CommentText = "";
            cmtVM.CommentList = this.CommentRecords;
            cmtVM.ProblemIEN = this.Problem.IEN;
            if (this.CommentRecords.Count > 0)
            {
                cmtVM.HistoricalComments = this.CommentRecords;
                cmtVM.ShowHistoricalComments = true;
            }
            ProblemViewModel vm = this;
            // Set the close command
            cmtVM.Init(vmc =>
            {
                List<CommentRecord> currentComms = new List<CommentRecord>();
                if (vmc != null)
                {
                    cmtV.DialogResult = true;
                    // A dialog entry counts as new when its CommentIEN matches no saved nonzero
                    // CommentIEN and its Narrative matches no existing record.
                    // Example: saved [IEN 4 "a"] and dialog [IEN 4 "a", IEN 0 "b"] give [IEN 0
                    // "b"]. With no existing comments every dialog entry is taken.
                    currentComms = vmc.CommentList.Where(p => !CommentRecords.Any(m => m.CommentIEN !=0 && m.CommentIEN == p.CommentIEN)).Where(p => !CommentRecords.Any(m => m.Narrative == p.Narrative)).ToList();
                    List<CommentRecord> cl = new List<CommentRecord>();
                    // cl holds the existing comments that do not match any new one by both
                    // narrative and IEN.
                    cl= CommentRecords.Where(p => !currentComms.Any(m => m.Narrative == p.Narrative && m.CommentIEN == p.CommentIEN)).ToList();
                    // Problem.Comments is replaced by only the new comments, each flagged Add just
                    // below.
                    vm.Problem.Comments = currentComms;
                    foreach(var cr in currentComms)
                    {
                        cr.DBFlag = RPCPrepareAction.Add;
                    }
                    List<CommentRecord> cm = new List<CommentRecord>();
                    // cm is the part of cl with no narrative-and-IEN match in a fresh read of
                    // CommentRecords. Each such entry is set to Noaction, and so is the stored
                    // record it corresponds to.
                    cm = cl.Where(p => !CommentRecords.Any(m => m.Narrative == p.Narrative && m.CommentIEN == p.CommentIEN)).ToList();
                    Constants.Instance.LoginProviderLatestInfo.ProblemCommentRecords.AddRange(currentComms);
                    foreach (var c in cm)
                    {
                        c.DBFlag = RPCPrepareAction.Noaction;
                        // Saved comments are found by positive CommentIEN; unsaved ones
                        // (CommentIEN 0) are found by narrative instead.
                        var cr = CommentRecords.FirstOrDefault(pc => pc.CommentIEN > 0 && pc.CommentIEN == c.CommentIEN);
                        if (cr != null)
                            cr.DBFlag = RPCPrepareAction.Noaction;
                        else
                        {
                            cr = CommentRecords.FirstOrDefault(pc => pc.CommentIEN == 0 && pc.Narrative == c.Narrative);
                            if (cr != null)
                                cr.DBFlag = RPCPrepareAction.Noaction;
                        }
                    }           
                }
                else
                {
                    cmtV.DialogResult = false;
                }
                // Close, then Terminate, then drop both references; the closures hold these
                // objects until this point.
                cmtV.Close();
                cmtVM.Terminate();
                cmtVM = null;
                cmtV = null;
                // Announces CommentRecords and rebuilds Comments, which hides records flagged
                // Delete.
                NotifyPropertyChanged("CommentRecords");
                ShowFilteredComments();
            });

            // Raise the command
            cmtV.DataContext = cmtVM;
            // HostWindow owns the dialog, and ShowDialog blocks here until the callback closes it.
            cmtV.Owner = HostWindow;
            cmtV.ShowDialog();
        }

        /// <summary>
        /// Save Goal Note Command
        /// </summary>
        public ICommand SaveGoalNotesCommand
        {
            get
            {
                return GetCommand("SaveGoalNotesCommand", SaveGoalNotes);
            }
        }

        /// <summary>
        /// Opens a goal-note editor. The earliest shared goal note dated at or after the new
        /// instruction's EnteredDate becomes cLatest; its author, narrative, Id and DateEntered
        /// prefill the editor, and every ProviderInfo goal note on cLatest's calendar day is marked
        /// for replacement. Example: a new note at 10:00, with shared notes at 09:00 and 14:00 that
        /// day, picks 14:00, and all ProviderInfo notes from that day go into toBeRemoved.
        /// </summary>
        private void SaveGoalNotes(object param)
        {
            PlanningInstructionViewModel pivm = new PlanningInstructionViewModel(Problem.IEN);
            PlanningInstructionView piV = new PlanningInstructionView();

            pivm.PlanningInstruction.Problem = Problem;
            PlanningInstruction cLatest = new PlanningInstruction();
            List<PlanningInstruction> toBeRemoved = new List<PlanningInstruction>();
            // Checked first so the ordered FirstOrDefault below always finds an entry and cLatest
            // is never null.
            bool canRemove = Constants.Instance.LoginProviderLatestInfo.InUnitGoalNotes.Any(p => p.EnteredDate >= pivm.PlanningInstruction.EnteredDate);
            if (canRemove == true)
            {
                cLatest = Constants.Instance.LoginProviderLatestInfo.InUnitGoalNotes.Where(p => p.EnteredDate >= pivm.PlanningInstruction.EnteredDate).OrderBy(p => p.EnteredDate).FirstOrDefault();
                // Year, month and day are compared separately, so time of day is ignored.
                toBeRemoved = ProviderInfo.InUnitGoalNotes.Where(pi => pi.EnteredDate.Year == cLatest.EnteredDate.Year && pi.EnteredDate.Month == cLatest.EnteredDate.Month && pi.EnteredDate.Day == cLatest.EnteredDate.Day).ToList();
                pivm.PlanningInstruction.Author = cLatest.Author;
                pivm.PlanningInstruction.Narrative = cLatest.Narrative;
                pivm.PlanningInstruction.Id = cLatest.Id;
                pivm.PlanningInstruction.DateEntered = cLatest.DateEntered;
                piV.txtEditable.Text = pivm.PlanningInstruction.Narrative;
            }
            else
            {
                // With no such note the editor starts empty, authored by the signed-in provider.
                pivm.PlanningInstruction.Author = Constants.Instance.LoginProvider.Name;
            }
            PlanningInstructionView view = new PlanningInstructionView();
            view.Width = 1000;
            // Runs when the editor finishes; a non-null vm means the user saved.
            pivm.Init(vm =>
            {
                if (vm != null)
                {
                    view.DialogResult = true;
                    string header = "";
                    string footer = "";
                    header = "Goal Approvals";
                    footer = "Goal Approvals";
                    // When a workflow applies and planned approval is not yet set, a confirm
                    // dialog asks for it. Answering yes sets WorkflowPlannedApproval before
                    // Maintain runs, so the saved note carries it.
                    if (pivm.WorkflowApplied == true)
                    {
                        ConfirmDialogViewModel cvm;
                        // dlg starts null so the confirm callback can capture it. It is assigned
                        // before ShowDialog, so it is set by the time the callback closes it.
                        ConfirmDialogView dlg = null;
                        if (pivm.WorkflowPlannedApproval == false)
                        {

                            cvm = new ConfirmDialogViewModel("Workflow Options", "Plan Approval");
                            cvm.Init(cd => 
                            {
                                dlg.Close();
                                if (cd)
                                {
                                    pivm.WorkflowPlannedApproval = true;
                                }
                            });
                            dlg = new ConfirmDialogView();
                            dlg.DataContext = cvm;
                            dlg.CanClose = true;
                            dlg.Owner = this.HostWindow;
                            dlg.ShowDialog();
                        }
                    }
                    // Maintain returns the instruction to keep. Its third argument is false for a
                    // new record (IEN 0 or less) and null for an existing one.
                    pivm.PlanningInstruction =
                        pivm.PlanningInstruction.Maintain(header, footer,
                            pivm.PlanningInstruction.IEN <= 0 ? (bool?)false : null);

                    pivm.Terminate();
                    // Splitting on CRLF, CR or LF and rejoining with CRLF gives one line-break
                    // form for the text box: a, b and c separated by LF and CR come back separated
                    // by CRLF.
                    string[] texts = pivm.PlanningInstruction.Texts.Value?.Split(
                        new[] { "\r\n", "\r", "\n" },
                        StringSplitOptions.None);
                    if (view.txtEditable != null)
                        view.txtEditable.Text = pivm.PlanningInstruction.Texts.Value != null
                            ? string.Join("\r\n", texts)
                            : pivm.PlanningInstruction.Text;

                    //Update LoginProviderLatestInfo
                    if (Constants.Instance.LoginProviderLatestInfo.InUnitGoalNotes.Any(g => g.EnteredDate >= pivm.PlanningInstruction.EnteredDate))
                    {
                        // When any shared note is dated at or after the saved one, shared entries
                        // whose IEN is in toBeRemoved are removed first. The saved note is then
                        // inserted at the head of the list.
                        foreach (var t in toBeRemoved)
                        {
                            PlanningInstruction r = Constants.Instance.LoginProviderLatestInfo.InUnitGoalNotes.FirstOrDefault(p => p.IEN == t.IEN);
                            if (r != null)
                                Constants.Instance.LoginProviderLatestInfo.InUnitGoalNotes.Remove(r);
                        }
                    }
                    Constants.Instance.LoginProviderLatestInfo.InUnitGoalNotes.Insert(0, pivm.PlanningInstruction);

                    //Update the Latest Provider LatestInfo
                    if (Constants.Instance.ProviderLatestInfo.Provider.Name == pivm.PlanningInstruction.Author && pivm.PlanningInstruction.DBFlag != RPCPrepareAction.Edit)
                    {
                        // ProviderInfo changes only when the ProviderLatestInfo provider is the
                        // author. A non-edit save removes the same-day entries and inserts the
                        // saved note first; an edit removes the ProviderInfo entry with the same
                        // IEN and inserts nothing here.
                        if (ProviderInfo.InUnitGoalNotes.Any(g => g.EnteredDate >= pivm.PlanningInstruction.EnteredDate))
                        {
                            foreach (var t in toBeRemoved)
                            {
                                PlanningInstruction r = ProviderInfo.InUnitGoalNotes.FirstOrDefault(p => p.IEN == t.IEN);
                                if (r != null)
                                    ProviderInfo.InUnitGoalNotes.Remove(r);
                            }
                        }
                        ProviderInfo.InUnitGoalNotes.Insert(0, pivm.PlanningInstruction);
                    }
                    else if(Constants.Instance.ProviderLatestInfo.Provider.Name == pivm.PlanningInstruction.Author && pivm.PlanningInstruction.DBFlag == RPCPrepareAction.Edit)
                    {
                        PlanningInstruction r = ProviderInfo.InUnitGoalNotes.FirstOrDefault(p => p.IEN == pivm.PlanningInstruction.IEN);   
                        if(r!= null)
                            ProviderInfo.InUnitGoalNotes.Remove(r);
                    }
                }
                else
                {
                    // On cancel the editor text reverts to the instruction's Text.
                    view.txtEditable.Text = pivm.PlanningInstruction.Text;
                    view.DialogResult = false;
                }
                view.Close();
                // Only "CarePlanningActivities" is announced after a goal-note save.
                NotifyPropertyChanged("CarePlanningActivities");

              
            });
            // save command end

            // Raise the command
            view.DataContext = pivm;
            view.Owner = HostWindow;
            view.ShowDialog();
        }
        /// <summary>
        /// Save CarePlan Command
        /// </summary>
        public ICommand SaveCarePlanCommand
        {
            get
            {
                return GetCommand("SaveCarePlanCommand", SaveCarePlan);
            }
        }

        /// <summary>
        /// Same editor flow as SaveGoalNotes, over InUnitCarePlans, with "Care Plan Approvals" as
        /// header and footer.
        /// </summary>
        private void SaveCarePlan(object param)
        {
            PlanningInstructionViewModel pivm = new PlanningInstructionViewModel(Problem.IEN);
            PlanningInstructionView piV = new PlanningInstructionView();


            // The constructor's instruction is replaced by a fresh one with empty ReportText. The
            // EnteredDate used in the prefill search is therefore the one a new
            // PlanningInstruction holds.
            pivm.PlanningInstruction = new PlanningInstruction() { ReportText = "" };
            pivm.PlanningInstruction.Problem = Problem;
            PlanningInstruction cLatest = new PlanningInstruction();
            List<PlanningInstruction> toBeRemoved = new List<PlanningInstruction>();
            bool canRemove = Constants.Instance.LoginProviderLatestInfo.InUnitCarePlans.Any(p => p.EnteredDate >= pivm.PlanningInstruction.EnteredDate);
            if (canRemove == true)
            {
                cLatest = Constants.Instance.LoginProviderLatestInfo.InUnitCarePlans.Where(p => p.EnteredDate >= pivm.PlanningInstruction.EnteredDate).OrderBy(p => p.EnteredDate).FirstOrDefault();
                toBeRemoved = ProviderInfo.InUnitCarePlans.Where(pi => pi.EnteredDate.Year == cLatest.EnteredDate.Year && pi.EnteredDate.Month == cLatest.EnteredDate.Month && pi.EnteredDate.Day == cLatest.EnteredDate.Day).ToList();
                pivm.PlanningInstruction.Author = cLatest.Author;
                pivm.PlanningInstruction.Narrative = cLatest.Narrative;
                pivm.PlanningInstruction.Id = cLatest.Id;
                pivm.PlanningInstruction.DateEntered = cLatest.DateEntered;
                piV.txtEditable.Text = pivm.PlanningInstruction.Narrative;
            }
            else
            {
                pivm.PlanningInstruction.Author = Constants.Instance.LoginProvider.Name;
            }
            PlanningInstructionView view = new PlanningInstructionView();
            view.Width = 1000;
            pivm.Init(vm =>
            {
                if (vm != null)
                {
                    view.DialogResult = true;
                    string header = "";
                    string footer = "";
                    header = "Care Plan Approvals";
                    footer = "Care Plan Approvals";
                    if (pivm.WorkflowApplied == true)
                    {
                        ConfirmDialogViewModel cvm;
                        ConfirmDialogView dlg = null;
                        if (pivm.WorkflowPlannedApproval == false)
                        {

                            cvm = new ConfirmDialogViewModel("Workflow Options", "Plan Approval");
                            cvm.Init(cd =>
                            {
                                dlg.Close();
                                if (cd)
                                {
                                    pivm.WorkflowPlannedApproval = true;
                                }
                            });
                            dlg = new ConfirmDialogView();
                            dlg.DataContext = cvm;
                            dlg.CanClose = true;
                            dlg.Owner = this.HostWindow;
                            dlg.ShowDialog();

                        }
                    }
                    // As for goal notes, false marks a new record and null marks an existing one.
                    pivm.PlanningInstruction =
                        pivm.PlanningInstruction.Maintain(header, footer,
                            pivm.PlanningInstruction.IEN <= 0 ? (bool?)false : null);

                    pivm.Terminate();
                    string[] texts = pivm.PlanningInstruction.Texts.Value?.Split(
                        new[] { "\r\n", "\r", "\n" },
                        StringSplitOptions.None);
                    if (view.txtEditable != null)
                        view.txtEditable.Text = pivm.PlanningInstruction.Texts.Value != null
                            ? string.Join("\r\n", texts)
                            : pivm.PlanningInstruction.Text;


                    //Update LoginProviderLatestInfo
                    if (Constants.Instance.LoginProviderLatestInfo.InUnitCarePlans.Any(g => g.EnteredDate >= pivm.PlanningInstruction.EnteredDate))
                    {
                        // Same replace-then-insert-at-head step as for goal notes, on
                        // InUnitCarePlans.
                        foreach (var t in toBeRemoved)
                        {
                            PlanningInstruction r = Constants.Instance.LoginProviderLatestInfo.InUnitCarePlans.FirstOrDefault(p => p.IEN == t.IEN);
                            if (r != null)
                                Constants.Instance.LoginProviderLatestInfo.InUnitCarePlans.Remove(r);
                        }
                    }
                    Constants.Instance.LoginProviderLatestInfo.InUnitCarePlans.Insert(0, pivm.PlanningInstruction);

                    //Update the Latest Provider LatestInfo
                    if (Constants.Instance.ProviderLatestInfo.Provider.Name == pivm.PlanningInstruction.Author && pivm.PlanningInstruction.DBFlag != RPCPrepareAction.Edit)
                    {
                        // ProviderInfo.InUnitCarePlans follows the same author and edit rules as
                        // goal notes.
                        if (ProviderInfo.InUnitCarePlans.Any(g => g.EnteredDate >= pivm.PlanningInstruction.EnteredDate))
                        {
                            foreach (var t in toBeRemoved)
                            {
                                PlanningInstruction r = ProviderInfo.InUnitCarePlans.FirstOrDefault(p => p.IEN == t.IEN);
                                if (r != null)
                                    ProviderInfo.InUnitCarePlans.Remove(r);
                            }
                        }
                        ProviderInfo.InUnitCarePlans.Insert(0, pivm.PlanningInstruction);
                    }
                    else if (Constants.Instance.ProviderLatestInfo.Provider.Name == pivm.PlanningInstruction.Author && pivm.PlanningInstruction.DBFlag == RPCPrepareAction.Edit)
                    {
                        PlanningInstruction r = ProviderInfo.InUnitCarePlans.FirstOrDefault(p => p.IEN == pivm.PlanningInstruction.IEN);
                        if (r != null)
                            ProviderInfo.InUnitCarePlans.Remove(r);
                    }
                }
                else
                {
                    view.txtEditable.Text = pivm.PlanningInstruction.Text;
                    view.DialogResult = false;
                }

                view.Close();
                // Announces CarePlans so the care-plan lists re-query.
                NotifyPropertyChanged("CarePlans");
            });

            // Raise the command
            view.DataContext = pivm;
            view.Owner = HostWindow;
            view.ShowDialog();
        }
        /// <summary>
        /// Save  Visit Instruction command
        /// </summary>
        public ICommand SaveVisitInstructionCommand
        {
            get
            {
                return GetCommand("SaveVisitInstructionCommand", SaveVisitInstruction);
            }
        }

        /// <summary>
        /// Visit-instruction editor. The prefill search compares VisitDate and copies provider
        /// name, SNOMED concept ID and provider IEN from cLatest. Same-day entries are collected
        /// from Constants.Instance.ProviderLatestInfo rather than ProviderInfo. No workflow
        /// confirmation is asked.
        /// </summary>
        private void SaveVisitInstruction(object param)
        {
            VisitInstructionViewModel vivm = new VisitInstructionViewModel(Problem.IEN);
            VisitInstructionView viV = new VisitInstructionView();

            vivm.VisitInstruction.Problem = Problem;
            VisitInstruction cLatest = new VisitInstruction();
            List<VisitInstruction> toBeRemoved = new List<VisitInstruction>();
            // Guarding with Any means the ordered FirstOrDefault below always yields a cLatest.
            bool canRemove = Constants.Instance.LoginProviderLatestInfo.InUnitVisitInstructions.Any(p => p.VisitDate >= vivm.VisitInstruction.VisitDate);
            if (canRemove == true)
            {
                cLatest = Constants.Instance.LoginProviderLatestInfo.InUnitVisitInstructions.Where(p => p.VisitDate >= vivm.VisitInstruction.VisitDate).OrderBy(p => p.VisitDate).FirstOrDefault();
                toBeRemoved = Constants.Instance.ProviderLatestInfo.InUnitVisitInstructions.Where(vi => vi.VisitDate.Year == cLatest.VisitDate.Year && vi.VisitDate.Month == cLatest.VisitDate.Month && vi.VisitDate.Day == cLatest.VisitDate.Day).ToList();
                vivm.VisitInstruction.ProviderName = cLatest.ProviderName;
                vivm.VisitInstruction.SNOMEDConceptID = cLatest.SNOMEDConceptID;
                vivm.VisitInstruction.ProviderIEN = cLatest.ProviderIEN;
            }
            else
            {
                vivm.VisitInstruction.ProviderName = Constants.Instance.LoginProvider.Name;
            }
            VisitInstructionView view = new VisitInstructionView();
            
            view.Width = 1500;

            vivm.Init(vm =>
            {
                if (vm != null)
                {
                    view.DialogResult = true;
                    string header = "";
                    string footer = "";
                    header = "Visit Instructions";
                    footer = "Visit Instructions";
                    // false for a new instruction (IEN 0 or less), null for an existing one.
                    vivm.VisitInstruction =
                        vivm.VisitInstruction.Maintain(header, footer,
                            vivm.VisitInstruction.IEN <= 0 ? (bool?)false : null);

                    vivm.Terminate();
                    string[] texts = vivm.VisitInstruction.Texts.Value?.Split(
                       new[] { "\r\n", "\r", "\n" },
                       StringSplitOptions.None);

                   // The text goes to the open ConfigurableWindow titled "Visit Instructions", not
                   // to view. Dispatcher.Invoke runs the assignment on that window's UI thread.
                   var wLst =  WindowExtension.GetOpenWindows();
                   var win = wLst.FirstOrDefault(w =>
                       w.GetType().Name.Equals("ConfigurableWindow") &&
                       ((ConfigurableWindow) w).Title.Equals("Visit Instructions"));

                   win.Dispatcher.Invoke(new Action(() => (win as ConfigurableWindow).txtEditable.Text =
                         vivm.VisitInstruction.Texts.Value != null ? string.Join("\r\n", texts) : vivm.VisitInstruction.Text));

                    //Update LoginProviderLatestInfo
                    if (Constants.Instance.LoginProviderLatestInfo.InUnitVisitInstructions.Any(g => g.VisitDate >= vivm.VisitInstruction.VisitDate))
                    {
                        // Same-day shared entries are removed, matched by VisitDate, and the saved
                        // instruction is then inserted first.
                        foreach (var t in toBeRemoved)
                        {
                            VisitInstruction r = Constants.Instance.LoginProviderLatestInfo.InUnitVisitInstructions.FirstOrDefault(p => p.IEN == t.IEN);
                            if (r != null)
                                Constants.Instance.LoginProviderLatestInfo.InUnitVisitInstructions.Remove(r);
                        }
                    }
                    Constants.Instance.LoginProviderLatestInfo.InUnitVisitInstructions.Insert(0, vivm.VisitInstruction);

                    //Update the Latest Provider LatestInfo
                    if (Constants.Instance.ProviderLatestInfo.Provider.Name == vivm.VisitInstruction.ProviderName && vivm.VisitInstruction.DBFlag != RPCPrepareAction.Edit)
                    {
                        // ProviderInfo changes only when the ProviderLatestInfo provider's name
                        // equals the instruction's ProviderName, with the same edit rule as goal
                        // notes.
                        if (ProviderInfo.InUnitVisitInstructions.Any(g => g.VisitDate >= vivm.VisitInstruction.VisitDate))
                        {
                            foreach (var t in toBeRemoved)
                            {
                                VisitInstruction r = ProviderInfo.InUnitVisitInstructions.FirstOrDefault(p => p.IEN == t.IEN);
                                if (r != null)
                                    ProviderInfo.InUnitVisitInstructions.Remove(r);
                            }
                        }
                        ProviderInfo.InUnitVisitInstructions.Insert(0, vivm.VisitInstruction);
                    }
                    else if (Constants.Instance.ProviderLatestInfo.Provider.Name == vivm.VisitInstruction.ProviderName && vivm.VisitInstruction.DBFlag == RPCPrepareAction.Edit)
                    {
                        VisitInstruction r = ProviderInfo.InUnitVisitInstructions.FirstOrDefault(p => p.IEN == vivm.VisitInstruction.IEN);
                        if (r != null)
                            ProviderInfo.InUnitVisitInstructions.Remove(r);
                    }
                }
                else
                {
                    view.txtEditable.Text = vivm.VisitInstruction.Text;
                    view.DialogResult = false;
                }
                view.Close();
                // Announces VisitInstructions so the dependent lists re-query.
                NotifyPropertyChanged("VisitInstructions");
             
            });
            // save command end
            // Raise the command
            view.DataContext = vivm;
            view.Owner = HostWindow;
            view.ShowDialog();

        }

        /// <summary>
        /// Save OBNote Command
        /// </summary>
        public ICommand SaveOBNotesCommand
        {
            get
            {
                return GetCommand("SaveOBNotesCommand", SaveOBNote);
            }
        }

        /// <summary>
        /// Editor for notes held in InUnitOBNotes, titled "Other Notes"; the flow matches
        /// SaveGoalNotes step for step.
        /// </summary>
        private void SaveOBNote(object param)
        {
            PlanningInstructionViewModel pivm = new PlanningInstructionViewModel(Problem.IEN);
            PlanningInstructionView piV = new PlanningInstructionView();

            pivm.PlanningInstruction.Problem = Problem;
            PlanningInstruction cLatest = new PlanningInstruction();
            List<PlanningInstruction> toBeRemoved = new List<PlanningInstruction>();
            // Same EnteredDate guard and same-day collection as for goal notes, on the OB note
            // lists.
            bool canRemove = Constants.Instance.LoginProviderLatestInfo.InUnitOBNotes.Any(p => p.EnteredDate >= pivm.PlanningInstruction.EnteredDate);
            if (canRemove == true)
            {
                cLatest = Constants.Instance.LoginProviderLatestInfo.InUnitOBNotes.Where(p => p.EnteredDate >= pivm.PlanningInstruction.EnteredDate).OrderBy(p => p.EnteredDate).FirstOrDefault();
                toBeRemoved = ProviderInfo.InUnitOBNotes.Where(pi => pi.EnteredDate.Year == cLatest.EnteredDate.Year && pi.EnteredDate.Month == cLatest.EnteredDate.Month && pi.EnteredDate.Day == cLatest.EnteredDate.Day).ToList();
                pivm.PlanningInstruction.Author = cLatest.Author;
                pivm.PlanningInstruction.Narrative = cLatest.Narrative;
                pivm.PlanningInstruction.Id = cLatest.Id;
                pivm.PlanningInstruction.DateEntered = cLatest.DateEntered;
                piV.txtEditable.Text = pivm.PlanningInstruction.Narrative;
            }
            else
            {
                pivm.PlanningInstruction.Author = Constants.Instance.LoginProvider.Name;
            }

            PlanningInstructionView view = new PlanningInstructionView();
            view.Width = 1000;
            pivm.Init(vm =>
            {
                if (vm != null)
                {
                    view.DialogResult = true;
                    string header = "";
                    string footer = "";
                    header = "Other Notes";
                    footer = "Other Notes";
                    if (pivm.WorkflowApplied == true)
                    {
                        ConfirmDialogViewModel cvm;
                        ConfirmDialogView dlg = null;
                        if (pivm.WorkflowPlannedApproval == false)
                        {

                            cvm = new ConfirmDialogViewModel("Workflow Options", "Plan Approval");
                            cvm.Init(cd =>
                            {
                                dlg.Close();
                                if (cd)
                                {
                                    pivm.WorkflowPlannedApproval = true;
                                }
                            });
                            dlg = new ConfirmDialogView();
                            dlg.DataContext = cvm;
                            dlg.CanClose = true;
                            dlg.Owner = this.HostWindow;
                            dlg.ShowDialog();
                        }
                    }
                    pivm.PlanningInstruction =
                        pivm.PlanningInstruction.Maintain(header, footer,
                            pivm.PlanningInstruction.IEN <= 0 ? (bool?)false : null);

                    pivm.Terminate();
                    string[] texts = pivm.PlanningInstruction.Texts.Value?.Split(
                        new[] { "\r\n", "\r", "\n" },
                        StringSplitOptions.None);
                    if (view.txtEditable != null)
                        view.txtEditable.Text = pivm.PlanningInstruction.Texts.Value != null
                            ? string.Join("\r\n", texts)
                            : pivm.PlanningInstruction.Text;


                    //Update LoginProviderLatestInfo
                    if (Constants.Instance.LoginProviderLatestInfo.InUnitOBNotes.Any(g => g.EnteredDate >= pivm.PlanningInstruction.EnteredDate))
                    {
                        // Same-day OB notes are replaced, and the saved one is put first in the
                        // shared list.
                        foreach (var t in toBeRemoved)
                        {
                            PlanningInstruction r = Constants.Instance.LoginProviderLatestInfo.InUnitOBNotes.FirstOrDefault(p => p.IEN == t.IEN);
                            if (r != null)
                                Constants.Instance.LoginProviderLatestInfo.InUnitOBNotes.Remove(r);
                        }
                    }
                    Constants.Instance.LoginProviderLatestInfo.InUnitOBNotes.Insert(0, pivm.PlanningInstruction);

                    //Update the Latest Provider LatestInfo
                    if (Constants.Instance.ProviderLatestInfo.Provider.Name == pivm.PlanningInstruction.Author && pivm.PlanningInstruction.DBFlag != RPCPrepareAction.Edit)
                    {
                        // ProviderInfo.InUnitOBNotes follows the author and edit rules used for
                        // goal notes.
                        if (ProviderInfo.InUnitOBNotes.Any(g => g.EnteredDate >= pivm.PlanningInstruction.EnteredDate))
                        {
                            foreach (var t in toBeRemoved)
                            {
                                PlanningInstruction r = ProviderInfo.InUnitOBNotes.FirstOrDefault(p => p.IEN == t.IEN);
                                if (r != null)
                                    ProviderInfo.InUnitOBNotes.Remove(r);
                            }
                        }
                        ProviderInfo.InUnitOBNotes.Insert(0, pivm.PlanningInstruction);
                    }
                    else if (Constants.Instance.ProviderLatestInfo.Provider.Name == pivm.PlanningInstruction.Author && pivm.PlanningInstruction.DBFlag == RPCPrepareAction.Edit)
                    {
                        PlanningInstruction r = ProviderInfo.InUnitOBNotes.FirstOrDefault(p => p.IEN == pivm.PlanningInstruction.IEN);
                        if (r != null)
                            ProviderInfo.InUnitOBNotes.Remove(r);
                    }
                }
                else 
                {
                    view.txtEditable.Text = pivm.PlanningInstruction.Text;
                    view.DialogResult = false;
                }

                view.Close();
                // Announces "CarePlanningActivities", as the goal-note save does.
                NotifyPropertyChanged("CarePlanningActivities");
            });

            // Raise the command
            view.DataContext = pivm;
            view.Owner = HostWindow;
            view.ShowDialog();
        }
        #endregion

        #region Workflow Commands
        public ICommand CompleteWorkflowCommand
        {
            get
            {
                return GetCommand("CompleteWorkflowCommand", CompleteWorkflow);
            }
        }


        /// <summary>
        /// Opens CarePlanDeleteView. When it returns a non-null result, the dialog's LogicalDelete,
        /// DeleteType and OtherReason go to a Discontinue method chosen by SelectedGridColumn. "LG"
        /// and "LC" pass a null item, and any other column value does nothing.
        /// </summary>
        private void CompleteWorkflow(object param)
        {
            CarePlanDeleteViewModel vm = new CarePlanDeleteViewModel();
            CarePlanDeleteView dlg = new CarePlanDeleteView();

            vm.Init(pr =>
            {
                // The dialog is closed first, whatever the outcome.
                dlg.Close();
                if (pr != null)
                {
                    if (SelectedGridColumn == "VI")
                    {
                        DiscontinueVisitInstruction(SelectedVisitInstruction, vm.LogicalDelete, vm.DeleteType, vm.OtherReason);
                    }
                    else if (SelectedGridColumn == "OB")
                    {
                        DiscontinueOBNote(SelectedOBNote, vm.LogicalDelete, vm.DeleteType, vm.OtherReason);
                    }
                    else if (SelectedGridColumn == "GN")
                    {
                        DiscontinueCarePlan(SelectedGoalNote, vm.LogicalDelete, vm.DeleteType, vm.OtherReason);
                    }
                    else if(SelectedGridColumn == "LG")
                    {
                        DiscontinueCarePlan(null, vm.LogicalDelete, vm.DeleteType, vm.OtherReason);
                    }
                    else if (SelectedGridColumn == "CP")
                    {
                        DiscontinueCarePlan(SelectedCarePlan, vm.LogicalDelete, vm.DeleteType, vm.OtherReason);
                    }
                    else if (SelectedGridColumn == "LC")
                    {
                        DiscontinueCarePlan(null, vm.LogicalDelete, vm.DeleteType, vm.OtherReason);
                    }
                }
                
            });
            dlg.DataContext = vm;
            dlg.Owner = HostWindow;
            dlg.ShowDialog();
            return;
        }
        

        public ICommand InactivateCarePlanCommand
        {
            get
            {
                return GetCommand("InactivateCarePlanCommand", InactivateCarePlan);
            }
        }

        /// <summary>
        /// Asks for confirmation, then sets the status of the selected goal note ("GN") or care
        /// plan ("CP") to "I" with the dialog's comment; "VI" does nothing. After any confirmed
        /// choice the problem is reloaded and every list is announced.
        /// </summary>
        private void InactivateCarePlan(object param)
        {
            ConfirmDialogViewModel vm = new ConfirmDialogViewModel("Dialog", "Are you sure?");
            ConfirmDialogView dlg = new ConfirmDialogView();

            vm.Init(cd =>
            {
                dlg.Close();
                if (cd)
                {
                    // Variable names differ between cases (or/o, pi/p, pix/px) because all switch
                    // sections share one scope in C#.
                    switch (SelectedGridColumn) {
                        case "VI":
                            break;
                        case "GN":
                            // The local copies are removed from both shared lists whether or not
                            // the status change succeeds.
                            OperationResult or = ProblemRepos.ChangeCarePlanStatus(SelectedGoalNote, "I", vm.Comment);
                            PlanningInstruction pi = Constants.Instance.LoginProviderLatestInfo.InUnitGoalNotes.FirstOrDefault(g => g.IEN == SelectedGoalNote.IEN);
                            if (pi != null)
                                Constants.Instance.LoginProviderLatestInfo.InUnitGoalNotes.Remove(pi);
                            PlanningInstruction pix = ProviderInfo.InUnitGoalNotes.FirstOrDefault(g => g.IEN == SelectedGoalNote.IEN);
                            if (pix != null)
                                ProviderInfo.InUnitGoalNotes.Remove(pix);
                            // A null StatusOk counts as failure. On success, if ProviderInfo has
                            // no goal notes left but the shared list still has some, the shared
                            // list's first entry is copied in so ProviderInfo is not left empty.
                            if (or.StatusOk??false)
                            {
                                if (ProviderInfo.InUnitGoalNotes.Count == 0 && Constants.Instance.LoginProviderLatestInfo.InUnitGoalNotes.Count > 0)
                                    ProviderInfo.InUnitGoalNotes.Add(Constants.Instance.LoginProviderLatestInfo.InUnitGoalNotes[0]);
                            }
                            else
                            {
                                ShowMessage(or.Message, "Error Inactivating Goal Note");
                            }

                            break;
                        case "CP":
                            OperationResult o = ProblemRepos.ChangeCarePlanStatus(SelectedCarePlan, "I", vm.Comment);
                            PlanningInstruction p = Constants.Instance.LoginProviderLatestInfo.InUnitCarePlans.FirstOrDefault(c => c.IEN == SelectedCarePlan.IEN);
                            if (p != null)
                                Constants.Instance.LoginProviderLatestInfo.InUnitCarePlans.Remove(p);
                            PlanningInstruction px = ProviderInfo.InUnitCarePlans.FirstOrDefault(c => c.IEN == SelectedCarePlan.IEN);
                            if (px != null)
                                ProviderInfo.InUnitCarePlans.Remove(px);
                            if (o.StatusOk??false)
                            {
                                // Same refill rule as for goal notes, on the care-plan lists.
                                if (ProviderInfo.InUnitCarePlans.Count == 0 && Constants.Instance.LoginProviderLatestInfo.InUnitCarePlans.Count > 0)
                                    ProviderInfo.InUnitCarePlans.Add(Constants.Instance.LoginProviderLatestInfo.InUnitCarePlans[0]);
                            }
                            else
                            {
                                // On failure the repository's message is shown, and the reload
                                // below still runs.
                                ShowMessage(o.Message, "Error Inactivating Care Plan");
                            }
                            break;
                    }
                    // Reloads the problem, rebuilds the ProviderInfo displays, then announces each
                    // list so bound views re-query.
                    Problem = MVM.LoadProblem(Problem);
                    RePopulateCVGs();
                    NotifyPropertyChanged("GoalNotes");
                    NotifyPropertyChanged("CarePlans");
                    NotifyPropertyChanged("VisitInstructions");
                    NotifyPropertyChanged("OBNotes");
                    NotifyPropertyChanged("CarePlanningActivities");
                    NotifyPropertyChanged("Problem");
                }
                return;
            });
            dlg.DataContext = vm;
            dlg.Owner = HostWindow;
            dlg.ShowDialog();
            
        }
        #endregion

        #region Delete Commands

        /// <summary>
        /// Delete Carepian Cmd(5/29/2021)
        /// </summary>
        public ICommand DeleteCarePlanCommand
        {
            get
            {
                return GetCommand("DeleteCarePlanCommand", DeleteCarePlan);
            }
        }

        /// <summary>
        /// Delete counterpart of CompleteWorkflow. The same column codes route to
        /// DeleteVisitInstruction, DeleteOBNote, or the DeleteCarePlan overload that takes a
        /// record, which is told apart from this handler by its parameters.
        /// </summary>
        private void DeleteCarePlan(object param)
        {
            CarePlanDeleteViewModel vm = new CarePlanDeleteViewModel();
            CarePlanDeleteView dlg = new CarePlanDeleteView();

            vm.Init(pr =>
            {
                dlg.Close();
                if (pr != null)
                {
                    if (SelectedGridColumn == "VI")
                    {
                        DeleteVisitInstruction(SelectedVisitInstruction, vm.LogicalDelete, vm.DeleteType, vm.OtherReason);
                    }
                    else if (SelectedGridColumn == "OB")
                    {
                        DeleteOBNote(SelectedOBNote, vm.LogicalDelete, vm.DeleteType, vm.OtherReason);
                    }
                    else if (SelectedGridColumn == "GN")
                    {
                        // After deleting, the goal note is removed from both shared lists, and
                        // ProviderInfo is refilled from the shared list's first entry if it became
                        // empty. No operation result is checked here.
                        DeleteCarePlan(SelectedGoalNote, vm.LogicalDelete, vm.DeleteType, vm.OtherReason);
                        //Updating the ProviderInUnitInfo (05/27/21)
                        PlanningInstruction pi = Constants.Instance.LoginProviderLatestInfo.InUnitGoalNotes.FirstOrDefault(p => p.IEN == SelectedGoalNote.IEN);
                        if (pi != null)
                            Constants.Instance.LoginProviderLatestInfo.InUnitGoalNotes.Remove(pi);
                        PlanningInstruction pix = ProviderInfo.InUnitGoalNotes.FirstOrDefault(p => p.IEN == SelectedGoalNote.IEN);
                        if (pix != null)
                            ProviderInfo.InUnitGoalNotes.Remove(pix);
                        if (ProviderInfo.InUnitGoalNotes.Count == 0 && Constants.Instance.LoginProviderLatestInfo.InUnitGoalNotes.Count > 0)
                            ProviderInfo.InUnitGoalNotes.Add(Constants.Instance.LoginProviderLatestInfo.InUnitGoalNotes[0]);
                    }
                    else if(SelectedGridColumn == "LG")
                    {
                        DeleteCarePlan(null, vm.LogicalDelete, vm.DeleteType, vm.OtherReason);
                    }
                    else if (SelectedGridColumn == "CP")
                    {
                        // Same list cleanup as the goal-note branch, on the care-plan lists.
                        DeleteCarePlan(SelectedCarePlan, vm.LogicalDelete, vm.DeleteType, vm.OtherReason);
                        //Updating the ProviderInUnitInfo (05/27/21)
                        PlanningInstruction pi = Constants.Instance.LoginProviderLatestInfo.InUnitCarePlans.FirstOrDefault(p => p.IEN == SelectedCarePlan.IEN);
                        if (pi != null)
                            Constants.Instance.LoginProviderLatestInfo.InUnitCarePlans.Remove(pi);
                        PlanningInstruction pix = ProviderInfo.InUnitCarePlans.FirstOrDefault(p => p.IEN == SelectedCarePlan.IEN);
                        if (pix != null)
                            ProviderInfo.InUnitCarePlans.Remove(pix);
                        if (ProviderInfo.InUnitCarePlans.Count == 0 && Constants.Instance.LoginProviderLatestInfo.InUnitCarePlans.Count > 0)
                            ProviderInfo.InUnitCarePlans.Add(Constants.Instance.LoginProviderLatestInfo.InUnitCarePlans[0]);
                    }
                    else if (SelectedGridColumn == "LC")
                    {
                        DeleteCarePlan(null, vm.LogicalDelete, vm.DeleteType, vm.OtherReason);
                    }
                }

            });
            dlg.DataContext = vm;
            dlg.Owner = HostWindow;
            dlg.ShowDialog();
            return;
        }
        #endregion
        #region Set Defaults for QualifierSelectionViewModel

        /// <summary>
        /// Picker defaults start as empty lists, so bindings have lists before OnLoaded assigns the
        /// loaded qualifier records.
        /// </summary>
        public List<QualifierRecord> SAccompanyings { get; set; } = new List<QualifierRecord>();
        public List<QualifierRecord> SAcuities {get;set;} = new List<QualifierRecord>(); 
        public List<QualifierRecord> SCausatives {get;set;} = new List<QualifierRecord>(); 
        public List<QualifierRecord> SDurations {get;set;} = new List<QualifierRecord>();       
        public List<QualifierRecord> SEpisodicities {get;set;} = new List<QualifierRecord>(); 
        public List<QualifierRecord> SLaterality{get;set;} = new List<QualifierRecord>(); 
        public List<QualifierRecord> SLikelihoods{get;set;} = new List<QualifierRecord>(); 
        public List<QualifierRecord> SRelated {get;set;} = new List<QualifierRecord>(); 
        public List<QualifierRecord> SSeverities {get;set;} = new List<QualifierRecord>();
        #endregion
        #region Management
        /// <summary>
        /// Keeps education records whose EdProvided is not in IncludedEdNames, then joins back to
        /// LoadedEducationRecords by Topic. Each kept record therefore expands to every loaded
        /// record sharing its topic.
        /// </summary>
        public List<EducationRecord> FilteredEducationRecords
        {
            get
            {
                return EducationRecords.Where(e => !Constants.Instance.IncludedEdNames.Contains(e.EdProvided)).Join(Constants.Instance.LoadedEducationRecords,
                   top => top.Topic, lt => lt.Topic, (top, lt) => lt).ToList();
                
            }
        }
        /// <summary>
        /// Runs when the view loads: points each picker default at its loaded qualifier list and
        /// builds Comments. Problem must already be set, because ShowFilteredComments reads its
        /// IEN.
        /// </summary>
        public override void OnLoaded()
        {
            SAccompanyings = Constants.Instance.LoadedAccompanyingQualifierRecords;
            SAcuities = Constants.Instance.LoadedAcuityQualifierRecords;
            SCausatives = Constants.Instance.LoadedCausativeSubstanceQualifierRecords;
            SDurations = Constants.Instance.LoadedDurationQualifierRecords;
            SEpisodicities = Constants.Instance.LoadedEpisodicityQualifierRecords;
            SLaterality = Constants.Instance.LoadedLateralityQualifierRecords;
            SLikelihoods = Constants.Instance.LoadedLikelihoodQualifierRecords;
            SRelated = Constants.Instance.LoadedRelatedQualifierRecords;
            SSeverities = Constants.Instance.LoadedSeverityQualifierRecords;
            ShowFilteredComments();
        }

        public void ShowFilteredComments()
        {
            // Records flagged Delete are left out, so a pending deletion disappears from the view
            // before it is written.
            Comments = CommentRecords.Where(c => c.ProblemIEN == Problem.IEN && c.DBFlag != RPCPrepareAction.Delete).ToList();
            NotifyPropertyChanged("Comments");
        }
        // Methods invoked from the context menu
        public override void CopyProblem(bool withDependants, Action callback)
        {
            // Converts this view model with AsProblemViewModel and copies it through MVM; callback
            // runs once CopyProblem returns.
            ProblemViewModel vm = this.AsProblemViewModel();
            MVM.CopyProblem(vm);
            callback.Invoke();
        }

        /// <summary>
        /// Passes straight to the base implementation, as do the list-based split and the merge
        /// below.
        /// </summary>
        public override void EquateProblem(ProblemViewModel problem, bool withAmend, Action callback)
        {
            base.EquateProblem(problem, withAmend, callback);
        }

        /// <summary>
        /// callback runs only when the result is non-null and its Status is true. An unsuccessful
        /// result shows a notification, an exception shows an error, and progress messages go to
        /// the CompositionClient status line.
        /// </summary>
        public override void SplitProblemOff(ProblemViewModel problem, string narrative, bool withDependants, bool withAmend, Action callback)
        {
            ProblemViewModel vm = this.AsProblemViewModel();
            MVM.SplitProblemOff(vm, narrative, withDependants, withAmend).Notify(res =>
                {
                    if (res == null || !res.Status)
                    {
                        ShowMessage("Add POV with new problem is not successful", "Notification");
                        return;
                    }
                    callback();
                })
                .OnError(ex => this.ShowErrorMessage("Failed to split off this problem: " + ex.Message))
                .OnProgress(p => CompositionClient.ShowStatus(p.Message));
        }

        public override void SplitProblemOff(List<ProblemViewModel> problems, bool withDependants, bool withAmend, Action callback)
        {
            base.SplitProblemOff(problems, withDependants, withAmend, callback);
        }

        public override void MergeProblems(List<ProblemViewModel> problems, bool withDependants, bool withAmend, Action callback)
        {
            base.MergeProblems(problems, withDependants, withAmend, callback);
        }
        #endregion

        #region Private
        public ICommand RefreshScreenUsingGroupCommand
        {
            get
            {
                return GetCommand("RefreshScreenUsingGroupCommand", RefreshScreen);
            }
        }

        /// <summary>
        /// Problem is reloaded before the rebuild, which passes this view model to MVM.
        /// </summary>
        public void RefreshScreen(object param)
        {
            Problem = MVM.LoadProblem(Problem);
            RePopulateCVGs();
        }

        /// <summary>
        /// Rebuilds every ProviderInfo display list. It loads instructions for the selected detail
        /// group and sets display fields on each visit instruction, goal note, care plan, OB note
        /// and consult. It then rebuilds the per-day latest lists, filters orders and active
        /// problems, and resyncs the selection flags before announcing all properties.
        /// </summary>
        private void RePopulateCVGs()
        {
            string type = "";
            string name = "";
            string code = "";
            // Only the first selected group counts; with none selected, type, name and code stay
            // empty strings.
            var group = ProviderInfo.ProblemDetailGroupSelection.FirstOrDefault(g => g.IsSelected);
            if (group != null)
            {
                type = group.GroupType;
                name = group.GroupName;
                code = group.GroupCode;
            }
            // Loads the signed-in provider's instructions into this view model, filtered by the
            // selected group.
            MVM.LoadProviderInstructions(this, Constants.Instance.LoginProvider.Name, name, type, code, true);

            IEnumerable<object> groupedData = null;

            foreach (VisitInstruction v in ProviderInfo.InUnitVisitInstructions)
            {
                // VisitDateD keeps only the date part, so later sorting ignores time of day.
                v.VisitDateD = v.VisitDate.Date;
                // The problem code goes to both the item and its active value. The description is
                // copied only when problem, description and code are all present.
                v.ProblemCode = v.ActiveProblemCode = v.Problem?.Code;
                if (v.Problem != null && v.Problem.Description != null &&
                    v.Problem.Code != null)
                {
                    v.ProblemDescription = v.ActiveProblemDescription =
                        v.Problem.Description;
                }

                v.MethodSubItemName = v.Methods;
                v.VisitInstructionId = v.IEN;
                // An instruction tied to a visit (VisitIEN above 0) starts as its own active
                // entry; the next pass may point it at another instruction from the same visit.
                if (v.VisitIEN > 0)
                {
                    v.ActiveVisitInstructionId = v.IEN;
                    v.ActiveVisitInstructionDateD = v.VisitDateD;
                }
                // Display flags are reset on every rebuild, so checked state from an earlier pass
                // does not carry over.
                v.IsCyclableItem =
                    false;
                v.IsNaNItem =
                    true;
                v.IsRange = false;
                v.ItemToolTip =
                    v.ProviderNarrative;
                v.IsChecked = false;
            }

            // Newest date first. The sequence is lazy and is only enumerated by the loop below.
            groupedData = ProviderInfo.InUnitVisitInstructions.OrderByDescending(v => v.VisitDateD);

            foreach (VisitInstruction v in groupedData)
            {
                // Unlinked instructions point to themselves. Linked ones take the first
                // instruction in InUnitVisitInstructions with the same VisitIEN. Example: IENs 7
                // and 9 both have VisitIEN 40 and 7 is listed first, so both get
                // ActiveVisitInstructionId 7 and 7's date.
                if (v.VisitIEN <= 0)
                {
                    v.ActiveVisitInstructionDateD =
                        v.VisitDateD;
                    v.ActiveVisitInstructionId =
                        v.IEN;
                    v.ActiveProblemCode =
                        v.ProblemCode;
                    v.ActiveProblemDescription =
                        v.ProblemDescription;
                }
                else
                {
                    var avi =
                        ProviderInfo.InUnitVisitInstructions.FirstOrDefault(avix => avix.VisitIEN == v.VisitIEN);
                    if (avi != null)
                    {
                        v.ActiveVisitInstructionDateD =
                            avi.VisitDateD;
                        v.ActiveVisitInstructionId =
                            avi.IEN;
                    }
                    else
                    {
                        v.ActiveVisitInstructionDateD =
                            v.VisitDateD;
                        v.ActiveVisitInstructionId =
                            v.IEN;
                    }

                    // The active problem comes from the first same-visit instruction that has a
                    // problem code; if none has one, the values from the first pass stay.
                    var aviItem =
                        ProviderInfo.InUnitVisitInstructions.FirstOrDefault(
                            avix => avix.VisitIEN == v.VisitIEN && avix.Problem != null && avix.Problem.Code != null);
                    if (aviItem != null)
                    {
                        v.ActiveProblemCode = aviItem.Problem.Code;
                        v.ActiveProblemDescription = aviItem.Problem.Description;
                    }
                }
            }

            // Goal notes, care plans and OB notes are each their own active entry, dated by
            // EnteredDate without its time.
            foreach (PlanningInstruction v in ProviderInfo.InUnitGoalNotes)
            {
                v.ActivePlanningInstructionId = v.IEN;
                v.ActivePlanningInstructionDateD = v.EnteredDate.Date;
                v.ProblemCode = v.ActiveProblemCode = v.Problem?.Code;
                if (v.Problem != null && v.Problem.Description != null && v.Problem.Code != null)
                {
                    v.ProblemDescription = v.ActiveProblemDescription = v.Problem.Description;
                    v.ActiveProblemDescription = v.Problem.Description;
                }

                v.PlanningInstructionId = v.IEN;
                v.IsCyclableItem = false;
                v.IsNaNItem = true;
                v.IsRange = false;
                v.ItemToolTip = v.ProviderNarrative;
                v.IsChecked = false;
            }

            foreach (PlanningInstruction v in ProviderInfo.InUnitCarePlans)
            {
                v.ActivePlanningInstructionId = v.IEN;
                v.ActivePlanningInstructionDateD = v.EnteredDate.Date;
                v.ProblemCode = v.ActiveProblemCode = v.Problem?.Code;
                if (v.Problem != null && v.Problem.Description != null && v.Problem.Code != null)
                {
                    v.ProblemDescription = v.ActiveProblemDescription = v.Problem.Description;
                    v.ActiveProblemDescription = v.Problem.Description;
                }

                v.PlanningInstructionId = v.IEN;
                v.IsCyclableItem = false;
                v.IsNaNItem = true;
                v.IsRange = false;
                v.ItemToolTip = v.ProviderNarrative;
                v.IsChecked = false;
            }

            foreach (PlanningInstruction v in ProviderInfo.InUnitOBNotes)
            {
                v.ActivePlanningInstructionId = v.IEN;
                v.ActivePlanningInstructionDateD = v.EnteredDate.Date;
                v.ProblemCode = v.ActiveProblemCode = v.Problem?.Code;
                if (v.Problem != null && v.Problem.Description != null && v.Problem.Code != null)
                {
                    v.ProblemDescription = v.ActiveProblemDescription = v.Problem.Description;
                    v.ActiveProblemDescription = v.Problem.Description;
                }

                v.PlanningInstructionId = v.IEN;
                v.IsCyclableItem = false;
                v.IsNaNItem = true;
                v.IsRange = false;
                v.ItemToolTip = v.ProviderNarrative;
                v.IsChecked = false;
            }

            // LatestGoalNotes is rebuilt from scratch. Walking the notes newest date first, each
            // note not yet listed adds the first InUnitGoalNotes entry from the same calendar day.
            groupedData = ProviderInfo.InUnitGoalNotes.OrderByDescending(v => v.ActivePlanningInstructionDateD);
            ProviderInfo.LatestGoalNotes.Clear();
            PlanningInstruction gLatest = null;
            if (groupedData != null)
            {
                foreach (PlanningInstruction v in groupedData)
                {
                    // The already-listed check applies only after the first pass, once gLatest has
                    // been set.
                    if (gLatest != null && ProviderInfo.LatestGoalNotes.Any(l => l.IEN == v.IEN))
                        continue;
                    var pi = ProviderInfo.InUnitGoalNotes.Where(x => x.EnteredDate.Year == v.EnteredDate.Year && x.EnteredDate.Month == v.EnteredDate.Month && x.EnteredDate.Day == v.EnteredDate.Day);
                    gLatest = pi.FirstOrDefault();
                    if (gLatest != null)
                    {
                        ProviderInfo.LatestGoalNotes.Add(gLatest);
                    }

                    // Active problem fields are reset from the note's own problem when that
                    // problem has a code.
                    if (v.Problem != null && v.Problem.Code != null)
                    {
                        v.ActiveProblemCode = v.Problem.Code;
                        v.ActiveProblemDescription = v.Problem.Description;
                    }
                }
            }

            // Same per-day latest rule, applied to care plans.
            groupedData = ProviderInfo.InUnitCarePlans.OrderByDescending(v => v.ActivePlanningInstructionDateD);
            ProviderInfo.LatestCarePlans.Clear();
            gLatest = null;
            if (groupedData != null)
            {
                foreach (PlanningInstruction v in groupedData)
                {
                    if (gLatest != null && ProviderInfo.LatestCarePlans.Any(l => l.IEN == v.IEN))
                        continue;
                    var pi = ProviderInfo.InUnitCarePlans.Where(x => x.EnteredDate.Year == v.EnteredDate.Year && x.EnteredDate.Month == v.EnteredDate.Month && x.EnteredDate.Day == v.EnteredDate.Day);
                    gLatest =
                        pi.FirstOrDefault();
                    if (gLatest != null)
                    {
                        ProviderInfo.LatestCarePlans.Add(gLatest);
                    }

                    if (v.Problem != null && v.Problem.Code != null)
                    {
                        v.ActiveProblemCode = v.Problem.Code;
                        v.ActiveProblemDescription = v.Problem.Description;
                    }
                }
            }

            // OB notes get no latest list; only their active problem fields are refreshed.
            groupedData = ProviderInfo.InUnitOBNotes.OrderByDescending(v => v.ActivePlanningInstructionDateD);
            if (groupedData != null)
            {
                foreach (PlanningInstruction v in groupedData)
                {
                    if (v.Problem != null && v.Problem.Code != null)
                    {
                        v.ActiveProblemCode = v.Problem.Code;
                        v.ActiveProblemDescription = v.Problem.Description;
                    }
                }
            }

            // Consults use ReferenceNumber as both ServiceId and ActiveServiceId, the date part of
            // ConsultDate as their active date, the Ordered text as tooltip and Name as header.
            foreach (Service v in ProviderInfo.Services)
            {
                v.ActiveServiceId = v.ReferenceNumber;
                v.ActiveServiceDateD = v.ConsultDate.Date;
                v.ProblemCode = v.ActiveProblemCode = v.Problem?.Code;
                if (v.Problem != null && v.Problem.Description != null && v.Problem.Code != null)
                {
                    v.ProblemDescription = v.ActiveProblemDescription = v.Problem.Description;
                    v.ActiveProblemDescription = v.Problem.Description;
                }

                v.ServiceId = v.ReferenceNumber;
                v.IsCyclableItem = false;
                v.IsNaNItem = true;
                v.ItemToolTip = v.ItemToolTip = v.Ordered;
                v.HeaderText = v.Name;
                v.IsChecked = false;
            }

            if (ProviderInfo.Services != null)
            {
                groupedData = from g in ProviderInfo.Services
                              orderby g.ActiveServiceDateD descending
                              select g;
            }

            // LatestServices follows the same per-day rule, with ServiceId deciding whether a
            // consult is already listed.
            ProviderInfo.LatestServices.Clear();
            Service sLatest = null;
            if (groupedData != null)
            {
                foreach (Service v in groupedData)
                {
                    if (sLatest != null && ProviderInfo.LatestServices.Any(l => l.ServiceId == v.ServiceId))
                        continue;
                    var pi = ProviderInfo.Services.Where(x => x.ConsultDate.Year == v.ConsultDate.Year && x.ConsultDate.Month == v.ConsultDate.Month && x.ConsultDate.Day == v.ConsultDate.Day);
                    sLatest = pi.FirstOrDefault();
                    if (sLatest != null)
                    {
                        ProviderInfo.LatestServices.Add(sLatest);
                    }

                    if (v.Problem != null && v.Problem.Code != null)
                    {
                        v.ActiveProblemCode = v.Problem.Code;
                        v.ActiveProblemDescription = v.Problem.Description;
                    }
                }
            }

            // Orders are taken highest ActiveOrderId first and kept only when
            // SNOMEDCodingMapping.IsSNOMED4 accepts the code; Contains stops the same order being
            // added twice.
            var sortedData =
                from grp in ProviderInfo.InUnitOrders
                orderby grp.ActiveOrderId descending
                select grp;
            ProviderInfo.LatestOrders.Clear();
            foreach (OrdersDisplay g in sortedData)
            {
                if (g != null && SNOMEDCodingMapping.Instance.IsSNOMED4(g.Code) && !ProviderInfo.LatestOrders.Contains(g))
                {
                    ProviderInfo.LatestOrders.Add(g);
                }
            }

            // Only POVs whose Code starts with "S", with duplicates removed, are passed to
            // GetActiveUnitProblems.
            List<ProviderProblemInfo> ppiL =
                    ProviderInfo.ActivePOVs.Where(p => p.Code.StartsWith("S")).Distinct().ToList();

            ProviderInfo.ActiveProblems = MVM.GetActiveUnitProblems(ppiL);

            // Selection flags are recomputed from the stored selected codes and group names, so
            // the check boxes match ProviderInfo's saved choices.
            foreach (ProblemStatusDisplay p in ProviderInfo.ProblemStatusDisp)
            {
                p.IsSelected = ProviderInfo.SelectedProblemStatusDisp.Any(k => k == p.Code);
            }

            foreach (COWCGRPDisplay c in ProviderInfo.COWCGRPDisp)
            {
                c.IsSelected = ProviderInfo.SelectedCOWCGRPDisp.Any(k => k == c.GroupName);
            }

            foreach (ProvProbStatDisplay c in ProviderInfo.ProvProblemStatusDisp)
            {
                c.IsSelected = ProviderInfo.SelectedProvProblemStatus.Any(k => k == c.Code);
            }

            // Passing an empty name announces a change to every property, so every computed list
            // here re-queries.
            NotifyPropertyChanged(string.Empty);
        }
        #endregion

    }
}
