/*
 * Drives one problem row of the problem list. It decides which grid-column actions apply, deletes
 * instructions and notes through the repository, keeps education and qualifier collections in step
 * with user choices, and maps a terminology lookup result onto the problem. Every delete follows
 * the same path: a repository call, then removal from the local, signing and per-provider
 * collections, then a reload of the problem through MVM and a rebuild of care-planning data in
 * RePopulateCVGs. A lookup flows from GetSNOMED to ChosenProblem, which checks for duplicates and
 * opens a dialog when there are several candidates, and then to ProcessChosenProblem. That last
 * step either swaps in an existing record or copies the lookup fields onto the current one.
 * Property-change notifications are raised by hand after each change so that bound views refresh.
 */
using NORVOTRO.Base;
using NORVOTRO.Interface.View;
using NORVOTRO.Interface.ViewModel;
using NORVOTRO.Model;
using NORVOTRO.Model.Repository;
using NORVOTRO.Services;
using NORVOTRO.Util;
using NORVOTRO.View;
using MSC.VC.Common;
using CDACommon.VueCentric;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Threading;

namespace NORVOTRO.ViewModel
{
    public partial class ProblemViewModel : BaseViewModel, ICloseCommandProvider, ISaveCommandProvider, IComparable<ProblemViewModel>
    {
        #region Private Properties

        /// <summary>
        /// The answer depends on the selected grid column code. Goal notes and care plans need an
        /// IEN other than -99999 and must be either unsigned or deletable under ProviderCanDelete.
        /// Visit instructions and OB notes need non-blank text and must be unsigned. Any other
        /// column code gives false.
        /// </summary>
        private bool CanReplace
        {
            get
            {
                switch (SelectedGridColumn)
                {
                    case "GN":
                        return SelectedGoalNote != null && SelectedGoalNote.IEN != -99999 && (SelectedGoalNote.IsUnSigned || ProviderCanDelete);
                    case "CP":
                        return SelectedCarePlan != null && SelectedCarePlan.IEN != -99999 && (SelectedCarePlan.IsUnSigned || ProviderCanDelete);
                    case "VI":
                        return SelectedVisitInstruction != null && SelectedVisitInstruction.Texts.Value.Trim().Length > 0 && SelectedVisitInstruction.IsUnSigned;
                    case "OB":
                        return SelectedOBNote != null && SelectedOBNote.Texts.Value.Trim().Length > 0 && SelectedOBNote.IsUnSigned;
                    default: return false;
                }
            }
        }

        /// <summary>
        /// Unlike CanReplace, every column requires the item to be unsigned, and ProviderCanDelete
        /// plays no part. VI and OB check the IEN against -88888 instead of checking text. Example:
        /// an unsigned care plan with IEN 120 gives true, but the same plan once signed gives
        /// false.
        /// </summary>
        private bool CanSign
        {
            get
            {
                switch (SelectedGridColumn)
                {
                    case "GN":
                        return SelectedGoalNote != null && SelectedGoalNote.IEN != -99999 && SelectedGoalNote.IsUnSigned;
                    case "CP":
                        return SelectedCarePlan != null && SelectedCarePlan.IEN != -99999 && SelectedCarePlan.IsUnSigned;
                    case "VI":
                        return SelectedVisitInstruction != null && SelectedVisitInstruction.IEN != -88888 && SelectedVisitInstruction.IsUnSigned;
                    case "OB":
                        return SelectedOBNote != null && SelectedOBNote.IEN != -88888 && SelectedOBNote.IsUnSigned;
                    default: return false;
                }
            }
        }

        /// <summary>
        /// A null or empty description counts as not historical. Example: a description of "*Old
        /// fracture" gives true, and "Old fracture" gives false.
        /// </summary>
        private bool IsHistoricalData { get { return !string.IsNullOrEmpty(Problem.SNOMEDDesc) && Problem.SNOMEDDesc.StartsWith("*"); } }

        #endregion Private Properties

        #region Public Methods
 
