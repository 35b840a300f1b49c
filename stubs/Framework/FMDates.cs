// Stand-in for the host's FileMan date helpers (MSC.VC.Common.DateFunctions, FMDateTime): a FileMan date is
// YYYMMDD.HHMMSS, the year less 1700, with 00 for an unknown month or day.
using System;
using System.Globalization;

namespace MSC.VC.Common
{
    public static partial class DateFunctions
    {
        /// <summary>The date of a FileMan date text; an unknown month or day is taken as the first; DateTime.MinValue when it is none.</summary>
        public static DateTime FMDateStrToDate(string fmDate)
        {
            if (!double.TryParse(fmDate, NumberStyles.Float, CultureInfo.InvariantCulture, out var value) || value < 1000000)
                return DateTime.MinValue;
            var day = (int)value;
            var time = ((fmDate.Split('.').Length > 1 ? fmDate.Split('.')[1] : "") + "000000").Substring(0, 6);
            var date = new DateTime(day / 10000 + 1700, Math.Max(day / 100 % 100, 1), Math.Max(day % 100, 1));
            return date.Add(new TimeSpan(int.Parse(time.Substring(0, 2)), int.Parse(time.Substring(2, 2)), int.Parse(time.Substring(4, 2))));
        }
    }

    /// <summary>The list parameter of an RPC: values by subscript (the call log shows [subscript=value ; ...]).</summary>
    public class TMultList : System.Collections.Generic.SortedDictionary<string, string>
    {
    }
}

namespace MSC.VC.Common
{
    /// <summary>A FileMan moment; Freeze is the day the session started, taken once, so every comparison sees the same day.</summary>
    public class FMDateTime
    {
        private FMDateTime(DateTime date)
        {
            FMNow = date.DateToFMDate();
        }

        public static FMDateTime Freeze { get; } = new FMDateTime(DateTime.Today);

        public double FMNow { get; }
    }
}
