/*
 * Holds medication order defaults for priority, refills and pickup routing.
 */
using System.Collections.Generic;

namespace sydeLor.Model
{
  public class MedsDefaults
  {
    public IList<StringId> Priorities { get; private set; }

    public StringId DefaultPriority { get; set; }

    public MedsDefaults()
    {
      // Starts empty; the private setter lets callers fill the list but not replace it.
      Priorities = new List<StringId>();
    }

    public bool DisplayMessage { get; set; }
    public int DefaultRefills { get; set; }

    public PickupRouting DefaultPickup { get; set; }
  }
}
