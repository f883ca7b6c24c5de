/*
 * Provides typed views over logger table bytes. Most classes extend TableByteEditor and turn each
 * property into a bit, byte or 16-bit read or write at a fixed address through the inherited
 * helpers. CelloProfile and ChannelLine only hold values given to their constructors. The
 * advanced-alarm types share one address scheme: AdvAlarmChannel picks a 16-byte block from 0x980
 * by channel index, reads its profile words and flags, and builds six AdvAlarm objects whose flag
 * bytes sit at block + 5 upward. AdvAlmThreshold finds one threshold word per alarm type inside a
 * profile area, stepping by the maximum profile size.
 */
namespace JALVOLIO.GPS.Types
{
    using System;
    using System.Collections.Generic;

    using JALVOLIO.Utils;

    /// <summary>
    /// Byte 0x2CF holds the flags for both outputs: output 1 in bits 0 to 3 and output 2 in bits 4
    /// to 7, each in the order enabled, channel, pulsing, state. Each output then has two phases of
    /// start and end hour and minute, output 1 at 0x2D0 to 0x2D7 and output 2 at 0x2F6 to 0x2FD.
    /// </summary>
    public class ClockedOutput : TableByteEditor
    {
        public ClockedOutput(TableBase table, ushort startAddress)
            : base(table, startAddress)
        {
        }

        public bool ClockedOutput1Enabled
        {
            get
            {
                return GetBool(0x2CF, 0);
            }
            set
            {
                SetBool(0x2CF, 0, value);
            }
        }

        public bool ClockedOutput2Enabled
        {
            get
            {
                return GetBool(0x2CF, 4);
            }
            set
            {
                SetBool(0x2CF, 4, value);
            }
        }

        /// <summary>
        /// Bit 1 clear reads as channel 1 and set reads as channel 2. The setter accepts only 1 or
        /// 2 and throws for any other value before touching the byte.
        /// </summary>
        public int ClockedOutput1Channel
        {
            get
            {
                return GetBool(0x2CF, 1) ? 2 : 1;
            }
            set
            {
                if (value != 1 && value != 2) throw new Exception("Value can only be 1 or 2.");
                SetBool(0x2CF, 1, (value == 2));
            }
        }

        /// <summary>
        /// Same encoding as ClockedOutput1Channel, using bit 5 instead of bit 1.
        /// </summary>
        public int ClockedOutput2Channel
        {
            get
            {
                return GetBool(0x2CF, 5) ? 2 : 1;
            }
            set
            {
                if (value != 1 && value != 2) throw new Exception("Value can only be 1 or 2.");
                SetBool(0x2CF, 5, (value == 2));
            }
        }

        public bool ClockedOutput1Pulsing
        {
            get
            {
                return GetBool(0x2CF, 2);
            }
            set
            {
                SetBool(0x2CF, 2, value);
            }
        }

        public bool ClockedOutput2Pulsing
        {
            get
            {
                return GetBool(0x2CF, 6);
            }
            set
            {
                SetBool(0x2CF, 6, value);
            }
        }

        /// <summary>
        /// The state bits 3 and 7 are read-only here; neither state property has a setter.
        /// </summary>
        public bool ClockedOutput1State
        {
            get
            {
                return GetBool(0x2CF, 3);
            }
        }

        public bool ClockedOutput2State
        {
            get
            {
                return GetBool(0x2CF, 7);
            }
        }

        /// <summary>
        /// Uses the full 0 to 255 mask and does no hour or minute range check, so the stored value
        /// is whatever the caller passes.
        /// </summary>
        public int CO1Phase1StartHour
        {
            get
            {
                return GetByte(0x2D0, 0, 255);
            }
            set
            {
                SetByte(0x2D0, 0, 255, value);
            }
        }

        public int CO1Phase1StartMinute
        {
            get
            {
                return GetByte(0x2D1, 0, 255);
            }
            set
            {
                SetByte(0x2D1, 0, 255, value);
            }
        }

