/*
 * Holds the single shared record of which visit is currently selected and announces when that
 * selection changes. Each instance registers with Context.Session so it receives encounter
 * callbacks. When Committed arrives, it builds a Visit from the fields of Context.Encounter,
 * stores it in Visit and raises VisitSelectionChanged with the old and new visits. Init must run
 * before Get returns anything, and Context.Session must already exist when Init or the constructor
 * runs. Dispose unregisters from the session.
 */
using System;
using System.Windows;

using sydeLor.Service.ProblemSupport;

using CSS_Encounter;
using CDACommon.VueCentric;
using NORVOTRO.Model;

namespace sydeLor.Model.Problems
{
    #region ** VisitManager **

    public class VisitContext : IDisposable, ICSS_EncounterEvents
    {
        /// <summary>
        /// Stays null until Init runs. After that it is the object every caller of Get shares.
        /// </summary>
        private static VisitContext _instance;

        #region ** Events **

        public event VisitSelectionChangedEventHandler VisitSelectionChanged;

        #endregion

        #region ** Properties **

        public Visit Visit { get; set; }

        #endregion

        #region ** Methods **

        // Can be called from multiple modules
        public static VisitContext Get()
        {
            // Returns null if Init has not been called yet.
            return _instance;
        }

        public bool EnsureVisit()
        {
            // Without an encounter there can be no visit, so this answers false without asking
            // Context.HaveVisit.
            if (Context.Encounter == null) return false;
            return Context.HaveVisit();
        }

        #region ** ICSS_EncounterEvents **

        // Sent when the visit selection panel is closed to inform the caller of 
        // the ICSS_Encounter interface that the current visit selection activity (synchronization of the selected visit) is over.
        public void Canceled()
        {
            
        }

        // Sent when the visit selection panel is closed to inform the caller of 
        // the ICSS_Encounter interface that the current visit selection activity (synchronization of the selected visit) is over.
        public void Committed()
        {
            Visit originalVisit = this.Visit;
            Visit currentVisit = null;
            // Only an encounter with a positive location counts as a visit. A location of 0 or
            // less leaves currentVisit null, which clears the selection and still raises the
            // event.
            if (Context.Encounter.Location > 0)
            {
                Visit visit = new Visit
                              {
                                  IEN = Context.Encounter.Handle,
                                  Location = new StringId(Context.Encounter.LocationName, Context.Encounter.Location)
                              };
                // Prefers the provider entry from the pick list, keyed by the provider number as
                // text. If the lookup gives null, it builds a name/number pair straight from the
                // encounter.
                visit.Provider = PickListRepos.GetProvider(Context.Encounter.Provider.ToString()) ??
                                                new StringId(Context.Encounter.ProviderName, Context.Encounter.Provider);
                visit.IsLocked = Context.Encounter.Locked;
                visit.VisitStr = Context.Encounter.VisitStr;
                visit.IsInpatient = Context.Encounter.Inpatient;
                visit.ResolvedVisitDate = Context.Encounter.DateTime;

                currentVisit = visit;
            }

            // Visit is assigned before the event is raised, so handlers that read Visit see the
            // new selection.
            this.Visit = currentVisit;

            //inform potential listeners that the selection has been changed
            if (this.VisitSelectionChanged != null)
            {
                // The event fires on every commit, even when the old and new visits are the same
                // object or both null.
                var e = new VisitSelectionChangedEventArgs(originalVisit, currentVisit);
                VisitSelectionChanged(this, e);
            }
        }

        // Used to inform the parent object that the Visit Selection control has detected a pending 
        // visit selection change
        public string Pending(bool silent)
        {
            // Always returns null, whatever silent is.
            return null;
        }

        #endregion

        // General Dispose method
        public void Dispose()
        {
            if(Context.Session != null)
            {
                // The guard lets Dispose run after the session is gone without touching it.
                Context.Session.UnregisterObject(this);
            }
        }

        #endregion

        #region ** Construct / Destruct **

        public VisitContext()
        {
            // Throws if Context.Session is null, so a session must exist before the first instance
            // is made.
            Context.Session.RegisterObject(this);
        }

        public static void Init()
        {
            if (_instance == null)
                _instance = new VisitContext();
            
            Context.Session.RegisterObject(_instance);
        }

        #endregion
        
    }

    #endregion
}
