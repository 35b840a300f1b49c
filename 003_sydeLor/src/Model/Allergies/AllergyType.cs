/*
 * Allergy type code; adds nothing to the CodeType it extends.
 */
namespace sydeLor.Model.Allergies
{
    public class AllergyType:CodeType
    {
    }
}
