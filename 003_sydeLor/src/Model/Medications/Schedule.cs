/*
 * Interns schedules by name: Get returns one shared Schedule per name, building it from a string
 * array on the first request and reusing it afterwards.
 */
using System.Collections.Generic;

namespace sydeLor.Model.Medications
{
    public class Schedule
    {
        private static readonly Dictionary<string, Schedule> Cache = new Dictionary<string, Schedule>();

        public string AdminTimes { get; set; }
        public string Expansion { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }

        /// <summary>
        /// On a cache hit only parts[0] is read, so a later call with a different expansion, type
        /// or admin times gets the earlier values. On a miss parts needs at least four entries, and
        /// an empty expansion falls back to the name.
        /// </summary>
        public static Schedule Get(string[] parts)
        {
            Schedule result;
            string name = parts[0];
            if (Cache.ContainsKey(name))
            {
                result = Cache[name];
            }
            else
            {
                result = new Schedule
                {
                    Name = name,
                    Expansion = parts[1],
                    Type = parts[2],
                    AdminTimes = parts[3]
                };

                if (string.IsNullOrEmpty(result.Expansion))
                {
                    result.Expansion = result.Name;
                }

                Cache.Add(name, result);
            }
            return result;
        }

        /// <summary>
        /// If this is the first request for name, the cached Schedule gets Expansion equal to the
        /// name and empty Type and AdminTimes.
        /// </summary>
        public static Schedule Get(string name)
        {
            return Get(new[] {name, string.Empty, string.Empty, string.Empty});
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
