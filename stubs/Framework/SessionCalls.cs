// Stand-in for the rest of the host's session (CIA_CSS) and context that CDACommon calls: typed
// and asynchronous RPC calls with their event sink (ICSS_SessionEvents), the session's trace log,
// the encounter's visit and FileMan today (VCInit.FMToday).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using StandIn;

namespace CIA_CSS
{
    /// <summary>What a caller hands the session to hear of its asynchronous RPCs and events.</summary>
    public interface ICSS_SessionEvents
    {
        void EventCallback(string eventType, string eventStub);
        void RPCCallback(int handle, string data);
        void RPCCallbackError(int handle, int errorCode, string errorText);
    }

    public partial interface ICSS_Session
    {
        bool CallRPCBool(string rpc, params object[] args);
        int CallRPCInt(string rpc, params object[] args);
        string CallRPCText(string rpc, params object[] args);
        int CallRPCAsync(string rpc, object[] args, ICSS_SessionEvents events, bool option);
        void CallRPCAbort(int handle);
        bool TraceMode { get; set; }
        int TraceBegin(string source, string type);
        void TraceAdd(int handle, string text, bool isTitle);
        void TraceEnd(int handle);
    }

    public partial class CSS_SessionClass
    {
        private int _lastHandle;
        private readonly HashSet<int> _aborted = new HashSet<int>();

        /// <summary>True when the first reply line is "1" or "true".</summary>
        public bool CallRPCBool(string rpc, params object[] args)
        {
            var first = RpcServer.Call(rpc, args).FirstOrDefault()?.Trim() ?? "";
            return first == "1" || first.Equals("true", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>The first reply line as a number (0 when it is none).</summary>
        public int CallRPCInt(string rpc, params object[] args)
        {
            int.TryParse(RpcServer.Call(rpc, args).FirstOrDefault(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var value);
            return value;
        }

        public string CallRPCText(string rpc, params object[] args)
        {
            return string.Join("\r\n", RpcServer.Call(rpc, args));
        }

        /// <summary>
        /// Makes the call at once (it is in the call log when this returns) and hands the reply
        /// (as comma text, as CallRPCList returns it and the parts' list callbacks read it) to
        /// events.RPCCallback after returning its handle: through the
        /// caller's SynchronizationContext when it has one, as the host does on its UI thread,
        /// otherwise on a pool thread. An aborted call is not answered; the events its reply names
        /// follow the answer. option: unused here.
        /// </summary>
        public int CallRPCAsync(string rpc, object[] args, ICSS_SessionEvents events, bool option)
        {
            var handle = Interlocked.Increment(ref _lastHandle);
            var data = MSC.VC.Common.Utility.ListToCommaText(RpcServer.Call(rpc, args, out var serverEvents));
            AfterCaller(state =>
            {
                bool aborted;
                lock (_aborted)
                    aborted = _aborted.Remove(handle);
                if (!aborted)
                    events.RPCCallback(handle, data);
                RpcServer.Fire(serverEvents);
            });
            return handle;
        }

        /// <summary>
        /// Runs what the server sends after a call (an asynchronous answer, the events a reply
        /// names) after the caller is done, as the server's comes: a UI thread runs what is posted
        /// to it only once the caller is done; elsewhere it waits a while on a pool thread.
        /// </summary>
        internal static void AfterCaller(SendOrPostCallback answer)
        {
            var context = SynchronizationContext.Current;
            if (context is System.Windows.Forms.WindowsFormsSynchronizationContext || context?.GetType().Name == "DispatcherSynchronizationContext")
                context.Post(answer, null);
            else if (context != null)
                ThreadPool.QueueUserWorkItem(_ => { Thread.Sleep(100); context.Post(answer, null); });
            else
                ThreadPool.QueueUserWorkItem(_ => { Thread.Sleep(100); answer(null); });
        }

        public void CallRPCAbort(int handle)
        {
            lock (_aborted)
                _aborted.Add(handle);
        }

        public bool TraceMode { get; set; }

        /// <summary>The session's trace: one entry per TraceBegin, "source type" then a line per TraceAdd.</summary>
        public List<string> TraceLog { get; } = new List<string>();

        public int TraceBegin(string source, string type)
        {
            lock (TraceLog)
            {
                TraceLog.Add(source + " " + type);
                return TraceLog.Count - 1;
            }
        }

        public void TraceAdd(int handle, string text, bool isTitle)
        {
            lock (TraceLog)
                TraceLog[handle] += "\n" + text;
        }

        public void TraceEnd(int handle)
        {
        }
    }
}

namespace CSS_Encounter
{
    public partial interface ICSS_Encounter
    {
        string VisitID { get; }
        bool Locked { get; }
    }

    public partial class Encounter
    {
        public string VisitID { get; set; } = "";
        public bool Locked { get; set; }
    }
}

namespace MSC.VC.Common
{
    public static partial class VCInit
    {
        /// <summary>Today as a FileMan date (YYYMMDD).</summary>
        public static double FMToday() => double.Parse(DateFunctions.DateToFMDateStr(DateTime.Today), CultureInfo.InvariantCulture);
    }
}
