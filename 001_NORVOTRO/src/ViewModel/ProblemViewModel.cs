/*
 * Holds the editable state of one problem record for the problem list screen, tied to the
 * MainViewModel passed in at construction. The constructor resets the record and its qualifier
 * lists, sets up the e-signature service, filters comments and builds a readiness term lookup,
 * reporting any exception through ShowMessage together with the step it had reached. The static
 * lookup lists are filled lazily from ProblemRepos and shared by every instance. Of the two
 * commands, one adds a comment in memory and flags it, and the other saves a new problem first
 * when needed, then opens the CVG dialog and refreshes afterwards.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using CIA_CSS;
using CSS_Patient;
using CSS_Site;
using CSS_User;
using NORVOTRO.Base;
using NORVOTRO.Interface.ViewModel;
using NORVOTRO.Model;
using NORVOTRO.Model.Repository;
using NORVOTRO.Services;
using NORVOTRO.View;
using System.Windows.Media;
using BEHESigService;
using MSC.VC.Common; 

namespace NORVOTRO.ViewModel
{    
    public partial class ProblemViewModel : BaseViewModel, ICloseCommandProvider, ISaveCommandProvider, IComparable<ProblemViewModel>
    {
        #region PVM Declarations
        private const string DELETE = "1";
        private const string SAVE = "0";
        public readonly MainViewModel MVM;
        private readonly ObservableCollection<string> _filterableOwners = new ObservableCollection<string>();
        /// <summary>
        /// Maps a readiness term to its IEN; it is filled only in the constructor, from
        /// ProblemRepos.ReadinessRecords plus an entry for the empty term.
        /// </summary>
        private readonly Dictionary<string, int> _readinessDic = new Dictionary<string, int>();
        
        /// <summary>
        /// Static fields belong to the type, so every ProblemViewModel reads the same cached lists
        /// once they are loaded.
        /// </summary>
        private static IList<AsthmaClassRecord> _asthmaClassifications;

        private static ObservableCollection<string> _injuryAssociatedReasons;
        private static ObservableCollection<string> _injuryPlaces;

        private AllProblemUnitInfo _allInfo;

        private SolidColorBrush _btnGetSCTBorderBrush;
        private SolidColorBrush _btnSNOMEDBorderBrush;
        private List<ActivityRecord> _carePlanningActivites;
        private List<QualifierRecord> _clinicalCourses;

        private DefaultUnitInfo _defaultInfo;

        private ObservableCollection<EducationRecord> _edSubtopics;
        private IEnumerable<string> _educationSummary;
        private QualifierRecord _episodicity;
        private EpisodicityResolution _episodicityResolution;
        private QualifierRecord _episodicitySaved;
        private IList<POVRecord> _existingPOVs;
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
        private ProblemUnitInfo _loginProviderLatestInfo;

        private string _povProviderText;

        private ProblemRecord _problem;

        private List<ProviderAllActiveUnitInfo> _providerAllActiveInfos;
        private ProblemUnitInfo _providerInfo;
        private List<ProviderUnitInfo> _providerInfos;
        private string _providerTextChLeft;

        private bool? _rollbackHasBeenCompleted;
        private PlanningInstruction _selectedCarePlan;
        private CommentRecord _selectedComment;

        private List<CommentRecord> _selectedComments;

        private List<QualifierRecord> _severities;
        private QualifierRecord _severity;
        private string _snomedConceptInfo;
        private IEnumerable<string> _treatmentSummary;
        private ObservableCollection<ProblemUnitInfo> _unitInfoSeries;
        
        private PlanningInstruction _selectedGoalNote;

        private ProviderAllActiveUnitInfo _loginProviderInfo = new ProviderAllActiveUnitInfo();
        private bool _pickListSaveAsProblem = true;
        private ObservableCollection<RPCActionRecord> _rpcActionsExecuted = new ObservableCollection<RPCActionRecord>();
        /// <summary>
        /// Starting display text for the summary strings, used until other text is assigned.
        /// </summary>
        private string _selectedClinicalCourses = "None selected";
        private string _selectedFindingSites = "None selected";
        private string _severityText = "Severity: ";

        private IList<ReadinessRecord> _readinessRecords = new ObservableCollection<ReadinessRecord>();

        private bool _localIsPOV;

        private VisitContext _visitContext;

        private VisitInstruction _selectedVisitInstruction;
        private VisitInstruction _selectedOBNote;
        #endregion

        /// <summary>
        /// Each of these getters calls VCInit again on every read, so they give whatever VCInit
        /// returns at that moment rather than a value captured at construction.
        /// </summary>
        private ICSS_Patient Patient { get { return VCInit.VCPatient(); } }
        private ICSS_Session Session { get { return VCInit.VCSession(); } }
        private ICSS_Site Site { get { return VCInit.VCSite(); } }
        private ICSS_User Provider { get { return VCInit.VCUser(); } }

        /// <summary>
        /// As a field initializer this runs before the constructor body, so anything it throws
        /// falls outside the constructor's try block and its loc-based message.
        /// </summary>
        private readonly ESigService ESig = (ESigService)VCInit.VCSession().FindServiceByProgID("BEHESigService.ESigService");

        /// <summary>
        /// A fresh NewEncounter is built on every read, so no state set on one read survives to the
        /// next.
        /// </summary>
        private NewEncounter Encounter { get { return new NewEncounter(); } } 

        public ProblemViewModel(MainViewModel mvm)
        {
            // loc is updated before each step so that the catch block can name the step that was
            // running when the exception occurred.
            string loc = "Start";
            try
            {
                loc = "MVM";
                MVM = mvm;
                loc = "Define Qualifiers";
                Severity = new QualifierRecord();

                // The three qualifier lists start empty rather than null, so code that reads them
                // before any load can still enumerate them.
                Severities = new List<QualifierRecord>();
                ClinicalCourses = new List<QualifierRecord>();
                FindingSites = new List<QualifierRecord>();
                // Reset Class Variables
                InitPVM();

                // Initialize the BEH ESignature Object
                loc = "Initialize ESig";
                InitializeEsigService();

                // Filter Comments
                loc = "Show Filtered Comments";
                ShowFilteredComments();

                InEditMode = false;
                // The ContainsKey guard is needed because Dictionary.Add throws ArgumentException
                // on a key that is already present.
                foreach (ReadinessRecord rrec in ProblemRepos.ReadinessRecords)
	            {
                    if (!_readinessDic.ContainsKey(rrec.Term))
                        _readinessDic.Add(rrec.Term, rrec.IEN);
	            }
                // An empty term maps to 0 so a blank readiness selection still resolves to a key.
                // A repeated term keeps its first IEN, and a repository entry with an empty term
                // is kept in place of this entry.
                if (!_readinessDic.ContainsKey(""))
                    _readinessDic.Add("", 0);
            }
            catch (Exception ex)
            {
                // For a failure inside InitializeEsigService the title line reads
                // "ProblemViewModel(MVM) Initialize : Initialize ESig : " followed by the
                // exception text; the exception is not rethrown, so construction still completes.
                ShowMessage("ProblemViewModel(MVM) Initialize : " + loc + " : " + ex.Message + "\r\n\r\nStack Trace\r\n" + ex.StackTrace,
                                "ProblemViewModel(MVM) Error");
            }
        }

        /// <summary>
        /// Starts from a blank ProblemRecord, clears the SNOMED text, replaces the laterality
        /// record and sets all three finding flags to false.
        /// </summary>
        private void InitPVM()
        {
            Problem = new ProblemRecord();

            // SNOMEDConceptID is the actual information found in the Problem.IEN_FILETWO field
            SNOMEDConceptID = "";

            SNOMEDDesc = "";

            LateralityInfo = new LateralityRecord();

            FindingNormal = false;
            FindingAbnormal = false;
            FindingUnspecified = false;
        }

        #region Properties

        /// <summary>
        /// Reads and writes go straight to the current Problem with no local copy, so replacing
        /// Problem, as InitPVM does, changes what this returns.
        /// </summary>
        public string AsthmaControl
        {
            get { return Problem.AsthmaControl; }
            set { Problem.AsthmaControl = value; }
        }

        /// <summary>
        /// Returns the repository's collection object itself on each read, not a copy held by this
        /// class.
        /// </summary>
        public static ObservableCollection<String> AsthmaControls
        {
            get { return ProblemRepos.AsthmaControls; }
        }
        public long AddedSequence { get; set; }
        
        
        /// <summary>
        /// Lookup happens in three tiers: a non-empty cached list is returned as is; otherwise the
        /// repository is asked; if that is also empty, five fixed terms are used. For example, an
        /// empty first repository reply caches the five fallbacks, and later reads return them
        /// without asking the repository again.
        /// </summary>
        public static ObservableCollection<QualifierRecord> Episodicities
        {
            get
            {
                if (_episodicities.Count != 0)
                    return _episodicities;
                _episodicities = new ObservableCollection<QualifierRecord>(ProblemRepos.GetStaticEpisodicities());
                if (_episodicities.Count != 0)
                    return _episodicities;
                
                // The fallback records carry only Term, and their other fields keep whatever
                // defaults QualifierRecord gives them.
                ObservableCollection<QualifierRecord> localCol10 = new ObservableCollection<QualifierRecord>()
                                                             {
                                                                 new QualifierRecord(){Term = "First Episode"},
                                                                 new QualifierRecord(){Term="New Episode"},
                                                                 new QualifierRecord(){Term="Old Episode"},
                                                                 new QualifierRecord(){Term="Ongoing Episode"},
                                                                 new QualifierRecord(){Term="Undefined Episode"}
                                                             };
                _episodicities = localCol10;
                return _episodicities;
            }
            // Assigning an empty collection here makes the next get go back to the repository,
            // because the getter tests Count.
            set
            {
                _episodicities = value;
            }
        }

        public static ObservableCollection<String> InjuryAssociatedReasons
        {
            // The ?? test reloads only while the field is null, so an empty collection from the
            // repository is cached and kept; Episodicities instead checks Count.
            get { return _injuryAssociatedReasons ?? (_injuryAssociatedReasons = ProblemRepos.GetInjuryAssociatedReasons()); }
        }

        public static ObservableCollection<String> InjuryPlaces
        {
            get { return _injuryPlaces ?? (_injuryPlaces = ProblemRepos.GetInjuryPlaces()); }
        }

        #endregion

        #region Commands

        public ICommand AddCommentCommand
        {
            get
            {
                // The command can run only while InEditMode is true; the new comment is linked to
                // the current Problem.IEN and the site handle before the dialog opens.
                return GetCommand(
                    "AddCommentCommand",
                    cp =>
                    {
                        var comment = new CommentRecord()
                        {
                            ProblemIEN = Problem.IEN,
                            FacilityIEN = Site.Handle
                        };

                        var ctx = new CommentViewModel()
                        {
                            Comment = comment,
                            Title = "Add Comment"
                        };

                        var dlg = new CommentView()
                        {
                            Context = ctx
                        };

                        // The dialog calls this back with the finished record, or with null when
                        // nothing is to be added, and the dialog is closed in both cases.
                        ctx.CloseCallback = cr =>
                        {
                            dlg.Close();
                            if (cr != null)
                            {
                                // May 2012: When we add comments, we only know the IUSER from user module. 
                                // Adding Note type comment doesn't return a debug message
                                cr.Author = Provider.Name;
                                // The comment is placed in the local collection only; DBFlag marks
                                // it as an addition, and nothing in this handler sends it to the
                                // repository.
                                CommentRecords.Add(cr);
                                cr.DBFlag = RPCPrepareAction.Add;
                                NotifyPropertyChanged("CommentRecords");
                                // The filtered view is rebuilt after the new record is in
                                // CommentRecords so that it can include the new comment.
                                ShowFilteredComments();
                            }
                        };

                        // ShowDialog is modal, so the close callback above runs before this call
                        // returns.
                        dlg.ShowDialog();
                    },
                    cp => InEditMode
                    );

            }
        }

        public ICommand AddCVGCommand
        {
            get
            {
                // The command is always enabled, unlike AddCommentCommand, because it can first
                // save an unsaved problem on its own.
                return GetCommand(
                    "AddCVGCommand",
                    _ =>
                    {
                        try
                        {
                            // add PL. if it's new, then add the problem first and get IEN and InEdit=true
                            if (Problem.IEN == 0)
                            {
                                // An IEN of 0 is treated as never saved, so the problem is stored
                                // first so that the items added in the dialog have an IEN to point
                                // at.
                                OperationResult or1 = ProblemRepos.AddProblem(Problem);
                                // An unset StatusOk or a false one leaves IEN at 0 and the dialog
                                // is not opened for the unsaved problem.
                                if (or1.StatusOk.HasValue)
                                {
                                    if (or1.StatusOk.Value)
                                    {
                                        Problem.IEN = or1.Code;
                                        InEditMode = true; // For CommentViewModel  //just switch to edit mode

                                        // Unlike AddCommentCommand, this first comment is saved
                                        // through the repository at once and then added to
                                        // Problem.Comments.
                                        if (!String.IsNullOrEmpty(FirstComment))
                                        {
                                            CommentRecord first = new CommentRecord()
                                            {
                                                ProblemIEN = Problem.IEN,
                                                FacilityIEN = Site.Handle,
                                                Narrative = FirstComment
                                            };
                                            CommentRecord cr = ProblemRepos.AddCommentRecord(first);
                                            Problem.Comments.Add(cr);
                                        }
                                    }
                                }
                                // This also catches a save that reported success but returned Code
                                // 0, because IEN is then still 0.
                                if (Problem.IEN == 0)
                                {
                                    ShowMessage("The problem could not be saved, so items cannot be added to it.", "Add CVG Error");
                                    return;
                                }
                            }

                            var ctx = new CVGViewModel(this)
                            {
                                Problem = Problem,
                                SelectedColumn = SelectedGridColumn // pass parameter to CVGView, a way to keep active tab on open
                            };
                            // Share PL with CIEMS
                            if (ProblemRepos.IsBEHPovCvg)
                            {
                                // With IsBEHPovCvg set the title adds OB Notes; otherwise the same
                                // dialog opens with the shorter title.
                                ctx.Title = "Add OB Notes / Visit Instructions / Care Plans / Goal Notes / Care Planning Activities";
                            }
                            else
                            {
                                ctx.Title = "Add Visit Instructions / Care Plans / Goal Notes / Care Planning Activities";
                            }

                            var dlg = new CVGView()
                            {
                                Context = ctx
                            };

                            // The number of rescindable actions is recorded before the dialog
                            // opens, so a null result rolls ChangeManager back to that count and
                            // drops the actions recorded while the dialog was open.
                            int rollbackToCount = ChangeManager.RescindableActions.Count;
                            ctx.CloseCallback = pr =>
                            {
                                dlg.Close();
                                if (pr == null)
                                    ChangeManager.Rollback(rollbackToCount);
                            };

                            dlg.ShowDialog();

                            // Both refreshes run once the dialog has closed, whether its result
                            // was saved or rolled back, so the screen reloads after either
                            // outcome.
                            RePopulateCVGs();
                            UpdateProblemData();
                        }
                        catch (Exception ex)
                        {
                            // Any exception from the save, the dialog or the refresh ends here and
                            // is shown with its stack trace instead of being rethrown.
                            ShowMessage("AddCVGCommand Error: " + ex.Message + "\r\n\r\n" + ex.StackTrace, "Add CVG Error");
                        }
                    },
                    _ => true // It should always be enabled
                    );
            }
        }
                
        #endregion
    }
}
