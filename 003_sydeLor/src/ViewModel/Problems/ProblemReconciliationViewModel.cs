/*
 * Reconciles a patient's problem list by comparing records from an incoming care document
 * (SourceItems) with the local list (RpmsItems). Decisions are collected in ReconciledItems. The
 * commands open modal dialogs one record at a time, and each dialog's close callback writes an
 * action code onto a reconciled record found through the FindReconciled overloads. Concept-code
 * duplicate checks scan RpmsItems before a source problem is added. AcceptReconciliation registers
 * every reconciled record with the shared signing tracker, and ProcessSignedItems saves the whole
 * list. ReloadRpmsData rebuilds both local lists asynchronously and can carry unsigned decisions
 * across the reload.
 */
using sydeLor.ViewModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using System.Threading;
using System.Text;

using System.Windows;
using sydeLor.Model;
using sydeLor.Model.Document;
using sydeLor.Model.Problems;
using sydeLor.Util;
using sydeLor.ViewModel;
using MSC.VC.Common;
using MSC.VC.Common.Extensions;
using CDACommon.Debug;
using CDACommon.Service.Message;
using NORVOTRO.View;
using sydeLor.Service.ProblemSupport;
using static sydeLor.Service.ESig;
using BEHESigService;
using sydeLor.Service;
using CDACommon.Extensions;
using CDACommon.VueCentric;
using ProblemStatus = NORVOTRO.Model.ProblemStatus;

namespace sydeLor.ViewModel.Problems
{
    public class ProblemReconciliationViewModel : ReconcilableBase<RpmsProblemRecord, SourceProblemRecord, ReconciledProblemRecord>, ISnomedDupeChecker, IProvideReconcileCommands
    {
        /// <summary>
        /// Set once by the constructor and used only by ReloadRpmsData to fetch the patient's local
        /// problem records.
        /// </summary>
        private sydeLor.Service.IRecordDataProvider<RpmsProblemRecord> _recordProvider;

        public ProblemReconciliationViewModel(sydeLor.Service.IRecordDataProvider<RpmsProblemRecord> recordProvider)
        {
            this._recordProvider = recordProvider;
        }


        public ICommand RpmsChangeCommand
        {
            get
            {
                // The selection is read when the command executes, so the edit acts on whatever is
                // selected at that moment.
                return RpmsCommand("RpmsChangeCommand",
                (cp => EditProblems(SelectedRpmsItems)));
            }
        }

        public ICommand RpmsDeleteCommand
        {
            get
            {
                // Enablement comes from CanDeleteRpmsProblems; the per-record visit checks are
                // repeated inside DeleteRpmsProblems.
                return GetCommand("RpmsDeleteCommand",
                    (x => DeleteRpmsProblems(SelectedRpmsItems)),
                    () => CanDeleteRpmsProblems(),
                    "UnlockedVisitSelected", "SelectedRpmsItem");
            }
        }

        public ICommand RpmsAddCommand
        {
            get
            {
                return RequiresVisitCommand("RpmsAddCommand",
                    ReconciledAddProblem);
            }
        }

        public ICommand SourceAddCommand
        {
            get
            {
                return SourceCommand("SourceAddCommand",
                     SourceProbAdd);
            }
        }

        public ICommand ReconciledProblemsCancelCommand
        {
            get
            {
                // Cancel is available only for an unlocked visit with at least one reconciled
                // record, because cancelling reloads and discards that list.
                return GetCommand("ReconciledProblemsCancelCommand",
                     CancelReconciliation,
                    cp => Context.UnlockedVisitSelected && ReconciledItems.Any(), "UnlockedVisitSelected", "ReconciledItems");
            }
        }

        public ICommand SourceDoNotAddNotSignificantCommand
        {
            get
            {
                return SourceCommand("SourceDoNotAddNotSignificantCommand",
                    cp => SourceProbDoNotAddNotClinicallySignificant(SelectedSourceItems));
            }
        }

        public ICommand SourceDoNotAddRedundantCommand
        {
            get
            {
                return SourceCommand("SourceDoNotAddRedundantCommand",
                    cp => SourceProbDoNotAddRedundant(SelectedSourceItems));
            }
        }

