/*
 * Backs the visit dialog for a set of problem view models handed over by the main view model. It
 * tracks which problems are checked for this visit and restores their episodicity and
 * fracture-healing choices from the visit's existing POV records. Checkbox state lives in
 * LocalIsPOV until SaveCommand copies it into IsPOV. Save then writes the E&M code, outpatient or
 * inpatient POVs and educations, and deletes POVs of unchecked problems. Instruction, goal,
 * care-plan and OB note edits go through UpdateInstructions, and each successful write is
 * registered with ChangeManager so CancelCommand can offer to undo them.
 */
using NORVOTRO.Base;
using NORVOTRO.Interface.ViewModel;
using NORVOTRO.Model;
using NORVOTRO.Repository;
using NORVOTRO.Util;
using NORVOTRO.View;
using CDACommon.Service.Message;
using CDACommon.VueCentric;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Windows.Input;

namespace NORVOTRO.ViewModel
{
    public class POVViewModel : BaseViewModel, ISaveCommandProvider
    {
        // Private Properties
        private readonly List<EMLevelOfServiceViewModel> _emLevelOfServiceList = new List<EMLevelOfServiceViewModel>();
        private ObservableCollection<EMLevelOfServiceViewModel> _emLevelOfServiceListFiltered = new ObservableCollection<EMLevelOfServiceViewModel>();
        private Model.Repository.SecurityKeys _emSecurityKeys;
        /// <summary>
        /// Maps a readiness term to its IEN. The constructor adds a blank term mapped to 0, and
        /// ReadinessStrings exposes the keys.
        /// </summary>
        private readonly Dictionary<string, int> _readinessDic = new Dictionary<string, int>();
        private IList<ReadinessRecord> _readinessRecords = new ObservableCollection<ReadinessRecord>();
        /// <summary>
        /// Filled from the _readinessDic keys the first time ReadinessStrings is read.
        /// </summary>
        private List<string> _readinessStrings = new List<string>();
        private ProblemViewModel _primaryPOVProblemViewModel = null;
        /// <summary>
        /// Cache for ExistingPOVs. Null means not yet loaded or cleared by TryToDeletePOVs, and the
        /// next read reloads from MVM and reapplies episodicity and fracture healing.
        /// </summary>
        private IList<POVRecord> _existingPOVs = null;
        private EMLevelOfServiceViewModel _highlightedEMLevel;
        private ObservableCollection<ProblemViewModel> _problemViewModels = new ObservableCollection<ProblemViewModel>();
        public readonly MainViewModel MVM = null;
        /// <summary>
        /// CPT code found on the encounter by EMGetCPTCode. EMSaveCPTCode compares the selection
        /// against it to skip unchanged saves and passes its SIEN when replacing or clearing it.
        /// </summary>
        private StringId _originalCPTCode = null;
        /// <summary>
        /// Three states: null until RollbackHasBeenCompleted is first read, which then derives it
        /// from ChangeManager; CancelCommand sets it back to null when it closes without a rollback
        /// prompt.
        /// </summary>
        private bool? _rollbackHasBeenCompleted = null;
        private EMPatientType _selectedPatientType;
        private ProblemViewModel _selectedProblemViewModel;
        private bool _hasAnyEducation;
        private bool _saveCancelled;

        
        // Public Properties
        public POVViewModel(MainViewModel mvmodel, VisitContext visitContext)
        {
            MVM = mvmodel;
            VisitContext = visitContext;
            // Dictionary.Add throws ArgumentException on a repeated key, so two readiness records
            // with the same term, or a record whose term is blank, stop construction.
            foreach (ReadinessRecord rt in Model.Repository.ProblemRepos.ReadinessRecords)
            {
                _readinessDic.Add(rt.Term, rt.IEN);
            }
            // The blank term maps to 0, so an unset readiness still resolves to an IEN and appears
            // as an empty choice in ReadinessStrings.
            _readinessDic.Add("", 0);
            
            ComprehensionLevels = new ObservableCollection<string>();
            ComprehensionLevels = Model.Repository.ProblemRepos.GetComprehensionLevels();
            // A blank entry is appended so the user can clear the comprehension level.
            ComprehensionLevels.Add("");
            // The change manager covers MVM's selected problems and collects every registered RPC
            // action that a rollback can reverse.
            ChangeManager = new RPCChangeManager(mvmodel.SelectedProblemViewModels);
            // The result decides EMVisible and EMEnabled; the EMSecurityKeys setter raises change
            // notices for both.
            EMSecurityKeys = Model.Repository.ProblemRepos.CheckSecurity
            ("BGO DISABLE E&M EDITING", "BGOZ VCPT EDIT");
            
            // Runs before the CPT lookup below; it sets SelectedPatientType, and that setter is
            // what fills EMLevelOfServiceListFiltered.
            _fillEandM();
            // The VisitContext setter ran before the level list was filled, so the saved code is
            // matched again here.
            EMGetCPTCode();
        }

        public ICommand AddTreatmentCommand
        {
            get
            {
                return GetCommand("AddTreatmentCommand", (cp) =>
                {
                    // Seeds the picker with a record tied to the current problem, so the command
                    // needs SelectedProblemViewModel to be set.
                    TreatmentRecord tr = new TreatmentRecord
                    {
                        ProblemIEN = SelectedProblemViewModel.Problem.IEN                       
                    };
                    TreatmentSelectViewModel tsvm = new TreatmentSelectViewModel
                    {
                        Treatment = tr,
                        Title = "Treatment/Regimen",
                        Problem = SelectedProblemViewModel.Problem
                        
                    };

                    TreatmentSelectView dlg = new TreatmentSelectView
                    {
                        Context = tsvm
                    };

                    // The dialog passes back its treatment records, or null when dismissed; null
                    // leaves the problem's treatments unchanged.
                    tsvm.CloseCallback = (crs) =>
                    {
                        dlg.Close();
                        if (crs != null)
                        {
                            List<TreatmentRecord> crs2 = new List<TreatmentRecord>();
                            foreach (TreatmentRecord cr in crs)
                            {
                                // Every returned record is stamped with problem, visit handle,
                                // provider and host time before filtering, so new records carry
                                // them when ProcessTreatments adds them.
                                cr.ProblemIEN = SelectedProblemViewModel.Problem.IEN;
                                cr.VisitIEN = Context.Encounter.Handle;
                                cr.ProviderIEN = Context.Encounter.Provider;
                                cr.EnteredDate = Context.Session.HostDateTime;    
                                // Checked records are kept for saving; ProcessTreatments later
                                // adds those with IEN 0 and leaves already saved ones alone.
                                if (cr.IsSelected && !cr.Delete)
                                {
                                    crs2.Add(cr);
                                }
                                
                                // A record that was saved before (IEN not 0) and is now unchecked
                                // is flagged for deletion so ProcessTreatments removes it on the
                                // server.
                                if (!cr.IsSelected && cr.IEN != 0)
                                {
                                    cr.Delete = true;
                                    crs2.Add(cr);
                                }
                                
                                // A checked record that still carries a Delete flag has it
                                // cleared, because ProcessTreatments deletes every flagged record
                                // regardless of IsSelected.
                                if(cr.Delete && cr.IsSelected)
                                {
                                    cr.Delete = false;
                                    crs2.Add(cr);
                                }

                            }
                            // ProcessTreatments strips deleted and blank entries from crs2 in
                            // place, so SelectedTreatments receives only the surviving records.
                            if (crs2.Count > 0)
                            {
                                ProcessTreatments(ref crs2);

                                SelectedProblemViewModel.SelectedTreatments = crs2;
                            }
                        }
                    };
                    // ShowDialog blocks until the callback closes the dialog, so all server work
                    // above finishes before the command returns.
                    dlg.ShowDialog();
                }, (cp) => true);
            }
        }

        public bool ApplyToAllEducations { get; set; }

        public ObservableCollection<string> AsthmaControls
        {
            get
            {
                return Model.Repository.ProblemRepos.AsthmaControls;
            }
        }

