/*
 * The kinds of record a host refresh event names (the last part of PCC.<handle>.PRB and the like)
 * and the operation code in piece 3 of its stub.
 */
namespace NORVOTRO.Util.Refresh
{
    public enum ObjectType
    {
        Other,
        POV,
        Problem,
        PIP,
        Education,
        REP
    }

    public enum Operation
    {
        Add = 1,
        Edit = 2,
        Delete = 3
    }
}
