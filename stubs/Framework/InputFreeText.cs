// Stand-in for the host's free-text prompt (MSC.VC.Common.frmInputFreeText): a dialog asking for
// one line of text of at most maxLength characters; UserInput is null when it was cancelled.
using System.Drawing;
using System.Windows.Forms;

namespace MSC.VC.Common
{
    /// <summary>
    /// Lays out a fixed dialog with a prompt, a text box and OK and Cancel buttons; Enter and
    /// Escape press those buttons, and closing copies the text to UserInput only on OK.
    /// </summary>
    public class frmInputFreeText : Form
    {
        private readonly TextBox _text;

        public frmInputFreeText(string text, string prompt, string title, int maxLength)
        {
            Text = title;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = MaximizeBox = false;
            ClientSize = new Size(420, 100);
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(250, 66) };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(335, 66) };
            _text = new TextBox { Text = text ?? "", MaxLength = maxLength, Location = new Point(10, 34), Width = 400 };
            Controls.AddRange(new Control[] { new Label { Text = prompt, Location = new Point(10, 10), AutoSize = true }, _text, ok, cancel });
            AcceptButton = ok;
            CancelButton = cancel;
            FormClosed += (s, e) => UserInput = DialogResult == DialogResult.OK ? _text.Text : null;
        }

        public string UserInput { get; private set; }

        public bool Cancelled => DialogResult != DialogResult.OK;
    }
}