        /// <summary>
        /// Records linked to a visit (commitments, POV, inpatient diagnosis) are skipped with a
        /// warning. The others each get a modal confirmation dialog. A confirmed delete removes
        /// nothing from the lists: it marks the matching reconciled record EnteredInError and
        /// stores the dialog's delete type and reason. An exception stops the remaining records and
        /// is reported.
        /// </summary>
        public void DeleteRpmsProblems(IEnumerable<RpmsProblemRecord> problemsToDelete)
        {
            try
            {
                foreach (RpmsProblemRecord problem in problemsToDelete)
                {
                    if (problem.HasCommitments || problem.IsPOV || problem.IsInpatientDx)
                    {
                        ProblemViewModel.ShowMessage(this.Owner, "Unable to delete RPMS Problem " + problem.ProblemText + "\n" + "The problem is associated with a visit", "Delete RPMS Problem Warning");
                        continue;
                    }
                    var dlg = new ProblemDeleteView();
                    var vm = new ProblemDeleteViewModel { Owner = dlg, Problem = problem, Title = "Delete RPMS Problem" };
                    dlg.Owner = this.Owner;
                    dlg.DataContext = vm;
                    // A null argument means the dialog was cancelled. If no reconciled record
                    // matches, the confirmed choice is not recorded anywhere.
                    vm.CloseCallback = pr =>
                    {
                        dlg.Close();
                        if (pr != null)
                        {
                            var reconciled = this.FindReconciled(pr);
                            if (reconciled != null)
                            {
                                reconciled.RpmsActionCode = RpmsActions.EnteredInError;
                                reconciled.DeleteType = vm.DeleteType;
                                reconciled.OtherReason = vm.OtherReason;
                            }
                        }
                    };
                    // ShowDialog blocks, so the dialogs appear one after another in selection
                    // order.
                    dlg.ShowDialog(this.Owner);
                }
            }
            catch (Exception e)
            {
                MessageService.ErrorMessage(e);
            }
        }

        public ReconciledProblemRecord FindReconciled(RpmsProblemRecord rpmsProblem)
        {
            return this.FindReconciled(rpmsProblem.SNOMEDConceptID, rpmsProblem.IEN, rpmsProblem.ProblemText);
        }

        /// <summary>
        /// Matching is tried in order: IEN, then concept code, then display text. Each later key is
        /// tried only if nothing has matched yet and that key is non-empty, and the first match
        /// wins. For example, an IEN of "" with concept "123" skips the IEN step and matches on the
        /// concept.
        /// </summary>
        public ReconciledProblemRecord FindReconciled(string conceptCode, string ien, string problemText)
        {
            using (PerformanceTrack.Track())
            {
                ReconciledProblemRecord reconciled = null;
                if (!string.IsNullOrEmpty(ien))
                    reconciled = this.ReconciledItems.FirstOrDefault(pr => pr.Problem.IEN == ien);
                if (reconciled == null && !string.IsNullOrEmpty(conceptCode))
                    reconciled = this.ReconciledItems.FirstOrDefault(pr => pr.Problem.SNOMEDConceptID == conceptCode);
                if (reconciled == null && !string.IsNullOrEmpty(problemText))
                    reconciled = this.ReconciledItems.FirstOrDefault(pr => pr.ProblemText == problemText);
                return reconciled;
            }
        }

        public ReconciledProblemRecord FindReconciled(SourceProblemRecord srcProblem)
        {
            using (PerformanceTrack.Track())
            {
                // Source records have no local IEN, so the empty string makes the lookup skip
                // straight to concept code and text.
                return this.FindReconciled(srcProblem.SNOMEDConceptID, string.Empty, srcProblem.ProblemText);
            }
        }

        /// <summary>
        /// An empty or null concept is never a duplicate. ienToIgnore lets an edited record exclude
        /// itself; with the default null, records whose IEN is null are also excluded. Only
        /// RpmsItems is scanned, not reconciled additions.
        /// </summary>
        public bool IsSnomedDuplicate(string conceptId, out RpmsProblemRecord existingRecord, string ienToIgnore = null)
        {
            if (string.IsNullOrEmpty(conceptId))
                {
                    existingRecord = null;
                    return false;
                }
            existingRecord = this.RpmsItems.FirstOrDefault(x => x.SNOMEDConceptID == conceptId && x.IEN != ienToIgnore);
            return existingRecord != null;
        }

        public override string SectionName
        {
            get { return "Problems"; }
        }

