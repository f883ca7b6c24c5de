/*
 * Drives the DA plug-in through the entry points its host uses, and checks the items it publishes
 * against the sample folder and database built by DaSample. Each fact builds its data, then runs a
 * static check method under a set of app settings through TestFiles.RunWithSettings. Values such
 * as file paths go in as named data and come back through TestFiles.Data. Each check except
 * StartWithBadType calls Start, reads items through Cached from the callback's Items dictionary,
 * and calls mciShutdownSignal in a finally block, so the plug-in stops even when an assertion
 * fails.
 */
using System;
using System.Configuration;
using System.IO;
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
    /// The DA plug-in as its host starts it: mciInit, the callbacks, CreateServerItems; each test
    /// runs in its own application domain with its own settings.
    /// </summary>
    public class DaTests
    {
        /// <summary>
        /// Standard HRESULT codes, compared against the per-item error array that mciWriteItems
        /// hands back.
        /// </summary>
        const int E_INVALIDARG = unchecked((int)0x80070057), E_FAIL = unchecked((int)0x80004005);

        /// <summary>
        /// Brings the plug-in up in the host's order: it initialises, creates the delegates,
        /// registers the callback that receives published items, and then calls CreateServerItems.
        /// </summary>
        static void Start()
        {
            AppWrapper.mciInit();
            AppWrapper.mciCreateDelegates();
            AppWrapper.createDlg2(new AppCallback());
            AppWrapper.m_drv.CreateServerItems(string.Empty);
        }

        /// <summary>
        /// Single throws when the name is missing or appears twice, so a misnamed item fails the
        /// test here. The lock on Items is needed because the refresh thread updates entries while
        /// a check reads them.
        /// </summary>
        static AppCallback.CachedItem Cached(string name)
        {
            lock (AppCallback.Items)
                return AppCallback.Items.Values.Single(i => i.Name == name);
        }

        static void WaitFor(Func<bool> condition)
        {
            // Polls up to 50 times at 100 ms, about five seconds. It then asserts the condition
            // once more, so a value that never arrives fails the test.
            for (int i = 0; i < 50 && !condition(); i++)
                Thread.Sleep(100);
            Assert.True(condition());
        }

        [Fact]
        public void StartPublishesTheItemsOfEachFamily()
        {
            TestFiles.RunWithSettings(CheckFileItems, DaSample.Settings(DaSample.Create()));
        }

        static void CheckFileItems()
        {
            Start();
            try
            {
                // Site 12's last .dat byte is 42 (site + 30). At full scale 254 a raw byte reads
                // as itself.
                Assert.Equal(42.0, Cached("0012.CUR001 (Level)").Value);
                Assert.Equal(8.0, Cached("0012.ParAH001 (Level)").Value);
                Assert.Equal(true, Cached("0012.01 (Level).HighAlarm.Triggered").Value);
                Assert.Equal(true, Cached("0012.01 (Level).LowAlarm.Enable").Value);
                // Unix seconds of 10:30 UTC on the start day: the third reading after 10:00, at
                // 15-minute steps.
                Assert.Equal("1704450600", Cached("0012.01 (Level).LastReadTime").Value);
                // Cello6 thresholds are stored as counts per log period and converted with each
                // channel's own volume per pulse at four logs a minute. Flow gives 10 counts × 0.5
                // × 4 = 20, and Return's 120 is 3 × 10 × 4.
                Assert.Equal(20.0, Cached("0014.01 (Flow).HighAlarm.Threshold").Value);
                Assert.Equal(true, Cached("0014.AlarmPAL001 (Flow)").Value);
                Assert.Equal(7.87, Cached("0015.ParPAH001 (Level)").Value);
                Assert.Equal(true, Cached("0015.01 (Level).HighAlarm.Triggered").Value);
                Assert.Equal(120.0, Cached("0014.02 (Return).HighAlarm.Threshold").Value);
                // Site 14 channel 2 was written with full scale 127, so raw 33 reads as 33 × 127 /
                // 254 = 16.5.
                Assert.Equal(16.5, Cached("0014.P002 (Return)").Value);
                // The total of items published for all three loggers; adding or dropping an item
                // family changes it.
                Assert.Equal(64, AppCallback.Items.Count);
            }
            finally
            {
                AppWrapper.mciShutdownSignal();
            }
        }

        [Fact]
        public void LocalModeFindsTheFilesThroughTheIni()
        {
            string dir = DaSample.Create();
            // Keys may be indented, and a commented-out line is not read.
            File.WriteAllText(dir + "/ixrivio6.ini", ";LGRFiles=" + dir + "\\none\\\n  LGRFiles=" + dir + "\\lgr\\\n\tDataFiles=" + dir + "\\dat\\\nMSSQLDataSource=localhost\nMSSQLCatalog=ixrivio\nMSSQLUser=ixrivio\nMSSQLPassword=ixrivio\n");
            // The app settings name folders that do not exist: the files are found through the ini.
            TestFiles.RunWithSettings(CheckLocalItems, DaSample.Settings(dir + "\\none", "Local").Concat(new[] { "IniDirectory", dir + "\\ixrivio6.ini", "IxrivioDatabase", "" }).ToArray());
        }

        static void CheckLocalItems()
        {
            Start();
            try
            {
                Assert.Equal(42.0, Cached("0012.CUR001 (Level)").Value);
                Assert.Equal(2.0, Cached("0012.01 (Level).LowAlarm.Threshold").Value);
                // 44 is site 14's last byte (14 + 30), found through the DataFiles folder named in
                // the ini rather than the missing folder in the settings.
                Assert.Equal(44.0, Cached("0014.P001 (Flow)").Value);
            }
            finally
            {
                AppWrapper.mciShutdownSignal();
            }
        }

        [Fact]
        public void CloudModeReadsTheDataLayer()
        {
            DaSample.Create();
            // Inserts one low-alarm row for site 12 channel 1, two hours after the start; the
            // cloud start reads it back as 0012.AL001.
            TestDatabase.Run("INSERT INTO Alarms (SiteId, Channel, AlarmTime, Description) VALUES (12, 1, @p0, 'Channel 1 low alarm')", DaSample.Start.AddHours(2));
            // No folder settings are passed, because in Cloud mode the values come from the
            // database.
            TestFiles.RunWithSettings(CheckCloudItems, new[] { "IxrivioType", "Cloud", "CurrentDirectory", AppDomain.CurrentDomain.BaseDirectory, "RefreshRate", "200" });
        }

        static void CheckCloudItems()
        {
            Start();
            try
            {
                // Cloud names carry no bracketed channel caption, and 4.5 differs from the .dat
                // file's 42, so it comes from the data layer.
                Assert.Equal(4.5, Cached("0012.CUR001").Value);
                Assert.Equal(4.5, Cached("0012.01.CurrentValue").Value);
                Assert.Equal(true, Cached("0012.AL001").Value);
                Assert.Equal(false, Cached("0012.01.AlarmHigh").Value);
            }
            finally
            {
                AppWrapper.mciShutdownSignal();
            }
        }

        [Fact]
        public void TheRefreshThreadPublishesAnAppendedReading()
        {
            string dir = DaSample.Create();
            // The path of site 12's .dat file goes in as named data so the check can append to it.
            TestFiles.RunWithSettings(CheckRefresh, DaSample.Settings(dir), "dat", dir + "/dat/0012_01.dat");
        }

        static void CheckRefresh()
        {
            Start();
            try
            {
                DateTime before = Cached("0012.CUR001 (Level)").Timestamp;
                // Appending one byte adds a fourth strategy-2 reading, 100 at full scale 254, 15
                // minutes after the last.
                using (var file = File.Open(TestFiles.Data<string>("dat"), FileMode.Append))
                    file.WriteByte(100);
                // No call triggers the read; the refresh thread has to find the new reading on its
                // own within WaitFor's five seconds.
                WaitFor(() => Equals(Cached("0012.CUR001 (Level)").Value, 100.0));
                Assert.Equal(100.0, Cached("0012.01 (Level).CurrentValue").Value);
                // Unix seconds of 10:45 UTC, one step after the 10:30 reading seen at start.
                Assert.Equal("1704451500", Cached("0012.TIMESTAMP001 (Level)").Value);
                Assert.True(Cached("0012.CUR001 (Level)").Timestamp > before);
            }
            finally
            {
                AppWrapper.mciShutdownSignal();
            }
        }

        [Fact]
        public void WritesReachTheLgrAndQueueARequest()
        {
            string dir = DaSample.Create();
            // Site 15's .lgr path is passed so the check can hold that file locked while it
            // writes.
            TestFiles.RunWithSettings(Write, DaSample.Settings(dir), "lgr", dir + "\\lgr\\0015.lgr");
            // Reopened after the check has finished, to show that the threshold and enable writes
            // were saved into site 12's .lgr.
            var lgr = (GPS_LGR)LGR.Open(dir + "\\lgr\\0012.lgr", false);
            Assert.Equal(9.5, lgr.Channels[0].HighThresholdEngineering);
            Assert.True(lgr.Channels[0].HighAlarmEnabled);
            // Exactly one request is queued, for site 12 channel 1 with status 1. It holds two
            // items, as many as the successful writes to site 12.
            object[] request = TestDatabase.Rows("SELECT RequestId, SiteId, Channel, Status FROM Requests").Single();
            Assert.Equal(new object[] { 12, 1, 1 }, request.Skip(1));
            Assert.Equal(2, TestDatabase.Rows("SELECT ItemType FROM RequestItems WHERE RequestId = @p0", request[0]).Count);
        }

        [Fact]
        public void AC6ThresholdWriteUsesItsOwnChannelsVolumePerPulse()
        {
            string dir = DaSample.Create();
            TestFiles.RunWithSettings(WriteC6, DaSample.Settings(dir));
            // Only Return's threshold changed; Flow keeps the 10 counts it was created with.
            var lgr = (JALVOLIO.Cello6.C6_LGR)LGR.Open(dir + "\\lgr\\0014.lgr", false);
            // 40 per minute at 10 per pulse and four logs a minute is 1 count per log period.
            Assert.Equal(1, lgr.Alarms.Channels[1].HighThreshold);
            Assert.Equal(10, lgr.Alarms.Channels[0].HighThreshold);
        }

        static unsafe void WriteC6()
        {
            Start();
            try
            {
                // The handle sits on the stack, so its address stays fixed for the pointer-based
                // call.
                uint* handles = stackalloc uint[] { (uint)Cached("0014.02 (Return).HighAlarm.Threshold").Handle };
                var value = new tagOPCITEMVQT();
                Marshal.GetNativeVariantForObject(40.0, (IntPtr)(&value.vDataValue));
                int* errors;
                // 40.0 becomes 1 count because Return's 10 per pulse is used, not Flow's 0.5.
                Assert.Equal(0, AppWrapper.mciWriteItems(0, 1, handles, &value, &errors));
                Assert.Equal(0, errors[0]);
            }
            finally
            {
                AppWrapper.mciShutdownSignal();
            }
        }

        static unsafe void Write()
        {
            Start();
            try
            {
                int high = Cached("0012.ParAH001 (Level)").Handle, enable = Cached("0012.EnAH001 (Level)").Handle, value = Cached("0012.CUR001 (Level)").Handle;
                // Four writes go in one call: site 15's threshold, then site 12's high threshold,
                // its enable and its current value.
                uint* handles = stackalloc uint[] { (uint)Cached("0015.ParPAH001 (Level)").Handle, (uint)high, (uint)enable, (uint)value };
                var values = new tagOPCITEMVQT[4];
                // The array is pinned so the variant pointers stay valid through
                // GetNativeVariantForObject and mciWriteItems.
                fixed (tagOPCITEMVQT* v = values)
                // Another program holds site 15's .lgr: that value fails alone.
                using (File.Open(TestFiles.Data<string>("lgr"), FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                {
                    // Site 15's threshold, then a float threshold and an integer enable, as clients write them.
                    Marshal.GetNativeVariantForObject(5.0, (IntPtr)(&v[0].vDataValue));
                    Marshal.GetNativeVariantForObject(9.5f, (IntPtr)(&v[1].vDataValue));
                    Marshal.GetNativeVariantForObject(1, (IntPtr)(&v[2].vDataValue));
                    Marshal.GetNativeVariantForObject(1.0, (IntPtr)(&v[3].vDataValue));
                    int* errors;
                    // The call as a whole returns 0 even though some items fail; each failure
                    // shows only in its own errors slot.
                    Assert.Equal(0, AppWrapper.mciWriteItems(0, 4, handles, v, &errors));
                    // The locked file fails site 15 alone, the float and the integer are accepted,
                    // and the current value is refused with E_INVALIDARG.
                    Assert.Equal(new[] { E_FAIL, 0, 0, E_INVALIDARG }, new[] { errors[0], errors[1], errors[2], errors[3] });
                }
                // The cache holds the float threshold as a double and the integer enable as true.
                Assert.Equal(9.5, Cached("0012.ParAH001 (Level)").Value);
                Assert.Equal(true, Cached("0012.EnAH001 (Level)").Value);
            }
            finally
            {
                AppWrapper.mciShutdownSignal();
            }
        }

        [Fact]
        public void TheHostsOtherCallsAnswer()
        {
            TestFiles.RunWithSettings(HostCalls, DaSample.Settings(DaSample.Create()));
        }

        static unsafe void HostCalls()
        {
            Start();
            try
            {
                fixed (char* site = "0014", none = "", text = "host note")
                {
                    // Page by page, handing each continuation point back, as far as a browse of all.
                    uint count;
                    tagOPCBROWSEELEMENT* elements;
                    char* cont = none;
                    // With a maximum of 0 the whole site comes back in one call; its count is the
                    // total the pages must add up to.
                    Assert.Equal(0, AppWrapper.mciBrowse(site, 0, 1, none, none, &cont, &count, &elements));
                    uint all = count;
                    cont = none;
                    uint paged = 0;
                    // At most five pages of ten are read, so the sum can match only while the site
                    // has 50 elements or fewer. An empty continuation point ends the loop early.
                    for (int page = 0; page < 5 && (page == 0 || *cont != '\0'); page++)
                    {
                        AppWrapper.mciBrowse(site, 10, 1, none, none, &cont, &count, &elements);
                        paged += count;
                    }
                    // More than ten elements means the paging needed at least two calls.
                    Assert.True(all > 10);
                    Assert.Equal(all, paged);

                    int handle = Cached("0012.CUR001 (Level)").Handle;
                    var property = new tagVARIANT();
                    // OPC DA property 2 is the item's value, here the cached 42.
                    Assert.Equal(0, AppWrapper.mciGetPropertyValue((uint)handle, 2, &property));
                    Assert.Equal(42.0, Marshal.GetObjectForNativeVariant((IntPtr)(&property)));
                    // Property 4 is the timestamp, returned as VT_FILETIME (64); its 64-bit
                    // payload is the cached timestamp as a UTC file time.
                    Assert.Equal(0, AppWrapper.mciGetPropertyValue((uint)handle, 4, &property));
                    Assert.Equal(64, property.vt);
                    Assert.Equal(Cached("0012.CUR001 (Level)").Timestamp.ToFileTimeUtc(), (long)property.data1);

                    Assert.Equal(0, AppWrapper.mciLogEvent(1, text));
                    // Logged text goes to a daily file under logs in the base directory, named by
                    // the local date.
                    Assert.Contains("host note", File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "logs", DateTime.Now.ToString("dd.MM.yyyy") + ".log")));
                }
            }
            finally
            {
                AppWrapper.mciShutdownSignal();
            }
            // After shutdown the plug-in reports itself stopped, and no refresh moves the
            // timestamp during the 600 ms wait.
            Assert.True(AppPlugin.Shutdown);
            DateTime last = Cached("0012.CUR001 (Level)").Timestamp;
            Thread.Sleep(600);
            Assert.Equal(last, Cached("0012.CUR001 (Level)").Timestamp);
        }

        [Fact]
        public void AnInvalidSettingStopsTheStartAndIsLogged()
        {
            TestFiles.RunWithSettings(StartWithBadType, DaSample.Settings(DaSample.Create(), "local"));
        }

        static void StartWithBadType()
        {
            // No callback is registered; the check covers only CreateServerItems rejecting the
            // settings.
            AppWrapper.mciInit();
            AppWrapper.mciCreateDelegates();
            // 'local' in lower case is refused, while 'Local' is accepted in
            // LocalModeFindsTheFilesThroughTheIni, so the type is matched with its case. The
            // message also reaches the day's log file.
            Assert.Throws<ConfigurationErrorsException>(() => AppWrapper.m_drv.CreateServerItems(string.Empty));
            Assert.Contains("IxrivioType field is not valid: local", File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "logs", DateTime.Now.ToString("dd.MM.yyyy") + ".log")));
        }
    }
}
