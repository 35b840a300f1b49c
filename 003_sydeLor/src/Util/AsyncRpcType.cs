/*
 * The reply an asynchronous RPC of AsyncStubPopulator gives: lines or one string.
 */
namespace sydeLor.Util
{
    public enum AsyncRpcType
    {
        List,
        String
    }
}