        public int CO1Phase1EndHour
        {
            get
            {
                return GetByte(0x2D2, 0, 255);
            }
            set
            {
                SetByte(0x2D2, 0, 255, value);
            }
        }

        public int CO1Phase1EndMinute
        {
            get
            {
                return GetByte(0x2D3, 0, 255);
            }
            set
            {
                SetByte(0x2D3, 0, 255, value);
            }
        }

        public int CO1Phase2StartHour
        {
            get
            {
                return GetByte(0x2D4, 0, 255);
            }
            set
            {
                SetByte(0x2D4, 0, 255, value);
            }
        }

        public int CO1Phase2StartMinute
        {
            get
            {
                return GetByte(0x2D5, 0, 255);
            }
            set
            {
                SetByte(0x2D5, 0, 255, value);
            }
        }

        public int CO1Phase2EndHour
        {
            get
            {
                return GetByte(0x2D6, 0, 255);
            }
            set
            {
                SetByte(0x2D6, 0, 255, value);
            }
        }

        public int CO1Phase2EndMinute
        {
            get
            {
                return GetByte(0x2D7, 0, 255);
            }
            set
            {
                SetByte(0x2D7, 0, 255, value);
            }
        }

        /// <summary>
        /// Output 2's phase bytes start at 0x2F6 rather than right after output 1's, but keep the
        /// same eight-byte order.
        /// </summary>
        public int CO2Phase1StartHour
        {
            get
            {
                return GetByte(0x2F6, 0, 255);
            }
            set
            {
                SetByte(0x2F6, 0, 255, value);
            }
        }

        public int CO2Phase1StartMinute
        {
            get
            {
                return GetByte(0x2F7, 0, 255);
            }
            set
            {
                SetByte(0x2F7, 0, 255, value);
            }
        }

        public int CO2Phase1EndHour
        {
            get
            {
                return GetByte(0x2F8, 0, 255);
            }
            set
            {
                SetByte(0x2F8, 0, 255, value);
            }
        }

        public int CO2Phase1EndMinute
        {
            get
            {
                return GetByte(0x2F9, 0, 255);
            }
            set
            {
                SetByte(0x2F9, 0, 255, value);
            }
        }

        public int CO2Phase2StartHour
        {
            get
            {
                return GetByte(0x2FA, 0, 255);
            }
            set
            {
                SetByte(0x2FA, 0, 255, value);
            }
        }

        public int CO2Phase2StartMinute
        {
            get
            {
                return GetByte(0x2FB, 0, 255);
            }
            set
            {
                SetByte(0x2FB, 0, 255, value);
            }
        }

        public int CO2Phase2EndHour
        {
            get
            {
                return GetByte(0x2FC, 0, 255);
            }
            set
            {
                SetByte(0x2FC, 0, 255, value);
            }
        }

        public int CO2Phase2EndMinute
        {
            get
            {
                return GetByte(0x2FD, 0, 255);
            }
            set
            {
                SetByte(0x2FD, 0, 255, value);
            }
        }
    }

    /// <summary>
    /// Reads one 16-bit threshold per alarm type from a profile area, where each type owns a slot
    /// of maxSize bytes starting at the profile start address.
    /// </summary>
    public class AdvAlmThreshold : TableByteEditor
    {
        private int almType;

        private ushort pSA;

        private ushort maxSize;

        internal AdvAlmThreshold(TableBase table, ushort startAdd, int alarmType, ushort profStrtAdd, ushort maxsize)
            : base(table, startAdd)
        {
            this.almType = alarmType;
            this.pSA = profStrtAdd;
            this.maxSize = maxsize;
        }

        public ushort ThresholdValue
        {
            get
            {
                // Example: pSA 0x1000, type 2 and maxSize 0x40 give 0x1000 + 2 * 0x40 = 0x1080.
                // The sum is cast to ushort, so it wraps past 0xFFFF.
                return (GetUShortHL((ushort)(this.pSA + (this.almType * this.maxSize))));
            }

            set
            {
                SetUShortHL((ushort)(this.pSA + (this.almType * this.maxSize)), value);
            }
        }

