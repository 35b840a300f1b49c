// Stand-in for the host program: it reads the context from its settings file, shows each control
// part in a tab as the host creates it by ProgId, tells it (and the objects it registers) the
// encounter and patient are committed, and offers the dialogs the host opens. The calls the parts
// make are listed in the "Call log" tab.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using StandIn;

namespace StandIn.Host
{
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            var settings = Environment.GetEnvironmentVariable("HOST_CONTEXT");
            HostContext.Load(string.IsNullOrEmpty(settings) ? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "context.ini") : settings);
            Application.EnableVisualStyles();
            // A part whose click needs what this machine lacks (WPF under Mono): say so and go on.
            Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
            Application.ThreadException += (s, e) =>
            {
                var inner = e.Exception.GetBaseException();
                Dialogs.Show(inner.GetType().Name + ": " + inner.Message, "Host", MessageBoxButtons.OK, MessageBoxIcon.Error);
            };
            Application.Run(new MainForm());
        }
    }

    public class MainForm : Form
    {
        private readonly TabControl _tabs = new TabControl { Dock = DockStyle.Fill };
        private readonly TextBox _log = new TextBox { Dock = DockStyle.Fill, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, WordWrap = false };
        private readonly TextBox _tags = new TextBox { Width = 420, Text = "SYSTEM=MEDLINEPLUS^TYPE=ICD^CODE=E11.9^NAME=Type 2 diabetes^TEXT=" };
        private readonly TextBox _url = new TextBox { Width = 420, ReadOnly = true };
        private int _logged;

        public MainForm()
        {
            Text = "Host - " + HostContext.Patient.Name + " (" + HostContext.Patient.Handle + ")";
            Size = new Size(1100, 750);
            var bar = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
            bar.Controls.Add(Button("New Eye Exam", (s, e) => new bgoEyeExam.frmEyeExam().ShowDialog(this)));
            bar.Controls.Add(Button("Web Search", (s, e) => new EvviMex.WebSearch(Sites(), "").ShowDialog(this)));
            bar.Controls.Add(new Label { Text = "Info button tags:", AutoSize = true, Padding = new Padding(0, 6, 0, 0) });
            bar.Controls.Add(_tags);
            bar.Controls.Add(Button("Info", (s, e) => RunInfoButton()));
            bar.Controls.Add(_url);
            Controls.Add(_tabs);
            Controls.Add(bar);
            foreach (var tab in HostContext.Settings.Where(p => p.Key.StartsWith("tab.", StringComparison.OrdinalIgnoreCase)).OrderBy(p => p.Key))
                AddPart(tab.Value.Split('|')[0], tab.Value.Substring(tab.Value.IndexOf('|') + 1));
            var logPage = new TabPage("Call log");
            logPage.Controls.Add(_log);
            _tabs.TabPages.Add(logPage);
            Shown += (s, e) => ShowPart();
            _tabs.SelectedIndexChanged += (s, e) => ShowPart();
            var timer = new Timer { Interval = 500 };
            timer.Tick += (s, e) => ShowCalls();
            timer.Start();
        }

        private static Button Button(string text, EventHandler click)
        {
            var button = new Button { Text = text, AutoSize = true };
            button.Click += click;
            return button;
        }

        /// <summary>
        /// Adds the tab of a control part; the part is made when its tab is first shown, in a page
        /// of its full size (under Mono, an anchored control that a part hides while its page is
        /// not laid out keeps its place when the page grows).
        /// </summary>
        private void AddPart(string title, string typeAndSettings)
        {
            _tabs.TabPages.Add(new TabPage(title) { Tag = typeAndSettings });
        }

        private void ShowPart()
        {
            var typeAndSettings = _tabs.SelectedTab?.Tag as string;
            if (typeAndSettings == null)
                return;
            _tabs.SelectedTab.Tag = null;
            CreatePart(_tabs.SelectedTab, typeAndSettings);
        }

        /// <summary>
        /// Creates a control part by its type name, sets the properties named after it
        /// ("|Property=value"), shows it in its tab and commits the encounter and the patient to
        /// it: to the control and every object registered with the session while it was made that
        /// takes the encounter's or the patient's calls (the encounter's first: the problem list
        /// leaves loading to the patient's Committed when the patient has changed).
        /// </summary>
        private static void CreatePart(TabPage page, string typeAndSettings)
        {
            var typeName = typeAndSettings.Split('|')[0];
            try
            {
                var registered = CIA_CSS.CSS_SessionClass.Current.Registered();
                var control = (Control)Activator.CreateInstance(Type.GetType(typeName, true));
                foreach (var setting in typeAndSettings.Split('|').Skip(1).Select(s => s.Split('=')))
                {
                    var property = control.GetType().GetProperty(setting[0].Trim());
                    property.SetValue(control, Convert.ChangeType(setting[1].Trim(), property.PropertyType));
                }
                control.Dock = DockStyle.Fill;
                page.Controls.Add(control);
                var sinks = new object[] { control }.Concat(CIA_CSS.CSS_SessionClass.Current.Registered().Except(registered)).Distinct().ToList();
                foreach (var sink in sinks.OfType<CSS_Encounter.ICSS_EncounterEvents>())
                    sink.Committed();
                foreach (var sink in sinks.OfType<CSS_Patient.ICSS_PatientEvents>())
                    sink.Committed();
            }
            catch (Exception ex)
            {
                var inner = ex.GetBaseException();
                page.Controls.Add(new Label
                {
                    Dock = DockStyle.Fill,
                    Text = page.Text + " cannot load here (" + typeName + "):\r\n" + inner.GetType().Name + ": " + inner.Message
                });
            }
        }

        private static EvviMex.WebSearch.TSite[] Sites()
        {
            return HostContext.Settings.Where(p => p.Key.StartsWith("websearch.", StringComparison.OrdinalIgnoreCase)).OrderBy(p => p.Key)
                .Select((p, i) =>
                {
                    var parts = p.Value.Split('|');
                    return new EvviMex.WebSearch.TSite { Name = parts[0], IEN = i + 1, URL = parts.Length > 1 ? parts[1] : "", IsDefault = parts.Length > 2 && parts[2] == "default" };
                }).ToArray();
        }

        private void RunInfoButton()
        {
            var accounts = HostContext.Settings.Where(p => p.Key.StartsWith("account.", StringComparison.OrdinalIgnoreCase))
                .ToDictionary(p => p.Key.Substring("account.".Length), p => p.Value);
            try
            {
                _url.Text = new EvviMex.URLBuilder(_tags.Text, HostContext.Site.Handle.ToString(), HostContext.User.Handle.ToString()).BuildURL(accounts);
            }
            catch (Exception ex)
            {
                _url.Text = ex.GetType().Name + ": " + ex.Message;
            }
        }

        private void ShowCalls()
        {
            lock (RpcServer.Calls)
            {
                for (; _logged < RpcServer.Calls.Count; _logged++)
                    _log.AppendText(RpcServer.Calls[_logged] + Environment.NewLine);
            }
        }
    }
}
