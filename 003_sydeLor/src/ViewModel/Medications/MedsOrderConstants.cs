/*
 * Holds only compile-time constants and one read-only array for the medication order viewer, with
 * no state and no methods, so nothing depends on call order. The groups are order dialog codes,
 * numeric order actions, change types, signature needs, discontinue types, order view settings,
 * string order action codes, user roles and numeric status codes. The warning titles and texts
 * pair up by suffix, so TC_NO_HOLD is the caption for TX_NO_HOLD. Many texts are fragments that a
 * caller joins with order text, reasons, dates or names. The locking array repeats five action
 * codes as separate literals.
 */
namespace sydeLor.ViewModel.Medications
{
    /// <summary>
    /// Static class defining constants used within the medications order system
    /// </summary>
    public static class MedsOrderConstants
    {
        /// <summary>
        /// These two names share one bool type, so a flag argument can read as its origin: true
        /// means from the server and false means from itself. C# copies const values into every
        /// assembly that uses them, so a changed value takes effect only after those assemblies are
        /// rebuilt.
        /// </summary>
        public const bool FROM_SELF = false;
        public const bool FROM_SERVER = true;

        //Order Locking Routines
        public static readonly string[] OrderLockingActionCodes = {"HD", "RL", "RN", "DC", "XX"};


        /// <summary>
        /// Dialog Definitions
        /// </summary>
        public class DialogDefinitions
        {
            /// <summary>
            /// The dialog codes are plain strings compared as exact text. IV ("PSIV") begins with
            /// the INPATIENT code ("PSI"), so a StartsWith("PSI") test would also match IV orders,
            /// while string equality tells them apart.
            /// </summary>
            public const string LAB_RESULTS = "LR";            //Lab Results
            public const string INPATIENT   = "PSI";           //Inpatient Medications
            public const string OUTPATIENT  = "PSO";           //Outpatient Medications
            public const string NON_VA      = "PSH";           //Non-VA
            public const string IV          = "PSIV";          //IV Room
            //---- from ORDER/CHECK TYPE in ORDER DIALOG File 101.41---//

        }

        ///<summary>
        ///Order actions
        ///</summary>
        public static class ActionsForOrders
        {
            /// <summary>
            /// The action numbers are not contiguous: 6 through 8 and 13 through 98 are unassigned,
            /// and ORDER_RRMAP is 99. Each value must stay distinct, because C# refuses two case
            /// labels with the same constant in one switch.
            /// </summary>
            public const int ORDER_NEW    = 0;       //New Order
            public const int ORDER_DC     = 1;		 //Discontinue
            public const int ORDER_RENEW  = 2;		 //Renew/Copy
            public const int ORDER_HOLD   = 3;		 //Hold/Unhold
            public const int ORDER_EDIT   = 4;		 //Edit
            public const int ORDER_COPY   = 5;		 //Copy
            public const int ORDER_QUICK  = 9;		 //Quick Order
            public const int ORDER_ACT    = 10;       //Action
            public const int ORDER_SIGN   = 11;       //Sign order
            public const int ORDER_CPLXRN = 12;       //Complex order renewal
            public const int	ORDER_RRMAP	= 99;   //Reverse renewal
        }


        /// <summary>
        /// Changes object type
        /// </summary>
        public static class ChangesObjectTypes
        {
            /// <summary>
            /// The change object types are spaced values (10, 12, 15, 18, 20, 30), not a run. A
            /// loop over a numeric range or an array index based on them would hit values that have
            /// no meaning here.
            /// </summary>
            public const int CH_DOC = 10 ;            //Document
            public const int CH_SUM = 12;             //Adverse reaction summary
            public const int CH_CON = 15;             //Consult
            public const int CH_SUR = 18;             //Surgical
            public const int CH_ORD = 20;             //Order
            public const int CH_PCC = 30;             //PCC
        }




        ///<summary>
        ///Changes Sign requirement constants
        ///</summary>
        public static class ChangesSigRequirements
        {
            /// <summary>
            /// CH_SIGN_NA is 0, the default of an int, so an int field that was never assigned
            /// reads as "not applicable" and not as yes or no.
            /// </summary>
            public const int CH_SIGN_YES = 1;         //Yes - changes must be signed
            public const int CH_SIGN_NO = 2;          //No - changes need no signature
            public const int CH_SIGN_NA = 0;          //Signature not applicable
        }



