/*
 * Defines the fixed set of pickup routings, each a one-letter code with a display name. They are
 * built once in the static constructor and looked up by code through FromCode, where an unknown
 * code gives null.
 */
using System.Collections.Generic;

namespace sydeLor.Model
{
    /// <summary>
    /// This is the Pickup Routing domain object (Code/Name protocol)
    /// </summary>
    public class PickupRouting : CodeType
    {
        /// <summary>
        /// Lookup dictionary
        /// </summary>
        private static Dictionary<string, PickupRouting> _routingsByCode;

        /// <summary>
        /// Constructor for PickupRouting class
        /// </summary>
        /// <param name="code">Pickup Routing Code</param>
        /// <param name="name">Pickup Routing Name</param>
        public PickupRouting(string code, string name)
        {
            Code = code;
            Name = name;
        }

        /// <summary>
        /// Retrieves the PickupRouting object associated with the given code
        /// </summary>
        /// <param name="code">Pickup Routing Code</param>
        /// <returns>PickupRouting object that corresponds to the passed code</returns>
        public static PickupRouting FromCode(string code)
        {
            PickupRouting retVal = null;
            // A null code makes the dictionary lookup throw ArgumentNullException rather than
            // return null.
            if (_routingsByCode.ContainsKey(code))
            {
                retVal = _routingsByCode[code];
            }
            return retVal;
        }

        /// <summary>
        /// Static constructor
        /// </summary>
        static PickupRouting()
        {
            // Filled in a local dictionary and assigned to the static field only when complete; a
            // duplicate key would make Add throw and fail type initialization. Each key must equal
            // the Code of the object it maps to.
            Dictionary<string, PickupRouting> tempDict = new Dictionary<string, PickupRouting>();

            // Clinics
            tempDict.Add("C", new PickupRouting("C", "Clinic"));
            // Mail 
            tempDict.Add("M", new PickupRouting("M", "Mail"));
            // window
            tempDict.Add("W", new PickupRouting("W", "Window"));
            // Outside Pharmacy
            tempDict.Add("E", new PickupRouting("E", "Outside Pharmacy - eRx"));
            // Paper
            tempDict.Add("P", new PickupRouting("P", "Outside Pharmacy - Print"));

            _routingsByCode = tempDict;
        }

    }
}
