namespace QuaveTo
{
    /// <summary>
    /// A client's position in the area tree of the server, moved up, down or to an area, and the
    /// full names of the areas and sources found there.
    /// </summary>
    public class EventAreaBrowser
    {
        const int S_OK = 0;
        const int E_FAIL = unchecked((int)0x80004005);
        const int E_INVALIDARG = unchecked((int)0x80070057);

        readonly EventArea root;
        EventArea current;

        public EventAreaBrowser(EventArea root)
        {
            this.root = root;
            current = root;
        }

        public EventArea Current
        {
            get { return current; }
        }

        public void Remove()
        {
            current = null;
        }

        public int ChangeBrowsePosition(OPCBROWSEDIRECTION direction, string name)
        {
            EventArea next = null;
            switch (direction)
            {
                case OPCBROWSEDIRECTION.OPC_BROWSE_UP:
                    if (current == root)
                        return E_FAIL;
                    next = current.Parent;
                    break;
                case OPCBROWSEDIRECTION.OPC_BROWSE_DOWN:
                    next = Find(current, name, false);
                    break;
                case OPCBROWSEDIRECTION.OPC_BROWSE_TO:
                    next = string.IsNullOrEmpty(name) ? root : Find(root, name, true);
                    break;
            }
            if (next == null)
                return E_INVALIDARG;
            current = next;
            return S_OK;
        }

        public int GetQualifiedAreaName(string name, out string qualifiedName)
        {
            EventArea area = Find(current, name, false);
            qualifiedName = area == null ? null : area.FullName;
            return area == null ? E_INVALIDARG : S_OK;
        }

        public int GetQualifiedSourceName(string name, out string qualifiedName)
        {
            qualifiedName = null;
            foreach (EventSource source in current.Sources)
                if (source.Name == name)
                    qualifiedName = source.FullName;
            return qualifiedName == null ? E_INVALIDARG : S_OK;
        }

        /// <summary>A sub-area by name, or with deep, any area below by full name.</summary>
        static EventArea Find(EventArea area, string name, bool deep)
        {
            foreach (EventArea sub in area.SubAreas)
            {
                if ((deep ? sub.FullName : sub.Name) == name)
                    return sub;
                EventArea found = deep ? Find(sub, name, true) : null;
                if (found != null)
                    return found;
            }
            return null;
        }
    }
}
