/*
 * Lets the user pick clinical courses and finding sites through a qualifier selection dialog,
 * choose a severity, and queue care plans, goal notes, visit instructions and OB notes for
 * electronic signature. Every sign command keys its ESig entry as "ProblemIEN|ItemIEN", runs the
 * review, removes the entry if the review returns false, and otherwise calls RePopulateCVGs.
 * RePopulateCVGs reloads care plan data, rebuilds the unit info and pushes a fresh SummaryAll to
 * every unit info. SelectedGridColumn decides which selected item CanSign, CanDelete, CanReplace
 * and CanInactivate check. The two delete methods remove an item on the server, prune the local
 * caches by IEN and reload the problem.
 */
#region using
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using MSC.VC.Common;
using NORVOTRO.Model;
using NORVOTRO.Model.Repository;
using NORVOTRO.Util;
using NORVOTRO.View;
#endregion

namespace NORVOTRO.ViewModel
{
    public partial class ProblemViewModel : Base.BaseViewModel, Interface.ViewModel.ICloseCommandProvider, Interface.ViewModel.ISaveCommandProvider, IComparable<ProblemViewModel>
    {
        #region Command
        /// <summary>
        /// Copies ClinicalCourses with DeepCopy and lets CheckTheBoxOnExistingQualifiers mark the
        /// copies before the dialog opens. A non-null result is processed, replaces
        /// ClinicalCourses, is synchronized back into the problem's qualifiers and raises
        /// SelectedClinicalCourses; a null result changes nothing.
        /// </summary>
        public ICommand SetClinicalCoursesCommand
        {
            get
            {
                return GetCommand("SetClinicalCoursesCommand", delegate(object _)
                {
                    try
                    {
                        var qualifierRecords = new List<QualifierRecord>(ClinicalCourses.Count);
                        ClinicalCourses.ForEach(delegate(QualifierRecord item)
                        {
                            qualifierRecords.Add(item.DeepCopy());
                        });
                        CheckTheBoxOnExistingQualifiers(qualifierRecords);
                        var vm = new QualifiersSelectionViewModel
                            {QualifierRecords = qualifierRecords, Title = "Select Clinical Courses"};
                        var dlg = new QualifiersSelectionView {Context = vm};
                        // The callback is assigned before the blocking ShowDialog call, and it
                        // captures dlg so that it can close the dialog itself.
                        vm.CloseCallback = delegate(List<QualifierRecord> qr)
                            {
                                dlg.Close();
                                if (qr != null)
                                {
                                    ProcessCheckedQualifiers(qr);
                                    ClinicalCourses = qr;
                                    SynchronizeQualifiersWithProblemViewModel();
                                    NotifyPropertyChanged("SelectedClinicalCourses");
                                }
                            };
                        dlg.ShowDialog();
                    }
                    catch (Exception ex)
                    {
                        // Exceptions thrown while building the dialog, or by the callback while
                        // the dialog is open, end up here as a message box.
                        ShowMessage("" + ex.Message, "Clinical Course Selection Error");
                    }
                }, delegate { return true; });
            }
        }

        /// <summary>
        /// Works like SetClinicalCoursesCommand but skips
        /// SynchronizeQualifiersWithProblemViewModel, so a confirmed selection only replaces
        /// FindingSites and raises SelectedFindingSites.
        /// </summary>
        public ICommand SetFindingSitesCommand
        {
            get
            {
                return GetCommand("SetFindingSitesCommand", delegate(object _)
                {
                    try
                    {
                        // The check-marks and the dialog work on copies of FindingSites, so a
                        // cancelled dialog leaves those records as they were.
                        var qualifierRecords = new List<QualifierRecord>(FindingSites.Count);
                        FindingSites.ForEach(delegate(QualifierRecord item)
                        {
                            qualifierRecords.Add(item.DeepCopy());
                        });
                        CheckTheBoxOnExistingQualifiers(qualifierRecords);
                        var vm = new QualifiersSelectionViewModel
                            {
                                QualifierRecords = qualifierRecords,
                                Title = "Select Finding Sites"
                            };
                        var dlg = new QualifiersSelectionView {Context = vm};
                        vm.CloseCallback = delegate(List<QualifierRecord> qr)
                            {
                                dlg.Close();
                                if (qr != null)
                                {
                                    ProcessCheckedQualifiers(qr);
                                    FindingSites = qr;
                                    NotifyPropertyChanged("SelectedFindingSites");
                                }
                            };
                        dlg.ShowDialog();
                    }
                    catch (Exception ex)
                    {
                        ShowMessage("" + ex.Message, "Get Finding Sites Error");
                    }
                }, delegate { return true; });
            }
        }

