/*
 * Buffers patient data-change events around saves and deletes made here, and passes them to other
 * registered COM components as one refresh. Callers announce a pending change through the Notify
 * methods. Each announcement records an expected request and disconnects any registered component
 * whose event names cover more than one expected request. NotifyOfEvent matches each incoming
 * event against those expectations and records it as pending. Unmatched events go at once to
 * disconnected components. ProcessRefresh then returns the distinct pending requests and
 * reconnects every component, giving each one its single event or a combined REFRESH.
 */
using NORVOTRO.Model;
using NORVOTRO.ViewModel;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Linq;
using CDACommon.VueCentric;
using CIA_CSS;
using CDACommon.Debug;
using MSC.VC.Common.Service.Logging;
using NORVOTRO.Model.Repository;


namespace NORVOTRO.Util.Refresh
{
    /// <summary>
    /// Centralizes refresh behavior for IPL components.
    /// 
    /// IPL components need to refresh when:
    /// 1. One of our components saves or deletes data that would affect another IPL component.
    ///     - An example is a problem saving causes the POV to be created. The POV needs to be refreshed
    ///     - to reflect the change.
    /// 2. An external component saves/deletes data that IPL relies on.
    ///     - An example is an education topic being added or removed for the patient. Because all education
    ///     - topics are in memory to prevent fetching them over and over,
    ///     - IPL must refresh the ED component to reflect the proper list of education topics.
    /// 
    /// In order to consolidate the different refresh signals being sent to IPL's components, the RefreshManager
    /// was created. Instead of IPL firing its own event which the RefreshManager listens for, 
    /// the RefreshManager assumes responsibiliy of notifying components when to refreh themselves.
    /// 
    /// The problem we were running into with this architecture was the large delay between when we
    /// told a component to refresh itself and when it would actually refresh. We were notifying components
    /// to refresh themselves before saving or deleting (and then subsquently refreshing again). But since the
    /// save wasn't finishing until after all the refresh events had been processed, we'd end up with new
    /// events queueing up behind the already delayed events.
    /// 
    /// RefreshManager is designed, instead, to have components 'announce' what is about to be changed. When it
    /// receives an external event, it'll try to see if it corresponds with an IPL save that is about to happen.
    /// RefreshManager signals every component to buffer all events it would normally receive until the save is done.
    /// Once all the expected events are received, we reenable event handlers for all components and send one 
    /// collective refresh event.
    /// 
    /// This pattern has the advantage of not being dependent on the actual duration of the save, but only in the 
    /// lag between the event and when IPL finishes processing.
    /// </summary>
    public static class RefreshManager
    {
        /// <summary>
        /// Requests announced by ExpectEvent that no incoming event has matched and CancelEvent has
        /// not removed. DisableEventHandlers decides which components to disconnect from the full
        /// contents of this list.
        /// </summary>
        static List<RefreshRequest> ExpectedEvents = new List<RefreshRequest>();
        /// <summary>
        /// Every recognised event received since the last ProcessRefresh or Reset, matched or
        /// unmatched. It may hold equal entries, which ProcessRefresh collapses with Distinct.
        /// </summary>
        static List<RefreshRequest> AllPendingRefreshes = new List<RefreshRequest>();

        /// <summary>
        /// These names are rebuilt on every read from the current encounter or patient handle, so
        /// they follow a context change. Each has the form PCC.&lt;handle&gt;.PRB with exactly two
        /// dots, which GetObjectType needs as long as the handle itself holds no dot.
        /// </summary>
        private static string Event_VISIT_POV { get { return string.Format("VISIT.{0}.POV", Context.Encounter.Handle); } }
        private static string Event_PCC_POV { get { return string.Format("PCC.{0}.POV", Context.Patient.Handle); } }
        private static string Event_PCC_Problem { get { return string.Format("PCC.{0}.PRB", Context.Patient.Handle); } }
        private static string Event_PCC_Education { get { return string.Format("PCC.{0}.PED", Context.Patient.Handle); } }

