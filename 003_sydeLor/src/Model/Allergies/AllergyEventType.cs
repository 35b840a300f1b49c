/*
 * Code type for allergy events that also carries a SNOMED code string.
 */
namespace sydeLor.Model.Allergies
{
    public class AllergyEventType : CodeType
    {
        public string SNOMED { get; set; }
    }
}
