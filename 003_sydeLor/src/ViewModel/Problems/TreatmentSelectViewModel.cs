/*
 * Backs a dialog for choosing treatments for one problem. On first read, or whenever the cached
 * list is empty, Treatments loads the full treatment catalogue from the repository. It puts the
 * problem's own chosen treatment records in place of catalogue entries with the same SNOMED
 * concept ID, while keeping the catalogue's Group, ICD and description. TreatmentItems regroups
 * that list into one GroupItem per Group for display. Problem must be set before Treatments,
 * TreatmentItems or SelectedTreatments are read, because all of them dereference it.
 */
using sydeLor.Model.Problems;
using MSC.VC.Common.UI;
using System;
using System.Collections.Generic;
using System.Windows.Input;
namespace sydeLor.ViewModel.Problems {
    public class TreatmentSelectViewModel : ViewModelBase, ICloseCommandProvider, ISaveCommandProvider {
        public TreatmentSelectViewModel() {
        }
        public Action<List<TreatmentRecord>> CloseCallback { get; set; }
        public RpmsProblemRecord Problem { get; set; }
        /// <summary>
        /// Reads and writes straight through to the problem's own treatment list.
        /// </summary>
        public List<TreatmentRecord> SelectedTreatments {
            get {
                return Problem.Treatments;
            }
            set {
                Problem.Treatments = value;
                NotifyPropertyChanged("SelectedTreatments");
            }
        }
        public TreatmentRecord Treatment { get; set; }
        /// <summary>
        /// Each read rebuilds the grouping from Treatments, and setting it replaces the cached
        /// treatment list itself.
        /// </summary>
        public List<TreatmentRecord> TreatmentItems {
            get {
                return GetItems(this.Treatments);
            }
            set {
                this.Treatments = value;
                NotifyPropertyChanged("TreatmentItems");
            }
        }
        private List<TreatmentRecord> _treatments = new List<TreatmentRecord>();
        public List<TreatmentRecord> Treatments {
            get {
                // Because the test is on count, an empty repository result is fetched again on
                // every read, and assigning an empty list also causes a reload.
                if (_treatments.Count == 0) {
                    _treatments = Service.ProblemSupport.ProblemRecordsRepository.GetTreatments();
                    // Example: if the catalogue entry at index 4 shares a concept ID with one of
                    // the problem's treatments, index 4 becomes the problem's record. Then that
                    // catalogue entry's Group, ICD and SNOMEDDescID are copied onto it, which
                    // changes the problem's record too. The break stops at the first match, so
                    // only the first of several catalogue entries with the same concept ID is
                    // replaced.
                    for (int k = 0; k < Problem.Treatments.Count; k++) {
                        for (int i = 0; i < _treatments.Count; i++) {
                            if (_treatments[i].SNOMEDConceptID == Problem.Treatments[k].SNOMEDConceptID) {
                                string group = _treatments[i].Group;
                                string icd = _treatments[i].ICD;
                                string description = _treatments[i].SNOMEDDescID;
                                // The problem's own object goes into the list, so later changes to
                                // it here are seen through Problem.Treatments as well.
                                _treatments[i] = Problem.Treatments[k];
                                _treatments[i].Group = group;
                                _treatments[i].ICD = icd;
                                _treatments[i].SNOMEDDescID = description;
                                break;
                            }
                        }
                    }
                }
                return _treatments;
            }
            set {
                _treatments = value;
                NotifyPropertyChanged("Treatments");
            }
        }

        /// <summary>
        /// Groups come out in order of first appearance. Example: A in group X, B with an empty
        /// group and C in group X give group X holding A and C, then OTHER holding B. Each
        /// GroupItem is stored in the TreatmentRecord list with its members in Items.
        /// </summary>
        public List<TreatmentRecord> GetItems(List<TreatmentRecord> treatmentsList) {
            List<TreatmentRecord> recs = new List<TreatmentRecord>();
            List<TreatmentRecord> groups = GetGroups(treatmentsList);
            foreach (var grp in groups) {
                var group = new GroupItem() { Group = grp.Group, Items = GetItemsOfGroup(treatmentsList, grp.Group)};
                recs.Add(group);
            }
            return recs;
        }
        private void CheckTheBoxFromSubset(List<TreatmentRecord> mainList, List<TreatmentRecord> subset) {
            //for the selected records from the main table look for their match in the groupped set
            foreach(var rec in subset) {
                var res = FindTreatment(rec, mainList);
                if (res != null)
                    res = rec;
            }
        }

        /// <summary>
        /// Returns the first record with the same SNOMED concept ID, or null when none matches.
        /// </summary>
        private TreatmentRecord FindTreatment(TreatmentRecord item, List<TreatmentRecord> items) {
            var found = items.Find(rec => rec.SNOMEDConceptID == item.SNOMEDConceptID);
            return found;
        }

        private List<TreatmentRecord> GetGroups(List<TreatmentRecord> treatmentsList) {
            //Get the distinct groups from the treatmentList
            List<TreatmentRecord> groupsList = new List<TreatmentRecord>();
            foreach (var rec in treatmentsList) {
                // This writes back into the record, so an empty group becomes OTHER on the object
                // itself; a null group is left as null and forms a group of its own.
                if (rec.Group == "")
                    rec.Group = "OTHER";
                var grp = groupsList.Find(tr=> tr.Group == rec.Group);
                if (grp == null)
                    groupsList.Add(rec);
            }
            return groupsList;
        }

        private List<TreatmentRecord> GetItemsOfGroup(List<TreatmentRecord> treatmentsList, string group) {
            // Returns null for a null or empty list; GetItems only reaches here for groups found
            // in that same list, so the list is non-empty in that path.
            if (treatmentsList == null || treatmentsList.Count == 0)
                return null;
            var res = treatmentsList.FindAll(tr => tr.Group == group);
            return res;
        }
        #region Implementation Of ICloseCommandProvider
        public ICommand CloseCommand {
            get {
                return 
                    GetCommand(
                        "CloseCommand",
                        _ => {
                            IsClosing = true;
                            CloseCallback?.Invoke(null);
                        },
                        _ => true
                    );
            }
        }
        public bool IsClosing { get; private set; }
        #endregion
        #region Implementation Of ISaveCommandProvider
        public ICommand SaveCommand {
            get {
                return 
                    GetCommand(
                        "SaveCommand",
                        _ => {
                            // Returns the whole catalogue list with the problem's records swapped
                            // in, not just the chosen subset.
                            CloseCallback?.Invoke(this.Treatments);
                        },
                        _ => true
                    );
            }
        }
        #endregion
    }
}