        public ICommand CancelCommand
        {
            get
            {
                return GetCommand("CancelCommand",
                    (p) =>
                    {
                        try
                        {
                            // Unsaved checkbox changes are discarded by resetting LocalIsPOV to
                            // the persisted IsPOV of each problem.
                            foreach(var pvm in ProblemViewModels)
                            {
                                pvm.LocalIsPOV = pvm.Problem.IsPOV;
                            }
                            // Writes from UpdateInstructions are already on the server, so while
                            // any remain rescindable the user is shown the rollback view before
                            // the dialog closes.
                            if (!RollbackHasBeenCompleted || ChangeManager.RescindableActions.Count > 0)
                            {
                                // The rollback view binds to this object and reaches
                                // RollbackCommand through it; the dialog closes unsaved once that
                                // view is dismissed.
                                Rollback2View RBview = new Rollback2View
                                {
                                    DataContext = this
                                };
                                RBview.ShowDialog();
                                CloseCallback(false);
                            }
                            else
                            {
                                // Clearing the flag makes the next read of
                                // RollbackHasBeenCompleted recompute it from ChangeManager.
                                _rollbackHasBeenCompleted = null;
                                CloseCallback(false);
                            }
                        }
                        catch (Exception e)
                        {
                            // Errors end in a message box instead of escaping the command handler.
                            MessageBox.Show(e.Message);
                        }
                    },
                    (p) => true);
            }
        }
        
        public RPCChangeManager ChangeManager { get; set; }
        public Action<bool> CloseCallback { get; set; }
        public ObservableCollection<string> ComprehensionLevels { get; set; }

        public bool EMEnabled
        {
            get
            {
                // View-only users see the E&M list but cannot edit it.
                return EMVisible && !EMSecurityKeys.IsViewOnly;
            }
        }

        public ObservableCollection<EMLevelOfServiceViewModel> EMLevelOfServiceListFiltered
        {
            get
            {
                return _emLevelOfServiceListFiltered;
            }

            // Only SelectedPatientType replaces the collection, and it swaps in a new instance
            // each time, so bindings follow the notification rather than item changes.
            private set
            {
                _emLevelOfServiceListFiltered = value;
                NotifyPropertyChanged("EMLevelOfServiceListFiltered");
            }
        }

        public Model.Repository.SecurityKeys EMSecurityKeys
        {
            get
            {
                return _emSecurityKeys;
            }
            set
            {
                _emSecurityKeys = value;
                // EMVisible and EMEnabled are computed from these keys, so they are announced with
                // them.
                NotifyPropertyChanged("EMSecurityKeys");
                NotifyPropertyChanged("EMVisible");
                NotifyPropertyChanged("EMEnabled");
            }
        }

        public ICommand EMShowCPTLongNameCommand
        {
            get
            {
                return GetCommand("EMShowCPTLongNameCommand",
                    (p) =>
                    {
                        // The long name is looked up for the highlighted row, not the selected
                        // one; with no highlight only a warning is shown.
                        if (HighlightedEMLevel == null)
                            MessageService.WarnMessage("Click on an E&M Code to view its Long Name", "CPT Long Name");
                        else
                        {
                            string getLongName = Model.Repository.ProblemRepos.EMGetCPTLongName(HighlightedEMLevel.CPTCode);
                            // A null or empty lookup result is reported as not found rather than
                            // shown as a blank name.
                            if (string.IsNullOrEmpty(getLongName))
                                MessageService.ErrorMessage("A CPT Long Name was not found for CPT Code " + HighlightedEMLevel.CPTCode, "CPT Long Name");
                            else
                                MessageService.InfoMessage(HighlightedEMLevel.CPTCode + ": " + getLongName, "CPT Long Name");
                        }
                    },
                    (p) => true);
            }
        }

        public bool EMVisible
        {
            get
            {
                // Needs at least one E&M role key, neither disable flag, and an outpatient
                // encounter; a provider on an inpatient encounter gets false.
                return (EMSecurityKeys.IsProvider ||
                    EMSecurityKeys.IsCAC ||
                    EMSecurityKeys.IsViewOnly ||
                    EMSecurityKeys.IsEnabled)
                    && (!EMSecurityKeys.DisabledForUser && !EMSecurityKeys.DisabledForClass)
                    && (IsOutpatient);
            }
        }

        public IList<POVRecord> ExistingPOVs
        {
            get
            {
                // Loaded once and cached; later reads return the same list until TryToDeletePOVs
                // clears it.
                if (_existingPOVs != null)
                {
                    return _existingPOVs;
                }

                // With no visit on the context the method returns an empty list without caching, so
                // a later read retries.
                if (_visitContext.Visit == null)
                {
                    return new List<POVRecord>();
                }

                // The list comes from MVM, and the loop below copies each record's saved choices
                // onto the matching problem view model of this dialog.
                _existingPOVs = MVM.ExistingPOVs;
                
                foreach (POVRecord pov in _existingPOVs)
                {
                    // Records whose problem is not in this dialog are skipped;
                    // ExistingPrimaryPOVProblemViewModel and PrimaryPOVCandidates still use them.
                    ProblemViewModel pvm = ProblemViewModels.FirstOrDefault(s => s.Problem.IEN == pov.ProblemIEN);
                    if (pvm != null)
                    {
                        pvm.ResetActivePOV();
                        // Episodicity is matched by term; with no match ResolvedEpisodicity
                        // becomes null and nothing is marked selected.
                        pvm.EpisodicityResolution.ResolvedEpisodicity = pvm.EpisodicityResolution.EREpisodicities.FirstOrDefault(e => e.Term == pov.EpisodicityTerm);
                        if (pvm.EpisodicityResolution.ResolvedEpisodicity != null)
                            pvm.EpisodicityResolution.ResolvedEpisodicity.IsSelected = true;

                        // Fracture healing is restored only for a problem that offers healings,
                        // already has a POVIEN, and whose POV record carries a non-empty concept
                        // ID, matched by that ID.
                        if ((pvm.Problem.HasFractureHealings) && (pvm.Problem.POVIEN != 0) && (pov.SelectedHealing.SNOMEDConceptID != ""))
                        {
                            pvm.SelectedFractureHealing = pvm.Problem.FractureHealings.FirstOrDefault(x => x.SNOMEDConceptID == pov.SelectedHealing.SNOMEDConceptID);
                        }
                    }
                }

                return _existingPOVs;
            }            
        }
        
        public bool IsBEHPovCvg
        {
            get
            {
                return Model.Repository.ProblemRepos.IsBEHPovCvg;
            }
        }

        public string AsthmaControl
        {
            get
            {
                // Reads and writes the first asthma-related problem only. With none, the getter
                // returns "" and the setter drops the value but still raises the notice.
                ProblemViewModel pvm = ProblemViewModels.FirstOrDefault(p => p.Problem.IsAsthmaRelated);
                if (pvm != null)
                    return pvm.Problem.AsthmaControl;
                else
                    return "";
            }
            set
            {
                ProblemViewModel pvm = ProblemViewModels.FirstOrDefault(p => p.Problem.IsAsthmaRelated);
                if(pvm != null)
                    pvm.Problem.AsthmaControl = value;
                NotifyPropertyChanged("AsthmaControl");
            }
        }

        /// <summary>
        /// The finding headers and hints are passed through from MVM, and no change notice for them
        /// is raised here.
        /// </summary>
        public StringId FindingAbnormalHeader
        {
            get
            {
                return MVM.FindingAbnormalHeader;
            }
        }

        public string FindingAbnormalHint
        {
            get
            {
                return MVM.FindingAbnormalHint;
            }
        }

        public StringId FindingNormalHeader
        {
            get
            {
                return MVM.FindingNormalHeader;
            }
        }

        public string FindingNormalHint
        {
            get
            {
                return MVM.FindingNormalHint;
            }
        }
        
        public StringId FindingUnspecifiedHeader
        {
            get
            {
                return MVM.FindingUnspecifiedHeader;
            }
        }

        public string FindingUnspecifiedHint
        {
            get
            {
                return MVM.FindingUnspecifiedHint;
            }
        }
        
