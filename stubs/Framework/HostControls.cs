// Stand-in for the host's control base and event helpers: TvcBaseForm (MSC.VC.ActiveForms), the
// base of a control part the host shows; VcEvents (MSC.VC.Common.VueCentric.Events) and
// EventTracker (MSC.VC.Common.Performance), which subscribe a component to the session's events;
// UiSyncContext (MSC.VC.Common.Threading), which runs work on the UI thread; and the encounter's
// event sink (CSS_Encounter.ICSS_EncounterEvents).
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using CIA_CSS;

namespace MSC.VC.ActiveForms
{
    /// <summary>A control part the host shows in its window; HelpFile names its help.</summary>
    public class TvcBaseForm : UserControl
    {
        public string HelpFile { get; set; }
    }
}

namespace MSC.VC.Common.VueCentric.Events
{
    /// <summary>Subscribes handlers of one component to session events, until disposed.</summary>
    public class VcEvents : IDisposable
    {
        private readonly List<Sink> _sinks = new List<Sink>();

        public VcEvents(Type owner)
        {
            Owner = owner;
        }

        public Type Owner { get; }

        public void Subscribe(string eventName, Action<string, string> handler)
        {
            var sink = new Sink(eventName, handler);
            _sinks.Add(sink);
            VCInit.VCSession().EventSubscribe(eventName, sink);
        }

        public void Dispose()
        {
            foreach (var sink in _sinks)
                VCInit.VCSession().EventUnsubscribe(sink.Name, sink);
            _sinks.Clear();
        }

        private class Sink : ICSS_SessionEvents
        {
            private readonly Action<string, string> _handler;

            public Sink(string name, Action<string, string> handler)
            {
                Name = name;
                _handler = handler;
            }

            public string Name { get; }
            public void EventCallback(string eventType, string eventStub) => _handler(eventType, eventStub);
            public void RPCCallback(int handle, string data) { }
            public void RPCCallbackError(int handle, int errorCode, string errorText) { }
        }
    }
}

namespace MSC.VC.Common.Performance
{
    /// <summary>Subscribes a component's event sink to one session event at a time (from the start when made with a name).</summary>
    public class EventTracker
    {
        private readonly ICSS_SessionEvents _sink;
        private string _subscribed;

        public EventTracker(object owner, string eventName)
        {
            _sink = owner as ICSS_SessionEvents;
            Name = eventName;
            Subscribe(eventName);
        }

        public string Name { get; }

        public void Subscribe(string eventName)
        {
            Unsubscribe();
            if (_sink == null || string.IsNullOrEmpty(eventName))
                return;
            VCInit.VCSession().EventSubscribe(eventName, _sink);
            _subscribed = eventName;
        }

        public void Unsubscribe()
        {
            if (_subscribed != null)
                VCInit.VCSession().EventUnsubscribe(_subscribed, _sink);
            _subscribed = null;
        }
    }
}

namespace MSC.VC.Common.Threading
{
    public static class UiSyncContext
    {
        /// <summary>Runs action on the UI thread (the thread of the host's first window), else here.</summary>
        public static void OnUI(Action action)
        {
            var form = Application.OpenForms.Count > 0 ? Application.OpenForms[0] : null;
            if (form != null && form.InvokeRequired)
                form.Invoke(action);
            else
                action();
        }
    }
}

namespace CSS_Encounter
{
    public interface ICSS_EncounterEvents
    {
        void Committed();
        string Pending(bool silent);
        void Canceled();
    }
}
