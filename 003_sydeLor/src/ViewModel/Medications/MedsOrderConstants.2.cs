/*
 * Holds the fixed codes, numeric identifiers and user-facing strings that the medication ordering
 * view models compare against and display, grouped by kind into nested classes. Nothing here runs
 * or keeps state: every member is a compile-time const except OrderLockingActionCodes, which is
 * built once when the class is first used. Many message texts are fragments that start or end with
 * spaces, line breaks or "Reason: ", so callers join them with order text, names or reasons at run
 * time. Because const values are copied into each compiled caller, changing one takes effect only
 * once those callers are rebuilt.
 */
using System;

namespace sydeLor.ViewModel.Medications
{
    /// <summary>
    /// Static class for medications order constants.
    /// </summary>
    public static class MedsOrderConstants
    {
        /// <summary>
        /// These name the two Boolean values so a call site reads as a source rather than a bare
        /// true or false. FROM_SELF is false, which is also what an unassigned bool field holds.
        /// </summary>
        public const Boolean FROM_SELF = false;
        public const Boolean FROM_SERVER = true;

        /// <summary>
        /// The set of Order Locking actions.
        /// </summary>
        public static readonly string[] OrderLockingActionCodes = { "HD", "RL", "RN", "DC", "XX" };

        // ===========================================================

        /// <summary>
        /// What dialogs are currently supported by CIRN
        /// </summary>
        public class DialogDefinitions
        {
            public const String LAB_RESULTS = "LR";
            /// <summary>
            /// These codes are plain strings, so ordinary string equality matches them exactly and
            /// is case-sensitive. A prefix test is not exact: "PSIV".StartsWith("PSI") is true, so
            /// a StartsWith check for INPATIENT also matches IV.
            /// </summary>
            public const String INPATIENT = "PSI";
            public const String OUTPATIENT = "PSO";
            public const String NON_VA = "PSH";
            // OERR widget specific definitions
            public const String IV = "PSIV";
        }

        /// <summary>
        /// Actions for Orders
        /// </summary>
        public static class ActionsForOrders
        {
            /// <summary>
            /// The values are not contiguous. 6 to 8 and 13 to 98 are unused, so they cannot index
            /// a 12-slot array; an array indexed by ORDER_RRMAP needs 100 slots. ORDER_NEW is 0,
            /// the default of an unset Int32, so an unassigned action reads as a new order.
            /// </summary>
            public const Int32 ORDER_NEW = 0;
            public const Int32 ORDER_DC = 1;
            public const Int32 ORDER_RENEW = 2;
            public const Int32 ORDER_HOLD = 3;
            public const Int32 ORDER_EDIT = 4;
            public const Int32 ORDER_COPY = 5;
            public const Int32 ORDER_QUICK = 9;
            public const Int32 ORDER_ACT = 10;
            public const Int32 ORDER_SIGN = 11;
            public const Int32 ORDER_CPLXRN = 12;
            public const Int32 ORDER_RRMAP = 99;
        }

        /// <summary>
        /// Types of Order Changes
        /// </summary>
        public static class ChangesObjectTypes
        {
            /// <summary>
            /// The values are spaced (10, 12, 15, 18, 20, 30) and none is 0. An unassigned Int32
            /// therefore matches no change type, and a switch over these needs a default branch.
            /// </summary>
            public const Int32 CH_DOC = 10;     // document number
            public const Int32 CH_SUM = 12;     // note-like GMRPNOT
            public const Int32 CH_CON = 15;     // consult number
            public const Int32 CH_SUR = 18;     // surgery number
            public const Int32 CH_ORD = 20;     // order number
            public const Int32 CH_PCC = 30;     // PCC order object
        }

        /// <summary>
        /// Does a Change need to be signed?
        /// </summary>
        public static class ChangesSigRequirements
        {
            public const Int32 CH_SIGN_YES = 1;   // requires a signature
            public const Int32 CH_SIGN_NO = 2;    // signature NOT required
            /// <summary>
            /// At 0, this is what an unassigned Int32 holds. A change whose requirement was never
            /// set therefore reads as not applicable, rather than as YES (1) or NO (2).
            /// </summary>
            public const Int32 CH_SIGN_NA = 0;    // signature is not applicable
        }

