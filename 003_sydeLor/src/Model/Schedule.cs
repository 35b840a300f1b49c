/*
 * Parses schedule records of name, expansion, type and admin times into Schedule objects and keeps
 * one shared instance per name in a static cache. The first call for a name fixes its fields, and
 * later calls with different parts return that cached object unchanged.
 */
using System.Collections.Generic;

namespace sydeLor.Model
{
    /// <summary>
	/// This is used from the PSOjRpc interface
	/// </summary>
	public class Schedule
    {
        /// <summary>
        /// Keyed by schedule name; entries are only ever added, never removed or replaced.
        /// </summary>
        private static readonly Dictionary<string, Schedule> _cache = new Dictionary<string, Schedule>();
        #region Properties
		/// <summary>
        /// schedule name
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// expansion in the PSS SCHEDULE
        /// </summary>
        public string Expansion { get; set; }

        public string Type { get; set; }

        public string AdminTimes { get; set; }
        #endregion
        #region Methods
        /// <summary>
        /// Overriden from the Object class, return a string representation of the
        /// object using thename property
        /// </summary>
        /// <returns>Schedule Name as string</returns>
        public override string ToString()
        {
            return Name;
        }
        #endregion

        /// <summary>
        /// Initializes a Schedule object from the Schedule cache.
        /// If no such schedule object is cached, then it creates a new schedule object and caches it.
        /// </summary>
        /// <param name="parts">{Name}; {Expansion}; {Type}; {AdminTimes}</param>
        /// <returns>The schedule object</returns>
        public static Schedule Get(string[] parts)
        {
            Schedule sched = null;
            // When the name is not yet cached, parts must hold at least four elements, because
            // indexes 1 to 3 are read.
            string key = parts[0];

            if (_cache.ContainsKey(key))
            {
                sched = _cache[key];
            }
            else
            {
                sched = new Schedule
                            {
                                Name = key,
                                Expansion = parts[1],
                                Type = parts[2],
                                AdminTimes = parts[3]    
                            };

                // An empty expansion falls back to the name, e.g. a first Get("Q4H") stores
                // Expansion "Q4H".
                if (string.IsNullOrEmpty(sched.Expansion))
                    sched.Expansion = sched.Name;

                _cache.Add(key, sched);
            }

            return sched;
        }

        /// <summary>
        /// Caches a bare schedule whose Expansion equals the name and whose Type and AdminTimes are
        /// empty, unless the name is already cached.
        /// </summary>
        public static Schedule Get(string name)
        {
            return Get(new string[] {name, string.Empty, string.Empty, string.Empty});
        }
    }
}
