/*
 * Declares an empty subclass that inherits everything from ProblemUnitInfo and adds nothing.
 */
namespace NORVOTRO.Model
{
    public class ProviderAllActiveUnitInfo : ProblemUnitInfo
    {
    }
}
