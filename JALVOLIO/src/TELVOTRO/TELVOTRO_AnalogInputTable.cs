/*
 * Decodes an analog input channel table. The constructor parses the logging rate, range, unit
 * code, counts, current reading, alarm maps, last alarm times and alarm action codes from the
 * table bytes, and later reads and edits go through TableBody. ScaleRaw turns raw readings into
 * real-world values and ToRaw turns them back; both use a divisor that depends on whether the
 * header strategy is Analog4 (16-bit readings) or another strategy (8-bit readings). Alarm-level,
 * measurand and action-code writes raise UnsentEdits on the header, and all of them except the
 * measurand also log the bytes through LastWrite.
 */
using System;
using JALVOLIO.Utils;
using JALVOLIO.TELVOTRO.Types;
using Tellano.Utils;
using Tellano;

namespace JALVOLIO.TELVOTRO
{
    public class TELVOTRO_AnalogInputTable : TELVOTRO_TableBase
    {
        /// <summary>
        /// Width of the measurand text at the very end of the body; the same value is passed as the
        /// location of AlarmStatus, alongside 16 and 17 for the mask and dialout maps.
        /// </summary>
        public const int MAXMEASFLD = 15;

        private ushort loggingRate;
        private byte units;
        private bool isOutlet;

        public bool UnitsConverted { get; private set; }
        public double Range { get; private set; }
        public int RecordCount { get; private set; }
        public int DataCount { get; private set; }
        public double CurrentValue { get; private set; }
        public AnalogAlarmMap AlarmStatus { get; private set; }
        public AnalogAlarmMap AlarmMask { get; private set; }
        public AnalogAlarmMap AlarmDialout { get; private set; }
        public DateTime AlarmHighTime { get; private set; }
        public DateTime AlarmLowTime { get; private set; }
        public ByteArrayList<ushort> AlarmActionCodes { get; private set; }

        public TELVOTRO_AnalogInputTable(TableHeader header, byte[] tableBytes, long filePos)
            : base(header, tableBytes, filePos)
        {
            // Stored in tenths of a second; LoggingRate multiplies it by 100 ms, so 600 gives one
            // minute.
            this.loggingRate = tableBytes.ReadUInt16BigEndian(0);
            this.Range = Math.Round(tableBytes.ReadTelvotroFloat(2), 5);
            this.units = tableBytes[5];
            // For unit codes 0 and 1, a range below 1 is scaled up a thousandfold and the unit
            // code raised by 30. For example, Range 0.25 with code 1 becomes 250 with code 31, and
            // UnitsConverted is set.
            if (this.units <= 1 && this.Range < 1)
            {
                this.Range = this.Range * 1000;
                this.units = (byte)(this.units + 30);
                this.UnitsConverted = true;
            }
            this.RecordCount = tableBytes.ReadUInt16BigEndian(6);
            // Analog4 channels keep a 16-bit big-endian reading at offsets 10–11, and other
            // strategies use the single byte at offset 10. Range must already be set, because
            // ScaleRaw uses it.
            if (header.TableStrategyTELVOTRO == TELVOTRO_TableStrategy.Analog4)
            {
                this.CurrentValue = this.ScaleRaw(tableBytes.ReadUInt16BigEndian(10));
            }
            else
            {
                this.CurrentValue = this.ScaleRaw(tableBytes[10]);
            }
            this.DataCount = tableBytes.ReadUInt16BigEndian(12);

            this.AlarmStatus = new AnalogAlarmMap(this, MAXMEASFLD);
            this.AlarmMask = new AnalogAlarmMap(this, 16);
            this.AlarmDialout = new AnalogAlarmMap(this, 17);

            try
            {
                // Bytes 18–22 hold minute, hour, day, month and the year since 2000. An impossible
                // date makes the DateTime constructor throw, and the property then keeps its
                // default, DateTime.MinValue; bytes 23–27 use the same layout for the low time.
                this.AlarmHighTime = new DateTime(2000 + tableBytes[22], tableBytes[21], tableBytes[20], tableBytes[19], tableBytes[18], 0);
            }
            catch { } // Default Value is fine

            try
            {
                this.AlarmLowTime = new DateTime(2000 + tableBytes[27], tableBytes[26], tableBytes[25], tableBytes[24], tableBytes[23], 0);
            }
            catch { } // Default Value is fine

            // Sixteen two-byte action codes sit directly before the measurand; with a 100-byte
            // body they start at 100 - 15 - 32 = 53.
            int pos = TableBody.Length - MAXMEASFLD - 16 * 2;
            this.AlarmActionCodes = new ByteArrayList<ushort>(TableBody, pos, 16, 2);
            this.AlarmActionCodes.OnRead += new ByteArrayList<ushort>.Read(AlarmActionCodes_OnRead);
            this.AlarmActionCodes.OnWrite += new ByteArrayList<ushort>.Write(AlarmActionCodes_OnWrite);
        }

        private ushort AlarmActionCodes_OnRead(byte[] bytes, int pos)
        {
            // BitConverter uses the machine byte order, which is little-endian on the usual
            // platforms, unlike the big-endian header fields; the write handler stores the low
            // byte first to match.
            return System.BitConverter.ToUInt16(bytes, pos);
        }

