/*
 * Gathers the fixed values that the medication-order code shares: short action and dialog codes,
 * and integer codes for order actions, change records, signature needs, statuses and roles. It
 * also holds the titles and texts of user messages. Everything is a compile-time constant grouped
 * in nested classes, except the locking-code array, which is a static field read at run time.
 * Titles in MessageTitles pair with texts in Messages by name suffix, as TC_NO_HOLD with
 * TX_NO_HOLD. Many texts are fragments meant to be joined with order text, reasons or numbers.
 */
namespace sydeLor.ViewModel
{
    /// <summary>
    /// The class is static, so it cannot be instantiated. Its const members are copied into every
    /// caller at compile time, so changing one requires rebuilding every assembly that uses it,
    /// while the array below is read live.
    /// </summary>
    public static class MedsOrderConstants
    {
        /// <summary>
        /// These name the two values of a source flag: false reads as FROM_SELF and true as
        /// FROM_SERVER. A bool that is never set defaults to false, so it counts as FROM_SELF.
        /// </summary>
        public const bool FROM_SELF = false;
        public const bool FROM_SERVER = true;

        /// <summary>
        /// Each code here is also an OrderActionCodes value: HD hold, RL release from hold, RN
        /// renew, DC discontinue, XX change. A test such as Array.IndexOf(OrderLockingActionCodes,
        /// code) &gt;= 0 is true for "HD" and false for "NW". String equality is ordinal and
        /// case-sensitive, so "hd" does not match.
        /// </summary>
        public static string[] OrderLockingActionCodes =
        {
            "HD",
            "RL",
            "RN",
            "DC",
            "XX"
        };

        #region "Constants: Dialog Definition Records"

        /// <summary>
        /// PSI is a prefix of PSIV, so a StartsWith test for INPATIENT would also accept IV;
        /// compare the whole code.
        /// </summary>
        public class DialogDefinitions
        {
            public const string LAB_RESULTS = "LR"; // lab results
            public const string INPATIENT = "PSI"; // inpatient meds
            public const string OUTPATIENT = "PSO"; // outpatient meds
            public const string NON_VA = "PSH"; // non-VA meds
            public const string IV = "PSIV"; // IV meds 
        }

        #endregion "Constants: Dialog Definition Records"

        /// <summary>
        /// Integer codes for what is being done to an order. They are not consecutive (0 to 5, then
        /// 9 to 12, then 99), so they cannot index a dense array or be checked with one range test.
        /// Compare against the named constants instead.
        /// </summary>
        public static class ActionsForOrders
        {
            /// <summary>
            /// ORDER_NEW is 0, the default of an int, so an action field that is never set reads as
            /// a new order.
            /// </summary>
            public const int ORDER_NEW = 0;
            public const int ORDER_DC = 1;  
            public const int ORDER_RENEW = 2;
            public const int ORDER_HOLD = 3;
            public const int ORDER_EDIT = 4;
            public const int ORDER_COPY = 5;
            public const int ORDER_QUICK = 9;
            public const int ORDER_ACT = 10;
            public const int ORDER_SIGN = 11;
            public const int ORDER_CPLXRN = 12;
            public const int ORDER_RRMAP = 99;
        }
        #region "Constants: Changes object types"

        /// <summary>
        /// Integer tags for kinds of change record, spaced apart as 10, 12, 15, 18, 20 and 30.
        /// Their values overlap other groups here; CH_DOC and ORDER_ACT are both 10, so a bare
        /// number does not tell which group it came from.
        /// </summary>
        public static class ChangesObjectTypes
        {
            public const int CH_DOC = 10; //Document definition
            public const int CH_SUM = 12; //Text that will be displayed in the order list
            public const int CH_CON = 15; //Consults
            public const int CH_SUR = 18; //Surgery
            public const int CH_ORD = 20; //Order
            public const int CH_PCC = 30; //Health Factors, Immunizatons, Exams, Skin Test, POVs
        }
        #endregion "Constants: Changes object types"

        #region "Constants: Changes signature requirements"

