/*
 * Fetches a patient's medication order list with the BEHORXFN GETRXS call and turns each
 * caret-delimited row beginning with "~" into a MedicationModel, keeping only rows whose status is
 * in the include list. Each kept order is then completed from a BEHORXCV DETAIL call, either in a
 * loop on the caller's thread or through an AsyncStubPopulator that reports back once the detail
 * requests finish. Detail filling may also consult an order-to-group map, built on first use from
 * two more calls. It may fall back to a single-order lookup when dates are missing. Results are
 * handed out as RPMSMedViewModel objects, and the cancel flag and the populator are the state
 * shared between a load and its later callbacks.
 */
using System;
using System.Collections.Generic;
using sydeLor.Model;
using sydeLor.Model.Medications;
using sydeLor.Util;
using sydeLor.ViewModel.Medications;
using MSC.VC.Common;
using MSC.VC.Common.Extensions;
using CDACommon.Service.Message;
using CDACommon.VueCentric;
using System.Linq;
using System.Threading;
using NORVOTRO.Model;

namespace sydeLor.Service.Medications
{
    /// <summary>
    /// One instance keeps its order-group map for its whole lifetime, so the map reflects the
    /// patient that was current when it was first built.
    /// </summary>
    public class RpmsMedicationDataProvider : IRecordDataProvider<RPMSMedViewModel>, IDisposable
    {
        /// <summary>
        /// Chooses how RetrieveAllAsync fills details: Synchronous and Background both run the
        /// detail calls inline before any callback, Asynchronous hands them to the populator, and
        /// any other value throws NotImplementedException.
        /// </summary>
        public RpcStrategy RpcMode { get; set; }

        public DataSegmentationMode RetrievalType { get; set; } = DataSegmentationMode.Incremental;

        /// <summary>
        /// Statuses that ShouldReturn accepts; rows with any other status are never turned into
        /// results.
        /// </summary>
        private static readonly string[] FILTER_INCLUDE_STATUS = { "ACTIVE", "ACTIVE/SUSP", "EXPIRED", "HOLD", "PENDING" };

        /// <summary>
        /// Holds the populator for the current asynchronous load so a new load or a cancel can
        /// dispose it; it is null until the first asynchronous load and again after a cancel.
        /// </summary>
        private AsyncStubPopulator<MedicationModel> _asyncStubPopulator = null;

        /// <summary>
        /// Checked by the asynchronous completion callback so a cancelled load reports nothing;
        /// reset to false at the start of every RetrieveAllAsync.
        /// </summary>
        private bool _cancelActiveRpcs = false;

        public void CancelActiveAsyncRequests()
        {
            // The flag is what stops a completion callback that still runs; disposing the
            // populator alone does not touch it.
            _cancelActiveRpcs = true;
            _asyncStubPopulator?.Dispose();
            _asyncStubPopulator = null;
        }

        public void Dispose()
        {
            CancelActiveAsyncRequests();
        }


        /// <summary>
        /// Blocking load: every kept order costs one detail call, made in list order, and each
        /// result is marked as not a stub. Rows not starting with "~" are skipped here, so their
        /// text is never appended to a SIG as it is in RetrieveAllAsync.
        /// </summary>
        public IEnumerable<RPMSMedViewModel> RetrieveAll(DetailsMode asyncDetails)
        {
            // 1. Get the Stubs
            var stubResults = RpcClient.CallList("BEHORXFN GETRXS", Context.Patient.Handle, 365);
            var ret = new List<RPMSMedViewModel>();

            foreach (var stubRow in stubResults)
            {
                if (!stubRow.StartsWith("~")) continue;

                var med = BuildOneStub(stubRow);

                if (ShouldReturn(med))
                {
                    FillWithDetails(med, DetailsMode.Sync);
                    var pillarMed = med.ToRpmsMedViewModel();
                    pillarMed.IsRecordStub = false;
                    ret.Add(pillarMed);
                }
            }
            return ret;

        }

