/*
 * Allergy event type adding a SNOMED code to CodeType's inherited fields.
 */
namespace sydeLor.Model
{
    public class AllergyEventType : CodeType
    {
        public string SNOMED { get; set; }
    }
}
