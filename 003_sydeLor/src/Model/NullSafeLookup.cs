/*
 * A string dictionary whose indexer, Get and TryGetValue return an empty string for missing keys
 * instead of throwing. These members hide the base ones, so calls through a Dictionary reference
 * keep the base behaviour.
 */
using System.Collections.Generic;

namespace sydeLor.Model
{
    public class NullSafeLookup : Dictionary<string, string>
    {
        public new string this[string key]
        {
            get
            {
                string value;

                return base.TryGetValue(key, out value) ? value : "";
            }
            set { base[key] = value; }
        }

        public string Get(string key)
        {
            string value;

            return base.TryGetValue(key, out value) ? value : "";
        }

        /// <summary>
        /// Also returns false with an empty string when the key exists but its stored value is
        /// null.
        /// </summary>
        public new bool TryGetValue(string key, out string value)
        {
            string _value;
            base.TryGetValue(key, out _value);

            if (_value == null)
            {
                value = "";
                return false;
            }

            value = _value;
            return true;
        }
    }
}