        /// <summary>
        /// CH_SIGN_NA is 0, the int default, so a requirement that is never assigned reads as not
        /// applicable rather than yes or no. YES and NO are 1 and 2, not a bool, so they cannot be
        /// tested as true and false.
        /// </summary>
        public static class ChangesSigRequirements
        {
            public const int CH_SIGN_YES = 1; //signature required
            public const int CH_SIGN_NO = 2;  //signature not required
            public const int CH_SIGN_NA = 0;  //not applicable
        }
        #endregion "Constants: Changes signature requirements"

        #region "Constants: DC Record types"

        /// <summary>
        /// Kinds of DC record, numbered from 1; a value of 0, such as an unset int, matches none of
        /// them.
        /// </summary>
        public static class DCTypes
        {
            public const int DCT_NEWORDER = 1;
            public const int DCT_DELETION = 2;
            public const int DCT_NEWSTATUS = 3;
        }
        #endregion "Constants: DC Record types"


        #region "Constants: Message Titles"

        /// <summary>
        /// Window titles for message boxes. Most TC_ names here have a TX_ text in Messages with
        /// the same suffix; for example TC_NO_DC goes with TX_NO_DC and TC_NO_SIGN with TX_NO_SIGN.
        /// </summary>
        public static class MessageTitles
        {
            public const string TC_NO_HOLD = "Unable to Hold";
            public const string TC_NO_UNHOLD = "Unable to Release from Hold";
            public const string TC_NO_DC = "Unable to Discontinue";
            public const string TC_NO_CV = "Unable to Change Release Event";
            public const string TC_NO_ALERT = "Unable to Set Alert";
            public const string TC_NO_FLAG = "Unable to Flag Order";
            public const string TC_NO_UNFLAG = "Unable to Unflag Order";
            public const string TC_NO_SIGN = "Unable to Sign Order";
            public const string TC_NO_REL = "Unable to be Released to Service";
            /// <summary>
            /// Holds the same text as TC_NO_MANREL below, so comparing a title string against
            /// either constant matches both cases.
            /// </summary>
            public const string TC_NO_CHART = "Unable to Release Orders";
            public const string TC_NO_CPLT = "Unable to Complete";
            public const string TC_NO_MANREL = "Unable to Release Orders";
            public const string TC_NO_VERIFY = "Unable to Verify";
            public const string TC_NO_CMNT = "Unable to Edit Comments";
            public const string TC_NO_RENEW = "Unable to Renew Order";
            public const string TC_NOSEL = "No Orders Selected";
            public const string TC_NOCHG_VIEW = "Order View Restriction";
            public const string TC_DELAY = "Ordering Information";
            public const string TC_BAD_TYPE = "Unsupported Ordering Item";
            public const string TC_VWSAVE = "Save Default Order View";
            public const string TC_PROV_LOC = "Incomplete Information";
            public const string TC_PROV_KEY = "PROVIDER Key Required";
            public const string TC_NOKEY = "Insufficient Authorization";
            public const string TC_BADKEYS = "Conflicting Keys";
            /// <summary>
            /// TC_NO_LOCK and TC_NOLOCK differ in name only by an underscore but carry different
            /// text ("Unable to Lock" against "Unable to Lock Order"), so check which one is meant.
            /// </summary>
            public const string TC_NO_LOCK = "Unable to Lock";
            public const string TC_DISABLED = "Item Disabled";
            public const string TC_STOP_SET = "Interupt order set";
            public const string TC_DLG_REJECT = "Unable to Order";
            public const string TC_NOFORM = "Missing Form ID";
            public const string TC_DLG_ERR = "Dialog Error";
            public const string TC_NO_SAVE_QO = "Save as Quick Order";
            public const string TC_NO_EDIT_QO = "Edit Common List";
            public const string TC_NO_QUICK = "Save/Edit Quick Orders";
            public const string TC_NO_COPY = "Unable to Copy Order";
            public const string TC_NO_CHANGE = "Unable to Change Order";
            public const string TC_NO_XFER = "Unable to Transfer Order";
            public const string TC_NOLOCK = "Unable to Lock Order";
            public const string TC_NO_DEA = "DEA# Required";
            public const string TC_IMO_ERROR = "Inpatient medication order on outpatient authorization required";
            public const string TC_IMO_WARNING = "IMO Warning";
            public const string TC_EVTDEL_DIET_CONFLICT = "Possible delayed order conflict";
            public const string TC_NO_CII = "CII ordering disabled";
            public const string TC_INPT_WARN = "Inpatient Drug Warning";
            public const string TC_ORD_CHK = "Order Checking - Source: Veterans Health Administration";
            public const string TC_RNW_ORDR = "Renew Order";
            public const string TC_DC_ORDR = "Discontinue / Cancel Orders";
            public const string TC_ORDERCHECKS = "Order Checks";
            public const string TC_NO_SAVE = "Unable to Save Order";
            public const string TC_NO_FORM_ALT = "No Formulary Alternatives";
        }
        #endregion "Constants: "

