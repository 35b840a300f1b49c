/*
 * Builds the list of an enum's values, in the order Enum.GetValues gives, and caches it per type
 * so later calls return the stored list.
 */
using System;
using System.Collections.Generic;

namespace sydeLor.Util
{
    public static class EnumHelpers
    {
        static readonly Dictionary<Type, object> _lists = new Dictionary<Type, object>();

        public static IList<T> GetEnumList<T>()
        {
            IList<T> result = null;

            Type enumType = typeof(T);

            object cached;
            bool found;
            lock (_lists)
            {
                found = _lists.TryGetValue(enumType, out cached);
            }

            if (found)
            {
                // Later callers share this same list instance, so changing it changes every later
                // result.
                result = (IList<T>)cached;
            }
            else
            {
                result = new List<T>();

                // T must be an enum type; otherwise Enum.GetValues throws ArgumentException.
                foreach (object item in Enum.GetValues(enumType))
                {
                    result.Add((T)item);
                }

                lock (_lists)
                {
                    // Checked again under the lock so that two callers building the list at once
                    // don't make Add throw on a duplicate key.
                    if (!_lists.ContainsKey(enumType))
                    {
                        _lists.Add(enumType, result);
                    }
                }
            }

            return result;
        }
    }
}
