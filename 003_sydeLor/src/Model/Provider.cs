/*
 * Plain holder of a provider's handle, IEN and name as public fields.
 */
namespace sydeLor.Model
{
    public class Provider
    {
        public int Handle;
        public string IEN;
        public string Name;
    }
}
