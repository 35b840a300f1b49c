/*
 * Loads the patient's allergy records from the server as stubs and then fills each stub with
 * details. A list RPC returns one caret-delimited row per allergy. Each row becomes a stub marked
 * IsRecordStub with placeholder text and is handed to the caller. A detail RPC per IEN, followed
 * by a symptom lookup, then fills the stub and clears IsRecordStub. RpcMode chooses how
 * RetrieveAllAsync gets the details: a background list call with per-item background detail calls,
 * blocking calls, or a batch run by AsyncStubPopulator. _cancelActiveRpcs and the current
 * populator are the shared state that CancelActiveAsyncRequests and Dispose use to stop pending
 * work.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using sydeLor.Model;
using sydeLor.Util;
using sydeLor.ViewModel.Allergies;
using CDACommon.VueCentric;

namespace sydeLor.Service.Allergies
{
    public class RpmsAllergyDataProvider : IRecordDataProvider<RPMSAdverseViewModel>, IDisposable
    {
        /// <summary>
        /// Only one populator is held; starting a new asynchronous batch disposes the previous one.
        /// </summary>
        private AsyncStubPopulator<RPMSAdverseViewModel> _asyncStubPopulator;
        /// <summary>
        /// The background loop reads this between detail calls. It is reset at the start of every
        /// RetrieveAllAsync, so a cancel affects only work that is already running.
        /// </summary>
        private bool _cancelActiveRpcs;

        public RpcStrategy RpcMode { get; set; }
        public DataSegmentationMode RetrievalType { get; set; } = DataSegmentationMode.Incremental;

        public void CancelActiveAsyncRequests()
        {
            // The flag is set before the populator is disposed, so the background loop stops
            // issuing new detail calls; calls that have already started still come back and fill
            // their items.
            _cancelActiveRpcs = true;
            _asyncStubPopulator?.Dispose();
            _asyncStubPopulator = null;
        }

        public IEnumerable<RPMSAdverseViewModel> RetrieveAll(DetailsMode detailsMode)
        {
            var result = RpcClient.CallList("BEHOARCV LIST", Context.Patient.Handle);
            // Rows starting with '^' or '-1' are dropped; every retrieval path applies this same
            // filter before building stubs.
            result = result.Where(x => !x.StartsWith("^") && !x.StartsWith("-1")).ToList();
            var data = result.Select(x => BuildOneStub(x)).ToList();
            // With Sync the list is complete on return; with Async it comes back as stubs, and
            // each item is filled later from its own background callback.
            foreach (var newAdverse in data) FillWithDetails(newAdverse, detailsMode);
            return data;
        }

        public void RetrieveAllAsync(SynchronizationContext context, Action<IList<RPMSAdverseViewModel>> stubsRetrieved, Action completed = null)
        {
            _cancelActiveRpcs = false;
            if (RpcMode == RpcStrategy.Background)
            {
                // The callback can run off the caller's thread, so stubsRetrieved and completed
                // are passed through context.Send. Send blocks until they return, so the caller
                // has the stubs before any detail call starts.
                RpcClient.BackgroundCallList("BEHOARCV LIST", rows =>
                {
                    var result = rows.Where(x => !x.StartsWith("^") && !x.StartsWith("-1")).ToList();
                    var stubs = BuildManyStubs(result);
                    context.Send(a =>
                    {
                        stubsRetrieved?.Invoke(stubs);
                    }, null);

                    // With no rows, completed is raised here, because no detail callback would
                    // ever raise it.
                    if (stubs.Count == 0)
                    {
                        context.Send(a =>
                        {
                            completed?.Invoke();
                        }, null);
                        return;
                    }

                    Action onComplete = null;
                    for (var i = 0; i < stubs.Count; i++)
                    {
                        // A cancel only stops further detail calls from being issued. If it comes
                        // before the last stub, completed is never raised.
                        if (_cancelActiveRpcs) return;
                        var newAdverse = stubs[i];
                        // Only the last stub gets a completion callback, so completed follows that
                        // stub's detail reply rather than all replies. It can also run before that
                        // stub's symptom lookup clears IsRecordStub.
                        if (i == stubs.Count - 1 && completed != null) onComplete = () => { context.Send(a => { completed?.Invoke(); }, null); };
                        FillWithDetails(newAdverse, DetailsMode.Async, onComplete);
                    }
                }, Context.Patient.Handle);
            }
            else
            {
                var result = RpcClient.CallList("BEHOARCV LIST", Context.Patient.Handle);
                var modified = result.Where(x => !x.StartsWith("^") && !x.StartsWith("-1")).ToList();
                var data = BuildManyStubs(modified);
                // On this path the stubs are handed over on the calling thread, without the
                // synchronization context.
                stubsRetrieved?.Invoke(data);

                if (data.Count == 0)
                {
                    completed?.Invoke();
                }
                else if (RpcMode == RpcStrategy.Synchronous)
                {
                    for (var i = 0; i < data.Count; i++)
                    {
                        var newAdverse = data[i];
                        FillWithDetails(newAdverse, DetailsMode.Sync, i == data.Count - 1 ? completed : null);
                    }
                }
                else if (RpcMode == RpcStrategy.Asynchronous)
                {
                    // One detail request per stub carries the patient handle and the stub's IEN;
                    // StubObject pairs each request with the item that its reply fills.
                    var asyncRpcRequests = data.Select(x => new AsyncRpcRequest<RPMSAdverseViewModel>
                    {
                        RpcName = "BEHOARCV DETAIL", RpcArgs = new object[] { Context.Patient.Handle, x.IEN }, RpcType = AsyncRpcType.List,
                        StubObject = x

                    });
                    _asyncStubPopulator?.Dispose();
                    // The earlier batch is disposed before the new populator is built with
                    // _fillWithDetailsFromAsync as the per-reply filler and completed as the end
                    // callback.
                    _asyncStubPopulator = new AsyncStubPopulator<RPMSAdverseViewModel>(_fillWithDetailsFromAsync, completed);
                    _asyncStubPopulator.PerformRequests(asyncRpcRequests);
                }
                else
                {
                    throw new NotImplementedException($"Unrecognized RPC Mode: {RpcMode}");
                }
            }
        }

        public RPMSAdverseViewModel RetrieveOne(string ien, DetailsMode detailsMode)
        {
            throw new NotImplementedException("Allergy retrieval by IEN is not supported");
        }

        /// <summary>
        /// The symptom lookup here is the blocking one, so IsRecordStub is cleared before this
        /// method returns.
        /// </summary>
        private void _fillWithDetailsFromAsync(RPMSAdverseViewModel item, IEnumerable<string> lines)
        {
            ApplyDetailsRows(item, lines);
            LoadSignsSymptoms(item, DetailsMode.Sync);
        }

        private void ApplyDetailsRows(RPMSAdverseViewModel item, IEnumerable<string> rowData)
        {
            // The consolidated result is read below by label text such as 'Causative agent:'.
            var temp = rowData.ConsolidateLines(Keys.AdverseReactionVars.Keys, "", " ", "Signs/symptoms:");
            var causativeAgent = temp["Causative agent:"];
            if (causativeAgent == "") return;// this RPC can return empty lines - all contribute to an empty item - we can skip these lines
            item.CausativeAgent = causativeAgent;
            item.Event = temp["Event:"];
            item.DrugClasses = temp["Drug Classes:"];
            item.Ingredients = temp["Ingredients:"];
            item.LastModified = temp["Last Modified:"];
            item.Originated = temp["Originated:"];
            item.OriginationDate = temp["Origination Date:"];
            item.Verified = temp["Verified:"];
            item.VerifiedBy = temp["Verified by:"];
            item.ObservedHistorical = temp["Observed/Historical:"];
            item.Source = temp["Source:"];
            item.Comments = temp["Comments:"];

            // Every filled record starts as reviewed with no action.
            item.RpmsActionCode = RpmsActions.ReviewedNoAction;
            // Multi-line symptom text becomes one list entry per line.
            item.SignsSymptomsList = temp["Signs/symptoms:"].Split('\n').ToList();
            // Status still comes from the stub row, so inactivation fields are read only for
            // records that the list call marked inactive.
            if (item.Status == "INACTIVE")
            {
                item.InactivationDate = temp["Inactivation Date:"];
                item.InactivatedBy = temp["Inactivated By:"];
                item.InactivationReason = temp["Inactivation Reason:"];
            }

            // When there is no last-modified value, the origination date stands in so the field is
            // not blank.
            if (item.LastModified == "") item.LastModified = item.OriginationDate;
        }

        private List<RPMSAdverseViewModel> BuildManyStubs(IEnumerable<string> stubData)
        {
            var stubs = new List<RPMSAdverseViewModel>();
            foreach (var data in stubData) stubs.Add(BuildOneStub(data));
            return stubs;
        }

        /// <summary>
        /// Example: the row '12^a^b^Rash;Hives;' has four pieces. It gives IEN and AllergyId '12',
        /// symptoms Rash and Hives (the empty trailing piece is dropped) and status ACTIVE. A row
        /// whose seventh piece is non-empty is INACTIVE and keeps that piece as
        /// AllergyInactiveTimeStamp. A row of three or fewer pieces leaves the symptom list null.
        /// </summary>
        private RPMSAdverseViewModel BuildOneStub(string stubData)
        {
            var status = "ACTIVE";
            var pieces = stubData.Split('^');
            var id = pieces[0];

            List<string> symptoms = null;
            if (pieces.Length > 3)
            {
                symptoms = pieces[3].Split(';').Where(x => !string.IsNullOrWhiteSpace(x)).ToList();
                status = pieces.Length <= 6 || string.IsNullOrEmpty(pieces[6]) ? "ACTIVE" : "INACTIVE";
            }

            var inactiveTimestamp = "";
            if (pieces.Length > 6) inactiveTimestamp = pieces[6];
            return new RPMSAdverseViewModel
            {
                SignsSymptomNames = symptoms,
                AllergyId = id,
                IEN = id,
                AllergyInactiveTimeStamp = inactiveTimestamp,
                Status = status,
                IsRecordStub = true,
                CausativeAgent = "Loading..."
            };
        }

        private void FillWithDetails(RPMSAdverseViewModel item, DetailsMode detailsMode, Action finished = null)
        {
            // A stub without an IEN cannot be looked up, so this fails at once. An item that is
            // already filled returns immediately, so repeated calls do not refetch it.
            if (String.IsNullOrEmpty(item.IEN)) throw new ArgumentException("The provided RPMSAdverseViewModel does not have an IEN");
            if (!item.IsRecordStub) return;

            if (detailsMode == DetailsMode.Async)
            {
                RpcClient.BackgroundCallList("BEHOARCV DETAIL", x =>
                    {
                        ApplyDetailsRows(item, x);
                        LoadSignsSymptoms(item, detailsMode);
                        // finished runs once the asynchronous symptom lookup has been started, not
                        // once it has ended.
                        finished?.Invoke();
                    },
                    Context.Patient.Handle, item.IEN);
            }
            else if (detailsMode == DetailsMode.Sync)
            {
                var rows = AllergyRpcCalls.GetAllergyDetailRows(item.IEN);
                ApplyDetailsRows(item, rows);
                LoadSignsSymptoms(item, detailsMode);
                finished?.Invoke();
            }
        }

        private void LoadSignsSymptoms(RPMSAdverseViewModel item, DetailsMode detailsMode)
        {
            // Sync resolves symptoms from SignsSymptoms with a blocking call. Async resolves them
            // from the stub's SignsSymptomNames and clears IsRecordStub only in its callback. Any
            // other mode leaves the item a stub.
            if (detailsMode == DetailsMode.Sync)
            {
                item.SignsSymptomsObject = AllergyRpcCalls.GetSymptomIen(item.SignsSymptoms);
                item.IsRecordStub = false;
            }

            else if (detailsMode == DetailsMode.Async)
            {
                AllergyRpcCalls.GetSymptomIenAsync(item.SignsSymptomNames, records =>
                {
                    item.SignsSymptomsObject = records;
                    item.IsRecordStub = false;
                });
            }
        }

        public void Dispose()
        {
            CancelActiveAsyncRequests();
        }
    }
}
