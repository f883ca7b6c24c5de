namespace QuaveTo
{
    /// <summary>
    /// Something in the area tree that raises events: its name, where it stands, the DA item
    /// whose value it reports (DAItemIndex is that item's handle), and its conditions.
    /// </summary>
    public class EventSource
    {
        public string Name;
        public string FullName;
        public EventType EType;
        public int Severity;
        public EventCategoryDef Category;
        public EventArea Parent;
        public int DAItemIndex;
        public ConditionDef[] Conditions;

        /// <summary>The full name is the area's full name and the source's name joined by the tree's separator.</summary>
        public EventSource(string name, EventArea parent, int daItemIndex, int severity, EventCategoryDef category, ConditionDef[] conditions)
        {
            Name = name;
            Parent = parent;
            FullName = parent == null || string.IsNullOrEmpty(parent.FullName) ? name : parent.FullName + AlarmEventServer.AreaTreeSeparatorChar + name;
            DAItemIndex = daItemIndex;
            Severity = severity;
            Category = category;
            EType = category.EType;
            Conditions = conditions ?? new ConditionDef[0];
        }
    }
}
