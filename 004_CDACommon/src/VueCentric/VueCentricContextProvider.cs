/*
 * Supplies the current encounter, patient, session, site and user, plus the FMToday value, by
 * forwarding each property to the matching VCInit call. Nothing is stored here, so every read asks
 * VCInit again and reflects its current state.
 */
using MSC.VC.Common;

namespace CDACommon.VueCentric
{
    public class VueCentricContextProvider : IContextProvider
    {
        public CSS_Encounter.ICSS_Encounter Encounter {
            get {
                return VCInit.VCEncounter();
            }
        }


        public CSS_Patient.ICSS_Patient Patient {
            get {
                return VCInit.VCPatient();
            }
        }


        public CIA_CSS.ICSS_Session Session {
            get {
                return VCInit.VCSession();
            }
        }


        public CSS_Site.ICSS_Site Site {
            get {
                return VCInit.VCSite();
            }
        }


        public CSS_User.ICSS_User User {
            get {
                return VCInit.VCUser();
            }
        }


        public double FMToday {
            get {
                return VCInit.FMToday();
            }
        }
    }
}
