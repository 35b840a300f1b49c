/*
 * A plain holder of five string fields set by callers; it has no behavior of its own.
 */
namespace sydeLor.Model.Medications
{
    public class MedDialogInfo
    {
        public string DGroup { get; set; }
        public string FormId { get; set; }
        public string Ien { get; set; }
        public string Text { get; set; }
        public string Type { get; set; }
    }
}
