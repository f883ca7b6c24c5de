using JALVOLIO.Utils;
using System;
using System.Linq;
using System.Text;
using Tellano;

namespace JALVOLIO.GPS
{
    /// <summary>
    /// Per-channel view over the memory low table body. Each accessor takes a base address; the
    /// channel's data sits at the base plus its stride times ChannelIndex.
    /// </summary>
    public class GPS_RawChannel
    {

        private enum offsetType
        {
            Byte,
            Bit
        }

        private GPS_MemoryLowTable memLowTable;
        internal LastWriteBuffer LastWrite
        {
            get { return memLowTable.LastWrite; }
        }
        public LastWriteBuffer LastWriteCopy
        {
            get { return memLowTable.LastWriteCopy; }
        }
        /// <summary>
        /// The index of the channel
        /// </summary>
        public int ChannelIndex { get; private set; }
        internal GPS_RawChannel(GPS_MemoryLowTable memLowTable, int channelIndex)
        {
            ChannelIndex = channelIndex;
            this.memLowTable = memLowTable;
        }

        #region Low level helper functions

        /// <summary>
        /// Byte mode moves to the next byte for each channel, while Bit mode moves the bit shift
        /// within the same byte. With base 0x40, stride 2 and channel 3, Byte mode reads address
        /// 0x46.
        /// </summary>
        private byte GetChannelBits(ushort location, int offset, offsetType offsetType, int bitShift, byte bitMask)
        {
            int loc = location;
            switch (offsetType)
            {
                case offsetType.Byte:
                    loc += Convert.ToUInt16(offset * ChannelIndex);
                    break;
                case offsetType.Bit:
                    bitShift += offset * ChannelIndex;
                    break;
            }
            // In Bit mode the shift is not checked, so a shift past bit 7 reads 0.
            return Convert.ToByte((memLowTable.TableBody[loc] >> bitShift) & bitMask);
        }

        /// <summary>
        /// Read-modify-write: only the masked bits change. With bitMask 0x03 and shift 2, the mask
        /// is 0x0C and the other six bits are kept.
        /// </summary>
        private void SetChannelBits(ushort location, int offset, offsetType offsetType, int bitShift, byte bitMask, byte value)
        {
            // Flag 0x2 marks the table as edited; every setter sets it before writing.
            memLowTable.Header.TableEdited |= 0x2;
            ushort thisLoc = location;
            switch (offsetType)
            {
                case offsetType.Byte:
                    thisLoc += Convert.ToUInt16(offset * ChannelIndex);
                    break;
                case offsetType.Bit:
                    bitShift += offset * ChannelIndex;
                    break;
            }
            byte mask = (byte)(bitMask << bitShift);
            byte revMask = (byte)(0xff ^ mask);
            byte sendVal = (byte)(value << bitShift);
            memLowTable.TableBody[thisLoc] = Convert.ToByte((mask & sendVal) | (memLowTable.TableBody[thisLoc] & revMask));
            // The whole changed byte is logged with mask 0xff, so the later update replaces the
            // full byte.
            memLowTable.LastWrite.StorMemoryChanged(thisLoc, new byte[] { memLowTable.TableBody[thisLoc] }, 0xff, 0);
        }

        private bool GetChannelBool(ushort location, int channelOffset, int bitOffset, int bitShift)
        {
            int loc = location;
            loc += Convert.ToUInt16(channelOffset * ChannelIndex);
            int realBitShift = bitShift + (bitOffset * ChannelIndex);
            return ((memLowTable.TableBody[loc] >> realBitShift) & 1) > 0;
        }
        /// <summary>
        /// Bit offsets add to the shift for each channel. With bitOffset 1, channel 3 and shift 0,
        /// the value is bit 3 of the byte.
        /// </summary>
        public void SetChannelBool(ushort location, int channelOffset, int bitOffset, int bitShift, bool setBit)
        {
            memLowTable.Header.TableEdited |= 0x2;
            int newLoc = location + Convert.ToUInt16(channelOffset * ChannelIndex);
            int realBitShift = bitShift + (bitOffset * ChannelIndex);
            byte newMask = (byte)(1 << realBitShift);
            if(setBit)
            {
                memLowTable.TableBody[newLoc] |= newMask;
            }
            else
            {
                memLowTable.TableBody[newLoc] &= (byte)~newMask;
            }
            // Single-bit changes are logged as set or clear operations with only that bit in the
            // mask, so the neighbouring bits owned by other channels are not overwritten.
            memLowTable.LastWrite.StorMemoryChanged((ushort)newLoc, new byte[] { memLowTable.TableBody[newLoc] }, (byte)(1 << realBitShift),setBit? RemoteUpdateType.SetBit : RemoteUpdateType.ClearBit);
        }

