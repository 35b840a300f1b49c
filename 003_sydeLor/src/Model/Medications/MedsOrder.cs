/*
 * Holds the header data of one order together with an optional MedicationModel. Assign copies the
 * header fields from another order, and Clear resets the same fields to empty strings, zeros and
 * false, except DCOriginalOrder. The group lookups load a group map through MedsRpcCalls on first
 * use and keep it in the instance. They then read one numbered piece of the matching entry: piece
 * 1 as a sequence number and piece 2 as a top-level name.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using sydeLor.Service;
using sydeLor.Service.Medications;
using BEHESigService;
using MSC.VC.Common;
using CDACommon.VueCentric;

#endregion

namespace sydeLor.Model.Medications
{
    public class MedsOrder
    {
        private IList<string> _uDGroupMap;

        public string ActionOn { get; set; }

        public TxSignState CanSign { get; set; }

        public string ChartRev { get; set; }

        public bool CIIOrdering { get; set; }

        public bool DCOriginalOrder { get; set; }

        public int DCType { get; set; }

        public int DGroup { get; set; }

        public string DGroupName { get; set; }

        public int DGroupSeq { get; set; }

        public string DigSigReq { get; set; }

        public string EditOf { get; set; }

        public int EnteredInError { get; set; }

        public string EventName { get; set; }

        public string EventPtr { get; set; }

        public bool Flagged { get; set; }

        public string ID { get; set; }

        /// <summary>
        /// Computed on every read by a service call with the order ID and the current patient's
        /// HRN. Nothing is cached.
        /// </summary>
        public string ImageURL { get { return MedsRpcCalls.GetPACSImageURL(ID, Context.Patient.HRN); } }

        public bool IsComplexOrder { get; set; }

        public bool IsIMO { get; set; }

        public string Location { get; set; }

        public bool Locked { get; set; }

        public MedicationModel Medication { get; set; }

        public int OEIN { get; set; }

        public string OrderLocIEN { get; set; }

        public string OrderLocName { get; set; }

        public string OrderTime { get; set; }

        public string OriginalID { get; set; }

        public string Package { get; set; }

        public string ParentID { get; set; }

        public long Provider { get; set; }

        public string ProviderName { get; set; }

        public bool Retrieved { get; set; }

        public bool Selected { get; set; }

        public int Signature { get; set; }

        public string StartTime { get; set; }

        public int Status { get; set; }

        public string StopTime { get; set; }

        public string Text { get; set; }

        public bool TreatAsIMOOrder { get; set; }

        public ValidationResult ValidationResultDEA { get; set; }

        public string VerClerk { get; set; }

        public string VerNurse { get; set; }

        public string XMLText { get; set; }

        public MedsOrder()
        {
            Medication = null;
            TreatAsIMOOrder = false;
        }

        public MedsOrder(MedicationModel medication)
        {
            // Keeps the given model by reference.
            Medication = medication;
            TreatAsIMOOrder = false;
        }

        /// <summary>
        /// Copies header and status fields only. Medication, CanSign, CIIOrdering, DCType,
        /// IsComplexOrder, IsIMO, TreatAsIMOOrder, OEIN, Locked, Selected, Package, OriginalID and
        /// ValidationResultDEA keep their current values.
        /// </summary>
        public void Assign(MedsOrder source)
        {
            ID = source.ID;
            DGroup = source.DGroup;
            OrderTime = source.OrderTime;
            StartTime = source.StartTime;
            StopTime = source.StopTime;
            Status = source.Status;
            Signature = source.Signature;
            VerNurse = source.VerNurse;
            VerClerk = source.VerClerk;
            ChartRev = source.ChartRev;
            Provider = source.Provider;
            ProviderName = source.ProviderName;
            DigSigReq = source.DigSigReq;
            XMLText = source.XMLText;
            Text = source.Text;
            DGroupSeq = source.DGroupSeq;
            DGroupName = source.DGroupName;
            Flagged = source.Flagged;
            Retrieved = source.Retrieved;
            EditOf = source.EditOf;
            ActionOn = source.ActionOn;
            EventPtr = source.EventPtr;
            EventName = source.EventName;
            Location = source.Location;
            EnteredInError = source.EnteredInError;
            DCOriginalOrder = source.DCOriginalOrder;
            OrderLocIEN = source.OrderLocIEN;
            OrderLocName = source.OrderLocName;
            ParentID = source.ParentID;
        }

        public void Clear()
        {
            ID = "";
            DGroup = 0;
            OrderTime = "";
            StartTime = "";
            StopTime = "";
            Status = 0;
            Signature = 0;
            VerNurse = "";
            VerClerk = "";
            ChartRev = "";
            Provider = 0;
            ProviderName = "";
            DigSigReq = "";
            XMLText = "";
            Text = "";
            DGroupSeq = 0;
            DGroupName = "";
            Flagged = false;
            Retrieved = false;
            EditOf = "";
            ActionOn = "";
            EventPtr = "";
            EventName = "";
            Location = "";
            EnteredInError = 0;
            // Unlike the other flags, this one is reset to true.
            DCOriginalOrder = true;
            OrderLocIEN = "";
            OrderLocName = "";
            ParentID = "";
        }

        /// <summary>
        /// Returns piece 1 of the group's entry as an int, or 0 when the group is unknown or the
        /// piece is not a number.
        /// </summary>
        public int SeqOfDGroup(int ien) { return Utility.StrToIntDef(GetGroupData(ien, 1), 0); }

        public string TopNameOfDGroup(int ien) { return GetGroupData(ien, 2); }

        /// <summary>
        /// Loads the map once per MedsOrder instance and reuses it afterwards. The Contains test
        /// matches a substring of "ien=", so 5 also passes for an entry containing "15=".
        /// ValueFromKey then does the lookup by key. An empty value gives "", and otherwise pc
        /// selects a piece of the value split on MFunctions.U.
        /// </summary>
        private string GetGroupData(int ien, int pc)
        {
            var result = "";

            if (_uDGroupMap == null)
            {
                _uDGroupMap = MedsRpcCalls.LoadDGroupMap();
            }
            if (_uDGroupMap.Any(x => x.Contains(ien + "=")))
            {
                var uDGroupData = MedsRpcCalls.ValueFromKey(_uDGroupMap, ien.ToString());
                if (!string.IsNullOrEmpty(uDGroupData)) result = uDGroupData.Piece(MFunctions.U, pc);
            }
            return result;
        }
    }
}
