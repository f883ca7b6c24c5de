using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using JALVOLIO.Utils;
using JALVOLIO.Structures;
using JALVOLIO.GPS.Types;
using Tellano;

namespace JALVOLIO.GPS
{
    /// <summary>
    /// Logger built from a parsed table collection. Each table lookup returns null when the table
    /// is absent, and the fields that depend on it stay null.
    /// </summary>
    public class GPS_LGR : LGR
    {
        #region Member Variables
        /// <summary>
        /// The channels pulled from Notepad area
        /// </summary>
        private GPS_Channel[] channels = new GPS_Channel[8];
        /// <summary>
        /// Tables that hold profiles from the GPS loggers
        /// </summary>
        private List<GPS_ProfileTable> gps_Profiles = new List<GPS_ProfileTable>();
        /// <summary>
        /// Table containing data on loggers general type
        /// </summary>
        private GPS_LoggerTypeTable loggerType;
        /// <summary>
        /// Logger information for adv alarms
        /// </summary>
        private GPS_ChannelAdv[] channelsAdv = new GPS_ChannelAdv[8];
        /// <summary>
        /// Collection of adv alarm tables on the GPS logger
        /// </summary>
        private List<GPS_AdvAlmProfileTable> gps_AdvAlmProfiles = new List<GPS_AdvAlmProfileTable>();
        /// <summary>
        /// Contains Memory Low info
        /// </summary>
        private GPS_MemoryLowTable memLow;
        /// <summary>
        /// Contains Memory High info
        /// </summary>
        private GPS_MemoryHighTable memHigh;
        /// <summary>
        /// Table containing the transients settings
        /// </summary>
        private GPS_TransientsTable transTable;
        /// <summary>
        /// Advanced alarms table
        /// </summary>
        private GPS_AdvAlarmsTable advAlarmsTable;
        /// <summary>
        /// Notepad table contains strings that designate names of the GPS loggers profile index
        /// </summary>
        private GPS_NotepadTable notepad;
        /// <summary>
        /// Table containing Cello specific information
        /// </summary>
        private GPS_CelloProfilesTable celloProfiles;
        private GPS_GPRS1 gprs_settings1;
        private GPS_GPRS2 gprs_settings2;
        private ILoggerVersion loggerVersion;
        #endregion

        #region Public Properties
        /// <summary>
        /// Contains Memory Low info
        /// </summary>
        public GPS_MemoryLowTable MemoryLow
        {
            get
            {
                return memLow;
            }
        }

        /// <summary>
        /// Contains Memory High info
        /// </summary>
        public GPS_MemoryHighTable MemoryHigh
        {
            get
            {
                return memHigh;
            }
        }
        /// <summary>
        /// Table containing the transients settings
        /// </summary>
        public GPS_TransientsTable TransientsTable
        {
            get
            {
                return transTable;
            }
        }        
       /// <summary>
        /// Advanced alarms table
        /// </summary>
        public GPS_AdvAlarmsTable AdvancedAlarmsTable
        {
            get
            {
                return advAlarmsTable;
            }
        }
        /// <summary>
        /// Notepad table contains strings that designate names of the GPS loggers profile index
        /// </summary>
        public GPS_NotepadTable Notepad
        {
            get
            {
                return notepad;
            }
        }
        /// <summary>
        /// The Cello specific profiling information
        /// </summary>
        internal GPS_CelloProfilesTable CelloProfiles
        {
            get
            {
                return celloProfiles;
            }
        }
        /// <summary>
        /// The channels pulled from Notepad area
        /// </summary>
        public GPS_Channel[] Channels
        {
            get
            {
                return channels;
            }
        }
        /// <summary>
        /// The advanced channels settings from the cross-over size array
        /// </summary>
        public GPS_ChannelAdv[] ChannelsAdv
        {
            get
            {
                return channelsAdv;
            }
        }
        /// <summary>
        /// Tables that hold profiles from the GPS loggers
        /// </summary>
        internal List<GPS_ProfileTable> GPS_Profiles
        {
            get
            {
                return gps_Profiles;
            }
        }
        /// <summary>
        /// Collection of adv alarm tables on the GPS logger
        /// </summary>
        public List<GPS_AdvAlmProfileTable> GPS_AdvAlmProfiles
        {
            get
            {
                return gps_AdvAlmProfiles;
            }
        }
        /// <summary>
        /// Returns GPRS service settings for logger
        /// </summary>
        public GPS_GPRS1 GPRS_Settings1
        {
            get
            {
                return gprs_settings1;
            }

        }
        /// <summary>
        /// Returns GPRS service settings for logger
        /// </summary>
        public GPS_GPRS2 GPRS_Settings2
        {
            get
            {
                return gprs_settings2;
            }
        }

