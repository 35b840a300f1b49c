/*
 * Describes one asynchronous server call and the stub object its result fills.
 */
namespace sydeLor.Util
{
    public class AsyncRpcRequest<T>
    {
        public object[] RpcArgs { get; set; }

        public string RpcName { get; set; }

        public AsyncRpcType RpcType { get; set; }

        public T StubObject { get; set; }
    }
}
