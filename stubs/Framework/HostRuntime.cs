// Stand-in for the host's runtime facts the parts read: whether they run inside the EHR host
// (MSC.VC.Common.Util.ProgramContext), its shutdown event (MSC.VC.Common.VueCentric.Events) and
// the levels of its log (MSC.VC.Common.Service.Logging.LogLevel).
using System;

namespace MSC.VC.Common.Util
{
    public static class ProgramContext
    {
        /// <summary>True: the parts run inside the host (here the stand-in host program or the tests standing in for it).</summary>
        public static bool IsEhr => true;
    }
}

namespace MSC.VC.Common.VueCentric.Events
{
    public static class EventManager
    {
        /// <summary>Raised by the host when it begins to shut down (the stand-in host program exits without it).</summary>
        public static event Action EhrShutdownInProcess;
    }
}

namespace MSC.VC.Common.Service.Logging
{
    public enum LogLevel
    {
        Debug,
        Info,
        Error
    }
}