        public ProblemViewModel PrimaryPOVProblemViewModel
        {
            get
            {
                // Chosen lazily: the problem MVM marks as an existing primary POV, else the first
                // problem of this dialog, else null when the dialog has no problems. The choice is
                // cached.
                if (_primaryPOVProblemViewModel == null)
                {
                    var problem = ExistingPrimaryPOVProblemViewModel;
                    if (problem != null)
                        _primaryPOVProblemViewModel = problem;
                    else
                    {
                        if (ProblemViewModels.Count > 0)
                            _primaryPOVProblemViewModel = ProblemViewModels[0];
                    }
                }
                return _primaryPOVProblemViewModel;
            }
            set
            {
                // The setter raises no change notice, so bindings do not see the new primary until
                // another notice refreshes them.
                _primaryPOVProblemViewModel = value;
            }
        }

        public ProblemViewModel ExistingPrimaryPOVProblemViewModel
        {
            get
            {
                // Searches all of MVM's problems, not just this dialog's, for one whose IEN is on
                // an existing POV flagged primary. It is recomputed on every read.
                var problem = MVM.GetProblemFirstOrDefault(p => ExistingPOVs.Where(ep => ep.IsPrimaryPOV).Select(ep => ep.ProblemIEN).Contains(p.Problem.IEN));
                return problem;
            }
        }

        /// <summary>
        /// Called from outside after a checkbox toggles, since both properties depend on LocalIsPOV
        /// values this class does not watch.
        /// </summary>
        public void UpdateHasAbNormPVMs()
        {
            NotifyPropertyChanged("HasAbNormPVMs");
            NotifyPropertyChanged("HasAnyPVMsRequiringAbNorm");
        }
        
        public bool HasAbNormPVMs
        {
            get
            {
                return HasAnyPVMsRequiringAbNorm != null && HasAnyPVMsRequiringAbNorm.Any();
            }
        }

        public List<ProblemViewModel> HasAnyPVMsRequiringAbNorm
        {
            get
            {
                // Only locally checked problems that require an abnormal finding count; the list
                // is rebuilt on every read.
                IEnumerable<ProblemViewModel> pvmsHasAnyRequireAbNorm = ProblemViewModels.Where(p => p.Problem.RequireAbNorm && p.LocalIsPOV);
                
                return pvmsHasAnyRequireAbNorm.ToList();
            }
        }

        public EMLevelOfServiceViewModel HighlightedEMLevel
        {
            get
            {
                return _highlightedEMLevel;
            }
            set
            {
                _highlightedEMLevel = value;
                NotifyPropertyChanged("HighlightedEMLevel");
            }
        }
        
        public Action<object> ImmediateCloseCallback { get; set; }

        public bool IsInpatient
        {
            get
            {
                // Read from the encounter on each access, so IsOutpatient and EMVisible follow the
                // current encounter.
                return Context.Encounter.Inpatient;
            }
        }

        public bool IsOutpatient
        {
            get
            {
                return !IsInpatient;
            }
        }

        public bool MultipleProblemsSelected { get; set; }

        public List<ProblemViewModel> PrimaryPOVCandidates
        {
            get
            {
                // Union of this dialog's problems and MVM problems that already have a POV on the
                // visit, deduplicated by IEN with dialog problems first. Dialog IENs 5 and 7 plus
                // existing POVs on 7 and 9 give 5, 7, 9.
                List<ProblemViewModel> safe = ProblemViewModels.ToList();
                List<ProblemViewModel> questionable = MVM.GetProblemsWhere(p => ExistingPOVs.Select(pv => pv.ProblemIEN).Contains(p.Problem.IEN));
                foreach (ProblemViewModel safep in questionable)
                {
                    if (safe.All(p=> p.Problem.IEN != safep.Problem.IEN))
                        safe.Add(safep);
                }
                return safe;
            }
        }

        public IList<ReadinessRecord> ReadinessRecords
        {
            get
            {
                return _readinessRecords;
            }
            set
            {
                _readinessRecords = value;
                NotifyPropertyChanged("ReadinessRecords");
            }
        }

        public List<string> ReadinessStrings
        {
            get
            {
                // Built once; later changes to _readinessDic are not reflected. The list includes
                // the blank term added in the constructor.
                if (_readinessStrings.Count == 0)
                {
                    _readinessStrings = _readinessDic.Keys.ToList();
                }
                return _readinessStrings;
            }
        }

        public string ReadinessToLearn { get; set; }

        public ICommand RollbackCommand
        {
            get
            {
                return GetCommand("RollbackCommand",
                    (param) =>
                    {
                        // After ChangeManager undoes its actions, the parameter becomes the
                        // completion flag through Convert.ToBoolean, so a null parameter gives
                        // false and the string "True" gives true.
                        Rollback();
                        RollbackHasBeenCompleted = Convert.ToBoolean(param);
                    },
                    (param) => true);
            }
        }

        public bool RollbackHasBeenCompleted
        { 
            get
            {
                // The first read counts the run as complete when there is nothing to rescind;
                // later reads return the stored value until it is set or reset.
                if (!_rollbackHasBeenCompleted.HasValue)
                    _rollbackHasBeenCompleted = (ChangeManager.RescindableActions.Count == 0);
                return _rollbackHasBeenCompleted.Value;
            }
            set
            {
                _rollbackHasBeenCompleted = value;
            }
        }

        public ICommand SaveCommand
        {
            get
            {
                // The command can run only while AllAbNormSet holds, so every checked problem that
                // needs an abnormal finding must have one of the three findings.
                return GetCommand("SaveCommand",
                    (p) =>
                    {
                        try
                        {
                            List<bool> previousIsPOV = ProblemViewModels.Select(x => x.IsPOV).ToList();
                            // The education copying and the LocalIsPOV commit below happen only
                            // when a problem is selected.
                            if (SelectedProblemViewModel != null)
                            {
                                foreach (var pvm in ProblemViewModels)
                                {
                                    // Another problem with educations but no comprehension,
                                    // readiness or duration inherits the selected problem's
                                    // values, so its educations are not saved without them.
                                    if ((pvm.Problem.IEN != SelectedProblemViewModel.Problem.IEN)
                                        && (pvm.HasAnyEducation)
                                        && (string.IsNullOrEmpty(pvm.ComprehensionLevel) && string.IsNullOrEmpty(pvm.ReadinessString) && pvm.EducationDuration == 0))
                                    {
                                        pvm.ComprehensionLevel = SelectedProblemViewModel.ComprehensionLevel;
                                        pvm.ReadinessString = SelectedProblemViewModel.ReadinessString;
                                        pvm.EducationDuration = SelectedProblemViewModel.EducationDuration;
                                    }
                                    // Commits the checkbox state; Save reads IsPOV, so problems
                                    // unchecked here end up in the delete warning.
                                    pvm.IsPOV = pvm.LocalIsPOV;
                                }
                            }
                            
                            // Save shows and handles its own errors; the catch here covers the
                            // copying above and the close callback.
                            _saveCancelled = false;
                            Save();
                            if (_saveCancelled)
                            {
                                for (int i = 0; i < previousIsPOV.Count && i < ProblemViewModels.Count; i++)
                                    ProblemViewModels[i].Problem.IsPOV = previousIsPOV[i];
                            }
                            else if (CloseCallback != null)
                            {
                                CloseCallback(true);
                            }
                        }
                        catch (Exception e)
                        {
                            MessageService.ErrorMessage(e, "SaveCommand Error");
                        }
                    },
                    (p) => AllAbNormSet);
            }
        }
        
        public bool AllFractureHealingSet
        {
            get
            {
                // Any problem that offers fracture healings must have one selected, checked as a
                // POV or not; with no such problems the check passes.
                if (HasAnyFractureHealings)
                {
                    return !ProblemViewModels.Any(fr => fr.HasFractureHealings &&
                            fr.SelectedFractureHealing == null);
                }
                return true;
            }
        }

        private bool AllAbNormSet
        {
            get
            {
                List<ProblemViewModel>  pvmsHasAnyRequireAbNorm = HasAnyPVMsRequiringAbNorm;
                if (pvmsHasAnyRequireAbNorm.Count > 0)
                {
                    // A problem passes when any of abnormal, unspecified or normal is set. One
                    // checked problem with all three false blocks SaveCommand.
                    return !pvmsHasAnyRequireAbNorm.Any(pv => (!pv.FindingAbnormal &&  !pv.FindingUnspecified && !pv.FindingNormal));

                }
                return true;
            }
        }

