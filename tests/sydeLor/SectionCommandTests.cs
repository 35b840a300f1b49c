/*
 * Tests the allergy and problem sections' commands on rows loaded from scripted replies and on
 * rows built from a sample document. Helpers open an unlocked visit, build a section on a fresh
 * synchronization context, and wait with the imported Until until its patient items have loaded.
 * The tests check how commands set action codes on reconciled rows and when they may run. They
 * also cover how the add dialog fills itself from an agent search and saves, and how symptom dates
 * are clamped. Finally they check how accepting queues problems for signing, and how the document
 * renders whole or by section.
 */
using System.Linq;
using System.Threading;
using CDACommon.Render;
using sydeLor.Model;
using sydeLor.Service;
using sydeLor.Service.Allergies;
using sydeLor.Service.ProblemSupport;
using sydeLor.ViewModel.Allergies;
using sydeLor.ViewModel.Problems;
using StandIn;
using Tests.Support;
using Xunit;
using static Tests.sydeLor.ReconciliationWindowTests;

namespace Tests.sydeLor
{
    /// <summary>The commands of the window's allergy and problem sections, on the patient's rows and the document's.</summary>
    public class SectionCommandTests
    {
        /// <summary>
        /// The duplicate check answers 0, and the allergy match returns one VA Allergies File
        /// entry, which the dialog is expected to turn into the agent PENICILLIN G.
        /// </summary>
        private const string AgentSearch = "== BEHOART DUPCHK\n0\n== ORWDAL32 ALLERGY MATCH\n1^VA Allergies File^^^TOP\n\"7^PENICILLIN G^GMRD(120.82,\"B\")^D^1\"\n";

        /// <summary>
        /// The default visit ID gives the encounter a visit and clears Locked. An empty ID leaves
        /// it without a visit, which the test on unlocked visits uses to disable commands.
        /// </summary>
        private static void OpenVisit(string visit = "7;3240105.1015;A")
        {
            Server.Context();
            HostContext.Encounter.VisitID = visit;
            HostContext.Encounter.Locked = false;
        }

        private static AllergyReconciliationViewModel AllergySection()
        {
            SynchronizationContext.SetSynchronizationContext(new SynchronizationContext());
            // Init is started before the section loads, and the wait below covers both the
            // patient's items and this initialisation.
            AllergyRpcCalls.Init();
            var section = new AllergyReconciliationViewModel(new RpmsAllergyDataProvider());
            section.ReloadRpmsData(false);
            Until(() => section.RpmsItemsFullyLoaded && AllergyRpcCalls.IsInitialized);
            return section;
        }

        private static ProblemReconciliationViewModel ProblemSection()
        {
            SynchronizationContext.SetSynchronizationContext(new SynchronizationContext());
            // Uses the monolithic provider, for which the tests here script only BGOPROB GET.
            var section = new ProblemReconciliationViewModel(DataProviderFactory.ForProblems(DataSegmentationMode.Monolithic));
            section.ReloadRpmsData(false);
            Until(() => section.RpmsItemsFullyLoaded);
            return section;
        }