        /// <summary>
        /// DC Type constants
        /// </summary>
        public static class DCTypes
        {
            /// <summary>
            /// The discontinue types start at 1, so an unassigned int (0) matches none of them and
            /// falls to any default branch.
            /// </summary>
            public const int DCT_NEWORDER = 1;        //New Order
            public const int DCT_DELETION = 2;        //Deletion
            public const int DCT_NEWSTATUS = 3;       //New status
        }






        ///<summary>
        /// Titles for warning messages
        ///</summary>
        public static class MessageTitles
        {
            /// <summary>
            /// Some titles repeat: TC_NO_CHART and TC_NO_MANREL have the same caption, and
            /// TC_NO_LOCK and TC_NOLOCK differ by one word. A dialog caption alone cannot show
            /// which case produced it.
            /// </summary>
            public const string TC_NO_HOLD = "Unable to Hold" ;
            public const string TC_NO_UNHOLD = "Unable to Release from Hold";
            public const string TC_NO_DC = "Unable to Discontinue";
            public const string TC_NO_CV = "Unable to Change Release Event";
            public const string TC_NO_ALERT = "Unable to Set Alert";
            public const string TC_NO_FLAG = "Unable to Flag Order";
            public const string TC_NO_UNFLAG = "Unable to Unflag Order";
            public const string TC_NO_SIGN = "Unable to Sign Order";
            public const string TC_NO_REL = "Unable to be Released to Service";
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
            public const string TC_DEA_Fail = "Order not completed";
            public const string TC_NO_ADDRESS = "Patient Address Required";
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
            public const string TC_TAMPERED_HASH = "Failed Hash Comparison";
            public const string TC_EXP_NOEPCS = "EPCS Not Enabled";
        }