        /// <summary>
        /// Appends a continuation row to the SIG of the order kept just before it. Outpatient and
        /// non-VA orders never take this text. Other orders take it only when the SIG already has
        /// content, the order is IV, or the row starts with a backslash. Example: an IV order with
        /// an empty SIG and the row "\in 50 ML" becomes "in 50 ML" after trimming, then "50 ML"
        /// once the leading "in " is cut.
        /// </summary>
        private void _extendDescriptionWithStubData(MedicationModel med, string stubLine)
        {
            if (med == null || string.IsNullOrEmpty(stubLine)) return;
            if (med.OrderType == OrderType.Outpatient || med.OrderType == OrderType.NonVA) return;

            if (string.IsNullOrEmpty(med.SIG) && med.OrderType != OrderType.IV && !stubLine.StartsWith("\\")) return;

            med.SIG = $"{med.SIG} {stubLine.TrimStart(new[]{'\\'})}".Trim();

            // Account for bug in the RPC that adds in "IN X UNIT" when it's
            // entirely redundant with the details - after all this we should
            // see very simply "X UNIT"
            if (med.OrderType == OrderType.IV && med.SIG.StartsWith("in "))
                med.SIG = med.SIG.Substring("in ".Length);

            while (med.SIG.Contains("  ")) med.SIG = med.SIG.Replace("  ", " ");
        }

        public void RetrieveAllAsync(SynchronizationContext context, Action<IList<RPMSMedViewModel>> stubsRetrieved, Action completed = null)
        {
            // Cleared so that a cancel from an earlier load does not suppress this load's
            // completion.
            _cancelActiveRpcs = false;
            // 1. Get the Stubs
            var stubResults = RpcClient.CallList("BEHORXFN GETRXS", Context.Patient.Handle, 365);
            var stubs = new List<MedicationModel>();
            // Tracks the last kept order so the continuation rows that follow attach to it; rows
            // before any kept order are dropped because _extendDescriptionWithStubData ignores a
            // null model.
            MedicationModel lastStubCreated = null;

            foreach (var stubRow in stubResults)
            {
                if (stubRow.StartsWith("~"))
                {
                    var med = BuildOneStub(stubRow);

                    if (ShouldReturn(med))
                    {
                        stubs.Add(med);
                        lastStubCreated = med;
                    }
                }
                else _extendDescriptionWithStubData(lastStubCreated, stubRow);
            }

            // With nothing to fill, both callbacks fire at once with an empty list, so callers are
            // never left waiting for a populator.
            if (stubs.Count == 0)
            {
                stubsRetrieved?.Invoke(new List<RPMSMedViewModel>());
                completed?.Invoke();
                return;
            }

            // Inline path: both callbacks run on this thread, and only after every detail call has
            // returned.
            if (RpcMode == RpcStrategy.Synchronous || RpcMode == RpcStrategy.Background)
            {
                var ret = new List<RPMSMedViewModel>();
                foreach (var stub in stubs)
                {
                    FillWithDetails(stub, DetailsMode.Sync);
                    ret.Add(stub.ToRpmsMedViewModel());
                }
                stubsRetrieved?.Invoke(ret);
                completed?.Invoke();
            }
            else if (RpcMode == RpcStrategy.Asynchronous)
            {
                // Select is lazy, so the requests are created as the populator enumerates them.
                // There is one per kept stub, and each carries its stub so the details are written
                // back to that same model.
                var requests = stubs.Select(x => new AsyncRpcRequest<MedicationModel>
                {
                    RpcName = "BEHORXCV DETAIL",
                    RpcArgs = new object[] { Context.Patient.Handle, x.RawMedId },
                    RpcType = AsyncRpcType.List,
                    StubObject = x
                });

                // A populator left from a previous load is disposed before it is replaced.
                _asyncStubPopulator?.Dispose();
                _asyncStubPopulator = new AsyncStubPopulator<MedicationModel>(FillWithDetails, () =>
                {
                    try
                    {
                        // A cancel between the start and the completion means the caller never
                        // hears back.
                        if (_cancelActiveRpcs) return;
                        stubsRetrieved?.Invoke(stubs.Select(x => x.ToRpmsMedViewModel()).ToList());
                        completed?.Invoke();
                    }
                    catch (Exception exception)
                    {
                        // Exceptions thrown by the caller's callbacks are shown through
                        // MessageService instead of propagating into the populator.
                        MessageService.ErrorMessage(exception, null);
                    }
                });
                _asyncStubPopulator.PerformRequests(requests);
            }
            else
                throw new NotImplementedException($"Unrecognized RPC Mode: {RpcMode}");
        }

