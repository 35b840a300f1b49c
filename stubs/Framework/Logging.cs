// Stand-in for the host's log (MSC.VC.Common.Service.Logging): each entry goes to the trace
// listeners (System.Diagnostics.Trace) with its level and source.
using System;
using System.Diagnostics;

namespace MSC.VC.Common.Service.Logging
{
    /// <summary>
    /// Every entry becomes one Trace line: the time to the millisecond, the level, the source in
    /// brackets when given, and the message; DebugObject first lists an object's non-indexed
    /// properties.
    /// </summary>
    public static class LogService
    {
        public static void Debug(string message, string source = null) => Write("DEBUG", message, source);

        /// <summary>Logs an object's public properties, one "name = value" a line.</summary>
        public static void DebugObject(object value, string name = null)
        {
            if (value == null)
            {
                Write("DEBUG", "null", name);
                return;
            }
            var text = value.GetType().Name;
            foreach (var property in value.GetType().GetProperties())
            {
                if (property.GetIndexParameters().Length > 0)
                    continue;
                object item;
                try { item = property.GetValue(value); }
                catch (Exception e) { item = e.GetType().Name; }
                text += Environment.NewLine + "  " + property.Name + " = " + item;
            }
            Write("DEBUG", text, name);
        }

        public static void Info(string message, string source = null) => Write("INFO", message, source);

        public static void Error(string message, string source = null) => Write("ERROR", message, source);

        public static void Error(Exception ex, string source = null) => Write("ERROR", ex?.ToString(), source);

        private static void Write(string level, string message, string source)
        {
            Trace.WriteLine(DateTime.Now.ToString("HH:mm:ss.fff ") + level + (string.IsNullOrEmpty(source) ? "" : " [" + source + "]") + ": " + message);
        }
    }
}
