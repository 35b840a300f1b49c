/*
 * Parses C-CDA US Realm date-time strings (8 to 14 digits with an optional signed four-digit
 * offset) into year-to-second parts. It converts them to a DateTime marked UTC and formats them in
 * short, mid and long styles. Instances come only from TryParse, which Parse and the static
 * ToDateTime wrap. HasTime records whether an hour was present, and it decides whether the short
 * and mid formats include the time. The offset only marks where the digits end; its value is never
 * applied.
 */
using System;
using System.Text.RegularExpressions;
using MSC.VC.Common;

namespace sydeLor.Model
{
    /// <summary>
    /// This class is a wrapper for the US RealmDateTime type as defined in C-CDA.
    /// In short, the dates are formatted as YYYYMMDDhhmmss and timezones are denoted
    /// by a +- followed by a four digit offset from UTC (Prime Meridian).
    /// This class encapsulates a great deal of the checking required to determine if
    /// a string resembles a US Realm Date Time and also converts the stored  information
    /// into a .NET frameworks based DateTime value.
    /// </summary>
    public class USRealmDateTime
    {
        #region Fields and Constants
        private const string FormatDateOnly = "MM/dd/yyyy";
        private const string FormatDateTime = "MM/dd/yyyy HH:mm:ss";
        private const string FormatDateMid = "MMM dd, yyyy";
        private const string FormatDateTimeMid = "MMM dd, yyyy HH:mm:ss";
        private const string FormatDateLong = "MMMM dd, yyyy";
        /// <summary>
        /// Anchored at the start only, so IsMatch accepts any string beginning with 8 to 14
        /// consecutive digits, with or without trailing text.
        /// </summary>
        private static readonly Regex IsValidCheck = new Regex(@"^([0-9]{8,14})([+-][0-9]{4})?", RegexOptions.Compiled);
        /// <summary>
        /// TryParse takes the first '-' or '+' as the start of the offset, which fixes how many
        /// leading digits are date and time.
        /// </summary>
        private static readonly char[] OffsetIndicators = new[] { '-', '+' };
        private int Year = 0;
        private int Month = 0;
        private int Day = 0;
        /// <summary>
        /// Time parts stay 0 when the input stops before them.
        /// </summary>
        private int Hour = 0;
        private int Minute = 0;
        private int Second = 0;

        /// <summary>
        /// True once the input has at least an hour; minutes and seconds are not required.
        /// </summary>
        public bool HasTime = false;

        #endregion

        #region Constructor
        /// <summary>
        /// Default and only constructor. This is intentionally set to private
        /// so the object here can only be constructed via the factory methods.
        /// </summary>
        private USRealmDateTime()
        {
        }
        #endregion

        #region Implicit Operators
        /// <summary>
        /// Implicit conversion to date time.
        /// </summary>
        /// <param name="me">The me.</param>
        public static implicit operator DateTime(USRealmDateTime me)
        {
            // Converting a null instance throws NullReferenceException.
            return me.ToDateTime();
        }

        /// <summary>
        /// Implicit conversion to nullable date time.
        /// </summary>
        /// <param name="me">The me.</param>
        public static implicit operator DateTime?(USRealmDateTime me)
        {
            // Never yields null; a null instance throws instead of converting to null.
            return me.ToDateTime();
        }
        #endregion

        #region Public Non-Static Methods
        /// <summary>
        /// Converts the stored information into a .NET DateTime
        /// value marked as UTC.
        /// </summary>
        public DateTime ToDateTime()
        {
            // Throws ArgumentOutOfRangeException for impossible parts such as month 13 or hour 25.
            return new DateTime(Year, Month, Day, Hour, Minute, Second, DateTimeKind.Utc);
        }
        #endregion

        #region ToString methods
        /// <summary>
        /// To the long date string.
        /// </summary>
        public string ToLongDateString()
        {
            return ToDateTime().ToString(FormatDateLong);
        }

        /// <summary>
        /// To the mid string.
        /// </summary>
        /// <param name="includeTime">if set to <c>true</c> [include time].</param>
        /// <returns></returns>
        public string ToMidString(bool includeTime = true)
        {
            var formatter = FormatDateMid;
            // Time is shown only when it is both requested and parsed.
            if (includeTime && HasTime) formatter = FormatDateTimeMid;

            return ToDateTime().ToString(formatter);
        }

        /// <summary>
        /// To the short string.
        /// </summary>
        /// <param name="includeTime">if set to <c>true</c> [include time].</param>
        public string ToShortString(bool includeTime = true)
        {
            var formatter = FormatDateOnly;
            if (includeTime && HasTime) formatter = FormatDateTime;

            return ToDateTime().ToString(formatter);
        }
        #endregion

        #region Factory Static Methods
        /// <summary>
        /// Given a value, determine if it constitutes a valid US Realm Date Time format
        /// </summary>
        /// <param name="value">The value.</param>
        public static bool IsUsRealmDateTime(string value)
        {
            if (String.IsNullOrEmpty(value)) return false;
            return (IsValidCheck.IsMatch(value));
        }

        /// <summary>
        /// Factory method that attempts to parse an input string that conforms to
        /// the data format standardized in the C-CDA.
        /// </summary>
        /// <returns>USRealmDateTime object</returns>
        /// <param name="input">Input string that conforms to C-CDA</param>
        /// <exception cref="ArgumentException">If the data provided is not in US Realm Date Time format</exception>
        public static USRealmDateTime Parse(string input)
        {
            USRealmDateTime usRealmDateTime;
            if (!TryParse(input, out usRealmDateTime)) throw new ArgumentException("Input string does not conform to US Realm Date Time format");
            return usRealmDateTime;
        }

        /// <summary>
        /// Converts a given input to a nullable date using TryParse
        /// </summary>
        /// <param name="input">Input value</param>
        public static DateTime? ToDateTime(string input)
        {
            USRealmDateTime usRealmDateTime;
            // Null when parsing fails, but out-of-range parts can still throw during the
            // conversion.
            return TryParse(input, out usRealmDateTime) ? usRealmDateTime : (DateTime?)null;
        }

        /// <summary>
        /// Factory method to try to parse an input
        /// </summary>
        /// <param name="input">Input string</param>
        /// <param name="usrdt">USRealmDateTime instance</param>
        public static bool TryParse(string input, out USRealmDateTime usrdt)
        {
            if (!IsUsRealmDateTime(input))
            {
                usrdt = null;
                return false;
            }

            var rawDateTime = new USRealmDateTime();
            // parsingIdx is the length of the digit part: 12 digits followed by "-0500" gives 12,
            // so hour and minute are read and seconds stay 0.
            var parsingIdx = input.IndexOfAny(OffsetIndicators);
            if (parsingIdx == -1) parsingIdx = input.Length;

            // Digits are read from position 0, so the value must start with them.
            rawDateTime.Year = int.Parse(input.Substring(0, 4));
            rawDateTime.Month = int.Parse(input.Substring(4, 2));
            rawDateTime.Day = int.Parse(input.Substring(6, 2));
            // Thresholds 10, 12 and 14 decide which time parts are read: 11 digits read only the
            // hour, and 8 or 9 read the date only.
            if (parsingIdx >= 10)
            {
                rawDateTime.HasTime = true;
                rawDateTime.Hour = int.Parse(input.Substring(8, 2));
                
            }
            if (parsingIdx >= 12) rawDateTime.Minute = int.Parse(input.Substring(10, 2));
            if (parsingIdx >= 14) rawDateTime.Second = int.Parse(input.Substring(12, 2));

            usrdt = rawDateTime;
            return true;
        }
        #endregion
    }
}
