/*
 * Parses date text by trying a series of parsers in a fixed order and returning the first success.
 * Each failure falls through to the next, and when all fail the result is false with
 * DateTime.MinValue.
 */
using System;
using sydeLor.Model;
using sydeLor.Model.Problems;
using MSC.VC.Common;
using NORVOTRO.Model;

namespace sydeLor.Util
{
    /// <summary>
    ///     Anything that has to do with any explicit conversion between any .NET-defined type and any non-framework-defined
    ///     type should go in this class.
    /// </summary>
    public static class ConversionExtensions
    {
        /// <summary>
        ///     The generic Parse methods from the C# standard library do not support a wide enough variety on community heath
        ///     organizations received and sent CDA's.  This method will safely try to parse most common open community health.
        ///     This method will never throw an exception and if it can't parse your date you will get false and a value of
        ///     <see cref="DateTime.MinValue" />.
        /// </summary>
        public static bool TryToDateTime(this string dateString, out DateTime dt)
        {
            // Null, empty or whitespace-only text fails at once, before any parser runs.
            if (string.IsNullOrWhiteSpace(dateString))
            {
                dt = DateTime.MinValue;
                return false;
            }

            // DateTime can parse most things... but we have found that on the magnitude of x * 10k processed C-CDA's it
            // has its limits.  Because this is the one that can parse essentially every known format, we will try it first.
            if (DateTime.TryParse(dateString, out var ccdaDateTime))
            {
                dt = ccdaDateTime;
                return true;
            }

            // If it can't be parsed by the many permutations of DateTime.Parse, maybe it is in the strange format used at VA 
            if (DateFunctions.IsFMDateTime(dateString))
            {
                // Once IsFMDateTime accepts the text, FMDateStrToDate's result is returned as a
                // success.
                dt = DateFunctions.FMDateStrToDate(dateString);
                return true;
            }

            // Custom date type used in BEH
            if (USRealmDateTime.TryParse(dateString, out var realmDt))
            {
                dt = realmDt;
                return true;
            }

            // Finally, try the legacy CIR original version of the same code
            if (IPDate.TryParse(dateString, out var problemsDt))
            {
                // IPDate yields its value through its DateTime property.
                dt = problemsDt.DateTime;
                return true;
            }

            dt = DateTime.MinValue;
            return false;
        }
    }
}
