/*
 * Holds one row of a merged medication list for display: the unprefixed properties describe one
 * medication and the Source-prefixed properties describe its counterpart from the source, so a row
 * can show both side by side. Every property is a plain string with no parsing, validation or
 * change notification, so any field may be null and values should be complete before the row is
 * bound.
 */
using sydeLor.Service;

namespace sydeLor.ViewModel
{
    public class MergedMedicationViewModel
    {
        private string _type;
        public string MedicationType
        {
            get { return _type; }
            set { _type = value; }
        }
        private string _name;
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }
        private string _med;
        public string Medication
        {
            get { return _med; }
            set { _med = value; }
        }
        private string _schedule;
        public string Schedule
        {
            get { return _schedule; }
            set { _schedule = value; }
        }
        /// <summary>
        /// Sig and Instructions are separate fields; nothing here derives one from the other.
        /// </summary>
        private string _sig;
        public string Sig
        {
            get { return _sig; }
            set { _sig = value; }
        }
        private string _instructions;
        public string Instructions
        {
            get { return _instructions; }
            set { _instructions = value; }
        }
        /// <summary>
        /// Quantity and refills stay strings, so blank or non-numeric values pass through unchanged
        /// and any arithmetic must parse them first.
        /// </summary>
        private string _qty;
        public string Qty
        {
            get { return _qty; }
            set { _qty = value; }
        }
        private string _refillsRemaining;
        public string RefillsRemaining
        {
            get { return _refillsRemaining; }
            set { _refillsRemaining = value; }
        }
        private string _status;
        public string Status
        {
            get { return _status; }
            set { _status = value; }
        }
        /// <summary>
        /// Kept as a string, so the order number is held exactly as given.
        /// </summary>
        private string _orderNum;
        public string OrderNum
        {
            get { return _orderNum; }
            set { _orderNum = value; }
        }
        private string _route;
        public string Route
        {
            get { return _route; }
            set { _route = value; }
        }
        private string _actions;
        public string Actions
        {
            get { return _actions; }
            set { _actions = value; }
        }
        /// <summary>
        /// From here the Source-prefixed properties mirror the fields above for the other side of
        /// the row: Name pairs with SourceName, Medication with SourceMedication, and so on, while
        /// SourceDescription and the three code fields have no unprefixed match.
        /// </summary>
        private string _srcName;
        public string SourceName
        {
            get { return _srcName; }
            set { _srcName = value; }
        }

        private string _srcMed;
        public string SourceMedication
        {
            get { return _srcMed; }
            set { _srcMed = value; }
        }
        private string _srcDescription;
        public string SourceDescription
        {
            get { return _srcDescription; }
            set { _srcDescription = value; }
        }
        /// <summary>
        /// SourceCode is read together with SourceCodeSystem and SourceCodeSystemName, which
        /// identify the coding system the code belongs to.
        /// </summary>
        private string _srcCode;
        public string SourceCode
        {
            get { return _srcCode; }
            set { _srcCode = value; }
        }
        private string _srcCodeSystem;
        public string SourceCodeSystem
        {
            get { return _srcCodeSystem; }
            set { _srcCodeSystem = value; }
        }
        private string _srcCodeSystemName;
        public string SourceCodeSystemName
        {
            get { return _srcCodeSystemName; }
            set { _srcCodeSystemName = value; }
        }
        private string _srcSig;
        public string SourceSig
        {
            get { return _srcSig; }
            set { _srcSig = value; }
        }
        private string _srcRoute;
        public string SourceRoute
        {
            get { return _srcRoute; }
            set { _srcRoute = value; }
        }
        private string _srcActions;
        public string SourceActions
        {
            get { return _srcActions; }
            set { _srcActions = value; }
        }
        private string _srcStatus;
        public string SourceStatus
        {
            get { return _srcStatus; }
            set { _srcStatus = value; }
        }
        /// <summary>
        /// Free text for the row's expanded details, independent of every other property; nothing
        /// here builds it.
        /// </summary>
        private string _rowDetails;
        public string RowDetails
        {
            get { return _rowDetails; }
            set { _rowDetails = value; }
        }
    }
}