        /// <summary>
        /// Types of Discontinuance
        /// </summary>
        public static class DCTypes
        {
            /// <summary>
            /// Numbering starts at 1, so 0 names no discontinuance type.
            /// </summary>
            public const Int32 DCT_NEWORDER = 1;
            public const Int32 DCT_DELETION = 2;
            public const Int32 DCT_NEWSTATUS = 3;
        }

        /// <summary>
        /// Message dialog box titles.
        /// </summary>
        public static class MessageTitles
        {
            /// <summary>
            /// Most captions share a suffix with a body text in Messages, as TC_NO_HOLD does with
            /// TX_NO_HOLD. The two classes are separate, so rewording one side does not change the
            /// other.
            /// </summary>
            public const String TC_NO_HOLD = "Unable to Hold";
            public const String TC_NO_UNHOLD = "Unable to Release from Hold";
            public const String TC_NO_DC = "Unable to Discontinue";
            public const String TC_NO_CV = "Unable to Change Release Event";
            public const String TC_NO_ALERT = "Unable to Set Alert";
            public const String TC_NO_FLAG = "Unable to Flag Order";
            public const String TC_NO_UNFLAG = "Unable to Unflag Order";
            public const String TC_NO_SIGN = "Unable to Sign Order";
            public const String TC_NO_REL = "Unable to be Released to Service";
            public const String TC_NO_CHART = "Unable to Release Orders";
            public const String TC_NO_CPLT = "Unable to Complete";
            /// <summary>
            /// This has the same text as TC_NO_CHART, so a caption alone cannot tell these two
            /// cases apart.
            /// </summary>
            public const String TC_NO_MANREL = "Unable to Release Orders";
            public const String TC_NO_VERIFY = "Unable to Verify";
            public const String TC_NO_CMNT = "Unable to Edit Comments";
            public const String TC_NO_RENEW = "Unable to Renew Order";
            public const String TC_NOSEL = "No Orders Selected";
            public const String TC_NOCHG_VIEW = "Order View Restriction";
            public const String TC_DELAY = "Ordering Information";
            public const String TC_BAD_TYPE = "Unsupported Ordering Item";
            public const String TC_VWSAVE = "Save Default Order View";
            public const String TC_PROV_LOC = "Incomplete Information";
            public const String TC_PROV_KEY = "PROVIDER Key Required";
            public const String TC_NOKEY = "Insufficient Authorization";
            public const String TC_BADKEYS = "Conflicting Keys";
            public const String TC_NO_LOCK = "Unable to Lock";
            public const String TC_DISABLED = "Item Disabled"; // USER-DISABLE
            public const String TC_STOP_SET = "Interupt order set";
            public const String TC_DLG_REJECT = "Unable to Order";
            public const String TC_NOFORM = "Missing Form ID";
            public const String TC_DLG_ERR = "Dialog Error";
            public const String TC_NO_SAVE_QO = "Save as Quick Order";
            public const String TC_NO_EDIT_QO = "Edit Common List";
            public const String TC_NO_QUICK = "Save/Edit Quick Orders";
            public const String TC_NO_COPY = "Unable to Copy Order";
            public const String TC_NO_CHANGE = "Unable to Change Order";
            public const String TC_NO_XFER = "Unable to Transfer Order";
            /// <summary>
            /// The name differs from TC_NO_LOCK only by the underscore, but the text differs:
            /// "Unable to Lock Order" versus "Unable to Lock". Pick by name with care.
            /// </summary>
            public const String TC_NOLOCK = "Unable to Lock Order"; // NR-FIX
            public const String TC_NO_DEA = "DEA# Required";
            public const String TC_IMO_ERROR = "Inpatient medication order on outpatient authorization required";
            public const String TC_IMO_WARNING = "IMO Warning";
            public const String TC_EVTDEL_DIET_CONFLICT = "Possible delayed order conflict";
            public const String TC_NO_CII = "CII ordering disabled";
            public const String TC_INPT_WARN = "Inpatient Drug Warning";
            public const String TC_ORD_CHK = "Order Checking - Source: Veterans Health Administration";
            public const String TC_RNW_ORDR = "Renew Order";
            public const String TC_DC_ORDR = "Discontinue / Cancel Orders";
            public const String TC_ORDERCHECKS = "Order Checks";
            public const String TC_NO_SAVE = "Unable to Save Order";
            public const String TC_NO_FORM_ALT = "No Formulary Alternatives";
        }