        #region "Constants: Messages"

        /// <summary>
        /// Message bodies. Many are fragments rather than whole sentences: the "- cannot ..." texts
        /// open with two line breaks and close with "Reason: ", so they are joined as order text,
        /// then fragment, then reason. For example, "&lt;order&gt;" + TX_NO_DC + "&lt;why&gt;"
        /// shows the order, a blank line, "- cannot be discontinued.", a blank line, then "Reason:
        /// &lt;why&gt;".
        /// </summary>
        public static class Messages
        {
            /// <summary>
            /// TX_NO_HOLD has two spaces after "Reason:" where the others have one, so its reason
            /// sits one column further right.
            /// </summary>
            public const string TX_NO_HOLD = "\r\n\r\n- cannot be placed on hold.\r\n\r\nReason:  ";
            public const string TX_NO_UNHOLD = "\r\n\r\n- cannot be released from hold.\r\n\r\nReason: ";
            public const string TX_NO_DC = "\r\n\r\n- cannot be discontinued.\r\n\r\nReason: ";
            /// <summary>
            /// TX_NO_CV and TX_NO_REL open with a single line break and a capitalised sentence
            /// instead of "- cannot", so the sentence follows the order text on the next line with
            /// no blank line between.
            /// </summary>
            public const string TX_NO_CV = "\r\nThe release event cannot be changed.\r\n\r\nReason: ";
            public const string TX_NO_ALERT = "\r\n\r\n- cannot be set to send an alert.\r\n\r\nReason: ";
            public const string TX_NO_FLAG = "\r\n\r\n- cannot be flagged.\r\n\r\nReason: ";
            public const string TX_NO_UNFLAG = "\r\n\r\n- cannot be unflagged.\r\n\r\nReason: ";
            public const string TX_NO_SIGN = "\r\n\r\n- cannot be signed.\r\n\r\nReason: ";
            public const string TX_NO_REL = "\r\nCannot be released to the service(s).\r\n\r\nReason: ";
            public const string TX_NO_CHART = "\r\n\r\n- cannot be marked \"Signed on Chart\".\r\n\r\nReason: ";
            public const string TX_NO_CPLT = "\r\n\r\n- cannot be completed.\r\n\r\nReason: ";
            /// <summary>
            /// A whole sentence with no "Reason: " tail, so it is shown as it stands rather than
            /// joined to order text.
            /// </summary>
            public const string TX_NO_MANREL = "You are not authorized to manually release delayed orders.";
            public const string TX_NO_VERIFY = "\r\n\r\n- cannot be verified.\r\n\r\nReason: ";
            public const string TX_NO_CMNT = "\r\n\r\n- cannot have comments edited.\r\n\r\nReason: ";
            /// <summary>
            /// Reads "cannot be changed", the same wording as TX_NO_CHANGE, so the renew and change
            /// fragments produce identical text.
            /// </summary>
            public const string TX_NO_RENEW = "\r\n\r\n- cannot be changed.\r\n\r\nReason: ";
            public const string TX_LOC_PRINT = "The selected location will be used to determine where orders are printed.";
            public const string TX_REL_LOC = "A location must be selected to release orders.";
            public const string TX_CHART_LOC = "A location must be selected to mark orders as signed on chart.";
            /// <summary>
            /// TX_NOSEL ends in a line break without finishing its sentence, unlike the _ACT, _PROC
            /// and _SIGN variants below. Any text appended to it starts on the next line, as those
            /// three continue after their own break.
            /// </summary>
            public const string TX_NOSEL = "No orders are highlighted.  First, highlight the orders\r\n";
            public const string TX_NOSEL_ACT = "No orders are highlighted.  First, highlight the orders\r\non which you wish to act.";
            public const string TX_NOSEL_PROC = "No orders are highlighted.  First, highlight the orders\r\nyou wish to process.";
            public const string TX_NOSEL_SIGN = "No orders are highlighted.  First, highlight the orders\r\nyou wish to sign.";
            public const string TX_NOCHG_VIEW = "The view of orders may not be changed while an ordering dialog is\r\nactive for an event-delayed order.";
            /// <summary>
            /// TX_DELAY1 and TX_DELAY below hold the same text and end in a space, so whatever is
            /// appended follows directly after "for ".
            /// </summary>
            public const string TX_DELAY1 = "Now writing orders for ";
            public const string TX_EVTDEL = "There are no orders tied to this event, would you like to cancel it";
            public const string TX_BAD_TYPE = "This item is a type that is not supported in the graphical interface.";
            /// <summary>
            /// TX_VWSAVE1 and TX_VWSAVE2 bracket a view description: TX_VWSAVE1 + view + TX_VWSAVE2
            /// puts the view in its own paragraph between the opening line and the closing
            /// question.
            /// </summary>
            public const string TX_VWSAVE1 = "The current order view is: \r\n\r\n";
            public const string TX_VWSAVE2 = "\r\n\r\nDo you wish to save this as your default view";
            /// <summary>
            /// TX_CMPTEVT begins with a space and has no subject, so a name goes in front:
            /// "&lt;event&gt;" + TX_CMPTEVT reads "&lt;event&gt; occurred since you started writing
            /// delayed orders...".
            /// </summary>
            public const string TX_CMPTEVT = " occurred since you started writing delayed orders. The orders that were entered and signed have now been released. Any unsigned orders will be released immediately upon signature. \r\n\r\nTo write new delayed orders for this event you need to select Delayed Orders again from the Orders screen and select the desired event. Orders delayed to this same event will remain delayed until the event occurs again.";
            public const string TX_CMPTEVT1 = "Orders will now be switched to the Active Orders view. If you wish to continue to write active orders for this patient, close this dialog and continue as usual.";
            public const string TX_SS_PROC = "The orders that had been selected were not available for\r\nSureScripts processing and have been deselected.";
            public const string TX_PROV_LOC = "A provider and location must be selected before entering orders.";
            public const string TX_PROV_KEY = "The provider selected for this encounter must\r\nhold the PROVIDER key to enter orders.";
            /// <summary>
            /// TX_NOKEY_MSG is an opening ending in a space. TX_NOKEY_PRV, _ANY and _BAD each
            /// repeat that opening in full, so they stand alone rather than being appended to it.
            /// </summary>
            public const string TX_NOKEY_MSG = "The user selected for this encounter ";
            public const string TX_NOKEY_PRV = "The user selected for this encounter must hold the PROVIDER key to enter orders.";
            public const string TX_NOKEY_ANY = "The user selected for this encounter has no authorization to enter orders.";
            public const string TX_NOKEY_BAD = "The user selected for this encounter has conflicting security keys for order entry authorization.";
            public const string TX_NOKEY_LSE = "Holders of the ORELSE security key are not permitted to enter orders.";
            public const string TX_NOKEY_MAS = "Holders of the OREMAS security key are not permitted to enter orders.";
            public const string TX_BADKEYS = "You have two or more mutually exclusive order entry keys (ORES, ORELSE, or OREMAS).\r\nThis must be resolved before you can take actions on orders.";
            public const string TX_DELAY = "Now writing orders for ";
            public const string TX_DELAY2 = "\r\n\r\n(To write orders for current release rather than delayed release,\r\nclose the next window and select Active Orders from the View Orders pane.)";
            public const string TX_STOP_SET = "Do you want to stop entering the current set of orders?";
            public const string TX_NOFORM = "This selection does not have an associated windows form.";
            public const string TX_DLG_ERR = "An order dialog is already open.  You must close it before continuing with this operation.";
            public const string TX_NO_SAVE_QO = "An ordering dialog must be active to use this action.";
            public const string TX_NO_EDIT_QO = "An ordering dialog must be active to use this action.";
            public const string TX_NO_QUICK = "This ordering dialog does not support quick orders.";
            public const string TX_CANT_SAVE_QO = "This order contains TIU objects, which may result in patient-specific\r\ninformation being included in the order.  For this reason, it may not\r\nbe saved as a personal quick order for later reuse.";
            public const string TX_NO_COPY = "\r\n\r\n- cannot be copied.\r\n\r\nReason: ";
            public const string TX_NO_CHANGE = "\r\n\r\n- cannot be changed.\r\n\r\nReason: ";
            public const string TX_ONHOLD = "The preceding order has been put on-hold, do you still want to continue";
            public const string TX_COMPLEX = "You can not take this action on a complex medication.\r\nYou must enter a new order.";
            public const string TX_NO_DEA = "Provider must have a DEA# to change this order";
            /// <summary>
            /// Begins with ": ", so a label goes in front; "&lt;label&gt;" + TX_NOINPT gives
            /// "&lt;label&gt;: You cannot place inpatient medication orders...".
            /// </summary>
            public const string TX_NOINPT = ": You cannot place inpatient medication orders from a clinic location for selected patient.";
            /// <summary>
            /// TX_IMO_WARNING1 and TX_IMO_WARNING2 bracket one word: TX_IMO_WARNING1 + word +
            /// TX_IMO_WARNING2 reads "You are &lt;word&gt; Clinic Orders. The New orders...".
            /// </summary>
            public const string TX_IMO_WARNING1 = "You are ";
            public const string TX_IMO_WARNING2 = " Clinic Orders. The New orders will be saved as Clinic Orders and MAY NOT be available in BCMA";
            public const string TX_EVTDEL_DIET_CONFLICT = "Have you done either of the above?";
            public const string TX_NO_CII = "This facility has disabled the ordering of CII medications.";
            public const string TX_NO_RNW_CLOZ = "Cannot renew Clozapine orders";
            public const string TX_NO_RNW_INPTLOC = "You cannot renew inpatient medication order on a clinic location for selected inpatient.";
            public const string TX_NO_RNW_INVSCH = "The order contains invalid schedule and can not be renewed.";
            public const string TX_NO_CHG_INVSCH = "The order contains invalid schedule and can not be changed to event delayed order.";
            public const string TX_ENTER_IN_ERROR = "This order has been mark as Entered in error.";
            public const string TX_MUST_BE_SIGNED = "Need to be signed first.";
            /// <summary>
            /// Carries a %s marker rather than a {0} slot, so string.Format leaves it untouched;
            /// the word has to be put in by replacing "%s" in the text.
            /// </summary>
            public const string TX_BAD_IMO = "You cannot %s the clinical medication order.";
            /// <summary>
            /// Begins with a caret-delimited field ahead of the readable sentence and ends with
            /// "The error is: ", so the error text is appended; code that shows the string
            /// unchanged also shows the carets.
            /// </summary>
            public const string TX_SAFEMED_DISABLED = "^4^Warning: The SafeMed service is unavailable, resulting in some order checks being disabled.  The error is: ";
            /// <summary>
            /// The ORD and ORDS texts are singular and plural pairs for renew and discontinue: one
            /// order takes TX_RNW_ORD or TX_DC_ORD, and more than one takes the ORDS form.
            /// </summary>
            public const string TX_RNW_ORD = "The following order will be renewed:";
            public const string TX_RNW_ORDS = "The following orders will be renewed:";
            public const string TX_DC_ORD = "The following order will be discontinued:";
            public const string TX_DC_ORDS = "The following orders will be discontinued:";
            public const string TX_NO_SNOMD = "SNOMED Service is not running.";
            /// <summary>
            /// Ends in two line breaks, so reasons appended after it start below a blank line.
            /// </summary>
            public const string TX_NO_SAVE = "This order cannot be saved for the following reason(s):\r\n\r\n";
            public const string TX_NO_PROVIDER = "A provider who is authorized to write orders must be identified.";
            public const string TX_NO_MED = "Medication must be selected.";
            public const string TX_NO_SEQ = "Missing one or more conjunction.";
            public const string TX_NO_DOSE = "Dosage must be entered.";
            public const string TX_DOSE_NUM = "Dosage may not be numeric only";
            /// <summary>
            /// TX_DOSE_LEN allows exactly 60 characters ("may not exceed"), while TX_SCH_LEN's
            /// "less than 70" excludes 70, so by its wording 69 is the longest schedule. These
            /// limits, like 210 and 140 below, exist only as words in the strings; no numeric
            /// constant here carries them.
            /// </summary>
            public const string TX_DOSE_LEN = "Dosage may not exceed 60 characters";
            public const string TX_NO_ROUTE = "Route must be entered.";
            public const string TX_NF_ROUTE = "Route not found in the Medication Routes file.";
            public const string TX_NO_SCHED = "Schedule must be entered.";
            public const string TX_NO_PHARM = "A pharmacy must be selected.";
            public const string TX_NO_PICK = "A method for picking up the medication must be entered.";
            /// <summary>
            /// Ends in "0 through " with no full stop, so the upper bound is appended:
            /// TX_RNG_REFILL + 5 gives "...in the range of 0 through 5".
            /// </summary>
            public const string TX_RNG_REFILL = "The number of refills must be in the range of 0 through ";
            public const string TX_SCH_QUOTE = "Schedule must not have quotemarks in it.";
            public const string TX_SCH_MINUS = "Schedule must not have a dash at the beginning.";
            public const string TX_SCH_SPACE = "Schedule must have only one space in it.";
            public const string TX_SCH_LEN = "Schedule must be less than 70 characters.";
            public const string TX_SCH_PRN = "Schedule cannot include PRN - use Comments to enter PRN.";
            public const string TX_SCH_ZERO = "Schedule cannot be Q0";
            public const string TX_SCH_LSP = "Schedule may not have leading spaces.";
            public const string TX_SCH_NS = "Unable to resolve non-standard schedule.";
            public const string TX_NO_LOCATION = "A location must be identified.";
            public const string TX_NO_CLININD = "A clinical indication for this order is required.";
            public const string TX_NO_SNOMEDCONCEPTID = "Selected clinical indication lacks a SNOMED Concept ID.";
            public const string TX_QTY_NV = "Unable to validate quantity.";
            /// <summary>
            /// Must be passed through string.Format to fill {0}; string.Format(TX_SUPPLY_LIM, 90)
            /// gives "Days Supply may not be greater than 90.". Shown unformatted, it displays the
            /// braces. With TX_SUPPLY_LIM1, the wording bounds days supply to 1 through that limit.
            /// </summary>
            public const string TX_SUPPLY_LIM = "Days Supply may not be greater than {0}.";
            public const string TX_SUPPLY_LIM1 = "Days Supply may not be less than 1.";
            public const string TX_SUPPLY_NINT = "Days Supply is an invalid number.";
            public const string TX_COM_LENGTH = "Comment length for electronic routing is limited to 210 characters.";
            public const string TX_SIG_LENGTH = "SIG length for electronic routing is limited to 140 characters.";
            /// <summary>
            /// Breaks lines with "\n" alone, while the other texts here use "\r\n".
            /// </summary>
            public const string TX_NO_FORM_ALT = "This drug is not in the formulary!\nThere are no formulary alternatives entered for this item.\nPlease consult with your pharmacy before ordering this item.";
            /// <summary>
            /// A marker wrapped in carets rather than a sentence to display.
            /// </summary>
            public const string TX_WPTYPE = "^WP^";
            /// <summary>
            /// Holds the same text as MessageTitles.TC_NO_DEA, so either constant yields the same
            /// "DEA# Required" string.
            /// </summary>
            public const string TC_NO_DEA = "DEA# Required";
        }
        #endregion "Constants: Messages"