        [Fact]
        public void AllergyCommandsMarkTheReconciledRowsAndCancelPutsThemBack()
        {
            OpenVisit();
            Server.Replies(AllergyTests.Definitions + PatientItems);
            var section = AllergySection();
            var patients = section.RpmsItems.Single();
            var reconciled = section.ReconciledItems.Single();
            var document = DocumentTests.ListDocuments(("summary.xml", Ccda.Document)).Single();
            var incoming = CdaAllergyFactory.BuildAll(document).Single();
            section.SourceItems.Add(incoming);

            Assert.False(section.RpmsInactivateNoLongerAllergicCommand.CanExecute(null)); // nothing chosen
            patients.IsSelected = true;
            // The row is both flagged and set as the selected item before the patient-row commands
            // run on it.
            section.SelectedRpmsItem = patients;
            // Each of these commands overwrites the action code on the same reconciled row, so the
            // last one decides it; none of them adds a row.
            section.RpmsInactivateNoLongerAllergicCommand.Execute(null);
            Assert.Equal(RpmsActions.InactiveNoLongerAllergic, reconciled.RpmsActionCode);
            section.RpmsReactivateCommand.Execute(null);
            Assert.Equal(RpmsActions.Reactivate, reconciled.RpmsActionCode);
            section.RpmsInactivateTolerableCommand.Execute(null);
            Assert.Equal(RpmsActions.InactiveTolerableReaction, reconciled.RpmsActionCode);
            section.RpmsReviewedNoActionCommand.Execute(null);
            Assert.Equal(RpmsActions.ReviewedNoAction, reconciled.RpmsActionCode);

            Assert.True(section.ShowSetAllReviewedButton);
            // Set All Reviewed marks every source item reviewed, and the button is hidden once all
            // of them are.
            section.SetAllReviewedCommand.Execute(null);
            Assert.True(incoming.Reviewed && section.AllSourceItemsReviewed);
            Assert.False(section.ShowSetAllReviewedButton);

            // The document's penicillin is not the patient's: not adding it gives it a row of its own.
            incoming.IsSelected = true;
            section.SourceDoNotAddRedundantCommand.Execute(null);
            Assert.Equal(CcdaActions.Redundant, incoming.CcdaAction);
            // The new row takes the document's agent and symptom, as Penicillin G and Hives, and
            // carries the same Redundant code as the source item.
            var notAdded = section.ReconciledItems.Single(r => r != reconciled);
            Assert.Equal(new[] { "Penicillin G", "Hives" }, new[] { notAdded.CausativeAgent, notAdded.SignsSymptoms });
            Assert.Equal(CcdaActions.Redundant, notAdded.CcdaActionCode);

            // The details dialog hands on the section's own commands.
            var details = (ReactionDetailsViewModel)section.GetDetailsVm();
            // The same command instance, so the dialog's button acts on the section itself.
            Assert.Same(section.RpmsReactivateCommand, details.RpmsArReactivateCommand);
            Assert.Same(patients, details.RpmsObjects.Single());

            // Cancel reloads the patient's items, hence the new wait. Afterwards the row is back
            // at ReviewedNoAction, and the document's item is Blank and unreviewed.
            section.ReconciledCancelCommand.Execute(null);
            Until(() => section.RpmsItemsFullyLoaded);
            Assert.Equal(RpmsActions.ReviewedNoAction, section.ReconciledItems.Single().RpmsActionCode);
            Assert.Equal(CcdaActions.Blank, incoming.CcdaAction);
            Assert.False(incoming.Reviewed);
        }

        [Fact]
        public void AddingTheDocumentsAllergyFillsTheDialogFromTheAgentSearchAndSavingAddsItsRow()
        {
            OpenVisit();
            Server.Replies(AllergyTests.Definitions + AgentSearch);
            var section = AllergySection();
            var incoming = CdaAllergyFactory.BuildAll(DocumentTests.ListDocuments(("summary.xml", Ccda.Document)).Single()).Single();

            // Building the dialog with the document's item runs the agent search right away,
            // before any user input.
            var dialog = new AdverseReactionEditViewModel(section.ReconciledItems, null, incoming, null) { CcdaActionCode = CcdaActions.Added };

            Assert.Equal(new[] { "Penicillin G" }, Server.Calls("ORWDAL32 ALLERGY MATCH"));
            // The match result sets the agent text, the Drug reaction type and the document's
            // HIVES symptom.
            Assert.Equal(new[] { "PENICILLIN G", "Drug", "HIVES" }, new[] { dialog.CausativeAgent.Text, dialog.SelectedReaction.Name, dialog.SignsSymptoms.Single().Symptom });
            Assert.True(dialog.SaveCommand.CanExecute(null));
            dialog.EventType = dialog.EventCodes.Single(); // what the user picks where the document's names none here
            // Picks the last information source, which the saved row shows as OUTSIDE RECORD.
            dialog.AgentInfoSource = dialog.InformationSources.Last();
            dialog.SaveCommand.Execute(null);

            // The new row has AllergyId 0, both it and the document's item are marked Added, and
            // its symptom gets IEN 12.
            var added = section.ReconciledItems.Single();
            Assert.Equal(new[] { "PENICILLIN G", "0", "ACTIVE", "OUTSIDE RECORD" }, new[] { added.CausativeAgent, added.AllergyId, added.Status, added.Source });
            Assert.Equal(CcdaActions.Added, added.CcdaActionCode);
            Assert.Equal(CcdaActions.Added, incoming.CcdaAction);
            Assert.Equal("12", added.PatientSignsAndSymptoms.Single().IEN);
        }

