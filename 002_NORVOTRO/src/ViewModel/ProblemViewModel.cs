/*
 * Acts as the view model for a single problem in the problem list, sitting between WPF dialogs and
 * the static ProblemRepos data layer. Most properties read and write straight through to the
 * current ProblemRecord, while lists such as episodicities, injury places and asthma
 * classifications are loaded on first read and cached, some in static fields shared by every
 * instance. Editing commands open modal dialogs and act once their close callbacks return. The
 * care-planning commands record undoable steps in ChangeManager, so a cancelled dialog can roll
 * back to the count taken before it opened. Point-of-visit state comes from the MainViewModel's
 * list of existing POVs, matched on the problem IEN.
 */
using NORVOTRO.Base;
using NORVOTRO.Interface;
using NORVOTRO.Interface.ViewModel;
using NORVOTRO.Model;
using NORVOTRO.Model.Repository;
using NORVOTRO.View;
using CDACommon.Service.Message;
using CDACommon.VueCentric;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace NORVOTRO.ViewModel
{
    [DebuggerDisplay("{Problem.IEN} - {ProviderNarrative}")]
    public partial class ProblemViewModel : BaseViewModel, ICloseCommandProvider, ISaveCommandProvider, IComparable<ProblemViewModel>
    {
        public readonly MainViewModel MVM;

        private const string DELETE = "1";
        private const string SAVE = "0";

        /// <summary>
        /// Static, so every ProblemViewModel shares one list, filled by whichever instance first
        /// reads AsthmaClassification while the list is empty.
        /// </summary>
        private static IList<AsthmaClassRecord> _asthmaClassifications;
        /// <summary>
        /// Static lazy caches, each filled from the repository on the first read of its property
        /// and then reused by all instances.
        /// </summary>
        private static ObservableCollection<string> _injuryAssociatedReasons;
        private static ObservableCollection<string> _injuryPlaces;

        private AllProblemUnitInfo _allInfo;
        private SolidColorBrush _btnGetSCTBorderBrush;
        private SolidColorBrush _btnSNOMEDBorderBrush;
        private POVRecord _activePOV;
        private List<ActivityRecord> _carePlanningActivites;
        private List<QualifierRecord> _clinicalCourses;
        private DefaultUnitInfo _defaultInfo;
        private ObservableCollection<EducationRecord> _edSubtopics;
        private IEnumerable<string> _educationSummary;
        private QualifierRecord _selectedEpisodicity;
        private EpisodicityResolution _episodicityResolution;
        private QualifierRecord _episodicitySaved;
        private bool _findingAbnormal;
        private bool _findingNormal;
        private List<QualifierRecord> _findingSites;
        private bool _findingUnspecified;
        private bool _hasClinicalCourses;
        private bool _hasFindingSites;
        private bool _isExpanded;
        private bool _inEditMode;
        private bool _isPrimaryPOV;
        private bool _isSelected;
        private bool _isTaxonomyInjury;
        private LateralityRecord _lateralityInfo;
        private bool _localIsPOV;
        private ProblemUnitInfo _loginProviderLatestInfo;
        private string _povProviderText;
        private ProblemRecord _problem;
        private List<ProviderAllActiveUnitInfo> _providerAllActiveInfos;
        private ProblemUnitInfo _providerInfo;
        private List<ProviderUnitInfo> _providerInfos;
        private string _providerTextChLeft;
        /// <summary>
        /// Null until a rollback outcome has been recorded, so it can tell "not attempted" apart
        /// from true and false.
        /// </summary>
        private bool? _rollbackHasBeenCompleted;
        private PlanningInstruction _selectedCarePlan;
        private CommentRecord _selectedComment;
        private List<CommentRecord> _selectedComments;
        private PlanningInstruction _selectedGoalNote;
        private VisitInstruction _selectedVisitInstruction;
        private List<QualifierRecord> _severities;
        private QualifierRecord _severity;
        private string _snomedConceptInfo;
        private IEnumerable<string> _treatmentSummary;
        private ObservableCollection<ProblemUnitInfo> _unitInfoSeries;

        /// <summary>
        /// Readonly, so the collection instance never changes and bindings to it stay attached.
        /// </summary>
        private readonly ObservableCollection<string> _filterableOwners = new ObservableCollection<string>();
        /// <summary>
        /// Maps each readiness term to its IEN. The constructor fills it from
        /// ProblemRepos.ReadinessRecords.
        /// </summary>
        private readonly Dictionary<string, int> _readinessDic = new Dictionary<string, int>();

        private bool _blnCVGCanceled;

        private IList<POVRecord> _existingPOVs = new List<POVRecord>();

        private ProviderAllActiveUnitInfo _loginProviderInfo = new ProviderAllActiveUnitInfo();

        private bool _pickListSaveAsProblem = true;

        private ObservableCollection<RPCActionRecord> _rpcActionsExecuted = new ObservableCollection<RPCActionRecord>();
        /// <summary>
        /// Display text for the qualifier pickers while nothing is chosen.
        /// </summary>
        private string _selectedClinicalCourses = "None selected";
        private string _selectedFindingSites = "None selected";
        private string _severityText = "Severity: ";
        private VisitContext _visitContext;
        private VisitInstruction _selectedOBNote;
        private HealingRecord _selectedFractureHealing;


        /// <summary>
        /// Null until CanAddNewCvg first asks the user context for the PROVIDER key. After that the
        /// cached answer is reused for the life of this instance.
        /// </summary>
        private bool? _cachedHasProviderKey;

        private IList<ReadinessRecord> _readinessRecords = new ObservableCollection<ReadinessRecord>();

        /// <summary>
        /// Every failure is caught and shown to the user, not rethrown, so a caller can receive a
        /// partly initialised instance. strSection names the step that failed in the error text.
        /// </summary>
        public ProblemViewModel(MainViewModel mvm)
        {
            string strSection = "Start";
            try
            {
                strSection = "MVM";
                MVM = mvm;

                strSection = "Define Qualifiers";
                // The qualifier lists start empty and not null because the ClinicalCourses getter
                // tests Count to decide whether to load from the repository.
                Severity = new QualifierRecord();
                Severities = new List<QualifierRecord>();
                ClinicalCourses = new List<QualifierRecord>();
                FindingSites = new List<QualifierRecord>();

                // Must run before ShowFilteredComments, which works with the problem's comments,
                // so a blank ProblemRecord is in place first.
                InitPVM();

                strSection = "Show Filtered Comments";
                ShowFilteredComments();

                InEditMode = false;

                // A repeated term keeps its first IEN.
                foreach (ReadinessRecord rr in ProblemRepos.ReadinessRecords)
                    if (!_readinessDic.ContainsKey(rr.Term))
                        _readinessDic.Add(rr.Term, rr.IEN);
                // Extra entry for the empty term, so a blank readiness value resolves to IEN 0,
                // unless a repository entry already has the empty term.
                if (!_readinessDic.ContainsKey(""))
                    _readinessDic.Add("", 0);
            }
            catch (Exception ex)
            {
                MessageService.ErrorMessage(ex, "ProblemViewModel(MVM) Error - Section '" + strSection +
                    "'");
            }
        }

        /// <summary>
        /// Resets the problem and its finding state to blank values, so property getters that
        /// dereference Problem have an object to read before a real problem is loaded.
        /// </summary>
        private void InitPVM()
        {
            Problem = new ProblemRecord();
            SNOMEDConceptID = "";
            SNOMEDDesc = "";
            LateralityInfo = new LateralityRecord();
            FindingNormal = false;
            FindingAbnormal = false;
            FindingUnspecified = false;
        }

        #region Properties

        public string AsthmaControl
        {
            get { return Problem.AsthmaControl; }
            set
            {
                Problem.AsthmaControl = value;
            }
        }

        /// <summary>
        /// Static pass-through to the repository list, so it is the same collection for every
        /// problem.
        /// </summary>
        public static ObservableCollection<string> AsthmaControls
        {
            get { return ProblemRepos.AsthmaControls; }
        }

        #endregion  Properties

        /// <summary>
        /// The cache is filled from the repository's static list when empty. Each returned item
        /// gets the group name "E" plus the problem IEN, so problem 42 gives "E42". Because the
        /// records are shared, this retags them for the problem that read them last. If the
        /// repository returns nothing, five built-in episode terms are created with that group name
        /// and cached.
        /// </summary>
        public ObservableCollection<QualifierRecord> Episodicities
        {
            get
            {
                var epiModifierGroup = "E" + Problem.IEN;
                // Sets the group name on every read, not just on load, so items already cached are
                // retagged for this problem.
                if (_episodicities.Count == 0)
                    _episodicities = new ObservableCollection<QualifierRecord>(ProblemRepos.GetStaticEpisodicities());
                if (_episodicities.Count > 0)
                {
                    foreach (var item in _episodicities) item.GroupName = epiModifierGroup;
                    return _episodicities;
                }

                var defaultEpisodicities = new ObservableCollection<QualifierRecord>();
                defaultEpisodicities.Add(new QualifierRecord("First episode", epiModifierGroup));
                defaultEpisodicities.Add(new QualifierRecord("New episode", epiModifierGroup));
                defaultEpisodicities.Add(new QualifierRecord("Old episode", epiModifierGroup));
                defaultEpisodicities.Add(new QualifierRecord("Ongoing episode", epiModifierGroup));
                defaultEpisodicities.Add(new QualifierRecord("Undefined episodicity", epiModifierGroup));
                _episodicities = defaultEpisodicities;
                return _episodicities;
            }
            set { _episodicities = value; }
        }

        public string FractureSummary { get { return Problem.FractureSummary; } }

        public ObservableCollection<HealingRecord> FractureHealings
        {
            get
            {
                return Problem.FractureHealings;
            }
        }

        /// <summary>
        /// The getter works out its value once, by matching the SNOMED concept ID of the active
        /// POV's saved healing against FractureHealings. It stays null when no ID is saved or no
        /// entry matches.
        /// </summary>
        public HealingRecord SelectedFractureHealing
        {
            get
            {
                if (_selectedFractureHealing == null && ActivePOV is POVRecord)
                {
                    _selectedFractureHealing = string.IsNullOrEmpty(ActivePOV.SelectedHealing?.SNOMEDConceptID)
                        ? null // don't use a default value
                        : FractureHealings.FirstOrDefault(hr => hr.SNOMEDConceptID == ActivePOV.SelectedHealing.SNOMEDConceptID);
                }
                return _selectedFractureHealing;
            }
            set
            {
                if (value != null)
                {
                    // Looks the value up again by SNOMED concept ID, so the stored object is
                    // always the instance held in FractureHealings. The setter also writes that
                    // instance back to the active POV.
                    _selectedFractureHealing = FractureHealings.FirstOrDefault(hr => hr.SNOMEDConceptID == value.SNOMEDConceptID);
                    ActivePOV.SelectedHealing = _selectedFractureHealing;
                }

                // A null value changes nothing, but the notification is still raised so the view
                // reads the current value again.
                NotifyPropertyChanged("SelectedFractureHealing");
            }
        }

        /// <summary>
        /// Healing choices are shown only when the problem has them and is a POV, either saved as
        /// one or marked as one locally.
        /// </summary>
        public bool HasFractureHealings => Problem.HasFractureHealings && (IsPOV || LocalIsPOV);

        public static ObservableCollection<string> InjuryAssociatedReasons
        {
            // The null-coalescing assignment loads the list once. Every later read returns the
            // same static collection.
            get { return _injuryAssociatedReasons ?? (_injuryAssociatedReasons = ProblemRepos.GetInjuryAssociatedReasons()); }
        }

        public static ObservableCollection<string> InjuryPlaces
        {
            get { return _injuryPlaces ?? (_injuryPlaces = ProblemRepos.GetInjuryPlaces()); }
        }

        #region Commands

        public ICommand AddCommentCommand
        {
            get
            {
                // Enabled only in edit mode. The new comment is prefilled with the problem and
                // site handles and then edited in a modal dialog.
                return GetCommand("AddCommentCommand",
                    cp =>
                    {
                        var newComment = new CommentRecord
                        {
                            ProblemIEN = Problem.IEN,
                            FacilityIEN = Context.Site.Handle
                        };

                        var commentVM = new CommentViewModel { Comment = newComment, Title = "Add Comment" };
                        var dlg = new CommentView { Context = commentVM };

                        // ReSharper disable once ImplicitlyCapturedClosure
                        commentVM.CloseCallback =
                            cr =>
                            {
                                dlg.Close();
                                // A null result means the dialog was cancelled, so nothing is
                                // added.
                                if (cr != null)
                                {
                                    cr.Author = Context.User.Name;
                                    CommentRecords.Add(cr);
                                    // Flagged for adding so the pending comment is sent to the
                                    // database on a later save. The filtered comment view is then
                                    // rebuilt to include it.
                                    cr.DBFlag = RPCPrepareAction.Add;
                                    NotifyPropertyChanged("CommentRecords");
                                    ShowFilteredComments();
                                }
                            };

                        dlg.ShowDialog();
                    }, cp => InEditMode);
            }
        }

        public ICommand AddCVGCommand
        {
            get
            {
                // Opens the care-planning dialog. An unsaved problem is first written to the
                // database so the new items have an IEN to attach to. Cancelling undoes everything
                // done here and in the dialog, including that tentative record.
                return GetCommand("AddCVGCommand",
                    _ =>
                    {
                        try
                        {
                            bool isNewProblem = false;
                            CommentRecord firstComment = null;
                            // Snapshot of the education list, so a cancel on an existing problem
                            // can restore it exactly.
                            var origEducationList = Problem.Educations.ToList();

                            // An IEN of 0 means the problem is not yet in the database. If
                            // AddProblem fails, the dialog is not opened for the unsaved problem.
                            if (Problem.IEN == 0) // problem hasn't been saved to the database yet
                            {
                                var opResult = ProblemRepos.AddProblem(Problem);
                                if (opResult.StatusOk == true)
                                {
                                    Problem.IEN = opResult.Code;

                                    InEditMode = true;
                                    isNewProblem = true;
                                    // The first comment is saved at once because the problem now
                                    // has a real IEN.
                                    if (!string.IsNullOrEmpty(FirstComment))
                                    {
                                        firstComment = new CommentRecord
                                        {
                                            ProblemIEN = Problem.IEN,
                                            FacilityIEN = Context.Site.Handle,
                                            Narrative = FirstComment
                                        };

                                        var firstCommentResult = ProblemRepos.AddCommentRecord(firstComment);
                                        Problem.Comments.Add(firstCommentResult);
                                    }
                                }
                                if (Problem.IEN == 0)
                                {
                                    MessageService.ErrorMessage("The problem could not be saved, so items cannot be added to it.", "Add CVG Error");
                                    return;
                                }
                            }

                            var cvgVM = new CVGViewModel(this)
                            {
                                Problem = Problem,
                                SelectedColumn = SelectedGridColumn
                            };

                            if (ProblemRepos.IsBEHPovCvg)
                                cvgVM.Title = "Add OB Notes / Visit Instructions / Care Plans / Goal Notes / Care Planning Activities";
                            else
                                cvgVM.Title = "Add Visit Instructions / Care Plans / Goal Notes / Care Planning Activities";

                            var dlg = new CVGView { Context = cvgVM };
                            // The count of undoable actions before the dialog opens. Rollback uses
                            // it to undo only what was added after this point.
                            int intInitialRollbackActions = ChangeManager.RescindableActions.Count;
                            // Defaults to cancelled, so closing the window without the callback
                            // counts as a cancel. Only a non-null result from the callback counts
                            // as accepted.
                            bool canceled = true;
                            cvgVM.CloseCallback =
                                pr =>
                                {
                                    dlg.Close();
                                    canceled = (pr == null);
                                };
                            dlg.ShowDialog();
                            if (canceled)
                            {
                                // restore social care needs / vis inst needs / consults etc. to original state
                                ChangeManager.Rollback(intInitialRollbackActions);

                                // If this ViewModel created a record, delete it
                                if (isNewProblem)
                                {
                                    // Removes the record created above. Problem.IEN is then reset
                                    // to 0, so a later save adds the problem again instead of
                                    // updating the deleted row.
                                    ProblemRepos.DeleteProblem(Problem, "E",
                                        "Record tentatively created to add CVG items and was canceled by user");
                                    Problem.IEN = 0;
                                    InEditMode = false;

                                    if (firstComment != null) Problem.Comments.Remove(firstComment);

                                    // The index never advances, so each pass removes the current
                                    // first element until Educations is empty.
                                    for (int i = 0; i < Problem.Educations.Count;)
                                    {
                                        var pr = Problem.Educations[i];
                                        Problem.Educations.Remove(Problem.Educations[i]);
                                    }
                                }
                                else
                                {
                                    // An existing problem gets its education list back in the
                                    // original order from the snapshot.
                                    Problem.Educations.Clear();
                                    foreach (var s in origEducationList)
                                    {
                                        Problem.Educations.Add(s);
                                    }
                                }
                            }

                            // Runs after both accept and cancel, so the grids always show the
                            // state left behind.
                            RePopulateCVGs();
                            UpdateProblemData();
                        }
                        catch (Exception exc)
                        {
                            MessageService.ErrorMessage(exc, "Add CVG Error");
                        }
                    }, CanAddNewCvg);
            }
        }

        /// <summary>
        /// Reads the PROVIDER key only once per instance. A key granted or removed later does not
        /// change this instance's answer.
        /// </summary>
        private bool CanAddNewCvg(object param)
        {
            if (!_cachedHasProviderKey.HasValue)
                _cachedHasProviderKey = Context.User.HasKey("PROVIDER");
            return _cachedHasProviderKey.GetValueOrDefault();
        }

        public long AddedSequence { get; set; }

        /// <summary>
        /// Built on the first read and cached. Its collections are the live ones, not copies, so
        /// items added later show up without rebuilding. Each collection's default view is sorted
        /// newest first, by entered date or, for services, by consult date.
        /// </summary>
        public AllProblemUnitInfo AllInfo
        {
            get
            {
                if (_allInfo != null)
                {
                    return _allInfo;
                }

                _allInfo = new AllProblemUnitInfo
                {
                    InfoID = "DefaultTabInfoID",
                    Owner = "All Active",
                    InUnitGoalNotes = GoalNotes,
                    InUnitVisitInstructions = VisitInstructions,
                    InUnitCarePlans = CarePlans,
                    InUnitOBNotes = OBNotes,
                    InUnitServices = Services,
                    InUnitCarePlanningActivities = SummaryAll,
                    IsSelected = true
                };

                // WPF shares one default view per collection, so this sort also applies to every
                // other binding that uses the default view of the same collection.
                var gnView = (ListCollectionView)CollectionViewSource.GetDefaultView(_allInfo.InUnitGoalNotes);

                if (gnView != null)
                {
                    // Sort descriptions are cleared before the new one is added, so sort keys do
                    // not pile up if the view already had one.
                    gnView.SortDescriptions.Clear();
                    var gnSortField = new SortDescription("EnteredDate", ListSortDirection.Descending);
                    gnView.SortDescriptions.Add(gnSortField);
                }
                var viewInst = (ListCollectionView)CollectionViewSource.GetDefaultView(_allInfo.InUnitVisitInstructions);

                if (viewInst != null)
                {
                    viewInst.SortDescriptions.Clear();
                    var viewInstSortField = new SortDescription("EnteredDate", ListSortDirection.Descending);
                    viewInst.SortDescriptions.Add(viewInstSortField);
                }

                var cpListView = (ListCollectionView)CollectionViewSource.GetDefaultView(_allInfo.InUnitCarePlans);

                if (cpListView != null)
                {
                    cpListView.SortDescriptions.Clear();
                    var cpSortField = new SortDescription("EnteredDate", ListSortDirection.Descending);
                    cpListView.SortDescriptions.Add(cpSortField);
                }

                var slListView = (ListCollectionView)CollectionViewSource.GetDefaultView(_allInfo.InUnitServices);

                if (slListView != null)
                {
                    slListView.SortDescriptions.Clear();
                    var slSortField = new SortDescription("ConsultDate", ListSortDirection.Descending);
                    slListView.SortDescriptions.Add(slSortField);
                }

                return _allInfo;


            }
        }

        /// <summary>
        /// The getter loads the shared classification list when it is empty, using this problem's
        /// ICD code and SNOMED description ID. It then returns the repository record that matches
        /// the stored classification text, not the object last set.
        /// </summary>
        public AsthmaClassRecord AsthmaClassification
        {
            get
            {
                if (AsthmaClassifications == null || AsthmaClassifications.Count == 0)
                    AsthmaClassifications = ProblemRepos.GetAsthmaClassifications(Problem.ICD, Problem.SNOMEDDescID);

                return ProblemRepos.GetAsthmaClassification(Problem.AsthmaClassification.Classification);
            }
            set
            {
                Problem.AsthmaClassification = value;
                NotifyPropertyChanged("AsthmaClassification");
            }
        }

        public IList<AsthmaClassRecord> AsthmaClassifications
        {
            get { return _asthmaClassifications; }
            set { _asthmaClassifications = value; NotifyPropertyChanged("AsthmaClassifications"); }
        }

        /// <summary>
        /// Returns the classification and control joined by a space. For example "Mild" and "Well
        /// controlled" give "Mild Well controlled". When both are empty the joined result is a
        /// single space, and the fallback text is shown instead. Problems not related to asthma
        /// show nothing.
        /// </summary>
        public string AsthmaInfo
        {
            get
            {
                if (!IsAsthmaRelated) return "";

                var strRetVal = Problem.AsthmaClassification.Classification + " " + Problem.AsthmaControl;
                return (string.IsNullOrEmpty(strRetVal) || strRetVal == " ") ? "No Asthma Info Available" : strRetVal;
            }
        }

        /// <summary>
        /// Worked out again on every read, so a value passed to the setter lasts only until the
        /// next get. The border is red for historical data.
        /// </summary>
        public SolidColorBrush BtnGetSCTBorderBrush
        {
            get
            {
                _btnGetSCTBorderBrush = IsHistoricalData ? Brushes.Red : DefaultBorderBrush;
                return _btnGetSCTBorderBrush;
            }
            set { _btnGetSCTBorderBrush = value; }
        }

        public SolidColorBrush BtnSNOMEDBorderBrush
        {
            // Red while the SNOMED description is missing. Like the brush above, every read
            // overwrites what the setter stored.
            get { _btnSNOMEDBorderBrush = MissingSNOMEDDesc ? Brushes.Red : DefaultBorderBrush; return _btnSNOMEDBorderBrush; }
            set { _btnSNOMEDBorderBrush = value; NotifyPropertyChanged("BtnSNOMEDBorderBrush"); }
        }

        /// <summary>
        /// Each read builds a new one-item list from the current treatment and education details. A
        /// list assigned through the setter is replaced on the next get.
        /// </summary>
        public List<ActivityRecord> CarePlanningActivities
        {
            get
            {
                _carePlanningActivites = new List<ActivityRecord>();

                var acRecord = new ActivityRecord
                {
                    TreatmentDetail = GetTreatmentDetail(),
                    EducationDetail = GetEducationDetail()
                };

                _carePlanningActivites.Add(acRecord);

                return _carePlanningActivites;
            }
            set
            {
                _carePlanningActivites = value;

                NotifyPropertyChanged("CarePlanningActivities");
            }
        }

        public ObservableCollection<PlanningInstruction> CarePlans
        {
            get { return Problem.CarePlans; }
            set { Problem.CarePlans = value; NotifyPropertyChanged("CarePlans"); }
        }

        public RPCChangeManager ChangeManager { get; set; }

        /// <summary>
        /// Always enabled. A null date from the calendar dialog means cancel and leaves the onset
        /// date as it was.
        /// </summary>
        public ICommand ChangeOnsetDateCommand
        {
            get
            {
                return GetCommand("ChangeOnsetDateCommand",
                    _ =>
                    {
                        var cvm = new CalendarVM();
                        var dlg = new CalendarDialog { Context = cvm };
                        cvm.CloseCallback = impDate =>
                        {
                            dlg.Close();
                            if (impDate != null)
                            {
                                OnsetDate = impDate;
                            }
                        };
                        dlg.ShowDialog();

                    }, _ => true);
            }
        }

        public bool ChangeToEdit { get; set; }

        /// <summary>
        /// Loads from the repository while the cached list is empty, which is the case right after
        /// construction.
        /// </summary>
        public List<QualifierRecord> ClinicalCourses
        {
            get
            {
                if (_clinicalCourses.Count == 0)
                    _clinicalCourses = ProblemRepos.GetClinicalCourses();
                return _clinicalCourses;
            }
            set { _clinicalCourses = value; }
        }

        public Action<ProblemRecord> CloseCallback { get; set; }

        public ICommand CloseCommand
        {
            get
            {
                // Passes null to the callback, meaning the close returns no problem record.
                // IsClosing is set first so code that reacts to the close can see it.
                return GetCommand("CloseCommand", _ =>
                {
                    IsClosing = true;
                    if (CloseCallback != null)
                    {
                        CloseCallback(null);
                    }
                }, _ => true);
            }
        }

        /// <summary>
        /// The null-conditional gives null, not an exception, when Problem is null.
        /// </summary>
        public ObservableCollection<CommentRecord> CommentRecords { get { return Problem?.Comments; } }
        /// <summary>
        /// Joins the comment narratives with a trailing separator after each one. For example "A"
        /// and "B" give "A : B : ", and no comments give an empty string.
        /// </summary>
        public string Comments
        {
            get
            {
                var strRetVal = "";
                if (Problem.Comments.Count > 0)
                {
                    foreach (var cr in Problem.Comments)
                    {
                        strRetVal = strRetVal + cr.Narrative + " : ";
                    }
                }

                return strRetVal;
            }
        }

        public string ComprehensionLevel
        {
            get { return Problem.ComprehensionLevel; }
            set { Problem.ComprehensionLevel = value; NotifyPropertyChanged("ComprehensionLevel"); }
        }

        public SolidColorBrush DefaultBorderBrush { get; set; }

        /// <summary>
        /// Rebuilt on every read from the latest-entry helpers. Unlike AllInfo, it holds copied
        /// collections, so later changes show only after another read.
        /// </summary>
        public DefaultUnitInfo DefaultInfo
        {
            get
            {
                _defaultInfo = new DefaultUnitInfo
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

        public ICommand DeleteCommentCommand
        {
            get
            {
                return GetCommand("DeleteCommentCommand",
                    _ =>
                    {
                        // Only comments already saved, with an IEN above 0, go through
                        // DeleteManager and keep its resulting status. Unsaved comments, or those
                        // whose status comes back Empty, are removed from the list straight away.
                        var dm = new DeleteManager(_selectedComment.CommentStatus);
                        var result = DeleteManager.DeleteStatus.Empty;

                        // Only mark for delete if it has been previously saved to the database.
                        if (_selectedComment.IEN > 0)
                        {
                            result = dm.DeleteThis();
                            _selectedComment.CommentStatus = dm.Status;
                        }

                        // If it has not been stored to the database - delete
                        // _selectedComment.IEN = if <= 0, then mark as temporary comment added to Problem.Comments
                        if (result == DeleteManager.DeleteStatus.Empty || _selectedComment.IEN <= 0)
                        {
                            dm.Status = DeleteManager.DeleteStatus.Empty;
                            Problem.Comments.Remove(_selectedComment);
                        }

                        // Only Comments is notified here. CommentRecords follows the same
                        // collection through its own change events.
                        NotifyPropertyChanged("Comments");
                    },
                    _ => _selectedComment != null);
            }
        }

        public ICommand DeleteCVGCommand
        {
            get
            {
                return GetCommand("DeleteCVGCommand",
                    _ =>
                    {
                        string strMessage = "", strTitle = "";
                        string caption = "Delete Care Planning Information", bodytext = "";
                        // The selected grid column decides which kind of item is affected. For
                        // example "CP" is a care plan and "GN" a treatment goal
                        // note. Items already marked Delete get wording that says they will be
                        // reactivated.
                        switch (SelectedGridColumn)
                        {
                            case "CP":
                                strTitle = "Addtl. Social Care Needs";
                                caption = "Mark Care Plan for Deletion";
                                bodytext = string.Format("The Addtl. Social Care Need{0} '{1}' will be placed in a 'ready to delete' state. " +
                                "The deletion will be complete after saving the POV changes.", (_selectedCarePlan.IPStatus == DeleteManager.DeleteStatus.Delete) ? " will be reactivated and" : "",
                                _selectedCarePlan.Domain);
                                break;

                            case "VI":
                                strTitle = "Visit Instructions";
                                caption = "Mark Visit Instruction for Deletion";
                                bodytext = string.Format("The Visit Instruction{0} '{1}' will be placed in a 'ready to delete' state. " +
                                "The deletion will be complete after saving the POV changes.", (_selectedVisitInstruction.VIStatus == DeleteManager.DeleteStatus.Delete) ? " will be reactivated and" : "",
                                _selectedVisitInstruction.Domain);
                                break;
                            case "OB":
                                strTitle = "OB Note";
                                caption = "Mark OB Note for Deletion";
                                bodytext = string.Format("The OB Note{0} '{1}' will be placed in a 'ready to delete' state. " +
                                "The deletion will be complete after saving the POV changes.", (_selectedOBNote.VIStatus == DeleteManager.DeleteStatus.Delete) ? " will be reactivated and" : "",
                                _selectedOBNote.Domain);
                                break;

                            case "GN":
                                strTitle = "Treatment Goal Note";
                                caption = "Mark Treatment Goal Note for Deletion";
                                bodytext = string.Format("The Treatment Goal Note{0} '{1}' will be placed in a 'ready to delete' state. " +
                                "The deletion will be complete after saving the POV changes.", (_selectedGoalNote.IPStatus == DeleteManager.DeleteStatus.Delete) ? " will be reactivated and" : "",
                                _selectedGoalNote.Domain);
                                break;

                            default:
                                break;

                        }

                        var messageType = QuestionType.OkCancel;
                        // The whole change depends on the user choosing OK. Cancel leaves statuses
                        // as they are, but the grids are still refreshed below.
                        var result = MessageService.Ask(bodytext, messageType, caption);

                        if (result == InteractionResult.Ok)
                        {
                            bool bOldStatus = true;
                            // Each branch passes the item's current status to DeleteManager,
                            // stores the resulting status back on the item, and keeps the Revert
                            // flag for the rescind entry.
                            switch (SelectedGridColumn)
                            {
                                case "CP":
                                    var dm = new DeleteManager(_selectedCarePlan.IPStatus);
                                    dm.DeleteThis();
                                    bOldStatus = dm.Revert;
                                    _selectedCarePlan.IPStatus = dm.Status;
                                    break;

                                case "VI":
                                    var dmVIS = new DeleteManager(_selectedVisitInstruction.VIStatus);
                                    dmVIS.DeleteThis();
                                    bOldStatus = dmVIS.Revert;
                                    _selectedVisitInstruction.VIStatus = dmVIS.Status;
                                    break;

                                case "OB":
                                    var dmOBN = new DeleteManager(_selectedOBNote.VIStatus);
                                    dmOBN.DeleteThis();
                                    bOldStatus = dmOBN.Revert;
                                    _selectedOBNote.VIStatus = dmOBN.Status;
                                    break;

                                case "GN":
                                    var dmGN = new DeleteManager(_selectedGoalNote.IPStatus);
                                    dmGN.DeleteThis();
                                    bOldStatus = dmGN.Revert;
                                    _selectedGoalNote.IPStatus = dmGN.Status;
                                    break;

                                default:
                                    break;
                            }
                            // Recorded as an undoable step so the change manager's rollback can
                            // rescind this deletion. The stored parameter holds the Revert flag,
                            // and the action calls RescindingDeletion.
                            RescindableAction ra = new RescindableAction()
                            {
                                ActionDescription = strMessage,
                                Action = (object[] _) =>
                                    {
                                        ChangeManager.RescindingDeletion();
                                    },
                                Parameters = new object[] { bOldStatus }
                            };
                            ChangeManager.RescindableActions.Push(ra);
                        }

                        RePopulateCVGs();
                        NotifyPropertyChanged("HasInstructions");
                        UpdateProblemData();
                    },
                _ => SelectedGridColumn != "" &&
                            ((SelectedGridColumn == "CP" && _selectedCarePlan != null) ||
                             (SelectedGridColumn == "VI" && _selectedVisitInstruction != null) ||
                             (SelectedGridColumn == "OB" && _selectedOBNote != null) ||
                             (SelectedGridColumn == "GN" && _selectedGoalNote != null))
                );
            }
        }

        /// <summary>
        /// Loaded once, and ResetEdSubtopics runs right after loading so the first view starts from
        /// a reset list.
        /// </summary>
        public ObservableCollection<EducationRecord> EdSubtopics
        {
            get
            {
                if (_edSubtopics == null)
                {
                    _edSubtopics = ProblemRepos.GetEdSubtopics();
                    ResetEdSubtopics();
                }
                return _edSubtopics;
            }
        }

        public int EducationDuration
        {
            get { return Problem.EducationDuration; }
            set { Problem.EducationDuration = value; NotifyPropertyChanged("EducationDuration"); }
        }

        /// <summary>
        /// Worked out afresh on each read, one display string for each education record.
        /// </summary>
        public IEnumerable<string> EducationSummary => Problem.Educations.Select(er => er.MixedTypeSubtopicDisplayText);

        public bool EnableInfoGrid => IsPOV || IsInpatientDx;

        /// <summary>
        /// Using the problem as a POV needs an outpatient context and a SNOMED concept ID.
        /// </summary>
        public bool EnableUseAsPOV
        {
            get
            {
                return IsOutpatient && !string.IsNullOrEmpty(SNOMEDConceptID);
            }
        }

        /// <summary>
        /// On first read, takes the saved episodicity from this problem's existing POV, matched by
        /// IEN. Setting maps the value to the matching instance in Episodicities by IEN, and a
        /// non-empty term is also added as a qualifier.
        /// </summary>
        public QualifierRecord SelectedEpisodicity
        {
            get
            {
                if (_selectedEpisodicity == null)
                {
                    var existingPOV = ExistingPOVs.FirstOrDefault(pov => pov.Problem.IEN == Problem.IEN);
                    if (existingPOV != null)
                        _selectedEpisodicity = Episodicities.FirstOrDefault(e => e.IEN == existingPOV.Episodicity.IEN);
                }

                return _selectedEpisodicity;
            }
            set
            {
                _selectedEpisodicity = value == null ? null : Episodicities.FirstOrDefault(e => e.IEN == value.IEN);
                if (!string.IsNullOrEmpty(_selectedEpisodicity?.Term)) AddQualifier(value);
                NotifyPropertyChanged("SelectedEpisodicity");
            }
        }

        public EpisodicityResolution EpisodicityResolution
        {
            get { return _episodicityResolution ?? (_episodicityResolution = new EpisodicityResolution(Episodicities)); }
            set { _episodicityResolution = value; }
        }

        /// <summary>
        /// Takes the qualifier of type "E" from the problem's qualifiers when there is one.
        /// Otherwise it returns the last value it cached or was given. Setting a non-empty term
        /// also adds it as a qualifier.
        /// </summary>
        public QualifierRecord EpisodicitySaved
        {
            get
            {
                if (Problem.Qualifiers != null && Problem.Qualifiers.Count > 0)
                {
                    var epiQualifier = Qualifiers.Find(qr => qr.Type == "E");
                    if (epiQualifier != null)
                        _episodicitySaved = epiQualifier;
                }
                return _episodicitySaved;
            }
            set
            {
                _episodicitySaved = value;
                if (!string.IsNullOrEmpty(value?.Term)) AddQualifier(value);
                NotifyPropertyChanged("EpisodicitySaved");
            }
        }

        /// <summary>
        /// Points to the MainViewModel's list, so every problem view model sees the same set of
        /// POVs.
        /// </summary>
        public IList<POVRecord> ExistingPOVs => MVM.ExistingPOVs;

        /// <summary>
        /// Picks this problem's entry among the existing POVs, or an empty POVRecord when there is
        /// none. A nonzero POV IEN marks the problem as a POV. The local flag and both problem
        /// flags get the same value, so local and saved POV state agree after a reset.
        /// </summary>
        public void ResetActivePOV()
        {
            ActivePOV = MVM.ExistingPOVs.FirstOrDefault(pov => pov.Problem.IEN == Problem.IEN) ?? new POVRecord();
            var isPOV = LocalIsPOV = ActivePOV.POVIEN != 0;
            Problem.IsPOV = isPOV;
            Problem.IsDBPOV = isPOV;
        }
        #endregion
    }
}
