/*
 * Declares an allergy information source as a StringId with no added members.
 */
namespace sydeLor.Model.Allergies
{
    public class InformationSource : StringId
    {
    }
}
