/*
 * Maps logger setup bytes for alarms, dial-out numbers, modem and GPRS settings, SMS options and
 * transient capture onto typed properties. Each class is a thin TableByteEditor whose properties
 * call the inherited byte, bit, word and string helpers at fixed addresses. Some classes use the
 * same addresses differently: NewlogGprsSetup uses 0x300 to 0x325, which NewlogDialoutNumbers
 * reads as phone numbers, and address 0x2EB bit 7 serves both TriggerGprs and MatchCsd2Cli. Packed
 * bytes are split by offset and mask, as in 0x2EB and 0x2EC. Only SMSSendFrequency, SMSSendDay,
 * GSMClass, ModemResetEnable and ModemResetTime add logic beyond a single read or write.
 */
namespace JALVOLIO.GPS.Types
{
    using JALVOLIO.Utils;

    /// <summary>
    /// Alarm window bytes at 0x63 and 0x64, flags in 0x200, 0x209 and 0x20E, and the regular alarm
    /// day, hour and minute at 0x20B to 0x20D.
    /// </summary>
    public class NewlogAlarmSetup : TableByteEditor
    {
        public NewlogAlarmSetup(TableBase table, ushort startAddress)
            : base(table, startAddress)
        {
        }

        public byte WindowStart
        {
            get
            {
                return GetByte(0x63, 0, 255);
            }
            set
            {
                SetByte(0x63, 0, 255, value);
            }
        }

        /// <summary>
        /// 100 is 0x64, the byte right after WindowStart.
        /// </summary>
        public byte WindowEnd
        {
            get
            {
                return GetByte(100, 0, 255);
            }
            set
            {
                SetByte(100, 0, 255, value);
            }
        }

        public bool RegularAlarm
        {
            get
            {
                return GetBool(0x0200, 1);
            }
            set
            {
                SetBool(0x0200, 1, value);
            }
        }

        /// <summary>
        /// The pending flags in bits 6 and 7 of 0x200 are read-only here; only bit 1 of that byte
        /// is writable through this class.
        /// </summary>
        public bool TestCallAlarmPending
        {
            get
            {
                return GetBool(0x0200, 6);
            }
        }

        public bool AlarmPending
        {
            get
            {
                return GetBool(0x0200, 7);
            }
        }

        /// <summary>
        /// Bits 0, 1, 6 and 7 of 0x209 are writable; bits 2 and 3 are exposed read-only below.
        /// </summary>
        public bool Divide20By12
        {
            get
            {
                return GetBool(0x0209, 0);
            }
            set
            {
                this.SetBool(0x209, 0, value);
            }
        }

        public bool Divide64By12
        {
            get
            {
                return GetBool(0x0209, 1);
            }
            set
            {
                this.SetBool(0x209, 1, value);
            }
        }

        public bool RandomMin6F
        {
            get
            {
                return GetBool(0x0209, 2);
            }
        }

        public bool RandomMin6E
        {
            get
            {
                return GetBool(0x0209, 3);
            }
        }

        public bool RxIntervalInMins
        {
            get
            {
                return GetBool(0x209, 6);
            }
            set
            {
                SetBool(0x209, 6, value);
            }
        }

        public bool TxIntervalInMins
        {
            get
            {
                return GetBool(0x209, 7);
            }
            set
            {
                SetBool(0x209, 7, value);
            }
        }

        public byte RegularAlarmDay
        {
            get
            {
                return GetByte(0x020B, 0, 255);
            }
            set
            {
                SetByte(0x020B, 0, 255, value);
            }
        }

        public byte RegularAlarmHour
        {
            get
            {
                return GetByte(0x020C, 0, 255);
            }
            set
            {
                SetByte(0x020C, 0, 255, value);
            }
        }

        public byte RegularAlarmMinute
        {
            get
            {
                return GetByte(0x020D, 0, 255);
            }
            set
            {
                SetByte(0x020D, 0, 255, value);
            }
        }