        /// <summary>
        /// True once no entry left in ExpectedEvents lacks the external flag. An empty list also
        /// gives true.
        /// </summary>
        public static bool AllExpectedEventsReceived { get { return (ExpectedEvents.Where(x => !x.SourceIsExternal).Count() == 0); } }

        /// <summary>
        /// Flags the number of refreshes accounted for.
        /// </summary>
        public static int PendingRefreshCount { get { return AllPendingRefreshes.Count; } }

        /// <summary>
        /// Notifies the RefreshManager that an Event was handled.  The RefreshManger will
        /// either find an expected event and update the state or create a new event and the source is external
        /// </summary>
        /// <param name="eventType">The type of the event being processed (PCC.PRB)</param>
        /// <param name="eventStub">The details of the event being processed (IEN: 324^2006384-5025324^3)"</param>
        public static void NotifyOfEvent(string eventType, string eventStub)
        {
            // Names without exactly two dots, or with an unknown suffix, are passed on straight
            // away and never recorded as pending.
            ObjectType type = GetObjectType(eventType);
            if (type == ObjectType.Other)
            {
                ExternalEventManager.ForwardUnexpectedEvent(eventType, eventStub);
            }
            else
            {
                // The IEN comes from piece 1 of the stub and the operation code from piece 3. The
                // code is cast directly to Operation.
                long ien = GetIen(eventStub);
                Operation op = GetOperation(eventStub);

                // Either takes out the matching announced request or returns a new one flagged as
                // external. Either way, every recognised event ends up in the pending list.
                RefreshRequest expectedEvent = PopExpectedOrCreate(type, op, ien, eventType, eventStub);

                AllPendingRefreshes.Add(expectedEvent);

                // Unmatched events are passed on at once, but only disconnected components act on
                // them. For education, ProblemRepos.EducationDataIsStale is set, because the
                // change came from elsewhere.
                if (expectedEvent.SourceIsExternal)
                {
                    ExternalEventManager.ForwardUnexpectedEvent(eventType, eventStub);
                    if (type == ObjectType.Education) { ProblemRepos.EducationDataIsStale = true; }
                }

                if (DebugUtil.IsDebugSession)
                {
                    LogService.Debug("Received event '" + eventType + "' - '" + eventStub + "'", "IPL Refresh Manager");
                    LogService.Debug("Events remaining before refresh:\n" + string.Join("\n", ExpectedEvents.Where(x => !x.SourceIsExternal).Select(x => x.ToString())), "IPL Refresh Manager");
                }
            }
        }

        /// <summary>
        /// Returns all refresh events received
        /// </summary>
        /// <returns></returns>
        public static List<RefreshRequest> ProcessRefresh()
        {
            // The snapshot is taken and the list cleared before reconnecting. The returned list is
            // therefore fixed, and any event recorded while components reconnect starts the next
            // batch.
            List<RefreshRequest> wasRefreshed = AllPendingRefreshes.Distinct().ToList();
            AllPendingRefreshes.Clear();
            ExternalEventManager.ReenableEventHandlers(wasRefreshed);
            return wasRefreshed;
        }

        /// <summary>
        /// Allow external components to register a PROGID they want references cleared for.
        /// </summary>
        /// <param name="progId"></param>
        public static void RegisterForRefreshDeferral(string progId, params Func<string>[] eventNameGetters)
        {
            // Registering again under the same ProgID replaces the earlier entry and reconnects it
            // first. The getters are called each time names are needed, so they can depend on the
            // current patient or encounter.
            ExternalEventManager.RegisterComponent(progId, eventNameGetters);
        }

        public static void Reset()
        {
            // Reconnects components and hands them whatever is pending, then clears both lists, so
            // announced saves that never finished are dropped. Components that are already
            // connected ignore the call.
            ExternalEventManager.ReenableEventHandlers(AllPendingRefreshes);
            AllPendingRefreshes.Clear();
            ExpectedEvents.Clear();
        }

