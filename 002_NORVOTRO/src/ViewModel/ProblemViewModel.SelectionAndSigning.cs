/*
 * Edits and displays one clinical problem held in `Problem` and acts on the care planning items
 * attached to it. Injury, qualifier, SNOMED and visit properties read and write through to
 * `Problem`. Most commands open a modal dialog, wait for its `CloseCallback`, then apply the
 * result and raise change notifications. The replace, delete and inactivate checks all branch on
 * `SelectedGridColumn`, which must match the `Selected...` item they act on. Replacing records the
 * `ChangeManager` action count before the dialog opens so that a cancel can roll back only what
 * the dialog did.
 */
using NORVOTRO.Base;
using NORVOTRO.Interface.ViewModel;
using NORVOTRO.Model;
using NORVOTRO.Util;
using NORVOTRO.View;
using CDACommon.Service.Message;
using CDACommon.VueCentric;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;

namespace NORVOTRO.ViewModel
{
    public partial class ProblemViewModel : BaseViewModel, ICloseCommandProvider, ISaveCommandProvider,
        IComparable<ProblemViewModel>
    {

        #region Public Properties

        /// <summary>
        /// Opens the replace dialog for the goal note, care plan, visit instruction or OB note
        /// chosen by `SelectedGridColumn`. The command is enabled only while `CanReplace` is true.
        /// </summary>
        public ICommand ReplaceCVGCommand
        {
            get
            {
                return GetCommand("ReplaceCVGCommand", _ =>
                {
                    try
                    {
                        // A problem still in add mode is saved first so that it has an IEN for the
                        // planning instruction to reference. The IEN is copied only when
                        // `StatusOk` is explicitly true; otherwise the problem keeps its current
                        // IEN and the dialog still opens.
                        if (this.InAddMode)
                        {
                            var result = Model.Repository.ProblemRepos.AddProblem(this.Problem);
                            if (result.StatusOk.HasValue && result.StatusOk.Value)
                            {
                                this.Problem.IEN = result.Code;
                            }
                        }

                        CVGViewModel cmm = new CVGViewModel(this)
                        {
                            Problem = this.Problem,
                            SelectedColumn = this.SelectedGridColumn
                        };
                        // The OB notes wording appears in the title only when the repository
                        // reports `IsBEHPovCvg`.
                        if (Model.Repository.ProblemRepos.IsBEHPovCvg)
                            cmm.Title = "Replace OB Notes / Visit Instructions / Care Plan / Goal Notes / Care Planning Activities";
                        else
                            cmm.Title = "Replace Visit Instructions / Care Plan / Goal Notes / Care Planning Activities";

                        // The template is stamped with the current patient, user and host time,
                        // and has IEN 0. Its `IType` is filled in below only for the goal note and
                        // care plan columns.
                        PlanningInstruction newPI = new PlanningInstruction()
                        {
                            IEN = 0L,
                            ProblemIEN = this.Problem.IEN,
                            PatientIEN = Context.Patient.Handle,
                            ProviderIEN = Context.User.Handle,
                            EnteredDate = Context.Session.HostDateTime.Date,
                            EnteredByIEN = Context.User.Handle,
                            Author = Context.User.Name,
                            Event = Context.Session.HostDateTime
                        };
                        // Original text is flattened to one line by replacing CRLF with a space
                        // and trimming. For example, "Walk daily\r\nReview " becomes "Walk daily
                        // Review".
                        if (this.SelectedGridColumn == "GN")
                        {
                            cmm.GN = this.SelectedGoalNote;
                            cmm.OriginalGoalNoteText = this.SelectedGoalNote.Texts.Value.Replace("\r\n", " ").Trim();
                            cmm.ReplacingPlanningInstruction = new PlanningInstructionDTO() { PlanningInstruction = this.SelectedGoalNote };
                            newPI.IType = InstructionType.GoalNote;
                        }

                        if (this.SelectedGridColumn == "CP")
                        {
                            cmm.CP = this.SelectedCarePlan;
                            cmm.OriginalCarePlanText = this.SelectedCarePlan.Texts.Value.Replace("\r\n", " ").Trim();
                            cmm.ReplacingPlanningInstruction = new PlanningInstructionDTO() { PlanningInstruction = this.SelectedCarePlan };
                            newPI.IType = InstructionType.CarePlan;
                        }

                        // Visit instructions and OB notes both use the `VisitInstruction` type, so
                        // both go into `ReplacingVisitInstruction` rather than the planning
                        // instruction slot.
                        if (this.SelectedGridColumn == "VI")
                        {
                            cmm.VI = this.SelectedVisitInstruction;
                            cmm.OriginalVisitText = this.SelectedVisitInstruction.Texts.Value.Replace("\r\n", " ").Trim();
                            cmm.ReplacingVisitInstruction = new VisitInstructionDTO { VisitInstruction = this.SelectedVisitInstruction };
                        }

                        if (this.SelectedGridColumn == "OB")
                        {
                            cmm.OB = this.SelectedOBNote;
                            cmm.OriginalOBNoteText = this.SelectedOBNote.Texts.Value.Replace("\r\n", " ").Trim();
                            cmm.ReplacingVisitInstruction = new VisitInstructionDTO { VisitInstruction = this.SelectedOBNote };
                        }

                        var dlg = new CVGView { Context = cmm };
                        // The count is taken before the dialog can record anything. If there were
                        // 3 rescindable actions and the dialog adds 2, a callback with null rolls
                        // back to 3, which undoes only the dialog's 2.
                        var rollbackToCount = ChangeManager.RescindableActions.Count;

                        cmm.CloseCallback = (ProblemRecord pr) =>
                        {
                            dlg.Close();
                            if (pr == null)
                            {
                                ChangeManager.Rollback(rollbackToCount);
                            }
                        };


                        // `ShowDialog` blocks until the callback closes the window. The reload,
                        // repopulate and update steps then run whether the dialog committed or was
                        // cancelled.
                        dlg.ShowDialog();
                        this.Problem = MVM.LoadProblem(this.Problem);
                        this.RePopulateCVGs();
                        UpdateProblemData();
                    }
                    catch (Exception ex)
                    {
                        // An exception from the save, the dialog or the reload ends up here, and
                        // the remaining refresh steps are skipped.
                        MessageService.ErrorMessage(ex, "Replace CVG Error");
                    }
                },
                _ => this.CanReplace);
            }
        }

        /// <summary>
        /// Each injury setter creates a new `InjuryRecord` holding only its own field when the
        /// problem has none, so the first edit of any injury field creates the record. The getters
        /// return an empty string while no record exists.
        /// </summary>
        public string ResolvedInjuryAssociatedWith
        {
            get => (this.Problem.Injury != null) ? this.Problem.Injury.AssociatedWith : string.Empty;
            set
            {
                if (this.Problem.Injury != null)
                    this.Problem.Injury.AssociatedWith = value;
                else
                    this.Problem.Injury = new InjuryRecord { AssociatedWith = value };
                NotifyPropertyChanged(nameof(this.ResolvedInjuryAssociatedWith));
            }
        }

        /// <summary>
        /// The date passes through `ResolvedInjuryOnset`. The setter converts via the short date
        /// string, which drops the time of day.
        /// </summary>
        public DateTime ResolvedInjuryDateTime
        {
            get => this.ResolvedInjuryOnset?.DateTime ?? DateTime.MinValue;
            set
            {
                this.ResolvedInjuryOnset = IPDate.ToIPDate(value.ToShortDateString());
                NotifyPropertyChanged(nameof(this.ResolvedInjuryDateTime));
            }
        }

        public string ResolvedInjuryDescription
        {
            get => (Problem.Injury != null) ? Problem.Injury.Cause : string.Empty;
            set
            {
                if (this.Problem.Injury != null)
                    this.Problem.Injury.Cause = value;
                else
                    this.Problem.Injury = new InjuryRecord { Cause = value };
                NotifyPropertyChanged(nameof(this.ResolvedInjuryDescription));
            }
        }

        public string ResolvedInjuryID
        {
            get => (Problem.Injury != null) ? Problem.Injury.Code : string.Empty;
            set
            {
                if (this.Problem.Injury != null)
                    this.Problem.Injury.Code = value;
                else
                    this.Problem.Injury = new InjuryRecord { Code = value };
                NotifyPropertyChanged(nameof(this.ResolvedInjuryID));
            }
        }

        /// <summary>
        /// With no injury record, the getter returns today's host date without storing it. An onset
        /// equal to `DateTime.MinValue` counts as unset and yields null. Otherwise the stored onset
        /// is returned.
        /// </summary>
        public IPDate ResolvedInjuryOnset
        {
            get
            {

                if (this.Problem.Injury == null)
                {
                    var date = Context.Session.HostDateTime.Date;
                    return IPDate.ToIPDate(date.ToShortDateString());
                }
                else if (this.Problem.Injury.Onset.DateTime == DateTime.MinValue)
                    return null;
                else if (this.Problem.Injury != null)
                {
                    return this.Problem.Injury.Onset;
                }
                else
                {
                    var date = Context.Session.HostDateTime.Date;
                    return IPDate.ToIPDate(date.ToShortDateString());
                }
            }
            // The setter keeps `Onset` and `Date` in step, whether it updates the existing record
            // or creates a new one.
            set
            {
                if (this.Problem.Injury != null)
                {
                    this.Problem.Injury.Onset = value;
                    this.Problem.Injury.Date = value.DateTime;
                }
                else
                {
                    this.Problem.Injury = new InjuryRecord
                    {
                        Date = value.DateTime,
                        Onset = value
                    };
                }

                this.NotifyPropertyChanged(nameof(ResolvedInjuryOnset));
            }
        }

        public string ResolvedInjuryPlace
        {
            get => (this.Problem.Injury != null) ? this.Problem.Injury.Place : string.Empty;
            set
            {
                if (this.Problem.Injury != null)
                    this.Problem.Injury.Place = value;
                else
                    this.Problem.Injury = new InjuryRecord { Place = value };
                NotifyPropertyChanged(nameof(this.ResolvedInjuryPlace));
            }
        }

        /// <summary>
        /// The command parameter is taken as the root id string. Causes are fetched before the
        /// dialog opens only when that id is non-empty. The dialog view model receives this view
        /// model, and the callback here only closes the window.
        /// </summary>
        public ICommand ResolveInjuryCauseCommand
        {
            get
            {
                return GetCommand("ResolveInjuryCauseCommand", c =>
                {
                    try
                    {
                        var rootId = c as string;
                        var dlgModel = new InjuryCauseDialogViewModel(this, rootId) { Title = "Injury Causes" };
                        var dlg = new InjuryCauseDialogView { DataContext = dlgModel };
                        dlgModel.InjuryCauseDialogCallback = (ItemRecord item) =>
                        {
                            dlg.Close();
                        };
                        if (!string.IsNullOrEmpty(rootId))
                            dlgModel.RetrieveInjuryCauses();
                        dlg.ShowDialog();
                    }
                    catch (Exception ex)
                    {
                        MessageService.ErrorMessage(ex, "Injury Cause Resolution Error");
                    }
                },
                _ => true);
            }
        }

        /// <summary>
        /// The value is computed on first read and then cached. It is true when there is no
        /// `ChangeManager` or no rescindable actions, and it stays cached until it is set
        /// explicitly.
        /// </summary>
        public bool RollbackHasBeenCompleted { get { if(!this._rollbackHasBeenCompleted.HasValue) this._rollbackHasBeenCompleted = (this.ChangeManager?.RescindableActions.Count ?? 0) == 0; return this._rollbackHasBeenCompleted.Value; } set { this._rollbackHasBeenCompleted = value;} }

        public ObservableCollection<RPCActionRecord> RpcActionsExecuted
        {
            get => this._rpcActionsExecuted;
            set => this._rpcActionsExecuted = value;
        }

        /// <summary>
        /// Nothing happens without a `CloseCallback`. `ChosenProblem` runs with its flag set to
        /// true and its return value is discarded. Only its out message matters: "DO NOT SAVE"
        /// hands null to the callback, and any other message hands over `Problem`.
        /// </summary>
        public ICommand SaveCommand
        {
            get
            {
                return GetCommand("SaveCommand", _ =>
                {
                    if (this.CloseCallback != null)
                    {
                        _ = ChosenProblem(Problem, out string message, true);
                        this.CloseCallback(message == "DO NOT SAVE" ? null : Problem);
                    }
                },
                _ => this.AbNormFlag && this.HasSNOMEDConceptID);
            }
        }

        /// <summary>
        /// The result equals `!ShowAbNorm || HasFinding`. A finding is demanded only when the
        /// abnormal flag is required for a POV.
        /// </summary>
        bool AbNormFlag
        {
            get => (this.ShowAbNorm && this.HasFinding) || !this.ShowAbNorm;
        }

        /// <summary>
        /// `&amp;&amp;` binds tighter than `||`. Without fracture healings the flag is true. With
        /// them, it needs a POV plus at least one healing whose `ProblemIEN` matches this problem.
        /// </summary>
        bool FractureFlag
        {
            get => this.HasFractureHealings && this.IsPOV && this.FractureHealings.Any(h => h.ProblemIEN == this.Problem.IEN) || !this.HasFractureHealings;
        }

        
        /// <summary>
        /// A nested dispatcher frame is pushed, and a Background-priority callback is queued that
        /// ends it. `PushFrame` therefore returns only after the dispatcher has worked through the
        /// pending work that has a higher priority than Background.
        /// </summary>
        private static void DoEvents()
        {
            var frame = new DispatcherFrame();
            _ = Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new System.Threading.SendOrPostCallback(arg =>
            {
                if (arg is DispatcherFrame dispatcherFrame)
                    dispatcherFrame.Continue = false;
            }), frame);
            Dispatcher.PushFrame(frame);
        }