        /// <summary>
        /// X28 and ClearAlarmFlags are getters only, while bits 3 and 6 of 0x20E can be set.
        /// </summary>
        public bool X28
        {
            get
            {
                return GetBool(0x020E, 0);
            }
        }

        public bool CompressedData
        {
            get
            {
                return GetBool(0x020E, 3);
            }
            set
            {
                SetBool(0x020E, 3, value);
            }
        }

        public bool ClearAlarmFlags
        {
            get
            {
                return GetBool(0x020E, 5);
            }
        }

        public bool ClearAlarmsOnRetry
        {
            get
            {
                return GetBool(0x020E, 6);
            }
            set
            {
                SetBool(0x020E, 6, value);
            }
        }

        /// <summary>
        /// Decodes the day byte: 0 gives 0, bit 7 set gives 1, and any other non-zero value gives
        /// 2. For 0x85 it returns 1 and SMSSendDay returns 5; for 0x03 it returns 2, with day 3.
        /// </summary>
        public int SMSSendFrequency
        {
            get
            {
                byte day = this.RegularAlarmDay;
                if (day == 0)
                    return 0;
                
                if (0x80 == (day & 0x80))
                    return 1;

                return 2;
            }
        }

        public int SMSSendDay
        {
            get
            {
                // Keeps bits 0 to 4, so the day ranges from 0 to 31. Neither property reads bits 5
                // and 6.
                return this.RegularAlarmDay & 0x1F;
            }
        }
    }

    /// <summary>
    /// Six 16-byte strings laid end to end from 0x300 to 0x35F. 800 is 0x320, the slot right after
    /// DialoutNumber2.
    /// </summary>
    public class NewlogDialoutNumbers : TableByteEditor
    {
        public NewlogDialoutNumbers(TableBase table, ushort startAddress)
            : base(table, startAddress)
        {
        }

        public string DialoutNumber1
        {
            get
            {
                return GetString(0x300, 0x10);
            }
            set
            {
                SetString(0x300, 0x10, value);
            }
        }

        public string DialoutNumber2
        {
            get
            {
                return GetString(0x310, 0x10);
            }
            set
            {
                SetString(0x310, 0x10, value);
            }
        }

        public string DialoutNumber3
        {
            get
            {
                return GetString(800, 0x10);
            }
            set
            {
                SetString(800, 0x10, value);
            }
        }

        public string PressureControlSms
        {
            get
            {
                return GetString(0x330, 0x10);
            }
            set
            {
                SetString(0x330, 0x10, value);
            }
        }

        public string DataAndAlarmSms
        {
            get
            {
                return GetString(0x340, 0x10);
            }
            set
            {
                SetString(0x340, 0x10, value);
            }
        }

        public string OwnNumber
        {
            get
            {
                return GetString(0x350, 0x10);
            }
            set
            {
                SetString(0x350, 0x10, value);
            }
        }
    }

    /// <summary>
    /// Mixes read-only bytes with settable ones. The modem bytes 0x2EB and 0x2EC each hold several
    /// fields.
    /// </summary>
    public class NewlogDialoutSetup : TableByteEditor
    {
        public NewlogDialoutSetup(TableBase table, ushort startAddress)
            : base(table, startAddress)
        {
        }

        /// <summary>
        /// Bytes 0x6D to 0x6F have getters only.
        /// </summary>
        public byte SupportsAlwaysOn
        {
            get
            {
                return GetByte(0x6D, 0, 255);
            }
        }

        public byte WakeupDelayTx
        {
            get
            {
                return GetByte(0x6E, 0, 255);
            }
        }

        public byte WakeupDelayRx
        {
            get
            {
                return GetByte(0x6F, 0, 255);
            }
        }

        public byte RepeatDataSendCount
        {
            get
            {
                return GetByte(0x0299, 0, 255);
            }
            set
            {
                SetByte(0x0299, 0, 255, value);
            }
        }

        public byte RepeatDataInterval
        {
            get
            {
                return GetByte(0x29A, 0, 255);
            }
            set
            {
                SetByte(0x29A, 0, 255, value);
            }
        }

