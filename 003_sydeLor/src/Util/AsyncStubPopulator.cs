/*
 * Runs a batch of asynchronous RPCs and pours each result into the stub object that asked for it.
 * PerformRequests cancels any earlier batch, starts each call as a list or string call, and keys
 * its request by the returned handle. Each result is looked up by handle, removed, and passed with
 * its stub to the fill callback. When no requests remain, the completion callback runs and the
 * populator disposes itself, dropping both callbacks. Results for handles no longer tracked, such
 * as after Cancel, are logged and ignored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using sydeLor.Util;
using MSC.VC.Common.Service.Logging;
using CDACommon.Service.Message;
using CDACommon.VueCentric;

namespace sydeLor.Util
{
    public class AsyncStubPopulator<T> : IDisposable where T : class
    {
        private Action<T, IEnumerable<string>> _fillStub;

        private Action _onAllCompleted;

        private Dictionary<int, AsyncRpcRequest<T>> _requestLookup = new Dictionary<int, AsyncRpcRequest<T>>();

        public AsyncStubPopulator(Action<T, IEnumerable<string>> fillStub, Action onAllCompleted = null)
        {
            _onAllCompleted = onAllCompleted;
            _fillStub = fillStub;
        }

        #region methods

        public void PerformRequests(IEnumerable<AsyncRpcRequest<T>> rpcs)
        {
            Cancel(); // Just make sure everything is reset before launching next async wave of RPCs
            foreach (var rpc in rpcs)
            {
                var handle = rpc.RpcType == AsyncRpcType.List
                    ? RpcClient.CallListAsync(rpc.RpcName, rpc.RpcArgs, _handleListAsyncResult, _handleAsyncError)
                    : RpcClient.CallStringAsync(rpc.RpcName, rpc.RpcArgs, _handleStringAsync, _handleAsyncError);

                // Dictionary.Add throws if the same handle comes back twice while still tracked.
                _requestLookup.Add(handle, rpc);
            }
        }

        public void Cancel()
        {
            foreach (var rpc in _requestLookup.Keys)
                RpcClient.AbortAsyncRpc(rpc);
            _requestLookup.Clear();
        }

        /// <summary>
        /// Only reports the failure; no stub is filled.
        /// </summary>
        private void _handleAsyncError(int handle, int errorCode, string errorMessage)
        {
            MessageService.ErrorMessage(
                $"Error retrieving async RPC ({handle}) for CIR object of type '{typeof(T).FullName}':\n\n({errorCode}) {errorMessage}");

            bool allDone;
            lock (_requestLookup)
                allDone = _requestLookup.Remove(handle) && _requestLookup.Count == 0;

            if (allDone)
            {
                _onAllCompleted?.Invoke();
                Dispose();
            }
        }

        private void _handleListAsyncResult(int handle, IList<string> results)
        {
            _internalHandleResult(handle, results.ToArray());
        }

        private void _handleStringAsync(int handle, string result)
        {
            _internalHandleResult(handle, new[] {result});
        }

        private void _internalHandleResult(int handle, string[] results)
        {
            try
            {
                AsyncRpcRequest<T> rpc = null;
                // The lookup is locked while the handle is checked and removed, so each tracked
                // result reaches the fill callback at most once.
                lock (_requestLookup)
                {
                    if (!_requestLookup.TryGetValue(handle, out rpc))
                    {
                        LogService.Info(
                            $"Async RPC was aborted prior to result being returned. Canceling population of RPC result to stub of type '{typeof(T).FullName}'\n\n{string.Join("\n", results)}");
                        return;
                    }

                    _requestLookup.Remove(handle);
                }

                // Runs outside the lock, so a slow fill does not hold up other results' lookups.
                _fillStub.Invoke(rpc.StubObject, results);

                if (_requestLookup.Count == 0)
                {
                    _onAllCompleted?.Invoke();
                    Dispose();
                }
            }
            finally
            {
                // Removes the handle even when the fill callback throws, so a failed result is not
                // left tracked.
                lock (_requestLookup)
                {
                    if (_requestLookup.ContainsKey(handle))
                        _requestLookup.Remove(handle);
                }
            }
        }

        public void Dispose()
        {
            Cancel();
            _onAllCompleted = null;
            _fillStub = null;
        }

        #endregion methods
    }
}
