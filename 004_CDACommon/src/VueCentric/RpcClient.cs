/*
 * Runs RPCs against the host session either immediately on the caller's thread or through a queue
 * drained by one background thread. Foreground calls set ForegroundOperationRequested for their
 * whole duration and take RpcLock around the session call. The background loop waits while that
 * flag is set, then dequeues one item at a time and runs it under the same lock, so the session
 * never carries two RPCs at once. The background thread starts lazily on the first
 * BackgroundCall*, so no setup call is needed. Asynchronous string calls keep their handler in
 * _handlers from the moment the session returns a handle until its data arrives.
 */
using CDACommon.Debug;
using CDACommon.Service.Message;
using MSC.VC.Common;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;

namespace CDACommon.VueCentric
{
    public static class RpcClient
    {
        // For synch - some of these we want to guarantee that we don't run till the background loop is complete
        private static readonly Dictionary<int, RpcAsyncHandler> _handlers = new Dictionary<int, RpcAsyncHandler>();
        /// <summary>
        /// Every session call is made inside this lock, including the queued ones run in
        /// ExecuteRpc, so foreground and background RPCs are serialised.
        /// </summary>
        private static readonly object RpcLock = new object();

        // For concurrent - thanks to tasks, we can assume rpc's can pick up chunks as needed as opposed to forcing separate threads - requires some use of 'ForegroundOperationRequested'
        private static readonly ConcurrentQueue<BackgroundRpc> QueuedRpcs = new ConcurrentQueue<BackgroundRpc>();
        /// <summary>
        /// The background loop only checks this flag before dequeuing, so an RPC that is already
        /// running is held off by RpcLock instead.
        /// </summary>
        private static bool ForegroundOperationRequested;
        /// <summary>
        /// Keeping the thread here lets EnsureBackgroundLoopSetup tell whether a live loop already
        /// exists.
        /// </summary>
        private static Thread BackgroundRpcThread;

        #region Background loop setup

        private static int _sleepMs = SleepMsDefault;

        /// <summary>
        /// The time (in ms) that the background loop will pause in between operations (to allow foreground operations to to the queue)
        /// </summary>
        /// <remarks>Note that the EnforceRange attribute cannot be used on the setter, have to manually do the ranges</remarks>
        public static int BackgroundLoopInterval
        {
            get
            {
                return _sleepMs;
            }

            set
            {
                // Values are clamped to 1..200 ms. For example, 0 becomes 1, 500 becomes 200 and
                // 50 stays 50. The loop reads the value before each sleep, so a change applies
                // from its next pass.
                _sleepMs = Math.Min(Math.Max(value, SleepMsMin), SleepMsMax);
            }

        }

        /// <summary>
        /// Initializes the background RPC loop thread, if it is not already setup
        /// </summary>
        private static void EnsureBackgroundLoopSetup()
        {
            // A new thread is started only when none exists or the previous one has ended.
            if (BackgroundRpcThread != null && BackgroundRpcThread.IsAlive) return;

            // IsBackground is set so this endless loop does not keep the process alive at
            // shutdown.
            BackgroundRpcThread = new Thread(BackgroundRpcLoop) { Name = "Background RPC Thread", IsBackground = true};
            BackgroundRpcThread.Start();
        }

        /// <summary>
        /// Main loop that processes RPCs in the background queue.
        /// </summary>
        private static void BackgroundRpcLoop()
        {
            // The tracking scope spans the thread's whole life, because the loop below never
            // returns on its own.
            using (PerformanceTrack.Track("DEFAULT").Comment("Initializing background RPC thread"))
            {
                while (true)
                {
                    // Sleeping before each check sets the loop's beat, so an empty queue costs one
                    // sleep per pass.
                    Thread.Sleep(BackgroundLoopInterval);

                    if (QueuedRpcs.IsEmpty)
                    {
                        continue;
                    }

                    // We always want to protect any foreground operations, so make sure there isn't an active foreground operation going on
                    while (ForegroundOperationRequested)
                    {
                        Thread.Sleep(BackgroundLoopInterval);
                    }

                    BackgroundRpc qrpc;
                    // The dequeue can fail if CancelQueuedRpcs emptied the queue after the IsEmpty
                    // check, in which case the loop simply starts over.
                    bool haveRpc = QueuedRpcs.TryDequeue(out qrpc);
                    if (!haveRpc)
                    {
                        continue;
                    }

                    // If ExecuteRpc throws, the callback still runs, with null. The bool wrapper
                    // then turns this into false and the int wrapper into 0 through Convert, while
                    // the string and list wrappers receive null.
                    object result = null;

                    try
                    {
                        result = qrpc.ExecuteRpc();
                    }
                    catch (Exception ex)
                    {
                        // The failure is only logged, so one bad RPC does not end the loop or drop
                        // the items behind it.
                        MessageService.Error( "Error in BackgroundRpcLoop", ex, "BackgroundRpcLoop");
                    }

                    try
                    {
                        // Callbacks run on this background thread, not on the thread that queued
                        // the RPC.
                        qrpc.Callback?.Invoke(result);
                    }
                    catch (Exception ex)
                    {
                        // This seems to occcur quite a bit, so we want to be aware
                        // It is commonly due to an invalid handle because the cstrike window has been closed
                        // We can throw a message in the future, at this point we're just going to log until we have a reliable way to know that it is a service level event
                        MessageService.Error(ex, $"Error raising background RPC callback ({qrpc.RPC})");
                    }
                }
            }
        }