        public RPMSMedViewModel RetrieveOne(string ien, DetailsMode asyncDetails)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Consumes lines from the front of orderData up to, but not including, the next line
        /// starting with "~" or "|". It strips each line's first character and joins the rest with
        /// dlm. Example: ["tLine one","tLine two","|","x&lt;a/&gt;"] with "\r\n" gives "Line
        /// one\r\nLine two" and leaves ["|","x&lt;a/&gt;"]. The list is changed in place, which is
        /// how SetMedsOrderFields keeps its position.
        /// </summary>
        private static string GetData(string dlm, List<string> orderData)
        {
            var result = "";
            while (orderData.Count > 0)
            {
                var item = orderData[0];
                if ("~|".Contains(item[0].ToString()))
                {
                    break;
                }

                result = result +
                         ((!string.IsNullOrEmpty(result))
                             ? dlm
                             : "") + item.Substring(1, item.Length - 1);
                orderData.RemoveAt(0);
            }

            return result;
        }

        /// <summary>
        /// Scans a copy of orderData for header lines starting with "~" and fills order from the
        /// first header whose ID matches anOrderID, or from any header when that ID is empty, then
        /// returns. Lines after the header become Text, and lines after a "|" line become XMLText.
        /// When nothing matches, order is left as it was and is not cleared.
        /// </summary>
        internal static void SetMedsOrderFields(MedsOrder order, IList<string> orderData, string anOrderID = "")
        {
            var od = orderData.ToList();

            while (od.Count > 0)
            {
                var line = od[0];
                od.RemoveAt(0);

                if (!line.StartsWith("~"))
                {
                    continue;
                }

                var s = MFunctions.Piece(line, MFunctions.U);
                s = s.Substring(1, s.Length - 1);

                if (!string.IsNullOrEmpty(anOrderID))
                {
                    // An ID without ';' matches a header ID that has one by the part before the
                    // ';': "123" accepts "123;1" but not "1234;1".
                    if (!anOrderID.Contains(';') && s.Contains(';'))
                    {
                        var base_shadow = s.Split(';');
                        if (base_shadow[0] != anOrderID) continue;

                    }
                    else
                    {
                        if (s != anOrderID) continue;
                    }
                }

                var text = GetData("\r\n", od);

                string xmlText;
                if (od.Count > 0 && od[0] == "|")
                {
                    od.RemoveAt(0);
                    xmlText = GetData("", od);
                }
                else
                    xmlText = "";

                // Cleared only after a match, so every field set below comes from this one header
                // line.
                order.Clear();
                order.ID = s;
                // Numeric fields fall back to 0 through StrToIntDef when empty or not numeric.
                order.DGroup = Utility.StrToIntDef(MFunctions.Piece(line, MFunctions.U, 2), 0);
                order.OrderTime = MFunctions.Piece(line, MFunctions.U, 3);
                order.StartTime = MFunctions.Piece(line, MFunctions.U, 4);
                order.StopTime = MFunctions.Piece(line, MFunctions.U, 5);
                order.Status = Utility.StrToIntDef(MFunctions.Piece(line, MFunctions.U, 6), 0);
                order.Signature = Utility.StrToIntDef(MFunctions.Piece(line, MFunctions.U, 7), 0);
                order.VerNurse = MFunctions.Piece(line, MFunctions.U, 8);
                order.VerClerk = MFunctions.Piece(line, MFunctions.U, 9);
                order.ChartRev = MFunctions.Piece(line, MFunctions.U, 15);
                order.Provider = Utility.StrToIntDef(MFunctions.Piece(line, MFunctions.U, 10), 0);
                order.ProviderName = MFunctions.Piece(line, MFunctions.U, 11);
                order.DigSigReq = MFunctions.Piece(line, MFunctions.U, 18);
                order.Flagged = (MFunctions.Piece(line, MFunctions.U, 13) == "1");
                order.Retrieved = true;

                // Location is now an IEN:Name format
                order.OrderLocIEN = MFunctions.Piece(MFunctions.Piece(line, MFunctions.U, 19), ":", 2);
                var tmpLoc = MFunctions.Piece(MFunctions.Piece(line, MFunctions.U, 19), ":", 1);
                order.OrderLocName = tmpLoc == "0;SC(" ? "Unknown" : tmpLoc;
                order.Text = text;
                order.XMLText = xmlText;
                // These two values are derived from DGroup by MedsOrder itself, so DGroup must
                // already be set.
                order.DGroupSeq = order.SeqOfDGroup(order.DGroup);
                order.DGroupName = order.TopNameOfDGroup(order.DGroup);

                // Location is now an IEN:Name format
                order.Location = MFunctions.Piece(line, MFunctions.U, 19);
                if (order.Location.Contains(":"))
                {
                    var locationTokens = order.Location.Split(':');
                    order.Location = locationTokens[0];
                }

                order.Location = Utility.MixedCase(order.Location);

                order.EnteredInError = 0;
                order.DCOriginalOrder = true;
                order.ParentID = "";
                return;
            }

        }

