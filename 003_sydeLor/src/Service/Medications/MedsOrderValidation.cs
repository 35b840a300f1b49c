/*
 * Checks a medication order before it is placed and gathers every problem as a line-feed-separated
 * message, rather than stopping at the first one. ValidateData is the main entry point. It clears
 * the message, checks the user, encounter, orderable, each complex step (dose, route, schedule),
 * the conjunctions and the outpatient fields, then runs the shared private checks; each check
 * appends through AppendText. ValidateSelectedMed and CanOrderDEA gate a medication when it is
 * selected, using dialogs. AcceptOrderCheck packs the steps into U-joined items for server order
 * checks. Most answers come from MedsRpcCalls and the static Patient, Encounter and User context,
 * so results depend on the current patient and provider.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using sydeLor.Model;
using sydeLor.Model.Medications;
using sydeLor.ViewModel.Medications;
using MSC.VC.Common;
using MSC.VC.Common.Extensions;
using CDACommon.Service.Message;
using CDACommon.VueCentric;
using static MSC.VC.Common.MFunctions;
using static CDACommon.VueCentric.Context;

namespace sydeLor.Service.Medications
{
    /// <summary>
    /// Stateless: every member is static and the only fields are read-only word tables, so calls
    /// share data only through the models passed in and the ambient Patient, Encounter and User
    /// context.
    /// </summary>
    public static class MedsOrderValidation
    {
        #region Private Fields

        /// <summary>
        /// Tens words indexed by the tens digit; NumberToWords reads it only for values from 20 to
        /// 99.
        /// </summary>
        private static readonly string[] tensMap = {
            "ZERO", "TEN", "TWENTY", "THIRTY", "FORTY", "FIFTY", "SIXTY", "SEVENTY", "EIGHTY", "NINETY"
        };

        /// <summary>
        /// Words for 0 through 19, indexed directly by value; NumberToWords also uses it for a zero
        /// input and, through unitsMap[n % 10], for the ones digit after a hyphen.
        /// </summary>
        private static readonly string[] unitsMap = {
            "ZERO", "ONE", "TWO", "THREE", "FOUR", "FIVE", "SIX", "SEVEN", "EIGHT", "NINE", "TEN", "ELEVEN", "TWELVE",
            "THIRTEEN", "FOURTEEN", "FIFTEEN", "SIXTEEN", "SEVENTEEN", "EIGHTEEN", "NINETEEN"
        };

        #endregion

        #region Private Constants

        /// <summary>
        /// Separator that AppendText puts between messages; it is a single line feed only.
        /// </summary>
        private const string CRLF = "\n";
        /// <summary>
        /// Result codes compared with the value returned by MedsRpcCalls.ValidSchedule in
        /// ValidateSchedule; SCH_GOOD adds no message.
        /// </summary>
        private const int SCH_BAD = 0;
        private const int SCH_GOOD = 1;
        private const int SCH_NO_RTN = -1;
        /// <summary>
        /// Five spaces; ValidateSpaces treats text that starts or ends with this run as padded, and
        /// prints its length in the message.
        /// </summary>
        private const string SP5 = "     ";

        #endregion

        #region Public Methods

        /// <summary>
        /// Checks the number at the start of fieldValue and appends one message for each rule it
        /// breaks, so one value can produce several lines. Blank input counts as valid. Returns
        /// false if any rule fails, and the messages are also added to errMsg, which is what
        /// ValidateData relies on rather than the return value.
        /// </summary>
        public static bool ValidateNoLeadingTrailingZero(ref string errMsg, string fieldValue)
        {
            if (string.IsNullOrWhiteSpace(fieldValue))
                return true;
            // Only the leading numeric run is judged: everything from the first character outside
            // DecimalNumberChars onward is cut off. If the first character is not numeric, the run
            // is empty and the parse below fails, which also guards the index reads that follow.
            string fracNum = fieldValue.Trim();
            var firstNonNum = fracNum.FirstIndexNotMatching(StringExtensions.DecimalNumberChars);
            if (firstNonNum != -1) fracNum = fracNum.Substring(0, firstNonNum);
            var numDecimals = fracNum.Count(x => x == '.');
            // Counted before parsing, so that "1.2.3" gets a specific message instead of the
            // generic parse failure.
            if (numDecimals > 1)
            {
                AppendText(ref errMsg, $"A fractional number ({fracNum}) cannot contain more than one decimal point.");
                return false;
            }

            if (!decimal.TryParse(fracNum, out var val))
            {
                AppendText(ref errMsg, $"The value '{fieldValue}' does not start with a valid number.");
                return false;
            }

            var good = true;
            int decimalIndex = fracNum.IndexOf('.');
            bool hasDecimal = decimalIndex != -1;
            char lastchar = fracNum[fracNum.Length - 1];
            // A leading zero is allowed only as "0." followed by digits: "05" fails here, "0.5"
            // passes, and a bare "0" also fails because it has no point at index 1.
            if (fracNum[0] == '0' && decimalIndex != 1)
            {
                good = false;
                AppendText(ref errMsg,
                    $"A number ({fracNum}) may not lead with a zero unless it is immediately followed by a decimal point.");
            }

            // ".5" parses as a decimal but is rejected here; the leading-zero rule above does not
            // catch it because its first character is the point.
            if (decimalIndex == 0)
            {
                good = false;
                AppendText(ref errMsg, $"A fractional number ({fracNum}) must have a number to the left of the decimal.");
            }

            // Trailing zeros matter only after a point: "2.50" fails, while "20" passes because it
            // has no point.
            if (hasDecimal && lastchar == '0')
            {
                good = false;
                AppendText(ref errMsg, $"A fractional number ({fracNum}) may not have a trailing zero.");
            }

            // "5." parses, so this rule catches a point with nothing after it; its last character
            // is the point, so the trailing-zero rule does not also fire.
            if (decimalIndex == fracNum.Length - 1)
            {
                good = false;
                AppendText(ref errMsg, $"A fractional number ({fracNum}) must have a number to the right of the decimal.");
            }

            return good;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Blank src is ignored, and no separator goes before the first message, so errMsg never
        /// starts with a line feed.
        /// </summary>
        private static void AppendText(ref string dest, string src)
        {
            if (string.IsNullOrWhiteSpace(src)) return;
            dest = dest + (string.IsNullOrEmpty(dest) ? "" : CRLF) + src;
        }

        /// <summary>
        /// Fills ociList with one entry per complex step: orderable IEN, dialog definition and drug
        /// IEN joined by U. OrderChecksOnAccept sends this list to the server. Steps without a dose
        /// add nothing, and nothing is added when the orderable item is missing, so the list can
        /// end up empty.
        /// </summary>
        private static void BuildOrderCheckItems(MedicationModel medication, IList<string> ociList)
        {
            //Clear the list right away
            ociList.Clear();

            // First Pass - Run Orderable, Dialog Type and Dose Information
            foreach (var m in medication.ComplexSteps)
            {
                //When the Orderable is Null, the RPC will fail.
                if ((medication.OrderableItem != null)
                    && (m.Dose != null))
                    ociList.Add(string.Concat(
                        medication.OrderableItem.IEN, U,
                        medication.DialogDefinition, U,
                        m.Dose.DrugIen));
            }
        }

        /// <summary>
        /// True only for an item the server reports as a supply, and only when the current patient
        /// is not an inpatient; ValidateRoute uses this to let such items go without a route name.
        /// </summary>
        private static bool IsSupplyAndOutPatient(string oi)
        {
            return MedsRpcCalls.MedIsSupply(oi) && !Patient.IsInpatient;
        }

        /// <summary>
        /// Applies only to electronic routing (code "E"); with no routing the code stays empty and
        /// nothing is checked. The actual length follows in parentheses, so 250 characters gives
        /// "...210 characters.(250)".
        /// </summary>
        private static void ValidateCommentLength(ref string errMsg, MedicationModel medication)
        {
            var pharmMethod = "";
            if (medication.PickupRouting != null)
                pharmMethod = medication.PickupRouting.Code;
            if (pharmMethod == "E" && medication.Comments.Length > 210)
                AppendText(ref errMsg, "Comment length for electronic routing is limited to 210 characters." +
                                       "(" + medication.Comments.Length + ")");
        }

        /// <summary>
        /// Runs only when the model asks to capture maximums, and a limit of zero or less means no
        /// limit. Both failures are joined with "\r\n" into one block and appended once: MaxSupply
        /// 30 with DaysSupply 90, and MaxQuantity 60 with Quantity 120, yields two lines.
        /// </summary>
        private static void ValidateDaySupplyandQuantityErrorMsg(ref string errMsg, MedicationModel medication)
        {
            var dayerrorMsg = "";
            if (medication.HasMaxData.CaptureMaxData)
            {
                if ((medication.DaysSupply > medication.HasMaxData.MaxSupply) &&
                    medication.HasMaxData.MaxSupply > 0)
                    dayerrorMsg =
                        "For this medication Day Supply cannot be greater than " + medication.HasMaxData.MaxSupply;
                if ((medication.Quantity > medication.HasMaxData.MaxQuantity) &&
                    medication.HasMaxData.MaxQuantity > 0)
                {
                    if (!string.IsNullOrEmpty(dayerrorMsg))
                        dayerrorMsg = dayerrorMsg + "\r\n" +
                                      "For this medication Quantity cannot be greater than " +
                                      medication.HasMaxData.MaxQuantity;
                    else
                        dayerrorMsg = "For this medication Quantity cannot be greater than " +
                                      medication.HasMaxData.MaxQuantity;
                }
            }


            if (!string.IsNullOrEmpty(dayerrorMsg))
                AppendText(ref errMsg, dayerrorMsg);
        }

        /// <summary>
        /// Called once per complex step, so several checks look in errMsg first to avoid adding the
        /// same text again for each step.
        /// </summary>
        private static void ValidateDosage(ref string errMsg, Dose dose, string orderableItemIen)
        {
            if (string.IsNullOrWhiteSpace(dose?.Name))
            {
                if (!errMsg.Contains("Dosage must be entered."))
                    AppendText(ref errMsg, "Dosage must be entered.");
            }
            else
            {
                var dosageName = dose.Name?.Trim() ?? "";

                // A name with no letters, such as "2", fails; "2 TABLETS" passes.
                if (!dosageName.Any(c => char.IsLetter(c)))
                    AppendText(ref errMsg, "Dosage may not be numeric only");

                // Each number that ExtractNumbers finds in the dose name goes through the zero
                // rules, and each failure appends its own message.
                foreach (var numberString in StringExtensions.ExtractNumbers(dose.Name))
                    ValidateNoLeadingTrailingZero(ref errMsg, numberString);
                // Names that start with a digit or a point pass. The first failing step adds the
                // singular message. A second failing step rewrites it into the plural "All
                // dosages" form, and later failures find the plural text and add nothing.
                if ((dosageName.Length != 0) && !char.IsDigit(dosageName[0]) &&
                    (dosageName[0] != '.'))
                    if (errMsg.Contains("Dosage must have a leading numeric value"))
                        errMsg = errMsg.Replace("Dosage must have a leading numeric value",
                            "All dosages must have a leading numeric value");
                    else if (!errMsg.Contains("All dosages must have a leading numeric value"))
                        AppendText(ref errMsg, "Dosage must have a leading numeric value");


                // The server check is skipped once its message is present, so a multi-step order
                // reports it once; dose.ToString(), not the name, is what gets sent.
                if (!errMsg.Contains("Dosage units for Oral Liquids must be standard metric units"))
                    if (!MedsRpcCalls.MedIsLiquidandMetric(orderableItemIen, dose.ToString()))
                        AppendText(ref errMsg, "Dosage units for Oral Liquids must be standard metric units");

                // Measured on the trimmed name.
                if (dosageName.Length > 60)
                    AppendText(ref errMsg, "Dosage may not exceed 60 characters");
            }
        }

        /// <summary>
        /// A missing route object is always an error, and an empty name is an error unless the item
        /// is an outpatient supply. A typed name without an IEN is resolved by a server lookup. On
        /// success the route object passed in is updated in place with the IEN and abbreviation, so
        /// validation also changes the model.
        /// </summary>
        private static void ValidateRoute(ref string errMsg, MedicationRoute route, string ien)
        {
            if (route == null)
            {
                AppendText(ref errMsg, "Route must be entered.");
            }
            else if (string.IsNullOrEmpty(route.Name) && !IsSupplyAndOutPatient(ien))
                AppendText(ref errMsg, "Route must be entered.");
            else if (!string.IsNullOrEmpty(route.Name) && string.IsNullOrEmpty(route.Ien))
            {
                MedsRpcCalls.LookupRoute(route.Name, out var ien1, out var abv);
                // "0" is the lookup's not-found answer; a route that already has an IEN is never
                // looked up again.
                if (ien1 == "0")
                {
                    AppendText(ref errMsg, "Route not found in the Medication Routes file.");
                }
                else
                {
                    route.Ien = ien1;
                    route.Abbreviation = abv;
                }
            }
        }

        /// <summary>
        /// Nothing is checked when the step has no route, because the server decides whether a
        /// schedule is required from the orderable, route and drug together.
        /// </summary>
        private static void ValidateSchedule(ref string errMsg, ComplexMedStep step, string orderableIEN, string drugIEN)
        {
            if (step.Route == null) return;
            var routeIEN = step.Route.Ien;
            var scheduleRequired = MedsRpcCalls.ScheduleRequired(orderableIEN, routeIEN, drugIEN);
            if ((step.Schedule == null) & scheduleRequired)
            {
                AppendText(ref errMsg, "Schedule must be entered.");
            }
            else
            {
                var scheduleName = step.Schedule?.Name ?? "";
                // These branches are exclusive, so only the first matching problem is reported for
                // a schedule.
                if (string.IsNullOrEmpty(scheduleName) & scheduleRequired)
                    AppendText(ref errMsg, "Schedule must be entered.");
                else if (scheduleName.Any(c => char.IsControl(c)))
                {
                    AppendText(ref errMsg, "Schedule cannot contain control characters");
                }
                else if (string.IsNullOrEmpty(scheduleName?.Trim()) && !Patient.IsInpatient)
                {
                    AppendText(ref errMsg, "Schedule must be entered.");
                }
                else if (!string.IsNullOrEmpty(scheduleName))
                {
                    // The name is checked against the inpatient ('I') or outpatient ('O')
                    // schedules, depending on the current patient.
                    var result = Patient.IsInpatient
                        ? MedsRpcCalls.ValidSchedule(scheduleName, 'I')
                        : MedsRpcCalls.ValidSchedule(scheduleName, 'O');
                    switch (result)
                    {
                        // The server gave no answer, so the local format rules below run; each one
                        // that fails adds its own line, and one schedule can yield several
                        // messages.
                        case SCH_NO_RTN:
                            if (scheduleName.Contains(("\"").ToString()))
                                AppendText(ref errMsg, "Schedule must not have quotemarks in it.");

                            if (scheduleName.StartsWith("-"))
                                AppendText(ref errMsg, "Schedule must not have a dash at the beginning.");

                            // Two or more spaces fail; for example, "A B C" has two.
                            if (scheduleName.Count(c => c == ' ') > 1)
                                AppendText(ref errMsg, $"Schedule must have only one space in it.");

                            if (scheduleName.Length > 70)
                                AppendText(ref errMsg, "Schedule must be less than 70 characters.");

                            // Catches PRN typed with a stray space inside it; a plain "PRN"
                            // matches neither string.
                            if (scheduleName.Contains("P RN") || scheduleName.Contains("PR N"))
                                AppendText(ref errMsg, "Schedule cannot include PRN - use Comments to enter PRN.");

                            if (scheduleName.Contains("Q0"))
                                AppendText(ref errMsg, "Schedule cannot be Q0");

                            if (scheduleName.StartsWith(" "))
                                AppendText(ref errMsg, "Schedule may not have leading spaces.");

                            break;
                        // The server answered but could not resolve the name; SCH_GOOD matches no
                        // case and adds nothing.
                        case SCH_BAD:
                            AppendText(ref errMsg, "Unable to resolve non-standard schedule.");
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// For electronic routing, sums the lengths of the calculated SIG, the patient instructions
        /// (counted only when the order is not outpatient) and the comments (counted only when the
        /// server says comments go to the SIG), then compares the total with the selected
        /// pharmacy's limit. For example, SIG 120 plus comments 40 gives 160; with a limit of 140,
        /// the message ends "(160)". Without a pharmacy there is no limit (a missing pharmacy is
        /// reported by ValidateData).
        /// </summary>
        private static void ValidateSIGLength(ref string errMsg, MedicationModel medication)
        {
            var pharmMethod = "";
            if (medication.PickupRouting != null)
                pharmMethod = medication.PickupRouting.Code;
            if (pharmMethod == "E" && medication.Pharmacy != null)
            {
                int tmpSigLength = 0;
                if (!string.IsNullOrEmpty(medication.SIGCalculated))
                    tmpSigLength += medication.SIGCalculated.Length;
                if (!string.IsNullOrEmpty(medication.PatientInstructions) &&
                    medication.OrderType != OrderType.Outpatient)
                    tmpSigLength += medication.PatientInstructions.Length;
                if (MedsRpcCalls.GetPRVCommentToSIG())
                    if (!string.IsNullOrEmpty(medication.Comments))
                        tmpSigLength += medication.Comments.Length;


                int maxSigLength = medication.Pharmacy.Pharmacy.MaxSigLength;
                if (tmpSigLength > maxSigLength)
                    AppendText(ref errMsg,
                        $"SIG length for electronic routing to selected pharmacy is limited to {maxSigLength} characters." +
                        $"({tmpSigLength})");
            }
        }

        /// <summary>
        /// Flags Notes to Pharmacy (Comments) that start with five spaces and Patient Instructions
        /// that end with five; the count in each message comes from SP5.Length.
        /// </summary>
        private static void ValidateSpaces(ref string errMsg, MedicationModel medication)
        {
            if (medication.Comments.StartsWith(SP5))
                AppendText(ref errMsg, "Notes to Pharmacy has " + SP5.Length + " or more leading spaces.");
            if (!string.IsNullOrEmpty(medication.PatientInstructions))
                if (medication.PatientInstructions.EndsWith(SP5))
                    AppendText(ref errMsg, "Patient Instructions has " + SP5.Length + " or more trailing spaces.");
        }

        private static void ValidateSpacesref(ref string errMsg, MedicationModel medication)
        {
            if (medication.Comments.StartsWith(SP5))
                AppendText(ref errMsg, "Notes to Pharmacy has " + SP5.Length + " or more leading spaces.");
            if (medication.Comments.EndsWith(SP5))
                AppendText(ref errMsg, "Patient Instructions has " + SP5.Length + " or more trailing spaces.");
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Always assigns orderCheckList. When order checks are off, it returns true with an empty
        /// list and shows nothing. Otherwise the server's order checks are shown in the accept
        /// dialog, and the dialog's answer decides the result.
        /// </summary>
        public static bool AcceptOrderCheck(Window owner, MedicationModel medication,
            out IList<string> orderCheckList)
        {
            var retVal = true;

            //Check the Order Checks
            if (MedsRpcCalls.OrderChecksEnabled())
            {
                IList<string> ociList = new List<string>();
                var startDate = "";

                // Start with Start Date
                if (medication.StartDate != null)
                    startDate = medication.StartDate.Value.ToString("MMM dd, yyyy");
                BuildOrderCheckItems(medication, ociList);
                orderCheckList =
                    MedsRpcCalls.OrderChecksOnAccept(Patient.Handle, medication.DialogDefinition, startDate, Encounter.Location, ociList);
                retVal = OrderChecks(owner, orderCheckList);
            }
            else
            {
                orderCheckList = new List<string>();
            }

            return retVal;
        }

        /// <summary>
        /// Loops until the server's DEA check passes or the user cancels. On each pass, an
        /// orderable with the "2345" DEA classification first needs mailing addresses for both
        /// patient and provider; a missing address returns an error at once. A failed DEA check
        /// asks Retry or Cancel. Cancel returns an error with its message suppressed. Retry
        /// prepares the encounter again and repeats every check with the newly chosen provider.
        /// </summary>
        public static ValidationResult CanOrderDEA(int orderableIen, int providerIen, bool isInpatient)
        {
            var patient = Patient.Handle;
            var result = new ValidationResult();
            string ocMsg;
            // Track whether a DEA med is actually chosen
            bool isDeaMedChosen = false;

            do
            {
                // Check currently selected medication's DEA classification
                if (MedsRpcCalls.IsDEAClassified(orderableIen, "2345"))
                {
                    isDeaMedChosen = true;
                    string subject;
                    if (!MedsRpcCalls.CheckAddress(patient, providerIen, MedsRpcCalls.AddressCheckSubject.Both, out subject))
                    {
                        result.SetErrorMessage(
                            $@"{subject} must have a mailing address defined to order this medication",
                            "Patient Address Required");
                        return result;
                    }
                }

                // Move on to other checks -- warnings & errors
                ocMsg = MedsRpcCalls.DEACheckFailed(orderableIen, providerIen, isInpatient);
                // A null message means the DEA check passed, which also ends the loop.
                if (ocMsg != null)
                {
                    var disp = MessageService.Ask($"{ocMsg}\n\nClick RETRY to select another provider.\nClick CANCEL to cancel the current order.",
                        QuestionType.RetryCancel, "Order not completed", false);
                    if (disp == InteractionResult.Cancel)
                    {
                        result.SetErrorMessage(ocMsg, "Order not completed");
                        result.SuppressMessage = true;
                        return result;
                    }

                    // Otherwise Retry - select another Encounter Provider
                    Encounter.Prepare();
                    // The new provider replaces the argument, so the next pass runs the address
                    // and DEA checks against that provider.
                    providerIen = Encounter.Provider;
                }
            } while (ocMsg != null);


            // After the loop only warnings remain. The first is raised when a classified
            // medication was chosen while electronic controlled-substance prescribing is off for
            // the site or the user; otherwise the second is raised when the provider hash check
            // fails. The first match is returned, and ValidateSelectedMed still lets the order
            // continue on a warning.
            if (isDeaMedChosen && (!MedsRpcCalls.EPCSEnabled_Site() || !MedsRpcCalls.EPCSEnabled_User()))
            {
                result.SetWarning("Electronic Prescribing for Controlled Substances(EPCS) is not currently enabled for you." +
                    "\nYou will be required to print and sign hardcopy Controlled Substance prescriptions.", "EPCS Not Enabled");
                return result;
            }
            else if (MedsRpcCalls.ShouldVerifyProviderHash(orderableIen) && MedsRpcCalls.IsProviderHashTampered(providerIen))
            {
                result.SetWarning("Electronic Prescribing for Controlled Substances(EPCS) is not currently enabled for you." +
                    "\nYou will be required to print and sign hardcopy Controlled Substance prescriptions.", "Failed Hash Comparison");
                return result;
            }

            return result;
        }

        /// <summary>
        /// The cast to decimal throws OverflowException for values outside decimal's range and for
        /// NaN.
        /// </summary>
        public static string DecimalToWords(double number)
        {
            return DecimalToWords((decimal)number);
        }

        /// <summary>
        /// Spells the whole part and repeats it in digits, then names the fraction only if it is a
        /// half, a third, a quarter, two thirds or three quarters. Thirds match a small range, so
        /// 1.333 works. Any other fraction returns the plain number text instead of words.
        /// Examples: 2.5 gives "TWO (2) AND ONE-HALF (1/2)", 0.25 gives "ONE-FOURTH (1/4)", and 1.2
        /// gives "1.2". The cast to int throws OverflowException above int.MaxValue.
        /// </summary>
        public static string DecimalToWords(decimal number)
        {
            decimal absValue = Math.Abs(number);
            int intPart = (int)absValue;
            // Compared as a double; 0.5, 0.25 and 0.75 convert to doubles exactly, so the equality
            // tests below hold for them.
            double fracPart = (double)(absValue - intPart);

            // Trim removes the trailing space that NumberToWords leaves after HUNDRED, THOUSAND or
            // MILLION, so 200 gives "TWO HUNDRED (200)".
            var words = NumberToWords(intPart).Trim() + string.Format(" ({0})", intPart);
            var decimalWords = "";

            if (fracPart > 0)
            {
                if (fracPart == 0.5)
                    decimalWords = "ONE-HALF (1/2)";

                else if (fracPart >= 0.33 && fracPart <= 0.34)
                    decimalWords = "ONE-THIRD (1/3)";

                else if (fracPart == 0.25)
                    decimalWords = "ONE-FOURTH (1/4)";

                else if (fracPart >= 0.66 && fracPart <= 0.67)
                    decimalWords = "TWO-THIRDS (2/3)";

                else if (fracPart == 0.75)
                    decimalWords = "THREE-FOURTHS (3/4)";
                else
                    return number.ToString();
            }

            if (decimalWords != "")
            {
                // With no whole part, the fraction words replace "ZERO (0)" entirely.
                if (intPart == 0)
                    words = decimalWords;
                else
                    words = words + " AND " + decimalWords;
            }

            // The sign is added last because the work above uses the absolute value: -1.5 gives
            // "MINUS ONE (1) AND ONE-HALF (1/2)".
            if (number < 0)
                words = "MINUS " + words;

            return words;
        }

        /// <summary>
        /// Maps an order type to its dialog ID. Any type without a case leaves the ID empty and
        /// throws, so only these four types yield an ID.
        /// </summary>
        public static string DialogIDFromOrderType(OrderType orderType)
        {
            // NonVA - PSH  Med
            // Inpatient - PSI Med
            // IV - PSIV Med
            // Outpatient - PSO OP Med
            var di = "";

            switch (orderType)
            {
                case OrderType.NonVA:
                    //for now assume role is administer
                    di = "PSH";
                    break;

                case OrderType.Inpatient:
                    //for now assume role is administer
                    di = "PSI";
                    break;

                case OrderType.IV:
                    //for now assume role is administer
                    di = "PSIV";
                    break;

                case OrderType.Outpatient:
                    //for now assume role is supply
                    di = "PSO";
                    break;
            }

            if (string.IsNullOrEmpty(di))
                throw new Exception("Unable to determine a Dialog ID, unknown Medication Order Type");

            return di;
        }

        /// <summary>
        /// Walks the steps while keeping the previous one, and acts on the first later step whose
        /// dose name is empty. If that step directly follows the first step, nothing changes.
        /// Otherwise, when its route name is also empty, the previous step's conjunction is
        /// cleared, with a warning if warn is set and a conjunction was present. Each step's Dose
        /// and Route must be non-null.
        /// </summary>
        public static void DropLastSequence(MedicationModel medication, bool warn = false)
        {
            // There is no previous step before the first pass
            ComplexMedStep prev = null;


            foreach (var step in medication.ComplexSteps)
            {
                if (prev != null)
                {
                    if (string.IsNullOrEmpty(step.Dose.Name))
                    {
                        if (prev == medication.ComplexSteps[0])
                        {
                            // Keep the first line
                            break;
                        }

                        if (string.IsNullOrEmpty(step.Route.Name))
                        {
                            if (warn && !string.IsNullOrEmpty(prev.Conjunction))
                            {
                                MessageService.WarnMessage($"The \"{prev.Conjunction}\" is not associated " +
                                                           "with the comment field, and has been deleted.");
                            }

                            prev.Conjunction = "";
                            break;
                        }
                    }
                }

                prev = step;
            }
        }

        /// <summary>
        /// Returns true for non-complex orders. For complex ones, once a row with a dose name has
        /// been seen, every later row must have a dose name and must follow a row with a
        /// conjunction, except a last row without a dose name (kept for a comment). The first
        /// failure shows a Sequence Error dialog and returns false. Rows before the first dose
        /// name are passed over.
        /// </summary>
        public static bool IsValidComplexMed(MedicationModel medication)
        {
            var result = true;
            if (medication.IsComplexMedication)
            {
                var dose = "";
                var conj = "";
                foreach (var m in medication.ComplexSteps)
                {
                    if (string.IsNullOrEmpty(dose))
                    {
                        //Still validating the first dose.
                        dose = m.Dose == null ? "" : m.Dose.Name;
                        conj = m.Conjunction;
                    }
                    else
                    {
                        //Validating second and beyond doses.
                        //We still intend to allow for a blank storage of the comment in the last line,
                        //so skip the validation check if the last one has no dosage.
                        var m1 = m.Dose != null && !string.IsNullOrEmpty(m.Dose.Name);
                        if (!m1 && m == medication.ComplexSteps.Last()) break;

                        result = (!string.IsNullOrEmpty(dose) & m1 && !string.IsNullOrEmpty(conj));
                        if (!result)
                        {
                            MessageService.ErrorMessage(
                                "To be able to complete a complex order every row except for the last row must have a conjunction defined.\n\n" +
                                "Verify that all rows have a conjunction defined.", "Sequence Error");
                            break;
                        }


                        dose = m.Dose == null ? "" : m.Dose.Name;
                        conj = m.Conjunction;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Recursively splits off millions, thousands and hundreds, spells each group with this
        /// same method, then spells the last two digits from the tables. Example: 1234567 gives
        /// "ONE MILLION TWO HUNDRED THIRTY-FOUR THOUSAND FIVE HUNDRED SIXTY-SEVEN". Results can end
        /// with a space (200 gives "TWO HUNDRED "). For int.MinValue, Math.Abs throws
        /// OverflowException.
        /// </summary>
        public static string NumberToWords(int number)
        {
            if (number == 0)
                return unitsMap[0];

            if (number < 0)
                return "MINUS " + NumberToWords(Math.Abs(number));
            
            var words = "";

            if (number / 1000000 > 0)
            {
                words += NumberToWords(number / 1000000) + " MILLION ";
                number %= 1000000;
            }

            if (number / 1000 > 0)
            {
                words += NumberToWords(number / 1000) + " THOUSAND ";
                number %= 1000;
            }

            if (number / 100 > 0)
            {
                words += NumberToWords(number / 100) + " HUNDRED ";
                number %= 100;
            }

            if (number > 0)
            {
                // Below 20 the units table has a word of its own; from 20 up, the tens word is
                // joined to a nonzero ones digit by a hyphen, so 45 gives FORTY-FIVE.
                if (number < 20)
                    words += unitsMap[number];
                else
                {
                    words += tensMap[number / 10];
                    if (number % 10 > 0)
                        words += "-" + unitsMap[number % 10];
                }
            }

            return words;
        }

        /// <summary>
        /// Shows the given order checks in an accept dialog owned by owner and returns the dialog's
        /// result.
        /// </summary>
        public static bool OrderChecks(Window owner, IList<string> orderChecks)
        {
            var ac = new AcceptOrderViewModel(owner);
            return ac.Execute(orderChecks);
        }

        /// <summary>
        /// Expects digits only. Seven characters become groups of 3 and 4; anything else is split
        /// 3, 3 and 4, so "1234567890" gives "123.456.7890". Any value other than seven characters
        /// that is shorter than ten makes Substring throw ArgumentOutOfRangeException, and
        /// characters past the tenth are dropped.
        /// </summary>
        public static string PhoneToString(string value, string delimiter = ".")
        {
            // XXX-XXXX
            if (value.Length == 7)
                return value.Substring(0, 3) + delimiter + value.Substring(3, 4);
            // XXXXXXXXXX
            return value.Substring(0, 3) +
                   delimiter + value.Substring(3, 3) +
                   delimiter + value.Substring(6, 4);
        }

        /// <summary>
        /// Reverses PhoneToString by removing every delimiter.
        /// </summary>
        public static string StringToPhone(string value, string delimiter = ".")
        {
            return value.Replace(delimiter, "");
        }

        /// <summary>
        /// Has the server compute the maximum refills onto the model, then lowers Refills to that
        /// maximum when it is positive. A maximum of zero leaves Refills alone, and ValidateData
        /// reports any excess later.
        /// </summary>
        public static void UpdateRefills(MedicationModel medication)
        {
            MedsRpcCalls.CalcMaxRefills(medication, Patient.Handle.ToString());
            if (medication.MaxRefills > 0)
                if (medication.Refills > medication.MaxRefills)
                    medication.Refills = medication.MaxRefills;
        }

        /// <summary>
        /// Collects every failing rule into errMsg, which starts empty; an empty result means the
        /// order passed. Messages appear in check order: user and encounter, orderable and free
        /// text, steps, conjunctions, outpatient fields, then the shared checks. OrderableItem and
        /// Comments must be non-null.
        /// </summary>
        public static void ValidateData(MedicationModel medication, out string errMsg)
        {
            errMsg = "";

            if (User.NoOrdering)
                AppendText(ref errMsg, "Ordering has been disabled.  Press Cancel.");

            if (Patient.IsInpatient)
                if (Encounter.Location == 0)
                    AppendText(ref errMsg, "A location must be identified.");
            if (Encounter.Provider == 0 || (!MedsRpcCalls.PersonHasKey(Encounter.Provider, "PROVIDER")))
                AppendText(ref errMsg, "A provider who is authorized to write orders must be identified.");

            if (medication.OrderableItem.Id == 0)
                AppendText(ref errMsg, "Medication must be selected.");

            // U joins the fields sent to the server (see BuildOrderCheckItems), so free text may
            // not contain it.
            if (medication.Comments.Contains(U))
                AppendText(ref errMsg, "Comments cannot contain a \"^\".");

            if (!string.IsNullOrEmpty(medication.PatientInstructions))
                if (medication.PatientInstructions.Contains(U))
                    AppendText(ref errMsg, "Patient Instructions cannot contain a \"^\".");

            foreach (var s in medication.ComplexSteps)
            {
                ValidateDosage(ref errMsg, s.Dose, medication.OrderableItem.SIEN);
                ValidateRoute(ref errMsg, s.Route, medication.OrderableItem.SIEN);
                ValidateSchedule(ref errMsg, s, medication.OrderableItem.SIEN, medication.Ien);

                // If it's not complex, we only need to validate the first step.
                if (!medication.IsComplexMedication)
                    break;
            }

            // Conjunctions are checked only with two or more steps, since a single step has
            // nothing to link.
            if (medication.IsComplexMedication && medication.ComplexSteps.Count > 1)
                ValidateConjunctions(ref errMsg, medication.ComplexSteps);
            if (medication.OrderType == OrderType.Outpatient)
            {
                // The indication is required either by a site setting or by the medication. When
                // one is present, it must also carry narrative text and a SNOMED code, and each
                // gap is reported separately.
                if ((MedsRpcCalls.IndicatorsRequiredAtSite || medication.ClinicalIndicatorRequired)
                    && medication.ClinicalIndicator == null)
                {
                    AppendText(ref errMsg, "A clinical indication for this order is required.");
                }
                else if (medication.ClinicalIndicator != null)
                {
                    if (string.IsNullOrEmpty(medication.ClinicalIndicator.NarrativeText))
                        AppendText(ref errMsg, "A clinical indication for this order is required.");

                    if (string.IsNullOrEmpty(medication.ClinicalIndicator.SNOMEDCode))
                        AppendText(ref errMsg, "Selected clinical indication lacks a SNOMED Concept ID.");
                }

                // Electronic routing needs a selected pharmacy; a routing with no name is reported
                // by the next check instead.
                if (medication.PickupRouting != null)
                {
                    if (!string.IsNullOrEmpty(medication.PickupRouting.Name))
                        if (medication.PickupRouting.Code == "E" && medication.Pharmacy == null)
                            AppendText(ref errMsg, "A pharmacy must be selected.");
                }

                if ((medication.PickupRouting == null) || string.IsNullOrEmpty(medication.PickupRouting.Name))
                    AppendText(ref errMsg, "A method for picking up the medication must be entered.");

                // Compares against the MaxRefills currently on the model, as set by UpdateRefills;
                // with a maximum of 3 and Refills of 5, the message reads "0 through 3".
                if (medication.Refills > medication.MaxRefills)
                    AppendText(ref errMsg, "The number of refills must be in the range of 0 through " +
                                           medication.MaxRefills);

                if (!MedsRpcCalls.IsValidQuantity(medication.Quantity))
                    AppendText(ref errMsg, "Unable to validate quantity.");

                // Days supply is checked on both sides: above the server's per-orderable maximum,
                // and below 1.
                var maxDaysSupply = MedsRpcCalls.GetMaxDaysSupplyForOrderable((int)medication.OrderableItem.Id);
                if (medication.DaysSupply > maxDaysSupply)
                    AppendText(ref errMsg, $"Days Supply may not be greater than {maxDaysSupply}.");

                if (medication.DaysSupply < 1)
                    AppendText(ref errMsg, $"Days Supply may not be less than 1.");
            }
            // These checks run for every order type, not only outpatient.
            ValidateNoLeadingTrailingZero(ref errMsg, medication?.QuantityText);
            ValidateCommentLength(ref errMsg, medication);
            ValidateSIGLength(ref errMsg, medication);
            ValidateSpaces(ref errMsg, medication);
            ValidatePharmacyEPCS(ref errMsg, medication);
            ValidateDetox(ref errMsg, medication);
            ValidateEarliestDate(ref errMsg, medication);
            ValidateDaySupplyandQuantityErrorMsg(ref errMsg, medication);
        }

        /// <summary>
        /// Asks the server for the provider's X number, based on the orderable and the indication's
        /// SNOMED code, which may be null when there is no indication. Only the answer "-1" adds
        /// the message; any other value passes.
        /// </summary>
        public static void ValidateDetox(ref string errMessage, MedicationModel med)
        {
            const string NA = "-1";

            // Check for DEA X-number on this provider for buprenorphine types
            int oiId = (int)med.OrderableItem.Id;
            string nadeanVal = med.ClinicalIndicator?.SNOMEDCode;
            string xNumber = MedsRpcCalls.GetNadeanNumber(oiId, nadeanVal, Context.Encounter.Provider);

            if (xNumber == NA)
            {
                AppendText(ref errMessage, "The selected medication and clinical indicator require that the ordering provider has a DEA X Number");
            }
        }

        /// <summary>
        /// Skipped unless the model requires an earliest date. The date is sent to the server as
        /// its FM date string. An answer starting with "1" carries the first allowed date as its
        /// second U piece, which is shown back to the user. An answer starting with "-1" means no
        /// more orders today. Any other answer passes.
        /// </summary>
        public static void ValidateEarliestDate(ref string errMessage, MedicationModel med)
        {
            if (!med.EarliestDateRequired)
                return;

            int oiId = (int)med.OrderableItem.Id;
            string eDateFM = MSC.VC.Common.DateFunctions.DateToFMDateStr(med.EarliestDate.Date);
            string eDate = med.EarliestDate.ToShortDateString();
            string validDate = MedsRpcCalls.ValidateEarliestDate(oiId, eDateFM, Patient.Handle, Encounter.Provider, med.DaysSupply, med.Drug.SIEN);
            if (validDate.StartsWith("1"))
                AppendText(ref errMessage, $"The selected earliest date '{eDate}' is not allowed\n" +
                    $"Please change the date to {DateFunctions.FMDateStrToDate(MFunctions.Piece(validDate, U, 2)).ToShortDateString()} or later.");
            else if (validDate.StartsWith("-1"))
                AppendText(ref errMessage, $"No additional orders may be placed today\non {Patient.Name} for {med.Name}.");
        }

        /// <summary>
        /// Non-VA orders get only the zero rules, applied to numbers in the dosage name; a null
        /// medication or dosage leaves errMsg empty.
        /// </summary>
        public static void ValidateNonVAData(MedicationModel medication, out string errMsg)
        {
            errMsg = "";


            var numberStrings = medication?.Dosage == null ? null : StringExtensions.ExtractNumbers(medication.Dosage.Name);
            if (numberStrings != null)
                foreach (var numberString in numberStrings)
                    ValidateNoLeadingTrailingZero(ref errMsg, numberString);
        }

        /// <summary>
        /// Both parts apply only to electronic routing (no pickup routing: neither). A pharmacy without the EPCS service level is rejected for
        /// "2345"-classified orderables, and the patient must have a mailing address.
        /// </summary>
        public static void ValidatePharmacyEPCS(ref string errMsg, MedicationModel med)
        {
            if (med.PickupRouting?.Code == "E")

                if (med.Pharmacy?.Pharmacy != null && MedsRpcCalls.IsDEAClassified((int)med.OrderableItem.Id, "2345")
                    && !med.Pharmacy.Pharmacy.HasServiceLevel(PharmacyModel.ServiceLevel.EPCS))
                {
                    AppendText(ref errMsg, "The selected Pharmacy does not accept controlled substance prescriptions.");
                }

            if (med.PickupRouting?.Code == "E")
            {
                var patient = Patient.Handle;
                var pId = Encounter.Provider;
                string subject;
                if (!MedsRpcCalls.CheckAddress(patient, pId, MedsRpcCalls.AddressCheckSubject.Patient, out subject))
                {
                    AppendText(ref errMsg,
                        $"{subject} must have a mailing address defined for external pharmacy orders.");
                }
            }
        }

        /// <summary>
        /// Gates a newly selected medication in this order: drug test, active orderable, site CII
        /// setting, formulary alternatives, then CanOrderDEA. The first gate that fails shows its
        /// message, where it has one, and returns false.
        /// </summary>
        public static bool ValidateSelectedMed(Window owner, MedicationModel medication)
        {
            // Drug test check (DEA and NON-EPCS and CII and HAS ODOSE)
            if (!MedsRpcCalls.PassDrugTest(medication, "N", medication.OrderType == OrderType.Inpatient))
                return false;

            // Should Activate Meds
            if (!MedsRpcCalls.IsActivateOI(out var response, (int)medication.OrderableItem.Id))
            {
                MessageService.InfoMessage(response);
                return false;
            }

            // Check Controlled Sub Ordering
            if (!MedsRpcCalls.CIIOrdering((int)medication.OrderableItem.Id))
            {
                MessageService.InfoMessage($@"This facility has disabled the ordering of CII medications.", "CII ordering disabled");
                return false;
            }

            // Formulary alternatives check
            if (medication.OrderableItem.Str.Contains(" NF"))
            {
                var ac = new MedOIFormularyAlternativesViewModel(owner);
                ac.Execute(medication, MedsRpcCalls.LoadFormularyAltOI((int)medication.OrderableItem.Id, (medication.OrderType == OrderType.Inpatient)));
            }

            // Can Order DEA
            var result =
               CanOrderDEA((int)medication.OrderableItem.Id, Encounter.Provider, medication.OrderType == OrderType.Inpatient);
            // A DEA warning is shown and the medication stays selected; only an error rejects it.
            if (result.Result == ResultType.Warning)
                result.ShowMessage();
            else if (result.Result == ResultType.Error)
            {
                result.ShowMessage();
                return false;
            }

            return true;
        }

        /// <summary>
        /// The last step must have no conjunction and every earlier step must have one; each rule
        /// adds at most one message, however many steps break it.
        /// </summary>
        private static void ValidateConjunctions(ref string errMsg, IEnumerable<ComplexMedStep> steps)
        {
            // Get all steps in a list for ease of use
            var allSteps = steps.ToList();
            var lastStep = allSteps.Last();

            // All but the last step must have a conjunction
            allSteps.Remove(lastStep);

            if (!string.IsNullOrEmpty(lastStep.Conjunction))
                AppendText(ref errMsg, @"The final dosage may not have a conjunction (then/and).");
            if (allSteps.Any(x => string.IsNullOrEmpty(x.Conjunction)))
                AppendText(ref errMsg, @"Missing one or more conjunctions.");
        }

        #endregion
    }
}
