/*
 * Exposes one clinical problem record to WPF bindings. Most properties read or write fields on the
 * shared Problem record, then raise change notices for every property that depends on them, so
 * flags such as IsInjuryPOV or EnableInfoGrid refresh together. Headers, hints and lookup lists
 * come from MVM, ProblemRepos and the encounter Context, and some are loaded lazily on first read.
 * Commands are built through GetCommand by name, each pairing an action with a can-execute test.
 * Setting IsPOV causes the most follow-on work: injury sync, asthma-control clean-up, and the
 * abnormal-finding and fracture-healing requirements.
 */
using NORVOTRO.Base;
using NORVOTRO.Interface.ViewModel;
using NORVOTRO.Model;
using NORVOTRO.Model.Repository;
using NORVOTRO.Services;
using NORVOTRO.Util;
using NORVOTRO.View;
using CDACommon.VueCentric;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace NORVOTRO.ViewModel
{
    public partial class ProblemViewModel : BaseViewModel, ICloseCommandProvider, ISaveCommandProvider, IComparable<ProblemViewModel>
    {
        /// <summary>
        /// Marks each education subtopic as selected exactly when some education on the problem has
        /// the same SNMD value. It also clears selections that the record no longer backs, so with
        /// no educations every subtopic ends unselected.
        /// </summary>
        public void ResetEdSubtopics()
        {
            foreach (var edSub in EdSubtopics)
            {
                edSub.IsSelected = Problem.Educations.Any(ed => ed.SNMD == edSub.SNMD);
            }
        }

        public POVRecord ActivePOV
        {
            get
            {
                // Filled lazily: the first read with no backing value calls ResetActivePOV, so
                // callers see whatever that method leaves in _activePOV.
                if (_activePOV is null)
                {
                    ResetActivePOV();
                }
                return _activePOV;
            }
            set
            {
                // A null assignment stores a fresh POVRecord, so the getter does not rebuild it on
                // the next read.
                _activePOV = value ?? new POVRecord();
                // Finds the fracture-healing option whose HMIEN equals the record's
                // FractureHealingIEN; with no match the selection becomes null.
                _selectedFractureHealing = FractureHealings.FirstOrDefault(pf => pf.HMIEN == _activePOV.FractureHealingIEN);
                POVProviderText = _activePOV.POVProviderText;

                // Normal and abnormal are decided by comparing piece 1 of the ';'-separated
                // FindingFlag with each header's SIEN. Because each setter writes
                // Problem.FindingSNOMEDConceptID when set true, loading a POV also restores the
                // problem's finding concept.
                this.FindingNormal = _activePOV.FindingFlag.Piece(";", 1) == FindingNormalHeader.SIEN;
                this.FindingAbnormal = _activePOV.FindingFlag.Piece(";", 1) == FindingAbnormalHeader.SIEN;
                // Unspecified is cleared without writing its marker, because its setter writes the
                // concept ID only when set true.
                this.FindingUnspecified = false;

                // Only a stored POV (nonzero POVIEN) turns IsPOV on, and the chained assignment
                // also sets Problem.IsDBPOV. This runs the whole IsPOV setter, including injury
                // sync. A zero IEN leaves IsPOV as it was rather than clearing it.
                if (_activePOV.POVIEN != 0) this.IsPOV = Problem.IsDBPOV = true;
                this.IsPrimaryPOV = _activePOV.IsPrimaryPOV;
                this.NotifyPropertyChanged("ActivePOV");
            }
        }

        public ICommand FilterProviderTabsFromDialogCommand
        {
            get
            {
                return GetCommand("FilterProviderTabsFromDialog", (cp) =>
                {
                    // Refreshes the unit-info series before filtering the provider tabs, so the
                    // filter runs on current data; the command is always executable.
                    UpdateUnitInfoSeries();
                    FilterProviderTabs();
                }, (cp) => true);
            }
        }

        public bool FindingAbnormal
        {
            get
            {
                return _findingAbnormal;
            }
            set
            {
                _findingAbnormal = value;
                // Only a true value writes the abnormal header's SIEN into the problem. Setting
                // false leaves the previous concept ID in place, so clearing all three finding
                // flags does not clear it.
                if (_findingAbnormal) Problem.FindingSNOMEDConceptID = FindingAbnormalHeader.SIEN;
                this.NotifyPropertyChanged("FindingAbnormal");
            }
        }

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

        public bool FindingNormal
        {
            get
            {
                return _findingNormal;
            }
            set
            {
                _findingNormal = value;
                // Same rule as FindingAbnormal: false never resets Problem.FindingSNOMEDConceptID.
                if (_findingNormal) Problem.FindingSNOMEDConceptID = FindingNormalHeader.SIEN;
                this.NotifyPropertyChanged("FindingNormal");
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

        public List<QualifierRecord> FindingSites
        {
            get
            {
                // Loads from ProblemRepos on the first read, and again on any read while the list
                // is empty, so an empty result is queried again each time. The backing list must
                // not be null, because Count is read before the load.
                if (_findingSites.Count == 0) _findingSites = ProblemRepos.GetFindingSites();
                return _findingSites;
            }
            set { _findingSites = value; }
        }

        public bool FindingUnspecified
        {
            get
            {
                return _findingUnspecified;
            }
            set
            {
                _findingUnspecified = value;
                // Writes the literal '@' as the finding concept ID; as with the other two flags,
                // false writes nothing.
                if (_findingUnspecified) Problem.FindingSNOMEDConceptID = "@";
                this.NotifyPropertyChanged("FindingUnspecified");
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

        public string FirstComment { get; set; }

        /// <summary>
        /// True, after telling the user, when another of the patient's problems has the concept
        /// (the problem list's check; the reconciliation part checks its own problems).
        /// </summary>
        protected virtual bool IsSNOMEDConceptIDDuplicate(string conceptId) => MVM.IsSNOMEDConceptIDDuplicate(conceptId, Problem);

        public ICommand GetSCTCommand
        {
            get
            {
                // Executable only while IsHistoricalData is true.
                return GetCommand("GetSCTCommand", _ =>
                    {
                        try
                        {
                            // Maps the problem's ICD code through SnomedService. The reply is read
                            // as '^'-separated pieces: piece 1 is stored as the description ID,
                            // piece 2 as the concept ID and piece 3 as the description text.
                            string retVal = NORVOTRO.Services.SnomedService.ExecuteICD9toSNMD(Problem.ICD, "", "");
                            // Both of the first two pieces must be non-empty; otherwise no field
                            // changes, though Problem is still announced below.
                            if (retVal.Piece("^", 1) != "" && retVal.Piece("^", 2) != "")
                            {
                                // When IsSNOMEDConceptIDDuplicate reports the concept ID as a
                                // duplicate, the command returns before changing any field or
                                // raising the Problem notice.
                                if (IsSNOMEDConceptIDDuplicate(retVal.Piece("^", 2))) return;
                                // The description ID goes straight to the record, while the
                                // concept ID and text go through this view-model's own setters.
                                Problem.SNOMEDDescID = retVal.Piece("^", 1);
                                SNOMEDConceptID = retVal.Piece("^", 2);
                                SNOMEDDesc = retVal.Piece("^", 3);
                            }

                            this.NotifyPropertyChanged("Problem");
                        }
                        catch (Exception ex)
                        {
                            // Any failure, including one in the service call, is shown as an error
                            // message instead of reaching the command binding.
                            CDACommon.Service.Message.MessageService.ErrorMessage(ex, "Get SCT Error");
                        }
                    }, _ => IsHistoricalData);
            }     
        }

        public ICommand GetSNOMEDCommand
        {
            get
            {
                return GetCommand("GetSNOMEDCommand", param =>
                {
                    try
                    {
                        // GetSNOMED receives the command parameter as text. Only a true result
                        // while adding switches this entry to edit mode, sets ChangeToEdit and
                        // calls CloseCallback with null; in edit mode a true result changes
                        // nothing here.
                        if (this.GetSNOMED(param.ToString()) && InAddMode)
                        {
                            InEditMode = true;
                            ChangeToEdit = true;
                            this.CloseCallback(null);
                        }

                        DoEvents();
                    }
                    catch (Exception ex)
                    {
                        CDACommon.Service.Message.MessageService.ErrorMessage(ex, "GetSNOMED Error");
                    }
                }, _ => true);
            }
        }

        public ObservableCollection<PlanningInstruction> GoalNotes
        {
            get
            {
                return Problem.GoalNotes;
            }
            set
            {
                Problem.GoalNotes = value;
                this.NotifyPropertyChanged("GoalNotes");
            }
        }

        public bool HasAnyEducation
        {
            get
            {
                // Reading this has side effects. When the problem has no educations, it clears
                // comprehension level, duration and readiness and announces each, so those fields
                // are reset whenever the view checks for education.
                bool retVal = Problem.Educations.Any();
                if (!retVal)
                {
                    ComprehensionLevel = null;
                    EducationDuration = 0;
                    ReadinessString = null;
                    this.NotifyPropertyChanged("ComprehensionLevel");
                    this.NotifyPropertyChanged("EducationDuration");
                    this.NotifyPropertyChanged("ReadinessString");
                }
                return retVal;
            }
        }

        public bool HasClinicalCourses
        {
            get
            {
                return _hasClinicalCourses;
            }
            set
            {
                _hasClinicalCourses = value;
                this.NotifyPropertyChanged("HasClinicalCourses");
            }
        }

        public bool HasFinding
        {
            get
            {
                // Derived from the three flags rather than from Problem.FindingSNOMEDConceptID, so
                // it reflects only this view-model's selection.
                return FindingNormal || FindingAbnormal || FindingUnspecified;
            }
        }

        public bool HasFindingSites
        {
            get
            {
                return _hasFindingSites;
            }
            set
            {
                _hasFindingSites = value;
                this.NotifyPropertyChanged("HasFindingSites");
            }
        }

        public bool HasInstructions
        {
            get
            {
                // True when any of the four collections has at least one item; CarePlans,
                // GoalNotes, VisitInstructions and SummaryAll must all be non-null when read.
                return CarePlans.Count > 0 || GoalNotes.Count > 0 || VisitInstructions.Count > 0 || SummaryAll.Count > 0;
            }
        }

        public bool HasSNOMED
        {
            get
            {
                // A missing problem or description gives false. A description starting with '*'
                // also counts as absent even when a concept ID exists: description '*X' with
                // concept ID '123' gives false.
                if (Problem == null || Problem.SNOMEDDesc == null) return false;
                if (Problem.SNOMEDDesc.StartsWith("*")) return false;

                return !string.IsNullOrEmpty(Problem.SNOMEDConceptID);
            }
            
        }

        public string HintText { get; set; }

        public bool ImpreciseOnset
        {
            get
            {
                // Each link in the chain is null-checked, so a problem without an injury or an
                // onset reports false.
                return Problem.Injury != null && Problem.Injury.Onset != null && Problem.Injury.Onset.Imprecise;
            }
        }

        public ICommand InactivateCVGCommand
        {
            get
            {
                return GetCommand("InactivateCVGCommand",
                    pm => InactivateCVG(),
                    ps => CanInactivate);
            }
        }

        /// <summary>
        /// Asks for a comment and inactivates the selected goal note ("GN") or care plan ("CP")
        /// through BGOCPLAN UPSTAT with status "I", then reloads the problem so its lists show
        /// what the server stores.
        /// </summary>
        private void InactivateCVG()
        {
            var isGoal = SelectedGridColumn == "GN";
            var pi = isGoal ? SelectedGoalNote : SelectedCarePlan;
            var name = isGoal ? "Goal Note" : "Care Plan";
            if (!ConfirmMessage("Inactivate " + name + "?", "Are you sure that you wish to Inactivate ?", pi.Texts.Value, out var comment, true))
                return;
            var result = ProblemRepos.ChangeCarePlanStatus(pi, "I", comment);
            if (result.StatusOk == false)
                ShowMessage(result.Message, "Error Inactivating " + name);
            Problem = MVM.LoadProblem(Problem);
            RePopulateCVGs();
        }

        public string InjuryEpisodicity
        {
            get
            {
                // Returns empty text when there is no injury record.
                return Problem.Injury != null ? Problem.Injury.Episodicity : string.Empty;
            }
            set
            {
                if (Problem.Injury != null)
                {
                    Problem.Injury.Episodicity = value;
                }
                else
                {
                    // Writing an episodicity when no injury exists creates an injury record
                    // holding only that value, so IsInjury becomes true as a side effect.
                    Problem.Injury = new InjuryRecord() { Episodicity = value };
                }

                this.NotifyPropertyChanged("InjuryEpisodicity");
                // IsFirstvisit and IsRevisit are derived from this text, so both are announced
                // again.
                this.NotifyPropertyChanged("IsFirstvisit");
                this.NotifyPropertyChanged("IsRevisit");
            }
        }

        public bool IsAsthmaRelated
        {
            get
            {
                // Reading the flag also loads asthma classifications from ProblemRepos, by ICD and
                // SNOMED description ID, when the problem is asthma related and the list is null
                // or empty. An empty result is queried again on later reads.
                if (Problem.IsAsthmaRelated && (AsthmaClassifications == null || AsthmaClassifications.Count == 0))
                {
                    AsthmaClassifications = ProblemRepos.GetAsthmaClassifications(Problem.ICD, Problem.SNOMEDDescID);
                }
                return Problem.IsAsthmaRelated;
            }
            set
            {
                Problem.IsAsthmaRelated = value;
                this.NotifyPropertyChanged("IsAsthmaRelated");
            }
        }

        public bool IsClosing { get; private set; }

        public bool IsDBInpatientDx
        {
            get
            {
                return Problem.IsDBInpatientDx;
            }
        }

        public bool IsExpanded
        {
            get
            {
                return _isExpanded;
            }
            set
            {
                _isExpanded = value;
                // Expanding calls PopulateInstructions before the change notice, so the bound
                // instruction lists are filled when the expanded view appears; collapsing does
                // nothing extra.
                if (IsExpanded) PopulateInstructions();
                this.NotifyPropertyChanged("IsExpanded");
            }
        }

        public bool IsFemale
        {
            get
            {
                // Compares the patient's sex code with 'F' exactly; any other value, including
                // lowercase 'f', reads as false.
                return Context.Patient.Sex == "F";
            }
        }

        public bool IsFirstvisit
        {
            get 
            {
                // Only the exact text 'REVISIT' gives false. No injury, empty text or any other
                // episodicity reads as a first visit, which makes this the complement of
                // IsRevisit.
                if (Problem.Injury != null)
                {
                    if (Problem.Injury.Episodicity == "FIRST VISIT") return true;
                    if (Problem.Injury.Episodicity == "REVISIT") return false;
                }

                return true;
            }
            set
            {
                // Like InjuryEpisodicity, setting this with no injury creates an injury record
                // holding only the episodicity.
                if (Problem.Injury != null)
                {
                    Problem.Injury.Episodicity = value ? "FIRST VISIT" : "REVISIT";
                }
                else
                {
                    Problem.Injury = new InjuryRecord() { Episodicity = value ? "FIRST VISIT" : "REVISIT" };
                }
            }
        }

        public bool IsInjury
        {
            get
            {
                return Problem.Injury != null;
            }
            set
            {
                if (value)
                {
                    // Defaults the episodicity to 'FIRST VISIT' first. With no injury, that
                    // assignment itself creates a bare injury record, which the next line replaces
                    // with one built from the resolved onset, place, association, cause and code
                    // while keeping that episodicity.
                    if (string.IsNullOrEmpty(InjuryEpisodicity)) InjuryEpisodicity = "FIRST VISIT";
                    Problem.Injury = new InjuryRecord() { Onset = ResolvedInjuryOnset, Episodicity = InjuryEpisodicity, Place = ResolvedInjuryPlace, AssociatedWith = ResolvedInjuryAssociatedWith, Cause = ResolvedInjuryDescription, Code = ResolvedInjuryID };
                }
                // False discards the injury record and its episodicity, so turning it on again
                // later starts from 'FIRST VISIT'.
                if (!value)
                {
                    Problem.Injury = null;
                }

                // The POV flags are announced too, because IsInjuryPOV and IsNonInjuryPOV combine
                // this value with IsPOV.
                this.NotifyPropertyChanged("IsPOV");
                this.NotifyPropertyChanged("IsNonInjuryPOV");
                this.NotifyPropertyChanged("IsInjury");
                this.NotifyPropertyChanged("IsInjuryPOV");
                this.NotifyPropertyChanged("IsTaxonomyInjury");
            }
        }

        public bool IsInjuryPOV
        {
            get
            {
                return this.IsInjury && this.IsPOV;
            }
        }

        public bool IsInpatient
        {
            get
            {
                return Problem.IsInpatient;
            }
            set
            {
                // Skips the write and the notices when the value is unchanged; EnableInfoGrid is
                // announced together with this flag.
                if (value == Problem.IsInpatient) return;

                Problem.IsInpatient = value;

                this.NotifyPropertyChanged("IsInpatient");
                this.NotifyPropertyChanged("EnableInfoGrid");
            }
        }

        public bool IsInpatientDx
        {
            get
            {
                return Problem.IsInpatientDx;
            }
            set
            {
                Problem.IsInpatientDx = value;
                this.NotifyPropertyChanged("IsInpatientDx");
                this.NotifyPropertyChanged("EnableInfoGrid");
            }
        }
        public bool InAddMode
        {
            get
            {
                // Add mode is just the negation of InEditMode; there is no separate state.
                return !InEditMode;
            }
        }

        public bool InEditMode
        {
            get
            {
                return _inEditMode;
            }
            set
            {
                if (value == _inEditMode) return;

                _inEditMode = value;
                this.NotifyPropertyChanged("InEditMode");
            }
        }

        public bool IsNonInjuryPOV
        {
            get
            {
                return !this.IsInjury && this.IsPOV;
            }
        }

        public bool IsOutpatient
        {
            get
            {
                return !IsInpatient;
            }
        }
        public bool IsPersonalHistory
        {
	        get 
	        {
		        return Problem.IsPersonalHistory;
	        }
	        set
	        {
		        Problem.IsPersonalHistory = value;
                // Setting true forces the status to personal history; setting false leaves the
                // status as it was.
                if (value) Problem.Status = ProblemStatus.PersonalHx;
                this.NotifyPropertyChanged("Problem");
            }
        }


        public bool IsPOV
        {
            get
            {
                return Problem.IsPOV;
            }
            set
            {
                Problem.IsPOV = value;
                // Copies the value into LocalIsPOV as well as the record.
                LocalIsPOV = value;
                // Outside the main edit mode, a problem that the repository reports as a taxonomy
                // injury gets IsInjury set to the same value, so turning the POV on or off adds or
                // removes the injury record.
                if (!MVM.MainIsInEditMode && IsTaxonomyInjury) this.IsInjury = value;
                // Turning the POV off runs CheckAsthmaDelete, which may ask the user whether to
                // delete asthma-control data.
                if (!Problem.IsPOV) CheckAsthmaDelete(Problem);
                this.NotifyPropertyChanged("IsPOV");
                this.NotifyPropertyChanged("IsNonInjuryPOV");
                this.NotifyPropertyChanged("IsInjuryPOV");
                this.NotifyPropertyChanged("EnableInfoGrid");
                this.NotifyPropertyChanged("IsAsthmaRelated");
                // Outside the main edit mode, GetShowAbNorm with 'N' may set RequireAbNorm. This
                // line only ever sets it true, never back to false, even when the POV is turned
                // off.
                if (!MVM.MainIsInEditMode && ProblemRepos.GetShowAbNorm(Problem.SNOMEDDescID, "N")) Problem.RequireAbNorm = true;
                this.NotifyPropertyChanged("ShowAbNorm");
                // Same pattern for fracture healing: a positive repository check sets
                // RequireFractureHealing, and nothing here clears it.
                if (!MVM.MainIsInEditMode && ProblemRepos.GetShowFractureHealings(Problem.SNOMEDConceptID))
                {
                    Problem.RequireFractureHealing = true;
                }
                this.NotifyPropertyChanged("HasFractureHealings");
                this.NotifyPropertyChanged("FractureSummary");
                this.NotifyPropertyChanged("FractureHealings");
            }
        }

        private void CheckAsthmaDelete(ProblemRecord problem)
        {
            // Picks existing POVs whose asthma-control value differs from the problem's. It acts
            // only when exactly one matches; zero or several matches leave everything untouched.
            var povs = ExistingPOVs.Where(pov => pov.AsthmaControl != problem.AsthmaControl);
            if (povs.Count() == 1) // only one needed since EDI doesn't allow different asthma values for multiple POVs of same Axis, cat etc
            {
                var pov = povs.FirstOrDefault();
                string message;
                // Deletion happens only if the user confirms. The repository record is deleted
                // first, then the POV's control text and IEN and the problem's control text are
                // blanked, so they no longer point at the deleted data.
                if (ConfirmMessage("Delete Asthma Control info", "The Asthma Control data is no longer needed if the problem is no longer the POV.", $"Do you want to delete the Asthma Control data for {this.ProviderNarrative}?", out message))
                {
                    ProblemRepos.DeleteAsthmaControl(pov.AsthmaIEN);
                    pov.AsthmaControl = "";
                    pov.AsthmaIEN = 0;
                    problem.AsthmaControl = "";
                }
            }
        }

        public bool LocalIsPOV
        {
	        get 
	        {
                return _localIsPOV;
	        }
	        set
	        {
                _localIsPOV = value;
                this.NotifyPropertyChanged("LocalIsPOV");
	        }
        }

        public bool IsPrenatal
        {
	        get 
	        {
		        return Problem.IsPrenatal;
	        }
	        set
	        {
                if (value == Problem.IsPrenatal) return;

                Problem.IsPrenatal = value;
                this.NotifyPropertyChanged("IsPrenatal");
	        }
        }

        public bool IsPrimaryPOV
        {
            get
            {
                // Held only in this view-model, not on Problem; the ActivePOV setter loads it from
                // the POV record.
                return _isPrimaryPOV;
            }
            set
            {
                _isPrimaryPOV = value;
                this.NotifyPropertyChanged("IsPrimaryPOV");
            }
        }

        public bool IsRevisit
        {
            get
            {
                // True only for the exact text 'REVISIT'; a missing injury or any other text reads
                // false.
                if (Problem.Injury != null)
                {
                    if (Problem.Injury.Episodicity == "REVISIT") return true;
                    if (Problem.Injury.Episodicity == "FIRST VISIT") return false;
                }

                return false;
            }
            set
            {
                if (Problem.Injury != null)
                {
                    Problem.Injury.Episodicity = value ? "REVISIT" : "FIRST VISIT";
                }
                else
                {
                    Problem.Injury = new InjuryRecord() { Episodicity = value ? "REVISIT" : "FIRST VISIT" };
                }
            }
        }

        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                if (value == _isSelected) return;

                _isSelected = value;
                this.NotifyPropertyChanged("IsSelected");
            }
        }

        public bool IsStub
        {
            get
            {
                return Problem.IsStub;
            }
            set
            {
                Problem.IsStub = value;
                // HasInstructions is announced together with the stub flag.
                this.NotifyPropertyChanged("IsStub");
                this.NotifyPropertyChanged("HasInstructions");
            }
        }

        public bool IsTaxonomyInjury
        {
            get
            {
                // The empty check uses this view-model's SNOMEDConceptID, but the repository
                // receives Problem.SNOMEDConceptID and the encounter handle. Every read makes a
                // fresh repository call and overwrites _isTaxonomyInjury.
                if (string.IsNullOrEmpty(this.SNOMEDConceptID)) return false;

                _isTaxonomyInjury = ProblemRepos.IsTaxonomyInjury(Problem.SNOMEDConceptID, Context.Encounter.Handle);
                return _isTaxonomyInjury;
            }
        }

        public ICommand LateralityCommand
        {
            get
            {
                return GetCommand("LateralityCommand", (cp) =>
                {
                    GetLaterality(Problem);
                }, (cp) => Problem.RequireLaterality && Problem.LateralityUnspecified );
            }
        }

        public LateralityRecord LateralityInfo
        {
            get
            {
                // Created on first read, so the getter never returns null; assigning null only
                // delays creation until the next read.
                return _lateralityInfo ?? (_lateralityInfo = new LateralityRecord());
            }
            set
            {
                _lateralityInfo = value;
            }
        }

        public ICommand LateralityLeftCommand
        {
            get
            {
                return GetCommand("LateralityLeftCommand", (cp) =>
                {
                    // Each side command writes a fixed pair of codes joined by '|', and all of
                    // them share the same first code. The interpolated strings contain no
                    // placeholders.
                    Problem.Laterality = $"272741003|7771000";
                }, (cp) => true);
            }
        }

        public ICommand LateralityRightCommand
        {
            get
            {
                return GetCommand("LateralityRightCommand", (cp) =>
                {
                    Problem.Laterality = $"272741003|24028007";
                }, (cp) => true);
            }
        }

        public ICommand LateralityBilateralCommand
        {
            get
            {
                return GetCommand("LateralityBilateralCommand", (cp) =>
                {
                    Problem.Laterality = $"272741003|51440002";
                }, (cp) => true);
            }
        }

        public ICommand LateralityUnspecifiedCommand
        {
            get
            {
                return GetCommand("LateralityUnspecifiedCommand", (cp) =>
                {
                    // Unspecified is stored as a single space, not an empty string.
                    Problem.Laterality = $" ";
                }, (cp) => true);
            }
        }

        public ProviderAllActiveUnitInfo LoginProviderInfo
        {
            get
            {
                // The lookup runs only while the cached info has no visit instructions, goal
                // notes, care plans or services. A matched entry whose four lists are all empty is
                // therefore looked up again on each read.
                if (_loginProviderInfo.InUnitVisitInstructions.Count == 0
                    && _loginProviderInfo.InUnitGoalNotes.Count == 0
                    && _loginProviderInfo.InUnitCarePlans.Count == 0
                    && _loginProviderInfo.InUnitServices.Count == 0)
                {
                    // Needs an encounter with a provider name; otherwise the cached object is
                    // returned as it is, possibly empty. _loginProviderInfo must already be
                    // non-null for the checks above.
                    if (Context.Encounter != null
                     && Context.Encounter.ProviderName != String.Empty)
                    {
                        foreach (var providerinfo in ProviderAllActiveInfos)
                        {
                            // The first ProviderAllActiveInfos entry owned by the encounter's
                            // provider becomes the cached info.
                            if (providerinfo.Owner == Context.Encounter.ProviderName)
                            {
                                _loginProviderInfo = providerinfo;
                                // Its visit instructions are then replaced by those of the last
                                // entry, in list order, that has any. For example, with A (owner,
                                // no instructions), B (3) and C (2), A ends up holding C's
                                // collection.
                                foreach (var pai in ProviderAllActiveInfos)
                                    if (pai.InUnitVisitInstructions.Count > 0)
                                        _loginProviderInfo.InUnitVisitInstructions = pai.InUnitVisitInstructions;


                                break;
                            }

                        }
                    }
                }

                return _loginProviderInfo;

            }
        }

        public ProblemUnitInfo LoginProviderLatestInfo
        {
            get
            {
                // Builds a fresh ProblemUnitInfo on every read, so callers get a snapshot instead
                // of a live shared object.
                _loginProviderLatestInfo = new ProblemUnitInfo();
                _loginProviderLatestInfo.InUnitVisitInstructions.Clear();

                if (Context.Encounter.Handle != 0)  //don't show when in draft mode
                {
                    // The encounter time formatted as ddMMyyyyHHmm is the exclusion key: any visit
                    // instruction or OB note whose '~'-separated piece 4 contains it is dropped.
                    var todayString = Context.Encounter.DateTime.ToString("ddMMyyyyHHmm");
                    // Groups the remaining visit instructions by DateCreated, keeps only the
                    // newest group and flattens it. Entries created at t1, t1 and a later t2 yield
                    // only the t2 entry.
                    var latestVisitInstructions = (from vi in Problem.VisitInstructions
                                                  where !vi.Text.Piece("~", 4).Contains(todayString)
                                                  group vi by vi.DateCreated into g
                                                  orderby g.Key descending
                                                  select g).Take(1).SelectMany(v => v);
                    
                    
                                              
                    _loginProviderLatestInfo.InUnitVisitInstructions = new ObservableCollection<VisitInstruction>(latestVisitInstructions);


                    // OB notes follow the same newest-group rule, and they stay empty when the
                    // encounter handle is 0.
                    _loginProviderLatestInfo.InUnitOBNotes.Clear();
                    var latestOBNotes = (from ob in Problem.OBNotes
                                              where !ob.Text.Piece("~", 4).Contains(todayString)
                                                group ob by ob.DateCreated into g
                                                orderby g.Key descending
                                                select g).Take(1).SelectMany(v => v);


                    _loginProviderLatestInfo.InUnitOBNotes = new ObservableCollection<VisitInstruction>(latestOBNotes);

                }
                // Goal notes and care plans are neither filtered by encounter nor limited to the
                // newest group; all entries are returned, newest DateCreated first.
                var latestGoalnotes = (from gv in Problem.GoalNotes
                                    group gv by gv.DateCreated into g
                                      orderby g.Key descending
                                      select g).SelectMany(v => v);
                


                _loginProviderLatestInfo.InUnitGoalNotes = new ObservableCollection<PlanningInstruction>(latestGoalnotes);

                var latestCareplans = (from cp in Problem.CarePlans
                                      group cp by cp.DateCreated into g
                                      orderby g.Key descending
                                      select g).SelectMany(v => v);

                _loginProviderLatestInfo.InUnitCarePlans = new ObservableCollection<PlanningInstruction>(latestCareplans);
                 
                 return _loginProviderLatestInfo;


                
            }
        }

        public bool MissingSNOMEDDesc
        {
            get
            {
                return string.IsNullOrEmpty(Problem.SNOMEDDesc);
            }
        }

        public bool NoRedisclose
        {
            get => Problem.NoRedisclose;
            set
            {
                Problem.NoRedisclose = value;
                NotifyPropertyChanged(nameof(NoRedisclose));
            }
        }

        public bool NotIsInjury
        {
            get
            {
                return !IsInjury;
            }
        }

        public string NotSnoMedMessage
        {
            get
            {
                // Empty when HasSNOMED holds, so a description starting with '*' also produces the
                // absent message.
                return HasSNOMED ? "" : "Absent SNOMED Definition";
            }
        }

        public bool HasSNOMEDConceptID
        {
            get
            {
                // Unlike HasSNOMED, this ignores the description and checks only the concept ID.
                return !string.IsNullOrEmpty(SNOMEDConceptID);
            }
        }

        public IPDate OnsetDate
        {
            get
            {
                return Problem.OnsetDate;
            }
            set
            {
                Problem.OnsetDate = value;
                // OnsetDateDisplay is announced too, because it is derived from this value.
                NotifyPropertyChanged(nameof(OnsetDate));
                NotifyPropertyChanged(nameof(OnsetDateDisplay));
            }
        }

        public string OnsetDateDisplay
        {
            get
            {
                // A null onset shows as empty text.
                return OnsetDate == null ? "" : OnsetDate.Display;
            }
            set
            {
                // Parsing goes through IPDate.ToIPDate, and the OnsetDate setter raises both
                // notices before this setter raises the display notice again.
                OnsetDate = IPDate.ToIPDate(value);
                NotifyPropertyChanged(nameof(OnsetDateDisplay));
            }
        }

        public ICommand OpenWindowCommand
        {
            get
            {
                return GetCommand("OpenWindowCommand", (_) =>
                {
                    // Opens a new, empty modal Window and blocks until it is closed; the command
                    // is always executable.
                    Window win = new Window();
                    win.ShowDialog();
                }, (_) => true);
            }
        }

        public List<QualifierRecord> PEpisodicities
        {
            get
            {
                // Returns the backing list as it is, with no lazy load, unlike FindingSites.
                return _pEpisodicities;
            }
        }
    }
}
