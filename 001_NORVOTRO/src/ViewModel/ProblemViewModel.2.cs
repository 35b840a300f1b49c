/*
 * Care-planning properties and commands for a single problem in the view model. The goal note,
 * visit instruction, care plan, service and comment collections are exposed for binding, and two
 * tab info objects are built from them: a cached "All Active" one and a "Latest" one that is
 * rebuilt on every read. Several lookup lists are loaded from ProblemRepos on first use and kept
 * in fields. Pass-through properties read the Problem model, and their setters write back and
 * raise NotifyPropertyChanged. Encounter POVs are fetched through ExistingPOVs on the first read
 * that has a visit, and that read also seeds the primary-POV and finding flags; commands come from
 * GetCommand keyed by name.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows.Data;
using System.Windows.Input;
using NORVOTRO.Base;
using NORVOTRO.Interface.ViewModel;
using NORVOTRO.Model;
using NORVOTRO.Model.Repository;
using NORVOTRO.Util;
using NORVOTRO.CIA;
using System.Windows.Media;
using System.Windows;
using System.Windows.Markup;
using NORVOTRO.View;
using System.Windows.Resources;

namespace NORVOTRO.ViewModel {
    public partial class ProblemViewModel : BaseViewModel, ICloseCommandProvider, ISaveCommandProvider, IComparable<ProblemViewModel> {

        #region BEGIN CARE PLANNING RELATED

        /// <summary>
        /// Built once and cached in _allInfo, so the sort setup below runs only on the first read.
        /// It takes the collections returned by this view model's own properties, whereas
        /// DefaultInfo wraps each latest list in a new ObservableCollection.
        /// </summary>
        public AllProblemUnitInfo AllInfo {
            get {
                if (_allInfo != null)
                    return _allInfo;

                _allInfo = new AllProblemUnitInfo()
                {
                    InfoID = "DefaultTabInfoID",
                    Owner = "All Active",
                    InUnitGoalNotes = this.GoalNotes,
                    InUnitVisitInstructions = this.VisitInstructions,
                    InUnitCarePlans = this.CarePlans,
                    InUnitOBNotes = this.OBNotes,
                    InUnitServices = this.Services,
                    InUnitCarePlanningActivities = this.SummaryAll,
                    IsSelected = true
                };

                // GetDefaultView returns the collection's shared default view, so these sort
                // descriptions apply to every control bound to the same collection without its own
                // view. Clearing first keeps exactly one descending EnteredDate sort, so an entry
                // entered on day 5 lists above one entered on day 3.
                var goalsView = (ListCollectionView)CollectionViewSource.GetDefaultView(_allInfo.InUnitGoalNotes);
                if (goalsView != null) {
                    goalsView.SortDescriptions.Clear();
                    var sd = new SortDescription("EnteredDate", ListSortDirection.Descending);
                    goalsView.SortDescriptions.Add(sd);
                }

                var viView = (ListCollectionView)CollectionViewSource.GetDefaultView(_allInfo.InUnitVisitInstructions);
                if (viView != null) {
                    viView.SortDescriptions.Clear();
                    var sd = new SortDescription("EnteredDate", ListSortDirection.Descending);
                    viView.SortDescriptions.Add(sd);
                }

                var cplansView = (ListCollectionView)CollectionViewSource.GetDefaultView(_allInfo.InUnitCarePlans);
                if (cplansView != null) {
                    cplansView.SortDescriptions.Clear();
                    var sd = new SortDescription("EnteredDate", ListSortDirection.Descending);
                    cplansView.SortDescriptions.Add(sd);
                }

                // Services sort on ConsultDate rather than EnteredDate, newest first.
                var servicesView = (ListCollectionView)CollectionViewSource.GetDefaultView(_allInfo.InUnitServices);
                if (servicesView != null) {
                    servicesView.SortDescriptions.Clear();
                    var sd = new SortDescription("ConsultDate", ListSortDirection.Descending);
                    servicesView.SortDescriptions.Add(sd);
                }
                // OBNotes and SummaryAll are assigned above but get no sort description here.
                return _allInfo;
            }
        }

        /// <summary>
        /// When AsthmaClassifications is null or empty, the getter first loads the choices for the
        /// problem's ICD and SNOMEDDescID, and that setter raises its own change notification. It
        /// then returns the repository record that matches the classification text stored on the
        /// problem. The setter writes the chosen record straight to Problem.
        /// </summary>
        public AsthmaClassRecord AsthmaClassification {

            get {
                if (AsthmaClassifications == null || AsthmaClassifications.Count == 0)
                    AsthmaClassifications = ProblemRepos.GetAsthmaClassifications(Problem.ICD, Problem.SNOMEDDescID);
                return ProblemRepos.GetAsthmaClassification(Problem.AsthmaClassification.Classification);
            }
            set {
                Problem.AsthmaClassification = value;
                NotifyPropertyChanged("AsthmaClassification");
            }
        }

        public IList<AsthmaClassRecord> AsthmaClassifications {

            get { return _asthmaClassifications; }
            set {
                _asthmaClassifications = value;
                NotifyPropertyChanged("AsthmaClassifications");
            }
        }

        /// <summary>
        /// Empty when the problem is not asthma related. Otherwise the classification and the
        /// control are joined with one space. When both are empty the result is exactly " ", which
        /// selects the fallback text. Classification "X" with an empty control gives "X ".
        /// </summary>
        public string AsthmaInfo {

            get {
                if (IsAsthmaRelated == false) return "";

                var asthmaInfo = Problem.AsthmaClassification.Classification + " " + Problem.AsthmaControl;

                if (!string.IsNullOrEmpty(asthmaInfo) && asthmaInfo != " ") return asthmaInfo;
                else return "No Asthma Info Available";
            }
        }

        /// <summary>
        /// Variable exposed for XAML to AddProblemControl to access
        /// this property "BtnGetSCTBorderBrush"
        /// </summary>
        public SolidColorBrush BtnGetSCTBorderBrush {

            // The brush is recomputed on every read: red while IsHistoricalData is true, otherwise
            // DefaultBorderBrush. GetSCTCommand is enabled under the same condition.
            get {
                if (IsHistoricalData) {
                    _btnGetSCTBorderBrush = Brushes.Red;
                }
                else
                    _btnGetSCTBorderBrush = DefaultBorderBrush;

                return _btnGetSCTBorderBrush;
            }
            set { _btnGetSCTBorderBrush = value; }
        }

        public SolidColorBrush BtnSNOMEDBorderBrush {

            // Red only when MissingSNOMEDDesc is true, otherwise DefaultBorderBrush, chosen again
            // on each read.
            get {
                      if (MissingSNOMEDDesc == true) {
                   _btnSNOMEDBorderBrush = Brushes.Red;
               }
               else
                   _btnSNOMEDBorderBrush = DefaultBorderBrush;

               return _btnSNOMEDBorderBrush;

            }
            set {
                _btnSNOMEDBorderBrush = value;
                NotifyPropertyChanged("BtnSNOMEDBorderBrush");
            }
        }
        
        /// <summary>
        /// Each read replaces _carePlanningActivites with a new one-item list whose single
        /// ActivityRecord carries the current treatment and education detail.
        /// </summary>
        public List<ActivityRecord> CarePlanningActivities {
            get {
                _carePlanningActivites = new List<ActivityRecord>();
                ActivityRecord activities = new ActivityRecord()
                {
                    TreatmentDetail = GetTreatmentDetail(),
                    EducationDetail = GetEducationDetail()
                };
                _carePlanningActivites.Add(activities);
                return _carePlanningActivites;
            }
            set {
                _carePlanningActivites = value;
                NotifyPropertyChanged("CarePlanningActivities");
            }
        }

        /// <summary>
        /// Reads and writes Problem.CarePlans directly. AllInfo keeps the collection it read when
        /// first built, so assigning a new one here leaves AllInfo holding the earlier instance.
        /// </summary>
        public ObservableCollection<PlanningInstruction> CarePlans {
            get {
                return Problem.CarePlans;
            }
            set {
                Problem.CarePlans = value;
                NotifyPropertyChanged("CarePlans");
            }
        }

        public RPCChangeManager ChangeManager {
            get; set;
        }

        /// <summary>
        /// Opens a modal calendar dialog. Only a non-null date from the callback replaces
        /// OnsetDate, so dismissing the calendar without a date leaves the onset date as it was.
        /// </summary>
        public ICommand ChangeOnsetDateCommand {
            get {
                return GetCommand("ChangeOnsetDateCommand",
                (_) => {
                    var calVM = new CalendarVM();
                    var dlg = new CalendarDialog() { Context = calVM };
                    // The callback is wired before ShowDialog because ShowDialog blocks until the
                    // callback closes the dialog.
                    calVM.CloseCallback = (impDate) => {
                        dlg.Close();
                        if (impDate != null) {
                            this.OnsetDate = impDate;
                        }
                    };
                    dlg.ShowDialog();
                },
                (_) => true);
            }

        }

        public bool ChangeToEdit { get; set; }

        /// <summary>
        /// Loads from the repository whenever the cached list is empty, so an empty result is
        /// fetched again on the next read. _clinicalCourses must be non-null because Count is read
        /// first.
        /// </summary>
        public List<QualifierRecord> ClinicalCourses {
            get {
                if (_clinicalCourses.Count == 0) {
                    _clinicalCourses = ProblemRepos.GetClinicalCourses();
                }
                return _clinicalCourses;
            }
            set { _clinicalCourses = value; }
        }

        public Action<ProblemRecord> CloseCallback { get; set; }

        /// <summary>
        /// Sets IsClosing before invoking CloseCallback with null, so the receiver gets no
        /// ProblemRecord back. The command can always execute.
        /// </summary>
        public ICommand CloseCommand {
            get {
                return GetCommand("CloseCommand",
                (_) => {
                    IsClosing = true;

                    if (CloseCallback != null)
                        CloseCallback(null);
                },
                (_) => true);
            }
        }

        /// <summary>
        /// Null when no problem is loaded, so bindings see no collection rather than an exception.
        /// </summary>
        public ObservableCollection<CommentRecord> CommentRecords {
            get {
                return Problem == null ? null : Problem.Comments;
            }
        }

        /// <summary>
        /// Each narrative is followed by " : ", so the comments "a" and "b" give "a : b : ". Every
        /// entry in Problem.Comments is included whatever its DBFlag.
        /// </summary>
        public string Comments {
            get {
                string allComments = "";
                if (Problem.Comments.Count > 0) {

                    foreach (var comment in Problem.Comments) {
                        allComments += comment.Narrative + " : ";
                    }
                }
                return allComments;
            }
        }

        public string ComprehensionLevel {
            get {
                return Problem.ComprehensionLevel;
            }
            set {
                Problem.ComprehensionLevel = value;
                NotifyPropertyChanged("ComprehensionLevel");
            }
        }

        // new color of Add Problem control - SNOMED Concept Term text box & Get SCT Button
        public SolidColorBrush DefaultBorderBrush { get; set; }

        /// <summary>
        /// Rebuilt on each read, so every access yields new collections filled from the Latest*
        /// helpers, and edits to a previous instance are not carried over. It uses the same InfoID
        /// as AllInfo.
        /// </summary>
        public DefaultUnitInfo DefaultInfo {
            get {

                _defaultInfo = new DefaultUnitInfo()
                {
                    InfoID = "DefaultTabInfoID",
                    Owner = "Latest",
                    InUnitCarePlans = new ObservableCollection<PlanningInstruction>(LatestCarePlans()),
                    InUnitGoalNotes = new ObservableCollection<PlanningInstruction>(LatestGoals()),
                    InUnitVisitInstructions = new ObservableCollection<VisitInstruction>(LatestVisitInstructions()),
                    InUnitServices = new ObservableCollection<Service>(LatestServices()),
                    InUnitCarePlanningActivities = new ObservableCollection<string>(LatestCarePlanningActivities()),
                    IsSelected = true
                };

                return _defaultInfo;
            }
        }

        /// <summary>
        /// Enabled when SelectedComment is set, but it acts on SelectedComments. Comments with an
        /// empty narrative are left out of both the prompt and the deletion, and Narrative must be
        /// non-null for the Length check.
        /// </summary>
        public ICommand DeleteCommentCommand {
            get {
                return GetCommand("DeleteCommentCommand",
                (cp) => {

                    if (SelectedComments != null && SelectedComments.Count > 0) {

                        var toBeRemoved = new List<CommentRecord>();
                        toBeRemoved.AddRange(SelectedComments.Where(c => c.Narrative.Length > 0));

                        // Each listed line reads "*Comment# " plus the number, "-", then the
                        // narrative, for example "*Comment# 3-text".
                        var message = new StringBuilder();
                        message.Append("Are you sure that you wish to delete the following Comments ?");
                        message.Append(Environment.NewLine);
                        foreach (var comment in toBeRemoved) {
                            message.Append("*");
                            message.Append("Comment# ");
                            message.Append(comment.Number);
                            message.Append("-");
                            message.Append(comment.Narrative);
                            message.Append(Environment.NewLine);
                        }
                        
                        OKCancelMessageView dlg = new OKCancelMessageView();
                        OKCancelMessageViewModel context = new OKCancelMessageViewModel()
                        {
                            Title = "Warning!",
                            Message = message.ToString(),
                        };
                        dlg.DataContext = context;

                        // The records stay in CommentRecords and only their DBFlag changes.
                        // Afterwards the collection change is raised and the filtered comment list
                        // is refreshed.
                        context.CloseCallback = (ok) => {
                            dlg.Close();

                            if (ok) {

                                foreach (var item in toBeRemoved) {
                                    CommentRecord cr = item;

                                    // A saved comment is matched by a non-zero CommentIEN and
                                    // flagged Delete. Requiring a non-zero value stops unsaved
                                    // comments, all with IEN 0, from matching one another.
                                    var crm = CommentRecords.FirstOrDefault(pc =>
                                                             pc.CommentIEN != 0 && pc.CommentIEN == cr.CommentIEN);
                                    if (crm != null)
                                        crm.DBFlag = RPCPrepareAction.Delete;
                                    else {
                                        CommentRecord cr2 = item;
                                        // A comment with no saved match is found by narrative
                                        // instead and flagged Noaction. With duplicate narratives,
                                        // the first matching record in the collection is flagged.
                                        crm = CommentRecords.FirstOrDefault(pc => pc.Narrative == cr2.Narrative);
                                        if (crm != null)
                                            crm.DBFlag = RPCPrepareAction.Noaction;
                                    }
                                }

                                NotifyPropertyChanged("CommentRecords");
                                ShowFilteredComments();
                            }
                        };
                        dlg.ShowDialog();
                    }
                },
                (cp) => SelectedComment != null);
            }
        }

        /// <summary>
        /// SelectedGridColumn picks the grid: "VI" visit instructions, "OB" OB notes, "GN" goal
        /// notes, "CP" care plans. For any other value only QueryText is set on the dialog model.
        /// LogicalDelete starts as the selected item's IsSigned.
        /// </summary>
        public ICommand DeleteCVGCommand {
            get {
                return GetCommand("DeleteCVGCommand",
                (cp) => {

                    var vm = new CarePlanDeleteViewModel();

                    if (SelectedGridColumn == "VI") {
                        vm.Title = "Delete Visit Instruction";
                        vm.LogicalDelete = SelectedVisitInstruction.IsSigned;
                        vm.ItemText = SelectedVisitInstruction.Texts.Value;
                    }
                    else if (SelectedGridColumn == "OB") {
                        vm.Title = "Delete OB Note";
                        vm.LogicalDelete = SelectedOBNote.IsSigned;
                        vm.ItemText = SelectedOBNote.Texts.Value;

                    }
                    else if (SelectedGridColumn == "GN") {
                        vm.Title = "Delete Goal Note";
                        vm.LogicalDelete = SelectedGoalNote.IsSigned;
                        vm.ItemText = SelectedGoalNote.Texts.Value;
                        // Goal notes and care plans both go through DeleteCarePlan, so the item's
                        // IType is set here to record which kind it is.
                        SelectedGoalNote.IType = InstructionType.GoalNote;

                    }
                    else if (SelectedGridColumn == "CP") {
                        vm.Title = "Delete Care Plan";
                        vm.LogicalDelete = SelectedCarePlan.IsSigned;
                        vm.ItemText = SelectedCarePlan.Texts.Value;
                        // Marks the item as a care plan before it reaches DeleteCarePlan.
                        SelectedCarePlan.IType = InstructionType.CarePlan;
                    }

                    vm.QueryText = "Delete entry?";

                    var dlg = new CarePlanDeleteView { Context = vm };
                    // A non-null result means the deletion was confirmed. The callback passes the
                    // dialog's LogicalDelete, DeleteType and OtherReason into the matching delete
                    // helper.
                    vm.CloseCallback = (pr) => {
                        dlg.Close();

                        if (pr != null) {
                            if (SelectedGridColumn == "VI") {
                                DeleteVisitInstruction(SelectedVisitInstruction, vm.LogicalDelete, vm.DeleteType, vm.OtherReason);
                            }
                            else if (SelectedGridColumn == "OB") {
                                DeleteOBNote(SelectedOBNote, vm.LogicalDelete, vm.DeleteType, vm.OtherReason);
                            }
                            else if (SelectedGridColumn == "GN") {
                                DeleteCarePlan(SelectedGoalNote, vm.LogicalDelete, vm.DeleteType, vm.OtherReason);

                                // The deleted goal note is also removed, matched by IEN, from the
                                // login provider's latest tab and from the provider tab, so
                                // neither keeps showing it.
                                var loginProviderGoalNote = LoginProviderLatestInfo.InUnitGoalNotes.
                                    FirstOrDefault(g => g.IEN == SelectedGoalNote.IEN);
                                if (loginProviderGoalNote != null) {
                                    LoginProviderLatestInfo.InUnitGoalNotes.Remove(loginProviderGoalNote);
                                }

                                var latestProviderGoalNote = ProviderInfo.InUnitGoalNotes.
                                    FirstOrDefault(g => g.IEN == SelectedGoalNote.IEN);
                                if (latestProviderGoalNote != null)
                                    ProviderInfo.InUnitGoalNotes.Remove(latestProviderGoalNote);

                                // If the provider tab is now empty but the login provider's list
                                // is not, that list's first entry is copied in. For example, when
                                // the provider tab held only the deleted note and two login
                                // entries remain, the first of those two is added.
                                if (ProviderInfo.InUnitGoalNotes.Count == 0 && LoginProviderLatestInfo.InUnitGoalNotes.Count != 0)
                                    ProviderInfo.InUnitGoalNotes.Add(LoginProviderLatestInfo.InUnitGoalNotes[0]);

                            }
                            else if (SelectedGridColumn == "CP") {
                                DeleteCarePlan(SelectedCarePlan, vm.LogicalDelete, vm.DeleteType, vm.OtherReason);

                                // The same IEN-based removal and refill from the login provider's
                                // list is applied to care plans.
                                var loginProviderCarPlan = LoginProviderLatestInfo.InUnitCarePlans.
                                    FirstOrDefault(c => c.IEN == SelectedCarePlan.IEN);
                                if (loginProviderCarPlan != null) {
                                    LoginProviderLatestInfo.InUnitCarePlans.Remove(loginProviderCarPlan);
                                }

                                var latestProviderCarPlan = ProviderInfo.InUnitCarePlans.
                                    FirstOrDefault(c => c.IEN == SelectedCarePlan.IEN);
                                if (latestProviderCarPlan != null) {
                                    ProviderInfo.InUnitCarePlans.Remove(latestProviderCarPlan);
                                }

                                if (ProviderInfo.InUnitCarePlans.Count == 0 && LoginProviderLatestInfo.InUnitCarePlans.Count != 0) {
                                    ProviderInfo.InUnitCarePlans.Add(LoginProviderLatestInfo.InUnitCarePlans[0]);
                                }

                            }
                        }

                    };
                    dlg.ShowDialog();

                    // Runs after ShowDialog returns, whether the deletion was confirmed or
                    // cancelled.
                    UpdateProblemData();
                },
                (cp) => CanDelete);
            }
        }

        /// <summary>
        /// Subtopics are fetched once, then every read marks the problem's educations as selected.
        /// Topics are matched case-insensitively through ToUpper. An education whose topic is not
        /// in the list is appended as a new selected record copied from it, and later reads then
        /// find that record, so it is not added twice.
        /// </summary>
        public ObservableCollection<EducationRecord> EdSubtopics {
            get {

                if (_edSubtopics == null) {
                    _edSubtopics = ProblemRepos.GetEdSubtopics();
                }

                foreach (var edu in Problem.Educations) {
                    EducationRecord alreadyImportedTopic = edu;
                    var checkedEd = _edSubtopics.FirstOrDefault(e =>
                                   e.Topic.ToUpper() == alreadyImportedTopic.Topic.ToUpper());
                    if (checkedEd == null) {
                        checkedEd = new EducationRecord() {
                            IEN = edu.IEN,
                            Topic = edu.Topic,
                            EdMneumonic = edu.EdMneumonic,
                            EducationDate = edu.EducationDate,
                            ProviderIEN = edu.ProviderIEN,
                            ProviderName = edu.ProviderName,
                            IsSelected = true
                        };
                        _edSubtopics.Add(checkedEd);
                    }
                    else {
                        checkedEd.IsSelected = true;
                    }

                }

                return _edSubtopics;

            }
        }

        public int EducationDuration {

            get {
                return Problem.EducationDuration;
            }
            set {
                Problem.EducationDuration = value;
                NotifyPropertyChanged("EducationDuration");
            }
        }

        /// <summary>
        /// The projection is cached, but Select is deferred, so Problem.Educations is enumerated
        /// each time the sequence is read. Each topic becomes "Had " plus its NormalizedTopic plus
        /// " education".
        /// </summary>
        public IEnumerable<string> EducationSummary {

            get {
                return _educationSummary ??
                    (_educationSummary = Problem.Educations.Select(e => "Had " + e.NormalizedTopic + " education"));
            }
        }

        public bool EnableInfoGrid {
            get {
                return IsPOV || IsInpatientDx;
            }
        }

        /// <summary>
        /// True only for an outpatient problem that already has a SNOMED concept ID.
        /// </summary>
        public bool EnableUseAsPOV {
            get {
                return IsOutpatient && !string.IsNullOrEmpty(SNOMEDConceptID);
            }
        }

        /// <summary>
        /// While ExistingPOVs is null (no visit yet), an uncached empty record is returned, so a
        /// later read tries again. Once the POVs are loaded, the episodicity is taken from this
        /// problem's POV by matching EpisodicityTerm. A term with no match leaves the field null,
        /// so the next read repeats the lookup.
        /// </summary>
        public QualifierRecord Episodicity {
            get {
                if (_episodicity == null) {
                    if (ExistingPOVs == null) return new QualifierRecord();
                    _episodicity = new QualifierRecord();
                    POVRecord pov = ExistingPOVs.FirstOrDefault(t => t.ProblemIEN == Problem.IEN);
                    if (pov != null) {
                        _episodicity =
                            Episodicities.FirstOrDefault(e => e.Term == pov.EpisodicityTerm);
                    }
                }
                return _episodicity;
            }
            // value must be non-null because Term is read. Only a non-empty term is added as a
            // qualifier.
            set {
                _episodicity = value;
                if (!string.IsNullOrEmpty(value.Term)) {
                    AddQualifier(value);
                }
                NotifyPropertyChanged("Episodicity");
            }
        }

        public EpisodicityResolution EpisodicityResolution {
            // Created on first use from Episodicities and reused afterwards.
            get { return _episodicityResolution ?? (_episodicityResolution = new EpisodicityResolution(Episodicities)); }
        }

        public QualifierRecord EpisodicitySaved {


            // When the problem has qualifiers, the first Qualifiers entry of Type "E" replaces the
            // stored value. Otherwise the last value assigned is returned.
            get {

                if (Problem.Qualifiers != null && Problem.Qualifiers.Count > 0) {
                    var qualifier = Qualifiers.Find(qr => qr.Type == "E");
                    if (qualifier != null) {
                        _episodicitySaved = qualifier;
                    }
                }

                return _episodicitySaved;
            }
            set {
                _episodicitySaved = value;
                // A null value is allowed here, unlike the Episodicity setter.
                if (value != null && !string.IsNullOrEmpty(value.Term)) {
                    AddQualifier(value);
                }
                // This raises the change for EpisodicitySaved and for Episodicity.
                NotifyPropertyChanged("EpisodicitySaved");
                NotifyPropertyChanged("Episodicity");
            }


        }

        /// <summary>
        /// Returns null while VisitContext.Visit is null, and the fetch is retried on a later read.
        /// After the POVs for Encounter.IEN are fetched they stay cached, and the primary flag and
        /// finding flags are copied from this problem's POV, if one exists.
        /// </summary>
        public IList<POVRecord> ExistingPOVs {
            // loaded only once
            get {
                if (_existingPOVs != null) {
                    return _existingPOVs;
                }

                if (VisitContext.Visit == null) {
                    return _existingPOVs; // no visit context yet - bug 1512
                }

                _existingPOVs = ProblemRepos.GetPOVs(Encounter.IEN);
                POVRecord savedPOV = _existingPOVs.FirstOrDefault(e => e.ProblemIEN == Problem.IEN);
                if (savedPOV != null) {
                    POVProviderText = savedPOV.POVProviderText; // Display the provider text in UI more appropriately
                    IsPrimaryPOV = savedPOV.IsPrimaryPOV;
                    // Piece 1 of the ";"-delimited FindingFlag is compared with each header's
                    // SIEN. These assignments go through the setters, so a true flag also writes
                    // that SIEN to Problem.FindingSNOMEDConceptID.
                    FindingNormal = savedPOV.FindingFlag.Piece(";", 1) == FindingNormalHeader.SIEN;
                    FindingAbnormal = savedPOV.FindingFlag.Piece(";", 1) == FindingAbnormalHeader.SIEN;
                    FindingUnspecified = false;
                    NotifyPropertyChanged("IsPrimaryPOV");
                }
                return _existingPOVs;
            }

        }

        public POVRecord ActivePOV {
            get {
                // Returns the first POV of the encounter, whichever problem it belongs to, or null
                // before the POVs are loaded.
                return ExistingPOVs == null ? null : ExistingPOVs.FirstOrDefault();
            }
        }

        public ICommand FilterProviderTabsFromDialogCommand {
            get {
                return GetCommand("FilterProviderTabsFromDialog",
                (cp) => {
                    // The provider tabs are filtered before the unit info series is updated, so
                    // the series is built from the filtered tabs.
                    FilterProviderTabs();
                    UpdateUnitInfoSeries();
                },
                (cp) => true);
            }
        }

        public bool FindingAbnormal {

            get { return _findingAbnormal; }
            // A true value writes the abnormal header's SIEN to the problem. A false value leaves
            // FindingSNOMEDConceptID as it was, and the other finding flags are not cleared here.
            set {
                _findingAbnormal = value;
                if (_findingAbnormal) {
                    Problem.FindingSNOMEDConceptID = FindingAbnormalHeader.SIEN;
                }
                NotifyPropertyChanged("FindingAbnormal");
            }
        }

        public StringId FindingAbnormalHeader {

            get { return MVM.FindingAbnormalHeader; }
        }

        public string FindingAbnormalHint {
            get { return MVM.FindingAbnormalHint; }
        }

        public bool FindingNormal {

            get { return _findingNormal; }
            // A true value writes the normal header's SIEN to the problem. A false value changes
            // nothing on the model.
            set {
                _findingNormal = value;
                if (_findingNormal) {
                    Problem.FindingSNOMEDConceptID = FindingNormalHeader.SIEN;
                }
                NotifyPropertyChanged("FindingNormal");
            }
        }

        public StringId FindingNormalHeader {
            get {
                return MVM.FindingNormalHeader;
            }
        }

        public string FindingNormalHint {
            get { return MVM.FindingNormalHint; }
        }

        public List<QualifierRecord> FindingSites {
            get {
                // The same reload-while-empty caching as ClinicalCourses.
                if (_findingSites.Count == 0) {
                    _findingSites = ProblemRepos.GetFindingSites();
                }
                return _findingSites;
            }
            set { _findingSites = value; }
        }

        // for POV
        public bool FindingUnspecified {

            get { return _findingUnspecified; }
            // A true value stores "@" as the finding concept ID in place of a header SIEN.
            set {
                _findingUnspecified = value;
                if (_findingUnspecified) {
                    Problem.FindingSNOMEDConceptID = "@";
                }
                NotifyPropertyChanged("FindingUnspecified");
            }
        }

        public StringId FindingUnspecifiedHeader {
            get { return MVM.FindingUnspecifiedHeader; }
        }

        public string FindingUnspecifiedHint {

            get { return MVM.FindingUnspecifiedHint; }
        }

        public string FirstComment {
            get;
            set;
        }

        /// <summary>
        /// Asks the service to map the problem's ICD code to SNOMED. The "^"-delimited reply is
        /// read as piece 1 the description ID, piece 2 the concept ID and piece 3 the description.
        /// Both pieces 1 and 2 must be non-empty before anything is stored. Any exception is shown
        /// in a message box instead of propagating. The command is enabled only while
        /// IsHistoricalData is true.
        /// </summary>
        public ICommand GetSCTCommand {
            get {
                return GetCommand("GetSCTCommand",
                (_) => {
                    try {
                        var snomed = (BEHSNMDSvc.SNMDSVC)Session.FindServiceByProgID("BEHSNMDSVC.SNMDSVC");
                        var snomedDescId = snomed.ExecuteICD9toSNMD(Problem.ICD, "", "");

                        if (snomedDescId.Piece("^", 1) != "" && snomedDescId.Piece("^", 2) != "") {
                            // When IsSNOMEDConceptIDDuplicate reports the concept ID for this
                            // problem, the command returns early, leaving the problem unchanged
                            // and raising no notification.
                            if (MVM.IsSNOMEDConceptIDDuplicate(snomedDescId.Piece("^", 2), Problem)) {
                                return;
                            }
                            Problem.SNOMEDDescID = snomedDescId.Piece("^", 1);
                            SNOMEDConceptID = snomedDescId.Piece("^", 2);
                            SNOMEDDesc = snomedDescId.Piece("^", 3);
                        }
                        // Raised after any reply that did not hit the duplicate check, including
                        // one that set nothing.
                        NotifyPropertyChanged("Problem");
                    } catch (Exception ex) {
                        ShowMessage(ex.Message, "Get SCT Error");
                    }

                },
                (_) => IsHistoricalData);
            }
        }


        #endregion      

    }
}