        /// <summary>
        /// Message texts.
        /// </summary>
        public static class Messages
        {
            /// <summary>
            /// Texts of this shape open with two line breaks and "- " and close with "Reason: ".
            /// They go between an order's text and a reason: order text + TX_NO_HOLD + reason gives
            /// the order text, a blank line, "- cannot be placed on hold.", a blank line, then
            /// "Reason:" and the reason.
            /// </summary>
            public const String TX_NO_HOLD = "\r\n\r\n- cannot be placed on hold.\r\n\r\nReason:  ";
            public const String TX_NO_UNHOLD = "\r\n\r\n- cannot be released from hold.\r\n\r\nReason: ";
            public const String TX_NO_DC = "\r\n\r\n- cannot be discontinued.\r\n\r\nReason: ";
            /// <summary>
            /// Unlike the dash-item texts, this opens with one line break and a full sentence. The
            /// result is a new line under the preceding text, not a bulleted item. TX_NO_REL
            /// follows the same shape.
            /// </summary>
            public const String TX_NO_CV = "\r\nThe release event cannot be changed.\r\n\r\nReason: ";
            public const String TX_NO_ALERT = "\r\n\r\n- cannot be set to send an alert.\r\n\r\nReason: ";
            public const String TX_NO_FLAG = "\r\n\r\n- cannot be flagged.\r\n\r\nReason: ";
            public const String TX_NO_UNFLAG = "\r\n\r\n- cannot be unflagged.\r\n\r\nReason: ";
            public const String TX_NO_SIGN = "\r\n\r\n- cannot be signed.\r\n\r\nReason: ";
            public const String TX_NO_REL = "\r\nCannot be released to the service(s).\r\n\r\nReason: ";
            public const String TX_NO_CHART = "\r\n\r\n- cannot be marked \"Signed on Chart\".\r\n\r\nReason: ";
            public const String TX_NO_CPLT = "\r\n\r\n- cannot be completed.\r\n\r\nReason: ";
            /// <summary>
            /// This is a complete sentence with no "Reason: " tail, so it is shown on its own.
            /// </summary>
            public const String TX_NO_MANREL = "You are not authorized to manually release delayed orders."; // NR-FIX
            public const String TX_NO_VERIFY = "\r\n\r\n- cannot be verified.\r\n\r\nReason: ";
            public const String TX_NO_CMNT = "\r\n\r\n- cannot have comments edited.\r\n\r\nReason: ";
            public const String TX_NO_RENEW = "\r\n\r\n- cannot be changed.\r\n\r\nReason: ";
            public const String TX_LOC_PRINT = "The selected location will be used to determine where orders are printed.";
            public const String TX_REL_LOC = "A location must be selected to release orders.";
            public const String TX_CHART_LOC = "A location must be selected to mark orders as signed on chart.";
            /// <summary>
            /// This ends with a line break, and the clause that finishes the sentence is appended
            /// after it. The _ACT, _PROC and _SIGN variants below are already complete.
            /// </summary>
            public const String TX_NOSEL = "No orders are highlighted.  First, highlight the orders\r\n";
            public const String TX_NOSEL_ACT = "No orders are highlighted.  First, highlight the orders\r\non which you wish to act.";
            public const String TX_NOSEL_PROC = "No orders are highlighted.  First, highlight the orders\r\nyou wish to process.";
            public const String TX_NOSEL_SIGN = "No orders are highlighted.  First, highlight the orders\r\nyou wish to sign.";
            public const String TX_NOCHG_VIEW = "The view of orders may not be changed while an ordering dialog is\r\nactive for an event-delayed order."; // NUM-DELAY
            /// <summary>
            /// TX_DELAY1 and TX_DELAY hold the same text. Both end in a space, so the text appended
            /// after them completes the sentence.
            /// </summary>
            public const String TX_DELAY1 = "Now writing orders for "; // NUM-DELAY
            public const String TX_EVTDEL = "There are no orders tied to this event, would you like to cancel it"; // NUM-DELAY
            public const String TX_BAD_TYPE = "This item is a type that is not supported in the graphical interface.";
            /// <summary>
            /// The current view description goes between TX_VWSAVE1, which ends with a blank line,
            /// and TX_VWSAVE2, which starts with one.
            /// </summary>
            public const String TX_VWSAVE1 = "The current order view is: \r\n\r\n";
            public const String TX_VWSAVE2 = "\r\n\r\nDo you wish to save this as your default view";
            /// <summary>
            /// This starts with a space and a lowercase verb, so a subject is placed before it.
            /// TX_CMPTEVT1 is a separate, complete paragraph.
            /// </summary>
            public const String TX_CMPTEVT = " occurred since you started writing delayed orders. The orders that were entered and signed have now been released. Any unsigned orders will be released immediately upon signature. \r\n\r\nTo write new delayed orders for this event you need to select Delayed Orders again from the Orders screen and select the desired event. Orders delayed to this same event will remain delayed until the event occurs again.";// NUM-DELAY
            public const String TX_CMPTEVT1 = "Orders will now be switched to the Active Orders view. If you wish to continue to write active orders for this patient, close this dialog and continue as usual."; // NUM-DELAY
            public const String TX_SS_PROC = "The orders that had been selected were not available for\r\nSureScripts processing and have been deselected.";
            public const String TX_PROV_LOC = "A provider and location must be selected before entering orders."; // NR-FIX
            public const String TX_PROV_KEY = "The provider selected for this encounter must\r\nhold the PROVIDER key to enter orders.";
            /// <summary>
            /// This ends with a space so a continuation can be appended. The TX_NOKEY_PRV, _ANY and
            /// _BAD texts that follow are complete versions of the same opening.
            /// </summary>
            public const String TX_NOKEY_MSG = "The user selected for this encounter "; // NR-FIX
            public const String TX_NOKEY_PRV = "The user selected for this encounter must hold the PROVIDER key to enter orders."; // NR-FIX
            public const String TX_NOKEY_ANY = "The user selected for this encounter has no authorization to enter orders."; // NR-FIX
            public const String TX_NOKEY_BAD = "The user selected for this encounter has conflicting security keys for order entry authorization."; // NR-FIX
            public const String TX_NOKEY_LSE = "Holders of the ORELSE security key are not permitted to enter orders."; // NR-FIX
            public const String TX_NOKEY_MAS = "Holders of the OREMAS security key are not permitted to enter orders."; // NR-FIX
            public const String TX_BADKEYS = "You have two or more mutually exclusive order entry keys (ORES, ORELSE, or OREMAS).\r\nThis must be resolved before you can take actions on orders.";
            public const String TX_DELAY = "Now writing orders for "; // NUM-DELAY
            /// <summary>
            /// This starts with a blank line so it can be appended directly after a TX_DELAY
            /// sentence.
            /// </summary>
            public const String TX_DELAY2 = "\r\n\r\n(To write orders for current release rather than delayed release,\r\nclose the next window and select Active Orders from the View Orders pane.)"; // NUM-DELAY
            public const String TX_STOP_SET = "Do you want to stop entering the current set of orders?";
            public const String TX_NOFORM = "This selection does not have an associated windows form.";
            public const String TX_DLG_ERR = "An order dialog is already open.  You must close it before continuing with this operation.";
            public const String TX_NO_SAVE_QO = "An ordering dialog must be active to use this action.";
            public const String TX_NO_EDIT_QO = "An ordering dialog must be active to use this action.";
            public const String TX_NO_QUICK = "This ordering dialog does not support quick orders.";
            public const String TX_CANT_SAVE_QO = "This order contains TIU objects, which may result in patient-specific\r\ninformation being included in the order.  For this reason, it may not\r\nbe saved as a personal quick order for later reuse.";
            public const String TX_NO_COPY = "\r\n\r\n- cannot be copied.\r\n\r\nReason: ";
            public const String TX_NO_CHANGE = "\r\n\r\n- cannot be changed.\r\n\r\nReason: ";
            public const String TX_ONHOLD = "The preceding order has been put on-hold, do you still want to continue";
            public const String TX_COMPLEX = "You can not take this action on a complex medication.\r\nYou must enter a new order."; // NR-CX
            public const String TX_NO_DEA = "Provider must have a DEA# to change this order";
            /// <summary>
            /// This starts with ": ", so the text placed before it forms the start of the sentence.
            /// </summary>
            public const String TX_NOINPT = ": You cannot place inpatient medication orders from a clinic location for selected patient.";
            /// <summary>
            /// A word goes between this and TX_IMO_WARNING2: "You are " + word + " Clinic Orders.
            /// ..." Both halves carry the spaces, so the word itself needs none.
            /// </summary>
            public const String TX_IMO_WARNING1 = "You are ";
            public const String TX_IMO_WARNING2 = " Clinic Orders. The New orders will be saved as Clinic Orders and MAY NOT be available in BCMA"; // Clinical Order
            public const String TX_EVTDEL_DIET_CONFLICT = "Have you done either of the above?";
            public const String TX_NO_CII = "This facility has disabled the ordering of CII medications.";
            public const String TX_NO_RNW_CLOZ = "Cannot renew Clozapine orders";
            public const String TX_NO_RNW_INPTLOC = "You cannot renew inpatient medication order on a clinic location for selected inpatient.";
            public const String TX_NO_RNW_INVSCH = "The order contains invalid schedule and can not be renewed.";
            public const String TX_NO_CHG_INVSCH = "The order contains invalid schedule and can not be changed to event delayed order.";
            public const String TX_ENTER_IN_ERROR = "This order has been mark as Entered in error.";
            public const String TX_MUST_BE_SIGNED = "Need to be signed first."; // NAMODS
            /// <summary>
            /// "%s" is not a .NET format item, so string.Format leaves it untouched. Fill it with
            /// Replace instead: TX_BAD_IMO.Replace("%s", "renew") gives "You cannot renew the
            /// clinical medication order."
            /// </summary>
            public const String TX_BAD_IMO = "You cannot %s the clinical medication order.";
            /// <summary>
            /// The error text is appended after the trailing "The error is: ". The leading
            /// caret-delimited part stays in the string as written.
            /// </summary>
            public const String TX_SAFEMED_DISABLED = "^4^Warning: The SafeMed service is unavailable, resulting in some order checks being disabled.  The error is: ";
            /// <summary>
            /// Choose by count: exactly 1 order uses TX_RNW_ORD, and 2 or more use TX_RNW_ORDS. The
            /// TX_DC_ORD pair below works the same way.
            /// </summary>
            public const String TX_RNW_ORD = "The following order will be renewed:";
            public const String TX_RNW_ORDS = "The following orders will be renewed:";
            public const String TX_DC_ORD = "The following order will be discontinued:";
            public const String TX_DC_ORDS = "The following orders will be discontinued:";
            public const String TX_NO_SNOMD = "SNOMED Service is not running."; // NAMODS
            /// <summary>
            /// This ends with a blank line so the reasons follow on their own lines, for example
            /// TX_NO_MED and TX_NO_DOSE.
            /// </summary>
            public const String TX_NO_SAVE = "This order cannot be saved for the following reason(s):\r\n\r\n";
            public const String TX_NO_PROVIDER = "A provider who is authorized to write orders must be identified."; // NAMODS
            public const String TX_WPTYPE = "^WP^";
            /// <summary>
            /// This holds the same text as MessageTitles.TC_NO_DEA, so either reference shows the
            /// same caption.
            /// </summary>
            public const String TC_NO_DEA = "DEA# Required";
            public const String TX_NO_MED = "Medication must be selected.";
            public const String TX_NO_SEQ = "Missing one or more conjunction.";
            public const String TX_NO_DOSE = "Dosage must be entered.";
            public const String TX_DOSE_NUM = "Dosage may not be numeric only";
            /// <summary>
            /// The limit of 60 exists only in this wording. Nothing in this class enforces it, so
            /// if the enforced limit changes, this text must change with it. The same holds for the
            /// 70, 210 and 140 in the texts below.
            /// </summary>
            public const String TX_DOSE_LEN = "Dosage may not exceed 60 characters";
            public const String TX_NO_ROUTE = "Route must be entered.";
            public const String TX_NF_ROUTE = "Route not found in the Medication Routes file."; // NAMODS
            public const String TX_NO_SCHED = "Schedule must be entered.";
            public const String TX_NO_PHARM = "A pharmacy must be selected.";
            public const String TX_NO_PICK = "A method for picking up the medication must be entered.";
            /// <summary>
            /// The upper bound is appended after the trailing "through ". Appending 5 gives "The
            /// number of refills must be in the range of 0 through 5".
            /// </summary>
            public const String TX_RNG_REFILL = "The number of refills must be in the range of 0 through ";
            public const String TX_SCH_QUOTE = "Schedule must not have quotemarks in it.";
            public const String TX_SCH_MINUS = "Schedule must not have a dash at the beginning.";
            public const String TX_SCH_SPACE = "Schedule must have only one space in it.";
            /// <summary>
            /// "Less than 70" means at most 69 characters are allowed.
            /// </summary>
            public const String TX_SCH_LEN = "Schedule must be less than 70 characters.";
            public const String TX_SCH_PRN = "Schedule cannot include PRN - use Comments to enter PRN.";
            public const String TX_SCH_ZERO = "Schedule cannot be Q0";
            public const String TX_SCH_LSP = "Schedule may not have leading spaces.";
            public const String TX_SCH_NS = "Unable to resolve non-standard schedule.";
            public const String TX_NO_LOCATION = "A location must be identified.";
            public const String TX_NO_CLININD = "A clinical indication for this order is required.";
            public const String TX_NO_SNOMEDCONCEPTID = "Selected clinical indication lacks a SNOMED Concept ID.";
            public const String TX_QTY_NV = "Unable to validate quantity.";
            /// <summary>
            /// Pass this through string.Format to fill {0}: string.Format(TX_SUPPLY_LIM, 90) gives
            /// "Days Supply may not be greater than 90." Shown without formatting, the literal
            /// "{0}" appears. Together with TX_SUPPLY_LIM1, that example bound allows 1 through 90.
            /// </summary>
            public const String TX_SUPPLY_LIM = "Days Supply may not be greater than {0}.";
            public const String TX_SUPPLY_LIM1 = "Days Supply may not be less than 1.";
            public const String TX_SUPPLY_NINT = "Days Supply is an invalid number.";
            public const String TX_COM_LENGTH = "Comment length for electronic routing is limited to 210 characters.";
            public const String TX_SIG_LENGTH = "SIG length for electronic routing is limited to 140 characters.";
            /// <summary>
            /// The line breaks here are "\n" only, while the other texts use "\r\n". Splitting on
            /// "\r\n" therefore yields this whole text as one line.
            /// </summary>
            public const String TX_NO_FORM_ALT = "This drug is not in the formulary!\nThere are no formulary alternatives entered for this item.\nPlease consult with your pharmacy before ordering this item.";
        }

