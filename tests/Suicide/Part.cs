using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Timer = System.Windows.Forms.Timer;
using GalvoZa.BEH.ALVOVIK.SUICIDE;
using StandIn;
using Xunit;

namespace Tests.Suicide
{
    /// <summary>Runs the suicide forms part as the host does, on the test's own FileMan data, and drives its dialogs.</summary>
    internal static class Part
    {
        private static readonly List<Exception> Failures = new List<Exception>();
        private static readonly List<KeyValuePair<Type, Action<Form>>> Handlers = new List<KeyValuePair<Type, Action<Form>>>();
        private static readonly HashSet<Form> Handled = new HashSet<Form>();
        private static readonly List<Form> Hosts = new List<Form>();
        private static Timer _watch;

        /// <summary>
        /// Points the FileMan store at the test data (Suicide/fileman.txt) with these records of the
        /// forms file, and names the context's patient and user (no keys) as that data does.
        /// </summary>
        public static void Data(params string[] forms)
        {
            var path = Path.Combine(Path.GetTempPath(), "fileman-" + Guid.NewGuid().ToString("N") + ".txt");
            File.WriteAllText(path, File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Suicide", "fileman.txt")) + string.Join("\n", forms) + "\n");
            Environment.SetEnvironmentVariable("HOST_FILEMAN_DATA", path);
            HostContext.Patient.Name = "DEMO,PATIENT";
            HostContext.User.Name = "USER,DEMO";
            HostContext.User.Keys.Clear();
            Failures.Clear();
            Handlers.Clear();
            Handled.Clear();
            _watch?.Dispose();
            _watch = new Timer { Interval = 50 };
            _watch.Tick += (s, e) => Watch();
            _watch.Start();
        }

        /// <summary>A form of patient with its act on date (FileMan), by provider 4, act 2, created the same day, and more value lines.</summary>
        public static string Form(int ien, int patient, string date, params string[] more)
        {
            return string.Join("\n", new[] { "RECORD " + ien, ".01=CASE" + ien, ".03=4", ".04=" + patient, ".06=" + date, ".13=2", ".18=" + date }.Concat(more));
        }

        /// <summary>The list control in a host window: created, set to a mode, committed, then shown (its Load starts it).</summary>
        public static ctlSUICIDE_FORM Open(bool patientCentric = true)
        {
            var control = new ctlSUICIDE_FORM { Dock = DockStyle.Fill };
            if (!patientCentric)
                control.PatientCentric = false;
            // The focus starts on a box of the host's: Mono's DataGrid throws when an empty grid takes it.
            var host = new Form { Controls = { new TextBox { Dock = DockStyle.Top } } };
            host.ActiveControl = host.Controls[0];
            Hosts.Add(host);
            host.Controls.Add(control);
            control.Committed();
            host.Show();
            Application.DoEvents();
            return control;
        }

        /// <summary>The rows the list shows, "date of act|patient|provider|act", top down.</summary>
        public static string[] Rows(ctlSUICIDE_FORM control)
        {
            var view = Field<DataGrid>(control, "grdSuicide").DataSource as DataView;
            return view == null ? new string[0] : view.Cast<DataRowView>()
                .Select(r => ((DateTime)r["DATEOFACT"]).ToString("yyyy-MM-dd") + "|" + r["PATIENT"] + "|" + r["PROVIDER"] + "|" + r["ACT"]).ToArray();
        }

        /// <summary>Selects a row of the list as a click does.</summary>
        public static void Select(ctlSUICIDE_FORM control, int row)
        {
            var grid = Field<DataGrid>(control, "grdSuicide");
            grid.CurrentCell = new DataGridCell(row, 2);
            grid.Select(row);
        }

        public static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        /// <summary>Runs an event handler of the part (a button's Click) as the control would.</summary>
        public static void Click(object owner, string handler)
        {
            owner.GetType().GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(owner, new object[] { owner, EventArgs.Empty });
            Application.DoEvents();
        }

        /// <summary>Runs act on the next dialog of type T that opens, inside its modal loop; a failure hides it and is thrown by Check.</summary>
        public static void When<T>(Action<T> act) where T : Form
        {
            Handlers.Add(new KeyValuePair<Type, Action<Form>>(typeof(T), form => act((T)form)));
        }

        /// <summary>Answers the next message box of the part's own with answer, keeping its text in texts.</summary>
        public static void Answer(DialogResult answer, List<string> texts = null)
        {
            Handlers.Add(new KeyValuePair<Type, Action<Form>>(typeof(MessageBox).GetNestedType("MessageBoxForm", BindingFlags.NonPublic), form =>
            {
                texts?.Add(Text(form));
                form.DialogResult = answer;
            }));
        }

        private static string Text(Form box)
        {
            return box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(box) as string;
        }

        /// <summary>Hands the newest dialog to the first handler waiting for its type; a dialog no handler waits for is a failure, and is cancelled.</summary>
        private static void Watch()
        {
            var form = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible && f.Modal);
            if (form == null || Handled.Contains(form))
                return;
            var handler = Handlers.FirstOrDefault(h => h.Key.IsInstanceOfType(form));
            if (handler.Value == null)
            {
                Failures.Add(new InvalidOperationException("Unexpected dialog: " + (Text(form) ?? form.Text)));
                form.DialogResult = DialogResult.Cancel;
                return;
            }
            Handlers.Remove(handler);
            Handled.Add(form);
            // Run from the message loop rather than from this tick, so that the dialogs it opens are watched too.
            form.BeginInvoke((Action)(() =>
            {
                try
                {
                    handler.Value(form);
                }
                catch (Exception ex)
                {
                    Failures.Add(ex);
                    form.Hide();
                }
            }));
        }

        /// <summary>Ends a test (each test class calls it): stops watching for dialogs and closes the host windows.</summary>
        public static void Stop()
        {
            _watch?.Dispose();
            _watch = null;
            Handlers.Clear();
            foreach (var host in Hosts)
                host.Dispose();
            Hosts.Clear();
        }

        /// <summary>Throws what went wrong inside a dialog, and fails when a dialog waited for did not open.</summary>
        public static void Check()
        {
            Application.DoEvents();
            if (Failures.Count > 0)
                throw new AggregateException(Failures);
            Assert.Empty(Handlers.Select(h => h.Key.Name));
        }
    }
}
