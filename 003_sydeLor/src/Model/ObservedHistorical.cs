/*
 * A CodeType subtype that adds no members and calls only the base constructor.
 */
namespace sydeLor.Model
{
  public class ObservedHistorical : CodeType
  {
    public ObservedHistorical() : base() { }
  }
}
