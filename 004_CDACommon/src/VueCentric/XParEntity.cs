/*
 * Levels for parameter reads and writes; All is the read default.
 */
namespace CDACommon.VueCentric
{
    public enum XParEntity
    {
        User,
        Role,
        Service,
        Location,
        Division,
        System,
        Package,
        All
    }
}
