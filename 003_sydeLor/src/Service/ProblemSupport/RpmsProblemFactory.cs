/*
 * Static entry point that keeps one shared problem data provider, created as the monolithic
 * provider on first use, and forwards the retrieval calls to it. When running inside the EHR, the
 * static constructor hooks shutdown so that the current provider is disposed then. Replacing the
 * instance disposes the old provider first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using sydeLor.Util;
using sydeLor.ViewModel.Problems;
using MSC.VC.Common.Extensions;
using MSC.VC.Common.Util;
using MSC.VC.Common.VueCentric.Events;

namespace sydeLor.Service.ProblemSupport
{
    /// <summary>Intended to be the main interface to RPMS Problem provider for callers.</summary>
    public static class RpmsProblemFactory
    {
        #region Instance-management
        
        /// <summary>Currently stored instance. May be auto-Disposed by this factory from time to time; "don't hold onto it".
        /// Not all providers need disposal. Dispose of provider whenever it's clear there are no outstanding Async RPCs involving it, e.g. on a schedule or
        /// when closing the app or when the Patient changes.</summary>
        private static IRecordDataProvider<RpmsProblemRecord> _instance = null;

        static RpmsProblemFactory()
        {
            // The lambda reads _instance at shutdown time, so it disposes whichever provider is
            // current then, not the one present when the handler was attached.
            if (ProgramContext.IsEhr)
                EventManager.EhrShutdownInProcess += () => _instance.TryDispose(true);
        }
    
        /// <summary>Just a forward-writing-only approach with no appetite for thread-safety, but hopefully more flexibility.</summary>
        private static IRecordDataProvider<RpmsProblemRecord> Instance
        {
            get
            {
                // Created on first access, so no provider exists until a caller asks for data.
                if (_instance == null)
                    _instance = new RpmsProblemDataProviderMonolithic();
                return _instance;
            }
            set
            {
                // The old provider is disposed before it is replaced; for the shown providers this
                // cancels their pending async calls.
                _instance.TryDispose(true);
                _instance = value;
            }
        }
        #endregion

        public static List<RpmsProblemRecord> RetrieveAll(DetailsMode detailsMode = DetailsMode.Sync)
        {
            // Returns a new list built from what the provider yields.
            return Instance.RetrieveAll(detailsMode).ToList();
        }

        public static void RetrieveAllAsync(SynchronizationContext context, Action<IList<RpmsProblemRecord>> stubsRetrieved, Action completed)
        {
            Instance.RetrieveAllAsync(context, stubsRetrieved, completed);
        }

        public static RpmsProblemRecord RetrieveOne(string ien, DetailsMode detailsMode = DetailsMode.Sync)
        {
            return Instance.RetrieveOne(ien, detailsMode);
        }
    }
}