        public ILoggerVersion LoggerVersion
        {
            get
            {
                return loggerVersion;
            }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Constructor that builds the logger from the full file contents
        /// </summary>
        /// <param name="lgr">LGR file - The whole file loaded as a byte array</param>
        public GPS_LGR(LGRFile lgr)
            : this(lgr.Header, lgr.Tables)
        {
        }
        /// <summary>
        /// The device type is first set to GPS, then replaced by the logger type table when that
        /// table exists.
        /// </summary>
        internal GPS_LGR(LGRHeader header, TableCollection tables)
        {
            this.DeviceType = Device.GPS;
            this.Protocol = header.LoggerProtocol;
            Header = header;
            Tables = tables;
            memLow = Tables[GPS_TableStrategy.MemoryLow] as GPS_MemoryLowTable;
            memHigh = Tables[GPS_TableStrategy.MemoryHigh] as GPS_MemoryHighTable;
            transTable = Tables[GPS_TableStrategy.Transients] as GPS_TransientsTable;
            advAlarmsTable = Tables[GPS_TableStrategy.AdvAlarms] as GPS_AdvAlarmsTable;
            notepad = Tables[GPS_TableStrategy.Notepad] as GPS_NotepadTable;
            loggerType = Tables[GPS_TableStrategy.LoggerType] as GPS_LoggerTypeTable;
            gprs_settings1 = Tables[GPS_TableStrategy.GPRS1] as GPS_GPRS1;
            gprs_settings2 = Tables[GPS_TableStrategy.GPRS2] as GPS_GPRS2;
            if (loggerType != null)
            {
                DeviceType = loggerType.DeviceType;
                MajorVersion = loggerType.MajorVersion;
                MinorVersion = loggerType.MinorVersion;
            }            
            // A table of these strategies that could not be parsed is an UnimplementedTable, and is
            // left out.
            if (Tables.Find(GPS_TableStrategy.CelloProfiles) > -1)
            {
                celloProfiles = Tables[GPS_TableStrategy.CelloProfiles] as GPS_CelloProfilesTable;
            }
            foreach (TableBase tb in Tables.FindAll(GPS_TableStrategy.ReguloProfile))
            {
                if (tb is GPS_ProfileTable) gps_Profiles.Add((GPS_ProfileTable)tb);
            }
            foreach(TableBase tb in Tables.FindAll(GPS_TableStrategy.AdvAlmProfiles))
            {
                if (tb is GPS_AdvAlmProfileTable) gps_AdvAlmProfiles.Add((GPS_AdvAlmProfileTable)tb);
            }
            // This reads memLow when the notepad table is present, so a file with a notepad table
            // but no memory low table fails here. Only channels selected in memory low get an
            // entry; the others stay null.
            if (notepad != null)
            {                
                for(int i = 0; i < 8;i++)
                {
                    if(memLow.Channels[i].Selected)
                    {
                        channels[i] = GPS_NotepadChannel_Factory.CreateNotepadChannel(this, i);
                    }                    
                }
            }
            // Advanced channel entries are made only for channels whose advanced alarm is enabled;
            // the rest of the array stays null.
            if(advAlarmsTable != null)
            {
                for (int i = 0; i < 8; i++)
                {
                    if (advAlarmsTable.AdvAlarmsCh[i].AdvAlmEnabled)
                    {
                        channelsAdv[i] = new GPS_ChannelAdv(this, i);
                    }
                }
            }
            // For any other protocol loggerVersion stays null.
            switch (Header.LoggerProtocol)
            {
                case Logger_Protocol.NewLOG:
                case Logger_Protocol.CELLO:
                    loggerVersion = new LoggerVersion.GPS_LoggerVersion(loggerType);
                    break;
                case Logger_Protocol.CELLO6:
                    loggerVersion = new LoggerVersion.C6_LoggerVersion(loggerType);
                    break;
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// The next free file offset: a 60-byte file header, then each table's length plus 2 bytes.
        /// </summary>
        private int getFilePos()
        {
            int pos = 60;
            for (int i = 0; i < Tables.Count; i++)
            {
                pos += Tables[i].Header.TableLength + 2;
            }
            return pos;
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Create a new GPS_Profile table for profiled data and add it to the collection
        /// </summary>
        /// <param name="channel">The channel this profile is to be attached to</param>
        public void Add_GPS_AlarmProfileTable(GPS_Channel channel)
        {
            // The new table's header number is the current table count, and Convert.ToByte throws
            // once there are more than 255 tables.
            int filePos = getFilePos();
            TableHeader th = new TableHeader((byte)GPS_TableStrategy.ReguloProfile, Convert.ToByte(Tables.Count));
            // Readings per day. A 15-minute rate gives 96; with 2 bytes per reading the table is 7
            // + 192 = 199 bytes. A zero logging rate throws DivideByZeroException.
            int len = Convert.ToInt32(TimeSpan.TicksPerDay / channel.LoggingRate.Ticks);
            byte[] d = new byte[7 + (len * channel.BytesPerReading)];
            // The fields GPS_ProfileTable reads: an alarm profile at the channel's profile address,
            // of the profile's byte length, both low byte first.
            d[0] = (byte)'A';
            d[3] = (byte)(channel.ProfilePointer & 0xFF);
            d[4] = (byte)(channel.ProfilePointer >> 8);
            d[5] = (byte)((d.Length - 7) & 0xFF);
            d[6] = (byte)((d.Length - 7) >> 8);
            GPS_ProfileTable gpt = new GPS_ProfileTable(th, d, filePos);
            // The header length is extended to match the new body before the table joins the
            // collection, so getFilePos counts it correctly.
            th.Extend(d.Length);
            Tables.Add(gpt);
            // The channel's alarm readings start at byte 7 of the new table.
            channel.AlarmProfile.AddTable(gpt, 7);
        }
        /// <summary>
        /// Creates a new GPS_Profile table if one doesn't exist with specific Cello profiling info
        /// </summary>
        public void Add_GPS_CelloProfileTable()
        {
            // At most one cello profiles table is ever added.
            if (celloProfiles != null) return;
            int filePos = getFilePos();
            GPS_CelloProfilesTable gt = new GPS_CelloProfilesTable(new TableHeader((byte)GPS_TableStrategy.CelloProfiles, Convert.ToByte(Tables.Count)), new byte[0], filePos);
            Tables.Add(gt);
            celloProfiles = gt;
        }
        
        #endregion

        #region Internal Methods
        /// <summary>
        /// Reads tables until fewer than 8 bytes remain, then chooses the subclass from the device
        /// code. 'R' with major version 1 gives Modulo, other 'R' versions give Regulo, and
        /// everything else falls back to GPS_LGR.
        /// </summary>
        internal static LGR Build(LGRHeader header, Stream stream)
        {
            //start processing the tables
             TableCollection tableList = new TableCollection();
             BinaryReader br = new BinaryReader(stream);
            GPS_TableFactory tableFact = new GPS_TableFactory();
            while (stream.Position + 7 < stream.Length)
            {
                tableList.Add(tableFact.CreateTable(br));
            }
            GPS_LoggerTypeTable loggerType = tableList[GPS_TableStrategy.LoggerType] as GPS_LoggerTypeTable;
            if (loggerType != null && loggerType.DeviceCode.Length > 0)
            {
                switch (loggerType.DeviceCode[0])
                {
                    case 'R':
                        if (loggerType.MajorVersion == 1)
                        {
                            return new Modulo_LGR(header, tableList);
                        }
                        else
                        {
                            return new Regulo_LGR(header, tableList);
                        }

                }
            }
            return new GPS_LGR(header, tableList);
            
        }
        #endregion
    }
}
