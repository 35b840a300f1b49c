/*
 * Backs a problem editing screen by exposing the fields of the wrapped Problem record as bindable
 * properties and commands. Most setters write straight into Problem or its Injury record and then
 * raise a change notification. ProviderInfos groups the care plans, goal notes, visit instructions
 * and services by provider name and keeps only the newest entry of each kind for each provider.
 * Each command opens a modal dialog whose close callback receives a result, where null means
 * cancel. The replace command also uses the ChangeManager action count to undo work on cancel and
 * reloads the problem afterwards.
 */
using NORVOTRO.Base;
using NORVOTRO.Interface.ViewModel;
using NORVOTRO.Model;
using NORVOTRO.Model.Repository;
using NORVOTRO.Reference;
using NORVOTRO.Util;
using NORVOTRO.View;
using ChangeManagerNS;
using Dispatcher = System.Windows.Threading.Dispatcher;
using DispatcherFrame = System.Windows.Threading.DispatcherFrame;
using DispatcherPriority = System.Windows.Threading.DispatcherPriority;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Threading;
using Control = System.Windows.Controls.Control;

namespace NORVOTRO.ViewModel
{
    public partial class ProblemViewModel : BaseViewModel, ICloseCommandProvider, ISaveCommandProvider, IComparable<ProblemViewModel>
    {
        #region Methods
        /// <summary>
        /// Pumps the current WPF dispatcher queue synchronously: a nested frame is pushed and a
        /// Background-priority callback ends it, so every queued item of higher priority runs
        /// before PushFrame returns.
        /// </summary>
        private static void DoEvents()
        {
            var frame = new DispatcherFrame();
            // The frame is passed as the callback argument so the lambda can clear Continue; that
            // ends the nested PushFrame loop.
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new System.Threading.SendOrPostCallback(arg => {
                var f = arg as DispatcherFrame;
                if (f != null) f.Continue = false;
            }), frame);
            Dispatcher.PushFrame(frame);
        }

