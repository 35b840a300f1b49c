/*
 * Writes error and debug messages to the host session's trace log through one shared instance.
 * Init must run before Get returns anything but null, and calling Init again replaces the
 * instance. Messages are dropped while trace mode is off, and after Dispose any logging call
 * throws ObjectDisposedException.
 */
using System;
using sydeLor.Util;
using CIA_CSS;

namespace sydeLor.VueCentric.Logging
{
    public class Logger : ILogger, IDisposable
    {
        private static Logger _instance;
        private ICSS_Session _session;
        private Logger(ICSS_Session session)
        {
            _session = session;
        }

        public static ILogger Get()
        {
            return _instance;
        }

        public static void Init(ICSS_Session session)
        {
            _instance = new Logger(session);
        }

        #region ILogger Members

        public void Error(string message)
        {
            Log("An Error Occurred", message);
        }

        public void Error(string message, Exception ex)
        {
            // The exception is formatted with its ToString output below a dashed separator line.
            Error(string.Format("{0}\n----------------------------------------------------------------------------\n{1}",
                               message, ex));
        }

        public void Debug(string message)
        {
            Log("Debug Info", message);
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            if (_session != null)
            {
                _session = null;
            }
        }

        #endregion

        private void Log(string title, string message)
        {
            if (_session == null) throw new ObjectDisposedException("Logger");

            if (!_session.TraceMode) return;

            // Each message becomes one trace block that is opened, given the title and then the
            // message, and closed.
            int trace = _session.TraceBegin("CIR", "CIR");
            _session.TraceAdd(trace, title, true);
            _session.TraceAdd(trace, message, false);
            _session.TraceEnd(trace);
        }
    }
}