        /// <summary>
        /// Loads lazily whenever the cached list is empty, then appends a record with a blank Term
        /// and IEN 0. Because of that appended record the list is never empty after a load, so the
        /// repository is queried again only if an empty list is assigned through the setter.
        /// </summary>
        public List<QualifierRecord> Severities
        {
            get
            {
                if (_severities.Count == 0)
                {
                    _severities = ProblemRepos.GetSeverities();
                    var qr = new QualifierRecord {Term = "", IEN = 0};
                    _severities.Add(qr);
                }

                return _severities;
            }
            set { _severities = value; }
        }

        /// <summary>
        /// While the problem has any qualifiers, the getter looks for the one whose Type is "S" and
        /// caches it in _severity; otherwise it keeps the previous value. Every read also rewrites
        /// SeverityText. _severity must be non-null here because its Term is read directly.
        /// </summary>
        public QualifierRecord Severity
        {
            get
            {
                if (Problem.Qualifiers != null && Problem.Qualifiers.Count > 0)
                {
                    QualifierRecord qr = Qualifiers.Find(delegate(QualifierRecord q) { return q.Type == "S"; });
                    if (qr != null)
                        _severity = qr;
                }
                SeverityText = _severity.Term;
                return _severity;
            }
            // The value must be non-null. A record with a blank Term, such as the one Severities
            // appends, updates the display but is not added as a qualifier.
            set
            {
                _severity = value;
                SeverityText = value.Term;
                if (!string.IsNullOrEmpty(value.Term))
                    AddQualifier(value);
                NotifyPropertyChanged("Severity");
            }
        }

        public string SeverityText
        {
            get { return _severityText; }
            // The prefix is added on each write, so assigning "Moderate" stores "Severity:
            // Moderate". Writing the stored text back would give "Severity: Severity: Moderate".
            set
            {
                _severityText = "Severity: " + value;
                NotifyPropertyChanged("SeverityText");
            }
        }
        #endregion
        #region Properties
        public bool ShowAbNorm
        {
            // True only when the problem requires it and the view model is marked as a POV.
            get { return Problem.RequireAbNorm && IsPOV; }
        }

        public ICommand ShowDataGridDetailCommand
        {
            get
            {
                // The enable check reads SummaryAll, which builds a new collection each time it is
                // read.
                return GetCommand("ShowDataGridDetailCommand", ShowDataGridDetail,
                                  delegate
                                  {
                                      return CarePlans.Count > 0 || GoalNotes.Count > 0 || VisitInstructions.Count > 0 ||
                                             SummaryAll.Count > 0;
                                  });
            }
        }

        public ICommand SignCPCommand
        {
            get
            {
                // The command parameter is ignored and SelectedCarePlan is used instead. For
                // problem 12 and care plan 345 the ESig key is "12|345". An entry that already
                // exists in ESig is not added again.
                return GetCommand("SignCPCommand", delegate(object cp)
                    {
                        if (SelectedCarePlan != null && (SelectedCarePlan.IEN != -99999L && SelectedCarePlan.IsUnSigned && !ESig.Exist(epiEvntType.CPInstructions,
                                                Problem.IEN + "|" + SelectedCarePlan.IEN)))
                        {
                            ESig.Add(epiEvntType.CPInstructions, Problem.IEN + "|" + SelectedCarePlan.IEN,
                                     SelectedCarePlan.Texts.Value.MaxStr(80), "Care Plan Instruction",
                                     BEHESigService.TxSignState.rlsReleasedForSignature);
                            // If the review returns false, the just-added entry is removed so that
                            // nothing stays queued. If it returns true, the care plan data is
                            // reloaded.
                            if (!ESig.ReviewItems(epiEvntType.CPInstructions, Problem.IEN + "|" + SelectedCarePlan.IEN))
                            {
                                ESig.Remove(epiEvntType.CPInstructions, Problem.IEN + "|" + SelectedCarePlan.IEN);
                            }
                            else
                            {
                                RePopulateCVGs();
                            }
                        }

                    }, delegate { return CanSign; });
            }
        }

