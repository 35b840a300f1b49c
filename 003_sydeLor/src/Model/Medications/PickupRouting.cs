/*
 * Defines the five known pickup routings, each a code and a name, and looks one up by its
 * one-letter code in a static table built when the type is first used.
 */
using System.Collections.Generic;

namespace sydeLor.Model.Medications
{
    public class PickupRouting : CodeType
    {
        private static readonly Dictionary<string, PickupRouting> AllRoutings = GetKnownRoutings();

        public PickupRouting(string code, string name)
        {
            Code = code;
            Name = name;
        }

        public bool Available { get; set; }

        /// <summary>
        /// Returns the shared cached instance, so Available set on it is seen by every later
        /// caller; an unknown code gives null, and a null code makes ContainsKey throw
        /// ArgumentNullException.
        /// </summary>
        public static PickupRouting FromCode(string code)
        {
            PickupRouting routing = null;
            if (AllRoutings.ContainsKey(code))
            {
                routing = AllRoutings[code];
            }

            return routing;
        }

        /// <summary>
        /// Every call builds new instances, apart from the cached table that FromCode reads.
        /// </summary>
        public static Dictionary<string, PickupRouting> GetKnownRoutings()
        {
            var knownRoutings = new Dictionary<string, PickupRouting>
            {
                {"C", new PickupRouting("C", "Clinic")},
                {"M", new PickupRouting("M", "Mail")},
                {"W", new PickupRouting("W", "Window")},
                {"E", new PickupRouting("E", "Outside Pharmacy - eRx")},
                {"P", new PickupRouting("P", "Outside Pharmacy - Print")}
            };

            return knownRoutings;
        }
    }
}
