/*
 * View model for choosing treatments for a problem. Treatments loads the full treatment list from
 * ProblemRepos on first use and swaps in the problem's already selected records. TreatmentItems
 * regroups that list into one GroupItem per group for display. SelectedTreatments reads and writes
 * the problem's own list. Saving returns the whole merged Treatments list through CloseCallback,
 * and closing returns null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Controls;
using NORVOTRO.Interface.ViewModel;
using NORVOTRO.Templates;
using System.Runtime.InteropServices;
using System.Windows.Input;
using NORVOTRO.Base;
using NORVOTRO.Util;
using System.Windows.Forms;
using NORVOTRO.Model;
using NORVOTRO.Model.Repository;
using NORVOTRO.View;

namespace NORVOTRO.ViewModel
{
    public class TreatmentSelectViewModel : BaseViewModel, ICloseCommandProvider, ISaveCommandProvider
    {
        public TreatmentRecord Treatment { get; set; }
        public Action<List<TreatmentRecord>> CloseCallback { get; set; }
        public ProblemRecord Problem { get; set; }

        public List<TreatmentRecord> SelectedTreatments
        {
            get { return Problem.Treatments; }
            set
            {
                Problem.Treatments = value;
                NotifyPropertyChanged("SelectedTreatments");
            }
        }

        private List<TreatmentRecord> _treatments = new List<TreatmentRecord>();
        public List<TreatmentRecord> Treatments
        {
            get
            {
                // Get all treatments if list is empty
                if (_treatments.Count == 0)
                {
                    // Loading repeats on any read while the list is empty, so an empty repository
                    // result is queried again on the next read. Problem must be set before the
                    // first read.
                    _treatments = ProblemRepos.GetTreatments();
                    // Loop through problem list of treatments and load them into _treatments
                    foreach (TreatmentRecord selectedTreatment in Problem.Treatments)
                    {
                        // Each selected record replaces the first catalogue entry with the same
                        // SNOMEDConceptID. A selected record with no match is not added to the
                        // list.
                        for (int i = 0; i < _treatments.Count; i++)
                        {
                            // Check to see if select matches _treatment
                            // Put complete _treatment in 'selected' and override select properties with previous information since select may have lost information from storage
                            if (_treatments[i].SNOMEDConceptID == selectedTreatment.SNOMEDConceptID)
                            {
                                // The catalogue's Group, ICD and SNOMEDDescID are copied onto the
                                // selected instance. That instance is also held in
                                // Problem.Treatments, so the problem's records take these values
                                // too; a selected record with an empty Group takes the catalogue's
                                // group.
                                string group = _treatments[i].Group;
                                string ICD = _treatments[i].ICD;
                                string SNOMEDDescID = _treatments[i].SNOMEDDescID;
                                _treatments[i] = selectedTreatment;
                                _treatments[i].Group = group;       // Section
                                _treatments[i].ICD = ICD;
                                _treatments[i].SNOMEDDescID = SNOMEDDescID;
                                break;
                            }
                        }
                    }
                }
                return _treatments;
            }
            set
            {
                _treatments = value;
                NotifyPropertyChanged("Treatments");
            }
        }


        public List<TreatmentRecord> TreatmentItems
        {
            // Regroups on every read, while the setter stores a flat list into Treatments rather
            // than groups.
            get { return GetItems(Treatments); }
            set
            {
                Treatments = value;
                NotifyPropertyChanged("TreatmentItems");
            }
        }

        TreatmentRecord FindTreatment(TreatmentRecord item, List<TreatmentRecord> items)
        {
            TreatmentRecord treatment = items.Find(delegate(TreatmentRecord rec)
            {
                return rec.SNOMEDConceptID == item.SNOMEDConceptID;
            });
            return treatment;
        }

        /// <summary>
        /// Yields one GroupItem per distinct Group, in order of first appearance, each holding all
        /// records of that group. For example, groups A, "", A, B give A with two items, then
        /// OTHER, then B.
        /// </summary>
        public List<TreatmentRecord> GetItems(List<TreatmentRecord> treatmentsList)
        {
            List<TreatmentRecord> requiredData = new List<TreatmentRecord>();

            foreach (TreatmentRecord rec in GetGroups(treatmentsList))
            {
                NORVOTRO.Model.GroupItem recc = new NORVOTRO.Model.GroupItem()
                {
                    Group = rec.Group,
                    Items = GetItemsOfGroup(treatmentsList, rec.Group)
                };

                requiredData.Add(recc);
            }

            return requiredData;
        }

        List<TreatmentRecord> GetItemsOfGroup(List<TreatmentRecord> treatmentsList, string group)
        {
            // GetItems only calls this after finding groups, so the list it passes in is never
            // empty.
            if (treatmentsList == null || treatmentsList.Count == 0)
                return null;

            List<TreatmentRecord> groupItem = treatmentsList.FindAll(delegate(TreatmentRecord tr)
            {
                return tr.Group == group;
            }) ;
            return groupItem;
        }

        /// <summary>
        /// Returns the first record of each group. An empty Group is rewritten to OTHER on the
        /// source record itself, so the change stays in Treatments; null groups are left as they
        /// are.
        /// </summary>
        List<TreatmentRecord> GetGroups(List<TreatmentRecord> treatmentsList)
        {
            List<TreatmentRecord> recs = new List<TreatmentRecord>();
            foreach (TreatmentRecord rec in treatmentsList)
            {
                if (rec.Group == "")
                    rec.Group = "OTHER";
                // Find the parent group.

                TreatmentRecord myRec = recs.Find(delegate(TreatmentRecord tr)
                {
                    return tr.Group == rec.Group;
                });
                if (myRec == null)
                    recs.Add(rec);
            }
            return recs;
        }

        public bool IsClosing { get; private set; }

        public ICommand CloseCommand{ get {return GetCommand("CloseCommand", _ =>{
            IsClosing = true;
            if (CloseCallback != null)
                CloseCallback(null);
        }, _ => true); } }
        public ICommand SaveCommand { get { return GetCommand("SaveCommand", _ =>
        {
            // Saves the full merged list, both selected and unselected records, rather than
            // SelectedTreatments.
            if (CloseCallback != null)
                CloseCallback(Treatments);
        }, _ => true); } }
    }
}