        /// <summary>
        /// Bytes 0x29B to 0x2A1 are read-only, while the data message bytes at 0x2A2 to 0x2A5 and
        /// the repeat settings at 0x299 and 0x29A are settable.
        /// </summary>
        public byte DeviationProfileHour
        {
            get
            {
                return GetByte(0x29B, 0, 255);
            }
        }

        public byte DeviationProfileMinute
        {
            get
            {
                return GetByte(0x29C, 0, 255);
            }
        }

        public byte MonitoringPointNo
        {
            get
            {
                return GetByte(0x29D, 0, 255);
            }
        }

        public byte MaxProfileLength
        {
            get
            {
                return GetByte(0x29E, 0, 255);
            }
        }

        public byte PressureProtocolId
        {
            get
            {
                return GetByte(0x29F, 0, 255);
            }
        }

        public byte PressureDcs
        {
            get
            {
                return GetByte(0x2A0, 0, 255);
            }
        }

        public byte PressureValidPeriod
        {
            get
            {
                return GetByte(0x2A1, 0, 255);
            }
        }

        public byte DataProtocolId
        {
            get
            {
                return GetByte(0x2A2, 0, 255);
            }
            set
            {
                SetByte(0x2A2, 0, 255, value);
            }
        }

        public byte DataDcs
        {
            get
            {
                return GetByte(0x2A3, 0, 255);
            }
            set
            {
                SetByte(0x2A3, 0, 255, value);
            }
        }

        public byte DataValidPeriod
        {
            get
            {
                return GetByte(0x2A4, 0, 255);
            }
            set
            {
                SetByte(0x2A4, 0, 255, value);
            }
        }

        public byte MinTimeForRxMsg
        {
            get
            {
                return GetByte(0x2A5, 0, 255);
            }
            set
            {
                SetByte(0x2A5, 0, 255, value);
            }
        }

        /// <summary>
        /// RecordErrors and SendErrors share 0x2BE, read with offsets 0 and 4 and mask 15, which
        /// splits the byte into two four-bit counts in the way GSMClass splits 0x2EB.
        /// </summary>
        public byte RecordErrors
        {
            get
            {
                return GetByte(0x2BE, 0, 15);
            }
            set
            {
                SetByte(0x2BE, 0, 15, value);
            }
        }

        public byte SendErrors
        {
            get
            {
                return GetByte(0x2BE, 4, 15);
            }
            set
            {
                SetByte(0x2BE, 4, 15, value);
            }
        }

        public byte DstHourShift
        {
            get
            {
                return GetByte(0x2BF, 0, 255);
            }
        }

        public bool GprsSupport
        {
            get
            {
                return GetBool(0x02EA, 3);
            }
        }

        /// <summary>
        /// Uses the low four bits of 0x2EB (mask 15), leaving bits 4 and 5 to GSMClass and bits 6
        /// and 7 to the flags below.
        /// </summary>
        public byte ModemPollInterval
        {
            get
            {
                return GetByte(0x02EB, 0, 15);
            }
            set
            {
                SetByte(0x2EB, 0, 15, value);
            }
        }

        public string GSMClass
        {
            get
            {
                // Bits 4 and 5 hold the class, so four codes, 0 to 3, fit.
                byte gsmBits = GetByte(0x02EB, 4, 3);
                // Case 3 and default both give UNK; the default only covers a value outside 0 to
                // 3.
                switch (gsmBits)
                {
                    case 0:
                        return "CC";
                    case 1:
                        return "CG";
                    case 2:
                        return "B";
                    case 3:
                        return "UNK";
                    default:
                        return "UNK";
                }
            }
            set
            {
                byte setValue;
                // Any string other than CC, CG or B, including UNK and null, is stored as 3, so it
                // reads back as UNK.
                switch (value)
                {
                    case "CC":
                        setValue = 0;
                        break;
                    case "CG":
                        setValue = 1;
                        break;
                    case "B":
                        setValue = 2;
                        break;
                    default:
                        setValue = 3;
                        break;
                }

                this.SetByte(0x02eb, 4, 3, setValue);
            }
        }

