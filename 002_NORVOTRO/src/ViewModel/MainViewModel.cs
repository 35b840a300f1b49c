/*
 * Drives the problem-list panel by loading the current patient's problems through ProblemRepos,
 * wrapping each record in a ProblemViewModel and filing it into _allProblems and the per-status
 * tab collections through AddProblemViewModel. Records are loaded synchronously or through an
 * async RPC, either as full records or as stubs; _loadStubData fills stubs in later, when a tab is
 * shown or when GetProblemFirstOrDefault or GetProblemsWhere hands a problem out. Session, patient
 * and encounter callbacks reset the cached POVs, educations and selection, then reload;
 * RefreshManager batches server events, and ProcessRefreshNow applies them one POV or problem at a
 * time. Commands open modal dialogs whose close callbacks write through ProblemRepos and fire a
 * local CHARTREVIEW event; the on-screen lists change only when a reload or refresh path re-files
 * the problems. Many steps rebuild collections, so they capture the selection first and restore it
 * by IEN afterwards.
 */
using NORVOTRO.Interface.ViewModel;
using NORVOTRO.Model;
using NORVOTRO.Model.Repository;
using NORVOTRO.Performance;
using NORVOTRO.Services;
using NORVOTRO.Services.ProgressiveLoad;
using NORVOTRO.Util;
using CIA_CSS;
using CSS_Encounter;
using CSS_Patient;
using NORVOTRO.Util.Refresh;
using MSC.VC.Common.Extensions;
using MSC.VC.Common.Performance;
using CDACommon.Debug;
using MSC.VC.Common.Service.Logging;
using CDACommon.Service.Message;
using MSC.VC.Common.Threading;
using CDACommon.VueCentric;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;
using Application = System.Windows.Forms.Application;
using UserControl = System.Windows.Forms.UserControl;
using NORVOTRO.View;
using NORVOTRO.View.PickList;
using NORVOTRO.ViewModel.PickList;
using NORVOTRO.Base;