        /// <summary>
        /// Builds a blank record with the site as location, a null IEN, an empty visit and a
        /// problem ID obtained for the current patient, then opens the dialog in add mode with
        /// empty SNOMED fields.
        /// </summary>
        public void ReconciledAddProblem()
        {
            try
            {
                RpmsProblemRecord problem = new RpmsProblemRecord();
                problem.Location = Context.Site.Handle.ToString();
                problem.IEN = null;
                problem.Visit = new NORVOTRO.Model.Visit();
                problem.ProblemID = ProblemRecordsRepository.GetProblemID(Context.Patient.Handle.ToString());

                var dlg = new ProblemView();
                ProblemViewModel vm = new ProblemViewModel(this);
                vm.Owner = dlg;
                vm.Title = "Add Problem";
                vm.Problem = problem;
                vm.SNOMEDConceptID = "";
                vm.SNOMEDCTDesc = "";
                vm.SNOMEDDescID = "";
                vm.IsInEditMode = false;
                dlg.DataContext = vm;
                vm.CloseCallback = new Action<RpmsProblemRecord>(pr =>
                {
                    dlg.Close();
                    if (pr != null)
                    {
                        if (pr.Visit == null)
                        {
                            pr.Visit = new NORVOTRO.Model.Visit();
                        }

                        // The new record goes only into ReconciledItems, marked Added and carrying
                        // the dialog's first comment. RpmsItems is refilled only by
                        // ReloadRpmsData.
                        var reconciled = new ReconciledProblemRecord(pr);
                        reconciled.RpmsActionCode = RpmsActions.Added;
                        reconciled.FirstComment = vm.FirstComment;
                        ReconciledItems.Add(reconciled);
                    }
                    vm.IsInEditMode = false;
                });
                dlg.ShowDialog(this.Owner);
            }
            catch (Exception e)
            {
                MessageService.ErrorMessage(e);
            }
        }

        public void ShowDuplicateWarning(RpmsProblemRecord duplicate)
        {
            // TrimEnd drops the separator when provider text is empty: "Asthma" with "" gives
            // "Asthma | ", which trims to "Asthma".
            var existingProblem = (duplicate.SNOMEDDesc + " | " + duplicate.ProviderText).TrimEnd(' ', '|');
            var problemMessage = $" ID: {duplicate.IEN}-{existingProblem}; SNOMED ConceptID: {duplicate.SNOMEDConceptID}";

            MessageService.ErrorMessage($"Unable to use this SNOMED ConceptID. The following existing problem already has the same SNOMED ConceptID that you are trying to use:{Environment.NewLine}{problemMessage}{Environment.NewLine}");
        }

        /// <summary>
        /// For each selected source problem, this skips it if its concept code is already on the
        /// local list; the warning is shown inside the check. It then reuses an existing reconciled
        /// record or converts the source problem, fills the SNOMED fields from a lookup and opens
        /// the edit dialog. A save marks both the reconciled record and the source problem Added.
        /// </summary>
        public void SourceProbAdd()
        {
            try
            {
                foreach (var problem in SelectedSourceItems)
                {
                    if (IsSNOMEDConceptIDDuplicate(problem.SNOMEDConceptID, ""))
                    {
                        continue;
                    }
                    // Guards against adding a second reconciled entry when the source problem
                    // already has one, for example from an earlier "do not add" flag.
                    var reconciledAlreadyExists = true;
                    var rpr = FindReconciled(problem);
                    if (rpr == null)
                    {
                        rpr = problem.ToReconciled();
                        reconciledAlreadyExists = false;
                    }

                    // The lookup returns a list of string fields. Positions 2, 3 and 4 fill the
                    // description ID, the description and the ICD, and they are copied only when
                    // more than one field comes back.
                    var snomedList = AllergyRpcCalls.SNOMEDByConceptID(problem.SNOMEDConceptID);
                    if (snomedList.Count > 1)
                    {
                        rpr.Problem.SNOMEDDescID = snomedList[2];
                        rpr.Problem.SNOMEDDesc = snomedList[3];
                        rpr.Problem.ICD = snomedList[4];
                    }
                    var dlg = new ProblemView();
                    ProblemViewModel vm = new ProblemViewModel(this);
                    vm.Owner = dlg;
                    vm.Problem = rpr.Problem;
                    vm.Title = "Add CCDA Problem";
                    vm.IsInEditMode = true;
                    dlg.DataContext = vm;
                    vm.CloseCallback = new Action<RpmsProblemRecord>(pr =>
                    {
                        dlg.Close();
                        if (pr != null)
                        {
                            if (pr.Visit == null)
                            {
                                pr.Visit = new NORVOTRO.Model.Visit();
                            }

                            rpr.CcdaActionCode = CcdaActions.Added;
                            problem.CcdaAction = CcdaActions.Added;
                            if (!reconciledAlreadyExists) ReconciledItems.Add(rpr);
                        }
                        vm.IsInEditMode = false;
                    });
                    dlg.ShowDialog(this.Owner);
                }
            }
            catch (Exception e)
            {
                MessageService.ErrorMessage(e);
            }
        }

