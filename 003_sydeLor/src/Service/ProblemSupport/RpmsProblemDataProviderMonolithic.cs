/*
 * Loads the current patient's whole problem list with one server call, either blocking or in the
 * background, and delivers the records to caller callbacks through a SynchronizationContext. In
 * synchronous mode it reuses the base RetrieveAll and sends the list and then the completion
 * callback. In the other modes it starts an async list call and stores the callbacks under the
 * returned handle. The success or error handler later looks that handle up and removes it.
 * Cancelling or disposing aborts every stored handle and empties the map, so a reply that still
 * arrives finds no entry and is only logged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using sydeLor.Model;
using sydeLor.Util;
using sydeLor.ViewModel.Problems;
using LogLevel = MSC.VC.Common.Service.Logging.LogLevel;
using LogService = MSC.VC.Common.Service.Logging.LogService;
using MessageService = CDACommon.Service.Message.MessageService;
using ProgramContext = MSC.VC.Common.Util.ProgramContext;
using RpcClient = CDACommon.VueCentric.RpcClient;
using Context = CDACommon.VueCentric.Context;
using StringExtensions = MSC.VC.Common.Extensions.StringExtensions;

namespace sydeLor.Service.ProblemSupport
{
    public class RpmsProblemDataProviderMonolithic : RpmsProblemDataProviderBase
    {
        /// <summary>Represents the processing that should occur after an async Patient Problem retrieval is completed</summary>
        private sealed class LookupCompleteHandling
        {
            /// <summary>
            /// Both callbacks are sent through this context, so they run wherever the caller's
            /// context runs them, for example on a UI thread.
            /// </summary>
            public SynchronizationContext Context { get; }
            public Action OnAllDataLoaded { get; }
            public Action<IList<RpmsProblemRecord>> OnStubsRetrieved { get; }

            public LookupCompleteHandling(SynchronizationContext context, Action<IList<RpmsProblemRecord>> onStubsRetrieved, Action onAllDataLoaded)
            {
                Context = context;
                OnAllDataLoaded = onAllDataLoaded;
                OnStubsRetrieved = onStubsRetrieved;
            }
        }

        /// <summary>Key is the async Handle, value is a "callback message". In this case we're just using Action/Func as callback messages.
        /// We won't really use any implicit interface polymorphism here, it'll stay within this class. Simple Dictionary lookup.</summary>
        private Dictionary<int, LookupCompleteHandling> _activeAsyncRequests = new Dictionary<int , LookupCompleteHandling>();
    
        /// <summary>
        /// After the map is cleared, any reply that still arrives for an aborted handle fails the
        /// lookup in _handleAsyncProbGet and is logged and dropped, so no callback runs.
        /// </summary>
        public override void CancelActiveAsyncRequests()
        {
            foreach (var activeRequest in _activeAsyncRequests)
                RpcClient.AbortAsyncRpc(activeRequest.Key);
            _activeAsyncRequests.Clear();
        }
        /// <summary>
        /// At this level disposal does no more than cancel the pending calls.
        /// </summary>
        public override void Dispose()
        {
            CancelActiveAsyncRequests();
        }

        public override void RetrieveAllAsync(SynchronizationContext context, Action<IList<RpmsProblemRecord>> stubsRetrieved, Action completed = null)
        {
            if (RpcMode == RpcStrategy.Synchronous)
            {
                // ToList runs the whole retrieval on the calling thread before anything is sent,
                // so the callback gets a finished list.
                var records = RetrieveAll(DetailsMode.Sync).ToList();
                // Send blocks until the callback has run on the context, so stubsRetrieved always
                // finishes before completed starts.
                context.Send(x => stubsRetrieved(records), null);
                if (completed != null)
                    context.Send(x => completed(), null);
            }
            else
            {
                var callbackPackage = new LookupCompleteHandling(context, stubsRetrieved, completed);
                var handle = RpcClient.CallListAsync("BGOPROB GET", new object[] { Context.Patient.Handle, "CAEOSPR", "A", 999, 1 },
                    _handleAsyncProbGet, _handleAsyncProbGetError);
                // Keyed by the handle that the success and error handlers receive, which is how
                // they find this request's callbacks.
                _activeAsyncRequests[handle] = callbackPackage;
            }
        }

        private void _handleAsyncProbGet(int handle, IList<string> results)
        {
            // An unknown handle, for example one that was cancelled, is logged and ignored.
            if (!_activeAsyncRequests.TryGetValue(handle, out var callbackPackage))
            {
                LogService.Error($"Received callback for async handle '{handle}', but no actions were registered for this async RPC", "Unexpected callback handle");
                return;
            }
            // Removed before parsing, so a parse or callback failure still leaves no stale entry
            // for CancelActiveAsyncRequests to abort.
            _activeAsyncRequests.Remove(handle);

            var problems = new List<RpmsProblemRecord>();
            try
            {
                var problemRows = _splitIntoProblemDefinitions(results);
                foreach (var rowData in problemRows)
                {
                    var problem = new RpmsProblemRecord();
                    ApplyRowData(problem, rowData);
                    // Records from this call are already full, so they are marked as not stubs,
                    // and callers get complete data in the first callback.
                    problem.IsRecordStub = false;
                    problems.Add(problem);
                }
            }
            catch (Exception ex)
            {
                // On a parse failure neither callback runs, so a caller waiting for completed is
                // never told.
                MessageService.ErrorMessage(ex, "Error parsing Patient Problem data");
                return;
            }

            try
            {
                // Stubs are sent first and completed second, matching the synchronous branch.
                callbackPackage.Context.Send(x => callbackPackage.OnStubsRetrieved(problems), null);
                if (callbackPackage.OnAllDataLoaded != null)
                    callbackPackage.Context.Send(x => callbackPackage.OnAllDataLoaded(), null);
            }
            catch (Exception ex)
            {
                MessageService.ErrorMessage(ex, "Error in Patient Problem callback");
                return;
            }
        }

        /// <summary>
        /// The failed request is dropped from the map and the user sees the error code, text and
        /// handle; neither caller callback runs.
        /// </summary>
        private void _handleAsyncProbGetError(int handle, int errorCode, string errorText)
        {
            if (_activeAsyncRequests.ContainsKey(handle))
                _activeAsyncRequests.Remove(handle);
            MessageService.ErrorMessage($"({errorCode}) {errorText}\n\nAsync RPC number: {handle}", "Error while retrieving Patient Problem data");
        }
    }
}
