/*
 * Flat record for one treatment entry tied to a problem, holding its SNOMED coding, visit,
 * provider, patient and location fields alongside UI state flags. GroupItem derives from it, so a
 * group row carries the same fields as the records listed under it.
 */
using System;
using System.Collections.Generic;
using MSC.VC.Common;

namespace NORVOTRO.Model
{
    public class TreatmentRecord
    {
        public long IEN { get; set; }

        public string SNOMEDConceptID { get; set; }

        public string SNOMEDDescID { get; set; }

        public string SNOMEDDesc { get; set; }

        public long ProblemIEN { get; set; }

        public DateTime VisitDate { get; set; }

        public string Facility { get; set; }

        public long ProviderIEN { get; set; }

        public string ProviderName { get; set; }

        public int PatientIEN { get; set; }

        public string Location { get; set; }

        public DateTime EnteredDate { get; set; }

        public long VisitIEN { get; set; }

        public string VisitCategory { get; set; }

        public bool IsLocked { get; set; }

        public string ICD { get; set; }

        public string Status { get; set; }

        public string Group { get; set; }

        public bool IsSelected { get; set; }

        public bool IsSaved { get; set; }
        public bool Delete { get; set; }

        /// <summary>The treatment as the problem's summaries show it: its SNOMED description.</summary>
        public string Description => SNOMEDDesc;

        public string Narrative => SNOMEDDesc;
    }

    public class GroupItem : TreatmentRecord
    {
        public List<TreatmentRecord> Items { get; set; }
        public GroupItem()
        {
            // Items starts empty rather than null, so callers can add children right after
            // construction.
            Items = new List<TreatmentRecord>();
        }
    }
}