        [Fact]
        public void ChangingTheSymptomDatesMonthOrYearKeepsTheDayWithinTheNewMonth()
        {
            OpenVisit();
            Server.Replies(AllergyTests.Definitions + AgentSearch);
            var section = AllergySection();
            var incoming = CdaAllergyFactory.BuildAll(DocumentTests.ListDocuments(("summary.xml", Ccda.Document)).Single()).Single();
            var dialog = new AdverseReactionEditViewModel(section.ReconciledItems, null, incoming, null) { CcdaActionCode = CcdaActions.Added };
            dialog.SelectedPatientSignSymptom = dialog.SignsSymptoms.Single();

            // Starting from 31 January 2024, picking February clamps the day to 29 because 2024 is
            // a leap year. Then picking 2023 clamps it to 28, and the time of day is kept both
            // times.
            dialog.SelectedPatientSignSymptomDateEntered = new System.DateTime(2024, 1, 31, 10, 15, 0);
            dialog.SelectedPatientSignSymptomDateEnteredMonth = dialog.MonthList.Single(m => m.Id == 2);
            Assert.Equal(new System.DateTime(2024, 2, 29, 10, 15, 0), dialog.SelectedPatientSignSymptomDateEntered);
            dialog.SelectedPatientSignSymptomDateEnteredYear = 2023;
            Assert.Equal(new System.DateTime(2023, 2, 28, 10, 15, 0), dialog.SelectedPatientSignSymptomDateEntered);
        }

        [Fact]
        public void TheDocumentsAllergyFirstNotAddedCanBeAdded()
        {
            OpenVisit();
            Server.Replies(AllergyTests.Definitions + AgentSearch);
            var section = AllergySection();
            var incoming = CdaAllergyFactory.BuildAll(DocumentTests.ListDocuments(("summary.xml", Ccda.Document)).Single()).Single();
            section.SourceItems.Add(incoming);
            incoming.IsSelected = true;
            // Marking the item do-not-add first gives it a reconciled row with the Redundant code.
            section.SourceDoNotAddRedundantCommand.Execute(null);

            // as the section's add hands it on for an agent whose row is marked do not add
            var dialog = new AdverseReactionEditViewModel(section.ReconciledItems, null, incoming, null) { CcdaActionCode = CcdaActions.Added, CanAdd = true };
            dialog.EventType = dialog.EventCodes.Single();
            dialog.AgentInfoSource = dialog.InformationSources.Last();
            dialog.SaveCommand.Execute(null);

            // Only one reconciled row remains and it reads Added, so the save replaced the
            // do-not-add row rather than adding a second.
            Assert.Equal(CcdaActions.Added, section.ReconciledItems.Single().CcdaActionCode);
        }

        [Fact]
        public void AllergyCommandsNeedAnUnlockedVisit()
        {
            // An empty visit ID means no visit. The row is already selected, so only the visit
            // decides whether the commands can run.
            OpenVisit("");
            Server.Replies(AllergyTests.Definitions + PatientItems);
            var section = AllergySection();
            section.RpmsItems.Single().IsSelected = true;

            Assert.False(section.RpmsReviewedNoActionCommand.CanExecute(null));
            Assert.False(section.RpmsAddCommand.CanExecute(null));
            // Setting a visit ID enables the command again without reloading the section.
            HostContext.Encounter.VisitID = "7;3240105.1015;A";
            Assert.True(section.RpmsReviewedNoActionCommand.CanExecute(null));
        }

