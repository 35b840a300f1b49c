/*
 * Edits one adverse reaction entry, filling AdverseReaction either from an existing allergy (via
 * AllergyRpcCalls) or from an imported source reaction. The constructor then runs the causative
 * agent search to build the ARMatch tree. Picking an item in that tree writes the causative agent
 * and reaction back into the record. Sign/symptom edits go straight into
 * AdverseReaction.SignsSymptoms and are refreshed through property notifications. The sign/symptom
 * catalog may still be filling when the dialog opens, so an event subscription reloads it until a
 * Done event arrives. SaveCommand validates the entry and merges it into the reconciled list the
 * caller passed in, adding a row only when none matches by id or causative agent.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using MSC.VC.Common.Extensions;
using CDACommon.Service.Message;
using ViewModelBase = CDACommon.ViewModel.BaseViewModel;
using static CDACommon.VueCentric.Context;
using sydeLor.Model;
using sydeLor.Model.Allergies;
using sydeLor.Service;
using sydeLor.Util;
using NORVOTRO.Model;

namespace sydeLor.ViewModel.Allergies
{
    /// <summary>
    /// The host supplies CloseCallback to dismiss the dialog; SaveCommand calls it only after a
    /// successful save.
    /// </summary>
    public class AdverseReactionEditViewModel : ViewModelBase, ICloseCommandProvider, ISaveCommandProvider
    {
        /// <summary>
        /// Filled once by InitializeMonthList with Ids 1 to 12, which the month picker maps onto
        /// DateEntered.
        /// </summary>
        private readonly IList<StringId> _monthList = new List<StringId>();
        /// <summary>
        /// Owned by the caller and shared with it: Save edits matching rows in place or appends a
        /// new one, and Validate checks it for duplicates.
        /// </summary>
        private readonly IList<ReconciledAdverseViewModel> _reconciledAdverseViewModelList;
        /// <summary>
        /// Set only when an existing allergy is being edited, which is also the only case that sets
        /// IsChange.
        /// </summary>
        private readonly RPMSAdverseViewModel _rpmsAdverseViewModel;

        /// <summary>
        /// Debounce for the sign/symptom search: each keystroke restarts the timer, so SignDoSearch
        /// runs 1000 ms after the last change.
        /// </summary>
        private readonly double _signSearchDelayMs;
        private readonly TimerReturnOnDispatcher _signSearchDelayTimer;

        /// <summary>
        /// The imported reaction; Save writes the chosen CcdaActionCode and any matched AllergyId
        /// back into it.
        /// </summary>
        private readonly SourceAdverseReactionViewModel _sourceAdverseReactionViewModel;
        private string _searchText = "";
        private IList<ARMatchItemModel> _arMatchFiles;
        private ObservableCollection<ARMatchItemViewModel> _arMatchFileViewModels;
        private CcdaActions _ccdaActionCode;

        /// <summary>
        /// The full catalog the user picks from; LoadSignsAndSymptoms replaces it as a whole rather
        /// than editing it.
        /// </summary>
        private ObservableCollection<SignSymptom> _signsAndSymptoms = new ObservableCollection<SignSymptom>();
        private string _signSymptomSearch = "";
        private bool _natureOfReactionEnabled;

        private RpmsActions _rpmsActionCode;
        private NatureOfReaction _selectedNatureOfReaction;

        private PatientSignSymptom _selectedPatientSignSymptom;
        private SignSymptom _selectedSignSymptom;
        /// <summary>
        /// True while the catalog is still being filled; SearchSignsSymptomsList then asks for a
        /// targeted load instead of giving up.
        /// </summary>
        private bool _signsAndSymptomsListLoading;

        #region Constructor

        /// <summary>
        /// Both optional models may be given; the imported reaction's causative agent then
        /// overrides the search text taken from the existing allergy.
        /// </summary>
        public AdverseReactionEditViewModel(IList<ReconciledAdverseViewModel> reconciledAdverseViewModelList,
            RPMSAdverseViewModel rpmsAdverseViewModel = null, SourceAdverseReactionViewModel sourceAdverseReactionViewModel = null,
            List<SymptomTranslation> translations = null)
        {
            _signSearchDelayTimer = new TimerReturnOnDispatcher();

            _signSearchDelayMs = 1000;

            AdverseReaction = new PatientAllergyRecord();

            var search = "";

            int ien = -1;

            // Subscribes only while the catalog is loading; the handler unsubscribes itself on the
            // Done event, so a finished catalog needs no listener.
            if (AllergyRpcCalls.IsInitializing)
            {
                AllergyRpcCalls.OnSignsAndSymptomsUpdated += UpdateSignsAndSymptomsHandler;

                SignsAndSymptomsListLoading = true;
            }

            // The catalog must be loaded before the imported reactions are matched below, because
            // the exact-name lookup reads SignsAndSymptoms.
            LoadSignsAndSymptoms();

            InitializeMonthList();

            // IsChange false marks a new entry: Validate then checks for duplicates and Save uses
            // allergy id "0".
            IsChange = false;

            _reconciledAdverseViewModelList = reconciledAdverseViewModelList;

            if (rpmsAdverseViewModel != null)
            {
                IsChange = true;

                _rpmsAdverseViewModel = rpmsAdverseViewModel;

                // Finds an earlier reconciliation of this same allergy, comparing ids as strings.
                var reconciledAllergy = _reconciledAdverseViewModelList.FirstOrDefault(
                    a => a.AllergyId == _rpmsAdverseViewModel.AllergyId.ToString());

                // Loads the stored details into AdverseReaction first, so that any earlier edits
                // restored below overlay them.
                AllergyRpcCalls.UpdateWithRPMSAllergyDetails(_rpmsAdverseViewModel.AllergyId, AdverseReaction);

                // Only a row marked Changed carries user edits worth restoring; otherwise the
                // stored details are kept as loaded.
                if (reconciledAllergy != null)
                    if (reconciledAllergy.RpmsActionCode == RpmsActions.Changed)
                    {
                        Comments = reconciledAllergy.Comments;

                        // Case-insensitive name match; when nothing matches the value stays null
                        // and Validate reports the missing source.
                        AgentInfoSource = AllergyRpcCalls.GetInformationSources().FirstOrDefault(s
                                => s.Str.ToUpper() == reconciledAllergy.Source.ToUpper());

                        // Save stores Event as the name followed by the id in parentheses, so the
                        // suffix is cut off before matching; for example "Allergy(12)" becomes
                        // "Allergy".
                        var eventType = reconciledAllergy.Event;

                        if (eventType.Contains('('))
                        {
                            var split = eventType.Split('(');

                            eventType = split[0];
                        }

                        EventType = AllergyRpcCalls.GetEventTypes().FirstOrDefault(e 
                            => e.Name.ToUpper() == eventType.ToUpper());
                        
                        // Adds restored signs only when their IEN is not already present, so signs
                        // loaded from the stored details are not listed twice.
                        foreach (var sign in reconciledAllergy.PatientSignsAndSymptoms)
                            if (SignsSymptoms.FirstOrDefault(s => s.IEN == sign.IEN) == null)
                                SignsSymptoms.Add(sign);

                        Comments = reconciledAllergy.Comments;
                    }

                // Seeds the agent search with the current causative agent's text.
                search = CausativeAgent.Text;

                if (!string.IsNullOrEmpty(CausativeAgent.IEN))
                    ien = Convert.ToInt32(CausativeAgent.IEN);
            }

            if (sourceAdverseReactionViewModel != null)
            {
                _sourceAdverseReactionViewModel = sourceAdverseReactionViewModel;

                search = _sourceAdverseReactionViewModel.CausativeAgent;

                // Imported entries default to the information source named "EXTERNAL SOURCE",
                // matched case-insensitively.
                AgentInfoSource = InformationSources.FirstOrDefault(s => s.ToUpper() == "EXTERNAL SOURCE");

                // Drops a "(disorder)" suffix before matching event codes; for example "Drug
                // allergy (disorder)" becomes "Drug allergy".
                var et = _sourceAdverseReactionViewModel.TypeOfAllergy.Replace("(disorder)", "").Trim();

                EventType = EventCodes.FirstOrDefault(e => e.Name.ToUpper() == et.ToUpper());

                // Reaction holds a comma-separated list; a null Reaction becomes a single
                // "Unspecified", which must then exist in the catalog or in translations.
                var reactions = _sourceAdverseReactionViewModel.Reaction?.Split(',') ?? new[] {"Unspecified"};

                var noEq = SignSymptom.NoEquivalent();

                foreach (var reaction in reactions)
                {
                    var react = reaction.Trim();

                    // Looks for an exact match first
                    var symptom = SignsAndSymptoms.FirstOrDefault(s => s.Name.EqualsI(react));
                    if (symptom == null)
                    {
                        // Falls back to the caller's translation table; when neither the catalog
                        // nor a translation matches, the constructor throws, so the caller must
                        // handle KeyNotFoundException.
                        symptom = translations?.FirstOrDefault(x => x.ForeignSymptom.EqualsI(react))?.RpmsSymptom;
                        if (symptom == null) throw new KeyNotFoundException("No RPMS Signs/Symptoms or valid translations exist for the foreign reaction '" + react + "'");
                        if (symptom.IEN == noEq.IEN) continue; // do not add this symptom to the patient record and move to the next symptom description
                    }

                    var patSymptom = new PatientSignSymptom(false){IEN = symptom.IEN, Symptom = symptom.Name};

                    // Deduplicates by symptom name, so "Rash, rash" resolves both terms to the
                    // same catalog name and adds only one entry.
                    if (AdverseReaction.SignsSymptoms.Any(x => x.Symptom == patSymptom.Symptom)) continue;

                    AdverseReaction.SignsSymptoms.Add(patSymptom);

                    // The most recently added symptom ends up selected, so its date and source
                    // editors show it.
                    SelectedPatientSignSymptom = patSymptom;

                    // EffectiveTime is copied as text only when present; otherwise the entry keeps
                    // its default date.
                    if (!string.IsNullOrEmpty(_sourceAdverseReactionViewModel.EffectiveTime))
                        patSymptom.DateEnteredText = _sourceAdverseReactionViewModel.EffectiveTime;

                    patSymptom.Source = InformationSources.FirstOrDefault(s => s.ToUpper() == "EXTERNAL SOURCE");
                }
            }

            // SearchText must be set before LoadARMatches, because its auto-select step looks up
            // SearchText rather than its argument.
            SearchText = search;

            // The recursive flag lets the initial search retry with narrowed text when nothing is
            // selected.
            LoadARMatches(search, true);

            // For existing allergies, clears the change flag that CanSave reads, so loading the
            // values alone does not enable Save.
            if (IsChange)
                AdverseReaction.ResetHasChanged();
        }

        #endregion

        #region Commands

        public ICommand AddSymptomCommand => GetCommand(obj => PatientSymptomAdd(), obj => CanAddPatientSymptom());

        public ICommand AllergySearchCommand =>
            GetCommand(obj => LoadARMatches(SearchText), obj => true);

        public ICommand ClearSymptomsCommand =>
            GetCommand(obj => PatientSymptomsClear(), obj => CanClearPatientSymptoms());

        public ICommand RemoveSymptomCommand =>
            GetCommand(obj => PatientSymptomRemove(), obj => CanRemovePatientSymptom());

        public ICommand CloseCommand => GetCommand(delegate { CloseCallback?.Invoke(); });

        /// <summary>
        /// On failure every reason is shown together and the dialog stays open; CloseCallback runs
        /// only after Save.
        /// </summary>
        public ICommand SaveCommand => GetCommand(delegate
        {
            if (Validate(out var errMsg))
            {
                Save();

                CloseCallback?.Invoke();
            }
            else
                MessageService.WarnMessage(
                    "This item cannot be saved for the following reason(s):\n\n" + errMsg,
                    "CIR - Unable to Save Allergy/Reaction");
        }, obj => CanSave());

        #endregion

        #region Properties

        /// <summary>
        /// Joins the two action texts with " | " only when both are non-empty; if either is empty,
        /// the other is shown alone.
        /// </summary>
        public string Actions =>
            string.IsNullOrEmpty(CcdaAction) ? RpmsAction :
            string.IsNullOrEmpty(RpmsAction) ? CcdaAction :
            RpmsAction + " | " + CcdaAction;

        public PatientAllergyRecord AdverseReaction { get; set; }

        /// <summary>
        /// These pass-through properties keep AdverseReaction as the only store of the entry's
        /// values, while raising notifications for the view.
        /// </summary>
        public InformationSource AgentInfoSource
        {
            get { return AdverseReaction.AgentInfoSource; }

            set
            {
                AdverseReaction.AgentInfoSource = value;

                NotifyPropertyChanged("AgentInfoSource");
            }
        }

        public ObservableCollection<ARMatchItemViewModel> ARMatchFileViewModels
        {
            get => _arMatchFileViewModels;

            set
            {
                _arMatchFileViewModels = value;

                NotifyPropertyChanged("ARMatchFileViewModels");
            }
        }

        public bool CanAdd { get; set; }

        public CausativeAgent CausativeAgent
        {
            get { return AdverseReaction.CausativeAgent; }

            set
            {
                AdverseReaction.CausativeAgent = value;

                NotifyPropertyChanged("CausativeAgent");
            }
        }

        public string CcdaAction => _ccdaActionCode.Text();

        /// <summary>
        /// The field is assigned before the check, so when RpmsActionCode's setter tests
        /// ExcludesCcdaCode against CcdaActionCode, it sees the new value.
        /// </summary>
        public CcdaActions CcdaActionCode
        {
            get => _ccdaActionCode;

            set
            {
                _ccdaActionCode = value;

                if (_ccdaActionCode.ExcludesRpmsCode())
                    RpmsActionCode = RpmsActions.ReviewedNoAction;

                NotifyPropertyChanged("CcdaActionCode");
                NotifyPropertyChanged("CcdaAction");
                NotifyPropertyChanged("Actions");
            }
        }

        public Action CloseCallback { get; set; }

        public string Comments
        {
            get { return AdverseReaction.CommentText; }

            set
            {
                AdverseReaction.CommentText = value;

                NotifyPropertyChanged("Comments");
            }
        }

        /// <summary>
        /// Read from AllergyRpcCalls on every access rather than cached here.
        /// </summary>
        public IList<AllergyEventType> EventCodes => AllergyRpcCalls.GetEventTypes();

        public AllergyEventType EventType
        {
            get { return AdverseReaction.EventType; }

            set
            {
                AdverseReaction.EventType = value;

                NotifyPropertyChanged("EventType");
            }
        }

        public IList<InformationSource> InformationSources => AllergyRpcCalls.GetInformationSources();

        /// <summary>
        /// True only when the constructor received an existing allergy; it controls the duplicate
        /// check in Validate and the id and agent handling in Save.
        /// </summary>
        public bool IsChange { get; set; }

        public bool IsNotChange => !IsChange;

        public IList<StringId> MonthList => _monthList;

        public bool NatureOfReactionEnabled
        {
            get => _natureOfReactionEnabled;

            set
            {
                _natureOfReactionEnabled = value;

                NotifyPropertyChanged("NatureOfReactionEnabled");
            }
        }

        public IList<NatureOfReaction> NaturesOfReaction => AllergyRpcCalls.GetNaturesOfReaction();

        public IList<ReactionType> Reactions => AllergyRpcCalls.GetReactions();

        public string RpmsAction => _rpmsActionCode.Text();

        /// <summary>
        /// A code that excludes the current CcdaActionCode blanks it, which also refreshes Actions
        /// through that setter.
        /// </summary>
        public RpmsActions RpmsActionCode
        {
            get => _rpmsActionCode;

            set
            {
                _rpmsActionCode = value;

                if (_rpmsActionCode.ExcludesCcdaCode(CcdaActionCode))
                    CcdaActionCode = CcdaActions.Blank;

                NotifyPropertyChanged("RpmsActionCode");
                NotifyPropertyChanged("RpmsAction");
                NotifyPropertyChanged("Actions");
            }
        }

        /// <summary>
        /// Setting SearchText does not search; only AllergySearchCommand, the constructor and item
        /// selection trigger LoadARMatches.
        /// </summary>
        public string SearchText
        {
            get => _searchText;

            set
            {
                _searchText = value;

                NotifyPropertyChanged("SearchText");
            }
        }

        public ARMatchItemViewModel SelectedARMatchItemViewModel { get; set; }

        public NatureOfReaction SelectedNatureOfReaction
        {
            get => _selectedNatureOfReaction;

            set
            {
                _selectedNatureOfReaction = value;

                NotifyPropertyChanged("SelectedNatureOfReaction");
            }
        }

        /// <summary>
        /// Raises every dependent property, so all detail editors rebind to the newly selected
        /// entry.
        /// </summary>
        public PatientSignSymptom SelectedPatientSignSymptom
        {
            get => _selectedPatientSignSymptom;

            set
            {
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
        /// With nothing selected, the getter shows the host's current time and the setter does
        /// nothing; each write rebuilds the list so the edited row is redrawn.
        /// </summary>
        public DateTime? SelectedPatientSignSymptomDateEntered
        {
            get
            {
                DateTime? dateEntered = Session.HostDateTime;

                if (SelectedPatientSignSymptom != null)
                    dateEntered = SelectedPatientSignSymptom.DateEntered;

                return dateEntered;
            }

            set
            {
                if (SelectedPatientSignSymptom != null)
                {
                    SelectedPatientSignSymptom.DateEntered = value;

                    NotifyPropertyChanged("SelectedPatientSignSymptomDateEntered");
                    NotifyPropertyChanged("SelectedPatientSignSymptomDateEnteredYear");
                    NotifyPropertyChanged("SelectedPatientSignSymptomDateEnteredMonth");

                    UpdateSelectedPatientSignSymptomsList();
                }
            }
        }

        /// <summary>
        /// The year picker's upper bound is the host's current year.
        /// </summary>
        public int SelectedPatientSignSymptomDateEnteredMaxYear => Session.HostDateTime.Year;

        /// <summary>
        /// The setter rebuilds the date with only the month replaced; for example, day 15 of month
        /// 3 with month Id 7 becomes day 15 of month 7, same year and time; a day past the new
        /// month's end becomes its last day (31 January with month Id 2 gives 28 or 29 February).
        /// </summary>
        public StringId SelectedPatientSignSymptomDateEnteredMonth
        {
            get
            {
                if (SelectedPatientSignSymptomDateEntered.HasValue)
                    return
                        MonthList
                            .FirstOrDefault(
                                dt => dt.Id == SelectedPatientSignSymptomDateEntered.Value.Month);

                return MonthList.FirstOrDefault(
                    dt => dt.Id == Session.HostDateTime.Month);
            }

            set
            {
                // A selected entry with no date starts from the host time before its month is
                // replaced.
                if (!SelectedPatientSignSymptomDateEntered.HasValue)
                    SelectedPatientSignSymptomDateEntered = Session.HostDateTime;

                SelectedPatientSignSymptomDateEntered = new DateTime(SelectedPatientSignSymptomDateEntered.Value.Year,
                    (int) value.Id, Math.Min(SelectedPatientSignSymptomDateEntered.Value.Day,
                        DateTime.DaysInMonth(SelectedPatientSignSymptomDateEntered.Value.Year, (int) value.Id)),
                    SelectedPatientSignSymptomDateEntered.Value.Hour, SelectedPatientSignSymptomDateEntered.Value.Minute,
                    SelectedPatientSignSymptomDateEntered.Value.Second,
                    SelectedPatientSignSymptomDateEntered.Value.Millisecond);
            }
        }

        /// <summary>
        /// Like the month property, the setter keeps every other part of the date and replaces only
        /// the year (29 February becomes the 28th in a year without it).
        /// </summary>
        public int SelectedPatientSignSymptomDateEnteredYear
        {
            get
            {
                if (SelectedPatientSignSymptomDateEntered.HasValue)
                    return SelectedPatientSignSymptomDateEntered.Value.Year;

                return Session.HostDateTime.Year;
            }

            set
            {
                if (!SelectedPatientSignSymptomDateEntered.HasValue)
                    SelectedPatientSignSymptomDateEntered = Session.HostDateTime;

                SelectedPatientSignSymptomDateEntered = new DateTime(value,
                    SelectedPatientSignSymptomDateEntered.Value.Month, Math.Min(SelectedPatientSignSymptomDateEntered.Value.Day,
                        DateTime.DaysInMonth(value, SelectedPatientSignSymptomDateEntered.Value.Month)),
                    SelectedPatientSignSymptomDateEntered.Value.Hour, SelectedPatientSignSymptomDateEntered.Value.Minute,
                    SelectedPatientSignSymptomDateEntered.Value.Second,
                    SelectedPatientSignSymptomDateEntered.Value.Millisecond);
            }
        }

        /// <summary>
        /// The setter flips the flag on the selected entry, then refreshes both the precise and
        /// imprecise views and the list.
        /// </summary>
        public bool SelectedPatientSignSymptomIsImpreciseDate
        {
            get => SelectedPatientSignSymptom != null && SelectedPatientSignSymptom.IsImpreciseDate;

            set
            {
                if (SelectedPatientSignSymptom != null)
                    SelectedPatientSignSymptom.IsImpreciseDate = value;

                NotifyPropertyChanged("SelectedPatientSignSymptom");
                NotifyPropertyChanged("SelectedPatientSignSymptomDateEntered");
                NotifyPropertyChanged("SelectedPatientSignSymptomIsImpreciseDate");
                NotifyPropertyChanged("SelectedPatientSignSymptomIsPreciseDate");

                UpdateSelectedPatientSignSymptomsList();
            }
        }

        public bool SelectedPatientSignSymptomIsPreciseDate => !SelectedPatientSignSymptomIsImpreciseDate;

        /// <summary>
        /// Locked entries cannot be edited, removed or cleared; this flag disables their detail
        /// editors.
        /// </summary>
        public bool SelectedPatientSignSymptomOptionsEnabled
        {
            get
            {
                var optionsEnabled = SelectedPatientSignSymptom != null;

                if (optionsEnabled)
                    optionsEnabled = !SelectedPatientSignSymptom.IsLocked;

                return optionsEnabled;
            }
        }

        /// <summary>
        /// Changing the source rebuilds the list so the row shows the new value.
        /// </summary>
        public InformationSource SelectedPatientSignSymptomSource
        {
            get => SelectedPatientSignSymptom == null ? null : SelectedPatientSignSymptom.Source;

            set
            {
                if (SelectedPatientSignSymptom != null) SelectedPatientSignSymptom.Source = value;

                NotifyPropertyChanged("SelectedPatientSignSymptomSource");

                UpdateSelectedPatientSignSymptomsList();
            }
        }

        public ReactionType SelectedReaction
        {
            get => AdverseReaction.Reaction;

            set
            {
                AdverseReaction.Reaction = value;

                NotifyPropertyChanged("SelectedReaction");
            }
        }

        public SignSymptom SelectedSignSymptom
        {
            get => _selectedSignSymptom;

            set
            {
                _selectedSignSymptom = value;

                NotifyPropertyChanged("SelectedSignSymptom");
            }
        }

        /// <summary>
        /// Replaced only through LoadSignsAndSymptoms, which saves and restores the selection
        /// around the swap.
        /// </summary>
        public ObservableCollection<SignSymptom> SignsAndSymptoms
        {
            get { return _signsAndSymptoms; }

            set
            {
                _signsAndSymptoms = value;

                NotifyPropertyChanged("SignsAndSymptoms");
            }
        }

        public bool SignsAndSymptomsListLoading
        {
            get => _signsAndSymptomsListLoading;

            set
            {
                _signsAndSymptomsListLoading = value;

                NotifyPropertyChanged("SignsAndSymptomsListLoading");
            }
        }

        /// <summary>
        /// This is the record's own collection, so adding or removing here changes AdverseReaction
        /// directly.
        /// </summary>
        public ObservableCollection<PatientSignSymptom> SignsSymptoms => AdverseReaction.SignsSymptoms;

        /// <summary>
        /// An empty value does not start the timer, so clearing the box keeps the current catalog
        /// selection.
        /// </summary>
        public string SignSymptomSearch
        {
            get => _signSymptomSearch;

            set
            {
                _signSymptomSearch = value;

                NotifyPropertyChanged("SignSymptomSearch");

                if (!string.IsNullOrEmpty(value)) SignStartTimer();
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Catalog entries with IsSelectable false can be highlighted but not added.
        /// </summary>
        public bool CanAddPatientSymptom()
        {
            var canAdd = SelectedSignSymptom != null;

            if (canAdd) canAdd = SelectedSignSymptom.IsSelectable;

            return canAdd;
        }

        /// <summary>
        /// Enabled when at least one unlocked entry exists, since Clear removes only unlocked ones.
        /// </summary>
        public bool CanClearPatientSymptoms()
        {
            return AdverseReaction.SignsSymptoms.Count(ss => !ss.IsLocked) > 0;
        }

        public bool CanRemovePatientSymptom()
        {
            var canRemove = SelectedPatientSignSymptom != null;

            if (canRemove)
                canRemove = !SelectedPatientSignSymptom.IsLocked;

            return canRemove;
        }

        /// <summary>
        /// Save stays disabled until the record reports a change.
        /// </summary>
        private bool CanSave()
        {
            return AdverseReaction.HasChanged;
        }

        /// <summary>
        /// A symptom whose name is already listed is skipped silently; a new entry is dated with
        /// the host time and becomes the selection.
        /// </summary>
        public void PatientSymptomAdd()
        {
            if (AdverseReaction.SignsSymptoms.Count(ss => ss.Symptom == SelectedSignSymptom.Name) == 0)
            {
                var newPatientSignSymptom = new PatientSignSymptom(false)
                {
                    IEN = SelectedSignSymptom.IEN,
                    Symptom = SelectedSignSymptom.Name,
                    DateEntered = Session.HostDateTime
                };

                AdverseReaction.SignsSymptoms.Add(newPatientSignSymptom);

                SelectedPatientSignSymptom = newPatientSignSymptom;
            }
        }

        public void PatientSymptomRemove()
        {
            if (AdverseReaction.SignsSymptoms.Contains(SelectedPatientSignSymptom))
            {
                AdverseReaction.SignsSymptoms.Remove(SelectedPatientSignSymptom);

                SelectedPatientSignSymptom = null;
            }
        }

        /// <summary>
        /// Iterates a ToList snapshot, because removing from the collection while enumerating the
        /// lazy Where would throw; locked entries remain.
        /// </summary>
        public void PatientSymptomsClear()
        {
            foreach (var ss in AdverseReaction.SignsSymptoms.Where(ss => !ss.IsLocked).ToList())
                AdverseReaction.SignsSymptoms.Remove(ss);

            // The selection is kept only if it survived the clear.
            if (!AdverseReaction.SignsSymptoms.Contains(SelectedPatientSignSymptom))
                SelectedPatientSignSymptom = null;
        }

        /// <summary>
        /// Items carrying -999 as IEN or ParentIEN are ignored, and so are deselection events; a
        /// real pick sets the agent, the search text and the reaction.
        /// </summary>
        private void ARMatchItemViewModel_ItemSelected(ARMatchItemViewModel vm)
        {
            if (vm.Model.IEN != -999 && vm.Model.ParentIEN != -999)
                if (vm.IsSelected)
                {
                    CausativeAgent = vm.CausativeAgent;

                    SelectedARMatchItemViewModel = vm;

                    SearchText = CausativeAgent.Text;

                    SelectedReaction = vm.Reaction;
                }
        }

        /// <summary>
        /// Month names follow the current culture's "MMMM" format; the year is used only to build a
        /// valid date.
        /// </summary>
        private void InitializeMonthList()
        {
            var yr = Session.HostDateTime.Year;

            for (var i = 1; i <= 12; i++) _monthList.Add(new StringId(new DateTime(yr, i, 1).ToString("MMMM"), i));
        }

        /// <summary>
        /// Builds a three-level tree: a header node, then the items whose ParentIEN is -999, then
        /// the other items under the child whose IEN equals their ParentIEN. Items with a null
        /// ParentIEN, or whose parent is not found, are left out.
        /// </summary>
        private void LoadARMatches(string searchText, bool doRecursiveSearch = false)
        {
            if (!string.IsNullOrEmpty(searchText))
            {
                // Cleared first so that the checks below detect only a selection made during this
                // load.
                SelectedARMatchItemViewModel = null;

                _arMatchFiles = AllergyRpcCalls.GetMatchingAllergies(searchText.Trim());

                var arMatchFileViewModels = new ObservableCollection<ARMatchItemViewModel>();

                var arMatchFiles =
                    new ARMatchItemViewModel(new ARMatchItemModel("{0} matches found"));
                arMatchFiles.OnItemSelected += ARMatchItemViewModel_ItemSelected;
                arMatchFileViewModels.Add(arMatchFiles);

                foreach (var arMatchItemFile in _arMatchFiles.Where(i => i.ParentIEN != null && i.ParentIEN.Value == -999))
                {
                    var newArMatchItemFile = arMatchFiles.ChildAdd(arMatchItemFile);
                    newArMatchItemFile.OnItemSelected += ARMatchItemViewModel_ItemSelected;
                }

                foreach (var arMatchItem in _arMatchFiles.Where(i => i.ParentIEN != null && i.ParentIEN.Value != -999))
                {
                    var parent = arMatchFileViewModels[0].ChildFind(arMatchItem.ParentIEN.Value);

                    if (parent != null)
                    {
                        var newArMatchItem = parent.ChildAdd(arMatchItem);
                        newArMatchItem.OnItemSelected += ARMatchItemViewModel_ItemSelected;
                    }
                }

                ARMatchFileViewModels = arMatchFileViewModels;

                // SelectedARMatchItemViewModel is assigned only in
                // ARMatchItemViewModel_ItemSelected, so the check below sees a match only if
                // selecting the found item ran that handler.
                if (SelectedARMatchItemViewModel == null)
                {
                    ARMatchItemViewModel found = null;

                    foreach (var file in ARMatchFileViewModels[0].Children)
                    {
                        // Looks up SearchText rather than the searchText argument, so recursive
                        // rounds widen the result tree while still looking for the original text.
                        found = file.ChildFind(SearchText);

                        if (found != null) break;
                    }

                    if (found != null)
                        found.IsSelected = true;
                }

                // Narrows the text and retries: "<Penicillin>" becomes "Penicillin"; in "Foo <Bar>
                // baz" the bracketed "<Bar>" is kept, then stripped next round. Otherwise the last
                // word is dropped, so "Amoxicillin oral tablet" becomes "Amoxicillin oral", then
                // "Amoxicillin", then stops.
                if (SelectedARMatchItemViewModel == null && doRecursiveSearch)
                {
                    var start = searchText.IndexOf("<", StringComparison.Ordinal);
                    var end = searchText.IndexOf(">", StringComparison.Ordinal);
                    var lastSpace = searchText.LastIndexOf(" ", StringComparison.Ordinal);
                    var toSearch = string.Empty;

                    if (searchText.StartsWith("<") && searchText.EndsWith(">"))
                    {
                        toSearch = searchText.TrimStart('<').TrimEnd('>');
                    }
                    else
                    {
                        if (start > -1 && end > -1) toSearch = searchText.Substring(start, end - start + 1);
                        else if (lastSpace > -1) toSearch = searchText.Substring(0, lastSpace + 1).Trim();
                    }

                    if (!string.IsNullOrEmpty(toSearch)) LoadARMatches(toSearch, true);
                }
            }
        }

        /// <summary>
        /// Clears the selection before swapping the catalog, then reassigns the same instance.
        /// </summary>
        private void LoadSignsAndSymptoms()
        {
            var selectedSi = SelectedSignSymptom;

            SelectedSignSymptom = null;

            SignsAndSymptoms = AllergyRpcCalls.GetAllSignsAndSymptoms(true, true, true);

            SelectedSignSymptom = selectedSi;
        }

        /// <summary>
        /// Resolves the allergy id: "0" for new entries; for edits, the existing id. For imported
        /// entries, a reconciled row with the same causative agent (case-insensitive) supplies the
        /// id. Every reconciled row is also stamped with the source's CdaImageIen.
        /// </summary>
        private void Save()
        {
            var allergyId = "";
            var cdaImageIen = "";

            if (_rpmsAdverseViewModel != null)
                allergyId = IsChange ? _rpmsAdverseViewModel.AllergyId : "0";

            if (_sourceAdverseReactionViewModel != null)
            {
                cdaImageIen = _sourceAdverseReactionViewModel.CdaImageIen;

                foreach (var rad in _reconciledAdverseViewModelList)
                {
                    rad.CdaImageIen = _sourceAdverseReactionViewModel.CdaImageIen;

                    // If there is an RPMS allergy for the source's causative agent then the ID needs to be used otherwise the record won't be saved
                    if (rad.CausativeAgent.ToUpper() == _sourceAdverseReactionViewModel.CausativeAgent.ToUpper())
                        _sourceAdverseReactionViewModel.AllergyId = rad.AllergyId;
                }

                allergyId = IsChange ? _sourceAdverseReactionViewModel.AllergyId : "0";

                _sourceAdverseReactionViewModel.CcdaAction = CcdaActionCode;
            }

            ReconciledAdverseViewModel viewModel = null;

            // Empty and "0" ids skip the id lookup and go straight to matching by causative agent.
            if (!string.IsNullOrEmpty(allergyId) && allergyId != "0")
                viewModel = _reconciledAdverseViewModelList.FirstOrDefault(a => a.AllergyId == allergyId);

            if (viewModel == null)
                viewModel = _reconciledAdverseViewModelList.FirstOrDefault(a => 
                    AllergyRpcCalls.CausativesMatch(a.CausativeAgent, CausativeAgent.Text));

            var exists = viewModel != null;

            if (!exists) viewModel = new ReconciledAdverseViewModel();

            // Only new entries set the agent, so editing an existing row never renames its agent.
            if (!IsChange)
            {
                viewModel.CausativeAgent = CausativeAgent.Text;

                viewModel.CausativeAgentObject = CausativeAgent;
            }

            viewModel.AllergyId = allergyId;
            viewModel.ARMatchItem = SelectedARMatchItemViewModel;
            viewModel.Comments = Comments;
            viewModel.Source = AgentInfoSource.Str;
            viewModel.RpmsActionCode = RpmsActionCode;
            viewModel.CcdaActionCode = CcdaActionCode;
            viewModel.Status = "ACTIVE";
            // Written as name plus "(id)", the form the constructor splits when restoring; for
            // example "Allergy(0)" for a new entry.
            viewModel.Event = EventType.Name + "(" + allergyId + ")";
            viewModel.EventType = EventType;
            viewModel.CdaImageIen = cdaImageIen;
            viewModel.PatientSignsAndSymptoms = SignsSymptoms.ToList();
            viewModel.Reaction = SelectedReaction;
            viewModel.SignsSymptoms = string.Empty;

            // Builds a comma-separated summary, for example "Rash, Hives", with no leading
            // separator.
            foreach (var s in SignsSymptoms)
                viewModel.SignsSymptoms += (string.IsNullOrEmpty(viewModel.SignsSymptoms) ? "" : ", ") + s.Symptom;

            // Matched rows were edited in place above; only an unmatched entry is appended.
            if (!exists) _reconciledAdverseViewModelList.Add(viewModel);
        }

        /// <summary>
        /// Prefix search that drops one trailing character at a time until some name starts with
        /// it; for example "rashx" finds nothing, then "rash" matches "Rash". Empty input skips the
        /// loop.
        /// </summary>
        private void SearchSignsSymptomsList(string value, bool isFirstCall = true)
        {
            var search = value;

            SignSymptom first = null;

            while (search.Length > 0 && first == null)
            {
                first = SignsAndSymptoms.FirstOrDefault(ss => ss.Name.ToUpper().StartsWith(search.ToUpper()));

                if (first == null) search = search.Substring(0, search.Length - 1);
            }

            // While the catalog is still loading, it requests one targeted load and retries once;
            // isFirstCall false stops further retries, and the selection is then set even if
            // empty.
            if (first == null && SignsAndSymptomsListLoading && isFirstCall)
            {
                AllergyRpcCalls.LoadSignsAndSymptoms(value);

                SearchSignsSymptomsList(value, false);
            }
            else
                SelectedSignSymptom = first;
        }

        private void SignDoSearch()
        {
            SearchSignsSymptomsList(SignSymptomSearch);
        }

        /// <summary>
        /// Stopping first makes each keystroke reset the delay rather than queue another search.
        /// </summary>
        private void SignStartTimer()
        {
            _signSearchDelayTimer.Stop();

            _signSearchDelayTimer.Start(TimeSpan.FromMilliseconds(_signSearchDelayMs), SignDoSearch);
        }

        /// <summary>
        /// Clearing and re-adding the same items makes the bound list re-read each row after a
        /// field edit. Reassigning the saved selection restores it and re-raises all dependent
        /// notifications.
        /// </summary>
        private void UpdateSelectedPatientSignSymptomsList()
        {
            var pss = SelectedPatientSignSymptom;

            var list = SignsSymptoms.ToList();

            SignsSymptoms.Clear();

            list.ForEach(item => SignsSymptoms.Add(item));

            SelectedPatientSignSymptom = pss;
        }

        /// <summary>
        /// Every update reloads the catalog, and the Done event ends both the subscription and the
        /// loading state.
        /// </summary>
        private void UpdateSignsAndSymptomsHandler(object sender, SignsSymptomsUpdatedEventArgs e)
        {
            LoadSignsAndSymptoms();

            if (e.Done)
            {
                AllergyRpcCalls.OnSignsAndSymptomsUpdated -= UpdateSignsAndSymptomsHandler;
                SignsAndSymptomsListLoading = false;
            }
        }

        /// <summary>
        /// NoKnownAllergies skips every check. A duplicate new entry fails at once with that single
        /// message, unless CanAdd (the agent's row was marked do not add); otherwise all missing-field
        /// messages are collected one per line, so a missing reaction and no signs give two lines.
        /// </summary>
        private bool Validate(out string errMsg)
        {
            errMsg = string.Empty;

            if (AdverseReaction.NoKnownAllergies)
                return true;
            
            if (!IsChange && !CanAdd && CausativeAgent != null)
                if (AllergyRpcCalls.AdverseReactionExists(CausativeAgent.Text, _reconciledAdverseViewModelList))
                {
                    errMsg = "An entry already exists for " + CausativeAgent.Text + ".";

                    return false;
                }

            if (CausativeAgent == null) errMsg += (string.IsNullOrEmpty(errMsg) ? "" : "\n") + "A causative agent must be specified.";
            if (SelectedReaction == null) errMsg += (string.IsNullOrEmpty(errMsg) ? "" : "\n") + "A reaction type must be entered.";
            if (EventType == null) errMsg += (string.IsNullOrEmpty(errMsg) ? "" : "\n") + "An event code must be specified.";
            if (AgentInfoSource == null) errMsg += (string.IsNullOrEmpty(errMsg) ? "" : "\n") + "An information source was not given for the causative agent.";
            if (SignsSymptoms.Count == 0) errMsg += (string.IsNullOrEmpty(errMsg) ? "" : "\n") + "At least one sign/symptom must be selected.";

            return string.IsNullOrEmpty(errMsg);
        }

        #endregion
    }
}
