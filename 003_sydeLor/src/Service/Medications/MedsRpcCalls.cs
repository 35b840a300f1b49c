/*
 * The server calls of medication orders: what the medication model, the order's group map and the
 * order checks and validation (MedsOrderValidation) ask of the server. Each call is one RPC; the
 * RPCs the code names are used (ORWORDG MAPSEQ, ORWDXC ...), the others are named in the style
 * of the pharmacy calls beside them (BEHORXFN ..., listed in the README). A flag reply is "1" for
 * yes; a list reply is one item a line.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using sydeLor.Model.Medications;
using CDACommon.VueCentric;
using MSC.VC.Common;
using NORVOTRO.Model;

namespace sydeLor.Service.Medications
{
    public static class MedsRpcCalls
    {
        /// <summary>Who must have a mailing address on file for an order.</summary>
        public enum AddressCheckSubject
        {
            Patient = 1,
            Provider = 2,
            Both = 3
        }

        /// <summary>The patient's address, the provider's or both: false when one is missing; subject then names who ("Patient", "Provider").</summary>
        public static bool CheckAddress(int patient, int provider, AddressCheckSubject check, out string subject)
        {
            var reply = RpcClient.CallString("BEHORXFN ADDRCHK", patient, provider, (int)check);
            subject = reply.Piece(MFunctions.U, 2);
            return reply.Piece(MFunctions.U, 1) == "1";
        }

        /// <summary>The new order's most refills (the medication's MaxRefills) for the patient, drug and days supply.</summary>
        public static void CalcMaxRefills(MedicationModel medication, string patient)
        {
            medication.MaxRefills = RpcClient.CallInt("BEHORXFN MAXREF", patient, medication.OrderableItem?.SIEN, medication.DaysSupply, medication.OrderType.ToString());
        }

        /// <summary>True when the site allows orders of schedule II drugs (the orderable is one).</summary>
        public static bool CIIOrdering(int orderableIen) => RpcClient.CallBool("BEHORXFN CIIOK", orderableIen);

        /// <summary>Why the provider may not order the orderable (DEA registration), or null when the provider may.</summary>
        public static string DEACheckFailed(int orderableIen, int provider, bool isInpatient)
        {
            var reply = RpcClient.CallString("BEHORXFN DEACHK", orderableIen, provider, isInpatient ? 1 : 0);
            return string.IsNullOrEmpty(reply) ? null : reply;
        }

        public static bool EPCSEnabled_Site() => RpcClient.CallBool("BEHORXFN EPCSSITE");

        public static bool EPCSEnabled_User() => RpcClient.CallBool("BEHORXFN EPCSUSER", Context.User.Handle);

        /// <summary>One field of a FileMan entry (file, entry, field, flags as FileMan's GETS takes them).</summary>
        public static string FetchDataElement(int ien, int file, string field, string flags) => RpcClient.CallString("BEHORXFN GETFLD", file, ien, field, flags);

        /// <summary>The most days supply the orderable may be ordered for.</summary>
        public static int GetMaxDaysSupplyForOrderable(int orderableIen) => RpcClient.CallInt("BEHORXFN MAXDAYS", orderableIen);

        /// <summary>An order's lines by its number ("~id^group^..." then its text), as the order list gives them.</summary>
        public static IList<string> GetMedsOrderByIFN(string orderId) => RpcClient.CallList("ORWORR GETBYIFN", orderId);

        /// <summary>The provider's DEA X number for the orderable and indication; "-1" when one is needed and missing.</summary>
        public static string GetNadeanNumber(int orderableIen, string snomedCode, int provider) => RpcClient.CallString("BEHORXFN XNUMBER", orderableIen, snomedCode, provider);

        /// <summary>The explanations of an outside (over the counter) medication, "number^text" a line.</summary>
        public static ObservableCollection<StringId> GetOtcStatements()
        {
            return new ObservableCollection<StringId>(RpcClient.CallList("BEHORXFN OTCSTMT").Select(l => new StringId(l.Piece(MFunctions.U, 2), l.Piece(MFunctions.U, 1))));
        }

        /// <summary>The address of an order's image in the image archive.</summary>
        public static string GetPACSImageURL(string orderId, string hrn) => RpcClient.CallString("BEHORXFN PACSURL", orderId, hrn);

        /// <summary>True when the provider's comments count into the length of the sig.</summary>
        public static bool GetPRVCommentToSIG() => RpcClient.CallBool("BEHORXFN PRVCMT");

        /// <summary>True when the site requires a clinical indication on outpatient orders.</summary>
        public static bool IndicatorsRequiredAtSite => RpcClient.CallBool("BEHORXFN INDREQ");

        /// <summary>True when the orderable may be ordered; otherwise response says why.</summary>
        public static bool IsActivateOI(out string response, int orderableIen)
        {
            var reply = RpcClient.CallString("BEHORXFN ACTOI", orderableIen);
            response = reply.Piece(MFunctions.U, 2);
            return reply.Piece(MFunctions.U, 1) == "1";
        }

        /// <summary>True when the orderable is in one of the DEA schedules given ("2345": schedules II to V).</summary>
        public static bool IsDEAClassified(int orderableIen, string schedules) => RpcClient.CallBool("BEHORXFN ISDEA", orderableIen, schedules);

        /// <summary>True when the provider's stored credentials no longer match their hash.</summary>
        public static bool IsProviderHashTampered(int provider) => RpcClient.CallBool("BEHORXFN HASHBAD", provider);

        public static bool IsValidQuantity(double quantity) => RpcClient.CallBool("BEHORXFN VALQTY", quantity);

        /// <summary>The display groups of orders, "number=sequence^name^..." a line.</summary>
        public static IList<string> LoadDGroupMap() => RpcClient.CallList("ORWORDG MAPSEQ");

        /// <summary>The formulary alternatives of a non-formulary orderable, "number^name" a line.</summary>
        public static IList<string> LoadFormularyAltOI(int orderableIen, bool isInpatient) => RpcClient.CallList("BEHORXFN FORMALT", orderableIen, isInpatient ? "I" : "O");

        /// <summary>A route's number and abbreviation by its name; number "0" when there is none.</summary>
        public static void LookupRoute(string name, out string ien, out string abbreviation)
        {
            var reply = RpcClient.CallString("BEHORXFN ROUTE", name);
            ien = reply.Piece(MFunctions.U, 1);
            if (ien == "")
                ien = "0";
            abbreviation = reply.Piece(MFunctions.U, 2);
        }

        /// <summary>False when the orderable is an oral liquid and the dose is not in metric units.</summary>
        public static bool MedIsLiquidandMetric(string orderableIen, string dose) => RpcClient.CallBool("BEHORXFN LIQMETRIC", orderableIen, dose);

        /// <summary>True when the orderable is a supply.</summary>
        public static bool MedIsSupply(string orderableIen) => RpcClient.CallBool("BEHORXFN ISSUPPLY", orderableIen);

        /// <summary>True when the site checks orders as they are accepted.</summary>
        public static bool OrderChecksEnabled() => RpcClient.CallBool("ORWDXC ON");

        /// <summary>The order checks of accepting the order: one message a line.</summary>
        public static IList<string> OrderChecksOnAccept(int patient, string dialog, string startDate, int location, IList<string> orderCheckItems)
        {
            return RpcClient.CallList("ORWDXC ACCEPT", patient, dialog, startDate, location, orderCheckItems.ToArray());
        }

        /// <summary>False when the order fails the drug test (DEA, not EPCS, schedule II with a dose).</summary>
        public static bool PassDrugTest(MedicationModel medication, string flag, bool isInpatient)
        {
            return RpcClient.CallBool("BEHORXFN DRUGTEST", medication.OrderableItem?.SIEN, flag, isInpatient ? 1 : 0);
        }

        /// <summary>True when the person holds the security key.</summary>
        public static bool PersonHasKey(int person, string key) => RpcClient.CallBool("BEHORXFN HASKEY", person, key);

        /// <summary>True when the orderable, route and drug need a schedule.</summary>
        public static bool ScheduleRequired(string orderableIen, string routeIen, string drugIen) => RpcClient.CallBool("BEHORXFN SCHREQ", orderableIen, routeIen, drugIen);

        /// <summary>True when the orderable's prescriber credentials must be verified against their hash.</summary>
        public static bool ShouldVerifyProviderHash(int orderableIen) => RpcClient.CallBool("BEHORXFN HASHCHK", orderableIen);

        /// <summary>"1^first allowed date" when the earliest fill date is too early, "-1" when no order is allowed today; anything else passes.</summary>
        public static string ValidateEarliestDate(int orderableIen, string earliestDate, int patient, int provider, int daysSupply, string drugIen)
        {
            return RpcClient.CallString("BEHORXFN EARLIEST", orderableIen, earliestDate, patient, provider, daysSupply, drugIen);
        }

        /// <summary>1 when the schedule is known for inpatients ('I') or outpatients ('O'), 0 when it is not, -1 when the server cannot tell.</summary>
        public static int ValidSchedule(string schedule, char patientType)
        {
            var reply = RpcClient.CallString("BEHORXFN VALSCH", schedule, patientType.ToString());
            return string.IsNullOrEmpty(reply) ? -1 : Utility.StrToIntDef(reply, -1);
        }

        /// <summary>The value of the "key=value" line of key; "" when there is none.</summary>
        public static string ValueFromKey(IList<string> lines, string key)
        {
            var line = lines.FirstOrDefault(l => l.StartsWith(key + "="));
            return line == null ? "" : line.Substring(key.Length + 1);
        }
    }
}
