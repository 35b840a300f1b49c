/*
 * A message that closes itself: shows text under a caption with an OK button, and closes after
 * the given milliseconds when the user has not closed it before.
 */
using System.Drawing;
using System.Windows.Forms;

namespace NORVOTRO.Model
{
    public static class AutoClosingMessageBox
    {
        public static void Show(string text, string caption, int timeout)
        {
            using (var form = new Form { Text = caption, FormBorderStyle = FormBorderStyle.FixedDialog, StartPosition = FormStartPosition.CenterScreen, MinimizeBox = false, MaximizeBox = false, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, Padding = new Padding(12) })
            using (var timer = new Timer { Interval = timeout })
            {
                var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
                form.Controls.Add(new Label { Text = text, AutoSize = true, MaximumSize = new Size(400, 0), Dock = DockStyle.Top, Padding = new Padding(0, 0, 0, 12) });
                form.Controls.Add(ok);
                form.AcceptButton = ok;
                timer.Tick += (s, e) => form.Close();
                timer.Start();
                form.ShowDialog();
            }
        }
    }
}
