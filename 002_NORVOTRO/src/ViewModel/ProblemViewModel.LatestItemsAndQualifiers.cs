/*
 * Gathers, for one problem, its most recent care plans, goals, visit instructions and services,
 * plus activity narratives, by grouping and date-sorting the problem's collections, and turns
 * selected treatments into word-processing rows. Qualifier choices from a dialog become add or
 * delete entries on Qualifiers, and Delete flags are copied back from ClinicalCourses by IEN.
 * Comments are filtered through the WPF default collection view, row detail toggles through
 * IsExpanded, and CompareTo puts higher Priority first.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;
using NORVOTRO.Base;
using NORVOTRO.Interface.ViewModel;
using NORVOTRO.Model;
using NORVOTRO.View;
using CDACommon.VueCentric;
using CDACommon.Service.Message;

namespace NORVOTRO.ViewModel
{
    public partial class ProblemViewModel : BaseViewModel, ICloseCommandProvider, ISaveCommandProvider, IComparable<ProblemViewModel>
    {
        /// <summary>
        /// Static, so a single list is shared by every ProblemViewModel instance.
        /// </summary>
        private static readonly List<QualifierRecord> _pEpisodicities = new List<QualifierRecord>();
        /// <summary>
        /// Also static, so one collection is shared by all instances.
        /// </summary>
        private static ObservableCollection<QualifierRecord> _episodicities =
            new ObservableCollection<QualifierRecord>();

        /// <summary>
        /// Adds one row per distinct treatment narrative, in order of first appearance; repeated
        /// narratives among SelectedTreatments produce a single row.
        /// </summary>
        private WordProcessingField GetTreatmentDetail()
        {
            WordProcessingField treatmentDetail = new WordProcessingField();
            List<string> treatments = SelectedTreatments.Select(t => t.Narrative).Distinct().ToList();
            foreach (string treatment in treatments)
                treatmentDetail.AddRow(treatment);
            return treatmentDetail;
        }

        private List<string> LatestCarePlanningActivities()
        {
            List<string> activityNarratives = new List<string>();
            // When the visit has no IEN yet, it takes the current encounter's handle; if that is
            // also 0, an empty list is returned.
            if (Visit.IEN == 0) Visit.IEN = Context.Encounter.Handle;
            if (Visit.IEN == 0) return activityNarratives;

            try
            {
                //get Plans from this visit
                List<string> planNarratives = Problem.Treatments.Select(t => t.Narrative).ToList();
                //get Educations from this visit
                List<string> educationNarratives = Problem.Educations.Select(e => "Had " + e.NormalizedTopic + " education").ToList();
                //get Visit Instructions from this visit
                List<string> visitInstructionNarratives = VisitInstructions.Select(vi => vi.Texts.Value).ToList();
                //these narratives will be returned
                activityNarratives = visitInstructionNarratives.Union(educationNarratives).Union(planNarratives).Union(visitInstructionNarratives).ToList();
            }
            catch (Exception ex)
            {
                // A failure is reported to the user and whatever was built before the error
                // (possibly an empty list) is still returned.
                MessageService.ErrorMessage(ex, "LatestCarePlanningActivities Error");
            }
            return activityNarratives;
        }

        private List<PlanningInstruction> LatestCarePlans()
        {
            // Keeps only the first care plan for each IEN so duplicates with the same IEN count
            // once.
            var latestCarePlan = Problem.CarePlans.GroupBy(c => c.IEN).Select(g=>g.First()); //group by IEN
            List<PlanningInstruction> latestGNs = new List<PlanningInstruction>();
            latestGNs.AddRange(latestCarePlan);
            latestGNs.Sort((left, right) => right.EnteredDate.CompareTo(left.EnteredDate)); //ordered desc
            List<PlanningInstruction> cps = new List<PlanningInstruction>();
            var cLatest = latestGNs.FirstOrDefault();
            if (cLatest!=null)
            {
                // Keeps every plan entered in the same minute as the newest one, because the
                // format drops seconds: newest 10:15:40 keeps one at 10:15:05 but not one at
                // 10:14:59.
                cps.AddRange(latestGNs.Where(g => cLatest.EnteredDate.ToString("ddMMyyyyHHmm") == g.EnteredDate.ToString("ddMMyyyyHHmm")));
            }

            // Empty when the problem has no care plans.
            return cps;
            
        }

        private List<PlanningInstruction> LatestGoals()
        {
            //Order GoalNotes descending by EnteredDate and keep only the most recent ones
            List<PlanningInstruction> latestGNs = new List<PlanningInstruction>();
            // One goal note per IEN, the first met, before sorting newest first.
            latestGNs.AddRange(Problem.GoalNotes.GroupBy(g => g.IEN).Select(g=>g.First()));
            latestGNs.Sort((left, right) => right.EnteredDate.CompareTo(left.EnteredDate)); //ordered desc

            List<PlanningInstruction> gns = new List<PlanningInstruction>();
            var gLatest = latestGNs.FirstOrDefault();
            if (gLatest!=null)
            {
                // Same minute-level match as for care plans, so goals saved together in one minute
                // are all returned.
                gns.AddRange(latestGNs.Where(g => gLatest.EnteredDate.ToString("ddMMyyyyHHmm") == g.EnteredDate.ToString("ddMMyyyyHHmm")));
            }

            return gns;
            
        }

        private List<Service> LatestServices()
        {
            // Groups by service date and keeps only the group with the newest date, so all
            // services from that one date are returned.
            IEnumerable<Service> serviceGroup =
                    Problem.Services.GroupBy(s => s.DateOfService).
                        OrderByDescending(t => t.Key).Take(1).
                        SelectMany(g => g);
            List<Service> plans = new List<Service>();
            plans.AddRange(serviceGroup);
            return plans;
        }

        private List<VisitInstruction> LatestVisitInstructions()
        {
            // Take(1) keeps only the group with the latest VisitDate, so all instructions from
            // that one date are returned.
            IEnumerable<VisitInstruction> visitInstructionGroup =
                Problem.VisitInstructions.GroupBy(g => g.VisitDate)
                    .OrderByDescending(x => x.Key).Take(1)
                    .SelectMany(g => g);
            List<VisitInstruction> instructions = new List<VisitInstruction>();
            instructions.AddRange(visitInstructionGroup);
            return instructions;
        }

        private bool NotAlreadyInQualifiers(QualifierRecord qualifier)
        {
            // Matching is done by FindQualifier against the problem's current Qualifiers.
            return FindQualifier(qualifier, Qualifiers) == null;
        }

        private void ProcessCheckedQualifiers(List<QualifierRecord> dialogQualifiers)
        {
            //qualifiers in dialogQualifiers are the qualifiers as they are after OK was pressed
            //Selected indicates that the qualifier has been selected, so it has to be added to the problem
            //if not selected and has an IEN it must have been deleted
            foreach (QualifierRecord q in dialogQualifiers)
            {
                // Only entries of the same type as the first entry are processed; an empty list
                // skips the loop, so index 0 is never read.
                if (q.Type == dialogQualifiers[0].Type)    //to account for the duration.
                {
                    if (q.IsSelected && q.IEN == 0) //the field is selected - add it to the Problem
                    {
                        if (NotAlreadyInQualifiers(q))
                        {
                            // A newly checked qualifier (IEN 0) is queued as an addition.
                            q.Delete = "0";
                            AddQualifier(q);
                        }
                    }
                    else if (!q.IsSelected && q.IEN != 0)  //the field is not seelcted, but IEN indicates it was
                    {
                        if (NotAlreadyInQualifiers(q))
                        {
                            // A qualifier that was saved (IEN set) but is now unchecked is queued
                            // with Delete "1".
                            q.Delete = "1";
                            AddQualifier(q);
                        }
                    }
                }
            }
        }

        private void ShowDataGridDetail(object c)
        {
            // The command parameter is not used; each call flips the detail row.
            IsExpanded = !IsExpanded;
        }

        private void ShowFilteredComments()
        {
            ICollectionView view = CollectionViewSource.GetDefaultView(CommentRecords);
            if (view != null)
            {
                // Setting Filter makes the view re-evaluate FilterComments for every comment
                // record.
                view.Filter = FilterComments;
            }
        }

        private void SynchronizeQualifiersWithProblemViewModel()
        {
            //this synchronizes the versions of Qualifiers in this viewModel with ProblemViewModel's qualifiers - the "nonlocal" versions
            foreach (QualifierRecord qr in Qualifiers)
            {
                // The first ClinicalCourses entry with the same IEN supplies the Delete flag;
                // qualifiers with no match keep theirs.
                QualifierRecord q = ClinicalCourses.FirstOrDefault(qr1 => qr1.IEN == qr.IEN);
                if (q != null)
                    qr.Delete = q.Delete;
            }
        }

        private void UpdateUnitInfoSeries()
        {
            // The cached value is cleared before the change notice so bindings re-reading
            // UnitInfoSeries do not get the old _allInfo.
            _allInfo = null;
            NotifyPropertyChanged("UnitInfoSeries");
        }

        //This function does not sort a list, but rather compares two problems IN PLACE for the sake of determining order.
        //finds where that should occur.
        public int CompareTo(ProblemViewModel that)
        {
            // Higher Priority sorts first: Priority 3 against 1 returns -1, placing 3 ahead; equal
            // priorities return 0. A null priority sorts after any set priority.
            if (Priority != null && (that.Priority == null || Priority > that.Priority))
                return -1;
            if (Priority == that.Priority)
                return 0;
            return 1;
        }

    }
}