        #region "Constants: OVS"

        /// <summary>
        /// Four consecutive values from 0 to 3, so unlike most groups here a single range test
        /// covers them. Even values are inversions and odd ones forward, while values of 2 and up
        /// concern values rather than categories; 3, for example, is value forward.
        /// </summary>
        public static class OVS
        {
            public const int OVS_CATINV = 0; //category inversion
            public const int OVS_CATFWD = 1; //category forward
            public const int OVS_INVERSE = 2; //value inversion
            public const int OVS_FORWARD = 3; //value forward
        }

        #endregion "Constants: OVS"

        #region "Constants: Order Action Codes"

        /// <summary>
        /// Action codes are two letters each except OA_TRANSFER's three-letter "XFR", so code that
        /// reads a fixed two characters would cut it to "XF". HD, RL, RN, DC and XX also appear in
        /// OrderLockingActionCodes.
        /// </summary>
        public static class OrderActionCodes
        {
            public const string OA_NEW = "NW"; //New
            public const string OA_COPY = "RW"; //Rewrite/Copy
            public const string OA_CHANGE = "XX"; //Edit
            public const string OA_RENEW = "RN"; //Renew
            public const string OA_HOLD = "HD"; //Hold
            public const string OA_DC = "DC"; //Discontinued
            public const string OA_UNHOLD = "RL"; //Release from hold
            public const string OA_FLAG = "FL"; //Flag
            public const string OA_UNFLAG = "UF"; //Unflag
            public const string OA_COMPLETE = "CP"; //Complete
            public const string OA_ALERT = "AL"; //Set Alert
            public const string OA_REFILL = "RF"; //Refill request
            public const string OA_VERIFY = "VR"; //Verify
            public const string OA_CHART = "CR"; //Signed on chart
            public const string OA_RELEASE = "RS"; //Release to service
            public const string OA_SIGN = "ES"; //Sign order
            public const string OA_ONCHART = "OC"; //On-Chart (living as of 2/6/99)
            public const string OA_COMMENT = "CM"; //Comment edit (living as of 2/6/99)
            public const string OA_TRANSFER = "XFR"; //Transfer order
            public const string OA_CHGEVT = "EV"; //Edit release event
            public const string OA_EDREL = "MN"; //Edit manual release
        }

