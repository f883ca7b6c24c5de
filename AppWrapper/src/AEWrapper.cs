/*
 * Exposes the alarm and event server, its area browsers and its event subscriptions to native
 * callers as plain int handles. Each create call wraps the managed object in a GCHandle from
 * GCHandle.Alloc and hands out the handle's pointer value as an int. Every other call turns that
 * int back into a GCHandle and casts its Target to the expected type. A server handle from
 * maeCreateAEServer is needed before browsers or subscriptions can be created. Each remove call
 * runs Remove on the object and then frees its handle, after which that int must not be passed
 * again. Native strings arrive as null-terminated char pointers and are copied into managed
 * strings.
 */
using System;
using System.Collections.Generic;
using QuaveTo;
using System.Runtime.InteropServices;

public class AEWrapper
{
    /// <summary>
    /// The server comes from AppWrapper.m_drv, which only mciInit sets, so mciInit must have run
    /// first. A null server gives 0; otherwise the handle stays valid until maeRemoveAEServer frees
    /// it.
    /// </summary>
    public static int maeCreateAEServer()
        {
            AlarmEventServer Server;

            Server = AppWrapper.m_drv.CreateEventServer();
            if (Server != null)
            {
                // A normal GCHandle keeps the server reachable for the garbage collector until it
                // is freed, even though no managed field refers to it.
                return (int)(IntPtr)GCHandle.Alloc(Server);
            }
            else
                return 0;
    }

    /// <summary>
    /// Remove is called on the server, then its GCHandle is freed.
    /// </summary>
    public static void maeRemoveAEServer(int hndPlugin)
    {
        AlarmEventServer Server = null;

        // hndPlugin must be an int returned by maeCreateAEServer that has not yet been freed, or
        // the cast back to a GCHandle and its Target is meaningless.
        GCHandle h = (GCHandle)new IntPtr(hndPlugin);
        Server = (AlarmEventServer)h.Target;

        Server.Remove();
        h.Free();
    }

    /// <summary>
    /// The output is set to 0 before the browser is created, so the caller sees 0 whenever ret is
    /// nonzero. Only a ret of exactly 0 allocates a browser handle, which maeRemoveBrowser must
    /// later free.
    /// </summary>
    public static unsafe int maeCreateBrowser(int hndPlugin, int *brwHandle)
    {
        int ret;
        AlarmEventServer Server = null;
        EventAreaBrowser Browser=null;

        GCHandle h = (GCHandle)new IntPtr(hndPlugin);
        Server = (AlarmEventServer)h.Target;

        *brwHandle =0;
        
        
        
        ret = Server.CreateEventAreaBrowser(out Browser);

        if (ret == 0)
        {
            *brwHandle = (int)(IntPtr)GCHandle.Alloc(Browser);
        }
        return ret;
    }
    
    /// <summary>
    /// The browser's GCHandle is freed after Remove.
    /// </summary>
    public static void maeRemoveBrowser(int brwHandle)
    {
        EventAreaBrowser Browser = null;

        // brwHandle must be the value written by maeCreateBrowser.
        GCHandle h = (GCHandle)new IntPtr(brwHandle);
        Browser = (EventAreaBrowser)h.Target;

        Browser.Remove();
        h.Free();
    }

    /// <summary>
    /// The direction int is converted to OPCBROWSEDIRECTION by a plain cast, with no range check
    /// here. szString is copied up to its null terminator, and the browser's result code is
    /// returned unchanged.
    /// </summary>
    public static unsafe int maeChangeBrowsePosition(int BrowserHnd, int dwBrowseDirection, char* szString)
    {
        int res;
        EventAreaBrowser Browser = null;

        GCHandle h = (GCHandle)new IntPtr(BrowserHnd);
        Browser = (EventAreaBrowser)h.Target;

        res = Browser.ChangeBrowsePosition((OPCBROWSEDIRECTION)dwBrowseDirection, new string(szString));

        return res;
    }

