/*
 * Drives the medication order actions against scripted replies: discontinuing orders whose
 * reconciliation action is withdrawn, marking redundant document medications, building signature
 * entries, the discontinue dialog, the DEA and electronic prescribing checks, renewal, orderable
 * search paging, pharmacy searches, and the patient's allergies and postings. Each test scripts
 * the replies, calls the processor, RPC helper or view model, then checks the changed fields and
 * the arguments the Server recorded. The single-entry call checks after a later Replies rely on
 * each script starting a fresh call record.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using sydeLor.Model;
using sydeLor.Model.Medications;
using sydeLor.Service.Medications;
using sydeLor.ViewModel;
using sydeLor.ViewModel.Medications;
using NORVOTRO.Model;
using StandIn;
using Tests.Support;
using Xunit;

namespace Tests.sydeLor
{
    /// <summary>
    /// What the medication section's order actions run through below their dialogs: discontinuing, the DEA and site checks of
    /// an order, renewing, the orderable and pharmacy searches and the patient's postings.
    /// </summary>
    public class MedicationActionTests
    {
        [Fact]
        public void AnOrderPlacedInReconciliationIsDiscontinuedAsEnteredInErrorWhenItsActionIsWithdrawn()
        {
            MedicationOrderTests.Context();
            // The DCREASON list gives 'Entered in error' the id 7, which the DCORD call carries.
            // DCORD's reply 2^0 becomes the order's DCType 2.
            Server.Replies("== BEHORXFN DCREASON\n7^Entered in error\n8^Changed^1\n== BEHORXFN DCORD\n2^0\n");
            var order = new MedsOrder { ID = "901;1", ActionOn = "" };
            var row = new ReconciledMedicationsViewModel { Medication = new MedicationModel(), RpmsActionCode = RpmsActions.AddOutpatient, MedsOrder = order };

            // Withdrawing the AddOutpatient action discontinues the order that action placed, then
            // unlocks it with UNLKORD.
            MedsOrderProcessor.CancelReconciledAction(row);

            Assert.Equal(new[] { "901;1 | 3 | 11 | 7 | 0" }, Server.Calls("BEHORXFN DCORD"));
            Assert.Equal(new[] { "0", "901;1" }, new[] { order.ID, order.OriginalID }); // deleted, never signed
            Assert.Equal(2, order.DCType);
            Assert.Equal(new[] { "901;1" }, Server.Calls("BEHORXFN UNLKORD"));

            // an order added from a document medication (its action is the document's) is taken back too
            Server.Replies("== BEHORXFN DCREASON\n7^Entered in error\n== BEHORXFN DCORD\n2^0\n");
            // The document action AddedOutpatientMed also counts as having placed an order, so
            // this row is discontinued the same way.
            MedsOrderProcessor.CancelReconciledAction(new ReconciledMedicationsViewModel
                { Medication = new MedicationModel(), CcdaActionCode = CcdaActions.AddedOutpatientMed, MedsOrder = new MedsOrder { ID = "902;1", ActionOn = "" } });
            Assert.Equal(new[] { "902;1 | 3 | 11 | 7 | 0" }, Server.Calls("BEHORXFN DCORD"));

            // a row with no order action places nothing to take back
            Server.Replies("== BEHORXFN DCREASON\n7^Entered in error\n");
            // A reviewed row carries no MedsOrder, so no DCORD call is made.
            MedsOrderProcessor.CancelReconciledAction(new ReconciledMedicationsViewModel { Medication = new MedicationModel(), RpmsActionCode = RpmsActions.ReviewedNoAction });
            Assert.Empty(Server.Calls("BEHORXFN DCORD"));
        }

        [Fact]
        public void ARedundantDocumentMedicationMarksItsOrderAndAnAddedOrderIsSignedAsAnUpdate()
        {
            MedicationOrderTests.Context();
            Server.Replies("== BEHORXFN OTCSTMT\n");
            var amlodipine = new ReconciledMedicationsViewModel { Medication = new MedicationModel { Name = "AMLODIPINE 5MG TAB", Ien = "12" } };
            var reconciled = new List<ReconciledMedicationsViewModel> { amlodipine };
            var sources = new List<SourceMedicationViewModel> { new SourceMedicationViewModel { Medication = "amlodipine 5mg tab", IsSelected = true } };

            // The selected document medication matches the reconciled row's name without regard to
            // case. The source is marked Redundant, and the existing row records that action
            // instead of a new row being added.
            MedsOrderProcessor.DontAddRedundantSelectedMeds(sources, reconciled);

            Assert.Equal(CcdaActions.Redundant.ToString(), sources[0].CcdaAction.ToString());
            Assert.Equal("CCDA: Do Not Add, Redundant", reconciled.Single().Actions); // the patient's own order, no new row

            var added = new MedicationModel { Name = "ASPIRIN 81MG TAB", RxNorm = "243670" }.ToReconciledMedicationsViewModel();
            added.RpmsActionCode = RpmsActions.AddOutpatient; // as MedsOrderProcessor.AddMed records an outpatient order
            added.MedsOrder = new MedsOrder { ID = "903;1" };
            // For a signed added order, the entry joins the ID, MEDICATION, UPDATED, the visit
            // string, 3, the name and the RxNorm code with '^'. A row with no action is signed as
            // REVIEWED instead.
            var signature = new ESigInfo("903;1", added, BEHESigService.TxSignState.Complete);
            Assert.Equal("903;1^MEDICATION^UPDATED^" + HostContext.Encounter.VisitStr + "^3^ASPIRIN 81MG TAB^243670", signature.ID_String);
            Assert.Equal("RPMS: Add Outpatient: ASPIRIN 81MG TAB", signature.ItemText);
            Assert.Contains("^MEDICATION^REVIEWED^", new ESigInfo("M1", amlodipine, BEHESigService.TxSignState.Complete).ID_String);
        }

        [Fact]
        public void TheDiscontinueDialogOffersTheReasonsWithTheDefaultChosen()
        {
            // The third piece '1' on 'Changed' marks the default reason, which ListDCReasons hands
            // back through its ref argument.
            Server.Replies("== BEHORXFN DCREASON\n7^Entered in error\n8^Changed^1\n");
            StringId selected = null;
            var vm = new DiscontinueViewModel(new MedicationModel { Name = "AMLODIPINE 5MG TAB" }) { Reasons = MedsRpcCalls.ListDCReasons(ref selected) };
            // Save stays disabled until a reason is chosen.
            Assert.False(vm.SaveCommand.CanExecute(null));
            vm.Reason = selected;

            Assert.Equal("Changed", vm.Reason.Str);
            Assert.True(vm.SaveCommand.CanExecute(null));
            bool? saved = null;
            vm.CloseCallback = save => saved = save;
            // Saving closes the dialog through CloseCallback with true.
            vm.SaveCommand.Execute(null);
            Assert.True(saved);
            // The lookup by reason text ignores case and returns that reason's id from the list.
            Assert.Equal("7", MedsRpcCalls.GetDCReasonIEN("entered in error"));
        }

        [Fact]
        public void AControlledSubstanceNeedsAddressesAndWarnsWhenElectronicPrescribingIsOff()
        {
            MedicationOrderTests.Context();
            // ISDEA 1 marks the item as controlled. ADDRCHK's 0 with 'Provider' yields an error
            // whose message begins with the party lacking a mailing address.
            Server.Replies("== BEHORXFN ISDEA\n1\n== BEHORXFN ADDRCHK\n0^Provider\n");
            var result = MedsOrderValidation.CanOrderDEA(35, 3, false);
            Assert.Equal(ResultType.Error, result.Result);
            Assert.Equal("Provider must have a mailing address defined to order this medication", result.Message);
            Assert.Equal(new[] { "42 | 3 | 3" }, Server.Calls("BEHORXFN ADDRCHK"));

            // The address is found and the site is enabled but the user is not, so the DEA result
            // is a warning titled 'EPCS Not Enabled'. ORDINFO's first piece gives the package, and
            // CIIOK 0 turns CII ordering off.
            Server.Replies("== BEHORXFN ISDEA\n1\n== BEHORXFN ADDRCHK\n1\n== BEHORXFN EPCSSITE\n1\n== BEHORXFN EPCSUSER\n0\n" +
                           "== BEHORXFN ORDINFO\nPSO^35\n== BEHORXFN CIIOK\n0\n");
            var order = new MedsOrder { ID = "800;1" };
            MedsRpcCalls.GetMedsOrderExtendedInfo(order, 3, false);
            Assert.Equal("PSO", order.Package);
            Assert.False(order.CIIOrdering);
            Assert.Equal(ResultType.Warning, order.ValidationResultDEA.Result);
            Assert.Equal("EPCS Not Enabled", order.ValidationResultDEA.MessageTitle);
            // The DEACHK arguments end with the 3 and the false passed in, with false sent as 0.
            Assert.Equal(new[] { "35 | 3 | 0" }, Server.Calls("BEHORXFN DEACHK"));
        }

        [Fact]
        public void ARenewalSendsTheOrdersRenewalFieldsAsTheRenewDialogLeftThemAndTakesTheNewOrder()
        {
            MedicationOrderTests.Context();
            // The reply's first line, after '~', starts with the new order id 902;1, which
            // replaces the order's ID.
            Server.Replies("== BEHORXFN RENEW\n~902;1^2^3240107.1^3240107^3240707^5\ntAMLODIPINE 5MG TAB\n");
            var medication = new MedicationModel { Name = "AMLODIPINE 5MG TAB", Refills = 1, PickupRouting = PickupRouting.FromCode("E"), NotesToPharmacist = "renewed\nby phone",
                                                   Pharmacy = new PharmacyViewModel("15", "MAIN STREET") };
            // The fields set refills 3 and pickup W, yet the call sends the medication's refills
            // 1, pickup E and pharmacy as '15;MAIN STREET'. The notes are split at the line break
            // into '[renewed ; by phone]', and the order checks go as their own bracketed list.
            var fields = new MedsOrderRenewalFields { Order = new MedsOrder(medication) { ID = "800;1" }, BaseType = 2, StartTime = "T", StopTime = "T+90", Refills = 3,
                                                      Pickup = "W", CMF = true };
            fields.OrderChecks.Add("35^PSO^2^Duplicate therapy");

            MedsRpcCalls.RenewOrder(fields, 0, 0);

            Assert.Equal(new[] { "800;1 | 3 | 11 | 2^T^T+90^1^E^15;MAIN STREET^1 | [renewed ; by phone] | [35^PSO^2^Duplicate therapy] | 0 | 0" }, Server.Calls("BEHORXFN RENEW"));
            Assert.Equal("902;1", fields.Order.ID);
            // The renewed order keeps the same MedicationModel instance.
            Assert.Same(medication, fields.Order.Medication);
        }

        [Fact]
        public void TheOrderableSearchShowsTheThirtyItemsFromWhereTheTextFalls()
        {
            // OILIST answers with list 12 of 500 items, and OIINDEX places 'AMLO' at 480. A page
            // of 30 from 480 would end at 510, so the subset is asked for 480 to 500.
            Server.Replies("== BEHORXFN OILIST\n12^500\n== BEHORXFN OIINDEX\n480\n== BEHORXFN OISUBSET\n35^AMLODIPINE 5MG TAB\n36^AMLODIPINE 10MG TAB\n");
            // The constructor runs the first search at once, and the first item found becomes the
            // selection.
            var vm = new MedSearchViewModel("AMLO", false);
            Assert.Equal(new[] { "AMLODIPINE 5MG TAB", "AMLODIPINE 10MG TAB" }, vm.OrderableItems.Select(o => o.Str));
            Assert.Equal(35, vm.SelectedOrderableItem.IEN);
            Assert.Equal(new[] { "O" }, Server.Calls("BEHORXFN OILIST"));
            Assert.Equal(new[] { "12 | AMLO" }, Server.Calls("BEHORXFN OIINDEX"));
            Assert.Equal(new[] { "12 | 480 | 500" }, Server.Calls("BEHORXFN OISUBSET")); // the list ends before 30 more
        }

        [Fact]
        public void ASecondSearchShowsOnlyItsOwnItems()
        {
            // The '??' replies give index 480 and AMLODIPINE only to the 'AMLO' search; the 'ASP'
            // search gets index 20 and ASPIRIN.
            Server.Replies("== BEHORXFN OILIST\n12^500\n== BEHORXFN OIINDEX ?? 12 | AMLO\n480\n== BEHORXFN OIINDEX\n20\n" +
                           "== BEHORXFN OISUBSET ?? 12 | 480 | 500\n35^AMLODIPINE 5MG TAB\n== BEHORXFN OISUBSET\n40^ASPIRIN 81MG TAB\n");
            var vm = new MedSearchViewModel("AMLO", false);

            // "ASP" typed, and searched as the delay's timer would (Mono's dispatcher cannot observe it)
            typeof(MedSearchViewModel).GetField("_searchText", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(vm, "ASP");
            // DoSearch runs with the private text set by reflection and replaces the shown items
            // rather than adding to them.
            typeof(MedSearchViewModel).GetMethod("DoSearch", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(vm, null);

            Assert.Equal(new[] { "ASPIRIN 81MG TAB" }, vm.OrderableItems.Select(o => o.Str));
        }

        [Fact]
        public void PharmaciesAreFoundByZipCodeAndRadiusOrByNameCityStateAndType()
        {
            Server.Replies("== BEHORXFN PHARMS ?? Z | 62701\n15^MAIN STREET PHARMACY^1 MAIN ST^SPRINGFIELD^IL^62701^2175550100^^1.2^R^3^v10_6\n" +
                           "== BEHORXFN PHARMS\n16^MAIL RX^PO BOX 9^CHICAGO^IL^60601^^^^M^16\n");
            var pharmacies = new List<PharmacyViewModel> { new PharmacyViewModel("9", "OLD") };

            // The ZIP search clears the list first, so 'OLD' is gone. The address is built as
            // street, city, state and ZIP.
            MedsRpcCalls.LoadPharmacies(pharmacies, "62701", 5, false);
            var found = pharmacies.Single();
            Assert.Equal(new[] { "15", "MAIN STREET PHARMACY", "1 MAIN ST, SPRINGFIELD, IL 62701", "Refill, New Rx" },
                new[] { found.IEN, found.StoreName, found.FullAddress, found.ServiceLevels });

            // This name search keeps the pharmacy already found and adds its own result after it.
            MedsRpcCalls.LoadPharmacies(pharmacies, "NCT", "", 0, "MAIL", "1", "CHICAGO", "IL", "M:S", true, true);
            Assert.Equal(new[] { "MAIN STREET PHARMACY", "MAIL RX" }, pharmacies.Select(p => p.StoreName));
            // Criteria a search does not use are sent as empty arguments, and the last argument is
            // 0 in both calls.
            Assert.Equal(new[] { "Z | 62701 | 5 |  |  |  |  |  | 0", "NCT |  | 0 | MAIL | 1 | CHICAGO | IL | M:S | 0" }, Server.Calls("BEHORXFN PHARMS"));
        }

        [Fact]
        public void ThePatientsAllergiesAndPostingsAreReadForTheOrderDialog()
        {
            Server.Context();
            // The second posting has only a date after its acronym, so its category and modifier
            // come out empty.
            Server.Replies("== BEHORXFN PTALLRG\n5^PENICILLIN^SEVERE^HIVES\n== BEHORXFN POSTINGS\n1^CWAD^WARNING^FALL RISK^3240105\n2^AD^3231201\n");
            var allergy = MedsRpcCalls.LoadPatientAllergies(42).Single();
            Assert.Equal(new[] { "PENICILLIN", "SEVERE", "HIVES" }, new[] { allergy.CausativeAgent, allergy.Severity, allergy.Symptoms });
            var postings = MedsRpcCalls.LoadPatientPostings(42);
            // Dates such as 3240105 are shown as 'Jan 05,24'.
            Assert.Equal(new[] { "CWAD|WARNING|FALL RISK|Jan 05,24", "AD|||Dec 01,23" }, postings.Select(p => p.Acronym + "|" + p.Category + "|" + p.Modifier + "|" + p.EntryDate));
        }
    }
}
