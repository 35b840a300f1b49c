// Stand-in for the rest of the host's helper functions that the reconciliation part calls
// (MSC.VC.Common, MSC.VC.Common.Extensions): M list subscripts, numbers and mixed case from text,
// FileMan dates (YYYMMDD.HHMMSS, the year less 1700), piece counts and case-blind text helpers.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace MSC.VC.Common
{
    public static partial class MFunctions
    {
        /// <summary>An M subscript list: numbers as they are, text quoted; ("GMRACMTS", 1) gives "GMRACMTS",1.</summary>
        public static string BuildSubscript(params object[] subscripts)
        {
            return string.Join(",", subscripts.Select(s => Convert.ToString(s, CultureInfo.InvariantCulture))
                .Select(s => Regex.IsMatch(s, @"^-?\d+(\.\d+)?$") ? s : "\"" + s.Replace("\"", "\"\"") + "\""));
        }
    }

    public static partial class MFunctions
    {
        /// <summary>The first piece of data split by delim.</summary>
        public static string Piece(string data, string delim) => Piece(data, delim, 1);
    }

    public static partial class Utility
    {
        /// <summary>The number text holds, or def when it holds none.</summary>
        public static int StrToIntDef(string text, int def)
        {
            return int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var value) ? value : def;
        }

        /// <summary>Each word with a capital first letter and the rest small: "CLINIC ONE" gives "Clinic One".</summary>
        public static string MixedCase(string text)
        {
            return text == null ? null : Regex.Replace(text.ToLowerInvariant(), @"\b\p{Ll}", m => m.Value.ToUpperInvariant());
        }
    }

    public static partial class DateFunctions
    {
        private static readonly Regex FMDate = new Regex(@"^\d{7}(\.\d{1,6})?$");

        /// <summary>True when text is a FileMan date (YYYMMDD, with .HHMMSS when it has a time).</summary>
        public static bool IsFMDateTime(string text) => text != null && FMDate.IsMatch(text.Trim());

        public static DateTime FMDateToDate(double fmDate) => FMDateStrToDate(fmDate.ToString("0.######", CultureInfo.InvariantCulture));

        public static double FMDateStrToFMDate(string fmDate) => fmDate.FMDateStrToFMDate();

        /// <summary>A FileMan date as the host shows dates: MM/dd/yyyy.</summary>
        public static string DefaultDateFormat(double fmDate) => FMDateToDate(fmDate).ToString("MM/dd/yyyy", CultureInfo.InvariantCulture);
    }

    public static partial class StringFunctions
    {
        /// <summary>
        /// The number of pieces of data split by delim (0 for empty data). delim is a params array
        /// so that a part's own PieceCount(this string, string), imported beside this one, is the
        /// better match for its callers.
        /// </summary>
        public static int PieceCount(this string data, params string[] delim) => MFunctions.PieceCount(data, delim.FirstOrDefault() ?? "^");

        public static DateTime FMDateToDateTime(this string fmDate) => DateFunctions.FMDateStrToDate(fmDate);

        public static string ToFMDateTimeString(this DateTime date) => DateFunctions.DateToFMDateStr(date);
    }
}

namespace MSC.VC.Common.Extensions
{
    public static class StringExtensions
    {
        public static bool EqualsI(this string text, string other) => string.Equals(text, other, StringComparison.OrdinalIgnoreCase);

        public static bool StartsWithI(this string text, string start) => text != null && start != null && text.StartsWith(start, StringComparison.OrdinalIgnoreCase);

        public static bool ContainsI(this string text, string part) => text != null && part != null && text.IndexOf(part, StringComparison.OrdinalIgnoreCase) >= 0;

        public static string ReplaceI(this string text, string old, string replacement)
        {
            return text == null ? null : Regex.Replace(text, Regex.Escape(old), (replacement ?? "").Replace("$", "$$"), RegexOptions.IgnoreCase);
        }

        /// <summary>The pos-th (1-based) piece of data split by delim (default "^"), or "".</summary>
        public static string Piece(this string data, int pos, string delim = "^") => MFunctions.Piece(data, delim, pos);

        /// <summary>The first text that is not empty or blank, or "" when there is none.</summary>
        public static string Coalesce(params string[] texts) => texts.Coalesce();

        public static string Coalesce(this IEnumerable<string> texts) => texts.FirstOrDefault(t => !string.IsNullOrWhiteSpace(t)) ?? "";

        /// <summary>The characters of a decimal number.</summary>
        public static readonly string DecimalNumberChars = "0123456789.";

        /// <summary>The numbers in text, as they are written: "0.5 MG 2 TABS" gives "0.5" and "2".</summary>
        public static IEnumerable<string> ExtractNumbers(string text) => Regex.Matches(text ?? "", @"[\d.]*\d[\d.]*").Cast<Match>().Select(m => m.Value).ToList();

        /// <summary>The place of the first character of text that is not one of chars; -1 when all are.</summary>
        public static int FirstIndexNotMatching(this string text, string chars)
        {
            for (var i = 0; i < text.Length; i++)
                if (chars.IndexOf(text[i]) < 0)
                    return i;
            return -1;
        }

        /// <summary>The letters and the space (Whitelist keeps only them).</summary>
        public static readonly string CharsAlphabet = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz ";

        /// <summary>text with only the characters allowed.</summary>
        public static string Whitelist(this string text, string allowed) => text == null ? null : new string(text.Where(c => allowed.IndexOf(c) >= 0).ToArray());

        /// <summary>True when text is one of values, whatever its case.</summary>
        public static bool In(this string text, params string[] values) => values.Any(v => text.EqualsI(v));

        /// <summary>Each word with a capital first letter and the rest small: "active" gives "Active".</summary>
        public static string ProperCase(this string text) => Utility.MixedCase(text);
    }
}
