/*
 * Observed-or-historical code; a CodeType with nothing added.
 */
namespace sydeLor.Model.Allergies
{
    public class ObservedHistorical : CodeType 
    {
    }
}
