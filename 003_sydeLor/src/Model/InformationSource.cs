/*
 * Adds no members to StringId; its constructor only calls the base.
 */
namespace sydeLor.Model
{
    public class InformationSource : StringId
    {
        public InformationSource() : base()
        {
        }
    }
}