    /// <summary>
    /// On a result of 0, the qualified name is copied into task memory and its pointer is stored in
    /// pszQualifiedAreaName; the caller owns that memory and frees it with the task allocator. On
    /// any other result the output pointer is left untouched.
    /// </summary>
    public static unsafe int maeGetQualifiedAreaName(int BrowserHnd, char* szAreaName, char** pszQualifiedAreaName)
    {
        int res;
        string retVal = null;
        EventAreaBrowser Browser = null;
        IntPtr pv;
        GCHandle h = (GCHandle)new IntPtr(BrowserHnd);
        
        Browser = (EventAreaBrowser)h.Target;

        res = Browser.GetQualifiedAreaName(new string(szAreaName), out retVal);

        if (res == 0)
        {
            pv = Marshal.StringToCoTaskMemAuto(retVal);
            *pszQualifiedAreaName = (char*)pv;
        }

        return res;
    }
    
    /// <summary>
    /// Works as maeGetQualifiedAreaName does, but resolves a source name, with the same task-memory
    /// ownership and the same untouched output on failure.
    /// </summary>
    public static unsafe int maeGetQualifiedSourceName(int BrowserHnd, char* szSourceName, char** pszQualifiedSourceName)
    {
        int res;
        string retVal = null;
        EventAreaBrowser Browser = null;
        IntPtr pv;
        GCHandle h = (GCHandle)new IntPtr(BrowserHnd);

        Browser = (EventAreaBrowser)h.Target;

        res = Browser.GetQualifiedSourceName(new string(szSourceName), out retVal);

        if (res == 0)
        {
            pv = Marshal.StringToCoTaskMemAuto(retVal);
            *pszQualifiedSourceName = (char*)pv;
        }

        return res;
    }

    /// <summary>
    /// Unlike maeCreateBrowser, any non-negative result counts as success here, so positive success
    /// codes also yield a handle. bActive maps to true for any nonzero value. The subscription
    /// handle and the revised buffer time and max size are written only on success; otherwise
    /// subscrHandle stays 0.
    /// </summary>
    public static unsafe int maeCreateSubscription(int hndPlugin, COpcEventSubscription *subscr, int *subscrHandle, int bActive, uint dwBufferTime, uint dwMaxSize, uint hClientSubscription, uint *pdwRevisedBufferTime, uint *pdwRevisedMaxSize)
    {
        EventSubscription Subscr = null;

        AlarmEventServer Server = null;
        int ret;
        int revBT;
        int revMs;
        bool _bActive;
        EventCallback Callback;

        GCHandle h = (GCHandle)new IntPtr(hndPlugin);
        Server = (AlarmEventServer)h.Target;


        *subscrHandle = 0;


        _bActive = bActive != 0;

        ret = Server.CreateEventSubscription(_bActive, (int)dwBufferTime, (int)dwMaxSize, (int)hClientSubscription, out revBT, out revMs, out Subscr);

        if (ret >= 0)
        {
            *pdwRevisedBufferTime = (uint)revBT;
            *pdwRevisedMaxSize = (uint)revMs;
            *subscrHandle = (int)(IntPtr)GCHandle.Alloc(Subscr);
            

            // The callback keeps both the managed subscription and the native struct pointer, and
            // its constructor registers its delegates with the subscription.
            Callback = new EventCallback(Subscr, subscr);

            
            // The callback's GCHandle is stored in the native struct, which keeps the callback and
            // its delegates alive until that handle is freed through maeRemoveSubscription.
            subscr->pIOPCEventCallBack = (byte*)(IntPtr)GCHandle.Alloc(Callback);
        }

        return ret;

    }

    /// <summary>
    /// Frees the subscription's GCHandle after Remove, and the callback's, which the native
    /// subscription holds, when callbackHnd gives it.
    /// </summary>
    public static void maeRemoveSubscription(int SubscrHnd, int callbackHnd)
    {
        EventSubscription Subscr=null;

        GCHandle h = (GCHandle)new IntPtr(SubscrHnd);
        Subscr = (EventSubscription)h.Target;


        Subscr.Remove();
        h.Free();
        // Passing a callbackHnd of 0 frees only the subscription handle.
        if (callbackHnd != 0)
            ((GCHandle)new IntPtr(callbackHnd)).Free();
    }

