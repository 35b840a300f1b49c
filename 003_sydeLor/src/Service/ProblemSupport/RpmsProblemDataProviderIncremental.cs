/*
 * Loads the problem list in two stages. One call returns stub rows for every problem, and these go
 * to stubsRetrieved straight away. Each stub is then filled with details according to RpcMode: one
 * by one in synchronous mode, as separate background calls, or as a batch run by an
 * AsyncStubPopulator. CancelActiveAsyncRequests disposes the populator and sets a flag that stops
 * the background loop from starting more calls. The next RetrieveAllAsync clears that flag again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using sydeLor.Util;
using sydeLor.ViewModel.Problems;
using LogService = MSC.VC.Common.Service.Logging.LogService;
using RpcClient = CDACommon.VueCentric.RpcClient;
using Context = CDACommon.VueCentric.Context;

namespace sydeLor.Service.ProblemSupport
{
    public class RpmsProblemDataProviderIncremental : RpmsProblemDataProviderBase
    {
        private AsyncStubPopulator<RpmsProblemRecord> _asyncStubPopulator;
        /// <summary>
        /// Checked only between background calls as they are started; calls already started still
        /// complete.
        /// </summary>
        private bool _cancelActiveRpcs;

        public override void CancelActiveAsyncRequests()
        {
            _asyncStubPopulator?.Dispose();
            _asyncStubPopulator = null;
            _cancelActiveRpcs = true;
        }
        public override void Dispose()
        {
            CancelActiveAsyncRequests();
        }
        
        public override void RetrieveAllAsync(SynchronizationContext context, Action<IList<RpmsProblemRecord>> stubsRetrieved, Action completed = null)
        {
            _cancelActiveRpcs = false;
            // The stub list is always fetched synchronously, whatever the RPC mode.
            var problemRows = RpcClient.CallList("BGOPROB1 EDPROB", Context.Patient.Handle);
            IList<RpmsProblemRecord> prStubs = BuildManyStubs(problemRows);
            // Called directly on the calling thread, not through the context, and before any
            // details are loaded.
            stubsRetrieved?.Invoke(prStubs);
            
            // An empty list completes at once without any detail calls.
            if (prStubs.Count == 0)
                completed?.Invoke();

            else if (RpcMode == RpcStrategy.Synchronous)
            {
                foreach (var prStub in prStubs)
                    FillWithDetails(prStub, DetailsMode.Sync);
                completed?.Invoke();
            }
            else if (RpcMode == RpcStrategy.Background)
            {
                // Only the last stub's call gets onCompleted, and that sends completed through the
                // context; the earlier calls get no finished action.
                Action onCompleted = null;
                for (var i = 0; i < prStubs.Count; i++)
                {
                    if (_cancelActiveRpcs)
                        return;
                    var prStub = prStubs[i];
                    if (i == prStubs.Count - 1)
                        if (completed != null)
                            onCompleted = () => context.Send(x => completed?.Invoke(), null);
                    FillWithDetails(prStub, DetailsMode.Async, onCompleted);
                }
            }
            else if (RpcMode == RpcStrategy.Asynchronous)
            {
                // One detail request per stub. The populator passes each stub to
                // _handleAsyncStubFill together with its reply.
                var rpcRequests = prStubs.Select(x => new AsyncRpcRequest<RpmsProblemRecord>
                {
                    RpcName = "BGOPROB1 GETONE",
                    RpcArgs = new object[] { x.IEN },
                    RpcType = AsyncRpcType.List,
                    StubObject = x,
                });

                // Any earlier batch is disposed so that only one populator is active at a time.
                _asyncStubPopulator?.Dispose();
                _asyncStubPopulator = new AsyncStubPopulator<RpmsProblemRecord>(_handleAsyncStubFill, completed);
                _asyncStubPopulator.PerformRequests(rpcRequests);
            }
            else
                throw new NotImplementedException($"Unrecognized RPC Mode: {RpcMode}");
        }
        
        private void FillWithDetails(RpmsProblemRecord problem, DetailsMode detailsMode, Action finished = null)
        {
            // A stub without an IEN cannot be fetched and throws.
            if (string.IsNullOrEmpty(problem.IEN))
                throw new ArgumentException("problem does not have an IEN");
            // Records already filled return here without calling finished.
            if (!problem.IsRecordStub)
                return; //Already full, nothing to do.

            if (detailsMode == DetailsMode.Async)
            {
                // The callback fills the record, clears the stub flag and then calls finished, so
                // completed follows that record's data.
                RpcClient.BackgroundCallList("BGOPROB1 GETONE", x =>
                {
                    ApplyRowData(problem, x);
                    problem.IsRecordStub = false;
                    finished?.Invoke(); 
                }, problem.IEN);
            }
            else if (detailsMode == DetailsMode.Sync)
            {
                //Synchronous mode
                var rowData = ProblemRecordsRepository.GetEdProbRowData(problem.IEN);
                ApplyRowData(problem, rowData);
                // Cleared after the row is applied, so later calls skip this record.
                problem.IsRecordStub = false;
            }
        }


    }
}