        /// <summary>
        /// The laterality dialog is modal. The method returns true only when the dialog closes with
        /// a non-null laterality, which is then written to `problem`. A cancel leaves `problem`
        /// unchanged and returns false.
        /// </summary>
        public bool GetLaterality(ProblemRecord problem)
        {
            bool lateralitySet = false;

            var lateralityViewModel = new LateralityViewModel { Title = $"Set the Laterality for {problem.SNOMEDDesc}" };
            var dlg = new LateralityView { Context = lateralityViewModel };
            lateralityViewModel.CloseCallback = (string laterality) =>
            {
                dlg.Close();

                if (laterality != null)
                {
                    problem.Laterality = laterality;
                    lateralitySet = true;
                }
            };
            dlg.ShowDialog();

            return lateralitySet;
        }

        public PlanningInstruction SelectedCarePlan
        {
            get => this._selectedCarePlan;
            set
            {
                this._selectedCarePlan = value;
                this.NotifyPropertyChanged(nameof(this.SelectedCarePlan));
            }
        }

        /// <summary>
        /// The text is rebuilt on every read, so a value assigned through the setter only lasts
        /// until the next read. Emptiness is tested on `Problem.Qualifiers`, while the filtering
        /// uses this view model's `Qualifiers`. For example, two "C" qualifiers "Acute" and
        /// "Chronic" give "__Clinical Course__\r\nAcute\r\nChronic".
        /// </summary>
        public string SelectedClinicalCourses
        {
            get
            {
                if (Problem.Qualifiers == null || Problem.Qualifiers.Count <= 0)
                {
                    this._selectedClinicalCourses = "None selected";
                }
                else
                {
                    List<QualifierRecord> list = Qualifiers.FindAll(qr => qr.Type == "C");
                    if (list.Count > 0)
                    {
                        this._selectedClinicalCourses = "__Clinical Course__";
                        foreach (QualifierRecord qualifierRecord in list)
                        {
                            this._selectedClinicalCourses = _selectedClinicalCourses + "\r\n" + qualifierRecord.Term;
                        }
                    }
                    else
                    {
                        // "No data" means there are no clinical course choices at all. "None
                        // selected" means choices exist but none is on the problem.
                        this._selectedClinicalCourses = this.ClinicalCourses.Count == 0 ? "No data" : "None selected";
                    }

                    // This side effect of the getter is the only place shown that updates
                    // `HasClinicalCourses`, and it runs only when the problem has qualifiers.
                    this.HasClinicalCourses = list.Count > 0;
                }
                return this._selectedClinicalCourses;
            }
            set
            {
                _selectedClinicalCourses = value;
                this.NotifyPropertyChanged(nameof(this.SelectedClinicalCourses));
            }
        }

