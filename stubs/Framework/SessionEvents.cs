// Stand-in for the host session's events and object registry (CIA_CSS): components subscribe
// their ICSS_SessionEvents sinks to event names, EventFireLocal hands an event to every sink
// subscribed to its name (a name covers its subtypes: "SIGN" receives "SIGN.805"), registered
// objects can be found by their ProgId (and the host hands its patient and encounter calls to
// those that take them), HostDateTime is this machine's clock and SiteName the site's name.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace CIA_CSS
{
    public partial interface ICSS_Session
    {
        DateTime HostDateTime { get; }
        string SiteName { get; }
        void EventSubscribe(string eventName, ICSS_SessionEvents sink);
        void EventUnsubscribe(string eventName, ICSS_SessionEvents sink);
        void EventFireLocal(string eventName, string eventStub);
        void RegisterObject(object component);
        object FindObjectByProgID(string progId, object after);
    }

    public partial class CSS_SessionClass
    {
        private readonly List<KeyValuePair<string, ICSS_SessionEvents>> _subscriptions = new List<KeyValuePair<string, ICSS_SessionEvents>>();
        private readonly List<object> _registered = new List<object>();

        public DateTime HostDateTime => DateTime.Now;

        public string SiteName => StandIn.HostContext.Site.Name;

        /// <summary>Every event fired, "NAME <- stub" (lock it to read).</summary>
        public List<string> FiredEvents { get; } = new List<string>();

        public void EventSubscribe(string eventName, ICSS_SessionEvents sink)
        {
            lock (_subscriptions)
                _subscriptions.Add(new KeyValuePair<string, ICSS_SessionEvents>(eventName, sink));
        }

        public void EventUnsubscribe(string eventName, ICSS_SessionEvents sink)
        {
            lock (_subscriptions)
                _subscriptions.RemoveAll(s => s.Value == sink && string.Equals(s.Key, eventName, StringComparison.OrdinalIgnoreCase));
        }

        public void EventFireLocal(string eventName, string eventStub)
        {
            List<ICSS_SessionEvents> sinks;
            lock (FiredEvents)
                FiredEvents.Add(eventName + " <- " + eventStub);
            lock (_subscriptions)
                sinks = _subscriptions.Where(s => Matches(s.Key, eventName)).Select(s => s.Value).Distinct().ToList();
            foreach (var sink in sinks)
                sink.EventCallback(eventName, eventStub);
        }

        /// <summary>A name matches itself and any name that starts with it and "." ("PCC.42" matches "PCC.42.PRB").</summary>
        private static bool Matches(string subscribed, string eventName)
        {
            return string.Equals(subscribed, eventName, StringComparison.OrdinalIgnoreCase)
                   || eventName.StartsWith(subscribed + ".", StringComparison.OrdinalIgnoreCase);
        }

        public void RegisterObject(object component)
        {
            lock (_registered)
                if (!_registered.Contains(component))
                    _registered.Add(component);
        }

        /// <summary>The objects registered so far, in order.</summary>
        public List<object> Registered()
        {
            lock (_registered)
                return _registered.ToList();
        }

        /// <summary>The next registered object after "after" whose class carries the ProgId; null after the last.</summary>
        public object FindObjectByProgID(string progId, object after)
        {
            lock (_registered)
            {
                var found = _registered.Where(o => o.GetType().GetCustomAttributes(typeof(ProgIdAttribute), false)
                    .Cast<ProgIdAttribute>().Any(p => string.Equals(p.Value, progId, StringComparison.OrdinalIgnoreCase))).ToList();
                var at = after == null ? -1 : found.IndexOf(after);
                return at + 1 < found.Count ? found[at + 1] : null;
            }
        }
    }
}
