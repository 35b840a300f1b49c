/*
 * An imprecise date as FileMan keeps it: a year, with the month and the day where they are known
 * (0 where not). It reads "MM/DD/YYYY", "MM/YYYY", "YYYY", FileMan dates (YYYMMDD, the year less
 * 1700, 00 for an unknown month or day) and other full dates; it shows itself in the first three
 * forms and gives its FileMan date with ToFMDate.
 */
using System;
using System.Globalization;

namespace NORVOTRO.Model
{
    public class IPDate
    {
        /// <summary>Before every other date.</summary>
        public static readonly IPDate MinValue = new IPDate(1, 1, 1);

        public IPDate()
        {
        }

        public IPDate(int year, int month, int day)
        {
            Year = year;
            Month = month;
            Day = day;
        }

        public int Year { get; }
        public int Month { get; }
        public int Day { get; }

        /// <summary>True when the month or the day is unknown.</summary>
        public bool Imprecise => Month < 1 || Day < 1;

        /// <summary>The date with an unknown month or day taken as the first; DateTime.MinValue for an empty date.</summary>
        public DateTime DateTime => Year < 1 ? DateTime.MinValue : new DateTime(Year, Math.Max(Month, 1), Math.Max(Day, 1));

        public string Display
        {
            get
            {
                if (Year < 1) return "";
                if (Month < 1) return Year.ToString("0000", CultureInfo.InvariantCulture);
                if (Day < 1) return Month.ToString("00", CultureInfo.InvariantCulture) + "/" + Year.ToString("0000", CultureInfo.InvariantCulture);
                return Month.ToString("00", CultureInfo.InvariantCulture) + "/" + Day.ToString("00", CultureInfo.InvariantCulture) + "/" + Year.ToString("0000", CultureInfo.InvariantCulture);
            }
        }

        public double ToFMDate()
        {
            return (Year - 1700) * 10000 + Month * 100 + Day;
        }

        /// <summary>The date days later, as a full date.</summary>
        public IPDate IPAddDays(int days)
        {
            var date = DateTime.AddDays(days);
            return new IPDate(date.Year, date.Month, date.Day);
        }

        public static int Compare(IPDate x, IPDate y)
        {
            if (ReferenceEquals(x, y)) return 0;
            if (x == null) return -1;
            if (y == null) return 1;
            var result = x.Year.CompareTo(y.Year);
            if (result == 0) result = x.Month.CompareTo(y.Month);
            if (result == 0) result = x.Day.CompareTo(y.Day);
            return result;
        }

        /// <summary>The date the text holds, or null when it holds none.</summary>
        public static IPDate ToIPDate(string text)
        {
            return TryParse(text, out var date) ? date : null;
        }

        public static bool TryParse(string text, out IPDate date)
        {
            date = null;
            text = (text ?? "").Trim();
            if (text == "")
                return false;
            var parts = text.Split('/');
            int month, day, year;
            if (parts.Length == 3 && int.TryParse(parts[0], out month) && int.TryParse(parts[1], out day) && int.TryParse(parts[2], out year))
                date = Make(year, month, day);
            else if (parts.Length == 2 && int.TryParse(parts[0], out month) && int.TryParse(parts[1], out year))
                date = Make(year, month, 0);
            else if (text.Length == 4 && int.TryParse(text, out year))
                date = Make(year, 0, 0);
            else if (text.Length >= 7 && int.TryParse(text.Split('.')[0], out var fm) && fm >= 1000000 && fm <= 9999999)
                date = Make(fm / 10000 + 1700, fm / 100 % 100, fm % 100);
            else if (DateTime.TryParse(text, CultureInfo.CurrentCulture, DateTimeStyles.None, out var full))
                date = new IPDate(full.Year, full.Month, full.Day);
            return date != null;
        }

        /// <summary>A date whose known parts are valid, or null; a year of two digits is in this century.</summary>
        private static IPDate Make(int year, int month, int day)
        {
            if (year < 100) year += 2000;
            if (year < 1 || year > 9999 || month < 0 || month > 12 || day < 0 || (month == 0 && day != 0))
                return null;
            if (day > 0 && day > DateTime.DaysInMonth(year, month))
                return null;
            return new IPDate(year, month, day);
        }

        public override string ToString()
        {
            return Display;
        }
    }
}
