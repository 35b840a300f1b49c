/*
 * Folds lines of detail text into a NullSafeLookup of key to value, joining continuation lines
 * onto the value of the key before them. ConsolidateLines recognizes keys by a given list of
 * prefixes. ConsolidateMedDetails takes the first line as the medication and splits every other
 * line at a key:value separator.
 */
using System.Collections.Generic;
using System.Linq;
using MSC.VC.Common.Service.Logging;
using sydeLor.Model;

namespace sydeLor.Util
{
    /// <summary>
    ///     Anything that has to do with IEnumerable generics should go in this class
    /// </summary>
    public static class IEnumerableExtensions
    {
        /// <summary>
        ///     Consolidates lines of text found in <see cref="Medication" /> "details" lists. Any lines which don't
        ///     start with something we know begins a line are consolidated into a value for the <see cref="NullSafeLookup" />
        ///     key of the preceeding line.  The first key found in <see cref="keyNames" /> that prefixes any line in the
        ///     collection will be the key.
        /// </summary>
        public static NullSafeLookup ConsolidateLines(
            this IEnumerable<string> me,
            string[] keyNames,
            string keyValueSeparator = "",
            string lineSeparator = " ",
            params string[] keysUseNewlineSeparator)
        {
            if (keysUseNewlineSeparator == null) keysUseNewlineSeparator = new string[] { };

            // Prefixes are the key names with the separator appended, matched case-insensitively
            // against the untrimmed line, so a line with leading spaces never starts a key. Lines
            // before any match go under the empty key. With keys "Dose","Route" and separator ":",
            // the lines "Dose: 5 mg", "twice daily", "Route: oral" give Dose "5 mg twice daily"
            // and Route "oral".
            var keyWithSeparators = keyNames.Select(x => x + keyValueSeparator).ToArray();
            var working = new NullSafeLookup();
            var lastKey = "";

            foreach (var originalLine in me)
            {
                var line = originalLine.Trim();
                if (string.IsNullOrEmpty(line)) continue;

                for (var i = 0; i < keyWithSeparators.Length; i++)
                {
                    // The first matching prefix wins, so with an empty separator a key such as
                    // "Dose" also takes lines meant for "Dose Form" unless the longer key is
                    // listed first.
                    if (!originalLine.ToUpper().StartsWith(keyWithSeparators[i].ToUpper())) continue;

                    lastKey = keyNames[i];
                    line = originalLine.Substring(keyWithSeparators[i].Length).Trim();
                    break;
                }

                if (!working.TryGetValue(lastKey, out var currValue))
                    working[lastKey] = line;
                else if (keysUseNewlineSeparator.Contains(lastKey))
                    working[lastKey] += "\n" + line;
                else
                    working[lastKey] += lineSeparator + line;
            }

            return working;
        }

        public static NullSafeLookup ConsolidateMedDetails(this IEnumerable<string> me, string keyValueSeparator = ":",
            string lineSeparator = " ")
        {
            // Throws InvalidOperationException on an empty sequence, because the first line is
            // always taken as the medication, even if blank.
            if (!me.Any()) throw new System.InvalidOperationException("Sequence contains no elements");

            var working = new NullSafeLookup();

            working["Medication"] = me.First();
            var lastKey = "";

            foreach (var line in me.Skip(1))
            {
                if (string.IsNullOrWhiteSpace(line))
                    // Skip empty lines
                    continue;

                // Order # lines are stored under their own key and do not change lastKey, so a
                // continuation after them still joins the key before.
                if (line.StartsWith("Order #"))
                {
                    working["Order #"] = line.Substring("Order #".Length).Trim();
                    continue;
                }

                // A line starting with a space continues lastKey's value: " daily" after "Sig:
                // take 1" makes Sig "take 1 daily".
                if (line[0] == ' ')
                {
                    working[lastKey] += lineSeparator + line.Trim();
                    continue;
                }

                var i = line.IndexOf(keyValueSeparator);
                // A separator that is missing or at index 0 means no key, so the line is logged
                // and dropped.
                if (i < 1)
                {
                    LogService.Debug($"Failed to locate key:value separator string \"{keyValueSeparator}\" in line: \"{line}\"");
                    continue;
                }

                var key = line.Substring(0, i);
                // The key keeps any spaces before the separator, and a repeated key overwrites the
                // earlier value.
                var value = i == line.Length - 1 ? "" : line.Substring(i + keyValueSeparator.Length).Trim();

                working[key] = value;
                lastKey = key;
            }

            return working;
        }
    }
}