        private static RefreshRequest PopExpectedOrCreate(ObjectType type, Operation action, long ien, string evType, string evStub)
        {
            for (int index = 0; index < ExpectedEvents.Count; index++)
            {
                RefreshRequest req = ExpectedEvents[index];
                // Matches on type and operation. The IEN must also be equal, except that an
                // expected Add accepts any nonzero incoming IEN, since a record announced with IEN
                // 0 only gets its number on save. The event name is not compared, so a PCC or
                // VISIT POV event takes whichever POV request comes first. Example: saving a new
                // problem expects (Problem, Add, 0); an Add event with IEN 812 matches it, removes
                // it, and sets its IEN to 812.
                if (req.TargetType == type && (req.IEN == ien || (req.OperationType == Operation.Add && ien != 0)) && req.OperationType == action)
                {
                    ExpectedEvents.RemoveAt(index);
                    if (action == Operation.Add) req.IEN = ien;
                    req.EventType = evType;
                    req.EventStub = evStub;
                    return req;
                }
            }
            // No announced request fits, so the event is treated as coming from another component.
            return RefreshRequest.FromExternal(evType, evStub);
        }

        private static void ExpectEvent(string eventName, Operation action, long ien)
        {
            ObjectType type = GetObjectType(eventName);
            // A Delete with IEN 0 is only logged. No request is stored and no component is
            // disconnected.
            if (action == Operation.Delete && ien == 0) LogService.Debug($"Received request to delete {type} record with IEN=0. Ignored");
            else
            {
                RefreshRequest requestedEvent = new RefreshRequest(type, action, ien, eventName);
                ExpectedEvents.Add(requestedEvent);
                // The full expected list is passed each time, so a component is disconnected as
                // soon as a second request falls under its event names. Example: a POV save
                // expects both the PCC and the VISIT POV name, and a component registered for both
                // is disconnected by the second call.
                ExternalEventManager.DisableEventHandlers(ExpectedEvents);
            }
        }
        private static void CancelEvent(string eventName, Operation op, long ien)
        {
            for (int i = 0; i < ExpectedEvents.Count; i++)
            {
                RefreshRequest req = ExpectedEvents[i];
                // Only the first entry with the same IEN, event name and operation is removed, so
                // an equal duplicate stays expected. Components already disconnected stay that way
                // until ProcessRefresh or Reset.
                if (req.IEN == ien && req.EventType == eventName && req.OperationType == op)
                {
                    ExpectedEvents.RemoveAt(i);
                    return;
                }
            }
        }

        private static long GetIen(string eventStub) { return eventStub.Piece(1).ToLongDef(-1); }
        private static Operation GetOperation(string eventStub) { return (Operation)eventStub.Piece(3).ToIntDef(-1); }
        public static ObjectType GetObjectType(string eventName)
        {
            // Requires exactly two dots and compares the text after the last dot without regard to
            // case. Example: 'PCC.7.ped' gives Education, while 'PCC.PRB' (one dot) and
            // 'PCC.7.XYZ' both give Other.
            return (eventName.Count(x => x == '.') != 2) ? ObjectType.Other
                : eventName.Substring(eventName.LastIndexOf('.') + 1).ToUpper() switch
                {
                    "POV" => ObjectType.POV,
                    "PRB" => ObjectType.Problem,
                    "PIP" => ObjectType.PIP,
                    "PED" => ObjectType.Education,
                    "REP" => ObjectType.REP,
                    _ => ObjectType.Other,
                };
        }
        #region Refresh Notifications
        /// <summary>
        /// Notify everyone that a comment is about to be saved from IPL.
        /// </summary>
        /// <param name="comment"></param>
        public static void NotifySaving(CommentRecord comment)
        {
            // A comment save is announced as an Edit of its parent problem on the PCC problem
            // event.
            ExpectEvent(Event_PCC_Problem, Operation.Edit, comment.ProblemIEN);
        }
        public static void CancelSaving(CommentRecord comment)
        {
            CancelEvent(Event_PCC_Problem, Operation.Edit, comment.ProblemIEN);
        }
        /// <summary>
        /// Notify everyone that a comment is about to be deleted from IPL.
        /// </summary>
        /// <param name="comment"></param>
        public static void NotifyDeleting(CommentRecord comment)
        {
            // A comment delete is announced as an Edit on its parent problem's PCC problem event.
            // CancelDeleting uses the same pair so that CancelEvent can find it.
            ExpectEvent(Event_PCC_Problem, Operation.Edit, comment.ProblemIEN);
        }
        public static void CancelDeleting(CommentRecord comment)
        {
            CancelEvent(Event_PCC_Problem, Operation.Edit, comment.ProblemIEN);
        }

