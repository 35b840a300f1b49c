/*
 * Holds order defaults: pickup routing, priority, refill count and a display flag. It also holds a
 * list of priorities that starts empty and can be filled but not replaced from outside.
 */
#region

using System.Collections.Generic;

#endregion

namespace sydeLor.Model.Medications
{
    public class MedsDefaults
    {
        public PickupRouting DefaultPickup { get; set; }

        public StringId DefaultPriority { get; set; }

        public int DefaultRefills { get; set; }

        public bool DisplayMessage { get; set; }

        public IList<StringId> Priorities { get; private set; }

        public MedsDefaults() { Priorities = new List<StringId>(); }
    }
}
