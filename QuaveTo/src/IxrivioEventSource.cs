/*
 * Builds and maintains an in-memory table of server items for logger sites and channels, and sends
 * writes to those items back to logger files and to the Ixrivio service. Load reads the site and
 * channel rows from the service, then fills Items. For the Cloud type it takes the latest value
 * and alarms from the service; for other types it reads the site's LGR file and the channel's DAT
 * file, giving up to 16 items per channel. CreateServerItems must run after Load and registers
 * every non-null item with the host through a callback. WriteItems maps a written handle back to
 * site, channel and function, changes the LGR file, queues one device request per site and channel
 * through the service, and reports the new value through UpdateItem. Items is the state all these
 * methods share and search by handle.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Timers;
using System.Xml;
using tellano.timeSeriesData;
using tellano.IXRIVIO;
using Tellano.IxrivioOPC.IxrivioConnection;
using Tellano.IxrivioOPC.IxrivioConnection.Interfaces;
using IxrivioLogManager;

namespace QuaveTo
{
    internal partial class IxrivioEventSource
    {
        
        #region Private Fields
        /// <summary>
        /// Maps between item handles and site, channel and function. Load asks it for the handle of
        /// each item it builds, and WriteItems asks it to turn a written handle back into those
        /// three parts. It is set by the constructor and not replaced afterwards.
        /// </summary>
        private HandleToSite siteHandles;
        /// <summary>
        /// Service client created once per instance when the object is built. Every public wrapper
        /// below forwards to it, and Load reads the site list through it and, for the Cloud type,
        /// values and alarms as well.
        /// </summary>
        private IIxrivio ixrivio = IxrivioFactory.Create();
        /// <summary>
        /// Number of times WriteItems tries to open an LGR file for writing before it reports
        /// failure for that value. It sleeps one second between tries, so with 5 tries the longest
        /// wait is four pauses, about 4 seconds.
        /// </summary>
        private int maxLgrOpenAttempts = 5;

        #endregion Private Fields

        #region Public Constructors
        /// <summary>
        /// Starts with an empty Items array, so CreateServerItems, WriteItems and UpdateItem find
        /// nothing until Load has run. The handle map is kept for the lifetime of the object.
        /// </summary>
        public IxrivioEventSource(HandleToSite siteHandles)
        {
            LogWriter.LogInfo("IxrivioEventSource.Create");
            this.Items = new ConfigBuilder.ItemData[0];
            this.siteHandles = siteHandles;

        }
        #endregion Public Constructors

        #region Public Properties
        /// <summary>
        /// Flat table of every item built by Load, searched by handle in WriteItems and UpdateItem.
        /// Slots may be null because Load reserves 16 per row and leaves failed or unused slots
        /// empty, so every reader skips nulls. Only this class can replace the array, but callers
        /// can still change the items inside it.
        /// </summary>
        public ConfigBuilder.ItemData[] Items
        {
            get;
            private set;
        }

        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// Returns the rows that Load walks. Load reads each string array as [0] site id and [1]
        /// channel number and parses both as integers.
        /// </summary>
        public ReadOnlyCollection<string[]> GetSiteChannelData()
        {
            LogWriter.LogInfo("IxrivioEventSource.GetSiteChannelData");
            return ixrivio.GetChannelData();
        }

        /// <summary>
        /// Load calls this once with 1970-01-01 as the start so the whole alarm history is fetched,
        /// then filters it per site and channel in memory.
        /// </summary>
        public ReadOnlyCollection<IxrivioAlarm> GetAlarms(DateTime startDate)
        {
            LogWriter.LogInfo("IxrivioEventSource.GetAlarms");
            return ixrivio.GetAlarms(startDate);
        }

        /// <summary>
        /// Reads one line of points for a site and channel between two times. Load asks for the
        /// "Mean" line over all time and uses only the last point returned.
        /// </summary>
        public ReadOnlyCollection<IxrivioDataPoint> GetData(string siteId, string channel, string line, DateTime start, DateTime end)
        {
            LogWriter.LogInfo("IxrivioEventSource.GetAlarms");
            return ixrivio.GetData(siteId, channel, line, start, end);
        }

        /// <summary>
        /// Passes the rows to the service unchanged; each object[] is one record in the form the
        /// service expects.
        /// </summary>
        public void InsertNewOutputData(List<object[]> newRecordItems)
        {
            LogWriter.LogInfo("IxrivioEventSource.InsertNewOutputData");
            ixrivio.InsertNewOutputData(newRecordItems);
        }

        /// <summary>
        /// Creates a device request through the service and returns its id. WriteItems calls it
        /// once for each distinct site and channel in a write batch, then attaches one request item
        /// per written value to that id.
        /// </summary>
        public int InsertNewRequest(string siteId, string channel, DateTime requestDate, string deviceType)
        {
            LogWriter.LogInfo("IxrivioEventSource.InsertNewRequest  siteId "+ siteId + " channel "+ channel + " requestDate "+ requestDate + " deviceType "+ deviceType);

            return ixrivio.InsertNewRequest(siteId, channel, requestDate, deviceType);
        }

        /// <summary>
        /// Adds one change to an existing request: the channel, a function code and the raw value
        /// written to the logger. requestId must be an id returned by InsertNewRequest.
        /// </summary>
        public void InsertNewRequestItem(string channel, string type, int requestId, int value)
        {
            LogWriter.LogInfo("IxrivioEventSource.InsertNewRequestItem  requestId "+ requestId + " value "+ value);

            ixrivio.InsertNewRequestItem(channel, type, requestId, value);
        }

        /// <summary>
        /// WriteItems calls this with status 1 for each request it created, after every value in
        /// the batch has been processed.
        /// </summary>
        public void UpdateRequestStatus(int requestId, int status)
        {
            LogWriter.LogInfo("IxrivioEventSource.InsertNewRequestItem  requestId " + requestId + " status " + status);

            ixrivio.UpdateRequestStatus(requestId, status);
        }

        #endregion Public Methods

        #region Internal Methods

        /// <summary>
        /// Rebuilds Items from scratch and must run before CreateServerItems. A failed or skipped
        /// row gets 16 null slots, and a row whose channel is above 8 fills none. Exceptions from
        /// the service calls, from number parsing and from steps outside the try blocks leave Load
        /// before the remaining rows are processed.
        /// </summary>
        internal void Load()
        {
            // This is where we look at the actual files and configuration to create our items and their properties. 
            LogWriter.LogInfo("IxrivioEventSource.Load");
            // Either the literal "Unix", which gives seconds since 1970, or a DateTime format
            // string. It is applied to the TIMESTAMP and LastReadTime items.
            string TimestampFormat = ConfigurationManager.Configuration.TimeStampFormat;
            int[] badStrategies = new[] { 17, 18, 20, 24, 26, 33 }; // Ignore strategies that do not record at uniform intervals
            var appSettingsReader = new AppSettingsReader();
            // Selects the source. "Cloud" reads values and alarms through the service, "IXRIVIO" uses
            // folders from app settings, and "Local" uses folders from the INI reader. Any other
            // value leaves both folders empty, so file names are relative.
            var ixrivioValue = appSettingsReader.GetValue("IxrivioType", typeof(String)).ToString();
            // Fetched before the Items array is sized, because the row count sets the array
            // length.
            var siteData = GetSiteChannelData();
            // Only the Cloud branch reads this list; the file-based modes take alarm states from
            // the LGR file instead.
            ReadOnlyCollection<IxrivioAlarm> alarmsFromUC = new ReadOnlyCollection<IxrivioAlarm>(new List<IxrivioAlarm>());
            if (ixrivioValue == "Cloud") {
                LogWriter.LogInfo("ServerAdapt.RefreshThread: Get alarms from UC");
                // Fetched once before the loop; each Cloud channel filters this same list.
                alarmsFromUC = GetAlarms(new DateTime(1970, 1, 1));
            }
            // Matches the 16 item variables declared per channel. Every failure path writes
            // exactly this many nulls, so itemCount can never run past the array.
            var numItemsPerChannel = 16;
            // For example, 5 rows give 80 slots. A successful channel uses only as many slots as
            // it has non-null items and the next row continues right after them, so the unused
            // slots end up as nulls at the tail.
            Items = new ConfigBuilder.ItemData[siteData.Count * numItemsPerChannel];
            // Next free slot, shared by all rows.
            int itemCount = 0;

            // Rows are processed in the order the service returns them, and slot positions follow
            // that order.
            foreach (var site in siteData)
            {
                string siteId = site[0];
                // Unsigned form used for handle lookups. A non-numeric or negative id throws out
                // of Load.
                var siteIdInt = Convert.ToUInt32(siteId);
                // Site "12" becomes "0012". That string is the file name stem, the deviceID and
                // the item name prefix. Longer ids are left as they are.
                string siteIdPad = siteId.PadLeft(4, '0');

                string channel = site[1];
                int channelInt = Convert.ToInt32(channel);
                // Channel "3" becomes "03" here, used in DAT file names and in names like
                // 0012.03.CurrentValue. The next line gives "003", used in short names such as
                // 0012.CUR003.
                string channelPad = channel.PadLeft(2, '0');
                string channelPadThree = channel.PadLeft(3, '0');

                // Fallback time for the timestamp items. The Cloud branch replaces it with the
                // last point's time, and the file branch with the DAT file's last read time.
                DateTime lastReadDate = DateTime.UtcNow;

                // Only channels up to 8 get items. A row with a higher channel adds nothing, and
                // its reserved slots stay null at the end of the array.
                if (channelInt <= 8)
                {
                    // The templates below differ only in access right and data type: read-only
                    // FLOAT for values, writable FLOAT for thresholds, read-only BOOLEAN for alarm
                    // states, writable BOOLEAN for enables, and read-only STRING for the two
                    // timestamp items. Each carries the padded site id as deviceID and scan rate
                    // 1, which CreateServerItems passes to the host.
                    ConfigBuilder.ConfigDefs curConfigDefs = new ConfigBuilder.ConfigDefs
                    {
                        quality = ConfigBuilder.OPCQuality.GOOD,
                        activeDef = true,
                        accRightSpecified = true,
                        accRight = ConfigBuilder.OPCAccess.READABLE,
                        dataTypeSpecified = true,
                        dataType = drvtypes.Type.FLOAT,
                        deviceAddrSpecified = true,
                        deviceAddr = string.Empty,
                        deviceIDSpecified = true,
                        deviceID = siteIdPad,
                        qualitySpecified = true,
                        scanRateSpecified = true,
                        scanRate = 1,
                        signalTypeSpecified = true,
                        signalType = ConfigBuilder.SignalType.INTERN
                    };
                    // Write access is what lets a client write thresholds; WriteItems still
                    // decides per function whether a write is accepted.
                    ConfigBuilder.ConfigDefs curConfigDefsWritable = new ConfigBuilder.ConfigDefs
                    {
                        quality = ConfigBuilder.OPCQuality.GOOD,
                        activeDef = true,
                        accRightSpecified = true,
                        accRight = ConfigBuilder.OPCAccess.READWRITEABLE,
                        dataTypeSpecified = true,
                        dataType = drvtypes.Type.FLOAT,
                        deviceAddrSpecified = true,
                        deviceAddr = string.Empty,
                        deviceIDSpecified = true,
                        deviceID = siteIdPad,
                        qualitySpecified = true,
                        scanRateSpecified = true,
                        scanRate = 1,
                        signalTypeSpecified = true,
                        signalType = ConfigBuilder.SignalType.INTERN
                    };
                    ConfigBuilder.ConfigDefs configDefsAlarms = new ConfigBuilder.ConfigDefs
                    {
                        quality = ConfigBuilder.OPCQuality.GOOD,
                        activeDef = true,
                        accRightSpecified = true,
                        accRight = ConfigBuilder.OPCAccess.READABLE,
                        dataTypeSpecified = true,
                        dataType = drvtypes.Type.BOOLEAN,
                        deviceAddrSpecified = true,
                        deviceAddr = string.Empty,
                        deviceIDSpecified = true,
                        deviceID = siteIdPad,
                        qualitySpecified = true,
                        scanRateSpecified = true,
                        scanRate = 1,
                        signalTypeSpecified = true,
                        signalType = ConfigBuilder.SignalType.INTERN
                    };
                    // Enable items are writable booleans. WriteItems turns a write to one into the
                    // matching alarm enable flags of the LGR channel.
                    ConfigBuilder.ConfigDefs configDefsEnables = new ConfigBuilder.ConfigDefs
                    {
                        quality = ConfigBuilder.OPCQuality.GOOD,
                        activeDef = true,
                        accRightSpecified = true,
                        accRight = ConfigBuilder.OPCAccess.READWRITEABLE,
                        dataTypeSpecified = true,
                        dataType = drvtypes.Type.BOOLEAN,
                        deviceAddrSpecified = true,
                        deviceAddr = string.Empty,
                        deviceIDSpecified = true,
                        deviceID = siteIdPad,
                        qualitySpecified = true,
                        scanRateSpecified = true,
                        scanRate = 1,
                        signalTypeSpecified = true,
                        signalType = ConfigBuilder.SignalType.INTERN
                    };
                    ConfigBuilder.ConfigDefs configDefTS = new ConfigBuilder.ConfigDefs
                    {
                        quality = ConfigBuilder.OPCQuality.GOOD,
                        activeDef = true,
                        accRightSpecified = true,
                        accRight = ConfigBuilder.OPCAccess.READABLE,
                        dataTypeSpecified = true,
                        dataType = drvtypes.Type.LONG,
                        deviceAddrSpecified = true,
                        deviceAddr = string.Empty,
                        deviceIDSpecified = true,
                        deviceID = siteIdPad,
                        qualitySpecified = true,
                        scanRateSpecified = true,
                        scanRate = 1,
                        signalTypeSpecified = true,
                        signalType = ConfigBuilder.SignalType.INTERN
                    };
                    ConfigBuilder.ConfigDefs configDefLRT = new ConfigBuilder.ConfigDefs
                    {
                        quality = ConfigBuilder.OPCQuality.GOOD,
                        activeDef = true,
                        accRightSpecified = true,
                        accRight = ConfigBuilder.OPCAccess.READABLE,
                        dataTypeSpecified = true,
                        dataType = drvtypes.Type.STRING,
                        deviceAddrSpecified = true,
                        deviceAddr = string.Empty,
                        deviceIDSpecified = true,
                        deviceID = siteIdPad,
                        qualitySpecified = true,
                        scanRateSpecified = true,
                        scanRate = 1,
                        signalTypeSpecified = true,
                        signalType = ConfigBuilder.SignalType.INTERN
                    };

                    // Stays empty in the Cloud branch, so the timestamp item names there carry no
                    // bracketed channel name.
                    string channelName = string.Empty;
                    //Items are used to store updates to Memory data
                    ConfigBuilder.ItemData curItem = null;
                    ConfigBuilder.ItemData setPointHighItem = null;
                    ConfigBuilder.ItemData setPointLowItem = null;
                    ConfigBuilder.ItemData alarmHighItem = null;
                    ConfigBuilder.ItemData alarmLowItem = null;
                    ConfigBuilder.ItemData tsItem = null;
                    ConfigBuilder.ItemData enableHighItem = null;
                    ConfigBuilder.ItemData enableLowItem = null;
                    ConfigBuilder.ItemData curItemAO = null;
                    ConfigBuilder.ItemData curItemAOSP = null;
                    ConfigBuilder.ItemData curItemAOSL = null;
                    ConfigBuilder.ItemData curItemAOAH = null;
                    ConfigBuilder.ItemData curItemAOAL = null;
                    ConfigBuilder.ItemData curItemAOEH = null;
                    ConfigBuilder.ItemData curItemAOEL = null;
                    ConfigBuilder.ItemData itemLRT = null;
                    // In the Cloud branch only value, alarm and timestamp items are built and the
                    // threshold and enable items stay null. A channel with data yields 8 items and
                    // a channel without data yields 4.
                    if (ixrivioValue == "Cloud")
                    {
                        LogWriter.LogInfo("Handle:" + siteHandles.GetHandle(siteIdInt, channelInt, (int)HandleToSite.Function.CURRENT));
                        // Asks for the whole Mean history up to now and keeps only its last
                        // element, in the order the service returns the points.
                        var data = GetData(siteId, channel, "Mean", new DateTime(1970, 1, 1), DateTime.Now);
                        // With no points, curItem stays null, which also suppresses the timestamp
                        // items below; the alarm items are still built.
                        if (data.Count > 0)
                        {
                            var lastData = data.Last();
                            // A null last point throws out of Load, so the rows after this one are
                            // not processed.
                            if (null == lastData)
                            {
                                throw new Exception("Values unavailable for site " + siteIdPad + ", channel " + channelPad);
                            }

                            // For site 12, channel 3 the name is 0012.CUR003, and the item below
                            // is 0012.03.CurrentValue. Both share the same template and value but
                            // have separate handles.
                            curItem = new ConfigBuilder.ItemData
                            {
                                name = siteIdPad + ".CUR" + channelPadThree,
                                handle = siteHandles.GetHandle(siteIdInt, channelInt, (int)HandleToSite.Function.CURRENT),
                                itemDefs = curConfigDefs,
                                Value = lastData.Value
                            };
                            curItemAO = new ConfigBuilder.ItemData
                            {
                                name = siteIdPad + "." + channelPad + ".CurrentValue",
                                handle = siteHandles.GetHandle(siteIdInt, channelInt, (int)HandleToSite.Function.AOCUR),
                                itemDefs = curConfigDefs,
                                Value = lastData.Value
                            };
                            // Time of the same point, so the timestamp items show when the value
                            // was measured rather than when Load ran.
                            lastReadDate = lastData.Timestamp;
                        }
                        // Both stay false when the channel has no alarms or when the first
                        // matching description contains "ok".
                        bool curAlarmHigh = false;
                        bool curAlarmLow = false;
                        // Ids are compared as text with the row strings, so a row value like "03"
                        // does not match a channel reported as 3. The list is sorted newest first
                        // so the loop below meets the latest alarms first.
                        var alarms = alarmsFromUC
                                        .Where(alarm => alarm.IxrivioId.ToString().Equals(siteId) 
                                                        && alarm.Channel.ToString().Equals(channel))
                                        .OrderByDescending(alarm => alarm.AlarmTime)
                                        .ToList();

                        if (alarms.Count > 0)
                        {
                            // Stops at the first alarm whose lowercased description contains
                            // "low", "high" or "ok", checked in that order; alarms matching none
                            // are passed over. For newest "High level" then "Low level", only
                            // curAlarmHigh is set. A newest "Level OK" leaves both false. A text
                            // holding both words, like "high/low", counts as low.
                            foreach (var alarm in alarms)
                            {
                                var alarmLc = alarm.Description.ToLower();
                                if (alarmLc.Contains("low"))
                                {
                                    curAlarmLow = true;
                                    break;
                                }
                                if (alarmLc.Contains("high"))
                                {
                                    curAlarmHigh = true;
                                    break;
                                }
                                if (alarmLc.Contains("ok"))
                                {
                                    break;
                                }
                            }
                        }
                        // Built even without a value, so a Cloud channel always exposes its alarm
                        // items, named like 0012.AH003 and 0012.AL003 and their dotted forms
                        // below.
                        alarmHighItem = new ConfigBuilder.ItemData
                        {
                            name = siteIdPad + ".AH" + channelPadThree,
                            handle = siteHandles.GetHandle(siteIdInt, channelInt, (int)HandleToSite.Function.HIGH_CURRENT),
                            itemDefs = configDefsAlarms,
                            Value = curAlarmHigh
                        };
                        alarmLowItem = new ConfigBuilder.ItemData
                        {
                            name = siteIdPad + ".AL" + channelPadThree,
                            handle = siteHandles.GetHandle(siteIdInt, channelInt, (int)HandleToSite.Function.LOW_CURRENT),
                            itemDefs = configDefsAlarms,
                            Value = curAlarmLow
                        };
						// The dotted alarm items carry the same two states as the short-named
						// ones, under their own handles.
						curItemAOAH = new ConfigBuilder.ItemData
						{
							name = siteIdPad + "." + channelPad + ".AlarmHigh",
							handle = siteHandles.GetHandle(siteIdInt, channelInt, (int)HandleToSite.Function.AOHIGH_CURRENT),
							itemDefs = configDefsAlarms,
							Value = curAlarmHigh
						};
						curItemAOAL = new ConfigBuilder.ItemData
						{
							name = siteIdPad + "." + channelPad + ".AlarmLow",
							handle = siteHandles.GetHandle(siteIdInt, channelInt, (int)HandleToSite.Function.AOLOW_CURRENT),
							itemDefs = configDefsAlarms,
							Value = curAlarmLow
						};
					}
					else
                    {
                        // Both folders stay empty unless the type is IXRIVIO or Local.
                        // prevStrategy stays -1 until the DAT header is read.
                        string localDataDir = "";
                        string localLGRDir = "";
                        int prevStrategy = -1;
                        // Infix used only in the GPS_LGR branch names: "P" when the channel name
                        // is recognised, empty otherwise.
                        string item_type = "";

                        if (ixrivioValue == "IXRIVIO")
                        {
                            // A backslash is appended to the app-setting folders, while the INI
                            // folders below are used as given.
                            localDataDir = appSettingsReader.GetValue("IxrivioDataFolder", typeof(String)).ToString() + "\\";
                            localLGRDir = appSettingsReader.GetValue("JalvoLioFolder", typeof(String)).ToString() + "\\";
                        } else if (ixrivioValue == "Local") {
                            localDataDir = IniHelper.IniReader.DatDir;
                            localLGRDir = IniHelper.IniReader.LgrDir;
                        }
                        LogWriter.LogInfo("Opening " + localLGRDir + siteIdPad + ".lgr");
                        JALVOLIO.LGR lgr;
                        try
                        {
                            // Opened with false as the second argument. WriteItems opens the same
                            // file with true when it has to change it.
                            lgr = JALVOLIO.LGR.Open(localLGRDir + siteIdPad + ".lgr", false);
                            if (null == lgr)
                            {
                                throw new Exception("Could not find LGR file for site " + siteIdPad);
                            }
                        }
                        catch (Exception e)
                        {
                            // Any failure here, including a null result turned into an exception,
                            // skips the channel and fills its 16 slots with null. Nothing is
                            // closed because no file was opened.
                            LogWriter.LogException("There was an error locating/opening the LGR file for site " + siteIdPad, e);
                            for (int i = 0; i < numItemsPerChannel; i++)
                            {
                                Items[itemCount++] = null;
                            }
                            // itemCount has already moved past the 16 null slots, so the next row
                            // starts after them.
                            continue;
                        }
                         
                        LogWriter.LogInfo("Opening " + localDataDir + siteIdPad + "_" + channelPad + ".dat");
                        DatFileReader datReader = null;
                        try
                        {
                            // Site 12, channel 3 reads 0012_03.dat from the data folder.
                            string datFile = localDataDir + siteIdPad + "_" + channelPad + ".dat";
                            // Only the header is read at first, so a channel with a listed
                            // strategy is rejected before the full reader is built.
                            prevStrategy = (int)DatFileReader.ReadHeader(datFile).Strategy;
                            if (badStrategies.Contains(prevStrategy))
                            {
                                throw new Exception("AppPlugin.RefreshThread: Ignoring DAT file with non-uniform strategy for site " + siteIdPad + ", channel " + channelPad);
                            }
                            // The full reader is built only after the header passed the strategy
                            // check.
                            datReader = new DatFileReader(datFile);
                            if (null == datReader)
                            {
                                throw new Exception("Could not find DAT file for site " + siteIdPad + ", channel " + channelPad);
                            }
                        }
                        catch (Exception e)
                        {
                            LogWriter.LogException("There was an error locating/opening the DAT file for site " + siteIdPad + ", channel " + channelPad, e);
                            for (int i = 0; i < numItemsPerChannel; i++)
                            {
                                Items[itemCount++] = null;
                            }
                            // The LGR file opened above is closed before the channel is skipped.
                            lgr.Close();
                            continue;
                        }

                        IDataRecord lastRecord = null;
                        LogWriter.LogInfo("Getting last record");
                        try
                        {

                            // Reads the last read time of the DAT contents, then asks for the
                            // range from that time to the same time and takes the first record. An
                            // empty result throws at the indexer and is handled like missing
                            // values.
                            lastReadDate = datReader.Contents.GetLastReadTime();
                            //this is needed to get the last value of a datfile
                            lastRecord = datReader.Contents.GetData(lastReadDate, lastReadDate)[0];

                            // A record without values counts as unreadable and skips the channel
                            // in the same way as a read failure.
                            if (null == lastRecord || null == lastRecord.Values)
                            {
                                throw new Exception("Values unavailable on DAT file for site " + siteIdPad + ", channel " + channelPad);
                            }
                        }
                        catch (Exception e)
                        {
                            LogWriter.LogException("Unable to access data on DAT file for site " + siteIdPad + ", channel " + channelPad, e);
                            for (int j = 0; j < numItemsPerChannel; j++)
                            {
                                Items[itemCount++] = null;
                            }
                            lgr.Close();
                            datReader = null;
                            continue;
                        }

                        if (badStrategies.Contains(prevStrategy))
                        {
                            for (int j = 0; j < numItemsPerChannel; j++)
                            {
                                Items[itemCount++] = null;
                            }
                            continue;
                        }

                        double curItemValue;
                        // Strategy 3 takes the third value and every other strategy the first,
                        // rounded to 3 decimals as the refresh thread publishes them. Example:
                        // 12.3456 gives 12.346.
                        if (3 == prevStrategy)
                        {
                            curItemValue = Math.Round(lastRecord.Values[2], 3);
                        }
                        else
                        {
                            curItemValue = Math.Round(lastRecord.Values[0], 3);
                        }

                        LogWriter.LogInfo("Processing ID: " + siteId + " channel: " + channel);

                        // Only the three LGR layouts below build items. For any other device type,
                        // or a null channel entry, every item variable stays null and the channel
                        // adds nothing to Items.
                        switch (lgr.DeviceType)
                        {
                            // These four device types are cast to the GPS_LGR layout.
                            case Tellano.Device.CELLO4_PDA_LEVEL_METER_LGR:
                            case Tellano.Device.CELLO4_PDA_PULSE_METER_LGR:
                            case Tellano.Device.RETRIEVE_OLD_LGR:
                            case Tellano.Device.PLS_GSM_SATELLITE_LGR:
                                // The channel number is a one-based index into the LGR channel
                                // list, so channel "3" reads Channels[2]. An index beyond the list
                                // throws, and no try block in Load surrounds this switch.
                                JALVOLIO.GPS.GPS_LGR cel4LGR = (JALVOLIO.GPS.GPS_LGR)lgr;
                                JALVOLIO.GPS.GPS_Channel cel4Channel = cel4LGR.Channels[Int32.Parse(channel) - 1];

                                // A null entry leaves every item null; the LGR file is still
                                // closed after the switch.
                                if (null == cel4Channel)
                                {
                                    LogWriter.LogInfo("No alarm data for site " + siteIdPad + ", channel " + channelPad);
                                    break;
                                }

                                LogWriter.LogInfo("Newlog 3 based");
                                // Spaces are trimmed from both ends and every dot is removed
                                // before matching. " Entrada. " becomes "Entrada", which contains
                                // "Entrad" and gives the name 0012.PE003 (Entrada). The checks are
                                // case-sensitive and tried in the order Entrad, Saida, Filtro.
                                channelName = cel4Channel.Name.Trim(' ').Replace(".", string.Empty);

                                if (-1 < channelName.IndexOf("Entrad"))
                                {
                                    LogWriter.LogInfo("Inlet-CH1: Handle:" + siteHandles.GetHandle(siteIdInt, channelInt, (int)HandleToSite.Function.CURRENT));
									curItem = new ConfigBuilder.ItemData
									{
										name = siteIdPad + ".PE" + channelPadThree + " (" + channelName + ")",
										handle = siteHandles.GetHandle(siteIdInt, channelInt, (int)HandleToSite.Function.CURRENT),
										itemDefs = curConfigDefs,
										Value = curItemValue
									};
								}
                                else if (-1 < channelName.IndexOf("Saida"))
                                {
                                    LogWriter.LogInfo("Outlet-CH2: Handle:" + siteHandles.GetHandle(siteIdInt, channelInt, (int)HandleToSite.Function.CURRENT));
									curItem = new ConfigBuilder.ItemData
									{
										name = siteIdPad + ".PS" + channelPadThree + " (" + channelName + ")",
										handle = siteHandles.GetHandle(siteIdInt, channelInt, (int)HandleToSite.Function.CURRENT),
										itemDefs = curConfigDefs,
										Value = curItemValue
									};
								}
                                else if (-1 < channelName.IndexOf("Filtro"))
                                {
                                    LogWriter.LogInfo("Filter-CH3: Handle:" + siteHandles.GetHandle(siteIdInt, channelInt, (int)HandleToSite.Function.CURRENT));
									curItem = new ConfigBuilder.ItemData
									{
										name = siteIdPad + ".PF" + channelPadThree + " (" + channelName + ")",
										handle = siteHandles.GetHandle(siteIdInt, channelInt, (int)HandleToSite.Function.CURRENT),
										itemDefs = curConfigDefs,
										Value = curItemValue
									};
								}

                                LogWriter.LogInfo("High Alarm: " + cel4Channel.HighThresholdEngineering + " Low Alarm: " + cel4Channel.LowThresholdEngineering);
                                LogWriter.LogInfo("Input Offset: " + cel4Channel.InputOffset + " Input Range: " + cel4Channel.InputRange + " Output Offset: " + cel4Channel.OutputOffset + " Output Range: " + cel4Channel.OutputRange);
                                // Any other name falls back to a CUR name, such as 0012.CUR003
                                // (Level), and leaves item_type empty; a recognised name sets it
                                // to "P".
                                if (curItem == null)
                                {
                                    LogWriter.LogInfo("SomethingElse: Handle:" + siteHandles.GetHandle(siteIdInt, channelInt, (int)HandleToSite.Function.CURRENT));
									curItem = new ConfigBuilder.ItemData
									{
										name = siteIdPad + ".CUR" + channelPadThree + " (" + channelName + ")",
										handle = siteHandles.GetHandle(siteIdInt, channelInt, (int)HandleToSite.Function.CURRENT),
										itemDefs = curConfigDefs,
										Value = curItemValue
									};
                                    item_type = "";
                                }
                                else
                                {
                                    item_type = "P";
                                }
								// Threshold names use item_type: 0012.ParPAH003 (Entrada) for a
								// recognised name, 0012.ParAH003 (Level) otherwise. The values are
								// the channel's engineering thresholds as stored.
								setPointHighItem = new ConfigBuilder.ItemData
								{
									name = siteIdPad + ".Par" + item_type + "AH" + channelPadThree + " (" + channelName + ")",
									handle = siteHandles.GetHandle(siteIdInt, channelInt, (int)HandleToSite.Function.HIGH),
									itemDefs = curConfigDefsWritable,
									Value = cel4Channel.HighThresholdEngineering
								};
								setPointLowItem = new ConfigBuilder.ItemData
								{
									name = siteIdPad + ".Par" + item_type + "AL" + channelPadThree + " (" + channelName + ")",
									handle = siteHandles.GetHandle(siteIdInt, channelInt, (int)HandleToSite.Function.LOW),
									itemDefs = curConfigDefsWritable,
									Value = cel4Channel.LowThresholdEngineering
								};
								// In this layout the alarm states and enable flags are read
								// straight from the channel.
								alarmHighItem = new ConfigBuilder.ItemData
								{
									name = siteIdPad + ".Alarm" + item_type + "AH" + channelPadThree + " (" + channelName + ")",
									handle = siteHandles.GetHandle(siteIdInt, channelInt, (int)HandleToSite.Function.HIGH_CURRENT),
									itemDefs = configDefsAlarms,
									Value = cel4Channel.InputCurrentlyHigh
								};
								alarmLowItem = new ConfigBuilder.ItemData
								{
									name = siteIdPad + ".Alarm" + item_type + "AL" + channelPadThree + " (" + channelName + ")",
									handle = siteHandles.GetHandle(siteIdInt, channelInt, (int)HandleToSite.Function.LOW_CURRENT),
									itemDefs = configDefsAlarms,
									Value = cel4Channel.InputCurrentlyLow
								};
								enableHighItem = new ConfigBuilder.ItemData
								{
									name = siteIdPad + ".En" + item_type + "AH" + channelPadThree + " (" + channelName + ")",
									handle = siteHandles.GetHandle(siteIdInt, channelInt, (int)HandleToSite.Function.HIGH_ENABLED),
									itemDefs = configDefsEnables,
									Value = cel4Channel.HighAlarmEnabled
								};
								enableLowItem = new ConfigBuilder.ItemData
								{
									name = siteIdPad + ".En" + item_type + "AL" + channelPadThree + " (" + channelName + ")",
									handle = siteHandles.GetHandle(siteIdInt, channelInt, (int)HandleToSite.Function.LOW_ENABLED),
									itemDefs = configDefsEnables,
									Value = cel4Channel.LowAlarmEnabled
								};
								// This allows higher priority trigger on the Local type, and assumes the State is not significant to LPM
								curItemAO = new ConfigBuilder.ItemData
								{
									name = siteIdPad + "." + channelPad + " (" + channelName + ").CurrentValue",
									handle = siteHandles.GetHandle(siteIdInt, channelInt, (int)HandleToSite.Function.AOCUR),
									itemDefs = curConfigDefs,
									Value = curItemValue
								};

								// Dotted names put the channel name in brackets after the padded
								// channel, as in 0012.03 (Entrada).HighAlarm.Threshold. They carry
								// the same values as the short-named items under their own
								// handles.
								curItemAOSP = new ConfigBuilder.ItemData
								{
									name = siteIdPad + "." + channelPad + " (" + channelName + ").HighAlarm.Threshold",
									handle = siteHandles.GetHandle(siteIdInt, channelInt, (int)HandleToSite.Function.AOHIGH),
									itemDefs = curConfigDefsWritable,
									Value = cel4Channel.HighThresholdEngineering
								};

								curItemAOSL = new ConfigBuilder.ItemData
								{
									name = siteIdPad + "." + channelPad + " (" + channelName + ").LowAlarm.Threshold",
									handle = siteHandles.GetHandle(siteIdInt, channelInt, (int)HandleToSite.Function.AOLOW),
									itemDefs = curConfigDefsWritable,
									Value = cel4Channel.LowThresholdEngineering
								};

								curItemAOAH = new ConfigBuilder.ItemData
								{
									name = siteIdPad + "." + channelPad + " (" + channelName + ").HighAlarm.Triggered",
									handle = siteHandles.GetHandle(siteIdInt, channelInt, (int)HandleToSite.Function.AOHIGH_CURRENT),
									itemDefs = configDefsAlarms,
									Value = cel4Channel.InputCurrentlyHigh
								};

								curItemAOAL = new ConfigBuilder.ItemData
								{
									name = siteIdPad + "." + channelPad + " (" + channelName + ").LowAlarm.Triggered",
									handle = siteHandles.GetHandle(siteIdInt, channelInt, (int)HandleToSite.Function.AOLOW_CURRENT),
									itemDefs = configDefsAlarms,
									Value = cel4Channel.InputCurrentlyLow
								};

								curItemAOEH = new ConfigBuilder.ItemData
								{
									name = siteIdPad + "." + channelPad + " (" + channelName + ").HighAlarm.Enable",
									handle = siteHandles.GetHandle(siteIdInt, channelInt, (int)HandleToSite.Function.AOHIGH_ENABLED),
									itemDefs = configDefsEnables,
									Value = cel4Channel.HighAlarmEnabled
								};

								curItemAOEL = new ConfigBuilder.ItemData
								{
									name = siteIdPad + "." + channelPad + " (" + channelName + ").LowAlarm.Enable",
									handle = siteHandles.GetHandle(siteIdInt, channelInt, (int)HandleToSite.Function.AOLOW_ENABLED),
									itemDefs = configDefsEnables,
									Value = cel4Channel.LowAlarmEnabled
								};

								break;
                            // Two device types use the C6_LGR layout. Its alarm thresholds are
                            // kept raw in the Alarms table and are converted below.
                            case Tellano.Device.CELLO6_PACKEDROUTINE_NO_CALIBRATION_LGR:
                            case Tellano.Device.CELLO6_UNPACKEDROUTINE_LGR:
                                // New Cello 6
                                JALVOLIO.Cello6.C6_LGR cel6LGR = (JALVOLIO.Cello6.C6_LGR)lgr;
                                // Same one-based lookup as in the GPS_LGR branch. A null channel
                                // entry or a null Alarms block ends the branch with no items.
                                JALVOLIO.GPS.GPS_Channel cel6Channel = cel6LGR.Channels[Int32.Parse(channel) - 1];
                                if (cel6Channel == null || cel6LGR.Alarms == null)
                                {
                                    LogWriter.LogInfo("No alarm data for site " + siteIdPad + ", channel " + channelPad);
                                    break;
                                }
                                // Converts every raw alarm threshold to engineering units as raw ×
                                // volume per pulse × (60 / log rate). Raw 40 with 0.5 per pulse
                                // and log rate 15 gives 40 × 0.5 × 4 = 80. WriteItems applies the
                                // inverse. Installation channels are matched by ChannelIndex + 1
                                // == Index.
                                var alarmChannels = cel6LGR.Alarms.Channels.Select(ch =>
                                {
                                    double volPerPulse = 0.0;
                                    int logRate = 0;
                                    // Without an Installation record, logRate stays 0 and
                                    // volPerPulse stays 0.0. Then 60d / 0 is infinity and the
                                    // thresholds become NaN. With a record but no matching
                                    // channel, volPerPulse 0 makes the thresholds 0 whenever
                                    // logRate is above 0.
                                    if (null != cel6LGR.Installation)
                                    {
                                        logRate = cel6LGR.Installation.LogRate;
                                        //find the correct volume per pulse
                                        var correctInstCh = cel6LGR.Installation.Channels.Where(ich => ich.ChannelIndex + 1 == ch.Index);
                                        // Only the first matching installation channel is used
                                        // here, while WriteItems requires exactly one.
                                        if (correctInstCh.Count() > 0)
                                        {
                                            volPerPulse = correctInstCh.First().VolumePerPulse;
                                        }
                                    }

                                    // Only the two converted thresholds are kept; positions follow
                                    // the order of Alarms.Channels.
                                    return new C6AlarmChannel
                                    {
                                        HighThreshold = ch.HighThreshold * (volPerPulse * (60d / logRate)),
                                        LowThreshold = ch.LowThreshold * (volPerPulse * (60d / logRate))
                                    };
                                }).ToArray();

                                LogWriter.LogInfo("Cello 6 based");
                                channelName = cel6Channel.Name.Trim(' ').Replace(".", string.Empty);

                                if (-1 < channelName.IndexOf("Entrad"))
                                {
                                    LogWriter.LogInfo("Inlet-CH1: Handle:" + siteHandles.GetHandle(siteIdInt, channelInt, (int)HandleToSite.Function.CURRENT));
									curItem = new ConfigBuilder.ItemData
									{
										name = siteIdPad + ".PE" + channelPadThree + " (" + channelName + ")",
										handle = siteHandles.GetHandle(siteIdInt, channelInt, (int)HandleToSite.Function.CURRENT),
										itemDefs = curConfigDefs,
										Value = curItemValue
									};
								}
                                else if (-1 < channelName.IndexOf("Saida"))
                                {
                                    LogWriter.LogInfo("Outlet-CH2: Handle:" + siteHandles.GetHandle(siteIdInt, channelInt, (int)HandleToSite.Function.CURRENT));
									curItem = new ConfigBuilder.ItemData
									{
										name = siteIdPad + ".PS" + channelPadThree + " (" + channelName + ")",
										handle = siteHandles.GetHandle(siteIdInt, channelInt, (int)HandleToSite.Function.CURRENT),
										itemDefs = curConfigDefs,
										Value = curItemValue
									};
								}
                                else if (-1 < channelName.IndexOf("Filtro"))
                                {
                                    LogWriter.LogInfo("Filter-CH3: Handle:" + siteHandles.GetHandle(siteIdInt, channelInt, (int)HandleToSite.Function.CURRENT));
									curItem = new ConfigBuilder.ItemData
									{
										name = siteIdPad + ".PF" + channelPadThree + " (" + channelName + ")",
										handle = siteHandles.GetHandle(siteIdInt, channelInt, (int)HandleToSite.Function.CURRENT),
										itemDefs = curConfigDefs,
										Value = curItemValue
									};
								}
                                else
                                {
                                    // An unrecognised name gets a plain P prefix here, such as
                                    // 0012.P003 (Level). The threshold names below always use
                                    // ParPAH and ParPAL.
                                    LogWriter.LogInfo("SomethingElse: Handle:" + siteHandles.GetHandle(siteIdInt, channelInt, (int)HandleToSite.Function.CURRENT));
									curItem = new ConfigBuilder.ItemData
									{
										name = siteIdPad + ".P" + channelPadThree + " (" + channelName + ")",
										handle = siteHandles.GetHandle(siteIdInt, channelInt, (int)HandleToSite.Function.CURRENT),
										itemDefs = curConfigDefs,
										Value = curItemValue
									};
								}

								// Picks the converted thresholds by position channelInt - 1 in the
								// alarm channel list, so channel 3 reads the third entry.
								setPointHighItem = new ConfigBuilder.ItemData
								{
									name = siteIdPad + ".ParPAH" + channelPadThree + " (" + channelName + ")",
									handle = siteHandles.GetHandle(siteIdInt, channelInt, (int)HandleToSite.Function.HIGH),
									itemDefs = curConfigDefsWritable,
									Value = alarmChannels[channelInt - 1].HighThreshold
								};
								setPointLowItem = new ConfigBuilder.ItemData
								{
									name = siteIdPad + ".ParPAL" + channelPadThree + " (" + channelName + ")",
									handle = siteHandles.GetHandle(siteIdInt, channelInt, (int)HandleToSite.Function.LOW),
									itemDefs = curConfigDefsWritable,
									Value = alarmChannels[channelInt - 1].LowThreshold
								};
								alarmHighItem = new ConfigBuilder.ItemData
								{
									name = siteIdPad + ".AlarmPAH" + channelPadThree + " (" + channelName + ")",
									handle = siteHandles.GetHandle(siteIdInt, channelInt, (int)HandleToSite.Function.HIGH_CURRENT),
									itemDefs = configDefsAlarms,
									Value = cel6Channel.InputCurrentlyHigh
								};
								alarmLowItem = new ConfigBuilder.ItemData
								{
									name = siteIdPad + ".AlarmPAL" + channelPadThree + " (" + channelName + ")",
									handle = siteHandles.GetHandle(siteIdInt, channelInt, (int)HandleToSite.Function.LOW_CURRENT),
									itemDefs = configDefsAlarms,
									Value = cel6Channel.InputCurrentlyLow
								};
								enableHighItem = new ConfigBuilder.ItemData
								{
									name = siteIdPad + ".EnPAH" + channelPadThree + " (" + channelName + ")",
									handle = siteHandles.GetHandle(siteIdInt, channelInt, (int)HandleToSite.Function.HIGH_ENABLED),
									itemDefs = configDefsEnables,
									Value = cel6Channel.HighAlarmEnabled
								};
								enableLowItem = new ConfigBuilder.ItemData
								{
									name = siteIdPad + ".EnPAL" + channelPadThree + " (" + channelName + ")",
									handle = siteHandles.GetHandle(siteIdInt, channelInt, (int)HandleToSite.Function.LOW_ENABLED),
									itemDefs = configDefsEnables,
									Value = cel6Channel.LowAlarmEnabled
								};
								// This allows higher priority trigger on the Local type, and assumes the State is not significant to LPM
								curItemAO = new ConfigBuilder.ItemData
								{
									name = siteIdPad + "." + channelPad + " (" + channelName + ").CurrentValue",
									handle = siteHandles.GetHandle(siteIdInt, channelInt, (int)HandleToSite.Function.AOCUR),
									itemDefs = curConfigDefs,
									Value = curItemValue
								};

								curItemAOSP = new ConfigBuilder.ItemData
								{
									name = siteIdPad + "." + channelPad + " (" + channelName + ").HighAlarm.Threshold",
									handle = siteHandles.GetHandle(siteIdInt, channelInt, (int)HandleToSite.Function.AOHIGH),
									itemDefs = curConfigDefsWritable,
									Value = alarmChannels[channelInt - 1].HighThreshold
								};

								curItemAOSL = new ConfigBuilder.ItemData
								{
									name = siteIdPad + "." + channelPad + " (" + channelName + ").LowAlarm.Threshold",
									handle = siteHandles.GetHandle(siteIdInt, channelInt, (int)HandleToSite.Function.AOLOW),
									itemDefs = curConfigDefsWritable,
									Value = alarmChannels[channelInt - 1].LowThreshold
								};

								curItemAOAH = new ConfigBuilder.ItemData
								{
									name = siteIdPad + "." + channelPad + " (" + channelName + ").HighAlarm.Triggered",
									handle = siteHandles.GetHandle(siteIdInt, channelInt, (int)HandleToSite.Function.AOHIGH_CURRENT),
									itemDefs = configDefsAlarms,
									Value = cel6Channel.InputCurrentlyHigh
								};

								curItemAOAL = new ConfigBuilder.ItemData
								{
									name = siteIdPad + "." + channelPad + " (" + channelName + ").LowAlarm.Triggered",
									handle = siteHandles.GetHandle(siteIdInt, channelInt, (int)HandleToSite.Function.AOLOW_CURRENT),
									itemDefs = configDefsAlarms,
									Value = cel6Channel.InputCurrentlyLow
								};

								curItemAOEH = new ConfigBuilder.ItemData
								{
									name = siteIdPad + "." + channelPad + " (" + channelName + ").HighAlarm.Enable",
									handle = siteHandles.GetHandle(siteIdInt, channelInt, (int)HandleToSite.Function.AOHIGH_ENABLED),
									itemDefs = configDefsEnables,
									Value = cel6Channel.HighAlarmEnabled
								};

								curItemAOEL = new ConfigBuilder.ItemData
								{
									name = siteIdPad + "." + channelPad + " (" + channelName + ").LowAlarm.Enable",
									handle = siteHandles.GetHandle(siteIdInt, channelInt, (int)HandleToSite.Function.AOLOW_ENABLED),
									itemDefs = configDefsEnables,
									Value = cel6Channel.LowAlarmEnabled
								};
								break;
							// Only NEWLOG_4_LGR uses the TELVOTRO_LGR layout. Its thresholds are
							// read in engineering units straight from the analog input table.
							case Tellano.Device.NEWLOG_4_LGR:
								// New Newlog 4 - this has 3 instances of the TELVOTRO_AnalogInputTable region instead of the 1 in earlier lgr v2 files
								JALVOLIO.TELVOTRO.TELVOTRO_LGR nl4LGR = (JALVOLIO.TELVOTRO.TELVOTRO_LGR)lgr;
								// Indexed by channel - 1, so channel 2 reads AnalogInput[1].
								JALVOLIO.TELVOTRO.TELVOTRO_AnalogInputTable analogInput = nl4LGR.AnalogInput[Int32.Parse(channel) - 1];
								// A null table entry ends the branch with no items.
								if (null == analogInput)
								{
									LogWriter.LogInfo("No alarm data for site " + siteIdPad + ", channel " + channelPad);
									break;
								}

								LogWriter.LogInfo("Newlog 4 based");
								// The channel name here comes from Measurand and is trimmed and
								// stripped of dots in the same way.
								channelName = analogInput.Measurand.Trim(' ').Replace(".", string.Empty);

								if (-1 < channelName.IndexOf("Entrad"))
								{
									LogWriter.LogInfo("Inlet-CH1: Handle:" + siteHandles.GetHandle(siteIdInt, channelInt, (int)HandleToSite.Function.CURRENT));
									curItem = new ConfigBuilder.ItemData
									{
										name = siteIdPad + ".PE" + channelPadThree + " (" + channelName + ")",
										handle = siteHandles.GetHandle(siteIdInt, channelInt, (int)HandleToSite.Function.CURRENT),
										itemDefs = curConfigDefs,
										Value = curItemValue
									};
								}
								else if (-1 < channelName.IndexOf("Saida"))
								{
									LogWriter.LogInfo("Outlet-CH2: Handle:" + siteHandles.GetHandle(siteIdInt, channelInt, (int)HandleToSite.Function.CURRENT));
									curItem = new ConfigBuilder.ItemData
									{
										name = siteIdPad + ".PS" + channelPadThree + " (" + channelName + ")",
										handle = siteHandles.GetHandle(siteIdInt, channelInt, (int)HandleToSite.Function.CURRENT),
										itemDefs = curConfigDefs,
										Value = curItemValue
									};
								}
								else if (-1 < channelName.IndexOf("Filtro"))
								{
									LogWriter.LogInfo("Filter-CH3: Handle:" + siteHandles.GetHandle(siteIdInt, channelInt, (int)HandleToSite.Function.CURRENT));
									curItem = new ConfigBuilder.ItemData
									{
										name = siteIdPad + ".PF" + channelPadThree + " (" + channelName + ")",
										handle = siteHandles.GetHandle(siteIdInt, channelInt, (int)HandleToSite.Function.CURRENT),
										itemDefs = curConfigDefs,
										Value = curItemValue
									};
								}
								else
								{
									LogWriter.LogInfo("SomethingElse: Handle:" + siteHandles.GetHandle(siteIdInt, channelInt, (int)HandleToSite.Function.CURRENT));
									curItem = new ConfigBuilder.ItemData
									{
										name = siteIdPad + ".P" + channelPadThree + " (" + channelName + ")",
										handle = siteHandles.GetHandle(siteIdInt, channelInt, (int)HandleToSite.Function.CURRENT),
										itemDefs = curConfigDefs,
										Value = curItemValue
									};
								}
								setPointHighItem = new ConfigBuilder.ItemData
								{
									name = siteIdPad + ".ParPAH" + channelPadThree + " (" + channelName + ")",
									handle = siteHandles.GetHandle(siteIdInt, channelInt, (int)HandleToSite.Function.HIGH),
									itemDefs = curConfigDefsWritable,
									Value = analogInput.AlarmLevelHigh
								};
								setPointLowItem = new ConfigBuilder.ItemData
								{
									name = siteIdPad + ".ParPAL" + channelPadThree + " (" + channelName + ")",
									handle = siteHandles.GetHandle(siteIdInt, channelInt, (int)HandleToSite.Function.LOW),
									itemDefs = curConfigDefsWritable,
									Value = analogInput.AlarmLevelLow
								};
								alarmHighItem = new ConfigBuilder.ItemData
								{
									name = siteIdPad + ".AlarmPAH" + channelPadThree + " (" + channelName + ")",
									handle = siteHandles.GetHandle(siteIdInt, channelInt, (int)HandleToSite.Function.HIGH_CURRENT),
									itemDefs = configDefsAlarms,
									Value = analogInput.AlarmStatus.AlarmHigh
								};
								alarmLowItem = new ConfigBuilder.ItemData
								{
									name = siteIdPad + ".AlarmPAL" + channelPadThree + " (" + channelName + ")",
									handle = siteHandles.GetHandle(siteIdInt, channelInt, (int)HandleToSite.Function.LOW_CURRENT),
									itemDefs = configDefsAlarms,
									Value = analogInput.AlarmStatus.AlarmLow
								};
								// An alarm shows as enabled only when both its mask flag and its
								// dial-out flag are set, and WriteItems sets the two together.
								// Mask true with dial-out false shows false.
								enableHighItem = new ConfigBuilder.ItemData
								{
									name = siteIdPad + ".EnPAH" + channelPadThree + " (" + channelName + ")",
									handle = siteHandles.GetHandle(siteIdInt, channelInt, (int)HandleToSite.Function.HIGH_ENABLED),
									itemDefs = configDefsEnables,
									Value = analogInput.AlarmMask.AlarmHigh && analogInput.AlarmDialout.AlarmHigh
								};
								enableLowItem = new ConfigBuilder.ItemData
								{
									name = siteIdPad + ".EnPAL" + channelPadThree + " (" + channelName + ")",
									handle = siteHandles.GetHandle(siteIdInt, channelInt, (int)HandleToSite.Function.LOW_ENABLED),
									itemDefs = configDefsEnables,
									Value = analogInput.AlarmMask.AlarmLow && analogInput.AlarmDialout.AlarmLow
								};
								// This allows higher priority trigger on the Local type, and assumes the State is not significant to LPM
								curItemAO = new ConfigBuilder.ItemData
								{
									name = siteIdPad + "." + channelPad + " (" + channelName + ").CurrentValue",
									handle = siteHandles.GetHandle(siteIdInt, channelInt, (int)HandleToSite.Function.AOCUR),
									itemDefs = curConfigDefs,
									Value = curItemValue
								};

								curItemAOSP = new ConfigBuilder.ItemData
								{
									name = siteIdPad + "." + channelPad + " (" + channelName + ").HighAlarm.Threshold",
									handle = siteHandles.GetHandle(siteIdInt, channelInt, (int)HandleToSite.Function.AOHIGH),
									itemDefs = curConfigDefsWritable,
									Value = analogInput.AlarmLevelHigh
								};

								curItemAOSL = new ConfigBuilder.ItemData
								{
									name = siteIdPad + "." + channelPad + " (" + channelName + ").LowAlarm.Threshold",
									handle = siteHandles.GetHandle(siteIdInt, channelInt, (int)HandleToSite.Function.AOLOW),
									itemDefs = curConfigDefsWritable,
									Value = analogInput.AlarmLevelLow
								};

								curItemAOAH = new ConfigBuilder.ItemData
								{
									name = siteIdPad + "." + channelPad + " (" + channelName + ").HighAlarm.Triggered",
									handle = siteHandles.GetHandle(siteIdInt, channelInt, (int)HandleToSite.Function.AOHIGH_CURRENT),
									itemDefs = configDefsAlarms,
									Value = analogInput.AlarmStatus.AlarmHigh
								};

								curItemAOAL = new ConfigBuilder.ItemData
								{
									name = siteIdPad + "." + channelPad + " (" + channelName + ").LowAlarm.Triggered",
									handle = siteHandles.GetHandle(siteIdInt, channelInt, (int)HandleToSite.Function.AOLOW_CURRENT),
									itemDefs = configDefsAlarms,
									Value = analogInput.AlarmStatus.AlarmLow
								};

								curItemAOEH = new ConfigBuilder.ItemData
								{
									name = siteIdPad + "." + channelPad + " (" + channelName + ").HighAlarm.Enable",
									handle = siteHandles.GetHandle(siteIdInt, channelInt, (int)HandleToSite.Function.AOHIGH_ENABLED),
									itemDefs = configDefsEnables,
									Value = analogInput.AlarmMask.AlarmHigh && analogInput.AlarmDialout.AlarmHigh
								};

								curItemAOEL = new ConfigBuilder.ItemData
								{
									name = siteIdPad + "." + channelPad + " (" + channelName + ").LowAlarm.Enable",
									handle = siteHandles.GetHandle(siteIdInt, channelInt, (int)HandleToSite.Function.AOLOW_ENABLED),
									itemDefs = configDefsEnables,
									Value = analogInput.AlarmMask.AlarmLow && analogInput.AlarmDialout.AlarmLow
								};
								break;
						}

						// Closed once the switch is done, whichever branch ran. The DAT reader
						// reference is only dropped.
						lgr.Close();
						datReader = null;
					}
                    // Timestamp items exist only when a current value item exists, so a channel
                    // without a value gets no timestamp.
                    if (curItem != null)
                    {
                        string ts_string = string.Empty;
                        if (TimestampFormat.Equals("Unix"))
                        {
                            // Seconds from 1970-01-01 to lastReadDate, rounded to whole seconds;
                            // the DateTime Kind is not taken into account. 1970-01-02 00:00:30
                            // gives "86430".
                            ts_string = Math.Round(lastReadDate.Subtract(new DateTime(1970, 1, 1)).TotalSeconds).ToString();
                        }
                        else
                        {
                            // Any other setting is used as a format string, for example
                            // "yyyy-MM-dd HH:mm:ss". An invalid format throws out of Load.
                            ts_string = lastReadDate.ToString(TimestampFormat);
                        }
                        // The bracketed channel name is added only when one was read from the LGR
                        // file, so Cloud names look like 0012.TIMESTAMP003 and
                        // 0012.03.LastReadTime.
                        tsItem = new ConfigBuilder.ItemData
						{
                            name = siteIdPad + ".TIMESTAMP" + channelPadThree + (channelName.Equals(string.Empty) ? "" : " (" + channelName + ")"),
							handle = siteHandles.GetHandle(siteIdInt, channelInt, (int)HandleToSite.Function.TIMESTAMP_UNIX),
							itemDefs = configDefLRT,
							Value = ts_string
						};
						// Same string as the TIMESTAMP item, under a second handle and in the
						// dotted name form.
						itemLRT = new ConfigBuilder.ItemData
						{
							name = siteIdPad + "." + channelPad + (channelName.Equals(string.Empty) ? "" : " (" + channelName + ")") + ".LastReadTime",
							handle = siteHandles.GetHandle(siteIdInt, channelInt, (int)HandleToSite.Function.LASTREADTIME),
							itemDefs = configDefLRT,
							Value = ts_string
						};
					}
                    // Items are appended in a fixed order and nulls are skipped, so a channel's
                    // items sit together and itemCount moves by the number built, at most 16. A
                    // file-based channel with all three timestamps and thresholds adds all 16.
                    if (curItem != null)
                    {
                        Items[itemCount++] = curItem;
                    }
                    if (setPointHighItem != null)
                    {
                        Items[itemCount++] = setPointHighItem;
                    }
                    if (setPointLowItem != null)
                    {
                        Items[itemCount++] = setPointLowItem;
                    }
                    if (alarmHighItem != null)
                    {
                        Items[itemCount++] = alarmHighItem;
                    }
                    if (alarmLowItem != null)
                    {
                        Items[itemCount++] = alarmLowItem;
                    }
                    if (enableHighItem != null)
                    {
                        Items[itemCount++] = enableHighItem;
                    }
                    if (enableLowItem != null)
                    {
                        Items[itemCount++] = enableLowItem;
                    }
                    if (tsItem != null)
                    {
                        Items[itemCount++] = tsItem;
                    }
                    if (curItemAO != null)
                    {
                        Items[itemCount++] = curItemAO;
                    }
                    if (curItemAOSP != null)
                    {
                        Items[itemCount++] = curItemAOSP;
                    }
                    if (curItemAOSL != null)
                    {
                        Items[itemCount++] = curItemAOSL;
                    }
                    if (curItemAOAH != null)
                    {
                        Items[itemCount++] = curItemAOAH;
                    }
                    if (curItemAOAL != null)
                    {
                        Items[itemCount++] = curItemAOAL;
                    }
                    if (curItemAOEH != null)
                    {
                        Items[itemCount++] = curItemAOEH;
                    }
                    if (curItemAOEL != null)
                    {
                        Items[itemCount++] = curItemAOEL;
                    }
                    if (itemLRT != null)
                    {
                        Items[itemCount++] = itemLRT;
                    }
                    LogWriter.LogInfo("Channel data added successfully for site " + siteIdPad + ", channel " + channelPad);

                }

            }
        }

        /// <summary>
        /// Registers every non-null item with the host through cbAddItem, after Load. An item whose
        /// Value is still null first gets a default for its data type. Nothing is passed to the
        /// host while AppPlugin.Shutdown is set.
        /// </summary>
        internal void CreateServerItems(AddItem cbAddItem)
        {
            LogWriter.LogInfo("IxrivioEventSource.CreateServerItems cbAddItem " + cbAddItem);
            foreach (ConfigBuilder.ItemData item in Items)
            {
                if (item != null)
                {
                    // -1 is passed when the template gives no scan rate; every template Load
                    // builds sets 1.
                    int scanrate = -1;
                    if (item.itemDefs.scanRateSpecified)
                    {
                        scanrate = item.itemDefs.scanRate;
                    }

                    if (item.Value == null)
                    {
                        if (item.itemDefs.dataTypeSpecified)
                        {
                            // Array types get a one-element array holding the element default, so
                            // an Int32[] type becomes new Int32[] { 0 }. Other types get
                            // CreateObject's default, which is null for types it does not list.
                            Type elementType = drvtypes.Type.GetSystemType(item.itemDefs.dataType);
                            if (elementType.IsArray)
                            {
                                Type baseElementType = elementType.GetElementType();
                                object addObject = CreateObject(baseElementType);
                                ArrayList list = new ArrayList();
                                list.Add(addObject);
                                // ArrayList.ToArray(Type) returns a typed array rather than
                                // object[], so the value has the declared element type.
                                item.Value = list.ToArray(baseElementType);
                            }
                            else
                            {
                                item.Value = CreateObject(elementType);
                            }
                        }
                        else
                        {
                            // Without a declared data type the value becomes an empty string.
                            item.Value = string.Empty;
                        }
                    }
                    LogWriter.LogInfo("IxrivioEventSource.CreateServerItems Handle:" + item.handle + " name: " + item.name + " value: " + item.Value);
                    // Quality is set to GOOD on every item before it is added, whatever it held
                    // before.
                    item.Quality = ConfigBuilder.OPCQuality.GOOD;

                    int error = 0;
                    // During shutdown the item is not added and error stays 0, so no Error is
                    // recorded.
                    if (!AppPlugin.Shutdown)
                    {
                        error = cbAddItem(item.handle, item.name, (short)item.itemDefs.accRight, item.Value, (short)item.Quality, DateTime.UtcNow, scanrate);
                    }
                    // A non-zero callback result is kept on the item as its Error, and
                    // registration goes on with the next item.
                    if (error != 0)
                    {
                        item.Error = error;
                        error = 1;
                    }
                }
            }
        }

        /// <summary>
        /// Applies each written value to the LGR file of its site and queues one device request per
        /// site and channel. Per-value results go into errors, E_FAIL where an LGR write lock
        /// cannot be obtained; the return is 0.
        /// </summary>
        internal int WriteItems(DeviceItemValue[] values, out int[] errors)
        {
            LogWriter.LogInfo("IxrivioEventSource.WriteItems");
            // The key is the channel text followed by the site text, so channel 2 at site 15 gives
            // "215". The value is the request id, so several writes to one channel in one call
            // share a request.
            Dictionary<string, int> requestIdsToSend = new Dictionary<string, int>();
            var appSettingsReader = new AppSettingsReader();
			var ixrivioValue = appSettingsReader.GetValue("IxrivioType", typeof(String)).ToString();

			string localLGRDir = "";
			// Every type except Local, Cloud included, takes the LGR folder from the
			// JalvoLioFolder setting with a backslash appended. Local uses the INI folder as
			// given.
			if (ixrivioValue != "Local")
			{
				localLGRDir = appSettingsReader.GetValue("JalvoLioFolder", typeof(String)).ToString() + "\\";
			}
			else
			{
				localLGRDir = IniHelper.IniReader.LgrDir;
			}
			// One result per value, all 0 until a value fails; the caller reads them by the same
			// index as values.
			errors = new int[values.Length];
            for (int i = 0; i < values.Length; i++)
            {
                errors[i] = 0;
            }
            // Values are handled in array order. Each one opens, saves and closes its site's LGR
            // file separately, even when several target the same site.
            for (int i = 0; i < values.Length; i++)
            {
                LogWriter.LogInfo("IxrivioEventSource.WriteItems (handle: " + values[i].Handle + ", value: " + values[i].Value + ")");
                // Linear search for the item with the written handle. Every break inside this
                // block ends the search for the current value and moves on to the next one. A
                // handle with no item leaves its result 0 and writes nothing.
                foreach (ConfigBuilder.ItemData item in Items)
                {
                    if (null != item && item.handle == values[i].Handle)
                    {
                        LogWriter.LogInfo("IxrivioEventSource.WriteItems (found item)");
                        // Recovers the site, function and channel that Load used when it asked for
                        // this handle.
                        var details = siteHandles.GetDetails(item.handle);
                        //The following is dependent on the ConfigTemplate.XML containing a numeric value rather than 'Site123456'
                        var siteId = details.GetSiteID();
                        var type = details.GetFunction();
                        var channel = details.GetChannel();
                        // Same four-digit padding as Load, so site 12 opens 0012.lgr.
                        var siteIdPad = siteId.ToString().PadLeft(4, '0');

                        double setPointValue = 0.0;
                        bool enableAlarm = false;
                        object written = values[i].Value;
                        // Stays -1 unless the LGR switch sets it. It is the value the request item
                        // carries.
                        int rawValue = -1;
                        LogWriter.LogInfo("IxrivioEventSource.WriteItems (ID:" + siteId + ", channel:" + channel + ", type:" + type + ")");
                        // A threshold value is converted to double and refused above
                        // Int32.MaxValue, with the same error code used for read-only items. A
                        // value that cannot be converted throws out of WriteItems.
                        if (type == (int)HandleToSite.Function.HIGH ||
                              type == (int)HandleToSite.Function.LOW ||
                                type == (int)HandleToSite.Function.AOHIGH ||
                                    type == (int)HandleToSite.Function.AOLOW)
                        {
                            LogWriter.LogInfo("IxrivioEventSource.WriteItems (threshold)");
                            // Any numeric value is converted to a double, a float (VT_R4) too.
                            written = setPointValue = Convert.ToDouble(values[i].Value);
                            if (setPointValue > Int32.MaxValue)
                            {
                                errors[i] = unchecked((int)0x80070057);
                                LogWriter.LogWarning("The value being assigned is too large.");
                                // Leaves the search for this value: nothing is written and no
                                // request is made.
                                break;
                            }
                        }
                        else if (type == (int)HandleToSite.Function.HIGH_ENABLED ||
                                    type == (int)HandleToSite.Function.LOW_ENABLED ||
                                        type == (int)HandleToSite.Function.AOHIGH_ENABLED ||
                                            type == (int)HandleToSite.Function.AOLOW_ENABLED)
                        {
                            LogWriter.LogInfo("IxrivioEventSource.WriteItems (alarm enable)");
                            // Convert.ToBoolean accepts bools, numbers (non-zero is true) and the
                            // strings "True" and "False". Other input throws out of WriteItems.
                            written = enableAlarm = Convert.ToBoolean(values[i].Value);
                        }
                        // Value, alarm state and timestamp functions are read-only. A write to one
                        // is refused with an error code and the LGR file is not opened.
                        if (type == (int)HandleToSite.Function.CURRENT ||
                                type == (int)HandleToSite.Function.HIGH_CURRENT ||
                                    type == (int)HandleToSite.Function.LOW_CURRENT ||
                                        type == (int)HandleToSite.Function.AOCUR ||
                                            type == (int)HandleToSite.Function.AOHIGH_CURRENT ||
                                                type == (int)HandleToSite.Function.AOLOW_CURRENT ||
                                                    type == (int)HandleToSite.Function.TIMESTAMP_UNIX ||
                                                        type == (int)HandleToSite.Function.LASTREADTIME)
                        {
                            errors[i] = unchecked((int)0x80070057);
                            LogWriter.LogWarning("This item is read-only and cannot be written to.");
                            break;
                        }

                        JALVOLIO.LGR lgr = null;
                        // Opens the site's LGR with true as the second argument; a null result
                        // counts as not getting the write lock.
                        for (int attempt = 0; attempt < maxLgrOpenAttempts; attempt++)
                        {
                            lgr = JALVOLIO.LGR.Open(localLGRDir + siteIdPad + ".lgr", true);
                            if (null != lgr)
                            {
                                break;
                            }
                            // After the last failed try the loop ends with lgr still null, which
                            // the check below turns into E_FAIL.
                            if (attempt == maxLgrOpenAttempts - 1)
                            {
                                LogWriter.LogInfo("Failed to attain write lock on LGR after 5 attempts for LGR " + siteIdPad);
                                break;
                            }
                            // Sleeps only between tries. A locked file can hold up each value
                            // aimed at it for about 4 seconds.
                            System.Threading.Thread.Sleep(1000);
                        }
                        // E_FAIL for this value alone: the later values are still written, and
                        // the requests queued so far get their status.
                        if (null == lgr)
                        {
                            errors[i] = unchecked((int)0x80004005);
                            break;
                        }

                        try
                        {
                            LogWriter.LogInfo("IxrivioEventSource.WriteItems (LGR open)");
                            // Each branch changes the LGR object in memory, and the Save below
                            // writes it. Any exception, including a failed range check, is caught
                            // below, gives E_FAIL for this value and queues no request.
                            switch (lgr.DeviceType)
                            {
                                case Tellano.Device.CELLO4_PDA_LEVEL_METER_LGR:
                                case Tellano.Device.CELLO4_PDA_PULSE_METER_LGR:
                                case Tellano.Device.RETRIEVE_OLD_LGR:
                                case Tellano.Device.PLS_GSM_SATELLITE_LGR:
                                    LogWriter.LogInfo("IxrivioEventSource.WriteItems (Cello 4 family)");
                                    JALVOLIO.GPS.GPS_LGR cel4 = (JALVOLIO.GPS.GPS_LGR)lgr;
                                    // channel is a number from the handle details, so channel 3
                                    // changes Channels[2].
                                    JALVOLIO.GPS.GPS_Channel cel4Channel = cel4.Channels[channel - 1];
                                    if (type == (int)HandleToSite.Function.HIGH ||
                                            type == (int)HandleToSite.Function.LOW ||
                                                type == (int)HandleToSite.Function.AOHIGH ||
                                                    type == (int)HandleToSite.Function.AOLOW)
                                    {
                                        LogWriter.LogInfo("IxrivioEventSource.WriteItems (threshold - again)");
                                        // The engineering value is turned into the channel's raw
                                        // scale, which must lie between 0 and 65535. The check
                                        // comes before any field changes, so a refused value
                                        // leaves the channel as it was.
                                        rawValue = cel4Channel.GetRawValue(setPointValue);
                                        if (rawValue < 0 || rawValue > 65535)
                                        {
                                            throw new Exception("Cannot write engineering value " + setPointValue + " to GPS channel " + channel + " at site " + siteIdPad + ". Value outside range");
                                        }
                                        if (type == (int)HandleToSite.Function.HIGH ||
                                                type == (int)HandleToSite.Function.AOHIGH)
                                        {
                                            cel4Channel.HighThresholdEngineering = setPointValue;
                                        }
                                        else if (type == (int)HandleToSite.Function.LOW ||
                                                    type == (int)HandleToSite.Function.AOLOW)
                                        {
                                            cel4Channel.LowThresholdEngineering = setPointValue;
                                        }
                                    }
                                    else
                                    {
                                        // For an enable write the request item carries 1 or 0.
                                        rawValue = enableAlarm ? 1 : 0;
                                        LogWriter.LogInfo("IxrivioEventSource.WriteItems (enable - again)");
                                        if (type == (int)HandleToSite.Function.HIGH_ENABLED ||
                                                type == (int)HandleToSite.Function.AOHIGH_ENABLED)
                                        {
                                            cel4Channel.HighAlarmEnabled = enableAlarm;
                                        }
                                        else if (type == (int)HandleToSite.Function.LOW_ENABLED ||
                                                    type == (int)HandleToSite.Function.AOLOW_ENABLED)
                                        {
                                            cel4Channel.LowAlarmEnabled = enableAlarm;
                                        }
                                    }
                                    break;
                                case Tellano.Device.CELLO6_PACKEDROUTINE_NO_CALIBRATION_LGR:
                                case Tellano.Device.CELLO6_UNPACKEDROUTINE_LGR:
                                    LogWriter.LogInfo("IxrivioEventSource.WriteItems (Cello 6 family)");
                                    JALVOLIO.Cello6.C6_LGR cel6 = (JALVOLIO.Cello6.C6_LGR)lgr;
                                    // Here too the channel is a one-based index into Channels, and
                                    // below into Alarms.Channels as well.
                                    JALVOLIO.GPS.GPS_Channel cel6Channel = cel6.Channels[channel - 1];
                                    if (type == (int)HandleToSite.Function.HIGH ||
                                            type == (int)HandleToSite.Function.LOW ||
                                                type == (int)HandleToSite.Function.AOHIGH ||
                                                    type == (int)HandleToSite.Function.AOLOW)
                                    {
                                        LogWriter.LogInfo("IxrivioEventSource.WriteItems (threshold - again)");
                                        rawValue = cel6Channel.GetRawValue(setPointValue);
                                        if (rawValue < 0 || rawValue > 65535)
                                        {
                                            throw new Exception("Cannot write engineering value " + setPointValue + " to C6 channel " + channel + " at site " + siteIdPad);
                                        }

                                        // Reads the log rate and volume per pulse again. The raw
                                        // threshold is engineering value / volume per pulse / (60
                                        // / log rate), so 80 with 0.5 per pulse and log rate 15
                                        // gives 80 / 0.5 / 4 = 40. A null Installation throws here
                                        // and is caught as E_FAIL.
                                        int logRate = cel6.Installation.LogRate;
                                        // The channel's own installation record, as Load reads it.
                                        // Single throws unless exactly one matches; that exception
                                        // is caught below as E_FAIL.
                                        double volPerPulse = cel6.Installation.Channels.Single(ch => ch.ChannelIndex + 1 == channel).VolumePerPulse;
                                        if (type == (int)HandleToSite.Function.HIGH
                                            || type == (int)HandleToSite.Function.AOHIGH)
                                        {
                                            // Rounded to the nearest whole number and cast to
                                            // ushort. The engineering value is stored on the
                                            // channel and the raw value in the alarm table.
                                            ushort highRaw = (ushort)Math.Round(setPointValue / volPerPulse / (60d / logRate));
                                            cel6Channel.HighThresholdEngineering = setPointValue;
                                            cel6.Alarms.Channels[channel - 1].HighThreshold = highRaw;
                                        }
                                        else if (type == (int)HandleToSite.Function.LOW
                                                    || type == (int)HandleToSite.Function.AOLOW)
                                        {
                                            ushort lowRaw = (ushort)Math.Round(setPointValue / volPerPulse / (60d / logRate));
                                            cel6Channel.LowThresholdEngineering = setPointValue;
                                            cel6.Alarms.Channels[channel - 1].LowThreshold = lowRaw;
                                        }
                                        // Commits the alarm table changes before the LGR Save. It
                                        // is called only for threshold writes, not for enable
                                        // writes.
                                        cel6.Alarms.Commit();
                                    }
                                    else
                                    {
                                        rawValue = enableAlarm ? 1 : 0;
                                        LogWriter.LogInfo("IxrivioEventSource.WriteItems (enable - again)");
                                        if (type == (int)HandleToSite.Function.HIGH_ENABLED ||
                                                type == (int)HandleToSite.Function.AOHIGH_ENABLED)
                                        {
                                            cel6Channel.HighAlarmEnabled = enableAlarm;
                                        }
                                        else if (type == (int)HandleToSite.Function.LOW_ENABLED ||
                                                    type == (int)HandleToSite.Function.AOLOW_ENABLED)
                                        {
                                            cel6Channel.LowAlarmEnabled = enableAlarm;
                                        }
                                    }
                                    break;
                                case Tellano.Device.NEWLOG_4_LGR:
                                    // New Newlog 4
                                    LogWriter.LogInfo("IxrivioEventSource.WriteItems (Newlog 4 family)");
                                    JALVOLIO.TELVOTRO.TELVOTRO_LGR nl4LGR = (JALVOLIO.TELVOTRO.TELVOTRO_LGR)lgr;
                                    // Channel 2 changes AnalogInput[1]. A null entry throws on
                                    // first use and is caught as E_FAIL.
                                    JALVOLIO.TELVOTRO.TELVOTRO_AnalogInputTable analogInput = nl4LGR.AnalogInput[channel - 1];
                                    if (type == (int)HandleToSite.Function.HIGH ||
                                            type == (int)HandleToSite.Function.LOW ||
                                                type == (int)HandleToSite.Function.AOHIGH ||
                                                    type == (int)HandleToSite.Function.AOLOW)
                                    {
                                        LogWriter.LogInfo("IxrivioEventSource.WriteItems (threshold - again)");
                                        // The raw form is checked before any field changes, so a
                                        // refused value leaves the table as it was.
                                        rawValue = analogInput.ToRaw(setPointValue);
                                        // The raw form of a TELVOTRO threshold must fit in a byte, 0 to
                                        // 255.
                                        if (rawValue < 0 || rawValue > 255)
                                        {
                                            throw new Exception("Cannot write engineering value " + setPointValue + " to TELVOTRO channel " + channel + " at site " + siteIdPad);
                                        }
                                        if (type == (int)HandleToSite.Function.HIGH
                                            || type == (int)HandleToSite.Function.AOHIGH)
                                        {
                                            analogInput.AlarmLevelHigh = setPointValue;
                                        }
                                        else if (type == (int)HandleToSite.Function.LOW
                                                    || type == (int)HandleToSite.Function.AOLOW)
                                        {
                                            analogInput.AlarmLevelLow = setPointValue;
                                        }
                                    }
                                    else
                                    {
                                        rawValue = enableAlarm ? 1 : 0;
                                        LogWriter.LogInfo("IxrivioEventSource.WriteItems (enable - again)");
                                        if (type == (int)HandleToSite.Function.HIGH_ENABLED ||
                                                type == (int)HandleToSite.Function.AOHIGH_ENABLED)
                                        {
                                            // Enable writes set both the mask flag and the
                                            // dial-out flag, matching Load, which shows an alarm
                                            // as enabled only when both are set.
                                            analogInput.AlarmMask.AlarmHigh = enableAlarm;
                                            analogInput.AlarmDialout.AlarmHigh = enableAlarm;
                                        }
                                        else if (type == (int)HandleToSite.Function.LOW_ENABLED ||
                                                    type == (int)HandleToSite.Function.AOLOW_ENABLED)
                                        {
                                            analogInput.AlarmMask.AlarmLow = enableAlarm;
                                            analogInput.AlarmDialout.AlarmLow = enableAlarm;
                                        }
                                    }
                                    break;
                            }

                            // The file is saved and closed before any request is queued, so a
                            // failed save gives E_FAIL and no request.
                            lgr.Save();
                            lgr.Close();
                        }
                        catch (Exception e)
                        {
                            // Closes the file and marks only this value as failed; the remaining
                            // values in the batch are still handled.
                            LogWriter.LogException("Unable to write value to logger channel", e);
                            lgr.Close();
                            errors[i] = unchecked((int)0x80004005);
                            break;
                        }

                        // The loop below looks for a request already made in this call for the
                        // same channel and site, using the same key string as the Add further
                        // down.
                        int reqIdFound = -1; // Set to -1 as a default
                        bool reqIdAlreadyDone = false;
                        foreach(KeyValuePair<string, int> reqInt in requestIdsToSend)
                        {
                            if (reqInt.Key.Equals(channel.ToString() + siteId.ToString()))
                            {
                                reqIdFound = reqInt.Value;
                                reqIdAlreadyDone = true;
                                break;
                            }
                        }
                        // The first write to a site and channel in this call creates the request,
                        // with the current UTC time and the LGR's device type name; later writes
                        // reuse its id.
                        if (!reqIdAlreadyDone)
                        {
                            LogWriter.LogInfo("IxrivioEventSource.WriteItems (inserting request)");
                            string siteIdStr = siteId.ToString();
                            string channelIdAsStr = channel.ToString();
                            DateTime currentDateTime = DateTime.UtcNow;
                            var deviceType = lgr.DeviceType.ToString();
                            // The returned id is stored so later values with the same key attach
                            // to this request.
                            reqIdFound = InsertNewRequest(siteIdStr, channelIdAsStr, currentDateTime, deviceType);
                            requestIdsToSend.Add(channel.ToString() + siteId.ToString(), reqIdFound);
                        }
                        // Function codes above 9 are sent reduced by 9 and others are sent as they
                        // are, so 12 goes out as "3" and 4 as "4". rawValue is the converted
                        // threshold, or 1 or 0 for an enable.
                        InsertNewRequestItem(channel.ToString(), type > 9 ? (type - 9).ToString() : type.ToString(), reqIdFound, rawValue);

                        // The value goes to the host only after the file is saved and the request
                        // item is queued.
                        UpdateItem(item.handle, written, AppPlugin.cbSetItemValue);

                        lgr.Close();
                        LogWriter.LogInfo("Site " + siteIdPad + ", channel " + channel + " value successfully updated to " + item.Value);
                        // Stops the search for this value; the next value starts a new search of
                        // Items.
                        break;
                    }
                }
            }
            // Update the status of all requests sent.
            foreach (KeyValuePair<string, int> reqInt in requestIdsToSend)
            {
                UpdateRequestStatus(reqInt.Value, 1);
            }


            // Always 0; callers learn about failures only through errors.
            return 0;
        }

        /// <summary>
        /// Sets the value and a UTC timestamp on the first item with this handle and reports it to
        /// the host through cbSetItemValue. A handle with no item does nothing. WriteItems calls it
        /// after a successful write.
        /// </summary>
        internal void UpdateItem(int handle, object value, SetItemValue cbSetItemValue)
        {
            LogWriter.LogInfo("IxrivioEventSource.UpdateItem  " + handle + " val: " + value);
            foreach (ConfigBuilder.ItemData item in Items)
            {
                if (item != null && item.handle == handle)
                {
                    // Compared before the value is replaced. Equals is called on the new value, so
                    // a boxed double never equals a stored float or int of the same amount.
                    bool changed = !value.Equals(item.Value);
                    item.Value = value;
                    item.Timestamp = DateTime.UtcNow;
                    // A changed alarm state is a state change of its source's condition.
                    if (changed && item.AESource != null)
                    {
                        // Only the first registered alarm and event server is told, with the
                        // source's first condition; with no server registered, nothing is sent.
                        AlarmEventServer server = AppPlugin.AEServers.GetAll().FirstOrDefault();
                        if (server != null)
                            server.HandleConditionStateChange(item.AESource, item.Timestamp, item.AESource.Conditions[0], string.Empty, AlarmEventServer.GetAttributeValues(item.AESource));
                    }
                    // The value held in memory changes even during shutdown; only the host
                    // callback is skipped.
                    if (!AppPlugin.Shutdown)
                    {
                        cbSetItemValue(item.handle, item.Value, (short)item.Quality, item.Timestamp);
                    }
                    LogWriter.LogInfo("IxrivioEventSource.UpdateItem updated " + item.name);
                    // Stops at the first match, so a later item with the same handle is never
                    // updated.
                    break;
                }
            }
        }

        #endregion Internal Methods

        #region Private Methods

        /// <summary>
        /// Default value for a CLR type, used by CreateServerItems for items without a value: zero
        /// of the numeric type, false, an empty string, DateTime.MinValue, TimeSpan.Zero, a new
        /// object or an empty XmlQualifiedName. Any other type gives null, so such an item is added
        /// with a null value.
        /// </summary>
        private object CreateObject(Type typ)
        {
            LogWriter.LogInfo("IxrivioEventSource.CreateObject typ " + typ);
            if (typ == typeof(object)) return new object();
            if (typ == typeof(SByte)) return (SByte)0;
            if (typ == typeof(Byte)) return (Byte)0;
            if (typ == typeof(Int16)) return (Int16)0;
            if (typ == typeof(UInt16)) return (UInt16)0;
            if (typ == typeof(Int32)) return (Int32)0;
            if (typ == typeof(UInt32)) return (UInt32)0;
            if (typ == typeof(Int64)) return (Int64)0;
            if (typ == typeof(UInt64)) return (UInt64)0;
            if (typ == typeof(Single)) return (Single)0;
            if (typ == typeof(Double)) return (Double)0;
            if (typ == typeof(Decimal)) return Decimal.Zero;
            if (typ == typeof(DateTime)) return DateTime.MinValue;
            if (typ == typeof(TimeSpan)) return TimeSpan.Zero;
            if (typ == typeof(Boolean)) return (Boolean)false;
            if (typ == typeof(String)) return String.Empty;
            if (typ == typeof(XmlQualifiedName)) return new XmlQualifiedName();
            return null;
        }

        #endregion Private Methods

        #region Private Structs

        /// <summary>
        /// Groups a site id, a channel and a last read date. Site and channel are fixed at
        /// construction and only the date can change; because this is a struct, a change made
        /// through a copy does not reach the original.
        /// </summary>
        private struct CurFileDatum
        {

            #region Private Fields

            private string _siteId;

            private string _channel;

            private DateTime _lastReadDate;

            #endregion Private Fields

            #region Public Constructors
            public CurFileDatum(string siteId, string channel, DateTime lastReadDate)
            {
                _siteId = siteId;
                _channel = channel;
                _lastReadDate = lastReadDate;
            }

            #endregion Public Constructors

            #region Public Properties

            public string SiteId { get { return _siteId; } }

            public string Channel { get { return _channel; } }

            public DateTime LastReadDate { get { return _lastReadDate; } set { this._lastReadDate = value; } }

            #endregion Public Properties
        }

        #endregion Private Structs

        #region C6 alarm channel class
        /// <summary>
        /// Engineering-unit thresholds that Load computes for each alarm channel of a C6_LGR file
        /// and then uses for the threshold items.
        /// </summary>
        private class C6AlarmChannel
        {
            public double HighThreshold { get; set; }

            public double LowThreshold { get; set; }
        }
        #endregion
    }
}
