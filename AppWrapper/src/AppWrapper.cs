/*
 * Holds the single plug-in instance in static state and exposes it to native callers through
 * static methods. These methods translate pointers, counts and strings into managed values and
 * back. mciInit must run before any other call, because every other method uses m_drv without a
 * null check. mciCreateDelegates then registers the callback delegates once. Strings handed back
 * are copied into HGlobal or task memory that the caller takes over.
 */
using System;
using QuaveTo;
using System.Runtime.InteropServices;

public partial class AppWrapper
{
    public static bool ServerItemsAreCreated = false;
    /// <summary>
    /// This flag is set before registration, so repeat calls to mciCreateDelegates do nothing.
    /// </summary>
    public static bool DelegatesAreCreated = false;

    /// <summary>
    /// The plug-in is created only by mciInit and is used by the other calls here and by AEWrapper.
    /// </summary>
    public static AppPlugin m_drv = null;


    public static bool hasWriteItems2 = true;
    public static bool hasValidateItems2 = true;

    public static AddItem dlgCreateOneItem;

    /// <summary>
    /// Constructs the plug-in on the first call; later calls keep it.
    /// </summary>
    public static void mciInit()
    {
        if (m_drv == null)
        {
            m_drv = new AppPlugin();
        }
    }

    /// <summary>
    /// All eight delegates come from one AppCallback instance and are handed to the plug-in in a
    /// single DefineCallbacks call.
    /// </summary>
    public static void mciCreateDelegates()
    {
        {
            if (!DelegatesAreCreated)
            {
                DelegatesAreCreated = true;
                AppCallback ci = new AppCallback();
                AddItem dlgAddItem = new AddItem(ci.mAddItem);
                DeleteItem dlgDeleteItem = new DeleteItem(ci.mDeleteItem);
                ShutDownRequest dlgShutDownRequest = new ShutDownRequest(ci.mShutDownRequest);
                SetItemValue dlgSetItemValue = new SetItemValue(ci.mSetItemValue);
                GetRefreshNeed dlgGetRefreshNeed = new GetRefreshNeed(ci.mGetRefreshNeed);
                SetServerState dlgSetServerState = new SetServerState(ci.mSetServerState);
                GetServerInfo dlgGetServerInfo = new GetServerInfo(ci.mGetServerInfo);
                GetItemInfo dlgGetItemInfo = new GetItemInfo(ci.mGetItemInfo);

                m_drv.DefineCallbacks(dlgAddItem, dlgDeleteItem, dlgShutDownRequest, dlgSetItemValue, dlgGetRefreshNeed, dlgSetServerState, dlgGetServerInfo, dlgGetItemInfo);
            }
        }
    }

    /// <summary>
    /// Unlike mciCreateDelegates, this has no guard, so each call builds and registers a new
    /// delegate.
    /// </summary>
    public static void createDlg2(AppCallback ci)
    {
        GetServerInstanceInfo dlgGetServerInstanceInfo = new GetServerInstanceInfo(ci.mGetServerInstanceInfo);

        m_drv.DefineCallbacks2(dlgGetServerInstanceInfo);
    }

    public unsafe static int mciLogEvent(int type, char* txt)
    {
        return hlpLogEvent(type, txt);
    }

    public static void mciShutdownSignal()
    {
        m_drv.ShutdownSignal();
    }

    /// <summary>
    /// Copies numItems handles into a managed array. A count of 0 gives an empty array, and a
    /// negative count makes the array allocation throw.
    /// </summary>
    public static unsafe int mciRefreshItems(int numItems, int* appHandles)
    {
        int i;
        int[] items;

        items = new int[numItems];
        for (i = 0; (i < numItems); i += 1)
        {

            items[i] = appHandles[i];
        }

        return m_drv.RefreshItems(items);
    }


    public static unsafe int mciWriteItems(int clientAppHnd, int numItems, uint* appHandles, tagOPCITEMVQT* values, int** errors)
    {
        //HRESULT
        return hlpWriteItems(numItems, appHandles, values, errors);
    }