        /// <summary>
        /// Overwrites the three stored fields before reading, so any later use of ThresholdValue on
        /// this object keeps these new arguments.
        /// </summary>
        public ushort GetThresholdValue(ushort profileStartAddr, int alarmType, ushort maxsize)
        {
            this.almType = alarmType;
            this.pSA = profileStartAddr;
            this.maxSize = maxsize;
            return this.ThresholdValue;
        }
    }

    /// <summary>
    /// Holds a profile's address, byte count and position plus a status byte, which the read-only
    /// flags below decode. Unlike the other types here, it reads no table bytes.
    /// </summary>
    public class CelloProfile
    {
        /// <summary>
        /// Byte description
        /// Bit 0 -- Logger has told the PC it has succesfully received the profile
        /// Bit 1 -- Tells the PC when the whole profile was sent to the logger.
        /// Bit 2 -- Chunk 0 sent
        /// Bit 3 -- Chunk 1 sent
        /// Bit 4 -- Chunk 2 sent
        /// Bit 5 -- Chunk 3 sent
        /// Bit 6 -- Chunk 4 sent
        /// Bit 7 -- Reserved
        /// </summary>
        private byte updateByte;

        public CelloProfile(ushort address, int byteCount, int position, byte updateByte)
        {
            this.updateByte = updateByte;
            this.Address = address;
            this.ByteCount = byteCount;
            this.Position = position;
        }

        public ushort Address { get; private set; }

        public int ByteCount { get; private set; }

        public int Position { get; internal set; }

        public bool LoggerAcknowledged
        {
            get
            {
                return (this.updateByte & 0x01) > 0;
            }
        }

        public bool ProfileSent
        {
            get
            {
                return (this.updateByte & 0x02) > 0;
            }
        }

        public int LastChunkSent
        {
            get
            {
                // Counts consecutive set bits from bit 2 upward and stops at the first clear one,
                // so 0x1C (bits 2, 3 and 4) gives 3 and 0x14 gives 1 because bit 3 is clear. With
                // bits 2 to 7 all set the count reaches 6: the byte widens to int, bit 8 is zero
                // and the loop ends.
                int shift = 2;
                int count = 0;
                while (((this.updateByte >> shift) & 0x01) > 0)
                {
                    shift++;
                    count++;
                }

                return count;
            }
        }
    }

    /// <summary>
    /// Pairs a list of notepad fields with a line number and derives index from that number. The
    /// list is stored as given.
    /// </summary>
    public class ChannelLine
    {
        public ChannelLine(List<GPS_NotepadField> fields, int lineNumber)
        {
            Fields = fields;
            // Integer division maps line numbers in pairs: 3 and 4 give 0, 5 and 6 give 1, and 1
            // or 2 give -1.
            index = ((lineNumber - 1) / 2) - 1;
            LineNumber = lineNumber;
        }

        public List<GPS_NotepadField> Fields { get; private set; }

        public int index { get; private set; }

        public int LineNumber { get; private set; }
    }
    
    #region ADVANCED ALARMS

    /// <summary>
    /// Defines the Type 0, 1, 2, 3, 4 and 5 advanced alarms.
    /// (0 - UnitsLessThan, 1 - UnitsGreaterThan, 2 - ProfileDeviation, 3 - Doubling, 4 - Halving, 5 - LowFlow).
    /// Defined at the logger start address (startAdd).
    /// </summary>
    public class AdvAlarm : TableByteEditor
    {
        #region "Fields"
        /// <summary>
        /// Address of this channel's first alarm flag byte, fixed at construction as the channel
        /// block address plus 5.
        /// </summary>
        private readonly ushort _chLoc;
        private readonly int _almType;
        #endregion

