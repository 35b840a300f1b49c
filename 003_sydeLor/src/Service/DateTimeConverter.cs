using System;
using System.Globalization;

namespace sydeLor.Service
{
    /// <summary>
    /// Description: This class converts w2k2 date/time string to .NET DateTime
    /// </summary>
    public static class DateTimeConverter
    {
        /// <summary>
        /// Convert a w2k2 date/time string to .NET DateTime object
        /// </summary>
        /// <param name="dateTimeString">Date time in a w2k2 string format</param>
        /// <returns>.NET Date time object</returns>
        public static DateTime ConvertToDateTime(string dateTimeString)
        {

            string validDateTime = dateTimeString;

            // Only 8- and 19-character strings are read as starting with yyyyMMdd; a 19-character
            // one (yyyyMMddHHmmss and a signed four-digit offset) keeps its time and drops the
            // offset. For example, "20140315" becomes "03/15/2014". Any other length goes straight
            // to Convert.ToDateTime, which throws FormatException if it cannot parse the string. A
            // null string throws at Length.
            if (dateTimeString.Length == 8 || dateTimeString.Length == 19)
            {
                string year = dateTimeString.Substring(0, 4);
                string month = dateTimeString.Substring(4, 2);
                string day = dateTimeString.Substring(6, 2);

                // This month-first string is parsed with the invariant culture, so it reads the
                // same under every current culture.
                validDateTime = month + "/" + day + "/" + year;
                if (dateTimeString.Length == 19) validDateTime += " " + dateTimeString.Substring(8, 2) + ":" + dateTimeString.Substring(10, 2) + ":" + dateTimeString.Substring(12, 2);
                return Convert.ToDateTime(validDateTime, CultureInfo.InvariantCulture);
            }

            return Convert.ToDateTime(validDateTime);
        }

        /// <summary>
        /// Converts a w2k2 date/time string to a .NET DateTime and
        /// formats it to display as an abbreviated month, day and year.
        /// </summary>
        /// <param name="dateTimeString">W2k2 date/time string.</param>
        /// <returns>A string formatted as an abbreviated date.</returns>
        public static string ConvertDateTime(string dateTimeString)
        {
            // Null or empty input returns an empty string instead of throwing as ConvertToDateTime
            // would.
            if (String.IsNullOrEmpty(dateTimeString))
                return "";

            // Gives, for example, "Mar 15, 2014"; the month abbreviation comes from the current
            // culture.
            return ConvertToDateTime(dateTimeString).ToString(@"MMM d, yyyy");
        }
        /// <summary>
        /// Converts and formats a w2k2 date/time string to a .NET DateTime and
        /// formats to display as a short date string.
        /// </summary>
        /// <param name="dateTimeString">W2k2 date/time string.</param>
        /// <returns>A string formatted as a short date.</returns>
        public static string FormatDate(string dateTimeString)
        {
            if (String.IsNullOrEmpty(dateTimeString))
                return "";

            return FormatDate(ConvertToDateTime(dateTimeString));
        }

        /// <summary>
        /// Formats a .NET DateTime to a short date string.
        /// </summary>
        /// <param name="dateTime">DateTime to format.</param>
        /// <returns>A string formatted as a short date.</returns>
        public static string FormatDate(DateTime dateTime)
        {
            return dateTime.ToString(@"MM/dd/yyyy");
        }

        /// <summary>
        /// Converts and formats a w2k2 date/time string to a .NET DateTime and
        /// formats to display as a short date and time string.
        /// </summary>
        /// <param name="dateTimeString">W2k2 date/time string.</param>
        /// <returns>A string formatted as a short date and time.</returns>
        public static string FormatDateTime(string dateTimeString)
        {
            if (String.IsNullOrEmpty(dateTimeString))
                return "";

            return FormatDateTime(ConvertToDateTime(dateTimeString));
        }

        /// <summary>
        /// Formats a .NET DateTime to a short date and time string.
        /// </summary>
        /// <param name="dateTime">DateTime to format.</param>
        /// <returns>A string formatted as a short date and time.</returns>
        public static string FormatDateTime(DateTime dateTime)
        {
            // hh is the 12-hour clock and tt the AM/PM designator, so 15:05:09 shows as 03:05:09
            // PM.
            return dateTime.ToString(@"MM/dd/yyyy hh:mm:ss tt");
        }

        /// <summary>
        /// Converts and formats a w2k2 date/time string to a .NET DateTime and
        /// formats to display as a short time string.
        /// </summary>
        /// <param name="dateTimeString">W2k2 date/time string.</param>
        /// <returns>A string formatted as a short time.</returns>
        public static string FormatTime(string dateTimeString)
        {
            if (String.IsNullOrEmpty(dateTimeString))
                return "";

            return FormatTime(ConvertToDateTime(dateTimeString));
        }

        /// <summary>
        /// Formats a .NET DateTime to a short time string.
        /// </summary>
        /// <param name="dateTime">DateTime to format.</param>
        /// <returns>A string formatted as a short time.</returns>
        public static string FormatTime(DateTime dateTime)
        {
            return dateTime.ToString("hh:mm:ss tt");
        }

        /// <summary>
        /// Takes a zero-padded two-digit month; "1" or "13" returns "Unknown" rather than throwing.
        /// </summary>
        private static string Month(string month)
        {
            switch (month)
            {
                case "01":
                    return "Jan";
                case "02":
                    return "Feb";
                case "03":
                    return "Mar";
                case "04":
                    return "Apr";
                case "05":
                    return "May";
                case "06":
                    return "Jun";
                case "07":
                    return "Jul";
                case "08":
                    return "Aug";
                case "09":
                    return "Sep";
                case "10":
                    return "Oct";
                case "11":
                    return "Nov";
                case "12":
                    return "Dec";
                default:
                    return "Unknown";
            }
        }
    }
}
