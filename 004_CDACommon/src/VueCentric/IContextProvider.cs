/*
 * Exposes the host's current encounter, patient, session, site and user objects, plus FMToday as a
 * double, to code that needs that context.
 */
using CIA_CSS;
using CSS_Encounter;
using CSS_Patient;
using CSS_Site;
using CSS_User;

namespace CDACommon.VueCentric
{
    public interface IContextProvider
    {
        ICSS_Encounter Encounter { get; }
        ICSS_Patient Patient { get; }
        ICSS_Session Session { get; }
        ICSS_Site Site { get; }
        ICSS_User User { get; }
        double FMToday { get; }
    }
}