        private bool SetLaterality(ProblemRecord problem)
        {
            bool lateralitySet = false;

            LateralityViewModel lvm = new LateralityViewModel
            {
                Title = "Set the Laterality for " + problem.SNOMEDDesc,
            };

            LateralityView dlg = new LateralityView
            {
                Context = lvm
            };

            // The dialog passes null when dismissed, which leaves the laterality untouched and the
            // result false.
            lvm.CloseCallback = (laterality) =>
            {
                dlg.Close();
                if (laterality != null)
                {
                    problem.Laterality = laterality;
                    lateralitySet = true;
                }
            };
            dlg.ShowDialog();

            // ShowDialog blocks until the callback runs, so the captured flag already holds the
            // outcome when it is returned.
            return lateralitySet;
        }

        public EMLevelOfServiceViewModel SelectedEMLevel
        {
            get
            {
                // Looks only at the filtered list, so a level left selected under the other
                // patient type does not count.
                return EMLevelOfServiceListFiltered.FirstOrDefault(em => em.IsSelected);
            }
        }

        public EMPatientType SelectedPatientType
        {
            get
            {
                return _selectedPatientType;
            }
            set
            {
                _selectedPatientType = value;
                NotifyPropertyChanged("SelectedPatientType");
                // Rebuilds the filtered list from the full list, reusing the same view model
                // instances, so selection and the long-name lookup follow the chosen patient type.
                EMLevelOfServiceListFiltered =
                    new ObservableCollection<EMLevelOfServiceViewModel>(_emLevelOfServiceList.Where(et => et.PatientType == value).ToList());
            }
        }

        public ProblemViewModel SelectedProblemViewModel
        {
            get
            {
                return _selectedProblemViewModel;
            }
            set
            {
                // Returning early on the same value avoids a redundant notice and keeps
                // HasAnyEducation untouched.
                if (value == _selectedProblemViewModel)
                    return;
                
                _selectedProblemViewModel = value;
                // Mirrors the new problem's education flag so the education controls follow the
                // selection; no selection gives false.
                HasAnyEducation = _selectedProblemViewModel?.HasAnyEducation ?? false;
                NotifyPropertyChanged("SelectedProblemViewModel");
            }
        }

        public bool HasAnyEducation
        {
            get
            {
                return _hasAnyEducation;
            }
            set
            {
                _hasAnyEducation = value;
                NotifyPropertyChanged("HasAnyEducation");
            }
        }

        
        public bool HasAnyAsthmaRelated
        {
            get
            {
                // Only locally checked problems count, so UpdateHasAnyAsthmaRelated has to be
                // called after a toggle.
                return ProblemViewModels.Any(p => p.LocalIsPOV && p.IsAsthmaRelated);
            }
        }

        public bool HasAnyFractureHealings
        {
            get
            {
                // Looks at every problem, checked or not, in step with AllFractureHealingSet.
                return ProblemViewModels.Any(p => p.HasFractureHealings);
            }
        }

        public void UpdateHasAnyAsthmaRelated()
        {
            NotifyPropertyChanged("HasAnyAsthmaRelated");
        }

        public ObservableCollection<ProblemViewModel> ProblemViewModels
        {
            get
            {
                return _problemViewModels;
            }
            set
            {
                _problemViewModels = value;
                if (value != null)
                {
                    // Every problem handed to the dialog starts checked for this visit.
                    foreach (ProblemViewModel pvm in _problemViewModels)
                        pvm.LocalIsPOV = true;
                    // With more than one problem, education details default to being shared across
                    // all; this setter turns the option on but never off.
                    MultipleProblemsSelected = _problemViewModels.Count > 1;
                    if (MultipleProblemsSelected)
                        ApplyToAllEducations = true;
                    // The first problem becomes selected, which also sets HasAnyEducation through
                    // the SelectedProblemViewModel setter.
                    SelectedProblemViewModel = _problemViewModels.FirstOrDefault();
                }
                //Seemed to need this to make the header find abnormal header update
                //after switching a PVM from a POV to Not a POV 
                //Which UpdateHasAbNormPVMs did not do even though it has NotifyPropertyChanged() calls
                NotifyPropertyChanged("ProblemViewModels");
            }
        }

        public ICommand UpdateInstructionsCommand
        {
            get
            {
                return GetCommand("UpdateInstructionsCommand",
                    (parameter) =>
                    {
                        // A parameter that is not an Action arrives as null, and each successful
                        // write in UpdateInstructions invokes the callback.
                        Action callback = parameter as Action;
                        UpdateInstructions(callback);
                    },
                    parameter => true);
            }
        }
        
        public VisitContext VisitContext
        {
            get
            {
                return _visitContext;
            }
            set
            {
                _visitContext = value;
                NotifyPropertyChanged("VisitContext");
                NotifyPropertyChanged("IsInpatient");
                NotifyPropertyChanged("IsOutpatient");
                NotifyPropertyChanged("EMVisible");
                NotifyPropertyChanged("EMEnabled");
                // Changing the visit rereads the encounter's CPT code so the E&M selection matches
                // what is saved on it.
                EMGetCPTCode();
            }
        }

        // Public Methods
        public void HandleEMLevelOfServiceSelected(EMLevelOfServiceViewModel emLevelOfService)
        {
            // Clears every other level in the filtered list, so at most one visible level stays
            // selected at a time.
            foreach (EMLevelOfServiceViewModel em in EMLevelOfServiceListFiltered)
                if (em != emLevelOfService)
                    em.IsSelected = false;
        }

        public void RollbackPOV_UIAssistance()
        {
            foreach (ProblemViewModel pvm in ProblemViewModels)
            {
                // Problems with no existing POV record on the visit are unchecked; those already
                // saved as POVs keep their state.
                if (!ExistingPOVs.Select(epe => epe.ProblemIEN).Contains(pvm.Problem.IEN))
                {
                    pvm.IsPOV = false;
                    // POV text that merely copied the provider text is cleared, while text the
                    // user changed is kept.
                    if (pvm.POVProviderText == pvm.ProviderText)
                        pvm.POVProviderText = "";
                }
            }
        }

        // Private Methods
        private VisitContext _visitContext { get; set; }

        private void _fillEandM()
        {
            EMLevelOfService[] emLevelOfServices = EMRepository.GetEMOptions();
            foreach (EMLevelOfService emLevelOfService in emLevelOfServices)
            {
                EMLevelOfServiceViewModel viewModel = new EMLevelOfServiceViewModel(emLevelOfService);
                // Each level view model reports its own selection through this handler, which
                // keeps the single selection.
                viewModel.OnEMLevelOfServiceSelected += HandleEMLevelOfServiceSelected;
                _emLevelOfServiceList.Add(viewModel);
            }
            // The patient type is picked from the repository, and setting it fills the filtered
            // list.
            bool NewPatient = EMRepository.IsNewPatient();
            SelectedPatientType = NewPatient ? EMPatientType.NewPatient : EMPatientType.EstablishedPatient;
        }

        private void AddVisitInstruction(VisitInstructionDTO viD, Action callback)
        {
            // Empty text is not sent and no rollback action is registered.
            if (viD.VisitInstruction.Texts.Value.Length == 0)
                return;
            // Line breaks become spaces and the text is trimmed before sending, so "Rest\r\nFluids
            // " is stored as "Rest Fluids".
            if (viD.VisitInstruction.Texts.Value.Contains("\r\n"))
                viD.VisitInstruction.Texts.Value = viD.VisitInstruction.Texts.Value.Replace("\r\n", " ").Trim();
            OperationResult opResult = Model.Repository.ProblemRepos.AddVisitInstruction(viD.VisitInstruction);
            // A failed or unknown status leaves local lists unchanged and skips the callback.
            if (opResult.StatusOk.HasValue && opResult.StatusOk.Value)
            {
                VisitInstruction vi = viD.VisitInstruction;
                // The new record takes the IEN returned by the server, and the snapshot below
                // carries it so a rollback can delete this instruction.
                vi.IEN = opResult.Code;
                vi.Texts.Value = viD.VisitInstruction.Texts.Value.Replace("\r\n", " ").Trim();

                ProblemViewModel pvm = ProblemViewModels.FirstOrDefault(p1 => p1.Problem.IEN == viD.VisitInstruction.ProblemIEN);

                RPCActionSnapShot redoSym = new RPCActionSnapShot(pvm,
                    callback, vi,
                    RPCAction.Add,
                    "Created a visit instruction.",
                    "Rolling back will delete the following Instruction--> " + viD.VisitInstruction.Texts.Value,
                    IPLType.VisitInstruction,
                    IPLType.InstructionText,
                    InstructionType.VisitIns,
                    "",
                    opResult.Code);

                // Registering makes this add undoable through RollbackCommand and keeps
                // CancelCommand offering the rollback view.
                ChangeManager.RegisterRPCAction(redoSym);

                if (pvm != null)
                {
                    pvm.LoginProviderLatestInfo.InUnitVisitInstructions.Add(vi);
                    // When the provider's list is empty it is seeded with the first login-provider
                    // entry, so the displayed instruction is not blank.
                    if (pvm.ProviderInfo.InUnitVisitInstructions.Count == 0)
                        pvm.ProviderInfo.InUnitVisitInstructions.Add(pvm.LoginProviderLatestInfo.InUnitVisitInstructions[0]);
                    pvm.RePopulateCVGs();
                }
                // Runs only after a successful write.
                callback();
            }
        }

