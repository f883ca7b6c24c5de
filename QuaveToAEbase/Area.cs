namespace QuaveTo
{
    /// <summary>
    /// An area of the alarm and event server's tree that keeps its sources and finds any source
    /// below it by full name.
    /// </summary>
    public class Area : EventArea
    {
        public Area(string name) : base(name)
        {
        }

        /// <summary>The root of a tree; AlarmEventServer.InitStaticDefs calls it.</summary>
        public static EventArea CreateArea(string name)
        {
            return new Area(name);
        }

        public override EventSource onAddSource(string name, int daIndex, int severity, EventCategoryDef cat, ConditionDef[] cdef)
        {
            var source = new EventSource(name, this, daIndex, severity, cat, cdef);
            Sources.Add(source);
            return source;
        }

        public override EventSource FindSource(string qName)
        {
            foreach (EventSource source in Sources)
                if (source.FullName == qName)
                    return source;
            foreach (EventArea area in SubAreas)
            {
                EventSource found = area.FindSource(qName);
                if (found != null)
                    return found;
            }
            return null;
        }
    }
}
