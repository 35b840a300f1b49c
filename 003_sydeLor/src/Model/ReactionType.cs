/*
 * Adds nothing of its own; every member comes from CodeType.
 */
namespace sydeLor.Model
{
    public class ReactionType : CodeType
    {
    }
}