        #region CONSTRUCTORS
        /// <summary>
        /// Defines the Type 0, 1, 2, 3, 4 and 5 advanced alarms.
        /// (0 - UnitsLessThan, 1 - UnitsGreaterThan, 2 - ProfileDeviation, 3 - Doubling, 4 - Halving, 5 - LowFlow).
        /// Defined at the logger start address (startAdd).
        /// </summary>
        internal AdvAlarm(GPS_AdvAlarmsTable table, ushort startAdd, ushort channelLocation, int alarmType)
            : base(table, startAdd)
        {
            // Flags for alarm types 0 to 5 sit in consecutive bytes at block + 5 to block + 10.
            // For the channel at 0x980, type 2 uses 0x987.
            this._chLoc = (ushort)(channelLocation + 5);
            this._almType = alarmType;
        }
        #endregion

        #region Properties
        /// <summary>
        /// All five flag properties read and write bits 0, 2, 4, 6 and 7 of the single byte at
        /// _chLoc + _almType.
        /// </summary>
        public bool CurrentlyInAlarm
        {
            get
            {
                return GetBool((ushort)(this._chLoc + this._almType), 0);
            }
            set
            {
                SetBool((ushort)(this._chLoc + this._almType), 0, value);
            }
        }

        public bool NormalToAlarm
        {
            get
            {
                return GetBool((ushort)(this._chLoc + this._almType), 2);
            }
            set
            {
                SetBool((ushort)(this._chLoc + this._almType), 2, value);
            }
        }

        public bool AlarmToNormal
        {
            get
            {
                return GetBool((ushort)(this._chLoc + this._almType), 4);
            }
            set
            {
                SetBool((ushort)(this._chLoc + this._almType), 4, value);
            }
        }

        public bool DailyOrWeekly
        {
            get
            {
                return GetBool((ushort)(this._chLoc + this._almType), 6);
            }
            set
            {
                SetBool((ushort)(this._chLoc + this._almType), 6, value);
            }
        }

        public bool ProfileOrThreshold
        {
            get
            {
                return GetBool((ushort)(this._chLoc + this._almType), 7);
            }
            set
            {
                SetBool((ushort)(this._chLoc + this._almType), 7, value);
            }
        }
        #endregion
    }

    /// <summary>
    /// Defines the advanced alarm channels in a logger.
    /// Gets the starting address of each channel.
    /// </summary>
    public class AdvAlarmChannel : TableByteEditor
    {
        #region "Fields"
        private readonly GPS_AdvAlarmsTable _theTable;
        /// <summary>
        /// Public and writable, but _address is computed from it once in the constructor. Changing
        /// it later moves only AdvAlChLocation, not the properties that use _address.
        /// </summary>
        public int ChannelIndex;
        private readonly ushort _address;
        private readonly List<AdvAlarm> _advAlarms = new List<AdvAlarm>();
        #endregion

        #region CONSTRUCTORS

        /// <summary>
        /// ChannelIndex must be set before _address because AdvAlChLocation reads it. The six
        /// AdvAlarm objects, one for each type 0 to 5, all take this channel's block address.
        /// </summary>
        public AdvAlarmChannel(GPS_AdvAlarmsTable table, int channelIndex, ushort startAdd)
            : base(table, startAdd)
        {
            this.ChannelIndex = channelIndex;
            this._address = this.AdvAlChLocation;
            var _tempMPSize = this.MaxProfileSize;
            this._theTable = table;
            var _tempStrAdress = this.ProfileStartAddress;
            for (int i = 0; i < 6; i++)
            {
                _advAlarms.Add(new AdvAlarm(table, startAdd, _address, i));
            }
        }
        #endregion

        #region PROPERTIES
        /// <summary>
        /// Recomputed from ChannelIndex on every read, unlike the cached _address.
        /// </summary>
        public ushort AdvAlChLocation
        {
            get
            {
                return GetAdvAlChLocation(this.ChannelIndex);
            }
        }

        /// <summary>
        /// True exactly when the profile start word at block + 0 is non-zero.
        /// </summary>
        public bool AdvAlmEnabled
        {
            get
            {
                return this.SetEnabled();
            }
        }