        public ICommand SignGNCommand
        {
            get
            {
                // Same sequence as SignCPCommand, applied to SelectedGoalNote under the GoalNotes
                // event type; it is enabled only while the column is "GN".
                return GetCommand("SignGNCommand", delegate(object cp)
                    {
                        if (SelectedGoalNote != null && (SelectedGoalNote.IEN != -99999L && SelectedGoalNote.IsUnSigned && !ESig.Exist(epiEvntType.GoalNotes,
                                                Problem.IEN + "|" + SelectedGoalNote.IEN)))
                        {
                            ESig.Add(epiEvntType.GoalNotes, Problem.IEN + "|" + SelectedGoalNote.IEN,
                                     SelectedGoalNote.Texts.Value.MaxStr(80), "Goal Note",
                                     BEHESigService.TxSignState.rlsReleasedForSignature);
                            if (!ESig.ReviewItems(epiEvntType.GoalNotes, Problem.IEN + "|" + SelectedGoalNote.IEN))
                            {
                                ESig.Remove(epiEvntType.GoalNotes, Problem.IEN + "|" + SelectedGoalNote.IEN);
                            }
                            else
                            {
                                RePopulateCVGs();
                            }
                        }

                    }, delegate { return CanSign; });
            }
        }

        public ICommand SignVICommand
        {
            get
            {
                // Besides being unsigned and not carrying IEN -88888, the instruction must belong
                // to the current encounter (VisitIEN equal to Encounter.IEN) before it is queued
                // for signature.
                return GetCommand("SignVICommand", delegate(object cp)
                    {
                        if (SelectedVisitInstruction != null &&
                            (SelectedVisitInstruction.IEN != -88888L &&
                             SelectedVisitInstruction.IsUnSigned && SelectedVisitInstruction.VisitIEN == Encounter.IEN) && !ESig.Exist(epiEvntType.VisitInstruction,
                                                Problem.IEN + "|" + SelectedVisitInstruction.IEN))
                        {
                            ESig.Add(epiEvntType.VisitInstruction, Problem.IEN + "|" + SelectedVisitInstruction.IEN,
                                     SelectedVisitInstruction.Texts.Value.MaxStr(80), "Visit Instruction",
                                     BEHESigService.TxSignState.rlsReleasedForSignature);
                            if (!ESig.ReviewItems(epiEvntType.VisitInstruction,
                                                  Problem.IEN + "|" + SelectedVisitInstruction.IEN))
                            {
                                ESig.Remove(epiEvntType.VisitInstruction,
                                            Problem.IEN + "|" + SelectedVisitInstruction.IEN);
                            }
                            else
                            {
                                RePopulateCVGs();
                            }
                        }

                    }, delegate { return CanSign; });
            }
        }

        public ICommand SignOBCommand
        {
            get
            {
                // Same rules as visit instructions: not IEN -88888, unsigned, and belonging to the
                // current encounter.
                return GetCommand("SignOBCommand", delegate(object cp)
                    {
                        if (SelectedOBNote != null && (SelectedOBNote.IEN != -88888L &&
                                                       SelectedOBNote.IsUnSigned &&
                                                       SelectedOBNote.VisitIEN == Encounter.IEN) && !ESig.Exist(epiEvntType.OBNote,
                                                Problem.IEN + "|" + SelectedOBNote.IEN))
                        {
                            ESig.Add(epiEvntType.OBNote, Problem.IEN + "|" + SelectedOBNote.IEN,
                                     SelectedOBNote.Texts.Value.MaxStr(80), "OB Note",
                                     BEHESigService.TxSignState.rlsReleasedForSignature);
                            if (!ESig.ReviewItems(epiEvntType.OBNote,
                                                  Problem.IEN + "|" + SelectedOBNote.IEN))
                            {
                                ESig.Remove(epiEvntType.OBNote,
                                            Problem.IEN + "|" + SelectedOBNote.IEN);
                            }
                            else
                            {
                                RePopulateCVGs();
                            }
                        }

                    }, delegate { return CanSign; });
            }
        }