        private void EMGetCPTCode()
        {
            if (Context.Encounter.Handle == 0)  //Can be true if LoadData triggers EMGetCPT Code BEFORE sigCtx has been created
                return;                         //If we don't return LoadData throws an Exception, but work still goes on   
            StringId cptCode = Model.Repository.ProblemRepos.EMGetCPTCode(Context.Encounter.Handle, Context.Patient.Handle);
            if (cptCode == null)    //Legacy BGO code could have crashed and #681.06 E&M was not saved which should not be an exception
                return;         
            // Matching against the full list first lets the patient type switch to the saved
            // code's type before the filtered list is searched.
            EMLevelOfServiceViewModel matchedModel = _emLevelOfServiceList.FirstOrDefault(ls => ls.CPTCode == cptCode.Str);
            if (matchedModel != null)
            {
                SelectedPatientType = matchedModel.PatientType;
                // The filtered list was just rebuilt for that patient type and holds the same
                // instance.
                matchedModel = EMLevelOfServiceListFiltered.FirstOrDefault(ls => ls.CPTCode == cptCode.Str);
            }
            if (matchedModel != null)
            {
                matchedModel.IsSelected = true;
                // Recorded only when a matching level exists, so a code outside the list is never
                // treated as the original.
                _originalCPTCode = cptCode;
            }
        }

        private void EMSaveCPTCode()
        {
            // Hidden E&M, such as for inpatients or disabled users, is never saved.
            if (!EMVisible)
                return;
            string emSelectedCPTCode = "";
            string origCPTCode = "";
            if (SelectedEMLevel != null)
                emSelectedCPTCode = SelectedEMLevel.CPTCode;
            // An unchanged selection makes no call. When the selection is cleared,
            // emSelectedCPTCode stays "" and the original SIEN is sent.
            if(_originalCPTCode != null)
            {
                if (emSelectedCPTCode == _originalCPTCode.Str)
                    return;
                origCPTCode = _originalCPTCode.SIEN;
            }
            // With neither a new selection nor an original code there is nothing to change. A new
            // code with no original sends "" as the original.
            if (!string.IsNullOrEmpty(emSelectedCPTCode) || !string.IsNullOrEmpty(origCPTCode))
            {
                OperationResult emCanOrSave = Model.Repository.ProblemRepos.EMSaveCPTCode(Context.Encounter.Handle, emSelectedCPTCode, Context.Patient.Handle, origCPTCode);
                // A warning appears only when the status is explicitly false; a null result or
                // unknown status passes silently.
                if (emCanOrSave != null && emCanOrSave.StatusOk.HasValue && !emCanOrSave.StatusOk.Value)
                    BaseViewModel.ShowMessage("Unable to save the E&M CPT Code\n\n" + emCanOrSave.Message, "E&M Save Warning");
            }
        }

        private void ProcessTreatments(ref List<TreatmentRecord> treatmentRecords)
        {
            int i = 0;
            
            // The index advances only when a record stays, because Remove shifts later items down.
            // [A(delete), B, C(no description)] deletes A, keeps B at index 0 and deletes C,
            // leaving [B].
            while (i < treatmentRecords.Count)
            {
                if ((treatmentRecords[i].Delete) || (String.IsNullOrEmpty(treatmentRecords[i].SNOMEDDesc)))
                {
                    Model.Repository.ProblemRepos.DeleteTreatment(treatmentRecords[i]);          
                    treatmentRecords.Remove(treatmentRecords[i]);
                }
                else
                {
                    i++;
                }
            }

            // Only checked records without an IEN are new; records already on the server are not
            // added again.
            foreach(var tr in treatmentRecords)
            {
                if ((tr.IsSelected) && (tr.IEN == 0))
                {
                    Model.Repository.ProblemRepos.AddTreatment(tr);
                }
            }
        }
        
        private void Rollback()
        {
            // Undoes every action registered with the change manager.
            ChangeManager.Rollback(0);

            // Restores each existing POV record's own state after the server-side undo.
            foreach (var x in ExistingPOVs)
                x.ReloadInitialState();
        }

        private void Save()
        {
            try
            {
                // Reads IsPOV as set by SaveCommand, so these are the problems the user unchecked.
                var uncheckedProblemViewModels = ProblemViewModels.Where(p => p.IsPOV == false).ToArray();
                if (uncheckedProblemViewModels.Any())
                {
                    var sb = new StringBuilder();
                    // The warning wording follows the encounter type, and each line reads
                    // "*SNOMEDConcept ID:" plus the ID, " - " and the description.
                    sb.Append("The following problems will not be saved as " + (IsInpatient ? "InPatientDx(s)" : "POV(s)") + ":\r\n\r\n");

                    foreach (var pvm in uncheckedProblemViewModels)
                    {
                        sb.Append("*SNOMEDConcept ID:");
                        sb.Append(pvm.SNOMEDConceptID);
                        sb.Append(" - ");
                        sb.Append(pvm.SNOMEDDesc);
                        sb.Append("\r\n");
                    }
                    OKCancelMessageViewModel confirmViewModel = new OKCancelMessageViewModel
                    {
                        Title = "Warning!",
                        Message = sb.ToString()
                    };

                    OKCancelMessageView dlg = new OKCancelMessageView
                    {
                        DataContext = confirmViewModel
                    };
                    // Cancel writes nothing, not even the E&M code; OK runs the same saves as the
                    // plain path plus deletion of the unchecked problems' POVs.
                    confirmViewModel.CloseCallback = (ok) =>
                    {
                        dlg.Close();
                        if (ok)
                        {
                            EMSaveCPTCode();
                            SavePOVs();
                            TryToDeletePOVs(uncheckedProblemViewModels);
                            // Signing review runs only on this path, after POVs have been deleted.
                            NORVOTRO.Util.Signing.Review();
                        }
                        else
                            _saveCancelled = true;
                    };

                    dlg.ShowDialog();
                }
                else
                {
                    // With nothing unchecked, no POV is deleted and no signing review is started.
                    EMSaveCPTCode();
                    SavePOVs();
                }
            }
            catch (Exception e)
            {
                MessageService.ErrorMessage(e, "Save POV Error");
            }
        }

        private bool _proceedAfterEducationWarning()
        {
            // Counts educations across all problems, so three educations on one problem and one on
            // another give 4.
            int eduCount = ProblemViewModels.SelectMany(pvm => pvm.Problem.Educations).Count();
            // A single education needs no warning since nothing is shared or split.
            if (ApplyToAllEducations && eduCount > 1)
            {
                DialogResult answer = MessageBox.Show("The Comprehension and Readiness will be applied to all " +
                    eduCount.ToString() + " checked educations.  The length will be divided evenly among all " +
                    eduCount.ToString() + " checked educations.", "", MessageBoxButtons.OKCancel);
                if (answer == DialogResult.Cancel)
                    return false;
            }
            return true;
        }

