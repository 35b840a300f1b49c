/*
 * Checks that the WebSearch dialog lists its sites in order, starts on the default site, and on
 * Search opens that site's URL with the text appended. The test puts a shell script at the path
 * the URL reads as, relative to the working directory. When the script runs, it writes its own
 * path to a file, which the test then reads back.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using EvviMex;
using Xunit;

namespace Tests.EvviMex
{
    public class WebSearchTests
    {
        [Fact]
        public void SearchOpensTheDefaultSiteWithTheText()
        {
            // Debian's Mono 6.8 hands no URL on to xdg-open (see README): Process.Start first runs
            // the URL as a program path under the working directory, so a script standing at that
            // path records what Search asked to open.
            var folder = Path.Combine(Path.GetTempPath(), "websearch-" + Guid.NewGuid().ToString("N"));
            var opened = Path.Combine(folder, "opened.txt");
            var page = Path.Combine(folder, "http:", "localhost", "search?q=asthma");
            Directory.CreateDirectory(Path.GetDirectoryName(page));
            File.WriteAllText(page, "#!/bin/sh\necho \"$0\" > " + opened + "\n");
            // The script must be executable for the URL to run as a program.
            System.Diagnostics.Process.Start("chmod", "+x " + page.Replace("?", "\\?")).WaitForExit();
            var sites = new[]
            {
                new WebSearch.TSite { Name = "First", IEN = 1, URL = "http://localhost/first?q=" },
                new WebSearch.TSite { Name = "Second", IEN = 2, URL = "http://localhost/search?q=", IsDefault = true },
            };
            // The working directory is switched so the relative path resolves to the script. The
            // finally block restores it even if the dialog fails.
            var before = Environment.CurrentDirectory;
            Environment.CurrentDirectory = folder;
            try
            {
                using (var form = new WebSearch(sites, "asthma"))
                {
                    string selected = null;
                    // BeginInvoke queues the work to run after Shown, inside ShowDialog's message
                    // loop.
                    form.Shown += (s, e) => form.BeginInvoke((Action)(() =>
                    {
                        // The window manager activates a shown dialog; Xvfb has none.
                        typeof(Form).GetMethod("OnActivated", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(form, new object[] { EventArgs.Empty });
                        // The selection is read after the activation call and before Search. It is
                        // expected to be the IsDefault site.
                        selected = (string)form.cboSite.SelectedItem;
                        ((Button)form.Controls.Find("btnSearch", true)[0]).PerformClick();
                    }));
                    // Search closes the dialog with OK.
                    Assert.Equal(DialogResult.OK, form.ShowDialog());
                    Assert.Equal("Second", selected);
                    Assert.Equal(new object[] { "First", "Second" }, form.cboSite.Items.Cast<object>());
                }
            }
            finally
            {
                Environment.CurrentDirectory = before;
            }
            // The script runs in its own process, so the test polls for its output up to 50 times
            // at 100 ms, about five seconds in all.
            for (var i = 0; i < 50 && !File.Exists(opened); i++)
                Thread.Sleep(100);
            // $0 is the script's full path, so it ends with the default site's URL plus the search
            // text.
            Assert.EndsWith("/http://localhost/search?q=asthma", File.ReadAllText(opened).Trim());
        }
    }
}
