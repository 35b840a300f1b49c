/*
 * Drives the problem data providers and the reconciled-problem save against a scripted server.
 * Each test sets a context, queues canned replies keyed by remote call name, runs the code, and
 * then checks both the parsed records and the exact parameter strings that were sent. Reading is
 * checked in both segmentation modes over one reply set. Saving is checked for an add, a change, a
 * delete and a row left unsigned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using sydeLor.Model;
using sydeLor.Model.Problems;
using sydeLor.Service;
using sydeLor.Service.ProblemSupport;
using sydeLor.ViewModel.Problems;
using Tests.Support;
using Xunit;

namespace Tests.sydeLor
{
    /// <summary>The patient's own problems: read by both providers the problem section can use, and the reconciled ones saved after signing.</summary>
    public class ProblemTests
    {
        /// <summary>
        /// One problem line (starting with P) and one note line (starting with N) that belongs to
        /// it. The test expects IEN 101, SNOMED 195967001, ID 42-101, onset 15 April 2019 from
        /// 3190415, and priority 2. The note line becomes the problem's single comment.
        /// </summary>
        private const string ProblemRows =
            "P^101^195967001^301485011^42-101^CHRONIC^3190415^Asthma|Mild intermittent^J45.909^2^^^^0^^0^0^0^0^^^\n" +
            "N^1^7^1^Uses an inhaler^A^01/05/2024^USER,DEMO\n";

        /// <summary>
        /// Starts the provider's asynchronous read and polls every 20 ms for at most 500 rounds,
        /// about ten seconds. It stops once the completion callback has run, a list has arrived and
        /// no record in it is still a stub, so incremental mode has had time to fill each stub.
        /// </summary>
        private static IList<RpmsProblemRecord> Retrieve(DataSegmentationMode mode)
        {
            IList<RpmsProblemRecord> problems = null;
            var completed = false;
            // The first callback captures the list and the second only flags completion; both
            // write locals that the polling loop reads.
            DataProviderFactory.ForProblems(mode).RetrieveAllAsync(new SynchronizationContext(), p => problems = p, () => completed = true);
            for (var i = 0; i < 500 && !(completed && problems != null && problems.All(p => !p.IsRecordStub)); i++)
                Thread.Sleep(20);
            Assert.True(completed);
            return problems;
        }

        [Fact]
        public void ThePatientsProblemsAreReadWholeOrAsStubsFilledOneByOne()
        {
            Server.Context();
            // Across the two modes each remote call is expected exactly once. So one mode reads
            // the whole list with BGOPROB GET, and the other lists stubs with BGOPROB1 EDPROB and
            // fills the one stub with BGOPROB1 GETONE.
            Server.Replies("== BGOPROB GET\n" + ProblemRows + "== BGOPROB1 EDPROB\n101^|Mild intermittent|^195967001^J45.909\n== BGOPROB1 GETONE\n" + ProblemRows);

            foreach (var mode in new[] { DataSegmentationMode.Monolithic, DataSegmentationMode.Incremental })
            {
                var problem = Retrieve(mode).Single();
                // ProblemText keeps the pipe-joined text, while SNOMEDDesc and ProviderText are
                // the parts before and after the pipe. The status code CHRONIC comes back named
                // Chronic.
                Assert.Equal(new[] { "101", "195967001", "Asthma", "Mild intermittent", "Asthma|Mild intermittent", "J45.909", "42-101", "Chronic" },
                    new[] { problem.IEN, problem.SNOMEDConceptID, problem.SNOMEDDesc, problem.ProviderText, problem.ProblemText, problem.ICD, problem.ProblemID, problem.Status.Name });
                Assert.Equal(new DateTime(2019, 4, 15), problem.OnsetDate.DateTime);
                Assert.Equal(2, problem.Priority);
                Assert.Equal("Uses an inhaler", problem.Comments.Single().Narrative);
                Assert.Equal(101, problem.Comments.Single().ProblemIEN);
            }
            // Calls are checked only after both modes have run, so each single expected entry
            // shows that the other mode did not make that call.
            Assert.Equal(new[] { "42 | CAEOSPR | A | 999 | 1" }, Server.Calls("BGOPROB GET"));
            Assert.Equal(new[] { "42" }, Server.Calls("BGOPROB1 EDPROB"));
            Assert.Equal(new[] { "101" }, Server.Calls("BGOPROB1 GETONE"));
        }

        [Fact]
        public void SignedReconciledProblemsAreAddedChangedAndDeleted()
        {
            Server.Context();
            // BGOPROB SET returns the new IEN 102 and GETONE reads the added problem back. BGOPRBN
            // SET answers the added comment, BGOPROB1 EDIT answers the change, and BGOPROB DEL
            // answers the delete.
            Server.Replies("== BGOPROB SET\n102\n== BGOPROB1 GETONE\nP^102^195967001^^42-102^CHRONIC^^Asthma^J45.909\n" +
                           "== BGOPRBN SET\n102^8^1^1^This problem was reconciled^A^01/06/2024^USER,DEMO^8\n== BGOPROB1 EDIT\n101\n== BGOPROB DEL\n1\n");
            var document = DocumentTests.ListDocuments(("summary.xml", Ccda.Document)).Single();
            // The added row is converted from the sample document's single problem, so the
            // expected note text names that document's author and date.
            var source = CdaProblemFactory.BuildAll(document).Single();
            var added = source.ToReconciled();
            added.CcdaActionCode = CcdaActions.Added;
            added.IsSigned = true;
            // The changed row carries a new SNOMED concept and the Episodic status, and its IEN
            // 101 is expected in the edit call.
            var changed = new ReconciledProblemRecord(new RpmsProblemRecord { IEN = "101", ProblemID = "42-101", SNOMEDConceptID = "233678006", SNOMEDDesc = "Childhood asthma", Status = global::NORVOTRO.Model.ProblemStatus.Episodic, Visit = new global::NORVOTRO.Model.Visit() })
                { RpmsActionCode = RpmsActions.Changed, IsSigned = true };
            var deleted = new ReconciledProblemRecord(new RpmsProblemRecord { IEN = "103", ProblemID = "42-103", Visit = new global::NORVOTRO.Model.Visit() })
                { RpmsActionCode = RpmsActions.EnteredInError, DeleteType = "E", OtherReason = "", IsSigned = true };
            // This row is left unsigned, and the delete assertion lists only IEN 103, so it is
            // expected to cause no call.
            var unsigned = new ReconciledProblemRecord(new RpmsProblemRecord { IEN = "104", Visit = new global::NORVOTRO.Model.Visit() }) { RpmsActionCode = RpmsActions.EnteredInError };

            // All four rows go in one call; the assertions below show each signed action mapped to
            // its own remote call.
            ProblemRecordsRepository.SaveProbReconciledData(new[] { added, changed, deleted, unsigned });

            Assert.Equal("102", added.Problem.IEN);
            // The ICD is absent from the added row's SET parameters, so its value here shows the
            // GETONE reply was applied to the record.
            Assert.Equal("J45.909", added.Problem.ICD); // read back from the server after adding
            // The add call leaves the IEN piece empty, where the edit call below carries 101.
            Assert.Equal(new[] { "42 |  |  | [P^195967001^^^^1^3190415^Chronic^^^^0^]" }, Server.Calls("BGOPROB SET"));
            // The note is sent against IEN 102 as returned by BGOPROB SET, so the add must
            // complete before the comment is written.
            Assert.Equal(new[] { "102^0^1^^This problem was reconciled from CCDA 01/06/2024 submitted by Dr. Paul Smith.^" }, Server.Calls("BGOPRBN SET"));
            Assert.Equal(new[] { "42 | 101 |  | [P^233678006^^^^1^^Episodic^^101^^0^]" }, Server.Calls("BGOPROB1 EDIT"));
            // The delete parameters carry the IEN, the delete type E and the problem ID.
            Assert.Equal(new[] { "103^^E^^42-103" }, Server.Calls("BGOPROB DEL"));
            Assert.Empty(ESig.SigningTracker.AcceptErrors);
        }

        [Fact]
        public void AProblemAddedInTheDialogIsSavedWithTheCommentTypedThere()
        {
            Server.Context();
            Server.Replies("== BGOPROB SET\n105\n== BGOPRBN SET\n105^9^1^1^Seen at the clinic^A^01/06/2024^USER,DEMO^9\n");
            // FirstComment holds the dialog's typed text; the expected note call sends it as
            // typed, with none of the document wording used for converted rows.
            var added = new ReconciledProblemRecord(new RpmsProblemRecord { SNOMEDConceptID = "195967001", ICD = "J45.909", Status = global::NORVOTRO.Model.ProblemStatus.Chronic, Visit = new global::NORVOTRO.Model.Visit() })
                { RpmsActionCode = RpmsActions.Added, FirstComment = "Seen at the clinic", IsSigned = true };

            ProblemRecordsRepository.SaveProbReconciledData(new[] { added });

            Assert.Equal(new[] { "105^0^1^^Seen at the clinic^" }, Server.Calls("BGOPRBN SET"));
        }

        [Fact]
        public void AProblemAddedWithAReplyOfSeveralPiecesTakesTheFirstAsItsIEN()
        {
            Server.Context();
            // The reply has a second piece after the IEN; only the first piece, 105, is expected
            // to become the IEN and to be used for the note.
            Server.Replies("== BGOPROB SET\n105^Saved\n== BGOPRBN SET\n105^9^1^1^Seen at the clinic^A^01/06/2024^USER,DEMO^9\n");
            var added = new ReconciledProblemRecord(new RpmsProblemRecord { SNOMEDConceptID = "195967001", ICD = "J45.909", Status = global::NORVOTRO.Model.ProblemStatus.Chronic, Visit = new global::NORVOTRO.Model.Visit() })
                { RpmsActionCode = RpmsActions.Added, FirstComment = "Seen at the clinic", IsSigned = true };

            ProblemRecordsRepository.SaveProbReconciledData(new[] { added });

            Assert.Equal("105", added.Problem.IEN);
            Assert.Equal(new[] { "105^0^1^^Seen at the clinic^" }, Server.Calls("BGOPRBN SET"));
        }
    }
}
