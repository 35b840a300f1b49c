using System;
using System.Linq;
using GalvoZa.BEH.ALVOVIK.SUICIDE;
using StandIn;
using Tests.Support;
using Xunit;

namespace Tests.Suicide
{
    public class ListTests : IDisposable
    {
        public void Dispose() => Part.Stop();

        [Fact]
        public void PatientsFormsAreListedNewestFirstFiveAtMost()
        {
            Server.Replies("");
            Server.Context(patient: 42);
            // Six forms belong to patient 42 and one to patient 51. Only the newest five by date
            // of act are shown, so 3250102 (2025-01-02) drops out. Form 7 has provider 3, the
            // context's user, and form 2 has act 3, which reads as COMPLETED SUICIDE.
            Part.Data(Part.Form(1, 42, "3250105"), Part.Form(2, 42, "3250305", ".13=3"), Part.Form(3, 51, "3250306"), Part.Form(4, 42, "3250201"),
                Part.Form(5, 42, "3250401"), Part.Form(6, 42, "3250102"), Part.Form(7, 42, "3250501", ".03=3"));
            var control = Part.Open();
            Assert.Equal(new[]
            {
                "2025-05-01|DEMO,PATIENT|USER,DEMO|ATTEMPTED SUICIDE", "2025-04-01|DEMO,PATIENT|DOCTOR,ANNA|ATTEMPTED SUICIDE",
                "2025-03-05|DEMO,PATIENT|DOCTOR,ANNA|COMPLETED SUICIDE", "2025-02-01|DEMO,PATIENT|DOCTOR,ANNA|ATTEMPTED SUICIDE",
                "2025-01-05|DEMO,PATIENT|DOCTOR,ANNA|ATTEMPTED SUICIDE"
            }, Part.Rows(control));
            Assert.Empty(Dialogs.Shown);
        }
    
        /// <summary>Opens the list by date (the host's other mode) and displays January 2025.</summary>
        private static ctlSUICIDE_FORM January(params string[] keys)
        {
            Server.Replies("");
            Server.Context(patient: 42);
            // Only three forms fall in January 2025, and patient 77 is the sensitive one. The
            // dates 3241231 and 3250201 lie just outside the range.
            Part.Data(Part.Form(1, 42, "3250110"), Part.Form(2, 77, "3250115"), Part.Form(3, 51, "3250131"), Part.Form(4, 42, "3241231"), Part.Form(5, 51, "3250201"));
            // Keys are added after Part.Data, which clears them.
            HostContext.User.Keys.AddRange(keys);
            var control = Part.Open(patientCentric: false);
            Part.Field<System.Windows.Forms.DateTimePicker>(control, "dtpStartDate").Value = new DateTime(2025, 1, 1);
            Part.Field<System.Windows.Forms.DateTimePicker>(control, "dtpEndDate").Value = new DateTime(2025, 1, 31);
            Part.Click(control, "btnDisplay_Click");
            return control;
        }

        [Fact]
        public void DateRangeListsFormsBetweenTheDatesWithoutSensitivePatients()
        {
            var control = January();
            // Without any key, patient 77's form of 2025-01-15 is left out.
            Assert.Equal(new[] { "2025-01-10|DEMO,PATIENT|DOCTOR,ANNA|ATTEMPTED SUICIDE", "2025-01-31|SAMPLE,OTHER|DOCTOR,ANNA|ATTEMPTED SUICIDE" }, Part.Rows(control));
        }
    
        [Theory]
        [InlineData("DG SECURITY OFFICER")]
        [InlineData("DG RECORD ACCESS")]
        [InlineData("DG SENSITIVITY")]
        public void SensitivePatientsAreListedForHoldersOfAKey(string key)
        {
            // Only date and patient are compared, and any one of these keys brings the sensitive
            // form back.
            Assert.Equal(new[] { "2025-01-10|DEMO,PATIENT", "2025-01-15|SENSITIVE,PATIENT", "2025-01-31|SAMPLE,OTHER" },
                Part.Rows(January(key)).Select(r => string.Join("|", r.Split('|').Take(2))));
        }

        [Fact]
        public void RowsAreStillSelectedAfterTheGridChangedCellWhileEmpty()
        {
            var control = January();
            // An all-2024 range lists nothing, so the grid is empty when its current cell changes.
            Part.Field<System.Windows.Forms.DateTimePicker>(control, "dtpStartDate").Value = new DateTime(2024, 1, 1);
            Part.Field<System.Windows.Forms.DateTimePicker>(control, "dtpEndDate").Value = new DateTime(2024, 1, 31);
            Part.Click(control, "btnDisplay_Click");
            Part.Click(control, "grdSuicide_CurrentCellChanged");
            // The start stays at 2024-01-01, so this display also takes in the 2024-12-31 form and
            // the grid has rows again.
            Part.Field<System.Windows.Forms.DateTimePicker>(control, "dtpEndDate").Value = new DateTime(2025, 1, 31);
            Part.Click(control, "btnDisplay_Click");
            var grid = Part.Field<System.Windows.Forms.DataGrid>(control, "grdSuicide");
            grid.CurrentCell = new System.Windows.Forms.DataGridCell(1, 2);
            Assert.True(grid.IsSelected(1));
        }

        [Fact]
        public void WithoutAPatientNothingIsListedOrAdded()
        {
            Server.Replies("");
            // Patient handle 0 means no patient, so even form 1 of patient 42 is not listed.
            Server.Context(patient: 0);
            Part.Data(Part.Form(1, 42, "3250105"));
            var control = Part.Open();
            Assert.Empty(Part.Rows(control));
            Assert.False(Part.Field<System.Windows.Forms.Button>(control, "btnAdd").Visible);
            Assert.Equal("(No patient selected)", Part.Field<System.Windows.Forms.Label>(control, "lblMode").Text);
        }
    }
}
