/*
 * Nature-of-reaction code; a CodeType with nothing added.
 */
namespace sydeLor.Model.Allergies
{
    public class NatureOfReaction:CodeType
    {
    }
}
