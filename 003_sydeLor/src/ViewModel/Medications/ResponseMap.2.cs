/*
 * Converts between a medication order's dialog responses and the medication view model, in both
 * directions. LoadResponseList picks a table by the medication's dialog definition, "PSO" or
 * "PSH". The table maps response identifiers to setter delegates. Each delegate takes a Response
 * and a 1-based instance index, and writes into the view model or into the ComplexMedStep at that
 * index, which GetComplexMedStep creates on demand. GetOrderSaveList goes the other way: it walks
 * the dialog's keys and turns each mapped MedicationModel value into a "subscript U+0001 value"
 * entry, returning single values and adding order checks and word-processing lines to the caller's
 * multis list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using sydeLor.Model.Medications;
using sydeLor.Model.ViewerConsumer;
using sydeLor.Util;
using sydeLor.Model;
using MSC.VC.Common;

namespace sydeLor.ViewModel.Medications
{
    /// <summary>
    /// Holds no state of its own; the load delegates capture the view model and defaults passed to
    /// LoadResponseList, and the save path reads only its arguments and the session.
    /// </summary>
    public static class ResponseMap
    {
        /// <summary>
        /// Name–value pair format used for every entry in both output lists: the built subscript,
        /// the U+0001 character, then the value.
        /// </summary>
        public const string NVP_FSTR = "{0}\u0001{1}";
        /// <summary>
        /// Value placed in the returned list for a word-processing item, e.g. key "15" gives
        /// ORDIALOG("WP",15,1); the text lines themselves go into multis under the matching "WP"
        /// subscripts.
        /// </summary>
        public const string ORDIALOG_FSTR = "ORDIALOG(\"WP\",{0},{1})";
        /// <summary>
        /// Duration text written for DAYS, amount then upper-cased units, e.g. amount 7 and units
        /// "days" give "7 DAYS".
        /// </summary>
        public const string DURATION_FMT = "{0} {1}";

        /// <summary>
        /// Returns null when the dialog definition is neither "PSO" nor "PSH", so callers must
        /// check the result before looking up identifiers. Each call builds a fresh dictionary
        /// whose delegates close over medView and defaults, so a table belongs to the one view
        /// model it was built for.
        /// </summary>
        public static Dictionary<string, Action<Response, int>> LoadResponseList(MedicationViewModel medView, MedsDefaults defaults)
        {
            Dictionary<string, Action<Response, int>> rval = null;
            switch (medView.Medication.DialogDefinition)
            {
                case "PSO":
                    rval = LoadPSOList(medView, defaults);
                    break;
                case "PSH":
                    rval = LoadPSHList(medView, defaults);
                    break;
            }
            return rval;
        }

        /// <summary>
        /// Builds the table for the "PSO" definition. Dictionary.Add throws on a repeated
        /// identifier, so every key must be distinct. Identifiers mapped to empty delegates still
        /// succeed in a lookup but change nothing.
        /// </summary>
        private static Dictionary<string, Action<Response, int>> LoadPSOList(MedicationViewModel medView, MedsDefaults defaults)
        {
            var rval = new Dictionary<string, Action<Response, int>>();
            rval.Add("ORDERABLE", (record, index) => ResponseMap.SetOrderable(medView, record, index));
            rval.Add("URGENCY", delegate(Response record, int index)
            {
                string priroityIen = record.IValue;
                // The priority is looked up by IEN in the defaults. With no match, a StringId
                // carrying only the IEN is stored; a match with no text borrows the response's
                // external value, which sets Str on the object held in defaults.Priorities.
                medView.Medication.Priority = defaults.Priorities.FirstOrDefault(p => p.IEN == priroityIen);
                if (medView.Medication.Priority == null)
                    medView.Medication.Priority = new StringId { IEN = priroityIen };
                else if (String.IsNullOrEmpty(medView.Medication.Priority.Str))
                    medView.Medication.Priority.Str = record.EValue;
            });
            // For this definition the comment goes to NotesToPharmacist, while the PSH table
            // writes Comments; GetOrderSaveList chooses between the two by OrderType, so the two
            // mappings must stay in step.
            rval.Add("COMMENT", (record, index) => medView.Medication.NotesToPharmacist = GetStringValue(record, index));
            rval.Add("INSTR", (record, index) => ResponseMap.SetInstr(medView, record, index));
            rval.Add("ROUTE", (record, index) => ResponseMap.SetRoute(medView, record, index));
            rval.Add("DRUG", (record, index) => ResponseMap.SetDrug(medView, record, index));
            // GetBooleanValue reads only the first character of the external value, so "Yes" and
            // "1" both load as true.
            rval.Add("DSCMED", (record, index) => medView.Medication.IsDischargeMedication = GetBooleanValue(record, index));
            rval.Add("PICKUP", delegate(Response record, int index)
            {
                // A known routing code reuses the object from FromCode and fills its name only
                // when empty; an unknown code gets a new routing built from the internal code and
                // external name.
                medView.Medication.PickupRouting = PickupRouting.FromCode(record.IValue);
                if (medView.Medication.PickupRouting == null)
                    medView.Medication.PickupRouting = new PickupRouting(record.IValue, record.EValue);
                else
                {
                    if (String.IsNullOrEmpty(medView.Medication.PickupRouting.Name))
                        medView.Medication.PickupRouting.Name = record.EValue;
                }
            });
            // Quantity, refills and supply come from the external value; an empty value loads as
            // 0.
            rval.Add("QTY", (record, index) => medView.Medication.SetQuantity(GetIntegerValue(record, index)));
            rval.Add("REFILLS", (record, index) => medView.MedicationRefills = GetIntegerValue(record, index));
            // SC is ignored here, and the save path also writes nothing for it.
            rval.Add("SC", (record, index) => { }); // do nothing
            // The internal value holds amount and units separated by a space, e.g. "7 DAYS" gives
            // amount 7 and units "days"; the save path upper-cases the units back. Pieces after
            // the second are ignored.
            rval.Add("DAYS", delegate(Response record, int index)
            {
                var step = GetComplexMedStep(medView.Medication, index);
                var durValList = record.IValue.Split(' ');
                var dur = int.Parse(durValList[0]);
                step.Duration = new ComplexMedStepDuration() { Amount = dur, Units = durValList[1].ToLower() };
            });
            rval.Add("SCHEDULE", (record, index) => ResponseMap.SetSchedule(medView, record, index));
            // All three clinical-indicator identifiers fill medView.LoadResponseClinicalIndicator,
            // whereas the save path reads med.ClinicalIndicator.
            rval.Add("CLININD", (record, index) => ResponseMap.SetClinicalIndicator("CLININD", medView, record, index));
            rval.Add("CLININD2", (record, index) => ResponseMap.SetClinicalIndicator("CLININD2", medView, record, index));
            rval.Add("SNMDCNPTID", (record, index) => ResponseMap.SetClinicalIndicator("SNMDCNPTID", medView, record, index));
            rval.Add("DAW", (record, index) => medView.Medication.DispenseAsWritten = GetBooleanValue(record, index));
            rval.Add("STRENGTH", (record, index) => ResponseMap.SetStrength(medView, record, index));
            // The loaded SIG goes to the view model, while the save path writes med.SIGCalculated
            // instead.
            rval.Add("SIG", (record, index) => medView.SIG = GetStringValue(record, index));
            rval.Add("DOSE", (record, index) => ResponseMap.SetDose(medView, record, index));
            rval.Add("SUPPLY", (record, index) => medView.Medication.SetDaysSupply(GetIntegerValue(record, index)));
            rval.Add("NAME", (record, index) => { }); // do nothing
            // The conjunction is stored lower-cased; the save path turns it back into a single
            // upper-case letter, or "X" for text starting with "EX".
            rval.Add("CONJ", delegate(Response record, int index)
            {
                var step = GetComplexMedStep(medView.Medication, index);
                step.Conjunction = record.EValue.ToLower();
            });
            rval.Add("CMF", (record, index) => medView.Medication.IsChronicMedication = GetBooleanValue(record, index));
            rval.Add("PI", (record, index) => medView.Medication.PatientInstructions = GetStringValue(record, index));
            rval.Add("NOW", (record, index) => { }); // do nothing
            // GetDateValue accepts either a FileMan date string or general date text.
            rval.Add("START", (record, index) => medView.Medication.StartDate = GetDateValue(record, index));
            // An empty internal value leaves any existing Pharmacy in place rather than clearing
            // it.
            rval.Add("PHARMACY", (record, index) =>
            {
                if (!String.IsNullOrEmpty(record.IValue))
                    medView.Pharmacy = new PharmacyViewModel(record.IValue, record.EValue);
            });
            // These three identifiers are accepted and ignored.
            rval.Add("SSYSREFREQ", (record, index) => { }); // do nothing
            rval.Add("SSRREQIEN", (record, index) => { }); // do nothing
            rval.Add("SSDENYRSN", (record, index) => { }); // do nothing
            return rval;
        }

        /// <summary>
        /// Builds the table for the "PSH" definition. It shares the orderable, dose, route,
        /// schedule, strength and drug setters with the PSO table and adds the home-medication
        /// fields; COMMENT writes Comments here.
        /// </summary>
        private static Dictionary<string, Action<Response, int>> LoadPSHList(MedicationViewModel medView, MedsDefaults defaults)
        {
            var rval = new Dictionary<string, Action<Response, int>>();
            rval.Add("ORDERABLE", (record, index) => ResponseMap.SetOrderable(medView, record, index));
            rval.Add("INSTR", (record, index) => ResponseMap.SetInstr(medView, record, index));
            rval.Add("ROUTE", (record, index) => ResponseMap.SetRoute(medView, record, index));
            rval.Add("SCHEDULE", (record, index) => ResponseMap.SetSchedule(medView, record, index));
            rval.Add("COMMENT", (record, index) => medView.Medication.Comments = GetStringValue(record, index));
            rval.Add("STRENGTH", (record, index) => ResponseMap.SetStrength(medView, record, index));
            rval.Add("START", (record, index) => medView.Medication.StartDate = GetDateValue(record, index));
            rval.Add("SIG", (record, index) => medView.SIG = GetStringValue(record, index));
            rval.Add("DOSE", (record, index) => ResponseMap.SetDose(medView, record, index));
            rval.Add("DRUG", (record, index) => ResponseMap.SetDrug(medView, record, index));
            rval.Add("NAME", (record, index) => { }); // do nothing
            rval.Add("PI", (record, index) => medView.Medication.PatientInstructions = GetStringValue(record, index));
            rval.Add("STATEMENTS", delegate(Response record, int index)
            {
                // "^WP^" marks a multi-line value whose lines are in TValue. Each line that
                // exactly matches an explanation's text selects that explanation, and unmatched
                // lines are dropped. Nothing is deselected first, so selections only accumulate.
                if (record.IValue == "^WP^")
                {
                    foreach (var line in record.TValue)
                    {
                        var si = medView.HomeMedicationExplanations.FirstOrDefault(v => v.Str == line);
                        if (si != null)
                        {
                            si.IsSelected = true;
                        }
                    }
                }
                else
                {
                    // A single-valued response is matched against the external text the same way.
                    var si = medView.HomeMedicationExplanations.FirstOrDefault(v => v.Str == record.EValue);
                    if (si != null)
                    {
                        si.IsSelected = true;
                    }
                }
            });
            rval.Add("LAST DOSE", (record, index) => medView.Medication.LastDose = GetDateValue(record, index));
            // Source and location are matched by IEN among the view model's choices; no match sets
            // the field to null.
            rval.Add("HM MED LST", (record, index) => medView.Medication.HomeMedicationListSource = medView.HomeMedicationListSources.FirstOrDefault(s => s.IEN == record.IValue));
            rval.Add("MED LOCALE", (record, index) => medView.Medication.HomeMedicationLocation = medView.HomeMedicationLocations.FirstOrDefault(l => l.IEN == record.IValue));
            rval.Add("REASON", (record, index) => medView.Medication.Reason = ResponseMap.GetStringValue(record, index));
            return rval;
        }

        #region Save Extjs param map

        /// <summary>
        /// Adds the item only when no entry already has the same Str. Duplicates are judged by
        /// text, not by IEN; the List overload below follows the same rule.
        /// </summary>
        private static void AddStringIDToCollection(ObservableCollection<StringId> list, StringId stringID)
        {
            if (list.FirstOrDefault(s => s.Str == stringID.Str) == null)
                list.Add(stringID);
        }

        private static void AddStringIDToList(List<StringId> list, StringId stringID)
        {
            if (list.FirstOrDefault(s => s.Str == stringID.Str) == null)
                list.Add(stringID);
        }

        /// <summary>
        /// True unless the first character of EValue is 0, N, n, F or f, e.g. "YES" gives true and
        /// "No" gives false. EValue must hold at least one character, since Substring(0, 1) throws
        /// on an empty string.
        /// </summary>
        private static bool GetBooleanValue(Response record, int index)
        {
            return !"0NnFf".Contains(record.EValue.Substring(0, 1));
        }

        /// <summary>
        /// index is 1-based. When Count &lt; index, one new step is appended; otherwise
        /// ComplexSteps[index - 1] is reused. E.g. with one step, index 1 returns it and index 2
        /// appends a second. Only one step is added per call, so instances must arrive in order for
        /// the new step to land at index - 1.
        /// </summary>
        private static ComplexMedStep GetComplexMedStep(MedicationModel med, int index)
        {
            ComplexMedStep rval;
            if (med.ComplexSteps.Count < index)
            {
                rval = new ComplexMedStep();
                med.ComplexSteps.Add(rval);
            }
            else
            {
                rval = med.ComplexSteps[index - 1];
            }
            return rval;
        }

        /// <summary>
        /// FileMan-form text is converted by DateFunctions; anything else goes through
        /// Convert.ToDateTime under the current culture, which throws FormatException on
        /// unparseable text.
        /// </summary>
        private static DateTime GetDateValue(Response record, int index)
        {
            var s = record.IValue;
            return DateFunctions.IsFMDateTime(s)
                ? DateFunctions.FMDateStrToDate(s)
                : Convert.ToDateTime(s);
        }

        /// <summary>
        /// A null or empty EValue gives 0; non-numeric text makes Convert.ToInt32 throw
        /// FormatException.
        /// </summary>
        private static int GetIntegerValue(Response record, int index)
        {
            return string.IsNullOrEmpty(record.EValue) ? 0 : Convert.ToInt32(record.EValue);
        }

        /// <summary>
        /// Creates the step's Dose on first use so the dose, drug, instruction and strength setters
        /// can fill it in any order.
        /// </summary>
        private static Dose GetMedicationDose(ComplexMedStep step)
        {
            if (step.Dose == null)
            {
                var dose = new Dose();
                step.Dose = dose;
            }
            return step.Dose;
        }

        /// <summary>
        /// For "^WP^" values a single TValue line is returned as is and several are joined with
        /// "\n", e.g. ["a", "b"] gives "a\nb"; WriteString splits on "\n" again when saving.
        /// Otherwise the external value is returned.
        /// </summary>
        private static string GetStringValue(Response record, int index)
        {
            return record.IValue == "^WP^"
                ? (record.TValue.Count == 1
                    ? record.TValue[0]
                    : string.Join("\n", record.TValue.ToArray()))
                : record.EValue;
        }

        /// <summary>
        /// Creates the indicator on first use so the three identifiers fill one object in any
        /// order; an unrecognised key leaves it created but unchanged.
        /// </summary>
        private static void SetClinicalIndicator(string key, MedicationViewModel medView, Response record, int index)
        {
            if (medView.LoadResponseClinicalIndicator == null)
                medView.LoadResponseClinicalIndicator = new ClinicalIndicator();
            switch (key)
            {
                case "CLININD":
                    medView.LoadResponseClinicalIndicator.NarrativeText = record.EValue;
                    break;
                case "CLININD2":
                    medView.LoadResponseClinicalIndicator.ICDCode = record.EValue;
                    break;
                case "SNMDCNPTID":
                    medView.LoadResponseClinicalIndicator.SNOMEDCode = record.EValue;
                    break;
            }
        }

        /// <summary>
        /// The internal value is parsed by Dose.FromMString; the save path writes Dose.ToMString()
        /// back under DOSE. An empty value leaves the existing dose untouched.
        /// </summary>
        private static void SetDose(MedicationViewModel medView, Response record, int index)
        {
            var step = GetComplexMedStep(medView.Medication, index);
            if (!string.IsNullOrEmpty(record.IValue))
                GetMedicationDose(step).FromMString(record.IValue, false);
        }

        /// <summary>
        /// Requires both values. The step's drug IEN is set, and the medication-level Drug is
        /// overwritten as well, so with several instances the last one processed wins at medication
        /// level while each step keeps its own IEN.
        /// </summary>
        private static void SetDrug(MedicationViewModel medView, Response record, int index)
        {
            var step = GetComplexMedStep(medView.Medication, index);
            if (!string.IsNullOrEmpty(record.EValue) && !string.IsNullOrEmpty(record.IValue))
            {
                GetMedicationDose(step).DrugIen = record.IValue;
                medView.Medication.Drug.IEN = record.IValue;
                medView.Medication.Drug.Str = record.EValue;
            }
        }

        /// <summary>
        /// Sets the dose name from the external text; the save path writes Dose.ToString() under
        /// INSTR.
        /// </summary>
        private static void SetInstr(MedicationViewModel medView, Response record, int index)
        {
            var step = GetComplexMedStep(medView.Medication, index);
            if (!string.IsNullOrEmpty(record.EValue))
                GetMedicationDose(step).Name = record.EValue;
        }

        /// <summary>
        /// Builds the orderable item with the external value first and the internal value second;
        /// the save path writes back only OrderableItem.IEN.
        /// </summary>
        private static void SetOrderable(MedicationViewModel medView, Response record, int index)
        {
            medView.Medication.OrderableItem = new StringId(record.EValue, record.IValue);
            medView.Medication.Name = record.EValue;
        }

        /// <summary>
        /// A route is stored only when both IEN and name are present; otherwise the step keeps its
        /// previous route.
        /// </summary>
        private static void SetRoute(MedicationViewModel medView, Response record, int index)
        {
            var step = GetComplexMedStep(medView.Medication, index);
            if (!string.IsNullOrEmpty(record.EValue) && !string.IsNullOrEmpty(record.IValue))
            {
                var mr = new MedicationRoute() { Ien = record.IValue, Name = record.EValue };
                step.Route = mr;
            }
        }

        /// <summary>
        /// Prefers the external value and falls back to the internal one; when both are empty the
        /// step is left unchanged.
        /// </summary>
        private static void SetSchedule(MedicationViewModel medView, Response record, int index)
        {
            var step = GetComplexMedStep(medView.Medication, index);
            var str = "";
            if (!String.IsNullOrEmpty(record.EValue))
            {
                str = record.EValue;
            }
            else if (!String.IsNullOrEmpty(record.IValue))
            {
                str = record.IValue;
            }
            if (!String.IsNullOrEmpty(str))
            {
                var strVal = "";
                var prnInd = "";
                // Splits on spaces: "Q6H PRN" gives schedule "Q6H" with the PRN flag, while "BID"
                // gives "BID" without it. Fragments after the second are ignored.
                if (str.Contains(' '))
                {
                    var fragments = str.Split(' ');
                    strVal = fragments[0];
                    prnInd = fragments[1];
                }
                else
                {
                    // This branch runs only when str has no space. A schedule of just "PRN" sets
                    // the PRN flag and keeps "PRN" as the schedule name, which saves back as "PRN".
                    if (str == "PRN")
                    {
                        prnInd = "PRN";
                    }
                    strVal = str;
                }
                // Schedule.Get supplies the schedule object, and an empty expansion is filled from
                // the response's external text.
                var schedule = Schedule.Get(strVal);
                step.Schedule = schedule;
                if (String.IsNullOrEmpty(step.Schedule.Expansion))
                {
                    step.Schedule.Expansion = record.EValue;
                }
                // The flag is true only when the second fragment, or the whole text, is exactly
                // "PRN".
                step.IsPRN = prnInd == "PRN";
            }
        }

        /// <summary>
        /// Strength is taken from the external text; an empty value leaves the existing strength.
        /// </summary>
        private static void SetStrength(MedicationViewModel medView, Response record, int index)
        {
            var step = GetComplexMedStep(medView.Medication, index);
            if (!string.IsNullOrEmpty(record.EValue))
                GetMedicationDose(step).Strength = record.EValue;
        }

        /// <summary>
        /// Null or empty text writes nothing; otherwise the text is split into lines on "\n".
        /// </summary>
        private static void WriteString(string key, string inStr, List<string> list, IList<string> multis)
        {
            if (!string.IsNullOrEmpty(inStr))
                WriteString(key, inStr.Split('\n'), list, multis);
        }

        /// <summary>
        /// Line i goes into multis under the subscript built from "WP", key, 1, i + 1 and 0. One
        /// entry with subscript (key, "1") and the ORDIALOG reference then goes into list. E.g. two
        /// lines for key "4" give two multis entries and one list entry holding ORDIALOG("WP",4,1).
        /// </summary>
        private static void WriteString(string key, string[] inStr, List<string> list, IList<string> multis)
        {
            if (inStr.Any())
            {
                var i = 0;
                foreach (var s in inStr)
                {
                    multis.Add(string.Format(NVP_FSTR, new object[] { MFunctions.BuildSubscript(new object[] { "WP", key, 1, i + 1, 0 }), s }));
                    i++;
                }
                list.Add(string.Format(NVP_FSTR, new object[] { MFunctions.BuildSubscript(new object[] { key, "1" }), string.Format(ORDIALOG_FSTR, new object[] { key, 1 }) }));
            }
        }

        /// <summary>
        /// index is 0-based and is written as index + 1. writeIEN chooses whether the stored value
        /// is the item's IEN or its text.
        /// </summary>
        private static void WriteStringID(string key, string instance, int index, StringId inString, List<string> list, IList<string> multis, bool writeIEN)
        {
            if (writeIEN)
            {
                multis.Add(string.Format(NVP_FSTR, new object[] { MFunctions.BuildSubscript(new object[] { "WP", key, instance, index + 1, 0 }), inString.IEN }));
            }
            else
            {
                multis.Add(string.Format(NVP_FSTR, new object[] { MFunctions.BuildSubscript(new object[] { "WP", key, instance, index + 1, 0 }), inString.Str }));
            }
        }

        /// <summary>
        /// The ORDIALOG reference is added only when at least one item was written, so an empty
        /// list produces no entries at all.
        /// </summary>
        private static void WriteStringIDs(string key, string instance, List<StringId> inList, List<string> list, IList<string> multis, bool writeIEN)
        {
            var i = 0;
            foreach (var s in inList)
            {
                WriteStringID(key, instance, i, s, list, multis, writeIEN);
                i++;
            }
            if (i > 0)
                list.Add(string.Format(NVP_FSTR, new object[] { MFunctions.BuildSubscript(new object[] { key, instance }), string.Format(ORDIALOG_FSTR, new object[] { key, 1 }) }));
        }

        /// <summary>
        /// Output order follows dialogDefinitionsKeys. Each key is mapped to its identifier through
        /// dialogDefinitions, which must hold every key, since that lookup sits outside the try and
        /// throws KeyNotFoundException. An error inside one identifier is logged and shown, and the
        /// loop moves on, so that element is missing from the result. Identifiers with no case
        /// write nothing.
        /// </summary>
        public static List<string> GetOrderSaveList(IList<string> dialogDefinitionsKeys, Dictionary<string, string> dialogDefinitions, MedicationModel med, IList<string> orderChecksList, IList<string> multis, ILogger logger)
        {
            var list = new List<string>();

            // The number of order checks is written under ORCHECK before the checks themselves.
            multis.Add(string.Format(NVP_FSTR, MFunctions.BuildSubscript(new object[] { "ORCHECK" }), orderChecksList.Count));

            var i = 1;
            foreach (var check in orderChecksList)
            {
                // Each check is a pieced string separated by MFunctions.U. With pieces A, B and C,
                // daid is A, type is B and the stored text is B U C, filed under (ORCHECK, A, B,
                // running number from 1).
                var daid = MFunctions.Piece(check, MFunctions.U, 1);
                var type = MFunctions.Piece(check, MFunctions.U, 2);
                // Removes only the leading "daid^". The remaining text starts with the type piece.
                var text = check.StartsWith(daid + MFunctions.U, StringComparison.Ordinal) ? check.Substring((daid + MFunctions.U).Length) : check;
                multis.Add(string.Format(NVP_FSTR, MFunctions.BuildSubscript(new object[] {"ORCHECK", daid, type, i}), text));
                i++;
            }

            // ORTS is written with a fixed value of 0.
            multis.Add(string.Format(NVP_FSTR, MFunctions.BuildSubscript(new object[] { "ORTS" }), 0));

            foreach (var key in dialogDefinitionsKeys)
            {
                var val = dialogDefinitions[key];

                try
                {
                    switch (val)
                    {
                        case "ORDERABLE":
                            if (med.OrderableItem != null)
                                list.Add(string.Format(NVP_FSTR, MFunctions.BuildSubscript(new object[] { key, "1" }), med.OrderableItem.IEN));
                            break;
                        case "INSTR":
                            // Per-step identifiers write one entry per step with instance number
                            // index + 1, and an empty value when the step lacks the data. This
                            // keeps the instance numbers of INSTR, ROUTE, SCHEDULE, STRENGTH, DOSE
                            // and DRUG aligned.
                            for (int index = 0; index < med.ComplexSteps.Count; index++)
                            {
                                var step = med.ComplexSteps[index];
                                string doseName = "";
                                if (step.Dose != null)
                                    doseName = step.Dose.ToString();
                                list.Add(string.Format(NVP_FSTR, MFunctions.BuildSubscript(new object[] { key, index + 1 }), doseName));
                            }
                            break;
                        case "ROUTE":
                            for (int index = 0; index < med.ComplexSteps.Count; index++)
                            {
                                var step = med.ComplexSteps[index];
                                var ien = "";
                                if (step.Route != null) ien = step.Route.Ien;
                                list.Add(string.Format(NVP_FSTR, MFunctions.BuildSubscript(new object[] { key, index + 1 }), ien));
                            }
                            break;
                        case "SCHEDULE":
                            for (int index = 0; index < med.ComplexSteps.Count; index++)
                            {
                                var step = med.ComplexSteps[index];
                                var schedule = "";
                                if (step.Schedule != null) schedule = step.Schedule.Name;
                                // A PRN step gets " PRN" appended unless its name is exactly
                                // "PRN": "Q6H" becomes "Q6H PRN", "PRN" stays "PRN", and an empty
                                // name becomes " PRN".
                                if (step.IsPRN)
                                {
                                    if (String.IsNullOrEmpty(schedule) || (schedule != "PRN"))
                                        schedule += " PRN";
                                }
                                list.Add(string.Format(NVP_FSTR, MFunctions.BuildSubscript(new object[] { key, index + 1 }), schedule));
                            }
                            break;
                        case "URGENCY":
                            if (med.Priority != null)
                                list.Add(string.Format(NVP_FSTR, MFunctions.BuildSubscript(new object[] { key, "1" }), med.Priority.IEN));
                            break;
                        case "COMMENT":
                            // Non-VA orders save Comments and all other order types save
                            // NotesToPharmacist, matching the PSH and PSO load tables.
                            if (med.OrderType == OrderType.NonVA)
                                WriteString(key, med.Comments, list, multis);
                            else
                                WriteString(key, med.NotesToPharmacist, list, multis);
                            break;
                        case "STRENGTH":
                            for (int index = 0; index < med.ComplexSteps.Count; index++)
                            {
                                var step = med.ComplexSteps[index];
                                string dose = "";
                                if (step.Dose != null) dose = step.Dose.Strength;
                                list.Add(string.Format(NVP_FSTR, MFunctions.BuildSubscript(new object[] { key, index + 1 }), dose));
                            }
                            break;
                        case "QTY":
                            // Quantity, refills and days supply are written even when zero.
                            list.Add(string.Format(NVP_FSTR, MFunctions.BuildSubscript(new object[] { key, "1" }), med.Quantity));
                            break;
                        case "PICKUP":
                            if (med.PickupRouting != null)
                                list.Add(string.Format(NVP_FSTR, MFunctions.BuildSubscript(new object[] { key, "1" }), med.PickupRouting.Code));
                            break;
                        case "REFILLS":
                            list.Add(string.Format(NVP_FSTR, MFunctions.BuildSubscript(new object[] { key, "1" }), med.Refills.ToString()));
                            break;
                        case "SC":
                            break;
                        case "DAYS":
                            // Durations are written only for orders with more than one step; a
                            // step without a duration is skipped, so its instance number is
                            // absent. Null units become an empty string before upper-casing.
                            if (med.ComplexSteps.Count > 1)
                            {
                                for (int index = 0; index < med.ComplexSteps.Count; index++)
                                {
                                    var step = med.ComplexSteps[index];
                                    if (step.Duration != null)
                                        list.Add(string.Format(NVP_FSTR, MFunctions.BuildSubscript(new object[] { key, index + 1 }), string.Format(DURATION_FMT, step.Duration.Amount, (string.IsNullOrEmpty(step.Duration.Units) ? "" : step.Duration.Units).ToUpper())));
                                }
                            }
                            break;
                        case "START":
                            if (med.StartDate.HasValue)
                                list.Add(string.Format(NVP_FSTR, MFunctions.BuildSubscript(new object[] { key, "1" }), med.StartDate.Value.ToString("MMM dd, yyyy")));
                            break;
                        case "SIG":
                            WriteString(key, med.SIGCalculated, list, multis);
                            break;
                        case "DOSE":
                            for (int index = 0; index < med.ComplexSteps.Count; index++)
                            {
                                var step = med.ComplexSteps[index];
                                string dose = "";
                                if (step.Dose != null) dose = step.Dose.ToMString();
                                list.Add(string.Format(NVP_FSTR, MFunctions.BuildSubscript(new object[] { key, index + 1 }), dose));
                            }
                            break;
                        case "DRUG":
                            for (int index = 0; index < med.ComplexSteps.Count; index++)
                            {
                                var step = med.ComplexSteps[index];
                                string drugIen = "";
                                if (step.Dose != null) drugIen = step.Dose.DrugIen;
                                list.Add(string.Format(NVP_FSTR, MFunctions.BuildSubscript(new object[] { key, index + 1 }), drugIen));
                            }
                            break;
                        case "SUPPLY":
                            list.Add(string.Format(NVP_FSTR, MFunctions.BuildSubscript(new object[] { key, "1" }), med.DaysSupply));
                            break;
                        case "NAME":
                            break;
                        case "CONJ":
                            // Conjunctions are written only for multi-step orders. Text starting
                            // with "EX" in any case becomes "X", "then" becomes "T", and null
                            // becomes an empty value.
                            if (med.ComplexSteps.Count > 1)
                            {
                                for (int index = 0; index < med.ComplexSteps.Count; index++)
                                {
                                    var step = med.ComplexSteps[index];
                                    var conj = step.Conjunction ?? string.Empty;
                                    if (conj.StartsWith("EX", StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        conj = "X";
                                    }
                                    else if (!string.IsNullOrEmpty(conj))
                                    {
                                        conj = conj.Substring(0, 1).ToUpperInvariant();
                                    }
                                    list.Add(string.Format(NVP_FSTR, MFunctions.BuildSubscript(new object[] { key, index + 1 }), conj));
                                }
                            }
                            break;
                        case "PI":
                            WriteString(key, med.PatientInstructions, list, multis);
                            break;
                        case "NOW":
                            // Uses the host session's date and time in FileMan form, not the local
                            // clock.
                            list.Add(string.Format(NVP_FSTR, MFunctions.BuildSubscript(new object[] { key, "1" }), DateFunctions.DateToFMDateStr(VCInit.VCSession().HostDateTime)));
                            break;
                        case "CLININD":
                            // The clinical-indicator values come from med.ClinicalIndicator and
                            // are skipped when it is null.
                            if (med.ClinicalIndicator != null)
                                list.Add(string.Format(NVP_FSTR, MFunctions.BuildSubscript(new object[] { key, "1" }), med.ClinicalIndicator.NarrativeText));
                            break;
                        case "CLININD2":
                            if (med.ClinicalIndicator != null)
                                list.Add(string.Format(NVP_FSTR, MFunctions.BuildSubscript(new object[] { key, "1" }), med.ClinicalIndicator.ICDCode));
                            break;
                        case "CMF":
                            // Chronic flag is written as Y or N, dispense-as-written as 1 or 0.
                            list.Add(string.Format(NVP_FSTR, MFunctions.BuildSubscript(new object[] { key, "1" }), (med.IsChronicMedication ? "Y" : "N")));
                            break;
                        case "DAW":
                            list.Add(string.Format(NVP_FSTR, MFunctions.BuildSubscript(new object[] { key, "1" }), (med.DispenseAsWritten ? "1" : "0")));
                            break;
                        case "PHARMACY":
                            // With no pharmacy, an empty string is added to the list instead of a
                            // name–value pair.
                            if (med.Pharmacy == null)
                                list.Add(string.Empty);
                            else
                                list.Add(string.Format(NVP_FSTR, MFunctions.BuildSubscript(new object[] { key, "1" }), med.Pharmacy.IEN));
                            break;
                        // These identifiers write nothing.
                        case "SSREFREQ":
                            break;
                        case "SSRREQIEN":
                            break;
                        case "SSDENYRSN":
                            break;
                        case "SNMDCNPTID":
                            if (med.ClinicalIndicator != null)
                                list.Add(string.Format(NVP_FSTR, MFunctions.BuildSubscript(new object[] { key, "1" }), med.ClinicalIndicator.SNOMEDCode));
                            break;
                        case "DSCMED":
                            // A null discharge flag is written as "0", the same as false.
                            var dMedInd = (med.IsDischargeMedication.HasValue ? (med.IsDischargeMedication.Value ? "1" : "0") : "0");
                            list.Add(string.Format(NVP_FSTR, MFunctions.BuildSubscript(new object[] { key, "1" }), dMedInd));
                            break;
                        case "STATEMENTS":
                            // Only selected explanations are written, as text rather than IEN,
                            // matching how STATEMENTS is loaded by matching text.
                            if (med.HomeMedicationExplainations != null)
                                WriteStringIDs(key, "1", med.HomeMedicationExplainations.Where(r => r.IsSelected).ToList(), list, multis, false);
                            break;
                        case "LAST DOSE":
                            if (med.LastDose.HasValue)
                                list.Add(string.Format(NVP_FSTR, MFunctions.BuildSubscript(new object[] { key, "1" }), med.LastDose.Value.ToString("MMM dd, yyyy HH:mm")));
                            break;
                        case "MED LOCALE":
                            if (med.HomeMedicationLocation != null)
                                list.Add(string.Format(NVP_FSTR, MFunctions.BuildSubscript(new object[] { key, "1" }), med.HomeMedicationLocation.IEN));
                            break;
                        case "HM MED LST":
                            if (med.HomeMedicationListSource != null)
                                list.Add(string.Format(NVP_FSTR, MFunctions.BuildSubscript(new object[] { key, "1" }), med.HomeMedicationListSource.IEN));
                            break;
                        case "REASON":
                            WriteString(key, med.Reason, list, multis);
                            break;
                        case "VISITSTR":
                            // The visit string comes from the current encounter at save time.
                            list.Add(string.Format(NVP_FSTR, MFunctions.BuildSubscript(new object[] { key, "1" }), VCInit.VCEncounter().VisitStr));
                            break;
                    }
                }
                catch (Exception x)
                {
                    // The failing identifier is logged and shown to the user, and the loop
                    // continues with the next key.
                    logger.Error(string.Format("Error in GetOrderSaveList( {0} )", val), x);
                    Utility.ShowError(string.Format(
"An error was encountered processing Medication Order data element {0} for saving.\n-------------------------\n{1}", val, x.Message), "Medication Order Save Error");
                }
            }

            return list;
        }

        #endregion Save Extjs param map
    }
}
