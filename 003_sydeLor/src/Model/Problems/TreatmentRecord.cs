/*
 * A plain record of one treatment entry tied to a patient, problem, provider and visit. It carries
 * SNOMED and ICD codes and three bool flags (Delete, IsSaved, IsSelected) that callers set.
 * Nothing is computed or validated, so every field holds whatever the caller assigns. A new
 * instance has empty strings as null and both dates at DateTime.MinValue.
 */
using System;

namespace sydeLor.Model.Problems
{
    public class TreatmentRecord
    {
        public DateTime EnteredDate { get; set; }
        public string Facility { get; set; }
        public string Group { get; set; }
        public string ICD { get; set; }
        public string IEN { get; set; }
        public bool IsLocked { get; set; }
        public string Location { get; set; }
        public string PatientIEN { get; set; }
        public string ProblemIEN { get; set; }
        public string ProviderIEN { get; set; }
        public string ProviderName { get; set; }

        public string SNOMEDConceptID { get; set; }
        public string SNOMEDDesc { get; set; }
        public string SNOMEDDescID { get; set; }

        public string Status { get; set; }
        public string VisitCategory { get; set; }
        public DateTime VisitDate { get; set; }
        public string VisitIEN { get; set; }

        public bool Delete { get; set; }
        public bool IsSaved { get; set; }
        public bool IsSelected { get; set; }

        public TreatmentRecord()
        {
        }
    }
}