namespace NORVOTRO.ViewModel
{
    /// <summary>
    /// AutoDual makes COM generate a dual class interface that exposes the public members of this
    /// class to COM clients, alongside the ICSS event interfaces it implements for session
    /// callbacks.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class MainViewModel : NORVOTRO.Base.BaseViewModel, ICSS_SessionEvents, ICSS_PatientEvents, ICSS_EncounterEvents, INotifyBusy
    {
        #region Private fields

        private const bool IS_CHECKED = true;       // has to match XU PARAM TRUE/FALSE
        private const bool IS_NOT_CHECKED = false;  // has to match XU PARAM TRUE/FALSE
        /// <summary>
        /// Used by ProcessRefreshNow: when the refresh batch touches this many distinct POV IENs or
        /// more, all POVs are refetched at once instead of one at a time. For example, events on
        /// POVs 10, 10, 11 and 12 group into three IENs, which triggers the full reload.
        /// </summary>
        private const int POV_RELOAD_THRESHOLD = 3;
        private const int PROBLEM_RELOAD_THRESHOLD = 2;

        /// <summary>
        /// Maps a problem IEN to the sequence number it received from _addSeed when it was last
        /// added; the dictionary is static, so it is shared by every instance and is cleared only
        /// on encounter commit.
        /// </summary>
        private static readonly Dictionary<long, long> AddedDic = new Dictionary<long, long>();
        private static readonly Dictionary<long, long> POVUpdatedDic = new Dictionary<long, long>();
        private static readonly Dictionary<long, long> UpdatedDic = new Dictionary<long, long>();
        /// <summary>
        /// Seeds start at 1 and are incremented before each use, so the first stored sequence is 2;
        /// the counters are never reset, only their dictionaries are cleared.
        /// </summary>
        private static int _addSeed = 1;
        /// <summary>
        /// The trackers are static and are created only by the UserControl constructor; the patient
        /// and encounter Committed handlers call them without a null check, so they assume that
        /// constructor has run.
        /// </summary>
        private static EventTracker _eventTrackerPccAll;
        private static EventTracker _eventTrackerPov;
        private static EventTracker _eventTrackerRefresh;
        private static EventTracker _eventTrackerSign;
        private static EventTracker _eventTrackerUpdatePovs;
        private static int _povUpdateSeed = 1;
        private static int _updateSeed = 1;
        private bool _canAddRecord;
        /// <summary>
        /// Replaced as a whole by each _mapSemantics call, so it only ever holds the answer for the
        /// concept ids searched in the latest call.
        /// </summary>
        private Dictionary<string, string[]> _icdSemantics = new Dictionary<string, string[]>();
        /// <summary>
        /// The label doubles as state: CollapseExpandDataGridAll reads it to decide whether to
        /// expand or collapse, then flips it.
        /// </summary>
        private string _expandCollapse = "Expand All";
        /// <summary>
        /// True only while EstablishVisit runs; an encounter Committed callback that arrives while
        /// it is set refreshes visit data in place instead of reloading the whole list.
        /// </summary>
        private bool _encounterChangeIsInternal;
        /// <summary>
        /// Each HasProblems flag turns true when AddProblemViewModel files a problem into that tab
        /// and turns false only in ClearProblems, so removing the last problem of a status leaves
        /// the flag set until the next full load.
        /// </summary>
        private bool _hasProblemsChronic;
        private bool _hasProblemsEpisodic;
        private bool _hasProblemsEyeRelated;
        private bool _hasProblemsInactive;
        private bool _hasProblemsInpatient;
        private bool _hasProblemsPersonalHx;
        private bool _hasProblemsSocialEnv;
        private bool _hasProblemsSubacute;
        private bool _hasProblemsRoutineAdmin;
        /// <summary>
        /// Choose which statuses also appear on the core tab; SaveCoreSettings stores them as a
        /// string of letters and LoadCoreSettings reads them back.
        /// </summary>
        private bool _includeInCoreChronic;
        private bool _includeInCoreEpisodic;
        private bool _includeInCoreEyeRelated;
        private bool _includeInCoreInactive;
        private bool _includeInCoreInpatient;
        private bool _includeInCorePersonalHx;
        private bool _includeInCoreRoutineAdmin;
        private bool _includeInCoreSocialEnv;
        private bool _includeInCoreSubacute;
        private bool _isBusy;
        /// <summary>
        /// Column visibility defaults to shown; LoadColumnSettings overwrites all of these except
        /// Status and ProviderNarrative when a saved setting exists.
        /// </summary>
        private bool _isCommentsVisible = true;
        private bool _isFreqVisible = true;
        private bool _isICDVisible = true;
        private bool _isIPVisible = true;
        private bool _isOnsetDateVisible = true;
        private bool _isPHxVisible = true;
        private bool _isPIPVisible = true;
        private bool _isPOVVisible = true;
        private bool _isProviderNarrativeVisible = true;
        private bool _isStatusVisible = true;
        private bool _mainIsInEditMode;
        private bool _showEyeRelatedTab;
        /// <summary>
        /// Never null, because the property setter ignores null; several methods clear and fill
        /// this same list directly, which raises no change notification.
        /// </summary>
        private List<ProblemViewModel> _selectedProblemViewModels = new List<ProblemViewModel>();
        /// <summary>
        /// Null means not loaded for the current encounter; the ExistingPOVs getter fetches it on
        /// demand, and patient and encounter commits set it back to null.
        /// </summary>
        private IList<POVRecord> _existingPOVs;
        /// <summary>
        /// Recorded on patient commit; the encounter Committed handler skips its reload when the
        /// current patient differs from this value.
        /// </summary>
        private int _lastPatientIen;
        /// <summary>
        /// Zero means no async problem request is outstanding; the async handlers compare the
        /// handle they receive with this value to detect a callback from an older request.
        /// </summary>
        private int LoadProblemsCallbackHandle;
        /// <summary>
        /// Null forces VisitEducations to refetch on next read, as does
        /// ProblemRepos.EducationDataIsStale.
        /// </summary>
        private List<EducationRecord> _visitEducations;
        private ObservableCollection<EducationRecord> _edSubtopics;
        /// <summary>
        /// Recreated on init, on encounter commit and by EstablishVisit when no encounter handle
        /// exists; its Visit is assigned to newly built problem records.
        /// </summary>
        private VisitContext _visitContext;
        /// <summary>
        /// Raw records kept alongside the view models;
        /// LoadProblemViewModel_AndAddToProblemRecordsAndProblemViewModels appends to it and the
        /// pick-list dialog receives it.
        /// </summary>
        public ObservableCollection<ProblemRecord> ProblemRecords { get; private set; } = new ObservableCollection<ProblemRecord>();

        /// <summary>
        /// All problem view models
        /// </summary>
        private ObservableCollection<ProblemViewModel> _allProblems { get; set; } = new ObservableCollection<ProblemViewModel>();

        /// <summary>
        /// Every tab collection below holds a subset of _allProblems, and AddProblemViewModel
        /// decides membership from the problem's status, POV and inpatient flags.
        /// </summary>
        public ObservableCollection<ProblemViewModel> ProblemsChronic { get; set; } = new ObservableCollection<ProblemViewModel>();

        /// <summary>
        /// The core tab collects POVs, inpatient diagnoses and the statuses whose IncludeInCore
        /// flag is set.
        /// </summary>
        public ObservableCollection<ProblemViewModel> ProblemsCore { get; set; } = new ObservableCollection<ProblemViewModel>();

        public ObservableCollection<ProblemViewModel> ProblemsEpisodic { get; set; } = new ObservableCollection<ProblemViewModel>();

        public ObservableCollection<ProblemViewModel> ProblemsEyeRelated { get; set; } = new ObservableCollection<ProblemViewModel>();

        public ObservableCollection<ProblemViewModel> ProblemsInactive { get; set; } = new ObservableCollection<ProblemViewModel>();

        public ObservableCollection<ProblemViewModel> ProblemsInpatient { get; set; } = new ObservableCollection<ProblemViewModel>();

        public ObservableCollection<ProblemViewModel> ProblemsPersonalHx { get; set; } = new ObservableCollection<ProblemViewModel>();

        public ObservableCollection<ProblemViewModel> ProblemsRoutineAdmin { get; set; } = new ObservableCollection<ProblemViewModel>();

        public ObservableCollection<ProblemViewModel> ProblemsSocialEnv { get; set; } = new ObservableCollection<ProblemViewModel>();

        public ObservableCollection<ProblemViewModel> ProblemsSubacute { get; set; } = new ObservableCollection<ProblemViewModel>();
        private ProblemViewModel _selectedProblemViewModel;
        /// <summary>
        /// Kept so CanRefilter can refuse to open a second filter window while this one is active.
        /// </summary>
        private SelectionList _providerFilterWindow;
        private UserControl ParentControl;
        /// <summary>
        /// LoadProblems uses this to load synchronously when the panel is on screen and
        /// asynchronously when it is not, unless the options force one mode.
        /// </summary>
        private bool IsVisible => VisibilityHelper.IsControlVisibleToUser(ParentControl);

        private ProblemTab _selectedTab;
        /// <summary>
        /// Parsed once from the process arguments; LoadProblems reads its flags to choose sync or
        /// async and full or stub loading.
        /// </summary>
        private IPLOptions _options = IPLOptions.FromProcessArguments();

        /// <summary>
        /// Built from the patient handle at the moment of reading, so subscribing after a patient
        /// commit targets the new patient.
        /// </summary>
        private string EventPccAll => $"PCC.{Context.Patient.Handle}";

        private string EventPov => $"VISIT.{Context.Encounter.Handle}.POV";

        #endregion Private fields

        #region VM CONSTRUCTOR

        /// <summary>
        /// Constructor for the hosted panel: it registers this object with the session so the event
        /// interfaces receive callbacks, then creates the event trackers. Any exception is reported
        /// and swallowed, so a partly initialised object can still be returned.
        /// </summary>
        public MainViewModel(UserControl parent)
        {
            try
            {
                using (PerformanceTrack.Track("DEFAULT"))
                {
                    ParentControl = parent;
                    InitMainViewModel();

                    Context.Session.RegisterObject(this);
                    // Three trackers subscribe to fixed event names; the PCC and POV trackers
                    // start with no name and subscribe later, once a patient or encounter handle
                    // is known.
                    _eventTrackerRefresh = new EventTracker(this, "REFRESH");
                    _eventTrackerUpdatePovs = new EventTracker(this, "UPDATEPOVS");
                    _eventTrackerSign = new EventTracker(this, "SIGN");
                    _eventTrackerPccAll = new EventTracker(this, null);
                    _eventTrackerPov = new EventTracker(this, null);

                    // These are local functions passed as delegates, so each identifier is built
                    // from whatever patient or encounter handle is current when RefreshManager
                    // calls it, not from the handle at construction.
                    string prbIdentifier() => $"PCC.{Context.Patient.Handle}";
                    string pedIdentifier() => $"PCC.{Context.Patient.Handle}.PED";
                    string povIdentifier() => $"VISIT.{Context.Encounter.Handle}.POV";

                    // Register callee and events involved so that the requests will be 'deferred' until all have been received
                    RefreshManager.RegisterForRefreshDeferral("IHSBGOTRIAGESUMMARY.BGOTRIAGESUMMARY", prbIdentifier);
                    RefreshManager.RegisterForRefreshDeferral("IHSBGOPATIENTED.BGOPATED", pedIdentifier);
                    RefreshManager.RegisterForRefreshDeferral("IHSBGOVPOV.BGOVPOV", povIdentifier);
                }
            }
            catch (Exception ex)
            {
                MessageService.ErrorMessage(ex, "Error in MainViewModel(parent)");
            }
        }

        /// <summary>
        /// Constructor without a parent control: it runs the shared initialisation but does not
        /// register with the session or create event trackers, and it hands the new visit context
        /// back to the caller.
        /// </summary>
        public MainViewModel(out VisitContext visitContext)
        {
            try
            {
                InitMainViewModel();
            }
            catch (Exception ex)
            {
                MessageService.ErrorMessage(ex, "Error in MainViewModel(visitContext)");
            }
            // Assigned outside the try so the out parameter is set on every path, as C# requires;
            // it can be null if InitMainViewModel failed before creating the context.
            visitContext = _visitContext;
        }

        /// <summary>
        /// Shared setup, on the UI thread: the message service starts there, then a fresh visit
        /// context, finding headers, core-tab and column settings, the eye-related tab flag, and
        /// readiness and asthma lookups stored on ProblemRepos for other view models.
        /// </summary>
        private void InitMainViewModel()
        {
            MessageService.Initialize();
            try
            {
                using (PerformanceTrack.Track("DEFAULT")?.Comment("Initializing IPL"))
                {
                    LogService.DebugObject(_options);

                    _visitContext = new VisitContext();

                    List<string> findingHeaders = ProblemRepos.GetFindingHeaders();

                    if (findingHeaders.Count < 3)
                        MessageService.ErrorMessage("The 'BGO NORMAL/ABNORMAL' parameter does not contain all three required values (FindingNormal, FindingAbnormal, FindingUnspecified)");

                    // Each header's second "^" piece is split on ";": pieces 1 and 3 form the
                    // StringId and piece 2 is the hint. For example, "x^A;B;C" gives the header
                    // ("A", "C") and the hint "B".
                    FindingNormalHeader = new StringId(findingHeaders[0].Piece("^", 2).Piece(";", 1), findingHeaders[0].Piece("^", 2).Piece(";", 3));
                    FindingAbnormalHeader = new StringId(findingHeaders[1].Piece("^", 2).Piece(";", 1), findingHeaders[1].Piece("^", 2).Piece(";", 3));
                    FindingUnspecifiedHeader = new StringId(findingHeaders[2].Piece("^", 2).Piece(";", 1), findingHeaders[2].Piece("^", 2).Piece(";", 3));
                    FindingNormalHint = findingHeaders[0].Piece("^", 2).Piece(";", 2);
                    FindingAbnormalHint = findingHeaders[1].Piece("^", 2).Piece(";", 2);
                    FindingUnspecifiedHint = findingHeaders[2].Piece("^", 2).Piece(";", 2);

                    // get coretab settings
                    IncludeInCoreSubacute = true;
                    // Chronic and Subacute are the defaults; they survive only if no core settings
                    // come back, because LoadCoreSettings otherwise overwrites every flag.
                    IncludeInCoreChronic = true;
                    LoadCoreSettings();
                    LoadColumnSettings();
                    // The ShowEyeRelatedTab setter also writes the value to the server, so this
                    // writes back the value that was just read.
                    ShowEyeRelatedTab = ProblemRepos.GetIncludeEyeRelated();

                    ProblemRepos.ReadinessRecords = ProblemRepos.GetReadinessRecords();
                    ProblemRepos.AsthmaControls = ProblemRepos.GetAsthmaControls();
                }
            }
            catch (Exception ex)
            {
                MessageService.ErrorMessage(ex, "Error in InitMainViewModel");
            }
        }

        #endregion VM CONSTRUCTOR

        public StringId FindingUnspecifiedHeader { get; set; }
        public StringId FindingAbnormalHeader { get; set; }

        public StringId FindingNormalHeader { get; set; }
        public string FindingNormalHint { get; set; }
        public string FindingAbnormalHint { get; set; }
        public string FindingUnspecifiedHint { get; set; }

        public Dictionary<string, string[]> ICDSemantics
        {
            get
            {
                return _icdSemantics;
            }
            set
            {
                _icdSemantics = value;
            }
        }

        /// <summary>
        /// Fetches the encounter's POVs on first read after a reset; it returns null when there is
        /// no encounter object, and a fetch also re-files every loaded problem through ReloadPovs.
        /// </summary>
        public IList<POVRecord> ExistingPOVs
        {
            get
            {
                if (Context.Encounter != null && _existingPOVs == null)
                {
                    ReloadPovs();
                }
                return _existingPOVs;
            }
        }

        /// <summary>
        /// Refetches the encounter's POVs, then resets each problem's active POV and re-files it,
        /// so core-tab membership, which depends on IsPOV, follows the new POV list.
        /// </summary>
        private void ReloadPovs()
        {
            _existingPOVs = ProblemRepos.GetPOVs(Context.Encounter.Handle);
            // A snapshot is iterated because AddProblemViewModel writes back into _allProblems
            // through AddOrReplace.
            foreach (var pvm in _allProblems.ToList())
            {
                pvm.ResetActivePOV();
                AddProblemViewModel(pvm);
            }
        }

        private void ReloadPOV(long povIen)
        {
            var match = ExistingPOVs.FirstOrDefault(x => x.POVIEN == povIen);
            ExistingPOVs.Remove(match);
            var pov = ProblemRepos.GetPOV(Context.Encounter.Handle, povIen);
            ExistingPOVs.Add(pov);
            var problem = _allProblems.FirstOrDefault(x => x.Problem.IEN == match.ProblemIEN);
            if (problem != null)
            {
                problem.ResetActivePOV();
                AddProblemViewModel(problem);
            }
        }

        public List<ProblemViewModel> SelectedProblemViewModels
        {
            get
            {
                return _selectedProblemViewModels;
            }

            // A null value is ignored but the notifications still fire, so bindings re-read the
            // redisclose flags, which depend on the selection.
            set
            {
                if (value != null)
                {
                    _selectedProblemViewModels = value;
                }

                NotifyPropertyChanged("SelectedProblemViewModels");
                NotifyPropertyChanged("CanMarkRedisclosable");
                NotifyPropertyChanged("CanMarkNotRedisclosable");
            }
        }

        /// <summary>
        /// True only when a problem is selected and that problem reports instructions.
        /// </summary>
        public bool HasInstructions => SelectedProblemViewModel != null && SelectedProblemViewModel.HasInstructions;

        public bool IsStatusVisible
        {
            get => _isStatusVisible;
            set
            {
                _isStatusVisible = value;
                NotifyPropertyChanged("IsStatusVisible");
            }
        }

        public bool IsOnsetDateVisible
        {
            get => _isOnsetDateVisible;
            set
            {
                _isOnsetDateVisible = value;
                NotifyPropertyChanged("IsOnsetDateVisible");
            }
        }

        public bool IsProviderNarrativeVisible
        {
            get => _isProviderNarrativeVisible;
            set
            {
                _isProviderNarrativeVisible = value;
                NotifyPropertyChanged("IsProviderNarrativeVisible");
            }
        }

        public bool IsFreqVisible
        {
            get => _isFreqVisible;
            set
            {
                _isFreqVisible = value;
                NotifyPropertyChanged("IsFreqVisible");
            }
        }

        public bool IsCommentsVisible
        {
            get => _isCommentsVisible;
            set
            {
                _isCommentsVisible = value;
                NotifyPropertyChanged("IsCommentsVisible");
            }
        }

        public bool IsPHxVisible
        {
            get => _isPHxVisible;
            set
            {
                _isPHxVisible = value;
                NotifyPropertyChanged("IsPHxVisible");
            }
        }

        public bool IsPIPVisible
        {
            get => _isPIPVisible;
            set
            {
                _isPIPVisible = value;
                NotifyPropertyChanged("IsPIPVisible");
            }
        }

        public bool IsIPVisible
        {
            get => _isIPVisible;
            set
            {
                _isIPVisible = value;
                NotifyPropertyChanged("IsIPVisible");
            }
        }

        public bool IsPOVVisible
        {
            get => _isPOVVisible;
            set
            {
                _isPOVVisible = value;
                NotifyPropertyChanged("IsPOVVisible");
            }
        }

        public bool IsICDVisible
        {
            get => _isICDVisible;
            set
            {
                _isICDVisible = value;
                NotifyPropertyChanged("IsICDVisible");
            }
        }

        public string ExpandCollapse => _expandCollapse;

        public bool CanAddRecord
        {
            get => _canAddRecord;
            set
            {
                _canAddRecord = value;
                NotifyPropertyChanged("CanAddRecord");
            }
        }

        /// <summary>
        /// Mirrors SelectedProblemViewModel.Problem; the command predicates and dialog handlers
        /// read the record through this instead of through the view model.
        /// </summary>
        private ProblemRecord SelectedProblem { get; set; }

        /// <summary>
        /// Assigning null is ignored, so the previous selection stays; code that needs to clear the
        /// selection writes _selectedProblemViewModel and SelectedProblem directly.
        /// </summary>
        public ProblemViewModel SelectedProblemViewModel
        {
            get => _selectedProblemViewModel;
            set
            {
                if (value == null)
                    return;

                _selectedProblemViewModel = value;
                SelectedProblem = _selectedProblemViewModel?.Problem;
                NotifyPropertyChanged("SelectedProblemViewModel");
            }
        }

        /// <summary>
        /// Raises a notification only on a real change; AddCommand and EditCommand cannot execute
        /// while this is true.
        /// </summary>
        public bool MainIsInEditMode
        {
            get => _mainIsInEditMode;
            set
            {
                if (value == _mainIsInEditMode)
                    return;
                _mainIsInEditMode = value;
                NotifyPropertyChanged("MainIsInEditMode");
            }
        }

        /// <summary>
        /// Any treatment summary, care plan, goal note, visit instruction or OB note on the
        /// selected problem counts as a commitment, and CanDelete refuses deletion when one exists.
        /// TreatmentSummary is read without a null check, unlike the other lists.
        /// </summary>
        public bool HasCommitments
        {
            get
            {
                if (SelectedProblemViewModel != null)
                {
                    if (SelectedProblemViewModel.TreatmentSummary.Any())
                        return true;
                    if (SelectedProblemViewModel.CarePlans != null && SelectedProblemViewModel.CarePlans.Count > 0)
                        return true;
                    if (SelectedProblemViewModel.GoalNotes != null && SelectedProblemViewModel.GoalNotes.Count > 0)
                        return true;
                    if (SelectedProblemViewModel.VisitInstructions != null && SelectedProblemViewModel.VisitInstructions.Count > 0)
                        return true;
                    if (SelectedProblemViewModel.OBNotes != null && SelectedProblemViewModel.OBNotes.Count > 0)
                        return true;
                }
                return false;
            }

        }

        public bool UiEnabled => !IsBusy;

        /// <summary>
        /// Every assignment notifies both IsBusy and UiEnabled, so the UI disables while a load
        /// runs.
        /// </summary>
        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                _isBusy = value;
                NotifyPropertyChanged("IsBusy");
                NotifyPropertyChanged("UiEnabled");
            }
        }

        #region Signature Handling

        /// <summary>
        /// Editing needs the full record, so a stub found here is logged as unexpected and loaded
        /// synchronously before the dialog uses it.
        /// </summary>
        private void _ensureNotStub(ProblemViewModel pvm)
        {
            if (pvm.Problem.IsStub)
            {
                MessageService.DebugErrorMessage("Problem record is being edited but is still a stub value", null, "Unexpected Problem State");
                LogService.DebugObject(pvm.Problem);
                ProgressiveLoadService.LoadFullData(new[] { pvm });
            }
        }

        /// <summary>
        /// A real change starts _onSelectedTabChanged, which refreshes the selection from the new
        /// tab's grid and loads that tab's stub data.
        /// </summary>
        public ProblemTab SelectedTab
        {
            get => _selectedTab;
            set
            {
                if (_selectedTab == value)
                    return;

                _selectedTab = value;
                NotifyPropertyChanged("SelectedTab");
                _onSelectedTabChanged();
            }
        }

        #endregion

        /// <summary>
        /// Handles the newly shown tab: the Inactive tab is loaded from the server only while it is
        /// empty, a hidden tab sends the tab control back to index 0, and any other tab has its
        /// stubs filled in and its grid rebound.
        /// </summary>
        private void _loadProblemsForSelectedTab()
        {
            if (SelectedTab == null)
                return;

            // Cases are chosen by header text, so renaming the Inactive tab header changes which
            // branch runs.
            var selectedTabName = SelectedTab.Header.ToString();

            if (selectedTabName == "Inactive")
            {
                if (ProblemsInactive.Count == 0)
                {
                    using (new BusyMessage(this, "Loading IPL problem data for " + selectedTabName + "..."))
                    {
                        LoadInactiveProblems();
                    }
                }
            }
            else if (SelectedTab.Visibility != Visibility.Visible)
            {
                ((System.Windows.Controls.TabControl)SelectedTab.Parent).SelectedIndex = 0;
            }
            else
            {
                // Assumes each tab's content is a DataGrid bound to an
                // ObservableCollection<ProblemViewModel>; the casts throw otherwise.
                var dataGrid = (System.Windows.Controls.DataGrid)SelectedTab.Content;
                var problemCollection = (ObservableCollection<ProblemViewModel>)dataGrid.ItemsSource;

                if (problemCollection.Any(x => x.IsStub))
                {
                    using (new BusyMessage(this, "Loading IPL problem data for " + selectedTabName + "..."))
                    {
                        _loadStubData(problemCollection);
                        // The selection is captured before ItemsSource is cleared because clearing
                        // the source empties the grid's selection; rebinding redraws the rows with
                        // the loaded data and then restores the selection.
                        var current = SelectedProblemViewModel;
                        dataGrid.ItemsSource = null;
                        dataGrid.ItemsSource = problemCollection;
                        dataGrid.SelectedItem = current;
                    }
                }
            }
        }
        
        /// <summary>
        /// Returns at once when nothing is a stub; otherwise it loads full data for the whole set,
        /// then maps semantics, rebuilds education and queues signatures for every problem passed
        /// in, including ones that were already full.
        /// </summary>
        private void _loadStubData(IEnumerable<ProblemViewModel> problems)
        {
            if (!problems.Any(x => x.IsStub))
                return;
            // IsBusy is set and DoEvents pumps the message queue so the busy state is painted
            // before the blocking load starts.
            IsBusy = true;
            Application.DoEvents();
            ProgressiveLoadService.LoadFullData(problems);

            _mapSemantics(problems.ToArray());
            foreach (var p in problems)
            {
                RebuildProblemEducation(p);
                PrepareSignature(p.Problem);
            }

            IsBusy = false;
        }

        /// <summary>
        /// Task.Run only hops straight back onto the UI thread, which defers the work until the tab
        /// switch has finished and the grid selection reflects the new tab; exceptions are caught
        /// inside the UI delegate and reported.
        /// </summary>
        private void _onSelectedTabChanged()
        {
            Task.Run(() => {
                UiSyncContext.OnUI(() => {
                    try
                    {
                        // refresh selected problem(s)
                        _resetSelectionForSelectedTab();

                        _loadProblemsForSelectedTab();

                        // redraw grid
                        Application.DoEvents();
                    }
                    catch (Exception e)
                    {
                        MessageService.ErrorMessage("Error loading problem detail", e);
                    }
                });
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Each tab has its own grid with its own selection, so after a tab switch both selection
        /// properties are read from that grid; a null SelectedItem is ignored by the setter and
        /// leaves the previous view model selected.
        /// </summary>
        private void _resetSelectionForSelectedTab()
        {
            var tab = SelectedTab;
            if (tab == null)
                return;

            var grid = (System.Windows.Controls.DataGrid)tab.Content;
            var selectedItems = grid.SelectedItems.Cast<ProblemViewModel>().ToList();

            SelectedProblemViewModels = selectedItems;
            SelectedProblemViewModel = (ProblemViewModel)grid.SelectedItem;
        }

        #region Sign Visit Instructions/Plannning Instructions

        private void SignVisitInstruction(string eSigID)
        {
            // The eSig id is split on "|": piece 1 is the problem IEN and piece 2 is passed to the
            // repository, and a missing or non-numeric piece becomes 0. For example, "42|7" gives
            // prIEN 42 and locIEN 7.
            var prIEN = eSigID.Piece("|", 1).ToIntDef(0);
            var locIEN = eSigID.Piece("|", 2).ToIntDef(0);
            var result = ProblemRepos.SignInstruction(InstructionType.VisitIns, locIEN);
            // A result code of -1 means the signing call failed, so the problem's display is left
            // unchanged.
            if (result.Code == -1)
                return;
            var pvm = _allProblems.FirstOrDefault(pr => pr.Problem.IEN == prIEN);
            // After signing, only the matching problem repopulates its CVGs; a problem that is no
            // longer loaded is skipped.
            pvm?.RePopulateCVGs();
        }

        /// <summary>
        /// Same flow as SignVisitInstruction, but through the repository's OB-note signing call
        /// instead of SignInstruction.
        /// </summary>
        private void SignOBNote(string eSigID)
        {
            var prIEN = eSigID.Piece("|", 1).ToIntDef(0);
            var locIEN = eSigID.Piece("|", 2).ToIntDef(0);
            var result = ProblemRepos.SignOBNote(locIEN);
            if (result.Code == -1)
                return;
            var pvm = _allProblems.FirstOrDefault(pr => pr.Problem.IEN == prIEN);
            pvm?.RePopulateCVGs();
        }

        /// <summary>
        /// Same flow as SignVisitInstruction with the care-plan instruction type.
        /// </summary>
        private void SignCarePlan(string eSigID)
        {
            var prIEN = eSigID.Piece("|", 1).ToIntDef(0);
            var locIEN = eSigID.Piece("|", 2).ToIntDef(0);
            var result = ProblemRepos.SignInstruction(InstructionType.CarePlan, locIEN);
            if (result.Code == -1)
                return;
            var pvm = _allProblems.FirstOrDefault(pr => pr.Problem.IEN == prIEN);
            pvm?.RePopulateCVGs();
        }

        /// <summary>
        /// Same flow as SignVisitInstruction with the goal-note instruction type.
        /// </summary>
        private void SignGoalNote(string eSigID)
        {
            var prIEN = eSigID.Piece("|", 1).ToIntDef(0);
            var locIEN = eSigID.Piece("|", 2).ToIntDef(0);
            var result = ProblemRepos.SignInstruction(InstructionType.GoalNote, locIEN);
            if (result.Code == -1)
                return;
            var pvm = _allProblems.FirstOrDefault(pr => pr.Problem.IEN == prIEN);
            pvm?.RePopulateCVGs();
        }

        #endregion

        #region ICSS_SessionEvents interface implementation

        /// <summary>
        /// Event call back since this class registered itself to this event when Register Object.
        /// </summary>
        /// <param name="eventType"></param>
        /// <param name="eventStub"></param>
        void ICSS_SessionEvents.EventCallback(string eventType, string eventStub)
        {
            // The callback runs for every subscribed event; any exception is reported and
            // swallowed so the session's dispatch loop is not broken.
            try
            {
                // The event type is uppercased and split on ".": piece 1 picks the branch and
                // piece 2 is a number that defaults to 0. For example, "sign.12" gives "SIGN" and
                // 12.
                var etType = eventType.ToUpper();
                var etMain = etType.Piece(".", 1);
                var inumber = etType.Piece(".", 2).ToIntDef(0);
                // RefreshManager is told of every event before branching, so its deferral
                // bookkeeping counts events even when a branch below handles them directly.
                RefreshManager.NotifyOfEvent(etType, eventStub);

                if (etMain == "SIGN")
                {
                    // The stub is split on "^": piece 1 is the eSig id and piece 3 equal to 1
                    // means the item was signed; any other value means it was not.
                    var esigID = eventStub.Piece("^", 1);
                    var status = eventStub.Piece("^", 3).ToIntDef(0) == 1;
                    var userId = esigID.Piece("|", 2).ToIntDef(0);
                    // An eSig id whose second "|" piece is missing or zero ends handling here.
                    if (userId == 0)
                        return;
                    // An unsigned result only removes the entry from Signing; the problem list is
                    // not refreshed.
                    if (!status)
                    {
                        Signing.Remove(esigID, inumber);
                        return;
                    }
                    // The event number selects the signature group; a number in none of the groups
                    // is ignored.
                    if (Const.SigGroups.VisitInstruction.Contains(inumber))
                        SignVisitInstruction(esigID);
                    else if (Const.SigGroups.ObNote.Contains(inumber))
                        SignOBNote(esigID);
                    else if (Const.SigGroups.GoalNote.Contains(inumber))
                        SignGoalNote(esigID);
                    else if (Const.SigGroups.CarePlan.Contains(inumber))
                        SignCarePlan(esigID);
                }
                else if (etType == "UPDATEPOVS")
                {
                    // Execute is called directly, so the command's CanExecute predicate is not
                    // consulted.
                    UpdatePOVsCommand.Execute("from bgoVPOV");
                }
                else if (etType == "REFRESH" || etType == $"PCC.{Context.Patient.Handle}.PIP")
                {
                    // REFRESH and the current patient's PIP event both reload the whole list
                    // rather than single problems.
                    ReloadAllProblemData();
                }
                else
                {
                    // Any other event, including those registered for deferral in the constructor,
                    // waits until RefreshManager has every expected event and is then applied as
                    // one batch.
                    if (RefreshManager.AllExpectedEventsReceived)
                        ProcessRefreshNow();
                }
            }
            catch (Exception ex)
            {
                MessageService.ErrorMessage(ex, "Error in MainVM Session EventCallback.");
            }
        }

        /// <summary>
        /// Cancels an outstanding async load if one exists and clears IsBusy in every case, so
        /// callers also use it to reset the busy state.
        /// </summary>
        private void CancelAsyncProblemGet()
        {
            if (LoadProblemsCallbackHandle != 0)
            {
                ProblemRepos.CancelAsyncCall(LoadProblemsCallbackHandle);
                LoadProblemsCallbackHandle = 0;
            }
            IsBusy = false;
        }

        /// <summary>
        /// Applies a batch of deferred events: POVs are refreshed all at once or per IEN,
        /// educations are rebuilt if any education event came in, and then each touched problem is
        /// removed or reloaded.
        /// </summary>
        private void ProcessRefreshNow()
        {
            using (PerformanceTrack.Track("DEFAULT"))
            {
                var requests = RefreshManager.ProcessRefresh();

                // Grouping by IEN counts several events on the same POV once, both for the
                // threshold and for the per-POV loop.
                var povEvents = requests.Where(r => r.TargetType == ObjectType.POV).GroupBy(r => r.IEN);
                var backgroundReload = povEvents.Count() >= POV_RELOAD_THRESHOLD;
                var probEvents = requests.Where(r => r.TargetType == ObjectType.Problem).GroupBy(r => r.IEN);
                    
                // Dropping the cached educations before the POV work makes the later rebuild and
                // any re-filing read fresh education data.
                if (requests.Any(x => x.TargetType == ObjectType.Education))
                    _visitEducations = null;

                // If full reload is warranted, do it
                if (backgroundReload)
                {
                    ReloadPovs();
                }
                else
                {
                    // For each POV IEN, the cached record is removed and the owning problem is
                    // found from the old record. Unless every event for that IEN is a delete, the
                    // POV is refetched and re-added, and its problem, possibly a different one, is
                    // looked up instead.
                    foreach (var events in povEvents)
                    {
                        var povIen = events.First().IEN;
                        var pov = ExistingPOVs.FirstOrDefault(x => x.POVIEN == povIen);
                        ProblemViewModel problem = null;
                        // Mixed operations count as a change. For example, an add followed by a
                        // delete on one IEN still refetches, and a null answer from the server
                        // leaves the POV out of the cache.
                        var deleting = events.All(x => x.OperationType == Operation.Delete);

                        ExistingPOVs.Remove(pov);

                        if (pov != null)
                            problem = GetProblemFirstOrDefault(x => x.Problem.IEN == pov.ProblemIEN);

                        if (!deleting)
                        {
                            pov = ProblemRepos.GetPOV(Context.Encounter.Handle, povIen);
                            if (pov != null)
                            {
                                ExistingPOVs.Add(pov);
                                problem = GetProblemFirstOrDefault(x => x.Problem.IEN == pov.ProblemIEN);
                            }
                        }

                        // The problem is looked up through GetProblemFirstOrDefault, which loads
                        // stub data, and is then re-filed so its POV-driven core-tab membership
                        // updates.
                        if (problem != null)
                        {
                            problem.ResetActivePOV();
                            AddProblemViewModel(problem);
                        }
                    }
                }

                if (requests.Any(x => x.TargetType == ObjectType.Education))
                    RebuildProblemEducations();

                // Reload changed problems
                foreach (var events in probEvents)
                {
                    // A problem whose events are all deletes is removed from every collection; any
                    // other mix reloads it from the server and replaces its view model.
                    var problemIen = events.First().IEN;
                    var deleting = events.All(x => x.OperationType == Operation.Delete);

                    if (deleting)
                    {
                        var current = ProblemRecords.FirstOrDefault(x => x.IEN == problemIen);
                        if (current != null)
                            RemoveProblem(current);
                    }
                    else
                        LoadProblemAndViewModel(problemIen);
                }
            }
        }

        /// <summary>
        /// No RPC callbacks are expected through this interface, so one arriving here is reported
        /// as an error.
        /// </summary>
        void ICSS_SessionEvents.RPCCallback(int handle, string data)
        {
            MessageService.ErrorMessage($"Unhandled error in callback: {data} (Handle: {handle})", "RPCCallbackError");
        }

        void ICSS_SessionEvents.RPCCallbackError(int handle, int errorCode, string errorText)
        {
            MessageService.ErrorMessage($"Unhandled error in callback: {errorText} ({errorCode})", "RPCCallbackError");
        }

        #endregion ICSS_SessionEvents interface implementation

        #region ICSS_PatientEvents interface implementation
        void ICSS_PatientEvents.Canceled()
        {
        }

        /// <summary>
        /// Runs when a new patient is committed. It stops any async load, resets refresh tracking,
        /// clears the selection and the cached POVs and educations, and re-subscribes to SIGN, then
        /// loads the new patient's problems.
        /// </summary>
        void ICSS_PatientEvents.Committed()
        {
            try
            {
                CancelAsyncProblemGet();
                RefreshManager.Reset();

                SelectedProblemViewModels?.Clear();
                // The fields are written directly because the SelectedProblemViewModel setter
                // ignores null.
                _selectedProblemViewModel = null;
                SelectedProblem = null;
                _eventTrackerSign.Unsubscribe();
                _eventTrackerSign.Subscribe("SIGN");
                CanAddRecord = Context.Patient.Handle != 0;
                _visitEducations = null;
                _existingPOVs = null;
                _lastPatientIen = Context.Patient.Handle;

                // With no patient only the PCC subscription is dropped; the lists are left as they
                // are, since Pending already cleared them when leaving the previous patient.
                if (Context.Patient.Handle == 0)
                {
                    _eventTrackerPccAll.Unsubscribe();
                    return;
                }

                _eventTrackerPccAll.Subscribe(EventPccAll);

                CanAddRecord = true;
                // This assignment has no effect because the setter ignores null; the direct field
                // writes above are what clear the selection.
                SelectedProblemViewModel = null;
                ReloadAllProblemData();
            }
            catch (Exception ex)
            {
                MessageService.ErrorMessage(ex, "Error in ICSS_PatientEvents.Committed");
            }
        }

        /// <summary>
        /// Fills SnomedConceptInfo for problems that lack it, using one server call for all
        /// distinct non-empty concept ids; with no arguments it covers _allProblems. For example,
        /// three problems with ids A, A and "" send a single request for [A].
        /// </summary>
        private void _mapSemantics(params ProblemViewModel[] pvms)
        {
            var records = pvms.Length == 0
                ? _allProblems
                : pvms.AsEnumerable();

            // Only problems without SnomedConceptInfo are searched, and a problem whose id gets no
            // answer keeps null, so it is requested again on the next call.
            var toSearch = records.Where(x => x.SnomedConceptInfo == null);
            
            if (toSearch.Count() == 0)
                return;

            var sctIds = new List<string>();
            foreach (ProblemViewModel pvm in toSearch)
            {
                if (!string.IsNullOrEmpty(pvm.SNOMEDConceptID) && !sctIds.Contains(pvm.SNOMEDConceptID))
                    sctIds.Add(pvm.SNOMEDConceptID);
            }

            ICDSemantics = ProblemRepos.GetICDSemantics(sctIds.ToArray());

            // The deferred Where query runs again here; it still yields the same problems, because
            // SnomedConceptInfo is only set inside this loop.
            foreach (ProblemViewModel pvm in toSearch)
            {
                if (ICDSemantics.Keys.Contains(pvm.SNOMEDConceptID))
                {
                    pvm.SnomedConceptInfo = FormatSnomedSemantics(ICDSemantics[pvm.SNOMEDConceptID]);
                }
            }
        }

        /// <summary>
        /// This will be called to inform the viewmodel that the event bus is leaving this context
        /// </summary>
        /// <param name="silent">If True, then do not prompt to abandon</param>
        string ICSS_PatientEvents.Pending(bool silent)
        {
            // Runs as the context leaves the patient: it drops the outgoing patient's PIP, PRB and
            // SIGN subscriptions, empties every list and disables adding, and returns an empty
            // string in every case, including after an error.
            try
            {
                if (Context.Patient.Handle != 0)
                {
                    Context.Session.EventUnsubscribe(@"PCC." + Context.Patient.Handle.ToString() + @".PIP", this);
                    Context.Session.EventUnsubscribe(@"PCC." + Context.Patient.Handle.ToString() + @".PRB", this);
                    Context.Session.EventUnsubscribe("SIGN", this);
                }
                ClearProblems();
                CanAddRecord = false;
                CommandManager.InvalidateRequerySuggested();
            }
            catch (Exception ex)
            {
                MessageService.ErrorMessage(ex, "Error in ICSS_PatientEvents.Pending");
            }
            return "";
        }

        #endregion ICSS_PatientEvents interface implementation

        #region ICSS_EncounterEvents interface implementation
        void ICSS_EncounterEvents.Canceled()
        {
        }

        /// <summary>
        /// Runs when an encounter is committed; a zero handle returns at once and keeps the
        /// previous encounter's state. Otherwise every cache tied to the visit is reset before
        /// deciding between an in-place refresh and a full reload.
        /// </summary>
        void ICSS_EncounterEvents.Committed()
        {
            try
            {
                if (Context.Encounter.Handle == 0)
                    return;

                RefreshManager.Reset();

                _eventTrackerSign.Unsubscribe();
                _eventTrackerSign.Subscribe("SIGN");

                _visitContext = new VisitContext();
                // The sort-sequence dictionaries belong to the visit, so they are cleared on every
                // encounter change; the seed counters keep counting.
                AddedDic.Clear();
                UpdatedDic.Clear();
                POVUpdatedDic.Clear();
                _existingPOVs = null;

                _visitEducations = null;

                CancelAsyncProblemGet();

                // Past the zero-handle check this reduces to the encounter not being locked.
                CanAddRecord = Context.Encounter.Handle == 0 || (Context.Encounter.Handle != 0 && !Context.Encounter.Locked);
                CommandManager.InvalidateRequerySuggested();
                if (Context.Encounter.Handle == 0)
                    _eventTrackerPov.Unsubscribe();
                else _eventTrackerPov.Subscribe(EventPov);

                // When the patient has changed, loading is left to the patient Committed handler,
                // which records _lastPatientIen.
                if (_lastPatientIen != Context.Patient.Handle)
                    return;

                // An encounter created inside EstablishVisit keeps the loaded problems: educations
                // are marked stale, POVs are refetched, and each problem's visit data is
                // refiltered to the new encounter. An encounter chosen elsewhere triggers a full
                // reload.
                if (_encounterChangeIsInternal)
                {
                    // Force reload of encounter data
                    ProblemRepos.EducationDataIsStale = true;
                    ReloadPovs();
                    foreach (ProblemViewModel problem in _allProblems)
                    {
                        problem.ResetActivePOV();
                        LoadVisitRelatedData(problem.Problem);
                    }
                }
                else if (Context.Patient.Handle != 0)
                {
                    ReloadAllProblemData();
                }
            }
            catch (Exception ex)
            {
                MessageService.ErrorMessage(ex, "MainViewModel Encounter.Committed Error");
            }
        }

        /// <summary>
        /// Never objects to leaving the encounter; it returns an empty string every time.
        /// </summary>
        string ICSS_EncounterEvents.Pending(bool silent)
        {
            return "";
        }
        #endregion ICSS_EncounterEvents interface implementation

        public ICommand SaveColumnSettingsCommand => GetCommand("SaveColumnSettingsCommand", _ =>
        {
            SaveColumnSettings();
        }, _ => true);

        /// <summary>
        /// Restores every column to visible, then saves, so the user-level setting is overwritten
        /// with all columns shown.
        /// </summary>
        public ICommand RestoreColumnDefaultsCommand => GetCommand("RestoreColumnDefaultsCommand", _ =>
        {
            ResetColumnSettings();
            SaveColumnSettings();
        }, _ => true);

        /// <summary>
        /// Builds "OnsetDate,1;Comments,0;..." with a trailing semicolon; Status and
        /// ProviderNarrative are not part of the string, so they stay visible after a reload.
        /// </summary>
        private void SaveColumnSettings()
        {
            string val = "";
            val += "OnsetDate," + (IsOnsetDateVisible ? "1;" : "0;");
            val += "Comments," + (IsCommentsVisible ? "1;" : "0;");
            val += "Freq," + (IsFreqVisible ? "1;" : "0;");
            val += "PHx," + (IsPHxVisible ? "1;" : "0;");
            val += "PIP," + (IsPIPVisible ? "1;" : "0;");
            val += "IP," + (IsIPVisible ? "1;" : "0;");
            val += "POV," + (IsPOVVisible ? "1;" : "0;");
            val += "ICD," + (IsICDVisible ? "1;" : "0;");
            // Saved at the "USR" level, while LoadColumnSettings reads with "ALL".
            ProblemRepos.SetAppSettings("ColumnSettings", "USR", val);
        }

        /// <summary>
        /// An empty or blank setting keeps the defaults; otherwise each listed column takes its
        /// saved state.
        /// </summary>
        private void LoadColumnSettings()
        {
            var setting = ProblemRepos.GetAppSettings("ColumnSettings", "ALL");
            if (String.IsNullOrWhiteSpace(setting))
                return;
            
            // The trailing semicolon yields an empty last item, which GetColumnState never matches
            // by prefix.
            var items = setting.Split(';');

            IsOnsetDateVisible  = GetColumnState(items, "OnsetDate");
            IsCommentsVisible   = GetColumnState(items, "Comments");
            IsFreqVisible       = GetColumnState(items, "Freq");
            IsPHxVisible        = GetColumnState(items, "PHx");
            IsPIPVisible        = GetColumnState(items, "PIP");
            IsIPVisible         = GetColumnState(items, "IP");
            IsPOVVisible        = GetColumnState(items, "POV");
            IsICDVisible        = GetColumnState(items, "ICD");
        }

        /// <summary>
        /// Finds the first item that starts with the id and compares its second "," piece with "1".
        /// For example, "Freq,0" gives false and "Freq,1" gives true; any value other than "1"
        /// hides the column.
        /// </summary>
        private bool GetColumnState(string[] items, string id)
        {
            var str = items.FirstOrDefault(x => x.StartsWith(id));
            var val = str.Piece(",", 2);
            return val == "1";
        }

        /// <summary>
        /// The matched problem has its stub data loaded before it is returned, so callers always
        /// receive full data.
        /// </summary>
        public ProblemViewModel GetProblemFirstOrDefault(Func<ProblemViewModel, bool> predicate)
        {
            var pvm = _allProblems.FirstOrDefault(predicate);
            if (pvm != null)
                _loadStubData(new[]{pvm});

            return pvm;
        }

        /// <summary>
        /// Like GetProblemFirstOrDefault, but for every match at once, with all of their stubs
        /// filled in one load.
        /// </summary>
        public List<ProblemViewModel> GetProblemsWhere(Func<ProblemViewModel, bool> predicate)
        {
            var problems = _allProblems.Where(predicate).ToList();
            _loadStubData(problems);
            return problems;
        }

        /// <summary>
        /// Unlike LoadColumnSettings, this also shows the Status and ProviderNarrative columns.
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

        public ICommand ShowAllColumns => GetCommand("ShowAllColumns", _ =>
         {
             ResetColumnSettings();
         }, _ => true);

        /// <summary>
        /// Needs a patient and creates a visit first if none exists. A saved add queues signatures;
        /// a canceled add does nothing more; an add dialog that handed off leaves a selected view
        /// model with ChangeToEdit set, which is routed here to the POV dialog or the editor.
        /// </summary>
        public ICommand AddCommand => GetCommand("AddCommand", _ =>
        {
            if (Context.Patient.Handle == 0) return;
            if (Context.Encounter.Handle == 0)
            {
                if (!EstablishVisit()) return;
            }
            if (AddNewProblem(new ItemRecord()))
                PrepareSignature();
            else
            {
                // ChangeToEdit is cleared before dispatch so a later run of this command does not
                // route the same problem again.
                if (SelectedProblemViewModel != null && SelectedProblemViewModel.ChangeToEdit)
                {
                    SelectedProblemViewModel.ChangeToEdit = false;
                    if (SelectedProblemViewModel.IsPOV && SelectedProblemViewModel.PickListSaveAsProblem == false)
                        POVCommand.Execute(null);
                    else
                        EditProblem(SelectedProblemViewModel);
                    // PickListSaveAsProblem goes back to true so the next pick-list pass starts
                    // from the save-as-problem default.
                    SelectedProblemViewModel.PickListSaveAsProblem = true;
                }
            }
        }, _ => !MainIsInEditMode && CanAddRecord);

        /// <summary>
        /// Needs a patient; a missing encounter is created first, and the selection is then
        /// resolved again by IEN from _allProblems, which also loads that problem's stub data.
        /// </summary>
        public ICommand EditCommand => GetCommand("EditCommand", _ =>
        {
            if (Context.Patient.Handle == 0) return; // Handler pre-condition
            // Invoked regardless of encounter, so we need to check for a visit
            if (Context.Encounter.Handle == 0)
            {
                if (!EstablishVisit()) return;
                SelectedProblemViewModel = GetProblemFirstOrDefault(pv => pv.Problem.IEN == SelectedProblemViewModel.Problem.IEN);
            }

            var pvm = SelectedProblemViewModel;
            if (EditProblem(pvm))
            {
                PrepareSignature();
                // A problem that came from the pick list and is not to be saved as a problem goes
                // on to the POV dialog once its edit succeeds.
                if(pvm.ChangeToEdit)
                {
                    pvm.ChangeToEdit = false;
                    // Convert Pick List record to POV
                    if (pvm.IsPOV && pvm.PickListSaveAsProblem == false)
                    {
                        SelectedProblemViewModel = GetProblemFirstOrDefault(p => p.Problem.IEN == pvm.Problem.IEN);
                        POVCommand.Execute(null);
                        pvm.PickListSaveAsProblem = true;
                    }
                }
            }
        }, _ =>
        {
            // Editing needs exactly one selected problem with a usable ICD code, no other edit in
            // progress and adding enabled.
            return SelectedProblem != null && !MainIsInEditMode && CanAddRecord && SelectedProblem.ICD != "INVALID CODE" && SelectedProblemViewModels.Count == 1;
        });

        /// <summary>
        /// Opens the edit dialog for one problem and, when it closes, saves the problem, comments,
        /// educations and POV or inpatient flags, or reloads the record if the dialog was canceled.
        /// It returns true unless notifying chart review failed, including after a cancel.
        /// </summary>
        private bool EditProblem(ProblemViewModel pvm)
        {
            _ensureNotStub(pvm);
            pvm.Title = "Integrated Problem Maintenance - Edit Problem";
            pvm.Visit = _visitContext.Visit;
            pvm.Problem.Visit.IEN = Context.Encounter.Handle;
            pvm.IsInpatient = Context.Encounter.Inpatient;
            pvm.InEditMode = true;
            pvm.CreateChangeManager();
            pvm.GetInjuryForProblemViewModel();
            // The original status is kept so a canceled edit can put it back after the record is
            // reloaded.
            var origStatus = pvm.Problem.Status;
            // bring inactive problems into active status of default
            if (pvm.Problem.Status == ProblemStatus.Inactive)
            {
                // An inactive problem opens in its default status, or Episodic when it has none.
                // For example, an inactive problem with no default becomes Episodic and gets no
                // prompt below.
                pvm.Problem.Status = (ProblemStatus)(pvm.Problem.DefaultStatus ?? ProblemStatus.Episodic);
            }
            // When a default status exists and differs from the current one, the user chooses
            // between them; declining keeps the current status.
            if (pvm.Problem.DefaultStatus != null && pvm.Problem.Status != pvm.Problem.DefaultStatus)
            {
                if (ConfirmMessage("Problem Status", "The Default Status for " + pvm.ProviderNarrative + " is " + pvm.Problem.DefaultStatus.Name + ", the current Status is " + pvm.Problem.Status.Name, "Do you want to use the Default Status?", out _, false))
                    pvm.Problem.Status = (ProblemStatus)pvm.Problem.DefaultStatus;
            }
            var dlg = new ProblemView { Context = pvm };
            var success = true;
            // The callback runs while the modal dialog is closing, so success is set before
            // ShowDialog returns.
            pvm.CloseCallback = problem =>
            {
                dlg.Close();
                if (problem != null)
                {
                    OperationResult result;
                    // A record without an IEN is added and takes the returned code as its IEN; the
                    // steps after this run whether or not the save succeeded.
                    if (problem.IEN != 0)
                        result = ProblemRepos.UpdateProblem(problem);
                    else
                        result = ProblemRepos.AddProblem(problem);
                    if (result.StatusOk.HasValue && !result.StatusOk.Value)
                        ShowMessage(result.Message, "Error updating problem 1");
                    else
                    {
                        if (problem.IEN == 0)
                            problem.IEN = result.Code;
                        // The update sequence is used by the sort order, so the most recently
                        // updated problem gets the highest number.
                        AppendToUpdateDictionary(problem.IEN);
                    }

                    // Update comments
                    foreach (var c in pvm.CommentRecords)
                    {
                        // Only comments flagged Delete or Add are sent; others are left as they
                        // are.
                        if (c.DBFlag == RPCPrepareAction.Delete)
                        {
                            ProblemRepos.DeleteCommentRecord(c);
                        }
                        else if (c.DBFlag == RPCPrepareAction.Add)
                        {
                            ProblemRepos.AddCommentRecord(c);
                        }
                    }

                    // process any unchecked educations
                    ProblemRepos.DeleteUncheckedEducations(problem, VisitEducations);
                    // Outpatient edits manage POVs: a problem marked POV is set as POV, and one
                    // not marked has every existing POV for it deleted. Inpatient edits save
                    // educations and set or delete the inpatient diagnosis for the encounter.
                    if (pvm.IsOutpatient)
                    {
                        if (problem.IsPOV)    // is list item a POV?
                        {
                            // The selected episodicity is stored with the qualifiers so it is
                            // saved as part of the POV.
                            if (pvm.SelectedEpisodicity != null)   // Selected Qualifiers
                                pvm.Problem.Qualifiers.Add(pvm.SelectedEpisodicity); // combine episodicity and selectedqualifiers

                            var existingPOVs = ExistingPOVs.Where(pov => pov.ProblemIEN == problem.IEN).ToList();
                            // SetAsPOVSpecial is used only when every existing POV for the problem
                            // already has a positive IEN. For example, existing POVs 15 and 0 go
                            // through SetAsPOV.
                            if (existingPOVs.Count > 0 && existingPOVs.All(pv => pv.POVIEN > 0))
                                result = ProblemRepos.SetAsPOVSpecial(pvm, existingPOVs);
                            else
                                result = ProblemRepos.SetAsPOV(pvm, existingPOVs);

                            pvm.IsPOV = true;
                            if (result.StatusOk.HasValue && !result.StatusOk.Value)
                                ShowMessage(result.Message, "NORVOTRO Error setting POV");
                            else
                                problem.POVIEN = result.Code;

                            ProblemRepos.GetInjuryForProblem(ref problem, Context.Encounter.Handle, pvm);

                            ProblemRepos.AddVisitEducation(problem, problem.Educations.ToArray(), Context.Encounter.Handle,
                                pvm.ComprehensionLevel, problem.ReadinessToLearn, pvm.EducationDuration);
                        }
                        else
                        {
                            var existingPovs = ExistingPOVs.Where(pov => pov.ProblemIEN == problem.IEN);
                            foreach (var existingPov in existingPovs)
                            {
                                var delResult = ProblemRepos.DeletePOV(existingPov);
                                if (delResult.StatusOk.HasValue && !delResult.StatusOk.Value)
                                    ShowMessage(delResult.Message, "NORVOTRO Error deleting POV");
                            }
                            pvm.IsPOV = false;
                        }
                    }
                    else
                    {
                        ProblemRepos.AddVisitEducation(problem, problem.Educations.ToArray(), Context.Encounter.Handle,
                            pvm.ComprehensionLevel, problem.ReadinessToLearn, pvm.EducationDuration);

                        if (problem.IsInpatientDx)
                        {
                            ProblemRepos.SetUsedForInpatient(pvm.Problem.IEN, Context.Encounter.Handle);
                            pvm.IsInpatientDx = true;
                        }
                        else
                        {
                            ProblemRepos.DeleteUsedForInpatient(pvm.Problem.IEN, Context.Encounter.Handle);
                            pvm.IsInpatientDx = false;
                        }
                    }

                    // Care planning items the dialog marked for deletion are deleted now, after the
                    // POV save (deleting one reloads pvm.Problem): signed ones as entered in error,
                    // unsigned ones outright.
                    foreach (var vi in problem.VisitInstructions.Where(v => v.VIStatus == DeleteManager.DeleteStatus.Delete).ToList())
                        pvm.DeleteVisitInstruction(vi, vi.IsSigned, "E", "");
                    foreach (var ob in problem.OBNotes.Where(v => v.VIStatus == DeleteManager.DeleteStatus.Delete).ToList())
                        pvm.DeleteOBNote(ob, ob.IsSigned, "E", "");
                    foreach (var pi in problem.CarePlans.Concat(problem.GoalNotes).Where(p => p.IPStatus == DeleteManager.DeleteStatus.Delete).ToList())
                        if (pi.IsSigned) ProblemRepos.SetCarePlanEnteredInError(pi, "E", ""); else ProblemRepos.DeleteInstruction(pi.IType, pi.IEN);

                    // The CHARTREVIEW payload is "P^U^" followed by the visit string and the user
                    // handle.
                    Context.Session.EventFireLocal("CHARTREVIEW",
                        "P^U^" + Context.Encounter.VisitStr + "^" + Context.User.Handle.ToString(CultureInfo.InvariantCulture));
                }
                else
                {
                    // A canceled edit discards the dialog's changes by reloading the record from
                    // the server and restoring the status it had before the default-status step.
                    pvm.Problem = ReloadProblem(pvm.Problem.IEN);
                    pvm.Problem.Status = origStatus;
                    // Cached POVs for the problem return to their initial state so edits made in
                    // the dialog do not linger.
                    foreach(var pov in ExistingPOVs.Where(x => x.ProblemIEN == pvm.Problem.IEN))
                        pov.ReloadInitialState();

                    pvm.ResetActivePOV();
                }

                try
                {
                    MainIsInEditMode = false;
                    var problemModels = new ObservableCollection<ProblemViewModel> { pvm };
                    var rpcService = new RPCChangeManager(problemModels);
                    // A second CHARTREVIEW fires when the problem's instructions changed, which
                    // can follow the one sent after saving.
                    if (RPCChangeManager.ProblemInstructionHasChanged(pvm.Problem.IEN, pvm.ChangeManager, rpcService))
                        Context.Session.EventFireLocal("CHARTREVIEW",
                            "P^U^" + Context.Encounter.VisitStr + "^" + Context.User.Handle.ToString(CultureInfo.InvariantCulture));
                }
                catch (Exception ex)
                {
                    MessageService.ErrorMessage(ex, "Error in Notifying Chartreview");
                    success = false;
                }
            };

            // Edit mode is set before the modal dialog opens, which disables Add and Edit until
            // the callback clears it.
            MainIsInEditMode = true;
            dlg.ShowDialog();
            return success;
        }

        /// <summary>
        /// Queues every visit instruction, OB note, goal note and care plan of the problem for
        /// signing, each tagged with its signature type; with no argument the selected problem is
        /// used, and with no selection nothing happens.
        /// </summary>
        public void PrepareSignature(ProblemRecord problem = null)
        {
            if (problem == null)
            {
                problem = SelectedProblemViewModel?.Problem;
            }
            if (problem == null) return;
            foreach (var ins in problem.VisitInstructions)
                Signing.Enqueue(ins, (Int32)Const.SignatureType.VisitInstruction);
            foreach (var ins in problem.OBNotes)
                Signing.Enqueue(ins, (Int32)Const.SignatureType.OBNote);
            foreach (var ins in problem.GoalNotes)
                Signing.Enqueue(ins, (Int32)Const.SignatureType.GoalNote);
            foreach (var ins in problem.CarePlans)
                Signing.Enqueue(ins, (Int32)Const.SignatureType.CarePlan);
        }

        /// <summary>
        /// Called after every list load so each loaded problem's unsigned items are queued.
        /// </summary>
        public void PrepareAllSignature()
        {
            foreach (var pvm in _allProblems)
            {
                PrepareSignature(pvm.Problem);
            }
        }

        public void PrepareAllSignature(IEnumerable<ProblemRecord> problems)
        {
            foreach (var p in problems)
                PrepareSignature(p);
        }

        /// <summary>
        /// Before an update, each qualifier on the record takes the IEN of the loaded view model's
        /// qualifier with the same SNOMED concept id; unmatched qualifiers keep their own IEN.
        /// </summary>
        private void PopulateQualifierIENs(ProblemRecord pr)
        {
            var pvm = _allProblems.FirstOrDefault(p => p.Problem.IEN == pr.IEN);
            if (pvm != null)
            {
                foreach (var qr in pr.Qualifiers)
                {
                    var safeqr = qr;
                    var uiqr = pvm.Qualifiers.FirstOrDefault(q => q.SNOMEDConceptID == safeqr.SNOMEDConceptID);
                    if (uiqr != null)
                        safeqr.IEN = uiqr.IEN;
                }
            }
        }

        /// <summary>
        /// Confirms deletion in a dialog and deletes with the chosen type and reason; the local
        /// lists are not changed here, and RemoveProblem runs only from ProcessRefreshNow.
        /// </summary>
        public ICommand DeleteCommand => GetCommand("DeleteCommand", _ =>
        {
            var vm = new ProblemDeleteViewModel { Problem = SelectedProblem, Title = "Integrated Problem Maintenance - Delete Problem" };
            var dlg = new ProblemDeleteView { Context = vm };
            vm.CloseCallback = p =>
            {
                dlg.Close();
                if (p != null)
                {
                    var result = ProblemRepos.DeleteProblem(SelectedProblem, vm.DeleteType, vm.OtherReason);
                    // A message longer than five characters is treated as error text even when
                    // StatusOk is not false.
                    if ((result.StatusOk.HasValue && !result.StatusOk.Value) || result.Message.Length > 5)
                        ShowMessage(result.Message, "Error Deleting problem");
                    else
                        Context.Session.EventFireLocal("CHARTREVIEW",
                            "P^U^" + Context.Encounter.VisitStr + "^" + Context.User.Handle.ToString(CultureInfo.InvariantCulture));
                }
            };
            dlg.ShowDialog();
        }, _ => CanDelete);

        /// <summary>
        /// Deletion needs one selected problem, an encounter, no commitments, and a problem that
        /// has never been a POV and is not a stored POV or inpatient diagnosis.
        /// </summary>
        private bool CanDelete
        {
            get
            {
                if (SelectedProblem == null)
                    return false;
                if (Context.Encounter.Handle == 0)
                    return false;
                return SelectedProblemViewModels.Count == 1 && !HasCommitments && !SelectedProblem.IsDBPOV && !SelectedProblem.IsDBInpatientDx && !SelectedProblem.POVEver;
            }
        }

        /// <summary>
        /// Both redisclose flags need exactly one selected problem and read its NoRedisclose value,
        /// so at most one of them is true.
        /// </summary>
        public bool CanMarkNotRedisclosable => SelectedProblemViewModels != null && SelectedProblemViewModels.Count == 1 && !SelectedProblemViewModels[0].NoRedisclose;

        public bool CanMarkRedisclosable => SelectedProblemViewModels != null && SelectedProblemViewModels.Count == 1 && SelectedProblemViewModels[0].NoRedisclose;

        /// <summary>
        /// Loads inactive problems too, gathers every POV problem (swapping in an alternate when
        /// laterality is required but missing), fills their stubs and opens the POV dialog. A
        /// cancel rebuilds educations and resets each listed problem's active POV.
        /// </summary>
        public ICommand UpdatePOVsCommand => GetCommand("UpdatePOVsCommand", parameter =>
        {
            var encounterEstablished = EstablishVisit();
            if (!encounterEstablished)
                return;
            var povs = new List<ProblemViewModel>();
            try
            {
                LoadInactiveProblems();
                if (IsBusy)
                {
                    CancelAsyncProblemGet();
                    LoadProblems_Full();
                }
                foreach (ProblemViewModel pvm in _allProblems.Where(p => p.IsPOV).ToList())
                {
                    if(pvm.Problem.RequireLaterality && pvm.Problem.NeedsLaterality)
                    {
                        // dx requirement requirements unsatisfied, get alternate provider narrative:
                        var problem = pvm.POVEquivalentProblems(pvm.Problem);
                        // Returning here ends the whole command, so no dialog opens when no
                        // alternate problem is chosen.
                        if (problem == null) return;
                        var altConProv = _allProblems.FirstOrDefault(p => p.Problem.IEN == problem.IEN);
                        if (altConProv != null)
                            povs.Add(altConProv);
                    }
                    else
                         povs.Add(pvm);
                }

                // Without any POV problems the dialog is not opened.
                if (!povs.Any())
                    return;
            }
            catch (Exception ex)
            {
                MessageService.ErrorMessage(ex, "UpdatePOVsCommand");
            }
            _loadStubData(povs);
            var viewModel = new POVViewModel(this, _visitContext);

            var povsb = new ObservableCollection<ProblemViewModel>();
            foreach (ProblemViewModel pvm3 in povs)
            {
                var pvm = pvm3;
                pvm.IsInpatient = Context.Encounter.Inpatient;
                // Only problems with SNOMED data and a usable ICD code enter the dialog; each
                // excluded one is named in a message.
                if (pvm.HasSNOMED && pvm.Problem.ICD != "INVALID CODE")
                {
                    pvm.POVProviderText = pvm3.ProviderText;
                    povsb.Add(pvm);
                }
                else
                {
                    ShowMessage("Problem: " + pvm3.ProviderText + " will not be added to list because the ICD code is " + pvm.Problem.ICD, "Building List of POVs");
                }
            }
            viewModel.SelectedProblemViewModel = povsb.FirstOrDefault();
            viewModel.ProblemViewModels = povsb;

            var dlg = new POVView { Title = "POV", DataContext = viewModel };
            var cancel = true;
            viewModel.CloseCallback = saved =>
            {
                dlg.Close();
                cancel = !saved;
            };
            dlg.ShowDialog();

            if (cancel)
            {
                RebuildProblemEducations();
                foreach (var pvm in povsb)
                    pvm.ResetActivePOV();
            }
        }, parameter => _allProblems.Any(x => x.IsPOV));

        /// <summary>
        /// Opens the pick-list dialog with the current records; chosen items are processed only
        /// after a visit is established, and edit mode is cleared whether or not anything was
        /// chosen.
        /// </summary>
        public ICommand PickListCommand => GetCommand("PickListCommand", _ =>
        {
            var plvm = PickListViewModel.Get();
            plvm.Init("PickList Selection", false, ProblemRecords);
            var dlg = new PickListView { Context = plvm };

            plvm.CloseCallback = pickListItems =>
            {
                dlg.Close();
                if (pickListItems != null)
                {
                    if (!EstablishVisit())
                        return;
                    ProcessPickListItems(pickListItems);
                }
                MainIsInEditMode = false;
            };

            dlg.ShowDialog();
        }, _ => Context.Patient.Handle > 0);

        /// <summary>
        /// Turns pick-list items into problems one at a time, reusing an existing problem when the
        /// duplicate check finds one; a cancel or failure on any item ends the loop and skips the
        /// POV step at the end.
        /// </summary>
        private void ProcessPickListItems(List<ItemRecord> pickListItems)
        {
            if (pickListItems == null) return;
            var firstItem = pickListItems.FirstOrDefault();
            // Save-as-POV is read from the first item only and applies to every item in the batch.
            var savePOV = firstItem != null && firstItem.SetToPOV == true;

            // The selection list is rebuilt from scratch so the POV step at the end covers only
            // the items handled in this pass.
            SelectedProblemViewModels.Clear();

            foreach (ItemRecord pl in pickListItems)
            {
                var item = pl;
                //still in loop for pick list items
                var newpr = new ProblemRecord
                {
                    SNOMEDConceptID = item.SNOMEDConceptID,
                    Laterality = item.Laterality
                };
                newpr.SetLaterality(item.Laterality);
                var latList = ProblemRepos.CheckForDuplication(newpr, 0);
                // One duplicate match is used directly, and any other count asks the user. For
                // example, two laterality matches open the dialog, and a cancel there returns null
                // and stops processing.
                var selectedProblem = latList.Count == 1 ? latList.FirstOrDefault() : DisplayLatDialog(latList);

                if (selectedProblem == null)
                    return;

                var p1 = GetProblemFirstOrDefault(pi => pi.Problem.IEN == selectedProblem.IEN);
                // No loaded problem has the chosen IEN, so a new one is created, without a dialog
                // for save-as-POV or through the add dialog otherwise.
                if (p1 == null)
                {
                    // new problem, no prevous versions
                    if (savePOV)
                    {
                        // save record as problem and pov no edit
                        p1 = AddNewProblemNI(item);
                        if (p1 == null)
                            return;
                        p1.IsSelected = true;
                        p1.LocalIsPOV = true;
                        SelectedProblemViewModels.Add(p1);
                    }
                    else
                    {
                        // bring into editor
                        if (!AddNewProblem(item))
                            return;
                    }
                }
                else
                {
                    // Problem IEN already exist in list
                    if (!p1.EstablishedVisit())
                        return;
                    // An existing problem with no visit takes the current encounter before it is
                    // saved or edited.
                    if (p1.Problem.Visit.IEN == 0)
                        p1.Problem.Visit.IEN = Context.Encounter.Handle;

                    if (latList.Count == 1)
                    {
                        AutoClosingMessageBox.Show(
                        "Problem already exists, using existing Problem.",
                        "De-duplicate Problems",
                        5000);
                    }

                    // The item's laterality replaces the problem's unless the match was exact or
                    // its action is "Select/Edit".
                    if (!selectedProblem.ExactMatch && selectedProblem.Action != "Select/Edit")
                    {
                        p1.Problem.Laterality = item.Laterality;
                        p1.Problem.SetLaterality(item.Laterality);
                    }
                    if (savePOV)
                    {
                        // SAVE AS PICK LIST ITEM AS A POV
                        var result = ProblemRepos.UpdateProblem(p1.Problem);
                        if (result.StatusOk.HasValue && !result.StatusOk.Value)
                        {
                            ShowMessage(result.Message, "Error updating Problem Saved as POV from PickList");
                            return;
                        }
                        p1.IsSelected = true;
                        SelectedProblemViewModels.Add(p1);
                    }
                    else
                    {
                        // EDIT AS A PROBLEM
                        if (!EditProblem(p1))
                            return;
                    }
                }
            }

            // create POV
            if (savePOV && SelectedProblemViewModels.Count > 0)  // if POV save, automatically save as POV when save as problem clicked
            {
                // The POV dialog works on SelectedProblemViewModels, which now holds the problems
                // gathered above, and the selection is cleared afterwards.
                POVCommand.Execute("");
                SelectedProblemViewModels.Clear();
                SelectedProblemViewModel = null;
            }
        }

        /// <summary>
        /// Returns the laterality record chosen in the dialog, or null when it is closed without a
        /// choice.
        /// </summary>
        public LatDupRecord DisplayLatDialog(List<LatDupRecord> latlist)
        {
            LatDupRecord selectedLat = null;
            var vm = new DuplicateLatViewModel { Title = "Laterality Selection", LatList = latlist };
            var dlg = new DuplicateLatView { Context = vm };

            vm.CloseCallback = selected =>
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
        /// Maps the selected problem's ICD code to a SNOMED concept and, unless another problem
        /// already uses that concept, saves the three returned values and reloads the problem.
        /// </summary>
        public ICommand GetSCTCommand => GetCommand("GetSCTCommand", _ =>
        {
            try
            {
                // ICD to SNOMED Reverse mapping triggered by user clicking on GetSCT Button
                var rowstring = NORVOTRO.Services.SnomedService.ExecuteICD9toSNMD(SelectedProblem.ICD, "", "");

                // Fewer than three "^" pieces means the answer lacks the description id, concept
                // id and description, so nothing changes.
                if (rowstring.PieceCount("^") < 3)
                {
                    // try to find at least the SNOMEDConceptID & SNOMEDDesc
                    ShowMessage("APELON: ExecuteICD9toSNMD returned: " + rowstring + ", should return ( SNOMEDDescID ^ SNOMEDConceptID ^ SNOMEDDesc ).", "Not enough data from APELON : ExecuteICD9toSNMD");
                    return;
                }
                if (rowstring.Piece("^", 1) != "" && rowstring.Piece("^", 2) != "")
                {
                    // A concept already used by another problem shows a message and stops before
                    // anything is saved.
                    if (IsSNOMEDConceptIDDuplicate(rowstring.Piece("^", 2), SelectedProblem))
                        return;

                    SelectedProblem.SNOMEDDescID = rowstring.Piece("^", 1);
                    SelectedProblem.SNOMEDConceptID = rowstring.Piece("^", 2);
                    SelectedProblem.SNOMEDDesc = rowstring.Piece("^", 3);

                    var result = ProblemRepos.UpdateProblem(SelectedProblem);
                    if (result.StatusOk.HasValue && !result.StatusOk.Value)
                        ShowMessage(result.Message, "Error updating Problem 3");
                    else
                    {
                        Context.Session.EventFireLocal("CHARTREVIEW",
                            "P^U^" + Context.Encounter.VisitStr + "^" + Context.User.Handle.ToString(CultureInfo.InvariantCulture));
                        LoadProblemAndViewModel(SelectedProblem);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageService.ErrorMessage(ex, "Get SCT Command");
            }
        }, CanGetSCTCommand);

        public ICommand MarkNotRedisclosableCommand => GetCommand("MarkNotRedisclosableCommand", _ =>
        {
            var pvm = SelectedProblemViewModels[0];
            pvm.NoRedisclose = true;
            ProblemRepos.UpdateProblem(pvm.Problem);
            // The flags depend on a property of the selected view model, so this class raises
            // their notifications itself after the change.
            NotifyPropertyChanged("CanMarkNotRedisclosable");
            NotifyPropertyChanged("CanMarkRedisclosable");
        }, x => CanMarkNotRedisclosable);

        public ICommand MarkRedisclosableCommand => GetCommand("MarkRedisclosableCommand", _ =>
        {
            var pvm = SelectedProblemViewModels[0];
            pvm.NoRedisclose = false;
            ProblemRepos.UpdateProblem(pvm.Problem);
            NotifyPropertyChanged("CanMarkNotRedisclosable");
            NotifyPropertyChanged("CanMarkRedisclosable");
        }, x => CanMarkRedisclosable);

        public ICommand SaveCoreSettingsCommand => GetCommand("SaveCoreSettingsCommand", _ =>
        {
            SaveCoreSettings();
        }, _ => true);

        /// <summary>
        /// Each letter in the saved string turns one status on for the core tab and absent letters
        /// turn it off. For example, "CSE" enables Chronic, Subacute and Episodic; Inactive has no
        /// letter and is never read back.
        /// </summary>
        private void LoadCoreSettings()
        {
            var coretab = ProblemRepos.GetCoreTabSettings();
            if (coretab != null)
            {
                IncludeInCoreChronic = coretab.Contains("C");
                IncludeInCoreEpisodic = coretab.Contains("E");
                IncludeInCoreEyeRelated = coretab.Contains("Y");
                IncludeInCoreInpatient = coretab.Contains("I");
                IncludeInCorePersonalHx = coretab.Contains("P");
                IncludeInCoreRoutineAdmin = coretab.Contains("R");
                IncludeInCoreSocialEnv = coretab.Contains("O");
                IncludeInCoreSubacute = coretab.Contains("S");
            }
        }

        /// <summary>
        /// Writes the enabled statuses as letters in a fixed order, then reloads the whole list so
        /// every problem is re-filed under the new core rules.
        /// </summary>
        private void SaveCoreSettings()
        {
            //save coretab settings
            var coretab = "";
            coretab += IncludeInCoreChronic ? "C" : "";
            coretab += IncludeInCoreEpisodic ? "E" : "";
            coretab += IncludeInCoreEyeRelated ? "Y" : "";
            coretab += IncludeInCoreInpatient ? "I" : "";
            coretab += IncludeInCorePersonalHx ? "P" : "";
            coretab += IncludeInCoreRoutineAdmin ? "R" : "";
            coretab += IncludeInCoreSocialEnv ? "O" : "";
            coretab += IncludeInCoreSubacute ? "S" : "";
            ProblemRepos.SetCoreTabSettings(coretab);

            //reload list
            LoadProblems();
        }

        public ICommand RestoreCoreDefaultsCommand => GetCommand("RestoreCoreDefaultsCommand", _ =>
        {
            IncludeInCoreSubacute = true;
            IncludeInCoreChronic = true;
            IncludeInCoreEpisodic = false;
            IncludeInCoreSocialEnv = false;
            IncludeInCoreRoutineAdmin = false;
            IncludeInCorePersonalHx = false;
            IncludeInCoreInactive = false;
            IncludeInCoreEyeRelated = false;
            IncludeInCoreInpatient = false;
            // Hiding the eye-related tab is saved to the server at once by the property setter,
            // before the core settings are saved.
            ShowEyeRelatedTab = false;

            SaveCoreSettings();
        }, _ => true);

        /// <summary>
        /// A second filter window cannot be opened while one is active.
        /// </summary>
        public ICommand FilterTabCommand => GetCommand("FilterTabCommand",
                OpenFilterProviderTabsWindow, CanRefilter);

        public ICommand ShowProblemDetailWindowCommand => GetCommand("ShowProblemDetailWindowCommand",
            ShowProblemDetailWindow, _ => true);

        public ICommand CollapseExpandDataGridAllCommand => GetCommand("CollapseExpandDataGridAllCommand",
            CollapseExpandDataGridAll, _ => true);

        /////// Event handlers /////////////////////////////////////////		
        public ICommand POVCommand => GetCommand("POVCommand", param =>
        {
            // Marks each selected problem as a local POV, substitutes an alternate problem where
            // laterality is required but missing, drops duplicates created by that substitution,
            // and opens the POV dialog; a cancel refetches educations and resets the active POV of
            // each listed problem.
            if (!EstablishVisit())
                return;

            var providerViewModels = new List<ProblemViewModel>();
            var laterality = false;
            foreach (var ipvm in SelectedProblemViewModels)
            {
                ipvm.LocalIsPOV = true;

                // laterality changed, but POV still requires laterarality. Must ask user for neccessary Laterality
                if (ipvm.Problem.RequireLaterality && ipvm.Problem.NeedsLaterality)
                {
                    // dx requirement requirements unsatisfied, get alternate provider narrative:
                    var problem = ipvm.POVEquivalentProblems(ipvm.Problem);
                    // Cancelling the alternate choice for any problem ends the whole command
                    // before the dialog opens.
                    if (problem == null) return;  // user hit cancel or esc to abort setting this problem to POV
                    laterality = true;
                    var altConProv = _allProblems.FirstOrDefault(p => p.Problem.IEN == problem.IEN);
                    if (altConProv != null)
                    {
                        // The chosen record replaces the view model's record when it is a
                        // different object.
                        if (altConProv.Problem != problem)
                            altConProv.Problem = problem;
                        providerViewModels.Add(altConProv);
                    }
                }
                else
                {
                    providerViewModels.Add(ipvm); // add problem object to list of POVs
                }
            }

            // remove all but last added problem when contexts differ due to laterality - potential to duplicate pov
            if (laterality)
            {
                // An entry is removed while its IEN still appears more than once, so the last copy
                // survives. For example, [A(5), B(5)] removes A and keeps B.
                for (var i = 0; i < providerViewModels.Count; i++)
                {
                    var pvm = providerViewModels[i];
                    if (providerViewModels.Count(p => p.Problem.IEN == pvm.Problem.IEN) > 1)
                        providerViewModels.Remove(pvm);
                }
            }

            var viewModel = CreatePOVViewModel(providerViewModels);
            var dlg = new POVView { Title = "POV", DataContext = viewModel };
            var cancel = true;
            viewModel.CloseCallback = saved =>
            {
                dlg.Close();
                cancel = !saved;
            };
            dlg.ShowDialog();
            if (cancel)
            {
                _visitEducations = null;
                RebuildProblemEducations();

                foreach (var pvm in providerViewModels)
                    pvm.ResetActivePOV();
            }
        }, CanPOV);

        /// <summary>
        /// Pick list validation of visit. POV visits need existing Ien
        /// </summary>
        /// <returns></returns>
        private bool EstablishVisit()
        {
            // Prepares the encounter with new encounters allowed, confirmation forced and the
            // current date used, and returns false when that is declined. The internal-change flag
            // is set for the whole call and cleared in finally on every path.
            try
            {
                _encounterChangeIsInternal = true;

                if (!Context.Encounter.Prepare(TxOptionFlags.NewEncAllowed | TxOptionFlags.ForceEncConfirm |
                                               TxOptionFlags.UseCurrentDate))
                {
                    return false;
                }

                // POV events for the encounter are subscribed as soon as it is prepared.
                _eventTrackerPov?.Subscribe(EventPov);

                // don't create visit context with a valid encounter
                if (Context.Encounter.Handle != 0)
                    return true;

                _visitContext = new VisitContext();
                return true;
            }
            finally
            {
                _encounterChangeIsInternal = false;
            }
        }

        /// <summary> ContextChangeToChronicCommand 
        /// CorePanel Change Status group of commands
        /// </summary>
        public ICommand ContextChangeToInactiveCommand => GetCommand("ContextChangeToInactiveCommand", _ => 
        {
            // After the status change the inactive list is refetched so the newly inactive
            // problems can appear on that tab.
            ContextChangeStatus(ProblemStatus.Inactive);
            LoadInactiveProblems();
        }, _ => true);

        public ICommand ContextChangeToSubAcuteCommand => GetCommand("ContextChangeToSubAcuteCommand", _ =>
        {
            ContextChangeStatus(ProblemStatus.Subacute);
        }, _ => true);

        public ICommand ContextChangeToEpisodicCommand => GetCommand("ContextChangeToEpisodicCommand", _ =>
        {
            ContextChangeStatus(ProblemStatus.Episodic);
        }, _ => true);

        public ICommand ContextChangeToPersonalHistoryCommand => GetCommand("ContextChangeToPersonalHistoryCommand", _ =>
        {
            ContextChangeStatus(ProblemStatus.PersonalHx);
        }, _ => true);

        public ICommand ContextChangeToRoutineAdminCommand => GetCommand("ContextChangeToRoutineAdminCommand", _ =>
        {
            ContextChangeStatus(ProblemStatus.RoutineAdmin);
        }, _ => true);

        public ICommand ContextChangeToSocialEnvCommand => GetCommand("ContextChangeToSocialEnvCommand", _ =>
        {
            ContextChangeStatus(ProblemStatus.Social);
        }, _ => true);

        public ICommand ContextChangeToChronicCommand => GetCommand("ContextChangeToChronicCommand", _ =>
        {
            ContextChangeStatus(ProblemStatus.Chronic);
        }, _ => true);

        /// <summary>
        /// This command does nothing itself; its predicate enables the status menu only with an
        /// encounter and a selection in which every problem has SNOMED data.
        /// </summary>
        public ICommand ContextChangeStatusCommand => GetCommand("ContextChangeStatusCommand", _ => { }, _ =>
                                    (Context.Encounter != null) && (Context.Encounter.Handle > 0)
                                    && (SelectedProblemViewModels != null && SelectedProblemViewModels.Count > 0)
                                    && (SelectedProblemViewModels.Count(p => p.HasSNOMED) == SelectedProblemViewModels.Count));

        /// <summary>
        /// Saves the chosen onset date for the selected problem and reloads that problem even when
        /// the update failed, so the shown data reflects the server.
        /// </summary>
        public ICommand ChangeOnsetDateCommand => GetCommand("ChangeOnsetDateCommand", _ =>
        {
            var vm = new CalendarVM();
            var dlg = new CalendarDialog { Context = vm };
            vm.CloseCallback = onsetDate =>
            {
                dlg.Close();
                if (onsetDate != null)
                {
                    SelectedProblem.OnsetDate = onsetDate;
                    var result = ProblemRepos.UpdateProblem(SelectedProblem);
                    if (result.StatusOk.HasValue && !result.StatusOk.Value)
                        ShowMessage(result.Message, "Error editing problem");
                    LoadProblemAndViewModel(SelectedProblem);
                }
            };
            dlg.ShowDialog();
        }, _ => Context.Encounter != null && Context.Encounter.Provider != 0
                && SelectedProblemViewModels != null && SelectedProblemViewModels.Count == 1 && SelectedProblemViewModel != null);

        /// <summary>
        /// Adds a comment for the selected problem at the current site; the problem is not reloaded
        /// here.
        /// </summary>
        public ICommand AddNewCommentCommand => GetCommand("AddNewCommentCommand", _ =>
        {
            var comment = new CommentRecord { ProblemIEN = SelectedProblem.IEN, FacilityIEN = Context.Site.Handle };
            var vm = new CommentViewModel { Title = "Add New Comment", Comment = comment };
            var dlg = new CommentView { Context = vm };
            vm.CloseCallback = saved =>
            {
                dlg.Close();
                if (saved != null)
                {
                    ProblemRepos.AddCommentRecord(saved);
                }
            };
            dlg.ShowDialog();
        }, _ => Context.Encounter != null && Context.Encounter.Provider != 0
                && SelectedProblemViewModels != null && SelectedProblemViewModels.Count == 1 && SelectedProblemViewModel != null);

        /// <summary>
        /// Opens the performance view in a non-modal window owned by the process main window and
        /// centered on it.
        /// </summary>
        public ICommand LaunchProfilerCommand => GetCommand("LaunchProfilerCommand", _ =>
        {
            var view = new PerformanceView { DataContext = new PerformanceViewModel() };
            var window = new Window { Content = view, Height = 750, Width = 1250 };
            window.AttachToProcessMainWindow();
            window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            window.Show();
        }, _ => true);

        /// <summary>
        /// The SNOMED lookup needs an encounter and exactly one selected problem that has no SNOMED
        /// data.
        /// </summary>
        private bool CanGetSCTCommand(object param)
        {
            return Context.Encounter != null && SelectedProblemViewModel != null && SelectedProblemViewModels.Count == 1
                && !SelectedProblemViewModel.HasSNOMED && Context.Encounter.Handle > 0;
        }

        private bool CanRefilter(object param)
        {
            return _providerFilterWindow == null || !_providerFilterWindow.IsActive;
        }

        /// <summary>
        /// Sets the new status on every selected problem, gives each one a fresh update sequence,
        /// fills in a missing visit (IEN 0 or -1) from the visit context and saves it; a failure is
        /// shown and the loop goes on. One CHARTREVIEW event follows the loop.
        /// </summary>
        private void ContextChangeStatus(ProblemStatus status)
        {
            foreach (ProblemViewModel pvm in SelectedProblemViewModels)
            {
                AppendToUpdateDictionary(pvm.Problem.IEN);
                pvm.Problem.Status = status;
                if (pvm.Visit != null && (pvm.Visit.IEN == -1 || pvm.Visit.IEN == 0))
                    pvm.Visit = _visitContext.Visit;
                var result = ProblemRepos.UpdateProblem(pvm.Problem);
                if (result.StatusOk.HasValue && !result.StatusOk.Value)
                    ShowMessage(result.Message, "Error editing problem");
            }
            Context.Session.EventFireLocal("CHARTREVIEW",
                           "P^U^" + Context.Encounter.VisitStr + "^" + Context.User.Handle.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Builds the POV dialog's view model from the given problems: each one is made full,
        /// flagged for inpatient, has its instructions populated and is kept only with SNOMED data
        /// and a usable ICD code. The live view models are used, not copies.
        /// </summary>
        private POVViewModel CreatePOVViewModel(List<ProblemViewModel> pvmList)
        {
            var viewModel = new POVViewModel(this, _visitContext) { SelectedProblemViewModel = SelectedProblemViewModel };

            var povs = new ObservableCollection<ProblemViewModel>();
            foreach (ProblemViewModel pvmadd in pvmList)
            {
                var pvm = pvmadd;
                _ensureNotStub(pvm);
                var pvmNew = pvm;
                pvmNew.IsInpatient = Context.Encounter.Inpatient;
                pvmNew.PopulateInstructions();
                if (pvmNew.HasSNOMED && pvmNew.Problem.ICD != "INVALID CODE")
                {
                    pvmNew.POVProviderText = pvm.ProviderText;
                    povs.Add(pvmNew);
                }
                else
                {
                    ShowMessage("Problem: " + pvm.ProviderText + " will not be added to list because the ICD code is " + pvmNew.Problem.ICD, "Building List of POVs");
                }
            }
            viewModel.ProblemViewModels = povs;
            return viewModel;
        }

        /// <summary>
        /// Needs at least one selected problem with SNOMED data and a usable ICD code, a provider
        /// and an unlocked encounter. For example, two selected problems where only one qualifies
        /// still enable the command, while a single problem without SNOMED data does not.
        /// </summary>
        private bool CanPOV(object param)
        {
            if (SelectedProblemViewModels.Count == 0)
                return false;

            if (SelectedProblemViewModels.Count == 1 && !SelectedProblemViewModels[0].HasSNOMED)
                return false;
            var tstpvm = SelectedProblemViewModels.ToList();
            var some = tstpvm.Any(s => s.Problem.ICD != "INVALID CODE" && s.HasSNOMED);
            if (!some)
                return false;
            return Context.Encounter.Provider != 0 && !Context.Encounter.Locked;
        }

        private void OpenFilterProviderTabsWindow(object param)
        {
            _providerFilterWindow = new SelectionList();
            _providerFilterWindow.DataContext = SelectedProblemViewModel;
            _providerFilterWindow.ShowDialog();
        }

        /// <summary>
        /// Opens a new problem view without a context, as a non-modal window.
        /// </summary>
        private void ShowProblemDetailWindow(object param)
        {
            var pd = new ProblemView();
            pd.Show();
        }

        /// <summary>
        /// The direction is read before the label flips: "Expand All" expands every problem that
        /// has instructions, and the label becomes "Collapse All". Problems without instructions
        /// are always collapsed.
        /// </summary>
        private void CollapseExpandDataGridAll(object param)
        {
            var isExpanded = _expandCollapse == "Expand All";
            _expandCollapse = _expandCollapse == "Collapse All" ? "Expand All" : "Collapse All";
            NotifyPropertyChanged("ExpandCollapse");

            foreach (ProblemViewModel pvm in _allProblems)
            {
                pvm.IsExpanded = isExpanded && pvm.HasInstructions;
            }
        }

        public ObservableCollection<EducationRecord> EdSubtopics
        {
            get { return _edSubtopics ?? (_edSubtopics = ProblemRepos.GetEdSubtopics()); }
            set
            {
                _edSubtopics = value;
                NotifyPropertyChanged("EdSubtopics");
            }
        }

        /// <summary>
        /// Refetched when the repository marks education data stale or the cache is empty, and the
        /// stale flag is cleared after each fetch; without an encounter object the cached value,
        /// possibly null, is returned.
        /// </summary>
        public List<EducationRecord> VisitEducations
        {
            get
            {
                if (Context.Encounter != null && (ProblemRepos.EducationDataIsStale || _visitEducations == null))
                {
                    Debug.WriteLine($"Retrieving education records (InvalidateEducations: {ProblemRepos.EducationDataIsStale})");
                    _visitEducations = ProblemRepos.GetVisitEducations(Context.Encounter.Handle);
                    ProblemRepos.EducationDataIsStale = false;
                }
                return _visitEducations;
            }
        }

        public void RebuildProblemEducations()
        {
            foreach (var p in _allProblems)
                RebuildProblemEducation(p);
        }

        /// <summary>
        /// The order matters: visit data rebuilds the problem's education list first, then the
        /// readiness, comprehension and duration values are read, and the subtopics are reset last.
        /// </summary>
        public void RebuildProblemEducation(ProblemViewModel p)
        {
            LoadVisitRelatedData(p.Problem);
            AssignComprehensionDurationAndReadinessValues(p);
            p.ResetEdSubtopics();
        }

        /// <summary>
        /// Re-adding removes the old entry and stores a new, higher sequence, so the latest touch
        /// wins. For example, IEN 7 gets 2, IEN 9 gets 3, and IEN 7 again gets 4.
        /// </summary>
        private static void AppendToAddDictionary(long keyIEN)
        {
            if (AddedDic.ContainsKey(keyIEN))
                AddedDic.Remove(keyIEN);
            _addSeed++;
            AddedDic.Add(keyIEN, _addSeed);
        }

        public static void AppendToUpdateDictionary(long keyIEN)
        {
            if (UpdatedDic.ContainsKey(keyIEN))
                UpdatedDic.Remove(keyIEN);
            _updateSeed++;
            UpdatedDic.Add(keyIEN, _updateSeed);
        }

        public static void AppendToPOVUpdateDictionary(long keyIEN)
        {
            if (POVUpdatedDic.ContainsKey(keyIEN))
                POVUpdatedDic.Remove(keyIEN);
            _povUpdateSeed++;
            POVUpdatedDic.Add(keyIEN, _povUpdateSeed);
        }

        /// <summary>
        /// A filter predicate that keeps only ProblemUnitInfo items whose IsSelected is true;
        /// anything else is rejected.
        /// </summary>
        public bool FilterInfoUnit(object item)
        {
            var iu = item as ProblemUnitInfo;
            return (iu != null) && iu.IsSelected;
        }

        /// <summary>
        /// An empty concept id is never a duplicate; otherwise, if another problem with a different
        /// IEN has the id, a message names the first problem using it and true is returned.
        /// </summary>
        public bool IsSNOMEDConceptIDDuplicate(string newConceptID, ProblemRecord pr)
        {
            if (newConceptID == "") return false; //not testing primary search code of ""
            if (_allProblems.Where(p => p.Problem.IEN != pr.IEN).Any(p => p.SNOMEDConceptID == newConceptID))
            {
                var pvm = _allProblems.FirstOrDefault(p => p.SNOMEDConceptID == newConceptID);
                if (pvm == null)
                    return false;

                StringBuilder sb = new StringBuilder();
                sb.Append(@"Unable to use this SNOMED Concept. The following existing problem already has the same SNOMED Concept that you are trying to use." + "\r\n");
                sb.Append("\r\n");
                sb.Append(@" ID: ");
                sb.Append(pvm.Problem.IEN.ToString(CultureInfo.InvariantCulture));
                sb.Append(@" - ");
                sb.Append(pvm.ProviderNarrative);
                sb.Append(@"; ");
                sb.Append(@" SNOMED ConceptID: ");
                sb.Append(pvm.SNOMEDConceptID);
                sb.Append("\r\n");
                ShowMessage(sb.ToString(), "Duplicate SNOMED Concept Error");
                return true;
            }
            return false;
        }

        /// <summary>
        /// Stops any pending async load, resets refresh tracking and reloads the patient's whole
        /// list.
        /// </summary>
        public void ReloadAllProblemData()
        {
            CancelAsyncProblemGet();
            RefreshManager.Reset();
            CanAddRecord = Context.Patient.Handle != 0;
            LoadProblems();
        }

        /// <summary>
        /// Add Problem, no interaction with UI Problem Record
        /// </summary>
        /// <param name="pl">A Pick List Item Record</param>
        /// <returns></returns>
        public ProblemViewModel AddNewProblemNI(ItemRecord pl)
        {
            // Adds a pick-list item as a problem without opening the editor and returns its new
            // view model, or null when no visit can be established or the add fails.
            if (!EstablishVisit())
                return null;   // This pick list item not added
            using (PerformanceTrack.Track("DEFAULT"))
            {
                var problem = new ProblemRecord
                {
                    ICD = pl.MappedICD ?? string.Empty,
                    IEN = 0,
                    IsInpatient = Context.Encounter.Inpatient,
                    Laterality = pl.Laterality,
                    Location = Context.Site.Handle.ToString(CultureInfo.InvariantCulture),
                    ProblemID = ProblemRepos.GetProblemID(Context.Patient.Handle),
                    RequireAbNorm = ProblemRepos.GetShowAbNorm(pl.SNOMEDDescID, "N"),
                    RequireLaterality = pl.RequireLaterality,
                    SNOMEDConceptID = pl.SNOMEDConceptID,
                    SNOMEDDesc = pl.SNOMEDDesc,
                    SNOMEDDescID = pl.SNOMEDDescID,
                    Status = pl.Status != null ? ProblemStatus.FromCode(pl.Status) : ProblemStatus.Episodic,
                    Visit = _visitContext.Visit
                };
                problem.Visit.IEN = Context.Encounter.Handle;
                if (problem.ICD != null)
                    problem.IsAsthmaRelated = ProblemRepos.IsAsthmaCode(problem.ICD, problem.SNOMEDDescID);

                var result = ProblemRepos.AddProblem(problem);
                if (result.StatusOk.HasValue && !result.StatusOk.Value)
                {
                    ShowMessage(result.Message, "Error adding problem");
                    return null;
                }
                // The record is refetched by its new IEN, which also files a view model; the view
                // model built below then replaces it.
                problem = LoadProblemAndViewModel(result.Code);
                Context.Session.EventFireLocal("CHARTREVIEW",
                    "P^U^" + Context.Encounter.VisitStr + "^" + Context.User.Handle.ToString(CultureInfo.InvariantCulture));
                AppendToAddDictionary(problem.IEN);
                var pvm = new ProblemViewModel(this)
                {
                    Problem = problem,
                    LateralityInfo = pl.LateralityInfo,
                    InEditMode = false,
                    IsAsthmaRelated = problem.IsAsthmaRelated
                };
                AddProblemViewModel(pvm);
                _mapSemantics(pvm);
                return pvm;
            }
        }

        // Add Reg Item Record
        private bool AddNewProblem(ItemRecord pl)
        {
            // Shows the add dialog for a new problem and returns true when the add finished, and
            // false when it was canceled or handed off to the editor. Laterality here comes from
            // the item's LateralityInfo concept id.
            var npr = new ProblemRecord
            {
                ICD = pl.MappedICD ?? string.Empty,
                IEN = 0,
                IsInpatient = Context.Encounter.Inpatient,
                Laterality = pl.LateralityInfo.SNOMEDConceptID,
                ProblemID = ProblemRepos.GetProblemID(Context.Patient.Handle),
                Location = Context.Site.Handle.ToString(CultureInfo.InvariantCulture),
                RequireLaterality = pl.RequireLaterality,
                SNOMEDConceptID = pl.SNOMEDConceptID,
                SNOMEDDesc = pl.SNOMEDDesc,
                SNOMEDDescID = pl.SNOMEDDescID,
                Status = pl.Status != null ? ProblemStatus.FromCode(pl.Status) : ProblemStatus.Episodic,
                Visit = _visitContext.Visit
            };
            npr.Visit.IEN = Context.Encounter.Handle;
            var pvm = new ProblemViewModel(this)
            {
                Title = "Integrated Problem Maintenance - Add Problem",
                Problem = npr,
                LateralityInfo = pl.LateralityInfo,
                SNOMEDConceptID = pl.SNOMEDConceptID,
                SNOMEDDesc = pl.SNOMEDDesc,
                InEditMode = false
            };
            if (npr.ICD != null)
                npr.IsAsthmaRelated = ProblemRepos.IsAsthmaCode(npr.ICD, npr.SNOMEDDescID);

            pvm.CreateChangeManager();

            var dlg = new ProblemView { Context = pvm };

            var canceled = false;
            pvm.CloseCallback = problem =>
            {
                dlg.Close();
                if (problem != null && !pvm.ChangeToEdit)
                {
                    OperationResult result;
                    if (problem.IEN != 0)
                    {
                        // A record that already has an IEN is updated, after its qualifiers take
                        // the IENs the loaded view model knows.
                        PopulateQualifierIENs(problem);
                        result = ProblemRepos.UpdateProblem(problem);
                    }
                    else
                        result = ProblemRepos.AddProblem(problem);
                    if (result.StatusOk.HasValue && !result.StatusOk.Value)
                        ShowMessage(result.Message, "Error adding problem");
                    else
                    {
                        Context.Session.EventFireLocal("CHARTREVIEW",
                            "P^U^" + Context.Encounter.VisitStr + "^" + Context.User.Handle.ToString(CultureInfo.InvariantCulture));
                        problem.IEN = result.Code;
                        AppendToAddDictionary(problem.IEN);
                    }
                    // Quick check to now that there is one comment to add; the add will accept empty also
                    if (result.StatusOk != null && (result.StatusOk.Value && !string.IsNullOrEmpty(pvm.FirstComment) && !CommentSaved(pvm)))
                    {
                        // The first comment is added only after a successful save and only when
                        // the problem's saved comments do not already contain that text.
                        var cm = new CommentRecord{ ProblemIEN = problem.IEN, FacilityIEN = Context.Site.Handle, Narrative = pvm.FirstComment };
                        ProblemRepos.AddCommentRecord(cm);
                    }

                    // POV and inpatient diagnosis flags are applied after the problem exists, and
                    // educations are then saved for the encounter.
                    if (problem.IsPOV || problem.IsInpatient)
                    {
                        if (problem.IsPOV)
                        {
                            pvm.Problem = problem;
                            var existingPOVs = ExistingPOVs.Where(pov => pov.ProblemIEN == npr.IEN).ToList();
                            result = ProblemRepos.SetAsPOV(pvm, existingPOVs);

                            if (result.StatusOk.HasValue && !result.StatusOk.Value)
                                ShowMessage(result.Message, "Cannot set POV");
                        }

                        if (problem.IsInpatientDx)
                        {
                            result = ProblemRepos.SetUsedForInpatient(problem.IEN, Context.Encounter.Handle);
                            if (result.StatusOk.HasValue && !result.StatusOk.Value)
                                ShowMessage(result.Message, "Cannot set Inpatient POV");
                        }
                        ProblemRepos.AddVisitEducation(problem, problem.Educations.ToArray(), Context.Encounter.Handle,
                            pvm.ComprehensionLevel, problem.ReadinessToLearn, pvm.EducationDuration);
                    }
                }
                else if (problem == null)
                {
                    // Closing without a record drops the change manager; it counts as a cancel
                    // unless the dialog handed off to the editor.
                    pvm.ChangeManager = null;
                    if (!pvm.ChangeToEdit)
                        canceled = true;
                }
                MainIsInEditMode = false;
            };
            // The add dialog leaves edit mode off while it is open, unlike EditProblem.
            MainIsInEditMode = false;
            dlg.ShowDialog();
            // Possibility of reentrancy. The selected problem view model must reflect the saved state of the add
            // dialog view model. If the add dialog handed off to the edit dialog, then we want to set the selection
            // model before exiting.
            if (canceled)
                return false;
            // After a hand-off, a new view model wrapping the dialog's record becomes the
            // selection with ChangeToEdit set, and false tells AddCommand to route it.
            if (pvm.ChangeToEdit)
            {
                SelectedProblemViewModel = new ProblemViewModel(this)
                {
                    Problem = pvm.Problem
                };
                if (SelectedProblemViewModel != null)
                    SelectedProblemViewModel.ChangeToEdit = true;
                return false;
            }
            return true;
        }

        private bool CommentSaved(ProblemViewModel pvm)
        {
            return pvm.Problem.Comments.Any(co => co.Narrative == pvm.FirstComment);
        }

        /// <summary>
        /// Adds the sequence number to force register sort order for updated/added/pov status unchanged problem records
        /// </summary>
        private void PrepareSortOrder()
        {
            foreach (var pvm in _allProblems)
            {
                if (AddedDic.ContainsKey(pvm.Problem.IEN))
                    pvm.AddedSequence = AddedDic[pvm.Problem.IEN];
                if (UpdatedDic.ContainsKey(pvm.Problem.IEN))
                    pvm.UpdatedSequence = UpdatedDic[pvm.Problem.IEN];
                if (POVUpdatedDic.ContainsKey(pvm.Problem.IEN))
                    pvm.POVUpdatedSequence = POVUpdatedDic[pvm.Problem.IEN];
            }
        }

        /// <summary>
        /// Puts each semantic on its own line with a "* " prefix and a carriage return. For
        /// example, ["Disorder", "Finding"] becomes "* Disorder\r* Finding\r".
        /// </summary>
        private string FormatSnomedSemantics(string[] semantics)
        {
            var s = new StringBuilder();
            foreach (var item in semantics)
            {
                s.Append("* ");
                s.Append(item);
                s.Append("\r");
            }
            return s.ToString();
        }

        /// <summary>
        /// Fetches one full record, optionally with OB notes, files it as a view model, and only
        /// then loads its visit data and semantics.
        /// </summary>
        public ProblemViewModel LoadProblemVM(long ien, bool getOBNotes = false)
        {
            // No locking, but there's a good chance other threads are updating the current and current filtered lists
            var rec = ProblemRepos.GetProblemRecord(ien, getOBNotes);

            var newPVM = LoadProblemViewModel_AndAddToProblemRecordsAndProblemViewModels(rec);
            LoadVisitRelatedData(newPVM.Problem);
            _mapSemantics(newPVM);

            return newPVM;
        }

        public ProblemRecord LoadProblem(ProblemRecord problem)
        {
            return LoadProblemAndViewModel(problem.IEN);
        }

        /// <summary>
        /// Returns a freshly fetched record without putting it into the view model; semantics,
        /// education and signatures are handled for the view model found by IEN, so the problem
        /// must already be loaded.
        /// </summary>
        public ProblemRecord ReloadProblem(long probIen)
        {
            using (PerformanceTrack.Track("DEFAULT"))
            {
                var problem = ProblemRepos.GetProblemRecord(probIen, false);
                if (Context.Encounter != null)
                {
                    problem.IsInpatient = Context.Encounter.Inpatient;
                }
                LoadVisitRelatedData(problem);
                var pvm = _allProblems.FirstOrDefault(pr => pr.Problem.IEN == problem.IEN);
                _mapSemantics(pvm);
                RebuildProblemEducation(pvm);
                pvm.ResetActivePOV();
                PrepareSignature(problem);
                return problem;
            }
        }

        public ProblemRecord LoadProblemAndViewModel(long problemIen)
        {
            // The selected IEN is captured before the reload replaces the view model; -1 stands
            // for no selection and matches no problem.
            var prevSelectedPRIEN = SelectedProblemViewModel?.Problem?.IEN ?? -1;
            var problem = ProblemRepos.GetProblemRecord(problemIen, false);
            LoadVisitRelatedData(problem);
            var newPVM = LoadProblemViewModel_AndAddToProblemRecordsAndProblemViewModels(problem);

            _mapSemantics(newPVM);

            PrepareSignature(newPVM.Problem);
            // The reloaded problem becomes the selection again only if it was selected before and
            // is on the visible tab.
            if (prevSelectedPRIEN == problemIen && _isOnSelectedTab(newPVM))
                SelectedProblemViewModel = newPVM;
            
            return problem;
        }

        public ProblemRecord LoadProblemAndViewModel(ProblemRecord problem)
        {
            return LoadProblemAndViewModel(problem.IEN);
        }

        /// <summary>
        /// Removes the record from the master lists and the core tab, then from the tabs its
        /// current flags and status point to; it relies on those values matching the way the
        /// problem was filed, and an unknown status only shows a message.
        /// </summary>
        private void RemoveProblem(ProblemRecord problem)
        {
            ProblemRecords.RemoveByIEN(problem);
            _allProblems.RemoveByIEN(problem);
            ProblemsCore.RemoveByIEN(problem);

            if (problem.IsDBInpatientDx || problem.LastInpatientVisit != DateTime.MinValue)
            {
                ProblemsInpatient.RemoveByIEN(problem);
            }

            if (problem.IsEyeRelated)
            {
                if (ShowEyeRelatedTab)
                {
                    ProblemsEyeRelated.RemoveByIEN(problem);
                }
            }

            if (problem.Status == ProblemStatus.Subacute)
            {
                ProblemsSubacute.RemoveByIEN(problem);
            }
            else if (problem.Status == ProblemStatus.Chronic)
            {
                ProblemsChronic.RemoveByIEN(problem);
            }
            else if (problem.Status == ProblemStatus.Episodic)
            {
                ProblemsEpisodic.RemoveByIEN(problem);
            }
            else if (problem.Status == ProblemStatus.PersonalHx)
            {
                ProblemsPersonalHx.RemoveByIEN(problem);
            }
            else if (problem.Status == ProblemStatus.Inactive)
            {
                ProblemsInactive.RemoveByIEN(problem);
            }
            else if (problem.Status == ProblemStatus.RoutineAdmin)
            {
                ProblemsRoutineAdmin.RemoveByIEN(problem);
            }
            else if (problem.Status == ProblemStatus.Social)
            {
                ProblemsSocialEnv.RemoveByIEN(problem);
            }
            else
            {
                ShowMessage("Problem Missed " + problem.ProviderText, "Missed removing Problem from the DataGrid");
            }

        }

        /// <summary>
        /// Fetches inactive problems and rebuilds that tab, unless the fetched count equals the
        /// count shown. For example, four fetched and four shown leaves the tab unchanged even if
        /// the problems differ.
        /// </summary>
        public void LoadInactiveProblems()
        {
            if (Context.Patient.Handle == 0)
                return;

            using (PerformanceTrack.Track("DEFAULT"))
            {
                try
                {
                    // Busy is set and painted before the blocking fetch, and finally clears it on
                    // every path, including the early return.
                    IsBusy = true;
                    Application.DoEvents();

                    var inactives = ProblemRepos.GetInactiveProblemRecords(false, "I", "A", 999);

                    if (inactives.Count == ProblemsInactive.Count)
                        return;

                    ProblemsInactive.Clear();
                    var inactivePvms = new List<ProblemViewModel>();
                    foreach (var problem in inactives)
                    {
                        LoadVisitRelatedData(problem);
                        var pvm = LoadProblemViewModel_AndAddToProblemRecordsAndProblemViewModels(problem);
                        inactivePvms.Add(pvm);
                    }
                    _mapSemantics(inactivePvms.ToArray());
                }
                finally
                {
                    IsBusy = false;
                }
            }
        }

        public void LoadProblems()
        {
            try
            {
                using (PerformanceTrack.Track("DEFAULT"))
                {
                    // Loads the current patient's list in one of four ways: the options and panel
                    // visibility choose sync or async, and the encounter type chooses full records
                    // or stubs.
                    Context.SetStatus("IPL Loading Problems...");

                    CancelAsyncProblemGet();
                    // The lists are cleared before the patient check, so they are left empty when
                    // no patient is set.
                    ClearProblems();

                    if (Context.Patient.Handle == 0)
                        return;

                    var isInpatient = Context.Patient.IsInpatient;
                    // Inpatient and outpatient each have their own full-load option; when it is
                    // off, stubs are loaded.
                    var default_mode = isInpatient ? _options.LoadFullInpatient : _options.LoadFullOutpatient;

                    // AsyncAlways forces async; otherwise AsyncNever or a visible panel loads
                    // synchronously. For example, with neither flag set and the panel hidden, an
                    // outpatient with LoadFullOutpatient off goes to LoadProblemsAsync_Stubs.
                    if (!_options.AsyncAlways && (_options.AsyncNever || IsVisible))
                    {
                        if (default_mode)
                            LoadProblems_Full();
                        else
                            LoadProblems_Stubs();
                    }
                    else
                    {
                        if (default_mode)
                            LoadProblemsAsync_Full();
                        else
                            LoadProblemsAsync_Stubs();
                    }
                }
            }
            catch (Exception e)
            {
                MessageService.ErrorMessage(e, "Error loading patient problem list (IPL)");
                LogService.DebugObject(_allProblems, "_allProblems");
                ClearProblems();
            }
        }

        public void LoadProblems_Stubs()
        {
            // Personal history records are appended to the stub list so that tab is filled in the
            // same pass.
            var records = ProblemRepos.GetProblemStubs();
            records.AddRange(ProblemRepos.GetPersonalHistory());
            LoadProblems(records);
        }

        public void LoadProblems_Full()
        {
            // Requests active problems of the listed status codes, up to 999 records.
            var prdefs = ProblemRepos.GetProblemRecords(false, "C, A, E, O, S, P, R", "A", 999);
            LoadProblems(prdefs);
        }

        /// <summary>
        /// Any earlier request is cancelled first, and its handle is replaced, so only the latest
        /// request's callback matches.
        /// </summary>
        public void LoadProblemsAsync_Stubs()
        {
            CancelAsyncProblemGet();
            IsBusy = true;
            LoadProblemsCallbackHandle = ProblemRepos.GetProblemStubsAsync(LoadProblemStubsAsyncHandler, true, "C, A, E, O, S, P, R", "A", 999);
        }

        public void LoadProblemsAsync_Full()
        {
            CancelAsyncProblemGet();
            IsBusy = true;
            LoadProblemsCallbackHandle = ProblemRepos.GetProblemRecordsAsync(LoadProblemRecordsAsyncHandler, true, "C, A, E, O, S, P, R", "A", 999);
        }

        /// <summary>
        /// Parses the async answer into full records and loads them; a callback whose handle does
        /// not match the request is logged and answered with a synchronous full load, and finally
        /// clears the handle and busy state on every path.
        /// </summary>
        private void LoadProblemRecordsAsyncHandler(int handle, IList<string> problemDefinitions)
        {
            try
            {
                if (handle != LoadProblemsCallbackHandle)
                {
                    LogService.Info("Received problem list callback which does not match the request sent. Reloading problems synchronously.", "Unanticipated RPC Callback");
                    LogService.DebugObject(problemDefinitions);
                    LoadProblems_Full();
                    return;
                }

                var records = ProblemRecord.FromRecords(problemDefinitions);
                LoadProblems(records);
            }
            catch (Exception e)
            {
                MessageService.ErrorMessage(e, "Error loading problem records from async RPC");
                LogService.DebugObject(_allProblems, "_allProblems");
                ClearProblems();
            }
            finally
            {
                LoadProblemsCallbackHandle = 0;
                IsBusy = false;
            }
        }

        /// <summary>
        /// Same handling as the full-record handler, but parses stub data and appends personal
        /// history as the stub loader does.
        /// </summary>
        private void LoadProblemStubsAsyncHandler(int handle, IList<string> problemDefinitions)
        {
            try
            {
                if (handle != LoadProblemsCallbackHandle)
                {
                    LogService.Info("Received problem list callback which does not match the request sent. Reloading problems synchronously.", "Unanticipated RPC Callback");
                    LogService.DebugObject(problemDefinitions);
                    LoadProblems_Full();
                    return;
                }

                var records = ProblemRecord.FromStubData(problemDefinitions);
                records.AddRange(ProblemRepos.GetPersonalHistory());
                LoadProblems(records);
            }
            catch (Exception e)
            {
                MessageService.ErrorMessage(e, "Error loading problem stubs from async RPC");
                LogService.DebugObject(_allProblems, "_allProblems");
                ClearProblems();
            }
            finally
            {
                LoadProblemsCallbackHandle = 0;
                IsBusy = false;
            }
        }

        private void LoadProblems(IEnumerable<ProblemRecord> records)
        {
            try
            {
                // Rebuilds every list from the given records. The earlier selection is matched by
                // IEN as problems are filed, semantics are mapped for all of them, stubs are
                // filled for the whole list on an inpatient encounter or only for the visible tab
                // otherwise, and signatures are queued for all problems.
                RefreshManager.Reset();
                var selected = SelectedProblemViewModel;
                // Clearing first means ReloadPovs below only refetches the cached POVs and has no
                // problems to re-file.
                ClearProblems();
                // No locking, but there's a good chance other threads are updating the current and current filtered lists
                ReloadPovs();
                if (Context.Patient.Handle == 0)
                    return;

                foreach (var prec in records)
                {
                    // Stub records get their visit data later, when _loadStubData fills them.
                    if (!prec.IsStub)
                        LoadVisitRelatedData(prec);
                    var newPVM = LoadProblemViewModel_AndAddToProblemRecordsAndProblemViewModels(prec);

                    // If the problem being selected was selected previously, then set it accordingly
                    // This is quite a different mechanism to older coding, but the repercussions of that is uncertain
                    if (selected != null && newPVM != null && newPVM.Problem.IEN == selected.Problem.IEN)
                        SelectedProblemViewModel = newPVM;
                }

                // Map Semantic Descriptors (if SNOMED concept info resides in ICDSemantics Dictionary, otherwise
                // obtain the semantics from the server.
                _mapSemantics();
                
                // On an inpatient encounter every stub is filled and every problem re-filed, so
                // the membership that depends on full data is complete before the tabs show.
                if (Context.Encounter.Handle != 0 && Context.Encounter.Inpatient)
                {
                    _loadStubData(_allProblems);
                    foreach (var pvm in _allProblems.ToArray())
                        AddProblemViewModel(pvm);
                }
                else
                    _loadProblemsForSelectedTab();

                PrepareAllSignature();
            }
            catch (Exception ex)
            {
                MessageService.ErrorMessage(ex, "Error in IPL: MainViewModel.LoadProblems");
            }
        }

        /// <summary>
        /// Stamps the encounter's inpatient flag on the record, wraps it, sets education values and
        /// the active POV, appends the record to ProblemRecords and files the view model in every
        /// matching tab.
        /// </summary>
        private ProblemViewModel LoadProblemViewModel_AndAddToProblemRecordsAndProblemViewModels(ProblemRecord rec)
        {
            if (Context.Encounter != null)
                rec.IsInpatient = Context.Encounter.Inpatient;

            var newPVM = new ProblemViewModel(this)
            {
                Problem = rec
            };
            AssignComprehensionDurationAndReadinessValues(newPVM);
            newPVM.ResetActivePOV();
            ProblemRecords.Add(rec);
            AddProblemViewModel(newPVM);
            return newPVM;
        }

        /// <summary>
        /// Files one problem into the master list and each tab, adding it where it belongs and
        /// removing it where it no longer does, so re-filing after a change moves it. For example,
        /// a problem changed from Chronic to Episodic leaves the Chronic tab and enters the
        /// Episodic tab.
        /// </summary>
        private void AddProblemViewModel(ProblemViewModel pvm)
        {
            var reloadSelected = SelectedProblemViewModel?.Problem?.IEN == pvm.Problem.IEN;
            try
            {
                _allProblems.AddOrReplace(pvm);

                // Eye-related problems go only to the eye tab, when shown, and to the core tab
                // when they are a POV or eye problems are included; the early return skips every
                // status tab, and finally still runs.
                if(pvm.Problem.IsEyeRelated)
                {
                    if (ShowEyeRelatedTab)
                    {
                        ProblemsEyeRelated.AddOrReplace(pvm);
                        HasProblemsEyeRelated = true;
                    }
                    else
                        ProblemsEyeRelated.RemoveByIEN(pvm);

                    if (pvm.IsPOV || IncludeInCoreEyeRelated)
                    {
                        ProblemsCore.AddOrReplace(pvm);
                    }
                    else
                        ProblemsCore.RemoveByIEN(pvm);
                    // No other lists get Eye Related problems
                    return;
                }
                // POVs and stored inpatient diagnoses are always on the core tab; other problems
                // are there only when their status is included, and Personal Hx also needs
                // IsPersonalHistory.
                if (pvm.IsPOV || pvm.Problem.IsDBInpatientDx)
                {
                    ProblemsCore.AddOrReplace(pvm);
                }

                else if (IncludeInCoreChronic && pvm.Problem.Status == ProblemStatus.Chronic ||
                    IncludeInCoreSubacute && pvm.Problem.Status == ProblemStatus.Subacute ||
                    IncludeInCoreEpisodic && pvm.Problem.Status == ProblemStatus.Episodic ||
                    IncludeInCorePersonalHx && pvm.Problem.Status == ProblemStatus.PersonalHx && pvm.IsPersonalHistory ||
                    IncludeInCoreRoutineAdmin && pvm.Problem.Status == ProblemStatus.RoutineAdmin ||
                    IncludeInCoreSocialEnv && pvm.Problem.Status == ProblemStatus.Social)
                {
                    ProblemsCore.AddOrReplace(pvm);
                }
                else
                    ProblemsCore.RemoveByIEN(pvm);

                // The inpatient tab takes stored inpatient diagnoses and any problem with a
                // recorded inpatient visit.
                if (pvm.Problem.IsDBInpatientDx || pvm.Problem.LastInpatientVisit != DateTime.MinValue)
                {
                    ProblemsInpatient.AddOrReplace(pvm);
                    HasProblemsInpatient = true;
                }
                else
                    ProblemsInpatient.RemoveByIEN(pvm);

                // Each status tab holds only problems of its own status, so exactly one of these
                // blocks adds the problem and the rest remove it.
                if (pvm.Problem.Status == ProblemStatus.Subacute)
                {
                    ProblemsSubacute.AddOrReplace(pvm);
                    HasProblemsSubacute = true;
                }
                else
                    ProblemsSubacute.RemoveByIEN(pvm);

                if (pvm.Problem.Status == ProblemStatus.Chronic)
                {
                    ProblemsChronic.AddOrReplace(pvm);
                    HasProblemsChronic = true;
                }
                else
                    ProblemsChronic.RemoveByIEN(pvm);

                if (pvm.Problem.Status == ProblemStatus.Episodic)
                {
                    ProblemsEpisodic.AddOrReplace(pvm);
                    HasProblemsEpisodic = true;
                }
                else
                    ProblemsEpisodic.RemoveByIEN(pvm);

                if (pvm.Problem.Status == ProblemStatus.PersonalHx && pvm.IsPersonalHistory)
                {
                    ProblemsPersonalHx.AddOrReplace(pvm);
                    HasProblemsPersonalHx = true;
                }
                else
                    ProblemsPersonalHx.RemoveByIEN(pvm);

                if (pvm.Problem.Status == ProblemStatus.Inactive)
                {
                    ProblemsInactive.AddOrReplace(pvm);
                    HasProblemsInactive = true;
                }
                else
                    ProblemsInactive.RemoveByIEN(pvm);

                if (pvm.Problem.Status == ProblemStatus.RoutineAdmin)
                {
                    ProblemsRoutineAdmin.AddOrReplace(pvm);
                    HasProblemsRoutineAdmin = true;
                }
                else
                    ProblemsRoutineAdmin.RemoveByIEN(pvm);

                if (pvm.Problem.Status == ProblemStatus.Social)
                {
                    ProblemsSocialEnv.AddOrReplace(pvm);
                    HasProblemsSocialEnv = true;
                }
                else
                    ProblemsSocialEnv.RemoveByIEN(pvm);
            }
            catch (Exception ex)
            {
                MessageService.ErrorMessage(ex, "Error in AddProblemViewModel");
            }
            finally
            {
                // No locking
                if (reloadSelected && _isOnSelectedTab(pvm))
                {
                    // When the re-filed problem was selected and is on the visible tab, it becomes
                    // the only selected problem, which drops any other rows selected before.
                    SelectedProblemViewModel = pvm;
                    //remove any lingering
                    var tmpList = new List<ProblemViewModel>();
                    tmpList.Add(pvm);
                    SelectedProblemViewModels = tmpList;
                }
            }
        }

        /// <summary>
        /// Tests membership in the current tab's problem collection; SelectedTab must not be null
        /// here.
        /// </summary>
        private bool _isOnSelectedTab(ProblemViewModel pvm)
        {
            return SelectedTab.ProblemCollection.Contains(pvm);
        }

        /// <summary>
        /// Empties every collection, clears every HasProblems flag and edit mode, and resets the
        /// expand label; the selected view model itself survives because its setter ignores null.
        /// </summary>
        private void ClearProblems()
        {
            ProblemRecords.Clear();
            _allProblems.Clear();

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
            SelectedProblemViewModel = null;
            MainIsInEditMode = false;
            _expandCollapse = "Expand All";
            NotifyPropertyChanged("ExpandCollapse");
        }

        #region CorePanel TabData
        public bool HasProblemsChronic
        {
            get { return _hasProblemsChronic; }
            set
            {
                _hasProblemsChronic = value;
                NotifyPropertyChanged("HasProblemsChronic");
            }
        }

        public bool HasProblemsEpisodic
        {
            get { return _hasProblemsEpisodic; }
            set
            {
                _hasProblemsEpisodic = value;
                NotifyPropertyChanged("HasProblemsEpisodic");
            }
        }

        public bool HasProblemsEyeRelated
        {
            get { return _hasProblemsEyeRelated; }
            set
            {
                _hasProblemsEyeRelated = value;
                NotifyPropertyChanged("HasProblemsEyeRelated");
            }
        }

        public bool HasProblemsInactive
        {
            get { return _hasProblemsInactive; }
            set
            {
                _hasProblemsInactive = value;
                NotifyPropertyChanged("HasProblemsInactive");
            }
        }

        public bool HasProblemsInpatient
        {
            get { return _hasProblemsInpatient; }
            set
            {
                _hasProblemsInpatient = value;
                NotifyPropertyChanged("HasProblemsInpatient");
            }
        }

        public bool HasProblemsPersonalHx
        {
            get { return _hasProblemsPersonalHx; }
            set
            {
                _hasProblemsPersonalHx = value;
                NotifyPropertyChanged("HasProblemsPersonalHx");
            }
        }

        public bool HasProblemsRoutineAdmin
        {
            get { return _hasProblemsRoutineAdmin; }
            set
            {
                _hasProblemsRoutineAdmin = value;
                NotifyPropertyChanged("HasProblemsRoutineAdmin");
            }
        }

        public bool HasProblemsSocialEnv
        {
            get { return _hasProblemsSocialEnv; }
            set
            {
                _hasProblemsSocialEnv = value;
                NotifyPropertyChanged("HasProblemsSocialEnv");
            }
        }

        public bool HasProblemsSubacute
        {
            get { return _hasProblemsSubacute; }
            set
            {
                _hasProblemsSubacute = value;
                NotifyPropertyChanged("HasProblemsSubacute");
            }
        }

        /// <summary>
        /// Changing an include flag does not re-file problems; SaveCoreSettings reloads the list
        /// for that.
        /// </summary>
        public bool IncludeInCoreSubacute
        {
            get { return _includeInCoreSubacute; }
            set
            {
                _includeInCoreSubacute = value;
                NotifyPropertyChanged("IncludeInCoreSubacute");
            }
        }

        public bool IncludeInCoreChronic
        {
            get { return _includeInCoreChronic; }
            set
            {
                _includeInCoreChronic = value;
                NotifyPropertyChanged("IncludeInCoreChronic");
            }
        }

        public bool IncludeInCoreEpisodic
        {
            get { return _includeInCoreEpisodic; }
            set
            {
                _includeInCoreEpisodic = value;
                NotifyPropertyChanged("IncludeInCoreEpisodic");
            }
        }

        public bool IncludeInCoreSocialEnv
        {
            get { return _includeInCoreSocialEnv; }
            set
            {
                _includeInCoreSocialEnv = value;
                NotifyPropertyChanged("IncludeInCoreSocialEnv");
            }
        }

        public bool IncludeInCoreRoutineAdmin
        {
            get { return _includeInCoreRoutineAdmin; }
            set
            {
                _includeInCoreRoutineAdmin = value;
                NotifyPropertyChanged("IncludeInCoreRoutineAdmin");
            }
        }

        public bool IncludeInCorePersonalHx
        {
            get { return _includeInCorePersonalHx; }
            set
            {
                _includeInCorePersonalHx = value;
                NotifyPropertyChanged("IncludeInCorePersonalHx");
            }
        }

        public bool IncludeInCoreInactive
        {
            get { return _includeInCoreInactive; }
            set
            {
                _includeInCoreInactive = value;
                NotifyPropertyChanged("IncludeInCoreInactive");
            }
        }

        public bool IncludeInCoreEyeRelated
        {
            get { return _includeInCoreEyeRelated; }
            set
            {
                _includeInCoreEyeRelated = value;
                NotifyPropertyChanged("IncludeInCoreEyeRelated");
            }
        }
        public bool IncludeInCoreInpatient
        {
            get { return _includeInCoreInpatient; }
            set
            {
                _includeInCoreInpatient = value;
                NotifyPropertyChanged("IncludeInCoreInpatient");
            }
        }

        /// <summary>
        /// Every assignment, including the one made while initialising, writes the value to the
        /// server as "1" or "0".
        /// </summary>
        public bool ShowEyeRelatedTab
        {
            get { return _showEyeRelatedTab; }
            set
            {
                _showEyeRelatedTab = value;
                //Save it
                ProblemRepos.SetIncludeEyeRelated(value ? "1" : "0");
                NotifyPropertyChanged("ShowEyeRelatedTab");
            }
        }
        #endregion CorePanel TabData

        /// <summary>
        /// Readiness and comprehension come from the first visit education for the problem, and
        /// duration is the sum of PortionOfDuration over all of its rows. For example, rows of 10,
        /// 0 and 5 give 15; with no rows the results are "", "" and 0.
        /// </summary>
        private void AssignComprehensionDurationAndReadinessValues(ProblemViewModel pvm)
        {
            if (VisitEducations == null)
                return;

            var e = VisitEducations;

            string readinessStr = e.Where(e1 => e1.ProblemIEN == pvm.Problem.IEN)
                .Select(e2 => e2.ReadinessToLearn).FirstOrDefault();
            string comprehensionStr = e.Where(e3 => e3.ProblemIEN == pvm.Problem.IEN)
                .Select(e4 => e4.ComprehensionLevel).FirstOrDefault();
            int education_duration = e
                .GroupBy(g1 => g1.ProblemIEN)
                .Where(g => g.Key == pvm.Problem.IEN)
                .Select(g => g.Sum(i => (i.PortionOfDuration == 0 ? 0 : ((int)i.PortionOfDuration))))
                .FirstOrDefault();

            pvm.ReadinessString = readinessStr ?? "";
            pvm.ComprehensionLevel = comprehensionStr ?? "";
            pvm.EducationDuration = education_duration;
        }

        /// <summary>
        /// Rebuilds the problem's education list from the visit educations, skipping rows with IEN
        /// 0 and rows that repeat a mnemonic with the same date, readiness and comprehension, then
        /// drops treatments and visit instructions from other encounters.
        /// </summary>
        private void LoadVisitRelatedData(ProblemRecord rec)
        {
            if (rec == null)
                return;

            rec.Educations.Clear();
            if (VisitEducations != null)
            {
                foreach (EducationRecord r in VisitEducations)
                {
                    // There is where duplication was happening (IPL-1216 & IPL-1299)
                    // "where r.IEN != 0" was added to the fliter because files that have more than one ien=0 value 

                    if (r.ProblemIEN == rec.IEN && r.IEN != 0)
                    {
                        // Only an exact repeat is skipped. For example, two rows for the same
                        // topic and date with matching readiness and comprehension keep one, while
                        // a different date keeps both.
                        var dupEd = rec.Educations.FirstOrDefault(x => x.EdMneumonic == r.EdMneumonic);

                        if (dupEd != null)
                        {
                            if (r.EducationDate == dupEd.EducationDate &&
                                r.ReadinessToLearn == dupEd.ReadinessToLearn &&
                                r.ComprehensionLevel == dupEd.ComprehensionLevel)
                            {
                                LogService.Debug($"Duplicate education found for problem {r.ProblemIEN}: {r.NormalizedTopic}");
                                continue;
                            }
                        }

                        rec.Educations.Add(r);
                    }
                }
            }

            FilterOutNonPresentVisit_Treatments(rec);
            FilterOutNonPresentVisit_VisitInstructions(rec);
        }

        /// <summary>
        /// Without an encounter nothing is filtered; otherwise instructions from other visits are
        /// collected first and removed afterwards, because removing while enumerating the same
        /// collection would throw.
        /// </summary>
        private void FilterOutNonPresentVisit_VisitInstructions(ProblemRecord record)
        {
            if (Context.Encounter.Handle == 0)
                return;

            var oldVIs = new List<VisitInstruction>();
            oldVIs.AddRange(record.VisitInstructions.Where(v => v.VisitIEN != Context.Encounter.Handle));
            foreach (var vi in oldVIs)
            {
                record.VisitInstructions.Remove(vi);
            }
        }

        /// <summary>
        /// Same filtering as for visit instructions, applied to the record's treatments.
        /// </summary>
        private void FilterOutNonPresentVisit_Treatments(ProblemRecord record)
        {
            if (Context.Encounter.Handle == 0)
                return;

            var oldTs = new List<TreatmentRecord>();
            oldTs.AddRange(record.Treatments.Where(t => t.VisitIEN != Context.Encounter.Handle));
            foreach (var t in oldTs)
            {
                record.Treatments.Remove(t);
            }
        }
        
    }
}