        /// <summary>
        /// The change manager is built over a one-item collection that holds only this view model,
        /// so it tracks changes to this problem alone.
        /// </summary>
        public void CreateChangeManager()
        {
            ObservableCollection<ProblemViewModel> lstGui = new ObservableCollection<ProblemViewModel>();
            lstGui.Add(this);
            ObservableCollection<ProblemViewModel> gui = lstGui;
            ChangeManager = new RPCChangeManager(gui);
        }

        /// <summary>
        /// With logicalDelete the instruction is marked entered in error, with the given type and
        /// reason; otherwise it is deleted outright by IEN. Local state changes only when StatusOk
        /// is true; a null or false status leaves every collection untouched.
        /// </summary>
        public void DeleteVisitInstruction(VisitInstruction vi, bool logicalDelete, String deleteType, String otherReason)
        {
            OperationResult result = logicalDelete ?
                ProblemRepos.SetVisitInstructionEnteredInError(vi, deleteType, otherReason) :
                ProblemRepos.DeleteInstruction(InstructionType.VisitIns, vi.IEN);
            if (result.StatusOk.HasValue && result.StatusOk.Value)
            {
                // Removing the item from signing and from the login provider's latest info first
                // keeps a deleted instruction from being offered for signature or shown as
                // current.
                Signing.Remove(vi);
                LoginProviderLatestInfo.InUnitVisitInstructions.Remove(vi);
                // The lookup is by IEN because the collection may hold a different instance with
                // the same IEN than the one passed in.
                VisitInstruction viRemove = VisitInstructions.FirstOrDefault(t => t.IEN == vi.IEN);
                VisitInstructions.Remove(viRemove);
                VisitInstruction viRemove2 = ProviderInfo.InUnitVisitInstructions.FirstOrDefault(t => t.IEN == vi.IEN);
                if (viRemove2 != null)
                    ProviderInfo.InUnitVisitInstructions.Remove(viRemove2);
                VisitInstructions.Remove(vi);
                // The reload and repopulate rebuild the problem and its care-planning summaries
                // from the server, so the deleted instruction drops out of them.
                Problem = MVM.LoadProblem(Problem);
                RePopulateCVGs();

                // When the login provider has no visit instruction left but others remain, the
                // first non-deleted one is promoted into the latest info. This happens only if
                // that instruction belongs to the encounter's provider.
                if (LoginProviderLatestInfo.InUnitVisitInstructions.Count == 0 && VisitInstructions.Count > 0)
                {
                    VisitInstruction viNew = VisitInstructions.FirstOrDefault(t => t.Deleted == 0);
                    if (viNew != null && viNew.ProviderIEN == Context.Encounter.Provider)
                        LoginProviderLatestInfo.InUnitVisitInstructions.Add(viNew);
                }
            }
        }

        /// <summary>
        /// Reloading replaces Problem with a freshly loaded record, which would drop education
        /// choices not yet saved. The current list is therefore copied with ToList before
        /// LoadProblem and put back into the new record.
        /// </summary>
        public void ReloadProblemPreserveEducations()
        {
            List<EducationRecord> edList = Problem.Educations.ToList();
            ProblemRecord newProblem = MVM.LoadProblem(Problem);
            newProblem.Educations.Clear();
            foreach (EducationRecord item in edList)
                newProblem.Educations.Add(item);
            Problem = newProblem;
            RePopulateCVGs();
        }