    /// <summary>
    /// Copies the three native arrays into managed ones before making a single SetFilter call.
    /// Categories are cast element by element from uint to int, and each area or source pointer is
    /// copied as a null-terminated string. A count of zero gives an empty array, and the matching
    /// pointer is then never read.
    /// </summary>
    public static unsafe int maeSetFilter(int SubscrHnd, uint dwEventType, uint dwNumCategories, uint *pdwEventCategories, uint dwLowSeverity, uint dwHighSeverity, uint dwNumAreas, char** pszAreaList, uint dwNumSources, char** pszSourceList)
    {
        EventSubscription Subscr = null;
        int i;
        int ret;
        string[] _pszAreaList;
        string[] _pszSourceList;
        int[] _pdwEventCategories;

        GCHandle h = (GCHandle)new IntPtr(SubscrHnd);

        Subscr = (EventSubscription)h.Target;

        _pdwEventCategories = new int[dwNumCategories];

        for (i = 0; (i < dwNumCategories); i += 1)
        {
            _pdwEventCategories[i] = (int)(pdwEventCategories[i]);
        }

        // Each of the first dwNumAreas entries of pszAreaList must point to a null-terminated
        // string.
        _pszAreaList = new String[(int)dwNumAreas];

        for (i = 0; (i < dwNumAreas); i += 1)
        {
            _pszAreaList[i] = new string(*(pszAreaList + i));
        }

        _pszSourceList = new String[(int)dwNumSources];

        for (i= 0; (i < dwNumSources); i += 1)
        {
            _pszSourceList[i] = new string(*(pszSourceList+i));
        }

        ret = Subscr.SetFilter((int)dwEventType, _pdwEventCategories, (int)dwLowSeverity, (int)dwHighSeverity, _pszAreaList, _pszSourceList);

        return ret;
    }


    /// <summary>
    /// Copies dwCount attribute IDs into an int array for the given category. For example, dwCount
    /// 0 passes an empty array without reading dwAttributeIDs.
    /// </summary>
    public static unsafe int maeSelectReturnedAttributes(int SubscrHnd, uint dwEventCategory, uint dwCount, uint *dwAttributeIDs)
    {
        uint i;
        int[] _dwAttributeIDs;
        EventSubscription Subscr = null;

        int ret;


        GCHandle h = (GCHandle)new IntPtr(SubscrHnd);
        Subscr = (EventSubscription)h.Target;

        _dwAttributeIDs = new int[(int)dwCount];

        for (i = 0; (i < dwCount); i += 1)
        {
            _dwAttributeIDs[i] = (int)(dwAttributeIDs[i]);
        }

        ret = Subscr.SelectReturnedAttributes((int)dwEventCategory, _dwAttributeIDs);

        return ret;

    }



    public static int maeRefresh(int SubscrHnd, uint dwConnection)
    {
        EventSubscription Subscr=null;
        int ret;
        GCHandle h = (GCHandle)new IntPtr(SubscrHnd);
        Subscr = (EventSubscription)h.Target;

        ret=Subscr.Refresh();

        return ret;
    }

    public static int maeCancelRefresh(int SubscrHnd, uint dwConnection)
    {
        int ret;
        EventSubscription Subscr = null;

        GCHandle h = (GCHandle)new IntPtr(SubscrHnd);
        Subscr = (EventSubscription)h.Target;

        ret = Subscr.CancelRefresh();

        return ret;
    }

    /// <summary>
    /// All four outputs are written whatever GetState returns. Active becomes 1 or 0, and the int
    /// values are cast to uint.
    /// </summary>
    public static unsafe int maeGetState(int SubscrHnd, int *pbActive, uint* pdwBufferTime, uint* pdwMaxSize, uint *phClientSubscription)
    {
        EventSubscription Subscr = null;
        int ret;
        bool active;
        int dwBufferTime;
        int dwMaxSize;
        int hClientSubscription;

        GCHandle h = (GCHandle)new IntPtr(SubscrHnd);
        Subscr = (EventSubscription)h.Target;


        ret = Subscr.GetState(out active, out dwBufferTime, out dwMaxSize, out hClientSubscription);


        *pbActive = active ? 1 : 0;
        *pdwBufferTime = (uint)dwBufferTime;
        *pdwMaxSize = (uint)dwMaxSize;
        *phClientSubscription = (uint)hClientSubscription;

        return ret;
    }

