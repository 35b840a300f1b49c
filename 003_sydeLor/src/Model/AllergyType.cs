/*
 * Adds no members to CodeType; its constructor only calls the base.
 */
namespace sydeLor.Model
{
    public class AllergyType : CodeType
    {
        public AllergyType() : base()
        {
        }

    }
}