        /// <summary>
        /// Flags each source problem as not clinically significant. A reconciled record is created
        /// only when none matches, and a newly created record gets an empty status. The source and
        /// image IEN are copied every time, so an existing reconciled record picks up the document
        /// it came from.
        /// </summary>
        public void SourceProbDoNotAddNotClinicallySignificant(IEnumerable<SourceProblemRecord> problemsToFlag)
        {
            try
            {
                foreach (SourceProblemRecord problem in problemsToFlag)
                {
                    bool isNewRecord = false;

                    var reconciled = FindReconciled(problem);
                    if (reconciled == null) // new item, create reconciled item
                    {
                        isNewRecord = true;
                        reconciled = problem.ToReconciled();
                        reconciled.Problem.Status = ProblemStatus.Empty;
                    }

                    reconciled.Source = problem.Source;
                    reconciled.ImageIEN = problem.ImageIEN;
                    // The flag is set on both the reconciled record and the source problem so that
                    // both lists show the same decision.
                    reconciled.CcdaActionCode = CcdaActions.NotSignificant; // mark to flag on problem list
                    problem.CcdaAction = CcdaActions.NotSignificant;

                    if (isNewRecord) ReconciledItems.Add(reconciled);
                }
            }
            catch (Exception e)
            {
                MessageService.ErrorMessage(e);
            }
        }

        /// <summary>
        /// Works like the not-significant flag: a new record gets the empty status.
        /// </summary>
        public void SourceProbDoNotAddRedundant(IEnumerable<SourceProblemRecord> problemsToFlag)
        {
            try
            {
                foreach (SourceProblemRecord problem in problemsToFlag)
                {
                    bool isNewRecord = false;
                    var reconciled = FindReconciled(problem);
                    if (reconciled == null) // new item, create reconciled item
                    {
                        isNewRecord = true;
                        reconciled = problem.ToReconciled();
                        reconciled.Problem.Status = ProblemStatus.Empty; // set empty state to make sure that the record doesn't match a newly added item
                    }

                    reconciled.Source = problem.Source;
                    reconciled.ImageIEN = problem.ImageIEN;
                    reconciled.CcdaActionCode = CcdaActions.Redundant; // mark to flag on problem list
                    problem.CcdaAction = CcdaActions.Redundant;

                    if (isNewRecord) ReconciledItems.Add(reconciled);
                }
            }
            catch (Exception e)
            {
                MessageService.ErrorMessage(e);
            }
        }


        /// <summary>
        /// Passing clearTracker resets the shared tracker before registration. Each reconciled
        /// record gets an entry keyed by an ID built from its IEN, its actions and a type letter.
        /// IDs that are already present keep their entry and state, so accepting again adds only
        /// new records, each starting as SignInProgress.
        /// </summary>
        public override void AcceptReconciliation(bool clearTracker)
        {
            SigningTracker tracker = SigningTracker.Get();
            if (clearTracker) tracker.Reset();
            var entries = tracker.ForType(ESigType.Problem);
            foreach (ReconciledProblemRecord rcd in this.ReconciledItems)
            {
                string id = ESigInfo.GetESIG_ID(rcd.Problem.IEN, rcd.Actions, "P");
                if (!entries.ContainsKey(id))
                {
                    ESigInfo info = new ESigInfo(id, rcd, TxSignState.SignInProgress);
                    entries.Add(id, info);
                }
            }
            RaiseReconciliationAccepted();
        }