        public bool ModemAlwaysOn
        {
            get
            {
                return GetBool(0x2EB, 6);
            }
            set
            {
                SetBool(0x2EB, 6, value);
            }
        }

        /// <summary>
        /// Uses the same address and bit as NewlogGprsSetup.MatchCsd2Cli.
        /// </summary>
        public bool TriggerGprs
        {
            get
            {
                return GetBool(0x02EB, 7);
            }
            set
            {
                SetBool(0x02EB, 7, value);
            }
        }

        /// <summary>
        /// The whole byte 0x2EC equal to 0xFF means reset is off; any other value counts as
        /// enabled.
        /// </summary>
        public bool ModemResetEnable
        {
            get
            {
                return GetByte(0x02ec, 0, 255) != 0xFF;
            }
        }

        public byte ModemResetTime
        {
            get
            {
                // When reset is disabled, the time reads as 0 rather than the low six bits of
                // 0xFF, which would be 63. Otherwise the time is bits 0 to 5 and
                // ModemResetInterval is bits 6 and 7, so 0x85 gives time 5 and interval 2.
                if (!this.ModemResetEnable) 
                    return 0x00;

                return GetByte(0x02ec, 0, 63);
            }
            set
            {
                SetByte(0x2ec, 0, 63, value);
            }
        }

        public byte ModemResetInterval
        {
            get
            {
                return GetByte(0x02ec, 6, 3);
            }
            set
            {
                this.SetByte(0x02ec, 6, 3, value);
            }
        }

        /// <summary>
        /// Three read-only flags in bits 0 to 2 of 0x2F5.
        /// </summary>
        public bool UseSDSMessages
        {
            get
            {
                return GetBool(0x02F5, 0);
            }
        }

        public bool UseSMS
        {
            get
            {
                return GetBool(0x02F5, 1);
            }
        }

        public bool AutoConfig
        {
            get
            {
                return GetBool(0x02F5, 2);
            }
        }
    }

    /// <summary>
    /// Server name at 0x300 (32 bytes), port through the ASCII integer helpers over six bytes at
    /// 800 (0x320), and a second server name at 0x3B0 (16 bytes).
    /// </summary>
    public class NewlogGprsSetup : TableByteEditor
    {
        public NewlogGprsSetup(TableBase table, ushort startAddress)
            : base(table, startAddress)
        {
        }

        public bool MatchCsd2Cli
        {
            get
            {
                return GetBool(0x2EB, 7);
            }
            set
            {
                SetBool(0x2EB, 7, value);
            }
        }

        public string GprsServerURL1
        {
            get
            {
                return GetString(0x300, 0x20);
            }
            set
            {
                SetString(0x300, 0x20, value);
            }
        }

        public int GprsPort
        {
            get
            {
                return GetAsciiInt(800, 6);
            }
            set
            {
                SetAciiInt(800, 6, value);
            }
        }

        public string GprsServerURL2
        {
            get
            {
                return GetString(0x03b0, 0x10);
            }
            set
            {
                SetString(0x03b0, 0x10, value);
            }
        }
    }

    /// <summary>
    /// Three APN strings laid end to end: 32 bytes at 0x3C0, 32 at 0x3E0 and 16 at 0x400.
    /// </summary>
    public class NewlogGprsSetup1 : TableByteEditor
    {
        public NewlogGprsSetup1(TableBase table, ushort startAddress)
            : base(table, startAddress)
        {
        }

        public string ApnServerName1
        {
            get
            {
                return GetString(0x03c0, 0x20);
            }
            set
            {
                SetString(0x03c0, 0x20, value);
            }
        }

        public string ApnUserName1
        {
            get
            {
                return GetString(0x3e0, 0x20);
            }
            set
            {
                SetString(0x3e0, 0x20, value);
            }
        }

