/*
 * The care-planning activities of a problem: its treatments and educations as display text.
 */
namespace NORVOTRO.Model
{
    public class ActivityRecord
    {
        public WordProcessingField TreatmentDetail { get; set; }
        public WordProcessingField EducationDetail { get; set; }
    }
}
