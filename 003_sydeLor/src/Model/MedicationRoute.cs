/*
 * Holds one medication route's identifier, name, abbreviation and expansion. Get builds a route
 * from an already split record whose fields are ien, name, an optional abbreviation and an
 * optional expansion. If _cache already holds that ien, Get returns the stored instance instead.
 * ToString shows the name so the route can be listed directly.
 */
using System.Collections.Generic;

namespace sydeLor.Model
{
    public class MedicationRoute
    {
        private string _edtEien;
        private string _abbrev;
        private string _expansion;
        private string _name;

        public string Ien
        {
            get { return _edtEien; }
            set { _edtEien = value; }
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public string Abbreviation
        {
            get { return _abbrev; }
            set { _abbrev = value; }
        }

        public string Expansion
        {
            get { return _expansion; }
            set { _expansion = value; }
        }

        public override string ToString()
        {
            // Falls back to the type name when Name is null.
            return Name ?? base.ToString();
        }

        /// <summary>
        /// Keyed by ien and shared by every caller of the static Get.
        /// </summary>
        private static readonly Dictionary<string, MedicationRoute> _cache = new Dictionary<string, MedicationRoute>();

        /// <summary>
        /// parts needs at least two entries, ien then name, or indexing throws
        /// IndexOutOfRangeException. A null ien throws in ContainsKey. Example: {"1","ORAL","PO"}
        /// gives Abbreviation PO and a null Expansion.
        /// </summary>
        public static MedicationRoute Get(string[] parts)
        {
            MedicationRoute route = null;
            string ien = parts[0];
            if (_cache.ContainsKey(ien))
            {
                route = _cache[ien];
            }
            else
            {
                route = new MedicationRoute
                            {
                                Ien = ien,
                                Name = parts[1],
                                Abbreviation = (parts.Length > 2)
                                                   ? parts[2]
                                                   : null,
                                Expansion = (parts.Length > 3)
                                                ? parts[3]
                                                : null
                            };
                _cache[ien] = route;
            }

            return route;
        }
    }
}