        /// <summary>
        /// OVS
        /// </summary>
        public static class OVS
        {
            /// <summary>
            /// These four values run from 0 to 3 without gaps, and OVS_CATINV is what an unassigned
            /// Int32 holds.
            /// </summary>
            public const Int32 OVS_CATINV = 0;    // Category invariant
            public const Int32 OVS_CATFWD = 1;    // Category forward
            public const Int32 OVS_INVERSE = 2;   // RENEW, COPY, and interventions inverted
            public const Int32 OVS_FORWARD = 3;   // Normal ordering in the forward direction
        }

        /// <summary>
        /// Order Action Codes
        /// </summary>
        public static class OrderActionCodes
        {
            /// <summary>
            /// The five codes in OrderLockingActionCodes are the values of OA_HOLD, OA_UNHOLD,
            /// OA_RENEW, OA_DC and OA_CHANGE. A change to any of these five must be matched in that
            /// array, or the locking set and the action codes will diverge.
            /// </summary>
            public const String OA_NEW = "NW";
            public const String OA_COPY = "RW";
            public const String OA_CHANGE = "XX";
            public const String OA_RENEW = "RN";
            public const String OA_HOLD = "HD";
            public const String OA_DC = "DC";
            public const String OA_UNHOLD = "RL";
            public const String OA_FLAG = "FL";
            public const String OA_UNFLAG = "UF";
            public const String OA_COMPLETE = "CP";
            public const String OA_ALERT = "AL";
            public const String OA_REFILL = "RF";
            public const String OA_VERIFY = "VR";
            public const String OA_CHART = "CR";
            public const String OA_RELEASE = "RS";
            public const String OA_SIGN = "ES";
            public const String OA_ONCHART = "OC";
            public const String OA_COMMENT = "CM";
            /// <summary>
            /// At three characters, this is the only code longer than two. Code that takes two
            /// characters would read it as "XF", and fixed-width parsing of these codes must allow
            /// for it.
            /// </summary>
            public const String OA_TRANSFER = "XFR";
            public const String OA_CHGEVT = "EV";
            public const String OA_EDREL = "MN";
        }

