/*
 * Reads the patient's outpatient orders through RpmsMedicationDataProvider, the problem quick-pick
 * lists through PickListRepos and QuickPickManagerViewModel, and records a document's
 * reconciliation with RpmsDataRepository.SaveReconciledData. Each test scripts the replies, runs
 * the code, and checks the parsed fields and the arguments the Server recorded. The last test uses
 * DocumentTests.ListDocuments to get a parsed document and checks the event fired after the save.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using sydeLor.Model;
using sydeLor.Service;
using sydeLor.Service.Medications;
using sydeLor.Service.ProblemSupport;
using sydeLor.ViewModel.Medications;
using sydeLor.ViewModel.PickList;
using NORVOTRO.Model;
using Tests.Support;
using Xunit;

namespace Tests.sydeLor
{
    /// <summary>The patient's own medication orders as the medication section reads them; the problem quick picks and their manager; the reconciliation recorded for a document.</summary>
    public class MedicationAndPickListTests
    {
        [Fact]
        public void ThePatientsMedicationOrdersAreReadWithTheirDetails()
        {
            Server.Context();
            // Each order line begins with '~', and the backslash line continues the order before
            // it. The DETAIL reply fills the sig, schedule, start date, order number and refills
            // of the kept order.
            Server.Replies(
                "== BEHORXFN GETRXS\n~OP^12;O^AMLODIPINE 5MG TAB^^3240110^3^5MG^1^12^ACTIVE^3231210^30^30^1^3231201^RX123^11~PROVIDER,ONE^^^NORTH^Hypertension^0^NW^NDC1^197361^P^\n" +
                "\\continued text\n~OP^13;O^OLD DRUG^^3200110^0^^^13^DISCONTINUED^^^^0^^RX9^^^^^^0^^^^^\n" +
                "== BEHORXCV DETAIL\nAMLODIPINE 5MG TAB\nSig: TAKE ONE TABLET BY MOUTH DAILY\nSchedule: DAILY\nStart Date: 12/10/2023\n" +
                "Route: ORAL\nOrder # 5001\nRefills Remaining: 2\nQuantity: 30\n" +
                "== BEHORXFN OTCSTMT\n1^Recommended by a provider\n");

            IList<RPMSMedViewModel> medications = null;
            var completed = false;
            new RpmsMedicationDataProvider().RetrieveAllAsync(new SynchronizationContext(), m => medications = m, () => completed = true);

            // completed is checked right after the call, with no polling.
            Assert.True(completed);
            var medication = medications.Single(); // the discontinued order is left out
            Assert.Equal(new[] { "AMLODIPINE 5MG TAB", "ACTIVE", "197361" }, new[] { medication.MedicationName, medication.Status, medication.Code });
            var order = medication.Medication;
            // The stop date keeps the raw form from the list line, while the detail's start date
            // is parsed into a DateTime.
            Assert.Equal(new[] { "12", "TAKE ONE TABLET BY MOUTH DAILY", "DAILY", "5001", "3240110", "PROVIDER,ONE" },
                new[] { order.PharmId, order.SIG, order.Schedule.Name, order.OrderId, order.StopDate, order.Provider.Str });
            Assert.Equal(new DateTime(2023, 12, 10), order.StartDate);
            Assert.Equal(2, order.Refills);
            Assert.Equal(OrderType.Outpatient, order.OrderType);
            Assert.Equal(new[] { "42 | 365" }, Server.Calls("BEHORXFN GETRXS"));
            Assert.Equal(new[] { "42 | 12;O" }, Server.Calls("BEHORXCV DETAIL"));
        }

        [Fact]
        public void QuickPickListsAndTheirItemsAreReadAndItemsDeleted()
        {
            Server.Context();
            Server.Replies(
                "== BGOSNOPR GETCATS\nRESPIRATORY^5^CLINIC A^12^STOP^3^DR,ONE^11^USER,DEMO^3^MD^2^SUB\n" +
                "== BGOSNOPR GETITEMS\n31^Wheezing^1234^56018004^E^4^wheeze^1^^Symptoms\n32^Asthma^301485011^195967001^A^^^2^^Diseases\n" +
                "== BGOSNOPR SETITEM\n-1^Item in use\n== BGOSNLK GETSUB\nIHS ASTHMA\nIHS DIABETES\n");

            var list = PickListRepos.LoadPickLists().Single();
            // The GETCATS pieces give the list's name, id, hospital, provider, owner and subfile.
            Assert.Equal(new[] { "RESPIRATORY", "5", "CLINIC A", "12", "DR,ONE", "11", "USER,DEMO", "SUB" },
                new[] { list.PickListName, list.IEN, list.HospitalName, list.HospitalIEN, list.ProviderName, list.ProviderIEN, list.OwnerName, list.SNOMEDSubfile });
            var items = PickListRepos.LoadPickListItems("5");
            // Status E reads as Episodic and A as Chronic, and an empty frequency reads as 0.
            Assert.Equal(new[] { "Wheezing|Episodic|4", "Asthma|Chronic|0" }, items.Select(i => i.DisplayValue + "|" + i.Status + "|" + i.Freq));
            // SETITEM's reply of -1 with a message fails the delete and carries that message.
            var result = PickListRepos.DeleteSelectedPickListItem("5", "32");
            Assert.False(result.StatusOk);
            Assert.Equal("Item in use", result.Message);
            Assert.Equal(new[] { "IHS ASTHMA", "IHS DIABETES" }, PickListRepos.GetSubSets("IHS"));
            Assert.Equal(new[] { "IHS ASTHMA", "IHS DIABETES" }, RpmsDataRepository.GetSubSets("IHS")); // kept, not asked again

            Assert.Equal(new[] { "^^^^" }, Server.Calls("BGOSNOPR GETCATS"));
            Assert.Equal(new[] { "5^^^" }, Server.Calls("BGOSNOPR GETITEMS"));
            Assert.Equal(new[] { "5^^^^^^32^1" }, Server.Calls("BGOSNOPR SETITEM"));
            // One GETSUB call for two lookups shows the second was answered from what the first
            // kept.
            Assert.Equal(new[] { "IHS" }, Server.Calls("BGOSNLK GETSUB"));
        }

        [Fact]
        public void TheQuickPickManagerShowsTheItemsOfTheListChosen()
        {
            Server.Context();
            // Each '??' reply answers the items of one list, picked by the list's id.
            Server.Replies("== BGOSNOPR GETITEMS ?? 5^\n31^Wheezing^1234^56018004^E^4^wheeze^1^^Symptoms\n" +
                           "== BGOSNOPR GETITEMS ?? 6^\n40^Hypertension^63954016^38341003^C^^^1^^Diseases\n");
            var lists = new ObservableCollection<PickListRecord> { new PickListRecord { IEN = "5", PickListName = "RESPIRATORY" }, new PickListRecord { IEN = "6", PickListName = "CARDIAC" } };

            // The manager shows the first list's items on creation and reloads them when
            // SelectedPickList changes.
            var manager = new QuickPickManagerViewModel(lists);
            Assert.Equal(new[] { "Wheezing" }, manager.PickListItems.Select(i => i.DisplayValue));
            manager.SelectedPickList = lists[1];

            Assert.Equal(new[] { "Hypertension" }, manager.PickListItems.Select(i => i.DisplayValue));
        }

        [Fact]
        public void TheReconciliationIsRecordedForTheDocumentAndAnnounced()
        {
            Server.Context();
            Server.Replies("== BEHOCIR SET\n9\n");
            var document = DocumentTests.ListDocuments(("summary.xml", Ccda.Document)).Single();
            // The allergy time 14:30 is sent as 3240107.143, and the midnight problem time as
            // 3240107 with no time part.
            document.AllergyDateTime = new DateTime(2024, 1, 7, 14, 30, 0);
            document.ProblemDateTime = new DateTime(2024, 1, 7);
            // Clearing the session's fired events under their lock leaves only this save's event
            // to find.
            lock (CIA_CSS.CSS_SessionClass.Current.FiredEvents)
                CIA_CSS.CSS_SessionClass.Current.FiredEvents.Clear();

            // The SET reply 9 becomes the document's IEN, and the reconciled items are sent as one
            // bracketed list.
            Assert.True(RpmsDataRepository.SaveReconciledData(document, new[] { "A^31^ADDED", "P^102^ADDED" }));

            Assert.Equal("9", document.IEN);
            Assert.Equal(new[] { "^42^Dr. Paul Smith^1^North Clinic Hospital^3240107.143^3240107^ | [A^31^ADDED ; P^102^ADDED]" }, Server.Calls("BEHOCIR SET"));
            Assert.Contains("CIR.42 <- ", CIA_CSS.CSS_SessionClass.Current.FiredEvents);
        }
    }
}