        /// <summary>
        /// The selected comment in the clinical comments view grid.
        /// </summary>
        public CommentRecord SelectedComment
        {
            get => this._selectedComment;
            set
            {
                this._selectedComment = value;
                this.NotifyPropertyChanged(nameof(this.SelectedComment));
            }
        }

        /// <summary>
        /// Assigning the same reference does nothing. Assigning null keeps the current list but
        /// still raises the notification.
        /// </summary>
        public List<CommentRecord> SelectedComments
        {
            get => this._selectedComments;
            set
            {
                if(this._selectedComments == value ) return;
                if (value != null)
                {
                    this._selectedComments = value;
                }

                NotifyPropertyChanged(nameof(SelectedComments));
            }
        }

        public ObservableCollection<EducationRecord> SelectedEdSubtopics => this.Problem.Educations;

        /// <summary>
        /// Builds the text the same way as `SelectedClinicalCourses`, for type "F" qualifiers, and
        /// updates `HasFindingSites` as a side effect.
        /// </summary>
        public string SelectedFindingSites
        {
            get
            {
                if (Problem.Qualifiers == null || Problem.Qualifiers.Count <= 0)
                {
                    this._selectedFindingSites = "None selected";
                }
                else
                {
                    var list = Qualifiers.FindAll(qr => qr.Type == "F");
                    if (list.Count > 0)
                    {
                        this._selectedFindingSites = "__Finding Site__";
                        foreach (var item in list)
                        {
                            _selectedFindingSites += "\r\n" + item.Term;
                        }
                    }
                    else
                    {
                        this._selectedFindingSites = (FindingSites.Count == 0 ? "No data" : "None selected");
                    }

                    HasFindingSites = list.Count > 0;
                }
                return this._selectedFindingSites;
            }
            set
            {
                _selectedFindingSites = value;
                NotifyPropertyChanged(nameof(this.SelectedFindingSites));
            }
        }

