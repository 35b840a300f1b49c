/*
 * Drives ProblemRepos's calls for care plans, goal notes, visit instructions and OB notes against
 * scripted replies, and checks the arguments each RPC recorded. Adds return the server's new
 * number as Code. The replace, status, entered-in-error, sign and delete calls are checked by what
 * they send. The file also checks a locked clone's status and the Signing queue the problem dialog
 * uses.
 */
using System;
using System.Linq;
using NORVOTRO.Model;
using NORVOTRO.Model.Repository;
using NORVOTRO.Util;
using Tests.Support;
using Xunit;

namespace Tests.NORVOTRO
{
    /// <summary>Care plans, goal notes, visit instructions and OB notes: read, added, replaced, inactivated, signed and deleted.</summary>
    public class CarePlanningTests
    {
        [Fact]
        public void InstructionsAreReadAndWrittenThroughTheirProcedures()
        {
            Server.Context();
            Server.Replies(
                "== BGOVVI PROBDATA\n" +
                "C^12^101^USER,DEMO^01/16/2020^A^01/17/2020\n~t^Avoid smoke\n" +
                "G^13^101^USER,DEMO^01/16/2020^I^\n~t^inactive goal\n" +
                "I^14^101^01/16/2020^DEMO HOSPITAL^3^CLINIC^01/16/2020^7^A^0^USER,DEMO^\n~t^Take inhaler before exercise\n" +
                "== BGOCPLAN SET\n15\n== BGOCPLAN UPSTAT\n1\n== BGOCPLAN EIE\n1\n== BGOCPLAN SIGN\n1\n== BGOCPLAN OKDEL\n1\n" +
                "== BGOVVI SET\n16\n== BGOVVI DEL\n1\n== BGOVOB SET\n17\n== BGOVOB SIGN\n1\n== BGOVOB DEL\n1\n");

            // PopulateCVGs reports a failure through a WPF message box, so it cannot run under Mono.
            Assert.Equal(6, ProblemRepos.GetCarePlanData(101, 999).Count);
            // The problem and visit numbers go as two separate parameters.
            Assert.Equal(new[] { "101 | 999" }, Server.Calls("BGOVVI PROBDATA"));

            // Event 16 January 2020 goes out in FileMan form as 3200116.
            var plan = new PlanningInstruction { IType = InstructionType.GoalNote, PatientIEN = 42, ProblemIEN = 101, Event = new DateTime(2020, 1, 16) };
            Assert.Equal(-1, ProblemRepos.AddCarePlan(plan).Code); // a blank instruction is refused before any call
            plan.Texts.AddRow("Walk daily");
            // The add sends an empty second piece, and the reply 15 becomes the new Code.
            Assert.Equal(15, ProblemRepos.AddCarePlan(plan).Code);
            plan.IEN = 15;
            // Replacing sends IEN 15, puts 0 where the add sent 3, and appends the replaced item
            // 12 to the second record.
            ProblemRepos.ReplaceCarePlan(plan, 12);
            ProblemRepos.ChangeCarePlanStatus(plan, "I", "goal met");
            ProblemRepos.SetCarePlanEnteredInError(plan, "O", "wrong patient");
            ProblemRepos.SignInstruction(InstructionType.GoalNote, 15);
            // The OKDEL reply 1 reads as true.
            Assert.True(ProblemRepos.ProviderCanDelete(InstructionType.GoalNote, 15, 3));
            Assert.Equal(new[]
            {
                "42 | 101 | G^^3200116^3 | ^A^3^3200116 | [Walk daily ; ]",
                "42 | 101 | G^15^3200116^0 | ^A^3^3200116^12 | [Walk daily ; ]"
            }, Server.Calls("BGOCPLAN SET"));
            Assert.Equal(new[] { "15 | 101 | I | goal met" }, Server.Calls("BGOCPLAN UPSTAT"));
            Assert.Equal(new[] { "15^O^wrong patient" }, Server.Calls("BGOCPLAN EIE"));
            // Signing sends the item and the 3 that also appears in the SET records.
            Assert.Equal(new[] { "15 | 3" }, Server.Calls("BGOCPLAN SIGN"));

            var visitInstruction = new VisitInstruction(InstructionType.VisitIns) { VisitIEN = 7, ProblemIEN = 101, PatientIEN = 42 };
            visitInstruction.Texts.AddRow("Rest");
            Assert.Equal(16, ProblemRepos.AddVisitInstruction(visitInstruction).Code);
            ProblemRepos.DeleteInstruction(InstructionType.VisitIns, 16);
            // The visit instruction header starts with 0, then visit 7, problem 101 and patient
            // 42. Its text lines travel as a list.
            Assert.Equal(new[] { "0^7^101^42^^ | [Rest ; ]" }, Server.Calls("BGOVVI SET"));
            Assert.Equal(new[] { "16" }, Server.Calls("BGOVVI DEL"));

            var obNote = new VisitInstruction(InstructionType.OBNote) { VisitIEN = 7, ProblemIEN = 101, PatientIEN = 42 };
            obNote.Texts.AddRow("Fundal height 30 cm");
            Assert.Equal(17, ProblemRepos.AddOBNote(obNote).Code);
            obNote.IEN = 17;
            ProblemRepos.SignOBNote(17);
            // DeleteOBNote takes the note object and sends its IEN 17.
            ProblemRepos.DeleteOBNote(obNote);
            Assert.Equal(new[] { "17 | 3" }, Server.Calls("BGOVOB SIGN"));
            Assert.Equal(new[] { "17" }, Server.Calls("BGOVOB DEL"));
        }

        [Fact]
        public void ACloneOfALockedVisitInstructionStaysLocked()
        {
            // The lock carries over to the clone, shown as status L, named Locked.
            var clone = new VisitInstruction { IEN = 14, IsLocked = true }.Clone();
            Assert.Equal("L", clone.Status);
            Assert.Equal("Locked", clone.StatusName);
        }

        [Fact]
        public void TheProblemDialogSignsItsCarePlansAndOBNotesUnderTheirOwnCodes()
        {
            Server.Context();
            Server.Replies("");
            var plan = new PlanningInstruction { IType = InstructionType.CarePlan, ProblemIEN = 101, IEN = 15, ProviderIEN = 3 };
            var obNote = new VisitInstruction(InstructionType.OBNote) { ProblemIEN = 101, IEN = 17, ProviderIEN = 3 };

            // as the dialog's Sign CP and Sign OB commands queue and sign them
            Signing.Enqueue(plan, 827);
            // Each item is queued under its own code, 827 for the plan and 828 for the OB note,
            // before it is signed. With empty replies both signings return true.
            Assert.True(Signing.Sign(plan));
            Signing.Enqueue(obNote, 828);
            Assert.True(Signing.Sign(obNote));
        }
    }
}
