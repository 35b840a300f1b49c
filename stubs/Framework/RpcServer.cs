// Stand-in for the back-end server behind the host's RPC calls. Replies come from a plain reply
// file that a user can edit; every call is written to a call log with its arguments.
//
// Reply file: lines starting with '#' are comments. "== RPC NAME" starts the reply of that RPC;
// "== RPC NAME ?? text" starts a reply used only when the call's arguments (as the log shows
// them) contain text. Argument replies are tried first, in file order. The reply is every line up
// to the next "==" line; an RPC with no reply answers empty. A line ">> EVENT stub" in a reply is
// no reply line: it names an event the server fires, with that stub, once the caller has the answer.
// Settings: HOST_RPC_REPLIES names the reply file (default: replies.txt beside the program);
// HOST_RPC_LOG names the call log file (default: rpc-calls.log beside the program).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace StandIn
{
    public static class RpcServer
    {
        private class Entry
        {
            public string Rpc;
            public string ArgsText;
            public List<string> Lines = new List<string>();
            public List<string> Events = new List<string>();
        }

        private static List<Entry> _entries = new List<Entry>();
        private static string _loadedPath;
        private static DateTime _loadedTime;

        /// <summary>Every call made since the program started, "RPC NAME <- args" (lock it to read).</summary>
        public static readonly List<string> Calls = new List<string>();

        private static string Setting(string name, string fallback)
        {
            var value = Environment.GetEnvironmentVariable(name);
            return string.IsNullOrEmpty(value) ? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, fallback) : value;
        }

        /// <summary>Answers one call with the reply lines the reply file holds for it, then fires its events.</summary>
        public static IList<string> Call(string rpc, object[] args)
        {
            var reply = Call(rpc, args, out var events);
            if (events.Count > 0)
                CIA_CSS.CSS_SessionClass.AfterCaller(_ => Fire(events));
            return reply;
        }

        /// <summary>The events a reply names ("EVENT stub"), fired to the session's subscribers.</summary>
        internal static void Fire(IEnumerable<string> events)
        {
            foreach (var e in events.Select(e => e.Split(new[] { ' ' }, 2)))
                CIA_CSS.CSS_SessionClass.Current.EventFireLocal(e[0], e.Length > 1 ? e[1] : "");
        }

        /// <summary>Answers one call with the reply lines the reply file holds for it; events: those the reply names.</summary>
        internal static IList<string> Call(string rpc, object[] args, out List<string> events)
        {
            var argsText = FormatArgs(args);
            lock (Calls)
            {
                var line = rpc + " <- " + argsText;
                Calls.Add(line);
                try
                {
                    File.AppendAllText(Setting("HOST_RPC_LOG", "rpc-calls.log"), DateTime.Now.ToString("HH:mm:ss.fff ") + line + Environment.NewLine);
                }
                catch (IOException)
                {
                }
                Load(Setting("HOST_RPC_REPLIES", "replies.txt"));
                var entry = _entries.FirstOrDefault(e => e.Rpc == rpc && e.ArgsText != null && argsText.Contains(e.ArgsText))
                            ?? _entries.FirstOrDefault(e => e.Rpc == rpc && e.ArgsText == null);
                events = entry == null ? new List<string>() : new List<string>(entry.Events);
                return entry == null ? new List<string>() : new List<string>(entry.Lines);
            }
        }

        public static string FormatArgs(object[] args)
        {
            if (args == null)
                return "";
            return string.Join(" | ", args.Select(FormatArg));
        }

        private static string FormatArg(object arg)
        {
            if (arg == null)
                return "";
            if (arg is string s)
                return s;
            if (arg is IDictionary map)
                return "[" + string.Join(" ; ", map.Keys.Cast<object>().Select(k => k + "=" + FormatArg(map[k]))) + "]";
            if (arg is IEnumerable list)
                return "[" + string.Join(" ; ", list.Cast<object>().Select(FormatArg)) + "]";
            return Convert.ToString(arg, System.Globalization.CultureInfo.InvariantCulture);
        }

        private static void Load(string path)
        {
            var time = File.Exists(path) ? File.GetLastWriteTimeUtc(path) : DateTime.MinValue;
            if (path == _loadedPath && time == _loadedTime)
                return;
            _loadedPath = path;
            _loadedTime = time;
            var entries = new List<Entry>();
            Entry current = null;
            if (File.Exists(path))
            {
                foreach (var line in File.ReadAllLines(path))
                {
                    if (line.StartsWith("#"))
                        continue;
                    if (line.StartsWith("=="))
                    {
                        var head = line.Substring(2);
                        var at = head.IndexOf("??", StringComparison.Ordinal);
                        current = new Entry
                        {
                            Rpc = (at < 0 ? head : head.Substring(0, at)).Trim(),
                            ArgsText = at < 0 ? null : head.Substring(at + 2).Trim()
                        };
                        entries.Add(current);
                    }
                    else if (current != null && line.StartsWith(">>"))
                    {
                        current.Events.Add(line.Substring(2).Trim());
                    }
                    else if (current != null)
                    {
                        current.Lines.Add(line);
                    }
                }
            }
            foreach (var entry in entries)
            {
                while (entry.Lines.Count > 0 && entry.Lines[entry.Lines.Count - 1].Trim() == "")
                    entry.Lines.RemoveAt(entry.Lines.Count - 1);
            }
            _entries = entries;
        }
    }
}
