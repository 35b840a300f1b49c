/*
 * Information source value; a StringId with nothing added.
 */
using NORVOTRO.Model;
namespace sydeLor.Model.Allergies
{
    public class InformationSource : StringId
    {
    }
}