        ///<summary>
        ///Messages
        ///</summary>
        public static class Messages
        {
            /// <summary>
            /// Most "cannot" texts start with a blank line and "- ", and end with "Reason: ". They
            /// are meant to sit between an order's text and a reason. For example, "Amoxicillin
            /// 500mg" + TX_NO_DC + "Order is expired" shows the order, a blank line, "- cannot be
            /// discontinued.", a blank line, then "Reason: Order is expired". TX_NO_HOLD has two
            /// spaces after "Reason:", and the others have one.
            /// </summary>
            public const string TX_NO_HOLD = "\r\n\r\n- cannot be placed on hold.\r\n\r\nReason:  ";
            public const string TX_NO_UNHOLD = "\r\n\r\n- cannot be released from hold.\r\n\r\nReason: ";
            public const string TX_NO_DC = "\r\n\r\n- cannot be discontinued.\r\n\r\nReason: ";
            /// <summary>
            /// TX_NO_CV and TX_NO_REL start with a single line break and no dash, so they read as a
            /// separate sentence under the order text, not as a list item.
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
            /// Unlike its neighbours, TX_NO_MANREL is a whole message with no order or reason slot,
            /// so appending a reason to it would run on after the full stop.
            /// </summary>
            public const string TX_NO_MANREL = "You are not authorized to manually release delayed orders.";
            public const string TX_NO_VERIFY = "\r\n\r\n- cannot be verified.\r\n\r\nReason: ";
            public const string TX_NO_CMNT = "\r\n\r\n- cannot have comments edited.\r\n\r\nReason: ";
            /// <summary>
            /// TX_NO_RENEW holds the same text as TX_NO_CHANGE ("cannot be changed"), so a renew
            /// failure and a change failure show the same body and differ only in their titles.
            /// </summary>
            public const string TX_NO_RENEW = "\r\n\r\n- cannot be changed.\r\n\r\nReason: ";
            public const string TX_LOC_PRINT = "The selected location will be used to determine where orders are printed.";
            public const string TX_REL_LOC = "A location must be selected to release orders.";
            public const string TX_CHART_LOC = "A location must be selected to mark orders as signed on chart.";
            /// <summary>
            /// TX_NOSEL stops after a line break with no object, so the caller must append the rest
            /// of the sentence. The _ACT, _PROC and _SIGN variants are the complete forms.
            /// </summary>
            public const string TX_NOSEL = "No orders are highlighted.  First, highlight the orders\r\n";
            public const string TX_NOSEL_ACT = "No orders are highlighted.  First, highlight the orders\r\non which you wish to act.";
            public const string TX_NOSEL_PROC = "No orders are highlighted.  First, highlight the orders\r\nyou wish to process.";
            public const string TX_NOSEL_SIGN = "No orders are highlighted.  First, highlight the orders\r\nyou wish to sign.";
            public const string TX_NOCHG_VIEW = "The view of orders may not be changed while an ordering dialog is\r\nactive for an event-delayed order.";
            /// <summary>
            /// TX_DELAY1 and TX_DELAY hold the same text and end with a space, ready for an event
            /// name to be appended. TX_DELAY2 starts with blank lines, so it can follow that name
            /// directly.
            /// </summary>
            public const string TX_DELAY1 = "Now writing orders for ";
            public const string TX_EVTDEL = "There are no orders tied to this event, would you like to cancel it";
            public const string TX_BAD_TYPE = "This item is a type that is not supported in the graphical interface.";
            /// <summary>
            /// TX_VWSAVE1, a description of the view and TX_VWSAVE2 join into one question. Neither
            /// part has a question mark, so the whole string ends without one unless the caller
            /// adds it.
            /// </summary>
            public const string TX_VWSAVE1 = "The current order view is: \r\n\r\n";
            public const string TX_VWSAVE2 = "\r\n\r\nDo you wish to save this as your default view";
            /// <summary>
            /// TX_CMPTEVT begins with a space and no subject, so an event name must come before it.
            /// TX_CMPTEVT1 is a separate, complete follow-up sentence.
            /// </summary>
            public const string TX_CMPTEVT = " occurred since you started writing delayed orders. The orders that were entered and signed have now been released. Any unsigned orders will be released immediately upon signature. \r\n\r\nTo write new delayed orders for this event you need to select Delayed Orders again from the Orders screen and select the desired event. Orders delayed to this same event will remain delayed until the event occurs again.";
            public const string TX_CMPTEVT1 = "Orders will now be switched to the Active Orders view. If you wish to continue to write active orders for this patient, close this dialog and continue as usual.";
            public const string TX_SS_PROC = "The orders that had been selected were not available for\r\nSureScripts processing and have been deselected.";
            public const string TX_PROV_LOC = "A provider and location must be selected before entering orders.";
            public const string TX_PROV_KEY = "The provider selected for this encounter must\r\nhold the PROVIDER key to enter orders.";
            /// <summary>
            /// TX_NOKEY_MSG is only the start of a sentence, ending with a space. The _PRV, _ANY,
            /// _BAD, _LSE and _MAS texts are complete sentences for each key problem.
            /// </summary>
            public const string TX_NOKEY_MSG = "The user selected for this encounter ";
            public const string TX_NOKEY_PRV = "The user selected for this encounter must hold the PROVIDER key to enter orders.";
            public const string TX_NOKEY_ANY = "The user selected for this encounter has no authorization to enter orders.";
            public const string TX_NOKEY_BAD = "The user selected for this encounter has conflicting security keys for order entry authorization.";
            public const string TX_NOKEY_LSE = "Holders of the ORELSE security key are not permitted to enter orders.";
            public const string TX_NOKEY_MAS = "Holders of the OREMAS security key are not permitted to enter orders.";
            /// <summary>
            /// The three key names in TX_BADKEYS are spelled out literally. Renaming a key
            /// elsewhere does not change this text.
            /// </summary>
            public const string TX_BADKEYS = "You have two or more mutually exclusive order entry keys (ORES, ORELSE, or OREMAS).\r\nThis must be resolved before you can take actions on orders.";
            public const string TX_DELAY = "Now writing orders for ";
            public const string TX_DELAY2 = "\r\n\r\n(To write orders for current release rather than delayed release,\r\nclose the next window and select Active Orders from the View Orders pane.)";
            public const string TX_STOP_SET = "Do you want to stop entering the current set of orders?";
            public const string TX_NOFORM = "This selection does not have an associated windows form.";
            public const string TX_DLG_ERR = "An order dialog is already open.  You must close it before continuing with this operation.";
            public const string TX_NO_SAVE_QO = "An ordering dialog must be active to use this action.";
            public const string TX_NO_EDIT_QO = "An ordering dialog must be active to use this action.";
            public const string TX_NO_QUICK = "This ordering dialog does not support quick orders.";
            /// <summary>
            /// The embedded \r\n breaks fix where the lines wrap, so a dialog that wraps text on
            /// its own may show short or ragged lines.
            /// </summary>
            public const string TX_CANT_SAVE_QO = "This order contains TIU objects, which may result in patient-specific\r\ninformation being included in the order.  For this reason, it may not\r\nbe saved as a personal quick order for later reuse.";
            public const string TX_NO_COPY = "\r\n\r\n- cannot be copied.\r\n\r\nReason: ";
            public const string TX_NO_CHANGE = "\r\n\r\n- cannot be changed.\r\n\r\nReason: ";
            public const string TX_ONHOLD = "The preceding order has been put on-hold, do you still want to continue";
            public const string TX_COMPLEX = "You can not take this action on a complex medication.\r\nYou must enter a new order.";