        public string SNOMEDConceptID
        {
            get { return Problem.SNOMEDConceptID; }
            // Writes through to the Problem. It also raises EnableUseAsPOV and HasSNOMEDConceptID
            // so that bindings re-read those properties along with the ID.
            set
            {
                Problem.SNOMEDConceptID = value;
                NotifyPropertyChanged("SNOMEDConceptID");
                NotifyPropertyChanged("EnableUseAsPOV");
                NotifyPropertyChanged("HasSNOMEDConceptID");
            }
        }

        public string SnomedConceptInfo
        {
            get { return _snomedConceptInfo; }
            set
            {
                _snomedConceptInfo = value;
                NotifyPropertyChanged("SnomedConceptInfo");
            }
        }

        public string SNOMEDDesc
        {
            get { return Problem.SNOMEDDesc; }
            // Also raises SNOMEDDescPseudo, which is computed from this value.
            set
            {
                Problem.SNOMEDDesc = value;
                NotifyPropertyChanged("SNOMEDDesc");
                NotifyPropertyChanged("SNOMEDDescPseudo");
            }
        }

        public string SNOMEDDescPseudo
        {
            // Hidden for historical entries: a description of "*Asthma" shows as blank here, while
            // "Asthma" shows unchanged.
            get { return IsHistoricalData ? "" : SNOMEDDesc; }
        }

        public ObservableCollection<string> SummaryAll
        {
            // Builds a new collection on every read. Union drops duplicate strings and keeps the
            // order in which they are first seen: visit instructions, then education, then
            // treatments.
            get
            {
                var sum = new ObservableCollection<string>();
                foreach (string s in VisitInstructionSummary.Union(EducationSummary).Union(TreatmentSummary))
                {
                    sum.Add(s);
                }
                return sum;
            }
        }

        public List<string> SummaryLatest
        {
            get { return LatestCarePlanningActivities(); }
        }

        public IEnumerable<string> TreatmentSummary
        {
            // The query is built on the first read and cached in _treatmentSummary. It is
            // deferred, so each enumeration walks the Treatments collection it was built from.
            get
            {
                return _treatmentSummary ??
                       (_treatmentSummary = from t in Problem.Treatments select t.SNOMEDDesc);
            }
        }

        public ObservableCollection<ProblemUnitInfo> UnitInfoSeries
        {
            // Rebuilds the series on every read: DefaultInfo first, then AllInfo, then each
            // provider's info. Each owner is recorded in _filterableOwners once, and the new
            // collection replaces _unitInfoSeries.
            get
            {
                var puins = new List<ProblemUnitInfo>();
                puins.Add(DefaultInfo);
                puins.Add(AllInfo);
                if (!_filterableOwners.Contains(AllInfo.Owner))
                    _filterableOwners.Add(AllInfo.Owner);
                foreach (ProviderUnitInfo pui in ProviderInfos)
                {
                    puins.Add(pui);
                    if (!_filterableOwners.Contains(pui.Owner))
                        _filterableOwners.Add(pui.Owner);
                }
                _unitInfoSeries = new ObservableCollection<ProblemUnitInfo>(puins);

                // The filter is attached to the default view of the newly created collection, so
                // views bound to it hide entries through FilterUnitInfoSeries. The null check
                // covers a view that is not a ListCollectionView.
                var defaultView = System.Windows.Data.CollectionViewSource.GetDefaultView(_unitInfoSeries) as System.Windows.Data.ListCollectionView;
                if (defaultView != null) defaultView.Filter = FilterUnitInfoSeries;
                NotifyPropertyChanged("DefaultInfo");
                return _unitInfoSeries;
            }
        }

        public long UpdatedSequence { get; set; }

        public Visit Visit
        {
            get { return Problem.Visit; }
            set { Problem.Visit = value; }
        }

        public VisitContext VisitContext
        {
            // Created on first access, so this getter never returns null.
            get
            {
                if (_visitContext == null)
                {
                    _visitContext = new VisitContext();
                }
                return _visitContext;
            }
        }

        public ObservableCollection<VisitInstruction> VisitInstructions
        {
            get { return Problem.VisitInstructions; }
            set
            {
                Problem.VisitInstructions = value;
                NotifyPropertyChanged("VisitInstructions");
            }
        }

