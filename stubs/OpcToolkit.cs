// Stand-in for the OPC server toolkit's managed plug-in interface (a third-party Windows product
// that is not available here): the definitions QuaveToNet4 compiles against, written from their
// callers, with only the members they call. GenericServer keeps the items that the plug-in
// publishes through its callbacks, so that the host's browse, property and lookup calls can
// answer from them as the toolkit's own address space would.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace QuaveTo
{
    public delegate int AddItem(int handle, string name, int accessRights, object value, short quality, DateTime timestamp, int scanRate);
    public delegate int SetItemValue(int handle, object value, short quality, DateTime timestamp);
    public delegate int DeleteItem(int handle);
    public delegate void ShutDownRequest(string reason);
    public delegate int GetRefreshNeed();
    public delegate int SetServerState(int state);
    public delegate string GetServerInfo();
    public delegate string GetItemInfo(int handle);
    public delegate string GetServerInstanceInfo();

    /// <summary>A value that a client writes to an item.</summary>
    public class DeviceItemValue
    {
        public int Handle;
        public object Value;
        public short Quality;
        public bool QualitySpecified;
        public DateTime Timestamp;
        public bool TimestampSpecified;
    }

    /// <summary>One element of a browse answer; Flags: 1 has children, 2 is an item.</summary>
    public class BrowseNodeInfo
    {
        public string Name;
        public string ItemID;
        public int Flags;
    }

    /// <summary>The registration of a server.</summary>
    public class SrvRegDef
    {
        public string ClsidServer;
    }

    public enum OPCBROWSEDIRECTION
    {
        OPC_BROWSE_UP = 1,
        OPC_BROWSE_DOWN = 2,
        OPC_BROWSE_TO = 3
    }

    public enum EventType
    {
        SimpleEvent = 1,
        TrackingEvent = 2,
        ConditionEvent = 4
    }

    /// <summary>The state of a condition as a client asks for it.</summary>
    public class AEConditionState
    {
    }

    public class EventAttributeDef
    {
        public int ID;
        public string Description;
        public Type DataType;

        public EventAttributeDef(int id, string description, Type dataType)
        {
            ID = id;
            Description = description;
            DataType = dataType;
        }
    }

    public class SubConditionDef
    {
        public string Name;

        public SubConditionDef(string name)
        {
            Name = name;
        }
    }

    public class ConditionDef
    {
        public string Name;
        public int ID;
        public int Severity;
        public SubConditionDef[] SubConditions;

        public ConditionDef(string name, int id) : this(name, id, new SubConditionDef[0])
        {
        }

        public ConditionDef(string name, int id, SubConditionDef[] subConditions)
        {
            Name = name;
            ID = id;
            SubConditions = subConditions;
        }
    }

    /// <summary>
    /// The base of a DA plug-in. DefineCallbacks takes the host's callbacks; the item callbacks
    /// handed on to the plug-in (cbAddItem, cbSetItemValue) also note each item, and the browse,
    /// property and lookup calls answer from those notes. Item names are paths with '.'.
    /// </summary>
    public class GenericServer
    {
        const int S_OK = 0, S_FALSE = 1;
        const int E_INVALIDARG = unchecked((int)0x80070057);
        const int OPC_E_INVALID_PID = unchecked((int)0xC0040203);
        const int OPC_E_UNKNOWNITEMID = unchecked((int)0xC0040007);
        const char Separator = '.';

        public static SrvRegDef DAServerDef = new SrvRegDef { ClsidServer = "5B0A9B26-1E5A-4E19-9C5E-4B1D3E2F6A01" };

        public static AddItem cbAddItem;
        public static SetItemValue cbSetItemValue;

        class Item
        {
            public string Name;
            public int Access;
            public object Value;
            public short Quality;
            public DateTime Timestamp;
        }

        static readonly Dictionary<int, Item> items = new Dictionary<int, Item>();

        public void DefineCallbacks(AddItem addItem, DeleteItem deleteItem, ShutDownRequest shutDownRequest, SetItemValue setItemValue,
            GetRefreshNeed getRefreshNeed, SetServerState setServerState, GetServerInfo getServerInfo, GetItemInfo getItemInfo)
        {
            cbAddItem = (handle, name, access, value, quality, timestamp, scanRate) =>
            {
                lock (items)
                    items[handle] = new Item { Name = name, Access = access, Value = value, Quality = quality, Timestamp = timestamp };
                return addItem(handle, name, access, value, quality, timestamp, scanRate);
            };
            cbSetItemValue = (handle, value, quality, timestamp) =>
            {
                lock (items)
                {
                    Item item;
                    if (items.TryGetValue(handle, out item))
                    {
                        item.Value = value;
                        item.Quality = quality;
                        item.Timestamp = timestamp;
                    }
                }
                return setItemValue(handle, value, quality, timestamp);
            };
        }

        public void DefineCallbacks2(GetServerInstanceInfo getServerInstanceInfo)
        {
        }

        /// <summary>
        /// The OPC item properties 1 (canonical data type, as the .NET type's name), 2 value,
        /// 3 quality, 4 timestamp (a FILETIME, as a 64-bit integer) and 5 access rights.
        /// </summary>
        public int GetPropertyValue(int handle, int propertyId, ref object value)
        {
            Item item;
            lock (items)
                if (!items.TryGetValue(handle, out item))
                    return E_INVALIDARG;
            switch (propertyId)
            {
                case 1: value = item.Value == null ? null : item.Value.GetType().FullName; return S_OK;
                case 2: value = item.Value; return S_OK;
                case 3: value = item.Quality; return S_OK;
                case 4: value = item.Timestamp.ToFileTimeUtc(); return S_OK;
                case 5: value = item.Access; return S_OK;
            }
            return OPC_E_INVALID_PID;
        }

        /// <summary>The item that carries a property of an item: the item itself for 2 to 5.</summary>
        public string LookupItemID(int handle, string fullItemId, int propertyId)
        {
            lock (items)
                return propertyId >= 2 && propertyId <= 5 && items.Values.Any(i => i.Name == fullItemId) ? fullItemId : null;
        }

        public int BrowseGetFullItemID(string itemDataId, string branch, out string itemId)
        {
            itemId = string.IsNullOrEmpty(branch) ? itemDataId : branch + Separator + itemDataId;
            string id = itemId;
            lock (items)
                return items.Values.Any(i => i.Name == id || i.Name.StartsWith(id + Separator)) ? S_OK : OPC_E_UNKNOWNITEMID;
        }

        /// <summary>
        /// The children of path: branches and items (filter 1 all, 2 branches, 3 items), whose
        /// names match nameFilter ('*' and '?'), at most maxElements (0 for all) from the index
        /// in contPoint on; contPoint then holds where the next call goes on, or is empty.
        /// </summary>
        public int Browse(string path, int maxElements, int filter, string nameFilter, string vendorFilter, ref string contPoint, out int count, out BrowseNodeInfo[] infos)
        {
            string prefix = string.IsNullOrEmpty(path) ? string.Empty : path + Separator;
            var children = new SortedDictionary<string, BrowseNodeInfo>(StringComparer.Ordinal);
            lock (items)
                foreach (Item item in items.Values.Where(i => i.Name.StartsWith(prefix)))
                {
                    string rest = item.Name.Substring(prefix.Length);
                    int dot = rest.IndexOf(Separator);
                    string name = dot < 0 ? rest : rest.Substring(0, dot);
                    BrowseNodeInfo info;
                    if (!children.TryGetValue(name, out info))
                        children[name] = info = new BrowseNodeInfo { Name = name, ItemID = prefix + name };
                    info.Flags |= dot < 0 ? 2 : 1;
                }
            Regex match = new Regex("^" + Regex.Escape(string.IsNullOrEmpty(nameFilter) ? "*" : nameFilter).Replace("\\*", ".*").Replace("\\?", ".") + "$");
            BrowseNodeInfo[] found = children.Values.Where(c => match.IsMatch(c.Name)
                && (filter != 2 || (c.Flags & 1) != 0) && (filter != 3 || (c.Flags & 2) != 0)).ToArray();
            int start;
            int.TryParse(contPoint, out start);
            int take = maxElements > 0 ? Math.Min(maxElements, found.Length - start) : found.Length - start;
            infos = found.Skip(start).Take(take).ToArray();
            count = infos.Length;
            contPoint = start + take < found.Length ? (start + take).ToString() : string.Empty;
            return count == 0 ? S_FALSE : S_OK;
        }
    }
}
