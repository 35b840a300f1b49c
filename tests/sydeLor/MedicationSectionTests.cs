/*
 * Exercises MedicationReconciliationViewModel over RpmsMedicationDataProvider with queued replies.
 * One test loads the patient's orders as review rows, applies a source-document command and then
 * cancels, checking that orders placed are withdrawn and rows reset. The other builds rows
 * directly with Row and accepts them, checking what is queued for electronic signature, what is
 * deleted and what is recorded. Context from MedicationOrderTests supplies the provider and
 * location seen in the recorded calls.
 */
using System.Linq;
using BEHESigService;
using sydeLor.Model;
using sydeLor.Model.Medications;
using sydeLor.Service;
using sydeLor.Service.Medications;
using sydeLor.ViewModel.Medications;
using NORVOTRO.Model;
using StandIn;
using Tests.Support;
using Xunit;

namespace Tests.sydeLor
{
    /// <summary>The reconciliation window's medication section: the patient's orders and the document's medications reconciled, accepted and signed.</summary>
    public class MedicationSectionTests
    {
        /// <summary>
        /// Two GETRXS rows, one per "~" line, listed with LISINOPRIL first.
        /// </summary>
        private const string PatientOrders =
            "== BEHORXFN GETRXS\n~OP^12;O^LISINOPRIL 10MG TAB^^3240110^3^10MG^1^12^ACTIVE^3231210^30^30^1^3231201^RX123^11~PROVIDER,ONE^^^NORTH^Hypertension^0^NW^NDC1^314076^P^\n" +
            "~OP^13;O^AMLODIPINE 5MG TAB^^3240110^3^5MG^1^13^ACTIVE^3231210^30^30^1^3231201^RX124^11~PROVIDER,ONE^^^NORTH^Hypertension^0^NW^NDC2^197361^P^\n" +
            "== BEHORXCV DETAIL\nAMLODIPINE 5MG TAB\nSig: TAKE ONE TABLET BY MOUTH DAILY\nOrder # 5001\n== BEHORXFN OTCSTMT\n";

        /// <summary>
        /// Builds a reconciled row without loading any orders. The name fills both the medication
        /// and its orderable, and the orderable is 35 unless given.
        /// </summary>
        private static ReconciledMedicationsViewModel Row(string name, RpmsActions action, MedsOrder order, long orderable = 35)
        {
            return new ReconciledMedicationsViewModel
            {
                Medication = new MedicationModel { Name = name, OrderableItem = new StringId(name, orderable) }, RpmsActionCode = action, MedsOrder = order
            };
        }

        [Fact]
        public void ThePatientsOrdersAreReviewedRowsAndCancelTakesBackTheActionsNotSigned()
        {
            MedicationOrderTests.Context();
            Server.Replies(PatientOrders + "== BEHORXFN DCREASON\n7^Entered in error\n== BEHORXFN DCORD\n2^0\n");
            var section = new MedicationReconciliationViewModel(new RpmsMedicationDataProvider());
            section.ReloadRpmsData(false);

            Assert.True(section.RpmsItemsFullyLoaded);
            // The items come back with AMLODIPINE first, though the reply lists LISINOPRIL first.
            Assert.Equal(new[] { "AMLODIPINE 5MG TAB", "LISINOPRIL 10MG TAB" }, section.RpmsItems.Select(m => m.MedicationName));
            // Each loaded order gets a reconciled row marked reviewed with no action, linked back
            // to its loaded item.
            Assert.Equal(new[] { "RPMS: Reviewed, No Action", "RPMS: Reviewed, No Action" }, section.ReconciledItems.Select(r => r.Actions));
            Assert.Same(section.RpmsItems[0], section.ReconciledItems[0].RPMSRecord);
            var details = (MedDetailsViewModel)section.GetDetailsVm(); // the details dialog hands on the section's own commands
            Assert.Same(section.MedsDiscontinueCommand, details.MedsDiscontinueCommand);
            Assert.Same(section.SourceDoNotAddDiscontinueCommand, details.MedsDontAddDiscontinueCommand);

            var fromDocument = new SourceMedicationViewModel { Medication = "METFORMIN 500MG TAB", IsActive = true, IsSelected = true };
            section.SourceItems.Add(fromDocument);
            // Acts on the selected, active source item and adds a row with the CCDA action.
            section.SourceDoNotAddDiscontinueCommand.Execute(null);
            Assert.Equal("CCDA: Do Not Add, Discontinued", section.ReconciledItems.Last().Actions);
            // A row for an order already placed, 903;1, with an empty ActionOn.
            section.ReconciledItems.Add(Row("ASPIRIN 81MG TAB", RpmsActions.AddOutpatient, new MedsOrder { ID = "903;1", ActionOn = "" }));

            section.CancelReconciliation();

            // The pieces are the order, provider 3, location 11, reason 7 (from the DCREASON
            // reply's first piece) and 0.
            Assert.Equal(new[] { "903;1 | 3 | 11 | 7 | 0" }, Server.Calls("BEHORXFN DCORD")); // the order placed is withdrawn
            // Only the two loaded rows remain: both added rows are gone.
            Assert.Equal(new[] { "AMLODIPINE 5MG TAB", "LISINOPRIL 10MG TAB" }, section.ReconciledItems.Select(r => r.MedicationName));
            Assert.Equal(CcdaActions.Blank, fromDocument.CcdaAction);
            Assert.False(fromDocument.Reviewed);
        }