        public PlanningInstruction SelectedGoalNote
        {
            get => this._selectedGoalNote;
            set
            {
                this._selectedGoalNote = value;
                NotifyPropertyChanged(nameof(this.SelectedGoalNote));
            }
        }

        /// <summary>
        /// What column in the visit instruction,
        /// care plan, or goal note.
        /// </summary>
        public string SelectedGridColumn { get; set; }

        /// <summary>
        /// The setter writes through to `Problem.Treatments` and keeps a deferred projection of the
        /// descriptions. It then repopulates the care planning lists so that they reflect the new
        /// treatments.
        /// </summary>
        public List<TreatmentRecord> SelectedTreatments
        {
            get => this.Problem.Treatments;
            set
            {
                this.Problem.Treatments = value;
                NotifyPropertyChanged(nameof(this.SelectedTreatments));
                _treatmentSummary = value.Select(tr => tr.Description);
                this.RePopulateCVGs();
            }
        }

        public VisitInstruction SelectedVisitInstruction
        {
            get => this._selectedVisitInstruction;
            set
            {
                this._selectedVisitInstruction = value;
                NotifyPropertyChanged(nameof(this.SelectedVisitInstruction));
            }
        }

        public VisitInstruction SelectedOBNote
        {
            get => _selectedOBNote;
            set
            {
                _selectedOBNote = value;
                NotifyPropertyChanged(nameof(SelectedOBNote));
            }
        }

