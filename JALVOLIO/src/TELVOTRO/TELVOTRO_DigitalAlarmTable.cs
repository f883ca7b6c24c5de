/*
 * Decodes a digital alarm table for eight channels. The constructor reads the scan time and
 * creates one DigitalAlarm per channel, each given this table and its channel number. The Any…
 * properties report whether any of the eight channels has a changed active, dial-out-on-alarm or
 * dial-out-on-clear setting.
 */
using JALVOLIO.TELVOTRO.Types;

namespace JALVOLIO.TELVOTRO
{
    public class TELVOTRO_DigitalAlarmTable : TELVOTRO_TableBase
    {
        /// <summary>
        /// Byte offsets into TableBody of the status and setting bytes that the indexer reads and
        /// writes.
        /// </summary>
        public enum Location : ushort
        {
            LiveStatus = 14,
            LachedStatus = 15,
            Active = 16,
            DialoutOnAlarm = 17,
            DialoutOnClear = 18
        }

        public int ScanTimeSeconds { get; private set; }

        public DigitalAlarm[] Alarms
        {
            get;
            private set;
        }

        public bool AnyChannelActiveChanged
        {
            // Checks exactly indices 0 to 7, matching the eight-element array built in the
            // constructor.
            get { return this.Alarms[0].ActiveChanged || this.Alarms[1].ActiveChanged || this.Alarms[2].ActiveChanged || this.Alarms[3].ActiveChanged || this.Alarms[4].ActiveChanged || this.Alarms[5].ActiveChanged || this.Alarms[6].ActiveChanged || this.Alarms[7].ActiveChanged; }
        }

        public bool AnyChannelDialAlmChanged
        {
            get { return this.Alarms[0].DialoutAlarmChanged || this.Alarms[1].DialoutAlarmChanged || this.Alarms[2].DialoutAlarmChanged || this.Alarms[3].DialoutAlarmChanged || this.Alarms[4].DialoutAlarmChanged || this.Alarms[5].DialoutAlarmChanged || this.Alarms[6].DialoutAlarmChanged || this.Alarms[7].DialoutAlarmChanged; }
        }

        public bool AnyChannelDialClrChanged
        {
            get { return this.Alarms[0].DialoutClearChanged || this.Alarms[1].DialoutClearChanged || this.Alarms[2].DialoutClearChanged || this.Alarms[3].DialoutClearChanged || this.Alarms[4].DialoutClearChanged || this.Alarms[5].DialoutClearChanged || this.Alarms[6].DialoutClearChanged || this.Alarms[7].DialoutClearChanged; }
        }

        public byte this[Location i]
        {
            get { return TableBody[(int)i]; }
            // Writes straight into TableBody without raising UnsentEdits on the header.
            set { TableBody[(int)i] = value; }
        }

        public TELVOTRO_DigitalAlarmTable(TableHeader header, byte[] tableBytes, long filePos)
            : base(header, tableBytes, filePos)
        {
            // Taken as a whole number of seconds from byte 13.
            this.ScanTimeSeconds = tableBytes[13];
            this.Alarms = new DigitalAlarm[] { new DigitalAlarm(this, 0), new DigitalAlarm(this, 1), new DigitalAlarm(this, 2), new DigitalAlarm(this, 3), new DigitalAlarm(this, 4), new DigitalAlarm(this, 5), new DigitalAlarm(this, 6), new DigitalAlarm(this, 7) };
        }
    }
}