        #endregion "Constants: Order Action Codes"

        #region "Constants: Order Roles"

        /// <summary>
        /// Role codes run from 0 to 5. OR_NOKEY is 0, the int default, so a role that is never
        /// assigned reads as OR_NOKEY rather than as any keyed role.
        /// </summary>
        public static class OrderRoles
        {
            public const int OR_NOKEY = 0; //no key, clerical only
            public const int OR_CLERK = 1; //clerical
            public const int OR_NURSE = 2; //nursing
            public const int OR_PHYSICIAN = 3; //physician
            public const int OR_STUDENT = 4; //medical student
            public const int OR_BADKEYS = 5; //mutually exclusive keys
        }

        #endregion "Constants: Order Roles"

        #region "Constants: Order Statuses"

        /// <summary>
        /// Status numbers are sparse: 2 to 6, 8, 9, 11, 12, 18, 19, 23 and 27. No status is 0 or 1,
        /// so an unset int matches none, and values in the gaps, such as 7, are not statuses
        /// defined here.
        /// </summary>
        public static class STS
        {
            public const int STS_ACTIVE = 2; //active
            public const int STS_DISCONTINUED = 3; //discontinued
            public const int STS_COMPLETE = 4; //complete
            public const int STS_EXPIRING = 5; //expiring active
            public const int STS_RECENT = 6; //recent D/C
            public const int STS_UNVERIFIED = 8; //unverified
            public const int STS_UNVER_NURSE = 9; //unverified strict
            public const int STS_UNSIGNED = 11; //unsigned
            public const int STS_FLAGGED = 12; //flagged
            public const int STS_HELD = 18; //Hold
            public const int STS_NEW = 19; //0 expiring
            public const int STS_CURRENT = 23; //current
            public const int STS_EXPIRED = 27; // Expired
        }

        #endregion "Constants: Order Statuses"
    }
}