        private void _saveEducations()
        {
            OperationResult result;
            // Captured before any education is written, so DeleteUncheckedEducations below
            // compares against the visit's state before this save.
            EducationRecord[] educations = MVM.VisitEducations.AsEnumerable().ToArray();
            int eduCount = ProblemViewModels.SelectMany(pvm => pvm.Problem.Educations).Count();
            if (eduCount > 0)
            {
                if (ApplyToAllEducations)
                {
                    // The selected problem's duration is split evenly over every education and
                    // rounded up: 10 minutes over 3 educations gives 4 minutes each.
                    var CeilOfDurationPerEducation = Math.Ceiling((double)SelectedProblemViewModel.EducationDuration / (double)eduCount);
                    var TotalMinsUse = Convert.ToInt32(CeilOfDurationPerEducation);
                    ReadinessRecord readinessToLearnRec = new ReadinessRecord();
                    if (SelectedProblemViewModel.Problem.ReadinessToLearn != null)
                    {
                        readinessToLearnRec.Term = SelectedProblemViewModel.Problem.ReadinessToLearn.Term;


                        // Readiness is matched by term against the repository list; with no match
                        // the IEN keeps the ReadinessRecord default.
                        var readinessRec =
                            Model.Repository.ProblemRepos.ReadinessRecords.FirstOrDefault(x => x.Term == readinessToLearnRec.Term);
                        if (readinessRec != null)
                        readinessToLearnRec.IEN = readinessRec.IEN;
                    }
                    foreach (ProblemViewModel pvm in ProblemViewModels)
                    {
                        // Only checked problems with educations are written, all with the selected
                        // problem's comprehension and readiness.
                        if ((pvm.IsPOV) && (pvm.Problem.Educations.Count > 0))
                        {
                            result =
                                Model.Repository.ProblemRepos.AddVisitEducation(
                                    pvm.Problem,
                                    pvm.Problem.Educations.ToArray(),
                                    Context.Encounter.Handle,
                                    SelectedProblemViewModel.Problem.ComprehensionLevel,
                                    readinessToLearnRec,
                                    TotalMinsUse,
                                    true);

                            if (result.StatusOk.HasValue && result.StatusOk.Value)
                            {
                                MainViewModel.AppendToPOVUpdateDictionary(pvm.Problem.IEN);
                            }
                        }
                    }
                }
                else
                {
                    foreach (ProblemViewModel pvm in ProblemViewModels)
                    {
                        // Problems that are unchecked or have no educations are skipped.
                        if (!(pvm != null && pvm.IsPOV) || (pvm.Problem.Educations.Count == 0))
                        {
                            continue;
                        }
                        ReadinessRecord readinessToLearnRec = new ReadinessRecord();
                        int theTotalMinsUse = 0;
                        double CeilOfDurationPerEducation = 0.0;
                        // Each problem splits only its own duration over its own educations,
                        // rounded up: 15 minutes over 2 gives 8; a duration of 0 stays 0.
                        if (pvm.EducationDuration > 0)
                            CeilOfDurationPerEducation = Math.Ceiling((double)pvm.EducationDuration / (double)pvm.Problem.Educations.Count);
                        theTotalMinsUse = Convert.ToInt32(CeilOfDurationPerEducation);

                        if (pvm.Problem.ReadinessToLearn != null)
                        {
                            readinessToLearnRec.Term = pvm.Problem.ReadinessToLearn.Term;


                            var readinessRec =
                                Model.Repository.ProblemRepos.ReadinessRecords.FirstOrDefault(x => x.Term == readinessToLearnRec.Term);
                            if (readinessRec != null)
                                readinessToLearnRec.IEN = readinessRec.IEN;

                        }

                        result =
                            Model.Repository.ProblemRepos.AddVisitEducation(
                                pvm.Problem,
                                pvm.Problem.Educations.ToArray(),
                                Context.Encounter.Handle,
                                pvm.Problem.ComprehensionLevel,
                                readinessToLearnRec,
                                theTotalMinsUse,
                                true);
                        if (result.StatusOk.HasValue && result.StatusOk.Value)
                        {
                            MainViewModel.AppendToPOVUpdateDictionary(pvm.Problem.IEN);
                        }
                    }
                }
            }

            // Despite its name this list holds every problem view model, checked or not.
            var uncheckedProblemViewModels = ProblemViewModels.ToList();

            foreach(var pvm in uncheckedProblemViewModels)
                Model.Repository.ProblemRepos.DeleteUncheckedEducations(pvm.Problem, educations);
            
            // MVM rebuilds its problem educations after the writes and deletions so they reflect
            // the server.
            MVM.RebuildProblemEducations();
        }

        private void SavePOVs()
        {
            // Runs before any POV write, so a Cancel leaves POVs and educations untouched; Save
            // has already written the E&M code by this point.
            if (!_proceedAfterEducationWarning())
            {
                _saveCancelled = true;
                return; //Does not close and do not deselect POV checkboxes.  User may OK
            }
            // Educations are written after the POVs in both cases.
            if (IsOutpatient)
                _saveOutpatientPOVs();
            else
                _saveInpatientPOVs();
            _saveEducations();
        }

        private void _saveInpatientPOVs()
        {
            foreach (var pvm in ProblemViewModels)
            {
                if (pvm.IsPOV)
                {
                    // Each checked problem is marked as used for the inpatient encounter. Failures
                    // are not reported and leave POVIEN and Frequency unchanged.
                    OperationResult opResult = Model.Repository.ProblemRepos.SetUsedForInpatient(pvm.Problem.IEN, Context.Encounter.Handle);
                    if (opResult.StatusOk.HasValue && opResult.StatusOk.Value)
                    {
                        MainViewModel.AppendToPOVUpdateDictionary(pvm.Problem.IEN);
                        if (pvm.Problem.POVIEN == 0) // handles creation of inpatienttx
                        {
                            pvm.Problem.POVIEN = opResult.Code;
                            pvm.Problem.Frequency++;
                        }
                    }
                }
            }
        }

        private void _saveOutpatientPOVs()
        {
            OperationResult opResult;

            // Candidates include MVM problems with existing POVs, but the check below writes those
            // only when one is the primary.
            foreach (var pvm in PrimaryPOVCandidates)
            {
                // Exactly the problem returned by PrimaryPOVProblemViewModel is saved as primary;
                // every other one is saved with IsPrimaryPOV false.
                bool POVWasSet = pvm.Problem.IEN == PrimaryPOVProblemViewModel.Problem.IEN;
                if (pvm.IsPOV && (POVWasSet || ProblemViewModels.Any(x => x.Problem.IEN == pvm.Problem.IEN)))
                {
                    // The resolved episodicity is sent as a qualifier; with none chosen, the
                    // qualifiers stay as they are.
                    QualifierRecord er = pvm.EpisodicityResolution.ResolvedEpisodicity;
                    if (er != null)
                        pvm.Problem.Qualifiers.Add(er);
                    pvm.IsPrimaryPOV = POVWasSet;
                    pvm.Problem.Visit = _visitContext.Visit;

                    // Gathers injury details onto the view model before the save call sends it.
                    pvm.GetInjuryForProblemViewModel();

                    var existingPVMPOVs = ExistingPOVs.Where(pov => pov.ProblemIEN == pvm.Problem.IEN).ToList();

                    // SetAsPOVSpecial is used only when the problem has existing POV records and
                    // every one of them already has a POVIEN; otherwise SetAsPOV is used,
                    // including when there is none.
                    if (existingPVMPOVs.Count > 0 && existingPVMPOVs.All(pv => pv.POVIEN > 0))
                    {
                        opResult = Model.Repository.ProblemRepos.SetAsPOVSpecial(pvm, existingPVMPOVs);
                    }
                    else
                    {
                        opResult = Model.Repository.ProblemRepos.SetAsPOV(pvm, existingPVMPOVs);
                    }

                    if (opResult.StatusOk.HasValue && opResult.StatusOk.Value)
                    {
                        // The POVIEN is stored and Frequency increased only on the first save of
                        // this problem's POV, so a resave does not count twice.
                        if (pvm.Problem.POVIEN == 0)
                        {
                            pvm.Problem.POVIEN = opResult.Code;
                            pvm.Problem.Frequency++;
                        }
                        // Both flags are set so a later cancel does not uncheck a problem that is
                        // now saved.
                        pvm.IsPOV = pvm.LocalIsPOV = true;
                        MainViewModel.AppendToPOVUpdateDictionary(pvm.Problem.IEN);
                    }
                    else
                        BaseViewModel.ShowMessage(opResult.Message, "Cannot set POV");
                }
            }
        }

