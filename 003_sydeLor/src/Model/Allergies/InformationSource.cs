/*
 * Information source value; a StringId with nothing added.
 */
namespace sydeLor.Model.Allergies
{
    public class InformationSource : StringId
    {
    }
}
