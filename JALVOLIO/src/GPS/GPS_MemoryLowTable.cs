/*
 * Exposes the memory-low table body through typed views. There are eight GPS_RawChannel objects,
 * which read and write per-channel fields directly in this table's TableBody, and a set of status
 * and setup structures that are each constructed over this table at offset 0x0000. All views are
 * created once in the constructor and are returned by read-only properties. GPS_LGR reads
 * Channels[0..7].Selected to decide which notepad channels to build. TimeBase combines two status
 * fields into a logging interval.
 */
using JALVOLIO.GPS.Types;
using JALVOLIO.Utils;
using System;
using System.Collections.Generic;

namespace JALVOLIO.GPS
{
    public class GPS_MemoryLowTable : GPS_Table
    {
        //storage structures
        private List<GPS_RawChannel> channels = new List<GPS_RawChannel>();

        //body structures
        private NewlogStatus status;
        private CelloCso csoInfo;
        private ReguloSettings reguloSettings;
        private ModuloSettings moduloSettings;

        private NewlogAlarmSetup alarmSetup;
        private NewlogSmsSetup smsSetup;
        private NewlogDialoutSetup dialoutDetails;
        private NewlogDialoutNumbers dialoutNumbers;
        private NewlogGprsSetup gprsSetup;
        private ClockedOutput clockedOutput;

        internal GPS_MemoryLowTable(TableHeader header, byte[] tableBytes, long filePos) : base(header, tableBytes, filePos)
        {
            
            // Exactly eight channels are created, with indexes 0 to 7. GPS_LGR indexes Channels[0]
            // through Channels[7] without a bounds check, and each GPS_RawChannel multiplies its
            // index by a field stride to find its bytes.
            for (int i = 0; i < 8; i++)
            {
                channels.Add(new GPS_RawChannel(this, i));
            }
            // Every structure is given offset 0x0000 and this table, so each locates its own
            // fields inside the body.
            status = new NewlogStatus(this, 0x0000);
            csoInfo = new CelloCso(this, 0x0000);
            reguloSettings = new ReguloSettings(this, 0x0000);
            moduloSettings = new ModuloSettings(this, 0x0000);

            alarmSetup = new NewlogAlarmSetup(this, 0x0000);
            
            smsSetup = new NewlogSmsSetup(this, 0x0000);
            dialoutDetails = new NewlogDialoutSetup(this, 0x0000);
            dialoutNumbers = new NewlogDialoutNumbers(this, 0x0000);
            gprsSetup = new NewlogGprsSetup(this, 0x0000);
            clockedOutput = new ClockedOutput(this, 0x0000);
            
        }

        public List<GPS_RawChannel> Channels
        {
            get
            {
                return channels;
            }
        }
        public NewlogStatus Status
        {
            get
            {
                return status;
            }
        }
        public CelloCso CsoInfo
        {
            get
            {
                return csoInfo;
            }
        }
        public ReguloSettings ReguloSettings
        {
            get
            {
                return reguloSettings;
            }
        }
        public ModuloSettings ModuloSettings
        {
            get
            {
                return moduloSettings;
            }
        }

        public NewlogAlarmSetup AlarmSetup
        {
            get
            {
                return alarmSetup;
            }
        }

        public NewlogSmsSetup SmsSetup
        {
            get
            {
                return smsSetup;
            }
        }

        public NewlogDialoutSetup DialoutDetails
        {
            get
            {
                return dialoutDetails;
            }
        }

        public NewlogDialoutNumbers DialoutNumbers
        {
            get
            {
                return dialoutNumbers;
            }
        }

        public NewlogGprsSetup GprsSetup
        {
            get
            {
                return gprsSetup;
            }
        }

        public ClockedOutput ClockedOutput
        {
            get
            {
                return clockedOutput;
            }
        }

        public TimeSpan TimeBase
        {
            get
            {
                // The low two bits of TimeBaseUnits select a unit of 60 to the power n seconds: 0
                // gives 1 s, 1 gives 60 s, 2 gives 3600 s and 3 gives 216000 s. Higher bits are
                // ignored.
                int timeUnit = Convert.ToInt32(Math.Pow(60,status.TimeBaseUnits & 0x03));
                // For example, TimeBaseUnits 1 and TimeBase 15 give TicksPerSecond × 60 × 15,
                // which is a 15-minute TimeSpan.
                return new TimeSpan((TimeSpan.TicksPerSecond * timeUnit) * status.TimeBase);
            }
        }
    }
}