        /// <summary>
        /// Big-endian (high byte first): bytes 0x01 and 0x2C give 300.
        /// </summary>
        private ushort GetUShortHL(ushort location, int channelOffset)
        {
            int loc = location;
            loc += Convert.ToUInt16(channelOffset * ChannelIndex);

            byte high = memLowTable.TableBody[loc];
            byte low = memLowTable.TableBody[loc + 1];
            return Convert.ToUInt16((high << 8) + low);
        }




        /// <summary>
        /// GetBytes follows machine order, so on little-endian machines the bytes are reversed to
        /// store the high byte first, matching GetUShortHL.
        /// </summary>
        private void SetUShortHL(ushort location, int channelOffset, ushort value)
        {
            memLowTable.Header.TableEdited |= 0x2;
            int loc = location + Convert.ToUInt16(channelOffset * ChannelIndex);
            byte[] setBytes = BitConverter.GetBytes(value);
            if(BitConverter.IsLittleEndian)
            {
                Array.Reverse(setBytes);
            }
            memLowTable.TableBody[loc] = setBytes[0];
            memLowTable.TableBody[loc + 1] = setBytes[1];
            memLowTable.LastWrite.StorMemoryChanged((ushort)loc, setBytes, 0xff, 0);
        }

        /// <summary>
        /// The high byte carries the sign: 0xFF 0xFE reads as -2.
        /// </summary>
        private short GetShortHL(ushort location, int channelOffset)
        {
            int loc = location;
            loc += Convert.ToUInt16(channelOffset * ChannelIndex);
            
            byte high = memLowTable.TableBody[loc];
            byte low = memLowTable.TableBody[loc+1];
            return (short)((high << 8) + low);
        }

        /// <summary>
        /// Unlike the other setters, this one does not set the edited flag.
        /// </summary>
        private void SetShortHL(ushort location, int channelOffset, short value)
        {
            int loc = location;
            loc += Convert.ToUInt16(channelOffset * ChannelIndex);
            byte high = (byte)((value >> 8) & 0xff);
            byte low = (byte)((value ) & 0xff);
            memLowTable.TableBody[loc] = high;
            memLowTable.TableBody[loc + 1] = low;
            memLowTable.LastWrite.StorMemoryChanged((ushort)loc, new byte[] {high,low} , 0xff, 0);
        }
        #endregion

