/*
 * Gives static access to a SNOMED lookup service that the host session provides. The first
 * successful access finds the service by ProgID and caches it, wrapped in one of two adapters: a
 * typed one when the object is the interop class and a late-bound one for any other object. Every
 * public lookup goes through GetSvc, which throws when no service can be found. Callers that must
 * not hit that exception check IsAvailable first. The lookup methods return whatever string the
 * service produces.
 */
using System;


namespace CDACommon.VueCentric
{
    public static class SnomedService
    {
        #region Service getters

        /// <summary>
        /// Holds only a found service. A missing service is never cached, so each access looks it
        /// up again until the host provides one.
        /// </summary>
        private static ISnoMedSvc _snomedSvc;
        private static ISnoMedSvc SnomedSvc {
            get {
                if (_snomedSvc == null) {
                    object svc = Context.Session.FindServiceByProgID("BEHSNMDSVC.SNMDSVC");
                    // The typed interop class gets compile-time-bound calls. Any other non-null
                    // object is treated as a COM object and called through dynamic dispatch.
                    if (svc is BEHSNMDSvc.SNMDSVC) {
                        _snomedSvc = new ClrWrapper(svc as BEHSNMDSvc.SNMDSVC);
                    } else if (svc != null) {
                        _snomedSvc = new ComWrapper(svc);
                    } else {
                        // Returning without caching lets a service that starts later still be
                        // picked up on a later access.
                        return null;
                    }
                }

                return _snomedSvc;
            }
        }


        /// <summary>
        /// Turns a missing service into an InvalidOperationException, so the public methods never
        /// dereference null.
        /// </summary>
        private static ISnoMedSvc GetSvc() 
        {
            ISnoMedSvc svc = SnomedSvc;
            if (svc == null)
                throw new InvalidOperationException("SNOMED Service is not running.");

            return svc;
        }

        #endregion
        #region Public Properties

        /// <summary>
        /// Reading this property runs the same lookup as the other members, so a true result also
        /// caches the service for the calls that follow.
        /// </summary>
        public static bool IsAvailable {
            get { return SnomedSvc != null; }
        }
        #endregion

        #region Public Methods

        public static string Execute() {
            return GetSvc().Execute();
        }

        public static string Execute(string ValueToSearch) {
            return GetSvc().Execute(ValueToSearch);
        }

        public static string ExecuteICD9toSNMD(string ValueToSearch, string Defaults, string Selected) {
            return GetSvc().ExecuteICD9toSNMD(ValueToSearch, Defaults, Selected);
        }

        /// <summary>
        /// EnableLaterality defaults to false here and in both adapters, so omitting it sends false
        /// to the service.
        /// </summary>
        public static string ExecuteLaterality(string ValueToSearch, bool EnableLaterality = false) {
            return GetSvc().ExecuteLaterality(ValueToSearch, EnableLaterality);
        }

        public static string ExecuteSubList(string Defaults, string Selected) {
            return GetSvc().ExecuteSubList(Defaults, Selected);
        }

        public static string ExecuteSubList(string Defaults, string Selected, string ValueToSearch) {
            return GetSvc().ExecuteSubList(Defaults, Selected, ValueToSearch);
        }
        #endregion

        private interface ISnoMedSvc
        {
            string Execute();

            string Execute(string ValueToSearch);

            string ExecuteICD9toSNMD(string ValueToSearch, string Defaults, string Selected);

            string ExecuteLaterality(string ValueToSearch, bool EnableLaterality = false);

            string ExecuteSubList(string Defaults, string Selected);

            string ExecuteSubList(string Defaults, string Selected, string ValueToSearch);
        }

        /// <summary>
        /// Each overloaded interface method is mapped to a differently named member on the
        /// late-bound object: the one-argument Execute and the three-argument ExecuteSubList go to
        /// Execute_2 and ExecuteSubList_2.
        /// </summary>
        private class ComWrapper : ISnoMedSvc
        {
            /// <summary>
            /// Members are bound at run time, so a member name the object lacks fails only when
            /// that method is called, not at build time.
            /// </summary>
            private dynamic _svc;
            
            public ComWrapper(object svc) {
                _svc = svc;
            }

            public string Execute() {
                return _svc.Execute();
            }

            public string Execute(string ValueToSearch) {
                return _svc.Execute_2(ValueToSearch);
            }

            public string ExecuteICD9toSNMD(string ValueToSearch, string Defaults, string Selected) {
                return _svc.ExecuteICD9toSNMD(ValueToSearch, Defaults, Selected);
            }

            public string ExecuteLaterality(string ValueToSearch, bool EnableLaterality = false) {
                return _svc.ExecuteLaterality(ValueToSearch, EnableLaterality);
            }

            public string ExecuteSubList(string Defaults, string Selected) {
                return _svc.ExecuteSubList(Defaults, Selected);
            }

            public string ExecuteSubList(string Defaults, string Selected, string ValueToSearch) {
                return _svc.ExecuteSubList_2(Defaults, Selected, ValueToSearch);
            }
        }

        /// <summary>
        /// Forwards every call to the typed interop class with the same name and argument order, so
        /// the compiler checks these bindings.
        /// </summary>
        private class ClrWrapper : ISnoMedSvc
        {
            private BEHSNMDSvc.SNMDSVC _svc;

            public ClrWrapper(BEHSNMDSvc.SNMDSVC svc) {
                _svc = svc;
            }

            public string Execute() {
                return _svc.Execute();
            }

            public string Execute(string ValueToSearch) {
                return _svc.Execute(ValueToSearch);
            }

            public string ExecuteICD9toSNMD(string ValueToSearch, string Defaults, string Selected) {
                return _svc.ExecuteICD9toSNMD(ValueToSearch, Defaults, Selected);
            }

            public string ExecuteLaterality(string ValueToSearch, bool EnableLaterality = false) {
                return _svc.ExecuteLaterality(ValueToSearch, EnableLaterality);
            }

            public string ExecuteSubList(string Defaults, string Selected) {
                return _svc.ExecuteSubList(Defaults, Selected);
            }

            public string ExecuteSubList(string Defaults, string Selected, string ValueToSearch) {
                return _svc.ExecuteSubList(Defaults, Selected, ValueToSearch);
            }
        }
    }
}
