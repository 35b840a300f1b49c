/*
 * Provides a fixed table of five pickup routings keyed by one-letter code. The static constructor
 * fills the table before first use. FromCode looks a code up there, and returns the shared
 * instance or null.
 */
using System.Collections.Generic;

namespace sydeLor.Model.Medications
{
    public class PickupRouting : CodeType
    {
        static readonly Dictionary<string, PickupRouting> RoutingsByCode;

        public PickupRouting(string code, string name)
        {
            Code = code;
            Name = name;
        }

        /// <summary>
        /// An unknown code yields null rather than an exception. The lookup is case-sensitive, so
        /// "c" finds nothing while "C" finds Clinic.
        /// </summary>
        public static PickupRouting FromCode(string code)
        {
            PickupRouting o = null;
            if (RoutingsByCode.ContainsKey(code))
            {
                o =  RoutingsByCode[code];
            }
            return o;
        }

        /// <summary>
        /// The table is built in a local and assigned last, so RoutingsByCode is only ever seen
        /// complete.
        /// </summary>
        static PickupRouting()
        {
            var dct = new Dictionary<string, PickupRouting>();
            dct.Add("C", new PickupRouting("C","Clinic"));
            dct.Add("M", new PickupRouting("M", "Mail"));
            dct.Add("W", new PickupRouting("W", "Window"));
            dct.Add("E", new PickupRouting("E", "Outside Pharmacy - eRx"));
            dct.Add("P", new PickupRouting("P", "Outside Pharmacy - Print"));
            RoutingsByCode = dct;
        }
    }
}
