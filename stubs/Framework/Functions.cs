// Stand-in for the host's helper functions (MSC.VC.Common): FileMan dates, M delimiters, pieces
// of caret strings and the comma text the session's list calls return.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace MSC.VC.Common
{
    public static partial class MFunctions
    {
        public const string U = "^";
    }

    public static partial class DateFunctions
    {
        /// <summary>FileMan date: (year - 1700) YYY, month MM, day DD, and .HHMMSS when a time is set.</summary>
        public static string DateToFMDateStr(DateTime date)
        {
            var text = ((date.Year - 1700) * 10000 + date.Month * 100 + date.Day).ToString(CultureInfo.InvariantCulture);
            if (date.TimeOfDay.Ticks != 0)
                text += ("." + date.ToString("HHmmss", CultureInfo.InvariantCulture)).TrimEnd('0');
            return text;
        }
    }

    public static partial class StringFunctions
    {
        /// <summary>
        /// The pos-th (1-based, default 1) piece of data split by delim, or "" when there is none.
        /// pos is a params array so that a part's own Piece(this string, string, int), imported
        /// beside this one, is the better match for its callers and no call is ambiguous.
        /// </summary>
        public static string Piece(this string data, string delim, params int[] position)
        {
            return MFunctions.Piece(data, delim, position.Length > 0 ? position[0] : 1);
        }
    }

    public static partial class Utility
    {
        /// <summary>Reads comma text: items split by commas, an item in double quotes may hold commas and doubled quotes.</summary>
        public static void CommaTextToList(string text, ArrayList list)
        {
            list.Clear();
            if (string.IsNullOrEmpty(text))
                return;
            var item = new StringBuilder();
            var quoted = false;
            for (var i = 0; i < text.Length; i++)
            {
                var c = text[i];
                if (quoted)
                {
                    if (c == '"' && i + 1 < text.Length && text[i + 1] == '"')
                    {
                        item.Append('"');
                        i++;
                    }
                    else if (c == '"')
                        quoted = false;
                    else
                        item.Append(c);
                }
                else if (c == '"')
                    quoted = true;
                else if (c == ',')
                {
                    list.Add(item.ToString());
                    item.Clear();
                }
                else
                    item.Append(c);
            }
            list.Add(item.ToString());
        }

        /// <summary>Writes lines as comma text, each item quoted.</summary>
        public static string ListToCommaText(IEnumerable<string> lines)
        {
            return string.Join(",", lines.Select(l => "\"" + (l ?? "").Replace("\"", "\"\"") + "\""));
        }
    }
}