        [Fact]
        public void AcceptingQueuesEachOrderActionsOrderForTheProvidersSignatureAndRecordsEveryRow()
        {
            MedicationOrderTests.Context();
            // Lets the user sign orders; it is removed again in the finally block.
            HostContext.Settings["user.cansignorders"] = "true";
            // The "?? 902;1" reply appears to answer SIGREQ only for that order, so 902;1 gets 0
            // and the others get 1. ISDEA answers 1 for orderable 50.
            Server.Replies("== BEHORXFN SIGREQ ?? 902;1\n0\n== BEHORXFN SIGREQ\n1\n== BEHORXFN ISDEA ?? 50\n1\n== BEHORXFN OTCSTMT\n");
            // Clears signature items left by other tests so the queued list holds only this
            // test's.
            ESig.Clear();
            var section = new MedicationReconciliationViewModel(new RpmsMedicationDataProvider());
            section.ReconciledItems.Add(Row("AMLODIPINE 5MG TAB", RpmsActions.Changed, new MedsOrder { ID = "902;1" }));
            section.ReconciledItems.Add(Row("OXYCODONE 5MG TAB", RpmsActions.AddOutpatient, new MedsOrder { ID = "904;1" }, 50));
            section.ReconciledItems.Add(Row("LISINOPRIL 10MG TAB", RpmsActions.Discontinued, new MedsOrder { ID = "905;1", OriginalID = "801;1", DCType = 1, Text = "Discontinue LISINOPRIL" }));
            var deleted = new MedsOrder { ID = "0", OriginalID = "806;1", DCType = 2 };
            // ID "0" stands for an order that is gone; its original, 806;1, is what gets deleted
            // and unlocked.
            section.ReconciledItems.Add(Row("METFORMIN 500MG TAB", RpmsActions.Discontinued, deleted));
            section.ReconciledItems.Add(Row("ATENOLOL 25MG TAB", RpmsActions.ReviewedNoAction, null));
            var accepted = false;
            section.ReconciliationAccepted += (o, e) => accepted = true;

            section.AcceptReconciliation(true);

            // The finally block restores the setting and signature state even when an assertion
            // fails, so later tests start clean.
            try
            {
                var queued = ((ESigService)CIA_CSS.CSS_SessionClass.Current.FindServiceByProgID("BEHESigService.ESigService")).Items;
                // Three orders are queued. 902;1 is "Clerked" after its SIGREQ of 0, the
                // orderable-50 order is "DEASchedule", and the discontinue is "Complete". The
                // deleted order and the row with no order are not queued.
                Assert.Equal(new[] { "992 902;1 Clerked", "992 904;1 DEASchedule", "992 905;1 Complete" }, queued.Select(i => i.Type + " " + i.ID + " " + i.State));
                // The queued text ends with the row's action label.
                Assert.Equal(": RPMS: Changed", queued[0].Text.Substring(queued[0].Text.Length - ": RPMS: Changed".Length));
                // A discontinue is queued under the order's own text.
                Assert.Equal("Discontinue LISINOPRIL", queued[2].Text);
                Assert.Equal("806;1=DL", deleted.ActionOn); // the unsigned order was deleted
                Assert.Equal(new[] { "806;1" }, Server.Calls("BEHORXFN UNLKORD"));
                // All five rows are recorded, including the deleted one and the one with no order.
                Assert.Equal(5, ESig.SigningTracker.Get().ForType(ESigType.Medication).Count);
                Assert.True(accepted);
            }
            finally
            {
                HostContext.Settings.Remove("user.cansignorders");
                ESig.Clear();
                ESig.SigningTracker.Get().Reset();
            }
        }
    }
}
