/*
 * Runs the allergy services against the scripted Server. Each test sets the context, loads a reply
 * script, starts AllergyRpcCalls.Init and waits until it reports itself initialized, then reads or
 * saves. Reads go through RpmsAllergyDataProvider, and its entries only count as complete once
 * their stub flag has cleared. Saves go through SaveAllergyReconciledData; the tests check the
 * view models it changes and the exact argument strings the Server recorded. The last two tests
 * call no server and check how document reactions merge and how agents are compared.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using sydeLor.Model;
using sydeLor.Model.Allergies;
using sydeLor.Service;
using sydeLor.Service.Allergies;
using sydeLor.ViewModel.Allergies;
using Tests.Support;
using Xunit;

namespace Tests.sydeLor
{
    /// <summary>The patient's own allergies: read as the allergy section reads them, and the reconciled ones saved after signing.</summary>
    public class AllergyTests
    {
        /// <summary>
        /// Reply script for the lookups that AllergyRpcCalls.Init loads, one '== NAME' header per
        /// call. The save test takes its reaction, nature, SNOMED value and source from these
        /// entries. The read test matches HIVES to symptom 12 through the SYMPTOMS section.
        /// </summary>
        internal const string Definitions =
            "== ORWDAL32 DEF\n~Reactions\niD^Drug\niF^Food\n~Nature of Reaction\niA^Allergy\n~Top Ten\ni39^ANXIETY\n~Severity\ni1^MILD\n" +
            "== BEHOARMU REASONS\n1^PATIENT\n2^OUTSIDE RECORD\n== BEHOARMU SNOMED\n418038007^Propensity to adverse reactions to substance^418038007\n" +
            "== ORWDAL32 SYMPTOMS\n12^HIVES\n";

        /// <summary>
        /// Polls every 20 ms for at most 500 rounds, about 10 seconds, then asserts the condition
        /// once more so that a timeout fails the test.
        /// </summary>
        private static void Until(Func<bool> done)
        {
            for (var i = 0; i < 500 && !done(); i++)
                Thread.Sleep(20);
            Assert.True(done());
        }

        [Fact]
        public void ThePatientsAllergiesAreReadWithTheirDetailsAndSymptoms()
        {
            Server.Context();
            // The LIST reply has one allergy line and a '^no entries' line, and a single allergy
            // is expected. The DETAIL reply supplies what the list line lacks, including a
            // Comments value continued on an indented line.
            Server.Replies(Definitions +
                "== BEHOARCV LIST\n5^PENICILLIN^^HIVES;^^^\n^no entries\n" +
                "== BEHOARCV DETAIL\nCausative agent: PENICILLIN\nEvent: DRUG\nSigns/symptoms: HIVES\nDrug Classes: PENICILLINS\n" +
                "Originated: USER,DEMO\nOrigination Date: 01/02/2020\nVerified: YES\nSource: OUTSIDE RECORD\nComments: seen in clinic\n  after the first dose\n");
            AllergyRpcCalls.Init();
            Until(() => AllergyRpcCalls.IsInitialized);

            IList<RPMSAdverseViewModel> allergies = null;
            var completed = false;
            new RpmsAllergyDataProvider().RetrieveAllAsync(new SynchronizationContext(), a => allergies = a, () => completed = true);
            // Completion alone is not enough: the single allergy must also no longer be a stub
            // before its details are checked.
            Until(() => completed && !allergies.Single().IsRecordStub);

            var allergy = allergies.Single();
            // The indented continuation is joined to Comments with one space. ACTIVE appears in no
            // reply, and LastModified takes the Origination Date.
            Assert.Equal(new[] { "5", "PENICILLIN", "DRUG", "PENICILLINS", "OUTSIDE RECORD", "seen in clinic after the first dose", "ACTIVE", "01/02/2020" },
                new[] { allergy.AllergyId, allergy.CausativeAgent, allergy.Event, allergy.DrugClasses, allergy.Source, allergy.Comments, allergy.Status, allergy.LastModified });
            Assert.Equal(RpmsActions.ReviewedNoAction, allergy.RpmsActionCode);
            // HIVES from the detail is matched to symptom 12 through the SYMPTOMS definitions.
            Assert.Equal("12", allergy.SignsSymptomsObject.Single().IEN);
            Assert.Equal(new[] { "42" }, Server.Calls("BEHOARCV LIST"));
            // The detail call names patient 42 and the allergy id 5 from the list line;
            // Server.Calls joins a call's arguments with ' | '.
            Assert.Equal(new[] { "42 | 5" }, Server.Calls("BEHOARCV DETAIL"));
        }

        [Fact]
        public void ReadingThePatientsAllergiesSynchronouslyReportsItsEnd()
        {
            Server.Context();
            Server.Replies(Definitions +
                "== BEHOARCV LIST\n5^PENICILLIN^^HIVES;^^^\n" +
                "== BEHOARCV DETAIL\nCausative agent: PENICILLIN\nSigns/symptoms: HIVES\n");
            AllergyRpcCalls.Init();
            Until(() => AllergyRpcCalls.IsInitialized);

            IList<RPMSAdverseViewModel> allergies = null;
            var completed = false;
            // In synchronous mode the provider finishes inside the call, so both checks follow at
            // once, with no polling.
            new RpmsAllergyDataProvider { RpcMode = RpcStrategy.Synchronous }.RetrieveAllAsync(new SynchronizationContext(), a => allergies = a, () => completed = true);

            Assert.True(completed);
            Assert.False(allergies.Single().IsRecordStub);
        }

        [Fact]
        public void SignedReconciledAllergiesAreSavedByTheirActions()
        {
            Server.Context();
            Server.Replies(Definitions + "== BEHOART SAVE ?? 12^PENICILLIN\n31\n== BEHOART SAVE ?? | I\n6\n== BEHOART SAVE ?? | E\n1\n" +
                           "== BEHOART DUPCHK\n1\n== BEHOUSCX USERINFO\n3^USER,DEMO\n");
            AllergyRpcCalls.Init();
            Until(() => AllergyRpcCalls.IsInitialized);

            // A signed row added from the document. Its reaction 'D' and its only event type come
            // from the loaded definitions, and its one symptom becomes the GMRASYMP field.
            var added = new ReconciledAdverseViewModel
            {
                CausativeAgent = "PENICILLIN", Comments = "from outside record", CcdaActionCode = CcdaActions.Added, IsSigned = true,
                ARMatchItem = new ARMatchItemViewModel(new ARMatchItemModel("12^PENICILLIN^GMRD(120.82,\"B\")^D^7")),
                Reaction = AllergyRpcCalls.GetReactions().First(r => r.Code == "D"), EventType = AllergyRpcCalls.GetEventTypes().Single(),
                PatientSignsAndSymptoms = new List<PatientSignSymptom> { new PatientSignSymptom { IEN = "12", Symptom = "HIVES" } }
            };
            var inactivated = new ReconciledAdverseViewModel { AllergyId = "6", CausativeAgent = "ASPIRIN", RpmsActionCode = RpmsActions.InactiveNoLongerAllergic, IsSigned = true };
            var wrong = new ReconciledAdverseViewModel { AllergyId = "7", CausativeAgent = "LATEX", EnteredInErrorComment = "other patient", RpmsActionCode = RpmsActions.EnteredInError, IsSigned = true };
            // Unsigned, so it is not saved: the four rows produce only three SAVE calls.
            var unsigned = new ReconciledAdverseViewModel { AllergyId = "8", CausativeAgent = "CODEINE", RpmsActionCode = RpmsActions.EnteredInError };
            var reconciled = new List<ReconciledAdverseViewModel> { added, inactivated, wrong, unsigned };

            // The duplicate check sends the patient and the agent, and the DUPCHK reply of 1 makes
            // it true.
            Assert.True(AllergyRpcCalls.AdverseReactionExists("PENICILLIN", reconciled));
            AllergyRpcCalls.SaveAllergyReconciledData(reconciled);

            Assert.Equal("31", added.AllergyId);
            Assert.Equal(new[] { added, inactivated, unsigned }, reconciled); // the entered-in-error allergy leaves the list
            var saves = Server.Calls("BEHOART SAVE");
            Assert.Equal(3, saves.Length);
            Assert.StartsWith(" | 42 | [\"GMRAAGNT\"\u0001" + "12^PENICILLIN^GMRD(120.82,\"B\")^D^7 ; \"GMRACMTS\",1\u0001from outside record ; \"GMRACMTS\"\u00011 ; " +
                              "\"GMRANATR\"\u0001D^Drug ; \"GMRAOBHX\"\u00010 ; \"GMRASNO\"\u0001418038007 ; \"GMRASRC\"\u00011^PATIENT ; \"GMRASYMP\",1\u000112^HIVES^", saves[0]);
            // The inactivation time is the moment of saving, so only its shape is matched: seven
            // digits, a point and six digits.
            Assert.Matches(@"^6 \| 42 \| \[""GMRAINACBY""\u00013 ; ""GMRAINACT""\u0001\d{7}\.\d{6} ; ""GMRAINWHY""\u000115\^RPMS: INACTIVATE NO LONGER ALLERGIC\^0\] \| I$", saves[1]);
            // The entered-in-error save sends a comment count of 1 followed by the comment text.
            Assert.Equal("7 | 42 | [\"GMRAERRCMTS\"\u00011 ; \"GMRAERRCMTS\",1\u0001other patient] | E", saves[2]);
            Assert.Empty(ESig.SigningTracker.AcceptErrors);
            Assert.Equal(new[] { "42 | PENICILLIN" }, Server.Calls("BEHOART DUPCHK"));
        }

        [Fact]
        public void CombiningADocumentsEntriesKeepsAReactionThatIsOnlyPartOfAnotherOnesText()
        {
            var mine = new SourceAdverseReactionViewModel { Code = "7980", CausativeAgent = "Penicillin G", DrugCode = "7980", Reaction = "Skin rash" };
            // 'Rash' occurs inside 'Skin rash' but is still appended after a comma and a space;
            // the shared drug code stays unchanged.
            mine.CombineRelated(new SourceAdverseReactionViewModel { Code = "7980", CausativeAgent = "Penicillin G", DrugCode = "7980", Reaction = "Rash" });

            Assert.Equal(new[] { "Skin rash, Rash", "7980" }, new[] { mine.Reaction, mine.DrugCode });
        }

        [Fact]
        public void AgentsWithALeadingSpaceMatchOnlyByTheirFirstWord()
        {
            var mine = new SourceAdverseReactionViewModel { CausativeAgent = " Penicillin G" };

            // With the leading space, agents are compared by their first word without regard to
            // case: 'penicillin V' matches ' Penicillin G', and ' Aspirin' does not.
            Assert.False(mine.MatchesCausative(" Aspirin"));
            Assert.True(mine.MatchesCausative("penicillin V"));
        }
    }
}