        /// <summary>
        /// Follows the same steps as DeleteVisitInstruction, but uses the OB-note repository calls
        /// and the OB-note collections. The latest-info promotion rule is the same.
        /// </summary>
        public void DeleteOBNote(VisitInstruction ob, bool logicalDelete, String deleteType, String otherReason)
        {
            OperationResult result = logicalDelete ?
                ProblemRepos.SetOBNoteEnteredInError(ob, deleteType, otherReason) :
                ProblemRepos.DeleteOBNote(ob);
            if (result.StatusOk.HasValue && result.StatusOk.Value)
            {
                Signing.Remove(ob);
                LoginProviderLatestInfo.InUnitOBNotes.Remove(ob);
                VisitInstruction OBRemove = OBNotes.FirstOrDefault(t => t.IEN == ob.IEN);
                OBNotes.Remove(OBRemove);
                VisitInstruction OBRemove2 = ProviderInfo.InUnitOBNotes.FirstOrDefault(t => t.IEN == ob.IEN);
                if (OBRemove2 != null)
                    ProviderInfo.InUnitOBNotes.Remove(OBRemove2);
                OBNotes.Remove(ob);
                Problem = MVM.LoadProblem(Problem);
                RePopulateCVGs();

                if (LoginProviderLatestInfo.InUnitOBNotes.Count == 0 && OBNotes.Count > 0)
                {
                    VisitInstruction obNew = OBNotes.FirstOrDefault(t => t.Deleted == 0);
                    if (obNew != null && obNew.ProviderIEN == Context.Encounter.Provider)
                        LoginProviderLatestInfo.InUnitOBNotes.Add(obNew);
                }
            }
        }

        /// <summary>
        /// EnsureVisit must succeed first. After that, an existing encounter handle is enough.
        /// Otherwise the visit is looked up for the patient and stored in VisitContext, and a null
        /// result or an IEN of 0 gives false.
        /// </summary>
        public bool EstablishedVisit()
        {
            bool result = VisitContext.EnsureVisit();
            if (!result)
                return false;

            if (Context.Encounter.Handle != 0)
                return true;

            Visit visit = ProblemRepos.GetVisitIEN(VisitContext.Visit, Context.Patient.Handle);

            if (visit == null || visit.IEN == 0)
                return false;

            VisitContext.Visit = visit;

            return true;
        }

        /// <summary>
        /// Serves as a collection-view filter. Only comment records flagged JustShow or Add stay
        /// visible, so records with any other action flag drop out of view; items that are not
        /// comment records are hidden.
        /// </summary>
        public bool FilterComments(object item)
        {
            CommentRecord Record = item as CommentRecord;
            if (Record != null)
            {
                if ((Record.DBFlag == RPCPrepareAction.JustShow) || (Record.DBFlag == RPCPrepareAction.Add)) return true;
            }
            return false;
        }

        /// <summary>
        /// Fetches nothing itself; it only makes the view re-read the three injury-related
        /// properties.
        /// </summary>
        public void GetInjuryForProblemViewModel()
        {
            NotifyPropertyChanged("IsInjury");
            NotifyPropertyChanged("ResolvedInjuryAssociatedWith");
            NotifyPropertyChanged("ResolvedInjuryDescription");
        }

        /// <summary>
        /// The server call is skipped entirely when the problem has no care plans, goal notes,
        /// visit instructions or OB notes. Unlike RePopulateCVGs, it raises no notifications and
        /// does not push summaries to the unit infos.
        /// </summary>
        public void PopulateInstructions()
        {
            if (CarePlans.Count == 0 && GoalNotes.Count == 0 &&
                VisitInstructions.Count == 0 && OBNotes.Count == 0)
                return;

            IList<String> cvgList = ProblemRepos.GetCarePlanData(Problem.IEN, 999);
            if (cvgList.Count > 0)
            {
                Problem.PopulateCVGs(cvgList);
                UpdateUnitInfoSeries();
            }
        }

        /// <summary>
        /// The server is always queried, but an empty result leaves the existing care-planning data
        /// and summaries as they were. When data comes back, SummaryAll is copied to the default
        /// info, the all info and every provider info, so every tab shows the same care-planning
        /// activities.
        /// </summary>
        public void RePopulateCVGs()
        {
            IList<String> cvgList = ProblemRepos.GetCarePlanData(Problem.IEN, 999);
            
            if (cvgList.Count > 0)
            {
                Problem.PopulateCVGs(cvgList);
                UpdateUnitInfoSeries();
                NotifyPropertyChanged("ProviderInfo");
                NotifyPropertyChanged("LoginProviderLatestInfo");
                NotifyPropertyChanged("SummaryAll");
                NotifyPropertyChanged("SummaryLatest");
                DefaultInfo.InUnitCarePlanningActivities = SummaryAll;
                AllInfo.InUnitCarePlanningActivities = SummaryAll;
                foreach (ProviderUnitInfo item in ProviderInfos)
                {
                    item.InUnitCarePlanningActivities = SummaryAll;
                }
            }
        }

