/*
 * Exercises the status-button control and the reconciliation window's view model against scripted
 * server replies. Shared helpers poll until asynchronous loads finish and open a window whose
 * document folder is new and empty, so only the patient's own items load; SectionCommandTests
 * imports both helpers. The tests cover the button's count and colour, loading each section and
 * passing on the inactive-items setting, and the accept, sign and save path that records the
 * reconciliation.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using CSS_Encounter;
using sydeLor;
using sydeLor.Model;
using sydeLor.Service;
using sydeLor.ViewModel;
using Tests.Support;
using Xunit;

namespace Tests.sydeLor
{
    /// <summary>The part's control (the status button) and its window's view model, as the host and CIRCtrl start them.</summary>
    public class ReconciliationWindowTests
    {
        /// <summary>
        /// Replies for one allergy and one problem of patient 42; callers prepend their own
        /// definition replies.
        /// </summary>
        internal const string PatientItems =
            "== BEHOARCV LIST\n5^PENICILLIN^^HIVES;^^^\n== BEHOARCV DETAIL\nCausative agent: PENICILLIN\n" +
            "== BGOPROB1 EDPROB\n101^|Mild intermittent|^195967001^J45.909\n" +
            "== BGOPROB1 GETONE\nP^101^195967001^301485011^42-101^CHRONIC^3190415^Asthma|Mild intermittent^J45.909^2^^^^0^^0^0^0^0^^^\n";

        /// <summary>
        /// Polls every 20 ms for at most 500 rounds, then asserts the condition once more. A load
        /// that never finishes fails the test after about ten seconds instead of hanging it.
        /// </summary>
        internal static void Until(Func<bool> done)
        {
            for (var i = 0; i < 500 && !done(); i++)
                Thread.Sleep(20);
            Assert.True(done());
        }

        /// <summary>The window's view model with the patient's items loaded and no incoming documents.</summary>
        internal static CIRPaneViewModel OpenWindow()
        {
            // A uniquely named folder with an empty subfolder for patient 42 becomes
            // HOST_DOCUMENTS, so the window finds no incoming documents.
            var noDocuments = Path.Combine(Path.GetTempPath(), "documents-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(noDocuments, "42"));
            Environment.SetEnvironmentVariable("HOST_DOCUMENTS", noDocuments);
            // A plain SynchronizationContext is installed on the test thread before the view model
            // is built, so its asynchronous loads have a context to post to.
            SynchronizationContext.SetSynchronizationContext(new SynchronizationContext());
            var window = new CIRPaneViewModel();
            // Waits until every section's patient items are loaded, every problem stub is filled,
            // and the allergy lookups are initialised.
            Until(() => window.Sections.All(s => s.RpmsItemsFullyLoaded) && window.ProblemReconciliation.RpmsItems.All(p => !p.IsRecordStub) && AllergyRpcCalls.IsInitialized);
            return window;
        }

        [Fact]
        public void TheButtonCountsTheUnreconciledItemsInRedOrAllInGreenAndFollowsThePatientsEvent()
        {
            Server.Context();
            // With the reply 3^1, Committed shows 2 (three items less one reconciled) on an image
            // whose corner pixel is red.
            Server.Replies("== BEHOCIR GETNUM\n3^1\n");
            var control = new CIRCtrl();
            ((ICSS_EncounterEvents)control).Committed();
            Assert.Equal("2", control.btnCIR.Text);
            Assert.Equal(Color.FromArgb(208, 0, 0), ((Bitmap)control.btnCIR.Image).GetPixel(0, 0));

            Server.Replies("== BEHOCIR GETNUM\n3^3\n");
            // An event for patient 99 triggers no count call; only the current patient's CIR event
            // does.
            global::CDACommon.VueCentric.Context.Session.EventFireLocal("CIR.99", ""); // another patient's
            Assert.Empty(Server.Calls("BEHOCIR GETNUM"));
            global::CDACommon.VueCentric.Context.Session.EventFireLocal("CIR.42", "");
            Assert.Equal(new[] { "42" }, Server.Calls("BEHOCIR GETNUM"));
            Assert.Equal("3", control.btnCIR.Text);
            // With 3^3 every item is reconciled, so the button shows the total, 3, on green.
            Assert.Equal(Color.FromArgb(0, 160, 0), ((Bitmap)control.btnCIR.Image).GetPixel(0, 0));

            ((ICSS_EncounterEvents)control).Canceled();
            // Canceled resets the text to CIR and stops the refresh, so the next CIR.42 event adds
            // no call to the one already made.
            Assert.Equal("CIR", control.btnCIR.Text);
            global::CDACommon.VueCentric.Context.Session.EventFireLocal("CIR.42", "");
            Assert.Single(Server.Calls("BEHOCIR GETNUM"));
        }

        [Fact]
        public void TheWindowLoadsEachSectionsItemsAndHandsOnTheInactiveItemsSetting()
        {
            Server.Context();
            Server.Replies(AllergyTests.Definitions + PatientItems);

            var window = OpenWindow();

            Assert.Equal("PENICILLIN", window.AllergyReconciliation.RpmsItems.Single().CausativeAgent);
            // The patient's one allergy gets a reconciled row that starts as ReviewedNoAction.
            Assert.Equal(RpmsActions.ReviewedNoAction, window.AllergyReconciliation.ReconciledItems.Single().RpmsActionCode);
            Assert.Equal("101", window.ProblemReconciliation.ReconciledItems.Single().Problem.IEN);
            Assert.Equal(new[] { "*Adverse Reactions", "*Medications", "*Problems" }, window.Sections.Select(s => s.SectionDisplayTitle));
            // Loading the window asks once for patient 42's documents.
            Assert.Equal(new[] { "42" }, Server.Calls("BEHOCIR1 PTCCD"));

            window.ShowInactiveRecords = true;
            // Setting the window's flag is expected to reach the source-item setting of all three
            // sections.
            Assert.True(window.AllergyReconciliation.ShowInactiveSourceItems && window.MedicationReconciliation.ShowInactiveSourceItems && window.ProblemReconciliation.ShowInactiveSourceItems);
        }

        [Fact]
        public void AcceptedRowsAreSignedThroughTheHostThenSavedAndTheReconciliationRecorded()
        {
            Server.Context();
            Server.Replies(AllergyTests.Definitions + PatientItems + "== BEHOCIR SET\n15\n" +
                           "== BEHORXFN GETRXS\n~OP^12;O^LISINOPRIL 10MG TAB^^3240110^3^10MG^1^12^ACTIVE^3231210^30^30^1^3231201^RX123^11~PROVIDER,ONE^^^NORTH^^0^NW^^314076^P^\n" +
                           "== BEHORXCV DETAIL\nLISINOPRIL 10MG TAB\nOrder # 5001\n");
            var window = OpenWindow();
            var document = DocumentTests.ListDocuments(("summary.xml", Ccda.Document)).Single();
            // The signing tracker is cleared and the number of events already fired is read under
            // the list's lock. Later only the events raised by this test are compared.
            ESig.SigningTracker.Get().Reset();
            var fired = 0;
            lock (CIA_CSS.CSS_SessionClass.Current.FiredEvents)
                fired = CIA_CSS.CSS_SessionClass.Current.FiredEvents.Count;

            // Each section's Accept, as its button runs it; the problems accepted first stay queued for the one Sign.
            window.ProblemReconciliation.ReconciledAcceptCommand.Execute(null);
            window.MedicationReconciliation.ReconciledAcceptCommand.Execute(null);
            var problem = window.ProblemReconciliation.ReconciledItems.Single();
            Assert.False(problem.IsSigned);
            // Review signs what both accepts queued in one pass, and the problem row reports
            // IsSigned only after it returns.
            Assert.True(ESig.Review(false));
            Assert.True(problem.IsSigned);

            // Saving against the document sends BEHOCIR SET, and its reply 15 becomes the
            // document's IEN.
            window.ProcessSignedItems(document);

            var record = Server.Calls("BEHOCIR SET").Single();
            Assert.Matches(@"^\^42\^Dr\. Paul Smith\^1\^North Clinic Hospital\^\^\d{7}(\.\d+)?\^\d{7}(\.\d+)? \| \[M\^12 ; P\^101\]$", record); // the problem and medication sections' dates, their signed items
            Assert.Equal("15", document.IEN);
            // Only the problem section's date is set, since no allergy row was accepted.
            Assert.NotNull(document.ProblemDateTime);
            Assert.Null(document.AllergyDateTime);
            // Each event is compared by its name up to the first space: two SIGN events, then the
            // patient's CIR event, which the status button refreshes on.
            lock (CIA_CSS.CSS_SessionClass.Current.FiredEvents)
                Assert.Equal(new[] { "SIGN.991", "SIGN.992", "CIR.42" }, CIA_CSS.CSS_SessionClass.Current.FiredEvents.Skip(fired).Select(e => e.Substring(0, e.IndexOf(' '))));
            // After the save, no problem item is left pending in the tracker.
            Assert.False(ESig.SigningTracker.Get().AnyPending(ESigType.Problem));
        }
    }
}