    /// <summary>
    /// Each optional input is a pointer: null leaves that setting unchanged, and non-null sets it,
    /// with a flag passed beside each value. For example, pbActive pointing at 5 with pdwBufferTime
    /// null calls SetState with bActive true, setActive true, dwBufferTime 0 and setBufferTime
    /// false.
    /// </summary>
    public static unsafe int maeSetState(int SubscrHnd, int *pbActive, uint *pdwBufferTime, uint* pdwMaxSize, uint hClientSubscription, uint *pdwRevisedBufferTime, uint *pdwRevisedMaxSize)
    {
        bool setActive;
        int ret;
        bool bActive;
        bool setBufferTime;
        bool setMaxSize;

        int dwBufferTime;
        int dwMaxSize;

        int revdwBufferTime;
        int revdwMaxSize;

        EventSubscription Subscr = null;

        GCHandle h = (GCHandle)new IntPtr(SubscrHnd);
        Subscr = (EventSubscription)h.Target;


        bActive = false;
        setBufferTime = false;
        setMaxSize = false;
        setActive = false;
        dwBufferTime = 0;
        dwMaxSize = 0;

        if (pbActive != null)
        {
            if (*pbActive != 0)
            {
                setActive = true;
            }
            else
            {
                setActive = false;
            }

            // The value read is moved into bActive, and setActive is then reused as the flag that
            // marks the setting as given.
            bActive = setActive;
            setActive = true;
        }

        if (pdwBufferTime != null)
        {
            dwBufferTime = (int)(*pdwBufferTime);
            setBufferTime = true;
        }

        if (pdwMaxSize != null)
        {
            dwMaxSize = (int)(*pdwMaxSize);
            setMaxSize = true;
        }
        
        // hClientSubscription is not optional and is passed on every call. Both revised outputs
        // are written whatever ret is.
        ret = Subscr.SetState(bActive, setActive, dwBufferTime, setBufferTime, dwMaxSize, setMaxSize, (int)hClientSubscription, out revdwBufferTime, out revdwMaxSize);


        *pdwRevisedBufferTime = (uint)revdwBufferTime;
        *pdwRevisedMaxSize = (uint)revdwMaxSize;

        return ret;
    }

    /// <summary>
    /// The revised keep-alive time is written whatever SetKeepAlive returns.
    /// </summary>
    public static unsafe int maeSetKeepAlive(int SubscrHnd, uint dwKeepAliveTime, uint *pdwRevisedKeepAliveTime)
    {
        EventSubscription Subscr = null;
        int ret;
        int revKATime;

        GCHandle h = (GCHandle)new IntPtr(SubscrHnd);

        Subscr = (EventSubscription)h.Target;

        ret = Subscr.SetKeepAlive((int)dwKeepAliveTime, out revKATime);

        *pdwRevisedKeepAliveTime = (uint)revKATime;
        return ret;

    }

    /// <summary>
    /// The keep-alive time is cast to uint and written whatever GetKeepAlive returns.
    /// </summary>
    public static unsafe int maeGetKeepAlive(int SubscrHnd, uint *pdwKeepAliveTime)
    {
        EventSubscription Subscr = null;
        int ret;
        int KATime;


        GCHandle h = (GCHandle)new IntPtr(SubscrHnd);
        Subscr = (EventSubscription)h.Target;

        ret = Subscr.GetKeepAlive(out KATime);

        *pdwKeepAliveTime = (uint)KATime;

        return ret;


    }

    /// <summary>
    /// The output pointer is checked before the handle is used, so a null pointer returns the error
    /// without touching the server.
    /// </summary>
    public static unsafe int maeQueryAvailableFilters(int pluginHnd, uint *pdwFilterMask)
    {
        int ret;
        AlarmEventServer Server = null;
        int mask;

        if (pdwFilterMask == null)
        {
            return -2147024809;	//    E_INVALIDARG
        }
        else
        {

            GCHandle h = (GCHandle)new IntPtr(pluginHnd);

            Server = (AlarmEventServer)h.Target;

            ret = Server.QueryAvailableFilters(out mask);

            *pdwFilterMask = (uint)mask;

            return ret;
        }

    }


    /// <summary>
    /// A zero count or a null array is rejected before the handle is used. Otherwise each entry is
    /// copied as a null-terminated string, and the whole list goes to the server in one call.
    /// </summary>
    public static unsafe int maeEnableConditionByArea(int pluginHnd, uint dwNumAreas, char** pszAreas)
    {
        int i;
        string[] _pszAreas;

        int ret;

        AlarmEventServer Server = null;


        if ((dwNumAreas == 0) || (pszAreas == null))
        {
            return -2147024809;	//    E_INVALIDARG
        }
        else
        {
            GCHandle h = (GCHandle)new IntPtr(pluginHnd);

            Server = (AlarmEventServer)h.Target;

            _pszAreas = new String[dwNumAreas];

            for (i = 0; (i < dwNumAreas); i += 1)
            {
                _pszAreas[i] = new string(*(pszAreas + i));
            }

            ret = Server.EnableConditionByArea(_pszAreas);
            return ret;
        }

    }

