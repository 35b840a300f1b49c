using System;
using System.Windows.Forms;
using bgoEyeExam;
using MSC.VC.Common;
using StandIn;
using Tests.Support;
using Xunit;

namespace Tests.EyeExam
{
    public class EyeExamTests
    {
        /// <summary>Opens the dialog as the host does, lets act type and save, and closes it with Cancel if it stayed open.</summary>
        private static DialogResult Run(Action<frmEyeExam> act)
        {
            using (var form = new frmEyeExam())
            {
                var stayedOpen = false;
                Exception failure = null;
                // act runs while the dialog is visible, inside ShowDialog's loop.
                form.Shown += (s, e) =>
                {
                    try
                    {
                        act(form);
                    }
                    catch (Exception ex)
                    {
                        // An exception is kept and rethrown after ShowDialog returns, so a failed
                        // assertion inside the dialog fails the test.
                        failure = ex;
                    }
                    // This is queued after act. If act's Save or Cancel already closed the dialog,
                    // Visible is false and the real result stands.
                    form.BeginInvoke((Action)(() =>
                    {
                        if (form.Visible)
                        {
                            stayedOpen = true;
                            form.DialogResult = DialogResult.Cancel;
                        }
                    }));
                };
                var result = form.ShowDialog();
                if (failure != null)
                    throw new Exception("In the dialog: " + failure.Message, failure);
                // None marks a dialog that act left open, for example after a refused save.
                return stayedOpen ? DialogResult.None : result;
            }
        }

        /// <summary>
        /// The search includes nested containers. A missing name throws because the array is empty.
        /// </summary>
        private static Control Field(Form form, string name) => form.Controls.Find(name, true)[0];

        /// <summary>Types a value into a field and leaves it for the Cancel button: says whether the field let go.</summary>
        private static bool Enter(frmEyeExam form, string name, string value)
        {
            var field = Field(form, name);
            field.Focus();
            field.Text = value;
            // Moving focus to Cancel runs the field's validation. A rejected value keeps the
            // focus, so Focused tells whether the value passed.
            form.btnCancel.Focus();
            return !field.Focused;
        }

        [Fact]
        public void EnteredPrescriptionIsCheckedAndSaved()
        {
            // Empty replies to VAL and SET are taken as acceptance.
            Server.Replies("== BGOVEYE1 VAL\n== BGOVEYE SET\n");
            Server.Context();
            var result = Run(form =>
            {
                Assert.True(Enter(form, "txtRSphere", "+2.5"));
                Assert.True(Enter(form, "txtLSphere", "-1"));
                Assert.True(Enter(form, "txtPDNear", "60"));
                // The accepted sphere is shown with two decimals.
                Assert.Equal("+2.50", Field(form, "txtRSphere").Text);
                form.btnSave.PerformClick();
            });
            Assert.Equal(DialogResult.OK, result);
            // Each entered field is checked once as NAME^value, using the formatted value, so -1
            // goes as -1.00.
            Assert.Equal(new[] { "R SPHERE^+2.50", "L SPHERE^-1.00", "PD NEAR^60" }, Server.Calls("BGOVEYE1 VAL"));
            var today = DateFunctions.DateToFMDateStr(DateTime.Today);
            // The single record carries today's date in FileMan form, the left eye's values before
            // the right eye's, the PD near value and a "Full Time Use" text that the test never
            // typed.
            Assert.Equal(new[] { "[^42^7^3^" + today + "^1^^0 ; -1.00^^^^^^^ ; +2.50^^^^^^^ ; N^60^^^ ; Full Time Use~]" }, Server.Calls("BGOVEYE SET"));
        }

        [Fact]
        public void ServerRejectionKeepsTheFieldAndASaveErrorKeepsTheDialog()
        {
            // The ?? line scripts a reply for the VAL call with AXIS^0. A -1^text reply is a
            // rejection, both from VAL and from SET.
            Server.Replies("== BGOVEYE1 VAL ?? AXIS^0\n-1^Axis must be between 1 and 180\n== BGOVEYE SET\n-1^Visit is locked\n");
            Server.Context();
            var result = Run(form =>
            {
                // The server's rejection is shown as an invalid-entry message, and the field keeps
                // the focus.
                Assert.False(Enter(form, "txtRAxis", "0"));
                Assert.Contains("Invalid Entry of R AXIS = 0: Axis must be between 1 and 180", Dialogs.Shown);
                // Clearing the field lets Save reach SET. Its locked-visit rejection leaves the
                // dialog open.
                Field(form, "txtRAxis").Text = "";
                form.btnSave.PerformClick();
            });
            Assert.Equal(DialogResult.None, result);
            Assert.Contains("Invalid value: Visit is locked", Dialogs.Shown);
        }