        #region One byte variables
        /// <summary>
        /// The period between readings. This is an index value. The offset of each reading in the readings array is this value minus one.
        /// </summary>
        public byte Period
        {
            get
            {
                return GetChannelBits(0x0040, 0x02, offsetType.Byte, 0, 0xff);
            }
            set
            {
                SetChannelBits(0x0040, 0x02, offsetType.Byte, 0, 0xff, value);
            }
        }
        /// <summary>
        /// The amount of time the sensor is on before it is read. 
        /// </summary>
        public byte Readtime
        {
            get
            {
                return GetChannelBits(0x0041, 0x02, offsetType.Byte, 0, 0xff);
            }
        }
        /// <summary>
        /// If the channel is selected for recording (does not indicate recording now or not recording).
        /// </summary>
        public bool Selected
        {
            get
            {
                // Bit 0 of the status byte; bits 1-3 hold the Strategy.
                return GetChannelBits(0x50, 0x02, offsetType.Byte, 0, 0x01) > 0;
            }
        }
        /// <summary>
        /// The nature of this field varies depending on sensor type. 
        /// Off/On = 1, Level = 2, periodic = 3,volumetric = 4,velocity = 5,encoder = 6
        /// </summary>
        public byte Strategy
        {
            get
            {
                return GetChannelBits(0x50, 0x02, offsetType.Byte, 1, 7);
            }
        }
        /// <summary>
        /// Complete status byte of the channel.
        /// Warning, only use get in this class.
        /// Use the defined bit variables for set ops.
        /// </summary>
        public byte ChannelStatusByte
        {
            get
            {
                return GetChannelBits(0x50, 0x02, offsetType.Byte, 0, 0xff);
            }            
        }
        /// <summary>
        /// If memory is full, recording will stop if channel isn't attached to a control channel.
        /// </summary>
        public bool MemoryFull
        {
            get
            {
                return GetChannelBool(0x50, 0x02, 0, 4);
            }
        }
        /// <summary>
        /// Channel is attached to control channel 1.
        /// If low control is high the channel will pause recording.
        /// Recording will start again when the control goes high.
        /// This allows a channel to start recording only when a certain condition is met.
        /// </summary>
        public bool AttachedToCtrl1
        {
            get
            {
                return GetChannelBool(0x50, 0x02, 0, 5);
            }
        }
        /// <summary>
        /// Channel is attached to control channel 2.
        /// see notes for channel control 1.
        /// </summary>
        public bool AttachedToCtrl2
        {
            get
            {
                return GetChannelBool(0x50, 0x02, 0, 6);
            }
        }
        /// <summary>
        /// Rainwise only for this variable.
        /// Recording is in 0.01" (default) or 0.1" mode (High Res mode).
        /// </summary>
        public bool TenSecTimeRes
        {
            get
            {
                return GetChannelBool(0x50, 0x02, 0, 7);
            }
        }
        /// <summary>
        /// On (1) if the channel is under Flow Dependant Profiling
        /// </summary>
        public bool FlowProfile
        {
            get
            {
                return GetChannelBool(0x0102,0x00,0x00,0x01);
            }
        }
        /// <summary>
        /// Set when channel currently profiling.Reset when finished.
        /// </summary>
        public bool StartingProfiling
        {
            get
            {
                return GetChannelBool(0x0102, 0x00, 0x00, 0x03);
            }
        }
        /// <summary>
        /// Set when channel initiates profile.Reset when profile has finished.
        /// </summary>
        public bool CurrentlyProfiling
        {
            get
            {
                return GetChannelBool(0x0102, 0x00, 0x00, 0x04);
            }
        }
        /// <summary>
        /// See bit definitions for AdvAlarms to understand this bit
        /// </summary>
        public bool EnablePressureControl
        {
            get
            {
                return GetChannelBool(0x0102, 0x00, 0x00, 0x07);
            }
        }
        /// <summary>
        /// The threshold in mm/ml/ips or regsister counts/tips for Actual values.
        /// </summary>
        public byte Threshold
        {
            get
            {
                return GetChannelBits(0x0180, 2, offsetType.Byte, 0, 0xff);
            }
        }
        #endregion

        #region Advanced Alarms bits
        /// <summary>
        /// The low alarm is enabled
        /// </summary>
        public bool LowAlarmEnabled
        {
            get
            {
                return GetChannelBool(0x0201, 0x01, 0, 0);
            }
            set
            {
                SetChannelBool(0x0201, 0x01, 0, 0, value);
            }
        }
        /// <summary>
        /// The high alarm is enabled
        /// </summary>
        public bool HighAlarmEnabled
        {
            get
            {
                return GetChannelBool(0x0201, 0x01, 0, 1);
            }
            set
            {
                SetChannelBool(0x0201, 0x01, 0, 1, value);
            }
        }
        /// <summary>
        /// The low alarm is in a specific window
        /// </summary>
        public bool LowAlarmWindowEnabled
        {
            get
            {
                return GetChannelBool(0x0201, 0x01, 0, 2);
            }
            set
            {
                SetChannelBool(0x0201, 0x01, 0, 2, value);
            }
        }
        /// <summary>
        /// The high alarm is in a specific window
        /// </summary>
        public bool HighAlarmWindowEnabled
        {
            get
            {
                return GetChannelBool(0x0201, 0x01, 0, 3);
            }
            set
            {
                SetChannelBool(0x0201, 0x01, 0, 3, value);
            }

        }
        /// <summary>
        /// Sets when an alarm has been generated because the channel is low
        /// </summary>
        public bool InputCurrentlyLow
        {
            get
            {
                return GetChannelBool(0x0201, 0x01, 0, 4);
            }
            set
            {
                SetChannelBool(0x0201, 0x01, 0, 4, value);
            }
        }
        /// <summary>
        /// Sets when an alarm has been generated because the channel is high
        /// </summary>
        public bool InputCurrentlyHigh
        {
            get
            {
                return GetChannelBool(0x0201, 0x01, 0, 5);
            }
            set
            {
                SetChannelBool(0x0201, 0x01, 0, 5, value);
            }
        }
        /// <summary>
        /// The hidden bit affects the readout and printout for the channel.
        /// </summary>
        public bool Hidden
        {
            get
            {
                return GetChannelBool(0x020a, 0x00, 0x01, 0);
            }
        }

