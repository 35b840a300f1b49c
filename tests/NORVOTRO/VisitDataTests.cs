/*
 * Walks the calls that write a visit's data, one after another in a single test, against scripted
 * replies. For deletes, inpatient marks, treatments and educations it checks the parameters sent.
 * For E&M levels, the CPT code, fracture healings and the laterality check it also checks what the
 * repository makes of the replies.
 */
using System.Linq;
using NORVOTRO.Model;
using NORVOTRO.Model.Repository;
using NORVOTRO.Repository;
using Tests.Support;
using Xunit;

namespace Tests.NORVOTRO
{
    /// <summary>The visit's data the POV dialog writes: POVs, treatments, educations, E&amp;M level, fracture and finding checks.</summary>
    public class VisitDataTests
    {
        [Fact]
        public void PovTreatmentEducationAndEMDataGoToTheServer()
        {
            Server.Context();
            Server.Replies(
                "== BGOVPOV DEL\n1\n== BGOHOS HOSP\n1\n== BGOVTR SET\n61\n== BGOVTR DEL\n1\n" +
                "== BGOVPED2 PROBEDU\n1\n== BGOVPED DEL\n1\n" +
                "== BGOVEM GETSL\n3^PROBLEM FOCUSED^1\n12^OFFICE VISIT^7\n" +
                "== BGOVEM GETDATA\nIEN^SEL^^LEVEL^TYPE^^CPT\n21^1^^LEVEL 2^NEW PATIENT^^99202\n22^1^^LEVEL 3^ESTABLISHED PATIENT^^99213\n" +
                "== BGOUTL FIRVIS\n1\n" +
                "== BGOVCPT GET\n42^^7^99213^^^^^^^77\n== BGOVCPT DEL\n1\n== BGOVCPT SET\n78\n" +
                "== BGOVPOV1 FRAC\nFracture of femur^Routine healing|3001;Delayed healing|3002\n" +
                "== BGOVPOV1 QUALLK\n1\n" +
                "== BGOVPOV1 LATCHK\n0^Add^Fracture of left femur^71620000^1^S72.92^LEFT\n");

            // The POV ien is sent before the problem ien.
            Assert.True(ProblemRepos.DeletePOV(new POVRecord { POVIEN = 55, ProblemIEN = 101 }).StatusOk);
            Assert.Equal(new[] { "55 | 101" }, Server.Calls("BGOVPOV DEL"));
            ProblemRepos.SetUsedForInpatient(101, 7);
            ProblemRepos.DeleteUsedForInpatient(101, 7);
            // Removing the inpatient mark adds a third parameter, 1.
            Assert.Equal(new[] { "101 | 7", "101 | 7 | 1" }, Server.Calls("BGOHOS HOSP"));

            var treatment = new TreatmentRecord { SNOMEDConceptID = "281789004", VisitIEN = 7, ProblemIEN = 101, PatientIEN = 42, ProviderIEN = 3 };
            Assert.Equal(61, ProblemRepos.AddTreatment(treatment).Code);
            treatment.IEN = 61;
            ProblemRepos.DeleteTreatment(treatment);
            // The unsaved treatment sends an empty first piece for its IEN, and the delete needs
            // only the IEN 61 set above.
            Assert.Equal(new[] { "42 | [^281789004^7^101^42^^3]" }, Server.Calls("BGOVTR SET"));
            Assert.Equal(new[] { "61" }, Server.Calls("BGOVTR DEL"));

            var problem = new ProblemRecord { IEN = 101, SNOMEDDescID = "301485011" };
            var topics = new[] { new EducationRecord { Topic = "ASTHMA-MEDICATIONS" }, new EducationRecord { Topic = "FOLLOW-UP", IEN = 31 } };
            ProblemRepos.AddVisitEducation(problem, topics, 7, "GOOD", new ReadinessRecord { IEN = 1, Term = "EAGER TO LEARN" }, 1);
            // Each topic goes with the text after its hyphen, so ASTHMA-MEDICATIONS sends
            // MEDICATIONS, and the unsaved topic's IEN goes as 0.
            Assert.Equal(new[] { "42^7 | GOOD^2^EAGER TO LEARN^2 | [101^301485011^MEDICATIONS^0 ; 101^301485011^UP^31]" }, Server.Calls("BGOVPED2 PROBEDU"));
            ProblemRepos.DeleteVisitEducation(topics[0]); // never saved: no call
            ProblemRepos.DeleteVisitEducation(topics[1]);
            Assert.Equal(new[] { "31" }, Server.Calls("BGOVPED DEL"));

            var levels = EMRepository.GetEMOptions();
            Assert.Equal(new[] { "99202", "99213" }, levels.Select(l => l.CPTCode));
            Assert.Equal(EMPatientType.NewPatient, levels[0].PatientType);
            // The parameter 12;7 is made of the OFFICE VISIT row's first and third pieces; the
            // GETDATA header row is skipped, and the CPT codes come from the seventh piece.
            Assert.Equal(new[] { "12;7" }, Server.Calls("BGOVEM GETDATA"));
            Assert.True(EMRepository.IsNewPatient());

            var cpt = ProblemRepos.EMGetCPTCode(7, 42);
            // The code is the fourth piece of the reply and the IEN is its last.
            Assert.Equal("99213", cpt.Str);
            Assert.Equal(77, cpt.IEN);
            Assert.True(ProblemRepos.EMSaveCPTCode(7, "99214", 42, "77").StatusOk);
            Assert.Equal(new[] { "42^^7^MEDICAL" }, Server.Calls("BGOVCPT GET"));
            Assert.Equal(new[] { "77" }, Server.Calls("BGOVCPT DEL"));
            // Saving removes entry 77 and sets 99214 for visit 7 and patient 42.
            Assert.Equal(new[] { "7^99214^42" }, Server.Calls("BGOVCPT SET"));

            var healings = ProblemRepos.GetFractureHealings(ProblemRepos.GetFractureHealings("71620000"), out var summary);
            Assert.Equal("Fracture of femur", summary);
            // The reply's first piece is the summary, each ";" part gives a healing from the text
            // before its "|", and NA/Unk is added last.
            Assert.Equal(new[] { "Routine healing", "Delayed healing", "NA/Unk" }, healings.Select(h => h.Description));
            Assert.True(ProblemRepos.GetShowFractureHealings("71620000"));
            Assert.True(ProblemRepos.GetShowAbNorm("301485011", "A"));
            Assert.True(ProblemRepos.GetLateralityEquivalents(new ProblemRecord { IEN = 101, SNOMEDConceptID = "71620000" }).Single().Lateralized);
            Assert.Equal(new[] { "42^71620000^101" }, Server.Calls("BGOVPOV1 LATCHK"));
        }
    }
}
