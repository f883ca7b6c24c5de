/*
 * Drives a DA plug-in and its alarm-and-event server through AppWrapper and AEWrapper as a native
 * OPC host would, and prints each result. Main starts the plug-in and registers an AppCallback,
 * whose static item cache receives the items the plug-in publishes. Write, Browse and Properties
 * then find items by name in that cache and call the plug-in with their handles. AlarmsAndEvents
 * flips an alarm in the site's logger file so that a filtered subscription collects events in
 * COpcEventSubscription.Delivered. mciShutdownSignal comes last, after every call that needs the
 * running plug-in.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using JALVOLIO;
using JALVOLIO.GPS;
using QuaveTo;

namespace DaAeHost
{
    /// <summary>
    /// Does the OPC server's part with the DA plug-in and its alarm and event server, and prints
    /// what comes back: the start (mciInit, the callbacks, CreateServerItems), the item cache the
    /// server keeps, a client write and the cache after it, a browse, property and lookup calls,
    /// then an AE server, its area browser and a subscription that receives the condition events of
    /// an alarm that the site's logger reports; mciShutdownSignal at the end. Settings come from
    /// DaAeHost.exe.config, data from the sample folder and the database (sample/rows.sql).
    /// </summary>
    static unsafe class Program
    {
        static void Main()
        {
            // Relative paths, such as the logger file opened below, then resolve against the
            // executable's folder, wherever the program was launched from.
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            AppWrapper.mciInit();
            AppWrapper.mciCreateDelegates();
            // The callback object is registered before CreateServerItems so that the items it adds
            // reach AppCallback.Items through mAddItem.
            AppWrapper.createDlg2(new AppCallback());
            AppWrapper.m_drv.CreateServerItems(string.Empty);
            // A fixed one-second pause gives a first refresh time to update the cached values;
            // nothing checks that it has happened.
            Thread.Sleep(1000);
            PrintCache("Items after start and a refresh:");

            Write();
            Browse();
            Properties();
            AlarmsAndEvents();

            AppWrapper.mciShutdownSignal();
            Console.WriteLine("Shutdown: refresh thread stopped = " + AppPlugin.Shutdown);
        }

        static void PrintCache(string title)
        {
            Console.WriteLine(title);
            // Callbacks may write the cache from other threads, so it is read under the same lock;
            // sorting by handle keeps the listing in a stable order.
            lock (AppCallback.Items)
                foreach (AppCallback.CachedItem i in AppCallback.Items.Values.OrderBy(i => i.Handle))
                    Console.WriteLine("  {0,3} {1,-42} {2,-12} quality {3} {4:yyyy-MM-dd HH:mm:ss}", i.Handle, i.Name, i.Value, i.Quality, i.Timestamp);
        }

        /// <summary>The item whose name starts so; null when the mode publishes none.</summary>
        static AppCallback.CachedItem Item(string name)
        {
            // A prefix match, so "0012.CUR001" finds the item whatever follows it; if several
            // names match, the dictionary's order decides which is returned.
            lock (AppCallback.Items)
                return AppCallback.Items.Values.FirstOrDefault(i => i.Name.StartsWith(name));
        }

        static char* Str(string s)
        {
            // Gives an unmanaged, null-terminated UTF-16 copy, as the pointer-taking AE calls
            // expect.
            return (char*)Marshal.StringToHGlobalUni(s);
        }

        static void Write()
        {
            // Names and written values pair by index: the threshold gets 9.5, the enable flag true
            // and the current value 1.0.
            string[] names = { "0012.01 (Level).HighAlarm.Threshold", "0012.01 (Level).HighAlarm.Enable", "0012.01 (Level).CurrentValue" };
            object[] written = { 9.5, true, 1.0 };
            // Returning here keeps the loop below from reading Handle on a null item.
            if (Item(names[0]) == null)
            {
                Console.WriteLine("mciWriteItems: this mode publishes no thresholds to write");
                return;
            }
            uint* handles = stackalloc uint[3];
            var values = new tagOPCITEMVQT[3];
            // The array is pinned so the VARIANT addresses stay fixed for the native call; quality
            // and timestamp flags stay zero, so neither is specified.
            fixed (tagOPCITEMVQT* v = values)
            {
                for (int i = 0; i < 3; i++)
                {
                    handles[i] = (uint)Item(names[i]).Handle;
                    // GetNativeVariantForObject writes the VARIANT in place: a double as VT_R8, a
                    // bool as VT_BOOL.
                    Marshal.GetNativeVariantForObject(written[i], (IntPtr)(&v[i].vDataValue));
                }
                int* errors;
                // errors receives one HRESULT per handle, in the same order, and is printed beside
                // each name.
                int rc = AppWrapper.mciWriteItems(0, 3, handles, v, &errors);
                Console.WriteLine("mciWriteItems: 0x{0:X8}", rc);
                for (int i = 0; i < 3; i++)
                    Console.WriteLine("  {0} = {1}: 0x{2:X8}", names[i], written[i], errors[i]);
            }
            // The logger file is read again after the write, so that what it now stores for
            // channel 1 can be compared with the host cache printed below.
            var lgr = (GPS_LGR)LGR.Open("./sample\\lgr\\0012.lgr", false);
            Console.WriteLine("  0012.lgr now: high threshold {0}, high alarm enabled {1}", lgr.Channels[0].HighThresholdEngineering, lgr.Channels[0].HighAlarmEnabled);
            foreach (string name in names)
                Console.WriteLine("  host cache: {0} = {1}", name, Item(name).Value);
        }

        static void Browse()
        {
            // Three levels are listed: the root, site 0012 and one of its channels.
            foreach (string path in new[] { "", "0012", "0012.01 (Level)" })
            {
                fixed (char* p = path, none = "")
                {
                    char* cont = none;
                    uint count;
                    tagOPCBROWSEELEMENT* elements;
                    // Arguments follow GenericServer.Browse: no element limit, all children, no
                    // name or vendor filter, and an empty continuation point.
                    int rc = AppWrapper.mciBrowse(p, 0, 1, none, none, &cont, &count, &elements);
                    var names = new string[count];
                    for (int i = 0; i < count; i++)
                        names[i] = Marshal.PtrToStringAuto((IntPtr)elements[i].szName) + (elements[i].dwFlagValue == 1 ? "/" : "");
                    Console.WriteLine("mciBrowse \"{0}\": 0x{1:X8} {2}", path, rc, string.Join(", ", names));
                }
            }
            fixed (char* site = "0012", item = "CUR001 (Level)")
            {
                // The branch is a COpcString over the pinned site string; joined with '.', site
                // and item give "0012.CUR001 (Level)".
                var branch = new COpcString { m_szBuf = site };
                char* id;
                int rc = AppWrapper.mciBrowseGetFullItemID(item, &branch, &id);
                Console.WriteLine("mciBrowseGetFullItemID: 0x{0:X8} {1}", rc, Marshal.PtrToStringAuto((IntPtr)id));
            }
        }

        static void Properties()
        {
            AppCallback.CachedItem current = Item("0012.CUR001");
            int handle = current.Handle;
            var value = new tagVARIANT();
            // Property 2 is the item's value; it arrives as a VARIANT on the stack and is turned
            // back into an object for printing.
            int rc = AppWrapper.mciGetPropertyValue((uint)handle, 2, &value);
            Console.WriteLine("mciGetPropertyValue value of {0}: 0x{1:X8} {2}", current.Name, rc, Marshal.GetObjectForNativeVariant((IntPtr)(&value)));
            fixed (char* full = current.Name, note = "host started the example")
            {
                // Property 3 (quality) is looked up on the item's full name; the answer is a name
                // or null.
                Console.WriteLine("mciLookupItemID quality: " + Marshal.PtrToStringAuto((IntPtr)AppWrapper.mciLookupItemID(handle, full, 3)));
                Console.WriteLine("mciLogEvent: " + AppWrapper.mciLogEvent(1, note));
            }
            // A one-element handle array asks for this item alone to be refreshed.
            int* handles = stackalloc int[] { handle };
            Console.WriteLine("mciRefreshItems: " + AppWrapper.mciRefreshItems(1, handles));
        }

        static void AlarmsAndEvents()
        {
            int server = AEWrapper.maeCreateAEServer();
            int browser;
            char* name;
            AEWrapper.maeCreateBrowser(server, &browser);
            // A top-level area name is qualified from the browser's starting position; a failure
            // prints the HRESULT instead.
            int rc = AEWrapper.maeGetQualifiedAreaName(browser, Str("0012"), &name);
            Console.WriteLine("AE area 0012: " + (rc == 0 ? Marshal.PtrToStringAuto((IntPtr)name) : string.Format("0x{0:X8}", rc)));
            AEWrapper.maeChangeBrowsePosition(browser, (int)OPCBROWSEDIRECTION.OPC_BROWSE_DOWN, Str("0012"));
            // After moving down into 0012, the source name is relative and qualifies to "0012.01
            // (Level).LowAlarm".
            rc = AEWrapper.maeGetQualifiedSourceName(browser, Str("01 (Level).LowAlarm"), &name);
            Console.WriteLine("AE source 01 (Level).LowAlarm: " + (rc == 0 ? Marshal.PtrToStringAuto((IntPtr)name) : string.Format("0x{0:X8}", rc)));
            AEWrapper.maeRemoveBrowser(browser);

            uint mask;
            AEWrapper.maeQueryAvailableFilters(server, &mask);
            Console.WriteLine("AE filters: " + mask);
            // Allocated in unmanaged memory so its address stays fixed while the server holds it;
            // client handle 1 is stamped on every delivery.
            var native = (COpcEventSubscription*)Marshal.AllocHGlobal(sizeof(COpcEventSubscription));
            native->hClientSubscription = 1;
            int subscription;
            uint bufferTime, maxSize;
            AEWrapper.maeCreateSubscription(server, native, &subscription, 1, 0, 0, 1, &bufferTime, &maxSize);
            uint category = 21;
            char** areas = (char**)Marshal.AllocHGlobal(IntPtr.Size);
            areas[0] = Str("0012");
            // In OPC AE SetFilter order: event type 4 (condition events), one category 21,
            // severities 1 to 1000, the single area 0012 and no sources.
            AEWrapper.maeSetFilter(subscription, 4, 1, &category, 1, 1000, 1, areas, 0, null);

            // The logger reports the other alarm state for channel 1 of site 12.
            var lgr = (GPS_LGR)LGR.Open("./sample\\lgr\\0012.lgr", true);
            // The current low state is inverted and high set to its opposite, so exactly one of
            // the two is reported; a channel reading low now reads high.
            bool low = !lgr.Channels[0].InputCurrentlyLow;
            lgr.Channels[0].InputCurrentlyLow = low;
            lgr.Channels[0].InputCurrentlyHigh = !low;
            lgr.Save();
            lgr.Close();
            Console.WriteLine("Logger 0012 reports channel 1 " + (low ? "low" : "high"));
            // A fixed wait for the plug-in to notice the saved file and deliver the events.
            Thread.Sleep(1500);
            // A refresh resends the active conditions flagged Refresh; OnEvent then adds an entry
            // marked LastRefresh, printed as the end of the refresh.
            AEWrapper.maeRefresh(subscription, 0);

            Console.WriteLine("Events delivered:");
            // The sink may be called from other threads, so the list is read under its lock.
            lock (COpcEventSubscription.Delivered)
                foreach (COpcEventSubscription.Delivery d in COpcEventSubscription.Delivered)
                    Console.WriteLine(d.LastRefresh ? "  (end of refresh)" : string.Format("  {0}{1} {2} condition {3} state {4}: {5}",
                        d.Refresh ? "refresh " : "", d.Event.Time.ToString("HH:mm:ss"), d.Event.Source, d.Event.ConditionName, d.Event.NewState, d.Event.Message));
            AEWrapper.maeRemoveSubscription(subscription, (int)(IntPtr)native->pIOPCEventCallBack);
            // The subscription is removed before its server; the count printed next comes from the
            // plug-in's own list of AE servers.
            AEWrapper.maeRemoveAEServer(server);
            Console.WriteLine("AE servers left: " + AppPlugin.AEServers.GetAll().Length);
        }
    }
}
