/*
 * Adds nothing to CodeType; its constructor just calls the base.
 */
namespace sydeLor.Model
{
    public class Severity : CodeType
    {
        public Severity() : base()
        {
        }
    }
}
