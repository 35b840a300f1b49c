/*
 * Declares no members; everything it offers is inherited from CodeType.
 */
namespace sydeLor.Model
{
    public class NatureOfReaction : CodeType
    {
    }
}
