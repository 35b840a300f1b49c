/*
 * Follows one problem through add, edit and delete, then its comment through add and delete,
 * before the asthma and duplicate checks, all against scripted replies. Later steps depend on the
 * IEN 105 and on fields filled in earlier, so their order matters. Each step checks both the
 * result and the exact row sent. A second test covers the lookups the problem dialog takes its
 * choices from.
 */
using System.Linq;
using NORVOTRO.Model;
using NORVOTRO.Model.Repository;
using Tests.Support;
using Xunit;

namespace Tests.NORVOTRO
{
    /// <summary>Adding, editing and deleting a problem and its comments, as the problem dialog saves them.</summary>
    public class ProblemSaveTests
    {
        [Fact]
        public void AProblemIsAddedEditedAndDeletedWithItsComments()
        {
            Server.Context();
            Server.Replies(
                "== BGOPROB NEXTID\nSIT-9\n" +
                "== BGOPROB SET\n105\n" +
                "== BGOPROB1 GETONE\nP^105^195967001^301485011^SIT-9^CHRONIC^^ASTHMA|night cough^J45.909^1\n" +
                "== BGOPROB1 EDIT\n1\n" +
                "== BGOPROB DEL\n-1^Problem is a POV\n" +
                "== BGOPRBN SET\n105^8^1^2^Seen by asthma clinic^A^3200115^3^105-2\n" +
                "== BGOPRBN DEL\n1\n" +
                "== BGOASLK CHKASM\n1\n" +
                "== BGOPROB2 DUPCHK\n0^Add^Asthma of right lung^195967001^301485011^J45.909^RIGHT^0^1\n101^Select/Edit^Asthma of left lung^195967001^301485012^J45.909^LEFT^0^1\n");

            Assert.Equal("SIT-9", ProblemRepos.GetProblemID(42));
            var problem = new ProblemRecord
            {
                SNOMEDConceptID = "195967001",
                SNOMEDDescID = "301485011",
                ProviderText = "night cough",
                ProblemID = "SIT-9",
                Status = ProblemStatus.Chronic,
                OnsetDate = IPDate.ToIPDate("01/2020"),
                Priority = 1,
                Qualifiers = { new QualifierRecord { Type = "S", SNOMEDConceptID = "24484000", Term = "" } }
            };

            var added = ProblemRepos.AddProblem(problem);

            Assert.True(added.StatusOk);
            Assert.Equal(105, added.Code);
            Assert.Equal("J45.909", problem.ICD); // read back, as the server codes it
            // In the sent P row the onset 01/2020 goes as 3200100, the status by name and the 9
            // after the hyphen of SIT-9 as the tenth piece; the ICD piece is still empty, and the
            // qualifier with an empty term ends in 1.
            Assert.Equal(new[] { "42 | 0 |  | [P^195967001^301485011^night cough^^1^3200100^Chronic^^9^1^0^^0 ; Q^S^^24484000^0^^1] |  | 0" }, Server.Calls("BGOPROB SET"));
            Assert.Equal(new[] { "105 | " }, Server.Calls("BGOPROB1 GETONE"));

            problem.IEN = 105;
            problem.Qualifiers.Clear();
            problem.IsPersonalHistory = true;
            problem.Status = ProblemStatus.Episodic;
            problem.NoRedisclose = true; // marked not re-disclosable
            Assert.True(ProblemRepos.UpdateProblem(problem).StatusOk);
            Assert.False(problem.IsPersonalHistory); // a status other than personal history ends it
            // The edit row now carries J45.909 from the read-back and ends in 1 for NoRedisclose,
            // and the cleared qualifiers send no Q row.
            Assert.Equal(new[] { "42 | 105 | 7 | [P^195967001^301485011^night cough^J45.909^1^3200100^Episodic^^9^1^0^^1]" }, Server.Calls("BGOPROB1 EDIT"));

            var deleted = ProblemRepos.DeleteProblem(problem, "E", "entered twice");
            // A negative first piece in the reply makes StatusOk false, and the reply's second
            // piece becomes the Message.
            Assert.False(deleted.StatusOk);
            Assert.Equal("Problem is a POV", deleted.Message);
            Assert.Equal(new[] { "105^^E^entered twice^SIT-9" }, Server.Calls("BGOPROB DEL"));

            var comment = ProblemRepos.AddCommentRecord(new CommentRecord { ProblemIEN = 105, FacilityIEN = 1, Narrative = "Seen by asthma clinic" });
            // CommentIEN and CommentID come from the reply's second and ninth pieces; the delete
            // below sends problem 105, facility 1 and comment 8.
            Assert.Equal(8, comment.CommentIEN);
            Assert.Equal("105-2", comment.CommentID);
            Assert.Equal(new[] { "105^0^1^^Seen by asthma clinic^" }, Server.Calls("BGOPRBN SET"));
            Assert.True(ProblemRepos.DeleteCommentRecord(comment).StatusOk);
            Assert.Equal(new[] { "105^1^8" }, Server.Calls("BGOPRBN DEL"));

            Assert.True(ProblemRepos.IsAsthmaCode("J45.909", "301485011"));
            Assert.Equal(new[] { "J45.909 | 301485011" }, Server.Calls("BGOASLK CHKASM"));

            problem.Laterality = "RIGHT";
            var candidates = ProblemRepos.CheckForDuplication(problem);
            // The second reply row, existing problem 101 with LEFT where the problem has RIGHT, is
            // offered as Select/Replace instead of its Select/Edit, and its Desc joins its own
            // text with the first row's.
            Assert.Equal(new[] { "Add", "Select/Replace" }, candidates.Select(c => c.Action));
            Assert.Equal("Asthma of left lung with Asthma of right lung", candidates[1].Desc);
            Assert.Equal(new[] { "42^195967001^RIGHT^" }, Server.Calls("BGOPROB2 DUPCHK"));
        }

