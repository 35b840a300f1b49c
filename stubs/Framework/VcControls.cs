// Stand-in for the host's WinForms controls (MSC.VC.Controls) that note templates build their
// fields from: a check box that can act as a radio button of a group and show or hide an
// associated control, a combo box, and date boxes that hold a FileMan date.
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using MSC.VC.Common;

namespace MSC.VC.Controls
{
    public class TvcCheckBox : CheckBox
    {
        /// <summary>A control shown only while the box is checked.</summary>
        public Control Associate { get; set; }

        /// <summary>Boxes of one parent with the same GroupIndex and RadioStyle act as radio buttons.</summary>
        public int GroupIndex { get; set; }
        public bool RadioStyle { get; set; }
        public string StringData { get; set; }

        protected override void OnCheckedChanged(EventArgs e)
        {
            if (Checked && RadioStyle && Parent != null)
                foreach (var other in Parent.Controls.OfType<TvcCheckBox>().Where(b => b != this && b.RadioStyle && b.GroupIndex == GroupIndex))
                    other.Checked = false;
            if (Associate != null)
                Associate.Visible = Checked;
            base.OnCheckedChanged(e);
        }
    }

    public class TvcComboBox : ComboBox
    {
        /// <summary>Set on fields of a note template.</summary>
        public bool TemplateField { get; set; }
    }

    /// <summary>A date (and time) typed as text; FMDateTime is its FileMan date, 0 when it holds none.</summary>
    public class TvcDateBox : TextBox
    {
        public bool DateOnly { get; set; }
        public bool RequireTime { get; set; }
        public bool TemplateField { get; set; }

        public double FMDateTime
        {
            get => DateTime.TryParse(Text, out var date) ? (DateOnly ? date.Date : date).DateToFMDate() : 0;
            set => Text = value <= 0 ? "" : FMDates.Show(value, !DateOnly);
        }
    }

    /// <summary>A date of year, year and month, or full date, typed as text; FMDate is its FileMan date (00 for an unknown month or day).</summary>
    public class TvcDateCombo : TextBox
    {
        public bool IncludeBtn { get; set; }
        public bool IncludeDay { get; set; }
        public bool IncludeMonth { get; set; }
        public bool TemplateField { get; set; }

        public double FMDate
        {
            get
            {
                var parts = Text.Split('/').Select(p => int.TryParse(p, out var n) ? n : -1).ToArray();
                int year = parts.Last(), month = parts.Length > 1 ? parts[0] : 0, day = parts.Length > 2 ? parts[1] : 0;
                return year < 1700 || month < 0 || day < 0 ? 0 : (year - 1700) * 10000 + month * 100 + day;
            }
            set
            {
                var fm = (int)value;
                int year = fm / 10000 + 1700, month = fm / 100 % 100, day = fm % 100;
                Text = fm <= 0 ? "" : month == 0 ? year.ToString(CultureInfo.InvariantCulture) : day == 0 ? $"{month:00}/{year}" : $"{month:00}/{day:00}/{year}";
            }
        }

        public string DateText() => Text;
    }

    internal static class FMDates
    {
        public static string Show(double fmDate, bool withTime)
        {
            var date = DateFunctions.FMDateStrToDate(fmDate.ToString(CultureInfo.InvariantCulture));
            return withTime && date.TimeOfDay.Ticks != 0 ? date.ToString("MM/dd/yyyy HH:mm", CultureInfo.InvariantCulture) : date.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture);
        }
    }
}
