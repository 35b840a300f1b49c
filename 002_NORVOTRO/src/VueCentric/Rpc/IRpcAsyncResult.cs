using System;

namespace NORVOTRO.VueCentric.Rpc
{
    /// <summary>
    /// RPC result with indication of result.
    /// </summary>
    public interface IRpcAsyncResult<out TResult> : IAsyncResult
    {
        /// <summary>
        /// If RPC Error occurred.
        /// </summary>
        int ErrorCode { get; }

        /// <summary>
        /// RPC error message.
        /// </summary>
        string ErrorText { get; }

        /// <summary>
        /// The RPC return data.
        /// </summary>
        TResult Data { get; }

        /// <summary>
        /// Action to take when data is received.
        /// </summary>
        AsyncCallback Callback { get; }
    }
}
