/*
 * The encounter in the host's context as the older view models read it: visit IEN, provider and
 * location, read anew on each use.
 */
using CDACommon.VueCentric;

namespace NORVOTRO.Model
{
    public class NewEncounter
    {
        public long IEN => Context.Encounter.Handle;
        public int ProviderIEN => Context.Encounter.Provider;
        public string ProviderName => Context.Encounter.ProviderName;
        public string LocationName => Context.Encounter.LocationName;
    }
}