        /// <summary>
        /// Shows the laterality dialog modally and returns true only when the dialog closed with a
        /// non-null laterality, which is then written to problem.Laterality.
        /// </summary>
        public bool GetLaterality(ProblemRecord problem)
        {
            var isSet = false;
            // If Laterality has not been set, bring up the Laterality View
            // and set the Problem.Laterality accordingly.
            var latVM = new LateralityViewModel { Title = "Set the Laterality for " + problem.SNOMEDDesc };
            var dlg = new LateralityView { Context = latVM };
            // The callback runs while ShowDialog is still blocking, so isSet is already updated by
            // the time the method returns.
            latVM.CloseCallback = laterality =>
            {
                dlg.Close();
                // A null laterality means the user cancelled, so the problem is left untouched and
                // false is returned.
                if (laterality == null) return;
                problem.Laterality = laterality;
                isSet = true;
            };
            dlg.ShowDialog();
            return isSet;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Builds one ProviderUnitInfo per distinct provider name found across care plans, goal
        /// notes, visit instructions and services. Each in-unit collection holds at most one
        /// record, the newest of its kind for that provider.
        /// </summary>
        public List<ProviderUnitInfo> ProviderInfos
        {
            get
            {
                // The cached list is reused only when it has entries; an empty result is rebuilt
                // on every read, so providers added later still appear.
                if (_providerInfos != null && _providerInfos.Any()) return _providerInfos;

                _providerInfos = new List<ProviderUnitInfo>();

                var cpGroup = CarePlans.Select(p => new StringId(p.Author, p.IEN)).ToList();
                var goupGroup = GoalNotes.Select(g => new StringId(g.Author, g.IEN)).ToList();
                var viGroup = VisitInstructions.Select(v => new StringId(v.ProviderName, v.IEN)).ToList();
                var serviceGroup = Services.Select(s => new StringId(s.ProviderName, s.ProviderIEN)).ToList();

                var stringIdGroup = new List<List<StringId>>
                                    {
                                        cpGroup,
                                        goupGroup,
                                        viGroup,
                                        serviceGroup
                                    };

                // Grouping by name keeps the first StringId of each group, so a provider's InfoID
                // comes from the earliest source in the order care plans, goal notes, visit
                // instructions, services.
                var providers = from s in stringIdGroup.SelectMany(s => s)
                                         group s by s.Str
                                         into grp
                                         select grp.FirstOrDefault();

                foreach (var provider in providers)
                {
                    var info = new ProviderUnitInfo
                               {
                                   InfoID = provider.SIEN, // SIEN holds the Provider IEN
                                   Owner = provider.Str
                               };

                    var vis = VisitInstructions.Where(vi => vi.ProviderName == provider.Str).ToList();
                    // Comparing y against x sorts newest first, so FirstOrDefault picks the
                    // latest; of two instructions entered on day 1 and day 5, the day 5 one is
                    // kept.
                    vis.Sort((x, y) => DateTime.Compare(y.EnteredDate, x.EnteredDate));
                    var inUnitVIs = new List<VisitInstruction>();
                    var inUnitVI = vis.FirstOrDefault();
                    if (inUnitVI != null)
                    {
                        inUnitVIs.Add(inUnitVI);
                    }
                    // Visit instructions are not filtered by status, unlike the goal notes, care
                    // plans and services below.
                    info.InUnitVisitInstructions = new ObservableCollection<VisitInstruction>(inUnitVIs);

                    // Only records whose RecStatus is "A" are considered, so a provider with only
                    // inactive goal notes gets an empty InUnitGoalNotes.
                    var gns = GoalNotes.Where(gn => gn.Author == provider.Str && gn.RecStatus == "A").ToList();
                    gns.Sort((x, y) => DateTime.Compare(y.EnteredDate, x.EnteredDate));
                    var inUnitGNs = new List<PlanningInstruction>();
                    var inUnitGN = gns.FirstOrDefault();
                    if (inUnitGN != null)
                    {
                        inUnitGNs.Add(inUnitGN);
                    }
                    info.InUnitGoalNotes = new ObservableCollection<PlanningInstruction>(inUnitGNs);

                    var cps = CarePlans.Where(cp => cp.Author == provider.Str && cp.RecStatus == "A").ToList();
                    cps.Sort((x, y) => DateTime.Compare(y.EnteredDate, x.EnteredDate));
                    var inUnitCPs = new List<PlanningInstruction>();
                    var inUnitCP = cps.FirstOrDefault();
                    if (inUnitCP != null)
                    {
                        inUnitCPs.Add(inUnitCP);
                    }
                    info.InUnitCarePlans = new ObservableCollection<PlanningInstruction>(inUnitCPs);

                    // Services are matched on ProviderName and ordered by ConsultDate rather than
                    // EnteredDate.
                    var sr = Services.Where(sv => sv.ProviderName == provider.Str && sv.Status == "A").ToList();
                    sr.Sort((x, y) => DateTime.Compare(y.ConsultDate, x.ConsultDate));
                    var inUnitSrs = new List<Service>();
                    var inUnitSr = sr.FirstOrDefault();
                    if (inUnitSr != null)
                    {
                        inUnitSrs.Add(inUnitSr);
                    }
                    info.InUnitServices = new ObservableCollection<Service>(inUnitSrs);

                    // Every provider entry gets the same SummaryAll object, not a per-provider
                    // subset.
                    info.InUnitCarePlanningActivities = SummaryAll;

                    _providerInfos.Add(info);
                }
                return _providerInfos;
            }
        }

        public string ProviderNarrative
        {
            get
            {
                // When ProviderText is filled in, the narrative is "description | text" and no
                // laterality is added; for example "Knee pain" with "after fall" gives "Knee pain
                // | after fall".
                var s = SNOMEDDesc;
                if (!string.IsNullOrEmpty(Problem.ProviderText))
                    return s + " | " + Problem.ProviderText;
                // The laterality suffix is applied only to the bare description when the problem
                // requires laterality.
                if (Problem.RequireLaterality)
                    SetLateralityAttribute(Problem, ref s);
                return s;
            }
        }

        public void SetLateralityAttribute(ProblemRecord problem, ref string providerNarrative)
        {
            // The flags are tested in the order Left, Right, Bilateral, Unspecified, and only the
            // first branch whose condition holds runs; a side word already present anywhere in the
            // text, in any case, is not appended again.
            if (problem.LateralityLeft && !providerNarrative.ToUpper().Contains("LEFT"))
                providerNarrative += ", Left";
            else if (problem.LateralityRight && !providerNarrative.ToUpper().Contains("RIGHT"))
                providerNarrative += ", Right";
            else if (problem.LateralityBilateral && !providerNarrative.ToUpper().Contains("BILATERAL"))
                providerNarrative += ", Bilateral";
            // When selecting "Unspecified" laterality, get rid of the ladateraity added.
            else if (problem.LateralityUnspecified)
            {
                // Unspecified cuts the text at the comma of the added side, so a comma in the
                // description itself stays. Example: "Knee pain, Right" becomes "Knee pain".
                string s = providerNarrative.ToUpper();
                // The Contains checks ensure at least one LastIndexOf is not -1, so Math.Max gives
                // the start of the last added side and Substring gets a non-negative length.
                if (s.Contains(", LEFT")
                    || s.Contains(", RIGHT")
                    || s.Contains(", BILATERAL"))
                    providerNarrative = providerNarrative.Substring(0, Math.Max(s.LastIndexOf(", LEFT"), Math.Max(s.LastIndexOf(", RIGHT"), s.LastIndexOf(", BILATERAL"))));
            }
        }

        public string ProviderText
        {
            // Return the value of problem's ProviderText immediately in case
            // user has not clicked into the cell. 
            get { return Problem.ProviderText; }
            set
            {
                if (value == Problem.ProviderText) return;
                // Characters in the set ^@~<>/| are stripped before storing, and the same cleaned
                // text is copied to POVProviderText.
                Problem.ProviderText = value.RemoveInvalidChars("^@~<>/|");
                POVProviderText = Problem.ProviderText;
                // The counter uses the length of the text as typed, before stripping; a
                // 15-character entry shows "Chars left: 45".
                ProviderTextChLeft = string.Format("Chars left: {0}", 60 - value.Length);
                NotifyPropertyChanged("ProviderText");
                // ProviderNarrative is notified as well because its getter is built from
                // ProviderText.
                NotifyPropertyChanged("ProviderNarrative");
            }
        }

        /// <summary>
        /// Holds the remaining-character label that the ProviderText setter writes; it raises a
        /// notification only when the text differs.
        /// </summary>
        public string ProviderTextChLeft
        {
            get { return _providerTextChLeft; }
            set
            {
                if (value == _providerTextChLeft) return;
                _providerTextChLeft = value;
                NotifyPropertyChanged("ProviderTextChLeft");
            }
        }

        // only use this for all Qualifiers, not just selected, use CheckedQualifiers otherwise
        public List<QualifierRecord> Qualifiers { get => Problem.Qualifiers; }

        /// <summary>
        /// Setting this always raises a notification, even when the same list is assigned again.
        /// </summary>
        public IList<ReadinessRecord> ReadinessRecords
        {
            get => _readinessRecords;
            set
            {
                _readinessRecords = value;
                NotifyPropertyChanged("ReadinessRecords");
            }
        }

        public string ReadinessString
        {
            get
            {
                // Reads the term of the problem's current readiness record, or an empty string
                // when there is none.
                return (Problem.ReadinessToLearn == null) ? string.Empty : Problem.ReadinessToLearn.Term;
            }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    // An empty choice stores a blank ReadinessRecord instead of null, so the
                    // getter then returns that record's Term rather than string.Empty.
                    Problem.ReadinessToLearn = new ReadinessRecord();
                }
                else
                {
                    // The IEN is looked up in _readinessDic by the chosen term, so the value must
                    // be a key of that dictionary.
                    var item = new ReadinessRecord { IEN = _readinessDic[value], Term = value };
                    Problem.ReadinessToLearn = item;
                }
                NotifyPropertyChanged("ReadinessString");
            }
        }

        public ICommand ReplaceCVGCommand
        {
            get
            {
                return GetCommand("ReplaceCVGCommand",
                                  _ =>
                                  {
                                      try
                                      {
                                          // A problem still in add mode is saved first so that it
                                          // has an IEN the replacement records can point to; the
                                          // IEN is taken only when the save reports success.
                                          if (InAddMode)
                                          {
                                              var result = ProblemRepos.AddProblem(Problem);
                                              if (result.StatusOk != null && result.StatusOk.Value)
                                                  Problem.IEN = result.Code;
                                          }

                                          var vm = new CVGViewModel(this)
                                          {
                                              Problem = Problem,
                                              SelectedColumn = SelectedGridColumn
                                          };
                                          // The title mentions OB notes only when the repository
                                          // reports the BEH POV CVG mode.
                                          if (ProblemRepos.IsBEHPovCvg)
                                          {
                                              vm.Title = "Replace OB Notes / Visit Instructions / Care Plan / Goal Notes / Care Planning Activities";
                                          }
                                          else
                                          {
                                              vm.Title = "Replace Visit Instructions / Care Plan / Goal Notes / Care Planning Activities";
                                          }
                                          // Template instruction stamped with the host session
                                          // date, the current provider as author and entered-by,
                                          // and this problem and patient; its IType is set for
                                          // goal note and care plan columns.
                                          var pi = new PlanningInstruction
                                          {
                                              IEN = 0,
                                              ProblemIEN = Problem.IEN,
                                              PatientIEN = Patient.Handle,
                                              ProviderIEN = Provider.Handle,
                                              EnteredDate = Session.HostDateTime.Date,
                                              EnteredByIEN = Provider.Handle,
                                              Author = Provider.Name,
                                              Event = Session.HostDateTime
                                          };

                                          // SelectedGridColumn picks which record is replaced; the
                                          // matching Selected item must be set, because a null one
                                          // throws and ends up in the catch below.
                                          switch (SelectedGridColumn)
                                          {
                                              case "GN":
                                                  vm.GN = SelectedGoalNote;
                                                  // Line breaks are turned into spaces and the ends
                                                  // trimmed, so "Walk daily\r\nDrink water " becomes
                                                  // "Walk daily Drink water".
                                                  vm.OriginalGoalNoteText = SelectedGoalNote.Texts.Value
                                                                                            .Replace("\r\n", " ")
                                                                                            .Trim();
                                                  // create a new PlanningInstruction to pass to the cvg dialog for
                                                  // a new goal note
                                                  // can not modify and just create new rec until saved
                                                  vm.ReplacingPlanningInstruction = new PlanningInstructionDTO { PlanningInstruction = SelectedGoalNote };
                                                  pi.IType = InstructionType.GoalNote;
                                                  break;

                                              case "CP":
                                                  vm.CP = SelectedCarePlan;
                                                  vm.OriginalCarePlanText = SelectedCarePlan.Texts.Value
                                                                                            .Replace("\r\n", " ")
                                                                                            .Trim();
                                                  // create a new PlanningInstruction to pass to the cvg dialog for
                                                  // a new care plan
                                                  vm.ReplacingPlanningInstruction = new PlanningInstructionDTO { PlanningInstruction = SelectedCarePlan };
                                                  pi.IType = InstructionType.CarePlan;
                                                  break;

                                              case "VI":
                                                  vm.VI = SelectedVisitInstruction;
                                                  vm.OriginalVisitText = SelectedVisitInstruction.Texts.Value
                                                                                                 .Replace("\r\n", " ")
                                                                                                 .Trim();
                                                  // create a new PlanningInstruction to pass to the cvg dialog for
                                                  // a new visit instruction
                                                  vm.ReplacingVisitInstruction = new VisitInstructionDTO { VisitInstruction = SelectedVisitInstruction };
                                                  // Visit instructions are passed through
                                                  // ReplacingVisitInstruction; the goal note and care
                                                  // plan cases above use ReplacingPlanningInstruction.
                                                  break;
                                              case "OB":
                                                  vm.OB = SelectedOBNote;
                                                  vm.OriginalOBNoteText = SelectedOBNote.Texts.Value
                                                                                        .Replace("\r\n", " ")
                                                                                        .Trim();
                                                  // create a new PlanningInstruction to pass to the cvg dialog for
                                                  // a new visit instruction
                                                  vm.ReplacingVisitInstruction = new VisitInstructionDTO { VisitInstruction = SelectedOBNote };
                                                  // OB notes are VisitInstruction records, so they use
                                                  // the same replacing DTO as visit instructions.
                                                  break;
                                          }

                                          var dlg = new CVGView { Context = vm };
                                          // The action count is taken before the dialog opens, so
                                          // a rollback to it undoes only the actions recorded
                                          // while the dialog was open.
                                          var rollbackToCount = ChangeManager.RescindableActions.Count;
                                          vm.CloseCallback = pr =>
                                                              {
                                                                  dlg.Close();
                                                                  // A null result means cancel; any records the dialog
                                                                  // created are rescinded, while a non-null result
                                                                  // keeps them.
                                                                  if (pr == null)
                                                                  {
                                                                      // clean up any new records created if Cancelled
                                                                      ChangeManager.Rollback(rollbackToCount);
                                                                  }
                                                              };

                                          dlg.ShowDialog();

                                          // The problem is reloaded and the grids repopulated
                                          // after every close, saved or cancelled, so the screen
                                          // shows the stored state.
                                          Problem = MVM.LoadProblem(Problem);
                                          RePopulateCVGs();
                                          UpdateProblemData();
                                      }
                                      catch (Exception ex)
                                      {
                                          // Any failure, including the add-mode save, is shown to
                                          // the user instead of being thrown out of the command.
                                          ShowMessage(ex.Message, "Replace CVG Error");
                                      }
                                  },
                                  _ => CanReplace);
            }
        }

        /// <summary>
        /// Each injury setter creates an InjuryRecord on first use, so the first field entered
        /// starts the injury and later fields fill in the same record.
        /// </summary>
        public string ResolvedInjuryAssociatedWith
        {
            get
            {
                return Problem.Injury != null ? Problem.Injury.AssociatedWith : string.Empty;
            }
            set
            {
                if (Problem.Injury != null)
                    Problem.Injury.AssociatedWith = value;
                else
                    Problem.Injury = new InjuryRecord { AssociatedWith = value };
                NotifyPropertyChanged("ResolvedInjuryAssociatedWith");
            }
        }

        public DateTime ResolvedInjuryDateTime
        {
            get
            {
                // MinValue is returned when the onset getter returns null, which
                // happens when an injury exists with a MinValue onset.
                var onset = ResolvedInjuryOnset;
                // A null onset maps to DateTime.MinValue, which binding targets see as no date.
                return onset != null ? onset.DateTime : DateTime.MinValue;
            }
            set
            {
                // The value goes through its short date string, so any time of day is dropped
                // before it is stored as the onset.
                ResolvedInjuryOnset = IPDate.ToIPDate(value.ToShortDateString());
                NotifyPropertyChanged("ResolvedInjuryDateTime");
            }
        }

        public string ResolvedInjuryDescription
        {
            get
            {
                return Problem.Injury != null ? Problem.Injury.Cause : string.Empty;
            }
            set
            {
                if (Problem.Injury != null)
                    Problem.Injury.Cause = value;
                else
                    Problem.Injury = new InjuryRecord { Cause = value };
                NotifyPropertyChanged("ResolvedInjuryDescription");
            }
        }

        public string ResolvedInjuryID
        {
            get
            {
                return Problem.Injury != null ? Problem.Injury.Code : string.Empty;
            }
            set
            {
                if (Problem.Injury != null)
                    Problem.Injury.Code = value;
                else
                    Problem.Injury = new InjuryRecord { Code = value };
                NotifyPropertyChanged("ResolvedInjuryID");
            }
        }

        public IPDate ResolvedInjuryOnset
        {
            get
            {
                // Without an injury record the onset shows the host session's current date; this
                // default is not stored.
                if (Problem.Injury == null)
                    return IPDate.ToIPDate(Session.HostDateTime.Date.ToShortDateString());

                // An injury whose onset is DateTime.MinValue reports null, meaning no onset has
                // been entered.
                if (Problem.Injury.Onset.DateTime == DateTime.MinValue)
                    return null;

                return Problem.Injury != null
                           ? Problem.Injury.Onset
                           : IPDate.ToIPDate(Session.HostDateTime.Date.ToShortDateString());
            }
            set
            {
                // Both Onset and Date are written so the two stay in step; value must be non-null
                // because its DateTime is read in either branch.
                if (Problem.Injury != null)
                {
                    Problem.Injury.Onset = value;
                    Problem.Injury.Date = value.DateTime;
                }
                else
                    Problem.Injury = new InjuryRecord { Date = value.DateTime, Onset = value };
                NotifyPropertyChanged("ResolvedInjuryOnset");
            }
        }

        public string ResolvedInjuryPlace
        {
            get
            {
                return (Problem.Injury == null) ? string.Empty : Problem.Injury.Place;
            }
            set
            {
                if (Problem.Injury != null)
                    Problem.Injury.Place = value;
                else
                    Problem.Injury = new InjuryRecord { Place = value };
                NotifyPropertyChanged("ResolvedInjuryPlace");
            }
        }

        public ICommand ResolveInjuryCauseCommand
        {
            get
            {
                return GetCommand("ResolveInjuryCauseCommand",
                                  c =>
                                  {
                                      try
                                      {
                                          // The command parameter is an optional search string; a
                                          // non-string parameter becomes null.
                                          var arg = c as string;
                                          var dlg = new InjuryCauseDialogView();
                                          var vm = new InjuryCauseDialogViewModel(this, arg) { Title = "Injury Causes" };
                                          dlg.DataContext = vm;
                                          // The callback only closes the dialog and ignores the
                                          // chosen item, so any change to the problem happens
                                          // inside the dialog's view model.
                                          vm.InjuryCauseDialogCallback = item =>
                                          {
                                              dlg.Close();
                                          };
                                          // The lookup runs before the dialog opens only when a
                                          // search string is given; otherwise the dialog opens
                                          // with no causes fetched.
                                          if (!string.IsNullOrEmpty(arg))
                                              vm.RetrieveInjuryCauses();
                                          dlg.ShowDialog();
                                      }
                                      catch (Exception ex)
                                      {
                                          ShowMessage(ex.Message, "Injury Cause Resolution Error");
                                      }
                                  },
                                  _ => true);
            }
        }

        public bool RollbackHasBeenCompleted
        {
            get
            {
                // On the first read while unset, the flag becomes true only when ChangeManager
                // holds no rescindable actions, and that answer is then kept until the setter
                // replaces it.
                _rollbackHasBeenCompleted =
                    _rollbackHasBeenCompleted == null ? ChangeManager.RescindableActions.Count == 0 : _rollbackHasBeenCompleted;

                return (bool)_rollbackHasBeenCompleted;
            }
            set { _rollbackHasBeenCompleted = value; }
        }

        /// <summary>
        /// Neither accessor raises a change notification, so bound views do not see a newly
        /// assigned collection.
        /// </summary>
        public ObservableCollection<RPCActionRecord> RpcActionsExecuted
        {
            get
            {
                return _rpcActionsExecuted;
            }
            set
            {
                _rpcActionsExecuted = value;
            }
        }

        /// <summary>
        /// Handling specific behaviors for Dynamic Dialog
        /// </summary>
        public ICommand SaveCommand
        {
            get
            {
                // The save command can run only when the problem has a SNOMED concept ID and,
                // while ShowAbNorm is on, also a finding; IsPOV gives the same result in both of
                // its branches.
                return GetCommand("SaveCommand",
                                  _ =>
                                  {
                                      // With no close callback there is nowhere to hand the
                                      // result, so saving does nothing.
                                      if (CloseCallback == null)
                                          return;

                                      // Checks for inactive codes and/or duplicate codes on user-defined codes.
                                      string mess;
                                      // ChosenProblem signals through mess; the text "DO NOT SAVE"
                                      // makes the dialog close as cancelled with a null result.
                                      ChosenProblem(Problem, out mess, true);
                                      if (mess == "DO NOT SAVE")
                                      {
                                          CloseCallback(null);
                                          return;
                                      }
                                      CloseCallback(Problem);
                                  },
                                  _ =>
                                  !ShowAbNorm ?
                                  !IsPOV ? HasSNOMEDConceptID : HasSNOMEDConceptID
                                  :
                                  !IsPOV ? HasSNOMEDConceptID && HasFinding : HasSNOMEDConceptID && HasFinding);
            }
        }

        public PlanningInstruction SelectedCarePlan
        {
            get { return _selectedCarePlan; }
            set
            {
                _selectedCarePlan = value;
                NotifyPropertyChanged("SelectedCarePlan");
            }
        }

        public string SelectedClinicalCourses
        {
            get
            {
                // Rebuilds the summary on every read from the qualifiers of type "C", and as a
                // side effect updates HasClinicalCourses.
                if (Problem.Qualifiers != null && Problem.Qualifiers.Count > 0)
                {
                    List<QualifierRecord> csList = Qualifiers.FindAll(qr => qr.Type == "C");
                    if (csList.Count > 0)
                    {
                        // Two course qualifiers "Acute" and "Chronic" give "__Clinical
                        // Course__\r\nAcute\r\nChronic".
                        _selectedClinicalCourses = "__Clinical Course__";
                        foreach (var cs in csList)
                        {
                            _selectedClinicalCourses += "\r\n" + cs.Term;
                        }
                    }
                    else
                        _selectedClinicalCourses = ClinicalCourses.Count == 0 ? "No data" : "None selected";
                    // HasClinicalCourses is refreshed only when the problem has qualifiers; with
                    // none it keeps its previous value.
                    HasClinicalCourses = csList.Count > 0;

                    return _selectedClinicalCourses;
                }
                _selectedClinicalCourses = "None selected";

                return _selectedClinicalCourses;
            }
            set
            {
                // A stored value only lasts until the next read, because the getter rebuilds the
                // text from the qualifiers.
                _selectedClinicalCourses = value;
                NotifyPropertyChanged("SelectedClinicalCourses");
            }
        }

        public CommentRecord SelectedComment
        {
            get { return _selectedComment; }
            set
            {
                _selectedComment = value;
                NotifyPropertyChanged("SelectedComment");
            }
        }

        public List<CommentRecord> SelectedComments
        {
            get { return _selectedComments; }
            set
            {
                // A null assignment keeps the current list but still raises the notification.
                if (_selectedComments == value) return;
                if (value != null)
                    _selectedComments = value;
                NotifyPropertyChanged("SelectedComments");
            }
        }

        /// <summary>
        /// Returns the problem's own collection, so changes to it act on Problem.Educations
        /// directly.
        /// </summary>
        public ObservableCollection<EducationRecord> SelectedEdSubtopics { get { return Problem.Educations; } }

        public QualifierRecord SelectedEpisodicity
        {
            get
            {
                // Gives the first selected episodicity, or null when none is selected.
                return Episodicities.FirstOrDefault(e => e.IsSelected);
            }
        }

        public string SelectedFindingSites
        {
            get
            {
                if (Problem.Qualifiers != null && Problem.Qualifiers.Count > 0)
                {
                    // Works like SelectedClinicalCourses, but for qualifiers of type "F", and
                    // refreshes HasFindingSites.
                    List<QualifierRecord> fmList = Qualifiers.FindAll(qr => qr.Type == "F");
                    if (fmList.Count > 0)
                    {
                        _selectedFindingSites = "__Finding Site__";
                        foreach (var fm in fmList)
                        {
                            _selectedFindingSites += "\r\n" + fm.Term;
                        }
                    }
                    else
                        _selectedFindingSites = FindingSites.Count == 0 ? "No data" : "None selected";
                    HasFindingSites = fmList.Count > 0;

                    return _selectedFindingSites;
                }
                _selectedFindingSites = "None selected";

                return _selectedFindingSites;
            }
            set
            {
                _selectedFindingSites = value;
                NotifyPropertyChanged("SelectedFindingSites");
            }
        }

        public PlanningInstruction SelectedGoalNote
        {
            get { return _selectedGoalNote; }
            set
            {
                _selectedGoalNote = value;
                NotifyPropertyChanged("SelectedGoalNote");
            }
        }

        /// <summary>
        /// Holds the grid column code, such as "GN", "CP", "VI" or "OB", that ReplaceCVGCommand
        /// switches on.
        /// </summary>
        public string SelectedGridColumn { get; set; }


        /// <summary>
        /// Use this property for Treatments that have been checked
        /// </summary>
        public List<TreatmentRecord> SelectedTreatments
        {
            get { return Problem.Treatments; }
            set
            {
                Problem.Treatments = value;
                NotifyPropertyChanged("SelectedTreatments");
                // The summary is a deferred query over the new list, so it reads the descriptions
                // only when enumerated, and value must be non-null.
                _treatmentSummary = value.Select(t => t.SNOMEDDesc);
                // The grids are repopulated so they reflect the new treatment list.
                RePopulateCVGs();
            }
        }

        public VisitInstruction SelectedVisitInstruction
        {
            get { return _selectedVisitInstruction; }
            set
            {
                _selectedVisitInstruction = value;
                NotifyPropertyChanged("SelectedVisitInstruction");
            }
        }

        public VisitInstruction SelectedOBNote
        {
            get { return _selectedOBNote; }
            set
            {
                _selectedOBNote = value;
                NotifyPropertyChanged("SelectedOBNote");
            }
        }

        /// <summary>
        /// Returns the problem's own services collection, which ProviderInfos also reads.
        /// </summary>
        public ObservableCollection<Service> Services { get { return Problem.Services; } }
        #endregion
    }
}