        public override void CancelReconciliation()
        {
            // Reloads without keeping unsigned records, which throws away every reconciled
            // decision. It then clears each source problem's action and reviewed flag.
            this.ReloadRpmsData(false);
            foreach (var item in SourceItems)
            {
                item.CcdaAction = CcdaActions.Blank;
                item.Reviewed = false;
            }
        }

        public override DetailsViewModel GetDetailsVm()
        {
            return new ProblemDetailsViewModel(this, SelectedRpmsItems, SelectedSourceItems);
        }

        public override void ProcessSignedItems()
        {
            // The whole reconciled list is handed to the repository, not only the records the
            // signing tracker registered.
            ProblemRecordsRepository.SaveProbReconciledData(this.ReconciledItems);
        }

        /// <summary>
        /// Unsigned reconciled records are captured before the lists are cleared. Both load flags
        /// drop to false, and with no patient the lists stay empty. The first provider callback
        /// builds a ReviewedNoAction record for each local record and then merges the captured ones
        /// back. The second callback marks loading complete and mirrors selections across the three
        /// lists.
        /// </summary>
        public override void ReloadRpmsData(bool keepUnsigned)
        {
            using (PerformanceTrack.Track())
            {
                List<ReconciledProblemRecord> unsignedRecs = new List<ReconciledProblemRecord>();
                if (keepUnsigned)
                {
                    unsignedRecs.AddRange(this.ReconciledItems.Where(x => !x.IsSigned));
                }

                RpmsItems.Clear();
                ReconciledItems.Clear();

                RpmsItemStubsLoaded = false;
                RpmsItemsFullyLoaded = false;
                if (Context.Patient == null) return;

                // The caller's synchronization context is passed to the provider, which runs the
                // callbacks that change the bound collections.
                var callingContext = SynchronizationContext.Current;
                this._recordProvider.RetrieveAllAsync(callingContext, (records) =>
                    {
                        foreach (var rec in records)
                        {
                            ReconciledProblemRecord vm = new ReconciledProblemRecord(rec)
                            {
                                CcdaActionCode = CcdaActions.Blank,
                                RpmsActionCode = RpmsActions.ReviewedNoAction
                            };
                            vm.RPMSRecord = rec;
                            ReconciledItems.Add(vm);
                            RpmsItems.Add(rec);
                        }

                        foreach (ReconciledProblemRecord rec in unsignedRecs)
                        {
                            // A captured record with concept "X" marked Changed, meeting a fresh
                            // entry with concept "X", passes only its action codes to that entry;
                            // its edited field values are not copied.
                            ReconciledProblemRecord cRec = ReconciledItems.FirstOrDefault(p => p.RPMSRecord != null && (!string.IsNullOrEmpty(rec.Problem.SNOMEDConceptID) ? p.RPMSRecord.SNOMEDConceptID == rec.Problem.SNOMEDConceptID : !string.IsNullOrEmpty(rec.Problem.IEN) && p.RPMSRecord.IEN == rec.Problem.IEN));
                            if (cRec == null)
                            {
                                // A captured record without a fresh match is re-added detached,
                                // because its old local record is no longer in RpmsItems.
                                rec.RPMSRecord = null;
                                ReconciledItems.Add(rec);
                            }
                            else
                            {
                                cRec.RpmsActionCode = rec.RpmsActionCode;
                                cRec.CcdaActionCode = rec.CcdaActionCode;
                            }
                        }
                        this.RpmsItemStubsLoaded = true;

                    }, () =>
                        {
                            RpmsItemsFullyLoaded = true;
                            UiUtil.MirrorSelections(SourceItems, RpmsItems, ReconciledItems);
                        });
            }
        }

        /// <summary>
        /// Source problems are built from the document only once; LoadedProblems caches them on the
        /// document for later loads.
        /// </summary>
        protected override void InternalLoadSourceDocument(CdaDocumentRecord doc)
        {
            if (!doc.LoadedProblems)
            {
                var problems = CdaProblemFactory.BuildAll(doc);
                doc.SourceProblems.AddRange(problems);
                doc.LoadedProblems = true;
            }

            SourceItems.Clear();
            SourceItems.AddRange(doc.SourceProblems);
        }

