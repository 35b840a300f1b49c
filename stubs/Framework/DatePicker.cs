// Stand-in for the host's date box (MSC.VC.Common.CtlMaskedDatePicker): a masked MM/DD/YYYY field
// that may be left empty; no date is set while it holds no valid date up to MaxDate.
using System;
using System.Globalization;
using System.Windows.Forms;

namespace MSC.VC.Common
{
    public class CtlMaskedDatePicker : UserControl
    {
        private const string Format = "MM/dd/yyyy";
        private readonly MaskedTextBox _box = new MaskedTextBox { Mask = "00/00/0000", Dock = DockStyle.Fill };

        public event EventHandler DateValueChanged;

        public CtlMaskedDatePicker()
        {
            Height = _box.Height;
            Controls.Add(_box);
            _box.TextChanged += (s, e) => DateValueChanged?.Invoke(this, EventArgs.Empty);
        }

        public DateTime MaxDate { get; set; } = DateTime.MaxValue;

        public bool NoDateSet => !DateTime.TryParseExact(_box.Text, Format, CultureInfo.InvariantCulture, DateTimeStyles.None, out var date) || date > MaxDate;

        /// <summary>The date typed (DateTime.MinValue while none is).</summary>
        public DateTime DateValue
        {
            get => DateTime.TryParseExact(_box.Text, Format, CultureInfo.InvariantCulture, DateTimeStyles.None, out var date) ? date : DateTime.MinValue;
            set => _box.Text = value.ToString(Format, CultureInfo.InvariantCulture);
        }

        public void ClearDate()
        {
            _box.Text = "";
        }
    }
}
