/*
 * Backs the dialog where a clinician marks the selected problems as POVs for the current
 * encounter, or as inpatient diagnoses on inpatient visits. It also picks an E&M level of service
 * and edits the education, visit instruction, care plan, goal note and OB note data attached to
 * those problems. The constructor fills a fixed E&M table and reads any CPT code already on the
 * visit. ExistingPOVs loads the saved POVs once and copies their flags onto the matching
 * ProblemViewModels. UpdateInstructions writes changed text at once through ProblemRepos and
 * registers each write with RPCChangeManager, so CancelCommand can offer a rollback. SaveCommand
 * defers the CPT, POV and education writes to Save and SavePOVs, which share the cached POV list,
 * the original CPT code and the rollback flag.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using NORVOTRO.Base;
using NORVOTRO.Interface.ViewModel;
using NORVOTRO.Model;
using NORVOTRO.Model.Repository;
using NORVOTRO.Util;
using NORVOTRO.View;
using BEHESigService;
using CIA_CSS;
using CSS_Encounter;
using CSS_Patient;
using MSC.VC.Common;
using MSC.VC.WPF.Controls.Dialog;
using String = System.String;

namespace NORVOTRO.ViewModel {

    public class POVViewModel : BaseViewModel, ISaveCommandProvider {
        /// <summary>
        /// Each read asks VCInit for the session; here it is only used to stamp HostDateTime on
        /// treatment records.
        /// </summary>
        private ICSS_Session Session {
            get { return VCInit.VCSession(); }
        }

        /// <summary>
        /// A new NewEncounter is constructed on every read, so IEN, ProviderIEN and IsInpatient are
        /// each taken from a fresh instance rather than one held by this view model.
        /// </summary>
        private NewEncounter Encounter {
            get { return new NewEncounter(); }
        }

        /// <summary>
        /// Supplies the patient Handle passed to the E&amp;M CPT lookup and save calls.
        /// </summary>
        private ICSS_Patient Patient {
            get { return VCInit.VCPatient(); }
        }
        
        /// <summary>
        /// Resolved by ProgID when the instance is created, before the constructor body runs; the
        /// constructor registers its group and types, and Save calls Review(false) after unchecked
        /// POVs have been removed.
        /// </summary>
        public readonly ESigService ESig = (ESigService)VCInit.VCSession().FindServiceByProgID ("BEHESigService.ESigService");

        /// <summary>
        /// Holds the complete E&amp;M table of ten entries, five per patient type; the UI only sees
        /// the subset copied into EMLevelOfServiceListFiltered, while EMGetCPTCode searches this
        /// full list.
        /// </summary>
        private readonly List<EMLevelOfServiceViewModel> _emLevelOfServiceList = new List<EMLevelOfServiceViewModel>();

        /// <summary>
        /// Maps each readiness term to its IEN cast to int, plus a blank entry mapped to 0; its
        /// keys become ReadinessStrings.
        /// </summary>
        private readonly Dictionary<string, int> _readinessDic = new Dictionary<string, int> ();
        private ObservableCollection<EMLevelOfServiceViewModel> _emLevelOfServiceListFiltered = new ObservableCollection<EMLevelOfServiceViewModel>();
        /// <summary>
        /// Re-entrancy guard for HandleSelectedEMLevelOfServiceChanged, which is called back again
        /// whenever it clears another entry's selection.
        /// </summary>
        private bool _emProcessing;
        private SecurityKeys _emSecurityKeys;
        private bool _hasAnyEducation;
        /// <summary>
        /// Null means the saved POVs have not been loaded for this visit yet; see ExistingPOVs and
        /// TryToDeletePOVs.
        /// </summary>
        private IList<POVRecord> _existingPOVs;

        private ProblemViewModel _primaryPOVProblemViewModel;
        private IList<ReadinessRecord> _readinessRecords = new ObservableCollection<ReadinessRecord>();
        private List<string> _readinessStrings = new List<string>();
        private EMLevelOfServiceViewModel _highlightedEMLevel;

        /// <summary>
        /// Set only when the CPT code read from the server matches an entry in the table;
        /// EMSaveCPTCode compares against its Str and sends its SIEN as the update type.
        /// </summary>
        private StringId _originalCPTCode;



        public readonly MainViewModel MVM;
        /// <summary>
        /// Three states: null means RollbackHasBeenCompleted is worked out again from ChangeManager
        /// on its next read.
        /// </summary>
        private bool? _rollbackHasBeenCompleted;
        private EMPatientType _selectedPatientType;
        private ProblemViewModel _selectedProblemViewModel;

        private ObservableCollection<ProblemViewModel> _problemViewModels = new ObservableCollection<ProblemViewModel>();

        /// <summary>
        /// Setting VisitContext here already calls EMGetCPTCode, but the E&amp;M table is still
        /// empty at that point, so nothing can match; the call at the end of the constructor is the
        /// one that selects the saved level.
        /// </summary>
        public POVViewModel(MainViewModel mvmodel, VisitContext visitContext) {
           
            MVM = mvmodel;
            VisitContext = visitContext;

            // Registration happens for every new instance; the same name, with its trailing space,
            // is used for the group and all four types.
            ESig.RegisterGroup("POV ");
            ESig.RegisterType(815, "POV ");
            ESig.RegisterType(818, "POV ");
            ESig.RegisterType(816, "POV ");
            ESig.RegisterType(817, "POV ");
            
            // Dictionary.Add throws ArgumentException on a repeated key, so the repository's
            // readiness terms must be unique and none of them may be the blank string added next.
            foreach (var rr  in ProblemRepos.ReadinessRecords)
            {
                _readinessDic.Add(rr.Term, (int)rr.IEN);
            } 
            
            // The blank key lets the user pick no readiness; it maps to IEN 0.
            _readinessDic.Add("", 0);
            ComprehensionLevels = new ObservableCollection<String> ();
            // The collection created on the previous line is replaced at once by the repository's
            // collection, and the blank choice is then appended to that returned collection.
            ComprehensionLevels = ProblemRepos.GetComprehensionLevels();
            ComprehensionLevels.Add("");
            // The change manager is built over MainViewModel's selected problems; it records each
            // immediate write for rollback and reports which instructions and educations have
            // changed.
            ChangeManager  = new RPCChangeManager (mvmodel.SelectedProblemViewModels);
            // The EMSecurityKeys setter raises EMVisible and EMEnabled, so the E&M section updates
            // as soon as the keys arrive.
            EMSecurityKeys = ProblemRepos.CheckSecurity("BGO DISABLE E&M EDITING", "BGOZ VCPT EDIT");


            // Every entry gets HandleSelectedEMLevelOfServiceChanged as its callback, which keeps
            // at most one entry in the shown list selected.
            _emLevelOfServiceList.Add( new EMLevelOfServiceViewModel (
                new EMLevelOfService(EMPatientType.NewPatient, "Problem Focused", "Straightforward", "10 min", "99201", HandleSelectedEMLevelOfServiceChanged)));
            _emLevelOfServiceList.Add(new EMLevelOfServiceViewModel (
                new EMLevelOfService(EMPatientType.NewPatient, "Expanded", "Straightforward", "20 min", "99202", HandleSelectedEMLevelOfServiceChanged)));
            _emLevelOfServiceList.Add(new EMLevelOfServiceViewModel (
                new EMLevelOfService(EMPatientType.NewPatient, "Detailed", "Low", "30 min", "99203", HandleSelectedEMLevelOfServiceChanged)));
            _emLevelOfServiceList.Add( new EMLevelOfServiceViewModel (
                new EMLevelOfService(EMPatientType.NewPatient, "Comprehensive", "Moderate", "45 min", "99204", HandleSelectedEMLevelOfServiceChanged)));
            _emLevelOfServiceList.Add(new EMLevelOfServiceViewModel (
                new EMLevelOfService(EMPatientType.NewPatient, "Comprehensive", "High", "60 min", "99205", HandleSelectedEMLevelOfServiceChanged)));
            _emLevelOfServiceList.Add( new EMLevelOfServiceViewModel (
                new EMLevelOfService(EMPatientType.EstablishedPatient, "Brief", "Nurse Visit", "5 min", "99211", HandleSelectedEMLevelOfServiceChanged)));
            _emLevelOfServiceList.Add(new EMLevelOfServiceViewModel (
                new EMLevelOfService(EMPatientType.EstablishedPatient, "Problem Focused", "Straightforward", "10 min", "99212", HandleSelectedEMLevelOfServiceChanged)));
            _emLevelOfServiceList.Add(new EMLevelOfServiceViewModel (
                new EMLevelOfService(EMPatientType.EstablishedPatient, "Expanded", "Low", "15 min", "99213", HandleSelectedEMLevelOfServiceChanged)));
            _emLevelOfServiceList.Add( new EMLevelOfServiceViewModel (
                new EMLevelOfService(EMPatientType.EstablishedPatient, "Detailed", "Moderate", "25 min", "99214", HandleSelectedEMLevelOfServiceChanged)));
            _emLevelOfServiceList.Add(new EMLevelOfServiceViewModel (
                new EMLevelOfService(EMPatientType.EstablishedPatient, "Comprehensive", "High", "40 min", "99215", HandleSelectedEMLevelOfServiceChanged)));
            
            // Set only after the table is full, because the setter builds the filtered list from
            // it; EMGetCPTCode may then switch the type, for example to NewPatient when the saved
            // code is 99203.
            SelectedPatientType = EMPatientType.EstablishedPatient;
            EMGetCPTCode();
        }

        /// <summary>
        /// Passed straight through from the repository with no local copy.
        /// </summary>
        public ObservableCollection<string> AsthmaControls {
            get {
                return ProblemRepos.AsthmaControls;
            }
        }

        /// <summary>
        /// The command reads SelectedProblemViewModel.Problem, so a problem must be selected before
        /// it runs; CanExecute is always true.
        /// </summary>
        public ICommand AddTreatmentCommand {
            get {
                return GetCommand ("AddTreatmentCommand",
                                   cp =>  {
                                              var aTreatment = new TreatmentRecord {
                                                                                   ProblemIEN =  SelectedProblemViewModel.Problem.IEN
                                                                                   };
                                              
                                              var treatmentSelectViewModel = new TreatmentSelectViewModel {Treatment = aTreatment,  Title = "Treatment/Regimen", Problem = SelectedProblemViewModel.Problem };
                                              var dlg = new TreatmentSelectView {Context = treatmentSelectViewModel};

                                              // The dialog is closed first; a null result means
                                              // the user cancelled and nothing is written.
                                              treatmentSelectViewModel.CloseCallback = (treatmentRecords) => {
                                                  dlg.Close ();
                                                      if (treatmentRecords != null) {
                                                          var updateList = new List<TreatmentRecord> ();
                                                          // Every returned record is stamped with the problem,
                                                          // visit, provider and host time before it is sorted
                                                          // into updateList.
                                                          foreach (var treatmentRecord in treatmentRecords) {
                                                                   treatmentRecord.ProblemIEN = SelectedProblemViewModel.Problem.IEN;
                                                                   treatmentRecord.VisitIEN = Encounter.IEN;
                                                                   treatmentRecord.ProviderIEN = Encounter.ProviderIEN;
                                                                   treatmentRecord.EnteredDate = Session.HostDateTime;

                                                              // Sorting rules: a selected record is kept; an
                                                              // unselected record already saved (IEN not 0) is
                                                              // flagged Delete and kept so it can be removed; an
                                                              // unselected new record (IEN 0) is dropped.
                                                              if(treatmentRecord.IsSelected) {
                                                                  updateList.Add (treatmentRecord);
                                                              } 
                                                              if( !treatmentRecord.IsSelected && treatmentRecord.IEN != 0) {
                                                                   treatmentRecord.Delete = true;
                                                                   updateList.Add(treatmentRecord);
                                                              }
                                                              // A record that is both selected and flagged Delete
                                                              // has the flag cleared; the Contains check stops it
                                                              // being added a second time, since the first branch
                                                              // already added it.
                                                              if (treatmentRecord.Delete && treatmentRecord.IsSelected) {
                                                                  //there can be some weird situations where doc selects user region then switches to 'CPRS list 50054' 
                                                                  //in which case user-selected might appear as unselected, so don't delete
                                                                  treatmentRecord.Delete = false;
                                                                  if (!updateList.Contains(treatmentRecord)) updateList.Add (treatmentRecord);
                                                              }
                                             

                                                          }
                                                          if (updateList.Count > 0) 
                                                          {
                                                              // ProcessTreatments deletes flagged or blank records
                                                              // and removes them from the list, so
                                                              // SelectedTreatments receives only the records that
                                                              // were kept or added.
                                                              ProcessTreatments(ref updateList);
                                                              SelectedProblemViewModel.SelectedTreatments = updateList;
                                                          }
                                                      }
                                              };

                                              // ShowDialog blocks until the dialog closes; the
                                              // close callback above runs before this call
                                              // returns.
                                              dlg.ShowDialog ();
                                          }, cp => true);
            }
        }

        public bool ApplyToAllEducations { get; set; }

        /// <summary>
        /// Shows Rollback2View when a rollback has not been done or the change manager still holds
        /// actions, then closes with false whatever the user picked there; otherwise it resets the
        /// rollback flag to null and closes with true.
        /// </summary>
        public ICommand CancelCommand {
            get {
                return GetCommand (
                    "CancelCommand",
                    _ => {
                             try {
                                 if (!RollbackHasBeenCompleted || ChangeManager.RescindableActions.Count > 0) {
                                     var dlg = new Rollback2View { DataContext = this };
                                     dlg.ShowDialog ();
                                     CloseCallback (false);
                                 } else {
                                     _rollbackHasBeenCompleted = null;
                                     CloseCallback (true);
                                 }

                             } catch (Exception ex) {
                                 // Errors are shown in a WinForms message box and not rethrown, so
                                 // the dialog stays open.
                                 System.Windows.Forms.MessageBox.Show (ex.Message);
                             }
                         }, _ => true);
            }
        }

        public RPCChangeManager ChangeManager { get; set; }

      

        public Action<bool> CloseCallback { get; set; }

        public ObservableCollection<string> ComprehensionLevels { get; set; }

        /// <summary>
        /// Editable only when the section is visible and the keys are not view-only.
        /// </summary>
        public bool EMEnabled {
            get {
                return EMVisible && !EMSecurityKeys.IsViewOnly;
            }
        }

        public ObservableCollection<EMLevelOfServiceViewModel> EMLevelOfServiceListFiltered {
            get {
                return _emLevelOfServiceListFiltered;
            }
            // The setter replaces the whole collection, so bound lists rebind to a new instance
            // rather than seeing item changes.
            private set {
                _emLevelOfServiceListFiltered = value;
                NotifyPropertyChanged ("EMLevelOfServiceListFiltered");
            }
        }

        /// <summary>
        /// EMVisible and EMEnabled are notified too because both are computed from these keys;
        /// EMSecurityKeys must be set before either is read.
        /// </summary>
        public SecurityKeys EMSecurityKeys {
            get {
                return _emSecurityKeys;
            }
            set {
                _emSecurityKeys = value;
                NotifyPropertyChanged ("EMSecurityKeys");
                NotifyPropertyChanged ("EMVisible");
                NotifyPropertyChanged("EMEnabled");
            }
        }

        /// <summary>
        /// Three outcomes: nothing highlighted gives a warning, an empty name from the repository
        /// gives an error, and otherwise the code and its long name are shown.
        /// </summary>
        public ICommand EMShowCPTLongNameCommand {
            get {
                return GetCommand ("EMShowCPTLongNameCommand",
                       cp => {
                           if(HighlightedEMLevel == null)
                           {
                               Utility.ShowWarning("Click on an E&M Code to view its Long Name", "CPT Long Name");
                               return;
                           }

                           var cptLongName = ProblemRepos.EMGetCPTLongName(HighlightedEMLevel.CPTCode);

                           if(String.IsNullOrEmpty(cptLongName))
                           {
                               Utility.ShowError("A CPT Long Name was not found for CPT Code " + HighlightedEMLevel.CPTCode, "CPT Long Name");
                               return;
                           }

                           Utility.ShowInfo(HighlightedEMLevel.CPTCode + ": " + cptLongName, "CPT Long Name");
                       }, cp => true);
            }
        }

        /// <summary>
        /// Needs one of the four roles, no user or class disable flag, and an outpatient visit; for
        /// example IsProvider with neither disable flag shows the section for an outpatient visit
        /// but hides it for an inpatient one.
        /// </summary>
        public bool EMVisible {
            get {
                return (EMSecurityKeys.IsProvider || EMSecurityKeys.IsCAC || EMSecurityKeys.IsViewOnly || EMSecurityKeys.IsEnabled)
                        && !EMSecurityKeys.DisabledForUser && !EMSecurityKeys.DisabledForClass
                        && IsOutpatient;
            }
        }

        public IList<POVRecord> ExistingPOVs {
            get {
                // Loaded once and cached until TryToDeletePOVs clears the cache. With no visit,
                // an empty list is returned and nothing is cached, so a later read tries again.
                if(_existingPOVs != null)
                {
                    return _existingPOVs;
                }
                if (_visitContext.Visit == null)
                {
                    return new List<POVRecord>();
                }

                // Saved POVs are read by the current encounter IEN; a POV whose problem is not
                // among ProblemViewModels stays in the list but changes no view model.
                _existingPOVs = ProblemRepos.GetPOVs(Encounter.IEN);
                ProblemViewModel pvm;

                foreach (var pov in _existingPOVs)
                {
                    pvm = ProblemViewModels.FirstOrDefault(s => s.Problem.IEN == pov.ProblemIEN);

                    if (pvm != null)
                    {
                        pvm.IsPrimaryPOV = pov.IsPrimaryPOV;
                        pvm.Problem.POVIEN = pov.POVIEN;
                        pvm.POVProviderText = pov.POVProviderText;
                        // Piece 1 of FindingFlag is compared with each header's SIEN; when it
                        // matches neither, both flags stay false, and FindingUnspecified is always
                        // cleared for a matched problem.
                        pvm.FindingNormal = pov.FindingFlag.Piece (";", 1) == FindingNormalHeader.SIEN;
                        pvm.FindingAbnormal = pov.FindingFlag.Piece(";", 1) == FindingAbnormalHeader.SIEN;
                        pvm.FindingUnspecified = false;


                        // The episodicity is matched by term; with no match the resolution stays
                        // null and no episodicity is marked selected.
                        pvm.EpisodicityResolution.ResolvedEpisodicity = pvm.EpisodicityResolution.Episodicities.FirstOrDefault(e => e.Term == pov.EpisodicityTerm);
                        
                        if (pvm.EpisodicityResolution.ResolvedEpisodicity != null)
                        {
                            pvm.EpisodicityResolution.ResolvedEpisodicity.IsSelected = true;
                        }

                    }
                }

                return _existingPOVs;
            }
        }

        /// <summary>
        /// Passed through from the repository on every read.
        /// </summary>
        public bool IsBEHPovCvg {
            get {
                return ProblemRepos.IsBEHPovCvg;
            }
        }

        /// <summary>
        /// Only the first asthma-related problem is used; the getter returns an empty string when
        /// there is none, and the setter then drops the value but still raises the notification.
        /// </summary>
        public string AsthmaControl {
            get {
                var pvm = ProblemViewModels.FirstOrDefault(p => p.Problem.IsAsthmaRelated);

                if (pvm != null) {
                    return pvm.Problem.AsthmaControl;
                }

                return "";
            }
            set {
                var pvm = ProblemViewModels.FirstOrDefault(p => p.Problem.IsAsthmaRelated);

                if (pvm != null) {
                    pvm.Problem.AsthmaControl = value;
                }

                NotifyPropertyChanged ("AsthmaControl");
            }
        }

        public StringId FindingAbnormalHeader {
            get { return MVM.FindingAbnormalHeader; }
        }

        public string FindingAbnormalHint {
            get { return MVM.FindingAbnormalHint; }
        }

        public StringId FindingNormalHeader {
            get { return MVM.FindingNormalHeader; }
        }

        public string FindingNormalHint {
            get { return MVM.FindingNormalHint; }
        }

        public StringId FindingUnspecifiedHeader {
            get { return MVM.FindingUnspecifiedHeader; }
        }

        public string FindingUnspecifiedHint {
            get { return MVM.FindingUnspecifiedHint; }
        }

        /// <summary>
        /// Chosen lazily: the saved primary POV first, otherwise the first problem in
        /// ProblemViewModels; if neither exists it stays null and is tried again on the next read.
        /// SavePOVs dereferences it for each checked problem.
        /// </summary>
        public ProblemViewModel PrimaryPOVProblemViewModel {
            get {
                if (_primaryPOVProblemViewModel == null) {
                    if (ExistingPrimaryPOVProblemViewModel != null) {
                        _primaryPOVProblemViewModel = ExistingPrimaryPOVProblemViewModel;
                    } 
                    else if (ProblemViewModels.Count > 0) {
                        _primaryPOVProblemViewModel = ProblemViewModels [0];
                    }
                }

                return _primaryPOVProblemViewModel;
            }
            set { _primaryPOVProblemViewModel = value; }
        }

        /// <summary>
        /// Searches MVM.AllProblems rather than ProblemViewModels, so a saved primary POV whose
        /// problem is not selected in this dialog is still found; the first match wins.
        /// </summary>
        public ProblemViewModel ExistingPrimaryPOVProblemViewModel
        {
            get
            {
                var pvm =
                    MVM.AllProblems.FirstOrDefault(
                        p => ExistingPOVs.Where(epe => epe.IsPrimaryPOV).Select(ep => ep.ProblemIEN).Contains(p.Problem.IEN));

                return pvm;
            }
        }

        // when user unchecks a POV which requires abn/norm, we need update form to include/exclude abnormal radio buttons
        public void UpdateHasAbNormPVMs()
        {
            NotifyPropertyChanged("HasAbNormPVMs");
            NotifyPropertyChanged("PVMsRequiringAbNorm");
        }

        /// <summary>
        /// indictes whether any of the checked povs require abn/norm
        /// </summary>
        public bool HasAbNormPVMs { 
            get 
            { 
                return PVMsRequiringAbNorm != null && PVMsRequiringAbNorm.Any();
            }
        }

        /// <summary>
        /// Builds a new list on each read from the checked problems whose Problem.RequireAbNorm is
        /// set; SaveCommand's CanExecute depends on it.
        /// </summary>
        public List<ProblemViewModel> PVMsRequiringAbNorm
        {
            get
            {
                var pvms = ProblemViewModels.Where(p => p.Problem.RequireAbNorm && p.LocalIsPOV);
                return pvms.ToList();
            }
        }

        /// <summary>
        /// The row the user clicked, kept apart from IsSelected; EMShowCPTLongNameCommand reads
        /// only this.
        /// </summary>
        public EMLevelOfServiceViewModel HighlightedEMLevel {
            get {
                return _highlightedEMLevel;
            } 
            set {
                _highlightedEMLevel = value;
                NotifyPropertyChanged ("HighlightedEMLevel");
            }
        }

        public Action<object> ImmediateCloseCallback { get; set; }

        /// <summary>
        /// Read through a new NewEncounter on each access; IsOutpatient, EMVisible, Save and
        /// SavePOVs all branch on it.
        /// </summary>
        public bool IsInpatient {
            get { return Encounter.IsInpatient; }
        }

        public bool IsOutpatient {
            get { return !IsInpatient; }
        }

        

       

        /// <summary>
        /// Set only by the ProblemViewModels setter.
        /// </summary>
        public bool MultipleProblemsSelected { get; set; }

        /// <summary>
        /// The current problems plus every problem in MVM.AllProblems with a saved POV, without
        /// repeating an IEN; for example current problems A and B with saved POVs for B and C give
        /// A, B, C.
        /// </summary>
        public List<ProblemViewModel> PrimaryPOVCandidates {
            get {
                var candidates = ProblemViewModels.ToList ();
                var origPovs = MVM.AllProblems.Where(p => ExistingPOVs.Select(ep => ep.ProblemIEN)
                        .Contains(p.Problem.IEN));

                foreach (var existingPovPvm in origPovs) {
                    // The loop variable is copied into its own local before the All lambda uses
                    // it.
                    var safepvm = existingPovPvm;

                    if (candidates.All(p => p.Problem.IEN != safepvm.Problem.IEN)) {
                        candidates.Add (existingPovPvm);
                    }
                }

            
                return candidates;
            }
        }

        public IList<ReadinessRecord> ReadinessRecords {
            get {
                return _readinessRecords;
            }
            set {
                _readinessRecords = value;
                NotifyPropertyChanged ("ReadinessRecords");
            }
        }

        /// <summary>
        /// Built once from the readiness dictionary keys on first read, so it includes the blank
        /// choice.
        /// </summary>
        public List<string> ReadinessStrings {
            get {
                if (_readinessStrings.Count == 0) {
                      _readinessStrings = _readinessDic.Keys.ToList ();
                }

                return _readinessStrings;
            }
        }

        public string ReadinessToLearn { get; set; }

        /// <summary>
        /// Rolls everything back through ChangeManager, then takes the completion flag from the
        /// parameter through Convert.ToBoolean, so a null parameter gives false and the string
        /// "True" gives true.
        /// </summary>
        public ICommand RollbackCommand {
            get {
                return GetCommand ("RollbackCommand", param => {
                                                          Rollback ();
                                                          RollbackHasBeenCompleted = Convert.ToBoolean (param);
                                                      }, param => true);
            }
        }

        /// <summary>
        /// When unset, it is true exactly when the change manager holds no rescindable actions;
        /// CancelCommand resets it to null after a clean close.
        /// </summary>
        public bool RollbackHasBeenCompleted {
            get {
                if (_rollbackHasBeenCompleted == null) {
                    _rollbackHasBeenCompleted = ChangeManager.RescindableActions.Count == 0;
                }

                return _rollbackHasBeenCompleted.Value;
            }
            set { _rollbackHasBeenCompleted = value; }
        }

        public ICommand SaveCommand {
            get {
                return GetCommand ("SaveCommand",
                                   _ => {
                                            try
                                            {
                                                // Both the copying of shared education values and
                                                // the LocalIsPOV to IsPOV copy sit inside this
                                                // check, so they run only when a problem is
                                                // selected.
                                                if (SelectedProblemViewModel != null) {
                                                    //apply aggregate values when education records from a POV have no Comprehension, Readiness and Length
                                                    foreach (var pvm in ProblemViewModels) {
                                                        if (pvm.Problem.IEN != SelectedProblemViewModel.Problem.IEN) {
                                                            if (pvm.HasAnyEducation) {
                                                                

                                                                // Another problem's education only takes the
                                                                // selected problem's comprehension, readiness and
                                                                // duration when all three are blank or zero, so
                                                                // values the user entered for it are kept.
                                                                if (string.IsNullOrEmpty (pvm.ComprehensionLevel)
                                                                    && string.IsNullOrEmpty (pvm.ReadinessString)
                                                                    && pvm.EducationDuration == 0) 
                                                                {
                                                                    pvm.ComprehensionLevel = SelectedProblemViewModel.ComprehensionLevel;
                                                                    pvm.ReadinessString = SelectedProblemViewModel.ReadinessString;
                                                                    pvm.EducationDuration = SelectedProblemViewModel.EducationDuration;
                                                                    
                                                                }
                                                            }
                                                        }
                                                        pvm.IsPOV = pvm.LocalIsPOV;
                                                    }

                                                }
                                                
                                                Save ();
                                                // Runs after Save returns, which includes the case
                                                // where the warning dialog inside Save was
                                                // cancelled.
                                                if (CloseCallback != null) CloseCallback(true);

                                            }
                                            catch (Exception e) {
                                                ShowMessage ("Error: " + e.Message + "\r\n\r\nStack Trace\r\n" + e.StackTrace, "SaveCommand Error");
                                            }
                                        }, 
                                      _ => {

                                          // Saving is allowed only when every checked problem that
                                          // requires a finding has Normal, Abnormal or Unspecified
                                          // set; with no such problems it is always allowed.
                                          List<ProblemViewModel> pvms = PVMsRequiringAbNorm;

                                          if (pvms.Count > 0) { 
                                              System.Console.WriteLine("PVMsRequiringAbNorm {0} count", pvms.Count);

                                              return pvms.All(pvm => pvm.FindingAbnormal || pvm.FindingUnspecified || pvm.FindingNormal);
                                          }

                                          return true;

                                       }
                        );
            }
        }

        /// <summary>
        /// Shows a modal laterality picker and returns true only when the dialog closes with a
        /// non-null laterality, which has then been stored on the problem.
        /// </summary>
        private bool SetLaterality (ProblemRecord problem) {
            var lateralitySet = false;
            var lateralityVM = new LateralityViewModel {Title = "Set the Laterality for " + problem.SNOMEDDesc};
            var dlg = new LateralityView{ Context = lateralityVM };

            lateralityVM.CloseCallback = laterality =>
                                         {
                                             dlg.Close();

                                                 if (laterality != null) {
                                                     problem.Laterality = laterality;
                                                     lateralitySet = true;
                                                 }
                                             
                                         };

            dlg.ShowDialog();



            return lateralitySet;
        }

        /// <summary>
        /// Searches only the shown list, so a selection left on an entry of the other patient type
        /// is not returned.
        /// </summary>
        public EMLevelOfServiceViewModel SelectedEMLevel {
            get {
                return EMLevelOfServiceListFiltered.FirstOrDefault(em => em.IsSelected);
            } 
        }

        /// <summary>
        /// The filtered list is rebuilt from the full table on every set; the entries are the same
        /// view model objects, so their IsSelected state moves with them between lists.
        /// </summary>
        public EMPatientType SelectedPatientType {
            get {
                return _selectedPatientType;
            }
            set {
                _selectedPatientType = value;
                NotifyPropertyChanged ("SelectedPatientType");
                EMLevelOfServiceListFiltered = new ObservableCollection<EMLevelOfServiceViewModel>(
                    _emLevelOfServiceList.Where(et => et.PatientType == value ).ToList());
            }
        }

        /// <summary>
        /// Assigning the same reference does nothing; HasAnyEducation is copied from the new
        /// problem at this moment and is not refreshed if that problem's educations change later.
        /// </summary>
        public ProblemViewModel SelectedProblemViewModel {
            get {
                return _selectedProblemViewModel;
            }
            set {
                if( value == _selectedProblemViewModel) return;
                
                _selectedProblemViewModel = value; 
                HasAnyEducation = _selectedProblemViewModel != null && _selectedProblemViewModel.HasAnyEducation;
                NotifyPropertyChanged ("SelectedProblemViewModel");
            }

        }

        public bool HasAnyEducation {
            get { return _hasAnyEducation; }
            set {
                _hasAnyEducation = value;
                NotifyPropertyChanged ("HasAnyEducation");
            }
        }

        /// <summary>
        /// Computed on every read; UpdateHasAnyAsthmaRelated only raises the notification so
        /// bindings read it again.
        /// </summary>
        public bool HasAnyAsthmaRelated {
            get { return ProblemViewModels.Any(p=>p.LocalIsPOV && p.IsAsthmaRelated); }
        }

        /// <summary>
        /// clinicians can deselect a problem after choosing asthma, or change asthma to copd, so regenerate UI based on asthma related selection state after selection state changes
        /// </summary>
        public void UpdateHasAnyAsthmaRelated()
        {
            NotifyPropertyChanged("HasAnyAsthmaRelated");
        }

        /// <summary>
        /// Every incoming problem starts checked, and with more than one problem
        /// ApplyToAllEducations is forced on; a single problem leaves that flag as it was.
        /// </summary>
        public ObservableCollection<ProblemViewModel> ProblemViewModels {
            get {
                return _problemViewModels;
            }
            set {
                _problemViewModels = value;

                foreach (var pvm in _problemViewModels) {
                    pvm.LocalIsPOV = true;
                }

                
                MultipleProblemsSelected = _problemViewModels.Count > 1;

                if(MultipleProblemsSelected)
                {
                    ApplyToAllEducations = true;
                }

                NotifyPropertyChanged ("ProblemViewModels");
            }
        }

        /// <summary>
        /// The parameter is expected to be an Action, which is passed down and invoked after each
        /// instruction or education write.
        /// </summary>
        public ICommand UpdateInstructionsCommand {
            get {
                return GetCommand ("UpdateInstructionsCommand", (parameter) => {
                    Action dialogCloseCallback = parameter as Action;
                    UpdateInstructions(dialogCloseCallback);
                }, parameter => true);
            }
        }

        /// <summary>
        /// The setter raises the visit-dependent properties and reads the CPT code again for the
        /// new visit.
        /// </summary>
        public VisitContext VisitContext {
            get {
                return _visitContext;
            }
            set {
                _visitContext = value;
                NotifyPropertyChanged ("VisitContext");
                NotifyPropertyChanged ("IsInpatient");
                NotifyPropertyChanged ("IsOutpatient");
                NotifyPropertyChanged("EMVisible");
                NotifyPropertyChanged ("EMEnabled");

                EMGetCPTCode();
            }
        }

        /// <summary>
        /// Clearing another entry's IsSelected triggers this handler again through its callback;
        /// the guard makes those nested calls return at once, and finally resets it even if a
        /// setter throws. Deselecting an entry leaves the others unchanged.
        /// </summary>
        public void HandleSelectedEMLevelOfServiceChanged (EMLevelOfService emLevelOfService) {
            if (!_emProcessing) {
                _emProcessing = true;
                try {
                    if (emLevelOfService.IsSelected) {
                        foreach (var emViewModel in EMLevelOfServiceListFiltered) {
                            if (emViewModel.Model != emLevelOfService) {
                                emViewModel.IsSelected = false;
                            }
                        }
                    } 
                } finally {
                    _emProcessing = false;     
                }
            }
        }

        /// <summary>
        /// Unchecks each problem with no saved POV and clears its POV provider text only when it
        /// still equals the problem's ProviderText, so text the user edited is kept.
        /// </summary>
        public void RollbackPOV_UIAssistance () {
            foreach (var pvm in ProblemViewModels) {
                if (!ExistingPOVs.Select(e => e.ProblemIEN).Contains(pvm.Problem.IEN)) {
                    pvm.IsPOV = false;
                    if (pvm.POVProviderText == pvm.ProviderText) {
                        pvm.POVProviderText = "";
                    }
                }
            }
        }

        #region Private Members

        /// <summary>
        /// Backing store for VisitContext; the setter there adds the notifications and the CPT
        /// reload.
        /// </summary>
        private VisitContext _visitContext {
            get;
            set;
        }

        /// <summary>
        /// No repository call happens here; the record is only registered with the change manager
        /// together with its previous value and IEN so it can be rolled back. A null mnemonic
        /// returns before the callback is invoked.
        /// </summary>
        private void AddEducationRecord (EducationRecordDTO erD, Action callback) {
            if (erD.EducationRecord.EdMneumonic == null) {
                return;
            }

            var currentEducationRecord = erD.EducationRecord;
            ProblemViewModel problemViewModel = ProblemViewModels.FirstOrDefault(p1 => p1.Problem.IEN == erD.EducationRecord.ProblemIEN);
            var actionSnapShot = new RPCActionSnapShot (problemViewModel, callback, 
                currentEducationRecord, RPCAction.Add, 
                "Create a patient education " + erD.EducationRecord.EdMneumonic + ".",
                "Rolling back will delete the patient education--> " + (erD.PreviousValue == "" ? "<empty string>" : erD.PreviousValue),
                IPLType.Education, IPLType.Education, 
                InstructionType.Education,erD.PreviousValue, currentEducationRecord.IEN);

            ChangeManager.RegisterRPCAction (actionSnapShot);
            // The problems are reloaded through MainViewModel, and the matching problem, when
            // found, rebuilds its CVGs from the reloaded data.
            MVM.LoadProblems();
            if(problemViewModel != null)
            {
                problemViewModel.RePopulateCVGs();
            }
            callback.Invoke(); //refresh Education Summaries
        }

        private void AddVisitInstruction (VisitInstructionDTO viD, Action callback) { 
            // An empty text returns before anything is written and before the callback runs.
            if (viD.VisitInstruction.Texts.Value.Length == 0) {
                return;
            }

            // Line breaks become spaces and the result is trimmed before sending, for example
            // "Rest\r\nFluids" becomes "Rest Fluids".
            if (viD.VisitInstruction.Texts.Value.Contains("\r\n")) {
                viD.VisitInstruction.Texts.Value = 
                    viD.VisitInstruction.Texts.Value.Replace("\r\n", " ").Trim();
            }

        var currentOperationResult = ProblemRepos.AddVisitInstruction(viD.VisitInstruction);

            if (currentOperationResult.StatusOk == true) {
                var visitInstruction = viD.VisitInstruction;

                // The new IEN comes from the result's Code; the same code is given to the snapshot
                // so a rollback can find the created instruction.
                visitInstruction.IEN = currentOperationResult.Code;
                visitInstruction.Texts.Value = 
                    viD.VisitInstruction.Texts.Value.Replace("\r\n", " ").Trim();

                var problemViewModel = ProblemViewModels.FirstOrDefault(p1 => p1.Problem.IEN == viD.VisitInstruction.ProblemIEN);
                var actionSnapShot = new RPCActionSnapShot(
                    problemViewModel,
                    callback, 
                    visitInstruction,
                    RPCAction.Add, 
                    "Created a visit instruction.",
                    "Rolling back will delete the following Instruction--> " + viD.VisitInstruction.Texts.Value,
                    IPLType.VisitInstruction, IPLType.InstructionText, 
                    InstructionType.VisitIns, "", 
                    currentOperationResult.Code);

                ChangeManager.RegisterRPCAction(actionSnapShot);
        
                if(problemViewModel != null) {
                    // The new instruction is added to the login provider's list, and ProviderInfo
                    // is seeded with the first of those entries only when it has none yet.
                    problemViewModel.LoginProviderLatestInfo.InUnitVisitInstructions.Add(visitInstruction);
                    if(problemViewModel.ProviderInfo.InUnitVisitInstructions.Count == 0)
                    {
                        problemViewModel.ProviderInfo.InUnitVisitInstructions.Add(problemViewModel.LoginProviderLatestInfo.InUnitVisitInstructions[0]);
                    }
                    problemViewModel.Problem = MVM.LoadProblem(problemViewModel.Problem );
                    problemViewModel.RePopulateCVGs();
                }
            }
       
            // Runs whether the write succeeded or failed, but not after the early return for empty
            // text.
            callback.Invoke(); //refresh Visit Instructions and CarePlan Summaries
        }

        private void EMGetCPTCode()
        {
            // Nothing is read for an unsaved encounter (IEN 0) or when the server returns no code.
            if (Encounter.IEN == 0) return;

            var cptCode = ProblemRepos.EMGetCPTCode(Encounter.IEN, Patient.Handle);

            if (cptCode == null) return;

            // The code is matched against the full table first, because the filtered list may show
            // the other patient type.
            var matchingElement = _emLevelOfServiceList.FirstOrDefault(ls => ls.CPTCode == cptCode.Str);

            if (matchingElement != null)
            {
                // Switching the type rebuilds the filtered list, so the entry is looked up again
                // in the rebuilt list before it is selected.
                SelectedPatientType = matchingElement.PatientType;
                matchingElement = EMLevelOfServiceListFiltered.FirstOrDefault(ls => ls.CPTCode == cptCode.Str);
            }

            if (matchingElement != null)
            {
                matchingElement.IsSelected = true;
                // Remembered only on a match; a code missing from the table leaves the original
                // null, so EMSaveCPTCode treats the visit as having no saved code.
                _originalCPTCode = cptCode;
            }
        }

        /// <summary>
        /// Cases: selection equal to the original sends nothing; a different selection or no
        /// selection with an original sends the new code, possibly empty, with the original SIEN as
        /// update type; a selection with no original sends it with an empty update type; neither
        /// sends nothing.
        /// </summary>
        private void EMSaveCPTCode() {
            if (!EMVisible) return;
            var cptCode = "";
            var updateType = "";

            if (SelectedEMLevel != null)
            {
                cptCode = SelectedEMLevel.CPTCode;
            }

            if (_originalCPTCode != null)
            {
                if (cptCode == _originalCPTCode.Str) return;
                updateType = _originalCPTCode.SIEN;
            }

            if (String.IsNullOrEmpty(cptCode) && String.IsNullOrEmpty(updateType))
            {
                return;
            }

            var result = ProblemRepos.EMSaveCPTCode(Encounter.IEN, cptCode, Patient.Handle, updateType);
            // A null result is ignored; only an explicit failed status shows the warning.
            if (result != null && result.StatusOk == false) {
                ShowMessage("Unable to save the E&M CPT Code\n\n" + result.Message, "E&M Save Warning");
            }
        }

        /// <summary>
        /// The index only advances on records that are kept, because removing one shifts the next
        /// record into the same slot; for example A flagged Delete, B kept and C with a blank
        /// SNOMEDDesc leave only B after A and C are deleted.
        /// </summary>
        private void ProcessTreatments (ref List<TreatmentRecord> treatmentRecords) {
            var index = 0;
            while (index < treatmentRecords.Count)
            {
                if (treatmentRecords[index].Delete || String.IsNullOrEmpty(treatmentRecords[index].SNOMEDDesc))
                {
                    ProblemRepos.DeleteTreatment(treatmentRecords[index]);
                    treatmentRecords.Remove(treatmentRecords[index]);
                }
                else
                {
                    index++;
                }
            }

            // Only selected records with IEN 0, ones not yet saved, are added; kept records
            // already saved are left as they are.
            foreach (var treatmentRecord in treatmentRecords) {
                if (treatmentRecord.IsSelected && treatmentRecord.IEN == 0) {
                        ProblemRepos.AddTreatment (treatmentRecord);
                }
            }
        }

        /// <summary>
        /// Replaces each candidate's Problem with a fresh copy loaded through MainViewModel.
        /// </summary>
        private void ReloadPOVProblems () {
            foreach (var pvm in PrimaryPOVCandidates) {
                pvm.Problem = MVM.LoadProblem (pvm.Problem);
            }
        }

        /// <summary>
        /// Delegates to the change manager with an argument of 0.
        /// </summary>
        private void Rollback () {
            ChangeManager.Rollback (0);
        }

        private void Save () {
            try {
                var problemsNotPOV = ProblemViewModels.Where(p => p.IsPOV == false);
                // The unchecked problems are taken once, so the warning text and the later
                // deletion work on the same set.
                var uncheckedProblemViewModels = problemsNotPOV as ProblemViewModel[] ?? problemsNotPOV.ToArray();

                // When any problem is unchecked, nothing is saved until the user confirms the
                // warning; Cancel leaves the CPT code, POVs and deletions all unsaved.
                if (uncheckedProblemViewModels.Any())
                {
                    // display warning if user unchecks a problem

                    var messageBody = new StringBuilder();
                    // The wording follows the visit type so the warning names inpatient diagnoses
                    // or POVs.
                    messageBody.Append("The following problems will not be saved as " + (IsInpatient ? "InPatientDx(s)" : "POV(s)") + ":\r\n\r\n");
                    foreach (var pvm in uncheckedProblemViewModels)
                    {
                            messageBody.Append("*SNOMEDConcept ID:");
                            messageBody.Append(pvm.SNOMEDConceptID);
                            messageBody.Append(" - ");
                            messageBody.Append(pvm.SNOMEDDesc);
                            messageBody.Append("\r\n");
                    }

                    var viewmodel = new OKCancelMessageViewModel() 
                    {
                        Title = "Warning!",
                        Message = messageBody.ToString()
                    };

                    var dlg = new OKCancelMessageView() { DataContext = viewmodel };
                    viewmodel.CloseCallback = (bool ok) =>
                        {
                            dlg.Close();

                            if (ok)
                            {
                                // Order on confirm: CPT code, POVs of the checked problems,
                                // deletion of the unchecked ones, then ESig.Review(false).
                                EMSaveCPTCode();
                                SavePOVs();
                                TryToDeletePOVs(uncheckedProblemViewModels);
                                ESig.Review(false);

                            }
                            
                        };

                    dlg.ShowDialog();
                }
                else
                {
                    // With every problem checked there is nothing to delete, so neither
                    // TryToDeletePOVs nor ESig.Review runs.
                    EMSaveCPTCode();
                    SavePOVs();

                }
            }
            catch (Exception e) {
                // The exception is shown with its stack trace and not rethrown.
                ShowMessage ("Error: " + e.Message + "\r\n\r\nStack Trace\r\n" + e.StackTrace, "Save POV Error");
                
            }
        }

        private void SavePOVs () {
            // Outpatient saves go through the POV calls; inpatient saves mark each checked problem
            // as used for the inpatient encounter.
            if (IsOutpatient) {
                foreach (
                    var pvm in PrimaryPOVCandidates
                        .Where(p => p.IsPOV)) {

                    // Candidates that come only from saved POVs of unselected problems are skipped
                    // here; only problems shown in this dialog are saved.
                    if (ProblemViewModels.Select(p => p.Problem.IEN).Contains(pvm.Problem.IEN))
                    {
                        //register episodicity
                        var resolvedEpisodicity = pvm.EpisodicityResolution.ResolvedEpisodicity;
                        if (resolvedEpisodicity != null)
                        {
                            pvm.Problem.Qualifiers.Add(resolvedEpisodicity);

                        }

                        // PrimaryPOVProblemViewModel must be non-null here; exactly the problem
                        // with its IEN is marked primary.
                        pvm.IsPrimaryPOV = pvm.Problem.IEN == PrimaryPOVProblemViewModel.Problem.IEN;
                        pvm.Problem.Visit = _visitContext.Visit;
                        pvm.GetInjuryForProblemViewModel();

                    // Each saved POV for this problem is collected; when all of them have a POVIEN
                    // above 0, SetAsPOVSpecial is used, otherwise SetAsPOV, which also handles the
                    // case of no saved POV with an empty list.
                    var existingPOVs = ExistingPOVs.Where(pov => pov.ProblemIEN == pvm.Problem.IEN).ToList();

                    OperationResult oresult;
                    if (existingPOVs.Count > 0)
                    {
                        if (existingPOVs.All(pv => pv.POVIEN > 0))
                        {
                            oresult = ProblemRepos.SetAsPOVSpecial(pvm, existingPOVs);
                        }
                        else
                        {
                            oresult = ProblemRepos.SetAsPOV(pvm, existingPOVs);
                        }
                    }
                    else
                    {
                        oresult = ProblemRepos.SetAsPOV(pvm, existingPOVs);
                    }

                    if (oresult.StatusOk == true)
                    {
                        //make a note what was a update has been updated, so its individual factors (finding, comments, episodicity)
                        //are picked up from te back end
                        MainViewModel.AppendToPOVUpdateDictionary(pvm.Problem.IEN);
                    }
                    else
                    {
                        // A failure shows a message for that problem and the loop goes on to the
                        // next one.
                        ShowMessage(oresult.Message, "Cannot set POV");
                    }
                    }
                }
            } else {
                foreach (var pvm in ProblemViewModels) {
                    if (pvm.IsPOV) {
                        // The result is only used to mark the problem as updated; a failure shows
                        // no message.
                        var result = ProblemRepos.SetUsedForInpatient (pvm.Problem.IEN, Encounter.IEN);
                        if (result.StatusOk == true) {
                            MainViewModel.AppendToPOVUpdateDictionary(pvm.Problem.IEN);
                        }
                    }
                }
            }

            // Counts education summary entries across all problems in the dialog, checked or not,
            // and picks how durations and readiness are shared out.
            var educationSummaryCount = ProblemViewModels.SelectMany(pvm => pvm.EducationSummary).Count();
            if (educationSummaryCount > 0 && ApplyToAllEducations) {
                // Cancel returns from SavePOVs before any education is written, though the POV
                // writes above have already happened.
                var messageResult = System.Windows.Forms.MessageBox.Show("The Comprehension and Readiness will be applied to all " + educationSummaryCount + " checked educations.  The length will be divided evenly among all " + educationSummaryCount + " checked educations.", "", System.Windows.Forms.MessageBoxButtons.OKCancel);
                if (messageResult == System.Windows.Forms.DialogResult.Cancel) {
                    return;
                }
                // This branch reads SelectedProblemViewModel without a null check, so a problem
                // must be selected; for example 25 minutes over 4 educations gives 6.25, rounded
                // up to 7 for each.
                var newEducationDuration = Math.Ceiling((double)SelectedProblemViewModel.EducationDuration/educationSummaryCount);
                var newEducationDurationInt = Convert.ToInt32(newEducationDuration);
                // Starts blank; it takes the selected problem's readiness term and the IEN of the
                // first repository record with that term, or keeps its default IEN when none
                // matches.
                var readinessToLearnRec = new ReadinessRecord();
                
                if (SelectedProblemViewModel.Problem.ReadinessToLearn != null)
                {
                    readinessToLearnRec.Term = SelectedProblemViewModel.Problem.ReadinessToLearn.Term;

                    foreach (var rr in ProblemRepos.ReadinessRecords.Where (rr => rr.Term == readinessToLearnRec.Term)) {
                        readinessToLearnRec.IEN = rr.IEN;
                        break;
                    }
                }

                // Each checked problem with educations gets one call carrying all its educations
                // with the shared comprehension, readiness and per-education duration.
                foreach (var pvm in ProblemViewModels) { 
                    if (pvm.IsPOV && pvm.Problem.Educations.Count > 0) {
                        OperationResult result = ProblemRepos.AddVisitEducation
                            (pvm.Problem, pvm.Problem.Educations.ToArray (), Encounter.IEN, SelectedProblemViewModel.Problem.ComprehensionLevel, readinessToLearnRec, newEducationDurationInt, true);

                        if (result.StatusOk == true) {
                            MainViewModel.AppendToPOVUpdateDictionary(pvm.Problem.IEN);
                        }
                    }
                }
            }

            else if (educationSummaryCount > 0 && ApplyToAllEducations == false) {

                var readinessToLearnRec = new ReadinessRecord();
                var newEducationDurationInt = 0;
                // Without the shared option, the duration is split only over the selected
                // problem's own educations; for example 30 minutes over 4 gives 7.5, rounded up to
                // 8, and a blank length stays 0.
                double newEducationDuration = 0;

                // the optional 'Length' field may be left blank, and there may be no educations, so guard the division
                if (SelectedProblemViewModel != null && SelectedProblemViewModel.Problem.Educations.Count > 0)
                {

                    if (SelectedProblemViewModel.EducationDuration > 0)
                    {
                        newEducationDuration = Math.Ceiling((double)
                            SelectedProblemViewModel.EducationDuration / SelectedProblemViewModel.Problem.Educations.Count);
                    }

                    newEducationDurationInt = Convert.ToInt32(newEducationDuration);

                    if (SelectedProblemViewModel.Problem.ReadinessToLearn != null)
                    {
                        readinessToLearnRec.Term = SelectedProblemViewModel.Problem.ReadinessToLearn.Term;

                        foreach (var rr in ProblemRepos.ReadinessRecords.Where(rr => rr.Term == readinessToLearnRec.Term))
                        {
                            readinessToLearnRec.IEN = rr.IEN;
                            break;
                        }
                    }
                }
                
                // Only the selected problem is written here, and only when it is checked and has
                // educations.
                if (SelectedProblemViewModel != null &&
                    SelectedProblemViewModel.IsPOV && SelectedProblemViewModel.Problem.Educations.Count > 0) {
                    OperationResult result = ProblemRepos.AddVisitEducation
                            (SelectedProblemViewModel.Problem, SelectedProblemViewModel.Problem.Educations.ToArray(), Encounter.IEN,
                             SelectedProblemViewModel.Problem.ComprehensionLevel, readinessToLearnRec, 
                             newEducationDurationInt, true);

                    if (result.StatusOk == true) {
                        MainViewModel.AppendToPOVUpdateDictionary(SelectedProblemViewModel.Problem.IEN);
                    }
                }
            }
        }

        /// <summary>
        /// Chooses the deletion call by the problem's own IsInpatient flag, not by the visit's; the
        /// inpatient call's result is not checked.
        /// </summary>
        private void TryToDeletePOVs (IEnumerable<ProblemViewModel> uncheckedProblems) {
            foreach (var pvm in uncheckedProblems)
            {
                if(pvm.Problem.IsInpatient)
                {
                    ProblemRepos.DeleteUsedForInpatient(pvm.Problem.IEN, Encounter.IEN);
                } 
                else 
                {
                    if (ExistingPOVs.Count > 0)
                    {
                        // some unchecked problems may not exist within ExistingPOVs, so every matching POV is deleted
                        foreach(var pov in ExistingPOVs.Where(p => p != null && p.ProblemIEN == pvm.Problem.IEN))
                        {
                            var result = ProblemRepos.DeletePOV(pov.POVIEN, pvm.Problem.IEN);
                            if (result.StatusOk == false)
                            {
                                ShowMessage(result.Message, "NORVOTRO Error deleting POV");
                            }
                        }
                    }
                }

                // The problem is marked as updated even when a deletion failed, so MainViewModel
                // will read it again.
                MainViewModel.AppendToPOVUpdateDictionary(pvm.Problem.IEN);
            }
            
            _existingPOVs = null; //to force reloading when the time comes 
        }

        /// <summary>
        /// Same text handling as the visit instruction methods, but saved through AddCarePlan and
        /// registered as an update that can restore the previous text.
        /// </summary>
        private void UpdateCarePlanInstruction (PlanningInstructionDTO plD, Action callback) {
            if (plD.PlanningInstruction.Texts.Value.Length == 0) {
                return;
            }

            if (plD.PlanningInstruction.Texts.Value.Contains("\r\n")) {
                plD.PlanningInstruction.Texts.Value = 
                    plD.PlanningInstruction.Texts.Value.Replace("\r\n", " ").Trim();
            }

            var currentOperationResult = 
                ProblemRepos.AddCarePlan(plD.PlanningInstruction);

            if (currentOperationResult.StatusOk == true) {
                var planningInstruction = plD.PlanningInstruction;
                
                planningInstruction.Texts.Value = 
                plD.PlanningInstruction.Texts.Value.Replace("\r\n", " ").Trim();
                // The previous text has line breaks removed without a space, so "a\r\nb" is stored
                // for rollback as "ab", while the new text gets a space in their place.
                var currentValue = plD.PreviousText.Replace("\r\n", "");

                var problemViewModel = ProblemViewModels.FirstOrDefault(p1 => p1.Problem.IEN == plD.PlanningInstruction.ProblemIEN);
                var actionSnapShot = new RPCActionSnapShot(
                    problemViewModel,
                    callback, 
                    planningInstruction,
                    RPCAction.Update, 
                    "Changed a care planning instruction.",
                    "Rolling back will restore the instruction--> " + (currentValue == "" ? "<empty string>" : currentValue),
                    IPLType.PlanningInstruction, IPLType.InstructionText, InstructionType.CarePlan, currentValue, 0)
                    {
                        NewIEN = plD.PlanningInstruction.IEN
                    };

                ChangeManager.RegisterRPCAction(actionSnapShot);
                // The problems are reloaded here before the in-memory copies are patched;
                // UpdateGoalNote does not do this step.
                MVM.LoadProblems();
                if(problemViewModel != null) {
                    var matchingCarePlan = problemViewModel.LoginProviderLatestInfo.InUnitCarePlans.FirstOrDefault(g => g.IEN == plD.PlanningInstruction.IEN);
                    if(matchingCarePlan != null) {
                        matchingCarePlan.Texts.Value = planningInstruction.Texts.Value;
                    }
                    // The first ProviderInfo care plan is read by index, so the list must hold at
                    // least one entry; its text is updated only when it is the instruction just
                    // saved.
                    if(problemViewModel.ProviderInfo.InUnitCarePlans[0].IEN == plD.PlanningInstruction.IEN) {
                        problemViewModel.ProviderInfo.InUnitCarePlans[0].Texts.Value = planningInstruction.Texts.Value;
                    }
                    problemViewModel.Problem = MVM.LoadProblem(problemViewModel.Problem);
                    problemViewModel.RePopulateCVGs();
                }
            }

            callback.Invoke(); //refresh Visit Instructions and CarePlan Summaries
        }

        /// <summary>
        /// Mirrors AddEducationRecord but records the snapshot as an update; again no repository
        /// call is made here and a null mnemonic skips the callback.
        /// </summary>
        private void UpdateEducationRecord (EducationRecordDTO erD, Action callback) {
            if (erD.EducationRecord.EdMneumonic == null) {
                return;
            }

            var currentEducationRecord = erD.EducationRecord;
            var problemViewModel = ProblemViewModels.FirstOrDefault(p1 => p1.Problem.IEN == erD.EducationRecord.ProblemIEN);
            var actionSnapShot = new RPCActionSnapShot (
                problemViewModel, 
                callback, 
                currentEducationRecord, 
                RPCAction.Update, 
                "Added a patient education " + erD.EducationRecord.EdMneumonic + ".",
                "Rolling back will restore the patient education--> " + (erD.PreviousValue == "" ? "<empty string>" : erD.PreviousValue),
                IPLType.Education, IPLType.Education, InstructionType.Education, erD.PreviousValue, currentEducationRecord.IEN);

            ChangeManager.RegisterRPCAction (actionSnapShot);
            MVM.LoadProblems();
            if (problemViewModel != null)
            {
                problemViewModel.RePopulateCVGs();
            }
            callback.Invoke(); //refresh Education Summaries
        }

        /// <summary>
        /// Goal notes are saved through the same AddCarePlan call as care plans and differ only in
        /// their snapshot type and the goal note lists they patch.
        /// </summary>
        private void UpdateGoalNote (PlanningInstructionDTO glD, Action callback) {
            
            if (glD.PlanningInstruction.Texts.Value.Length == 0) {
                return;
            }

            if (glD.PlanningInstruction.Texts.Value.Contains("\r\n")) {
                glD.PlanningInstruction.Texts.Value = 
                    glD.PlanningInstruction.Texts.Value.Replace("\r\n", " ").Trim();
            }

            var currentOperationResult = 
                ProblemRepos.AddCarePlan(glD.PlanningInstruction);

            if (currentOperationResult.StatusOk == true) {
                var planningInstruction = glD.PlanningInstruction;
                
                planningInstruction.Texts.Value = 
                    glD.PlanningInstruction.Texts.Value.Replace("\r\n", " ").Trim();
                var currentValue = glD.PreviousText.Replace("\r\n", "");

                var problemViewModel = ProblemViewModels.FirstOrDefault(p1 => p1.Problem.IEN == glD.PlanningInstruction.ProblemIEN);
                var actionSnapShot = new RPCActionSnapShot(
                    problemViewModel, 
                    callback, 
                    planningInstruction, 
                    RPCAction.Update, 
                    "Changed a goal note.",
                    "Rolling back will restore the previous instruction--> " + (currentValue == "" ? "<empty string>" : currentValue),
                    IPLType.PlanningInstruction, IPLType.InstructionText, InstructionType.GoalNote, currentValue, 0)
                    {
                        NewIEN = glD.PlanningInstruction.IEN
                    };

                ChangeManager.RegisterRPCAction(actionSnapShot);
                if(problemViewModel != null) {
                    var matchingGoalNote = problemViewModel.LoginProviderLatestInfo.InUnitGoalNotes.FirstOrDefault(g => g.IEN == glD.PlanningInstruction.IEN);
                    if(matchingGoalNote != null) {
                        matchingGoalNote.Texts.Value = planningInstruction.Texts.Value;
                    }
                    // As with care plans, the first ProviderInfo goal note is read by index, so
                    // that list must not be empty.
                    if(problemViewModel.ProviderInfo.InUnitGoalNotes[0].IEN == glD.PlanningInstruction.IEN) {
                        problemViewModel.ProviderInfo.InUnitGoalNotes[0].Texts.Value = planningInstruction.Texts.Value;
                    }
                    problemViewModel.Problem = MVM.LoadProblem(problemViewModel.Problem);
                    problemViewModel.RePopulateCVGs();
                }
            }

            callback.Invoke(); //refresh Visit Instructions and CarePlan Summaries
        }

        /// <summary>
        /// Fixed order: goal notes, care plans, at most one visit instruction, at most one OB note,
        /// then educations. Each problem IEN is marked updated before its write, even if the write
        /// then returns early, and the callback may run several times or not at all.
        /// </summary>
        private void UpdateInstructions (Action callback) {
            var goalInstructions = ChangeManager.GetChangedGoalInstructions(ProblemViewModels.ToList());
          
            foreach (var goalInstruction in goalInstructions) {
               MainViewModel.AppendToUpdateDictionary(goalInstruction.PlanningInstruction.ProblemIEN);
               UpdateGoalNote (goalInstruction, callback);
            }

            var carePlanInstructions = ChangeManager.GetChangedCarePlanInstructions(ProblemViewModels.ToList());

            foreach (var carePlanInstruction in carePlanInstructions) {
                MainViewModel.AppendToUpdateDictionary(carePlanInstruction.PlanningInstruction.ProblemIEN);
                UpdateCarePlanInstruction (carePlanInstruction, callback);
            }

            var ins = ChangeManager.GetChangedOrInsertedVisitInstruction(ProblemViewModels.ToList());
            
            if (ins != null) {
                MainViewModel.AppendToUpdateDictionary(ins.VisitInstruction.ProblemIEN);
                UpdateOrAddVisitInstruction (ins, callback);
            }

            //OB Notes handled the same way as Visit Instructions
            var ob = ChangeManager.GetChangedOrInsertedOBNote(ProblemViewModels.ToList());

            if (ob != null)
            {
                MainViewModel.AppendToUpdateDictionary(ob.VisitInstruction.ProblemIEN);
                UpdateOrAddOBNote(ob, callback);
            }


            var educations = ChangeManager.GetChangedEducations(ProblemViewModels);
            

            foreach (var education in educations) {
                MainViewModel.AppendToUpdateDictionary(education.EducationRecord.ProblemIEN);
                UpdateOrAddEducationRecord (education, callback);
            }
        }

        private void UpdateOrAddEducationRecord (EducationRecordDTO erD, Action callback) {
            if (erD.EducationRecord.IEN != 0) {
                AddEducationRecord (erD, callback);
            } else {
                UpdateEducationRecord (erD, callback);
            }
        }

        /// <summary>
        /// An IEN of 0 means the instruction was never saved, so it is created; otherwise its text
        /// is updated.
        /// </summary>
        private void UpdateOrAddVisitInstruction (VisitInstructionDTO viD, Action callback) {
            if (viD.VisitInstruction.IEN == 0) {
                AddVisitInstruction (viD, callback);
            } else {
                UpdateVisitInstruction (viD, callback);
            }
        }

        /// <summary>
        /// Same rule as visit instructions, applied to OB notes.
        /// </summary>
        private void UpdateOrAddOBNote(VisitInstructionDTO obD, Action callback)
        {
            if (obD.VisitInstruction.IEN == 0)
            {
                AddOBNote(obD, callback);
            }
            else
            {
                UpdateOBNote(obD, callback);
            }
        }

        /// <summary>
        /// Uses the same repository call as AddVisitInstruction; unlike the add path, the IEN is
        /// not replaced from the result, and the snapshot keeps the previous text as an update.
        /// </summary>
        private void UpdateVisitInstruction (VisitInstructionDTO viD, Action callback) {
            if (viD.VisitInstruction.Texts.Value.Length == 0) {
                return;
            }

            if (viD.VisitInstruction.Texts.Value.Contains("\r\n")) {
                viD.VisitInstruction.Texts.Value = 
                    viD.VisitInstruction.Texts.Value.Replace("\r\n", " ").Trim();
            }

            var instructionOperationResult = ProblemRepos.AddVisitInstruction(viD.VisitInstruction);

            if (instructionOperationResult.StatusOk == true) {
                var visitInstruction = viD.VisitInstruction;
                
                visitInstruction.Texts.Value = viD.VisitInstruction.Texts.Value.Replace("\r\n", " ").Trim();
                var currentValue = viD.PreviousText.Replace("\r\n", "");

                var problemViewModel = ProblemViewModels.FirstOrDefault(p1 => p1.Problem.IEN == viD.VisitInstruction.ProblemIEN);
                var actionSnapShot = new RPCActionSnapShot(
                    problemViewModel,
                    callback, 
                    visitInstruction, 
                    RPCAction.Update, 
                    "Changed a visit instruction text.",
                    "Rolling back will restore the previous instruction--> " + (currentValue == "" ? "<empty string>" : currentValue),
                    IPLType.VisitInstruction, IPLType.InstructionText, InstructionType.VisitIns, currentValue, 0)
                    {
                          NewIEN = viD.VisitInstruction.IEN
                    };

                ChangeManager.RegisterRPCAction(actionSnapShot);
                if(problemViewModel != null) {
                    var matchingVisitInstruction = problemViewModel.LoginProviderLatestInfo.InUnitVisitInstructions.FirstOrDefault(g => g.IEN == viD.VisitInstruction.IEN);
                    if(matchingVisitInstruction != null) {
                        matchingVisitInstruction.Texts.Value = visitInstruction.Texts.Value;
                    }
                    // The first ProviderInfo visit instruction is read by index, so that list must
                    // hold at least one entry when the matching problem is found.
                    if(problemViewModel.ProviderInfo.InUnitVisitInstructions[0].IEN == viD.VisitInstruction.IEN) {
                        problemViewModel.ProviderInfo.InUnitVisitInstructions[0].Texts.Value = visitInstruction.Texts.Value;
                    }
                    problemViewModel.Problem = MVM.LoadProblem(problemViewModel.Problem);
                    problemViewModel.RePopulateCVGs();
                }
            }

            callback.Invoke(); //refresh Visit Instructions and CarePlan Summaries
        }

        /// <summary>
        /// Mirrors AddVisitInstruction but writes through AddOBNote and keeps the result in the OB
        /// note lists; an empty text skips both the write and the callback.
        /// </summary>
        private void AddOBNote(VisitInstructionDTO obD, Action callback) 
        {
            if (obD.VisitInstruction.Texts.Value.Length == 0) {
                return;
            }

            if (obD.VisitInstruction.Texts.Value.Contains("\r\n")) {
                obD.VisitInstruction.Texts.Value = 
                    obD.VisitInstruction.Texts.Value.Replace("\r\n", " ").Trim();
            }

            var currentOperationResult = ProblemRepos.AddOBNote(obD.VisitInstruction);

            if (currentOperationResult.StatusOk == true) {
                var VisitInstruction = obD.VisitInstruction;

                // The created note takes its IEN from the result's Code, which is also stored on
                // the snapshot so a rollback can delete it.
                VisitInstruction.IEN = currentOperationResult.Code;
                VisitInstruction.Texts.Value = obD.VisitInstruction.Texts.Value.Replace("\r\n", " ").Trim();

                var problemViewModel = ProblemViewModels.FirstOrDefault(p1 => p1.Problem.IEN == obD.VisitInstruction.ProblemIEN);
                var actionSnapShot = new RPCActionSnapShot(
                    problemViewModel, 
                    callback, 
                    VisitInstruction,
                    RPCAction.Add, 
                    "Created a OB Note.",
                    "Rolling back will delete the following OB Note--> " + obD.VisitInstruction.Texts.Value,
                    IPLType.OBNote, IPLType.InstructionText, 
                    InstructionType.OBNote, "", 
                    currentOperationResult.Code);

                ChangeManager.RegisterRPCAction(actionSnapShot);
                if(problemViewModel != null) {
                    problemViewModel.LoginProviderLatestInfo.InUnitOBNotes.Add(VisitInstruction);
                    if(problemViewModel.ProviderInfo.InUnitOBNotes.Count == 0)
                    {
                        problemViewModel.ProviderInfo.InUnitOBNotes.Add(problemViewModel.LoginProviderLatestInfo.InUnitOBNotes[0]);
                    }
                    problemViewModel.Problem = MVM.LoadProblem(problemViewModel.Problem );
                    problemViewModel.RePopulateCVGs();
                }
            }
       
            callback.Invoke(); //refresh Visit Instructions and CarePlan Summaries
        }

        /// <summary>
        /// Mirrors UpdateVisitInstruction for OB notes: same text handling, the AddOBNote call, and
        /// a snapshot that restores the previous text.
        /// </summary>
        private void UpdateOBNote(VisitInstructionDTO obD, Action callback) 
        {
            if (obD.VisitInstruction.Texts.Value.Length == 0) {
                return;
            }

            if (obD.VisitInstruction.Texts.Value.Contains("\r\n")) {
                obD.VisitInstruction.Texts.Value = 
                    obD.VisitInstruction.Texts.Value.Replace("\r\n", " ").Trim();
            }

            var instructionOperationResult = ProblemRepos.AddOBNote(obD.VisitInstruction);

            if (instructionOperationResult.StatusOk == true) {
                var visitInstruction = obD.VisitInstruction;
                
                visitInstruction.Texts.Value = obD.VisitInstruction.Texts.Value.Replace("\r\n", " ").Trim();
                var currentValue = obD.PreviousText.Replace("\r\n", "");

                var problemViewModel = ProblemViewModels.FirstOrDefault(p1 => p1.Problem.IEN == obD.VisitInstruction.ProblemIEN);
                var actionSnapShot = new RPCActionSnapShot(
                    problemViewModel,
                    callback, 
                    visitInstruction, 
                    RPCAction.Update, 
                    "Changed a OB Note text.",
                    "Rolling back will restore the previous OB Note--> " + (currentValue == "" ? "<empty string>" : currentValue),
                    IPLType.OBNote, IPLType.InstructionText, InstructionType.OBNote, currentValue, 0)
                    {
                          NewIEN = obD.VisitInstruction.IEN
                    };

                ChangeManager.RegisterRPCAction(actionSnapShot);
                if(problemViewModel != null) {
                    var matchingVisitInstruction = problemViewModel.LoginProviderLatestInfo.InUnitOBNotes.FirstOrDefault(g => g.IEN == obD.VisitInstruction.IEN);
                    if(matchingVisitInstruction != null) {
                        matchingVisitInstruction.Texts.Value = visitInstruction.Texts.Value;
                    }
                    // The first ProviderInfo OB note is read by index, so that list must not be
                    // empty when the matching problem is found.
                    if(problemViewModel.ProviderInfo.InUnitOBNotes[0].IEN == obD.VisitInstruction.IEN) {
                        problemViewModel.ProviderInfo.InUnitOBNotes[0].Texts.Value = visitInstruction.Texts.Value;
                    }
                    problemViewModel.Problem = MVM.LoadProblem(problemViewModel.Problem);
                    problemViewModel.RePopulateCVGs();
                }
            }

            callback.Invoke(); //refresh Visit Instructions and CarePlan Summaries
        }

        #endregion
    }
}
