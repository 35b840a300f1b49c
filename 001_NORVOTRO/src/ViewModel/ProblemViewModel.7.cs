/*
 * Derives the "latest" goals, services and visit instructions of the wrapped Problem, orders
 * problem view models by priority, and keeps qualifier lists in step with dialog choices and
 * clinical courses. Each Latest method takes the matching collection on Problem and keeps only the
 * items that share its newest date, so the view shows one most-recent group. Dialog qualifiers of
 * the first entry's type are turned into add or delete records in Qualifiers, and
 * SynchronizeQualifiersWithProblemViewModel copies Delete flags across from ClinicalCourses.
 */
#region Using Directives

using NORVOTRO.Base;
using NORVOTRO.Interface.ViewModel;
using NORVOTRO.Model;
using NORVOTRO.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Windows.Data;
using NORVOTRO.UI;
using NORVOTRO.View;
using System.Windows.Input;
using System.Windows;

#endregion
namespace NORVOTRO.ViewModel {
    public partial class ProblemViewModel : BaseViewModel, ICloseCommandProvider, ISaveCommandProvider, IComparable<ProblemViewModel> {
        /// <summary>
        /// Static, so this list and the collection below are shared by every ProblemViewModel
        /// instance.
        /// </summary>
        private static readonly List<QualifierRecord> _pEpisodicities = new List<QualifierRecord>();
        private static ObservableCollection<QualifierRecord> _episodicities = new ObservableCollection<QualifierRecord>();

        #region Methods

        private List<PlanningInstruction> LatestGoals() {
            var v = new List<PlanningInstruction>();
            // Keeps one note per IEN: the first one met in GoalNotes for that IEN.
            v.AddRange(this.Problem.GoalNotes.GroupBy(g => g.IEN).Select(grp => grp.FirstOrDefault()));

            // Sorts newest first, so the first element is the most recent goal.
            v.Sort((x, y) => DateTime.Compare(y.EnteredDate, x.EnteredDate));
            var retval = new List<PlanningInstruction>();

            PlanningInstruction gLatest = v.FirstOrDefault();
            if (gLatest != null) {
                // Matches on calendar day only, ignoring time: with notes at 10:00 and 08:00 on
                // one day and another on the day before, both of the first two are kept.
                retval.AddRange(from pi in v where pi.EnteredDate.Year == gLatest.EnteredDate.Year
                                where pi.EnteredDate.Month == gLatest.EnteredDate.Month
                                where pi.EnteredDate.Day == gLatest.EnteredDate.Day select pi);
               
            }
            // An empty GoalNotes gives an empty list, because gLatest is then null.
            return retval;
        }
        /// <summary>
        /// Returns only the services sharing the most recent consult date, in source order.
        /// </summary>
        private List<Service> LatestServices() {
            // Groups by exact ConsultDate, so services with the same day but different times fall
            // into separate groups; Take(1) keeps only the newest group.
            var v = from grp in
                        (from g in Problem.Services
                         group g by g.ConsultDate into g
                         orderby g.Key descending
                         select g).Take(1)
                    from s in grp
                    select s;

            var r = new List<Service>();
            r.AddRange(v);
            return r;
        }
        private List<VisitInstruction> LatestVisitInstructions() {
            // Same pattern as LatestServices, keyed on VisitDate; an empty VisitInstructions
            // yields an empty list.
            var v = from grp in
                        (from g in Problem.VisitInstructions
                         group g by g.VisitDate into g
                         orderby g.Key descending
                         select g).Take(1)
                    from vi in grp
                    select vi;

            var r = new List<VisitInstruction>();
            r.AddRange(v);

            return r;
        }
        /// <summary>
        /// Higher priority sorts first. A null priority sorts after any set priority: two nulls
        /// compare equal.
        /// </summary>
        public int CompareTo(ProblemViewModel that) {
            // Example: priorities 3 and 1 give -1, so 3 comes first; 1 against 3 falls through to
            // return 1.
            if (Priority != null && (that.Priority == null || Priority > that.Priority)) {
                return -1;
            }
            if (Priority == that.Priority) {
                return 0;
            }
            else {
                return 1;
            }
        }

        private bool NotAlreadyInQualifiers(QualifierRecord qualifier) {
            return FindQualifier(qualifier, Qualifiers) == null;
        }

        private void ProcessCheckedQualifiers(List<QualifierRecord> dialogQualifiers) {
            foreach (var pedialogQualifier in dialogQualifiers) {

                // Only qualifiers of the same Type as the first entry are processed. An empty list
                // never reaches the index, because the loop body does not run.
                if (pedialogQualifier.Type == dialogQualifiers[0].Type) {
                    // A newly ticked qualifier with no IEN yet is added as an insert (Delete "0").
                    if (pedialogQualifier.IsSelected && pedialogQualifier.IEN == 0) {
                        if (NotAlreadyInQualifiers(pedialogQualifier)) {
                            pedialogQualifier.Delete = "0";
                            AddQualifier(pedialogQualifier);
                        }
                    }
                    else if (!pedialogQualifier.IsSelected && pedialogQualifier.IEN != 0) {
                        if (NotAlreadyInQualifiers(pedialogQualifier)) {
                            pedialogQualifier.Delete = "1";
                            AddQualifier(pedialogQualifier);
                        }
                    }
                }
            }
        }
        
        private void ShowDataGridDetail(object c) {
            IsExpanded = !IsExpanded;
        }

        // This is what makes the view show filtered comments
        private void ShowFilteredComments() {
            // Filters the default view shared by bindings to CommentRecords; nothing happens when
            // no view exists.
            var c = CollectionViewSource.GetDefaultView(CommentRecords);
            if (c != null) {
                c.Filter = FilterComments;
            }
        }

        private void SynchronizeQualifiersWithProblemViewModel() {

            foreach (var q in Qualifiers) {
                var qr1 = q;
                // The first clinical course with the same SNOMED concept ID supplies the Delete
                // flag; qualifiers with no match keep their own.
                var cc = ClinicalCourses.FirstOrDefault(c => c.SNOMEDConceptID == qr1.SNOMEDConceptID);
                if (cc != null) {
                    q.Delete = cc.Delete;
                }
            }
        }
        
        private void UpdateUnitInfoSeries() {
            // Raises a change for UnitInfoSeries so bound views read the property again.
            NotifyPropertyChanged("UnitInfoSeries");
        }

        #endregion
    }
}
