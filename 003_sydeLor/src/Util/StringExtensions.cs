using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using MSC.VC.Common;

namespace sydeLor.Util
{
    public static class StringExtensions
    {
        /// <summary>
        /// Determines whether the specified this is empty.
        /// </summary>
        /// <param name="s">The s.</param>
        /// <returns>
        ///   <c>true</c> if the specified this is empty; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsEmpty(this string s)
        {
            return string.IsNullOrEmpty(s);
        }

        /// <summary>
        /// Maximums the string.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <param name="maxLen">Length of the max.</param>
        /// <returns></returns>
        public static string MaxStr(this string text, int maxLen)
        {
            // CRLF pairs are turned into single spaces before the cut, so the limit counts the
            // rewritten text. A lone LF or CR is kept.
            string tmp = text.Replace("\r\n", " ");
            var validLen = Math.Min(tmp.Length, maxLen);
            return tmp.Substring(0, validLen);
        }

        /// <summary>
        /// Removes the invalid chars.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <param name="invalidChars">The invalid chars.</param>
        /// <returns></returns>
        public static string RemoveInvalidChars(this string text, string invalidChars)
        {
            // Every occurrence of each invalid character is removed. The Where enumerates the
            // original string, so reassigning text inside the loop is allowed.
            foreach (var ch in text.Where(ch => invalidChars.Contains(ch.ToString())))
                text = text.Replace(ch.ToString(), "");
            return text;
        }

        /// <summary>
        /// To the list.
        /// </summary>
        /// <param name="str">The string.</param>
        /// <returns></returns>
        public static List<string> ToList(this string str)
        {
            // The split is on CRLF only. Trailing CRLF text yields a final empty entry, so
            // ToStr(ToList(x)) can add an extra CRLF.
            var strings = str.Split(new[] {"\r\n"}, StringSplitOptions.None);
            var list = new List<string>();
            list.AddRange(strings);
            return list;
        }

        /// <summary>
        /// To the string.
        /// </summary>
        /// <param name="list">The list.</param>
        /// <returns></returns>
        public static string ToStr(this List<string> list)
        {
            var txt = "";
            foreach (string str in list)
                txt = txt + str + "\r\n";
            return txt;
        }

        /// <summary>
        /// To the int def.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns></returns>
        public static int ToIntDef(this string data, int defaultValue)
        {
            int val;
            return int.TryParse(data, out val) ? val : defaultValue;
        }

        /// <summary>
        /// Pieces the specified delim.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="delim">The delim.</param>
        /// <param name="start">The start.</param>
        /// <returns></returns>
        public static string Piece(this string data, string delim, int start)
        {
            return MFunctions.Piece(data, delim, start);
        }

        /// <summary>
        /// Pieces the specified delim.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="delim">The delim.</param>
        /// <param name="start">The start.</param>
        /// <param name="end">The end.</param>
        /// <returns></returns>
        public static string Piece(this string data, string delim, int start, int end)
        {
            return MFunctions.Piece(data, delim, start, end);
        }

        /// <summary>
        /// Pieces the count.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="delim">The delim.</param>
        /// <returns></returns>
        public static int PieceCount(this string data, string delim)
        {
            return MFunctions.PieceCount(data, delim);
        }

        /// <summary>
        /// Changes the text to proper case
        /// </summary>
        /// <param name="s">The string object performing the extension</param>
        ///<returns></returns>
        ///<example>
        /// string s = "hEllo worLD";
        /// string d = s.ToTitleCase();
        /// // d = Hello World;
        ///</example>
        public static string ToTitleCase(this string s)
        {
            TextInfo info = Thread.CurrentThread.CurrentCulture.TextInfo;
            // The text is lowercased first so that all-caps words are also title-cased. The
            // current thread culture is used.
            return info.ToTitleCase(s.ToLower());
        }
        /// <summary>
        /// Extention method for true VB's IsNullOrWhitespace function
        /// </summary>
        /// <param name="s">
        /// The string object performing the extension
        /// </param>
        /// <returns>
        /// Returns true if the string is empty or contains only white space
        /// </returns>
        /// <example>
        /// String s = null;
        /// If (s.IsNullOrWhiteSpace()) {
        ///     Console.WriteLine("String is Null or contains only whitespace");
        ///  }
        /// </example>
        public static bool IsNullOrWhiteSpace(this string s)
        {
            bool result = string.IsNullOrEmpty(s);
            if (!result)
            {
                result = (s.Trim().Length == 0);
            }
            return result;
        }

