/*
 * Feeds the problem-list and single-problem reads with scripted reply rows and checks what each
 * parser builds from them. The Problems rows mix several tagged row kinds, which the list parser
 * groups under the P row before them. Other replies cover stubs, one problem, details, POVs,
 * educations, ICD mappings and readiness terms. Server.Calls shows the parameters each call sent,
 * with separate parameters joined by " | ".
 */
using System.Linq;
using NORVOTRO.Model;
using NORVOTRO.Model.Repository;
using Tests.Support;
using Xunit;

namespace Tests.NORVOTRO
{
    /// <summary>The patient's problem list and one problem, as the problem list reads them.</summary>
    public class ProblemReadTests
    {
        /// <summary>
        /// Rows are told apart by their first piece: P starts a problem and the Q, N, G and C rows
        /// after it attach to that problem, while each ~t row adds a text line to the goal or care
        /// plan just before it.
        /// </summary>
        private const string Problems =
            "== BGOPROB GET\n" +
            "P^101^195967001^301485011^SIT-5^CHRONIC^3200115^ASTHMA|wheezing at night^J45.909^2^^^^0^55^1^1^0^0^^^^1\n" +
            "P1^4^1^0\n" +
            "Q^E^9^255217005^First episode^3^3200115\n" +
            "N^1^2^1^Uses inhaler daily^A^01/15/2020^USER,DEMO\n" +
            "G^11^101^USER,DEMO^01/16/2020^I^\n" +
            "~t^dropped with its inactive goal\n" +
            "C^12^101^USER,DEMO^01/16/2020^A^01/17/2020\n" +
            "~t^Avoid smoke\n" +
            "~t^  Check peak flow  \n" +
            "P^102^38341003^63954016^SIT-6^PERSONAL HISTORY^2015^HYPERTENSION^I10^0^P\n";

        [Fact]
        public void TheListAndOneProblemAreParsedFromTheRowsTheServerSends()
        {
            Server.Context();
            Server.Replies(Problems +
                "== BGOPROB1 EDPROB\n103^SHORTNESS OF BREATH (FINDING)^267036007^786.00^CHRONIC^1\n" +
                "== BGOPROB1 GETONE\nP^104^1^2^SIT-7^EPISODIC^^BACK PAIN|low back^M54.5^3\n" +
                "== BGOPRDD DETAIL\nOnset: 01/15/2020\nStatus: Chronic\n" +
                "== BGOVPOV GET\n55^^^^J45.909^^^^^^^^^^^PRIMARY^^^^7;WELL CONTROLLED^^asthma follow-up^^101^^^^A^^Healed|2000\n" +
                "== BGOVPED2 GETPVED\n101^ASTHMA-MEDICATIONS^01/15/2020^3^USER,DEMO^31^PROBLEM^MEDICATIONS^GOOD^10^EAGER^ASTHMA-M\n" +
                "== BGOPROB2 MAP\nC^195967001\n~t^x^J45.909\n~t^x^J45.20\nC^38341003\n~t^x^I10\n" +
                "== BGOUTL DICLKUP\n1^EAGER TO LEARN\n2^UNRECEPTIVE\n");

            var list = ProblemRepos.GetProblemRecords(false);

            Assert.Equal(new[] { "42 | C, A, E, O, S, P, R | A | 999 | 1 | " }, Server.Calls("BGOPROB GET"));
            Assert.Equal(2, list.Count);
            var asthma = list[0];
            Assert.Equal(101, asthma.IEN);
            // The eighth piece splits at "|" into SNOMEDDesc and ProviderText, and the onset
            // 3200115 displays as 01/15/2020.
            Assert.Equal("ASTHMA", asthma.SNOMEDDesc);
            Assert.Equal("wheezing at night", asthma.ProviderText);
            Assert.Same(ProblemStatus.Chronic, asthma.Status);
            Assert.Equal("01/15/2020", asthma.OnsetDate.Display);
            Assert.True(asthma.IsPOV);
            Assert.True(asthma.NoRedisclose);
            Assert.Equal(2, asthma.Priority);
            Assert.True(asthma.IsEyeRelated);
            Assert.Equal("First episode", asthma.Qualifiers.Single().Term);
            Assert.Equal("Uses inhaler daily", asthma.Comments.Single().Narrative);
            // The N row carries no problem number of its own, so it takes 101 from the P row it
            // follows.
            Assert.Equal(101, asthma.Comments.Single().ProblemIEN);
            // The goal row has status I, so it is left out along with its ~t line.
            Assert.Empty(asthma.GoalNotes);
            // Care plan lines come back trimmed, with an empty last row.
            Assert.Equal(new[] { "Avoid smoke", "Check peak flow", "" }, asthma.CarePlans.Single().Texts.GetRows());
            var history = list[1];
            Assert.True(history.IsPersonalHistory);
            Assert.Same(ProblemStatus.PersonalHx, history.Status);
            // A priority piece of 0 reads back as 999, and the onset 2015 keeps only its year.
            Assert.Equal(999, history.Priority);
            Assert.True(history.OnsetDate.Imprecise);

            var stub = ProblemRepos.GetProblemStubs().Single();
            Assert.True(stub.IsStub);
            Assert.Equal("SHORTNESS OF BREATH (FINDING)", stub.ProviderText);
            Assert.Equal(new[] { "42 | 1" }, Server.Calls("BGOPROB1 EDPROB"));

            var one = ProblemRepos.GetProblemRecord(104, true);
            Assert.Equal("low back", one.ProviderText);
            Assert.Equal(new[] { "104 | 1" }, Server.Calls("BGOPROB1 GETONE"));

            Assert.Equal(new[] { "Onset: 01/15/2020", "Status: Chronic" }, ProblemRepos.GetProblemDetails(101, 42));
            Assert.Equal(new[] { "101 | 42" }, Server.Calls("BGOPRDD DETAIL"));

            var pov = ProblemRepos.GetPOVs(7).Single();
            Assert.Equal(55, pov.POVIEN);
            Assert.Equal(101, pov.ProblemIEN);
            Assert.True(pov.IsPrimaryPOV);
            // From "7;WELL CONTROLLED" only the text after the ";" is kept.
            Assert.Equal("WELL CONTROLLED", pov.AsthmaControl);
            Assert.True(pov.SelectedHealing.IsSelected);
            // Visit 0 gives an empty list without a call, as only the call for 7 is recorded.
            Assert.Empty(ProblemRepos.GetPOVs(0));
            Assert.Equal(new[] { "7" }, Server.Calls("BGOVPOV GET"));

            var education = ProblemRepos.GetVisitEducations(7).Single();
            Assert.Equal(31, education.IEN);
            // The mnemonic is the part of ASTHMA-M after the hyphen.
            Assert.Equal("M", education.EdMneumonic);
            Assert.Equal(10, education.PortionOfDuration);

            var semantics = ProblemRepos.GetICDSemantics(new[] { "195967001", "38341003" });
            // Each C row opens a concept, and the ~t rows after it add their third pieces as that
            // concept's codes, in order.
            Assert.Equal(new[] { "J45.909", "J45.20" }, semantics["195967001"]);
            Assert.Equal(new[] { "I10" }, semantics["38341003"]);

            Assert.Equal(new[] { "EAGER TO LEARN", "UNRECEPTIVE" }, ProblemRepos.GetReadinessRecords().Select(r => r.Term));
        }
    }
}