        /// <summary>
        /// DEFINE ORDER ROLES
        /// </summary>
        public static class OrderRoles
        {
            /// <summary>
            /// OR_NOKEY is 0, so an unassigned role reads as holding no key. OR_BADKEYS is the
            /// highest value and corresponds to the conflicting-key texts TC_BADKEYS and
            /// TX_BADKEYS.
            /// </summary>
            public const Int32 OR_NOKEY = 0;      // Neither ORES, OREMAS, nor ORELSE
            public const Int32 OR_CLERK = 1;      // ORELSE key
            public const Int32 OR_NURSE = 2;      // ORES or OREMAS
            public const Int32 OR_PHYSICIAN = 3;  // ORES or OREMAS (deprecated)
            public const Int32 OR_STUDENT = 4;    // OREMAS
            public const Int32 OR_BADKEYS = 5;    // More than one role key
        }

        /// <summary>
        /// DEFINE STATUSES
        /// ORDER STATUS CODES
        /// </summary>
        public static class STS
        {
            /// <summary>
            /// The status values have gaps and none is 0 or 1. An unassigned Int32 therefore
            /// matches no status, and code branching on these must handle unknown values.
            /// </summary>
            public const Int32 STS_ACTIVE = 2;
            public const Int32 STS_DISCONTINUED = 3;
            public const Int32 STS_COMPLETE = 4;
            public const Int32 STS_EXPIRING = 5;
            public const Int32 STS_RECENT = 6;
            public const Int32 STS_UNVERIFIED = 8;  // Same as "PENDING" in OR package
            public const Int32 STS_UNVER_NURSE = 9;
            public const Int32 STS_UNSIGNED = 11;
            public const Int32 STS_FLAGGED = 12;
            public const Int32 STS_HELD = 18;
            public const Int32 STS_NEW = 19;
            public const Int32 STS_CURRENT = 23;
            public const Int32 STS_EXPIRED = 27;
        }
    }    
}