        public ObservableCollection<Service> Services => this.Problem.Services;

        /// <summary>
        /// The dialog works on deep copies, so checkbox changes leave `ClinicalCourses` untouched
        /// unless the dialog returns a list. On accept, the checked items are processed, the list
        /// replaces `ClinicalCourses`, the problem's qualifiers are synchronized and the summary
        /// text is refreshed. A null result discards the copies.
        /// </summary>
        public ICommand SetClinicalCoursesCommand
        {
            get
            {
                return GetCommand("SetClinicalCoursesCommand", _ =>
                {
                    try
                    {
                        List<QualifierRecord> list = new List<QualifierRecord>(this.ClinicalCourses.Count);
                        this.ClinicalCourses.ForEach(item => list.Add(item.DeepCopy()));
                        this.CheckTheBoxOnExistingQualifiers(list);
                        var qualifierViewModel = new QualifiersSelectionViewModel()
                        {
                            QualifierRecords = list, Title = "Select Clinical Courses"
                        };
                        var dlg = new QualifiersSelectionView { Context = qualifierViewModel };
                        qualifierViewModel.CloseCallback = (List<QualifierRecord> qr) =>
                        {
                            dlg.Close();

                            if (qr != null)
                            {
                                this.ProcessCheckedQualifiers(qr);
                                ClinicalCourses = qr;
                                this.SynchronizeQualifiersWithProblemViewModel();
                                NotifyPropertyChanged(nameof(this.SelectedClinicalCourses));
                            }
                        };
                        dlg.ShowDialog();
                    }
                    catch (Exception ex)
                    {
                        MessageService.ErrorMessage(ex, "Clinical Course Selection Error");
                    }
                },
                _ => true);
            }
        }

