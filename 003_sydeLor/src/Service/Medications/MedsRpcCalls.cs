/*
 * The server calls of medication orders: what the medication model, the order's group map and the
 * order checks and validation (MedsOrderValidation) ask of the server. Each call is one RPC; the
 * RPCs the code names are used (ORWORDG MAPSEQ, ORWDXC ...), the others are named in the style
 * of the pharmacy calls beside them (BEHORXFN ..., listed in the README). A flag reply is "1" for
 * yes; a list reply is one item a line. An order comes back as the order list gives it (the lines of
 * ORWORR GETBYIFN: "~id^group^ordered^start^stop^status^..." then its text lines, each behind one
 * character). Locks and checks answer "1", or "0^why" when refused. The order dialog's prompts
 * (LoadDialogDefinitions) are kept here for the save of that dialog's order (SaveOrder).
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using sydeLor.Model;
using sydeLor.Model.Medications;
using sydeLor.ViewModel.Medications;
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

        /// <summary>One field of a FileMan entry (file, entry, field, flags as FileMan's GETS takes them): with "IE" the reply is "internal^external", and piece picks one of them (0: both).</summary>
        public static string FetchDataElement(int ien, int file, string field, string flags, int piece = 0)
        {
            var reply = RpcClient.CallString("BEHORXFN GETFLD", file, ien, field, flags);
            return piece > 0 ? reply.Piece(MFunctions.U, piece) : reply;
        }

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

        #region Orders: locks, actions, renewal, discontinue, save

        /// <summary>The prompts of the order dialog last loaded: their numbers in dialog order, and each number's prompt name ("ORDERABLE", "DOSE" ...).</summary>
        public static IList<string> DialogDefinitionKeys { get; } = new List<string>();
        public static Dictionary<string, string> DialogDefinitions { get; } = new Dictionary<string, string>();

        /// <summary>True when the provider may order medications; otherwise errorMsg says why.</summary>
        public static bool CheckAuthForMeds(int provider, out string errorMsg) => Flag(RpcClient.CallString("BEHORXFN AUTHMED", provider), out errorMsg);

        /// <summary>
        /// Discontinues the order for the reason (its number). The reply is "type^new order id": type 1 a discontinue
        /// order was made (it takes the new id and needs signing), 2 the unsigned order was deleted (new id "0"), 3 its status was changed.
        /// </summary>
        public static void DCOrder(MedsOrder order, int provider, int location, string reason, bool esigRequired, out int ancillaryFlag)
        {
            var reply = RpcClient.CallString("BEHORXFN DCORD", order.ID, provider, location, reason, esigRequired ? 1 : 0);
            ancillaryFlag = Utility.StrToIntDef(reply.Piece(MFunctions.U, 1), 0);
            var newId = reply.Piece(MFunctions.U, 2);
            if (newId != "")
                order.ID = newId;
        }

        /// <summary>Adds to orderChecks the order checks the rpc gives for the order (patient, order id).</summary>
        public static void DoOrderChecks(IList<string> orderChecks, string orderId, string rpc, string patient)
        {
            foreach (var check in RpcClient.CallList(rpc, patient, orderId))
                orderChecks.Add(check);
        }

        public static bool DoesOrderHaveSNOMEDConceptID(string orderId) => RpcClient.CallBool("BEHORXFN HASSCT", orderId);

        /// <summary>The number of the discontinue reason of that name ("" when there is none).</summary>
        public static string GetDCReasonIEN(string name)
        {
            StringId selected = null;
            return ListDCReasons(ref selected).FirstOrDefault(r => r.Str.Equals(name, StringComparison.OrdinalIgnoreCase))?.SIEN ?? "";
        }

        /// <summary>The medication's order (by its order number) as the server has it now, or null when there is none; attach: the order carries the medication.</summary>
        public static MedsOrder GetMedsOrderByMedicationModel(MedicationModel medication, bool attach)
        {
            if (string.IsNullOrEmpty(medication?.OrderId))
                return null;
            return ToOrder(GetMedsOrderByIFN(medication.OrderId), attach ? medication : null);
        }

        /// <summary>Fills the order's package and, for its orderable item ("package^orderable"), whether the site allows it (CII) and the provider's DEA check.</summary>
        public static void GetMedsOrderExtendedInfo(MedsOrder order, int provider, bool isInpatient)
        {
            var reply = RpcClient.CallString("BEHORXFN ORDINFO", order.ID);
            order.Package = reply.Piece(MFunctions.U, 1);
            var orderable = Utility.StrToIntDef(reply.Piece(MFunctions.U, 2), 0);
            order.CIIOrdering = orderable == 0 || CIIOrdering(orderable);
            order.ValidationResultDEA = orderable == 0 ? new ValidationResult() : MedsOrderValidation.CanOrderDEA(orderable, provider, isInpatient);
        }

        /// <summary>Where the orderable search reads: the orderable list of outside (non-VA) or outpatient medications, "list^count".</summary>
        public static OrderableListInfo GetOrderableListInfo(bool isNonVa)
        {
            var reply = RpcClient.CallString("BEHORXFN OILIST", isNonVa ? "NV" : "O");
            return new OrderableListInfo { ListIen = Utility.StrToIntDef(reply.Piece(MFunctions.U, 1), 0), Count = Utility.StrToIntDef(reply.Piece(MFunctions.U, 2), 0) };
        }

        /// <summary>The orderable item of an RxNorm code ("number^name"), or null when there is none.</summary>
        public static StringId GetOrderableByRxNorm(string rxNorm)
        {
            var reply = string.IsNullOrEmpty(rxNorm) ? "" : RpcClient.CallString("BEHORXFN RXNORMOI", rxNorm);
            return reply.Piece(MFunctions.U, 1) == "" ? null : new StringId(reply.Piece(MFunctions.U, 2), reply.Piece(MFunctions.U, 1));
        }

        /// <summary>The position in the orderable list where the text falls (0: none).</summary>
        public static int GetIndexOfOrderable(int listIen, string text) => RpcClient.CallInt("BEHORXFN OIINDEX", listIen, text);

        /// <summary>The orderable items from position first to last of the list, "number^name" a line.</summary>
        public static IList<StringId> GetSubsetOfOrderable(int listIen, int first, int last)
        {
            return RpcClient.CallList("BEHORXFN OISUBSET", listIen, first, last).Select(l => new StringId(l.Piece(MFunctions.U, 2), l.Piece(MFunctions.U, 1))).ToList();
        }

        /// <summary>The order's text, its lines joined.</summary>
        public static string GetOrderText(string orderId) => string.Join("\r\n", RpcClient.CallList("BEHORXFN ORDTEXT", orderId));

        /// <summary>A parameter's value (CIAVMRPC GETPAR), kept after the first read when cached.</summary>
        public static string GetParam(string name, bool cached) => RpmsDataRepository.GetParam(name, cached);

        /// <summary>The states of the pharmacy search, "code^name" a line.</summary>
        public static IList<string> GetStatesList() => RpcClient.CallList("BEHORXFN STATES");

        /// <summary>"name^number^provider type^NPI^PROVIDER key (0/1)^order keys (0 none, 1 ORELSE, 2 OREMAS, 5 both)" of the person.</summary>
        public static string GetUserInfo(int person) => RpcClient.CallString("BEHORXFN USERINFO", person);

        /// <summary>A setting the user keeps (the user's value of that parameter).</summary>
        public static string GetUserSetting(string name, bool cached) => RpmsDataRepository.GetParam(name, "USR", 1, cached);

        /// <summary>Forgets the order dialog loaded, so the next one is read afresh.</summary>
        public static void Init()
        {
            DialogDefinitionKeys.Clear();
            DialogDefinitions.Clear();
        }

        public static bool IsComplexOrder(string orderId) => RpcClient.CallBool("BEHORXFN ISCPLX", orderId);

        /// <summary>True when the order is a clinic (IMO) order.</summary>
        public static bool IsIMOOrder(string orderId) => RpcClient.CallBool("BEHORXFN ISIMO", orderId);

        /// <summary>True when clinic (IMO) orders may be placed at the location for the patient.</summary>
        public static bool IsValidIMOLoc(int location, string patient) => RpcClient.CallBool("BEHORXFN IMOLOC", location, patient);

        /// <summary>The reasons to discontinue an order, "number^name^1 when it is the default" a line; selected gets the default.</summary>
        public static IList<StringId> ListDCReasons(ref StringId selected)
        {
            var reasons = new List<StringId>();
            foreach (var line in RpcClient.CallList("BEHORXFN DCREASON"))
            {
                var reason = new StringId(line.Piece(MFunctions.U, 2), line.Piece(MFunctions.U, 1));
                reasons.Add(reason);
                if (line.Piece(MFunctions.U, 3) == "1")
                    selected = reason;
            }
            return reasons;
        }

        /// <summary>Reads the prompts of the order dialog of the order type, "number^prompt name" a line, for the save of its order.</summary>
        public static void LoadDialogDefinitions(OrderType orderType)
        {
            Init();
            foreach (var line in RpcClient.CallList("BEHORXFN DLGDEF", MedsOrderValidation.DialogIDFromOrderType(orderType)))
            {
                var key = line.Piece(MFunctions.U, 1);
                DialogDefinitionKeys.Add(key);
                DialogDefinitions[key] = line.Piece(MFunctions.U, 2);
            }
        }

        /// <summary>
        /// Fills pharmacies with the pharmacies found (one a line, as PharmacyModel reads them): lookBy holds Z (by zip code and radius),
        /// N (name: nameHow 0 starts with, 1 contains, 2 exact), C (city and state), T (of the types, ":" between them: R retail, M mail
        /// order, L long-term care, S specialty, H all hours, F fax, as the search view's type boxes name them; anyOf: one of them, else all).
        /// append keeps what pharmacies holds.
        /// </summary>
        public static void LoadPharmacies(IList<PharmacyViewModel> pharmacies, string lookBy, string zipCode, int radius, string name, string nameHow,
                                          string city, string state, string rxTypes, bool anyOf, bool append)
        {
            if (!append)
                pharmacies.Clear();
            foreach (var line in RpcClient.CallList("BEHORXFN PHARMS", lookBy, zipCode, radius, name, nameHow, city, state, rxTypes, anyOf ? 0 : 1))
                pharmacies.Add(new PharmacyViewModel(line));
        }

        /// <summary>The pharmacies within radius miles of the zip code.</summary>
        public static void LoadPharmacies(IList<PharmacyViewModel> pharmacies, string zipCode, int radius, bool append)
            => LoadPharmacies(pharmacies, "Z", zipCode, radius, "", "", "", "", "", true, append);

        /// <summary>Locks the order for an action on it; false and why when another holds it.</summary>
        public static bool LockOrder(MedsOrder order, out string errMsg)
        {
            order.Locked = Flag(RpcClient.CallString("BEHORXFN LOCKORD", order.ID), out errMsg);
            return order.Locked;
        }

        /// <summary>Locks the patient for ordering; false and why when another holds the lock.</summary>
        public static bool LockPatientForOrdering(int patient, out string errorMsg) => Flag(RpcClient.CallString("BEHORXFN LOCKPT", patient), out errorMsg);

        /// <summary>The order checks shown when an order dialog of the package opens, one message a line.</summary>
        public static string OrderChecksOnDisplay(int patient, string nameSpace) => string.Join("\r\n", RpcClient.CallList("ORWDXC DISPLAY", patient, nameSpace));

        public static bool OrderRequiresSignature(string orderId) => RpcClient.CallBool("BEHORXFN SIGREQ", orderId);

        /// <summary>What a renewal of the order takes: "type^start^stop^refills^pickup^pharmacy;name^CMF", then the comment lines.</summary>
        public static IList<string> RenewFields(string orderId) => RpcClient.CallList("BEHORXFN RENFLDS", orderId);

        /// <summary>
        /// Renews the order with the fields (its refills, pickup, pharmacy and comments as the renew dialog left them on the order's medication),
        /// complex 1 for a complex order, imoDate the encounter's date for a clinic order (else 0); the new order becomes fields.Order.
        /// </summary>
        public static void RenewOrder(MedsOrderRenewalFields fields, int complex, double imoDate)
        {
            var medication = fields.Order.Medication;
            if (medication != null)
            {
                fields.Refills = medication.Refills;
                fields.Pickup = medication.PickupRouting?.Code ?? fields.Pickup;
                if (medication.Pharmacy != null)
                {
                    fields.Pharmacy = Utility.StrToIntDef(medication.Pharmacy.IEN, 0);
                    fields.PharmacyName = medication.Pharmacy.StoreName;
                }
                fields.Comments = medication.NotesToPharmacist;
            }
            var values = string.Join(MFunctions.U, fields.BaseType, fields.StartTime, fields.StopTime, fields.Refills, fields.Pickup, fields.Pharmacy + ";" + fields.PharmacyName, fields.CMF ? 1 : 0);
            var lines = RpcClient.CallList("BEHORXFN RENEW", fields.Order.ID, Context.Encounter.Provider, Context.Encounter.Location, values,
                                           (fields.Comments ?? "").Split('\n'), fields.OrderChecks.ToArray(), complex, imoDate);
            fields.Order = ToOrder(lines, medication) ?? fields.Order;
        }

        /// <summary>Reads an order's answers to its dialog's prompts into responses: "~prompt number^instance^prompt name", then "i" internal value, "e" external value and "t" text lines.</summary>
        public static void LoadResponses(string orderId, ResponseList responses)
        {
            responses.Clear();
            Response response = null;
            foreach (var line in RpcClient.CallList("BEHORXFN LOADRSP", orderId).Where(l => l.Length > 0))
            {
                var value = line.Substring(1);
                switch (line[0])
                {
                    case '~':
                        response = new Response { PromptIEN = Utility.StrToIntDef(value.Piece(MFunctions.U, 1), 0), Instance = Utility.StrToIntDef(value.Piece(MFunctions.U, 2), 1), PromptID = value.Piece(MFunctions.U, 3) };
                        responses.Add(response);
                        break;
                    case 'i':
                        response.IValue = value;
                        break;
                    case 'e':
                        response.EValue = value;
                        break;
                    case 't':
                        response.TValue.Add(value);
                        break;
                }
            }
        }

        /// <summary>
        /// Saves the medication as an order of the dialog last loaded (a change of the order editOf when given), with the order
        /// checks the user accepted; returns the new order, or null when the server saved none.
        /// </summary>
        public static MedsOrder SaveOrder(MedicationModel medication, IList<string> orderChecks, string editOf = "")
        {
            var multis = new List<string>();
            var values = ResponseMap.GetOrderSaveList(DialogDefinitionKeys, DialogDefinitions, medication, orderChecks, multis);
            var lines = RpcClient.CallList("BEHORXFN SAVE", Context.Patient.Handle, Context.Encounter.Provider, Context.Encounter.Location,
                                           medication.DialogDefinition, editOf ?? "", values.Where(v => v != "").ToArray(), multis.ToArray());
            return ToOrder(lines, medication);
        }

        public static bool SnoMedPutConceptID(string orderId, string sctid) => RpcClient.CallBool("BEHORXFN PUTSCT", orderId, sctid);

        /// <summary>Releases the lock on the order (ActionOn texts such as "123;1=DC" name it by their first piece).</summary>
        public static void UnlockOrder(string orderId)
        {
            if (!string.IsNullOrEmpty(orderId))
                RpcClient.CallString("BEHORXFN UNLKORD", orderId.Piece("="));
        }

        /// <summary>Releases the lock on the order: on the one it stood for before it was discontinued (OriginalID), else on itself.</summary>
        public static void UnlockOrder(MedsOrder order)
        {
            if (order == null)
                return;
            UnlockOrder(string.IsNullOrEmpty(order.OriginalID) ? order.ID : order.OriginalID);
            order.Locked = false;
        }

        public static void UnlockPatient(int patient) => RpcClient.CallString("BEHORXFN UNLKPT", patient);

        /// <summary>True when a change of the complex order may be made; otherwise errMsg says why.</summary>
        public static bool ValidateComplexOrderAct(string orderId, out string errMsg)
        {
            errMsg = RpcClient.CallString("BEHORXFN VALCPLX", orderId);
            return string.IsNullOrEmpty(errMsg);
        }

        /// <summary>Why the action (DC, RN, XX ...) may not be taken on the order by the provider, or "" when it may.</summary>
        public static string ValidateOrderActionNature(string orderId, string action, int provider, string nature)
            => RpcClient.CallString("BEHORXFN VALACT", orderId, action, provider, nature);

        /// <summary>"1" passes; "0^why" fails with why.</summary>
        private static bool Flag(string reply, out string why)
        {
            why = reply.Piece(MFunctions.U, 2);
            return reply.Piece(MFunctions.U, 1) == "1";
        }

        /// <summary>The first order of an order list reply (null when there is none), carrying the medication.</summary>
        private static MedsOrder ToOrder(IList<string> lines, MedicationModel medication)
        {
            if (!lines.Any(l => l.StartsWith("~")))
                return null;
            var order = new MedsOrder(medication);
            RpmsMedicationDataProvider.SetMedsOrderFields(order, lines);
            return order;
        }

        #endregion

        #region The order dialog's choices

        /// <summary>The patient's problems a medication may be ordered for, "narrative^ICD^SNOMED concept^problem number^origin" a line.</summary>
        public static IList<ClinicalIndicator> LoadClinicalIndicators(int patient)
        {
            return RpcClient.CallList("BEHORXFN CLININD", patient).Select(l => new ClinicalIndicator
            {
                NarrativeText = l.Piece(MFunctions.U, 1), ICDCode = l.Piece(MFunctions.U, 2), SNOMEDCode = l.Piece(MFunctions.U, 3),
                ProblemIen = l.Piece(MFunctions.U, 4), Origin = l.Piece(MFunctions.U, 5)
            }).ToList();
        }

        /// <summary>Where an outside medication's list comes from ("HMLSRC") or where the medication is kept ("HMLOC"), "number^name" a line.</summary>
        public static IList<StringId> LoadHomeMedicationChoices(string list)
        {
            return RpcClient.CallList("BEHORXFN " + list).Select(l => new StringId(l.Piece(MFunctions.U, 2), l.Piece(MFunctions.U, 1))).ToList();
        }

        /// <summary>
        /// What the orderable item offers an order of the type: lines under "~DOSE" ("medication^^^dose", the dose's eight
        /// "&amp;" pieces), "~DISPENSE" ("drug^^^name"), "~ROUTE" ("route^name^abbreviation^expansion", a "1" in piece 5 marks the
        /// default) and "~MISC" ("name^value": VERB, PREPOSITION, INSTRUCTIONS, SCHEDULE, PRN, DEA, GUIDELINE, MESSAGE).
        /// </summary>
        public static OrderableDefaults LoadOrderableDefaults(string orderableIen, OrderType orderType)
        {
            var defaults = new OrderableDefaults { OrderableItem = new StringId("", orderableIen) };
            var section = "";
            foreach (var line in RpcClient.CallList("BEHORXFN OIDEFS", orderableIen, MedsOrderValidation.DialogIDFromOrderType(orderType)))
            {
                if (line.StartsWith("~"))
                {
                    section = line.Substring(1);
                    continue;
                }
                var parts = line.Split('^');
                switch (section)
                {
                    case "DOSE":
                        var dosage = new DosageDefaults(line);
                        dosage.Dosage.DoseDefaults = dosage;
                        defaults.AllDoses.Add(dosage.Dosage);
                        defaults.Dosages[dosage.Dosage.Name] = dosage;
                        if (defaults.DefaultDosage == null)
                            defaults.DefaultDosage = dosage;
                        break;
                    case "DISPENSE":
                        defaults.DispenseDrugs.Add(new DispenseDrug(parts));
                        break;
                    case "ROUTE":
                        var route = MedicationRoute.Get(parts);
                        defaults.Routes.Add(route);
                        if (line.Piece(MFunctions.U, 5) == "1")
                            defaults.DefaultRoute = route;
                        break;
                    case "MISC":
                        var value = line.Piece(MFunctions.U, 2);
                        switch (parts[0])
                        {
                            case "VERB": defaults.Verb = value; break;
                            case "PREPOSITION": defaults.Preposition = value; break;
                            case "INSTRUCTIONS": defaults.PatientInstructions = value; break;
                            case "SCHEDULE": defaults.DefaultSchedule = value; break;
                            case "PRN": defaults.IsPRN = value == "1"; break;
                            case "DEA": defaults.DeaSchedule = value; break;
                            case "GUIDELINE": defaults.Guidline = value; break;
                            case "MESSAGE": defaults.Message = value; break;
                        }
                        break;
                }
            }
            return defaults;
        }

        /// <summary>The patient's allergies ("number^agent^severity^symptoms") shown with the patient's postings.</summary>
        public static IList<PatientAllergiesModel> LoadPatientAllergies(int patient) => RpcClient.CallList("BEHORXFN PTALLRG", patient).Select(l => new PatientAllergiesModel(l)).ToList();

        /// <summary>The patient's postings (crisis notes, warnings, directives ...: "number^acronym^category^modifier^date entered").</summary>
        public static IList<PatientPostingsModel> LoadPatientPostings(int patient) => RpcClient.CallList("BEHORXFN POSTINGS", patient).Select(l => new PatientPostingsModel(l)).ToList();

        /// <summary>The administration schedules of an order type, "name^expansion^type^administration times" a line.</summary>
        public static IList<Schedule> LoadSchedules(OrderType orderType)
        {
            return RpcClient.CallList("BEHORXFN SCHEDS", MedsOrderValidation.DialogIDFromOrderType(orderType)).Select(l => Schedule.Get((l + "^^^").Split('^'))).ToList();
        }

        #endregion
    }
}