    /// <summary>
    /// Uses the same checks and copying as maeEnableConditionByArea, applied to source names.
    /// </summary>
    public static unsafe int maeEnableConditionBySource(int pluginHnd, uint dwNumSources, char** pszSources)
    {
        int i;
        string[] _pszSources;

        int ret;

        AlarmEventServer Server = null;



        if ((dwNumSources == 0) || (pszSources == null))
        {
            return -2147024809;	//    E_INVALIDARG
        }
        else
        {
            GCHandle h = (GCHandle)new IntPtr(pluginHnd);

            Server = (AlarmEventServer)h.Target;

            _pszSources = new String[(int)dwNumSources];

            for (i = 0; (i < dwNumSources); i += 1)
            {
                _pszSources[i] = new string(*(pszSources + i));
            }

            ret = Server.EnableConditionBySource(_pszSources);
            return ret;
        }

    }


    /// <summary>
    /// Uses the same checks and copying as maeEnableConditionByArea, but disables conditions for
    /// the listed areas.
    /// </summary>
    public static unsafe int maeDisableConditionByArea(int pluginHnd, uint dwNumAreas, char** pszAreas)
    {
        int i;
        string[] _pszAreas;

        int ret;

        AlarmEventServer Server = null;


        if ((dwNumAreas == 0) || (pszAreas == null))
        {
            return -2147024809;	//    E_INVALIDARG
        }
        else
        {

            GCHandle h = (GCHandle)new IntPtr(pluginHnd);

            Server = (AlarmEventServer)h.Target;

            _pszAreas = new String[(int)dwNumAreas];

            for (i = 0; (i < dwNumAreas); i += 1)
            {
                _pszAreas[i] = new string(*(pszAreas+i));
            }

            ret = Server.DisableConditionByArea(_pszAreas);
            return ret;
        }

    }


    /// <summary>
    /// Uses the same checks and copying as maeDisableConditionByArea, applied to source names.
    /// </summary>
    public static unsafe int maeDisableConditionBySource(int pluginHnd, uint dwNumSources, char** pszSources)
    {
        int i;
        string[] _pszSources;

        int ret;

        AlarmEventServer Server = null;


        if ((dwNumSources == 0) || (pszSources == null))
        {
            return -2147024809;	//    E_INVALIDARG
        }
        else
        {

            GCHandle h = (GCHandle)new IntPtr(pluginHnd);
            Server = (AlarmEventServer)h.Target;

            _pszSources = new String[(int)dwNumSources];

            for (i = 0; (i < dwNumSources); i += 1)
            {
                _pszSources[i] = new string(*(pszSources+i));
            }

            ret = Server.DisableConditionBySource(_pszSources);
            return ret;
        }

    }
}
internal partial class EventCallback
{
    /// <summary>
    /// The native subscription struct that holds this callback's handle. It is stored as given, and
    /// nothing here allocates or frees it.
    /// </summary>
    private unsafe COpcEventSubscription* m_ownerSubscription;

    /// <summary>
    /// Both delegates are bound to this instance, so once DefineCallbacks has run, the subscription
    /// reaches this object through them.
    /// </summary>
    public unsafe EventCallback(EventSubscription plg, COpcEventSubscription* ownerSubscription)
    {
        m_ownerSubscription = ownerSubscription;

        m_Plugin = plg;

        CoInitForThread cit = new CoInitForThread(mCoInitForThread);

        OnEvent dlg = new OnEvent(mOnEvent);

        plg.DefineCallbacks(cit, dlg);
    }

    /// <summary>
    /// Runs when the subscription invokes the CoInitForThread delegate, and the result of
    /// CoInitializeEx is discarded.
    /// </summary>
    public unsafe void mCoInitForThread()
    {
        Module1.CoInitializeEx(0, 0);
    }

    /// <summary>
    /// The subscription passed to the constructor, which holds this instance's delegates.
    /// </summary>
    private EventSubscription m_Plugin;
}
