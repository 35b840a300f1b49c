/*
 * Drives the dialog for adding or changing one allergy or adverse reaction while reconciling
 * records. The constructor creates a PatientAllergyRecord and prefills it in one of two ways: from
 * a local (RPMS) entry plus any earlier reconciled change to it, or from an outside source entry.
 * It then runs an agent search, and the user picks the causative agent and reaction type from the
 * result tree. Sign and symptom lookups run after a short typing pause, against a list that may
 * still be loading in the background. On save the entry is validated, its values are written onto
 * a matching or new row in the reconciled list the caller passed in, and the dialog closes through
 * CloseCallback.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using System.Collections.ObjectModel;
using System.Linq;

using sydeLor.Model;
using sydeLor.Model.Allergies;
using sydeLor.ViewModel.Allergies;
using sydeLor.Service;
using sydeLor.Util;
using sydeLor.VueCentric;

using CIA_CSS;
using CSS_Patient;

using FENLEVEL.VC.Common;

namespace sydeLor.ViewModel {
    /// <summary>
    /// Most editable properties read and write straight through to AdverseReaction, so that record
    /// must exist before anything reads them. The constructor creates it before any prefill.
    /// </summary>
    public class AdverseReactionEditViewModel : BaseViewModel, ICloseCommandProvider, ISaveCommandProvider {
        private string SearchIEN = "";
        private readonly RpcClient rpcClient;
        private CSS_Session _session;
        private ICSS_Patient _patient;

        /// <summary>
        /// One shared instance from AllergyRpcCalls.Get(). The lookup lists below are read through
        /// it on every get.
        /// </summary>
        private readonly AllergyRpcCalls _allergyRpcCalls = AllergyRpcCalls.Get();
        /// <summary>
        /// This is the caller's own list, not a copy. Save appends to it or changes its rows in
        /// place, and the constructor and Validate read it to find earlier reconciled entries.
        /// </summary>
        private readonly List<ReconciledAdverseViewModel> _reconciledAdverseViewModelList;
        private RPMSAdverseViewModel _rpmsAdverseViewModel;
        private SourceAdverseReactionViewModel _sourceAdverseReactionViewModel;
        private PatientAllergyRecord _patientAllergyRecord;

        /// <summary>
        /// InitializeMonthList fills this once with twelve entries whose Id is the month number 1
        /// to 12. The month property getter and setter depend on that numbering.
        /// </summary>
        private IList<StringId> _monthList = new List<StringId>();

        /// <summary>
        /// Restarted on every non-empty change to SignSymptomSearch, so the sign lookup runs only
        /// after typing pauses for _signSearchDelay.
        /// </summary>
        private TimerReturnOnDispatcher _signSearchDelayTimer;
        private TimeSpan _signSearchDelay;

        private string _action = "";
        private List<AllergySearchViewModel> _allergySearchViewModel = new List<AllergySearchViewModel>();
        /// <summary>
        /// Holds the flat result of the last agent search. LoadARMatches turns it into the tree
        /// kept in _arMatchFileViewModels.
        /// </summary>
        private IList<ARMatchItemModel> _arMatchFiles = null;
        private ObservableCollection<ARMatchItemViewModel> _arMatchFileViewModels = null;
        private ARMatchItemViewModel _selectedARMatchItemViewModel;
        private bool _canAdd;
        private bool _natureOfReactionEnabled = false;
        private string _searchText = "";
        private NatureOfReaction _selectedNatureOfReaction = null;
        private PatientSignSymptom _selectedPatientSignSymptom = null;
        private ObservableCollection<SignSymptom> _signsAndSymptoms = new ObservableCollection<SignSymptom>();
        private bool _signsAndSymptomsListLoading = false;
        private SignSymptom _selectedSignSymptom = null;
        private string _signSymptomSearch = "";

        #region Commands

        /// <summary>
        /// Runs a plain search on the typed text, without the shortened retries the constructor
        /// asks for.
        /// </summary>
        public System.Windows.Input.ICommand AllergySearchCommand {
            get {
                return GetCommand("AllergySearchCommand",
                 _ => { LoadARMatches(SearchText); },
                 _ => true);
            }
        }

        public ICommand AddSymptomCommand {
            get {
                return GetCommand("AddSymptomCommand",
                 _ => { PatientSymptomAdd(); },
                 _ => CanAddPatientSymptom());
            }
        }

        public ICommand ClearSymptomsCommand {
            get {
                return GetCommand("ClearSymptomsCommand",
                 _ => { PatientSymptomsClear(); },
                 _ => CanClearPatientSymptoms());
            }
        }

        public ICommand RemoveSymptomCommand {
            get {
                return GetCommand("RemoveSymptomCommand",
                 _ => { PatientSymptomRemove(); },
                 _ => CanRemovePatientSymptom());
            }
        }
        #endregion Commands

        #region Commands/ShowReaction

        /// <summary>
        /// Only invokes the close callback. Edits already made stay in AdverseReaction but never
        /// reach the reconciled list, because Save is not called.
        /// </summary>
        public ICommand CloseCommand {
            get {
                return GetCommand("CloseCommand",
                 _ => { if (CloseCallback != null) { CloseCallback(); } }, _ => true);
            }
        }

        /// <summary>
        /// Enabled only while AdverseReaction reports a change. Validation runs on click. On
        /// failure every collected reason is shown in one warning and the dialog stays open.
        /// </summary>
        public ICommand SaveCommand {
            get {
                return GetCommand("SaveCommand", _ => {
                    string ErrMsg;
                    if (Validate(out ErrMsg)) {
                        Save();
                        if (CloseCallback != null) CloseCallback();
                    }
                    else
                        FENLEVEL.VC.Common.Utility.ShowWarning("This item cannot be saved for the following reason(s):\n\n" + ErrMsg, "CIR - Unable to Save Allergy/Reaction");
                }, _ => CanSave());
            }
        }

        #endregion Commands/EditReaction

        /// <summary>
        /// Save copies this text onto the reconciled row as is. The constructor looks for a row
        /// whose Action is "RPMS: Changed" to restore earlier edits.
        /// </summary>
        public string Action {
            get { return _action; }
            set {
                _action = value;
                NotifyPropertyChanged("Action");
            }
        }

        /// <summary>
        /// Backing record for almost every bound property in this class. Replacing it does not
        /// raise any change notifications.
        /// </summary>
        public PatientAllergyRecord AdverseReaction {
            get => _patientAllergyRecord;
            set => _patientAllergyRecord = value;
        }

        public InformationSource AgentInfoSource {
            get { return AdverseReaction.AgentInfoSource; }
            set {
                AdverseReaction.AgentInfoSource = value;
                NotifyPropertyChanged("AgentInfoSource");
            }
        }

        public ObservableCollection<ARMatchItemViewModel> ARMatchFileViewModels {
            get { return _arMatchFileViewModels; }
            set {
                _arMatchFileViewModels = value;
                NotifyPropertyChanged("ARMatchFileViewModels");
            }
        }

        /// <summary>
        /// An agent pick in the result tree sets this, and LoadARMatches clears it at the start of
        /// each search. After building the tree, LoadARMatches checks it to learn whether an
        /// automatic pick took place.
        /// </summary>
        public ARMatchItemViewModel SelectedARMatchItemViewModel {
            get => _selectedARMatchItemViewModel;
            set => _selectedARMatchItemViewModel = value;
        }

        public bool CanAdd {
            get => _canAdd;
            set => _canAdd = value;
        }

        public CausativeAgent CausativeAgent {
            get { return AdverseReaction.CausativeAgent; }
            set {
                AdverseReaction.CausativeAgent = value;
                NotifyPropertyChanged("CausativeAgent");
            }
        }

        /// <summary>
        /// Set by the caller. Close, and a Save that passes validation, invoke it only when it is
        /// not null.
        /// </summary>
        public Action CloseCallback { 
            get => _closeCallback; 
            set => _closeCallback = value; 
        }

        public string Comments {
            get { return AdverseReaction.CommentText; }
            set {
                AdverseReaction.CommentText = value;
                NotifyPropertyChanged("Comments");
            }
        }

        public AllergyEventType EventType {
            get { return AdverseReaction.EventType; }
            set {
                AdverseReaction.EventType = value;
                NotifyPropertyChanged("EventType");
            }
        }

        private bool _ischange;
        private Action _closeCallback;
        /// <summary>
        /// True only when the constructor gets a local entry to edit. It skips the duplicate check
        /// in Validate, keeps Save from overwriting the row's agent text, and decides which allergy
        /// id Save uses.
        /// </summary>
        public bool IsChange {
            get => _ischange;
            set => _ischange = value;
        }
        public bool IsNotChange {
            get {
                return !IsChange;
            }
        }

        /// <summary>
        /// Read fresh from _allergyRpcCalls on every get. The constructor matches event names
        /// against this list, ignoring case.
        /// </summary>
        public IList<AllergyEventType> EventCodes {
            get {
                return _allergyRpcCalls.GetEventTypes();
            }
        }

        public IList<InformationSource> InformationSources {
            get {
                return _allergyRpcCalls.GetInformationSources();
            }
        }

        public IList<StringId> MonthList {
            get {
                return _monthList;
            }
        }

        public IList<NatureOfReaction> NaturesOfReaction {
            get {
                return _allergyRpcCalls.GetNaturesOfReaction();
            }
        }

        public bool NatureOfReactionEnabled {
            get {
                return _natureOfReactionEnabled;
            }
            set {
                _natureOfReactionEnabled = value;
                NotifyPropertyChanged("NatureOfReactionEnabled");
            }
        }

        public IList<ReactionType> Reactions {
            get {
                return _allergyRpcCalls.GetReactions();
            }
        }

        public string SearchText {
            get {
                return _searchText;
            }
            set {
                _searchText = value;
                NotifyPropertyChanged("SearchText");
            }
        }

        public NatureOfReaction SelectedNatureOfReaction {
            get {
                return _selectedNatureOfReaction;
            }
            set {
                _selectedNatureOfReaction = value;
                NotifyPropertyChanged("SelectedNatureOfReaction");
            }
        }

        /// <summary>
        /// A new selection raises change events for every property derived from it, so the date,
        /// source, precision and lock-dependent controls refresh together.
        /// </summary>
        public PatientSignSymptom SelectedPatientSignSymptom {
            get {
                return _selectedPatientSignSymptom;
            }
            set {
                _selectedPatientSignSymptom = value;
                NotifyPropertyChanged("SelectedPatientSignSymptom");
                NotifyPropertyChanged("SelectedPatientSignSymptomDateEntered");
                NotifyPropertyChanged("SelectedPatientSignSymptomSource");
                NotifyPropertyChanged("SelectedPatientSignSymptomOptionsEnabled");
                NotifyPropertyChanged("SelectedPatientSignSymptomIsImpreciseDate");
                NotifyPropertyChanged("SelectedPatientSignSymptomIsPreciseDate");
            }
        }

        /// <summary>
        /// With no symptom selected, the getter falls back to the host's current time so the date
        /// controls always show a value. The setter does nothing without a selection. After storing
        /// a date it rebuilds SignsSymptoms so the row shows the new date.
        /// </summary>
        public DateTime? SelectedPatientSignSymptomDateEntered {
            get {
                DateTime? date = VCInit.VCSession().HostDateTime;

                if (SelectedPatientSignSymptom != null) {
                    date = SelectedPatientSignSymptom.DateEntered;
                }

                return date;
            }
            set {
                if (SelectedPatientSignSymptom != null) {
                    SelectedPatientSignSymptom.DateEntered = value;

                    NotifyPropertyChanged("SelectedPatientSignSymptomDateEntered");
                    NotifyPropertyChanged("SelectedPatientSignSymptomDateEnteredYear");
                    NotifyPropertyChanged("SelectedPatientSignSymptomDateEnteredMonth");

                    UpdateSelectedPatientSignSymptomsList();
                }
            }
        }

        /// <summary>
        /// Upper bound for the year picker, taken from the host clock's current year.
        /// </summary>
        public int SelectedPatientSignSymptomDateEnteredMaxYear {
            get {
                var date = VCInit.VCSession().HostDateTime;

                return date.Year;
            }
        }

        /// <summary>
        /// The getter returns the MonthList entry whose Id equals the date's month; a date in March
        /// gives the entry with Id 3. The setter changes only the month and keeps year, day and
        /// time; a day past the new month's end becomes its last day. If the symptom has no date
        /// yet, it first gets the host's current time.
        /// </summary>
        public StringId SelectedPatientSignSymptomDateEnteredMonth {
            get {
                if (SelectedPatientSignSymptomDateEntered.HasValue) {
                    return MonthList.FirstOrDefault(dt => dt.Id == SelectedPatientSignSymptomDateEntered.Value.Month);
                }

                return MonthList.FirstOrDefault(dt => dt.Id == VCInit.VCSession().HostDateTime.Month);
            }
            set {
                if (!SelectedPatientSignSymptomDateEntered.HasValue) {
                    SelectedPatientSignSymptomDateEntered = VCInit.VCSession().HostDateTime;
                }

                SelectedPatientSignSymptomDateEntered = new DateTime(SelectedPatientSignSymptomDateEntered.Value.Year,
                                                                        (int) value.Id,
                                                                        Math.Min(SelectedPatientSignSymptomDateEntered.Value.Day, DateTime.DaysInMonth(SelectedPatientSignSymptomDateEntered.Value.Year, (int) value.Id)),
                                                                        SelectedPatientSignSymptomDateEntered.Value.Hour,
                                                                        SelectedPatientSignSymptomDateEntered.Value.Minute, 
                                                                        SelectedPatientSignSymptomDateEntered.Value.Second,
                                                                        SelectedPatientSignSymptomDateEntered.Value.Millisecond);
            }
        }

        /// <summary>
        /// Works like the month property: the getter falls back to the host's year, and the setter
        /// replaces only the year while keeping month, day and time (29 February becomes the
        /// 28th in a year without it).
        /// </summary>
        public int SelectedPatientSignSymptomDateEnteredYear {
            get {
                if (SelectedPatientSignSymptomDateEntered.HasValue) {
                    return SelectedPatientSignSymptomDateEntered.Value.Year;
                }

                var date = VCInit.VCSession().HostDateTime;

                return date.Year;
            }
            set {
                if (!SelectedPatientSignSymptomDateEntered.HasValue) {
                    SelectedPatientSignSymptomDateEntered = VCInit.VCSession().HostDateTime;
                }

                SelectedPatientSignSymptomDateEntered = new DateTime(value,
                                                                        SelectedPatientSignSymptomDateEntered.Value.Month,
                                                                        Math.Min(SelectedPatientSignSymptomDateEntered.Value.Day, DateTime.DaysInMonth(value, SelectedPatientSignSymptomDateEntered.Value.Month)),
                                                                        SelectedPatientSignSymptomDateEntered.Value.Hour,
                                                                        SelectedPatientSignSymptomDateEntered.Value.Minute,
                                                                        SelectedPatientSignSymptomDateEntered.Value.Second,
                                                                        SelectedPatientSignSymptomDateEntered.Value.Millisecond);
            }
        }

        /// <summary>
        /// Without a selection this reads false, so IsPreciseDate reads true. The setter raises its
        /// events and rebuilds the list even when nothing is selected.
        /// </summary>
        public bool SelectedPatientSignSymptomIsImpreciseDate {
            get {
                if (SelectedPatientSignSymptom == null)
                    return false;

                return SelectedPatientSignSymptom.IsImpreciseDate;
            }
            set {
                if (SelectedPatientSignSymptom != null)
                    SelectedPatientSignSymptom.IsImpreciseDate = value;

                NotifyPropertyChanged("SelectedPatientSignSymptom");
                NotifyPropertyChanged("SelectedPatientSignSymptomDateEntered");
                NotifyPropertyChanged("SelectedPatientSignSymptomIsImpreciseDate");
                NotifyPropertyChanged("SelectedPatientSignSymptomIsPreciseDate");

                UpdateSelectedPatientSignSymptomsList();
            }
        }

        public bool SelectedPatientSignSymptomIsPreciseDate {
            get {
                return !SelectedPatientSignSymptomIsImpreciseDate;
            }
        }

        /// <summary>
        /// Disabled when nothing is selected or the selected symptom is locked. Remove and Clear
        /// use the same lock test.
        /// </summary>
        public bool SelectedPatientSignSymptomOptionsEnabled {
            get {
                bool enabled = (SelectedPatientSignSymptom != null);

                if (enabled)
                    enabled = !SelectedPatientSignSymptom.IsLocked;

                return enabled;
            }
        }

        public InformationSource SelectedPatientSignSymptomSource {
            get {
                if (SelectedPatientSignSymptom == null)
                    return null;

                return SelectedPatientSignSymptom.Source;
            }
            set {
                if (SelectedPatientSignSymptom != null)
                    SelectedPatientSignSymptom.Source = value;

                NotifyPropertyChanged("SelectedPatientSignSymptomSource");

                UpdateSelectedPatientSignSymptomsList();
            }
        }

        public ReactionType SelectedReaction {
            get {
                return AdverseReaction.Reaction;
            }
            set {
                AdverseReaction.Reaction = value;
                NotifyPropertyChanged("SelectedReaction");
            }
        }

        public SignSymptom SelectedSignSymptom {
            get {
                return _selectedSignSymptom;
            }
            set {
                _selectedSignSymptom = value;
                NotifyPropertyChanged("SelectedSignSymptom");
            }
        }

        /// <summary>
        /// The full pick list of known signs and symptoms. LoadSignsAndSymptoms replaces the whole
        /// collection, so a change is raised for the property itself.
        /// </summary>
        public ObservableCollection<SignSymptom> SignsAndSymptoms {
            get {
                return _signsAndSymptoms;
            }
            set {
                _signsAndSymptoms = value;
                NotifyPropertyChanged("SignsAndSymptoms");
            }
        }

        /// <summary>
        /// The patient's chosen symptoms live on the record, so adding to or removing from this
        /// collection changes AdverseReaction directly.
        /// </summary>
        public ObservableCollection<PatientSignSymptom> SignsSymptoms {
            get {
                return AdverseReaction.SignsSymptoms;
            }
        }

        public bool SignsAndSymptomsListLoading {
            get {
                return _signsAndSymptomsListLoading;
            }
            set {
                _signsAndSymptomsListLoading = value;
                NotifyPropertyChanged("SignsAndSymptomsListLoading");
            }
        }

        /// <summary>
        /// Each non-empty change restarts the delay timer. Clearing the text starts no search and
        /// leaves the last selection in place.
        /// </summary>
        public string SignSymptomSearch {
            get {
                return _signSymptomSearch;
            }
            set {
                _signSymptomSearch = value;
                NotifyPropertyChanged("SignSymptomSearch");

                if (!string.IsNullOrEmpty(value))
                    SignStartTimer();
            }
        }

        #region Constructor

        public AdverseReactionEditViewModel(CSS_Session session,
            ICSS_Patient patient,
            List<ReconciledAdverseViewModel> reconciledAdverseViewModelList,
            RPMSAdverseViewModel rpmsAdverseViewModel = null,
            SourceAdverseReactionViewModel sourceAdverseReactionViewModel = null) {

            rpcClient = new RpcClient(session);
            _session = session;
            _patient = patient;
            _signSearchDelayTimer = new TimerReturnOnDispatcher();
            // 10 * 1000000 ticks of 100 ns each is 10,000,000 ticks, which is one second of typing
            // pause.
            _signSearchDelay = new TimeSpan(10 * 1000000);

            // Must be created before the prefill below, because every property the prefill sets
            // writes into this record.
            AdverseReaction = new PatientAllergyRecord();

            // Initialization

            string searchText = "";
            int SearchSelectId = -1;

            // If the shared symptom list is still being built, this subscribes to its progress so
            // the pick list refreshes as entries arrive. UpdateSignsAndSymptomsHandler
            // unsubscribes once it is told loading is done.
            if (_allergyRpcCalls.IsInitializing) {
                _allergyRpcCalls.OnSignsAndSymptomsUpdated += UpdateSignsAndSymptomsHandler;
                SignsAndSymptomsListLoading = true;
            }

            // Loads whatever is available now. It must run before the outside-source branch, which
            // matches reaction names against SignsAndSymptoms.
            LoadSignsAndSymptoms();
            InitializeMonthList();
            
            IsChange = false;
            _reconciledAdverseViewModelList = reconciledAdverseViewModelList;

            // Editing a local entry: the record is filled from the server details for that allergy
            // id. If the reconciled list already holds an "RPMS: Changed" row with the same id,
            // that row's comments, source, event and symptoms are layered on top, so earlier edits
            // in this session are kept.
            if (rpmsAdverseViewModel != null) {
                IsChange = true;
                _rpmsAdverseViewModel = rpmsAdverseViewModel;

                var reconciledAllergy = _reconciledAdverseViewModelList.FirstOrDefault(a => a.AllergyId == _rpmsAdverseViewModel.AllergyId.ToString());

                _allergyRpcCalls.UpdateWithRPMSAllergyDetails(_rpmsAdverseViewModel.AllergyId.ToString(), AdverseReaction);

                if (reconciledAllergy != null) {
                    if (reconciledAllergy.Action == "RPMS: Changed") {
                        Comments = reconciledAllergy.Comments;
                        AgentInfoSource = _allergyRpcCalls.GetInformationSources().FirstOrDefault(s => s.Str.ToUpper() == reconciledAllergy.Source.ToUpper());

                        string eventType = reconciledAllergy.Event;

                        // Save writes Event as the event name with the allergy id in parentheses,
                        // so everything from the first '(' is dropped before matching. For
                        // example, "X(17)" becomes "X".
                        if (eventType.Contains('(')) {
                            string[] words = eventType.Split('(');

                            eventType = words[0];
                        }

                        EventType = _allergyRpcCalls.GetEventTypes().FirstOrDefault(e => e.Name.ToUpper() == eventType.ToUpper());

                        // Adds only symptoms whose IEN is not already on the record, so symptoms
                        // loaded from the server are not doubled.
                        foreach (PatientSignSymptom sign in reconciledAllergy.PatientSignsAndSymptoms) {
                            var exists = SignsSymptoms.FirstOrDefault(s => s.IEN == sign.IEN);

                            if (exists == null)
                                SignsSymptoms.Add(sign);
                        }
                        Comments = reconciledAllergy.Comments;
                    }
                }

                // The loaded agent's text becomes the first search, so its node can be found and
                // selected in the result tree.
                searchText = CausativeAgent.Text;

                if (!string.IsNullOrEmpty(CausativeAgent.IEN))
                    SearchSelectId = Convert.ToInt32(CausativeAgent.IEN);
                else
                    SearchSelectId = -1;
            }

            // Adding from an outside record: the source is set to the "EXTERNAL SOURCE" entry, and
            // "(disorder)" is removed from the allergy type before the event name is matched. Each
            // comma-separated reaction that exactly matches a known sign name, ignoring case,
            // becomes a patient symptom; names with no match are skipped.
            if (sourceAdverseReactionViewModel != null) {
                _sourceAdverseReactionViewModel = sourceAdverseReactionViewModel;

                searchText = _sourceAdverseReactionViewModel.CausativeAgent;
                AgentInfoSource = InformationSources.FirstOrDefault(s => s.ToUpper() == "EXTERNAL SOURCE");

                string et = _sourceAdverseReactionViewModel.TypeOfAllergy.Replace("(disorder)", "").Trim();

                EventType = EventCodes.FirstOrDefault(e => e.Name.ToUpper() == et.ToUpper());

                // For example, "Rash, Hives" splits into "Rash" and " Hives", and each part is
                // trimmed before it is compared.
                var reacts = _sourceAdverseReactionViewModel.Reaction.Split(',');

                foreach (var react in reacts) {
                    SignSymptom s = SignsAndSymptoms.FirstOrDefault(s1 => s1.Name.ToUpper() == react.Trim().ToUpper());

                    if (s != null) {
                        var o = new PatientSignSymptom(false) {
                            IEN = s.IEN,
                            Symptom = s.Name
                        };
                        AdverseReaction.SignsSymptoms.Add(o);

                        // The new row is selected before its date and source are set. Those values
                        // are set on o directly, not through the Selected properties, so no list
                        // rebuild happens here.
                        SelectedPatientSignSymptom = o;

                        if (!string.IsNullOrEmpty(_sourceAdverseReactionViewModel.EffectiveTime))
                            o.DateEnteredText = _sourceAdverseReactionViewModel.EffectiveTime;

                        o.Source = InformationSources.FirstOrDefault(s1 => s1.ToUpper() == "EXTERNAL SOURCE");
                    }
                }
            }
            // Searching with DoRecursiveSearch set lets a search that finds no exact pick retry
            // with shortened text.
            SearchText = searchText;
            LoadARMatches(searchText, true);

            // For an edit, the prefill itself marked the record as changed. Clearing the flag
            // keeps Save disabled until the user alters something.
            if (IsChange) {
                AdverseReaction.ResetHasChanged();
            }
        }

        #endregion

        /// <summary>
        /// Called when a tree node's selection changes. Nodes whose IEN or ParentIEN is -999 are
        /// ignored. A real pick sets the agent, search text and reaction type together, and only on
        /// selection, never on deselection.
        /// </summary>
        private void ARMatchItemViewModel_ItemSelected(ARMatchItemViewModel vm) {
            if (vm.Model.IEN != -999 && vm.Model.ParentIEN != -999) {
                if (vm.IsSelected) {
                    CausativeAgent = vm.CausativeAgent;
                    SelectedARMatchItemViewModel = vm;

                    SearchText = CausativeAgent.Text;
                    SelectedReaction = vm.Reaction;
                }
            }
        }

        #region Private Routines

        /// <summary>
        /// Save is enabled only while the record reports unsaved changes.
        /// </summary>
        private bool CanSave() {
            return AdverseReaction.HasChanged;
        }

        /// <summary>
        /// Month names come from formatting the first day of each month of the host's current year
        /// with "MMMM", so they follow the current culture.
        /// </summary>
        private void InitializeMonthList() {
            var year = VCInit.VCSession().HostDateTime.Year;
            for (var month = 1; month <= 12; month++) {
                _monthList.Add(new StringId(new DateTime(year, month, 1).ToString("MMMM"), month));
            }
        }

        /// <summary>
        /// Builds a three-level tree: one header node; under it every result whose ParentIEN is
        /// -999; and under each of those the results whose ParentIEN points to it. Results without
        /// a ParentIEN are left out, and a third-level result whose parent is not found is dropped.
        /// Empty text does nothing and keeps the current tree.
        /// </summary>
        private void LoadARMatches(string searchText, bool DoRecursiveSearch = false) {

            if (!string.IsNullOrEmpty(searchText)) {
                SelectedARMatchItemViewModel = null;

                _arMatchFiles = _allergyRpcCalls.GetMatchingAllergies(_session, searchText.Trim());

                // Root/Accordion
                ObservableCollection<ARMatchItemViewModel> ARMatchFileViewModel = new ObservableCollection<ARMatchItemViewModel> ();
                ARMatchItemViewModel vm;

                // 1st Level Children of Root
                vm = new ARMatchItemViewModel(new ARMatchItemModel("{0} matches found"));
                vm.OnItemSelected += ARMatchItemViewModel_ItemSelected;

                ARMatchFileViewModel.Add(vm);
                
                int parent_children_detected = 0;

                // Level 2 of Accordion
                foreach (ARMatchItemModel matchItem in _arMatchFiles.Where(i => i.ParentIEN.HasValue && i.ParentIEN.Value == -999).ToList()) {
                    ARMatchItemViewModel item = vm.ChildAdd(matchItem);

                    item.OnItemSelected += ARMatchItemViewModel_ItemSelected;
                }

                // Level 3 of Accordion
                foreach (ARMatchItemModel matchItem in _arMatchFiles.Where(i => i.ParentIEN.HasValue && i.ParentIEN.Value != -999).ToList()) {
                    // ParentIEN is known to have a value because of the Where filter above, so the
                    // ?? 0 fallback never applies.
                    ARMatchItemViewModel parent = ARMatchFileViewModel[0].ChildFind(matchItem.ParentIEN ?? 0);

                    if (parent != null) {
                        ARMatchItemViewModel item = parent.ChildAdd(matchItem);

                        item.OnItemSelected += ARMatchItemViewModel_ItemSelected;

                        parent_children_detected++;
                    }
                }

                ARMatchFileViewModels = ARMatchFileViewModel;

                // If nothing is chosen yet, each second-level node is searched for a child
                // matching the search text, and the first hit is selected. This uses the
                // SearchText property, not the parameter, so during shortened retries the tree is
                // still searched for the original full text.
                if (SelectedARMatchItemViewModel == null) {
                    ARMatchItemViewModel foundItem = null;
                  
                    foreach (ARMatchItemViewModel childVM in ARMatchFileViewModels[0].Children) {
                        foundItem = childVM.ChildFind(SearchText);

                        if (foundItem != null) {
                            break;
                        }
                    }

                    if (foundItem != null)
                        foundItem.IsSelected = true;
                }

                // If still nothing is chosen, the text is shortened and searched again. "<ABC>"
                // becomes "ABC". "X <ABC> Y" becomes "<ABC>", which the next call strips.
                // Otherwise everything after the last space goes, so "ABC DEF" becomes "ABC". The
                // retries stop when no shorter text is left or a pick is made.
                if (SelectedARMatchItemViewModel == null && DoRecursiveSearch) {
                    int n = searchText.IndexOf("<");
                    int o = searchText.IndexOf(">");
                    int p = searchText.LastIndexOf(" ");
                    string new_search_text = string.Empty;

                    if (searchText.StartsWith("<") && searchText.EndsWith(">")) {
                        new_search_text = searchText.TrimStart('<').TrimEnd('>');
                    }
                    else if (n > -1 && o > -1) {
                        new_search_text = searchText.Substring(n, o - n + 1);
                    }
                    else if (p > -1) {
                        new_search_text = searchText.Substring(0, p + 1).Trim();
                    }

                    if (!string.IsNullOrEmpty(new_search_text))
                        LoadARMatches(new_search_text, true);
                }
            }
        }

        /// <summary>
        /// Clears the selection before swapping in the new list, then sets the same object again
        /// afterwards, so a refresh does not lose the user's current pick.
        /// </summary>
        private void LoadSignsAndSymptoms() {
            var sss = SelectedSignSymptom;

            SelectedSignSymptom = null;

            SignsAndSymptoms = _allergyRpcCalls.GetAllSignsAndSymptoms();

            SelectedSignSymptom = sss;
        }

        /// <summary>
        /// Finds the reconciled row to write into: first by allergy id, then by a causative-agent
        /// match, otherwise a new row that is appended at the end. A changed local entry uses its
        /// own AllergyId. An outside entry takes the id of any reconciled row whose agent name
        /// equals its own, ignoring case.
        /// </summary>
        private void Save() {
            ReconciledAdverseViewModel existingAllergyReaction = null;
            bool save = false;
            string cdaImageIen = "", allergyId = "";

            if (_rpmsAdverseViewModel != null)
                allergyId = (IsChange ? _rpmsAdverseViewModel.AllergyId : "0");

            if (_sourceAdverseReactionViewModel != null) {
                cdaImageIen = _sourceAdverseReactionViewModel.CdaImageIen;

                // Every row in the list gets this source's CdaImageIen, not only the matching one.
                // If several rows match the agent, the last one's id wins.
                foreach (var item in _reconciledAdverseViewModelList) {
                    item.CdaImageIen = _sourceAdverseReactionViewModel.CdaImageIen;

                    if (item.CausativeAgent.ToUpper() == _sourceAdverseReactionViewModel.CausativeAgent.ToUpper())
                        _sourceAdverseReactionViewModel.AllergyId = item.AllergyId;
                }

                // With only an outside entry IsChange stays false, so the id here is "0". That
                // value is still used for the lookup and written into the row.
                allergyId = (IsChange ? _sourceAdverseReactionViewModel.AllergyId : "0");
            }

            if (!string.IsNullOrEmpty(allergyId)) {
                existingAllergyReaction = _reconciledAdverseViewModelList.FirstOrDefault(a => a.AllergyId == allergyId);
            }

            // Fallback by agent name through AllergyRpcCalls.CausativesMatch, which lets an entry
            // added again for the same agent reuse its row.
            if (existingAllergyReaction == null)
                existingAllergyReaction = _reconciledAdverseViewModelList.FirstOrDefault(a => AllergyRpcCalls.CausativesMatch(a.CausativeAgent, CausativeAgent.Text));

            save = (existingAllergyReaction != null);

            if (!save)
                existingAllergyReaction = new ReconciledAdverseViewModel();

            // On a change the row keeps its existing agent text and agent object.
            if (!IsChange) {
                existingAllergyReaction.CausativeAgent = CausativeAgent.Text;
                existingAllergyReaction.CausativeAgentObject = CausativeAgent;
            }

            existingAllergyReaction.AllergyId = allergyId;
            existingAllergyReaction.ARMatchItem = SelectedARMatchItemViewModel;
            existingAllergyReaction.Comments = Comments;
            existingAllergyReaction.Source = AgentInfoSource.Str;
            existingAllergyReaction.Action = Action;
            existingAllergyReaction.Status = Keys.RecordStatus.Active;
            // Event carries the id in parentheses; name "X" with id "0" gives "X(0)". The
            // constructor strips this suffix when it reads the row back.
            existingAllergyReaction.Event = EventType.Name + "(" + allergyId + ")";
            existingAllergyReaction.EventType = EventType;
            existingAllergyReaction.CdaImageIen = cdaImageIen;
            existingAllergyReaction.PatientSignsAndSymptoms = SignsSymptoms.ToList();
            existingAllergyReaction.Reaction = SelectedReaction;
            existingAllergyReaction.SignsSymptoms = string.Empty;

            // Builds a comma-separated summary; symptoms A, B and C give "A, B, C". No symptoms
            // gives an empty string.
            foreach (PatientSignSymptom o in SignsSymptoms)
                existingAllergyReaction.SignsSymptoms = existingAllergyReaction.SignsSymptoms + (string.IsNullOrEmpty(existingAllergyReaction.SignsSymptoms) ? "" : ", ") + o.Symptom;

            if (!save)
                _reconciledAdverseViewModelList.Add(existingAllergyReaction);
        }

        /// <summary>
        /// Finds the first known sign whose name starts with the typed text, ignoring case,
        /// dropping one trailing character at a time until something matches; "hivx" is tried as
        /// "HIVX", then "HIV", and so on. If nothing matches while the list is still loading, it
        /// asks AllergyRpcCalls to load entries for the full text and tries exactly once more.
        /// Otherwise the result, possibly null, becomes SelectedSignSymptom.
        /// </summary>
        private void SearchSignsSymptomsList(string value, bool isFirstCall = true) {
            SignSymptom exact_match = null;
            var search = value;

            while (search.Length > 0 && exact_match == null) {
                exact_match = SignsAndSymptoms.FirstOrDefault(ss => ss.Name.ToUpper().StartsWith(search.ToUpper()));

                if (exact_match == null)
                    search = search.Substring(0, search.Length - 1);
            }

            if (exact_match == null && SignsAndSymptomsListLoading && isFirstCall) {
                _allergyRpcCalls.LoadSignsAndSymptoms(value);

                SearchSignsSymptomsList(value, false);
            }
            else {
                SelectedSignSymptom = exact_match;
            }
        }

        private void SignDoSearch() {
            SearchSignsSymptomsList(SignSymptomSearch);
        }

        /// <summary>
        /// Stop then Start restarts the delay. SignDoSearch reads SignSymptomSearch when the timer
        /// fires, so only the latest text is searched.
        /// </summary>
        private void SignStartTimer() {
            _signSearchDelayTimer.Stop();
            _signSearchDelayTimer.Start(_signSearchDelay, SignDoSearch);
        }

        /// <summary>
        /// Removes and re-adds every item in the same order, so views of the collection redraw rows
        /// whose date or source changed. The saved selection is set again at the end, which also
        /// re-raises its dependent change events.
        /// </summary>
        private void UpdateSelectedPatientSignSymptomsList() {
            var selected = SelectedPatientSignSymptom;
            var items = SignsSymptoms.ToList();

            SignsSymptoms.Clear();

            items.ForEach(new Action<PatientSignSymptom>(item => SignsSymptoms.Add(item)));
            SelectedPatientSignSymptom = selected;
        }

        /// <summary>
        /// Reloads the pick list on every progress update. It unsubscribes and clears the loading
        /// flag only when done is true.
        /// </summary>
        private void UpdateSignsAndSymptomsHandler(object Sender, bool done) {
            LoadSignsAndSymptoms();

            if (done) {
                _allergyRpcCalls.OnSignsAndSymptomsUpdated -= UpdateSignsAndSymptomsHandler;
                SignsAndSymptomsListLoading = false;
            }
        }

        /// <summary>
        /// A record with no known allergies passes without further checks. For a new entry, a
        /// duplicate agent, as AdverseReactionExists decides from the session, patient, agent text
        /// and reconciled list, fails at once with a single message. Otherwise each missing field
        /// adds one line, so several problems are reported together.
        /// </summary>
        private bool Validate(out string ErrMsg) {
            ErrMsg = string.Empty;

            if (AdverseReaction.NoKnownAllergies)
                return true;

            if (!IsChange) {
                if (CausativeAgent != null) { 
                    if (_allergyRpcCalls.AdverseReactionExists(_session, _patient, CausativeAgent.Text, _reconciledAdverseViewModelList)) {
                        ErrMsg = "An entry already exists for " + CausativeAgent.Text + ".";

                        return false;
                    }
                }
            }

            if (CausativeAgent == null) ErrMsg += (string.IsNullOrEmpty(ErrMsg) ? "" : "\n") + "A causative agent must be specified.";
            if (SelectedReaction == null) ErrMsg += (string.IsNullOrEmpty(ErrMsg) ? "" : "\n") + "A reaction type must be entered.";
            if (EventType == null) ErrMsg += (string.IsNullOrEmpty(ErrMsg) ? "" : "\n") + "An event code must be specified.";
            if (AgentInfoSource == null) ErrMsg += (string.IsNullOrEmpty(ErrMsg) ? "" : "\n") + "An information source was not given for the causative agent.";
            if (SignsSymptoms.Count == 0) ErrMsg += (string.IsNullOrEmpty(ErrMsg) ? "" : "\n") + "At least one sign/symptom must be selected.";

            return string.IsNullOrEmpty(ErrMsg);
        }

        #endregion Private Routines

        #region Commands/Routines

        /// <summary>
        /// A sign can be added only when one is picked and its IsSelectable flag is set.
        /// </summary>
        public bool CanAddPatientSymptom() {
            bool canAdd = (SelectedSignSymptom != null);

            if (canAdd)
                canAdd = SelectedSignSymptom.IsSelectable;

            return canAdd;
        }

        /// <summary>
        /// True while at least one unlocked symptom remains. Clear never removes locked symptoms.
        /// </summary>
        public bool CanClearPatientSymptoms() {
            return (AdverseReaction.SignsSymptoms.Where(ss => !ss.IsLocked).Count() > 0);
        }

        public bool CanRemovePatientSymptom() {
            bool canRemove = (SelectedPatientSignSymptom != null);

            if (canRemove)
                canRemove = !SelectedPatientSignSymptom.IsLocked;

            return canRemove;
        }

        /// <summary>
        /// Duplicates are judged by symptom name here, while the constructor's merge compares IEN.
        /// Adding a name already present does nothing. A new symptom gets the host's current time
        /// as its date and becomes the selection.
        /// </summary>
        public void PatientSymptomAdd() {
            if (AdverseReaction.SignsSymptoms.Where(ss => ss.Symptom == SelectedSignSymptom.Name).Count() == 0) {
                var signSymptom = new PatientSignSymptom(false) {
                    IEN = SelectedSignSymptom.IEN,
                    Symptom = SelectedSignSymptom.Name,
                    DateEntered = VCInit.VCSession().HostDateTime
                };

                AdverseReaction.SignsSymptoms.Add(signSymptom);
                SelectedPatientSignSymptom = signSymptom;
            }
        }

        /// <summary>
        /// Copies the unlocked items with ToList before removing them, because removing from the
        /// collection while enumerating it would throw. The selection is kept only if it was a
        /// locked symptom that is still present.
        /// </summary>
        public void PatientSymptomsClear() {
            foreach (PatientSignSymptom item in AdverseReaction.SignsSymptoms.Where(ss => !ss.IsLocked).ToList())
                AdverseReaction.SignsSymptoms.Remove(item);

            if (!AdverseReaction.SignsSymptoms.Contains(SelectedPatientSignSymptom))
                SelectedPatientSignSymptom = null;
        }

        /// <summary>
        /// Does nothing unless the selection is in the record's list. After a removal the selection
        /// is cleared.
        /// </summary>
        public void PatientSymptomRemove() {
            if (AdverseReaction.SignsSymptoms.Contains(SelectedPatientSignSymptom)) {
                AdverseReaction.SignsSymptoms.Remove(SelectedPatientSignSymptom);
                SelectedPatientSignSymptom = null;
            }
        }
        #endregion Commands/Routines
    }
}
