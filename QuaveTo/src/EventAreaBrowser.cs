/*
 * Keeps one client's current area in an EventArea tree and answers browse calls with HRESULT
 * codes. Moving down and qualifying names match child areas or sources by Name. Browsing to an
 * area matches FullName anywhere below the root.
 */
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
                    // The root has no parent to move to, so going up from it fails and the
                    // position stays put.
                    if (current == root)
                        return E_FAIL;
                    next = current.Parent;
                    break;
                case OPCBROWSEDIRECTION.OPC_BROWSE_DOWN:
                    next = SubArea(current, name);
                    break;
                case OPCBROWSEDIRECTION.OPC_BROWSE_TO:
                    // A null or empty name returns to the root. Otherwise the whole tree is
                    // searched by full name, and the root itself never matches.
                    next = string.IsNullOrEmpty(name) ? root : FindArea(root, name);
                    break;
            }
            // An unknown direction, a missing child or an unknown full name leaves the position
            // unchanged and returns E_INVALIDARG.
            if (next == null)
                return E_INVALIDARG;
            current = next;
            return S_OK;
        }

        public int GetQualifiedAreaName(string name, out string qualifiedName)
        {
            EventArea area = SubArea(current, name);
            qualifiedName = area == null ? null : area.FullName;
            return area == null ? E_INVALIDARG : S_OK;
        }

        public int GetQualifiedSourceName(string name, out string qualifiedName)
        {
            qualifiedName = null;
            // The loop does not stop at a match, so when several sources share a name the last one
            // wins.
            foreach (EventSource source in current.Sources)
                if (source.Name == name)
                    qualifiedName = source.FullName;
            return qualifiedName == null ? E_INVALIDARG : S_OK;
        }

        static EventArea SubArea(EventArea area, string name)
        {
            foreach (EventArea sub in area.SubAreas)
                if (sub.Name == name)
                    return sub;
            return null;
        }

        /// <summary>Any area below area by its full name; null when there is none.</summary>
        public static EventArea FindArea(EventArea area, string fullName)
        {
            foreach (EventArea sub in area.SubAreas)
            {
                // The search is depth first: a child's own full name is tested before anything in
                // its subtree.
                EventArea found = sub.FullName == fullName ? sub : FindArea(sub, fullName);
                if (found != null)
                    return found;
            }
            return null;
        }
    }
}