        public ObservableCollection<VisitInstruction> OBNotes
        {
            get { return Problem.OBNotes; }
            set
            {
                Problem.OBNotes = value;
                NotifyPropertyChanged("OBNotes");
            }
        }

        public IEnumerable<string> VisitInstructionSummary
        {
            // Evaluated again on each enumeration. A text of "Rest\r\nFluids" becomes "Given a
            // Visit Instruction : Rest Fluids". Every instruction's Texts.Value must be non-null.
            get { return from vi in VisitInstructions select ("Given a Visit Instruction : " + vi.Texts.Value.Replace("\r\n", " ")); }
        }
        #endregion
        #region Helpers
        /// <summary>
        /// For goal notes and care plans, deletion needs an IEN other than -99999 and either an
        /// unsigned item or ProviderCanDelete. For visit instructions and OB notes, a signed item
        /// also has to be unlocked before ProviderCanDelete applies. An unrecognized column yields
        /// false.
        /// </summary>
        private bool CanDelete
        {
            get
            {
                switch (SelectedGridColumn)
                {
                    case "GN":
                        return (SelectedGoalNote != null && SelectedGoalNote.IEN != -99999L &&
                                (SelectedGoalNote.IsUnSigned || ProviderCanDelete));
                    case "CP":
                        return (SelectedCarePlan != null && SelectedCarePlan.IEN != -99999L &&
                                (SelectedCarePlan.IsUnSigned || ProviderCanDelete));
                    case "VI":
                        return (SelectedVisitInstruction != null && SelectedVisitInstruction.IEN != -88888L &&
                                (SelectedVisitInstruction.IsUnSigned ||
                                  (!SelectedVisitInstruction.IsLocked && ProviderCanDelete)));
                    case "OB":
                        return (SelectedOBNote != null && SelectedOBNote.IEN != -88888L &&
                                (SelectedOBNote.IsUnSigned ||
                                (!SelectedOBNote.IsLocked && ProviderCanDelete)));
                    default:
                        return false;
                }
            }
        }

        /// <summary>
        /// Only signed goal notes and care plans can be inactivated; every other column yields
        /// false.
        /// </summary>
        private bool CanInactivate
        {
            get
            {
                switch (SelectedGridColumn)
                {
                    case "GN":
                        return (SelectedGoalNote != null ? SelectedGoalNote.IsSigned : false);
                    case "CP":
                        return (SelectedCarePlan != null ? SelectedCarePlan.IsSigned : false);
                    default:
                        return false;
                }
            }
        }

        /// <summary>
        /// Goal notes and care plans follow the CanDelete rule. Visit instructions and OB notes
        /// need unsigned, non-blank text after trimming, and there is no IEN check for them; their
        /// Texts.Value must be non-null.
        /// </summary>
        private bool CanReplace
        {
            get
            {
                switch (SelectedGridColumn)
                {
                    case "GN":
                        return (SelectedGoalNote != null && SelectedGoalNote.IEN != -99999L &&
                                (SelectedGoalNote != null ? SelectedGoalNote.IsUnSigned || ProviderCanDelete : false));
                    case "CP":
                        return (SelectedCarePlan != null && SelectedCarePlan.IEN != -99999L &&
                                (SelectedCarePlan != null ? SelectedCarePlan.IsUnSigned || ProviderCanDelete : false));
                    case "VI":
                        return (SelectedVisitInstruction != null &&
                                SelectedVisitInstruction.Texts.Value.Trim().Length > 0 &&
                                (SelectedVisitInstruction.IsUnSigned));
                    case "OB":
                        return (SelectedOBNote != null &&
                                SelectedOBNote.Texts.Value.Trim().Length > 0 &&
                                (SelectedOBNote.IsUnSigned));
                    default:
                        return false;
                }
            }
        }