            //Pharmacy Orders
            public const string TX_NO_DEA = "Provider must have a DEA# to change this order";
            /// <summary>
            /// TX_NOINPT begins with ": ", so the text put in front of it must not end in its own
            /// colon, or the message shows two.
            /// </summary>
            public const string TX_NOINPT = ": You cannot place inpatient medication orders from a clinic location for selected patient.";
            /// <summary>
            /// TX_IMO_WARNING1, a word or phrase from the caller and TX_IMO_WARNING2 join into one
            /// sentence. WARNING1 ends with a space and WARNING2 begins with one, so the middle
            /// part needs no padding.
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
            /// TX_BAD_IMO uses a "%s" placeholder, which String.Format does not replace, since it
            /// only fills numbered braces such as {0}. The caller must substitute the action word
            /// itself, for example with Replace("%s", "renew").
            /// </summary>
            public const string TX_BAD_IMO = "You cannot %s the clinical medication order.";
            /// <summary>
            /// The leading "^4^" is part of the constant. Splitting the text on '^' gives an empty
            /// piece, "4" and then the warning, and the error text is appended after "The error is:
            /// ".
            /// </summary>
            public const string TX_SAFEMED_DISABLED = "^4^Warning: The SafeMed service is unavailable, resulting in some order checks being disabled.  The error is: ";
            /// <summary>
            /// Each renew and discontinue heading comes in a singular and a plural form, so the
            /// caller picks by count: one selected order takes TX_RNW_ORD, and two or more take
            /// TX_RNW_ORDS.
            /// </summary>
            public const string TX_RNW_ORD = "The following order will be renewed:";
            public const string TX_RNW_ORDS = "The following orders will be renewed:";
            public const string TX_DC_ORD = "The following order will be discontinued:";
            public const string TX_DC_ORDS = "The following orders will be discontinued:";
            public const string TX_NO_DISP = "A Dispense drug has not been selected.";
            public const string TX_NO_SNOMD = "SNOMED Service is not running.";
            /// <summary>
            /// TX_NO_SAVE ends with two line breaks, so the reasons are appended below a blank
            /// line, one per line if the caller joins them that way.
            /// </summary>
            public const string TX_NO_SAVE = "This order cannot be saved for the following reason(s):\r\n\r\n";
            public const string TX_NO_PROVIDER = "A provider who is authorized to write orders must be identified.";

            /// <summary>
            /// TX_WPTYPE includes its caret delimiters, so an exact comparison must include them
            /// too. Comparing it to a piece already split on '^' would not match.
            /// </summary>
            public const string TX_WPTYPE = "^WP^";

