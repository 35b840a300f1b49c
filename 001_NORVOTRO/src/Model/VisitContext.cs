/*
 * Wraps the COM encounter object and turns its current values into a Visit. The constructor builds
 * the Visit only when the encounter's location is above zero and stores null otherwise; the Visit
 * getter then builds one from the encounter whenever the field is null. A Visit is a copy of the
 * values at build time and does not follow later changes to the encounter. Dispose releases the
 * COM object.
 */
namespace NORVOTRO.Model {
    using System;
    using System.Runtime.InteropServices;
    using CSS_Encounter;
    using MSC.VC.Common;

    [ComVisible (false)]
    public class VisitContext : IDisposable {
        private readonly ICSS_Encounter _cssEncounter;

        private Visit _visit;
        public Visit Visit {
            get {
                if (_visit == null) {
                    _visit = new Visit
                    {
                        IEN = _cssEncounter.Handle,
                        Location = new StringId(_cssEncounter.LocationName,_cssEncounter.Location),
                        Provider = new StringId(_cssEncounter.ProviderName, _cssEncounter.Provider),
                        IsLocked = _cssEncounter.Locked,
                        VisitStr = _cssEncounter.VisitStr,
                        IsInpatient = _cssEncounter.Inpatient,
                        ResolvedVisitDate = _cssEncounter.DateTime,
                    };
                }
                return _visit;
            }
            set
            {
                _visit = value;
            }
        }

        /// <summary>
        /// Returns false when there is no encounter; otherwise returns the result of Prepare called
        /// with the given option flags.
        /// </summary>
        public bool EnsureVisit () {
            return _cssEncounter != null
                && _cssEncounter.Prepare ((TxOptionFlags)52);
        }

        public void Dispose () {
            if (_cssEncounter != null)
                Marshal.ReleaseComObject (_cssEncounter);
        }

        public VisitContext()
        {
            // The encounter is fetched once here and kept for the life of the instance, and every
            // Visit build reads from it.
            _cssEncounter = VCInit.VCEncounter(); // COM
            var visit = _cssEncounter.Location > 0 ? new Visit
            {
                IEN = _cssEncounter.Handle,
                Location = new StringId(_cssEncounter.LocationName, _cssEncounter.Location),
                Provider = new StringId(_cssEncounter.ProviderName, _cssEncounter.Provider),
                IsLocked = _cssEncounter.Locked,
                VisitStr = _cssEncounter.VisitStr,
                IsInpatient = _cssEncounter.Inpatient,
                ResolvedVisitDate = _cssEncounter.DateTime,
            } : null; // No Active VistContext
            Visit = visit;
        }
    }
}