        /// <summary>
        /// Shared by all four sign commands as their enable check. It requires an unsigned item in
        /// the current column whose IEN is not the value that column excludes.
        /// </summary>
        private bool CanSign
        {
            get
            {
                switch (SelectedGridColumn)
                {
                    case "GN":
                        return (SelectedGoalNote != null && SelectedGoalNote.IEN != -99999L &&
                                (SelectedGoalNote != null ? SelectedGoalNote.IsUnSigned : false));
                    case "CP":
                        return (SelectedCarePlan != null && SelectedCarePlan.IEN != -99999L &&
                                (SelectedCarePlan != null ? SelectedCarePlan.IsUnSigned : false));
                    case "VI":
                        return (SelectedVisitInstruction != null && SelectedVisitInstruction.IEN != -88888L &&
                                (SelectedVisitInstruction != null ? SelectedVisitInstruction.IsUnSigned : false));
                    case "OB":
                        return (SelectedOBNote != null && SelectedOBNote.IEN != -88888L &&
                                (SelectedOBNote != null ? SelectedOBNote.IsUnSigned : false));
                    default:
                        return false;
                }
            }
        }

        private bool IsHistoricalData
        {
            // True for a non-empty description that starts with "*".
            get { return !string.IsNullOrEmpty(Problem.SNOMEDDesc) && Problem.SNOMEDDesc.StartsWith("*"); }
        }

        public void CreateChangeManager()
        {
            // Wraps only this instance in a one-item collection, so the new RPCChangeManager
            // tracks just this problem and replaces any earlier ChangeManager.
            var cachedProblems = new ObservableCollection<ProblemViewModel> {this};
            ChangeManager = new RPCChangeManager(cachedProblems);
        }

        public void DeleteVisitInstruction(VisitInstruction vi, bool logicalDelete, string deleteType, string otherReason)
        {
            // A logical delete marks the instruction as entered in error, using deleteType and
            // otherReason. Otherwise the instruction is removed by IEN.
            OperationResult result = logicalDelete
                                         ? ProblemRepos.SetVisitInstructionEnteredInError(vi, deleteType, otherReason)
                                         : ProblemRepos.DeleteInstruction(InstructionType.VisitIns, vi.IEN);
            // The local caches change only when StatusOk is true; a null or false status leaves
            // every list untouched.
            if (result.StatusOk.HasValue && result.StatusOk.Value)
            {
                LoginProviderLatestInfo.InUnitVisitInstructions.Remove(vi);

                // The instruction is removed both by matching IEN and by reference, so an instance
                // that is a different object with the same IEN is also dropped.
                VisitInstruction target = VisitInstructions.FirstOrDefault(v => v.IEN == vi.IEN);
                VisitInstructions.Remove(target);

                VisitInstruction iu = ProviderInfo.InUnitVisitInstructions.FirstOrDefault(v => v.IEN == vi.IEN);
                if (iu != null)
                    ProviderInfo.InUnitVisitInstructions.Remove(iu);
                VisitInstructions.Remove(vi);
                // The problem is reloaded, so from here on VisitInstructions reads the reloaded
                // problem's collection.
                Problem = MVM.LoadProblem(Problem);
                RePopulateCVGs();

                // If the login provider's in-unit list is now empty, the first remaining
                // instruction from the same visit is put back into it. This happens only when that
                // instruction's provider is the encounter's provider.
                if (LoginProviderLatestInfo.InUnitVisitInstructions.Count == 0 && VisitInstructions.Count > 0)
                {
                    var renew = VisitInstructions.FirstOrDefault(v => v.VisitIEN == vi.VisitIEN);
                    if (renew != null && renew.ProviderIEN == Encounter.ProviderIEN)
                        LoginProviderLatestInfo.InUnitVisitInstructions.Add(renew);
                }
            }
        }

        public void DeleteOBNote(VisitInstruction ob, bool logicalDelete, string deleteType, string otherReason)
        {
            // Same flow as DeleteVisitInstruction, applied to OB notes and the InUnitOBNotes
            // caches.
            OperationResult result = logicalDelete
                                         ? ProblemRepos.SetOBNoteEnteredInError(ob, deleteType, otherReason)
                                         : ProblemRepos.DeleteOBNote(ob.IEN);
            if (result.StatusOk.HasValue && result.StatusOk.Value)
            {
                LoginProviderLatestInfo.InUnitOBNotes.Remove(ob);

                VisitInstruction target = OBNotes.FirstOrDefault(v => v.IEN == ob.IEN);
                OBNotes.Remove(target);

                VisitInstruction iu = ProviderInfo.InUnitOBNotes.FirstOrDefault(v => v.IEN == ob.IEN);
                if (iu != null)
                    ProviderInfo.InUnitOBNotes.Remove(iu);
                OBNotes.Remove(ob);
                Problem = MVM.LoadProblem(Problem);
                RePopulateCVGs();

                // Refills the login provider's OB list, using the same visit and provider checks
                // as for visit instructions.
                if (LoginProviderLatestInfo.InUnitOBNotes.Count == 0 && OBNotes.Count > 0)
                {
                    var renew = OBNotes.FirstOrDefault(v => v.VisitIEN == ob.VisitIEN);
                    if (renew != null && renew.ProviderIEN == Encounter.ProviderIEN)
                        LoginProviderLatestInfo.InUnitOBNotes.Add(renew);
                }
            }
        }

