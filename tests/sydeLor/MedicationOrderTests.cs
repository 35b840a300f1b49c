/*
 * Drives MedicationViewModel and MedsOrderValidation against queued server replies, with no
 * window. Context sets up the encounter and Server.Replies queues the text that each named call
 * returns. LoadDialogDefinitions then reads the dialog's prompts, and assigning Medication to the
 * view model loads the orderable's choices and defaults, or an existing order's answers. Validate
 * and Complete run last, and the recorded BEHORXFN SAVE call is checked piece by piece. Replies
 * must be queued before the definitions load and before Medication is set, because those steps
 * make the calls. The complex-step tests build MedicationModel directly and need no dialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using sydeLor.Model;
using sydeLor.Model.Medications;
using sydeLor.Service.Medications;
using sydeLor.ViewModel.Medications;
using NORVOTRO.Model;
using StandIn;
using Tests.Support;
using Xunit;

namespace Tests.sydeLor
{
    /// <summary>
    /// Entering and changing a medication order as its dialog's view model does it (the view is WPF, which Mono lacks): the choices
    /// read for the order, the orderable's defaults, an order's answers read back, validation and the order saved.
    /// </summary>
    public class MedicationOrderTests
    {
        /// <summary>An outpatient order dialog's prompts, the schedules, the patient's indications and what passes validation.</summary>
        internal const string OutpatientDialog =
            "== BEHORXFN DLGDEF\n4^ORDERABLE\n5^INSTR\n6^DOSE\n7^ROUTE\n8^SCHEDULE\n9^QTY\n10^SUPPLY\n11^REFILLS\n12^PICKUP\n13^CLININD\n14^SNMDCNPTID\n" +
            "15^DRUG\n16^COMMENT\n17^PHARMACY\n" +
            "== BEHORXFN SCHEDS\nQD^EVERY DAY^C^09\nBID^TWICE A DAY^C^09-21\n== BEHORXFN CLININD\nHypertension^I10^59621000^55^P\n" +
            "== BEHORXFN OTCSTMT\n1^Recommended by a provider\n== BEHORXFN MAXREF\n5\n== BEHORXFN HASKEY\n1\n== BEHORXFN LIQMETRIC\n1\n" +
            "== BEHORXFN SCHREQ\n1\n== BEHORXFN VALSCH\n1\n== BEHORXFN VALQTY\n1\n== BEHORXFN MAXDAYS\n90\n";

        /// <summary>The orderable item 35 and the order saved for it.</summary>
        internal const string Amlodipine =
            "== BEHORXFN OIDEFS\n~DOSE\nAMLODIPINE 5MG TAB^^^5&MG&1&TABLET&1 TABLET&&5&MG\nAMLODIPINE 5MG TAB^^^10&MG&2&TABLET&2 TABLETS&&5&MG\n" +
            "~DISPENSE\ni301^^^AMLODIPINE 5MG TAB\n~ROUTE\n1^ORAL^PO^BY MOUTH^1\n~MISC\nVERB^TAKE\nSCHEDULE^QD\nINSTRUCTIONS^WITH FOOD\n" +
            "== BEHORXFN SAVE\n~901;1^2^3240107.1^3240107^3240407^5^0^^^3^PROVIDER,ONE^^^^^^^^11:CLINIC ONE\ntAMLODIPINE 5MG TAB\ntTAKE ONE TABLET BY MOUTH EVERY DAY\n";

        /// <summary>
        /// Shared with MedicationSectionTests: provider 3 and location 11 set here come back as the
        /// second and third pieces of the recorded save and discontinue calls.
        /// </summary>
        internal static void Context()
        {
            Server.Context();
            HostContext.Encounter.Provider = 3;
            HostContext.Encounter.Location = 11;
            HostContext.Patient.IsInpatient = false;
        }

        [Fact]
        public void ANewOutpatientOrderTakesTheOrderablesDefaultsAndIsSavedByTheDialogsPrompts()
        {
            Context();
            // Each block headed "== NAME" is the reply for the call of that name, so the dialog's
            // replies and the orderable's replies can simply be concatenated.
            Server.Replies(OutpatientDialog + Amlodipine);
            MedsRpcCalls.LoadDialogDefinitions(OrderType.Outpatient);
            // NoDefaultDosage still loads the orderable's dose list but picks none of it, which
            // the null Dosage assertion below checks.
            var vm = new MedicationViewModel(null, MedicationViewModel.Mode.New) { OrderSettings = MedOrderSettings.NoDefaultDosage };
            vm.Medication = new MedicationModel { OrderType = OrderType.Outpatient, OrderableItem = new StringId("AMLODIPINE 5MG TAB", 35), Name = "AMLODIPINE 5MG TAB" };

            var medication = vm.Medication;
            // Each ~DOSE line becomes a dose named by its fifth '&' piece: "5&MG&1&TABLET&1
            // TABLET&&5&MG" gives "1 TABLET".
            Assert.Equal(new[] { "1 TABLET", "2 TABLETS" }, vm.Dosages.Select(d => d.Name));
            Assert.Null(medication.Dosage); // left out by the settings
            // The route comes from the ~ROUTE row "1^ORAL^..."; the schedule, verb and
            // instructions come from the SCHEDULE, VERB and INSTRUCTIONS rows under ~MISC.
            Assert.Equal(new[] { "ORAL", "QD", "TAKE", "WITH FOOD" }, new[] { medication.Route.Name, medication.Schedule.Name, medication.Verb, medication.PatientInstructions });
            // Matches the single value in the MAXREF reply.
            Assert.Equal(5, medication.MaxRefills);
            // Schedules keep the order of the SCHEDS reply rows.
            Assert.Equal(new[] { "QD", "BID" }, vm.Schedules.Select(s => s.Name));

            // "1 tablet" matches the existing "1 TABLET" whatever its case, so the same instance
            // comes back and no third dose is added.
            medication.Dosage = vm.FindOrAddDoseByName("1 tablet");
            Assert.Same(vm.Dosages[0], medication.Dosage);
            medication.Schedule = vm.Schedules[0];
            medication.DaysSupply = 30;
            medication.QuantityText = "30";
            vm.MedicationRefills = 3;
            // Single also checks that exactly one pickup routing has code W.
            medication.PickupRouting = vm.PickupRoutings.Single(p => p.Code == "W");
            // The one CLININD row gives the only indicator; its third piece, 59621000, is saved
            // later as prompt 14.
            medication.ClinicalIndicator = vm.ClinicalIndicators.Single();
            // The full SIG spells "ONE" as "ONE (1)", appends the instructions, then quantity,
            // days supply, refills padded to "Refills:  3", and the chronic, dispense-as-written
            // and indication fields.
            Assert.Equal("AMLODIPINE 5MG TAB\nTAKE ONE (1) TABLET BY MOUTH EVERY DAY WITH FOOD\nQuantity: 30 Days Supply: 30 Refills:  3 Chronic Medication: NO " +
                         "Dispense as Written: NO Indication: Hypertension", medication.SIGComplete);

            // The dose line's drug piece was empty. After validation the dose carries 301, and the
            // saved DOSE answer then reads "...&1 TABLET&301&5&MG".
            Assert.True(vm.Validate());
            Assert.Equal("301", medication.Dosage.DrugIen); // the only dispense drug
            MedicationModel closed = null;
            // Complete passes the medication it finished to this callback.
            vm.CloseCallback = m => closed = m;
            // The first piece of each order-check line, 35, is its key. The rest,
            // "PSO^301^Duplicate drug class", becomes the saved check text.
            Assert.True(vm.Complete(new List<string> { "35^PSO^301^Duplicate drug class" }));

            Assert.Same(medication, closed);
            // The ID is the first piece of the SAVE reply's "~" line. The text is its lines
            // starting with "t", joined by CRLF, so it is the server's SIG and not SIGComplete.
            Assert.Equal(new[] { "901;1", "AMLODIPINE 5MG TAB\r\nTAKE ONE TABLET BY MOUTH EVERY DAY" }, new[] { vm.MedsOrder.ID, vm.MedsOrder.Text });
            Assert.Same(medication, vm.MedsOrder.Medication);
            var save = Server.Calls("BEHORXFN SAVE").Single();
            Assert.StartsWith("42 | 3 | 11 | PSO |  | [4,1\u000135 ; 5,1\u00011 TABLET ; 6,1\u00015&MG&1&TABLET&1 TABLET&301&5&MG ; 7,1\u00011 ; 8,1\u0001QD ; " +
                              "9,1\u000130 ; 10,1\u000130 ; 11,1\u00013 ; 12,1\u0001W ; 13,1\u0001Hypertension ; 14,1\u000159621000 ; 15,1\u0001301] | " +
                              "[\"ORCHECK\"\u00011 ; \"ORCHECK\",35,\"PSO\",1\u0001PSO^301^Duplicate drug class ; \"ORTS\"\u00010", save);
            // The orderable's defaults were asked for once, with orderable 35 and PSO.
            Assert.Equal(new[] { "35 | PSO" }, Server.Calls("BEHORXFN OIDEFS"));
        }

        [Fact]
        public void AChangedOrderIsReadBackFromItsAnswersAndSavedAsAChangeOfThatOrder()
        {
            Context();
            // In LOADRSP each "~id^instance^name" block holds "i" (internal), "e" (external) and
            // "t" (text) lines. The schedule has only the external value "BID PRN", and the
            // comment is a word-processing answer of two text lines.
            Server.Replies(OutpatientDialog + Amlodipine +
                "== BEHORXFN LOADRSP\n~4^1^ORDERABLE\ni35\neAMLODIPINE 5MG TAB\n~5^1^INSTR\ne1 TABLET\n~6^1^DOSE\ni5&MG&1&TABLET&1 TABLET&301&5&MG\n" +
                "~7^1^ROUTE\ni1\neORAL\n~8^1^SCHEDULE\neBID PRN\n~9^1^QTY\ne30\n~10^1^SUPPLY\ne30\n~11^1^REFILLS\ne2\n~12^1^PICKUP\niM\neMail\n" +
                "~13^1^CLININD\neHypertension\n~14^1^SNMDCNPTID\ne59621000\n~15^1^DRUG\ni301\neAMLODIPINE 5MG TAB\n~16^1^COMMENT\ni^WP^\ntCall the patient\ntbefore mailing\n");
            MedsRpcCalls.LoadDialogDefinitions(OrderType.Outpatient);
            // (the processor hands the dialog a copy of the order's medication: MedicationModel.Clone reads every property, the window
            // its view model belongs to too, which Mono cannot load)
            var vm = new MedicationViewModel(null, MedicationViewModel.Mode.Edit)
            {
                Medication = new MedicationModel { OrderType = OrderType.Outpatient, OrderId = "800;1", Name = "AMLODIPINE 5MG TAB" }
            };

            var medication = vm.Medication;
            // The schedule answer "BID PRN" is read as schedule BID. Pickup takes its internal
            // code M rather than "Mail".
            Assert.Equal(new[] { "35", "AMLODIPINE 5MG TAB", "1 TABLET", "ORAL", "BID", "M", "301" },
                new[] { medication.OrderableItem.SIEN, medication.Name, medication.Dosage.Name, medication.Route.Name, medication.Schedule.Name, medication.PickupRouting.Code, medication.Drug.SIEN });
            // The PRN split off the schedule answer is kept here.
            Assert.True(medication.IsPRN);
            // Quantity is read as a double, 30.0, while days supply and refills are whole numbers.
            Assert.Equal(new[] { 30.0, 30, 2 }, new[] { medication.Quantity, medication.DaysSupply, medication.Refills });
            Assert.Same(vm.ClinicalIndicators.Single(), medication.ClinicalIndicator); // the patient's indication, as read
            // The comment's "t" lines are joined with '\n'.
            Assert.Equal("Call the patient\nbefore mailing", medication.NotesToPharmacist);
            // Editing still loads the orderable's dose list, as a new order does.
            Assert.Equal(new[] { "1 TABLET", "2 TABLETS" }, vm.Dosages.Select(d => d.Name));

            medication.Refills = 4;
            Assert.True(vm.Validate());
            Assert.True(vm.Complete(new List<string>()));
            var save = Server.Calls("BEHORXFN SAVE").Single();
            // The fifth piece now carries the order being changed, 800;1.
            Assert.StartsWith("42 | 3 | 11 | PSO | 800;1 | [", save);
            // Schedule and PRN flag are joined again into the saved answer "BID PRN".
            Assert.Contains("8,1\u0001BID PRN ; ", save);
            Assert.Contains("11,1\u00014 ; 12,1\u0001M ; ", save);
            // A word-processing answer is saved as a reference to ORDIALOG("WP",16,1). Its lines
            // follow at the end as "WP",16,1,n,0 entries, numbered from 1.
            Assert.Contains("16,1\u0001ORDIALOG(\"WP\",16,1)", save);
            Assert.EndsWith("[\"ORCHECK\"\u00010 ; \"ORTS\"\u00010 ; \"WP\",16,1,1,0\u0001Call the patient ; \"WP\",16,1,2,0\u0001before mailing]", save);
            // The answers were loaded once, for the order's ID.
            Assert.Equal(new[] { "800;1" }, Server.Calls("BEHORXFN LOADRSP"));
        }

        [Fact]
        public void EachStepOfAComplexOrderSaysHowLongItLasts()
        {
            Context();
            Server.Replies("== BEHORXFN OTCSTMT\n");
            var medication = new MedicationModel { Verb = "TAKE" };
            medication.ComplexSteps.Add(new ComplexMedStep { Dose = new Dose { Name = "2 TABLETS" }, Schedule = new Schedule { Expansion = "DAILY" }, Conjunction = "THEN" });
            medication.ComplexSteps.Add(new ComplexMedStep { Dose = new Dose { Name = "1 TABLET" }, Schedule = new Schedule { Expansion = "DAILY" } });
            // Only the first step gets a duration. The second keeps its default, which the
            // expected SIG shows as "for 1 DAYS".
            medication.ComplexSteps[0].Duration.Amount = 7;

            medication.UpdateSIGs();

            // The verb repeats on every step, and each step's conjunction starts the next line.
            Assert.Equal("TAKE 2 TABLETS DAILY for 7 DAYS\nTHEN TAKE 1 TABLET DAILY for 1 DAYS", medication.SIGCalculated);
        }

        [Fact]
        public void AComplexOrderMayLeaveItsLastRowBlankForAComment()
        {
            var medication = new MedicationModel { IsComplexMedication = true };
            medication.ComplexSteps.Add(new ComplexMedStep { Dose = new Dose { Name = "2 TABLETS" }, Conjunction = "THEN" });
            medication.ComplexSteps.Add(new ComplexMedStep { Dose = new Dose { Name = "1 TABLET" } });
            // The last row has an empty Dose with no name, schedule or conjunction, and it does
            // not fail complex-order validation.
            medication.ComplexSteps.Add(new ComplexMedStep { Dose = new Dose() });

            Assert.True(MedsOrderValidation.IsValidComplexMed(medication));
        }

        [Fact]
        public void AnOrderAsNeededAloneKeepsItsFlagAndAnOrderCheckKeepsTheTextAfterItsKey()
        {
            Context();
            // The schedule answer here is "PRN" alone, with no schedule before it.
            Server.Replies(OutpatientDialog + Amlodipine +
                "== BEHORXFN LOADRSP\n~4^1^ORDERABLE\ni35\neAMLODIPINE 5MG TAB\n~5^1^INSTR\ne1 TABLET\n~6^1^DOSE\ni5&MG&1&TABLET&1 TABLET&301&5&MG\n" +
                "~7^1^ROUTE\ni1\neORAL\n~8^1^SCHEDULE\nePRN\n~9^1^QTY\ne30\n~10^1^SUPPLY\ne30\n~11^1^REFILLS\ne2\n~12^1^PICKUP\niM\neMail\n" +
                "~13^1^CLININD\neHypertension\n~14^1^SNMDCNPTID\ne59621000\n~15^1^DRUG\ni301\neAMLODIPINE 5MG TAB\n");
            MedsRpcCalls.LoadDialogDefinitions(OrderType.Outpatient);
            var vm = new MedicationViewModel(null, MedicationViewModel.Mode.Edit)
            {
                Medication = new MedicationModel { OrderType = OrderType.Outpatient, OrderId = "800;1", Name = "AMLODIPINE 5MG TAB" }
            };

            var medication = vm.Medication;
            // The lone PRN stays the schedule's name instead of being emptied by the split.
            Assert.Equal("PRN", medication.Schedule.Name);
            Assert.True(medication.IsPRN);

            Assert.True(vm.Validate());
            Assert.True(vm.Complete(new List<string> { "35^PSO^35^Same drug ordered twice" }));
            var save = Server.Calls("BEHORXFN SAVE").Single();
            Assert.Contains("8,1\u0001PRN ; ", save);
            // Only the leading key 35 is stripped. The second 35 inside the text is kept.
            Assert.Contains("\"ORCHECK\",35,\"PSO\",1\u0001PSO^35^Same drug ordered twice ; ", save);
        }

        [Fact]
        public void AnOutsideMedicationIsSavedWithItsStatementsSourceAndLocation()
        {
            Context();
            // A NonVA dialog adds prompts 20 to 23 for statements, list source, location and
            // start. Its OIDEFS reply has a route but no doses.
            Server.Replies("== BEHORXFN DLGDEF\n4^ORDERABLE\n5^INSTR\n16^COMMENT\n20^STATEMENTS\n21^HM MED LST\n22^MED LOCALE\n23^START\n" +
                "== BEHORXFN OTCSTMT\n1^Recommended by a provider\n2^Patient buys it over the counter\n== BEHORXFN HMLSRC\n1^Patient\n2^Outside pharmacy\n" +
                "== BEHORXFN HMLOC\n1^Home\n== BEHORXFN SCHEDS\nQD^EVERY DAY\n== BEHORXFN OIDEFS\n~ROUTE\n1^ORAL^PO^BY MOUTH\n" +
                "== BEHORXFN SAVE\n~950;1^2^3240107.1\ntASPIRIN 81MG TAB\n");
            MedsRpcCalls.LoadDialogDefinitions(OrderType.NonVA);
            // Both no-default settings are set, so neither a dose nor a schedule is filled in.
            var vm = new MedicationViewModel(null, MedicationViewModel.Mode.NonVa) { OrderSettings = MedOrderSettings.NoDefaultDosage | MedOrderSettings.NoDefaultSchedule };
            vm.Medication = new MedicationModel { OrderType = OrderType.NonVA, OrderableItem = new StringId("ASPIRIN 81MG TAB", 40), Name = "ASPIRIN 81MG TAB" };

            var medication = vm.Medication;
            Assert.Equal("ORAL", medication.Route.Name); // the only route
            medication.Dosage = vm.FindOrAddDoseByName("81 MG");
            // The list was empty, so FindOrAddDoseByName added "81 MG" as a new dose.
            Assert.Equal(new[] { "81 MG" }, vm.Dosages.Select(d => d.Name)); // added
            // Selects the last explanation, "Patient buys it over the counter", which is saved as
            // the text of prompt 20.
            vm.HomeMedicationExplanations.Last().IsSelected = true;
            // Sources[1] is "Outside pharmacy", saved by its id as 21,1 = 2.
            medication.HomeMedicationListSource = vm.HomeMedicationListSources[1];
            medication.HomeMedicationLocation = vm.HomeMedicationLocations[0];
            medication.StartDate = new DateTime(2024, 1, 2);
            medication.Comments = "for the heart";

            Assert.True(vm.Validate());
            Assert.True(vm.Complete(new List<string>()));
            Assert.Equal("950;1", vm.MedsOrder.ID);
            // Order type PSH. There is no DOSE answer because the dialog has no prompt 6. The
            // start date is saved as "Jan 02, 2024", and comments and statements are both saved as
            // word-processing text.
            Assert.Equal("42 | 3 | 11 | PSH |  | [4,1\u000140 ; 5,1\u000181 MG ; 16,1\u0001ORDIALOG(\"WP\",16,1) ; 20,1\u0001ORDIALOG(\"WP\",20,1) ; 21,1\u00012 ; 22,1\u00011 ; " +
                         "23,1\u0001Jan 02, 2024] | [\"ORCHECK\"\u00010 ; \"ORTS\"\u00010 ; \"WP\",16,1,1,0\u0001for the heart ; \"WP\",20,1,1,0\u0001Patient buys it over the counter]",
                Server.Calls("BEHORXFN SAVE").Single());
        }

        [Fact]
        public void ValidationReportsEachFaultOfAnOutpatientOrder()
        {
            Context();
            // VALSCH is turned to 0 and LIQMETRIC is dropped so the schedule and liquid-unit
            // checks fail. The ROUTE reply is empty and ADDRCHK starts with 0.
            Server.Replies(OutpatientDialog.Replace("== BEHORXFN VALSCH\n1\n", "== BEHORXFN VALSCH\n0\n").Replace("== BEHORXFN LIQMETRIC\n1\n", "") +
                           "== BEHORXFN ROUTE\n\n== BEHORXFN ADDRCHK\n0^Patient\n");
            var medication = new MedicationModel
            {
                OrderType = OrderType.Outpatient, OrderableItem = new StringId("AMOXICILLIN SUSP", 36), Dosage = new Dose { Name = "5.0 ML" },
                Route = new MedicationRoute { Name = "SWISH" }, Schedule = Schedule.Get("Q9X"), DaysSupply = 120, Refills = 9,
                PickupRouting = PickupRouting.FromCode("E")
            };
            // Clamps Refills to the allowed maximum: 9 becomes 5.
            MedsOrderValidation.UpdateRefills(medication);

            // All faults are collected into one message joined by '\n', in the order the assertion
            // lists them. Days supply 120 exceeds the MAXDAYS reply of 90.
            MedsOrderValidation.ValidateData(medication, out var errMsg);

            Assert.Equal(new[]
            {
                "A fractional number (5.0) may not have a trailing zero.",
                "Dosage units for Oral Liquids must be standard metric units",
                "Route not found in the Medication Routes file.",
                "Unable to resolve non-standard schedule.",
                "A pharmacy must be selected.",
                "Days Supply may not be greater than 90.",
                "Patient must have a mailing address defined for external pharmacy orders."
            }, errMsg.Split('\n'));
            Assert.Equal(5, medication.Refills); // brought down to the most refills
            // The schedule was sent for checking once, as "Q9X | O".
            Assert.Equal(new[] { "Q9X | O" }, Server.Calls("BEHORXFN VALSCH"));

            // With no schedule the check reports a missing schedule instead of an unresolved one.
            medication.Schedule = null;
            MedsOrderValidation.ValidateData(medication, out errMsg);
            Assert.Contains("Schedule must be entered.", errMsg);
        }
    }
}