        [Fact]
        public void ProblemsNotAddedGetTheirOwnRowAndAcceptingQueuesEveryRowForSignature()
        {
            OpenVisit();
            // Two patient problems; the second, IEN 102 with SNOMED 38341003, is the one the test
            // expects to be an inpatient diagnosis.
            Server.Replies("== BGOPROB GET\nP^101^195967001^301485011^42-101^CHRONIC^3190415^Asthma|Mild intermittent^J45.909^2^^^^0^^0^0^0^0^^^\n" +
                           "P^102^38341003^63954016^42-102^CHRONIC^2015^Hypertension^I10^0^^^^1^^0^0^0^0^^^\n");
            var section = ProblemSection();
            var document = DocumentTests.ListDocuments(("summary.xml", Ccda.Document)).Single();
            var incoming = CdaProblemFactory.BuildAll(document).Single();
            incoming.SNOMEDConceptID = "233678006"; // another asthma concept than the patient's
            section.SourceItems.Add(incoming);

            incoming.IsSelected = true;
            section.SourceDoNotAddRedundantCommand.Execute(null);
            // Not adding the document's problem gives it a third reconciled row, which
            // FindReconciled returns.
            var notAdded = section.FindReconciled(incoming);
            Assert.Equal(3, section.ReconciledItems.Count);
            Assert.Equal(CcdaActions.Redundant, notAdded.CcdaActionCode);
            // The new row shows an empty status name, yet the shared Chronic status still reads
            // Chronic and the patient row still shows CHRONIC.
            Assert.Equal("", notAdded.Problem.Status.Name);
            Assert.Equal("Chronic", global::NORVOTRO.Model.ProblemStatus.Chronic.Name); // the shared status keeps its name
            Assert.Equal("CHRONIC", section.RpmsItems.First().StatusText);
            section.SourceDoNotAddNotSignificantCommand.Execute(null); // the same row, another action
            // A second action on the same selected item reuses its row, so the count stays at
            // three.
            Assert.Equal(3, section.ReconciledItems.Count);
            Assert.Equal(CcdaActions.NotSignificant, notAdded.CcdaActionCode);

            // A problem that is an inpatient diagnosis cannot be deleted.
            var hypertension = section.RpmsItems.Single(p => p.IEN == "102");
            hypertension.IsSelected = true;
            section.SelectedRpmsItem = hypertension;
            Assert.True(hypertension.IsInpatientDx);
            // Delete is disabled for this row, while ReviewedNoAction still applies to it.
            Assert.False(section.RpmsDeleteCommand.CanExecute(null));
            section.RpmsReviewedNoActionCommand.Execute(null);
            Assert.Equal(RpmsActions.ReviewedNoAction, section.FindReconciled(hypertension).RpmsActionCode);

            // The SNOMED check returns the patient's problem holding that concept. Passing that
            // problem's own IEN, 102, as the one to skip makes the check report no duplicate.
            Assert.True(section.IsSnomedDuplicate("38341003", out var existing));
            Assert.Same(hypertension, existing);
            Assert.False(section.IsSnomedDuplicate("38341003", out _, "102"));
            Assert.Same(section.RpmsDeleteCommand, ((ProblemDetailsViewModel)section.GetDetailsVm()).ProblemDeleteCommand);

            var accepted = false;
            section.ReconciliationAccepted += (s, e) => accepted = true;
            // Accepting raises ReconciliationAccepted and queues every reconciled row for problem
            // signing. The two patient problems are queued by IEN and the document's row with an
            // empty IEN, each in a group whose name begins with a space.
            section.AcceptReconciliation(true);
            Assert.True(accepted);
            var queued = ESig.SigningTracker.Get().ForType(ESigType.Problem).Values.ToList();
            Assert.Equal(new[] { "P^101", "P^102", "P^" }, queued.Select(i => i.ListItem));
            Assert.All(queued, i => Assert.StartsWith(" Reconciled Problems", i.GroupName));
        }

        [Fact]
        public void TheIncomingDocumentRendersWholeOrBySectionTitledWithSpacesAround()
        {
            Server.Context();
            Server.Replies("");
            // The test pads the Problems title with spaces, then selects that section by its
            // table-of-contents title. It expects problem content only, without the allergy's
            // agent that the whole render contains.
            var document = DocumentTests.ListDocuments(("summary.xml", Ccda.Document.Replace("<title>Problems", "<title> Problems "))).Single();
            var renderer = RendererFactory.GetRenderer(document);

            var whole = renderer.Render(document.SourceXml);
            var problems = renderer.Render(document.SourceXml, new[] { document.TableOfContents[1].Title });

            Assert.Contains("Penicillin G", whole);
            Assert.Contains("Asthma", problems);
            Assert.DoesNotContain("Penicillin G", problems);
        }
    }
}
