// Stand-in for the host's print library (vcPrint): Preview2 shows the report text with its title
// through the stand-in's message dialogs (StandIn.Dialogs); no printer is driven, and the header
// and the other print options are not used.
using System.Windows.Forms;

namespace vcPrint
{
    public interface IvcPrintX
    {
        void Preview2(string text, string title, string header, object option1, object option2, int lineLength, bool option3, bool option4);
    }

    public class vcPrintXClass : IvcPrintX
    {
        public void Preview2(string text, string title, string header, object option1, object option2, int lineLength, bool option3, bool option4)
        {
            StandIn.Dialogs.Show(text, title, MessageBoxButtons.OK, MessageBoxIcon.None);
        }
    }
}
