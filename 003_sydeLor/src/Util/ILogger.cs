/*
 * The part's log (VueCentric.Logging.Logger writes to the session's trace).
 */
using System;

namespace sydeLor.Util
{
    public interface ILogger
    {
        void Error(string message);

        void Error(string message, Exception ex);

        void Debug(string message);
    }
}
