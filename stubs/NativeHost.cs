// Stand-in for the OPC server toolkit's native host side (a third-party Windows product that is
// not available here): the native structs and helpers that AppWrapper compiles against, written
// from their callers, and the host's callbacks. AppCallback keeps the server's item cache
// (handle, name, value, quality, timestamp) in memory as the native server would, and
// COpcEventSubscription keeps the events handed to each subscription's sink, so that a host
// program can show what the plug-in published.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using QuaveTo;

/// <summary>A VARIANT: its type tag, three reserved words and the value.</summary>
[StructLayout(LayoutKind.Sequential)]
public struct tagVARIANT
{
    public ushort vt;
    public ushort wReserved1;
    public ushort wReserved2;
    public ushort wReserved3;
    public IntPtr data1;
    public IntPtr data2;
}

/// <summary>A value written by a client, with its optional quality and timestamp.</summary>
[StructLayout(LayoutKind.Sequential)]
public struct tagOPCITEMVQT
{
    public tagVARIANT vDataValue;
    public int bQualitySpecified;
    public ushort wQuality;
    public ushort wReserved;
    public int bTimeStampSpecified;
    public int dwReserved;
    public long ftTimeStamp;
}

[StructLayout(LayoutKind.Sequential)]
public struct tagOPCITEMPROPERTIES
{
    public int hrErrorID;
    public int dwNumProperties;
    public IntPtr pItemProperties;
    public int dwReserved;
}

/// <summary>One element of a browse answer.</summary>
[StructLayout(LayoutKind.Sequential)]
public unsafe struct tagOPCBROWSEELEMENT
{
    public char* szName;
    public char* szItemID;
    public int dwFlagValue;
    public int dwReserved;
    public tagOPCITEMPROPERTIES ItemProperties;
}

/// <summary>The native server's string: a pointer to its characters, null or empty at the root.</summary>
[StructLayout(LayoutKind.Sequential)]
public unsafe struct COpcString
{
    public char* m_szBuf;
}

/// <summary>The native subscription; the sink keeps what is delivered to it.</summary>
[StructLayout(LayoutKind.Sequential)]
public unsafe struct COpcEventSubscription
{
    public byte* pIOPCEventCallBack;
    public int hClientSubscription;

    public class Delivery
    {
        public int ClientSubscription;
        public bool Refresh;
        public bool LastRefresh;
        public AEEvent Event;
    }

    public static readonly List<Delivery> Delivered = new List<Delivery>();

    public static void OnEvent(COpcEventSubscription* subscription, AEEvent[] events, bool refresh, bool lastRefresh)
    {
        lock (Delivered)
        {
            foreach (AEEvent e in events)
                Delivered.Add(new Delivery { ClientSubscription = subscription->hClientSubscription, Refresh = refresh, Event = e });
            if (lastRefresh)
                Delivered.Add(new Delivery { ClientSubscription = subscription->hClientSubscription, Refresh = true, LastRefresh = true });
        }
    }
}

public static unsafe class Module1
{
    public static void* OpcAlloc(uint size)
    {
        return (void*)Marshal.AllocCoTaskMem((int)Math.Max(size, 1));
    }

    public static void memset(void* p, int value, uint size)
    {
        for (uint i = 0; i < size; i++)
            ((byte*)p)[i] = (byte)value;
    }

    /// <summary>True when the branch is the root, which has no name.</summary>
    public static bool MakeBrowseBranch(COpcString* branch)
    {
        return branch == null || branch->m_szBuf == null || *branch->m_szBuf == '\0';
    }

    public static IntPtr BranchNextLevel(COpcString* branch)
    {
        return (IntPtr)branch->m_szBuf;
    }

    public static int CoInitializeEx(int reserved, uint coInit)
    {
        return 0;
    }
}

/// <summary>The host's callbacks, and the item cache they keep.</summary>
public class AppCallback
{
    public class CachedItem
    {
        public int Handle;
        public string Name;
        public int AccessRights;
        public object Value;
        public short Quality;
        public DateTime Timestamp;
    }

    public static readonly Dictionary<int, CachedItem> Items = new Dictionary<int, CachedItem>();
    public static readonly List<string> ShutdownRequests = new List<string>();

    public int mAddItem(int handle, string name, int accessRights, object value, short quality, DateTime timestamp, int scanRate)
    {
        lock (Items)
            Items[handle] = new CachedItem { Handle = handle, Name = name, AccessRights = accessRights, Value = value, Quality = quality, Timestamp = timestamp };
        return 0;
    }

    public int mDeleteItem(int handle)
    {
        lock (Items)
            return Items.Remove(handle) ? 0 : 1;
    }

    public void mShutDownRequest(string reason)
    {
        lock (ShutdownRequests)
            ShutdownRequests.Add(reason);
    }

    /// <summary>0 for a handle in the cache, E_INVALIDARG for one that is not.</summary>
    public int mSetItemValue(int handle, object value, short quality, DateTime timestamp)
    {
        lock (Items)
        {
            CachedItem item;
            if (!Items.TryGetValue(handle, out item))
                return unchecked((int)0x80070057);
            item.Value = value;
            item.Quality = quality;
            item.Timestamp = timestamp;
            return 0;
        }
    }

    public int mGetRefreshNeed()
    {
        return 0;
    }

    public int mSetServerState(int state)
    {
        return 0;
    }

    public string mGetServerInfo()
    {
        return "QuaveTo";
    }

    public string mGetItemInfo(int handle)
    {
        lock (Items)
            return Items.ContainsKey(handle) ? Items[handle].Name : null;
    }

    public string mGetServerInstanceInfo()
    {
        return string.Empty;
    }
}