        public void Dispose()
        {
            // Reading VisitContext creates a context if none exists yet, and that context is then
            // disposed before VCInit.ReleaseAll runs.
            if (VisitContext != null) VisitContext.Dispose();
            VCInit.ReleaseAll();
        }

        public bool EstablishedVisit()
        {
            // Returns false as soon as EnsureVisit fails. When the encounter has no IEN yet (0),
            // the visit is looked up through the repository using the patient handle, and a null
            // result or IEN 0 also returns false. An encounter that already has an IEN skips the
            // lookup.
            bool ret = VisitContext.EnsureVisit();
            if (!ret)
                return false;

            if (Encounter.IEN == 0)
            {
                Visit v = ProblemRepos.GetVisitIEN(VisitContext.Visit, Patient.Handle);
                if (v == null || v.IEN == 0)
                {
                    return false;
                }
                VisitContext.Visit = v;
            }
            return true;
        }

        /// <summary>
        /// Collection view predicate: only CommentRecord items flagged JustShow or Add stay
        /// visible. Any other flag, or any item that is not a CommentRecord, is hidden.
        /// </summary>
        public bool FilterComments(object item)
        {
            var cr = item as CommentRecord;
            if (cr != null)
            {
                if (cr.DBFlag == RPCPrepareAction.JustShow || cr.DBFlag == RPCPrepareAction.Add)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Only raises change notifications, so bindings re-read the three injury properties.
        /// </summary>
        public void GetInjuryForProblemViewModel()
        {
            NotifyPropertyChanged("IsInjury");
            NotifyPropertyChanged("ResolvedInjuryAssociatedWith");
            NotifyPropertyChanged("ResolvedInjuryDescription");
        }

        public void PopulateInstructions()
        {
            // Returns before any repository call when the problem has no care plans, goal notes,
            // visit instructions or OB notes.
            if (CarePlans.Count == 0 && GoalNotes.Count == 0 && VisitInstructions.Count == 0 &&
                OBNotes.Count == 0)
            {
                return;
            }

            // An empty result leaves everything as it was. Unlike RePopulateCVGs, this method
            // raises no change notifications after populating.
            IList<string> carePlanData = ProblemRepos.GetCarePlanData(Problem.IEN, 999);
            if (carePlanData.Count > 0)
            {
                Problem.PopulateCVGs(carePlanData, VisitContext.Visit);
                UpdateUnitInfoSeries();
            }
        }

        public void RePopulateCVGs()
        {
            // Always queries the repository; an empty result leaves the problem and the unit info
            // unchanged.
            IList<string> carePlanData = ProblemRepos.GetCarePlanData(Problem.IEN, 999);

            if (carePlanData.Count > 0)
            {
                Problem.PopulateCVGs(carePlanData, VisitContext.Visit);
                UpdateUnitInfoSeries();
                NotifyPropertyChanged("ProviderInfo");
                NotifyPropertyChanged("LoginProviderLatestInfo");
                NotifyPropertyChanged("SummaryAll");
                NotifyPropertyChanged("SummaryLatest");
                // SummaryAll builds a new collection on each read, so DefaultInfo, AllInfo and
                // each provider info receive separate instances holding the same strings.
                DefaultInfo.InUnitCarePlanningActivities = SummaryAll;
                AllInfo.InUnitCarePlanningActivities = SummaryAll;
                foreach (ProviderUnitInfo pui in ProviderInfos)
                {
                    pui.InUnitCarePlanningActivities = SummaryAll;
                }
            }
        }
        #endregion
    }
}