        /// <summary>
        /// Queues a new 'backround' request for an RPC that returns a bool value
        /// </summary>
        /// <param name="rpc"></param>
        /// <param name="callback"></param>
        /// <param name="args"></param>
        public static void BackgroundCallBool(string rpc, Action<bool> callback, params object[] args)
        {
            // First thing we want to do here is make sure that the background thread pool has been initiatied and setup
            EnsureBackgroundLoopSetup();

            // The typed callback is wrapped in an Action<object> that converts the boxed result.
            // The method returns as soon as the item is queued. The RPC still runs when callback
            // is null.
            BackgroundRpc qr = new BackgroundRpc();
            qr.RPC = rpc;
            qr.Args = args;
            qr.Callback = (x) => { callback?.Invoke(Convert.ToBoolean(x)); };
            qr.TypeOfRpc = BackgroundRpc.RpcType.RPC_BOOL;

            QueuedRpcs.Enqueue(qr);
        }

        /// <summary>
        /// Queues a new 'background' request for an RPC that returns an int value
        /// </summary>
        /// <param name="rpc"></param>
        /// <param name="callback"></param>
        /// <param name="args"></param>
        public static void BackgroundCallInt(string rpc, Action<int> callback, params object[] args)
        {
            // First thing we want to do here is make sure that the background thread pool has been initiatied and setup
            EnsureBackgroundLoopSetup();

            BackgroundRpc qr = new BackgroundRpc();
            qr.RPC = rpc;
            qr.Args = args;
            // ExecuteRpc boxes an int for RPC_INT, so Convert.ToInt32 unwraps it, and a null
            // result from a failed call becomes 0.
            qr.Callback = (x) => { callback?.Invoke(Convert.ToInt32(x)); };
            qr.TypeOfRpc = BackgroundRpc.RpcType.RPC_INT;

            QueuedRpcs.Enqueue(qr);
        }

        /// <summary>
        /// Queues a new 'background' request for an RPC that returns a list of strings
        /// </summary>
        /// <param name="rpc"></param>
        /// <param name="callback"></param>
        /// <param name="args"></param>
        public static void BackgroundCallList(string rpc, Action<string[]> callback, params object[] args)
        {
            // First thing we want to do here is make sure that the background thread pool has been initiatied and setup
            EnsureBackgroundLoopSetup();

            BackgroundRpc qr = new BackgroundRpc();
            qr.RPC = rpc;
            qr.Args = args;
            // For RPC_LIST, ExecuteRpc already converted the comma text to string[] through
            // GetList, so this cast holds. A null result passes through as null.
            qr.Callback = (x) => { callback?.Invoke((string[])x); };
            qr.TypeOfRpc = BackgroundRpc.RpcType.RPC_LIST;

            QueuedRpcs.Enqueue(qr);
        }

        /// <summary>
        /// Queues a new 'background' request for an RPC that returns a string
        /// </summary>
        /// <param name="rpc"></param>
        /// <param name="callback"></param>
        /// <param name="args"></param>
        public static void BackgroundCallString(string rpc, Action<string> callback, params object[] args)
        {
            // First thing we want to do here is make sure that the background thread pool has been initiatied and setup
            EnsureBackgroundLoopSetup();

            BackgroundRpc qr = new BackgroundRpc();
            qr.RPC = rpc;
            qr.Args = args;
            // ExecuteRpc returns the session's string for RPC_STRING, so the cast holds, and null
            // passes through.
            qr.Callback = (x) => { callback?.Invoke((string)x); };
            qr.TypeOfRpc = BackgroundRpc.RpcType.RPC_STRING;

            QueuedRpcs.Enqueue(qr);
        }

        #endregion

        /// <summary>
        /// This is a magic method that allows a 'background' consumer to delete any pending/queued RPC processes
        /// </summary>
        public static void CancelQueuedRpcs()
        {
            // Each pending item is discarded without calling its callback. An item the loop has
            // already dequeued still runs and calls back.
            while (QueuedRpcs.TryDequeue(out BackgroundRpc backgroundRpc))
            {
                continue;
            }
        }

