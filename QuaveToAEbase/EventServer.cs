using System.Collections.Generic;

namespace QuaveTo
{
    /// <summary>
    /// The alarm and event server that AlarmEventServer.Create makes: subscriptions, area
    /// browsers, the conditions of the sources, and their enabling by area or source.
    /// </summary>
    public class EventServer : AlarmEventServer
    {
        const int S_OK = 0;
        const int E_INVALIDARG = unchecked((int)0x80070057);

        public static AlarmEventServer CreateEventServer()
        {
            return new EventServer();
        }

        public override EventCondition onCreateEventCondition(ConditionDef cdef, EventSource source, int IdCookie)
        {
            return new Condition { Source = source };
        }

        public override int onCreateEventSubscription(bool active, int bufferTime, int maxSize, int clientSubscription, out int revisedBufferTime, out int revisedMaxSize, out EventSubscription evs)
        {
            evs = new EventSubscription(this, active, bufferTime, maxSize, clientSubscription);
            revisedBufferTime = bufferTime;
            revisedMaxSize = maxSize;
            return S_OK;
        }

        public override int onCreateEventAreaBrowser(out EventAreaBrowser brw)
        {
            brw = new EventAreaBrowser(RootEventArea);
            return S_OK;
        }

        public override int onEnableConditionByArea(string[] areas)
        {
            return SetAreas(areas, false);
        }

        public override int onDisableConditionByArea(string[] areas)
        {
            return SetAreas(areas, true);
        }

        public override int onEnableConditionBySource(string[] sources)
        {
            return SetSources(sources, true);
        }

        public override int onDisableConditionBySource(string[] sources)
        {
            return SetSources(sources, false);
        }

        /// <summary>Every name must be an area's full name; E_INVALIDARG and no change otherwise.</summary>
        static int SetAreas(string[] names, bool disabled)
        {
            var found = new List<EventArea>();
            foreach (string name in names)
            {
                EventArea area = EventAreaBrowser.FindArea(RootEventArea, name);
                if (area == null)
                    return E_INVALIDARG;
                found.Add(area);
            }
            foreach (EventArea area in found)
                area.Disabled = disabled;
            return S_OK;
        }

        /// <summary>Every name must be a source's full name; E_INVALIDARG and no change otherwise.</summary>
        static int SetSources(string[] names, bool enabled)
        {
            var found = new List<EventSource>();
            foreach (string name in names)
            {
                EventSource source = RootEventArea.FindSource(name);
                if (source == null)
                    return E_INVALIDARG;
                found.Add(source);
            }
            foreach (Condition condition in Conditions)
                if (found.Contains(condition.Source))
                    condition.Enabled = enabled;
            return S_OK;
        }
    }

    /// <summary>
    /// A condition of a source: active while the source's DA item, its current value (CV)
    /// attribute, is true. A change is sent to
    /// every subscription of every server while the condition is enabled and no area above it is
    /// disabled.
    /// </summary>
    public class Condition : EventCondition
    {
        const int Enabled_ = 1;
        const int ActiveStateChanged = 1;

        public bool Enabled = true;

        /// <summary>0 while the condition or an area above it is disabled.</summary>
        public override int GetState(object[] attributes, out string message)
        {
            message = null;
            for (EventArea area = Source.Parent; area != null; area = area.Parent)
                if (area.Disabled)
                    return 0;
            if (!Enabled)
                return 0;
            int cv = System.Array.FindIndex(Source.Category.Attr, a => a.ID == AlarmEventServer.AttrCV.ID);
            bool active = attributes != null && cv >= 0 && attributes[cv] is bool && (bool)attributes[cv];
            message = Source.FullName + (active ? " alarm" : " normal");
            return Enabled_ | (active ? EventSubscription.ConditionActive : 0);
        }

        public override void onHandleStateChange(System.DateTime eventTime, ConditionDef activeCond, string activeSubCondName, object[] attributes)
        {
            string message;
            int state = GetState(attributes, out message);
            if (state == 0)
                return;
            foreach (AlarmEventServer server in AppPlugin.AEServers.GetAll())
                foreach (EventSubscription subscription in server.Subscriptions.GetAll())
                    subscription.onSendConditionEvent(Source, eventTime, message, Def, activeSubCondName, ActiveStateChanged, state, attributes);
        }
    }
}