        private Dictionary<string, string> _orderGroupLookup;
        /// <summary>
        /// Built on first access and then reused, even when it is empty after an error, so the two
        /// calls behind it are not repeated on later fills.
        /// </summary>
        private Dictionary<string, string> OrderIdToGroupName =>
            _orderGroupLookup ?? (_orderGroupLookup = _buildOrderGroupLookup());

        /// <summary>
        /// Builds a map from order ID to group name in two steps. ORWORDG MAPSEQ lines map a group
        /// ID (the text before '=') to a name (the third caret piece). ORWORR AGET lines then give
        /// each order's ID and group ID. Orders whose group ID is absent from the first map are
        /// left out. Any exception shows a message and yields an empty map, so no clinic-order
        /// override is applied.
        /// </summary>
        private Dictionary<string, string> _buildOrderGroupLookup()
        {
            try
            {
                var rpcResult = RpcClient.CallList("ORWORDG MAPSEQ");
                var groupIenToName = new Dictionary<string, string>();
                foreach (var line in rpcResult)
                {
                    int eqIdx = line.IndexOf('=');
                    if (eqIdx == -1) continue;

                    groupIenToName[line.Substring(0, eqIdx)] = line.Piece(3, "^");
                }

                var orders = RpcClient.CallList("ORWORR AGET", Context.Patient.Handle, "2^0", 1, 0, 0);
                var idToName = new Dictionary<string, string>();
                foreach (var line in orders)
                {
                    // This key is compared with the "Order #" detail value in FillWithDetails.
                    string medIen = line.Piece(1, "^").Piece(";");
                    string groupIen = line.Piece(2, "^");

                    if (groupIenToName.TryGetValue(groupIen, out var groupName))
                        idToName[medIen] = groupName;
                }

                return idToName;
            }
            catch (Exception ex)
            {
                MessageService.ErrorMessage("Clinic Orders may be listed as Inpatient due to an error populating the order group lookup.", ex, "Error populating order lookup");
                return new Dictionary<string, string>();
            }
        }