        /// <summary>
        /// The flag is set before waiting on RpcLock, so the background loop takes no new item
        /// while this call waits for any background RPC already in progress. The finally clears the
        /// flag even when the call throws.
        /// </summary>
        public static bool CallBool(string rpc, params object[] args)
        {
            EnsureSession();
            ForegroundOperationRequested = true;
            try
            {
                object result = null;
                lock (RpcLock)
                {
                    result = Context.Session.CallRPCBool(rpc, args);
                }

                // This unboxes the session's result, so it must be a boxed bool, otherwise an
                // InvalidCastException is thrown.
                return (bool)result;
            }
            finally
            {
                ForegroundOperationRequested = false;
            }
        }

        /// <summary>
        /// This follows the same flag, lock and finally pattern as CallBool, and the unbox requires
        /// a boxed int.
        /// </summary>
        public static int CallInt(string rpc, params object[] args)
        {
            EnsureSession();
            ForegroundOperationRequested = true;
            try
            {
                object result = null;
                lock (RpcLock)
                {
                    result = Context.Session.CallRPCInt(rpc, args);
                }

                return (int)result;
            }
            finally
            {
                ForegroundOperationRequested = false;
            }
        }

        public static string CallString(string rpc, params object[] args)
        {
            EnsureSession();
            ForegroundOperationRequested = true;
            try
            {
                object result = null;
                lock (RpcLock)
                {
                    result = Context.Session.CallRPCStr(rpc, args);
                }

                return (string)result;
            }
            finally
            {
                ForegroundOperationRequested = false;
            }
        }

        /// <summary>
        /// The session returns comma text, which GetList splits; the lines come as a new List.
        /// </summary>
        public static List<string> CallList(string rpc, params object[] args)
        {
            EnsureSession();
            ForegroundOperationRequested = true;
            try
            {
                string result = null;
                lock (RpcLock)
                {
                    result = Context.Session.CallRPCList(rpc, args);
                }

                return new List<string>(GetList(result));
            }
            finally
            {
                ForegroundOperationRequested = false;
            }
        }

        /// <summary>
        /// Fills the caller's ArrayList through VCInit.CallRPCList instead of Context.Session,
        /// under the same flag and lock as the other foreground calls.
        /// </summary>
        public static void CallList(string rpc, ArrayList returnList, params object[] args)
        {
            ForegroundOperationRequested = true;
            try
            {
                lock (RpcLock)
                {
                    VCInit.CallRPCList(rpc, returnList, args);
                }
            }
            finally
            {
                ForegroundOperationRequested = false;
            }
        }

        /// <summary>
        /// Returning inside the lock releases it once the value is obtained, and then the finally
        /// clears the flag.
        /// </summary>
        public static string CallText(string rpc, params object[] args)
        {
            EnsureSession();
            ForegroundOperationRequested = true;
            try
            {
                lock (RpcLock)
                {
                    return Context.Session.CallRPCText(rpc, args);
                }
            }
            finally
            {
                ForegroundOperationRequested = false;
            }
        }

        /// <summary>
        /// The flag and lock cover only starting the call. The result arrives later through the
        /// handler's RPCCallback, outside both.
        /// </summary>
        public static void CallStringAsync(string rpc, object[] args, Action<string> callback)
        {
            EnsureSession();
            ForegroundOperationRequested = true;
            try
            {
                var handler = new RpcAsyncHandler();
                handler.Callback = d =>
                {
                    // The entry is removed before the user callback runs, so the handler is no
                    // longer referenced once its data is delivered.
                    _handlers.Remove(handler.Handle);
                    callback(d);
                };
                lock (RpcLock)
                {
                    handler.Handle = Context.Session.CallRPCAsync(rpc, args, handler, false);
                }

                // The handle is known only after CallRPCAsync returns, so registration happens
                // here. Dictionary.Add throws ArgumentException if that handle is already present.
                _handlers.Add(handler.Handle, handler);
            }
            finally
            {
                ForegroundOperationRequested = false;
            }
        }

        /// <summary>
        /// The list form of CallStringAsync: the reply reaches callback as lines, with the call's
        /// handle, which the method also returns (for AbortAsyncRpc); an error from the server
        /// reaches errorCallback (handle, code, text) when one is given.
        /// </summary>
        public static int CallListAsync(string rpc, object[] args, Action<int, IList<string>> callback, Action<int, int, string> errorCallback)
        {
            EnsureSession();
            ForegroundOperationRequested = true;
            try
            {
                var handler = new RpcAsyncHandler();
                handler.Callback = d =>
                {
                    _handlers.Remove(handler.Handle);
                    callback(handler.Handle, GetList(d));
                };
                handler.ErrorCallback = errorCallback;
                lock (RpcLock)
                {
                    handler.Handle = Context.Session.CallRPCAsync(rpc, args, handler, false);
                }
                _handlers[handler.Handle] = handler;
                return handler.Handle;
            }
            finally
            {
                ForegroundOperationRequested = false;
            }
        }