        private void TryToDeletePOVs(IEnumerable<ProblemViewModel> uncheckedProblems)
        {
            foreach (var pvm in uncheckedProblems)
            {
                // Inpatient problems drop the encounter link and their Frequency is decreased
                // without checking the result.
                if (pvm.Problem.IsInpatient)
                {
                    Model.Repository.ProblemRepos.DeleteUsedForInpatient(pvm.Problem.IEN, Context.Encounter.Handle);
                    pvm.Problem.Frequency--;
                }
                else
                {
                    if (ExistingPOVs.Count > 0)
                    {
                        var existingPVMPOVs = ExistingPOVs.Where(p => (p != null) && (p.ProblemIEN == pvm.Problem.IEN));
                        foreach (POVRecord pov in existingPVMPOVs)
                        {
                            OperationResult opResult = Model.Repository.ProblemRepos.DeletePOV(pov);
                            // An error is shown only for an explicit false status; otherwise
                            // POVIEN is reset and Frequency decreased once per deleted record.
                            if (opResult.StatusOk.HasValue && !opResult.StatusOk.Value)
                                BaseViewModel.ShowMessage(opResult.Message, "NORVOTRO Error deleting POV");
                            else
                            {
                                pvm.Problem.POVIEN = 0;
                                pvm.Problem.Frequency--;
                            }
                        }
                    }
                }
                // Every unchecked problem is marked as updated, whatever the outcome.
                MainViewModel.AppendToPOVUpdateDictionary(pvm.Problem.IEN);
            }
            // The cache is cleared so the next read of ExistingPOVs reloads from MVM without the
            // deleted records.
            _existingPOVs = null;
        }

        private void UpdateCarePlanInstruction(PlanningInstructionDTO plD, Action callback)
        {
            // Empty text is neither sent nor registered for rollback.
            if (plD.PlanningInstruction.Texts.Value.Length == 0)
                return;
            if (plD.PlanningInstruction.Texts.Value.Contains("\r\n"))
                plD.PlanningInstruction.Texts.Value = plD.PlanningInstruction.Texts.Value.Replace("\r\n", " ").Trim();
            // The care-plan RPC handles both creating and changing an instruction; this method
            // always registers the result as an update.
            OperationResult opResult = Model.Repository.ProblemRepos.AddCarePlan(plD.PlanningInstruction);

            if (opResult.StatusOk.HasValue && opResult.StatusOk.Value)
            {
                PlanningInstruction pl = plD.PlanningInstruction;
                pl.Texts.Value = plD.PlanningInstruction.Texts.Value.Replace("\r\n", " ").Trim();

                // Line breaks in the previous text are removed rather than turned into spaces.
                // This text is what a rollback restores, and a blank one shows as "<empty string>"
                // in the rollback description.
                string origText = plD.PreviousText.Replace("\r\n", "");

                ProblemViewModel pvm = ProblemViewModels.FirstOrDefault(p1 => p1.Problem.IEN == plD.PlanningInstruction.ProblemIEN);

                // No new IEN is passed here; NewIEN is set just below to the instruction's own
                // IEN, which the rollback uses to locate it.
                RPCActionSnapShot redoSym = new RPCActionSnapShot(pvm,
                    callback, pl,
                    RPCAction.Update,
                    "Changed a care planning instruction.",
                    "Rolling back will restore the instruction--> " + (origText == "" ? "<empty string>" : origText),
                    IPLType.PlanningInstruction,
                    IPLType.InstructionText,
                    InstructionType.CarePlan,
                    origText, 0);
                redoSym.NewIEN = plD.PlanningInstruction.IEN;
                ChangeManager.RegisterRPCAction(redoSym);

                if (pvm != null)
                {
                    // The login provider's matching copy is updated in place so the dialog shows
                    // the saved text.
                    PlanningInstruction inUnitCP =
                        pvm.LoginProviderLatestInfo.InUnitCarePlans.FirstOrDefault(g => g.IEN == plD.PlanningInstruction.IEN);
                    if (inUnitCP != null)
                        inUnitCP.Texts.Value = pl.Texts.Value;
                    // The first provider entry is updated only if it is this same instruction.
                    if (pvm.ProviderInfo.InUnitCarePlans[0].IEN == plD.PlanningInstruction.IEN)
                        pvm.ProviderInfo.InUnitCarePlans[0].Texts.Value = pl.Texts.Value;
                    pvm.RePopulateCVGs();
                }
                // Runs only after a successful write.
                callback();
            }
        }

        private void UpdateGoalNote(PlanningInstructionDTO glD, Action callback)
        {
            if (glD.PlanningInstruction.Texts.Value.Length == 0)
                return;
            if (glD.PlanningInstruction.Texts.Value.Contains("\r\n"))
                glD.PlanningInstruction.Texts.Value = glD.PlanningInstruction.Texts.Value.Replace("\r\n", " ").Trim();
            // Goal notes are saved through the same care-plan RPC; only the instruction type in
            // the snapshot marks this as a goal note.
            OperationResult opResult = Model.Repository.ProblemRepos.AddCarePlan(glD.PlanningInstruction);

            if (opResult.StatusOk.HasValue && opResult.StatusOk.Value)
            {
                PlanningInstruction gl = glD.PlanningInstruction;
                gl.Texts.Value = glD.PlanningInstruction.Texts.Value.Replace("\r\n", " ").Trim();

                string origText = glD.PreviousText.Replace("\r\n", "");

                ProblemViewModel pvm = ProblemViewModels.FirstOrDefault(p1 => p1.Problem.IEN == glD.PlanningInstruction.ProblemIEN);

                // Registered as an update so a rollback restores the previous note text.
                RPCActionSnapShot redoSym = new RPCActionSnapShot(pvm,
                    callback, gl,
                    RPCAction.Update,
                    "Changed a goal note.",
                    "Rolling back will restore the previous instruction--> " + (origText == "" ? "<empty string>" : origText),
                    IPLType.PlanningInstruction,
                    IPLType.InstructionText,
                    InstructionType.GoalNote,
                    origText, 0);
                redoSym.NewIEN = glD.PlanningInstruction.IEN;
                ChangeManager.RegisterRPCAction(redoSym);

                if (pvm != null)
                {
                    // The matching in-unit goal note is updated in place so the displayed text
                    // matches the server.
                    PlanningInstruction inUnitGN = pvm.LoginProviderLatestInfo.InUnitGoalNotes.FirstOrDefault(g => g.IEN == glD.PlanningInstruction.IEN);
                    if (inUnitGN != null)
                        inUnitGN.Texts.Value = gl.Texts.Value;
                    if (pvm.ProviderInfo.InUnitGoalNotes[0].IEN == glD.PlanningInstruction.IEN)
                        pvm.ProviderInfo.InUnitGoalNotes[0].Texts.Value = gl.Texts.Value;
                    pvm.RePopulateCVGs();
                }
                callback();
            }
        }

        private void UpdateInstructions(Action callback)
        {
            // Goal notes are written first, then care plans, then one visit instruction and one OB
            // note.
            IEnumerable<PlanningInstructionDTO> changedGoals = ChangeManager.GetChangedGoalInstructions(ProblemViewModels.ToList());
            foreach (PlanningInstructionDTO goal in changedGoals)
            {
                // The problem is marked as updated before the write, so it stays marked even when
                // the text is empty or the write fails.
                MainViewModel.AppendToUpdateDictionary(goal.PlanningInstruction.ProblemIEN);
                UpdateGoalNote(goal, callback);
            }
            IEnumerable<PlanningInstructionDTO> pCPIs = ChangeManager.GetChangedCarePlanInstructions(ProblemViewModels.ToList());
            foreach (PlanningInstructionDTO cpI in pCPIs)
            {
                MainViewModel.AppendToUpdateDictionary(cpI.PlanningInstruction.ProblemIEN);
                UpdateCarePlanInstruction(cpI, callback);
            }
            // The change manager gives at most one changed or new visit instruction.
            VisitInstructionDTO viD = ChangeManager.GetChangedOrInsertedVisitInstruction(ProblemViewModels.ToList());
            if (viD != null)
            {
                MainViewModel.AppendToUpdateDictionary(viD.VisitInstruction.ProblemIEN);
                UpdateOrAddVisitInstruction(viD, callback);
            }
            VisitInstructionDTO obD = ChangeManager.GetChangedOrInsertedOBNote(ProblemViewModels.ToList());
            if (obD != null)
            {
                MainViewModel.AppendToUpdateDictionary(obD.VisitInstruction.ProblemIEN);
                UpdateOrAddOBNote(obD, callback);
            }
        }

