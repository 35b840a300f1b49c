/*
 * Drives the form dialog and its list control end to end against seeded stored forms, then reads
 * fields straight from the database library to check what was saved. Part.Data seeds the stored
 * forms and Part.Open shows the list control. Part.When sets a handler for a dialog of the given
 * type before the click that opens it, and Part.Check runs after each click. The helpers find
 * controls by name, choose combo entries, pick chooser rows and fill the fields a complete form
 * needs. The tests cover adding, editing, delete rights, printing and picking values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using GalvoZa.BEH;
using GalvoZa.BEH.ALVOVIK.SUICIDE;
using IServer = IHSCMDAOLib.IServer;
using MFile = IHSCMDAOLib.MFile;
using ServerClass = IHSCMDAOLib.ServerClass;
using MSC.VC.Common;
using StandIn;
using Tests.Support;
using Xunit;

namespace Tests.Suicide
{
    public partial class FormTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test and disposes it, so Part is stopped after every
        /// test.
        /// </summary>
        public void Dispose() => Part.Stop();

        /// <summary>
        /// Searches all nested controls and takes the first match; a name not found fails with an
        /// index error.
        /// </summary>
        private static T Get<T>(Form form, string name) where T : Control => (T)form.Controls.Find(name, true)[0];

        private static void Choose(Form form, string combo, string text)
        {
            var box = Get<ComboBox>(form, combo);
            // IndexOf gives -1 for text that is not offered, which the assert turns into a
            // readable failure.
            box.SelectedIndex = box.Items.IndexOf(text);
            Assert.True(box.SelectedIndex >= 0, text + " is not offered in " + combo);
        }

        /// <summary>Picks name in the chooser that a data selector's button or a list's Add button opens.</summary>
        private static void Pick(Control opener, params string[] names)
        {
            // The handler goes in before the click below, because that click opens the chooser; it
            // selects every row whose second column is one of names, then presses OK.
            Part.When<frmMChooser>(chooser =>
            {
                var list = chooser.Controls.OfType<ListView>().Single();
                foreach (var item in list.Items.Cast<ListViewItem>().Where(i => names.Contains(i.SubItems[1].Text)))
                    item.Selected = true;
                chooser.Controls.OfType<Button>().First(b => b.Text == "OK").PerformClick();
            });
            (opener as Button ?? opener.Controls.OfType<Button>().Single()).PerformClick();
        }

        /// <summary>Fills every field a complete form needs.</summary>
        private static void Complete(frmSuicideInfo form)
        {
            Get<TextBox>(form, "txtCaseNumber").Text = "LOCAL-9";
            Get<CtlMaskedDatePicker>(form, "mdpDateOfAct").DateValue = new DateTime(2025, 6, 1);
            Choose(form, "cboRelationshipStatus", "MARRIED");
            Choose(form, "cboEmploymentStatus", "STUDENT");
            Choose(form, "cboEducation", "COLLEGE GRADUATE");
            Choose(form, "cboSelfDestructiveAct", "ATTEMPTED SUICIDE");
            Choose(form, "cboPreviousAttempts", "ONE");
            Choose(form, "cboLocationOfAct", "HOME");
            Choose(form, "cboLethality", "HIGH");
            Pick(Get<ctlDataSelector>(form, "cdsCommunity"), "GALLUP");
            Pick(Get<ctlDataSelector>(form, "cdsDisposition"), "HOSPITALIZED");
            Get<CheckBox>(form, "chkMethodHanging").Checked = true;
            Get<CheckBox>(form, "chkMethodOther").Checked = true;
            Get<TextBox>(form, "txtMethodOther").Text = "BURNING";
            Get<CheckBox>(form, "chkSANone").Checked = true;
            Get<CheckBox>(form, "chkCFFinancial").Checked = true;
            Get<CheckBox>(form, "chkCFLegal").Checked = true;
            Get<TextBox>(form, "txtNarrative").Text = "First line\r\nSecond line";
        }

        /// <summary>The values of a field of stored form ien: internal values, those of a multiple joined by "^".</summary>
        private static string Stored(int ien, string field)
        {
            // Reads through the database library rather than the form, so the assertions see what
            // was actually stored.
            IServer server = new ServerClass();
            Assert.True(server.Connect());
            var file = (MFile)server.CreateFileObject();
            file.File = "MHSS SUICIDE FORMS";
            file.IEN = ien.ToString();
            file.set_Field("F", field);
            Assert.True(file.OpenFile());
            // A missing record, as after a delete, gives null.
            if (file.RecordCount == 0)
                return null;
            // For a multiple, CreateFieldSet gives the entry count and entries 1 to n are joined
            // with "^"; otherwise the single value is returned.
            return field.Contains("!") ? string.Join("^", Enumerable.Range(1, file.CreateFieldSet("F-P")).Select(file.get_FieldSetVal)) : file.get_Value("F-P");
        }

        [Fact]
        public void AddedFormIsSavedAndListed()
        {
            Server.Replies("");
            Server.Context(patient: 42, site: 1);
            // One form, ien 1, is already stored, so the added form becomes ien 2.
            Part.Data(Part.Form(1, 42, "3250105"));
            var control = Part.Open();
            Part.When<frmSuicideInfo>(form =>
            {
                Assert.Equal("USER,DEMO", Get<ctlDataSelector>(form, "cdsProvider").Text);
                Complete(form);
                Get<Button>(form, "btnSave").PerformClick();
            });
            // The dialog handler was set above because this click opens the dialog.
            Part.Click(control, "btnAdd_Click");
            Part.Check();
            // Rows list the newest act date first.
            Assert.Equal(new[] { "2025-06-01|DEMO,PATIENT|USER,DEMO|ATTEMPTED SUICIDE", "2025-01-05|DEMO,PATIENT|DOCTOR,ANNA|ATTEMPTED SUICIDE" }, Part.Rows(control));
            // .01 joins a six-digit prefix, the act date as MMDDYYYY and patient 42 padded to ten
            // digits.
            Assert.Equal("505901" + "06012025" + "0000000042", Stored(2, ".01"));
            // .06 holds the act date as the FileMan value 3250601, and .18 holds today's date.
            Assert.Equal(new[] { "LOCAL-9", "3", "42", "4", "3250601", "2", "2", "4", "2", "1", "1", "3", "1", "1", DateFunctions.DateToFMDateStr(DateTime.Today) },
                new[] { ".02", ".03", ".04", ".05", ".06", ".07", ".08", ".11", ".13", ".14", ".15", ".24", ".25", ".26", ".18" }.Select(f => Stored(2, f)));
            Assert.Equal("2^8", Stored(2, "1101!.01"));
            // The other text rides on the second method entry, so the first piece is empty.
            Assert.Equal("^BURNING", Stored(2, "1101!.02"));
            Assert.Equal("8^11", Stored(2, "1301!.01"));
            Assert.Equal("First line^Second line", Stored(2, "4100!.01"));
        }
    
        /// <summary>A stored form with every part filled: two methods, overdose drugs, substances, other texts, narrative.</summary>
        private static readonly string Full = Part.Form(9, 42, "3250110", ".02=OLD-LOCAL", ".05=3", ".07=1", ".08=5", ".11=1", ".12=10", ".14=1", ".15=7",
            "1401=FRIEND'S HOUSE", ".24=1", ".25=5", "1402=SAFETY PLAN", ".26=2", "1101!.01[1]=2", "1101!.01[2]=7", "1101!1101!.01[2,1]=1",
            "1101!1101!.02[2,1]=ACETAMINOPHEN", "1101!1101!.01[2,2]=6", "1101!1101!.02[2,2]=LITHIUM", "1301!.01[1]=8", "1301!.01[2]=13",
            "1301!.02[2]=LOST HOUSING", "1501!.01[1]=1", "1501!.02[1]=ALCOHOL", "1501!.01[2]=7", "1501!.02[2]=KAVA", "4100!.01[1]=Line one", "4100!.01[2]=Line two");

        /// <summary>
        /// Pairs the third and sixth columns of each row.
        /// </summary>
        private static string[] Rows(ListView list) => list.Items.Cast<ListViewItem>().Select(i => i.SubItems[2].Text + "|" + i.SubItems[5].Text).ToArray();

        /// <summary>Opens the first form of the list for editing and runs act in its dialog.</summary>
        private static ctlSUICIDE_FORM Edit(Action<frmSuicideInfo> act)
        {
            var control = Part.Open();
            Part.Select(control, 0);
            Part.When(act);
            Part.Click(control, "btnEdit_Click");
            Part.Check();
            return control;
        }

        [Fact]
        public void EditedFormShowsWhatIsStoredAndSavesTheChanges()
        {
            // The FORMIENS reply answers the calls for form 9, and its .03, .07 and .25 values are
            // what the save stores below.
            Server.Replies("== BEHOAMH FORMIENS ?? 9\n.03:4^.07:1^.25:5\n");
            Server.Context(patient: 42);
            Part.Data(Full);
            var control = Edit(form =>
            {
                Assert.Equal(new[] { "OLD-LOCAL", "DOCTOR,ANNA", "ALBUQUERQUE", "OTHER", "SAFETY PLAN", "LESS THAN 12 YEARS", "10", "OTHER", "FRIEND'S HOUSE", "Line one\r\nLine two" },
                    new[] { "txtCaseNumber", "cdsProvider", "cdsCommunity", "cdsDisposition", "txtDisposition2", "cboEducation", "txtEduOther", "cboLocationOfAct", "txtActLocation", "txtNarrative" }
                        .Select(n => form.Controls.Find(n, true)[0].Text));
                Assert.Equal(new DateTime(2025, 1, 10), Get<CtlMaskedDatePicker>(form, "mdpDateOfAct").DateValue);
                Assert.Equal(new[] { "chkMethodHanging", "chkMethodOverdose", "chkSAAlcoholAndDrugs", "chkCFFinancial", "chkCFOther" },
                    form.Controls.Find("tabSuicide", false)[0].Controls.Cast<Control>().SelectMany(p => p.Controls.OfType<CheckBox>()).Where(c => c.Checked).Select(c => c.Name));
                Assert.Equal("LOST HOUSING", Get<TextBox>(form, "txtCFOther").Text);
                // Of the two nested overdose drugs, only the OTHER PRESCRIPTION DRUG entry shows
                // its text.
                Assert.Equal(new[] { "ACETAMINOPHEN|", "OTHER PRESCRIPTION DRUG|LITHIUM" }, Rows(Get<ListView>(form, "lvODUsing")));
                Assert.Equal(new[] { "ALCOHOL|", "OTHER|KAVA" }, Rows(Get<ListView>(form, "lvSASubstances")));
                Get<TextBox>(form, "txtCaseNumber").Text = "NEW-LOCAL";
                Get<CheckBox>(form, "chkCFLegal").Checked = true;
                Get<Button>(form, "btnSave").PerformClick();
            });
            Assert.Equal(new[] { "2025-01-10|DEMO,PATIENT|DOCTOR,ANNA|ATTEMPTED SUICIDE" }, Part.Rows(control));
            // Checking legal puts 11 between the stored 8 and 13, and LOST HOUSING stays with 13
            // as the third entry.
            Assert.Equal(new[] { "NEW-LOCAL", "4", "1", "5", "SAFETY PLAN", "FRIEND'S HOUSE", "2^7", "1^6", "ACETAMINOPHEN^LITHIUM", "8^11^13", "^^LOST HOUSING", "1^7", "ALCOHOL^KAVA" },
                new[] { ".02", ".03", ".07", ".25", "1402", "1401", "1101!.01", "1101!1101!.01", "1101!1101!.02", "1301!.01", "1301!.02", "1501!.01", "1501!.02" }.Select(f => Stored(9, f)));
            Assert.Equal(new[] { "9", "9", "9" }, Server.Calls("BEHOAMH FORMIENS"));
        }

        [Fact]
        public void FormIsDeletedOnlyByAHolderOfTheKey()
        {
            Server.Replies("");
            Server.Context(patient: 42);
            Part.Data(Part.Form(9, 42, "3250110"));
            Edit(form =>
            {
                // Without the delete key the button is hidden.
                Assert.False(Get<Button>(form, "btnDelete").Visible);
                Get<Button>(form, "btnExit").PerformClick();
            });
            HostContext.User.Keys.Add("APCDZ SUICIDE FORM DELETE");
            var texts = new List<string>();
            var control = Edit(form =>
            {
                // The confirmation is answered Yes and its text collected before Delete is
                // clicked.
                Part.Answer(DialogResult.Yes, texts);
                Get<Button>(form, "btnDelete").PerformClick();
            });
            Assert.Equal(new[] { "Really delete the displayed suicide form?" }, texts);
            // After the delete the list's window is enabled again, the list is empty and the
            // record is gone.
            Assert.True(control.FindForm().Enabled);
            Assert.Empty(Part.Rows(control));
            Assert.Null(Stored(9, ".01"));
        }

        [Fact]
        public void PrintShowsTheServersTextOfTheForm()
        {
            Server.Replies("== AMHBH SUICIDE FORM DSP ?? 9\nHEADER LINE\nDATE OF ACT: JAN 10, 2025\n\nMETHOD: HANGING\n");
            Server.Context(patient: 42);
            Part.Data(Part.Form(9, 42, "3250110"));
            Edit(form =>
            {
                Get<Button>(form, "btnPrint").PerformClick();
                Get<Button>(form, "btnExit").PerformClick();
            });
            Assert.Equal(new[] { "9" }, Server.Calls("AMHBH SUICIDE FORM DSP"));
            var shown = Assert.Single(Dialogs.Shown);
            Assert.StartsWith("IHS STANDARD SUICIDE FORM: ", shown);
            Assert.Contains("*** CONFIDENTIAL PATIENT INFORMATION ***", shown);
            // After a rule of 80 underscores, the server's lines follow with "\r\n" endings and
            // without the blank reply line.
            Assert.EndsWith(new string('_', 80) + "\r\nDATE OF ACT: JAN 10, 2025\r\nMETHOD: HANGING\r\n", shown);
        }

        [Fact]
        public void ValuesArePickedInTheForm()
        {
            Server.Replies("");
            Server.Context(patient: 42, site: 1);
            // With no stored forms, the new form becomes ien 1.
            Part.Data();
            var control = Part.Open();
            Part.When<frmSuicideInfo>(form =>
            {
                Complete(form);
                Pick(Get<ctlDataSelector>(form, "cdsProvider"), "COUNSELOR,BEN");
                Pick(Get<ctlDataSelector>(form, "cdsDisposition"), "OTHER");
                Assert.True(Get<TextBox>(form, "txtDisposition2").Visible);
                Get<TextBox>(form, "txtDisposition2").Text = "SHELTER";
                Get<CheckBox>(form, "chkMethodOverdose").Checked = true;
                // Choosing OTHER PRESCRIPTION DRUG opens a free-text prompt, so its handler goes
                // in first, and the typed LITHIUM becomes the second drug name.
                Part.When<frmInputFreeText>(input =>
                {
                    input.Controls.OfType<TextBox>().Single().Text = "LITHIUM";
                    input.Controls.OfType<Button>().First(b => b.Text == "OK").PerformClick();
                });
                Pick(Get<Button>(form, "btnODUsingAdd"), "ACETAMINOPHEN", "OTHER PRESCRIPTION DRUG");
                Get<TabControl>(form, "tabSuicide").SelectedIndex = 1;
                Get<CheckBox>(form, "chkSAAlcoholAndDrugs").Checked = true;
                Pick(Get<Button>(form, "btnSAAdd"), "ALCOHOL");
                Get<TabControl>(form, "tabSuicide").SelectedIndex = 3;
                Get<TextBox>(form, "txtNarrative").Text = "Patient recieved care";
                Get<Button>(form, "btnSpellCheckNarrative").PerformClick();
                // The spell check replaces the misspelled word in place.
                Assert.Equal("Patient received care", Get<TextBox>(form, "txtNarrative").Text);
                Get<Button>(form, "btnSave").PerformClick();
            });
            Part.Click(control, "btnAdd_Click");
            Part.Check();
            // Checking overdose adds method 7 after the 2 and 8 set by Complete.
            Assert.Equal(new[] { "5", "5", "SHELTER", "2^8^7", "1^6", "ACETAMINOPHEN^LITHIUM", "2", "1", "Patient received care" },
                new[] { ".03", ".25", "1402", "1101!.01", "1101!1101!.01", "1101!1101!.02", ".26", "1501!.01", "4100!.01" }.Select(f => Stored(1, f)));
        }
    }
}
