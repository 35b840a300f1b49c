/*
 * String helpers for text kept as CRLF-separated lines and delimited pieces, numeric parsing with
 * a fallback value, quoting, and exception flattening. The file also holds collection helpers that
 * find problems by IEN and a converter that hides a control when its value is zero. All are
 * stateless static members or a stateless converter.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using NORVOTRO.ViewModel;

using MSC.VC.Common;

namespace NORVOTRO.Util
{
    public static class StringExtensions
    {
        // Take max length of str or maxLen which ever is less, must be posotive int
        public static string MaxStr(this string text, int maxLen)
        {
            // Line breaks are flattened before truncation, so each CRLF counts as one character:
            // "ab\r\ncd" with maxLen 4 gives "ab c". A negative maxLen makes Substring throw.
            var maxText = text.Replace("\r\n", " ");
            var length = Math.Min(maxText.Length, maxLen);
            return maxText.Substring(0, length);
        }
        
        public static string RemoveInvalidChars(this string text, string invalidChars)
        {
            // The Where runs over the original string, since reassigning text does not change the
            // sequence being enumerated. A character that appears several times is simply replaced
            // again with no effect. For example, "a-b-c" with "-" gives "abc".
            foreach (var ch in text.Where(ch => invalidChars.Contains(ch.ToString())))
            {
                text = text.Replace(ch.ToString(), "");
            }
            return text;
        }

        public static List<string> ToList(this string str)
        {
            var separator = new string[]{"\r\n"};

            // Empty pieces are kept, so a trailing CRLF yields a final empty entry: "a\r\nb\r\n"
            // gives ["a", "b", ""].
            var split = str.Split(separator, StringSplitOptions.None);

            var result = new List<string>();
            result.AddRange(split);

            return result;
        }

        public static string ToStr(this List<string> list)
        {
            var ret = "";
            // Every entry, the last included, gets a CRLF after it, so ["a", "b"] becomes
            // "a\r\nb\r\n". A ToList/ToStr round trip therefore adds one trailing line break.
            foreach(var str in list)
                ret += str + "\r\n";
            return ret;
        }

        public static int ToIntDef(this string data, int defaultValue)
        {
            int value;
            // Null, empty, out-of-range or non-numeric input returns defaultValue; parsing follows
            // the current culture.
            return Int32.TryParse(data, out value) ? value : defaultValue;
        }

        public static long ToLongDef(this string data, long defaultValue=-1)
        {
            long value;
            return (Int64.TryParse(data, out value) ? value : defaultValue);
        }

        public static string Piece(this string data, int pos)
        {
            // Uses caret as the delimiter.
            return MFunctions.Piece(data, "^", pos);
        }

        public static string Piece(this string data, string delim, int start)
        {
            return MFunctions.Piece(data, delim, start);
        }

        public static string Piece(this string data, string delim, int start, int end)
        {
            return MFunctions.Piece(data, delim, start, end);
        }

        /// <summary>data with its pieces start..end (end 0: start alone) set to value.</summary>
        public static string SetPiece(this string data, string delim, string value, int start, int end)
        {
            MFunctions.SetPiece(ref data, delim, value, start, end);
            return data;
        }

        public static bool IsEmpty(this string data)
        {
            return string.IsNullOrEmpty(data);
        }

        public static int PieceCount(this string data, string delim)
        {
            return MFunctions.PieceCount(data, delim);
        }

        /// <summary>
        /// Title Case, first letter of every word capitalized
        /// </summary>
        public static string ToTitleCase(this string s)
        {
            // Lowercasing first matters because TextInfo.ToTitleCase leaves all-capital words
            // untouched, treating them as acronyms: "HIGH BLOOD" becomes "High Blood" only after
            // ToLower.
            return Thread.CurrentThread.CurrentCulture.TextInfo.ToTitleCase(s.ToLower());
        }

        /// <summary>
        /// Check if string is null or consists of all white spaces
        /// </summary>
        public static bool IsNullOrWhiteSpace(this string s)
        {
            bool b = String.IsNullOrEmpty(s);
            if (!b)
            {
                b = (s.Trim().Length == 0);
            }
            return b;
        }

        /// <summary>
        ///  Only returns true if all characters are a digit or '.'
        /// </summary>
        /// <param name="s">string to check</param>
        /// <returns></returns>
        public static bool IsSimpleNumber(this string s)
        {
            // Leading and trailing white space is ignored, an empty or all-blank string returns
            // true, and any number of dots passes, so "1.2.3" is accepted. Digits from any script
            // count.
            string trimmed = s.Trim();
            foreach (var chr in trimmed)
            {
                var category = char.GetUnicodeCategory(chr);
                if (category != UnicodeCategory.DecimalDigitNumber && chr != '.')
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Format string with passed parameters
        /// </summary>
        /// <param name="s"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        public static string Format(this string s, params object[] args)
        {
            // Formats with the current culture.
            return string.Format(s, args);
        }

        public static string AddBraces(this string s)
        {
            return @"{ "+ s +" }";
        }

        public static string AddQuotes(this string s)
        {
            StringBuilder sb = new StringBuilder(s);
            // Embedded quotes get a backslash before they are wrapped: a"b becomes "a\"b".
            if (sb.ToString().Contains("\""))
                sb.Replace("\"", "\\\"");
            return "\"" + sb + "\"";
        }

        public static string Repeat(this string s, int reps)
        {
            var sb = new StringBuilder((reps * s.Length));
            // A reps of zero returns an empty string.
            if (reps > 0)
            {
                for (var i = 0; i < reps; i++)
                    sb.Append(s);
            }
            return sb.ToString();
        }

        public static string TextBefore(this string s, string stop)
        {
            var ret = string.Empty;
            if (string.IsNullOrEmpty(stop)) return ret;
            int iStop = s.IndexOf(stop, StringComparison.Ordinal);
            // A stop found anywhere splits the string. "x=1" before "=" gives "x", while an
            // absent stop returns the whole input, and an empty stop returns "".
            ret = iStop >= 0 ? s.Substring(0, iStop) : s;
            return ret;
        }

        public static string TextAfter(this string s, string stop)
        {
            var ret = string.Empty;
            if (string.IsNullOrEmpty(stop)) return ret;
            int iStop = s.IndexOf(stop, StringComparison.Ordinal);
            // Mirror of TextBefore, but an absent stop returns "", e.g. "x=1" after "=" gives
            // "1".
            if (iStop >= 0) ret = s.Substring(iStop + stop.Length);
            return ret;
        }

        public static List<Exception> Unwind(this Exception ex, bool reverseOrder = true)
        {
            var ret = new List<Exception>();
            var agEx = ex as AggregateException;
            // For an aggregate, the aggregate itself comes first, followed by each inner exception
            // unwound recursively in outer-to-inner order; the whole list is reversed once at the
            // end. An AggregateException met inside a plain InnerException chain is listed but not
            // expanded.
            if (agEx != null)
            {
                ret.Add(agEx);
                foreach (var e in agEx.InnerExceptions)
                {
                    ret.AddRange(Unwind(e, false));
                }
            }
            else
            {
                // With the default reversal, A wrapping B wrapping C comes out as [C, B, A],
                // innermost first.
                for (var current = ex; current != null; current = current.InnerException)
                {
                    ret.Add(current);
                }
            }

            if (reverseOrder)
                ret.Reverse();

            return ret;
        }

        public static void AddOrReplace(this ObservableCollection<ProblemViewModel> me, ProblemViewModel target)
        {
            // Matches on Problem.IEN. The first match is replaced at the same index, so order is
            // kept, and observers see a remove followed by an insert. When nothing matches, target
            // is appended.
            for (int i = 0; i < me.Count; i++)
            {
                if (me.ElementAt(i).Problem.IEN == target.Problem.IEN)
                {
                    me.RemoveAt(i);
                    me.Insert(i, target);
                    return;
                }
            }

            me.Add(target);
        }

        public static void RemoveByIEN(this ObservableCollection<ProblemViewModel> me, ProblemViewModel target)
        {
            // Removes only the first entry with the same IEN; later duplicates stay, and no match
            // leaves the collection unchanged.
            for (int i = 0; i < me.Count; i++)
            {
                if (me.ElementAt(i).Problem.IEN == target.Problem.IEN)
                {
                    me.RemoveAt(i);
                    return;
                }
            }
        }

        public static void RemoveByIEN(this ObservableCollection<ProblemViewModel> me, Model.ProblemRecord target)
        {
            for (int i = 0; i < me.Count; i++)
            {
                if (me.ElementAt(i).Problem.IEN == target.IEN)
                {
                    me.RemoveAt(i);
                    return;
                }
            }
        }

        public static void RemoveByIEN(this ObservableCollection<Model.ProblemRecord> me, Model.ProblemRecord target)
        {
            for (int i = 0; i < me.Count; i++)
            {
                if (me.ElementAt(i).IEN == target.IEN)
                {
                    me.RemoveAt(i);
                    return;
                }
            }
        }
    }

    /// <summary>
    /// IValueConverter that converts any string numeric value into a valid Visibity
    /// for simple hiding of controls based on a controls value:
    /// zero collapses the control, any other value makes it visible
    /// </summary>
    public class HideAListBox : System.Windows.Data.IValueConverter
    {
        public object Convert(object value,
            Type targetType,
            object parameter,
            CultureInfo culture)
        {
            // The value is read through its text, so "0", non-numeric text and empty text all
            // collapse the control, while "3" shows it.
            return value.ToString().ToIntDef(0) == 0
                ? System.Windows.Visibility.Collapsed
                : System.Windows.Visibility.Visible;
        }

        public object ConvertBack(object value,
            Type targetType,
            object parameter,
            CultureInfo culture)
        {
            // One-way only.
            throw new NotSupportedException();
        }
    }
}
