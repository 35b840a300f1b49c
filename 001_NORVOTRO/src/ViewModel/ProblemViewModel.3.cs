/*
 * Exposes bindable properties and commands that read and write the wrapped Problem record, and
 * raises NotifyPropertyChanged for each affected property name so bound views refresh. Several
 * setters fan out: IsInjury, IsPOV and InjuryEpisodicity rebuild or clear Problem.Injury and
 * re-notify dependent flags such as IsNonInjuryPOV and IsInjuryPOV. Some getters have side
 * effects: HasAnyEducation clears education fields, IsAsthmaRelated loads classifications,
 * IsTaxonomyInjury queries ProblemRepos on every read, and LoginProviderInfo replaces its cached
 * provider info. The inactivate command opens a confirm dialog. Its close callback calls
 * ProblemRepos, trims two provider goal-note or care-plan lists, then reloads the problem through
 * MVM.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;
using NORVOTRO.Base;
using NORVOTRO.Interface.ViewModel;
using NORVOTRO.Model;
using NORVOTRO.Model.Repository;
using NORVOTRO.View;

namespace NORVOTRO.ViewModel
{
    public partial class ProblemViewModel : BaseViewModel, ICloseCommandProvider, ISaveCommandProvider, IComparable<ProblemViewModel>
    {
        /// <summary>
        /// Command is always executable. The parameter is passed as a string to GetSNOMED. If that
        /// returns true while the view model is still in add mode, it switches to edit mode, sets
        /// ChangeToEdit and closes through CloseCallback(null). Any exception, including one from a
        /// null parameter's ToString, is caught and shown as a message instead of propagating.
        /// </summary>
        public ICommand GetSNOMEDCommand
        {
            get
            {
                return GetCommand("GetSNOMEDCommand", param =>
                {
                    try
                    {
                        var changedToEdit = GetSNOMED(param.ToString());
                        if (changedToEdit && InAddMode)
                        {
                            InEditMode = true;
                            ChangeToEdit = true;
                            CloseCallback(null);
                        }
                        DoEvents();
                    }
                    catch (Exception exc)
                    {
                        ShowMessage(exc.Message, "GetSNOMED Error");
                    }

                }, param => true);
            }
        }

        /// <summary>
        /// Passes straight through to Problem.GoalNotes, so Problem must be non-null. The setter
        /// replaces the whole collection and notifies GoalNotes.
        /// </summary>
        public ObservableCollection<PlanningInstruction> GoalNotes
        {
            get
            {
                return Problem.GoalNotes;
            }
            set
            {
                Problem.GoalNotes = value;
                NotifyPropertyChanged("GoalNotes");
            }
        }

        /// <summary>
        /// Reading this flag has side effects. When Problem.Educations is empty, it resets
        /// ComprehensionLevel to null, EducationDuration to 0 and ReadinessString to null, and
        /// notifies all three. A view bound to it therefore clears stale education detail simply by
        /// checking it. With one or more educations, nothing is changed.
        /// </summary>
        public bool HasAnyEducation
        {
            get
            {
                var hasEducations = Problem.Educations.Any();
                if (!hasEducations)
                {
                    ComprehensionLevel = null;
                    EducationDuration = 0;
                    ReadinessString = null;
                    NotifyPropertyChanged("ComprehensionLevel");
                    NotifyPropertyChanged("EducationDuration");
                    NotifyPropertyChanged("ReadinessString");
                }

                return hasEducations;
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
                NotifyPropertyChanged("HasClinicalCourses");
            }
        }

        /// <summary>
        /// True only when an Episodicity object exists and its concept id is non-empty. An object
        /// with an empty id counts as no episodicity.
        /// </summary>
        public bool HasEpisodicity
        {
            get { return Episodicity != null && !string.IsNullOrEmpty(Episodicity.SNOMEDConceptID); }

        }

        /// <summary>
        /// True as soon as any one of the normal, abnormal or unspecified finding flags is set.
        /// </summary>
        public bool HasFinding
        {
            get { return FindingNormal || FindingAbnormal || FindingUnspecified; }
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
                NotifyPropertyChanged("HasFindingSites");
            }
        }

        /// <summary>
        /// True if any of the four instruction collections has an item. All four must be non-null
        /// when this is read.
        /// </summary>
        public bool HasInstructions
        {
            get { return CarePlans.Count > 0 || GoalNotes.Count > 0 || VisitInstructions.Count > 0 || SummaryAll.Count > 0; }
        }

        /// <summary>
        /// A description starting with "*" counts as no SNOMED even when a concept id is present.
        /// For example, a description "*abc" with concept id "123" gives false, while "abc" with
        /// "123" gives true. A null Problem or null description also gives false.
        /// </summary>
        public bool HasSNOMED
        {
            get
            {
                if (Problem == null
                    || Problem.SNOMEDDesc == null
                    || Problem.SNOMEDDesc.StartsWith("*"))
                {
                    return false;
                }
                return (!String.IsNullOrEmpty(Problem.SNOMEDConceptID));
            }
        }
        public string HintText { get; set; }
        public bool ImpreciseOnset
        {
            // Needs the injury, its onset and the Imprecise flag together. A missing injury or
            // onset yields false rather than throwing.
            get { return Problem.Injury != null && Problem.Injury.Onset != null && Problem.Injury.Onset.Imprecise; }
        }

        /// <summary>
        /// SelectedGridColumn ("VI", "GN" or "CP") picks which selected item feeds the dialog title
        /// and description. Goal notes and care plans ask the user for a comment; visit
        /// instructions do not. Execution is gated by CanInactivate.
        /// </summary>
        public ICommand InactivateCVGCommand
        {
            get
            {
                return GetCommand("InactivateCVGCommand", cp =>
                  {
                      ConfirmDialogViewModel vm = new ConfirmDialogViewModel();
                      // The selected item for the matching column must be non-null here. Any other
                      // column value leaves the dialog with only the generic message.
                      if (SelectedGridColumn == "VI")
                      {
                          vm.Title = "Inactivate Visit Instruction?";
                          vm.ItemDesc = SelectedVisitInstruction.Texts.Value;
                          vm.GetComment = false;
                      }

                      if (SelectedGridColumn == "GN")
                      {
                          vm.Title = "Inactivate Goal Note?";
                          vm.ItemDesc = SelectedGoalNote.Texts.Value;
                          vm.GetComment = true;
                      }

                      if (SelectedGridColumn == "CP")
                      {
                          vm.Title = "Inactivate Care Plan?";
                          vm.ItemDesc = SelectedCarePlan.Texts.Value;
                          vm.GetComment = true;
                      }

                      vm.Message = "Are you sure that you wish to Inactivate ?";
                      ConfirmDialogView dlg = new ConfirmDialogView { Context = vm };
                      // The callback closes the dialog first and acts only when cd is true, that
                      // is, when the user confirmed.
                      vm.CloseCallback = cd => //inline close action
                      {
                          dlg.Close();
                          if (cd)
                          {
                              string strErrorMsg;
                              //Do inactivation
                              switch (SelectedGridColumn)
                              {
                                  case "VI":
                                      break;
                                  case "GN":
                                      // Status "I" is sent along with the comment typed in the
                                      // dialog. Only an explicit false StatusOk is treated as
                                      // failure. A null StatusOk proceeds as success.
                                      var result1 = ProblemRepos.ChangeCarePlanStatus(SelectedGoalNote, "I", vm.Comment);
                                      if (result1.StatusOk != null && result1.StatusOk == false)
                                      {
                                          strErrorMsg = result1.Message;
                                          ShowMessage(strErrorMsg, "Error Inactivating Goal Note");
                                          break;
                                      }

                                      // After success, the goal note with the same IEN is removed
                                      // from both the login provider's latest list and
                                      // ProviderInfo's list. Each removal is skipped when no match
                                      // is found.
                                      var gN = LoginProviderLatestInfo.InUnitGoalNotes
                                                  .FirstOrDefault(g => g.IEN == SelectedGoalNote.IEN);
                                      if (gN != null)
                                      {
                                          LoginProviderLatestInfo.InUnitGoalNotes.Remove(gN);
                                      }

                                      var gN1 = ProviderInfo.InUnitGoalNotes.FirstOrDefault(g => g.IEN == SelectedGoalNote.IEN);
                                      if (gN1 != null)
                                      {
                                          ProviderInfo.InUnitGoalNotes.Remove(gN1);
                                      }

                                      // Keeps ProviderInfo from ending up empty while the login
                                      // provider still has goal notes. Example: ProviderInfo held
                                      // [A] and the login list held [A, B, C]. After removing A
                                      // they are [] and [B, C], so B is added to ProviderInfo.
                                      if (ProviderInfo.InUnitGoalNotes.Count == 0
                                          && LoginProviderLatestInfo.InUnitGoalNotes.Count != 0)
                                      {
                                          ProviderInfo.InUnitGoalNotes.Add(LoginProviderLatestInfo.InUnitGoalNotes[0]);
                                      }
                                      break;
                                  case "CP":
                                      // Same sequence as the goal-note case, applied to the
                                      // selected care plan and the two care-plan lists.
                                      var result2 = ProblemRepos.ChangeCarePlanStatus(SelectedCarePlan, "I", vm.Comment);
                                      if (result2.StatusOk != null && result2.StatusOk == false)
                                      {
                                          strErrorMsg = result2.Message;
                                          ShowMessage(strErrorMsg, "Error Inactivating Care Plan");
                                          break;
                                      }

                                      var cP = LoginProviderLatestInfo.InUnitCarePlans
                                                      .FirstOrDefault(c => c.IEN == SelectedCarePlan.IEN);
                                      if (cP != null)
                                      {
                                          LoginProviderLatestInfo.InUnitCarePlans.Remove(cP);
                                      }

                                      var cP1 = ProviderInfo.InUnitCarePlans.FirstOrDefault(g => g.IEN == SelectedCarePlan.IEN);
                                      if (cP1 != null)
                                      {
                                          ProviderInfo.InUnitCarePlans.Remove(cP1);
                                      }

                                      if (ProviderInfo.InUnitCarePlans.Count == 0
                                          && LoginProviderLatestInfo.InUnitCarePlans.Count != 0)
                                      {
                                          ProviderInfo.InUnitCarePlans.Add(LoginProviderLatestInfo.InUnitCarePlans[0]);
                                      }
                                      break;
                                  default:
                                      break;
                              }


                              // Runs after every confirmed dialog, including when the repository
                              // reported an error, because that break only leaves the switch. The
                              // problem is reloaded through MVM before its lists are repopulated,
                              // so the repopulated lists come from fresh data. The notifications
                              // that follow refresh every instruction-related binding.
                              Problem = MVM.LoadProblem(Problem);
                              RePopulateCVGs();

                              MVM.RefreshProblems();
                              NotifyPropertyChanged("GoalNotes");
                              NotifyPropertyChanged("CarePlans");
                              NotifyPropertyChanged("VisitInstructions");
                              NotifyPropertyChanged("OBNotes");
                              NotifyPropertyChanged("CarePlanningActivities");
                              NotifyPropertyChanged("Problem");
                          }
                      };
                      // The close callback is wired before the dialog is shown, so it is already
                      // in place whenever the dialog closes.
                      dlg.ShowDialog();

                  }, cp => CanInactivate);
            }
        }

        /// <summary>
        /// Returns an empty string when there is no injury. The setter creates an InjuryRecord
        /// holding only the episodicity if none exists, which makes IsInjury true. It also notifies
        /// the two visit flags derived from this value.
        /// </summary>
        public string InjuryEpisodicity
        {
            get
            {
                if (Problem.Injury == null)
                {
                    return string.Empty;
                }
                return Problem.Injury.Episodicity;
            }
            set
            {
                if (Problem.Injury != null)
                {
                    Problem.Injury.Episodicity = value;
                }
                else
                {
                    Problem.Injury = new InjuryRecord { Episodicity = value };
                }
                NotifyPropertyChanged("InjuryEpisodicity");
                NotifyPropertyChanged("IsFirstvisit");
                NotifyPropertyChanged("IsRevisit");
            }
        }

        /// <summary>
        /// When the problem is asthma-related, classifications are fetched by ICD and SNOMEDDescID
        /// only if the list is null or empty. An empty result is therefore fetched again on the
        /// next read.
        /// </summary>
        public bool IsAsthmaRelated
        {
            get
            {
                if (Problem.IsAsthmaRelated)
                {
                    if (AsthmaClassifications == null
                        || AsthmaClassifications.Count == 0)
                    {
                        AsthmaClassifications = ProblemRepos.GetAsthmaClassifications(Problem.ICD, Problem.SNOMEDDescID);
                    }
                }
                return Problem.IsAsthmaRelated;
            }
            set
            {
                Problem.IsAsthmaRelated = value;
                NotifyPropertyChanged("IsAsthmaRelated");
            }
        }

        public bool IsClosing { get; private set; }
        public bool IsDBInpatientDx
        {
            get { return Problem.IsDBInpatientDx; }
        }

        /// <summary>
        /// Every assignment of true calls PopulateInstructions before notifying, even if the row
        /// was already expanded. Assigning false only notifies.
        /// </summary>
        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                _isExpanded = value;
                if (IsExpanded)
                {
                    PopulateInstructions();
                }
                NotifyPropertyChanged("IsExpanded");
            }
        }

        public bool IsFemale
        {
            get { return Patient.Sex == "F"; }
        }
        /// <summary>
        /// Defaults to true when there is no injury or when the episodicity is neither value. The
        /// setter writes "FIRST VISIT" or "REVISIT", creating an InjuryRecord if needed.
        /// </summary>
        public bool IsFirstvisit
        {
            get
            {
                if (Problem.Injury != null)
                {
                    if (Problem.Injury.Episodicity == "FIRST VISIT")
                    {
                        return true;
                    }
                    if (Problem.Injury.Episodicity == "REVISIT")
                    {
                        return false;
                    }
                }

                return true;
            }
            set
            {
                if (Problem.Injury != null)
                {
                    Problem.Injury.Episodicity = value ? "FIRST VISIT" : "REVISIT";
                }
                else
                {
                    Problem.Injury = new InjuryRecord { Episodicity = value ? "FIRST VISIT" : "REVISIT" };
                }
            }
        }
        /// <summary>
        /// Setting true always builds a fresh InjuryRecord from the resolved injury fields,
        /// replacing any existing one. Setting false drops the injury entirely. Either way all POV
        /// and injury flags are re-notified.
        /// </summary>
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
                    // Reading InjuryEpisodicity first lets the new record keep the existing
                    // episodicity. If it is empty, the setter stores "FIRST VISIT" on a temporary
                    // record. That value is then read back into the record built on the next line.
                    if (string.IsNullOrEmpty(InjuryEpisodicity))
                    {
                        InjuryEpisodicity = "FIRST VISIT";
                    }

                    Problem.Injury = new InjuryRecord { Onset = ResolvedInjuryOnset, Episodicity = InjuryEpisodicity, Place = ResolvedInjuryPlace, AssociatedWith = ResolvedInjuryAssociatedWith, Cause = ResolvedInjuryDescription, Code = ResolvedInjuryID };
                }
                if (!value)
                {
                    Problem.Injury = null;
                }
                NotifyPropertyChanged("IsPOV");
                NotifyPropertyChanged("IsNonInjuryPOV");
                NotifyPropertyChanged("IsInjury");
                NotifyPropertyChanged("IsInjuryPOV");
                NotifyPropertyChanged("IsTaxonomyInjury");
            }
        }
        public bool IsInjuryPOV
        {
            get
            {
                return IsInjury && IsPOV;
            }
        }

        /// <summary>
        /// A write equal to the current value returns early, so no notification fires.
        /// EnableInfoGrid is notified because it depends on this flag.
        /// </summary>
        public bool IsInpatient
        {
            get { return Problem.IsInpatient; }
            set
            {
                if (value == Problem.IsInpatient)
                    return;
                Problem.IsInpatient = value;
                NotifyPropertyChanged("IsInpatient");
                NotifyPropertyChanged("EnableInfoGrid");
            }
        }

        public bool IsInpatientDx
        {
            get { return Problem.IsInpatientDx; }
            set
            {
                Problem.IsInpatientDx = value;
                NotifyPropertyChanged("IsInpatientDx");
                NotifyPropertyChanged("EnableInfoGrid");
            }
        }

        /// <summary>
        /// Always the inverse of InEditMode. The InEditMode setter ignores writes equal to its
        /// current value.
        /// </summary>
        public bool InAddMode
        {
            get { return !InEditMode; }
        }

        public bool InEditMode
        {
            get
            {
                return _inEditMode;
            }
            set
            {
                if (value == _inEditMode)
                    return;
                _inEditMode = value;
                NotifyPropertyChanged("InEditMode");
            }
        }
        public bool IsNonInjuryPOV
        {
            get
            {
                return !IsInjury && IsPOV;
            }
        }
        public bool IsOutpatient
        {
            get { return !IsInpatient; }
        }

        /// <summary>
        /// Setting true also forces Status to PersonalHx. Setting false leaves Status as it was.
        /// </summary>
        public bool IsPersonalHistory
        {
            get { return Problem.IsPersonalHistory; }
            set
            {
                Problem.IsPersonalHistory = value;
                if (value)
                {
                    Problem.Status = ProblemStatus.PersonalHx;
                }
                NotifyPropertyChanged("Status");
            }
        }

        /// <summary>
        /// Step order matters here. The flag is stored first. Outside main edit mode, a taxonomy
        /// injury (which costs a repository call) has IsInjury follow the POV flag. Clearing POV
        /// may then offer to delete asthma control data. After the notifications, a positive
        /// GetShowAbNorm check outside edit mode sets RequireAbNorm to true. That flag is never
        /// reset to false here.
        /// </summary>
        public bool IsPOV
        {
            get
            {
                return Problem.IsPOV;
            }
            set
            {
                Problem.IsPOV = value;
                if (!MVM.MainIsInEditMode && IsTaxonomyInjury)
                {
                    IsInjury = value;
                }
                if (!Problem.IsPOV)
                    CheckAsthmaDelete(Problem);
                NotifyPropertyChanged("IsPOV");
                NotifyPropertyChanged("IsNonInjuryPOV");
                NotifyPropertyChanged("IsInjuryPOV");
                NotifyPropertyChanged("EnableInfoGrid");
                NotifyPropertyChanged("IsAsthmaRelated");
                if (!MVM.MainIsInEditMode)
                {
                     if (ProblemRepos.GetShowAbNorm(Problem.SNOMEDDescID, "N"))
                     {
                         Problem.RequireAbNorm = true;
                     }
                }
                NotifyPropertyChanged("ShowAbNorm");
            }
        }

        /// <summary>
        /// Acts only when exactly one existing POV has an AsthmaIEN above zero and the same problem
        /// IEN. Zero or several matches return without asking. On confirmation, the repository
        /// record is deleted and the asthma values are cleared on both the POV and the problem, so
        /// the two stay consistent.
        /// </summary>
        private void CheckAsthmaDelete(ProblemRecord problem)
        {
            var currentPOV = ExistingPOVs.Where(p => p.AsthmaIEN > 0 && p.ProblemIEN == problem.IEN);
            if (currentPOV.Count() != 1)
                return;
            var pov = currentPOV.FirstOrDefault();
            string result;
            if (ConfirmMessage("Delete Asthma Control info", "The Asthma Control data is no longer needed if the problem is no longer the POV.",
                "Do you want to delete the Asthma Control data for " + ProviderNarrative + "?", out result, false) == true)
            {
                ProblemRepos.DeleteAsthmaControl(pov.AsthmaIEN);
                pov.AsthmaControl = "";
                pov.AsthmaIEN = 0;
                problem.AsthmaControl = "";
            }
        }

        /// <summary>
        /// Held only in the view model and separate from Problem.IsPOV, so setting it does not
        /// touch the record.
        /// </summary>
        public bool LocalIsPOV
        {
            get
            {
                return _localIsPOV;
            }
            set
            {
                _localIsPOV = value;
                NotifyPropertyChanged("LocalIsPOV");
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
                if (value == Problem.IsPrenatal)
                    return;
                Problem.IsPrenatal = value;
                NotifyPropertyChanged("IsPrenatal");
            }
        }

        /// <summary>
        /// Backed by a view-model field rather than by Problem, so it is not stored on the record
        /// through this property.
        /// </summary>
        public bool IsPrimaryPOV
        {
            get
            {
                return _isPrimaryPOV;
            }
            set
            {
                _isPrimaryPOV = value;
                NotifyPropertyChanged("IsPrimaryPOV");
            }
        }

        /// <summary>
        /// False unless the episodicity is exactly "REVISIT". With no injury, IsFirstvisit reads
        /// true and this reads false.
        /// </summary>
        public bool IsRevisit
        {
            get
            {
                if (Problem.Injury != null)
                {
                    if (Problem.Injury.Episodicity == "REVISIT")
                    {
                        return true;
                    }
                    if (Problem.Injury.Episodicity == "FIRST VISIT")
                    {
                        return false;
                    }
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
                    Problem.Injury = new InjuryRecord { Episodicity = value ? "REVISIT" : "FIRST VISIT" };
                }
            }
        }
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (value == _isSelected) return;
                _isSelected = value;
                NotifyPropertyChanged("IsSelected");
            }
        }

        /// <summary>
        /// Each read calls the repository with the concept id and Encounter.IEN and overwrites
        /// _isTaxonomyInjury. Encounter must therefore be non-null, and the IsPOV setter pays for
        /// this lookup.
        /// </summary>
        public bool IsTaxonomyInjury
        {
            get
            {
                _isTaxonomyInjury = ProblemRepos.IsTaxonomyInjury(Problem.SNOMEDConceptID, Encounter.IEN);
                return _isTaxonomyInjury;
            }
        }

        /// <summary>
        /// Executable only while laterality is required but still unspecified. It then runs
        /// GetLaterality on Problem.
        /// </summary>
        public ICommand LateralityCommand
        {
            get
            {
                return GetCommand("LateralityCommand", cp =>
                {
                    GetLaterality(Problem);
                }, cp => Problem.RequireLaterality && Problem.LateralityUnspecified);
            }
        }

        public LateralityRecord LateralityInfo
        {
            // Creates an empty LateralityRecord on first read, so this property never returns
            // null.
            get { return _lateralityInfo ?? (_lateralityInfo = new LateralityRecord()); }
            set
            {
                _lateralityInfo = value;
            }
        }

        /// <summary>
        /// Each of these laterality commands overwrites Problem.Laterality with a fixed
        /// pipe-separated pair and is always executable. The unspecified command writes a single
        /// space instead of a pair.
        /// </summary>
        public ICommand LateralityLeftCommand
        {
            get
            {
                return GetCommand("LateralityLeftCommand", cp =>
                {
                    Problem.Laterality = "272741003|7771000";
                }, cp => true);
            }
        }

        public ICommand LateralityRightCommand
        {
            get
            {
                return GetCommand("LateralityRightCommand", cp =>
                {
                    Problem.Laterality = "272741003|24028007";
                }, cp => true);
            }
        }

        public ICommand LateralityBilateralCommand
        {
            get
            {
                return GetCommand("LateralityBilateralCommand", cp =>
                {
                    Problem.Laterality = "272741003|51440002";
                }, cp => true);
            }
        }

        public ICommand LateralityUnspecifiedCommand
        {
            get
            {
                return GetCommand("LateralityUnspecifiedCommand", cp =>
                {
                    Problem.Laterality = " ";
                }, cp => true);
            }
        }

        /// <summary>
        /// The search runs only while the cached info has all four lists empty and the encounter
        /// has a provider name. It caches the first entry whose Owner matches that name. That
        /// entry's visit instructions are then replaced by those of the last entry in
        /// ProviderAllActiveInfos that has any. Example: with entries P1 (owner matches, none), P2
        /// (two) and P3 (one), the cache becomes P1 holding P3's visit instructions. Once any list
        /// is non-empty, the cache is returned without searching.
        /// </summary>
        public ProviderAllActiveUnitInfo LoginProviderInfo
        {
            get
            {
                if (_loginProviderInfo.InUnitVisitInstructions.Count == 0
                    && _loginProviderInfo.InUnitGoalNotes.Count == 0
                    && _loginProviderInfo.InUnitCarePlans.Count == 0
                    && _loginProviderInfo.InUnitServices.Count == 0
                    && Encounter != null && Encounter.ProviderName != string.Empty)
                {
                    foreach (var providerAllActiveInfo in ProviderAllActiveInfos)
                    {
                        if (providerAllActiveInfo.Owner == Encounter.ProviderName)
                        {
                            _loginProviderInfo = providerAllActiveInfo;
                            foreach (var providerAllActiveInfo1 in ProviderAllActiveInfos)
                            {
                                if (providerAllActiveInfo1.InUnitVisitInstructions.Count > 0)
                                {
                                    _loginProviderInfo.InUnitVisitInstructions = providerAllActiveInfo1.InUnitVisitInstructions;
                                }
                            }
                            break;
                        }
                    }
                }

                return _loginProviderInfo;
            }
        }
    }
}
