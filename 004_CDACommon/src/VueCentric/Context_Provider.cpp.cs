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

        public void RPCCallbackError(int handle, int errorCode, string errorText)
        {
            throw new Exception(errorText);
        }
    }
}