        public string ApnPassword1
        {
            get
            {
                return GetString(0x400, 0x10);
            }
            set
            {
                SetString(0x400, 0x10, value);
            }
        }
    }

    /// <summary>
    /// Byte 0x20F packs two three-bit values, each with a read-only sync flag above it: rx check in
    /// bits 0 to 2 with bit 3, and data send in bits 4 to 6 with bit 7. Byte 0x298 holds eight
    /// writable SMS and GPRS option flags.
    /// </summary>
    public class NewlogSmsSetup : TableByteEditor
    {
        public NewlogSmsSetup(TableBase table, ushort startAddress)
            : base(table, startAddress)
        {
        }

        public byte RegularRxCheck
        {
            get
            {
                return GetByte(0x020f, 0, 7);
            }
            set
            {
                SetByte(0x020f, 0, 7, value);
            }
        }

        public bool SyncMsgRx
        {
            get
            {
                return GetBool(0x020f, 3);
            }
        }

        public byte RegularDataSend
        {
            get
            {
                return GetByte(0x020f, 4, 7);
            }
            set
            {
                SetByte(0x020f, 4, 7, value);
            }
        }

        public bool SyncMsgSend
        {
            get
            {
                return GetBool(0x020f, 7);
            }
        }

        public bool AutomaticSendParams
        {
            get
            {
                return GetBool(0x0298, 0);
            }
            set
            {
                SetBool(0x0298, 0, value);
            }
        }


        public bool ReportMsgCount
        {
            get
            {
                return GetBool(0x0298, 1);
            }
            set
            {
                SetBool(0x0298, 1, value);
            }
        }

        public bool SendLoopback
        {
            get
            {
                return GetBool(0x0298, 2);
            }
            set
            {
                SetBool(0x0298, 2, value);
            }
        }

        public bool SendErrorsWithData
        {
            get
            {
                return GetBool(0x0298, 3);
            }
            set
            {
                SetBool(0x0298, 3, value);
            }
        }

        public bool UseSmsOnWakeup
        {
            get
            {
                return GetBool(0x0298, 4);
            }
            set
            {
                SetBool(0x0298, 4, value);
            }
        }

        public bool SendLatestDataAllChans
        {
            get
            {
                return GetBool(0x0298, 5);
            }
            set
            {
                SetBool(0x0298, 5, value);
            }
        }

        public bool IndexBySms
        {
            get
            {
                return GetBool(0x0298, 6);
            }
            set
            {
                SetBool(0x0298, 6, value);
            }
        }

        public bool UseGprs
        {
            get
            {
                return GetBool(0x0298, 7);
            }
            set
            {
                SetBool(0x0298, 7, value);
            }
        }
    }

    /// <summary>
    /// Transient capture block from 0xB38 to 0xB4C: a sample rate, a trigger flag byte, 16-bit
    /// values at odd addresses two apart, then the recording window times. The words use the LH
    /// accessor, unlike the HL words of the alarm channels.
    /// </summary>
    public class TransientsSettings : TableByteEditor
    {
        public TransientsSettings(TableBase table, ushort startAddress)
            : base(table, startAddress)
        {
        }

        public byte SamplesPerSecond
        {
            get
            {
                return GetByte(0x0B38, 0, 255);
            }
            set
            {
                SetByte(0x0B38, 0, 255, value);
            }
        }

        /// <summary>
        /// Bits 0 to 3 of 0xB39 enable the four triggers, bits 5 to 7 are the TriggeredBy flags,
        /// and bit 4 is read-only here.
        /// </summary>
        public bool EnableHighThresholdTrigger
        {
            get
            {
                return GetBool(0x0B39, 0);
            }
            set
            {
                SetBool(0x0B39, 0, value);
            }
        }

        public bool EnableLowThresholdTrigger
        {
            get
            {
                return GetBool(0x0B39, 1);
            }
            set
            {
                SetBool(0x0B39, 1, value);
            }
        }