        /// <summary>
        /// The dialog is given deep copies of the `FindingSites` list, with existing qualifiers
        /// pre-checked. On accept, the returned list is processed, replaces `FindingSites` and
        /// refreshes the summary text. A null result changes nothing further.
        /// </summary>
        public ICommand SetFindingSitesCommand
        {
            get
            {
                return GetCommand("SetFindingSitesCommand", _ =>
                {
                    try
                    {
                        List<QualifierRecord> list = new List<QualifierRecord>(this.FindingSites.Count);
                        this.FindingSites.ForEach(item => list.Add(item.DeepCopy()));
                        this.CheckTheBoxOnExistingQualifiers(list);
                        var qualifierViewModel = new QualifiersSelectionViewModel()
                        {
                            QualifierRecords = list,
                            Title = "Select Finding Sites"
                        };
                        var dlg = new QualifiersSelectionView { Context = qualifierViewModel };
                        qualifierViewModel.CloseCallback = (List<QualifierRecord> qr) =>
                        {
                            dlg.Close();

                            if (qr != null)
                            {
                                this.ProcessCheckedQualifiers(qr);
                                this.FindingSites = qr;
                                NotifyPropertyChanged(nameof(this.SelectedFindingSites));
                            }
                        };
                        dlg.ShowDialog();
                    }
                    catch (Exception ex)
                    {
                        MessageService.ErrorMessage(ex, "Get Finding Sites Error");
                    }
                },
                _ => true);
            }
        }

        /// <summary>
        /// The list is loaded once, when it is empty, and a blank entry with IEN 0 is appended to
        /// the end. After loading the count is at least 1, so the repository is not queried again
        /// unless the setter assigns an empty list.
        /// </summary>
        public List<QualifierRecord> Severities
        {
            get
            {
                if (this._severities.Count == 0)
                {
                    _severities = Model.Repository.ProblemRepos.GetSeverities();
                    QualifierRecord qr = new QualifierRecord
                    {
                        Term = "",
                        IEN = 0
                    };
                    _severities.Add(item: qr);
                }
                return this._severities;
            }
            set => this._severities = value;
        }

        /// <summary>
        /// The getter takes the first "S" qualifier when one exists, otherwise it keeps the last
        /// value assigned. It also refreshes `SeverityText` each time it is read.
        /// </summary>
        public QualifierRecord Severity
        {
            get
            {
                if (Problem.Qualifiers != null && Problem.Qualifiers.Count > 0)
                {
                    var qr = Qualifiers.Find(qr => qr.Type == "S");
                    if (qr != null)
                    {
                        this._severity = qr;
                    }
                }
                SeverityText = _severity.Term;
                return _severity;
            }
            set
            {
                // Choosing an entry with an empty term, such as the blank entry in `Severities`,
                // updates the text without adding a qualifier.
                this._severity = value;
                this.SeverityText = value!.Term;
                if (!string.IsNullOrEmpty(value.Term))
                {
                    this.AddQualifier(value);
                }
                NotifyPropertyChanged(nameof(this.Severity));
            }
        }

        /// <summary>
        /// The setter always prepends the label, so setting "Mild" stores "Severity: Mild".
        /// </summary>
        public string SeverityText
        {
            get => this._severityText;
            set
            {
                _severityText = "Severity: " + value;
                NotifyPropertyChanged(nameof(this.SeverityText));
            }
        }

        /// <summary>
        /// The abnormal-finding control applies only when the problem requires it and is a POV.
        /// </summary>
        public bool ShowAbNorm => Problem.RequireAbNorm && this.IsPOV;

        /// <summary>
        /// The command is enabled when any care plan, goal note or visit instruction exists, or
        /// when the combined summary has entries.
        /// </summary>
        public ICommand ShowDataGridDetailCommand
        {
            get => GetCommand("ShowDataGridDetailCommand", ShowDataGridDetail, 
                _ => this.CarePlans.Count > 0 || this.GoalNotes.Count > 0 || this.VisitInstructions.Count > 0 || this.SummaryAll.Count > 0);
        }

        /// <summary>
        /// Signing needs a selected care plan that reports `CanSign()`. It is queued with its
        /// numeric code and then signed. The lists are repopulated only when `Sign` returns true.
        /// </summary>
        public ICommand SignCPCommand
        {
            get => GetCommand("SignCPCommand", cp =>
            {
                if (SelectedCarePlan != null && SelectedCarePlan.CanSign())
                {
                    Signing.Enqueue(SelectedCarePlan, 827);
                    if (Signing.Sign(SelectedCarePlan))
                        this.RePopulateCVGs();
                }
            }, cp => this.CanSign);
        }

