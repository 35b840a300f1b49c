/*
 * Returns the value of the first listed key present in the dictionary, or the given default when
 * none is or the dictionary is null; keys "a","b" with only "b" present give the value for "b".
 */
using System.Collections.Generic;

namespace sydeLor.Util
{
    public static class DictionaryExtensions
    {
        /// <summary>
        ///     Returns the first value in the <see cref="keys" /> sequence that exists in this lookup.  Returns the default of
        ///     type <see cref="T" /> if no key is present in this Lookup.
        /// </summary>
        public static K FirstValue<T, K>(this Dictionary<T, K> me, K notFoundDefault, params T[] keys)
        {
            if (me == null) return notFoundDefault;
            foreach (var key in keys)
                if (me.ContainsKey(key)) return me[key];

            return notFoundDefault;
        }
    }
}