        /// <summary>
        /// A value of true adds the topic and false removes it. A null edu changes nothing, but the
        /// three notifications still fire.
        /// </summary>
        public void UpdateEducations(EducationRecord edu, bool value)
        {
            if (value)
            {
                if (edu != null)
                {
                    // if this was previously deleted, find it in the full list and add it into Problem.Educations
                    EducationRecord match = this.MVM.VisitEducations.FirstOrDefault(t => t.EdMneumonic == edu.EdMneumonic);

                    if (match != null)
                        Problem.Educations.Add(match);
                    else
                    {
                        // The new record has IEN 0 and belongs to this problem. With no encounter
                        // (handle 0), the visit, provider and provider name are left as 0 or empty
                        // instead of being read from the context.
                        EducationRecord edNew = new EducationRecord()
                        {
                            Topic = edu.Topic,
                            EdMneumonic = edu.EdMneumonic,
                            IEN = 0,
                            VisitIEN = Context.Encounter.Handle == 0 ? 0 : Context.Encounter.Handle,
                            ProviderIEN = Context.Encounter.Handle == 0 ? 0 : Context.Encounter.Provider,
                            ProviderName = Context.Encounter.Handle == 0 ? "" : Context.Encounter.ProviderName,
                            ProblemIEN = Problem.IEN
                        };
                        Problem.Educations.Add(edNew);
                    }
                }
            }
            else
            {
                // remove from education list
                if (edu != null)
                {
                    // Removal uses the exact instance passed in. The by-mnemonic and by-topic
                    // callers look it up in Problem.Educations first, so the stored instance is
                    // the one removed.
                    Problem.Educations.Remove(edu);
                }
            }
            NotifyPropertyChanged("HasAnyEducation");
            NotifyPropertyChanged("SummaryAll");
            NotifyPropertyChanged("SummaryLatest");
        }

        /// <summary>
        /// Looks in the problem's own educations before EdSubtopics. An unknown mnemonic does
        /// nothing, and if several records share the mnemonic, only the first is affected.
        /// </summary>
        public void UpdateEducationsByMnemonic(String value, bool isSelected)
        {
            EducationRecord ed =  Problem.Educations.FirstOrDefault(t => t.EdMneumonic == value);
            if (ed == null)
                ed = EdSubtopics.FirstOrDefault(t => t.EdMneumonic == value);

            if (ed != null)
                UpdateEducations(ed, isSelected);
        }