        /// <summary>
        /// Notify everyone that a education is about to be saved from IPL.
        /// </summary>
        /// <param name="ed"></param>
        public static void NotifySaving(EducationRecord ed)
        {
            // IEN 0 marks a new record, so Add is expected. The matching Cancel must derive the
            // operation the same way or it will not find the entry.
            ExpectEvent(Event_PCC_Education, ed.IEN == 0 ? Operation.Add : Operation.Edit, ed.IEN);           
        }
        public static void NotifySaving(EducationRecord[] eds)
        {
            // Each record is announced on its own, so a batch of n records expects n events.
            foreach (EducationRecord ed in eds) NotifySaving(ed);
        }
        public static void CancelSaving(EducationRecord ed)
        {
            CancelEvent(Event_PCC_Education, ed.IEN == 0 ? Operation.Add : Operation.Edit, ed.IEN);
        }
        public static void CancelSaving(EducationRecord[] eds)
        {
            foreach (EducationRecord ed in eds) CancelSaving(ed);
        }

        /// <summary>
        /// Notify everyone that a education is about to be deleted from IPL.
        /// </summary>
        /// <param name="ed"></param>
        public static void NotifyDeleting(EducationRecord ed)
        {
            ExpectEvent(Event_PCC_Education, Operation.Delete, ed.IEN);
        }
        public static void CancelDeleting(EducationRecord ed)
        {
            CancelEvent(Event_PCC_Education, Operation.Delete, ed.IEN);
        }

        /// <summary>
        /// Notify everyone that a problem is about to be added or edited from IPL.
        /// </summary>
        /// <param name="prob"></param>
        public static void NotifySaving(ProblemRecord prob)
        {
            ExpectEvent(Event_PCC_Problem, prob.IEN == 0 ? Operation.Add : Operation.Edit, prob.IEN);
        }
        public static void CancelSaving(ProblemRecord prob)
        {
            CancelEvent(Event_PCC_Problem, prob.IEN == 0 ? Operation.Add : Operation.Edit, prob.IEN);
        }
        /// <summary>
        /// Notify everyone that a problem is about to be deleted from IPL.
        /// </summary>
        /// <param name="prob"></param>
        public static void NotifyDeleting(ProblemRecord prob)
        {
            ExpectEvent(Event_PCC_Problem, Operation.Delete, prob.IEN);
        }
        public static void CancelDeleting(ProblemRecord prob)
        {
            CancelEvent(Event_PCC_Problem, Operation.Delete, prob.IEN);
        }