    /// <summary>
    /// A negative rc is returned unchanged, and a null value also returns rc without writing the
    /// VARIANT. Otherwise the object is marshalled into the caller's VARIANT. PropID 1 then returns
    /// 0. PropID 4 also overwrites the VARIANT's leading 16-bit type tag with VT_FILETIME and
    /// returns 0. Any other ID returns rc; for example, rc 1 with PropID 4 returns 0.
    /// </summary>
    public static unsafe int mciGetPropertyValue(uint ItemHandle, uint PropID, tagVARIANT* Value)
    {
        int ret;

        object res = null;

        int rc = m_drv.GetPropertyValue((int)ItemHandle, (int)PropID,ref res);

        if (rc >= 0)
        {
            if (res == null)
            {
                Value = null;
                ret = rc;
            }
            else
            {
                IntPtr p=(IntPtr)Value;
                Marshal.GetNativeVariantForObject(res, p);
                
                switch (PropID)
                {
                    case 1:
                        ret = 0;
                        break;
                    case 4:
                        *((short*)Value) = (short)VarEnum.VT_FILETIME;
                        ret = 0;
                        break;
                    default:
                        ret = rc;
                        break;
                }
            }
        }
        else
        {
            ret=rc;
        }
        return ret;
    }

    /// <summary>
    /// The resolved name is copied into HGlobal memory rather than task memory, so the caller must
    /// free it with the global allocator.
    /// </summary>
    public static unsafe char* mciLookupItemID(int clientAppHnd, char* FullItemId, int propertyID)
    {
        
        string name = m_drv.LookupItemID(clientAppHnd, new string(FullItemId),  propertyID);

        char* p = (char*)Marshal.StringToHGlobalAuto(name);

        return p;
    }
    
    /// <summary>
    /// When MakeBrowseBranch returns true, the full ID is built against an empty branch; otherwise
    /// it uses the branch's next-level string. The result is copied into HGlobal memory whatever
    /// ret is.
    /// </summary>
    public static unsafe int mciBrowseGetFullItemID(char * szItemDataID, COpcString* currentBranch, char** szItemID)
    {
        int ret;
        IntPtr pv;
        string sItemId = null;

        if (Module1.MakeBrowseBranch(currentBranch))
        {
            ret = m_drv.BrowseGetFullItemID(new String(szItemDataID), String.Empty, out sItemId);
        }
        else
        {
            ret = m_drv.BrowseGetFullItemID(new String(szItemDataID), new String((char*)Module1.BranchNextLevel(currentBranch)), out sItemId);
        }

        pv=Marshal.StringToHGlobalAuto(sItemId);
        *szItemID = (char *)pv;
        
        return ret;
    }


    /// <summary>
    /// The count is written before the result is checked. On a negative result, the continuation
    /// point and element array are left as they were. On success, an array of count elements is
    /// allocated and each element gets its flags and copies of its name and item ID.
    /// </summary>
    public static unsafe int mciBrowse(char * cPath, uint dwMaxElements, int dwFilter, char* cNameFilter, char* VendorFilter, char** ContPoint, uint* pdwCount, tagOPCBROWSEELEMENT** ppBrowseElements)
    {
        int count = 0;
        int i;
        tagOPCBROWSEELEMENT* items;
        BrowseNodeInfo info=null;

        int res;

        IntPtr p, name, id;

        BrowseNodeInfo[] infos=null;

        // ContPoint must point to a valid string pointer on entry, and that text is passed by ref
        // as the continuation point.
        string sContPoint = new string(*ContPoint);
        res = m_drv.Browse(new string(cPath), (int)dwMaxElements, dwFilter, new string(cNameFilter), new string(VendorFilter), ref sContPoint, out count, out infos);

        *pdwCount = (uint)count;

        if (res < 0)
        {
            return res;
        }
        else
        {
            // The continuation point and the element strings are task memory, as the element array
            // from OpcAlloc is, since the client frees them all with the task allocator.
            p = Marshal.StringToCoTaskMemUni(sContPoint);
            *ContPoint = (char*)p;

            // Each element is laid out as the native struct is on this platform: name and item ID
            // pointers first, then the flags.
            items = (tagOPCBROWSEELEMENT*)Module1.OpcAlloc((uint)(count * sizeof(tagOPCBROWSEELEMENT)));
            // Zeroing gives every field not set in the loop below a known value.
            Module1.memset(items, 0, (uint)(count * sizeof(tagOPCBROWSEELEMENT)));

            *ppBrowseElements = items;

            for (i = 0; (i < count); i += 1)
            {
                info = infos[i];

                items[i].dwFlagValue = info.Flags;
                name = Marshal.StringToCoTaskMemAuto(info.Name);
                items[i].szName = (char*)name;
                id = Marshal.StringToCoTaskMemAuto(info.ItemID);
                items[i].szItemID = (char*)id;
            }
            return res;
        }
    }

}