            /// <summary>
            /// This TC_NO_DEA sits in Messages and is separate from the MessageTitles constant of
            /// the same name and text. Editing one does not change the other.
            /// </summary>
            public const string TC_NO_DEA = "DEA# Required";
            public const string TX_NO_MED = "Medication must be selected.";
            public const string TX_NO_SEQ = "Missing one or more conjunctions.";
            public const string TX_NO_FINAL_SEQ = "The final dosage may not have a conjunction (then/and).";
            public const string TX_NO_DOSE = "Dosage must be entered.";
            public const string TX_DOSE_NUM = "Dosage may not be numeric only";
            public const string TX_DOSE_START ="Dosage must have a leading numeric value";
            public const string TX_DOSES_START = "All dosages must have a leading numeric value";
            /// <summary>
            /// The limits written in TX_DOSE_LEN (60) and TX_SCH_LEN (70) are only text. The checks
            /// that enforce them are separate code and must be kept matching by hand.
            /// </summary>
            public const string TX_DOSE_LEN = "Dosage may not exceed 60 characters";
            public const string TX_DOSE_LIQ_METRIC = "Dosage units for Oral Liquids must be standard metric units";
            public const string TX_NO_ROUTE = "Route must be entered.";
            public const string TX_NF_ROUTE = "Route not found in the Medication Routes file.";
            public const string TX_NO_SCHED = "Schedule must be entered.";
            public const string TX_NO_PHARM = "A pharmacy must be selected.";
            public const string TX_NO_PICK = "A method for picking up the medication must be entered.";
            /// <summary>
            /// TX_RNG_REFILL ends with "through " and the caller appends the upper bound. With a
            /// maximum of 5, the message reads "...in the range of 0 through 5".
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
            /// TX_SUPPLY_LIM is a String.Format pattern: string.Format(TX_SUPPLY_LIM, 90) gives
            /// "Days Supply may not be greater than 90.". Together with TX_SUPPLY_LIM1, the
            /// messages describe an inclusive range from 1 up to that limit.
            /// </summary>
            public const string TX_SUPPLY_LIM = "Days Supply may not be greater than {0}.";
            public const string TX_SUPPLY_LIM1 = "Days Supply may not be less than 1.";
            public const string TX_SUPPLY_NINT = "Days Supply is an invalid number.";

            //Surescripts messages
            public const string TX_COM_LENGTH = "Comment length for electronic routing is limited to 210 characters.";
            public const string TX_SIG_LENGTH = "SIG length for electronic routing to selected pharmacy is limited to {0} characters.";
            /// <summary>
            /// This message and the controlled substance texts below break lines with \n alone,
            /// while most other messages use \r\n.
            /// </summary>
            public const string TX_NO_FORM_ALT = "This drug is not in the formulary!\nThere are no formulary alternatives entered for this item.\nPlease consult with your pharmacy before ordering this item.";
        


            //Controlled Substances Messages
            public const string TX_DEAFAIL = "Order for controlled substance could not be completed.\nProvider does not have a current, valid DEA# on record\nand is ineligible to sign the order.";
            /// <summary>
            /// TX_SCHFAIL ends with "Schedule " so that the schedule the provider lacks can be
            /// appended.
            /// </summary>
            public const string TX_SCHFAIL = "Order for controlled substance could not be completed.\nProvider is not authorized to prescribe medications\nin Federal Schedule ";
            public const string TX_NO_DEAX = "Order for controlled substance could not be completed.\nProvider does not have a valid DEA X number\non record and is ineligible to sign the order.";
            /// <summary>
            /// The expiry texts come in halves with a date between them: TX_EXP_DEA1 + "01/31" +
            /// TX_EXP_DEA2 reads "...expired on 01/31 and no VA# is assigned...". The DEAX pair
            /// works the same way, ending with ".\nProvider is ineligible".
            /// </summary>
            public const string TX_EXP_DEAX1 = "Order for controlled substance could not be completed.\nProvider's DEA X number expired due to an expired DEA# on ";
            public const string TX_EXP_DEAX2 = ".\nProvider is ineligible to sign the order.";
            public const string TX_EXP_DEA1 = "Order for controlled substance could not be completed.\nProvider's DEA# expired on ";
            public const string TX_EXP_DEA2 = " and no VA# is\nassigned. Provider is ineligible to sign the order.";
            /// <summary>
            /// TX_INSTRUCT begins with a blank line, so it is meant to be appended to one of the
            /// failure texts above. It names RETRY and CANCEL, so the dialog showing it should
            /// offer those two choices.
            /// </summary>
            public const string TX_INSTRUCT = "\n\nClick RETRY to select another provider.\nClick CANCEL to cancel the current order.";