        private void AlarmActionCodes_OnWrite(byte[] bytes, int pos, ushort item)
        {
            bytes[pos] = Convert.ToByte(item & 0xFF);
            bytes[pos + 1] = Convert.ToByte((item >> 8) & 0xFF);
            // Records both changed bytes at their position with LastWrite, and the flag below
            // marks the table as holding unsent edits.
            this.LastWrite.StorMemoryChanged(Convert.ToUInt16(pos), new byte[] { bytes[pos], bytes[pos + 1] }, 255, (RemoteUpdateType)4);
            this.Header.TableEdited |= TELVOTRO_TableEditState.UnsentEdits;
        }

        public bool IsOutlet
        {
            get { return this.isOutlet; }
        }

        /// <summary>
        /// Only JALVOLIO should call this
        /// </summary>
        /// <param name="value"></param>
        internal void SetIsOutlet(bool value)
        {
            this.isOutlet = value;
        }

        public double AlarmLevelLow
        {
            get { return ScaleRaw(this.TableBody[8]); }
            set
            {
                // Convert.ToByte throws OverflowException when the raw value falls outside 0–255;
                // with the 254 divisor, that rejects any level above Range × 255 / 254.
                this.TableBody[8] = Convert.ToByte(ToRaw(value));
                this.LastWrite.StorMemoryChanged(8, new byte[] { this.TableBody[8] });
                this.Header.TableEdited |= TELVOTRO_TableEditState.UnsentEdits;
            }
        }

        public double AlarmLevelHigh
        {
            get { return ScaleRaw(this.TableBody[9]); }
            set
            {
                this.TableBody[9] = Convert.ToByte(ToRaw(value));
                this.LastWrite.StorMemoryChanged(9, new byte[] { this.TableBody[9] });
                this.Header.TableEdited |= TELVOTRO_TableEditState.UnsentEdits;
            }
        }

        public TimeSpan LoggingRate
        {
            get
            {
                return new TimeSpan(0, 0, 0, 0, this.loggingRate * 100);
            }
        }

        public Units Units
        {
            get
            {
                return (Units)this.units;
            }
        }

        public string Measurand
        {
            // The measurand fills the last MAXMEASFLD bytes of the body, and its setter logs
            // nothing with LastWrite.
            get { return this.TableBody.ReadCharArray(this.TableBody.Length - MAXMEASFLD, MAXMEASFLD); }
            set
            {
                value.WriteCharArray(this.TableBody, this.TableBody.Length - MAXMEASFLD, MAXMEASFLD);
                this.Header.TableEdited |= TELVOTRO_TableEditState.UnsentEdits;
            }
        }

        /// <summary>
        /// Scale a raw 0-255 or 0-65535 channel reading to the real world value
        /// </summary>
        public double ScaleRaw(int rawValue)
        {
            // Full scale is 254 or 65534 raw counts. For example, Range 10 on an 8-bit channel
            // turns raw 127 into 10 / 254 × 127 = 5.0, which is then rounded to DecimalPlaces.
            int factor = this.Header.TableStrategyTELVOTRO == TELVOTRO_TableStrategy.Analog4 ? 65534 : 254;
            double realValue = this.Range / factor * rawValue;
            realValue = Math.Round(realValue, this.DecimalPlaces);
            return realValue;
        }

        /// <summary>
        /// Convert a real world value to a 0-255 or 0-65535 raw reading
        /// </summary>
        public int ToRaw(double realValue)
        {
            int factor = this.Header.TableStrategyTELVOTRO == TELVOTRO_TableStrategy.Analog4 ? 65534 : 254;
            // The inverse of ScaleRaw, rounded to the nearest integer by Convert.ToInt32, so Range
            // 10 and the value 5.0 give 127. A Range of 0 makes the quotient infinite or NaN, and
            // Convert.ToInt32 throws OverflowException for both.
            int raw = Convert.ToInt32(realValue * factor / this.Range);
            return raw;
        }

        /// <summary>
        /// " eg    if range = 10.0 do 2 dec formats [XXX.XX]
        ///        if range = 100. do 1 [XXXXXX.X]
        ///        if range = 1000 do 0 [XXXXXXXX]"
        /// </summary>
        public int DecimalPlaces
        {
            get
            {
                // Analog4 displays allow six digits and other strategies four; Range 1000 on
                // Analog4 has four integer digits and so gets two decimal places.
                int total = this.Header.TableStrategyTELVOTRO == TELVOTRO_TableStrategy.Analog4 ? 6 : 4;
                // Counts the integer digits of Range; for example Range 100 gives 3, so a 4-digit
                // display leaves 1 decimal place. A zero range, as on an unconfigured channel, has
                // none.
                int range = this.Range > 0 ? Convert.ToInt32(Math.Floor(Math.Log10(this.Range))) + 1 : 0;
                int dp = total - range;
                // A range with more digits than the display allows, such as 50000 on a four-digit
                // channel, gives 0 rather than a negative count.
                return (dp < 0) ? 0 : dp;
            }
        }

        public ScaledProfile ScaleProfile(ByteArrayList<byte> rawProfile)
        {
            return new ScaledProfile(rawProfile, this);
        }
    }
}