        /// <summary>
        /// CallListAsync for a string reply: the reply reaches callback with the call's handle,
        /// which the method also returns; an error reaches errorCallback (handle, code, text).
        /// </summary>
        public static int CallStringAsync(string rpc, object[] args, Action<int, string> callback, Action<int, int, string> errorCallback)
        {
            return CallListAsync(rpc, args, (handle, lines) => callback(handle, string.Join("\r\n", lines)), errorCallback);
        }

        /// <summary>Aborts an asynchronous call by its handle; its callback is not called.</summary>
        public static void AbortAsyncRpc(int handle)
        {
            EnsureSession();
            Context.Session.CallRPCAbort(handle);
            _handlers.Remove(handle);
        }

        /// <summary>
        /// Called first by the foreground methods that use Context.Session. It throws
        /// ObjectDisposedException naming RpcClient when there is no session.
        /// </summary>
        private static void EnsureSession()
        {
            if (Context.Session == null)
            {
                throw new ObjectDisposedException("RpcClient");
            }
        }

        /// <summary>
        /// Utility.CommaTextToList fills an ArrayList, and ToArray(typeof(string)) copies it into a
        /// string[]. That copy throws InvalidCastException if any item is not a string. Adding to
        /// the returned list throws NotSupportedException because it is an array.
        /// </summary>
        private static IList<string> GetList(string data)
        {
            var list = new ArrayList();
            Utility.CommaTextToList(data, list);
            return (string[])list.ToArray(typeof(string));
        }

        /// <summary>
        /// Defines a background rpc call
        /// </summary>
        private class BackgroundRpc
        {
            /// <summary>
            /// Defines whether or not the RPC should return a bool {S BOOLEAN} type, an int {S INT} type or a string[] {S LIST} type
            /// </summary>
            public enum RpcType { RPC_BOOL, RPC_INT, RPC_STRING, RPC_LIST };

            /// <summary>
            /// Gets or sets the name of the RPC to execute
            /// </summary>
            public string RPC { get; set; }
            /// <summary>
            /// Gets or sets the arguments to provide to the RPC
            /// </summary>
            public object[] Args { get; set;  }
            /// <summary>
            /// Gets or sets the callback to execute when the RPC is finished (if provided)
            /// </summary>
            public Action<object> Callback { get; set; }
            /// <summary>
            /// Gets or sets the type of RPC being passed (Resulting value will be returned as the appropriate type based on the RPC return type)
            /// </summary>
            public RpcType TypeOfRpc { get; set; }


            /// <summary>
            /// Executes the RPC and returns the result
            /// </summary>
            /// <returns></returns>
            public object ExecuteRpc()
            {
                using (PerformanceTrack.Track("DEFAULT").Comment($"RPC: {RPC}, Type: {TypeOfRpc}"))
                {
                    object result = null;
                    // This takes the same RpcLock as the foreground calls, so a queued RPC waits
                    // for any foreground call that holds it.
                    lock (RpcLock)
                    {
                        switch (TypeOfRpc)
                        {
                            case RpcType.RPC_BOOL:
                                result = Context.Session.CallRPCBool(RPC, Args);
                                break;
                            case RpcType.RPC_INT:
                                result = Context.Session.CallRPCInt(RPC, Args);
                                break;
                            // The list is converted here so that BackgroundCallList's string[]
                            // cast succeeds.
                            case RpcType.RPC_LIST:
                                result = GetList(Context.Session.CallRPCList(RPC, Args));
                                break;
                            case RpcType.RPC_STRING:
                                result = Context.Session.CallRPCStr(RPC, Args);
                                break;
                            default:
                                // Only reached for an RpcType value outside the four named
                                // members. The exception is caught and logged by the background
                                // loop.
                                throw new NotImplementedException($"RPC type not implemented for background RPC execution: {TypeOfRpc}");
                        }
                    }

                    return result;
                }
            }
        }

        /// <summary>
        /// The number of milliseconds to pause when the system is idle - this creates the loop 'beat' in the background RPC thread(s)
        /// </summary>
        private const int SleepMsDefault = 25;
        /// <summary>
        /// The minimum allowable background sleep span in ms
        /// </summary>
        private const int SleepMsMin = 1;
        /// <summary>
        /// The maximum allowable background sleep span in ms
        /// </summary>
        private const int SleepMsMax = 200;
    }


}