        /// <summary>
        /// Splits a "~"-prefixed stub row on '^' and copies fields by fixed position, so the row
        /// must have at least 27 fields. IV and NV prefixes set the type directly. Otherwise the ID
        /// must contain ';', and the part after it picks Inpatient for "I" or "C" and Outpatient
        /// for anything else. Example: "~OP^12;O^..." gives OrderTypeStr "OP", PharmId "12" and
        /// Outpatient.
        /// </summary>
        private void ApplyStubData(MedicationModel med, string stubRow)
        {
            var orderData = stubRow.Split('^');
            med.OrderTypeStr = orderData[0].TrimStart('~');
            med.RawMedId = orderData[1];
            if (stubRow.StartsWith("~IV"))
            {
                med.OrderType = OrderType.IV;
                med.PharmId = orderData[1]; // IV IENs are in a different file and the pharmId is meaningless
            }
            else if (stubRow.StartsWith("~NV"))
            {
                med.OrderType = OrderType.NonVA;
                med.PharmId = orderData[1]; // Non-VA meds don't have IENs
            }
            else
            {
                var medIdData = orderData[1].Split(new[] {';'});
                if (medIdData[1] == "I" || medIdData[1] == "C")
                {
                    med.OrderType = OrderType.Inpatient;
                    med.PharmId = medIdData[0];
                }
                else
                {
                    med.OrderType = OrderType.Outpatient;
                    med.PharmId = medIdData[0];
                }
            }

            med.Name = orderData[2];
            med.StopDate = orderData[4];
            // Counts that do not parse leave the model's existing values in place instead of
            // failing the row.
            if (int.TryParse(orderData[5], out var refills))
            {
                med.Refills = refills;
            }

            med.TotalDose = orderData[6];
            med.UnitDose = orderData[7];
            med.Ien = orderData[8];
            med.Status = orderData[9];
            med.LastFill = DateFunctions.FMDateStrToDate(orderData[10]);
            if (int.TryParse(orderData[11], out var daysSupply))
            {
                med.DaysSupply = daysSupply;
            }
            if (int.TryParse(orderData[12], out var quantity))
            {
                med.Quantity = quantity;
            }
            med.IsChronicMedication = (orderData[13] == "1");
            med.IssueDate = DateFunctions.FMDateStrToDate(orderData[14]);
            med.RxNum = orderData[15];
            if (!string.IsNullOrEmpty(orderData[16]))
            {
                // The provider field is split on '~' into a StringId; when it is empty, Provider
                // stays unset.
                med.Provider = new StringId(orderData[16].Split('~'));
            }
            med.StatusReason = orderData[17];
            med.DEA = orderData[18];
            med.Site = orderData[19];
            med.ClinicalIndicator = new ClinicalIndicator { NarrativeText = orderData[20] };
            med.DispenseAsWritten = orderData[21] == "1";
            med.OrderAction = orderData[22];

            med.NDC = orderData[23];
            med.RxNorm = orderData[24];
            med.Process = orderData[25];
            med.ExternalPharmacy = orderData[26];
        }

        private MedicationModel BuildOneStub(string stubData)
        {
            var ret = new MedicationModel();
            ApplyStubData(ret, stubData);
            return ret;
        }