        [Fact]
        public void TheProblemDialogsCoursesInjuryCausesAndAsthmaClassesComeFromTheServer()
        {
            Server.Context();
            Server.Replies(
                "== BGOSNLK SUBSET\nSubacute^11^19939008\nChronic^12^90734009\n" +
                "== BGOICDLK ICDLKUP\n1^77^Fall on stairs^W10.9XXA\n" +
                "== BGOUTL3 GETSET\nH^Home\nS^School\n" +
                "== BGOPROB GET CLASS\n1^MILD PERSISTENT\n2^SEVERE PERSISTENT\n");

            var courses = ProblemRepos.GetClinicalCourses();
            // Courses come back sorted by term, each typed C.
            Assert.Equal(new[] { "Chronic", "Subacute" }, courses.Select(c => c.Term));
            Assert.All(courses, c => Assert.Equal("C", c.Type));
            Assert.Equal(new[] { "EHR IPL CLINICAL COURSE" }, Server.Calls("BGOSNLK SUBSET"));

            var cause = ProblemRepos.RetrieveInjuryCauses("fall", 1, new System.DateTime(2020, 1, 15), "F", 2, 0).Single();
            Assert.Equal(77, cause.IEN);
            // The reply's second to fourth pieces give IEN, description and ICD, and the date
            // 2020-01-15 is sent as 3200115.
            Assert.Equal("W10.9XXA", cause.MappedICD);
            Assert.Equal("Fall on stairs", cause.SNOMEDDesc);
            Assert.Equal(new[] { "fall^1^3200115^F^2^0" }, Server.Calls("BGOICDLK ICDLKUP"));
            // Place names are upper-cased from the set's text, so Home gives HOME.
            Assert.Equal(new[] { "HOME", "SCHOOL" }, ProblemRepos.GetInjuryPlaces());
            Assert.Equal(new[] { "9000010.07 | .11" }, Server.Calls("BGOUTL3 GETSET"));

            Assert.Equal(new[] { "MILD PERSISTENT", "SEVERE PERSISTENT" }, ProblemRepos.GetAsthmaClassifications("J45.909", "301485011").Select(a => a.Classification));
            // Looking up one classification by name makes no call of its own, as only one GET
            // CLASS call is recorded.
            Assert.Equal("SEVERE PERSISTENT", ProblemRepos.GetAsthmaClassification("SEVERE PERSISTENT").Classification);
            Assert.Equal(new[] { "J45.909^301485011^ASTHMA SEVERITY" }, Server.Calls("BGOPROB GET CLASS"));
        }
    }
}