        #endregion

        #region Unsigned 16 bit variables
        /// <summary>
        /// The max side alarm level that triggers the alarm function for highs. Applies to the channel is actual measuring. 
        /// </summary>
        public ushort HighThreshold
        {
            // The stride is 4 because the high and low thresholds are interleaved per channel:
            // channel 1's high threshold is at 0x0214.
            get
            {
                return GetUShortHL(0x0210, 2 * 2);
            }
            set
            {
                SetUShortHL(0x0210, 2 * 2, value);
            }
        }
        /// <summary>
        /// The max side alarm level that triggers the alarm function for lows. Applies to the channel is actual measuring.
        /// </summary>
        public ushort LowThreshold
        {
            get
            {
                return GetUShortHL(0x0212, 2 * 2);
            }
            set
            {
                SetUShortHL(0x0212, 2 * 2, value);
            }
        }
        /// <summary>
        /// The offset of the data in the readings array that holds the bits that control actions caused by profiling.
        /// Measured in bytes (Add 1 to this number to get the actual reading number).
        /// </summary>
        public short ProfileOffset
        {
            get
            {
                return GetShortHL(0x0250, 2);                
            }
            set
            {
                SetShortHL(0x0250, 2, value);
            }
        }
        #endregion

        #region Channel Profiling One Byte Variables
        /// <summary>
        /// This bit indicates if the channel is currently in a low alarm condition
        /// </summary>
        public bool ProfCurrentlyLow
        {
            get
            {
                return GetChannelBool(0x0260, 0x01, 0, 0);
            }
            set
            {
                SetChannelBool(0x0260, 0x01, 0, 0, value);
            }
        }
        /// <summary>
        /// This bit indicates if the channel is currently in a high alarm condition.
        /// </summary>
        public bool ProfCurrentlyHigh
        {
            get
            {
                return GetChannelBool(0x0260, 0x01, 0, 1);

            }
            set
            {
                SetChannelBool(0x0260, 0x01, 0, 1, value);
            }
        }
        /// <summary>
        /// This bit indicates if the channel has just moved into a low alarm condition
        /// </summary>
        public bool ProfNormalToLow
        {
            get
            {
                return GetChannelBool(0x0260, 0x01, 0, 2);
            }
            set
            {
                SetChannelBool(0x0260, 0x01, 0, 2, value);
            }
        }
        /// <summary>
        /// This bit indicates if the channel has just moved into a high alarm condition.
        /// </summary>
        public bool ProfNormalToHigh
        {
            get
            {
                return GetChannelBool(0x0260, 0x01, 0, 3);
            }
            set
            {
                SetChannelBool(0x0260, 0x01, 0, 3, value);
            }
        }
        /// <summary>
        /// This bit indicates if the channel has just returned to normal from a low alarm condition
        /// </summary>
        public bool ProfLowToNormal
        {
            get
            {
                return GetChannelBool(0x0260, 0x01, 0, 4);
            }
            set
            {
                SetChannelBool(0x0260, 0x01, 0, 4, value);
            }
        }
        /// <summary>
        /// This bit indicates if the channel has just returned to normal from a high alarm condition
        /// </summary>
        public bool ProfHighToNormal
        {
            get
            {
                return GetChannelBool(0x0260, 0x01, 0, 5);
            }
            set
            {
                SetChannelBool(0x0260, 0x01, 0, 5, value);
            }
        }
        /// <summary>
        /// The number of samples the channel must be within the normal range.
        /// </summary>
        public byte ProfileDeadband
        {
            get
            {
                return GetChannelBits(0x0268, 0x01, offsetType.Byte, 0, 0xff);
            }
            set
            {
                SetChannelBits(0x0268, 0x01, offsetType.Byte, 0, 0xff, value);
            }
        }