        /// <summary>
        /// Notify everyone that a POV is about to be saved from IPL.
        /// </summary>
        /// <param name="pov"></param>
        public static void NotifySaving(POVRecord pov)
        {
            // Each POV save expects two events: one on the patient's PCC POV name and one on the
            // encounter's VISIT POV name.
            Operation op = (pov.POVIEN == 0) ? Operation.Add : Operation.Edit;
            ExpectEvent(Event_PCC_POV, op, pov.POVIEN);
            ExpectEvent(Event_VISIT_POV, op, pov.POVIEN);
        }
        public static void CancelSaving(POVRecord pov)
        {
            Operation op = (pov.POVIEN == 0) ? Operation.Add : Operation.Edit;
            CancelEvent(Event_PCC_POV, op, pov.POVIEN);
            CancelEvent(Event_VISIT_POV, op, pov.POVIEN);
        }        
        public static void NotifySaving(ProblemViewModel pvm, IEnumerable<POVRecord> povs)
        {
            // When povs is empty, only the problem's own POVIEN is announced. Each IEN gets a PCC
            // and VISIT pair, so several new POVs give several Add pairs, which incoming Add
            // events use up one by one.
            var povIens = (povs.Any() ? povs.Select(pov => pov.POVIEN) : new List<long>() { pvm.Problem.POVIEN }).ToList();
            foreach (var ien in povIens)
            {
                Operation op = (ien == 0) ? Operation.Add : Operation.Edit;
                ExpectEvent(Event_PCC_POV, op, ien);
                ExpectEvent(Event_VISIT_POV, op, ien);
            }

        }
        public static void CancelSaving(ProblemViewModel pvm, IEnumerable<POVRecord> povs, string recordWithError)
        {
            if (!povs.Any())
            {
                Operation op = (pvm.Problem.POVIEN == 0) ? Operation.Add : Operation.Edit;
                CancelEvent(Event_PCC_POV, op, pvm.Problem.POVIEN);
                CancelEvent(Event_VISIT_POV, op, pvm.Problem.POVIEN);

            }
            else
            {
                // The error record holds the failing POV IEN in piece 1 and its problem IEN in
                // piece 3.
                long errPovIEN = recordWithError.Piece(1).ToLongDef(-1);
                long errProbIEN = recordWithError.Piece(3).ToLongDef(-1);
                bool recordsRemaining = false;
                // Records before the failing one stay expected; from the failing record onward,
                // every pair is cancelled. Example: with povs A, B, C and B failing, B and C are
                // cancelled and A is kept. If no record matches, nothing is cancelled.
                foreach (var pov in povs)
                {
                    if (pov.POVIEN == errPovIEN && pov.ProblemIEN == errProbIEN)
                        recordsRemaining = true;
                    if (recordsRemaining)
                    {
                        Operation op = (pov.POVIEN == 0) ? Operation.Add : Operation.Edit;
                        CancelEvent(Event_PCC_POV, op, pov.POVIEN);
                        CancelEvent(Event_VISIT_POV, op, pov.POVIEN);
                    }
                }
            }


        }

        /// <summary>
        /// Notify everyone that a POV is about to be deleted from IPL.
        /// </summary>
        /// <param name="pov"></param>
        public static void NotifyDeleting(POVRecord pov)
        {
            ExpectEvent(Event_PCC_POV, Operation.Delete, pov.POVIEN);
            ExpectEvent(Event_VISIT_POV, Operation.Delete, pov.POVIEN);
        }
        public static void CancelDeleting(POVRecord pov)
        {
            CancelEvent(Event_PCC_POV, Operation.Delete, pov.POVIEN);
            CancelEvent(Event_VISIT_POV, Operation.Delete, pov.POVIEN);
        }

        #endregion Refresh Notifications

        /// <summary>
        /// A collection of COM objects that respond to RefreshManager
        /// </summary>
        class EventDeferrer
        {
            /// <summary>
            /// Starts connected and holds no COM objects. The objects are looked up only when
            /// Disconnect runs.
            /// </summary>
            public EventDeferrer(string progId, IEnumerable<Func<string>> eventNameGetters)
            {
                EventNameGetters = eventNameGetters;
                ExternalHandlers = new List<ExternalEventHandler>();
                ProgId = progId;
            }
            /// <summary>
            /// True between Disconnect and the next reconnect. While it is true, the component's
            /// own events are held back and it receives other events through
            /// ForwardUnexpectedEvent.
            /// </summary>
            public bool Disconnected { get; private set; }
            public IEnumerable<Func<string>> EventNameGetters { get; private set; }
            public List<ExternalEventHandler> ExternalHandlers { get; private set; }
            public string ProgId { get; private set; }
            
