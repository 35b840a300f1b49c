/*
 * Makes MedicationRoute objects from split server fields. Get takes the first part as the Ien and
 * returns the entry stored under that Ien in the static Cache. When there is none, it builds a new
 * route from the remaining parts.
 */
#region

using System.Collections.Generic;

#endregion

namespace sydeLor.Model.Medications
{
    public class MedicationRoute
    {
        public string Abbreviation { get; set; }

        public string Expansion { get; set; }

        public string Ien { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// parts needs at least two elements. A missing third or fourth element leaves Abbreviation
        /// or Expansion null. A cached route is returned as it is, shared between callers, and the
        /// rest of parts is ignored.
        /// </summary>
        public static MedicationRoute Get(string[] parts)
        {
            MedicationRoute route;
            var ien = parts[0];

            if (Cache.ContainsKey(ien))
            {
                route = Cache[ien];
            }
            else
            {
                route = new MedicationRoute
                        {
                            Ien = ien,
                            Name = parts[1],
                            Abbreviation = parts.Length > 2 ? parts[2] : null,
                            Expansion = parts.Length > 3 ? parts[3] : null
                        };
                Cache[ien] = route;
            }

            return route;
        }

        public override string ToString()
        {
            return Name ?? base.ToString();
        }

        private static readonly Dictionary<string, MedicationRoute> Cache = new Dictionary<string, MedicationRoute>();
    }
}
