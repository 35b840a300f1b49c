/*
 * Lets a clinician choose a problem from a modal pick list and edit its free text, laterality,
 * priority and readiness to learn on one ProblemRecord. Most properties read and write straight
 * through to Problem and raise change notices, including notices for values derived from it, such
 * as ProviderNarrative. The pick-list command opens the dialog and captures the chosen item in a
 * closure. After the dialog closes, ChosenProblem and ProcessChosenProblem judge the new record.
 * The provider groupings collect care plans, goal notes, visit instructions and services per
 * provider; they are built on first read and cached in fields that later reads reuse.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using NORVOTRO.Base;
using NORVOTRO.Interface.ViewModel;
using NORVOTRO.Model;
using NORVOTRO.Model.Repository;
using NORVOTRO.View;
using NORVOTRO.Util;
using NORVOTRO.ViewModel.PickList;
using CDACommon.Service.Message;
using System.Windows.Threading;
using System.Collections;
using MSC.VC.Common;

using NORVOTRO.View.PickList;
namespace NORVOTRO.ViewModel
{
    public partial class ProblemViewModel : BaseViewModel, ICloseCommandProvider, ISaveCommandProvider, IComparable<ProblemViewModel>
    {
        public ICommand PickListCommand
        {
            get
            {
                // The command can always run. GetPickList returns true only when a problem was
                // picked and ProcessChosenProblem accepted it. In add mode, that success flips the
                // screen to edit mode and closes this screen with a null result. DoEvents runs
                // whether or not anything was picked.
                return GetCommand("PickListCommand", _ =>
                {
                    try
                    {
                        if (GetPickList())
                        {
                            if (InAddMode)
                            {
                                InEditMode = true;
                                ChangeToEdit = true;
                                CloseCallback(null); // close it
                            }
                        }
                        DoEvents();
                    }
                    catch (Exception err) { MessageService.ErrorMessage(err, "PickListCommand Error"); }
                }, _ => true);
            }
        }
        bool GetPickList()
        {
            // The dialog's CloseCallback fills the local problem variable. ShowDialog blocks until
            // the dialog closes, so the code after it sees whatever the callback set.
            var context = PickListViewModel.Get();
            context.Init("PickList Selection", true, MVM.ProblemRecords);
                    ProblemRecord problem = null;
            bool result = false;
            var dlg = (new PickListView { Context = context });
            // The dialog is closed first on every path. A null selection (cancel) or a failed
            // EstablishedVisit check leaves problem null, so GetPickList then returns false
            // without touching the current record.
            context.CloseCallback = pickLists =>
            {
                dlg.Close();
                if (pickLists == null) return;
                if (!EstablishedVisit()) return;

                // Only the first selected item is used. Its mapped ICD becomes an empty string
                // when missing, and its status code is converted through ProblemStatus.FromCode.
                ItemRecord item = pickLists.FirstOrDefault();
                if (item != null)
                {
                    problem = new ProblemRecord
                    {
                        SNOMEDDescID = item.SNOMEDDescID,
                        SNOMEDConceptID = item.SNOMEDConceptID,
                        SNOMEDDesc = item.SNOMEDDesc,
                        ICD = item.MappedICD ?? string.Empty,
                        Status = ProblemStatus.FromCode(item.Status)
                    };
                    problem.RequireLaterality = item.RequireLaterality;
                    // Laterality is applied twice: Laterality is set to the concept ID built from
                    // the item's laterality, and SetLaterality is then also called with the raw
                    // item value.
                    var laterality = new LateralityRecord(item.Laterality);
                    problem.Laterality = laterality.SNOMEDConceptID;
                    problem.SetLaterality(item.Laterality);
                    if (problem.ICD != null) IsAsthmaRelated = ProblemRepos.IsAsthmaCode(problem.ICD, problem.SNOMEDDescID);
                }
            };

            dlg.ShowDialog();

            // ChosenProblem runs with false as its last argument and reports a laterality or
            // duplicate result plus the old record text through the out parameter.
            // ProcessChosenProblem takes both and makes the final decision, which GetPickList
            // returns.
            if (problem != null)
            {
                string oldRecord;
                var latDupResult = ChosenProblem(problem, out oldRecord, false);
                result = ProcessChosenProblem(problem, latDupResult, oldRecord);
            }

            return result;
        }

        public bool PickListSaveAsProblem
        {
            get { return _pickListSaveAsProblem; }
            set { _pickListSaveAsProblem = value; }
        }

        public string PIP { get { return Problem.PIP; } set { Problem.PIP = value; } }
        public string POVProviderText
        {
            get { return _povProviderText; }
            // A null value leaves the stored text unchanged but still raises the change notice.
            // Any other value is stored with its surrounding whitespace trimmed.
            set
            {
                if (value != null)
                    _povProviderText = value.Trim();

                NotifyPropertyChanged("POVProviderText");
            }
        }
        public long POVUpdatedSequence { get; set; }
        public int? Priority
        {
            // The value 999 stands for "no priority". The getter shows 999 as null and the setter
            // stores null as 999, so a cleared priority reads back as null.
            get { return Problem.Priority == 999 ? (int?)null : Problem.Priority; }
            set
            {
                if (value == Problem.Priority) return;

                Problem.Priority = value ?? 999;
                NotifyPropertyChanged("Priority");
            }
        }
        public ProblemRecord Problem
        {
            get { return _problem; }
            // HasInstructions is notified as well, since it depends on the record being swapped
            // in.
            set
            {
                _problem = value;
                NotifyPropertyChanged("HasInstructions");
                NotifyPropertyChanged("Problem");
            }
        }

        public string ProblemID
        {
            get { return Problem.ProblemID; }
            set
            {
                if (value == Problem.ProblemID) return;

                Problem.ProblemID = value;
                NotifyPropertyChanged("ProblemID");
            }
        }

        /// <summary>
        /// A new list is built on every read.
        /// </summary>
        public IList<ProblemStatus> ProblemStatusList { get { return ProblemStatus.ToList(); } }

        public List<ProviderAllActiveUnitInfo> ProviderAllActiveInfos
        {
            get
            {
                // The cache is kept only while it holds at least one entry. When no item has a
                // provider, the list comes out empty and is rebuilt on every read.
                if (_providerAllActiveInfos != null && _providerAllActiveInfos.Any())
                    return _providerAllActiveInfos;

                _providerAllActiveInfos = new List<ProviderAllActiveUnitInfo>();
                var carePlanProviders = CarePlans.Select(u => u.Provider).ToList();
                var goalProviders = GoalNotes.Select(u => u.Provider).ToList();
                var visitProviders = VisitInstructions.Select(u => u.Provider).ToList();
                var serviceProviders = Services.Select(u => u.Provider).ToList();

                var allLists = new List<List<StringId>> { carePlanProviders, goalProviders, visitProviders, serviceProviders };

                // Providers are merged in a fixed order: care plans, goals, visit instructions,
                // services. They are deduplicated by display name (Str), and the first StringId
                // seen for each name is kept. Records are then matched to that kept entry with ==.
                var providerList = allLists.SelectMany(p => p).GroupBy(p => p.Str).Select(p => p.First()).ToList();

                foreach (var provider in providerList)
                {
                    var item = new ProviderAllActiveUnitInfo { InfoID = provider.SIEN, Owner = provider.Str };
                    var visitInfo = VisitInstructions.Where(v => v.Provider == provider).ToList();
                    // Every record for a provider is kept, oldest first by DateLocalize. Services
                    // are ordered by ServiceWhen instead.
                    visitInfo.Sort((p, p1) => p.DateLocalize.CompareTo(p1.DateLocalize));
                    item.InUnitVisitInstructions = new ObservableCollection<VisitInstruction>(visitInfo);

                    var goalsInfo = GoalNotes.Where(g => g.Provider == provider).ToList();
                    goalsInfo.Sort((p, p1) => p.DateLocalize.CompareTo(p1.DateLocalize));
                    item.InUnitGoalNotes = new ObservableCollection<PlanningInstruction>(goalsInfo);

                    var providerCarePlans = CarePlans.Where(c => c.Provider == provider).ToList();
                    providerCarePlans.Sort((p, p1) => p.DateLocalize.CompareTo(p1.DateLocalize));
                    item.InUnitCarePlans = new ObservableCollection<PlanningInstruction>(providerCarePlans);

                    var services = Services.Where(s => s.Provider == provider).ToList();
                    services.Sort((p, p1) => p.ServiceWhen.CompareTo(p1.ServiceWhen));
                    item.InUnitServices = new ObservableCollection<Service>(services);
                    _providerAllActiveInfos.Add(item);
                }

                return _providerAllActiveInfos;
            }
        }

        public bool ProviderCanDelete { get; set; }

        public ProblemUnitInfo ProviderInfo
        {
            get
            {
                // The cache is built once and never rebuilt, even if LoginProviderInfo changes
                // later.
                if (_providerInfo != null) return _providerInfo;

                _providerInfo = new ProblemUnitInfo();
                var providerCareInstructions = _providerInfo.InUnitGoalNotes;
                providerCareInstructions.Clear();
                // The login provider's goal notes are copied and sorted oldest first. Only the
                // first one whose ItemDate equals the frozen FileMan "now" string is kept, so at
                // most one note of today's date appears.
                var sortedGoalNotes = new List<PlanningInstruction>(LoginProviderInfo.InUnitGoalNotes);
                sortedGoalNotes.Sort((p, p1) => p.DateLocalize.CompareTo(p1.DateLocalize));
                var goalNotesFirst = sortedGoalNotes.FirstOrDefault(u => u.ItemDate == FMDateTime.Freeze.FMNow.ToString());
                if (goalNotesFirst != null) providerCareInstructions.Add(goalNotesFirst);

                _providerInfo.InUnitCarePlans.Clear();
                // Care plans follow the same rule as goal notes: at most one entry, and only one
                // dated to the frozen "now".
                var sortedCarePlans = new List<PlanningInstruction>(LoginProviderInfo.InUnitCarePlans);
                sortedCarePlans.Sort((p, p1) => p.DateLocalize.CompareTo(p1.DateLocalize));
                var firstCarePlan = sortedCarePlans.FirstOrDefault(u => u.ItemDate == FMDateTime.Freeze.FMNow.ToString());
                if (firstCarePlan != null) _providerInfo.InUnitCarePlans.Add(firstCarePlan);

                _providerInfo.InUnitVisitInstructions.Clear();
                // Visit instructions have no date filter; the oldest entry by DateLocalize is
                // taken whatever its date.
                var sortedVisitInstructions = new List<VisitInstruction>(LoginProviderInfo.InUnitVisitInstructions);
                sortedVisitInstructions.Sort((p, p1) => p.DateLocalize.CompareTo(p1.DateLocalize));
                var visitInstructionsFirst = sortedVisitInstructions.FirstOrDefault();
                if (visitInstructionsFirst != null) _providerInfo.InUnitVisitInstructions.Insert(0, visitInstructionsFirst);

                return _providerInfo;
            }
        }

        public List<ProviderUnitInfo> ProviderInfos
        {
            get
            {
                // Same caching and provider merge as ProviderAllActiveInfos. Here, though, each
                // category keeps at most one record per provider.
                if (_providerInfos != null && _providerInfos.Any())
                    return _providerInfos;

                _providerInfos = new List<ProviderUnitInfo>();
                var carePlanProviders = CarePlans.Select(u => u.Provider).ToList();
                var goalProviders = GoalNotes.Select(u => u.Provider).ToList();
                var visitProviders = VisitInstructions.Select(u => u.Provider).ToList();
                var serviceProviders = Services.Select(u => u.Provider).ToList();

                var allLists = new List<List<StringId>> {carePlanProviders, goalProviders, visitProviders, serviceProviders};

                var providerList = allLists.SelectMany(p => p).GroupBy(p => p.Str).Select(grp => grp.First()).ToList();

                foreach (var provider in providerList)
                {
                    var item = new ProviderUnitInfo { InfoID = provider.SIEN, Owner = provider.Str };
                    var sortedVisitInstructions = VisitInstructions.Where(v => v.Provider == provider).ToList();
                    // After the ascending sort, FirstOrDefault picks the oldest visit instruction,
                    // or none if this provider has none. Goals, care plans and services below
                    // follow the same pattern, with services ordered by ServiceWhen.
                    sortedVisitInstructions.Sort((p, p1) => p.DateLocalize.CompareTo(p1.DateLocalize));
                    List<VisitInstruction> visitInfo = new List<VisitInstruction>();
                    var firstVisitInstruction = sortedVisitInstructions.FirstOrDefault();
                    if (firstVisitInstruction != null) visitInfo.Add(firstVisitInstruction);
                    item.InUnitVisitInstructions = new ObservableCollection<VisitInstruction>(visitInfo);

                    var sortedGoalNotes = GoalNotes.Where(g => g.Provider == provider).ToList();
                    sortedGoalNotes.Sort((p, p1) => p.DateLocalize.CompareTo(p1.DateLocalize));
                    List<PlanningInstruction> goalsInfo = new List<PlanningInstruction>();
                    var firstGoalNote = sortedGoalNotes.FirstOrDefault();
                    if (firstGoalNote != null) goalsInfo.Add(firstGoalNote);
                    item.InUnitGoalNotes = new ObservableCollection<PlanningInstruction>(goalsInfo);

                    var sortedCarePlans = CarePlans.Where(c => c.Provider == provider).ToList();
                    sortedCarePlans.Sort((p, p1) => p.DateLocalize.CompareTo(p1.DateLocalize));
                    List<PlanningInstruction> providerCarePlans = new List<PlanningInstruction>();
                    var firstCarePlan = sortedCarePlans.FirstOrDefault();
                    if (firstCarePlan != null) providerCarePlans.Add(firstCarePlan);
                    item.InUnitCarePlans = new ObservableCollection<PlanningInstruction>(providerCarePlans);

                    var sortedServices = Services.Where(s => s.Provider == provider).ToList();
                    sortedServices.Sort((p, p1) => p.ServiceWhen.CompareTo(p1.ServiceWhen));
                    List<Service> services = new List<Service>();
                    var firstService = sortedServices.FirstOrDefault();
                    if (firstService != null) services.Add(firstService);
                    item.InUnitServices = new ObservableCollection<Service>(services);

                    // Every provider entry gets the same SummaryAll reference rather than its own
                    // copy.
                    item.InUnitCarePlanningActivities = SummaryAll;


                    _providerInfos.Add(item);
                }
                return _providerInfos;
            }
        }

        public string ProviderNarrative
        {
            get
            {
                // Free text wins over laterality. With SNOMEDDesc "Otitis media" and ProviderText
                // "recurrent", the result is "Otitis media | recurrent". With no text, Left
                // laterality and laterality required, the result is "Otitis media, Left". Trimming
                // spaces and pipes drops the separator when the description is empty.
                var providerNarrative = SNOMEDDesc;
                if (!string.IsNullOrEmpty(Problem.ProviderText))
                    return (providerNarrative + " | " + Problem.ProviderText).Trim(' ', '|');

                if (Problem.RequireLaterality)
                {
                    SetLateralityAttribute(Problem, ref providerNarrative);
                }
                return providerNarrative.Trim(' ', '|');
            }
        }

        public void SetLateralityAttribute(ProblemRecord problem, ref string providerNarrative)
        {
            // Flags are checked in order Left, Right, Bilateral, Unspecified, and the first one
            // set decides. A suffix is appended only when the upper-cased narrative does not
            // already contain that word, so repeated calls do not stack suffixes.
            if (problem.LateralityLeft && !providerNarrative.ToUpper().Contains("LEFT"))
            {
                providerNarrative += ", Left";
            }
            else if (problem.LateralityRight && !providerNarrative.ToUpper().Contains("RIGHT"))
            {
                providerNarrative += ", Right";
            }
            else if (problem.LateralityBilateral && !providerNarrative.ToUpper().Contains("BILATERAL"))
            {
                providerNarrative += ", Bilateral";
            }
            else if (problem.LateralityUnspecified)
            {
                // For Unspecified, a narrative carrying a ", Left", ", Right" or ", Bilateral"
                // suffix is cut at the comma of that suffix. A narrative without one is left as is.
                var result = providerNarrative.ToUpper();
                if (result.Contains(", LEFT") || result.Contains(", RIGHT") || result.Contains(", BILATERAL"))
                {
                    providerNarrative = providerNarrative.Substring(0, Math.Max(result.LastIndexOf(", LEFT"), Math.Max(result.LastIndexOf(", RIGHT"), result.LastIndexOf(", BILATERAL"))));
                }
            }
        }

        public string ProviderText
        {
            get { return Problem.ProviderText; }
            set
            {
                if (value == Problem.ProviderText) return;

                // The characters ^ @ ~ < > / | are stripped before the text is stored, and the
                // cleaned text is copied into POVProviderText.
                Problem.ProviderText = value.RemoveInvalidChars(@"^@~<>/|");
                POVProviderText = Problem.ProviderText;
                // The counter assumes 60 characters and counts the value as typed, before
                // stripping. A 10-character entry shows "Chars left: 50".
                ProviderTextChLeft = string.Format("Chars left: {0}", (60 - (value.Length)));
                NotifyPropertyChanged("ProviderText");
                // ProviderNarrative is derived from ProviderText, so it is notified along with it.
                NotifyPropertyChanged("ProviderNarrative");
            }
        }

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
        public List<QualifierRecord> Qualifiers
        {
            // Returns the record's own list, so changes made through it land on Problem directly.
            get { return Problem.Qualifiers; }
        }

        public IList<ReadinessRecord> ReadinessRecords
        {
            get { return _readinessRecords; }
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
                // A missing readiness record reads as an empty string.
                if (Problem.ReadinessToLearn == null)
                    return string.Empty;
                return Problem.ReadinessToLearn.Term;
            }
            set
            {
                ReadinessRecord record;
                // Clearing stores a blank ReadinessRecord rather than null. Any other term must be
                // a key of _readinessDic, which supplies its IEN.
                if (string.IsNullOrEmpty(value))
                    Problem.ReadinessToLearn = new ReadinessRecord();
                else
                {
                    record = new ReadinessRecord { IEN = _readinessDic[value], Term = value };
                    Problem.ReadinessToLearn = record;
                }

                NotifyPropertyChanged("ReadinessString");
            }
        }
    }
}
