/*
 * Serves items whose values come from site and channel readings, and can also copy those readings
 * into a database. CreateServerItems loads configuration, builds the shared IxrivioEventSource
 * around siteHandles and creates the items. It then starts RefreshThread, which sleeps, polls
 * every site/channel pair and pushes the newest value, a timestamp and high/low flags to that
 * pair's item handles. Readings come either from a cloud query or from local DAT and LGR files. In
 * database mode the thread also inserts new records and keeps how far each pair has been read in
 * LastReadRefs.txt. ShutdownSignal and the static StopThread event coordinate the thread's exit,
 * and LogFileUpdate prunes old daily log files.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Collections;
using System.Diagnostics;
using System.Text;
using Tellano;
using Tellano.IxrivioOPC.IxrivioConnection;
using JALVOLIO;
using JALVOLIO.GPS;
using System.Collections.ObjectModel;
using Tms = global::tellano.timeSeriesData;
using DatFileReader = global::tellano.IXRIVIO.DatFileReader;
using IniHelper;
using IxrivioLogManager;
using GPS = JALVOLIO.GPS;
using TELVOTRO = JALVOLIO.TELVOTRO;
using Cello6 = JALVOLIO.Cello6;

namespace QuaveTo
{
    public class AppPlugin : GenericServer
    {
        /// <summary>
        /// Null except while ShutdownSignal is waiting; the refresh thread sets it at the end of a
        /// pass when it finds it non-null.
        /// </summary>
        static System.Threading.ManualResetEvent StopThread = null;        
        /// <summary>
        /// Map from (site, channel, function) to item handle, shared by the event source that fills
        /// it and the refresh thread that reads it for each pair.
        /// </summary>
        static HandleToSite siteHandles = new HandleToSite();
        /// <summary>
        /// Started once, at the end of CreateServerItems.
        /// </summary>
        private static System.Threading.Thread refreshThread;
        /// <summary>
        /// Set only by ShutdownSignal; the refresh thread reads it before item updates and at the
        /// end of each pass.
        /// </summary>
        private static bool shutdown = false;

        /// <summary>
        /// One entry of LastReadRefs.txt: a site id, a channel and the time up to which that pair's
        /// data has been written to the database; the time can be advanced in place after an
        /// insert.
        /// </summary>
        private class CurFileDatum
        {
            private string _siteId;
            private string _channel;
            private DateTime _lastReadDate;

            public CurFileDatum(string siteId, string channel, DateTime lastReadDate)
            {
                _siteId = siteId;
                _channel = channel;
                _lastReadDate = lastReadDate;
            }

            public string SiteId { get { return _siteId; } }
            public string Channel { get { return _channel; } }
            public DateTime LastReadDate { get { return _lastReadDate; } set { _lastReadDate = value; } }
        }

        /// <summary>
        /// Null until CreateServerItems runs, so CreateEventServer, WriteItems and the refresh
        /// thread all depend on that call having completed.
        /// </summary>
        internal static IxrivioEventSource IxrivioEventSource { get; private set; }

        /// <summary>The alarm and event servers the host has created and not yet removed.</summary>
        public static readonly ServerList AEServers = new ServerList();

        /// <summary>
        /// Every access locks the inner list; GetAll returns a copy, so callers can walk it while
        /// other threads add or remove servers.
        /// </summary>
        public class ServerList
        {
            readonly List<AlarmEventServer> servers = new List<AlarmEventServer>();

            public void Add(AlarmEventServer server)
            {
                lock (servers) servers.Add(server);
            }

            public void Remove(AlarmEventServer server)
            {
                lock (servers) servers.Remove(server);
            }

            public AlarmEventServer[] GetAll()
            {
                lock (servers) return servers.ToArray();
            }
        }

        /// <summary>
        /// A new alarm and event server, registered in AEServers; the shared definitions and the
        /// area tree of the items are made before the first one. Null when the server cannot be
        /// made.
        /// </summary>
        public AlarmEventServer CreateEventServer()
        {
            LogWriter.LogInfo("AppPlugin.CreateEventServer");
            // Locking on AEServers serialises creation, so two concurrent calls cannot both see
            // the null root and set up the shared definitions twice. This lock is a different
            // object from the list lock used by Add, so nesting them cannot deadlock.
            lock (AEServers)
            {
                // A null RootEventArea marks the first creation. The shared definitions are set up
                // first, and then the event source's area tree is built under that root.
                if (AlarmEventServer.RootEventArea == null)
                {
                    AlarmEventServer.InitStaticDefs(this, '.');
                    IxrivioEventSource.BuildAreaTree(AlarmEventServer.RootEventArea);
                }
                // When Create returns null, nothing is registered and the null goes back to the
                // caller.
                AlarmEventServer server = AlarmEventServer.Create();
                if (server != null)
                    AEServers.Add(server);
                return server;
            }
        }

        public static bool Shutdown
        {
            get { return shutdown; }
        }

        /// <summary>
        /// Returns 0 on success. Any exception is logged and rethrown to the host, and the steps
        /// after the failing one, including the thread start, do not run.
        /// </summary>
        public int CreateServerItems( string cmdParams )
        {
            LogWriter.LogInfo("AppPlugin.CreateServerItems cmdParams " + cmdParams);
            LogWriter.LogInfo("AppPlugin.CreateServerItems newversion 3");
            try
            {
                LogWriter.LogInfo("IniReader.Load");
                ConfigurationManager.Configuration.CheckConfigFileFields();
                IniReader.Load();

		        LogWriter.LogInfo("IxrivioEventSource()");
                // The event source receives siteHandles, the same map the refresh thread later
                // uses to find item handles.
                IxrivioEventSource = new IxrivioEventSource(siteHandles);
                
                LogWriter.LogInfo("IxrivioEventSource.Load()");
                IxrivioEventSource.Load();

                LogWriter.LogInfo("IxrivioEventSource.CreateServerItems()");
                // Items are created through cbAddItem. Handles must exist before the refresh
                // thread starts looking them up, so this comes before the thread start.
                IxrivioEventSource.CreateServerItems(cbAddItem);

                //Thread used to update the values when server is connected
                refreshThread = new System.Threading.Thread(RefreshThread);
                // The thread is started last, after the event source is loaded and its items
                // exist.
                refreshThread.Name = "Item Update/Simulation";
                refreshThread.Priority = System.Threading.ThreadPriority.AboveNormal;
                refreshThread.Start();
            }
            catch (Exception exc)
            {
                LogWriter.LogException("AppPlugin.CreateServerItems", exc);
                throw;
            }  
         
            return 0;
        }

        /// <summary>
        /// Sets the flag, then creates StopThread and blocks for up to 5000 ms until the refresh
        /// thread sets it. The refresh thread only looks at the event after a full sleep and a full
        /// pass, so the wait can time out. The event is closed and the field nulled either way; the
        /// thread then stops on the shutdown flag instead.
        /// </summary>
        public void ShutdownSignal()
        {
            LogWriter.LogInfo("AppPlugin.ShutdownSignal");
            shutdown = true;

            StopThread = new System.Threading.ManualResetEvent(false);
            // The second argument asks WaitOne to exit the synchronization context while it waits.
            StopThread.WaitOne(5000, true);
            StopThread.Close();
            StopThread = null;
        }

        public int WriteItems( DeviceItemValue[] values, out int[] errors )
        {
            // WriteItems only logs and forwards to the event source, which fills errors and
            // supplies the return value.
            LogWriter.LogInfo("AppPlugin.WriteItems values " + values);
            return IxrivioEventSource.WriteItems(values, out errors);
        }

        public int RefreshItems( int[] appHandles )
        {
            // RefreshItems logs the call, does no refresh work and always returns 0.
            LogWriter.LogInfo("AppPlugin.RefreshItems values " + appHandles);
            return 0;
        }

        /// <summary>
        /// Keeps only the files in CurrentDirectory\logs whose full path is one of the daysToKeep
        /// daily names, counting back from now, and deletes every other file there. For example,
        /// LogFileDays = 3 keeps the files for today, yesterday and the day before. If the value is
        /// 0 or negative, the keep list stays empty and every file in the directory is deleted.
        /// </summary>
        private void LogFileUpdate(DateTime now)
        {
            LogWriter.LogInfo("LogFileUpdate()");

            string directory = ConfigurationManager.Configuration.CurrentDirectory + @"\logs\";
            int daysToKeep = 0;

            // A value that is not an integer means nothing is deleted.
            if(!int.TryParse(ConfigurationManager.Configuration.LogFileDays, out daysToKeep))
            {
                LogWriter.LogWarning("ServerAdapt.LogFileUpdate - Cannot delete old log files. The value in the configuration file is invalid.");
                return;
            }

            List<string> keepFiles = new List<string>();

            for (int i = 0; i < daysToKeep; i++)
            {
                // Builds the name as dd.MM.yyyy.log with zero padding, prefixed by the full
                // directory path, so it can match the paths that Directory.GetFiles returns.
                string newFile = directory + now.Day.ToString().PadLeft(2, '0') + "." + now.Month.ToString().PadLeft(2, '0') + "." + now.Year.ToString().PadLeft(4, '0') + ".log";

                keepFiles.Add(newFile);

                // Each iteration moves back one calendar day; only now's date part reaches the
                // file name.
                now = now.AddDays(-1);
            }

            string[] logFiles = new string[] { };

            try
            {
                // An access or missing-directory error ends pruning with nothing deleted. Other
                // exceptions from GetFiles are not caught here.
                logFiles = Directory.GetFiles(directory);
            }
            catch (UnauthorizedAccessException exc)
            {
                LogWriter.LogException("ServerAdapt.LogFileUpdate - Cannot read log files. Unable to access files at directory: " + directory, exc);
                return;
            }
            catch (DirectoryNotFoundException exc)
            {
                LogWriter.LogException("ServerAdapt.LogFileUpdate - Log file directory: " + directory + " could not be found.", exc);
                return;
            }

            foreach (string logFile in logFiles)
            {
                // List.Contains is an exact, case-sensitive string comparison, so a file whose
                // path differs in case or form is deleted.
                if (!keepFiles.Contains(logFile))
                {
                    try
                    {
                        // The first access failure stops the loop, leaving the rest of the files
                        // in place; other delete exceptions are not caught here.
                        File.Delete(logFile);
                    }
                    catch(UnauthorizedAccessException exc)
                    {
                        LogWriter.LogException("ServerAdapt.LogFileUpdate - Cannot delete log files. Unable to access files at directory: " + directory, exc);
                        break;
                    }

                }
            }
         }

        /// <summary>
        /// Configuration is read once on entry, so changes to the refresh rate, database mode or
        /// timestamp format only apply after the thread restarts. Each pass sleeps first, then
        /// handles every site/channel pair, prunes logs on a new day and checks for shutdown.
        /// </summary>
        private void RefreshThread()
        {
                LogWriter.LogInfo("ServerAdapt.RefreshThread");

                string currentDirectory = ConfigurationManager.Configuration.CurrentDirectory;
                int refreshRate = ConfigurationManager.Configuration.RefreshRate;
                bool writeToDatabase = ConfigurationManager.Configuration.WriteToDatabase;
                string timeStampFormat = ConfigurationManager.Configuration.TimeStampFormat;
                //Note: Use TimeStampFormat to set string format that the Timestamp will be output in.
            
                LogWriter.LogInfo("ServerAdapt.RefreshThread: Setup");

                string refFileName = "LastReadRefs.txt";
                string refFilePath = currentDirectory + @"\" + refFileName;
                // In DAT mode, a pair whose DAT header strategy is in this list is skipped before
                // its data is read. On the Cloud path the strategy stays -1, so the list never
                // matches there.
                int[] strategiesToSkip = new int[] { 17, 18, 20, 24, 26, 33 }; // The logic to insert data isn't the same for all strategies. To start with, only the ones we know we can handle for sure will be considered.
            
                Stopwatch insertTimer = new Stopwatch();
                Stopwatch passTimer = new Stopwatch();

                // Reused across pairs and cleared before each rewrite of the refs file.
                StringBuilder curFileBuilder = new StringBuilder();

                LogWriter.LogInfo("ServerAdapt.RefreshThread: Initial log file update");

                // The day of the last pruning; compared with the current date after every pass.
                DateTime lastDate = DateTime.Now.Date;

                LogFileUpdate(lastDate);
            
                while(true)
                {
                    // Sleeping at the top means the first values appear only after one full
                    // refreshRate interval, in milliseconds.
                    System.Threading.Thread.Sleep(refreshRate);

                    LogWriter.LogInfo("ServerAdapt.RefreshThread: Wake up");

                    passTimer.Reset();
                    passTimer.Start();
                    
                    // Rebuilt from LastReadRefs.txt on every pass. When writeToDatabase is false
                    // it stays empty, so every pair starts from the 1970 default.
                    IList<CurFileDatum> curFileData = new List<CurFileDatum>();

                    //Get site/channel data and system data from the IXRIVIO connection
                    LogWriter.LogInfo("ServerAdapt.RefreshThread: Get site/channel data");
                    // Each entry is read as [0] site id and [1] channel, both numeric strings.
                    ReadOnlyCollection<string[]> siteChannelData = IxrivioEventSource.GetSiteChannelData();
                    string IxrivioType = ConfigurationManager.Configuration.IxrivioType;

                    // Starts empty; only the Cloud path fills it and only the Cloud path reads it.
                    ReadOnlyCollection<IxrivioAlarm> alarms = new ReadOnlyCollection<IxrivioAlarm>(new List<IxrivioAlarm>());

                    if (IxrivioType == "Cloud")
                    {
                        LogWriter.LogInfo("ServerAdapt.RefreshThread: Get alarms from UC");
                        // Alarms are fetched from 1970 onward on every pass and then filtered per
                        // pair below.
                        alarms = IxrivioEventSource.GetAlarms(new DateTime(1970, 1, 1));
                    }

                    if (writeToDatabase)
                    {
                        //Load cur file
                        LogWriter.LogInfo("ServerAdapt.RefreshThread: Load LastReadRefs.txt");

                        // A missing file means no stored progress, so every pair reads from the
                        // default start time.
                        if (File.Exists(refFilePath))
                        {
                            using (StreamReader reader = File.OpenText(refFilePath))
                            {
                                string line = string.Empty;

                                while ((line = reader.ReadLine()) != null)
                                {
                                    // Each line is site_channel_yyyyMMddHHmmss, the layout written
                                    // at the end of a pass; the stamp is cut by fixed offsets, so
                                    // it must have at least 14 digits.
                                    string[] lineSegments = line.Split('_');
                                    string stamp = lineSegments[2];

                                    // The rebuilt time keeps only whole seconds, because that is
                                    // all the stored stamp contains.
                                    CurFileDatum currentLine = new CurFileDatum(lineSegments[0], lineSegments[1],new DateTime(
                                        int.Parse(stamp.Substring(0, 4)),
                                        int.Parse(stamp.Substring(4, 2)),
                                        int.Parse(stamp.Substring(6, 2)),
                                        int.Parse(stamp.Substring(8, 2)),
                                        int.Parse(stamp.Substring(10, 2)),
                                        int.Parse(stamp.Substring(12, 2))
                                        ));

                                    curFileData.Add(currentLine);
                                }
                            }
                        }
                    }

                    //foreach ixrivio & channel pair
                    foreach (String[] siteData in siteChannelData)
                    {
                        LogWriter.LogInfo("ServerAdapt.RefreshThread: Check data " + siteData);

                        //Site data pieces
                        string siteId = siteData[0];
                        uint iSiteId = Convert.ToUInt32(siteId);
                        // Padding feeds the file names: site "12" with channel "3" becomes "0012"
                        // and "03", giving 0012.lgr and 0012_03.dat.
                        string siteIdPadded = siteId.PadLeft(4, '0');

                        string channel = siteData[1];
                        int iChannel = Convert.ToInt32(channel);
                        string channelPadded = channel.PadLeft(2, '0');

                        //Item handles
                        int sensorValueItem = siteHandles.GetHandle(iSiteId, iChannel, (int)HandleToSite.Function.CURRENT);
                        int inputHighItem = siteHandles.GetHandle(iSiteId, iChannel, (int)HandleToSite.Function.HIGH_CURRENT);
                        int inputLowItem = siteHandles.GetHandle(iSiteId, iChannel, (int)HandleToSite.Function.LOW_CURRENT);
                        int timeStampItem = siteHandles.GetHandle(iSiteId, iChannel, (int)HandleToSite.Function.TIMESTAMP_UNIX);
                        int sensorValueItem2 = siteHandles.GetHandle(iSiteId, iChannel, (int)HandleToSite.Function.AOCUR);
                        int inputHighItem2 = siteHandles.GetHandle(iSiteId, iChannel, (int)HandleToSite.Function.AOHIGH_CURRENT);
                        int inputLowItem2 = siteHandles.GetHandle(iSiteId, iChannel, (int)HandleToSite.Function.AOLOW_CURRENT);
                        int timeStampItem2 = siteHandles.GetHandle(iSiteId, iChannel, (int)HandleToSite.Function.LASTREADTIME);

                        // Stays 0 when no record is processed, and otherwise ends holding the
                        // value of the last record in the loop below.
                        double reading = 0; // Seed for no data
                        // The upper bound of the cloud query. In DAT mode it is replaced by the
                        // file's last read time, and it is the time shown in the timestamp items.
                        DateTime readingTime = DateTime.UtcNow;

                        bool isHigh = false;
                        bool isLow = false;

                        //This is the date that determines what data we're going to grab
                        DateTime lastReadTime = new DateTime(1970, 1, 1, 0, 0, 0);
                        
                        //Current file indexer for updating LastReadRef.txt
                        int curFileIndex = -1;

                        LogWriter.LogInfo("ServerAdapt.RefreshThread: Check LastReadRefs.txt data");

                        //Find ixrivio and channel matches in cur file data
                        for(int i = 0; i < curFileData.Count;i++)
                        {
                            if(siteId.Equals(curFileData[i].SiteId) && channel.Equals(curFileData[i].Channel))
                            {
                                //Add this millisecond - database insert will throw error for primary key violation when trying to reinsert last read date, even if the table isn't key'd on...
                                lastReadTime = curFileData[i].LastReadDate.AddMilliseconds(1);
                                // Remembers which entry to advance after a successful insert, so
                                // no duplicate entry is appended.
                                curFileIndex = i;
                                break;
                            }
                        }

                        Tms.DataRecordCollection lastDataRecord = new Tms.DataRecordCollection();
                        string siteName = string.Empty;
                        int ixrivioStrategy = -1;

                        if (IxrivioType == "Cloud")
                        {
                            LogWriter.LogInfo("ServerAdapt.RefreshThread: Get data from UC");
                            // Asks for "Mean" values between the stored start and now.
                            ReadOnlyCollection<IxrivioDataPoint> data = IxrivioEventSource.GetData(siteId, channel, "Mean", lastReadTime, readingTime);

                            if (writeToDatabase)
                            {
                                LogWriter.LogInfo("ServerAdapt.RefreshThread: Convert to DRC");
                                // In database mode every returned point becomes a record, and
                                // readingTime ends as the timestamp of the last point in the
                                // returned order.
                                foreach (IxrivioDataPoint point in data)
                                {
                                    lastDataRecord.Add(new Tms.DataRecord(point.Timestamp, point.Value));
                                    readingTime = point.Timestamp;
                                }
                            }
                            else
                            {
                                // Without the database, only the last returned point is kept, for
                                // the live item value.
                                if (data.Count > 0)
                                {
                                    LogWriter.LogInfo("ServerAdapt.RefreshThread: Convert last point to DRC");
                                    IxrivioDataPoint point = data.Last();
                                    lastDataRecord.Add(new Tms.DataRecord(point.Timestamp, point.Value));
                                    readingTime = point.Timestamp;
                                }
                                else
                                {
                                    LogWriter.LogInfo("ServerAdapt.RefreshThread: No data found- do nothing");
                                }
                            }

                            // This only logs; the alarm flags below are still worked out and
                            // pushed.
                            if (lastDataRecord.Count == 0)
                            {
                                //Most probably no new data, no need to insert
                                LogWriter.LogInfo("No new data for site " + siteIdPadded + ", channel " + channelPadded);
                            }

                            LogWriter.LogInfo("ServerAdapt.RefreshThread: Checking alarms");
                            // Alarms are matched on id and channel compared as strings and sorted
                            // newest first. The loop stops at the newest alarm whose description
                            // contains "low", "high" or "ok", tested in that order, and older
                            // alarms are ignored. For example, a newest "Level OK" above an older
                            // "High level" leaves both flags false.
                            var currentAlarms = alarms.Where(alarm => alarm.IxrivioId.ToString().Equals(siteId) && alarm.Channel.ToString().Equals(channel)).OrderByDescending(alarm => alarm.AlarmTime).ToList();
                            if(currentAlarms.Count > 0)
                            {
                                foreach (IxrivioAlarm alarm in currentAlarms)
                                {
                                    string alarmDescLower = alarm.Description.ToLower();
                                    if(alarmDescLower.Contains("low"))
                                    {
                                        isLow = true;
                                        break;
                                    }
                                    else if(alarmDescLower.Contains("high"))
                                    {
                                        isHigh = true;
                                        break;
                                    }
                                    else if(alarmDescLower.Contains("ok"))
                                    {
                                        break;
                                    }
                                }
                            }
                        }
                        else
                        {
                            //Get the location of the .dat and .lgr files
                            LogWriter.LogInfo("ServerAdapt.RefreshThread: Load DAT/LGR directories");

                            string datDir = "";
                            string lgrDir = "";

                            // Directories come from configuration for "IXRIVIO" and from IniReader
                            // for "Local". Any other type leaves both empty, so the bare file
                            // names below are used as paths.
                            if (IxrivioType == "IXRIVIO")
                            {
                                datDir = ConfigurationManager.Configuration.IxrivioDataLocation + @"\";
                                lgrDir = ConfigurationManager.Configuration.JalvoLioLocation + @"\";
                            }
                            else if (IxrivioType == "Local")
                            {
                                datDir = IniReader.DatDir;
                                lgrDir = IniReader.LgrDir;
                            }

                            LogWriter.LogInfo("ServerAdapt.RefreshThread: DAT folder: " + datDir
                                + "   LGR folder: " + lgrDir);

                            LogWriter.LogInfo("ServerAdapt.RefreshThread: Processing ID:" + siteId + " channel:" + channel);

                            LogWriter.LogInfo("ServerAdapt.RefreshThread: Get LGR handle");

                            LGR lgr;

                            try
                            {
                                // A null result is treated like an exception; either way the pair
                                // is skipped for this pass.
                                lgr = LGR.Open(lgrDir + siteIdPadded + ".lgr", false);

                                if (lgr == null)
                                {
                                    throw new Exception("ServerAdapt.RefreshThread: Could not find LGR file for site " + siteIdPadded + ", channel " + channelPadded + " file: \"" + lgrDir + siteIdPadded + ".lgr\"");
                                }
                            }
                            catch (Exception exc)
                            {
                                LogWriter.LogException("ServerAdapt.RefreshThread: There was an error locating/opening the LGR file for site " + siteIdPadded, exc);
                                continue;
                            }

                            LogWriter.LogInfo("ServerAdapt.RefreshThread: Get DAT handle");

                            DatFileReader datReader;

                            //Some strategies need to be skipped (should be a unified way of inserting the data).
                            try
                            {
                                string datLocation = datDir + siteIdPadded + "_" + channelPadded + ".dat";

                                //Get the strategy
                                ixrivioStrategy = (int)DatFileReader.ReadHeader(datLocation).Strategy;

                                if (strategiesToSkip.Contains(ixrivioStrategy)) //Only for strategies that we know need special care (since the logic wasn't written yet
                                {
                                    throw new Exception("ServerAdapt.RefreshThread: Ignoring DAT file with non-uniform strategy for site " + siteIdPadded + ", channel " + channelPadded);
                                }

                                datReader = new DatFileReader(datLocation);

                                if (datReader == null)
                                {
                                    throw new Exception("ServerAdapt.RefreshThread: Could not find DAT file for site " + siteIdPadded + ", channel " + channelPadded);
                                }
                            }
                            catch (Exception exc)
                            {
                                LogWriter.LogException("ServerAdapt.RefreshThread: There was an error locating/opening the DAT file for site " + siteIdPadded + ", channel " + channelPadded, exc);
                                // The LGR is closed on every path that leaves this pair early, and
                                // once more at the end of the branch.
                                lgr.Close();
                                continue; // Skip this device
                            }

                            try
                            {
                                LogWriter.LogInfo("ServerAdapt.RefreshThread: Get last read time");
                                //Grab the latest data
                                readingTime = datReader.Contents.GetLastReadTime();

                                LogWriter.LogInfo("ServerAdapt.RefreshThread: Get handle on the data");
                                if (writeToDatabase)
                                {
                                    // Database mode reads from the stored start time up to the
                                    // file's last read time. Otherwise the range is the single
                                    // instant readingTime, which yields just the newest record.
                                    lastDataRecord = datReader.Contents.GetData(lastReadTime, readingTime);
                                }
                                else
                                {
                                    lastDataRecord = datReader.Contents.GetData(readingTime, readingTime);
                                }

                                if (lastDataRecord.Count == 0)
                                {
                                    //Most probably no new data, no need to insert
                                    LogWriter.LogInfo("No new data on DAT file for site " + siteIdPadded + ", channel " + channelPadded + " (DAT end: " + readingTime.ToLongTimeString() + " LAST: " + lastReadTime.ToLongTimeString());
                                }
                            }
                            catch (Exception exc)
                            {
                                LogWriter.LogException("ServerAdapt.RefreshThread: Unable to access data on the DAT file for site " + siteIdPadded + ", channel " + channelPadded, exc);
                                lgr.Close();
                                datReader = null;
                                continue; // Skip this device
                            }
                        
                            try
                            {
                                LogWriter.LogInfo("ServerAdapt.RefreshThread: Check alarms");
                                // The 1-based channel number picks the LGR entry at channel - 1;
                                // for example, channel "2" reads index 1. Device types not listed
                                // leave both flags false.
                                switch (lgr.DeviceType)
                                {
                                    case Device.TELVOTRO_500:
                                        TELVOTRO.TELVOTRO_AnalogInputTable analogInput = ((TELVOTRO.TELVOTRO_LGR)lgr).AnalogInput[int.Parse(channel) - 1];
                                        isHigh = analogInput.AlarmStatus.AlarmHigh;
                                        isLow = analogInput.AlarmStatus.AlarmLow;
                                        break;
                                    case Device.C6_CRC:
                                    case Device.Radar_80GHz_Above_Ground_Level_Transmitter_RADAR:
                                    case Device.Pressure_Sensor:
                                    case Device.GPS_Bus_Reporter_:
                                        GPS.GPS_Channel channelGPS = ((GPS.GPS_LGR)lgr).Channels[int.Parse(channel) - 1];
                                        isHigh = channelGPS.InputCurrentlyHigh; //(from GPS .LGR file, not from .dat file like PropsForm)
                                        isLow = channelGPS.InputCurrentlyLow; //(from GPS .LGR file, not from .dat file like PropsForm)
                                        break;
                                    case Device.UGC:
                                    case Device.C6_UGC:
                                        GPS.GPS_Channel channelC6 = ((Cello6.C6_LGR)lgr).Channels[int.Parse(channel) - 1];
                                        isHigh = channelC6.InputCurrentlyHigh; //(from GPS .LGR file, not from .dat file like PropsForm)
                                        isLow = channelC6.InputCurrentlyLow; //(from GPS .LGR file, not from .dat file like PropsForm)
                                        break;
                                }
                            }
                            catch (Exception exc)
                            {
                                LogWriter.LogException("ServerAdapt.RefreshThread: Unable to get alarms for site " + siteIdPadded + ", channel " + channelPadded, exc);
                                lgr.Close();
                                datReader = null;
                                continue; // Move on to the next site
                            }

                            // Site names are stored padded with trailing spaces, which are
                            // trimmed. The name stays empty for device types not listed.
                            switch (lgr.DeviceType)
                            {
                                case Device.TELVOTRO_500:
                                    siteName = ((TELVOTRO.TELVOTRO_LGR)lgr).Header.SiteName.TrimEnd(new char[] { ' ' });
                                    break;
                                case Device.C6_CRC:
                                case Device.Radar_80GHz_Above_Ground_Level_Transmitter_RADAR:
                                case Device.Pressure_Sensor:
                                case Device.GPS_Bus_Reporter_:
                                    siteName = ((GPS.GPS_LGR)lgr).Header.SiteName.TrimEnd(new char[] { ' ' });
                                    break;
                                case Device.UGC:
                                case Device.C6_UGC:
                                    siteName = ((Cello6.C6_LGR)lgr).Header.SiteName.TrimEnd(new char[] { ' ' });
                                    break;
                            }
						
                            // The LGR is closed here, after both switches have read from it.
                            lgr.Close();
                            datReader = null;
                        }

                        List<object[]> outputData = new List<object[]>();

                        LogWriter.LogInfo("ServerAdapt.RefreshThread: Create objects for database write");

                        // Strategy03 records take their value from Values[2]; every other
                        // strategy, and every cloud record, uses Values[0].
                        foreach (var item in lastDataRecord)
                        {
                            //We are not taking into account those strategies that we
                            //do not fully understand. 
                            if (strategiesToSkip.Contains(ixrivioStrategy)) //Only for strategies that we know need special care (since the logic wasn't written yet
                            {
                                LogWriter.LogInfo("Skipping record of strategy " + ixrivioStrategy + " for site " + siteIdPadded + ", channel " + channelPadded );
                            }
                            else
                            {
                                if (ixrivioStrategy == (int)Dat_Strategy.Strategy03)
                                {
                                    reading = item.Values[2];
                                }
                                else
                                {
                                    // reading is assigned before the NoData checks, so the value
                                    // pushed to the items is the last record's value even when
                                    // that record is flagged as NoData.
                                    reading = item.Values[0];
                                }

                                // A record without a usable value (NoData, CsoNoData or
                                // NotLogged) gives no output row.
                                if (writeToDatabase && !item.NoData && !item.CsoNoData && !item.NotLogged)
                                {
                                    // Row layout passed to InsertNewOutputData: site id, channel,
                                    // site name, record time, value.
                                    object[] row = new object[]
                                    {
                                        siteId,
                                        channel,
                                        siteName,
                                        item.ReadTime,
                                        reading
                                    };

                                    outputData.Add(row);
                                }
                            }
                        }

                        //Update items
                        LogWriter.LogInfo("ServerAdapt.RefreshThread: Update items");

                        // The value and timestamp items change only when records were found. The
                        // timestamp comes from readingTime, not from the record's own time.
                        if (lastDataRecord.Count > 0)
                        {         
                            try
                            {
                                //Update device according to the reading
                                if (!shutdown)
                                {
                                    IxrivioEventSource.UpdateItem(sensorValueItem, Math.Round(reading, 3), cbSetItemValue);
                                    IxrivioEventSource.UpdateItem(sensorValueItem2, Math.Round(reading, 3), cbSetItemValue);
                                    
                                    string timestamp = string.Empty;
                                    
                                    if (timeStampFormat.Equals("Unix"))
                                    {
                                        // Whole seconds since 1970-01-01, rounded. For example,
                                        // readingTime 90.6 seconds after that instant gives "90"
                                        // after truncation of the fraction by rounding to "91";
                                        // rounding to 0 decimals means 90.6 becomes "91".
                                        timestamp = Math.Round((readingTime.Subtract(new DateTime(1970, 1, 1)).TotalSeconds), 0).ToString();
                                    }
                                    else
                                    {
                                        // Any value other than "Unix" is used as a DateTime format
                                        // string.
                                        timestamp = readingTime.ToString(timeStampFormat);
                                    }

                                    IxrivioEventSource.UpdateItem(timeStampItem, timestamp, cbSetItemValue);
                                    IxrivioEventSource.UpdateItem(timeStampItem2, timestamp, cbSetItemValue);
                                }
                            }
                            catch (NullReferenceException exc)
                            {
                                LogWriter.LogException("ServerAdapt.RefreshThread(): Client may have disconnected while the refresh thread was reading/writing items.", exc);
                            }
                            catch (AccessViolationException exc)
                            {
                                LogWriter.LogException("ServerAdapt.RefreshThread(): Client may have disconnected while the refresh thread was reading/writing items.", exc);
                            }
                        }
                        
                        // The high/low flags are pushed on every pass, even with no new records,
                        // as long as the pair was not skipped earlier and shutdown is not set.
                        try
                        {
                            if (!shutdown)
                            {
                                IxrivioEventSource.UpdateItem(inputHighItem, isHigh, cbSetItemValue);
                                IxrivioEventSource.UpdateItem(inputHighItem2, isHigh, cbSetItemValue);
                                IxrivioEventSource.UpdateItem(inputLowItem, isLow, cbSetItemValue);
                                IxrivioEventSource.UpdateItem(inputLowItem2, isLow, cbSetItemValue);
                            }
                        }
                        catch (NullReferenceException exc)
                        {
                            LogWriter.LogException("ServerAdapt.RefreshThread(): Client may have disconnected while the refresh thread was reading/writing items.", exc);
                        }
                        catch (AccessViolationException exc)
                        {
                            LogWriter.LogException("ServerAdapt.RefreshThread(): Client may have disconnected while the refresh thread was reading/writing items.", exc);
                        }

                        // rows exist only in database mode, so this whole block, including the
                        // refs file update, runs only when writeToDatabase is true.
                        if (0 < outputData.Count)
                        {
                            LogWriter.LogInfo("ServerAdapt.RefreshThread: Inserting " + outputData.Count + " records");

                            insertTimer.Reset();
                            insertTimer.Start();

                            try
                            {
                                LogWriter.LogInfo("ServerAdapt.RefreshThread: Write to database");
                                IxrivioEventSource.InsertNewOutputData(outputData);
                            }
                            catch(System.Data.SqlClient.SqlException exc)
                            {
                                LogWriter.LogException("ServerAdapt.RefreshThread: Failed to insert all data to output database for site " + siteIdPadded + ", " + channelPadded, exc);
                                // Skipping the refs update leaves the pair's start time where it
                                // was, so the next pass reads and inserts the same range again.
                                continue; //Retry insert on next pass.
                            }

                            insertTimer.Stop();

                            LogWriter.LogInfo("ServerAdapt.RefreshThread: Inserted " + outputData.Count + " records in " + insertTimer.Elapsed + " secs.");

                            LogWriter.LogInfo("ServerAdapt.RefreshThread- update refs file");
                        
                            // Advances the existing entry, or appends one the first time a pair is
                            // inserted.
                            if (-1 < curFileIndex)
                            {
                                // The database path stores readingTime: the newest point's time on
                                // Cloud, and the file's last read time on DAT. The next pass then
                                // starts one millisecond after that value.
                                curFileData[curFileIndex].LastReadDate = readingTime;
                            }
                            else
                            {
                                curFileData.Add(new CurFileDatum(siteId, channel, readingTime));
                            }

                            // The whole file is rewritten from curFileData after each successful
                            // insert, so it holds every pair's entry, not only this one.
                            curFileBuilder.Clear();

                            LogWriter.LogInfo("ServerAdapt.RefreshThread: Update LastReadRefs.txt");

                            foreach (CurFileDatum datum in curFileData)
                            {
                                curFileBuilder.Append(datum.SiteId);
                                curFileBuilder.Append("_");
                                curFileBuilder.Append(datum.Channel);
                                curFileBuilder.Append("_");
                                // The year is written unpadded and the time only to whole seconds,
                                // matching the fixed offsets the reader cuts out.
                                curFileBuilder.Append(datum.LastReadDate.Year);
                                curFileBuilder.Append(datum.LastReadDate.Month.ToString().PadLeft(2,'0'));
                                curFileBuilder.Append(datum.LastReadDate.Day.ToString().PadLeft(2,'0'));
                                curFileBuilder.Append(datum.LastReadDate.Hour.ToString().PadLeft(2,'0'));
                                curFileBuilder.Append(datum.LastReadDate.Minute.ToString().PadLeft(2,'0'));
                                curFileBuilder.Append(datum.LastReadDate.Second.ToString().PadLeft(2,'0'));
                                curFileBuilder.Append(Environment.NewLine);
                            }
                        
                            try
                            {
                                // On an IOException the file keeps its previous content. Because
                                // curFileData is reloaded from the file each pass, that pair's
                                // progress is lost for the next pass.
                                File.WriteAllText(refFilePath, curFileBuilder.ToString());
                            }
                            catch(IOException exc)
                            {
                                LogWriter.LogException("ServerAdapt.RefreshThread(): LastReadRefs.txt was being used by another process while the refresh thread was attempting to write to it", exc);
                            }
                        
                            LogWriter.LogInfo("ServerAdapt.RefreshThread: Channel data successfully uploaded to database for site " + siteIdPadded + ", channel " + channelPadded);                        
                        }
                    } //End site/channel pair loop

                    passTimer.Stop();

                    LogWriter.LogInfo("ServerAdapt.RefreshThread: Finished checking/updating sites in " + passTimer.Elapsed + " secs.");

                    //Update log file if the day has changed
                    DateTime now = DateTime.Now;

                    // Pruning runs at most once per calendar day, on the first pass after the date
                    // changes.
                    if (lastDate.Date != now.Date)
                    {
                        LogFileUpdate(now);
                        lastDate = now;
                    }
                    
                    LogWriter.LogInfo("ServerAdapt.RefreshThread: Handle disconnect");

                    // This is checked only after a full sleep and a complete pass over every site,
                    // so it can take up to refreshRate plus one pass before shutdown is noticed.
                    // Read once: ShutdownSignal nulls the field, and closes the event, when its
                    // wait times out.
                    System.Threading.ManualResetEvent stop = StopThread;
                    // A non-null event means ShutdownSignal is waiting: set it so that call
                    // returns early, then leave the loop. ObjectDisposedException is ignored for
                    // the case where the wait already timed out and the event was closed.
                    if(stop != null)
                    {
                        try
                        {
                            stop.Set();
                        }
                        catch (ObjectDisposedException)
                        {
                        }
                        break;
                    }
                    else if(shutdown)
                    {
                        LogWriter.LogInfo("ServerAdapt.RefreshThread: Thread shutting down safely");
                        break;
                    }
                    else
                    {
                        LogWriter.LogInfo("ServerAdapt.RefreshThread: No shutdown detected");
                    }
                }            
        }
    }

    /// <summary>
    /// Item definition
    /// </summary>
    public class ItemDef
    {
        /// <summary>
        /// Public fields, stored as given by the constructor with no checks.
        /// </summary>
        public string ID;
        public object Value;

        public ItemDef(string id, object val)
        {
            ID = id;
            Value = val;
        }
    }
}
