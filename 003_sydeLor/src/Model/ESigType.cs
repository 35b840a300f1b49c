/*
 * The signature types of the reconciled items; each value is the host's signature type number
 * (Keys.ESIG_TYPES), so SIGN.<number> is the event of its signatures.
 */
namespace sydeLor.Model
{
    public enum ESigType
    {
        Problem = Keys.ESIG_TYPES.ESIG_RPR,
        Medication = Keys.ESIG_TYPES.ESIG_RME,
        Allergy = Keys.ESIG_TYPES.ESIG_RAR
    }
}
