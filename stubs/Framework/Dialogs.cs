// Stand-in for the host's message dialogs (MSC.VC.Common.Utility): message boxes, or, when the
// setting HOST_DIALOG_ANSWER is "yes" or "no", no box at all: questions get that answer, and every
// message is only recorded, so a test or script runs headless.
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace StandIn
{
    public static class Dialogs
    {
        /// <summary>Every message shown, as "caption: text".</summary>
        public static readonly List<string> Shown = new List<string>();

        private static string Answer => (Environment.GetEnvironmentVariable("HOST_DIALOG_ANSWER") ?? "").ToLowerInvariant();

        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            lock (Shown)
                Shown.Add(caption + ": " + text);
            switch (Answer)
            {
                case "yes": return buttons == MessageBoxButtons.OK ? DialogResult.OK : buttons == MessageBoxButtons.OKCancel ? DialogResult.OK : DialogResult.Yes;
                case "no": return buttons == MessageBoxButtons.OK ? DialogResult.OK : buttons == MessageBoxButtons.OKCancel ? DialogResult.Cancel : DialogResult.No;
            }
            return MessageBox.Show(text, caption, buttons, icon);
        }
    }
}

namespace MSC.VC.Common
{
    public static partial class Utility
    {
        public static void ShowError(string text, string caption = "Error")
        {
            StandIn.Dialogs.Show(text, caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        public static void ShowWarning(string text, string caption = "Warning")
        {
            StandIn.Dialogs.Show(text, caption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        public static bool Confirm(string text, string caption = "Confirm")
        {
            return StandIn.Dialogs.Show(text, caption, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes;
        }
    }
}
