/*
 * Exposes a problem record's fields to data binding and builds summary collections from its visit
 * instructions, OB notes, goal notes, care plans and services. The simple properties read and
 * write Problem directly and raise change notifications. The summary getters either rebuild their
 * result on every read or cache it in _providerAllActiveInfos and _providerInfo. The pick-list
 * command opens a modal dialog and captures the selection in a closure. After the dialog closes it
 * passes the built ProblemRecord to ChosenProblem and then ProcessChosenProblem; on success in add
 * mode it switches to edit mode and calls CloseCallback.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using NORVOTRO.Base;
using NORVOTRO.Interface.ViewModel;
using NORVOTRO.Model;
using NORVOTRO.Model.Repository;
using NORVOTRO.View.PickList;
using NORVOTRO.ViewModel.PickList;
using PlanningInstruction = NORVOTRO.Model.PlanningInstruction;

namespace NORVOTRO.ViewModel
{
    public partial class ProblemViewModel : BaseViewModel, ICloseCommandProvider, ISaveCommandProvider, INotifyPropertyChanged, IComparable<ProblemViewModel>
    {
        #region "Public Section"
        public ProblemUnitInfo LoginProviderLatestInfo
        {
            // A new ProblemUnitInfo is built on every read, so callers never see an earlier result
            // through _loginProviderLatestInfo.
            get
            {
                _loginProviderLatestInfo = new ProblemUnitInfo();
                _loginProviderLatestInfo.InUnitVisitInstructions.Clear();
                // Dates are compared as "ddMMyyyyHHmm" text, so only the minute matters: 10:15:07
                // and 10:15:59 on the encounter date both match. Grouping by the full VisitDate
                // and taking the first descending group then keeps only the entries with the
                // latest exact timestamp within that minute.
                var newseqmax = Problem.VisitInstructions.Where(g => g.VisitDate.ToString("ddMMyyyyHHmm") == Encounter.ResolvedVisitDate.ToString("ddMMyyyyHHmm"))
                                        .GroupBy(g => { return g.VisitDate; })
                                        .OrderByDescending(x => x.Key)
                                        .Take(1)
                                        .SelectMany(g => g);
                _loginProviderLatestInfo.InUnitVisitInstructions = new ObservableCollection<VisitInstruction>(newseqmax);
                _loginProviderLatestInfo.InUnitOBNotes.Clear();
                var obseqmax = Problem.OBNotes.Where(g => g.VisitDate.ToString("ddMMyyyyHHmm") == Encounter.ResolvedVisitDate.ToString("ddMMyyyyHHmm"))
                                       .GroupBy(g => { return g.VisitDate; })
                                       .OrderByDescending(x => x.Key)
                                       .Take(1)
                                       .SelectMany(g => g);
                _loginProviderLatestInfo.InUnitOBNotes = new ObservableCollection<VisitInstruction>(obseqmax);

                // Unlike the two visit-date filters above, goal notes are not filtered and there
                // is no Take(1), so every goal note is kept, newest EnteredDate first.
                var goalNoteseqmax = Problem.GoalNotes.GroupBy(g => { return g.EnteredDate; })
                                       .OrderByDescending(x => x.Key)
                                       .SelectMany(g => g);
                _loginProviderLatestInfo.InUnitGoalNotes = new ObservableCollection<PlanningInstruction>(goalNoteseqmax);

                // Care plans follow the same rule: all entries, newest EnteredDate first.
                var careplanseqmax = Problem.CarePlans.GroupBy(g => { return g.EnteredDate; })
                                       .OrderByDescending(x => x.Key)
                                       .SelectMany(g => g);
                _loginProviderLatestInfo.InUnitCarePlans = new ObservableCollection<PlanningInstruction>(careplanseqmax);
                return _loginProviderLatestInfo;
            }
        }

        public bool MissingSNOMEDDesc => string.IsNullOrEmpty(Problem.SNOMEDDesc);
        public bool NotIsInjury => !IsInjury;

        public string NotSnoMedMessage
        {
            get
            {
                // Binding shows this text only when HasSNOMED is false; otherwise it gets an empty
                // string.
                if (!HasSNOMED)
                    return "Absent SNOMED Definition";
                else
                    return "";
            }
        }
        public bool HasSNOMEDConceptID => !string.IsNullOrEmpty(SNOMEDConceptID);

        public IPDate OnsetDate
        {
            get { return Problem.OnsetDate; }
            // Both names are raised so a control bound to OnsetDateDisplay refreshes when the date
            // object changes.
            set { Problem.OnsetDate = value; NotifyPropertyChanged("OnsetDate"); NotifyPropertyChanged("OnsetDateDisplay"); }
        }

        public string OnsetDateDisplay
        {
            get { return OnsetDate == null ? "" : OnsetDate.Display; }
            // Text is parsed through IPDate.ToIPDate and assigned via OnsetDate, so both
            // notifications fire, followed by a second OnsetDateDisplay notification.
            set { OnsetDate = IPDate.ToIPDate(value); NotifyPropertyChanged("OnsetDateDisplay"); }
        }

        public ICommand OpenWindowCommand => GetCommand("OpenWindowCommand", _ =>
        {
            var win = new System.Windows.Window();
            win.ShowDialog();
        }, _ => true
        );

        public List<NORVOTRO.Model.QualifierRecord> PEpisodicities => _pEpisodicities;

        public ICommand PickListCommand => GetCommand("PickListCommand", _ =>
        {
            try
            {
                var r = GetPickList();

                // Only a successfully processed pick in add mode turns the view into edit mode and
                // closes it through CloseCallback(null).
                if (r && InAddMode)
                {
                    InEditMode = true;
                    ChangeToEdit = true;
                    CloseCallback(null);

                }

                DoEvents();
            }
            catch (Exception e)
            {
                // Any exception from the pick-list flow is shown as a message instead of
                // propagating to the command source.
                ShowMessage(e.Message, "PickListCommand Error");
            }
        }, _ => true
        );

        /// <summary>
        /// Returns true only when a selection produced a ProblemRecord and ProcessChosenProblem
        /// accepted it. Cancelling, having no established visit, or selecting nothing all return
        /// false.
        /// </summary>
        private bool GetPickList()
        {
            var pickListVm = PickListViewModel.Get();
            pickListVm.Init("PickList Selection", true, MVM.ProblemRecords);
            ProblemRecord prob = null;
            var result = false;
            var dlg = new PickListView { Context = pickListVm };
            // Runs when the pick list closes. It always closes the dialog first, so ShowDialog
            // below returns. A null list means cancel, and only the first selected item is used.
            pickListVm.CloseCallback = pickLists =>
            {
                dlg.Close();
                if (pickLists == null)
                    return;

                if (!EstablishedVisit())
                    return;

                var item = pickLists.FirstOrDefault();
                if (item != null)
                {
                    prob = new ProblemRecord
                    {
                        SNOMEDDescID = item.SNOMEDDescID,
                        SNOMEDConceptID = item.SNOMEDConceptID,
                        SNOMEDDesc = item.SNOMEDDesc,
                        ICD = item.MappedICD ?? string.Empty,
                        Status = ProblemStatus.FromCode(item.Status),
                        RequireLaterality = item.RequireLaterality
                    };
                    // Laterality is recorded twice, as the concept ID from LateralityRecord and
                    // through SetLaterality with the raw value.
                    var laterality = new LateralityRecord(item.Laterality);
                    prob.Laterality = laterality.SNOMEDConceptID;
                    prob.SetLaterality(item.Laterality);
                    if (prob.ICD != null)
                        IsAsthmaRelated = ProblemRepos.IsAsthmaCode(prob.ICD, prob.SNOMEDDescID);
                }
            };
            // ShowDialog blocks until the callback closes the window, so prob, assigned inside the
            // closure, is populated when execution continues below.
            dlg.ShowDialog();

            if (prob != null)
            {
                string errorMessage;
                // The duplicate/laterality check result and its error message are handed on
                // together, so ProcessChosenProblem decides what to show and whether to accept.
                var latDup = ChosenProblem(prob, out errorMessage, false);
                result = ProcessChosenProblem(prob, latDup, errorMessage);
            }
            return result;
        }

        public bool PickListSaveAsProblem { get => _pickListSaveAsProblem; set { _pickListSaveAsProblem = value; } }

        public string PIP { get => Problem.PIP; set => Problem.PIP = value; }

        public string POVProviderText
        {
            get { return _povProviderText; }
            set
            {
                // A null assignment leaves the previous text unchanged but still raises the
                // notification; non-null values are stored trimmed.
                if (value != null)
                    _povProviderText = value.Trim();

                NotifyPropertyChanged("POVProviderText");
            }
        }

        public long POVUpdatedSequence { get; set; }


        public int? Priority
        {
            // 999 stands for "no priority". Setting null stores 999 and reading returns null, and
            // a stored 999 from any source also reads back as null.
            get { return Problem.Priority == 999 ? null : Problem.Priority; }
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
            set { _problem = value; NotifyPropertyChanged("Problem"); }
        }

        public string ProblemID
        {
            get { return Problem.ProblemID; }
            set
            {
                // Skipping unchanged values avoids a redundant ProblemID notification.
                if (value == Problem.ProblemID)
                    return;

                Problem.ProblemID = value;
                NotifyPropertyChanged("ProblemID");
            }
        }

        public IList<ProblemStatus> ProblemStatusList
        {
            get
            {
                // A fresh list is returned on each read.
                return ProblemStatus.ToList();
            }
        }

        public List<ProviderAllActiveUnitInfo> ProviderAllActiveInfos
        {
            get
            {
                // The cache counts as empty when it has no entries, so a problem with no providers
                // is recomputed on every read.
                if (_providerAllActiveInfos == null || _providerAllActiveInfos.Any() == false)
                {
                    _providerAllActiveInfos = new List<ProviderAllActiveUnitInfo>();
                    // Providers are keyed by name. Each list contributes (name, IEN) pairs in the
                    // order care plans, goal notes, visit instructions, services; service IENs are
                    // cast to long to fit StringId.
                    var cpListStr = CarePlans.Select(p => new StringId(p.Author, p.IEN)).ToList();
                    var gnListStr = GoalNotes.Select(g => new StringId(g.Author, g.IEN)).ToList();
                    var viListStr = VisitInstructions.Select(v => new StringId(v.ProviderName, v.IEN)).ToList();
                    var sListStr = Services.Select(s => new StringId(s.ProviderName, (long)s.ProviderIEN)).ToList();
                    var arrayStr = new List<List<StringId>> { cpListStr, gnListStr, viListStr, sListStr };
                    // Grouping by name and keeping the first pair means the earliest list wins the
                    // ID. If a provider has IEN 5 on a care plan and IEN 9 on a service, InfoID
                    // becomes 5.
                    var providers = arrayStr.SelectMany(s => s)
                                          .GroupBy(s => s.Str)
                                          .Select(grp => grp.FirstOrDefault());

                    foreach (var provider in providers)
                    {
                        var info = new ProviderAllActiveUnitInfo();
                        info.InfoID = provider.SIEN;
                        info.Owner = provider.Str;
                        var vil = VisitInstructions.Where(v => v.ProviderName == provider.Str).ToList();
                        // Comparing y to x sorts newest first. Visit instructions are not filtered
                        // by status, whereas the goal notes, care plans and services below keep
                        // only RecStatus/Status "A".
                        vil.Sort(delegate (VisitInstruction x, VisitInstruction y) { return DateTime.Compare(y.EnteredDate, x.EnteredDate); });
                        info.InUnitVisitInstructions = new ObservableCollection<VisitInstruction>(vil);

                        var gnl = GoalNotes.Where(p => p.Author == provider.Str && p.RecStatus == "A").ToList();
                        gnl.Sort(delegate (PlanningInstruction x, PlanningInstruction y) { return DateTime.Compare(y.EnteredDate, x.EnteredDate); });
                        info.InUnitGoalNotes = new ObservableCollection<PlanningInstruction>(gnl);

                        var cpl = CarePlans.Where(cp => cp.Author == provider.Str && cp.RecStatus == "A").ToList();
                        cpl.Sort(delegate (PlanningInstruction x, PlanningInstruction y) { return DateTime.Compare(y.EnteredDate, x.EnteredDate); });
                        info.InUnitCarePlans = new ObservableCollection<PlanningInstruction>(cpl);

                        var sl = Services.Where(s => s.ProviderName == provider.Str && s.Status == "A").ToList();
                        // Services are ordered by ConsultDate rather than EnteredDate.
                        sl.Sort(delegate (Service x, Service y) { return DateTime.Compare(y.ConsultDate, x.ConsultDate); });
                        info.InUnitServices = new ObservableCollection<Service>(sl);

                        _providerAllActiveInfos.Add(info);
                    }
                }
                return _providerAllActiveInfos;
            }
        }
        public bool ProviderCanDelete { get; set; }
        public ProblemUnitInfo ProviderInfo
        {
            // The first build is cached and reused for the lifetime of this view model, so later
            // changes to LoginProviderInfo are not reflected.
            get
            {
                if (_providerInfo != null)
                    return _providerInfo;

                var info = new ProblemUnitInfo();
                _providerInfo = info;
                info.InUnitGoalNotes.Clear();
                // Each source is copied before sorting so LoginProviderInfo's collections keep
                // their own order.
                var GoalNotesCopy = new List<PlanningInstruction>(LoginProviderInfo.InUnitGoalNotes);
                GoalNotesCopy.Sort(delegate (PlanningInstruction x, PlanningInstruction y) { return DateTime.Compare(y.EnteredDate, x.EnteredDate); });
                // Takes the newest goal note that is active; inactive newer notes are passed over.
                var newseq1 = GoalNotesCopy.FirstOrDefault(g => g.IsActive);
                if (newseq1 != null)
                    info.InUnitGoalNotes.Add(newseq1);

                info.InUnitCarePlans.Clear();
                var CarePlansCopy = new List<PlanningInstruction>(LoginProviderInfo.InUnitCarePlans);
                CarePlansCopy.Sort(delegate (PlanningInstruction x, PlanningInstruction y) { return DateTime.Compare(y.EnteredDate, x.EnteredDate); });
                var newseq2 = CarePlansCopy.FirstOrDefault(c => c.IsActive);
                if (newseq2 != null)
                    info.InUnitCarePlans.Add(newseq2);

                info.InUnitVisitInstructions.Clear();
                var VisitInstructionsCopy = new List<VisitInstruction>(LoginProviderInfo.InUnitVisitInstructions);
                VisitInstructionsCopy.Sort(delegate (VisitInstruction x, VisitInstruction y) { return DateTime.Compare(y.EnteredDate, x.EnteredDate); });
                // The newest visit instruction is taken regardless of any active state. Insert at
                // 0 into the just-cleared collection places it as the only entry.
                var newseq3 = VisitInstructionsCopy.FirstOrDefault();
                if (newseq3 != null)
                    info.InUnitVisitInstructions.Insert(0, newseq3);

                return _providerInfo;
            }
        }

        #endregion
    }
}
