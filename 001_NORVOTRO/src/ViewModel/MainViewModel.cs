/*
 * Drives a WPF problem-list screen hosted in a COM-based session: it loads the current patient's
 * problems through ProblemRepos, wraps each in a ProblemViewModel and sorts it into AllProblems
 * and the per-status, core, inpatient and eye-related collections the view binds to. Patient,
 * encounter and session callbacks subscribe to named events, reload the lists and queue unsigned
 * notes with the e-signature service. SIGN events come back through EventCallback and stamp signed
 * dates. Commands open modal dialogs whose CloseCallback saves through ProblemRepos, fires a local
 * CHARTREVIEW event and reloads. Static dictionaries record the add and update order per problem
 * IEN across instances.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using BEHESigService;
using NORVOTRO.Base;
using NORVOTRO.Model;
using NORVOTRO.Model.Repository;
using NORVOTRO.Util;
using NORVOTRO.View;
using NORVOTRO.View.PickList;
using NORVOTRO.ViewModel.PickList;
using BEHSNMDSvc;
using CIA_CSS;
using CSS_Encounter;
using CSS_Patient;
using CSS_Site;
using CSS_User;
using MSC.VC.Common;

namespace NORVOTRO.ViewModel
{
    /// <summary>
    /// The object is handed to the session through RegisterObject and EventSubscribe, and it
    /// receives callbacks through the three event interfaces it implements. AutoDual generates a
    /// dual COM class interface for it. All list and selection state belongs to the instance,
    /// except the three static sequence dictionaries and their seeds.
    /// </summary>
    [ClassInterfaceAttribute(ClassInterfaceType.AutoDual)]
    public class MainViewModel : BaseViewModel, IDisposable, ICSS_SessionEvents, ICSS_PatientEvents, ICSS_EncounterEvents
    {
        #region Fields

        /// <summary>
        /// Named booleans for checkbox and include-in-core state. Comparisons such as IS_CHECKED ==
        /// box.IsChecked are plain equality with true.
        /// </summary>
        private const bool IS_CHECKED = true;
        private const bool IS_NOT_CHECKED = false;
        /// <summary>
        /// These counters are shared by every instance and never reset, not even when an encounter
        /// commit clears the dictionaries. Each Append call increments its seed before storing it,
        /// so the first number stored is 2 and every later one is larger.
        /// </summary>
        private static int _addSeed = 1;
        private static int _updateSeed = 1;
        private static int _povUpdateSeed = 1;

        /// <summary>
        /// Each dictionary maps a problem IEN to the seed value of its latest add, update or POV
        /// update. Appending an IEN again removes it and re-adds it with a fresh number, so a
        /// higher value always means a more recent change. The dictionaries are static and
        /// therefore shared by all MainViewModel instances. ICSS_EncounterEvents.Committed clears
        /// all three.
        /// </summary>
        private static readonly Dictionary<long, long> AddedDic = new Dictionary<long, long>();
        private static readonly Dictionary<long, long> UpdatedDic = new Dictionary<long, long>();
        private static readonly Dictionary<long, long> POVUpdatedDic = new Dictionary<long, long>();

        #endregion Fields

        #region Properties

        /// <summary>
        /// Visit context given to new ProblemRecords and to POV dialogs. It is replaced on each
        /// encounter commit, and in EstablishVisit when a visit is obtained but no encounter IEN
        /// exists yet. Dispose disposes the current one. The out-parameter constructor hands the
        /// instance created during initialisation to its caller.
        /// </summary>
        private NORVOTRO.Model.VisitContext _visitContext;
        /// <summary>
        /// Kept so that CanRefilter can refuse to open a second filter window while the last one is
        /// still active.
        /// </summary>
        private SelectionList _providerFilterWindow;
        /// <summary>
        /// Cache of SNOMED concept ID to semantic strings, filled in one batch when a patient is
        /// committed. The single-concept lookups in LoadProblem and in
        /// LoadProblemViewModel_AndAddToProblemRecordsAndProblemViewModels use their result
        /// directly and do not add it here.
        /// </summary>
        private Dictionary<string, string[]> _icdSemantics = new Dictionary<string, string[]>();
        /// <summary>
        /// Backing value for ExistingPOVs. The getter overwrites it on every read, and EditProblem
        /// sets it to null after deleting a problem's POVs.
        /// </summary>
        private IList<POVRecord> _existingPOVs;
        /// <summary>
        /// The service is looked up from the session once, when the instance is constructed. Every
        /// signature registration, queue entry, existence check and removal goes through it.
        /// </summary>
        private readonly ESigService ESig = (ESigService) VCInit.VCSession().FindServiceByProgID("BEHESigService.ESigService");

        private bool _isStatusVisible = true;
        private bool _isOnsetDateVisible = true;
        private bool _isProviderNarrativeVisible = true;
        private bool _isFreqVisible = true;
        private bool _isCommentsVisible = true;
        private bool _isPHxVisible = true;
        private bool _isPIPVisible = true;
        private bool _isIPVisible = true;
        private bool _isPOVVisible = true;
        private bool _isICDVisible = true;

        /// <summary>
        /// Patient, Provider, Session and Site read the current host objects through VCInit on
        /// every access, so nothing about them is cached in this class.
        /// </summary>
        private ICSS_Patient Patient
        {
            get { return VCInit.VCPatient(); }
        }

        /// <summary>
        /// A new NewEncounter is built on every access, so values such as IEN, IsLocked and
        /// IsInpatient are read through a fresh object each time and nothing is cached between
        /// reads.
        /// </summary>
        private NewEncounter Encounter
        {
            get { return new NewEncounter(); }
        }

        private ICSS_User Provider
        {
            get { return VCInit.VCUser(); }
        }

        private ICSS_Session Session
        {
            get { return VCInit.VCSession(); }
        }

        private ICSS_Site Site
        {
            get { return VCInit.VCSite(); }
        }

        /// <summary>
        /// Set once in InitMainViewModel from the finding header strings, taken in the order
        /// normal, abnormal, unspecified.
        /// </summary>
        public StringId FindingUnspecifiedHeader { get; set; }
        public StringId FindingAbnormalHeader { get; set; }
        public StringId FindingNormalHeader { get; set; }

        public string FindingNormalHint { get; set; }
        public string FindingAbnormalHint { get; set; }
        public string FindingUnspecifiedHint { get; set; }

        public Dictionary<string, string[]> ICDSemantics
        {
            get { return _icdSemantics; }
            set { _icdSemantics = value; }
        }

        /// <summary>
        /// Fetches the encounter's POV records from the repository on every read and overwrites the
        /// cached field, so each read costs one repository call. A foreach over this property reads
        /// it only once.
        /// </summary>
        public IList<POVRecord> ExistingPOVs
        {
            get
            {
                if ( Encounter != null )
                {
                    _existingPOVs = ProblemRepos.GetPOVs( Encounter.IEN );
                }
                return _existingPOVs;
            }
        }

        #endregion Properties

        #region ObservableCollections

        /// <summary>
        /// Raw records of the loaded problems, kept beside AllProblems; the pick list receives this
        /// collection. AllProblems holds every loaded view model, and the other collections are tab
        /// subsets filled by AddProblemViewModel, so one view model can sit in several of them at
        /// once.
        /// </summary>
        public ObservableCollection<ProblemRecord> ProblemRecords { get; private set; }
        public ObservableCollection<ProblemViewModel> AllProblems { get; set; }
        public ObservableCollection<ProblemViewModel> ProblemsCore { get; set; }
        public ObservableCollection<ProblemViewModel> ProblemsSubacute { get; set; }
        public ObservableCollection<ProblemViewModel> ProblemsChronic { get; set; }
        public ObservableCollection<ProblemViewModel> ProblemsEpisodic { get; set; }
        public ObservableCollection<ProblemViewModel> ProblemsSocialEnv { get; set; }
        public ObservableCollection<ProblemViewModel> ProblemsRoutineAdmin { get; set; }
        public ObservableCollection<ProblemViewModel> ProblemsPersonalHx { get; set; }
        public ObservableCollection<ProblemViewModel> ProblemsInpatient { get; set; }
        public ObservableCollection<ProblemViewModel> ProblemsEyeRelated { get; set; }
        public ObservableCollection<ProblemViewModel> ProblemsInactive { get; set; }

        #endregion ObservableCollections

        #region SelectedProblems

        private List<ProblemViewModel> _selectedProblemViewModels;

        /// <summary>
        /// A null value keeps the current list but still raises the change notification.
        /// ProcessPickListItems changes the list in place through Clear and Add, and those calls
        /// raise no notification.
        /// </summary>
        public List<ProblemViewModel> SelectedProblemViewModels
        {
            get { return _selectedProblemViewModels; }
            set
            {
                if ( value != null )
                    _selectedProblemViewModels = value;
                NotifyPropertyChanged( "SelectedProblemViewModels" );
            }
        }

        /// <summary>
        /// Reads through SelectedProblemViewModel without a null check, so a selection must exist
        /// before this is read.
        /// </summary>
        public bool HasInstructions
        {
            get { return SelectedProblemViewModel.HasInstructions; }
        }
        #endregion SelectedProblems

        #region ColumnDisplaySettings

        /// <summary>
        /// Column visibility flags bound by the grid, and every setter notifies. SaveColumnSettings
        /// stores eight of them; IsStatusVisible and IsProviderNarrativeVisible are only ever set
        /// back to true by ResetColumnSettings.
        /// </summary>
        public bool IsStatusVisible
        {
            get { return _isStatusVisible; }
            set
            {
                _isStatusVisible = value;
                NotifyPropertyChanged("IsStatusVisible");
            }
        }

        public bool IsOnsetDateVisible
        {
            get { return _isOnsetDateVisible; }
            set
            {
                _isOnsetDateVisible = value;
                NotifyPropertyChanged("IsOnsetDateVisible");
            }
        }

        public bool IsProviderNarrativeVisible
        {
            get { return _isProviderNarrativeVisible; }
            set
            {
                _isProviderNarrativeVisible = value;
                NotifyPropertyChanged("IsProviderNarrativeVisible");
            }
        }

        public bool IsFreqVisible
        {
            get { return _isFreqVisible; }
            set
            {
                _isFreqVisible = value;
                NotifyPropertyChanged("IsFreqVisible");
            }
        }

        public bool IsCommentsVisible
        {
            get { return _isCommentsVisible; }
            set
            {
                _isCommentsVisible = value;
                NotifyPropertyChanged("IsCommentsVisible");
            }
        }

        public bool IsPHxVisible
        {
            get { return _isPHxVisible; }
            set
            {
                _isPHxVisible = value;
                NotifyPropertyChanged("IsPHxVisible");
            }
        }

        public bool IsPIPVisible
        {
            get { return _isPIPVisible; }
            set
            {
                _isPIPVisible = value;
                NotifyPropertyChanged("IsPIPVisible");
            }
        }

        public bool IsIPVisible
        {
            get { return _isIPVisible; }
            set
            {
                _isIPVisible = value;
                NotifyPropertyChanged("IsIPVisible");
            }
        }

        public bool IsPOVVisible
        {
            get { return _isPOVVisible; }
            set
            {
                _isPOVVisible = value;
                NotifyPropertyChanged("IsPOVVisible");
            }
        }

        public bool IsICDVisible
        {
            get { return _isICDVisible; }
            set
            {
                _isICDVisible = value;
                NotifyPropertyChanged("IsICDVisible");
            }
        }

        #endregion ColumnDisplaySettings

        #region ContextMenu

        /// <summary>
        /// Label of the expand/collapse menu item. CollapseExpandDataGridAll toggles it between the
        /// two strings and ClearProblems resets it to "Expand All".
        /// </summary>
        private string _expandCollapse = "Expand All";

        public string ExpandCollapse
        {
            get { return _expandCollapse; }
        }

        /// <summary>
        /// Becomes true when a patient is committed. After an encounter commit it is true only when
        /// there is no encounter IEN or the encounter is unlocked. It gates AddCommand and
        /// EditCommand, and it turns false again when the patient is pending a change.
        /// </summary>
        public bool CanAddRecord { get; set; }

        /// <summary>
        /// The problem record of the selected view model. The SelectedProblemViewModel setter keeps
        /// it in step and ClearProblems clears it. The Edit, Delete and SNOMED commands read this
        /// record rather than the view model.
        /// </summary>
        private ProblemRecord SelectedProblem { get; set; }
        private ProblemViewModel _selectedProblemViewModel;

        /// <summary>
        /// A null assignment is ignored, so this property cannot be cleared by setting it to null.
        /// ClearProblems resets the backing field directly instead.
        /// </summary>
        public ProblemViewModel SelectedProblemViewModel
        {
            get { return _selectedProblemViewModel; }
            set
            {
                if ( value == null )
                    return;

                _selectedProblemViewModel = value;

                // The record must follow the view model because the CanExecute predicates of
                // EditCommand and DeleteCommand, and the delete and onset-date actions, work on
                // SelectedProblem.
                SelectedProblem = _selectedProblemViewModel.Problem;

                NotifyPropertyChanged( "SelectedProblemViewModel" );
            }
        }

        /// <summary>
        /// For full row editing
        /// </summary>
        private bool _mainIsInEditMode;

        /// <summary>
        /// Blocks AddCommand and EditCommand while a problem dialog is open. Assigning the current
        /// value again returns early, so no notification is raised.
        /// </summary>
        public bool MainIsInEditMode
        {
            get { return _mainIsInEditMode; }
            set
            {
                if ( value == _mainIsInEditMode )
                    return;

                _mainIsInEditMode = value;
                NotifyPropertyChanged( "MainIsInEditMode" );
            }
        }

        /// <summary>
        /// True when the selected problem has any treatment summary, care plan, goal note, visit
        /// instruction or OB note. CanDelete refuses deletion when this is true. TreatmentSummary
        /// is enumerated without a null check, while the other four lists are checked for null
        /// first.
        /// </summary>
        public bool HasCommitments
        {
            get
            {
                if ( SelectedProblemViewModel != null )
                {
                    if ( SelectedProblemViewModel.TreatmentSummary.Any() )
                        return true;

                    if ( SelectedProblemViewModel.CarePlans != null && SelectedProblemViewModel.CarePlans.Count > 0 )
                        return true;

                    if ( SelectedProblemViewModel.GoalNotes != null && SelectedProblemViewModel.GoalNotes.Count > 0 )
                        return true;

                    if ( SelectedProblemViewModel.VisitInstructions != null && SelectedProblemViewModel.VisitInstructions.Count > 0 )
                        return true;

                    if ( SelectedProblemViewModel.OBNotes != null && SelectedProblemViewModel.OBNotes.Count > 0 )
                        return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Predicate that passes only ProblemUnitInfo items whose IsSelected flag is set. Any other
        /// object, including null, is rejected.
        /// </summary>
        public bool FilterInfoUnit( object item )
        {
            var info = item as ProblemUnitInfo;
            return info != null && info.IsSelected;
        }

        /// <summary>
        /// Handles a confirmed signature for a visit instruction. eSigID holds the problem IEN and
        /// the item IEN separated by '|', as PrepareSignature builds it. For '12|34', instruction
        /// 34 is signed and problem 12 is reloaded. Pieces that are not numbers become 0. A result
        /// code of -1 stops the method before anything changes locally.
        /// </summary>
        private void SignVisitInstruction( string eSigID )
        {
            var prIEN = StringExtensions.ToIntDef( eSigID.Piece( "|", 1 ), 0 );
            var viIEN = StringExtensions.ToIntDef( eSigID.Piece( "|", 2 ), 0 );

            var result = ProblemRepos.SignInstruction( InstructionType.VisitIns, viIEN );

            if ( result.Code == -1 )
                return;

            var pvm = AllProblems.FirstOrDefault( pr => pr.Problem.IEN == prIEN );
            if ( pvm == null )
                return;

            // The problem is reloaded from the repository so the item list reflects the server
            // after signing. The reloaded view model replaces the entry in AllProblems and is then
            // used to stamp the date.
            pvm = LoadProblemVM( pvm.Problem.IEN );

            // The lookup runs on the reloaded view model, so SignedDate is set on the object that
            // AllProblems now holds; the previous view model has already been taken out of the
            // lists by LoadProblemVM.
            var visitIns = pvm.VisitInstructions.FirstOrDefault( g => g.IEN == viIEN );
            if ( visitIns == null )
                return;

            visitIns.SignedDate = Session.HostDateTime;
        }

        /// <summary>
        /// Follows the same flow as SignVisitInstruction, except that the reload passes getOBNotes
        /// as true. The reloaded record therefore carries the OB notes that the lookup below needs;
        /// the other Sign methods reload without them.
        /// </summary>
        private void SignOBNote( string eSigID )
        {
            var prIEN = StringExtensions.ToIntDef( eSigID.Piece( "|", 1 ), 0 );
            var obIEN = StringExtensions.ToIntDef( eSigID.Piece( "|", 2 ), 0 );

            var result = ProblemRepos.SignOBNote( obIEN );

            if ( result.Code == -1 )
                return;

            var pvm = AllProblems.FirstOrDefault( pr => pr.Problem.IEN == prIEN );
            if ( pvm == null )
                return;

            pvm = LoadProblemVM( pvm.Problem.IEN, true );

            var obNote = pvm.OBNotes.FirstOrDefault( g => g.IEN == obIEN );
            if ( obNote == null )
                return;

            obNote.SignedDate = Session.HostDateTime;
        }

        /// <summary>
        /// Signs a care plan through SignInstruction with InstructionType.CarePlan, then reloads
        /// the owning problem and stamps the host time on the matching plan. Nothing changes
        /// locally when the repository returns code -1, when the problem is not in AllProblems, or
        /// when the reloaded problem lacks the plan.
        /// </summary>
        private void SignCarePlan( string eSigID )
        {
            var prIEN = StringExtensions.ToIntDef( eSigID.Piece( "|", 1 ), 0 );
            var cpIEN = StringExtensions.ToIntDef( eSigID.Piece( "|", 2 ), 0 );

            var result = ProblemRepos.SignInstruction( InstructionType.CarePlan, cpIEN );

            if ( result.Code == -1 )
                return;

            var pvm = AllProblems.FirstOrDefault( pr => pr.Problem.IEN == prIEN );
            if ( pvm == null )
                return;

            // load actual data for that PL
            pvm = LoadProblemVM( pvm.Problem.IEN );

            var carePlan = pvm.CarePlans.FirstOrDefault( g => g.IEN == cpIEN );
            if ( carePlan == null )
                return;

            carePlan.SignedDate = Session.HostDateTime;
        }

        /// <summary>
        /// Same flow as SignCarePlan with InstructionType.GoalNote: it signs on the server, reloads
        /// the owning problem, then stamps the host time on the matching goal note of the reloaded
        /// view model.
        /// </summary>
        private void SignGoalNote( string eSigID )
        {
            var prIEN = StringExtensions.ToIntDef( eSigID.Piece( "|", 1 ), 0 );
            var gnIEN = StringExtensions.ToIntDef( eSigID.Piece( "|", 2 ), 0 );

            var result = ProblemRepos.SignInstruction( InstructionType.GoalNote, gnIEN );

            if ( result.Code == -1 )
                return;

            var pvm = AllProblems.FirstOrDefault( pr => pr.Problem.IEN == prIEN );
            if ( pvm == null )
                return;

            // load actual data for that PL
            pvm = LoadProblemVM( pvm.Problem.IEN );

            var goalNote = pvm.GoalNotes.FirstOrDefault( g => g.IEN == gnIEN );
            if ( goalNote == null )
                return;

            goalNote.SignedDate = Session.HostDateTime;
        }

        #endregion ContextMenu

        #region Class Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        public MainViewModel()
        {
            // Initialisation runs first, so the collections exist before the session is given this
            // object. Only this constructor registers the object and subscribes to REFRESH and
            // UPDATEPOVS; the visit-context constructor does neither.
            try
            {
                InitMainViewModel();

                Session.RegisterObject( this );

                Session.EventSubscribe( "REFRESH", this );
                Session.EventSubscribe( "UPDATEPOVS", this );
            }
            catch ( Exception ex )
            {
                ShowMessage( "MainViewModel: Error: " + ex.Message + "\r\n\r\nStack Trace\r\n" + ex.StackTrace, "Error in MainViewModel" );
            }
        }

        /// <summary>
        /// Constructor for remote procedure call
        /// </summary>
        /// <param name="visitContext"></param>
        public MainViewModel( out VisitContext visitContext )
        {
            // Initialises the lists but does not register with the session or subscribe to any
            // event. visitContext is assigned after the try, so the caller receives _visitContext
            // in every case. It is null only if initialisation failed before creating it.
            try
            {
                InitMainViewModel();
            }
            catch ( Exception ex )
            {
                ShowMessage( "MainViewModel: Error: " + ex.Message + "\r\n\r\nStack Trace\r\n" + ex.StackTrace, "Error in MainViewModel( visitContext )" );
            }
            visitContext = _visitContext;
        }

        /// <summary>
        /// Builds all collections and filter checkboxes, reads the finding headers, the core and
        /// column settings and the eye-tab flag, and caches the readiness and asthma lists on
        /// ProblemRepos for later use. An exception in the first block is shown and ends that
        /// block, so later settings stay unread. Signature registration has its own try, so it
        /// still runs, and any error it raises is swallowed.
        /// </summary>
        private void InitMainViewModel()
        {
            try
            {
                ProblemRecords = new ObservableCollection<ProblemRecord>();

                SelectedProblemViewModels = new List<ProblemViewModel>();

                // for calling RPC
                _visitContext = new VisitContext();

                AllProblems = new ObservableCollection<ProblemViewModel>();
                ProblemsCore = new ObservableCollection<ProblemViewModel>();
                ProblemsSubacute = new ObservableCollection<ProblemViewModel>();
                ProblemsChronic = new ObservableCollection<ProblemViewModel>();
                ProblemsEpisodic = new ObservableCollection<ProblemViewModel>();
                ProblemsSocialEnv = new ObservableCollection<ProblemViewModel>();
                ProblemsRoutineAdmin = new ObservableCollection<ProblemViewModel>();
                ProblemsPersonalHx = new ObservableCollection<ProblemViewModel>();
                ProblemsInpatient = new ObservableCollection<ProblemViewModel>();
                ProblemsEyeRelated = new ObservableCollection<ProblemViewModel>();
                ProblemsInactive = new ObservableCollection<ProblemViewModel>();

                // These are the default filters for FilterProblemViewModel. Routine/admin,
                // chronic, episodic, social and subacute problems are shown, while inactive,
                // personal history and inpatient are hidden. The inpatient box has no status
                // because the filter tests IsInpatientDx for it instead.
                CheckBoxRoutAdmin = new ProblemStatusCheckBox( ProblemStatus.RoutineAdmin, IS_CHECKED );
                CheckBoxChronic = new ProblemStatusCheckBox( ProblemStatus.Chronic, IS_CHECKED );
                CheckBoxEpisodic = new ProblemStatusCheckBox( ProblemStatus.Episodic, IS_CHECKED );
                CheckBoxInactive = new ProblemStatusCheckBox( ProblemStatus.Inactive, IS_NOT_CHECKED );
                CheckBoxPersonalHx = new ProblemStatusCheckBox( ProblemStatus.PersonalHx, IS_NOT_CHECKED );
                CheckBoxSocialEnv = new ProblemStatusCheckBox( ProblemStatus.Social, IS_CHECKED );
                CheckBoxSubacute = new ProblemStatusCheckBox( ProblemStatus.Subacute, IS_CHECKED );
                CheckBoxInpatient = new ProblemStatusCheckBox( IS_NOT_CHECKED );

                // At least three entries are expected, in the order normal, abnormal, unspecified.
                // For each entry, piece 2 of the '^' split is split again on ';'. Pieces 1 and 3
                // form the StringId and piece 2 is the hint, so 'x^A;B;C' gives StringId(A, C)
                // with hint B. With fewer than three entries the indexing throws into the catch
                // below.
                var headers = ProblemRepos.GetFindingHeaders();

                FindingNormalHeader = new StringId( headers[0].Piece( "^", 2 ).Piece( ";", 1 ), headers[0].Piece( "^", 2 ).Piece( ";", 3 ) );
                FindingAbnormalHeader = new StringId( headers[1].Piece( "^", 2 ).Piece( ";", 1 ), headers[1].Piece( "^", 2 ).Piece( ";", 3 ) );
                FindingUnspecifiedHeader = new StringId( headers[2].Piece( "^", 2 ).Piece( ";", 1 ), headers[2].Piece( "^", 2 ).Piece( ";", 3 ) );

                FindingNormalHint = headers[0].Piece( "^", 2 ).Piece( ";", 2 );
                FindingAbnormalHint = headers[1].Piece( "^", 2 ).Piece( ";", 2 );
                FindingUnspecifiedHint = headers[2].Piece( "^", 2 ).Piece( ";", 2 );

                // Subacute and chronic are the core-tab defaults. When a stored setting exists,
                // LoadCoreSettings overwrites every include flag except Inactive, so these values
                // stand only when the repository returns null.
                IncludeInCoreSubacute = IS_CHECKED;
                IncludeInCoreChronic = IS_CHECKED;

                LoadCoreSettings();
                LoadColumnSettings();

                // Assigning through the ShowEyeRelatedTab setter also writes the value straight
                // back through SetIncludeEyeRelated.
                ShowEyeRelatedTab = ProblemRepos.GetIncludeEyeRelated();

                //Do this one time each session - save for later use
                ProblemRepos.ReadinessRecords = ProblemRepos.GetReadinessRecords();
                ProblemRepos.AsthmaControls = ProblemRepos.GetAsthmaControls();
            }
            catch ( Exception ex )
            {
                ShowMessage( "MainViewModel: Error: " + ex.Message + "\r\n\r\nStack Trace\r\n" + ex.StackTrace, "Error in MainViewModel( visitContext )" );
            }

            #region Add Signature Codes
            // Registers the group and the four type codes that PrepareSignature later queues
            // under. PrepareSignature uses 805 for visit instructions, 806 for goal notes, 807 for
            // care plans and 808 for OB notes. Failures are ignored, so a missing or failing
            // service does not stop the rest of initialisation.
            try
            {
                ESig.RegisterGroup("ProblemList ");
                ESig.RegisterType(805, "ProblemList ");
                ESig.RegisterType(808, "ProblemList ");
                ESig.RegisterType(806, "ProblemList ");
                ESig.RegisterType(807, "ProblemList ");
            }
            catch { }
            #endregion Add Signature Codes
        }

        #endregion Class Constructors

        #region Events

        /// <summary>
        /// Entry point for every subscribed session event. The event type is split on '.', so
        /// 'SIGN.805' gives eventTop SIGN and code 805. A SIGN event carries eSigID in stub piece 1
        /// and the sign state in piece 3. Matching REFRESH, patient PIP/PRB or visit POV events
        /// reload every problem and queue signatures again. UPDATEPOVS opens the POV update dialog.
        /// Errors are shown and not rethrown.
        /// </summary>
        void ICSS_SessionEvents.EventCallback( string eventType, string eventStub )
        {
            try
            {
                var eventTop = eventType.Piece( ".", 1 ).ToUpper();
                var code = StringExtensions.ToIntDef( eventType.Piece( ".", 2 ), 0 );

                if ( eventTop == "SIGN" ) // signature resulting from eSig availability
                {
                    string eSigID = eventStub.Piece( "^", 1 );

                    var signState = StringExtensions.ToIntDef( eventStub.Piece( "^", 3 ), 0 );

                    // An eSigID whose second '|' piece is 0 or not a number names no item, so the
                    // event is ignored. With '12|0', nothing is signed or removed.
                    if ( StringExtensions.ToIntDef( eSigID.Piece( "|", 2 ), 0 ) == 0 )
                        return;

                    // Any state other than 1 removes the queued entry under the same code and ID
                    // instead of signing it.
                    if ( signState != 1 ) // unsigning
                    {
                        ESig.Remove( code, eSigID );
                        return;
                    }

                    // Each group of four codes goes to the same handler, and only 805 through 808
                    // are registered in InitMainViewModel. Any other code returns with no action.
                    switch ( code )
                    {
                        case 805:
                        case 815:
                        case 825:
                        case 835:

                            SignVisitInstruction( eSigID );
                            break;

                        case 808:
                        case 818:
                        case 828:
                        case 838:

                            SignOBNote( eSigID );
                            break;

                        case 806:
                        case 816:
                        case 826:
                        case 836:

                            SignGoalNote( eSigID );
                            break;

                        case 807:
                        case 817:
                        case 827:
                        case 837:

                            SignCarePlan( eSigID );
                            break;

                        default:
                            return;
                    }
                }
                else if ( eventType == "REFRESH"
                    || eventType.ToUpper() == "PCC." + Patient.Handle + ".PIP"
                    || eventType.ToUpper() == "PCC." + Patient.Handle + ".PRB"
                    || eventType.ToUpper() == "VISIT." + Encounter.IEN + ".POV" )
                {
                    // REFRESH is compared as given, while the PCC and VISIT names are compared
                    // after upper-casing the event type. These names are built from the current
                    // patient handle and encounter IEN, matching the subscriptions made in the two
                    // Committed handlers.
                    LoadProblems();
                    PrepareAllSignature();
                }
                //Fired from Health Factor Dialog
                else if ( eventType == "UPDATEPOVS" )
                {
                    // The string argument only marks the caller; the action of UpdatePOVsCommand
                    // ignores its parameter.
                    UpdatePOVsCommand.Execute( "from bgoVPOV" );
                }
            }
            catch ( Exception ex )
            {
                ShowMessage( "eventType" + eventType + " eventStub" + eventStub + " - " + ex.Message + "; Stacktrace: \n\r" + ex.StackTrace, "Error in MainVM Session EventCallback." );
            }
        }

        /// <summary>
        /// Results of asynchronous RPC calls are not used by this view model; both RPC callbacks
        /// only show a notice.
        /// </summary>
        void ICSS_SessionEvents.RPCCallback( int handle, string data )
        {
            ShowMessage( "RPCCallback", "Not Handled" );
        }

        void ICSS_SessionEvents.RPCCallbackError( int handle, int errorCode, string errorText )
        {
            ShowMessage( "RPCCallbackError", "Not Handled" );
        }

        void ICSS_PatientEvents.Canceled()
        {
        }

        /// <summary>
        /// Runs when a new patient becomes current. A handle of 0 means no patient, and the method
        /// then does nothing. Otherwise it subscribes to the patient's PIP and PRB events and to
        /// SIGN, enables adding, loads the brief list and installs the status filter. It then
        /// fetches semantics for the distinct concept IDs in one call and formats them onto each
        /// problem.
        /// </summary>
        void ICSS_PatientEvents.Committed()
        {
            try
            {
                if ( Patient.Handle == 0 ) return;

                //create session event subscriptions
                Session.EventSubscribe( "PCC." + Patient.Handle + ".PIP", this );
                Session.EventSubscribe( "PCC." + Patient.Handle + ".PRB", this );
                Session.EventSubscribe( "SIGN", this );

                CanAddRecord = true;

                SelectedProblemViewModel = null;

                LoadBriefProblems( IS_CHECKED );

                FilterByStatusType( new object() );

                if ( AllProblems.Count > 0 ) //get semantics
                {
                    // Concept IDs are de-duplicated and empty ones skipped, so three problems that
                    // share one concept produce a single entry in the request.
                    List<string> conceptIDs = new List<string>();

                    // assemble semantics into a dictionary Dictionary<string, string[]>
                    foreach ( ProblemViewModel pvm in AllProblems )
                    {
                        if ( !string.IsNullOrEmpty( pvm.SNOMEDConceptID ) && !conceptIDs.Contains( pvm.SNOMEDConceptID ) )
                            conceptIDs.Add( pvm.SNOMEDConceptID );
                    }

                    ICDSemantics = ProblemRepos.GetICDSemantics( conceptIDs.ToArray() );

                    // pass problems their semantic value
                    foreach ( ProblemViewModel pvm in AllProblems )
                    {
                        // A problem whose concept ID is missing from the returned dictionary keeps
                        // its current SnomedConceptInfo.
                        if ( ICDSemantics.Keys.Contains( pvm.SNOMEDConceptID ) )
                            pvm.SnomedConceptInfo = FormatSnomedSemantics( ICDSemantics[pvm.SNOMEDConceptID] );
                    }
                }
            }
            catch ( Exception ex )
            {
                ShowMessage( "ICSS_PatientEvents.Committed: Error: " + ex.Message + "\r\n\r\nStack Trace\r\n" + ex.StackTrace, "Error in ICSS_PatientEvents.Committed" );
            }
        }

        /// <summary>
        /// Runs before the patient changes. It removes the subscriptions made in Committed while
        /// the old handle is still current; the names contain that handle, so this has to happen
        /// now. It then empties every list and disables adding. InvalidateRequerySuggested makes
        /// WPF re-evaluate the CanExecute state of each command. An empty string is returned in
        /// every case.
        /// </summary>
        string ICSS_PatientEvents.Pending( bool silent )
        {
            try
            {
                if ( Patient.Handle != 0 )
                {
                    //delete session event subscriptions
                    Session.EventUnsubscribe( "PCC." + Patient.Handle + ".PIP", this );
                    Session.EventUnsubscribe( "PCC." + Patient.Handle + ".PRB", this );
                    Session.EventUnsubscribe( "SIGN", this );
                }

                ClearProblems();

                CanAddRecord = false;

                CommandManager.InvalidateRequerySuggested();
            }
            catch ( Exception ex )
            {
                ShowMessage( "ICSS_PatientEvents.Pending: Error: " + ex.Message + "\r\n\r\nStack Trace\r\n" + ex.StackTrace, "Error in ICSS_PatientEvents.Pending" );
            }
            return "";
        }

        void ICSS_EncounterEvents.Canceled()
        {
        }

        /// <summary>
        /// Starts a fresh visit context and clears the three sequence dictionaries for the new
        /// encounter, while the static seeds keep counting. When the encounter has an IEN, problems
        /// are reloaded, signatures are queued and the visit's POV event is subscribed.
        /// </summary>
        void ICSS_EncounterEvents.Committed()
        {
            try
            {
                //UpdatePOV by default
                _visitContext = new VisitContext();

                AddedDic.Clear();
                UpdatedDic.Clear();
                POVUpdatedDic.Clear();

                // Examples: IEN 0 gives true; IEN 42 with IsLocked true gives false; IEN 42 with
                // the encounter unlocked gives true.
                CanAddRecord = Encounter.IEN == 0 || ( Encounter.IEN != 0 && Encounter.IsLocked == false );

                CommandManager.InvalidateRequerySuggested();

                if ( Encounter.IEN != 0 )
                {
                    LoadProblems();
                    PrepareAllSignature();

                    //create visit event subscriptions
                    Session.EventSubscribe( "VISIT." + Encounter.IEN + ".POV", this );
                }
            }
            catch ( Exception ex )
            {
                ShowMessage( "Error: " + ex.Message + "\r\n\r\nStack Trace\r\n" + ex.StackTrace, "MainViewModel Encounter.Committed Error" );
            }
        }

        /// <summary>
        /// Unsubscribes the POV event under the IEN current at this moment, which matches the name
        /// used in Committed. There is no try here, so any error reaches the caller. An empty
        /// string is returned.
        /// </summary>
        string ICSS_EncounterEvents.Pending( bool silent )
        {
            //delete visit event subscriptions
            Session.EventUnsubscribe( "VISIT." + Encounter.IEN + ".POV", this );

            return "";
        }

        #endregion Events

        #region Commands

        #region ColumnSettings

        public ICommand SaveColumnSettingsCommand
        {
            get
            {
                // GetCommand is given a fixed name per command. This one saves the current column
                // flags and is always enabled.
                return GetCommand( "SaveColumnSettingsCommand", _ => SaveColumnSettings(), _ => true );
            }
        }

        public ICommand RestoreColumnDefaultsCommand
        {
            get
            {
                // Sets every column back to visible and saves the result at once. ShowAllColumns
                // below resets the columns without saving.
                return GetCommand( "RestoreColumnDefaultsCommand", _ =>
                {
                    ResetColumnSettings();
                    SaveColumnSettings();
                }, _ => true );
            }
        }

        /// <summary>
        /// Serialises the eight stored columns as 'name,flag;' pairs, for example
        /// 'OnsetDate,1;Comments,0;…;ICD,1;', and stores the string under ColumnSettings with the
        /// USR argument. LoadColumnSettings reads the same key with ALL, and GetColumnState parses
        /// the pairs back.
        /// </summary>
        private void SaveColumnSettings()
        {
            var columnString = "";

            columnString += "OnsetDate," + ( IsOnsetDateVisible ? "1;" : "0;" );
            columnString += "Comments," + ( IsCommentsVisible ? "1;" : "0;" );
            columnString += "Freq," + ( IsFreqVisible ? "1;" : "0;" );
            columnString += "PHx," + ( IsPHxVisible ? "1;" : "0;" );
            columnString += "PIP," + ( IsPIPVisible ? "1;" : "0;" );
            columnString += "IP," + ( IsIPVisible ? "1;" : "0;" );
            columnString += "POV," + ( IsPOVVisible ? "1;" : "0;" );
            columnString += "ICD," + ( IsICDVisible ? "1;" : "0;" );

            ProblemRepos.SetAppSettings( "ColumnSettings", "USR", columnString );
        }

        /// <summary>
        /// A null setting leaves every column as it is; all columns start visible. Otherwise each
        /// of the eight columns takes the flag from its stored pair, and a stored 0 hides that
        /// column.
        /// </summary>
        private void LoadColumnSettings()
        {
            var appSettings = ProblemRepos.GetAppSettings( "ColumnSettings", "ALL" );

            if ( appSettings == null )
                return;

            var settings = appSettings.Split( ';' );

            IsOnsetDateVisible = GetColumnState( settings, "OnsetDate" );
            IsCommentsVisible = GetColumnState( settings, "Comments" );
            IsFreqVisible = GetColumnState( settings, "Freq" );
            IsPHxVisible = GetColumnState( settings, "PHx" );
            IsPIPVisible = GetColumnState( settings, "PIP" );
            IsIPVisible = GetColumnState( settings, "IP" );
            IsPOVVisible = GetColumnState( settings, "POV" );
            IsICDVisible = GetColumnState( settings, "ICD" );
        }

        /// <summary>
        /// Finds the first item that starts with the id and compares the text after ',' with '1'.
        /// For the item 'PIP,0' and id PIP the result is false. The id IP does not match 'PIP,1',
        /// because that item starts with P.
        /// </summary>
        private bool GetColumnState( string[] items, string id )
        {
            var value = items.FirstOrDefault( t => t.StartsWith( id ) );
            return value.Piece("," , 2) == "1";
        }

        /// <summary>
        /// Sets every visibility flag back to true, including the two that are never saved. Each
        /// setter raises its own notification.
        /// </summary>
        private void ResetColumnSettings()
        {
            IsStatusVisible = true;
            IsOnsetDateVisible = true;
            IsProviderNarrativeVisible = true;
            IsCommentsVisible = true;
            IsFreqVisible = true;
            IsPHxVisible = true;
            IsPIPVisible = true;
            IsIPVisible = true;
            IsPOVVisible = true;
            IsICDVisible = true;
        }

        public ICommand ShowAllColumns
        {
            get
            {
                return GetCommand( "ShowAllColumns", _ =>
                {
                    ResetColumnSettings();
                }, _ => true );
            }
        }

        #endregion ColumnSettings

        #region ProblemListCmds
        public ICommand AddCommand
        {
            get
            {
                // Needs a patient. When there is no encounter IEN, it also needs a visit from
                // HaveVisit. AddNewProblem opens the add dialog with an empty ItemRecord; true
                // means the problem was saved, so its signatures are queued. False with
                // ChangeToEdit set means the dialog switched to an existing problem, which then
                // opens either in the POV dialog or in the edit dialog.
                return GetCommand( "AddCommand",
                                    _ =>
                                    {
                                        if ( Patient.Handle == 0 ) return;
                                        if ( Encounter.IEN == 0 )
                                        {
                                            var success = Encounter.HaveVisit();
                                            if ( !success ) return;
                                        }

                                        if ( AddNewProblem( new ItemRecord() ) )
                                        {
                                            PrepareSignature();
                                        }
                                        else if ( SelectedProblemViewModel != null && SelectedProblemViewModel.ChangeToEdit )
                                        {
                                            SelectedProblemViewModel.ChangeToEdit = false;

                                            // A POV not marked to be saved as a problem goes to
                                            // the POV dialog; every other problem opens in the
                                            // full edit dialog. PickListSaveAsProblem is then set
                                            // back to true for the next use.
                                            if ( SelectedProblemViewModel.IsPOV && !SelectedProblemViewModel.PickListSaveAsProblem )
                                            {
                                                POVCommand.Execute( null );
                                            }
                                            else
                                            {
                                                EditProblem( SelectedProblemViewModel );
                                            }

                                            SelectedProblemViewModel.PickListSaveAsProblem = true;
                                        }
                                    },
                                    _ => !MainIsInEditMode && CanAddRecord
                    );
            }
        }
        public ICommand EditCommand
        {
            get
            {
                // When no encounter existed, the selection is looked up again by IEN in
                // AllProblems after HaveVisit, so the command works on the instance the list
                // currently holds. The record is refreshed from the repository before the dialog
                // opens. It is enabled only for exactly one selected problem whose ICD is not
                // INVALID CODE, with no dialog open and adding allowed.
                return GetCommand( "EditCommand",
                                    _ =>
                                    {
                                        if ( Patient.Handle == 0 ) return;
                                        if ( Encounter.IEN == 0 )
                                        {
                                            var success = Encounter.HaveVisit();
                                            if ( !success ) return;
                                            SelectedProblemViewModel = AllProblems.FirstOrDefault( pv => pv.Problem.IEN == SelectedProblemViewModel.Problem.IEN );
                                        }
                                        var pvm = SelectedProblemViewModel;
                                        pvm.Problem = LoadProblem( pvm.Problem );

                                        if ( EditProblem( pvm ) )
                                        {
                                            PrepareSignature();

                                            // When the edit dialog switched the problem into POV
                                            // mode, the POV dialog runs next for the view model in
                                            // AllProblems with the same IEN, and the
                                            // save-as-problem flag is then set back.
                                            if ( pvm.ChangeToEdit )
                                            {
                                                pvm.ChangeToEdit = false;

                                                if ( pvm.IsPOV && !pvm.PickListSaveAsProblem )
                                                {
                                                    SelectedProblemViewModel = AllProblems.FirstOrDefault( p => p.Problem.IEN == pvm.Problem.IEN );

                                                    POVCommand.Execute( null );

                                                    pvm.PickListSaveAsProblem = true;
                                                }
                                            }
                                        }
                                    },
                                    _ => SelectedProblem != null
                                    && !MainIsInEditMode
                                    && CanAddRecord
                                    && SelectedProblem.ICD != "INVALID CODE"
                                    && SelectedProblemViewModels.Count == 1
                    );
            }
        }

        /// <summary>
        /// Prepares pvm for editing, opens ProblemView as a modal dialog and does all saving in
        /// CloseCallback. ShowDialog blocks until the dialog closes, so the callback has already
        /// run when success is returned. success is false only if the change-notification block
        /// throws. The status may be changed before the dialog opens, and it is restored only when
        /// the dialog closes with null.
        /// </summary>
        private bool EditProblem( ProblemViewModel pvm )
        {
            var success = true;

            pvm.Title = "Integrated Problem Maintenance - Edit Problem";
            pvm.Visit = _visitContext.Visit;
            pvm.Problem.Visit.IEN = Encounter.IEN;
            pvm.IsInpatient = Encounter.IsInpatient;
            pvm.InEditMode = true;
            pvm.CreateChangeManager();
            pvm.GetInjuryForProblemViewModel();

            // Kept so that a cancelled dialog can undo the status changes made in the next steps.
            var origStatus = pvm.Problem.Status;

            // An inactive problem opens with its default status, or with Episodic when it has
            // none, so editing it makes it active again.
            if ( pvm.Problem.Status == ProblemStatus.Inactive )
            {
                pvm.Problem.Status = pvm.Problem.DefaultStatus ?? ProblemStatus.Episodic;
            }

            // If a default status exists and differs from the current one, the user may choose the
            // default. For example, a default of Chronic with a current status of Episodic becomes
            // Chronic when the user confirms.
            if ( pvm.Problem.DefaultStatus != null && pvm.Problem.Status != pvm.Problem.DefaultStatus )
            {
                string txt;
                if ( ConfirmMessage( "Problen Status", "The Default Status for " + pvm.ProviderNarrative + " is " + pvm.Problem.DefaultStatus.Name + ", the current Status is " + pvm.Problem.Status.Name, "Do you want to use the Default Status?", out txt ) )
                {
                    pvm.Problem.Status = pvm.Problem.DefaultStatus;
                }
            }

            var dlg = new ProblemView { Context = pvm };

            // problem is the edited record, or null on cancel. A record with IEN 0 is added and
            // receives the returned code as its IEN; any other record is updated. A failed save is
            // reported, but the comment, POV and inpatient steps still run.
            pvm.CloseCallback = problem =>
                                 {
                                     dlg.Close();

                                     if ( problem != null )
                                     {
                                         //EDIT PROBLEM - UPDATE
                                         OperationResult rpcResult = problem.IEN != 0
                                                                       ? ProblemRepos.UpdateProblem( problem )
                                                                       : ProblemRepos.AddProblem( problem );


                                         // A null StatusOk counts as success, and only an explicit
                                         // false shows the error. The other saves in this class
                                         // check results the same way.
                                         if ( rpcResult.StatusOk != null && !rpcResult.StatusOk.Value )
                                             ShowMessage( rpcResult.Message, "Error updating problem 1" );
                                         else
                                         {
                                             if ( problem.IEN == 0 ) problem.IEN = rpcResult.Code;
                                             AppendToUpdateDictionary( problem.IEN );
                                         }

                                         // Each comment is handled by its DBFlag: Delete removes
                                         // it from the database, Add inserts it, and any other
                                         // flag is left alone.
                                         foreach ( CommentRecord commentRecord in pvm.CommentRecords )
                                         {
                                             if ( commentRecord.DBFlag == RPCPrepareAction.Delete )
                                             {
                                                 ProblemRepos.DeleteCommentRecord( commentRecord );
                                             }
                                             else if ( commentRecord.DBFlag == RPCPrepareAction.Add )
                                             {
                                                 ProblemRepos.AddCommentRecord( commentRecord );
                                             }
                                         }

                                         // For an outpatient visit, the problem is either recorded
                                         // as a POV or has its POVs removed. For an inpatient
                                         // visit, education and the inpatient-diagnosis mark are
                                         // recorded instead.
                                         if ( pvm.IsOutpatient )
                                         {
                                             if ( problem.IsPOV )
                                             {
                                                 // When the problem already has POV records and every
                                                 // one of them has a positive POVIEN, SetAsPOVSpecial
                                                 // receives them. When the list is empty, or any
                                                 // entry has a POVIEN of 0 or less, SetAsPOV is used.
                                                 var existingPOVList = ExistingPOVs.Where( pov => pov.ProblemIEN == problem.IEN ).ToList();
                                                 if ( existingPOVList.Count > 0 && existingPOVList.All( pv => pv.POVIEN > 0 ) )
                                                     rpcResult = ProblemRepos.SetAsPOVSpecial( pvm, existingPOVList );
                                                 else
                                                     rpcResult = ProblemRepos.SetAsPOV( pvm, existingPOVList );

                                                 pvm.IsPOV = true;

                                                 if ( rpcResult.StatusOk != null && !rpcResult.StatusOk.Value )
                                                     ShowMessage( rpcResult.Message, "NORVOTRO Error setting POV" );

                                                 // Passing problem by ref lets the repository replace
                                                 // the reference before the education call below
                                                 // reads its Educations and ReadinessToLearn.
                                                 ProblemRepos.GetInjuryForProblem( ref problem, Encounter.IEN );

                                                 ProblemRepos.AddVisitEducation( problem,
                                                                                 problem.Educations.ToArray(),
                                                                                 Encounter.IEN,
                                                                                 pvm.ComprehensionLevel,
                                                                                 problem.ReadinessToLearn,
                                                                                 pvm.EducationDuration,
                                                                                 false );

                                             }
                                             else
                                             {
                                                 //NOT A POV
                                                 foreach ( var pronViewModel in ExistingPOVs )
                                                 {
                                                     // ExistingPOVs is read once by the foreach. Every
                                                     // POV whose ProblemIEN matches is deleted, and a
                                                     // failure is reported for that entry without
                                                     // stopping the loop.
                                                     if ( pronViewModel != null )
                                                     {
                                                         var povIEN = pronViewModel.POVIEN;
                                                         if ( pronViewModel.ProblemIEN == problem.IEN )
                                                         {
                                                             rpcResult = ProblemRepos.DeletePOV( povIEN, problem.IEN );
                                                             if ( rpcResult.StatusOk != null && !rpcResult.StatusOk.Value )
                                                                 ShowMessage( rpcResult.Message, "NORVOTRO Error deleting POV" );
                                                         }
                                                     }
                                                 }
                                                 _existingPOVs = null;
                                                 pvm.IsPOV = false;
                                             }
                                         }
                                         else //inpatient Visit
                                         {
                                             ProblemRepos.AddVisitEducation( problem,
                                                                             problem.Educations.ToArray(),
                                                                             Encounter.IEN,
                                                                             pvm.ComprehensionLevel,
                                                                             problem.ReadinessToLearn,
                                                                             pvm.EducationDuration,
                                                                             false );

                                             // The inpatient mark follows the dialog's
                                             // IsInpatientDx: it is set when true and deleted when
                                             // false, and pvm mirrors the result.
                                             if ( problem.IsInpatientDx )
                                             {
                                                 ProblemRepos.SetUsedForInpatient( pvm.Problem.IEN, Encounter.IEN );
                                                 pvm.IsInpatientDx = true;
                                             }
                                             else
                                             {
                                                 ProblemRepos.DeleteUsedForInpatient( pvm.Problem.IEN, Encounter.IEN );
                                                 pvm.IsInpatientDx = false;
                                             }
                                         }

                                         // Fires a local CHARTREVIEW event carrying 'P^U^', the
                                         // visit string and the provider handle. The same payload
                                         // is sent after every successful change in this class.
                                         Session.EventFireLocal( "CHARTREVIEW", "P^U^" + Encounter.VisitStr + "^" + Provider.Handle );
                                     }
                                     else
                                     {
                                         // On cancel, this restores the status that the
                                         // inactive/default steps may have changed before the
                                         // dialog opened.
                                         pvm.Problem.Status = origStatus;
                                     }
                                     try
                                     {
                                         MainIsInEditMode = false;

                                         // The edited view model is wrapped in a one-item
                                         // collection, so that a new RPCChangeManager can be
                                         // compared with the ChangeManager created before the
                                         // dialog opened. A second CHARTREVIEW is fired when the
                                         // problem's instructions differ.
                                         var pvmlist = new ObservableCollection<ProblemViewModel> { pvm };

                                         ObservableCollection<ProblemViewModel> problemPreChanges = pvmlist;

                                         var currentProblems = new RPCChangeManager( problemPreChanges );

                                         if ( RPCChangeManager.ProblemInstructionHasChanged( pvm.Problem.IEN, pvm.ChangeManager, currentProblems ) )
                                         {
                                             Session.EventFireLocal( "CHARTREVIEW", "P^U^" + Encounter.VisitStr + "^" + Provider.Handle );
                                         }
                                     }
                                     catch ( Exception ex )
                                     {
                                         ShowMessage( "EditProblem: Error: " + ex.Message + "\r\n\r\nStack Trace\r\n" + ex.StackTrace, "Error in Notifying Chartreview" );
                                         success = false;
                                     }
                                 }; // END CLOSE METHOD

            // Set just before ShowDialog and cleared inside the callback, so AddCommand and
            // EditCommand are disabled while the dialog is open.
            MainIsInEditMode = true;

            dlg.ShowDialog();

            return success;
        }

        /// <summary>
        /// Prepares signature for entered data
        /// </summary>
        public void PrepareSignature()
        {
            // Queues the selected problem's unsigned items with the signature service under
            // 'problemIEN|itemIEN', using at most 80 characters of their text as the description.
            // Visit instructions and OB notes are queued only when they belong to the current
            // encounter; goal notes and care plans are queued whatever their visit. The Exist
            // check keeps each ID queued once, so a second call for '12|34' adds nothing.
            if ( SelectedProblemViewModel == null )
                return;

            var pvm = SelectedProblemViewModel;
            //Visit Instruction
            if ( pvm.VisitInstructions != null )
                foreach ( var item in pvm.VisitInstructions )
                {
                    if ( item.IsUnSigned )
                        if ( item.VisitIEN == Encounter.IEN ) //if it belongs to this visit
                            if ( !ESig.Exist( 805, pvm.Problem.IEN + "|" + item.IEN ) )               // if doesn't exist alredy
                                ESig.Add( 805, pvm.Problem.IEN + "|" + item.IEN, item.Texts.Value.MaxStr( 80 ), "Visit Instruction", TxSignState.NeedSignature );
                }

            //OBNote
            if ( pvm.OBNotes != null )
                foreach ( var item in pvm.OBNotes )
                {
                    if ( item.IsUnSigned )
                        if ( item.VisitIEN == Encounter.IEN ) //if it belongs to this visit
                            if ( !ESig.Exist( 808, pvm.Problem.IEN + "|" + item.IEN ) )               // if doesn't exist alredy
                                ESig.Add( 808, pvm.Problem.IEN + "|" + item.IEN, item.Texts.Value.MaxStr( 80 ), "OB Note", TxSignState.NeedSignature );
                }

            //Goal Note
            if ( pvm.GoalNotes != null )
                foreach ( var item in pvm.GoalNotes )
                {
                    if ( item.IsUnSigned )
                        if ( !ESig.Exist( 806, pvm.Problem.IEN + "|" + item.IEN ) )             // if doesn't exist alredy
                            ESig.Add( 806, pvm.Problem.IEN + "|" + item.IEN, item.Texts.Value.MaxStr( 80 ), "Goal Note", TxSignState.NeedSignature );
                }

            //Care Plan Instruction
            if ( pvm.CarePlans != null )
                foreach ( var item in pvm.CarePlans )
                {
                    if ( item.IsUnSigned )
                        if ( !ESig.Exist( 807, pvm.Problem.IEN + "|" + item.IEN ) )         // if doesn't exist alredy
                            ESig.Add( 807, pvm.Problem.IEN + "|" + item.IEN, item.Texts.Value.MaxStr( 80 ), "Care Plan Instruction", TxSignState.NeedSignature );
                }
        }

        /// <summary>
        /// Applies the same rules as PrepareSignature to every problem in AllProblems. It expects
        /// each problem's four lists to be non-null. It runs after full reloads and after a POV
        /// dialog reports a save.
        /// </summary>
        public void PrepareAllSignature()
        {
            foreach ( ProblemViewModel pvm in AllProblems )
            {
                //Visit Instruction
                foreach ( var item in pvm.VisitInstructions )
                {
                    if ( item.IsUnSigned )
                        if ( item.VisitIEN == Encounter.IEN )                       // if it belongs to this visit
                            if ( !ESig.Exist( 805, pvm.Problem.IEN + "|" + item.IEN ) )           // if doesn't exist already
                                ESig.Add( 805, pvm.Problem.IEN + "|" + item.IEN, item.Texts.Value.MaxStr( 80 ), "Visit Instruction", TxSignState.NeedSignature );
                }

                //OBNote
                foreach ( var item in pvm.OBNotes )
                {
                    if ( item.IsUnSigned )
                        if ( item.VisitIEN == Encounter.IEN )                        // if it belongs to this visit
                            if ( !ESig.Exist( 808, pvm.Problem.IEN + "|" + item.IEN ) )            // if doesn't exist already
                                ESig.Add( 808, pvm.Problem.IEN + "|" + item.IEN, item.Texts.Value.MaxStr( 80 ), "OB Note", TxSignState.NeedSignature );
                }

                //Goal Note
                foreach ( var item in pvm.GoalNotes )
                {
                    if ( item.IsUnSigned )
                        if ( !ESig.Exist( 806, pvm.Problem.IEN + "|" + item.IEN ) )              // if doesn't exist already
                            ESig.Add( 806, pvm.Problem.IEN + "|" + item.IEN, item.Texts.Value.MaxStr( 80 ), "Goal Note", TxSignState.NeedSignature );
                }

                //Care Plan Instruction
                foreach ( var item in pvm.CarePlans )
                {
                    if ( item.IsUnSigned )
                        if ( !ESig.Exist( 807, pvm.Problem.IEN + "|" + item.IEN ) )          // if doesn't exist already
                            ESig.Add( 807, pvm.Problem.IEN + "|" + item.IEN, item.Texts.Value.MaxStr( 80 ), "Care Plan Instruction", TxSignState.NeedSignature );
                }
            }
        }



        /// <summary>
        /// Before an existing problem is updated, this copies IENs from the loaded view model's
        /// qualifiers onto incoming qualifiers that have the same SNOMED concept ID. Qualifiers
        /// without a match keep their IEN. Nothing happens if the problem is not in AllProblems.
        /// </summary>
        private void PopulateQualifierIENs( ProblemRecord pr )
        {
            var pvm = AllProblems.FirstOrDefault( p => p.Problem.IEN == pr.IEN );
            if ( pvm != null )
            {
                foreach ( QualifierRecord qr in pr.Qualifiers )
                {
                    QualifierRecord safeqr = qr;
                    QualifierRecord existingQR = pvm.Qualifiers.FirstOrDefault( q => q.SNOMEDConceptID == safeqr.SNOMEDConceptID );
                    if ( existingQR != null )
                    {
                        qr.IEN = existingQR.IEN;
                    }
                }
                
            }
        }

        public ICommand DeleteCommand
        {
            get
            {
                // Opens the delete dialog for SelectedProblem. On confirm, the repository deletes
                // the problem with the chosen delete type and reason. An explicit StatusOk of
                // false, or a message longer than five characters, counts as a failure and is
                // shown; otherwise CHARTREVIEW fires. The lists are not reloaded in this command.
                return GetCommand( "DeleteCommand",
                                    _ =>
                                    {
                                        var vm = new ProblemDeleteViewModel
                                                     {
                                                         Problem = SelectedProblem,
                                                         Title = "Integrated Problem Maintenance - Delete Problem"
                                                     };

                                        var dlg = new ProblemDeleteView { Context = vm };

                                        vm.CloseCallback = pr =>
                                                            {
                                                                dlg.Close();
                                                                if ( pr == null )
                                                                    return;

                                                                var rpcResult = ProblemRepos.DeleteProblem( SelectedProblem,
                                                                                                              vm.DeleteType,
                                                                                                              vm.OtherReason );
                                                                if ( rpcResult.StatusOk != null && !rpcResult.StatusOk.Value
                                                                    || ( rpcResult.Message.Length > 5 ) )
                                                                {
                                                                    ShowMessage( rpcResult.Message, "Error Deleting problem" );
                                                                }
                                                                else
                                                                {
                                                                    Session.EventFireLocal( "CHARTREVIEW",
                                                                                            "P^U^" +
                                                                                            Encounter.VisitStr + "^" +
                                                                                            Provider.Handle );
                                                                }
                                                            }; // END CLOSE METHOD

                                        dlg.ShowDialog();
                                    },
                                    _ => CanDelete
                    );
            }
        }

        /// <summary>
        /// Deletion needs exactly one selected problem, an encounter IEN and no commitments. The
        /// record must also not be a stored POV or inpatient diagnosis, and must never have been a
        /// POV.
        /// </summary>
        private bool CanDelete
        {
            get
            {
                if ( SelectedProblem == null )
                    return false;

                if ( Encounter.IEN == 0 )
                    return false;

                return SelectedProblemViewModels.Count == 1
                        && !HasCommitments
                        && ( !SelectedProblem.IsDBPOV && !SelectedProblem.IsDBInpatientDx && !SelectedProblem.POVEver );
            }
        }

        public ICommand UpdatePOVsCommand
        {
            get
            {
                // Reviews every current POV. Inactive problems are loaded first so they can be
                // matched. A POV that still needs laterality is resolved through
                // POVEquivalentProblems; a null result there ends the command, and a chosen
                // problem that is not in AllProblems is dropped. With no POVs left it returns. An
                // exception is shown, and the dialog still opens with whatever was collected.
                return GetCommand( "UpdatePOVsCommand",
                                    _ =>
                                    {
                                        if ( !EstablishVisit() )
                                            return;

                                        var povProblems = new List<ProblemViewModel>();

                                        try
                                        {
                                            LoadInactiveProblems();

                                            foreach ( ProblemViewModel pvm in AllProblems.Where( p => p.IsPOV ).ToList() )
                                            {
                                                if ( pvm.Problem.RequireLaterality
                                                        && pvm.Problem.NeedsLaterality )
                                                {
                                                    ProblemRecord thisProblem = pvm.POVEquivalentProblems( pvm.Problem );
                                                    if ( thisProblem == null )
                                                        return;

                                                    var pviewmodel = AllProblems.FirstOrDefault( p => p.Problem.IEN == thisProblem.IEN );
                                                    // The view model looked up by IEN may be null if the
                                                    // chosen problem is not in AllProblems. That null is
                                                    // not added to the list.
                                                    if ( pviewmodel != null )
                                                        povProblems.Add( pviewmodel );
                                                }
                                                else
                                                    povProblems.Add( pvm );
                                            }

                                            if ( !povProblems.Any() )
                                                return;
                                        }
                                        catch ( Exception ex )
                                        {
                                            ShowMessage( "UpdatePOVsCommand: " + ex.Message + "\n\n" + ex.StackTrace, "UpdatePOVsCommand" );
                                        }

                                        var vm = new POVViewModel( this, _visitContext );
                                        var pvms = new ObservableCollection<ProblemViewModel>();

                                        // Problems without SNOMED, or with INVALID CODE, are
                                        // announced and left out of the dialog list. The first
                                        // remaining problem is preselected.
                                        foreach ( var pvm in povProblems )// requires no laterality or chosen for laterality
                                        {
                                            ProblemViewModel povVM = pvm;
                                            povVM.IsInpatient = Encounter.IsInpatient;
                                            povVM.PopulateInstructions();
                                            if ( povVM.HasSNOMED && povVM.Problem.ICD != "INVALID CODE" )
                                            {
                                                povVM.POVProviderText = pvm.ProviderText;
                                                pvms.Add( povVM );
                                            }
                                            else
                                                ShowMessage( "Problem: " + pvm.ProviderText + " will not be added to list because the ICD code is " + povVM.Problem.ICD, "Building List of POVs" );
                                        }
                                        vm.SelectedProblemViewModel = pvms.FirstOrDefault();
                                        vm.ProblemViewModels = pvms;

                                        var dlg = new POVView { Title = "POV", DataContext = vm };

                                        // cr is true when the dialog saved, so newly created
                                        // unsigned items are queued for signature.
                                        vm.CloseCallback = cr =>
                                                             {
                                                                 dlg.Close();
                                                                 if ( cr )
                                                                     PrepareAllSignature();
                                                             };

                                        dlg.ShowDialog();
                                    },
                                    _ => AllProblems.Any( pr => pr.IsPOV )
                    );
            }
        }

        public ICommand PickListCommand
        {
            get
            {
                // Uses the shared pick list view model from PickListViewModel.Get and fills it
                // with ProblemRecords. A visit is established only after items are chosen, so
                // cancelling creates none. Edit mode is cleared on every close.
                return GetCommand( "PickListCommand",
                                    _ =>
                                    {
                                        var vm = PickListViewModel.Get();
                                        vm.Init( "PickList Selection", false, ProblemRecords );
                                        var dlg = new PickListView { Context = vm };
                                        vm.CloseCallback = pickListItems =>
                                                            {
                                                                dlg.Close();

                                                                if ( pickListItems != null )
                                                                {
                                                                    if ( !EstablishVisit() )
                                                                        return;

                                                                    ProcessPickListItems( pickListItems );
                                                                }
                                                                MainIsInEditMode = false;
                                                            }; // END CLOSE METHOD

                                        dlg.ShowDialog();
                                    },
                                    _ => Patient.Handle > 0
                    );
            }
        }

        /// <summary>
        /// Read item returned from call to Pick List to see
        ///     if problem list item already exists,
        ///     if inactive, change back to active
        ///     if call to active, call to edit list
        ///     ** check for duplication **
        ///  before adding any new problems
        /// </summary>
        /// <param name="pickListItems"></param>
        private void ProcessPickListItems( List<ItemRecord> pickListItems )
        {
            // setPOV is taken from the first item and applies to every item. Each item is checked
            // for duplicates by concept and laterality. A single candidate is used directly;
            // otherwise DisplayLatDialog asks the user, and a null choice stops processing for all
            // remaining items. Existing problems are saved for POV or edited. New ones are added
            // directly for POV or through the add dialog. Collected POV problems then go to
            // POVCommand.
            if ( pickListItems == null )
                return;

            var item = pickListItems.FirstOrDefault();
            bool setPOV = ( item != null && item.SetToPOV );

            SelectedProblemViewModels.Clear();

            foreach ( ItemRecord pl in pickListItems )
            {
                var npr = new ProblemRecord
                {
                    SNOMEDConceptID = pl.SNOMEDConceptID,
                    Laterality = pl.Laterality
                };
                npr.SetLaterality( pl.Laterality );

                List<LatDupRecord> dupList = ProblemRepos.CheckForDuplication( npr, 0 );

                // Zero candidates and several candidates both open the selection dialog.
                LatDupRecord selectedProblem = ( dupList.Count == 1 ) ? dupList.FirstOrDefault() : DisplayLatDialog( dupList );
                if ( selectedProblem == null )
                    return;

                ProblemViewModel exproblem = AllProblems.FirstOrDefault( pi => pi.Problem.IEN == selectedProblem.IEN );

                if ( exproblem != null )
                {
                    if ( !exproblem.EstablishedVisit() )
                        return;

                    // A problem without a visit IEN is tied to the current encounter before it is
                    // saved or edited.
                    if ( exproblem.Problem.Visit.IEN == 0 )
                        exproblem.Problem.Visit.IEN = Encounter.IEN;

                    // The notice closes itself after 5000 ms and appears only when there was a
                    // single candidate, not after a choice made in the dialog.
                    if ( dupList.Count == 1 ) // up close messagebox only when exact match
                        AutoClosingMessageBox.Show( "Problem already exists, using existing Problem.", "De-duplicate Problems", 5000 );

                    // When the chosen candidate is not an exact match and its action is not
                    // 'Select/Edit', the existing problem takes the laterality from the pick list.
                    if ( selectedProblem.ExactMatch == false && selectedProblem.Action != "Select/Edit" )
                    {
                        exproblem.Problem.Laterality = pl.Laterality;
                        exproblem.Problem.SetLaterality( pl.Laterality );
                    }

                    // In POV mode, the existing problem is saved and collected in
                    // SelectedProblemViewModels. A failed update stops processing of the remaining
                    // items.
                    if ( setPOV )
                    {
                        var rpcResult = ProblemRepos.UpdateProblem( exproblem.Problem );

                        if ( rpcResult.StatusOk != null
                             && !rpcResult.StatusOk.Value )
                        {
                            ShowMessage( rpcResult.Message, "Error updating Problem Saved as POV from PickList" );
                            return;
                        }

                        exproblem.IsSelected = true;
                        SelectedProblemViewModels.Add( exproblem );
                    }
                    else if ( !EditProblem( exproblem ) )// editProblem
                    {
                        return;
                    }

                    continue;
                } // END FOUND IN THE EXISTING PROBLEM LIST - EDIT or Change Status only

                if ( setPOV ) // new problem not existing in the current problem list
                {
                    exproblem = AddNewProblemNI( pl );
                    if ( exproblem == null )
                        return;
                    exproblem.IsSelected = true;
                    SelectedProblemViewModels.Add( exproblem );
                }
                else if ( !AddNewProblem( pl ) ) // AddNewProblem
                {
                    return;
                }
            } //before next itemString

            // POVCommand reads SelectedProblemViewModels, which now holds the problems gathered
            // above. The list is cleared afterwards so that later commands start from an empty
            // list.
            if ( setPOV && SelectedProblemViewModels.Count > 0 )
            {
                POVCommand.Execute( "" );
                SelectedProblemViewModels.Clear();
                SelectedProblemViewModel = null;
            }
        }

        /// <summary>
        /// Displays Dialog to Continue a Discontinued Item or Duplicated Item
        /// </summary>
        /// <param name="latlist"></param>
        /// <returns></returns>
        public LatDupRecord DisplayLatDialog( List<LatDupRecord> latlist )
        {
            // Shows the candidates in a modal dialog and returns the record passed to
            // CloseCallback, or null when the dialog closes without a choice.
            LatDupRecord selectedLat = null;
            var vm = new DuplicateLatViewModel { Title = "Laterality Selection", LatList = latlist };
            var dlg = new DuplicateLatView { Context = vm };
            vm.CloseCallback = selected =>
                                {
                                    dlg.Close();
                                    if ( selected != null )
                                        selectedLat = selected;
                                };
            dlg.ShowDialog();
            return selectedLat;
        }

        /// <summary>
        /// Calls into APELON to get SCT values
        /// </summary>
        public ICommand GetSCTCommand
        {
            get
            {
                // Maps the selected problem's ICD to a SNOMED concept through the SNMDSVC service.
                // A reply with fewer than three '^' pieces is reported and ignored, and both the
                // description ID and the concept ID must be non-empty. A concept that another
                // problem already uses is refused through IsSNOMEDConceptIDDuplicate. Otherwise
                // the three fields are saved, CHARTREVIEW fires and the problem is reloaded.
                // Errors are shown.
                return GetCommand( "GetSCTCommand",
                                    _ =>
                                    {
                                        try
                                        {
                                            var sct = (SNMDSVC)Session.FindServiceByProgID( "BEHSNMDSVC.SNMDSVC" );
                                            string itemString = sct.ExecuteICD9toSNMD( SelectedProblem.ICD, "", "" );
                                            // * Sample Return
                                            // * 160029015^303661005^Mixed emphysema (disorder)
                                            // * sctdesc^sctid^desc

                                            if ( itemString.PieceCount( "^" ) < 3 )
                                            {
                                                ShowMessage( "APELON: ExecuteICD9toSNMD returned: " + itemString + ", should return ( SNOMEDDescID ^ SNOMEDConceptID ^ SNOMEDDesc ).", "Not enough data from APELON : ExecuteICD9toSNMD" );
                                                return;
                                            }

                                            // * look for an actual SCT ID
                                            if ( itemString.Piece( "^", 1 ) != "" && itemString.Piece( "^", 2 ) != "" )
                                            {
                                                if ( IsSNOMEDConceptIDDuplicate( itemString.Piece( "^", 2 ), SelectedProblem ) )
                                                {
                                                    return;
                                                }
                                                SelectedProblem.SNOMEDDescID = itemString.Piece( "^", 1 );
                                                SelectedProblem.SNOMEDConceptID = itemString.Piece( "^", 2 );
                                                SelectedProblem.SNOMEDDesc = itemString.Piece( "^", 3 );
                                                
                                                // * Update Problem with found SNOMED
                                                var rpcResult = ProblemRepos.UpdateProblem( SelectedProblem );

                                                if ( rpcResult.StatusOk != null && !rpcResult.StatusOk.Value )
                                                    ShowMessage( rpcResult.Message, "Error updating Problem 3" );
                                                else
                                                {
                                                    Session.EventFireLocal( "CHARTREVIEW", "P^U^" + Encounter.VisitStr + "^" + Provider.Handle );
                                                    LoadProblem( SelectedProblem );
                                                }
                                            }
                                        }
                                        catch ( Exception ex )
                                        {
                                            ShowMessage( ex.Message, "Get SCT Command" );
                                        }
                                    },
                                    CanGetSCTCommand );
            }
        }

        #region Core Settings
        /// <summary>
        /// Returns the Save commad in the app context menu
        /// </summary>
        public ICommand SaveCoreSettingsCommand
        {
            get
            {
                return GetCommand( "SaveCoreSettingsCommand", _ => SaveCoreSettings(), _ => true );
            }
        }

        private void LoadCoreSettings()
        {
            // The stored value is a string of letters, one for each included category. For
            // example, 'CS' includes chronic and subacute and turns every other flag off. Inactive
            // has no letter. A null value keeps the current flags.
            var settings = ProblemRepos.GetCoreTabSettings();

            if ( settings != null )
            {
                IncludeInCoreChronic = settings.Contains( "C" ); //Chronic
                IncludeInCoreEpisodic = settings.Contains( "E" ); //Episodic
                IncludeInCoreEyeRelated = settings.Contains( "Y" ); //Eye Related
                IncludeInCoreInpatient = settings.Contains( "I" ); //Inpatient
                IncludeInCorePersonalHx = settings.Contains( "P" ); //Personal
                IncludeInCoreRoutineAdmin = settings.Contains( "R" ); //Routine and Administrative
                IncludeInCoreSocialEnv = settings.Contains( "O" ); //Social Environmental
                IncludeInCoreSubacute = settings.Contains( "S" ); //Subacute

            }
        }

        /// <summary>
        /// Save the Core Tab Settings
        /// Set the Core Tab settings so the data is loaded when the settings have changed
        /// </summary>
        private void SaveCoreSettings()
        {
            // Builds the same letter string that LoadCoreSettings reads, in the order C, E, Y, I,
            // P, R, O, S; chronic and subacute alone give 'CS'. After saving, LoadProblems
            // rebuilds the lists so the core tab shows the new selection.
            var coreSettings = "";
            coreSettings += IncludeInCoreChronic == IS_CHECKED ? "C" : "";  //Chronic
            coreSettings += IncludeInCoreEpisodic == IS_CHECKED ? "E" : ""; //Episodic
            coreSettings += IncludeInCoreEyeRelated == IS_CHECKED ? "Y" : ""; //Eye Related
            coreSettings += IncludeInCoreInpatient == IS_CHECKED ? "I" : ""; //Inpatient
            coreSettings += IncludeInCorePersonalHx == IS_CHECKED ? "P" : ""; //Personal
            coreSettings += IncludeInCoreRoutineAdmin == IS_CHECKED ? "R" : ""; //Routine and Administrative
            coreSettings += IncludeInCoreSocialEnv == IS_CHECKED ? "O" : ""; //Social Environmental
            coreSettings += IncludeInCoreSubacute == IS_CHECKED ? "S" : ""; //Subacute

            ProblemRepos.SetCoreTabSettings( coreSettings );
            LoadProblems();
        }

        public ICommand RestoreCoreDefaultsCommand
        {
            get
            {
                // Restores the core tab to subacute and chronic only and turns the eye-related tab
                // off, which its setter saves at once. It then saves through SaveCoreSettings,
                // which also reloads the lists. IncludeInCoreInactive is reset here even though no
                // letter stores it.
                return GetCommand( "RestoreCoreDefaultsCommand", _ =>
                {
                    IncludeInCoreSubacute = IS_CHECKED;
                    IncludeInCoreChronic = IS_CHECKED;
                    IncludeInCoreEpisodic = IS_NOT_CHECKED;
                    IncludeInCoreSocialEnv = IS_NOT_CHECKED;
                    IncludeInCoreRoutineAdmin = IS_NOT_CHECKED;
                    IncludeInCorePersonalHx = IS_NOT_CHECKED;
                    IncludeInCoreInactive = IS_NOT_CHECKED;
                    IncludeInCoreEyeRelated = IS_NOT_CHECKED;
                    IncludeInCoreInpatient = IS_NOT_CHECKED;
                    ShowEyeRelatedTab = IS_NOT_CHECKED;

                    SaveCoreSettings();
                }, _ => true );
            }
        }
        #endregion Core Settings

        public ICommand FilterCommand
        {
            get
            {
                // Installs the status filter again; the command parameter is ignored.
                return GetCommand( "FilterCommand", FilterByStatusType, _ => true );
            }
        }

        public ICommand FilterTabCommand
        {
            get
            {
                // Enabled while no filter window exists or the last one is no longer active.
                return GetCommand( "FilterTabCommand", OpenFilterProviderTabsWindow, CanRefilter );
            }
        }

        public ICommand ShowProblemDetailWindowCommand
        {
            get
            {
                return GetCommand( "ShowProblemDetailWindowCommand", ShowProblemDetailWindow, _ => true );
            }
        }

        public ICommand CollapseExpandDataGridAllCommand
        {
            get
            {
                return GetCommand( "CollapseExpandDataGridAllCommand", CollapseExpandDataGridAll, _ => true );
            }
        }

        public ICommand POVCommand
        {
            get
            {
                // Works on SelectedProblemViewModels. A problem that needs laterality is resolved
                // through POVEquivalentProblems, and a null result aborts the command. The
                // matching view model in AllProblems takes the resolved record when it is a
                // different object. After any such prompt, duplicate IENs are pruned.
                // CreatePOVViewModel then filters out problems it cannot use, and the POV dialog
                // opens as a modal window.
                return GetCommand( "POVCommand",
                                   param =>
                                   {
                                       if ( !EstablishVisit() )
                                           return;

                                       var povProblems = new List<ProblemViewModel>();
                                       // reprompt for laterality
                                       bool prevLat = false;
                                       foreach ( ProblemViewModel pvm in SelectedProblemViewModels )
                                       {
                                           if ( pvm.Problem.RequireLaterality
                                                && pvm.Problem.NeedsLaterality )
                                           {
                                               ProblemRecord thisProblem = pvm.POVEquivalentProblems( pvm.Problem );
                                               if ( thisProblem == null )
                                                   return;

                                               prevLat = true;
                                               var problemViewModel = AllProblems.FirstOrDefault( p => p.Problem.IEN == thisProblem.IEN );
                                               if ( problemViewModel != null )
                                               {
                                                   if ( problemViewModel.Problem != thisProblem )
                                                       problemViewModel.Problem = thisProblem;

                                                   povProblems.Add( problemViewModel );
                                               }
                                           }
                                           else
                                               povProblems.Add( pvm );
                                       }

                                       // An entry is removed when its IEN appears more than once
                                       // at its turn in the loop. For example, [A, B, A] loses the
                                       // first A at index 0 and becomes [B, A]; at index 1, A then
                                       // appears once and stays.
                                       if ( prevLat )
                                       {
                                           for ( int i = 0 ; i < povProblems.Count ; i++ )
                                           {
                                               var pvm = povProblems[i];
                                               if ( povProblems.Count( p => p.Problem.IEN == pvm.Problem.IEN ) > 1 )
                                                   povProblems.Remove( pvm );
                                           }
                                       }

                                       POVViewModel vm = CreatePOVViewModel( povProblems );

                                       var dlg = new POVView { Title = "POV", DataContext = vm };

                                       vm.CloseCallback = cr =>
                                                            {
                                                                dlg.Close();
                                                                if ( cr )
                                                                    PrepareAllSignature();
                                                            };

                                       dlg.ShowDialog();
                                   },
                                   CanPOV
                    );
            }
        }

        /// <summary>
        /// Returns false when HaveVisit fails. With an encounter IEN it returns true. If HaveVisit
        /// succeeded but the IEN is still 0, a new visit context is created before returning true.
        /// </summary>
        private bool EstablishVisit()
        {
            if ( !Encounter.HaveVisit() )
                return false;

            if ( Encounter.IEN != 0 )
                return true;

            _visitContext = new VisitContext();
            return true;
        }

        #endregion

        #region ContextCmds

        public ICommand ContextChangeToInactiveCommand
        {
            get
            {
                // ContextChangeStatus already reloads the lists through LoadProblems. The inactive
                // list is loaded separately because LoadProblems requests a different status set
                // from the 'I' used by LoadInactiveProblems.
                return GetCommand( "ContextChangeToInactiveCommand",
                                     _ =>
                                     {
                                         ContextChangeStatus( ProblemStatus.Inactive );

                                         LoadInactiveProblems();
                                     },
                                     _ => true
                    );
            }
        }

        public ICommand ContextChangeToSubAcuteCommand
        {
            get
            {
                return GetCommand( "ContextChangeToSubAcuteCommand",
                                     _ =>
                                     {
                                         // Refreshes the filtered view after the status change and
                                         // reload. The status commands below follow the same
                                         // pattern.
                                         ContextChangeStatus( ProblemStatus.Subacute );

                                         RefreshProblems();
                                     },
                                     _ => true
                    );
            }
        }

        public ICommand ContextChangeToEpisodicCommand
        {
            get
            {
                return GetCommand( "ContextChangeToEpisodicCommand",
                                     _ =>
                                     {
                                         ContextChangeStatus( ProblemStatus.Episodic );
                                         RefreshProblems();
                                     },
                                     _ => true
                    );
            }
        }

        public ICommand ContextChangeToPersonalHistoryCommand
        {
            get
            {
                return GetCommand( "ContextChangeToPersonalHistoryCommand",
                                     _ =>
                                     {
                                         ContextChangeStatus( ProblemStatus.PersonalHx );
                                         RefreshProblems();
                                     },
                                     _ => true
                    );
            }
        }

        public ICommand ContextChangeToRoutineAdminCommand
        {
            get
            {
                return GetCommand( "ContextChangeToRoutineAdminCommand",
                                     _ =>
                                     {
                                         ContextChangeStatus( ProblemStatus.RoutineAdmin );
                                         RefreshProblems();
                                     },
                                     _ => true
                    );
            }
        }

        public ICommand ContextChangeToSocialEnvCommand
        {
            get
            {
                return GetCommand( "ContextChangeToSocialEnvCommand",
                                     _ =>
                                     {
                                         ContextChangeStatus( ProblemStatus.Social );
                                         RefreshProblems();
                                     },
                                     _ => true
                    );
            }
        }

        public ICommand ContextChangeToChronicCommand
        {
            get
            {
                return GetCommand( "ContextChangeToChronicCommand",
                                     _ =>
                                     {
                                         ContextChangeStatus( ProblemStatus.Chronic );
                                         RefreshProblems();
                                     },
                                     _ => true
                    );
            }
        }

        public ICommand ContextChangeStatusCommand
        {
            get
            {
                // The action does nothing; this command only gates the status submenu. It needs an
                // encounter IEN above 0 and a non-empty selection in which every problem has
                // SNOMED.
                return GetCommand( "ContextChangeStatusCommand",
                                     _ => { },
                                     _ => Encounter != null
                                          && Encounter.IEN > 0
                                          && SelectedProblemViewModels != null
                                          && SelectedProblemViewModels.Count > 0
                                          && SelectedProblemViewModels.Count(p => p.HasSNOMED) == SelectedProblemViewModels.Count
                    );
            }
        }

        public ICommand ChangeOnsetDateCommand
        {
            get
            {
                // A null date from the calendar means cancel. Otherwise the onset date is saved
                // and the problem reloaded, even after an update error. The command needs a
                // provider on the encounter and exactly one selected problem.
                return GetCommand( "ChangeOnsetDateCommand",
                                     _ =>
                                     {
                                         var vm = new CalendarVM();
                                         var decDialog = new CalendarDialog { Context = vm };

                                         vm.CloseCallback = impDate =>
                                                             {
                                                                 decDialog.Close();
                                                                 if ( impDate != null )
                                                                 {
                                                                     SelectedProblem.OnsetDate = impDate;
                                                                     var rpcResult = ProblemRepos.UpdateProblem( SelectedProblem );

                                                                     if ( rpcResult.StatusOk != null && !rpcResult.StatusOk.Value )
                                                                         ShowMessage( rpcResult.Message, "Error editing problem" );

                                                                     LoadProblem( SelectedProblem );
                                                                 }
                                                             }; // END CLOSE METHOD
                                         decDialog.ShowDialog();
                                     },
                                     _ => Encounter != null
                                          && Encounter.ProviderIEN != 0
                                          && SelectedProblemViewModels != null
                                          && SelectedProblemViewModels.Count == 1
                                          && SelectedProblemViewModel != null
                    );
            }
        }

        /// <summary>
        /// Opens the CommentDialog box used to enter new comments
        /// </summary>
        public ICommand AddNewCommentCommand
        {
            get
            {
                // The new comment is tied to the selected problem and the current site. On save it
                // is stored, and the whole list reloads so the comment shows.
                return GetCommand( "AddNewCommentCommand",
                    _ =>
                    {
                        var co = new CommentRecord
                        {
                            ProblemIEN = SelectedProblem.IEN,
                            FacilityIEN = Site.Handle
                        };

                        var vm = new CommentViewModel
                        {
                            Title = "Add New Comment",
                            Comment = co
                        };

                        // call into constructor
                        var dlg = new CommentView { Context = vm };

                        //Set close methods
                        vm.CloseCallback = comment =>
                        {
                            dlg.Close();
                            if ( comment != null )
                            {
                                ProblemRepos.AddCommentRecord( comment );
                                LoadProblems();
                            }
                        }; // closing method

                        dlg.ShowDialog();
                    },
                    _ => Encounter != null
                         && Encounter.ProviderIEN != 0
                         && SelectedProblemViewModels != null 
                         && SelectedProblemViewModels.Count == 1
                         && SelectedProblemViewModel != null
                    );
            }
        }

        #endregion // ContextCmds

        #endregion // Commands

        #region CastedMethods

        /// <summary>
        /// Offered only when one problem is selected, it has no SNOMED code, and the encounter has
        /// an IEN.
        /// </summary>
        private bool CanGetSCTCommand( object c )
        {
            return Encounter != null
                   && SelectedProblemViewModel != null
                   && SelectedProblemViewModels.Count == 1
                   && !SelectedProblemViewModel.HasSNOMED
                   && Encounter.IEN > 0;
        }

        private bool CanRefilter( object c )
        {
            return _providerFilterWindow == null || !_providerFilterWindow.IsActive;
        }

        /// <summary>
        /// For each selected problem, this records an update sequence, sets the status, fills a
        /// missing visit (IEN -1 or 0) from the current visit context, and saves. An error is shown
        /// for that problem and the loop continues. One CHARTREVIEW event is fired for the whole
        /// batch, then every list reloads.
        /// </summary>
        private void ContextChangeStatus( ProblemStatus status )
        {
            foreach ( ProblemViewModel pvm in SelectedProblemViewModels )
            {
                AppendToUpdateDictionary( pvm.Problem.IEN );
               
                pvm.Problem.Status = status;

                // If visit hasnt been established, use visit that was obtained when the PP was opened
                if ( pvm.Visit != null )
                {
                    if ( pvm.Visit.IEN == -1 || pvm.Visit.IEN == 0 )
                    {
                        pvm.Visit = _visitContext.Visit;
                    }
                }

                OperationResult rpcResult = ProblemRepos.UpdateProblem( pvm.Problem );

                if ( rpcResult.StatusOk != null && !rpcResult.StatusOk.Value )
                    ShowMessage( rpcResult.Message, "Error editing problem" );
            }
            Session.EventFireLocal( "CHARTREVIEW", "P^U^" + Encounter.VisitStr + "^" + Provider.Handle );

            LoadProblems();
        }

        /// <summary>
        /// Builds the POV dialog model with the current selection preselected. Each candidate is
        /// marked inpatient according to the encounter and has its instructions populated. Only
        /// candidates with SNOMED and an ICD other than INVALID CODE are listed; the rest are
        /// announced.
        /// </summary>
        private POVViewModel CreatePOVViewModel( List<ProblemViewModel> pvmList )
        {
            var vm = new POVViewModel( this, _visitContext )
            {
                SelectedProblemViewModel = SelectedProblemViewModel
            };

            var pvms = new ObservableCollection<ProblemViewModel>();

            foreach ( var pvm in pvmList )// requires no laterality or chosen for laterality
            {
                ProblemViewModel povVM = pvm;
                povVM.IsInpatient = Encounter.IsInpatient;
                povVM.PopulateInstructions();
                
                if ( povVM.HasSNOMED && povVM.Problem.ICD != "INVALID CODE" )
                {
                    povVM.POVProviderText = pvm.ProviderText;
                    pvms.Add( povVM );
                }
                else
                    ShowMessage( "Problem: " + pvm.ProviderText + " will not be added to list because the ICD code is " + povVM.Problem.ICD, "Building List of POVs" );

            }
            vm.ProblemViewModels = pvms;
            return vm;
        }

        //must be before Encounter Established
        private bool CanPOV( object c )
        {
            // Needs a selection. A single selected problem without SNOMED is rejected, and at
            // least one selected problem must have both SNOMED and a usable ICD. The encounter
            // must then have a provider and be unlocked. For example, two selected problems where
            // only one has SNOMED pass this check.
            if ( SelectedProblemViewModels.Count == 0 )
                return false;

            if ( SelectedProblemViewModels.Count == 1 && !SelectedProblemViewModels[0].HasSNOMED )
                return false;


            var povs = SelectedProblemViewModels.ToList();
            bool existsValidIcd = povs.Any( s => s.Problem.ICD != "INVALID CODE" && s.HasSNOMED );
            if ( !existsValidIcd )
                return false;

            return Encounter.ProviderIEN != 0 && !Encounter.IsLocked;
        }

        private void OpenFilterProviderTabsWindow( object c )
        {
            // Stored in a field so that CanRefilter can see whether the window is still active.
            _providerFilterWindow = new SelectionList { DataContext = SelectedProblemViewModel };
            _providerFilterWindow.ShowDialog();
        }

        private void ShowProblemDetailWindow( object c )
        {
            // Opens a non-modal ProblemView without setting its Context.
            var problemDetail = new NORVOTRO.View.ProblemView();
            problemDetail.Show();
        }

        /// <summary>
        /// goToExpand is read before the label flips. With 'Expand All' showing, it is true and the
        /// label becomes 'Collapse All'. Rows without instructions always end up collapsed.
        /// </summary>
        private void CollapseExpandDataGridAll( object c )
        {
            bool goToExpand = _expandCollapse == "Expand All";
            _expandCollapse = _expandCollapse == "Collapse All" ? "Expand All" : "Collapse All";
            NotifyPropertyChanged( "ExpandCollapse" );

            foreach ( ProblemViewModel pvm in AllProblems )
            {
                pvm.IsExpanded = goToExpand && pvm.HasInstructions;
            }
        }
        #endregion CastedMethods

        #region ProblemStatusCheckBoxes
        /// <summary>
        /// Created once in InitMainViewModel. FilterProblemViewModel reads their status and
        /// IsChecked on every filter pass.
        /// </summary>
        public ProblemStatusCheckBox CheckBoxRoutAdmin { get; private set; }
        public ProblemStatusCheckBox CheckBoxChronic { get; private set; }
        public ProblemStatusCheckBox CheckBoxEpisodic { get; private set; }
        public ProblemStatusCheckBox CheckBoxInactive { get; private set; }
        public ProblemStatusCheckBox CheckBoxInpatient { get; private set; }
        public ProblemStatusCheckBox CheckBoxPersonalHx { get; private set; }

        public ProblemStatusCheckBox CheckBoxSocialEnv { get; private set; }

        public ProblemStatusCheckBox CheckBoxSubacute { get; private set; }
        #endregion ProblemStatusCheckBoxes

        /// <summary>
        /// Stores the list of education subtopics from vFile
        /// </summary>
        private ObservableCollection<EducationRecord> _edSubtopics;
        /// <summary>
        /// Loaded from the repository on the first read and cached. Assigning replaces the cache,
        /// and assigning null makes the next read fetch again.
        /// </summary>
        public ObservableCollection<EducationRecord> EdSubtopics
        {
            get { return _edSubtopics ?? ( _edSubtopics = ProblemRepos.GetEdSubtopics() ); }
            set
            {
                _edSubtopics = value;
                NotifyPropertyChanged( "EdSubtopics" );
            }
        }

        /// <summary>
        /// Example: with _addSeed at 1, appending 5 gives {5:2}, appending 7 gives {5:2, 7:3}, and
        /// appending 5 again gives {7:3, 5:4}. Removing before adding keeps one entry per IEN,
        /// holding its newest number.
        /// </summary>
        private static void AppendToAddDictionary( long keyIEN )
        {
            if ( AddedDic.ContainsKey( keyIEN ) )
                AddedDic.Remove( keyIEN );

            _addSeed++;
            AddedDic.Add( keyIEN, _addSeed );
        }

        /// <summary>
        /// Public and static, so it can be called without an instance. It follows the same scheme
        /// as AppendToAddDictionary, with its own seed.
        /// </summary>
        public static void AppendToUpdateDictionary( long keyIEN )
        {
            if ( UpdatedDic.ContainsKey( keyIEN ) )
                UpdatedDic.Remove( keyIEN );

            _updateSeed++;
            UpdatedDic.Add( keyIEN, _updateSeed );
        }

        /// <summary>
        /// Same scheme, kept for POV updates with a separate seed and dictionary.
        /// </summary>
        public static void AppendToPOVUpdateDictionary( long keyIEN )
        {
            if ( POVUpdatedDic.ContainsKey( keyIEN ) )
                POVUpdatedDic.Remove( keyIEN );

            _povUpdateSeed++;
            POVUpdatedDic.Add( keyIEN, _povUpdateSeed );
        }

        /// <summary>
        /// Installs FilterProblemViewModel on the default view of AllProblems. For an
        /// ObservableCollection, WPF provides a ListCollectionView, which is what the cast expects.
        /// Setting Filter evaluates the view once; later status or checkbox changes need
        /// RefreshProblems to run the filter again.
        /// </summary>
        private void FilterByStatusType( object o )
        {
            var collectionView = (ListCollectionView)CollectionViewSource.GetDefaultView( AllProblems );

            if ( collectionView != null )
                collectionView.Filter = FilterProblemViewModel;
        }

        /// <summary>
        /// Shows a problem when its status matches a checked status box, or when it is an inpatient
        /// diagnosis and the inpatient box is checked. &amp;&amp; binds tighter than ||, so each
        /// status test is paired with its own box. With the default boxes, an inactive problem is
        /// hidden.
        /// </summary>
        private bool FilterProblemViewModel( object item )
        {
            var problemVM = item as ProblemViewModel;
            if ( problemVM == null )
                return false;

            if ( problemVM.Problem.Status == CheckBoxRoutAdmin.ProblemStatus && ( IS_CHECKED == CheckBoxRoutAdmin.IsChecked )
                    || problemVM.Problem.Status == CheckBoxChronic.ProblemStatus && ( IS_CHECKED == CheckBoxChronic.IsChecked )
                    || problemVM.Problem.Status == CheckBoxSubacute.ProblemStatus && ( IS_CHECKED == CheckBoxSubacute.IsChecked )
                    || problemVM.Problem.Status == CheckBoxInactive.ProblemStatus && ( IS_CHECKED == CheckBoxInactive.IsChecked )
                    || problemVM.Problem.Status == CheckBoxSocialEnv.ProblemStatus && ( IS_CHECKED == CheckBoxSocialEnv.IsChecked )
                    || problemVM.Problem.Status == CheckBoxEpisodic.ProblemStatus && ( IS_CHECKED == CheckBoxEpisodic.IsChecked )
                    || problemVM.Problem.Status == CheckBoxPersonalHx.ProblemStatus && ( IS_CHECKED == CheckBoxPersonalHx.IsChecked )
                    || problemVM.Problem.IsInpatientDx && IS_CHECKED == CheckBoxInpatient.IsChecked )
               return true;

            return false;
        }

        /// <summary>
        /// An empty concept ID skips the check. If another problem, compared by IEN against pr,
        /// already has the same concept, a message names the first problem in AllProblems with that
        /// concept and the method returns true.
        /// </summary>
        public bool IsSNOMEDConceptIDDuplicate( string newConceptID, ProblemRecord pr )
        {
            if ( newConceptID == "" ) // * related to Missing Codes button WYSIWYG
                return false; // * skip this check

            if ( AllProblems.Where( p => p.Problem.IEN != pr.IEN ).Any( p => p.SNOMEDConceptID == newConceptID ) )
            {
                ProblemViewModel pvm = AllProblems.FirstOrDefault( p => p.SNOMEDConceptID == newConceptID );
                if ( pvm == null )
                    return false;

                var sb = new StringBuilder();
                sb.Append( "Unable to use this SNOMED Concept. The following existing problem already has the same SNOMED Concept that you are trying to use.\r\n\r\n" );
                sb.Append( " ID: " );
                sb.Append( pvm.Problem.IEN );
                sb.Append( " - " );
                sb.Append( pvm.ProviderNarrative );
                sb.Append( "; " );
                sb.Append( " SNOMED ConceptID: " );
                sb.Append( pvm.SNOMEDConceptID );
                sb.Append( "\r\n" );

                ShowMessage( sb.ToString(), "Duplicate SNOMED Concept Error" );

                return true;
            }
            return false;
        }

        /// <summary>
        /// Releases the encounter's COM object, disposes the visit context, releases the session's
        /// COM object and finally all host objects through VCInit.ReleaseAll. A failure is shown,
        /// and the releases after it in the try are skipped.
        /// </summary>
        public void Dispose()
        {
            try
            {
                // To ensure FIND is released
                Marshal.ReleaseComObject( Encounter.Enc );
                if ( _visitContext != null )
                    _visitContext.Dispose();
                Marshal.ReleaseComObject( Session );
                VCInit.ReleaseAll();
            }
            catch ( Exception ex )
            {
                ShowMessage( ex.Message + "\n\n" + ex.StackTrace, "Dispose event" );
            }
        }

        /// <summary>
        ///     Models the add button invoked when user selects a new item that exactly matches
        ///     an existing item already defined as in our vocabulary defition of problems
        ///     by adding the problem to the patients problem list
        /// </summary>
        /// <param name="pl"></param>
        public ProblemViewModel AddNewProblemNI( ItemRecord pl )
        {
            // Adds a picked item as a problem without showing a dialog. The record is built from
            // the item and saved, CHARTREVIEW fires, the returned code becomes the IEN and its add
            // order is recorded. The new view model goes into the tab lists but not into
            // ProblemRecords. Returns null when no visit can be obtained or the save fails.
            var success = Encounter.HaveVisit();
            if ( !success )
                return null;
            
            // A pick list status code is converted with ProblemStatus.FromCode, and a null status
            // defaults to Episodic. A null MappedICD becomes an empty string.
            var newProblem = new ProblemRecord
            {
                ICD = pl.MappedICD ?? String.Empty, // pickListMapping.MappedICD
                IEN = 0,
                IsInpatient = Encounter.IsInpatient,
                          Laterality = pl.Laterality, // pickListMapping.Laterality
                          Location = Site.Handle.ToString(),
                ProblemID = ProblemRepos.GetProblemID( Patient.Handle ),
                          RequireAbNorm = ProblemRepos.GetShowAbNorm( pl.SNOMEDDescID, "N" ),
                          RequireLaterality = pl.RequireLaterality,
                          SNOMEDConceptID = pl.SNOMEDConceptID,
                          SNOMEDDesc = pl.SNOMEDDesc,
                          SNOMEDDescID = pl.SNOMEDDescID,
                          Status = pl.Status != null ? ProblemStatus.FromCode( pl.Status ) : ProblemStatus.Episodic,
                          Visit = _visitContext.Visit
            };

            newProblem.Visit.IEN = Encounter.IEN;

            if ( newProblem.ICD != null )
            {
                newProblem.IsAsthmaRelated = ProblemRepos.IsAsthmaCode( newProblem.ICD, newProblem.SNOMEDDescID );
            }

            OperationResult rpcResult = ProblemRepos.AddProblem( newProblem );

            if ( rpcResult.StatusOk != null && !rpcResult.StatusOk.Value )
            {
                ShowMessage( rpcResult.Message, "Error adding problem" );

                return null;
            }

            Session.EventFireLocal( "CHARTREVIEW", "P^U^" + Encounter.VisitStr + "^" + Provider.Handle );

            newProblem.IEN = rpcResult.Code;
            
            AppendToAddDictionary( newProblem.IEN );
            
            var pvm = new ProblemViewModel( this )
            {
                Problem = newProblem,
                LateralityInfo = pl.LateralityInfo,
                InEditMode = false,
                IsAsthmaRelated = newProblem.IsAsthmaRelated
            };

            AddProblemViewModel( pvm );

            return pvm;
        }

        /// <summary>
        /// Opens the add dialog for a picked item and saves when it closes. Returns false on
        /// cancel. Also returns false after a switch to edit, and then a new
        /// SelectedProblemViewModel with ChangeToEdit set tells the caller which problem to edit.
        /// Otherwise returns true.
        /// </summary>
        private bool AddNewProblem( ItemRecord pl )
        {
            var npr = new ProblemRecord
            {
                ICD = pl.MappedICD ?? String.Empty, // pickListMapping.MappedICD
                IEN = 0, // pickListMapping.IEN
                IsInpatient = Encounter.IsInpatient,
                Laterality = pl.LateralityInfo.SNOMEDConceptID, // pickListMapping.Laterality
                ProblemID = ProblemRepos.GetProblemID( Patient.Handle ),
                Location = Site.Handle.ToString(),
                RequireLaterality = pl.RequireLaterality,
                SNOMEDConceptID = pl.SNOMEDConceptID,
                SNOMEDDesc = pl.SNOMEDDesc,
                SNOMEDDescID = pl.SNOMEDDescID,
                Status = pl.Status != null ? ProblemStatus.FromCode( pl.Status ) : ProblemStatus.Episodic,
                Visit = _visitContext.Visit
            };
            npr.Visit.IEN = Encounter.IEN;

            var newpvm = new ProblemViewModel( this )
            {
                Title = "Integrated Problem Maintenance - Add Problem",
                Problem = npr,
                LateralityInfo = pl.LateralityInfo,
                SNOMEDConceptID = pl.SNOMEDConceptID,
                SNOMEDDesc = pl.SNOMEDDesc,
                InEditMode = false
            };

            if ( npr.ICD != null )
            {
                npr.IsAsthmaRelated = ProblemRepos.IsAsthmaCode( npr.ICD, npr.SNOMEDDescID );
            }

            newpvm.CreateChangeManager();

            var dlg = new ProblemView { Context = newpvm };

            // The callback sets this only for a real cancel, because ShowDialog returns the same
            // way after a switch to edit.
            bool canceled = false;

            // Closing method used to perform save into database
            newpvm.CloseCallback = problem =>
            {
                dlg.Close();
                // A close caused by a switch to edit carries a record but saves nothing; the code
                // after ShowDialog handles it.
                if ( problem != null && !newpvm.ChangeToEdit )// if close is triggered due to a change to Edit
                {
                    OperationResult rpcResult;
                    if ( problem.IEN != 0 )
                    {
                        // An existing IEN means the dialog picked an existing problem, so its
                        // qualifier IENs are carried over before the update.
                        PopulateQualifierIENs( problem );
                        rpcResult = ProblemRepos.UpdateProblem( problem );
                    }
                    else
                        rpcResult = ProblemRepos.AddProblem( problem );

                    if ( rpcResult.StatusOk != null && !rpcResult.StatusOk.Value )
                    {
                        ShowMessage( rpcResult.Message, "Error adding problem" );
                    }
                    else
                    {
                        Session.EventFireLocal( "CHARTREVIEW", "P^U^" + Encounter.VisitStr + "^" + Provider.Handle );

                        problem.IEN = rpcResult.Code;
                        AppendToAddDictionary( problem.IEN );
                    }

                    // The first comment is stored only after a successful save, and only when it
                    // is non-empty and no comment with the same narrative is already on the
                    // problem.
                    if (rpcResult.StatusOk != null && rpcResult.StatusOk.Value && !string.IsNullOrEmpty(newpvm.FirstComment) && !this.CommentSaved(newpvm))
                    {
                        var co = new CommentRecord
                        {
                            ProblemIEN = problem.IEN,
                            FacilityIEN = Site.Handle,
                            Narrative = newpvm.FirstComment
                        };
                        ProblemRepos.AddCommentRecord(co);
                    }

                    // POV and inpatient-diagnosis handling runs only for a POV or inpatient
                    // problem, and both cases also record visit education.
                    if ( problem.IsPOV || problem.IsInpatient )
                    {
                        if ( problem.IsPOV )
                        {
                            newpvm.Problem = problem;

                            var pvlist = newpvm.ExistingPOVs.Where( pov => pov.ProblemIEN == npr.IEN ).ToList();

                            rpcResult = ProblemRepos.SetAsPOV( newpvm, pvlist );
                            if ( rpcResult.StatusOk != null && !rpcResult.StatusOk.Value )
                            {
                                ShowMessage( rpcResult.Message, "Cannot set POV" );
                            }
                        }


                        if ( problem.IsInpatientDx )
                        {
                            rpcResult = ProblemRepos.SetUsedForInpatient( problem.IEN, Encounter.IEN );

                            if ( rpcResult.StatusOk != null && !rpcResult.StatusOk.Value )
                            {
                                ShowMessage( rpcResult.Message, "Cannot set Inpatient POV" );
                            }
                        }

                        ProblemRepos.AddVisitEducation( problem,
                            problem.Educations.ToArray(),
                            Encounter.IEN,
                            newpvm.ComprehensionLevel,
                            problem.ReadinessToLearn,
                            newpvm.EducationDuration,
                            false );
                    }
                }
                else if ( problem == null )
                {
                    newpvm.ChangeManager = null;
                    if (!newpvm.ChangeToEdit)
                        canceled = true;
                }

                // Cleared on every close path, whether the record was saved, cancelled or switched
                // to edit.
                MainIsInEditMode = false;
            }; // END CLOSE METHOD

            MainIsInEditMode = false;

            dlg.ShowDialog();

            if ( canceled )
                return false;

            // ChangeToEdit is read after the dialog closes. A fresh view model around the dialog's
            // record becomes the selection so that AddCommand can open it for editing.
            if ( newpvm.ChangeToEdit )
            {
                SelectedProblemViewModel = new ProblemViewModel( this )
                {
                    Problem = newpvm.Problem
                };

                if ( SelectedProblemViewModel != null )
                    SelectedProblemViewModel.ChangeToEdit = true;

                return false;
            }

            return true;
        }

        /// <summary>
        /// Compares by narrative text only, so any comment with the same wording counts as already
        /// saved.
        /// </summary>
        private bool CommentSaved(ProblemViewModel pvm)
        {
            return pvm.Problem.Comments.Any(co => co.Narrative == pvm.FirstComment);
        }

        /// <summary>
        /// Places the sequence of edits in the problemviewmodels, too slow to do this for every edit, call before refreshing.
        /// </summary>
        private void PrepareSortOrder()
        {
            // Copies the recorded sequence numbers onto the matching view models. An IEN missing
            // from a dictionary leaves that sequence value unchanged.
            foreach ( ProblemViewModel pvm in AllProblems )
            {
                if ( AddedDic.ContainsKey( pvm.Problem.IEN ) )
                    pvm.AddedSequence = AddedDic[pvm.Problem.IEN];

                if ( UpdatedDic.ContainsKey( pvm.Problem.IEN ) )
                    pvm.UpdatedSequence = UpdatedDic[pvm.Problem.IEN];

                if ( POVUpdatedDic.ContainsKey( pvm.Problem.IEN ) )
                    pvm.POVUpdatedSequence = POVUpdatedDic[pvm.Problem.IEN];
            }
        }

        /// <summary>
        /// Runs the filter and sorting of the default view of AllProblems again. Views of the tab
        /// collections are not refreshed here.
        /// </summary>
        public void RefreshProblems()
        {
            ICollectionView vm = CollectionViewSource.GetDefaultView( AllProblems );
            if ( vm == null )
                return;
            vm.Refresh();
        }

        /// <summary>
        /// ['A', 'B'] becomes '* A\r* B\r', and an empty array gives an empty string.
        /// </summary>
        private string FormatSnomedSemantics( string[] semantics )
        {
            var sb = new StringBuilder();

            foreach ( string s in semantics )
            {
                sb.Append( "* " );
                sb.Append( s );
                sb.Append( "\r" );
            }

            return sb.ToString();
        }

        /// <summary>
        /// Rebuilds one problem from the repository. The fresh record gets the encounter's
        /// educations and current-visit treatments. Entries for that IEN are removed from the lists
        /// chosen by the fresh record's flags and status, and a new view model is built and sorted
        /// into the lists. Callers must use the returned view model, since the previous one is no
        /// longer in AllProblems.
        /// </summary>
        public ProblemViewModel LoadProblemVM( long ien, bool getOBNotes = false )
        {
            var pvm = new ProblemViewModel( this )
            {
                Problem = ProblemRepos.GetProblemRecord( ien, getOBNotes )
            };

            List<EducationRecord> visitEducations = null;

            if ( Encounter != null )
            {
                visitEducations = ProblemRepos.GetVisitEducations( Encounter.IEN );
            }

            LoadVisitRelatedData( visitEducations, pvm.Problem );

            RemoveProblem( pvm.Problem );
            pvm = LoadProblemViewModel_AndAddToProblemRecordsAndProblemViewModels( visitEducations, pvm.Problem );

            return pvm;
        }

        /// <summary>
        /// Fetches the record again, attaches educations and current-visit treatments, and
        /// refreshes the semantics and education values of the view model in AllProblems with that
        /// IEN; that problem must be loaded. The returned record is not placed in any view model,
        /// so EditCommand assigns it to pvm.Problem itself.
        /// </summary>
        public ProblemRecord LoadProblem( ProblemRecord problem )
        {
            problem = ProblemRepos.GetProblemRecord( problem.IEN );

            List<EducationRecord> visitEducations = null;

            if ( Encounter != null )
            {
                visitEducations = ProblemRepos.GetVisitEducations( Encounter.IEN );
                problem.IsInpatient = Encounter.IsInpatient;
            }

            LoadVisitRelatedData( visitEducations, problem );

            var pvm = AllProblems.FirstOrDefault( pr => pr.Problem.IEN == problem.IEN );

            // A concept missing from ICDSemantics is fetched on its own. The result is used
            // directly and not added to the cache.
            if ( ICDSemantics.Keys.Contains( pvm.SNOMEDConceptID ) )
                pvm.SnomedConceptInfo = FormatSnomedSemantics( ICDSemantics[pvm.SNOMEDConceptID] );
            else
            {
                var conceptIDs = new List<string>();
                if ( !string.IsNullOrEmpty( pvm.SNOMEDConceptID ) )
                {
                    conceptIDs.Add( pvm.SNOMEDConceptID );
                    var isd = ProblemRepos.GetICDSemantics( conceptIDs.ToArray() );
                    pvm.SnomedConceptInfo = FormatSnomedSemantics( isd[pvm.SNOMEDConceptID] );
                }


            }
            if ( visitEducations != null )
            {
                var readiness = visitEducations.Where( e => e.ProblemIEN == pvm.Problem.IEN ).Select( e => e.ReadinessToLearn ).FirstOrDefault();
                var comprehension = visitEducations.Where( e => e.ProblemIEN == pvm.Problem.IEN ).Select( e => e.ComprehensionLevel ).FirstOrDefault();
                // Duration is the sum of PortionOfDuration over this problem's education records,
                // so portions 5 and 10 give 15. Readiness and comprehension come from the first
                // such record, or are empty when there is none.
                var duration = visitEducations.GroupBy( e => e.ProblemIEN ).Where( g => g.Key == pvm.Problem.IEN ).Select( g => g.Sum( i => i.PortionOfDuration == 0 ? 0 : i.PortionOfDuration ) ).FirstOrDefault();

                pvm.ReadinessString = readiness ?? "";
                pvm.ComprehensionLevel = comprehension ?? "";
                pvm.EducationDuration = duration;
            }

            return problem;
        }

        /// <summary>
        /// Removes the problem's current entries using the passed record's status and flags,
        /// reloads the record, rebuilds its view model into the lists and refreshes the view.
        /// Returns the reloaded record.
        /// </summary>
        public ProblemRecord LoadProblemx( ProblemRecord problem )
        {
            RemoveProblem( problem );

            // reload from database
            problem = ProblemRepos.GetProblemRecord( problem.IEN );

            List<EducationRecord> visitEducations = null;

            if ( Encounter != null )
            {
                visitEducations = ProblemRepos.GetVisitEducations( Encounter.IEN );
            }

            LoadVisitRelatedData( visitEducations, problem );

            LoadProblemViewModel_AndAddToProblemRecordsAndProblemViewModels( visitEducations, problem );

            RefreshProblems();

            return problem;
        }

        /// <summary>
        /// Removes the problem by IEN from ProblemRecords, from AllProblems, and from the lists
        /// that AddProblemViewModel would pick for this record's flags and status.
        /// Collection.Remove with the null from FirstOrDefault returns false, so a list without the
        /// IEN is left unchanged. A status that matches no status list produces a message.
        /// </summary>
        private void RemoveProblem( ProblemRecord problem )
        {
            ProblemRecords.Remove( ProblemRecords.FirstOrDefault( p => p.IEN == problem.IEN ) );
            AllProblems.Remove( AllProblems.FirstOrDefault( p => p.Problem.IEN == problem.IEN ) );

            //Non-Dependent Lists must always be removed
            if ( problem.IsDBInpatientDx || problem.LastInpatientVisit != DateTime.MinValue )
                ProblemsInpatient.Remove( ProblemsInpatient.FirstOrDefault( p => p.Problem.IEN == problem.IEN ) );

            // Eye-related entries are removed only while the eye tab is shown, because
            // AddProblemViewModel adds them to that tab only in that case.
            if ( problem.IsEyeRelated && ShowEyeRelatedTab )
                ProblemsEyeRelated.Remove( ProblemsEyeRelated.FirstOrDefault( p => p.Problem.IEN == problem.IEN ) );

            //Dependent Lists (Dependent on Status) Remove Only if Status is in List being displayed
            if ( ( IncludeInCoreChronic && problem.Status == ProblemStatus.Chronic )
                || ( IncludeInCoreSubacute && problem.Status == ProblemStatus.Subacute )
                || ( IncludeInCoreEpisodic && problem.Status == ProblemStatus.Episodic )
                || ( IncludeInCorePersonalHx && problem.Status == ProblemStatus.PersonalHx )
                || ( IncludeInCoreRoutineAdmin && problem.Status == ProblemStatus.RoutineAdmin )
                || ( IncludeInCoreSocialEnv && problem.Status == ProblemStatus.Social )
                || ( IncludeInCoreEyeRelated && problem.IsEyeRelated )
                || problem.IsDBInpatientDx )
                ProblemsCore.Remove( ProblemsCore.FirstOrDefault( p => p.Problem.IEN == problem.IEN ) );

            if ( problem.Status == ProblemStatus.Subacute )
                ProblemsSubacute.Remove( ProblemsSubacute.FirstOrDefault( p => p.Problem.IEN == problem.IEN ) );
            else if ( problem.Status == ProblemStatus.Chronic )
                ProblemsChronic.Remove( ProblemsChronic.FirstOrDefault( p => p.Problem.IEN == problem.IEN ) );
            else if ( problem.Status == ProblemStatus.Episodic )
                ProblemsEpisodic.Remove( ProblemsEpisodic.FirstOrDefault( p => p.Problem.IEN == problem.IEN ) );
            else if ( problem.Status == ProblemStatus.PersonalHx )
                ProblemsPersonalHx.Remove( ProblemsPersonalHx.FirstOrDefault( p => p.Problem.IEN == problem.IEN ) );
            else if ( problem.Status == ProblemStatus.Inactive )
                ProblemsInactive.Remove( ProblemsInactive.FirstOrDefault( p => p.Problem.IEN == problem.IEN ) );
            else if ( problem.Status == ProblemStatus.RoutineAdmin )
                ProblemsRoutineAdmin.Remove( ProblemsRoutineAdmin.FirstOrDefault( p => p.Problem.IEN == problem.IEN ) );
            else if ( problem.Status == ProblemStatus.Social )
                ProblemsSocialEnv.Remove( ProblemsSocialEnv.FirstOrDefault( p => p.Problem.IEN == problem.IEN ) );
            else
                ShowMessage( "Problem Missed " + problem.ProviderText, "Missed removing Problem from the DataGrid" );
        }

        /// <summary>
        /// Clears everything and, when there is a patient, loads the records in one call, passing
        /// getOBNotes through, then adds each one through AddProblemViewModel. No educations,
        /// treatment filtering or semantics are attached here; the patient Committed handler
        /// fetches semantics afterwards.
        /// </summary>
        private void LoadBriefProblems( bool getOBNotes )
        {
            ClearProblems();

            if ( Patient.Handle == 0 )
                return;

            //Used because Color Started was taking 7.2 seconds
            using ( new BusyCursor( Cursors.Wait ) )
            {
                // status, history
                List<ProblemRecord> problems = ProblemRepos.GetProblemRecords( getOBNotes, "C, A, E, O, S, P, R", "A", 999 );

                foreach ( ProblemRecord rec in problems )
                {
                    var pvm = new ProblemViewModel( this )
                                {
                                    Problem = rec
                                };
                    AddProblemViewModel( pvm );

                    ProblemRecords.Add( rec );
                }
            }
        }

        /// <summary>
        /// Loads inactive records in a separate call. When the count equals the current inactive
        /// list, it returns without changes. Otherwise the inactive tab is emptied, and each record
        /// is rebuilt and added, which also appends it to AllProblems and ProblemRecords.
        /// </summary>
        public void LoadInactiveProblems()
        {
            if ( Patient.Handle == 0 )
                return;

            using ( new BusyCursor( Cursors.Wait ) )
            {
                List<ProblemRecord> problems = ProblemRepos.GetInactiveProblemRecords( false, "I", "A", 999 );
                
                if (problems.Count == ProblemsInactive.Count) return; //VEAR-18530 OR LP is called twice; this makes sure a dup inactive problem doesn't get loaded twice
                ProblemsInactive.Clear();

                List<EducationRecord> visitEducations = null;

                if ( Encounter != null )
                {
                    visitEducations = ProblemRepos.GetVisitEducations( Encounter.IEN );
                }

                foreach ( ProblemRecord rec in problems )
                {
                    LoadVisitRelatedData( visitEducations, rec );

                    LoadProblemViewModel_AndAddToProblemRecordsAndProblemViewModels( visitEducations, rec );
                }
            }
        }
        
        /// <summary>
        /// Full reload. It remembers the selection, clears every list, loads the active records
        /// with OB notes, attaches visit educations and treatments for the encounter, rebuilds each
        /// view model and reselects the one with the saved IEN, then refreshes the filtered view.
        /// Without a patient the lists stay empty.
        /// </summary>
        public void LoadProblems()
        {
            var savedSelectedProblemViewModel = SelectedProblemViewModel;
            ClearProblems();

            if ( Patient.Handle == 0 )
                return;

            //Used because Color Started was taking 7.2 seconds
            using ( new BusyCursor( Cursors.Wait ) )
            {
                List<ProblemRecord> problems = ProblemRepos.GetProblemRecords( true, "C, A, E, O, S, P, R", "A", 999 );

                List<EducationRecord> visitEducations = null;

                if ( Encounter != null )
                {
                    visitEducations = ProblemRepos.GetVisitEducations( Encounter.IEN );
                }

                foreach ( ProblemRecord rec in problems )
                {
                    LoadVisitRelatedData( visitEducations, rec );

                    var pvmt = LoadProblemViewModel_AndAddToProblemRecordsAndProblemViewModels( visitEducations, rec );

                    if ( savedSelectedProblemViewModel != null && pvmt != null && pvmt.Problem.IEN == savedSelectedProblemViewModel.Problem.IEN )
                        SelectedProblemViewModel = pvmt;
                }
                RefreshProblems();
            }
        }

        /// <summary>
        /// Wraps a record and sets its inpatient flag from the encounter. It fills semantics from
        /// the cache or from a single-concept lookup, copies the education values, sorts the view
        /// model into the tab lists and appends the record to ProblemRecords. Returns the new view
        /// model.
        /// </summary>
        private ProblemViewModel LoadProblemViewModel_AndAddToProblemRecordsAndProblemViewModels( List<EducationRecord> educations, ProblemRecord rec )
        {
            if ( Encounter != null )
            {
                rec.IsInpatient = Encounter.IsInpatient;
            }
            var problem = new ProblemViewModel( this )
            {
                Problem = rec
            };

            if ( ICDSemantics.Keys.Contains( problem.SNOMEDConceptID ) )
                problem.SnomedConceptInfo = FormatSnomedSemantics( ICDSemantics[problem.SNOMEDConceptID] );
            else
            {
                var conceptIDs = new List<string>();
                if ( !string.IsNullOrEmpty( problem.SNOMEDConceptID ) )
                {
                    conceptIDs.Add( problem.SNOMEDConceptID );
                    var isd = ProblemRepos.GetICDSemantics( conceptIDs.ToArray() );
                    problem.SnomedConceptInfo = FormatSnomedSemantics( isd[problem.SNOMEDConceptID] );
                }


            }

            AssignComprehensionDurationAndReadinessValues( problem, educations );

            AddProblemViewModel( problem );

            ProblemRecords.Add( rec );

            return problem;
        }

        /// <summary>
        /// Sort the problem into the appropriate lists
        /// </summary>
        /// <param name="pvm"></param>
        private void AddProblemViewModel( ProblemViewModel pvm )
        {
            // Every problem goes into AllProblems. An eye-related problem goes only to the eye
            // tab, when that tab is shown, and to core when it is a POV or eye-related problems
            // are included; it skips every other list. Any other problem goes to core when it is a
            // POV, a stored inpatient diagnosis or of an included status. It goes to inpatient
            // when flagged or having an inpatient visit date, and to one status tab. Each add sets
            // the matching Has flag.
            try
            {
                //all problems
                AllProblems.Add( pvm );
                
                //depends upon whether problem is eye related or not
                if ( pvm.Problem.IsEyeRelated )
                {
                    if ( ShowEyeRelatedTab )
                    {
                        ProblemsEyeRelated.Add( pvm );
                        HasProblemsEyeRelated = true;
                    }
                    if ( pvm.IsPOV || IncludeInCoreEyeRelated )
                    {
                        ProblemsCore.Add( pvm );
                    }
                    return;
                }
                //the below only happens for non eyerelated problems
                //chosen for the core tab when problem is a dxInpatient or is a POV
                if ( pvm.IsPOV || pvm.Problem.IsDBInpatientDx )
                {
                    ProblemsCore.Add( pvm );
                }
                else
                //add if problem status is in list of those being displayed
                if ( ( IncludeInCoreChronic && pvm.Problem.Status == ProblemStatus.Chronic )
                    || ( IncludeInCoreSubacute && pvm.Problem.Status == ProblemStatus.Subacute )
                    || ( IncludeInCoreEpisodic && pvm.Problem.Status == ProblemStatus.Episodic )
                    || ( IncludeInCorePersonalHx && pvm.Problem.Status == ProblemStatus.PersonalHx && pvm.IsPersonalHistory) //VEAR-15221 honors eligibility for inactive problems changed from personal hx to return false
                    || ( IncludeInCoreRoutineAdmin && pvm.Problem.Status == ProblemStatus.RoutineAdmin )
                    || ( IncludeInCoreSocialEnv && pvm.Problem.Status == ProblemStatus.Social ) )
                {
                    // Inactive has no include flag, so an inactive problem reaches core only as a
                    // POV or stored inpatient diagnosis. A personal-history problem also needs
                    // IsPersonalHistory; without it, the problem falls past the later branches to
                    // the missed-problem message.
                    ProblemsCore.Add( pvm );
                }

                // Inpatient
                if ( pvm.Problem.IsDBInpatientDx || pvm.Problem.LastInpatientVisit != DateTime.MinValue )
                {
                    ProblemsInpatient.Add( pvm );
                    HasProblemsInpatient = true;
                }

                // problem indicator
                if ( pvm.Problem.Status == ProblemStatus.Subacute )
                {
                    ProblemsSubacute.Add( pvm );
                    HasProblemsSubacute = true;
                }
                else if ( pvm.Problem.Status == ProblemStatus.Chronic )
                {
                    ProblemsChronic.Add( pvm );
                    HasProblemsChronic = true;
                }
                else if ( pvm.Problem.Status == ProblemStatus.Episodic )
                {
                    ProblemsEpisodic.Add( pvm );
                    HasProblemsEpisodic = true;
                }
                else if (pvm.Problem.Status == ProblemStatus.PersonalHx && pvm.IsPersonalHistory) //VEAR-15221 honors eligibility for inactive problems changed from personal hx to return false
                {
                    ProblemsPersonalHx.Add( pvm );
                    HasProblemsPersonalHx = true;
                }
                else if ( pvm.Problem.Status == ProblemStatus.Inactive )
                {
                    ProblemsInactive.Add( pvm );
                    HasProblemsInactive = true;
                }
                else if ( pvm.Problem.Status == ProblemStatus.RoutineAdmin )
                {
                    ProblemsRoutineAdmin.Add( pvm );
                    HasProblemsRoutineAdmin = true;
                }
                else if ( pvm.Problem.Status == ProblemStatus.Social )
                {
                    ProblemsSocialEnv.Add( pvm );
                    HasProblemsSocialEnv = true;
                }
                else
                    ShowMessage( "Problem Missed " + pvm.Problem.ProviderText, "Missed adding Problem to a DataGrid" );
            }
            catch ( Exception ex )
            {
                ShowMessage( "MainViewModel: Error: " + ex.Message + "\r\n\r\nStack Trace\r\n" + ex.StackTrace, "Error in AddProblemViewModel" );
            }
        }

        /// <summary>
        /// Empties every collection and Has flag, drops both selection references and notifies the
        /// view, leaves edit mode and resets the expand label. Checkbox states, column and core
        /// settings, and the sequence dictionaries are left as they are.
        /// </summary>
        private void ClearProblems()
        {
            ProblemRecords.Clear();

            AllProblems.Clear();

            ProblemsCore.Clear();

            ProblemsChronic.Clear();
            ProblemsEpisodic.Clear();
            ProblemsEyeRelated.Clear();
            ProblemsInactive.Clear();
            ProblemsInpatient.Clear();
            ProblemsPersonalHx.Clear();
            ProblemsRoutineAdmin.Clear();
            ProblemsSocialEnv.Clear();
            ProblemsSubacute.Clear();

            HasProblemsChronic = false;
            HasProblemsEpisodic = false;
            HasProblemsEyeRelated = false;
            HasProblemsInactive = false;
            HasProblemsInpatient = false;
            HasProblemsPersonalHx = false;
            HasProblemsRoutineAdmin = false;
            HasProblemsSocialEnv = false;
            HasProblemsSubacute = false;

            SelectedProblem = null;
            _selectedProblemViewModel = null;
            NotifyPropertyChanged( "SelectedProblemViewModel" );

            MainIsInEditMode = false;
            _expandCollapse = "Expand All";
            NotifyPropertyChanged( "ExpandCollapse" );
        }

        private bool _hasProblemsChronic;

        /// <summary>
        /// The Has* flags are set to true by AddProblemViewModel and set to false only by
        /// ClearProblems. Removing a single problem leaves them unchanged.
        /// </summary>
        public bool HasProblemsChronic
        {
            get { return _hasProblemsChronic; }
            set
            {
                _hasProblemsChronic = value;
                NotifyPropertyChanged( "HasProblemsChronic" );
            }
        }

        private bool _hasProblemsEpisodic;

        public bool HasProblemsEpisodic
        {
            get { return _hasProblemsEpisodic; }
            set
            {
                _hasProblemsEpisodic = value;
                NotifyPropertyChanged( "HasProblemsEpisodic" );
            }
        }

        private bool _hasProblemsEyeRelated;

        public bool HasProblemsEyeRelated
        {
            get { return _hasProblemsEyeRelated; }
            set
            {
                _hasProblemsEyeRelated = value;
                NotifyPropertyChanged( "HasProblemsEyeRelated" );
            }
        }

        private bool _hasProblemsInactive;

        public bool HasProblemsInactive
        {
            get { return _hasProblemsInactive; }
            set
            {
                _hasProblemsInactive = value;
                NotifyPropertyChanged( "HasProblemsInactive" );
            }
        }

        private bool _hasProblemsInpatient;

        public bool HasProblemsInpatient
        {
            get { return _hasProblemsInpatient; }
            set
            {
                _hasProblemsInpatient = value;
                NotifyPropertyChanged( "HasProblemsInpatient" );
            }
        }

        private bool _hasProblemsPersonalHx;

        public bool HasProblemsPersonalHx
        {
            get { return _hasProblemsPersonalHx; }
            set
            {
                _hasProblemsPersonalHx = value;
                NotifyPropertyChanged( "HasProblemsPersonalHx" );
            }
        }

        private bool _hasProblemsRoutineAdmin;

        public bool HasProblemsRoutineAdmin
        {
            get { return _hasProblemsRoutineAdmin; }
            set
            {
                _hasProblemsRoutineAdmin = value;
                NotifyPropertyChanged( "HasProblemsRoutineAdmin" );
            }
        }

        private bool _hasProblemsSocialEnv;

        public bool HasProblemsSocialEnv
        {
            get { return _hasProblemsSocialEnv; }
            set
            {
                _hasProblemsSocialEnv = value;
                NotifyPropertyChanged( "HasProblemsSocialEnv" );
            }
        }

        private bool _hasProblemsSubacute;

        public bool HasProblemsSubacute
        {
            get { return _hasProblemsSubacute; }
            set
            {
                _hasProblemsSubacute = value;
                NotifyPropertyChanged( "HasProblemsSubacute" );
            }
        }

        #region Core Tab

        private bool _includeInCoreSubacute;

        /// <summary>
        /// Core-tab include flags. Changing one only raises a notification; the lists follow once
        /// SaveCoreSettings reloads them. RemoveProblem also reads these flags to decide which core
        /// entries to remove.
        /// </summary>
        public bool IncludeInCoreSubacute
        {
            get { return _includeInCoreSubacute; }
            set
            {
                _includeInCoreSubacute = value;
                NotifyPropertyChanged( "IncludeInCoreSubacute" );
            }
        }

        private bool _includeInCoreChronic;

        public bool IncludeInCoreChronic
        {
            get { return _includeInCoreChronic; }
            set
            {
                _includeInCoreChronic = value;
                NotifyPropertyChanged( "IncludeInCoreChronic" );
            }
        }

        private bool _includeInCoreEpisodic;

        public bool IncludeInCoreEpisodic
        {
            get { return _includeInCoreEpisodic; }
            set
            {
                _includeInCoreEpisodic = value;
                NotifyPropertyChanged( "IncludeInCoreEpisodic" );
            }
        }

        private bool _includeInCoreSocialEnv;

        public bool IncludeInCoreSocialEnv
        {
            get { return _includeInCoreSocialEnv; }
            set
            {
                _includeInCoreSocialEnv = value;
                NotifyPropertyChanged( "IncludeInCoreSocialEnv" );
            }
        }

        private bool _includeInCoreRoutineAdmin;

        public bool IncludeInCoreRoutineAdmin
        {
            get { return _includeInCoreRoutineAdmin; }
            set
            {
                _includeInCoreRoutineAdmin = value;
                NotifyPropertyChanged( "IncludeInCoreRoutineAdmin" );
            }
        }

        private bool _includeInCorePersonalHx;

        public bool IncludeInCorePersonalHx
        {
            get { return _includeInCorePersonalHx; }
            set
            {
                _includeInCorePersonalHx = value;
                NotifyPropertyChanged( "IncludeInCorePersonalHx" );
            }

        }

        private bool _includeInCoreInactive;

        public bool IncludeInCoreInactive
        {
            get { return _includeInCoreInactive; }
            set
            {
                _includeInCoreInactive = value;
                NotifyPropertyChanged( "IncludeInCoreInactive" );
            }
        }

        private bool _includeInCoreEyeRelated;

        public bool IncludeInCoreEyeRelated
        {
            get { return _includeInCoreEyeRelated; }
            set
            {
                _includeInCoreEyeRelated = value;
                NotifyPropertyChanged( "IncludeInCoreEyeRelated" );
            }
        }

        private bool _includeInCoreInpatient;

        public bool IncludeInCoreInpatient
        {
            get { return _includeInCoreInpatient; }
            set
            {
                _includeInCoreInpatient = value;
                NotifyPropertyChanged( "IncludeInCoreInpatient" );
            }
        }

        private bool _showEyeRelatedTab;

        /// <summary>
        /// The setter writes '1' or '0' to the repository on every assignment, including the
        /// initial load in InitMainViewModel.
        /// </summary>
        public bool ShowEyeRelatedTab
        {
            get { return _showEyeRelatedTab; }
            set
            {
                _showEyeRelatedTab = value;
                ProblemRepos.SetIncludeEyeRelated( value ? "1" : "0" );
                NotifyPropertyChanged( "ShowEyeRelatedTab" );
            }
        }
        #endregion // Core Tab

        /// <summary>
        /// A null list leaves the view model unchanged. Otherwise readiness and comprehension come
        /// from the first education record for the IEN, and duration is the sum over all of its
        /// records.
        /// </summary>
        private void AssignComprehensionDurationAndReadinessValues( ProblemViewModel pvm, List<EducationRecord> list )
        {
            if ( list == null )
                return;

            var readiness = list.Where( e => e.ProblemIEN == pvm.Problem.IEN ).Select( e => e.ReadinessToLearn ).FirstOrDefault();
            var comprehension = list.Where( e => e.ProblemIEN == pvm.Problem.IEN ).Select( e => e.ComprehensionLevel ).FirstOrDefault();
            var duration = list.GroupBy( e => e.ProblemIEN ).Where( g => g.Key == pvm.Problem.IEN ).Select( g => g.Sum( i => i.PortionOfDuration == 0 ? 0 : i.PortionOfDuration ) ).FirstOrDefault();

            pvm.ReadinessString = readiness ?? "";
            pvm.ComprehensionLevel = comprehension ?? "";
            pvm.EducationDuration = duration;
        }

        /// <summary>
        /// Rebuilds the record's Educations from the encounter's list by problem IEN; records for
        /// IENs 3, 5 and 3 give problem 3 two entries. It then drops treatments that belong to
        /// other visits. A null record does nothing, and a null list leaves Educations empty.
        /// </summary>
        private void LoadVisitRelatedData( List<EducationRecord> educationRecords, ProblemRecord rec )
        {
            if ( rec == null )
                return;

            rec.Educations.Clear();

            if ( educationRecords != null )
                foreach ( EducationRecord record in educationRecords )
                {
                    if ( record.ProblemIEN == rec.IEN )
                        rec.Educations.Add( record );
                }

            //Filter out Visit-dependent records that aren't visit-related, 
            //but remember which were POV prior to doing so
            //instructions associated with Ins and OBs are stored with Treatments, HFIs are visit dependent
            FilterOutNonPresentVisit_Treatments( rec );
        }

        /// <summary>
        /// Does nothing without an encounter IEN. Matching instructions are copied to a separate
        /// list first, because removing items while the Where query enumerates the same collection
        /// is not allowed for the standard .NET collections.
        /// </summary>
        private void FilterOutNonPresentVisit_VisitInstructions( ProblemRecord record )
        {
            if ( Encounter.IEN == 0 )
                return;

            var list = new List<VisitInstruction>();
            list.AddRange( record.VisitInstructions.Where( v => v.VisitIEN != Encounter.IEN ) );
            foreach ( var item in list )
            {
                record.VisitInstructions.Remove( item );
            }
        }

        /// <summary>
        /// Does nothing without an encounter IEN. Treatments from other visits are copied to a list
        /// first and then removed one by one, so the collection is never changed while the query
        /// enumerates it.
        /// </summary>
        private void FilterOutNonPresentVisit_Treatments( ProblemRecord record )
        {
            if ( Encounter.IEN == 0 )
                return;

            var list = new List<TreatmentRecord>();
            list.AddRange( record.Treatments.Where( t => t.VisitIEN != Encounter.IEN ) );
            foreach ( var item in list )
            {
                record.Treatments.Remove( item );
            }
        }
    }
}