            public void Disconnect()
            {
                Exception error = null;
                if (!Disconnected)
                {
                    // The COM objects for the ProgID are looked up afresh, so instances created
                    // since the last call are included.
                    ReinitializeHandlers();
                    foreach (var handler in ExternalHandlers)
                    {
                        // Each object has its own try block. A failure skips the remaining names
                        // for that object only, and only the last error is kept.
                        try
                        {
                            foreach (string getter in EventNameGetters.Select(x => x()))
                            {
                                using (PerformanceTrack.Track()?.Comment($"Disconnecting handler: \"{handler.ProgID}\" - Event: '{getter}'"))
                                {
                                    Context.Session.EventUnsubscribe(getter, handler.Handler);
                                }
                            }
                        }
                        catch (Exception ex) { error = ex; } // catching exceptions may cause some disconnects to run, but not all.
                    }
                    // Set even after a failure, so that the recovery below performs a full
                    // reconnect.
                    Disconnected = true;
                }
                if (error != null)
                {
                    // Because Disconnected is true here, this resubscribes every object to every
                    // name without forwarding anything. It then clears the flag and releases and
                    // empties the object list.
                    ReleaseExternalEventhandlers();
                    LogService.Error(error);
                }
            }
            public int EventsSubscribedTo(IEnumerable<RefreshRequest> events)
            {
                // Counts requests whose event type starts with one of the current names. Example:
                // a component registered for the PCC and VISIT POV names counts 2 for a POV save.
                return events.Count(x => EventNameGetters.Any(evtType => x.EventType.StartsWith(evtType())));
            }
            public void ForwardUnexpectedEvent(string eventType, string eventData)
            {
                // Connected components are skipped, because they are still subscribed.
                if (Disconnected == false) return;
                // Events under the component's own names are held back for ReconnectAndRefresh.
                if (EventNameGetters.Any(x => eventType.StartsWith(x()))) return;
                foreach (var handler in ExternalHandlers)
                {

                    using (PerformanceTrack.Track()?.Comment($"Forwarding unexpected event to \"{handler.ProgID}\" - ('{eventType}', '{eventData}')"))
                    {
                        handler.Handler.EventCallback(eventType, eventData);
                    }
                }
            }
            public void ReconnectAndRefresh(IEnumerable<RefreshRequest> eventsReceived = null)
            {
                if (Disconnected)
                {
                    if (eventsReceived == null) eventsReceived = new List<RefreshRequest>();
                    // This is a lazy query, re-run for each object and for each Any or Count, so
                    // the getters are called again every time.
                    IEnumerable<RefreshRequest> externallyReceivedEvents = eventsReceived.Where(x => EventNameGetters.Any(eventName => x.EventType.StartsWith(eventName())));
                    foreach (ExternalEventHandler handler in ExternalHandlers)
                    {
                        // Every object is resubscribed to every name, even when no event is
                        // delivered to it.
                        foreach (string evtName in EventNameGetters.Select(x => x())) { Context.Session.EventSubscribe(evtName, handler.Handler); }

                        if (externallyReceivedEvents.Any())
                        {
                            // One matching event is passed on exactly as received. Two or more
                            // become a single REFRESH with an empty stub, and none means nothing
                            // is sent.
                            if (externallyReceivedEvents.Count() == 1) // forward single event. Still needed for LTG
                            {
                                RefreshRequest evt = externallyReceivedEvents.Last();

                                using (PerformanceTrack.Track()?.Comment($"IPL forwarding event to \"{handler.ProgID}\" - ('{evt.EventType}', '{evt.EventStub}')"))
                                {
                                    handler.Handler.EventCallback(evt.EventType, evt.EventStub);
                                }
                            }
                            else // consolidate multiple events into a single refresh event
                            {
                                using (PerformanceTrack.Track()?.Comment($"IPL consolidating multiple events into single REFRESH event to \"{handler.ProgID}\""))
                                {
                                    handler.Handler.EventCallback("REFRESH", "");
                                }
                            }
                        }
                    }
                }
                // Reached on every call, whether or not the component was disconnected. The object
                // list is therefore always emptied, and the next Disconnect must look the objects
                // up again. The flag is cleared before the release so that the release does not
                // call back into this method.
                Disconnected = false;
                ReleaseExternalEventhandlers();
            }        
            public void ReleaseExternalEventhandlers()
            {
                // A disconnected component is reconnected first so its subscriptions are restored
                // before the references are released. ReconnectAndRefresh clears the flag before
                // calling back here, which ends the recursion.
                if (Disconnected)
                {
                    ReconnectAndRefresh();
                }
                while (ExternalHandlers.Count > 0)
                {
                    var handler = ExternalHandlers[0];
                    try
                    {
                        // Only COM wrappers are released. A failure is logged and the entry is
                        // still removed, so the loop cannot stall on one object.
                        if (Marshal.IsComObject(handler.Handler)) Marshal.ReleaseComObject(handler.Handler);
                    }
                    catch (Exception ex)
                    {
                        LogService.Error(ex, "Error releasing COM reference to object: \"" + handler.ProgID + "\"");
                    }
                    ExternalHandlers[0] = null;
                    handler = null;
                    ExternalHandlers.RemoveAt(0);
                }
            }
            private void ReinitializeHandlers()
            {
                ReleaseExternalEventhandlers();
                object curObj = null;
                do
                {
                    // Each call passes the object found last and gets the next one with this
                    // ProgID, or null after the last. Every result is cast to ICSS_SessionEvents.
                    curObj = Context.Session.FindObjectByProgID(ProgId, curObj); // first call retrieves
                    if (curObj != null) ExternalHandlers.Add(new ExternalEventHandler(ProgId, (ICSS_SessionEvents)curObj));
                } while (curObj != null);
            }
        }
        class ExternalEventHandler
        {
            /// <summary>
            /// Pairs one COM event sink with its ProgID, which the performance and error messages
            /// use to name the component.
            /// </summary>
            public ExternalEventHandler(string progId, ICSS_SessionEvents handler)
            {
                Handler = handler;
                ProgID = progId;
            }
            public ICSS_SessionEvents Handler { get; set; }
            public string ProgID { get; set; }
        }
        static class ExternalEventManager
        {
            /// <summary>
            /// Holds at most one deferrer per ProgID, because RegisterComponent removes any earlier
            /// one first.
            /// </summary>
            static readonly List<EventDeferrer> RegisteredHandlers = new List<EventDeferrer>();
            static bool ReenablingEventHandlers = false;
            public static void RegisterComponent(string progId, IEnumerable<Func<string>> eventNameGetters)
            {
                UnregisterComponent(progId); //clear out this component before creating EventDeferrer.
                RegisteredHandlers.Add(new EventDeferrer(progId, eventNameGetters));
            }
            public static void UnregisterComponent(string progId)
            {
                // The lazy query is fully enumerated before RemoveAll changes the list. Each match
                // is reconnected without forwarding and has its references released.
                IEnumerable<EventDeferrer> res = RegisteredHandlers.Where(x => x.ProgId == progId);
                foreach (EventDeferrer r in res)
                {
                    r.ReconnectAndRefresh(null);
                    r.ReleaseExternalEventhandlers();
                }
                RegisteredHandlers.RemoveAll(x => x.ProgId == progId);
            }
            public static void DisableEventHandlers(IEnumerable<RefreshRequest> receivedRequests)
            {
                foreach (EventDeferrer handler in RegisteredHandlers.Where(x => !x.Disconnected))
                {
                    // Only components not yet disconnected are checked. More than one expected
                    // request under their names is needed to disconnect them, so a single expected
                    // event still reaches them directly.
                    if (handler.EventsSubscribedTo(receivedRequests) > 1)
                    {
                        handler.Disconnect();
                    }
                }
            }
            public static void ReenableEventHandlers(IEnumerable<RefreshRequest> receivedEvents)
            {
                // Guards against re-entry from a callback made while reconnecting. The nested call
                // returns without doing anything, and the flag is cleared in finally even if a
                // callback throws.
                if (ReenablingEventHandlers) return;
                try
                {
                    using (PerformanceTrack.Track()?.Comment($"Reconnecting event handlers and forwarding events"))
                    {
                        ReenablingEventHandlers = true;
                        foreach (EventDeferrer handler in RegisteredHandlers)
                        {
                            handler.ReconnectAndRefresh(receivedEvents);
                        }
                    }
                }
                finally
                {
                    ReenablingEventHandlers = false;
                }
            }
            public static void ForwardUnexpectedEvent(string eventType, string eventData)
            {
                // Each deferrer decides for itself; only disconnected ones that do not own the
                // event name pass it on.
                foreach (EventDeferrer handler in RegisteredHandlers)
                {
                    handler.ForwardUnexpectedEvent(eventType, eventData);
                }
            }
        }
    }
}
