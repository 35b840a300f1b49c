// Stand-in for the host's helper functions on strings, dates and numbers
// (MSC.VC.Common, MSC.VC.Common.Extensions, MSC.VC.Common.MFunctions): M pieces, FileMan dates, ranges.
using System;
using System.Globalization;
using System.Linq;

namespace MSC.VC.Common
{
    public static partial class MFunctions
    {
        /// <summary>The pieces start..end (1-based) of data split by delim, joined by delim.</summary>
        public static string Piece(string data, string delim, int start, int end)
        {
            if (string.IsNullOrEmpty(data) || start < 1 || end < start)
                return "";
            var pieces = data.Split(new[] { delim }, StringSplitOptions.None);
            return start > pieces.Length ? "" : string.Join(delim, pieces.Skip(start - 1).Take(end - start + 1));
        }

        public static string Piece(string data, string delim, int pos)
        {
            return Piece(data, delim, pos, pos);
        }

        /// <summary>The number of pieces of data split by delim (0 for empty data).</summary>
        public static int PieceCount(string data, string delim)
        {
            return string.IsNullOrEmpty(data) ? 0 : data.Split(new[] { delim }, StringSplitOptions.None).Length;
        }

        /// <summary>Sets the pieces start..end (end 0: start alone) of data to value, adding empty pieces as needed.</summary>
        public static void SetPiece(ref string data, string delim, string value, int start, int end)
        {
            if (end < start)
                end = start;
            var pieces = (data ?? "").Split(new[] { delim }, StringSplitOptions.None).ToList();
            while (pieces.Count < end)
                pieces.Add("");
            pieces.RemoveRange(start - 1, end - start + 1);
            pieces.Insert(start - 1, value);
            data = string.Join(delim, pieces);
        }

        /// <summary>data with every character of from replaced by the character at the same place in to (dropped when to is shorter).</summary>
        public static string Xlate(string data, string from, string to)
        {
            var text = new System.Text.StringBuilder();
            foreach (var c in data ?? "")
            {
                var at = from.IndexOf(c);
                if (at < 0)
                    text.Append(c);
                else if (at < to.Length)
                    text.Append(to[at]);
            }
            return text.ToString();
        }
    }
}

namespace MSC.VC.Common
{
    public static class CommonExtensions
    {
        public static bool IsNotNullOrEmpty(this string text) => !string.IsNullOrEmpty(text);

        /// <summary>The FileMan date of a FileMan date text (0 when it is none).</summary>
        public static double FMDateStrToFMDate(this string fmDate)
        {
            return double.TryParse(fmDate, NumberStyles.Float, CultureInfo.InvariantCulture, out var value) ? value : 0;
        }

        public static double DateToFMDate(this DateTime date)
        {
            return double.Parse(DateFunctions.DateToFMDateStr(date), CultureInfo.InvariantCulture);
        }

        public static string DateToFMDateStr(this DateTime date)
        {
            return DateFunctions.DateToFMDateStr(date);
        }

        /// <summary>The FileMan date of a date text ("" when it holds none); the time is kept when withTime is set.</summary>
        public static string DateToFMDateStr(this string text, bool withTime)
        {
            if (!DateTime.TryParse(text, CultureInfo.CurrentCulture, DateTimeStyles.None, out var date))
                return "";
            return DateFunctions.DateToFMDateStr(withTime ? date : date.Date);
        }

        public static int EnforceRange(this int value, int min, int max) => Math.Min(Math.Max(value, min), max);

    }
}

namespace MSC.VC.Common.Extensions
{
    public static class DisposableExtensions
    {
        /// <summary>Disposes what is disposable (anything else is left as it is), and when quiet is set swallows what disposing throws.</summary>
        public static void TryDispose(this object item, bool quiet)
        {
            try
            {
                (item as IDisposable)?.Dispose();
            }
            catch (Exception) when (quiet)
            {
            }
        }
    }
}
