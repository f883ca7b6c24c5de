/*
 * Tests the alarm and event server by calling AEWrapper as a native host would, each on a freshly
 * created sample folder. Every test hands a static body to TestFiles.RunWithSettings together with
 * settings for that sample. Start brings up the DA plug-in and its items and only then creates the
 * AE server. Alarms are changed by rewriting the logger file of site 12, and events are checked as
 * they reach COpcEventSubscription.Delivered. Each body stops the plug-in with mciShutdownSignal
 * in a finally block, so this also happens when an assertion fails.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using JALVOLIO;
using JALVOLIO.GPS;
using QuaveTo;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The alarm and event server as its host uses it through AEWrapper, on a DA plug-in started
    /// on the sample folder; each test in its own application domain.
    /// </summary>
    public unsafe class AeTests
    {
        /// <summary>
        /// The HRESULT returned for empty lists, unknown names and a null output pointer.
        /// </summary>
        const int E_INVALIDARG = unchecked((int)0x80070057);
        /// <summary>
        /// Qualified source names: site, channel, then alarm.
        /// </summary>
        const string LowAlarm = "0012.01 (Level).LowAlarm", HighAlarm = "0012.01 (Level).HighAlarm";

        static int Start()
        {
            AppWrapper.mciInit();
            AppWrapper.mciCreateDelegates();
            AppWrapper.m_drv.CreateServerItems(string.Empty);
            // The server's handle; the browse test expects it nonzero.
            return AEWrapper.maeCreateAEServer();
        }

        static char* Str(string s)
        {
            return (char*)Marshal.StringToHGlobalUni(s);
        }

        static char** List(params string[] names)
        {
            // At least one slot is allocated, so List() with no names still gives a non-null
            // pointer for zero-count arguments.
            var list = (char**)Marshal.AllocHGlobal(IntPtr.Size * Math.Max(names.Length, 1));
            for (int i = 0; i < names.Length; i++)
                list[i] = Str(names[i]);
            return list;
        }

        /// <summary>A subscription of client handle 77 on the server, active, with its native sink.</summary>
        static int Subscribe(int server)
        {
            var native = (COpcEventSubscription*)Marshal.AllocHGlobal(sizeof(COpcEventSubscription));
            // The client handle comes back on every event; the subscription test checks for 77.
            native->hClientSubscription = 77;
            int handle;
            uint bufferTime, maxSize;
            // In OPC AE order: active, buffer time 500, maximum size 10 and client handle 77; the
            // granted buffer time and size come back through the last two pointers.
            Assert.Equal(0, AEWrapper.maeCreateSubscription(server, native, &handle, 1, 500, 10, 77, &bufferTime, &maxSize));
            return handle;
        }

        /// <summary>Sets channel 1 of site 12 to input low (or high) in its .lgr, as the logger reports.</summary>
        static void SetLowAlarm(bool low)
        {
            var lgr = (GPS_LGR)LGR.Open(TestFiles.Data<string>("lgr"), true);
            // Both flags are set so that exactly one of the two alarms reads as on.
            lgr.Channels[0].InputCurrentlyLow = low;
            lgr.Channels[0].InputCurrentlyHigh = !low;
            lgr.Save();
            lgr.Close();
        }

        static COpcEventSubscription.Delivery[] Delivered(string source)
        {
            // Entries without an Event, the end-of-refresh markers, are left out.
            lock (COpcEventSubscription.Delivered)
                return COpcEventSubscription.Delivered.Where(d => d.Event != null && d.Event.Source == source).ToArray();
        }

        static void WaitFor(Func<bool> condition)
        {
            // Polls for up to 50 × 100 ms = 5 s; the final assert fails if the condition still
            // does not hold.
            for (int i = 0; i < 50 && !condition(); i++)
                Thread.Sleep(100);
            Assert.True(condition());
        }

        static void Run(CrossAppDomainDelegate body)
        {
            string dir = DaSample.Create();
            // The "lgr" setting is the path that SetLowAlarm reads back through TestFiles.Data.
            TestFiles.RunWithSettings(body, DaSample.Settings(dir), "lgr", dir + "\\lgr\\0012.lgr");
        }

        [Fact]
        public void BrowsesAreasAndQualifiesNames()
        {
            Run(Browse);
        }

        static void Browse()
        {
            int server = Start();
            try
            {
                Assert.NotEqual(0, server);
                int browser;
                Assert.Equal(0, AEWrapper.maeCreateBrowser(server, &browser));
                char* name;
                // A top-level area qualifies to its own name.
                Assert.Equal(0, AEWrapper.maeGetQualifiedAreaName(browser, Str("0014"), &name));
                Assert.Equal("0014", Marshal.PtrToStringAuto((IntPtr)name));
                Assert.Equal(0, AEWrapper.maeChangeBrowsePosition(browser, (int)OPCBROWSEDIRECTION.OPC_BROWSE_DOWN, Str("0012")));
                // Inside 0012, source names are relative, and "01 (Level).HighAlarm" qualifies to
                // the full HighAlarm name.
                Assert.Equal(0, AEWrapper.maeGetQualifiedSourceName(browser, Str("01 (Level).HighAlarm"), &name));
                Assert.Equal(HighAlarm, Marshal.PtrToStringAuto((IntPtr)name));
                // An area that does not exist gives E_INVALIDARG.
                Assert.Equal(E_INVALIDARG, AEWrapper.maeChangeBrowsePosition(browser, (int)OPCBROWSEDIRECTION.OPC_BROWSE_DOWN, Str("9999")));
                Assert.Equal(0, AEWrapper.maeChangeBrowsePosition(browser, (int)OPCBROWSEDIRECTION.OPC_BROWSE_UP, Str("")));
                // OPC_BROWSE_TO goes straight to an area from wherever the browser stands.
                Assert.Equal(0, AEWrapper.maeChangeBrowsePosition(browser, (int)OPCBROWSEDIRECTION.OPC_BROWSE_TO, Str("0015")));
                AEWrapper.maeRemoveBrowser(browser);
            }
            finally
            {
                AppWrapper.mciShutdownSignal();
            }
        }

        [Fact]
        public void ASubscriptionReceivesTheConditionEventOfAChangedAlarm()
        {
            Run(Subscription);
        }

        static void Subscription()
        {
            int server = Start();
            try
            {
                int subscription = Subscribe(server);
                uint category = 21;
                // Condition events only (type 4), category 21, severities 1 to 1000, area 0012 and
                // no sources.
                Assert.Equal(0, AEWrapper.maeSetFilter(subscription, 4, 1, &category, 1, 1000, 1, List("0012"), 0, List()));

                // Active since the start; sites 14 and 15 have active alarms too, outside the filter.
                Assert.Equal(0, AEWrapper.maeRefresh(subscription, 0));
                // At the start only site 12's high alarm passes the filter, so the refresh gives
                // that one event, followed by the end-of-refresh marker.
                Assert.Equal(new[] { HighAlarm }, COpcEventSubscription.Delivered.Where(d => d.Event != null).Select(d => d.Event.Source));
                Assert.True(COpcEventSubscription.Delivered.Last().LastRefresh);

                // Cleared so that the checks below see only events caused by the change.
                COpcEventSubscription.Delivered.Clear();
                SetLowAlarm(true);
                WaitFor(() => Delivered(LowAlarm).Length > 0);
                AEEvent e = Delivered(LowAlarm)[0].Event;
                Assert.Equal("LO", e.ConditionName);
                // State 3 for the alarm that turned on; the one that turned off arrives below with
                // state 1.
                Assert.Equal(3, e.NewState);
                Assert.Equal(77, e.ClientSubscription);
                WaitFor(() => Delivered(HighAlarm).Length > 0);
                Assert.Equal(1, Delivered(HighAlarm)[0].Event.NewState);
                Assert.Empty(COpcEventSubscription.Delivered.Where(d => d.Event != null && !d.Event.Source.StartsWith("0012.")));

                COpcEventSubscription.Delivered.Clear();
                // Now only the low alarm is active, so a refresh resends it alone, flagged
                // Refresh, and the high alarm is absent.
                Assert.Equal(0, AEWrapper.maeRefresh(subscription, 0));
                Assert.True(Delivered(LowAlarm).Single().Refresh);
                Assert.Empty(Delivered(HighAlarm));
            }
            finally
            {
                AppWrapper.mciShutdownSignal();
            }
        }

        [Fact]
        public void EachCloudAlarmItemIsASourceOfItsOwn()
        {
            DaSample.Create();
            // Cloud mode names its alarm items differently, for example "0012.01.AlarmHigh";
            // RefreshRate is 200.
            TestFiles.RunWithSettings(CloudSources, new[] { "IxrivioType", "Cloud", "CurrentDirectory", AppDomain.CurrentDomain.BaseDirectory, "RefreshRate", "200" });
        }

        static void CloudSources()
        {
            int server = Start();
            try
            {
                // Disabling by source succeeds for both names only if each item is a source of its
                // own.
                Assert.Equal(0, AEWrapper.maeDisableConditionBySource(server, 2, List("0012.01.AlarmHigh", "0012.01.AlarmLow")));
            }
            finally
            {
                AppWrapper.mciShutdownSignal();
            }
        }

        [Fact]
        public void DisabledConditionsSendNothingUntilEnabledAgain()
        {
            Run(Disable);
        }

        static void Disable()
        {
            int server = Start();
            try
            {
                Subscribe(server);
                // A zero count and a source that does not exist are both rejected.
                Assert.Equal(E_INVALIDARG, AEWrapper.maeDisableConditionBySource(server, 0, List()));
                Assert.Equal(E_INVALIDARG, AEWrapper.maeDisableConditionBySource(server, 1, List("0012.09 (None).LowAlarm")));
                Assert.Equal(0, AEWrapper.maeDisableConditionBySource(server, 1, List(LowAlarm)));
                // The area is disabled as well, so the high alarm of 0012 is silenced along with
                // the low one.
                Assert.Equal(0, AEWrapper.maeDisableConditionByArea(server, 1, List("0012")));
                SetLowAlarm(true);
                // A fixed wait; nothing may arrive in it.
                Thread.Sleep(800);
                Assert.Empty(Delivered(LowAlarm));
                Assert.Empty(Delivered(HighAlarm));

                // Enabling the area brings back the high alarm; the low alarm stays silent because
                // its source-level disable still holds.
                Assert.Equal(0, AEWrapper.maeEnableConditionByArea(server, 1, List("0012")));
                SetLowAlarm(false);
                WaitFor(() => Delivered(HighAlarm).Length > 0);
                Assert.Empty(Delivered(LowAlarm));
                Assert.Equal(0, AEWrapper.maeEnableConditionBySource(server, 1, List(LowAlarm)));
                // Only after its source is enabled again does the low alarm's change arrive.
                SetLowAlarm(true);
                WaitFor(() => Delivered(LowAlarm).Length > 0);
                // The other sites' alarms of the same kind have not changed.
                Assert.Empty(COpcEventSubscription.Delivered.Where(d => d.Event != null && !d.Event.Source.StartsWith("0012.")));
            }
            finally
            {
                AppWrapper.mciShutdownSignal();
            }
        }

        [Fact]
        public void FiltersAndRemovingSubscriptionAndServer()
        {
            Run(Remove);
        }

        static void Remove()
        {
            int server = Start();
            try
            {
                uint mask;
                Assert.Equal(0, AEWrapper.maeQueryAvailableFilters(server, &mask));
                // The filter mask this server reports.
                Assert.Equal(31u, mask);
                Assert.Equal(E_INVALIDARG, AEWrapper.maeQueryAvailableFilters(server, null));

                int subscription = Subscribe(server);
                // The subscription is removed before the alarm changes, so Delivered must stay
                // empty.
                AEWrapper.maeRemoveSubscription(subscription, 0);
                SetLowAlarm(true);
                Thread.Sleep(800);
                Assert.Empty(COpcEventSubscription.Delivered);
                Subscribe(server);
                // The server is removed while a second subscription is still open; the plug-in's
                // list of AE servers must be empty afterwards.
                AEWrapper.maeRemoveAEServer(server);
                Assert.Empty(AppPlugin.AEServers.GetAll());
            }
            finally
            {
                AppWrapper.mciShutdownSignal();
            }
        }
    }
}