        #endregion

        #region Two byte variables
        /// <summary>
        /// The offset in the Profile Table that holds the start address if profiling.
        /// </summary>
        public ushort ProfilePointer
        {
            get
            {
                return GetUShortHL(0x0270, 2);
            }
        }
        #endregion

        #region 1 Byte Profiling Variables
        /// <summary>
        /// The profile ID for the timer based profiling on
        /// </summary>
        public byte SendOptionId
        {
            get
            {
                return GetChannelBits(0x0290, 1, offsetType.Byte, 0, 0x03);
            }
            set
            {
                SetChannelBits(0x0290, 1, offsetType.Byte, 0, 0x03, value);
            }
        }
        /// <summary>
        /// Indicates that the logger is to repeat the WTW sending process at the end of profiling 
        /// </summary>
        public bool RepeatDataSend
        {
            get
            {
                return GetChannelBool(0x0290,1,0,2);
            }
            set
            {
                SetChannelBool(0x0290, 1, 0, 2, value);
            }
        }
        /// <summary>
        /// Indicates a profile has run and that an alarm is to be sent.
        /// </summary>
        public bool SendProfileAlarm
        {
            get
            {
                return GetChannelBool(0x0290, 1, 0, 3);
            }
        }
        /// <summary>
        /// Indicates that the logger should use the deviation profile to determine dates and times when profiling is to be started.
        /// </summary>
        public bool SendDeviationProfile
        {
            get
            {
                return GetChannelBool(0x0290, 1, 0, 4);
            }
        }
        /// <summary>
        /// This bit indicates the the Weekend Profile should be used when a weekend occurs.
        /// </summary>
        public bool WeekendProfile
        {
            get
            {
                return GetChannelBool(0x0290, 1, 0, 5);
            }
        }
        /// <summary>
        /// Indicates to shift using day dsl if selected versus using one hour of DST.
        /// </summary>
        public bool ShiftProfileDsl
        {
            get
            {
                return GetChannelBool(0x0290, 1, 0, 6);
            }
        }
        /// <summary>
        /// Always use standard time to offset sample on the minute calulations(used for DST).
        /// </summary>
        public bool SampleOnMinute
        {
            get
            {
                return GetChannelBool(0x0290, 1, 0, 7);
            }
        }
        /// <summary>
        /// Number of times to repeat a profile based alarm.
        /// </summary>
        public byte NumAlarmRepeats
        {
            get
            {
                // A stride of 0 means every channel reads and writes the same byte.
                return GetChannelBits(0x0299, 0, offsetType.Byte, 0, 0xff);
            }
            set
            {
                SetChannelBits(0x0299, 0, offsetType.Byte, 0, 0xff, value);
            }
        }
        /// <summary>
        /// The interval between multiple profile alarms due to an alarm condition.
        /// </summary>
        public byte AlarmRepeatInterval
        {
            get
            {
                return GetChannelBits(0x029a, 0, offsetType.Byte, 0, 0xff);
            }
            set
            {
                SetChannelBits(0x029a, 0, offsetType.Byte, 0, 0xff, value);
            }
        }
        #endregion
        #region Unused variables
        /// <summary>
        /// The maximum number of UDP Readings the group messaging can hold
        /// </summary>
        public byte UDPMax
        {
            get
            {
                return GetChannelBits(0x02ed, 0, offsetType.Byte, 0, 0xff);
            }
        }
        #endregion
        /// <summary>
        /// The bytes per reading for the channel. 
        /// The way to calculate the readings array is to take the number of days since the last Day1 then multiply that by the Logging Frequency(Period) then multiply that that by the Bytes per Reading to give the total bytes that the channel is using.
        /// </summary>
        public int BytesPerReading
        {
            // Strategies other than 2, 3, 4 and 6 report 0 bytes. Since the profile table size is
            // calculated from this value, such a channel gets a profile table with only the 7-byte
            // header.
            get
            {
                switch (Strategy)
                {
                    case 2:
                    case 3:
                        return 2;
                    case 4:
                    case 6:
                        return 1;
                    default:
                        return 0;
                }
            }
        }
    }
}