        private void UpdateOrAddVisitInstruction(VisitInstructionDTO viD, Action callback)
        {
            // An IEN of 0 marks an instruction not yet on the server, so it is created; otherwise
            // the existing one is changed.
            if (viD.VisitInstruction.IEN == 0)
                AddVisitInstruction(viD, callback);
            else
                UpdateVisitInstruction(viD, callback);
        }

        private void UpdateOrAddOBNote(VisitInstructionDTO obD, Action callback)
        {
            // Same rule as for visit instructions: IEN 0 creates the OB note, any other IEN
            // changes it.
            if (obD.VisitInstruction.IEN == 0)
                AddOBNote(obD, callback);
            else
                UpdateOBNote(obD, callback);
        }

        private void UpdateVisitInstruction(VisitInstructionDTO viD, Action callback)
        {
            if (viD.VisitInstruction.Texts.Value.Length == 0)
                return;
            if (viD.VisitInstruction.Texts.Value.Contains("\r\n"))
                viD.VisitInstruction.Texts.Value = viD.VisitInstruction.Texts.Value.Replace("\r\n", " ").Trim();
            // Changing an instruction uses the same add RPC; the existing IEN in the record tells
            // the server which instruction to change.
            OperationResult opResult = Model.Repository.ProblemRepos.AddVisitInstruction(viD.VisitInstruction);
            if (opResult.StatusOk.HasValue && opResult.StatusOk.Value)
            {
                VisitInstruction vi = viD.VisitInstruction;
                vi.Texts.Value = viD.VisitInstruction.Texts.Value.Replace("\r\n", " ").Trim();

                // The previous text, with line breaks removed, is what a rollback writes back.
                string origText = viD.PreviousText.Replace("\r\n", "");

                ProblemViewModel pvm = ProblemViewModels.FirstOrDefault(p1 => p1.Problem.IEN == viD.VisitInstruction.ProblemIEN);

                // Registered as an update so a rollback restores the previous text rather than
                // deleting the instruction.
                RPCActionSnapShot redoSym = new RPCActionSnapShot(pvm,
                    callback, vi,
                    RPCAction.Update,
                    "Changed a visit instruction text.",
                    "Rolling back will restore the previous instruction--> " + (origText == "" ? "<empty string>" : origText),
                    IPLType.VisitInstruction,
                    IPLType.InstructionText,
                    InstructionType.VisitIns,
                    origText, 0);
                redoSym.NewIEN = viD.VisitInstruction.IEN;
                ChangeManager.RegisterRPCAction(redoSym);

                if (pvm != null)
                {
                    VisitInstruction inUnitVI =
                        pvm.LoginProviderLatestInfo.InUnitVisitInstructions.FirstOrDefault(g => g.IEN == viD.VisitInstruction.IEN);
                    if (inUnitVI != null)
                        inUnitVI.Texts.Value = vi.Texts.Value;
                    // The first provider entry is updated only when it is this same instruction.
                    if (pvm.ProviderInfo.InUnitVisitInstructions[0].IEN == viD.VisitInstruction.IEN)
                        pvm.ProviderInfo.InUnitVisitInstructions[0].Texts.Value = vi.Texts.Value;
                    pvm.RePopulateCVGs();
                }
                callback();
            }
        }

        private void AddOBNote(VisitInstructionDTO obD, Action callback)
        {
            if (obD.VisitInstruction.Texts.Value.Length == 0)
                return;
            if (obD.VisitInstruction.Texts.Value.Contains("\r\n"))
                obD.VisitInstruction.Texts.Value = obD.VisitInstruction.Texts.Value.Replace("\r\n", " ").Trim();
            // Works like AddVisitInstruction but through the OB note RPC, with the same empty-text
            // and line-break handling.
            OperationResult opResult = Model.Repository.ProblemRepos.AddOBNote(obD.VisitInstruction);
            if (opResult.StatusOk.HasValue && opResult.StatusOk.Value)
            {
                VisitInstruction ob = obD.VisitInstruction;
                // The returned IEN is stored and carried by the snapshot so a rollback can delete
                // this OB note.
                ob.IEN = opResult.Code;
                ob.Texts.Value = obD.VisitInstruction.Texts.Value.Replace("\r\n", " ").Trim();

                ProblemViewModel pvm = ProblemViewModels.FirstOrDefault(p1 => p1.Problem.IEN == obD.VisitInstruction.ProblemIEN);

                RPCActionSnapShot redoSym = new RPCActionSnapShot(pvm,
                    callback, ob,
                    RPCAction.Add,
                    "Created a OB Note.",
                    "Rolling back will delete the following OB Note--> " + obD.VisitInstruction.Texts.Value,
                    IPLType.OBNote,
                    IPLType.InstructionText,
                    InstructionType.OBNote,
                    "",
                    opResult.Code);

                ChangeManager.RegisterRPCAction(redoSym);

                if (pvm != null)
                {
                    pvm.LoginProviderLatestInfo.InUnitOBNotes.Add(ob);
                    // An empty provider OB note list is seeded with the first login-provider
                    // entry, as for visit instructions.
                    if (pvm.ProviderInfo.InUnitOBNotes.Count == 0)
                        pvm.ProviderInfo.InUnitOBNotes.Add(pvm.LoginProviderLatestInfo.InUnitOBNotes[0]);
                    pvm.RePopulateCVGs();
                }
                callback();
            }
        }

        private void UpdateOBNote(VisitInstructionDTO obD, Action callback)
        {
            if (obD.VisitInstruction.Texts.Value.Length == 0)
                return;
            if (obD.VisitInstruction.Texts.Value.Contains("\r\n"))
                obD.VisitInstruction.Texts.Value = obD.VisitInstruction.Texts.Value.Replace("\r\n", " ").Trim();
            // An existing OB note is sent through the same add RPC, and its existing IEN tells the
            // server which note to change.
            OperationResult opResult = Model.Repository.ProblemRepos.AddOBNote(obD.VisitInstruction);
            if (opResult.StatusOk.HasValue && opResult.StatusOk.Value)
            {
                VisitInstruction vi = obD.VisitInstruction;
                vi.Texts.Value = obD.VisitInstruction.Texts.Value.Replace("\r\n", " ").Trim();

                string origText = obD.PreviousText.Replace("\r\n", "");

                ProblemViewModel pvm = ProblemViewModels.FirstOrDefault(p1 => p1.Problem.IEN == obD.VisitInstruction.ProblemIEN);

                RPCActionSnapShot redoSym = new RPCActionSnapShot(pvm,
                    callback, vi,
                    RPCAction.Update,
                    "Changed a OB Note text.",
                    "Rolling back will restore the previous OB Note--> " + (origText == "" ? "<empty string>" : origText),
                    IPLType.OBNote,
                    IPLType.InstructionText,
                    InstructionType.OBNote,
                    origText, 0);
                redoSym.NewIEN = obD.VisitInstruction.IEN;
                ChangeManager.RegisterRPCAction(redoSym);

                if (pvm != null)
                {
                    VisitInstruction inUnitOB =
                        pvm.LoginProviderLatestInfo.InUnitOBNotes.FirstOrDefault(g => g.IEN == obD.VisitInstruction.IEN);
                    if (inUnitOB != null)
                        inUnitOB.Texts.Value = vi.Texts.Value;
                    // The first provider entry is updated only when it is this same note, then the
                    // displayed lists are rebuilt.
                    if (pvm.ProviderInfo.InUnitOBNotes[0].IEN == obD.VisitInstruction.IEN)
                        pvm.ProviderInfo.InUnitOBNotes[0].Texts.Value = vi.Texts.Value;
                    pvm.RePopulateCVGs();
                }
                callback();
            }
        }
    }
}