        protected override void MarkSelectedRpmsReviewedNoAction()
        {
            try
            {
                foreach (RpmsProblemRecord rpr in SelectedRpmsItems)
                {
                    // Uses the same lookup as the other actions, so the record found is the first
                    // match by IEN, then concept, then text.
                    ReconciledProblemRecord reconciled = this.FindReconciled(rpr);
                    reconciled.RpmsActionCode = RpmsActions.ReviewedNoAction;
                }
            }
            catch (Exception e)
            {
                MessageService.ErrorMessage(e);
            }
        }


        protected override bool GetHasBeenViewed(CdaDocumentRecord doc)
        {
            // A null document counts as not viewed, and the setter ignores null.
            return doc?.HasSeenProblems ?? false;
        }

        protected override void SetHasBeenViewed(CdaDocumentRecord doc, bool viewed)
        {
            if (doc != null)
            {
                doc.HasSeenProblems = viewed;
            }
        }

        /// <summary>
        /// When several records are selected, the command is always enabled, since
        /// DeleteRpmsProblems checks each record. For a single selection it is disabled if that
        /// record is linked to a visit.
        /// </summary>
        private bool CanDeleteRpmsProblems()
        {
            if (!Context.UnlockedVisitSelected) return false;

            if (SelectedRpmsItems.Count() > 1) return true;

            if (SelectedRpmsItem == null) return false;

            if (SelectedRpmsItem.HasCommitments || SelectedRpmsItem.IsPOV
                || SelectedRpmsItem.IsInpatientDx) return false;

            return true;
        }

        /// <summary>
        /// Only records whose IsSelected flag is set are edited. The dialog edits the reconciled
        /// record's Problem object directly, and a save marks it Changed.
        /// </summary>
        private void EditProblems(IEnumerable<RpmsProblemRecord> problemsToEdit)
        {
            try
            {
                foreach (RpmsProblemRecord rpr in problemsToEdit)
                {
                    if (!rpr.IsSelected)
                    {
                        continue;
                    }

                    var reconciled = FindReconciled(rpr);
                    // The dialog is given an empty visit when the record has none.
                    if (reconciled.Problem.Visit == null)
                    {
                        reconciled.Problem.Visit = new NORVOTRO.Model.Visit();
                    }


                    var dlg = new ProblemView();
                    ProblemViewModel vm = new ProblemViewModel(this);
                    vm.Owner = dlg;
                    vm.Problem = reconciled.Problem;
                    vm.Title = "Reconcile RPMS Problem";
                    vm.IsInEditMode = true;

                    dlg.DataContext = vm;
                    vm.CloseCallback = new Action<RpmsProblemRecord>(pr =>
                    {
                        dlg.Close();
                        if (pr != null)
                        {
                            reconciled.RpmsActionCode = RpmsActions.Changed;
                        }
                        vm.IsInEditMode = false;
                    });
                    dlg.ShowDialog(this.Owner);
                }
            }
            catch (Exception e)
            {
                MessageService.ErrorMessage(e);
            }
        }

        /// <summary>
        /// Returns false for an empty concept or when no other record (compared by IEN) has the
        /// concept. Otherwise it shows an error naming the existing record and returns true, so
        /// callers need no message of their own. SourceProbAdd passes "" as the IEN.
        /// </summary>
        private bool IsSNOMEDConceptIDDuplicate(string newConceptID, string problemIEN)
        {
            if (string.IsNullOrEmpty(newConceptID) || !(this.RpmsItems.Where(p => p.IEN != problemIEN).Any(p => p.SNOMEDConceptID == newConceptID)))
                return false;

            // The record named in the message is the first in RpmsItems with that concept.
            RpmsProblemRecord duplicate = this.RpmsItems.FirstOrDefault(p => p.SNOMEDConceptID == newConceptID);
            if (duplicate == null)
                return false;

            StringBuilder sb = new StringBuilder();
            sb.Append("Unable to use this SNOMED Concept. The following existing problem already has the same SNOMED Concept that you are trying to use.\r\n\r\n ID: ");
            sb.Append(duplicate.IEN);
            sb.Append(" - ");
            sb.Append(duplicate.ProblemText);
            sb.Append("; ");
            sb.Append(" SNOMED ConceptID: ");
            sb.Append(duplicate.SNOMEDConceptID);
            sb.Append("\r\n");

            ProblemRecordsRepository.ShowMessage(this.Owner, sb.ToString(), "Duplicate SNOMED Concept Error");
            return true;
        }

    }
}
