// These are exposed for the time being to make it a bit easier for legacy CSS type code to flow - over time we should remove this dependency
using CSS_Encounter;
using CSS_Patient;
using CSS_Site;
using CSS_User;


namespace CDACommon.VueCentric
{
    /// <summary>
    /// Provides access to the relevant VueCentric user context - current site, user, patient, encounter, etc.
    /// </summary>
    public static class Context
    {
        #region Provider

        /// <summary>
        /// This field caches the provider, which is created on the first read of any property
        /// below.
        /// </summary>
        private static IContextProvider _instance = null;
        private static IContextProvider Instance
        {
            get
            {
                // The default provider is created only when none is cached yet, and every later
                // read reuses it.
                if (_instance == null) _instance = GetDefault();
                return _instance;
            }
        }

        private static IContextProvider GetDefault()
        {
            return new VueCentricContextProvider();
        }

        #endregion

        #region Properties to expose required elements

        /// <summary>
        /// Each property reads through to the provider on every access, so callers always see the
        /// provider's current object rather than a copy kept here.
        /// </summary>
        public static ICSS_Encounter Encounter => Instance.Encounter;

        public static ICSS_Patient Patient => Instance.Patient;

        public static CIA_CSS.ICSS_Session Session => Instance.Session;

        public static ICSS_Site Site => Instance.Site;

        public static ICSS_User User => Instance.User;

        public static double FMToday => Instance.FMToday;

        /// <summary>The host's view manager (brings a part's view to the front).</summary>
        public static CIA_CSS.ICSS_Vim Vim => Session.Vim;

        /// <summary>Shows text in the host's status bar (the session's local STATUS event).</summary>
        public static void SetStatus(string text) => Session.EventFireLocal("STATUS", text);

        #endregion

        /// <summary>
        /// Returns a value indicating whether or not the current user context contains an unlocked visit
        /// </summary>
        public static bool UnlockedVisitSelected
        {
            get
            {
                try
                {
                    bool ret = false;
                    // False when there is no encounter, when VisitID is null or empty, or when the
                    // visit is locked. For example, an empty VisitID gives false whatever Locked
                    // holds.
                    if (Encounter != null)
                        ret = !(string.IsNullOrEmpty(Encounter.VisitID)) && !Encounter.Locked;

                    return ret;
                }
                catch
                {
                    // Any exception while reading the encounter yields false instead of
                    // propagating to the caller.
                    return false;
                }

            }
        }


        /// <summary>
        /// Returns a value indiating whether or not the current user context contains an active visit
        /// </summary>
        /// <returns></returns>
        public static bool HaveVisit()
        {
            // The && short-circuits, so Prepare runs only when an encounter exists. The result is
            // true only if Prepare succeeds for the combined location, service and type-category
            // flags.
            return Encounter != null &&
                   Encounter.Prepare(TxOptionFlags.VisitLocation |
                                     TxOptionFlags.VisitService |
                                     TxOptionFlags.VisitTypeCategory);
        }
    }
}