        /// <summary>
        /// The byte at block + 4 carries the channel's summary and profile flags in bits 0, 1, 6
        /// and 7.
        /// </summary>
        public bool SummaryValueLow
        {
            get
            {
                return GetBool((ushort)(this._address + 4), 0);
            }
            set
            {
                SetBool((ushort)(this._address + 4), 0, value);
            }
        }

        public bool SummaryValueHigh
        {
            get
            {
                return GetBool((ushort)(this._address + 4), 1);
            }
            set
            {
                SetBool((ushort)(this._address + 4), 1, value);
            }
        }

        public bool ShiftProfilesForDSTChange
        {
            get
            {
                return GetBool((ushort)(this._address + 4), 6);
            }
            set
            {
                SetBool((ushort)(this._address + 4), 6, value);
            }
        }

        public bool ProfileControlAlarms
        {
            get
            {
                return GetBool((ushort)(this._address + 4), 7);
            }
            set
            {
                SetBool((ushort)(this._address + 4), 7, value);
            }
        }

        /// <summary>
        /// The enter and leave persistence values are the single bytes at block + 12 and block +
        /// 13.
        /// </summary>
        public byte EnterPersistenceValue
        {
            get
            {
                return GetByte((ushort)(this._address + 12), 0, 255);
            }
            set
            {
                SetByte((ushort)(this._address + 12), 0, 255, value);
            }
        }

        public byte LeavePersistenceValue
        {
            get
            {
                return GetByte((ushort)(this._address + 13), 0, 255);
            }
            set
            {
                SetByte((ushort)(this._address + 13), 0, 255, value);
            }
        }

        /// <summary>
        /// Word at block + 14 and block + 15, the last two bytes of the channel's 16-byte block,
        /// read with the HL accessor like the profile words.
        /// </summary>
        public ushort HysteresisValue
        {
            get
            {
                return GetUShortHL((ushort)(this._address + 14));
            }
            set
            {
                SetUShortHL((ushort)(this._address + 14), value);
            }
        }

        public List<AdvAlarm> AdvAlarms
        {
            get
            {
                return this._advAlarms;
            }
        }

        /// <summary>
        /// The words at block + 0 and block + 2 have no setter here. ProfileStartAddress also
        /// decides AdvAlmEnabled.
        /// </summary>
        public ushort ProfileStartAddress
        {
            get
            {
                return GetUShortHL(this._address);
            }
        }

        public ushort MaxProfileSize
        {
            get
            {
                return GetUShortHL((ushort)(this._address + 2));
            }
        }
        #endregion

        #region PRIVATE METHODS
        private bool SetEnabled()
        {
            if (this.ProfileStartAddress > 0)
                return true;

            return false;
        }

        /// <summary>
        /// Forwards to the owning table's LastWriteCopy.
        /// </summary>
        public LastWriteBuffer LastWriteCopy
        {
            get
            {
                return _theTable.LastWriteCopy;
            }
        }

        /// <summary>
        /// Channels 0 to 7 map to 0x980 plus 0x10 per channel, so channel 3 gives 0x9B0. Any other
        /// index returns 0, and every offset above then falls in bytes 0 to 15.
        /// </summary>
        private ushort GetAdvAlChLocation(int ch)
        {
            const ushort advAlChLocation1 = 0x980;
            const ushort advAlChLocation2 = 0x990;
            const ushort advAlChLocation3 = 0x9a0;
            const ushort advAlChLocation4 = 0x9b0;
            const ushort advAlChLocation5 = 0x9c0;
            const ushort advAlChLocation6 = 0x9d0;
            const ushort advAlChLocation7 = 0x9e0;
            const ushort advAlChLocation8 = 0x9f0;
            switch (ch)
            {
                case 0:
                    return advAlChLocation1;
                case 1:
                    return advAlChLocation2;
                case 2:
                    return advAlChLocation3;
                case 3:
                    return advAlChLocation4;
                case 4:
                    return advAlChLocation5;
                case 5:
                    return advAlChLocation6;
                case 6:
                    return advAlChLocation7;
                case 7:
                    return advAlChLocation8;
                default:
                    return 0;
            }
        }
        #endregion
    }
	#endregion
}