            /// <summary>
            /// TX_EXP_NOEPCS is a complete message. Its caption is TC_EXP_NOEPCS in MessageTitles.
            /// </summary>
            public const string TX_EXP_NOEPCS = "Electronic Prescribing for Controlled Substances(EPCS) is not currently enabled for you.\nYou will be required to print and sign hardcopy Controlled Substance prescriptions.";

            /// <summary>
            /// TX_NO_ADDRESS begins with a space and takes a name in front of it by concatenation,
            /// while TX_PHARM_NOADDR takes a name through String.Format's {0}. The two address
            /// texts fill in their names differently.
            /// </summary>
            public const string TX_NO_ADDRESS = " must have a mailing address defined to order this medication";
            public const string TX_PHARM_NOEPCS = "The selected Pharmacy does not accept controlled substance prescriptions.";
            public const string TX_PHARM_NOADDR = "{0} must have a mailing address defined for external pharmacy orders.";
        }



        ///<summary>
        ///Order view settings
        ///</summary>
        public static class OVS
        {
            /// <summary>
            /// The view settings are 0 through 3 with no gap. OVS_CATINV is 0, the int default, so
            /// an unset view setting reads as that value.
            /// </summary>
            public const int OVS_CATINV = 0;
            public const int OVS_CATFWD  = 1;
            public const int OVS_INVERSE = 2;
            public const int OVS_FORWARD = 3;
        }

        /// <summary>
        /// Most codes are two characters, but OA_TRANSFER is three, so code length is not fixed.
        /// OrderLockingActionCodes repeats the texts of OA_HOLD, OA_UNHOLD, OA_RENEW, OA_DC and
        /// OA_CHANGE as its own literals, so changing a code here leaves the array with the old
        /// text.
        /// </summary>
        public static class OrderActionCodes
        {
            public const string OA_NEW      = "NW";
            public const string OA_COPY     = "RW";
            public const string OA_CHANGE   = "XX";
            public const string OA_RENEW    = "RN";
            public const string OA_HOLD     = "HD";
            public const string OA_DC       = "DC";
            public const string OA_UNHOLD   = "RL";
            public const string OA_FLAG     = "FL";
            public const string OA_UNFLAG   = "UF";
            public const string OA_COMPLETE = "CP";
            public const string OA_ALERT    = "AL";
            public const string OA_REFILL   = "RF";
            public const string OA_VERIFY   = "VR";
            public const string OA_CHART    = "CR";
            public const string OA_RELEASE  = "RS";
            public const string OA_SIGN     = "ES";
            public const string OA_ONCHART  = "OC";
            public const string OA_COMMENT  = "CM";
            public const string OA_TRANSFER = "XFR";
            public const string OA_CHGEVT   = "EV";
            public const string OA_EDREL    = "MN";
        }

        ///<summary>
        ///Order Roles
        ///</summary>
        public static class OrderRoles
        {
            /// <summary>
            /// OR_NOKEY is 0, so an int role that was never assigned reads as having no key.
            /// OR_BADKEYS and OR_NOKEY share their wording with the TC_BADKEYS and TC_NOKEY titles.
            /// </summary>
            public const int OR_NOKEY      = 0;
            public const int OR_CLERK      = 1;
            public const int OR_NURSE      = 2;
            public const int OR_PHYSICIAN  = 3;
            public const int OR_STUDENT    = 4;
            public const int OR_BADKEYS    = 5;
        }

        ///<summary>
        ///Status Codes
        ///</summary>
        public static class STS
        {
            /// <summary>
            /// The status codes run from 2 to 27 with gaps, and none is 0 or 1. An unassigned int
            /// status matches no named status, and gap values fall to any default branch.
            /// </summary>
            public const int STS_ACTIVE       = 2;
            public const int STS_DISCONTINUED = 3;
            public const int STS_COMPLETE     = 4;
            public const int STS_EXPIRING     = 5;
            public const int STS_RECENT       = 6;
            public const int STS_UNVERIFIED   = 8;
            public const int STS_UNVER_NURSE  = 9;
            public const int STS_UNSIGNED     = 11;
            public const int STS_FLAGGED      = 12;
            public const int STS_HELD         = 18;
            public const int STS_NEW          = 19;
            public const int STS_CURRENT      = 23;
            public const int STS_EXPIRED      = 27;
        }








    }//(end class)
}//(end namespace)
