/*
 * Tests the checks the suicide form makes before saving, its case number and its code-set choices.
 * Faults holds one break each, applied to a form Complete has filled. Add queues a handler for the
 * next frmSuicideInfo and clicks Add. The handler then runs inside the form's modal loop, queues
 * message-box answers, fills the form and saves, and each test reads the collected messages and
 * record 1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using GalvoZa.BEH;
using GalvoZa.BEH.ALVOVIK.SUICIDE;
using MSC.VC.Common;
using StandIn;
using Tests.Support;
using Xunit;

namespace Tests.Suicide
{
    /// <summary>The rules the form's jobs rest on: its checks before saving, the case number and the code sets.</summary>
    public partial class FormTests
    {
        private static readonly Dictionary<string, Action<frmSuicideInfo>> Faults = new Dictionary<string, Action<frmSuicideInfo>>
        {
            ["no provider"] = form => Get<ctlDataSelector>(form, "cdsProvider").Clear(),
            ["no date"] = form => Get<CtlMaskedDatePicker>(form, "mdpDateOfAct").ClearDate(),
            ["grade 12"] = form =>
            {
                // LESS THAN 12 YEARS wants a grade from 1 to 11, so 12 is refused.
                Choose(form, "cboEducation", "LESS THAN 12 YEARS");
                Get<TextBox>(form, "txtEduOther").Text = "12";
            },
            ["other location without text"] = form => Choose(form, "cboLocationOfAct", "OTHER"),
            ["overdose without drugs"] = form => Get<CheckBox>(form, "chkMethodOverdose").Checked = true,
            ["no method"] = form => Get<CheckBox>(form, "chkMethodHanging").Checked = Get<CheckBox>(form, "chkMethodOther").Checked = false
        };

        /// <summary>Opens a new form, lets act fill it and save, and leaves it when it stays open; the messages shown on the way.</summary>
        private static List<string> Add(Action<frmSuicideInfo> act, params DialogResult[] answers)
        {
            var texts = new List<string>();
            var control = Part.Open();
            Part.When<frmSuicideInfo>(form =>
            {
                // Answers are queued before saving because the save's message boxes open inside
                // it. All message boxes share one type, so they are answered in the order queued.
                foreach (var answer in answers)
                    Part.Answer(answer, texts);
                act(form);
                Get<Button>(form, "btnSave").PerformClick();
                if (!form.Visible)
                    return;
                // If the form is still open, Exit asks whether to lose the data. The answer is
                // Yes, so the form closes and its modal loop ends.
                Part.Answer(DialogResult.Yes, texts);
                Get<Button>(form, "btnExit").PerformClick();
            });
            Part.Click(control, "btnAdd_Click");
            // Check rethrows failures from inside the dialog and fails if a queued answer went
            // unused. Each test must therefore queue exactly as many answers as messages appear.
            Part.Check();
            return texts;
        }

        [Theory]
        [InlineData("no provider", "Provider is required")]
        [InlineData("no date", "Date of act is required")]
        [InlineData("grade 12", "Highest grade completed must be a numeric value between 1 and 11")]
        [InlineData("other location without text", "When the Location of OTHER is selected, you must enter a text description of the location")]
        [InlineData("overdose without drugs", "You have selected 'Overdose' as a method.  When 'Overdose' is selected, you must list the Substance Used to overdose.")]
        [InlineData("no method", "All of the fields on the Suicide Report Form")]
        public void SaveStopsAtAFaultOfTheForm(string fault, string message)
        {
            Server.Replies("");
            Server.Context(patient: 42, site: 1);
            Part.Data();
            // The fault's message is answered No, then the closing prompt Yes, so record 1 never
            // gets a case number.
            var texts = Add(form =>
            {
                Complete(form);
                Faults[fault](form);
            }, DialogResult.No);
            Assert.StartsWith(message, texts[0]);
            Assert.Equal("Are you sure you want to lose the data by closing the form?", texts[1]);
            Assert.Null(Stored(1, ".01"));
        }

        [Fact]
        public void IncompleteFormIsSavedWhenTheUserSaysSo()
        {
            Server.Replies("");
            Server.Context(patient: 42, site: 1);
            Part.Data();
            // Only the date is filled. Yes to the incomplete-form message saves anyway, storing
            // provider 3 (the context's user), date 3250203 for 2025-02-03 and no act.
            var texts = Add(form => Get<CtlMaskedDatePicker>(form, "mdpDateOfAct").DateValue = new DateTime(2025, 2, 3), DialogResult.Yes);
            Assert.StartsWith("All of the fields on the Suicide Report Form", Assert.Single(texts));
            Assert.Equal(new[] { "3", "3250203", "" }, new[] { ".03", ".06", ".13" }.Select(f => Stored(1, f)));
        }

        [Fact]
        public void CaseNumberNeedsTheFacilityCodeOfTheSite()
        {
            Server.Replies("");
            // With site 2 the location ID is unset, so the case number fails. The host's dialogs
            // show that error, and Add answers only the closing prompt.
            Server.Context(patient: 42, site: 2);
            Part.Data();
            Add(Complete);
            Assert.Contains("Error: Case number generation failed because the location ID in the site context was not set", Dialogs.Shown);
            Assert.Null(Stored(1, ".01"));
        }

        [Fact]
        public void FormStaysOpenWhenTheServerRefusesAValue()
        {
            Server.Replies("");
            // User 8 is refused for field .03. The error is answered OK and the form is then
            // closed through its prompt.
            Server.Context(patient: 42, user: 8, site: 1);
            Part.Data();
            var texts = Add(Complete, DialogResult.OK);
            Assert.Equal(new[] { "Error adding the Substance Used nodes: The value '8' is not valid for field .03", "Are you sure you want to lose the data by closing the form?" }, texts);
        }

        [Fact]
        public void CodeSetsOfTheFormsFileAreTheChoices()
        {
            Server.Replies("");
            Server.Context(patient: 42, site: 1);
            Part.Data();
            Add(form =>
            {
                Assert.Equal(new[] { "NONE", "ONE", "TWO TO FIVE", "MORE THAN FIVE", "UNKNOWN" }, Get<ComboBox>(form, "cboPreviousAttempts").Items.Cast<string>());
                Assert.Equal(new[] { "LOW", "MODERATE", "HIGH", "UNKNOWN" }, Get<ComboBox>(form, "cboLethality").Items.Cast<string>());
                // The choices are stored as codes: UNKNOWN as U in .24, and TWO TO FIVE as 2 in
                // .14.
                Choose(form, "cboLethality", "UNKNOWN");
                Choose(form, "cboPreviousAttempts", "TWO TO FIVE");
            }, DialogResult.Yes);
            Assert.Equal(new[] { "U", "2" }, new[] { ".24", ".14" }.Select(f => Stored(1, f)));

            // Pointing the store at a missing file leaves the code sets undefined, so the control
            // reports it and lists nothing.
            Environment.SetEnvironmentVariable("HOST_FILEMAN_DATA", "/nonexistent/fileman.txt");
            Dialogs.Shown.Clear();
            Assert.Empty(Part.Rows(Part.Open()));
            Assert.Contains("IHS_BEH_SUICDE_CONTROLS_SUICIDE_FORM: Unable to define codesets", Dialogs.Shown);
        }
    }
}
