/*
 * Defines the event record handed to clients and the per-client subscription that filters and
 * delivers events. A subscription adds itself to its server when constructed and leaves on Remove.
 * Each event raised through the onSend methods, and each active condition found by Refresh, goes
 * through Prepare, which stamps the client-side fields, picks the requested attributes and applies
 * the filter. Deliver then calls the sink, after the optional per-thread init callback, only while
 * the subscription is active. Exceptions from the sink are logged, not passed back to the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxrivioLogManager;

namespace QuaveTo
{
    /// <summary>
    /// Deliver calls this on the delivering thread before each call to the sink.
    /// </summary>
    public delegate void CoInitForThread();

    /// <summary>Hands events to the client's sink; refresh and lastRefresh mark a refresh's answer.</summary>
    public delegate void OnEvent(AEEvent[] events, bool refresh, bool lastRefresh);

    /// <summary>One event as it is handed to a client.</summary>
    public class AEEvent
    {
        /// <summary>
        /// Prepare sets this from the subscription's client handle.
        /// </summary>
        public int ClientSubscription;
        public EventType EventType;
        public int EventCategory;
        public int Severity;
        public string Source;
        public DateTime Time;
        public string Message;
        public string ActorID;
        public string ConditionName;
        public string SubConditionName;
        /// <summary>
        /// ChangeMask and NewState are set only for condition events and stay 0 for the other event
        /// types.
        /// </summary>
        public int ChangeMask;
        public int NewState;
        public object[] Attributes;
    }

    /// <summary>
    /// A client's subscription to a server's events: its state, its filter, and the attributes it
    /// asked for; events that pass the filter go to the client's sink while it is active.
    /// </summary>
    public class EventSubscription
    {
        const int S_OK = 0;
        const int E_INVALIDARG = unchecked((int)0x80070057);
        /// <summary>OPC_CONDITION_ACTIVE, the state bit of an active condition.</summary>
        public const int ConditionActive = 2;

        readonly AlarmEventServer server;
        bool active;
        int bufferTime;
        int maxSize;
        int clientSubscription;
        int keepAlive;

        /// <summary>
        /// These are the defaults until SetFilter is called: type mask 7, empty lists that Passes
        /// treats as no restriction, and a severity range of 1 to 1000 inclusive.
        /// </summary>
        int eventTypes = 7;
        int[] categories = new int[0];
        int lowSeverity = 1;
        int highSeverity = 1000;
        string[] areas = new string[0];
        string[] sources = new string[0];
        /// <summary>
        /// Keyed by category id. A later selection for the same category replaces the earlier one.
        /// </summary>
        readonly Dictionary<int, int[]> returnedAttributes = new Dictionary<int, int[]>();

        CoInitForThread coInitForThread;
        OnEvent onEvent;

        public EventSubscription(AlarmEventServer server, bool active, int bufferTime, int maxSize, int clientSubscription)
        {
            this.server = server;
            this.active = active;
            this.bufferTime = bufferTime;
            this.maxSize = maxSize;
            this.clientSubscription = clientSubscription;
            // The subscription registers itself here, so it can receive events as soon as it is
            // constructed.
            server.Subscriptions.Add(this);
        }

        public void DefineCallbacks(CoInitForThread coInitForThread, OnEvent onEvent)
        {
            this.coInitForThread = coInitForThread;
            this.onEvent = onEvent;
        }

        public void Remove()
        {
            server.Subscriptions.Remove(this);
            // The subscription is taken off the server's list and then handed to the server's own
            // removal.
            server.RemoveSubscription(this);
        }

        public int SetFilter(int eventType, int[] eventCategories, int lowSeverity, int highSeverity, string[] areaList, string[] sourceList)
        {
            // An inverted range such as low 500 and high 100, or an empty type mask, is rejected
            // and leaves the current filter unchanged.
            if (lowSeverity > highSeverity || eventType == 0)
                return E_INVALIDARG;
            eventTypes = eventType;
            categories = eventCategories;
            this.lowSeverity = lowSeverity;
            this.highSeverity = highSeverity;
            areas = areaList;
            sources = sourceList;
            return S_OK;
        }

        public int SelectReturnedAttributes(int eventCategory, int[] attributeIDs)
        {
            // The order of the ids is the order in which SelectAttributes returns their values.
            returnedAttributes[eventCategory] = attributeIDs;
            return S_OK;
        }

        /// <summary>
        /// Sends every condition of the server that is active now and passes the filter, then the
        /// last-refresh mark.
        /// </summary>
        public int Refresh()
        {
            var current = new List<AEEvent>();
            // Every condition of the server is examined, and the subscription's filter is applied
            // to each resulting event.
            foreach (EventCondition condition in AlarmEventServer.Conditions)
            {
                string message;
                object[] attributes = AlarmEventServer.GetAttributeValues(condition.Source);
                int state = condition.GetState(attributes, out message);
                // Only the active bit counts: a state of 3 has it set and is sent, while a state
                // of 1 is skipped.
                if ((state & ConditionActive) == 0)
                    continue;
                // A refreshed condition is stamped with the current UTC time, an empty
                // subcondition and a change mask of 0.
                AEEvent e = ConditionEvent(DateTime.UtcNow, message, condition.Def, string.Empty, 0, state);
                if (Prepare(e, condition.Source, attributes))
                    current.Add(e);
            }
            // The events go first, and Deliver drops that batch if it is empty. The empty
            // last-refresh mark then goes out whenever the subscription is active and has a sink.
            Deliver(current.ToArray(), true, false);
            Deliver(new AEEvent[0], true, true);
            return S_OK;
        }

        public int CancelRefresh()
        {
            // Refresh finishes within its own call, so there is nothing pending to cancel.
            return S_OK;
        }

        public int GetState(out bool active, out int bufferTime, out int maxSize, out int clientSubscription)
        {
            active = this.active;
            bufferTime = this.bufferTime;
            maxSize = this.maxSize;
            clientSubscription = this.clientSubscription;
            return S_OK;
        }

        public int SetState(bool active, bool setActive, int bufferTime, bool setBufferTime, int maxSize, bool setMaxSize, int clientSubscription, out int revisedBufferTime, out int revisedMaxSize)
        {
            if (setActive) this.active = active;
            if (setBufferTime) this.bufferTime = bufferTime;
            if (setMaxSize) this.maxSize = maxSize;
            // The client handle is always overwritten, unlike the three fields guarded by their
            // set flags.
            this.clientSubscription = clientSubscription;
            // The revised values are the ones now held, whether or not they were changed.
            revisedBufferTime = this.bufferTime;
            revisedMaxSize = this.maxSize;
            return S_OK;
        }

        public int SetKeepAlive(int keepAliveTime, out int revisedKeepAliveTime)
        {
            // The requested time is stored and reported back unchanged.
            keepAlive = keepAliveTime;
            revisedKeepAliveTime = keepAlive;
            return S_OK;
        }

        public int GetKeepAlive(out int keepAliveTime)
        {
            keepAliveTime = keepAlive;
            return S_OK;
        }

        public void onSendSimpleEvent(EventSource es, DateTime eventTime, string message, object[] attributes)
        {
            Send(new AEEvent { EventType = EventType.SimpleEvent, Time = eventTime, Message = message }, es, attributes);
        }

        public void onSendTrackingEvent(EventSource es, DateTime eventTime, string message, string actorID, object[] attributes)
        {
            Send(new AEEvent { EventType = EventType.TrackingEvent, Time = eventTime, Message = message, ActorID = actorID }, es, attributes);
        }

        public void onSendConditionEvent(EventSource es, DateTime eventTime, string message, ConditionDef condition, string subConditionName, int changeMask, int newState, object[] attributes)
        {
            Send(ConditionEvent(eventTime, message, condition, subConditionName, changeMask, newState), es, attributes);
        }

        static AEEvent ConditionEvent(DateTime eventTime, string message, ConditionDef condition, string subConditionName, int changeMask, int newState)
        {
            return new AEEvent
            {
                EventType = EventType.ConditionEvent, Time = eventTime, Message = message, ConditionName = condition.Name,
                SubConditionName = subConditionName, ChangeMask = changeMask, NewState = newState, Severity = condition.Severity
            };
        }

        void Send(AEEvent e, EventSource es, object[] attributes)
        {
            if (Prepare(e, es, attributes))
                Deliver(new[] { e }, false, false);
        }

        /// <summary>Completes the event for this client; true when it passes the filter.</summary>
        bool Prepare(AEEvent e, EventSource es, object[] attributes)
        {
            e.ClientSubscription = clientSubscription;
            e.Source = es.FullName;
            e.EventCategory = es.Category.ID;
            // A condition event keeps its condition's severity. Other events, and conditions whose
            // severity is 0, take the source's severity.
            if (e.Severity == 0) e.Severity = es.Severity;
            e.Attributes = SelectAttributes(es.Category, attributes);
            return Passes(e, es);
        }

        /// <summary>The values of the attributes the client chose for the category, in its order.</summary>
        object[] SelectAttributes(EventCategoryDef category, object[] attributes)
        {
            int[] ids;
            // With no selection for the category, no attribute definitions or no values, the event
            // carries an empty array.
            if (!returnedAttributes.TryGetValue(category.ID, out ids) || category.Attr == null || attributes == null)
                return new object[0];
            // For example, with category attribute ids [10, 20, 30], a request for [30, 99, 10]
            // and values [a, b, c], the result is [c, null, a]: an unknown id, or a position past
            // the end of the values, gives null.
            return ids.Select(id => Array.FindIndex(category.Attr, a => a.ID == id)).Select(i => i < 0 || i >= attributes.Length ? null : attributes[i]).ToArray();
        }

        bool Passes(AEEvent e, EventSource es)
        {
            // Every test must pass. Sources match against the source's full name, and areas match
            // against its parent or any ancestor.
            return ((int)e.EventType & eventTypes) != 0
                && (categories.Length == 0 || categories.Contains(e.EventCategory))
                && e.Severity >= lowSeverity && e.Severity <= highSeverity
                && (sources.Length == 0 || sources.Any(s => Like(es.FullName, s)))
                && (areas.Length == 0 || areas.Any(a => InArea(es.Parent, a)));
        }

        static bool InArea(EventArea area, string pattern)
        {
            for (; area != null; area = area.Parent)
                if (area.FullName != null && Like(area.FullName, pattern))
                    return true;
            return false;
        }

        /// <summary>Name matching with '*' and '?' wildcards.</summary>
        static bool Like(string name, string pattern)
        {
            // Everything but the wildcards is escaped, so other characters match literally and the
            // match is case-sensitive. The pattern "0012.*" becomes ^0012\..*$ and matches
            // "0012.01 (Level).HighAlarm".
            return System.Text.RegularExpressions.Regex.IsMatch(name, "^" + System.Text.RegularExpressions.Regex.Escape(pattern).Replace("\\*", ".*").Replace("\\?", ".") + "$");
        }

        void Deliver(AEEvent[] events, bool refresh, bool lastRefresh)
        {
            // Events are dropped while the subscription is inactive or has no sink. An empty batch
            // is sent only when it is the last-refresh mark.
            if (!active || onEvent == null || (events.Length == 0 && !lastRefresh))
                return;
            try
            {
                if (coInitForThread != null) coInitForThread();
                onEvent(events, refresh, lastRefresh);
            }
            catch (Exception e)
            {
                // A failing sink is logged and ignored, so the rest of the events raised by the
                // server are still attempted.
                LogWriter.LogException("EventSubscription.Deliver", e);
            }
        }
    }
}
