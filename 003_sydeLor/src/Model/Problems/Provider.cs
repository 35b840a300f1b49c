/*
 * Holds a provider's handle, IEN and name as plain, unvalidated public fields.
 */
namespace sydeLor.Model.Problems
{
    public class Provider
    {
        public int Handle;
        public string IEN;
        public string Name;
    }
}
