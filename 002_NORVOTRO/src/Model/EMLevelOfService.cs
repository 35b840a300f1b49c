/*
 * One evaluation and management level of service of an office visit, as BGOVEM GETDATA lists it:
 * its CPT code, whether it can be chosen, its level, and the patient type (new or established) it
 * is billed for. IsSelected marks the level chosen for the visit.
 */
namespace NORVOTRO.Model
{
    public class EMLevelOfService
    {
        public EMLevelOfService(string code, string selectability, string level, string type, string ien)
        {
            CPTCode = code;
            HistoryAndExam = selectability;
            Complexity = level;
            // The type names the patient the level is for: a text holding NEW is a new patient,
            // any other an established one.
            PatientType = (type ?? "").ToUpperInvariant().Contains("NEW") ? EMPatientType.NewPatient : EMPatientType.EstablishedPatient;
            IEN = ien;
            ApproxTime = "";
        }

        public string IEN { get; }
        public string CPTCode { get; }
        public string HistoryAndExam { get; }
        public string Complexity { get; }
        public string ApproxTime { get; }
        public EMPatientType PatientType { get; }
        public bool IsSelected { get; set; }
    }
}
