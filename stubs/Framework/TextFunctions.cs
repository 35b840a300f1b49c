// Stand-in for the host's text helpers (MSC.VC.Common.Utility): FileMan sets of codes
// ("code:text;code:text;..."), splitting server replies, and the padding and lines of printouts.
using System;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;

namespace MSC.VC.Common
{
    public static partial class Utility
    {
        public static bool IsNumeric(string text)
        {
            return decimal.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out _);
        }

        /// <summary>The texts of a set of codes, in its order.</summary>
        public static StringCollection GetCodeValueList(string codes)
        {
            var list = new StringCollection();
            list.AddRange(CodePairs(codes).Select(p => p[1]).ToArray());
            return list;
        }

        /// <summary>The text of code in a set of codes ("" when it has none).</summary>
        public static string GetCodeValue(string codes, string code)
        {
            return CodePairs(codes).Where(p => p[0] == code).Select(p => p[1]).FirstOrDefault() ?? "";
        }

        /// <summary>The code of a text in a set of codes, any case ("" when none has it).</summary>
        public static string GetCode(string codes, string value)
        {
            return CodePairs(codes).Where(p => string.Equals(p[1], (value ?? "").Trim(), StringComparison.OrdinalIgnoreCase)).Select(p => p[0]).FirstOrDefault() ?? "";
        }

        private static string[][] CodePairs(string codes)
        {
            return (codes ?? "").Split(';').Where(p => p.Contains(":")).Select(p => new[] { p.Substring(0, p.IndexOf(':')), p.Substring(p.IndexOf(':') + 1) }).ToArray();
        }

        /// <summary>data split by delim, each piece without the line breaks crlf; empty pieces only when keepEmpty.</summary>
        public static StringCollection ParseData(string data, string delim, string crlf, bool keepEmpty)
        {
            var list = new StringCollection();
            foreach (var piece in (data ?? "").Split(new[] { delim }, StringSplitOptions.None))
            {
                var item = string.IsNullOrEmpty(crlf) ? piece : piece.Replace(crlf, "");
                if (keepEmpty || item != "")
                    list.Add(item);
            }
            return list;
        }

        public static string ChrString(int code)
        {
            return ((char)code).ToString();
        }

        /// <summary>text padded on the left with pad up to length.</summary>
        public static string PadStringLeft(string text, int length, string pad)
        {
            while (text.Length < length)
                text = pad + text;
            return text;
        }

        public static string StrDup(int count, string text)
        {
            return string.Concat(Enumerable.Repeat(text, Math.Max(count, 0)));
        }

        /// <summary>text centred in a line of width characters.</summary>
        public static string CenterPrintLine(string text, int width)
        {
            return new string(' ', Math.Max((width - text.Length) / 2, 0)) + text;
        }
    }
}