        /// <summary>
        /// Follows the same steps as care plan signing, applied to the selected goal note.
        /// </summary>
        public ICommand SignGNCommand
        {
            get => GetCommand("SignGNCommand", cp =>
            {
                if (SelectedGoalNote != null && SelectedGoalNote.CanSign())
                {
                    Signing.Enqueue(SelectedGoalNote, 826);
                    if (Signing.Sign(SelectedGoalNote))
                        this.RePopulateCVGs();
                }
            }, cp => this.CanSign);
        }

        /// <summary>
        /// A visit instruction can be signed only when it is unsigned, its IEN is not -88888, and
        /// it belongs to the current encounter.
        /// </summary>
        public ICommand SignVICommand
        {
            get => GetCommand("SignVICommand", cp =>
            {
                if (SelectedVisitInstruction != null
                    && SelectedVisitInstruction.IEN != -88888L
                    && SelectedVisitInstruction.IsUnSigned
                    && SelectedVisitInstruction.VisitIEN == Context.Encounter.Handle)
                {
                    Signing.Enqueue(SelectedVisitInstruction, 825);
                    if (Signing.Sign(SelectedVisitInstruction))
                        this.RePopulateCVGs();
                }
            }, 
            cp => this.CanSign);
        }

        /// <summary>
        /// The OB note rules are the same as for visit instructions, with a different queue code.
        /// </summary>
        public ICommand SignOBCommand
        {
            get => GetCommand("SignOBCommand", cp =>
            {
                if (SelectedOBNote != null
                    && SelectedOBNote.IEN != -88888L
                    && SelectedOBNote.IsUnSigned
                    && SelectedOBNote.VisitIEN == Context.Encounter.Handle)
                {
                    Signing.Enqueue(SelectedOBNote, 828);
                    if (Signing.Sign(SelectedOBNote))
                        this.RePopulateCVGs();
                }
            },
            cp => this.CanSign);
        }

        /// <summary>
        /// `EnableUseAsPOV` and `HasSNOMEDConceptID` depend on this value. `HasSNOMEDConceptID`
        /// also gates `SaveCommand`, so both are notified together.
        /// </summary>
        public string SNOMEDConceptID
        {
            get => Problem.SNOMEDConceptID;
            set
            {
                Problem.SNOMEDConceptID = value;
                NotifyPropertyChanged(nameof(this.SNOMEDConceptID));
                NotifyPropertyChanged(nameof(this.EnableUseAsPOV));
                NotifyPropertyChanged(nameof(this.HasSNOMEDConceptID));
            }
        }

        public string SnomedConceptInfo
        {
            get => this._snomedConceptInfo;
            set
            {
                this._snomedConceptInfo = value;
                NotifyPropertyChanged(nameof(this.SnomedConceptInfo));
            }
        }

        /// <summary>
        /// `SNOMEDDescPseudo` is derived from this value, so it is notified as well.
        /// </summary>
        public string SNOMEDDesc
        {
            get => Problem.SNOMEDDesc;
            set
            {
                Problem.SNOMEDDesc = value;
                NotifyPropertyChanged(nameof(this.SNOMEDDesc));
                NotifyPropertyChanged(nameof(this.SNOMEDDescPseudo));
            }
        }

        /// <summary>
        /// The description is blanked for historical data.
        /// </summary>
        public string SNOMEDDescPseudo => this.IsHistoricalData ? "" : this.SNOMEDDesc;

        /// <summary>
        /// A new collection is built on every read. `Union` removes duplicates and keeps first-seen
        /// order: visit instructions, then education, then treatments. "Rest" appearing as both an
        /// instruction and a treatment is listed once.
        /// </summary>
        public ObservableCollection<string> SummaryAll
        {
            get
            {
                ObservableCollection<string> str = new();
                foreach (string item in this.VisitInstructionSummary.Union(this.EducationSummary).Union(this.TreatmentSummary))
                    str.Add(item);
                return str;
            }
        }

        public List<string> SummaryLatest => this.LatestCarePlanningActivities();

        public IEnumerable<string> TreatmentSummary => this.Problem.Treatments.Select(tr => tr.Description);