        [Theory]
        [InlineData(0, true)]
        [InlineData(42, false)]
        public void SaveNeedsAPatientAndAPreparedEncounter(int patient, bool prepared)
        {
            Server.Replies("");
            Server.Context(patient);
            HostContext.Encounter.Prepared = prepared;
            // In both cases, patient 0 or an unprepared encounter, Save makes no SET call and
            // leaves the dialog open.
            Assert.Equal(DialogResult.None, Run(form => form.btnSave.PerformClick()));
            Assert.Empty(Server.Calls("BGOVEYE SET"));
        }

        [Fact]
        public void CancelSavesNothing()
        {
            Server.Replies("");
            Server.Context();
            Assert.Equal(DialogResult.Cancel, Run(form => form.btnCancel.PerformClick()));
            Assert.Empty(Server.Calls("BGOVEYE SET"));
        }

        [Fact]
        public void PdMismatchesAreAskedAbout()
        {
            Server.Replies("");
            Server.Context();
            // The host's question dialog answers from HOST_DIALOG_ANSWER.
            Environment.SetEnvironmentVariable("HOST_DIALOG_ANSWER", "no");
            var result = Run(form =>
            {
                // A left PD with no right PD raises a question. Answered no, it stops the save.
                Field(form, "txtPDLeft").Text = "30";
                form.btnSave.PerformClick();
            });
            Assert.Equal(DialogResult.None, result);
            Assert.Contains(Dialogs.Shown, m => m.Contains("PD Right and PD Left are not both be defined."));
            Environment.SetEnvironmentVariable("HOST_DIALOG_ANSWER", "yes");
            result = Run(form =>
            {
                // A near PD of 64 above a distance PD of 62 raises the other question. Answered
                // yes, the save ends with OK.
                Field(form, "txtPDNear").Text = "64";
                Field(form, "txtPDDist").Text = "62";
                form.btnSave.PerformClick();
            });
            Assert.Equal(DialogResult.OK, result);
            Assert.Contains(Dialogs.Shown, m => m.Contains("PD Near is greater than PD Distance."));
        }

        /// <summary>
        /// A sphere needs a sign or "plano", which is upper-cased, and +1.30 is refused. An axis
        /// must be whole, so 090 becomes 90. A reading value gets two decimals, a PD distance is
        /// rounded (62.4 to 62), and a refused value stays as typed.
        /// </summary>
        [Theory]
        [InlineData("txtRSphere", "2.50", false, "2.50")]
        [InlineData("txtRSphere", "+1.30", false, "+1.30")]
        [InlineData("txtRSphere", "plano", true, "PLANO")]
        [InlineData("txtLCylinder", "-0.75", true, "-0.75")]
        [InlineData("txtLAxis", "90.5", false, "90.5")]
        [InlineData("txtLAxis", "090", true, "90")]
        [InlineData("cboRPrismH", "1.25", false, "1.25")]
        [InlineData("txtRReading", "2", true, "2.00")]
        [InlineData("txtPDDist", "62.4", true, "62")]
        public void FieldsAreCheckedByTheirRules(string field, string typed, bool valid, string shown)
        {
            Server.Replies("");
            Server.Context();
            Run(form =>
            {
                Assert.Equal(valid, Enter(form, field, typed));
                Assert.Equal(shown, Field(form, field).Text);
            });
        }

        [Fact]
        public void APrismNeedsItsBaseDirection()
        {
            Server.Replies("");
            Server.Context();
            Run(form =>
            {
                // Prism 1 is shown as 1.0 and passes alone, but ValidateChildren fails until R
                // BASE H has a direction.
                Assert.True(Enter(form, "cboRPrismH", "1"));
                Assert.Equal("1.0", Field(form, "cboRPrismH").Text);
                Assert.False(form.ValidateChildren());
                Assert.Contains(Dialogs.Shown, m => m.Contains("R BASE H must have a value."));
                Assert.True(Enter(form, "cboRPrismHD", "BI"));
            });
        }
    }
}
