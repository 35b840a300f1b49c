/*
 * Maps medication order data in both directions between saved server responses and the order being
 * edited. On load, LoadResponseList picks a table of per-key actions for the outpatient ("PSO") or
 * home ("PSH") dialog, and each action writes one response into the shared MedicationViewModel.
 * Per-step values such as dose, route, schedule and duration go to the ComplexMedStep whose
 * position matches the response's instance index. On save, GetOrderSaveList walks the dialog's
 * keys in order and adds subscript/value pairs to two lists. Single values go to the returned
 * list; order checks and multi-line text go to the caller's multis list, and the returned list
 * holds an ORDIALOG reference to each text block.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using MSC.VC.Common;
using CDACommon.Service.Message;
using CDACommon.VueCentric;
using NORVOTRO.Model;
using sydeLor.Model;
using sydeLor.Model.Medications;

namespace sydeLor.ViewModel.Medications
{
    public static class ResponseMap
    {
        public const string DURATION_FMT = "{0} {1}";
        /// <summary>
        /// Joins a subscript and its value with the U+0001 control character; every save entry, in
        /// both the returned list and multis, is built with this format.
        /// </summary>
        public const string NVP_FSTR = "{0}\u0001{1}";
        /// <summary>
        /// Builds the reference text that a single-value entry carries in place of multi-line text,
        /// for example key 5 and instance 1 give ORDIALOG("WP",5,1), which points at the lines
        /// written under the WP subscript for that key.
        /// </summary>
        public const string ORDIALOG_FSTR = "ORDIALOG(\"WP\",{0},{1})";

        /// <summary>
        /// Returns null for any dialog definition other than "PSO" or "PSH", so callers must handle
        /// a missing table. Both tables capture medView, and the PSO table also captures defaults,
        /// so every action writes into that one view model instance.
        /// </summary>
        public static Dictionary<string, Action<Response, int>> LoadResponseList(MedicationViewModel medView, MedsDefaults defaults)
        {
            Dictionary<string, Action<Response, int>> keyDelegates = null;

            switch (medView.Medication.DialogDefinition)
            {
                case "PSO":
                    keyDelegates = LoadPSOList(medView, defaults);
                    break;
                case "PSH":
                    keyDelegates = LoadPSHList(medView, defaults);
                    break;
            }
            return keyDelegates;
        }

        /// <summary>
        /// Home medication table: "COMMENT" fills Comments rather than NotesToPharmacist, and the
        /// home-only keys fill the explanation check boxes, the list source and the location.
        /// "NAME" maps to an empty action, so a response with that key changes nothing.
        /// </summary>
        private static Dictionary<string, Action<Response, int>> LoadPSHList(MedicationViewModel medView, MedsDefaults defaults)
        {
            Dictionary<string, Action<Response, int>> keyDelegates = new Dictionary<string, Action<Response, int>>()
            {
                { "ORDERABLE", (record, index) => 
                    {
                        SetOrderable(medView, record, index);
                    }
                },
                { "INSTR", (record, index) => 
                    {
                        SetInstr(medView, record, index); 
                    }
                },
                { "ROUTE", (record, index) => 
                    {
                        SetRoute(medView, record, index);
                    }
                },
                { "SCHEDULE", (record, index) => 
                    {
                        SetSchedule(medView, record, index);
                    }
                },
                { "COMMENT", (record, index) => 
                    {
                        // this value may be a word processing field
                        medView.Medication.Comments = GetStringValue(record, index); 
                    }
                },
                { "STRENGTH", (record, index) =>
                    {
                        SetStrength(medView, record, index);
                    }
                },
                { "START", (record, index) =>
                    {
                        medView.Medication.StartDate = GetDateValue(record, index);
                    }
                },
                { "SIG", (record, index) =>
                    {
                        medView.SIG = GetStringValue(record, index);
                    }
                },
                { "DOSE", (record, index) =>
                    {
                        SetDose(medView, record, index);
                    }
                },
                { "DRUG", (record, index) =>
                    {
                        SetDrug(medView, record, index);
                    }
                },
                { "NAME", (record, index) =>
                    {                       
                    }
                },
                { "PI", (record, index) =>
                    {
                        medView.Medication.PatientInstructions = GetStringValue(record, index);
                    }
                },
                { "STATEMENTS", (record, index) =>
                    {
                        // set up explainations check boxes
                        if(record.IValue == "^WP^")
                        {
                            // Word processing statements carry one explanation per TValue line,
                            // and each line is matched by its exact text against the offered
                            // explanations. Lines with no match are skipped, and explanations
                            // already selected are never cleared here.
                            foreach (string line in record.TValue)
                            {
                                StringId si = medView.HomeMedicationExplanations.FirstOrDefault(v => v.Str == line);

                                if (si != null)
                                {
                                    si.IsSelected = true;
                                }
                            }
                        }
                        else
                        {
                            StringId si = medView.HomeMedicationExplanations.FirstOrDefault(v => v.Str == record.EValue);

                            if (si != null)
                            {
                                si.IsSelected = true;
                            }
                        }
                    }
                },
                { "LAST DOSE", (record, index) =>
                    {
                        medView.Medication.LastDose = GetDateValue(record, index);
                    }
                },
                { "HM MED LST", (record, index) =>
                    {
                        // Matches on IEN against IValue; an IEN that is not in
                        // HomeMedicationListSources leaves the source null instead of keeping the
                        // earlier value.
                        medView.Medication.HomeMedicationListSource = medView.HomeMedicationListSources.FirstOrDefault(s => s.SIEN == record.IValue);
                    }
                },
                { "MED LOCALE", (record, index) =>
                    {
                        // Same lookup rule as the list source: no matching IEN in
                        // HomeMedicationLocations sets the location to null.
                        medView.Medication.HomeMedicationLocation = medView.HomeMedicationLocations.FirstOrDefault(l => l.SIEN == record.IValue);
                    }
                },
                { "REASON", (record, index) =>
                    {
                        medView.Medication.Reason = GetStringValue(record, index);
                    }
                }
            };
            return keyDelegates;
        }

        /// <summary>
        /// Outpatient table. The actions for "SC", "NAME", "NOW", "SSYSREFREQ", "SSRREQIEN" and
        /// "SSDENYRSN" are empty, so those responses are accepted but change nothing. "CONJ" and
        /// "DAYS" only make sense for multi-step orders, because they write into the step chosen by
        /// index.
        /// </summary>
        private static Dictionary<string, Action<Response, int>> LoadPSOList(MedicationViewModel medView, MedsDefaults defaults)
        {
            Dictionary<string, Action<Response, int>> keyDelegates = new Dictionary<string, Action<Response, int>>()
            {
                { "ORDERABLE", (record, index) =>
                    { 
                        SetOrderable(medView, record, index);
                    }
                },
                { "URGENCY", (record, index) =>
                    {
                        string priroityIen = record.IValue;
                        // StringId is a reference type, so a found priority is the same object
                        // that sits in defaults.Priorities, and filling its Str below changes that
                        // shared entry too. An unknown IEN gets a new StringId that has only the
                        // IEN set.
                        medView.Medication.Priority = defaults.Priorities.FirstOrDefault(p => p.SIEN == priroityIen);
                        if (medView.Medication.Priority == null)
                            medView.Medication.Priority = new StringId { SIEN = priroityIen };
                        else if (string.IsNullOrEmpty(medView.Medication.Priority.Str))
                            medView.Medication.Priority.Str = record.EValue;
                    }
                },
                { "COMMENT", (record, index) =>
                    { 
                        // The outpatient comment is kept as the note to the pharmacist.
                        // GetOrderSaveList writes NotesToPharmacist back for any order type other
                        // than NonVA and writes Comments for NonVA.
                        medView.Medication.NotesToPharmacist = GetStringValue(record, index);
                    }
                },
                { "INSTR", (record, index) =>
                    { 
                        SetInstr(medView, record, index); 
                    }
                },
                { "ROUTE", (record, index) =>
                    {
                        SetRoute(medView, record, index);
                    }
                },
                { "DRUG", (record, index) =>
                    {
                        SetDrug(medView, record, index);
                    }
                },
                { "DSCMED", (record, index) =>
                    {                 
                        // Reads only the first character of EValue, so "YES" gives true and "NO"
                        // gives false; see GetBooleanValue for the empty case.
                        medView.Medication.IsDischargeMedication = GetBooleanValue(record, index);
                    }
                },
                { "PICKUP", (record, index) =>
                    {
                        // When FromCode finds no routing for the code, a new one is built from the
                        // code and the display text, so an unknown code still round-trips on save
                        // through PickupRouting.Code.
                        medView.Medication.PickupRouting = PickupRouting.FromCode(record.IValue);
                        if (medView.Medication.PickupRouting == null)
                            medView.Medication.PickupRouting = new PickupRouting(record.IValue, record.EValue);
                        else
                        {
                            if (string.IsNullOrEmpty(medView.Medication.PickupRouting.Name))
                            {
                                medView.Medication.PickupRouting.Name = record.EValue;
                            }
                        }
                    }
                },
                { "QTY", (record, index) =>
                    {
                        // Quantity comes from EValue, and an empty value gives 0 (see
                        // GetIntegerValue).
                        medView.Medication.Quantity = GetIntegerValue(record, index);
                    }
                },
                { "REFILLS", (record, index) =>
                    {
                        medView.MedicationRefills = GetIntegerValue(record, index);
                    }
                },
                { "SC", (record, index) =>
                    {
                    }
                },
                { "DAYS", (record, index) =>
                    {
                        // IValue must hold an amount and a unit separated by one space: "10 DAYS"
                        // gives Amount 10 and Units "days". A value with no space makes units[1]
                        // throw, and a non-numeric amount makes int.Parse throw. The save side
                        // writes it back upper-cased as "10 DAYS".
                        ComplexMedStep step = GetComplexMedStep(medView.Medication, index);
                        string[] units = record.IValue.Split(new char[] { ' ' });
                        int amount = int.Parse(units[0]);

                        step.Duration = new ComplexMedStepDuration { Amount = amount, Units = units[1].ToLower() };
                    }
                },
                { "SCHEDULE", (record, index) =>
                    {
                        SetSchedule(medView, record, index);
                    }
                },
                { "CLININD", (record, index) =>
                    {
                        SetClinicalIndicator("CLININD", medView, record, index);
                    }
                },
                { "CLININD2", (record, index) =>
                    {
                        SetClinicalIndicator("CLININD2", medView, record, index);
                    }
                },
                { "SNMDCNPTID", (record, index) =>
                    {
                        SetClinicalIndicator("SNMDCNPTID", medView, record, index);
                    }
                },
                { "DAW", (record, index) => 
                    {
                        medView.Medication.DispenseAsWritten = GetBooleanValue(record, index);
                    }
               },
                { "STRENGTH", (record, index) =>
                    {
                        SetStrength(medView, record, index);
                    }
                },
                { "SIG", (record, index) =>
                    {                        
                        medView.SIG = GetStringValue(record, index);
                    }
                },
                { "DOSE", (record, index) =>
                    {
                        SetDose(medView, record, index);
                    }
               },
                { "SUPPLY", (record, index) =>
                    {
                        medView.Medication.DaysSupply = GetIntegerValue(record, index);
                    }
                },
                { "NAME", (record, index) =>
                    {
                    }
                },
                { "CONJ", (record, index) =>
                    {
                        // The conjunction is stored in lower case, and GetOrderSaveList reduces it
                        // back to one upper-case letter (or "X" for words starting with "ex") when
                        // saving.
                        ComplexMedStep step = GetComplexMedStep(medView.Medication, index);
                        step.Conjunction = record.EValue.ToLower();
                    }
                },
                { "CMF", (record, index) =>
                    {
                        medView.Medication.IsChronicMedication = GetBooleanValue(record, index);
                    }
                },
                { "PI", (record, index) =>
                    {
                        medView.Medication.PatientInstructions = GetStringValue(record, index);
                    }
                },
                { "NOW", (record, index) =>
                    {
                    }
                },
                { "START", (record, index) =>
                    {                        
                        medView.Medication.StartDate = GetDateValue(record, index);
                    }
                },
                  { "PHARMACY", (record, index) =>
                    {
                        // An empty IValue keeps whatever pharmacy the view model already had
                        // instead of clearing it.
                        if (!string.IsNullOrEmpty(record.IValue))
                            medView.Pharmacy = new PharmacyViewModel(record.IValue, record.EValue);
                    }
                },
                  { "SSYSREFREQ", (record, index) =>
                    {                        
                    }
                },
                  { "SSRREQIEN", (record, index) =>
                    {
                    }
                },
                  { "SSDENYRSN", (record, index) =>
                    {
                    }
                }
            };

            return keyDelegates;
        }

        /// <summary>
        /// Adds the item only when no entry with the same Str text exists; IEN is not compared, so
        /// two items with equal text and different IENs count as duplicates.
        /// </summary>
        private static void AddStringIDToCollection(ObservableCollection<StringId> list, StringId stringID)
        {
            if (list.FirstOrDefault(s => s.Str == stringID.Str) == null)
                list.Add(stringID);
        }

        /// <summary>
        /// Same rule as AddStringIDToCollection, for a plain List: duplicates are found by Str text
        /// alone.
        /// </summary>
        private static void AddStringIDToList(List<StringId> list, StringId stringID)
        {
            if (list.FirstOrDefault(s => s.Str == stringID.Str) == null)
                list.Add(stringID);
        }

        private static bool GetBooleanValue(Response record, int index)
        {
            // The value is false only when the first character of EValue is one of 0, N, n, F or
            // f, and true for anything else, such as "1", "Y" or "T". EValue must hold at least
            // one character, or Substring throws.
            return !"0NnFf".Contains(record.EValue.Substring(0, 1));
        }

        /// <summary>
        /// Index is the 1-based step number from the response. Steps must arrive in rising order
        /// with no gaps for the index to match a position. For example, with two steps, index 2
        /// returns the second step and index 3 appends a third. Any index above Count appends
        /// exactly one step at the end, whatever its value. Index 0 throws, because it reads
        /// position -1.
        /// </summary>
        private static ComplexMedStep GetComplexMedStep(MedicationModel med, int index)
        {
            ComplexMedStep step;
            if (med.ComplexSteps.Count >= index)
            {
                step = med.ComplexSteps[index - 1];
            }
            else
            {
                step = new ComplexMedStep();
                med.ComplexSteps.Add(step);
            }
            return step;
        }

        /// <summary>
        /// Reads IValue, not EValue. Values that are not FileMan dates are parsed by
        /// Convert.ToDateTime under the current culture and throw FormatException when unreadable.
        /// The index argument is not used.
        /// </summary>
        private static DateTime GetDateValue(Response record, int index)
        {
            // parse FileMan for accommodate DAS migration
            string fmDate = record.IValue;
            if (DateFunctions.IsFMDateTime(fmDate))
                return DateFunctions.FMDateStrToDate(fmDate);
            return Convert.ToDateTime(fmDate);
        }

        private static int GetIntegerValue(Response record, int index)
        {
            // Reads the display value EValue. Null or empty gives 0, and non-numeric text makes
            // Convert.ToInt32 throw.
            return string.IsNullOrEmpty(record.EValue) ? 0 : Convert.ToInt32(record.EValue);
        }

        /// <summary>
        /// Creates the step's Dose on first use so that the drug, instruction, strength and dose
        /// setters can all write into the same object, whatever order their responses come in.
        /// </summary>
        private static Dose GetMedicationDose(ComplexMedStep step)
        {
            if (step.Dose == null)
            {
                Dose d = new Dose();
                step.Dose = d;
            }
            return step.Dose;
        }

        /// <summary>
        /// The "^WP^" marker in IValue means the text is held as lines in TValue. One line is
        /// returned unchanged, several are joined with "\n" (WriteString splits on the same
        /// character when saving), and no lines give an empty string. Otherwise the display value
        /// EValue is used.
        /// </summary>
        private static string GetStringValue(Response record, int index)
        {
            // values may be word processing field or simple strings
            if (record.IValue == "^WP^")
            {
                if (record.TValue.Count == 1)
                    return record.TValue[0];
                else
                    return string.Join("\n", record.TValue.ToArray());
            }
            else
                return record.EValue;
        }

        private static void SetClinicalIndicator(string key, MedicationViewModel medView, Response record, int index)
        {
            // The three clinical indicator keys arrive as separate responses, so the indicator is
            // created by whichever comes first and the other two fill their own fields. The values
            // go to medView.LoadResponseClinicalIndicator, while GetOrderSaveList reads
            // MedicationModel.ClinicalIndicator.
            if (medView.LoadResponseClinicalIndicator == null)
                medView.LoadResponseClinicalIndicator = new ClinicalIndicator();

            // Any key other than the three listed leaves the indicator unchanged.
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

        private static void SetDose(MedicationViewModel medView, Response record, int index)
        {
            // The step is fetched or appended even when IValue is empty, which keeps step
            // positions in line with the response index. Dose.FromMString is given the raw
            // internal value with false as its second argument.
            ComplexMedStep step = GetComplexMedStep(medView.Medication, index);

            if (!string.IsNullOrEmpty(record.IValue))
                GetMedicationDose(step).FromMString(record.IValue, false);
        }

        private static void SetDrug(MedicationViewModel medView, Response record, int index)
        {
            ComplexMedStep step = GetComplexMedStep(medView.Medication, index);
            // Both values are required; when either is empty, nothing is written, although the
            // step may still have been appended. The medication-level Drug is overwritten by each
            // step that has a drug, so after loading it holds the drug of the last such step, and
            // it must already be non-null.
            if (!string.IsNullOrEmpty(record.EValue) && !string.IsNullOrEmpty(record.IValue))
            {
                GetMedicationDose(step).DrugIen = record.IValue;
                medView.Medication.Drug.SIEN = record.IValue;
                medView.Medication.Drug.Str = record.EValue;
            }
        }

        private static void SetInstr(MedicationViewModel medView, Response record, int index)
        {
            // The instruction's display text becomes the step's dose Name, and an empty EValue
            // leaves any earlier name in place.
            ComplexMedStep step = GetComplexMedStep(medView.Medication, index);

            if (!string.IsNullOrEmpty(record.EValue))
                GetMedicationDose(step).Name = record.EValue;
        }

        /// <summary>
        /// The orderable item is not per-step, so the index is ignored and a later ORDERABLE
        /// response replaces an earlier one. The medication Name is set from the same display text.
        /// </summary>
        private static void SetOrderable(MedicationViewModel medView, sydeLor.Model.Medications.Response record, int index)
        {
            medView.Medication.OrderableItem = new StringId(record.EValue, record.IValue);
            medView.Medication.Name = record.EValue;
        }

        private static void SetRoute(MedicationViewModel medView, Response record, int index)
        {
            // A route is only set when it has both an IEN and a name. Otherwise the step keeps its
            // earlier route, which may be none.
            ComplexMedStep step = GetComplexMedStep(medView.Medication, index);

            if (!string.IsNullOrEmpty(record.EValue) && !string.IsNullOrEmpty(record.IValue))
            {
                MedicationRoute route = new MedicationRoute { Ien = record.IValue, Name = record.EValue };
                step.Route = route;
            }
        }

        private static void SetSchedule(MedicationViewModel medView, Response record, int index)
        {
            // The display value is preferred and the internal value is only a fallback. When both
            // are empty, the step is appended if needed but its schedule and PRN flag are left as
            // they were.
            ComplexMedStep step = GetComplexMedStep(medView.Medication, index);

            string scheValue = "";
            if (!string.IsNullOrEmpty(record.EValue))
                scheValue = record.EValue;
            else if (!string.IsNullOrEmpty(record.IValue))
                scheValue = record.IValue;

            if (!string.IsNullOrEmpty(scheValue))
            {
                string scheName = "";
                string prn = "";
                // A value with a space is split into a name and a PRN token: "Q6H PRN" gives name
                // "Q6H" and IsPRN true, and " PRN" gives an empty name with IsPRN true. Tokens
                // after the second are dropped. A value with no space, such as "BID", is taken
                // whole as the name; "PRN" alone also sets IsPRN.
                if (scheValue.Contains(' '))
                {
                    string[] sp = scheValue.Split(new char[] { ' ' });
                    scheName = sp[0];
                    prn = sp[1];
                }
                else
                {
                    if (scheValue == "PRN")
                        prn = "PRN";
                    scheName = scheValue;
                }

                // The expansion falls back to the raw display value when Schedule.Get returns a
                // schedule with no expansion. The step's schedule must not be null here, or the
                // Expansion check throws.
                Schedule sched = Schedule.Get(scheName);
                step.Schedule = sched;
                if (string.IsNullOrEmpty(step.Schedule.Expansion))
                    step.Schedule.Expansion = record.EValue;

                // The PRN flag is set on every call, so a value without the PRN token turns it
                // off. On save, " PRN" is appended to the name again, so "Q6H" with PRN saves as
                // "Q6H PRN".
                step.IsPRN = prn == "PRN";
            }
        }

        /// <summary>
        /// Strength is stored as display text on the step's dose, and an empty EValue leaves the
        /// earlier strength in place.
        /// </summary>
        private static void SetStrength(MedicationViewModel medView, Response record, int index)
        {
            ComplexMedStep step = GetComplexMedStep(medView.Medication, index);

            if (!string.IsNullOrEmpty(record.EValue))
                GetMedicationDose(step).Strength = record.EValue;
        }

        private static void WriteString(string key, string inStr, List<string> list, IList<string> multis)
        {
            // Null or empty text writes nothing at all, neither lines nor reference. Other text is
            // split on "\n", so "a\nb" becomes two word processing lines.
            if(!string.IsNullOrEmpty(inStr))
                WriteString(key, inStr.Split(new char[] { '\n' }), list, multis);
        }

        /// <summary>
        /// Each line goes to multis under subscript ("WP", key, 1, line number, 0), with line
        /// numbers starting at 1. Then one entry in list points at that block through the ORDIALOG
        /// reference. An empty array writes nothing, so the list never holds a reference without
        /// lines.
        /// </summary>
        private static void WriteString(string key, string[] inStr, List<string> list, IList<string> multis)
        {
            if (inStr.Any())
            {
                int i = 0;
                foreach (string s in inStr)
                {
                    multis.Add(string.Format(NVP_FSTR, MFunctions.BuildSubscript("WP", key, 1, i + 1, 0), s));
                    i++;
                }
                list.Add(string.Format(NVP_FSTR, MFunctions.BuildSubscript(key, "1"), string.Format(ORDIALOG_FSTR, key, 1)));
            }
        }

        /// <summary>
        /// WriteIEN chooses whether the stored line is the item's IEN or its display text. The
        /// index is 0-based and is written as index + 1.
        /// </summary>
        private static void WriteStringID(string key, string instance, int index, StringId inString, List<string> list, IList<string> multis, bool writeIEN)
        {
            if(writeIEN)
                multis.Add(string.Format(NVP_FSTR, MFunctions.BuildSubscript("WP", key, instance, index + 1, 0), inString.IEN));
            else
                multis.Add(string.Format(NVP_FSTR, MFunctions.BuildSubscript("WP", key, instance, index + 1, 0), inString.Str));
        }

        /// <summary>
        /// Writes one word processing line per item, numbered from 1, and adds the reference entry
        /// to list only when at least one item was written. The reference itself always names
        /// instance 1, whatever instance is passed.
        /// </summary>
        private static void WriteStringIDs(string key, string instance, List<StringId> inList, List<string> list, IList<string> multis, bool writeIEN)
        {
            int i = 0;
            foreach (StringId s in inList)
            {
                WriteStringID(key, instance, i, s, list, multis, writeIEN);
                i++;
            }
            if (i > 0)
                list.Add(string.Format(NVP_FSTR, MFunctions.BuildSubscript(key, instance), string.Format(ORDIALOG_FSTR, key, 1)));
        }

        /// <summary>
        /// DialogDefinitionsKeys sets the order of the returned entries, and dialogDefinitions maps
        /// each key to its prompt name. Order checks and multi-line text go to multis, which the
        /// caller owns and which this method only appends to. A prompt name not handled below adds
        /// nothing.
        /// </summary>
        public static List<string> GetOrderSaveList(IList<string> dialogDefinitionsKeys,  Dictionary<string,string> dialogDefinitions, MedicationModel med, IList<string> orderChecksList, IList<string> multis)
        {
            List<string> newOrderList = new List<string>();
            // The check count is written first, ahead of the individual check lines, and an empty
            // check list still writes a count of 0.
            multis.Add(string.Format(NVP_FSTR, MFunctions.BuildSubscript("ORCHECK"), orderChecksList.Count));
            int checkIndex = 1;
            foreach (string s in orderChecksList)
            {
                // Each check line is split on the U delimiter. For example, "A" U "B" U "C" gives
                // key "A", second piece "B", data "B" U "C", and subscript ("ORCHECK", "A", "B",
                // 1). CheckIndex numbers the checks 1, 2, 3 across the whole list, not per key.
                string checkKey = MFunctions.Piece(s, MFunctions.U, 1);
                string checkValue2 = MFunctions.Piece(s, MFunctions.U, 2);
                string checkData = s.StartsWith(checkKey + MFunctions.U, StringComparison.Ordinal) ? s.Substring((checkKey + MFunctions.U).Length) : s;
                multis.Add(string.Format(NVP_FSTR, MFunctions.BuildSubscript("ORCHECK", checkKey, checkValue2, checkIndex), checkData));
                checkIndex++;
            }
            // The ORTS entry is always written with value 0, after all the order checks.
            multis.Add(string.Format(NVP_FSTR, MFunctions.BuildSubscript("ORTS"), 0));

            foreach (string dialogDefinitionsKey in dialogDefinitionsKeys)
            {
                // A key missing from dialogDefinitions throws here, before the try block, so that
                // error is not caught by the handler below.
                string dialogDefinition = dialogDefinitions[dialogDefinitionsKey];
                // Each element is wrapped on its own, so a failure in one shows a message and the
                // loop goes on with the next key. The returned list then simply lacks that
                // element.
                try
                {
                    switch (dialogDefinition)
                    {
                        case "ORDERABLE":
                            if(med.OrderableItem != null)
                                newOrderList.Add(string.Format(NVP_FSTR, MFunctions.BuildSubscript(dialogDefinitionsKey, "1"), med.OrderableItem.IEN));
                            break;
                        case "URGENCY":
                            if (med.Priority != null)
                                newOrderList.Add(string.Format(NVP_FSTR, MFunctions.BuildSubscript(dialogDefinitionsKey, "1"), med.Priority.IEN));
                            break;
                        case "INSTR":
                            // Per-step prompts write one entry per step with subscript step number
                            // i + 1, and an empty value when the step has no dose, route or
                            // schedule. This keeps every step's values at the same position across
                            // prompts.
                            for (int i = 0; i < med.ComplexSteps.Count; i++)
                            {
                                ComplexMedStep cms = med.ComplexSteps[i];
                                string name = "";
                                if (cms.Dose != null)
                                    name = cms.Dose.ToString();
                                newOrderList.Add(string.Format(NVP_FSTR, MFunctions.BuildSubscript(dialogDefinitionsKey, i + 1), name));
                            }
                            break;
                        case "ROUTE":
                            for (int i = 0; i < med.ComplexSteps.Count; i++)
                            {
                                ComplexMedStep cms = med.ComplexSteps[i];
                                string name = "";
                                if (cms.Route != null)
                                    name = cms.Route.Ien;
                                newOrderList.Add(string.Format(NVP_FSTR, MFunctions.BuildSubscript(dialogDefinitionsKey, i + 1), name));
                            }
                            break;
                        case "SCHEDULE":
                            for (int i = 0; i < med.ComplexSteps.Count; i++)
                            {
                                ComplexMedStep cms = med.ComplexSteps[i];
                                string name = "";
                                if (cms.Schedule != null)
                                    name = cms.Schedule.Name;
                                // A PRN step gets " PRN" appended unless its name already is
                                // "PRN". A PRN step with no schedule therefore saves " PRN", which
                                // SetSchedule reads back as an empty name with PRN set.
                                if (cms.IsPRN)
                                    if (string.IsNullOrEmpty(name) || name != "PRN")
                                        name += " PRN";
                                newOrderList.Add(string.Format(NVP_FSTR, MFunctions.BuildSubscript(dialogDefinitionsKey, i + 1), name));
                            }
                            break;
                        case "CLININD":
                            if (med.ClinicalIndicator != null)
                                newOrderList.Add(string.Format(NVP_FSTR, MFunctions.BuildSubscript(dialogDefinitionsKey, "1"), med.ClinicalIndicator.NarrativeText));
                            break;
                        case "CLININD2":
                            if (med.ClinicalIndicator != null)
                                newOrderList.Add(string.Format(NVP_FSTR, MFunctions.BuildSubscript(dialogDefinitionsKey, "1"), med.ClinicalIndicator.ICDCode));
                            break;
                        case "SNMDCNPTID":
                            if (med.ClinicalIndicator != null)
                                newOrderList.Add(string.Format(NVP_FSTR, MFunctions.BuildSubscript(dialogDefinitionsKey, "1"), med.ClinicalIndicator.SNOMEDCode));
                            break;
                        case "COMMENT":
                            // The text source depends on the order type: NonVA orders save
                            // Comments (filled by the home table), and others save
                            // NotesToPharmacist (filled by the outpatient table).
                            if (med.OrderType == OrderType.NonVA)
                                WriteString(dialogDefinitionsKey, med.Comments, newOrderList, multis);
                            else
                                WriteString(dialogDefinitionsKey, med.NotesToPharmacist, newOrderList, multis);
                            break;
                        case "STRENGTH":
                            for (int i = 0; i < med.ComplexSteps.Count; i++)
                            {
                                ComplexMedStep cms = med.ComplexSteps[i];
                                string name = "";
                                if (cms.Dose != null)
                                    name = cms.Dose.Strength;
                                newOrderList.Add(string.Format(NVP_FSTR, MFunctions.BuildSubscript(dialogDefinitionsKey, i + 1), name));
                            }
                            break;
                        case "LAST DOSE":
                            // Dates are written as display text under the current culture's month
                            // names. The last dose carries a 24-hour time, and the start date
                            // carries none.
                            if (med.LastDose.HasValue)
                                newOrderList.Add(string.Format(NVP_FSTR, MFunctions.BuildSubscript(dialogDefinitionsKey, "1"), med.LastDose.Value.ToString("MMM dd, yyyy HH:mm")));
                            break;
                        case "START":
                            if (med.StartDate.HasValue)
                                newOrderList.Add(string.Format(NVP_FSTR, MFunctions.BuildSubscript(dialogDefinitionsKey, "1"), med.StartDate.Value.ToString("MMM dd, yyyy")));
                            break;
                        case "DAYS":
                            // Durations are written only for multi-step orders, and steps with no
                            // duration are skipped, so their step numbers are missing from the
                            // sequence. Units are upper-cased, so 10 "days" becomes "10 DAYS".
                            if (med.ComplexSteps.Count > 1)
                            {
                                for (int i = 0; i < med.ComplexSteps.Count; i++)
                                {
                                    ComplexMedStep cms = med.ComplexSteps[i];
                                    if(cms.Duration != null) // sometimes Duraion is null
                                    {
                                        newOrderList.Add(string.Format(NVP_FSTR, MFunctions.BuildSubscript(dialogDefinitionsKey, i + 1),
                                            string.Format(DURATION_FMT, cms.Duration.Amount, (string.IsNullOrEmpty(cms.Duration.Units) ? "" : cms.Duration.Units).ToUpper())));
                                    }
                                }
                            }
                            break;
                        case "DOSE":
                            for (int i = 0; i < med.ComplexSteps.Count; i++)
                            {
                                ComplexMedStep cms = med.ComplexSteps[i];
                                string dose = "";
                                if (cms.Dose != null)
                                    dose = cms.Dose.ToMString();
                                newOrderList.Add(string.Format(NVP_FSTR, MFunctions.BuildSubscript(dialogDefinitionsKey, i + 1), dose));
                            }
                            break;
                        case "DRUG":
                            for (int i = 0; i < med.ComplexSteps.Count; i++)
                            {
                                ComplexMedStep cms = med.ComplexSteps[i];
                                string dispense = "";
                                if (cms.Dose != null)
                                    dispense = cms.Dose.DrugIen ?? "";
                                newOrderList.Add(string.Format(NVP_FSTR, MFunctions.BuildSubscript(dialogDefinitionsKey, i + 1), dispense));
                            }
                            break;
                        case "CONJ":
                            if (med.ComplexSteps.Count > 1)
                            {
                                for (int i = 0; i < med.ComplexSteps.Count; i++)
                                {
                                    ComplexMedStep cms = med.ComplexSteps[i];
                                    string name = cms.Conjunction??string.Empty;
                                    // Conjunctions are only written for multi-step orders. Words
                                    // starting with "ex" in any case become "X", others are
                                    // reduced to their first letter upper-cased ("and" gives "A",
                                    // "then" gives "T"), and a missing conjunction is written
                                    // empty.
                                    if (name.StartsWith("EX", StringComparison.InvariantCultureIgnoreCase))
                                        name = "X";
                                    else if (!string.IsNullOrEmpty(name)) //must not be blank
                                        name = name.Substring(0, 1).ToUpperInvariant();

                                    newOrderList.Add(string.Format(NVP_FSTR, MFunctions.BuildSubscript(dialogDefinitionsKey, i + 1), name));
                                }
                            }
                            break;
                        case "CMF":
                            newOrderList.Add(string.Format(NVP_FSTR, MFunctions.BuildSubscript(dialogDefinitionsKey, "1"), (med.IsChronicMedication ? "Y" : "N")));
                            break;
                        case "DAW":
                            newOrderList.Add(string.Format(NVP_FSTR, MFunctions.BuildSubscript(dialogDefinitionsKey, "1"), (med.DispenseAsWritten ? "1" : "0")));
                            break;
                        case "PICKUP":
                            if (med.PickupRouting != null)
                                newOrderList.Add(string.Format(NVP_FSTR, MFunctions.BuildSubscript(dialogDefinitionsKey, "1"), med.PickupRouting.Code));
                            break;
                        case "SUPPLY":
                            newOrderList.Add(string.Format(NVP_FSTR, MFunctions.BuildSubscript(dialogDefinitionsKey, "1"), med.DaysSupply));
                            break;
                        case "DSCMED":
                            // A discharge flag that was never set is saved as "0", the same as
                            // false.
                            string dscmed = (med.IsDischargeMedication.HasValue) ? (med.IsDischargeMedication.Value ? "1" : "0") : "0";
                            newOrderList.Add(string.Format(NVP_FSTR, MFunctions.BuildSubscript(dialogDefinitionsKey, "1"), dscmed));
                            break;
                        case "REASON":
                            WriteString(dialogDefinitionsKey, med.Reason, newOrderList, multis);
                            break;
                        case "SC":
                            break;
                        case "PI":
                            WriteString(dialogDefinitionsKey, med.PatientInstructions, newOrderList, multis);
                            break;
                        case "SIG":
                            WriteString(dialogDefinitionsKey, med.SIGCalculated, newOrderList, multis);
                            break;
                        case "QTY":
                            newOrderList.Add(string.Format(NVP_FSTR, MFunctions.BuildSubscript(dialogDefinitionsKey, "1"), med.Quantity));
                            break;
                        case "REFILLS":
                            newOrderList.Add(string.Format(NVP_FSTR, MFunctions.BuildSubscript(dialogDefinitionsKey, "1"), med.Refills.ToString()));
                            break;
                        case "NAME":
                            break;
                        case "NOW":
                            newOrderList.Add(string.Format(NVP_FSTR, MFunctions.BuildSubscript(dialogDefinitionsKey, "1"), DateFunctions.DateToFMDateStr(Context.Session.HostDateTime)));
                            break;
                        case "VISITSTR":
                            newOrderList.Add(string.Format(NVP_FSTR, MFunctions.BuildSubscript(dialogDefinitionsKey, "1"), Context.Encounter.VisitStr));
                            break;
                        case "STATEMENTS":
                            // Only the selected explanations are written, as their display text
                            // (writeIEN is false), which matches how the home table finds them by
                            // text on load.
                            if (med.HomeMedicationExplainations != null)
                                WriteStringIDs(dialogDefinitionsKey, "1", med.HomeMedicationExplainations.Where(r => r.IsSelected).ToList(), newOrderList, multis, false);
                            break;
                        case "MED LOCALE":
                            if (med.HomeMedicationLocation != null)
                                newOrderList.Add(string.Format(NVP_FSTR, MFunctions.BuildSubscript(dialogDefinitionsKey, "1"), med.HomeMedicationLocation.IEN));
                            break;
                        case "HM MED LST":
                            if (med.HomeMedicationListSource != null)
                                newOrderList.Add(string.Format(NVP_FSTR, MFunctions.BuildSubscript(dialogDefinitionsKey, "1"), med.HomeMedicationListSource.IEN));
                            break;
                        case "SSRREQIEN":
                            break;
                        case "SSREFREQ":
                            break;
                        case "PHARMACY":
                            // When there is no pharmacy, or the pickup code is not "E", an empty
                            // string is added in place of a key/value entry.
                            if (med.Pharmacy == null || med.PickupRouting?.Code != "E")
                                newOrderList.Add(String.Empty);
                            else
                                newOrderList.Add(string.Format(NVP_FSTR, MFunctions.BuildSubscript(dialogDefinitionsKey, "1"), med.Pharmacy.IEN));
                            break;
                        case "SSDENYRSN":
                            break;
                        case "EARLIEST":
                            // The earliest date is saved as a FileMan date with its time part
                            // dropped, and only while EarliestDateVisible is true.
                            if (med.EarliestDateVisible) //only include if visible
                                newOrderList.Add(string.Format(NVP_FSTR, MFunctions.BuildSubscript(dialogDefinitionsKey, "1"), DateFunctions.DateToFMDateStr(med.EarliestDate.Date)));
                            break;
                    }
                }
                catch (Exception e)
                {
                    // The message names the prompt that failed. The loop then continues, so the
                    // save list is returned without that element rather than being dropped.
                    MessageService.ErrorMessage("An error was encountered processing Medication Order data element " + dialogDefinition + " for saving.", e, "Medication Order Save Error");
                }
            }
            // Holds single values and ORDIALOG references in key order. The multi-line text they
            // point to, and the order checks, are in multis.
            return newOrderList;
        }
    }
}
