/*
 * The rest of ESig: finding the host's electronic signature service in the session.
 */
using System;
using BEHESigService;
using CDACommon.VueCentric;

namespace sydeLor.Service {
    public static partial class ESig {
        /// <summary>
        /// Finds the service by its ProgId once (or keeps the one SetService gave); without one
        /// nothing can be signed, and the caller is told so.
        /// </summary>
        private static void _ensureService() {
            if (_svc == null)
                _svc = Context.Session.FindServiceByProgID("BEHESigService.ESigService") as IESigService;
            if (_svc == null)
                throw new InvalidOperationException("The electronic signature service (BEHESigService.ESigService) is not available.");
        }
    }
}