        /// <summary>
        /// Extention method to that determines whether or not the string is a simple numeric
        /// </summary>
        /// <param name="s">The string object performing the extension</param>
        /// <returns>
        /// Returns true if the string contains only decimal digits and decimal points
        /// </returns>
        /// <example>
        /// String s = "123456.789";
        /// If (s.IsSimpleNumber()) {
        ///     Console.WriteLine("String is numeric");
        ///  }
        /// </example>
        public static bool IsSimpleNumber(this string s)
        {
            // An empty or all-whitespace string returns true. Any number of dots is accepted, for
            // example "1.2.3".
            var trimmed = s.Trim();
            foreach (var index in trimmed)
            {
                UnicodeCategory category = CharUnicodeInfo.GetUnicodeCategory(index);
                if (((category != UnicodeCategory.DecimalDigitNumber) &&
                     (index != '.')))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Extention Method to format a string using String format
        /// </summary>
        /// <param name="s">
        /// The string object performing the extension
        /// </param>
        /// <param name="args">
        /// Argument values to place in the string
        /// </param>
        /// <returns>
        /// Returns a formatted string with the supplied arguments
        /// </returns>
        /// <example>
        /// "{0}, {1} and {2} {3}!".Format("apples", "bananas", "kiwis", "are friends");
        /// // output = "apples, bananas and kiwis are friends!"
        /// 
        /// </example>
        public static string Format(this string s, params object[] args)
        {
            return String.Format(s, args);
        }

        /// <summary>
        /// Encapsulate a string in curly braces
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public static string AddBraces(this string s)
        {
            return "{ " + s + " }";
        }

        /// <summary>
        /// Encapsulate a string in double quotes and escape any internal quotes
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public static string AddQuotes(this string s)
        {
            var sBuilder = new StringBuilder(s);
            // Only double quotes are escaped. Backslashes are left as they are.
            if (sBuilder.ToString().Contains(@"""")) sBuilder.Replace(@"""", @"\""");
            return @"""" + sBuilder + @"""";
        }

        /// <summary>
        /// Repeat the string N times
        /// </summary>
        /// <param name="s"></param>
        /// <param name="reps"></param>
        /// <returns></returns>
        public static string Repeat(this string s, int reps)
        {
            // A negative reps makes the capacity negative and throws before the reps check is
            // reached.
            var sBuilder = new StringBuilder(reps * s.Length);
            if (reps > 0)
            {
                for (int q = 0; q < reps; q++)
                {
                    sBuilder.Append(s);
                }
            }
            return sBuilder.ToString();
        }

        /// <summary>
        /// Snip off portion of string after the specified string is found
        /// </summary>
        /// <param name="s"></param>
        /// <param name="stop"></param>
        /// <returns></returns>
        public static string TextBefore(this string s, string stop)
        {
            string result = String.Empty;
            if (string.IsNullOrEmpty(stop)) return result;
            var pos = s.IndexOf(stop, StringComparison.Ordinal);
            // When stop is absent, the whole string is returned.
            result = (pos >= 0) ? s.Substring(0, pos) : s;
            return result;
        }

        /// <summary>
        /// Snip off position of string before the specified string is found
        /// </summary>
        /// <param name="s"></param>
        /// <param name="stop"></param>
        /// <returns></returns>
        public static string TextAfter(this string s, string stop)
        {
            string result = String.Empty;
            if (string.IsNullOrEmpty(stop)) return result;
            var pos = s.IndexOf(stop, StringComparison.Ordinal);
            // When stop is absent, the result is empty.
            if (pos >= 0) result = s.Substring(pos + stop.Length);
            return result;
        }
    }
}