        public bool EnablePositiveRocTrigger
        {
            get
            {
                return GetBool(0x0B39, 2);
            }
            set
            {
                SetBool(0x0B39, 2, value);
            }
        }

        public bool EnableNegativeRocTrigger
        {
            get
            {
                return GetBool(0x0B39, 3);
            }
            set
            {
                SetBool(0x0B39, 3, value);
            }
        }

        public bool RetriggeredOnCopyToHeader
        {
            get
            {
                return GetBool(0x0B39, 4);
            }
        }

        public bool TriggeredByRoc
        {
            get
            {
                return GetBool(0x0B39, 5);
            }
            set
            {
                SetBool(0x0B39, 5, value);
            }
        }

        public bool TriggeredByLowThreshold
        {
            get
            {
                return GetBool(0x0B39, 6);
            }
            set
            {
                SetBool(0x0B39, 6, value);
            }
        }

        public bool TriggeredByHighThreshold
        {
            get
            {
                return GetBool(0x0B39, 7);
            }
            set
            {
                SetBool(0x0B39, 7, value);
            }
        }

        public byte NumOfSamplesForRocTrigger
        {
            get
            {
                return GetByte(0x0B3A, 0, 255);
            }
            set
            {
                SetByte(0x0B3A, 0, 255, value);
            }
        }

        /// <summary>
        /// Seven words at 0xB3B, 0xB3D and so on up to 0xB47. Each takes two bytes, so the window
        /// start hour at 0xB49 follows the last one.
        /// </summary>
        public ushort ThresholdForRocTrigger
        {
            get
            {
                return GetUShortLH(0x0B3B);
            }
            set
            {
                SetUShortLH(0x0B3B, value);
            }
        }

        public ushort ThresholdForHighTrigger
        {
            get
            {
                return GetUShortLH(0x0B3D);
            }
            set
            {
                SetUShortLH(0x0B3D, value);
            }
        }

        public ushort ThresholdForLowTrigger
        {
            get
            {
                return GetUShortLH(0x0B3F);
            }
            set
            {
                SetUShortLH(0x0B3F, value);
            }
        }

        public ushort NumOfPreTriggerSamplesToStore
        {
            get
            {
                return GetUShortLH(0x0B41);
            }
            set
            {
                SetUShortLH(0x0B41, value);
            }
        }

        public ushort NumOfPostTriggerSamplesToStore
        {
            get
            {
                return GetUShortLH(0x0B43);
            }
            set
            {
                SetUShortLH(0x0B43, value);
            }
        }

        public ushort NumOfUnsentBytesInMemoryToTriggerDataSend
        {
            get
            {
                return GetUShortLH(0x0B45);
            }
            set
            {
                SetUShortLH(0x0B45, value);
            }
        }

        public ushort NumOfUnsentBytesInMemoryToPauseRecording
        {
            get
            {
                return GetUShortLH(0x0B47);
            }
            set
            {
                SetUShortLH(0x0B47, value);
            }
        }

        /// <summary>
        /// Window start and end hour and minute are whole bytes at 0xB49 to 0xB4C, with no range
        /// check here.
        /// </summary>
        public byte TransientRecordingWindowStartHour
        {
            get
            {
                return GetByte(0x0B49, 0, 255);
            }
            set
            {
                SetByte(0x0B49, 0, 255, value);
            }
        }

        public byte TransientRecordingWindowStartMinute
        {
            get
            {
                return GetByte(0x0B4A, 0, 255);
            }
            set
            {
                SetByte(0x0B4A, 0, 255, value);
            }
        }

        public byte TransientRecordingWindowEndHour
        {
            get
            {
                return GetByte(0x0B4B, 0, 255);
            }
            set
            {
                SetByte(0x0B4B, 0, 255, value);
            }
        }

        public byte TransientRecordingWindowEndMinute
        {
            get
            {
                return GetByte(0x0B4C, 0, 255);
            }
            set
            {
                SetByte(0x0B4C, 0, 255, value);
            }
        }
    }
}
