/*
 * Holds medication defaults as plain stored values: priority choices with a chosen default, a
 * message flag, a refill count and a pickup routing.
 */
namespace sydeLor.Model.Medications
{
  using System.Collections.Generic;
  using NORVOTRO.Model;

  public class MedsDefaults
  {
    /// <summary>
    /// Only this class replaces the list; callers change its contents in place.
    /// </summary>
    public System.Collections.Generic.IList<StringId> Priorities { get; private set; }
    StringId defaultPriority;
    /// <summary>
    /// Stored as given, with no check that it appears in Priorities.
    /// </summary>
    public StringId DefaultPriority { get { return defaultPriority; } set { defaultPriority = value; } }   

    /// <summary>
    /// Priorities starts as an empty list, so it is not null after construction.
    /// </summary>
    public MedsDefaults() { this.Priorities = new List<StringId>(); }
    bool displayMessage;
    public bool DisplayMessage
    {
      get
      {
        return displayMessage;
      }
      set
      {
        displayMessage = value;
      }
    }

    int defaultRefills;
    public int DefaultRefills
    {
        get
        {
          return defaultRefills;
        }
        set
        {
          defaultRefills = value;
        }
    }

    PickupRouting defaultPickup;
    public PickupRouting DefaultPickup
    {
      get
      {
        return defaultPickup;
      }
      set
      {
        defaultPickup = value;
      }
    }
  }
}