        /// <summary>
        /// The series is rebuilt on every read, with `DefaultInfo` and `AllInfo` first and then one
        /// entry per provider. Owners are added to `_filterableOwners` without duplicates, and that
        /// list persists across reads. The default collection view of the new collection gets
        /// `FilterUnitInfoSeries` as its filter.
        /// </summary>
        public ObservableCollection<ProblemUnitInfo> UnitInfoSeries
        {
            get
            {
                var lst = new List<ProblemUnitInfo>()
                {
                    DefaultInfo,
                    AllInfo
                };

                if(!_filterableOwners.Contains(AllInfo.Owner))
                    _filterableOwners.Add(AllInfo.Owner);    
                foreach (ProviderUnitInfo item in this.ProviderInfos)
                {
                    lst.Add(item);
                    if(!_filterableOwners.Contains(item.Owner))
                        _filterableOwners.Add(item.Owner);                        
                }
                    
                _unitInfoSeries = new ObservableCollection<ProblemUnitInfo>(lst);

                var unitInfoView = (ListCollectionView)CollectionViewSource.GetDefaultView(_unitInfoSeries);

                if (unitInfoView is not null)
                    unitInfoView.Filter = FilterUnitInfoSeries;

                NotifyPropertyChanged(nameof(this.DefaultInfo));
                return this._unitInfoSeries;
            }
        }

        public long UpdatedSequence { get; set; }

        public Visit Visit
        {
            get => Problem.Visit;
            set => Problem.Visit = value;
        }

        /// <summary>
        /// Created on first access and reused afterwards.
        /// </summary>
        public VisitContext VisitContext
        {
            get
            {
                if (this._visitContext == null)
                    this._visitContext = new VisitContext();
                return this._visitContext;
            }
        }

        public ObservableCollection<VisitInstruction> VisitInstructions
        {
            get => Problem.VisitInstructions;
            set
            {
                Problem.VisitInstructions = value;
                NotifyPropertyChanged(nameof(this.VisitInstructions));
            }
        }

        public ObservableCollection<VisitInstruction> OBNotes
        {
            get => Problem.OBNotes;
            set
            {
                Problem.OBNotes = value;
                NotifyPropertyChanged(nameof(OBNotes));
            }
        }

        /// <summary>
        /// Supplies the raw text of each visit instruction to `SummaryAll`.
        /// </summary>
        public IEnumerable<string> VisitInstructionSummary => this.VisitInstructions.Select(vi => vi.Texts.Value);

        #endregion Public Properties

        #region Private Properties

        /// <summary>
        /// Deletion is judged for the item in the selected column. Items with IEN -99999 (goal
        /// notes, care plans) or -88888 (visit instructions, OB notes) are never deletable.
        /// Unsigned items always are. Signed items need `ProviderCanDelete`, and visit instructions
        /// and OB notes must also be unlocked. An unrecognised column gives false.
        /// </summary>
        bool CanDelete
        {
            get
            {
                switch (this.SelectedGridColumn)
                {
                    case "GN":
                        if (SelectedGoalNote == null || SelectedGoalNote.IEN == -99999L)
                            break;
                        return SelectedGoalNote.IsUnSigned || this.ProviderCanDelete;

                    case "CP":
                        if (SelectedCarePlan == null || SelectedCarePlan.IEN == -99999L)
                            break;
                        return SelectedCarePlan.IsUnSigned || this.ProviderCanDelete;

                    case "VI":
                        if (SelectedVisitInstruction == null || SelectedVisitInstruction.IEN == -88888L)
                            break;
                        return SelectedVisitInstruction.IsUnSigned || (!SelectedVisitInstruction.IsLocked && this.ProviderCanDelete);
                    case "OB":
                        if (SelectedOBNote == null || SelectedOBNote.IEN == -88888L)
                            break;
                        return SelectedOBNote.IsUnSigned || (!SelectedOBNote.IsLocked && this.ProviderCanDelete);
                }
                return false;
            }
        }

        /// <summary>
        /// Only a signed goal note or care plan can be inactivated. A null selection or any other
        /// column gives false.
        /// </summary>
        private bool CanInactivate
        {
            get
            {
                switch (this.SelectedGridColumn)
                {
                    case "GN":
                        return SelectedGoalNote?.IsSigned ?? false;

                    case "CP":
                        return SelectedCarePlan?.IsSigned ?? false;

                    default:
                        return false;
                }
            }
        }

        #endregion Private Properties
    }
}
