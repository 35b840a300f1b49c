// Stand-in for the shared BEH data selector (ctlDataSelector): a read-only field with a button
// that opens the chooser (frmMChooser) for its kind of data, or for the file its generic chooser
// properties name, and shows the name picked; SelectedItemChanged tells what became of the pick.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace GalvoZa.BEH
{
    public class ctlDataSelector : UserControl
    {
        private readonly TextBox _text = new TextBox { ReadOnly = true, Dock = DockStyle.Fill, BackColor = SystemColors.Window };
        private readonly Button _choose = new Button { Text = "...", Dock = DockStyle.Right, Width = 28 };

        public event EventHandler SelectedItemChanged;

        public ctlDataSelector()
        {
            Height = Math.Max(_text.Height, 24);
            Controls.Add(_text);
            Controls.Add(_choose);
            _text.TextChanged += (s, e) => OnTextChanged(e);
            _choose.Click += (s, e) => Choose();
        }

        public MDAOFunctions.ChooserDataType dataDataType { get; set; }
        public frmMChooser.frmMChooserGenericChooserProperties_Structure dataGenericChooserInfo { get; set; }
        public bool retCancelled { get; private set; }
        public bool retCleared { get; private set; }
        public string[] retIENs { get; private set; }

        public override string Text
        {
            get => _text.Text;
            set => _text.Text = value;
        }

        public void Clear()
        {
            Text = "";
            retIENs = null;
        }

        private void Choose()
        {
            var info = dataGenericChooserInfo;
            using (var chooser = info.FileInfo.FileName != null ? new frmMChooser(info, false) : new frmMChooser(dataDataType, false))
            {
                chooser.ShowClearButton = true;
                chooser.ShowDialog(this);
                retCleared = chooser.blClear;
                retCancelled = chooser.blCancelled;
                retIENs = chooser.SelectedIENs;
                if (retCleared)
                    Text = "";
                else if (!retCancelled)
                    Text = chooser.SelectedItems[0];
            }
            SelectedItemChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