        /// <summary>
        /// Same lookup as UpdateEducationsByMnemonic, but it matches on the topic text, so two
        /// topics with identical text resolve to the first one found.
        /// </summary>
        public void UpdateEducationsByTopic(String value, bool isSelected)
        {
            EducationRecord ed = Problem.Educations.FirstOrDefault(t => t.Topic == value);
            if (ed == null)
                ed = EdSubtopics.FirstOrDefault(t => t.Topic == value);

            if (ed != null)
                UpdateEducations(ed, isSelected);
        }
        /// <summary>
        /// Reloads nothing. It only tells bound views to re-read the problem, its instruction
        /// collections and the summaries after they were changed elsewhere.
        /// </summary>
        public void UpdateProblemData()
        {
            NotifyPropertyChanged("LoginProviderLatestInfo");
            NotifyPropertyChanged("GoalNotes");
            NotifyPropertyChanged("CarePlans");
            NotifyPropertyChanged("VisitInstructions");
            NotifyPropertyChanged("OBNotes");
            NotifyPropertyChanged("CarePlanningActivities");
            NotifyPropertyChanged("SummaryAll");
            NotifyPropertyChanged("SummaryLatest");
            NotifyPropertyChanged("Problem");
            NotifyPropertyChanged("EdSubtopics");
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Type "S" is kept single-valued. If an S qualifier already exists, its fields are
        /// overwritten in place and stamped with the current user and host date, and no new record
        /// is added. Example: adding S term X while S term Y exists leaves one S qualifier holding
        /// X. Other types always append.
        /// </summary>
        private void AddQualifier(QualifierRecord qualifierRecord)
        {
            if (qualifierRecord.Type == "S")
            {
                foreach (QualifierRecord r in Qualifiers)
                {
                    if (r.Type == "S")
                    {
                        r.IEN = qualifierRecord.IEN;
                        r.SNOMEDConceptID = qualifierRecord.SNOMEDConceptID;
                        r.SNOMEDDescID = qualifierRecord.SNOMEDDescID;
                        r.Term = qualifierRecord.Term;
                        r.EnteredByIEN = Context.User.Handle;
                        r.EnteredDate = DateFunctions.DateToFMDateStr(Context.Session.HostDateTime);
                        return;
                    }
                }
            }
            // A new record is built instead of adding the argument itself, so later edits to the
            // dialog record do not reach Qualifiers. The entering user and date always come from
            // the session, not from the input.
            QualifierRecord newQ = new QualifierRecord()
            {
                Type = qualifierRecord.Type,
                IEN = qualifierRecord.IEN,
                SNOMEDConceptID = qualifierRecord.SNOMEDConceptID,
                SNOMEDDescID = qualifierRecord.SNOMEDDescID,
                Term = qualifierRecord.Term,
                EnteredByIEN = Context.User.Handle,
                EnteredDate = DateFunctions.DateToFMDateStr(Context.Session.HostDateTime),
                Delete = qualifierRecord.Delete
            };
            Qualifiers.Add(newQ);
        }

        /// <summary>
        /// Marks each dialog qualifier that matches an existing one (same concept ID and type) as
        /// selected. It also copies the existing values into any blank dialog fields, so a later
        /// save keeps the IEN and entry details. Values the dialog already holds are never
        /// overwritten.
        /// </summary>
        private void CheckTheBoxOnExistingQualifiers(List<QualifierRecord> dialogQualifiers)
        {
            foreach (QualifierRecord q in Qualifiers)
            {
                QualifierRecord match = FindQualifier(q, dialogQualifiers);
                if (match == null)
                    continue;

                #region Make sure all data is transfer to dialog qualifier.
                if (String.IsNullOrEmpty(match.SNOMEDDescID)) match.SNOMEDDescID = q.SNOMEDDescID;
                if (String.IsNullOrEmpty(match.Term)) match.Term = q.Term;
                if (match.EnteredByIEN == 0) match.EnteredByIEN = q.EnteredByIEN;
                if (String.IsNullOrEmpty(match.EnteredDate)) match.EnteredDate = q.EnteredDate;
                if (match.IEN == 0) match.IEN = q.IEN;
                #endregion

                match.IsSelected = true;
            }
        }

        /// <summary>
        /// Follows the same result check as the other deletes. The instruction type decides whether
        /// the item leaves CarePlans or GoalNotes; any other type is removed only from Signing.
        /// HasInstructions is raised before the reload so the view re-reads it.
        /// </summary>
        private void DeleteCarePlan(PlanningInstruction pi, bool logicalDelete, String deleteType, String otherReason)
        {
            OperationResult result = logicalDelete ?
                ProblemRepos.SetCarePlanEnteredInError(pi, deleteType, otherReason) :
                ProblemRepos.DeleteInstruction(pi.IType, pi.IEN);
            if (result.StatusOk.HasValue && result.StatusOk.Value)
            {
                if (pi.IType == InstructionType.CarePlan)
                    CarePlans.Remove(pi);
                else if (pi.IType == InstructionType.GoalNote)
                    GoalNotes.Remove(pi);
                Signing.Remove(pi);
                NotifyPropertyChanged("HasInstructions");

                Problem = MVM.LoadProblem(Problem);
                RePopulateCVGs();
            }
        }

        /// <summary>
        /// Any ProblemUnitInfo item passes as long as at least one provider info is selected; the
        /// item's own fields are not consulted.
        /// </summary>
        private bool FilterInfoUnit(object item)
        {
            ProblemUnitInfo pi = item as ProblemUnitInfo;
            return pi != null && ProviderInfos.Any(t => t.IsSelected);
        }

        private void FilterProviderTabs()
        {
            // The cast requires the default view of UnitInfoSeries to be a ListCollectionView, and
            // it throws if the view is any other kind.
            ListCollectionView view = (ListCollectionView)CollectionViewSource.GetDefaultView(UnitInfoSeries);
            if (view != null)
            {
                view.Filter = FilterInfoUnit;
            }
        }

        /// <summary>
        /// Non-ProblemUnitInfo items are hidden, and the rest show according to their own
        /// IsSelected flag.
        /// </summary>
        private bool FilterUnitInfoSeries(object item)
        {
            ProblemUnitInfo pi = item as ProblemUnitInfo;
            if (pi != null)
                return pi.IsSelected;
            return false;
        }


        /// <summary>
        /// Matches on SNOMED concept ID and type together, and returns null when nothing matches.
        /// </summary>
        private QualifierRecord FindQualifier(QualifierRecord qualifier, List<QualifierRecord> qualifiers)
        {
            return qualifiers.Find(qr => qr.SNOMEDConceptID == qualifier.SNOMEDConceptID && qr.Type == qualifier.Type);
        }

        private WordProcessingField GetEducationDetail()
        {
            return new WordProcessingField();
        }

        /// <summary>
        /// The lookup returns a caret-delimited string. Fewer than three pieces shows a message and
        /// fails, and an empty description ID or concept ID fails silently. Piece 5 is the
        /// laterality code, where "~" means laterality is not required, and pieces 6 and 8 are "1"
        /// flags. Example: "D1^C1^Asthma^J45^~^0^x^0" gives RequireLaterality false,
        /// DisplayLaterality false and RequireEpisodicity false.
        /// </summary>
        private bool GetSNOMED(string snomedHint)
        {
            string result = NORVOTRO.Services.SnomedService.ExecuteLaterality(snomedHint, true);
            if (result.PieceCount("^") < 3)
            {
                BaseViewModel.ShowMessage("APELON: Execute() returned: " + result + ", should return ( SNOMEDDescID ^ SNOMEDConceptID ^ SNOMEDDesc ).", "Not enough data from APELON : Execute()");
                return false;
            }

            if (result.Piece("^", 1) == "" || result.Piece("^", 2) == "")
                return false;

            ProblemRecord prob = new ProblemRecord()
            {
                SNOMEDDescID = result.Piece("^", 1),
                SNOMEDConceptID = result.Piece("^", 2),
                SNOMEDDesc = result.Piece("^", 3),
                ICD = result.Piece("^", 4),
                RequireLaterality = result.Piece("^", 5) != "~",
                DisplayLaterality = result.Piece("^", 6) == "1",
                DefaultStatus = NORVOTRO.Model.ProblemStatus.FromCode(result.Piece("^", 7)),
                RequireEpisodicity = result.Piece("^", 8) == "1"
            };

            // In edit mode the current IEN is carried over, so the duplicate check and the later
            // IEN comparisons refer to the problem being edited.
            if (InEditMode)
                prob.IEN = Problem.IEN;

            LateralityRecord lateralityRecord = new LateralityRecord(result.Piece("^", 5));
            prob.Laterality = lateralityRecord.SNOMEDConceptID;

            String action;
            // Passing isSave as false means an exact duplicate only produces a notice; it never
            // blocks.
            LatDupRecord chosenProblem = ChosenProblem(prob, out action, false);
            return ProcessChosenProblem(prob, chosenProblem, action);
        }

        /// <summary>
        /// The repository supplies the candidates. A single candidate is taken directly, several
        /// open the selection dialog, and none gives null. The action starts as empty, becomes "DO
        /// NOT SAVE" on a cancelled save or a blocking duplicate, and otherwise takes the chosen
        /// candidate's Action.
        /// </summary>
        public LatDupRecord ChosenProblem(ProblemRecord problem, out String action, bool isSave)
        {
            #region Create Dialog
            List<LatDupRecord> latList = ProblemRepos.CheckForDuplication(problem, problem.IEN);
            action = "";
            LatDupRecord chosenProblem = (latList.Count > 1 ? DisplayDupDialog(latList, "De-Duplicate Problem") : latList.FirstOrDefault());
            #endregion

            #region Evaluate Choice
            // A null here means the dialog was cancelled or there were no candidates. Outside a
            // save, action stays empty, so the caller still updates its text.
            if (chosenProblem == null)
            {
                // HACK: This is a hack to solve the problem of filter not applied when this window is invoked by door step dialog.
                InitPVM();

                if (isSave) // if cancel button is clicked, don't save, otherwise, still need to inform UI layer to set text.
                    action = "DO NOT SAVE";

                return null;
            }

            action = chosenProblem.Action;

            // During a save, an exact match that belongs to a different problem blocks the save,
            // and the user sees a message that closes after 5000 ms. The candidate is still
            // returned so the caller can see what matched.
            if (chosenProblem.ExactMatch && chosenProblem.IEN != problem.IEN & isSave)
            {
                // similar problem exists, quit
                NORVOTRO.Model.AutoClosingMessageBox.Show(problem.SNOMEDDesc + " already exists, can not Save.", "De-Duplicate Problem", 5000);
                action = "DO NOT SAVE";
                return chosenProblem;
            }

            // A positive candidate IEN is written back into the problem passed in, so the caller
            // now points at the existing record. A candidate IEN of 0 leaves the problem
            // unchanged.
            if (chosenProblem.IEN > 0)
                problem.IEN = chosenProblem.IEN;

            // Outside a save, an exact match on an existing record only tells the user that it
            // will be reused.
            if (chosenProblem.ExactMatch && chosenProblem.IEN > 0 && !isSave)
                NORVOTRO.Model.AutoClosingMessageBox.Show(problem.SNOMEDDesc + " already exists, using existing Problem.", "De-Duplicate Problem", 5000);
            #endregion

            return chosenProblem;
        }

        /// <summary>
        /// Returns true only when the chosen candidate has a positive IEN, that is, an existing
        /// problem, whether or not fields were copied. The done flag alone decides whether the
        /// lookup fields are copied onto the current Problem.
        /// </summary>
        private bool ProcessChosenProblem(ProblemRecord prob, LatDupRecord chosenProblem, string action)
        {
            bool done = true;

            if (chosenProblem == null)
                return false;

            bool result = chosenProblem.IEN > 0;

            //  this could be a new problem (from APELON, not from database) selection
            //  then don't use this invalid IEN to lookup problem from database.
            if (chosenProblem.IEN > 0 && action == "Select/Edit")
            {
                // Picking a different existing problem swaps in its record, preferring the copy
                // MVM already has loaded over a repository fetch. The lookup's default status is
                // kept, and nothing else is copied. If neither source finds the record, the method
                // returns false before any notification.
                if (chosenProblem.IEN != Problem.IEN)
                {
                    ProblemRecord temp = null;

                    ProblemViewModel matched = MVM.GetProblemFirstOrDefault(t => t.Problem.IEN == chosenProblem.IEN);
                    if (matched != null)
                        temp = matched.Problem;
                    if (temp == null)
                        temp = ProblemRepos.GetProblemRecord(chosenProblem.IEN, false);

                    if (temp == null) return false;

                    this.Problem = temp;
                    this.Problem.DefaultStatus = prob.DefaultStatus;
                    done = false;
                }
                else
                    // in theory, "select/edit" should not select the same problem in "prob" before it's assigned.
                    // only process non exact match situation.
                    done = !chosenProblem.ExactMatch;
            }

            // Example: Select/Edit on the same problem with an exact match sets done to false and
            // copies nothing. A candidate with IEN 0 is copied and returns false.
            if (done)
            {
                #region Transfer Value
                Problem.SNOMEDDescID = prob.SNOMEDDescID;
                SNOMEDConceptID = prob.SNOMEDConceptID;
                SNOMEDDesc = prob.SNOMEDDesc;
                Problem.ICD = prob.ICD; // HACK: was prob.ICD.ICDDescription -- testing suggests that the value here need to be the IEN, not description.
                Problem.RequireLaterality = prob.RequireLaterality;
                Problem.Laterality = prob.Laterality;
                Problem.DisplayLaterality = prob.DisplayLaterality;
                Problem.Status = prob.DefaultStatus;
                Problem.RequireEpisodicity = prob.RequireEpisodicity;
                if (Problem.ICD != null)
                    IsAsthmaRelated = ProblemRepos.IsAsthmaCode(Problem.ICD, Problem.SNOMEDDescID);
                // The raw fracture-healing text is fetched for the new concept ID and then parsed
                // into the healing list. The formatted summary comes back through the out
                // parameter.
                string rawSummary = ProblemRepos.GetFractureHealings(this.SNOMEDConceptID);
                string formatedSummary;
                Problem.FractureHealings = ProblemRepos.GetFractureHealings(rawSummary, out formatedSummary);
                Problem.FractureSummary = formatedSummary;
                #endregion
            }

            // Notify changes.
            NotifyPropertyChanged("SNOMEDDescPseudo");
            // These notifications fire on every path past the null check, including after a record
            // swap, so the view always re-reads the problem.
            NotifyPropertyChanged("ProviderNarrative");
            NotifyPropertyChanged("ProviderText");
            NotifyPropertyChanged("Problem");
            NotifyPropertyChanged("HasFractureHealings");
            NotifyPropertyChanged("FractureSummary");
            NotifyPropertyChanged("FractureHealings");

            return result;
        }
        /// <summary>
        /// ShowDialog blocks until the window closes. The close callback therefore sets selectedLat
        /// before the return. Closing without a selection returns null.
        /// </summary>
        private LatDupRecord DisplayDupDialog(List<LatDupRecord> latlist, string title)
        {
            LatDupRecord selectedLat = null;
            var vm = new NORVOTRO.ViewModel.DuplicateLatViewModel() { Title = title, LatList = latlist };
            // HACK: creating view repeatedly creates memory leak, use service and View-View Model convention.
            var dlg = new NORVOTRO.View.DuplicateLatView() { Context = vm };
            vm.CloseCallback = (selected) =>
            {
                dlg.Close();
                if (selected != null)
                {
                    selectedLat = selected;
                }
            };
            dlg.ShowDialog();
            return selectedLat;
        }

        /// <summary>
        /// Resolves a problem to its laterality equivalent for POV. A single candidate is used
        /// directly, several go through the dialog, and none or a cancel gives null. A candidate
        /// with IEN 0 creates a new problem through MVM; a different existing IEN returns that
        /// loaded problem, and the same IEN returns the input unchanged.
        /// </summary>
        public ProblemRecord POVEquivalentProblems(ProblemRecord problem)
        {
            List<LatDupRecord> dupList = ProblemRepos.GetLateralityEquivalents(problem);

            #region Create Dialog
            LatDupRecord dupProblem = (dupList.Count > 1 ? DisplayDupDialog(dupList, "De-Duplicate Problem for POV") : dupList.FirstOrDefault());
            if (dupProblem == null)
                return null;
            #endregion

            #region Add New Problem
            if (dupProblem.IEN == 0)
            {
                ItemRecord ir = new ItemRecord()
                {
                    MappedICD = dupProblem.ICD,
                    SNOMEDConceptID = dupProblem.SNOMEDConceptID,
                    SNOMEDDesc = dupProblem.Desc,
                    SNOMEDDescID = dupProblem.SNOMEDDescID,
                    LateralityInfo = new LateralityRecord()
                };
                ir.Laterality = dupProblem.Laterality;

                ProblemViewModel newPvm = MVM.AddNewProblemNI(ir);
                problem = newPvm.Problem;
            }
            #endregion
            else if (dupProblem.IEN != problem.IEN)
            {
                // Problems already loaded in MVM are searched first; one not loaded is read from
                // the repository.
                ProblemViewModel pvm = MVM.GetProblemFirstOrDefault(t => t.Problem.IEN == dupProblem.IEN);
                problem = (pvm != null) ? pvm.Problem : ProblemRepos.GetProblemRecord(dupProblem.IEN, false);
            }

            return problem;
        }

        #endregion Private Methods
    }
}