        /// <summary>
        /// Works from a label-to-value lookup built from the detail lines. That lookup is stored on
        /// the model, with the stub's clinical indication added under Indication. A SIG already set
        /// from continuation rows wins; otherwise the detail Sig is used. When both are empty on a
        /// non-IV order, a SIG is assembled from total dose, route and schedule, separated by
        /// single spaces.
        /// </summary>
        private void FillWithDetails(MedicationModel med, IEnumerable<string> lines)
        {
            var detailsLookup = lines.ConsolidateMedDetails(":", " ");

            // Stash the hash for anything that might be interested in the RPC
            // results directly
            med.DetailsLookup = detailsLookup;

            // Pull up a few details that seemed dependable
            detailsLookup["Indication"] = med.ClinicalIndicator?.DisplayText;
            var detailSig = detailsLookup["Sig"];
            var detailSchedule = detailsLookup["Schedule"];
            var detailStartDate = detailsLookup["Start Date"];
            var detailRoute = detailsLookup["Route"];
            var detailOrderNum = detailsLookup["Order #"];
            var detailTotalDose = detailsLookup["Total Dose"];
            var detailRefillsRemaining = detailsLookup["Refills Remaining"];
            var detailQuantity = detailsLookup["Quantity"];
            if (med.OrderType == OrderType.IV) { }
            else if (string.IsNullOrEmpty(detailSig) && string.IsNullOrEmpty(med.SIG))
            {
                // Example: total dose "2 TABLET", route "ORAL" and schedule "BID" give the
                // upper-cased DecimalToWords text for 2, followed by "(2) TABLET ORAL BID".
                if (!string.IsNullOrEmpty(detailTotalDose))
                {
                    var doseTokens = detailTotalDose.Split(' ');
                    if (double.TryParse(doseTokens[0], out var doseValue))
                        detailTotalDose = detailTotalDose.Replace(doseTokens[0],
                            MedsOrderValidation.DecimalToWords(doseValue).ToUpper() + " (" + doseTokens[0] + ")");
                }
                med.SIG = $"{detailTotalDose}{(string.IsNullOrEmpty(detailTotalDose) ? "" : " ")}{detailRoute}{(string.IsNullOrEmpty(detailRoute) ? "" : " ")}{detailSchedule}";
            }
            else if (string.IsNullOrEmpty(med.SIG))
                med.SIG = detailSig;
            if (!string.IsNullOrEmpty(detailSchedule))
                med.Schedule = new Schedule { Name = detailSchedule };
            // Detail values replace stub values only when they parse; otherwise start date,
            // Refills and Quantity stay as they were.
            if (DateTime.TryParse(detailStartDate, out var startDate))
                med.StartDate = startDate;
            if (int.TryParse(detailRefillsRemaining, out var refillsRemaining))
                med.Refills = refillsRemaining;
            if (double.TryParse(detailQuantity, out var quantity))
                med.Quantity = quantity;

            med.OrderId = detailOrderNum;

            // Only inpatient and IV orders with an order number consult the group map, which
            // builds it on first use. Only a group named Clinic Orders, compared with EqualsI,
            // changes the model, setting the group name and the CO mnemonic override.
            if ((med.OrderType == OrderType.Inpatient || med.OrderType == OrderType.IV) && !string.IsNullOrEmpty(med.OrderId))
            {
                if (OrderIdToGroupName.TryGetValue(med.OrderId, out var groupName))
                {
                    if (groupName.EqualsI("Clinic Orders"))
                    {
                        med.OrderGroupName = groupName;
                        med.OrderGroupMnemonicOverride = "CO";
                    }
                }
            }
            // if these are missing, it likely means the med was recently entered - and
            // hangs around in the "list" RPC until the day after its entry date
            if ((!med.StartDate.HasValue || string.IsNullOrEmpty(med.StopDate)) && !string.IsNullOrEmpty(med.OrderId))
            {
                var x = MedsRpcCalls.GetMedsOrderByIFN(med.OrderId);
                var order = new MedsOrder();
                SetMedsOrderFields(order, x, med.OrderId);

                if (!med.StartDate.HasValue && !string.IsNullOrEmpty(order.StartTime))
                    med.StartDate = DateFunctions.FMDateToDate(Convert.ToDouble(order.StartTime));
                else if (!med.StartDate.HasValue && !string.IsNullOrEmpty(order.OrderTime))
                    med.StartDate = DateFunctions.FMDateToDate(Convert.ToDouble(order.OrderTime));

                if (string.IsNullOrEmpty(med.StopDate) && !string.IsNullOrEmpty(order.StopTime))
                    med.StopDate = DateFunctions.FMDateToDate(Convert.ToDouble(order.StopTime)).ToString();
            }
        }

        /// <summary>
        /// Makes the detail call on the calling thread and hands the returned lines to the overload
        /// above.
        /// </summary>
        private void FillWithDetails(MedicationModel med, DetailsMode detailsMode)
        {
            var medDetails = RpcClient.CallList("BEHORXCV DETAIL", Context.Patient.Handle, med.RawMedId);

            FillWithDetails(med, medDetails);
        }

        /// <summary>
        /// An order is kept only when its status equals one of FILTER_INCLUDE_STATUS under EqualsI.
        /// </summary>
        private bool ShouldReturn(MedicationModel med)
            => FILTER_INCLUDE_STATUS.Any(x => x.EqualsI(med.Status));
    }
}
