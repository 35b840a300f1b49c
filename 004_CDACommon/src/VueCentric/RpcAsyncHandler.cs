/*
 * Receives session events for one asynchronous RPC: returned data is passed to Callback, general
 * events are ignored, and an error report is raised as an exception carrying its text.
 */
using CIA_CSS;
using System;


namespace CDACommon.VueCentric
{
    class RpcAsyncHandler : ICSS_SessionEvents
    {
        public Action<string> Callback { get; set; }

        public int Handle { get; set; }

        public void EventCallback(string eventType, string eventStub)
        {
        }

        public void RPCCallback(int handle, string data)
        {
            Callback(data);
        }

        /// <summary>Hears the server's errors when set; without it an error throws.</summary>
        public Action<int, int, string> ErrorCallback { get; set; }

        public void RPCCallbackError(int handle, int errorCode, string errorText)
        {
            if (ErrorCallback != null)
            {
                ErrorCallback(handle, errorCode, errorText);
                return;
            }
            throw new Exception(errorText);
        }
    }
}
