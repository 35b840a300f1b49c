// Stand-in for the shared BEH chooser dialog (frmMChooser): lists the records of a FileMan file
// through the data-access library (IHSCMDAOLib), filtered by the start of their name, and returns
// the names and IENs picked. The kinds of data (MDAOFunctions.ChooserDataType) are files of the
// store: Provider NEW PERSON, Community COMMUNITY, MHSSNamedDrugs MHSS NAMED DRUGS,
// MHSSDrugsofAbuse MHSS DRUGS OF ABUSE.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using IHSCMDAOLib;

namespace GalvoZa.BEH
{
    public class frmMChooser : Form
    {
        public struct frmMChooserFileInfo_Structure
        {
            public string FileName;
            public string[] XRef;
            public string Screen;
            public int FieldCount;
            public string[] FieldIndex;
            public string[] FieldName;
            public string[] ColumnTitle;
            public int[] FieldLength;
            public int[] ColumnWidth;
        }

        public struct frmMChooserGenericChooserProperties_Structure
        {
            public string FormTitle;
            public string FilterText;
            public string LabelTitle;
            public frmMChooserFileInfo_Structure FileInfo;
        }

        private readonly frmMChooserGenericChooserProperties_Structure _info;
        private readonly List<string[]> _records = new List<string[]>();
        private readonly TextBox _filter = new TextBox { Location = new Point(10, 28), Width = 460 };
        private readonly ListView _list = new ListView { Location = new Point(10, 56), Size = new Size(460, 260), View = View.Details, FullRowSelect = true, HideSelection = false };
        private readonly Button _clear = new Button { Text = "C&lear", Location = new Point(220, 326) };
        private int _nameColumn;

        public frmMChooser(MDAOFunctions.ChooserDataType dataType, bool multiSelect)
            : this(FileChooser(dataType), multiSelect)
        {
        }

        internal frmMChooser(frmMChooserGenericChooserProperties_Structure info, bool multiSelect)
        {
            _info = info;
            Text = info.FormTitle;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = MaximizeBox = false;
            ClientSize = new Size(480, 360);
            _list.MultiSelect = multiSelect;
            var ok = new Button { Text = "OK", Location = new Point(310, 326) };
            var cancel = new Button { Text = "Cancel", Location = new Point(395, 326), DialogResult = DialogResult.Cancel };
            Controls.AddRange(new Control[] { new Label { Text = info.FilterText ?? info.LabelTitle, Location = new Point(10, 8), AutoSize = true }, _filter, _list, _clear, ok, cancel });
            CancelButton = cancel;
            ok.Click += (s, e) => Choose(false);
            _clear.Click += (s, e) => Choose(true);
            _list.DoubleClick += (s, e) => Choose(false);
            _filter.TextChanged += (s, e) => ShowRecords();
            Load += (s, e) => ReadRecords();
        }

        public bool ShowClearButton
        {
            get => _clear.Visible;
            set => _clear.Visible = value;
        }

        public bool blCancelled { get; private set; } = true;
        public bool blClear { get; private set; }
        public string[] SelectedItems { get; private set; }
        public string[] SelectedIENs { get; private set; }

        private static frmMChooserGenericChooserProperties_Structure FileChooser(MDAOFunctions.ChooserDataType dataType)
        {
            var file = new Dictionary<MDAOFunctions.ChooserDataType, string[]>
            {
                [MDAOFunctions.ChooserDataType.Provider] = new[] { "NEW PERSON", "Providers", "Provider" },
                [MDAOFunctions.ChooserDataType.Community] = new[] { "COMMUNITY", "Communities", "Community" },
                [MDAOFunctions.ChooserDataType.MHSSNamedDrugs] = new[] { "MHSS NAMED DRUGS", "Drugs", "Drug" },
                [MDAOFunctions.ChooserDataType.MHSSDrugsofAbuse] = new[] { "MHSS DRUGS OF ABUSE", "Substances", "Substance" }
            }[dataType];
            var info = new frmMChooserGenericChooserProperties_Structure { FormTitle = file[1], FilterText = "Enter " + file[2], LabelTitle = file[2] };
            info.FileInfo.FileName = file[0];
            info.FileInfo.XRef = new[] { "B" };
            info.FileInfo.FieldCount = 2;
            info.FileInfo.FieldName = new[] { "IEN", "NAME" };
            info.FileInfo.FieldIndex = new[] { "IEN", ".01" };
            info.FileInfo.ColumnTitle = new[] { "IEN", file[2] };
            info.FileInfo.ColumnWidth = new[] { 0, 440 };
            return info;
        }

        /// <summary>Reads the file's records in the order of its first cross-reference, one value per field of FileInfo.</summary>
        private void ReadRecords()
        {
            var fileInfo = _info.FileInfo;
            for (var i = 0; i < fileInfo.FieldCount; i++)
                _list.Columns.Add(fileInfo.ColumnTitle[i], fileInfo.ColumnWidth[i]);
            _nameColumn = Array.FindIndex(fileInfo.ColumnWidth, w => w > 0);
            IServer server = new ServerClass();
            if (!server.Connect())
            {
                MSC.VC.Common.Utility.ShowError(server.LastError, Text);
                return;
            }
            var file = (MFile)server.CreateFileObject();
            file.File = fileInfo.FileName;
            file.XRef = fileInfo.XRef?.FirstOrDefault();
            file.set_Field("RecordIEN", "IEN");
            for (var i = 0; i < fileInfo.FieldCount; i++)
                file.set_Field(fileInfo.FieldName[i], fileInfo.FieldIndex[i]);
            if (!file.OpenFile())
            {
                MSC.VC.Common.Utility.ShowError(file.LastError, Text);
                return;
            }
            for (file.MoveFirst(); _records.Count < file.RecordCount; file.MoveNext())
                _records.Add(new[] { file.get_Value("RecordIEN") }.Concat(fileInfo.FieldName.Take(fileInfo.FieldCount).Select(f => file.get_Value(f))).ToArray());
            ShowRecords();
        }

        private void ShowRecords()
        {
            _list.BeginUpdate();
            _list.Items.Clear();
            foreach (var record in _records.Where(r => r[_nameColumn + 1].StartsWith(_filter.Text.Trim(), StringComparison.OrdinalIgnoreCase)))
                _list.Items.Add(new ListViewItem(record.Skip(1).ToArray()) { Tag = record });
            _list.EndUpdate();
        }

        private void Choose(bool clear)
        {
            var picked = _list.SelectedItems.Cast<ListViewItem>().Select(i => (string[])i.Tag).ToArray();
            if (!clear && picked.Length == 0)
                return;
            blClear = clear;
            blCancelled = false;
            SelectedItems = clear ? null : picked.Select(r => r[_nameColumn + 1]).ToArray();
            SelectedIENs = clear ? null : picked.Select(r => r[0]).ToArray();
            DialogResult = DialogResult.OK;
        }
    }
}
