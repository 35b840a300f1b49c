/*
 * Declares an allergy reaction's nature as a CodeType with no added members.
 */
namespace sydeLor.Model.Allergies
{
    public class NatureOfReaction : CodeType
    {
    }
}
