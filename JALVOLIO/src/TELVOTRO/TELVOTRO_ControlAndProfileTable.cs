/*
 * Decodes a control-and-profile table. Fixed control fields occupy bytes 0–33, three equal-sized
 * profiles follow from byte 34, and the last 78 bytes hold a desired-profile pointer and three
 * 20-character profile names. The constructor reads StepRate first to size the profiles, then lays
 * three ByteArrayList views over the table bytes at consecutive positions and routes their writes
 * through WriteByte. Property setters change TableBody in place and raise UnsentEdits on the
 * header; profile writes also record the changed byte with LastWrite.
 */
using System;
using JALVOLIO.Utils;
using JALVOLIO.TELVOTRO.Types;
using Tellano.Utils;
using Tellano;

namespace JALVOLIO.TELVOTRO
{
    public class TELVOTRO_ControlAndProfileTable : TELVOTRO_TableBase
    {
        /// <summary>
        /// Three names of this width sit back to back from dtaiProfilePos + 18 and end at +78,
        /// which matches the trailing block starting 78 bytes from the end.
        /// </summary>
        private const int PROF_NAME_SIZE = 20;

        /// <summary>
        /// An editor at start address 0 over this table, used for the bit and sub-byte fields
        /// packed into byte 14.
        /// </summary>
        private TableByteEditor byteEditor;

        private int profileLength;
        /// <summary>
        /// Profiles begin right after InferredFlowEnd, which is byte 33.
        /// </summary>
        private readonly int profileStartPos = 34;
        private int dtaiProfilePos;
        private int profile1Pos;
        private int profile2Pos;
        private int profile3Pos;

        public ControlAlarmMap AlarmStatus { get; private set; }
        public ControlAlarmMap AlarmMask { get; private set; }
        public ControlAlarmMap AlarmDialout { get; private set; }
        public ByteArrayList<byte> Profile1 { get; private set; }
        public ByteArrayList<byte> Profile2 { get; private set; }
        public ByteArrayList<byte> Profile3 { get; private set; }

        /// <summary>
        /// Each pointer is the profile's byte position plus 4; for example, profile 1 at 34 reports
        /// 38.
        /// </summary>
        public ushort Profile1Pointer { get { return Convert.ToUInt16(profile1Pos + 4); } }
        public ushort Profile2Pointer { get { return Convert.ToUInt16(profile2Pos + 4); } }
        public ushort Profile3Pointer { get { return Convert.ToUInt16(profile3Pos + 4); } }

        public TELVOTRO_ControlAndProfileTable(TableHeader header, byte[] tableBytes, long filePos)
            : base(header, tableBytes, filePos)
        {
            this.byteEditor = new TableByteEditor(this, 0);
            dtaiProfilePos = tableBytes.Length - 78;

            this.AlarmStatus = new ControlAlarmMap(this, 15);
            this.AlarmMask = new ControlAlarmMap(this, 16);
            this.AlarmDialout = new ControlAlarmMap(this, 17);

            // StepRate is read from TableBody, so the base constructor must already have filled
            // it. A StepRate of 15 gives 96 entries per profile, placed at 34, 130 and 226, while
            // a StepRate of 0 throws DivideByZeroException here.
            this.profileLength = 1440 / this.StepRate;
            this.profile1Pos = profileStartPos;
            this.profile2Pos = profileStartPos + profileLength;
            this.profile3Pos = profileStartPos + (profileLength * 2);

            // Each list covers profileLength one-byte entries of tableBytes, starting at its own
            // position.
            this.Profile1 = new ByteArrayList<byte>(tableBytes, profile1Pos, profileLength, 1);
            this.Profile2 = new ByteArrayList<byte>(tableBytes, profile2Pos, profileLength, 1);
            this.Profile3 = new ByteArrayList<byte>(tableBytes, profile3Pos, profileLength, 1);

            this.Profile1.OnRead += new ByteArrayList<byte>.Read(ReadByte);
            this.Profile2.OnRead += new ByteArrayList<byte>.Read(ReadByte);
            this.Profile3.OnRead += new ByteArrayList<byte>.Read(ReadByte);

            // Each list's writes go to WriteByte tagged with its own index: 0, 1 or 2.
            this.Profile1.OnWrite += new ByteArrayList<byte>.Write((bytes, pos, value) => WriteByte(bytes, pos, value, 0));
            this.Profile2.OnWrite += new ByteArrayList<byte>.Write((bytes, pos, value) => WriteByte(bytes, pos, value, 1));
            this.Profile3.OnWrite += new ByteArrayList<byte>.Write((bytes, pos, value) => WriteByte(bytes, pos, value, 2));
        }

        #region Control and Profile Members

        public byte StepRate
        {
            // Read-only here; the profile sizes and positions derived from it are fixed when the
            // table is constructed.
            get { return this.TableBody[0]; }
        }

        public byte TimeOfSwitch
        {
            get { return this.TableBody[1]; }
            set
            {
                // Direct body writes such as this one record nothing with LastWrite, so only the
                // header flag shows the change.
                this.TableBody[1] = value;
                this.Header.TableEdited |= TELVOTRO_TableEditState.UnsentEdits;
            }
        }

        public ushort NextProfPointer
        {
            // A big-endian word in bytes 2–3; CurrentProfPointer uses bytes 4–5 the same way.
            get { return TableBody.ReadUInt16BigEndian(2); }
            set
            {
                TableBody.WriteUInt16BigEndian(2, value);
                this.Header.TableEdited |= TELVOTRO_TableEditState.UnsentEdits;
            }
        }

        public ushort CurrentProfPointer
        {
            get { return TableBody.ReadUInt16BigEndian(4); }
            set
            {
                TableBody.WriteUInt16BigEndian(4, value);
                this.Header.TableEdited |= TELVOTRO_TableEditState.UnsentEdits;
            }
        }

        public byte PressureOffset
        {
            get { return this.TableBody[6]; }
            set
            {
                this.TableBody[6] = value;
                this.Header.TableEdited |= TELVOTRO_TableEditState.UnsentEdits;
            }
        }

        public byte CurrentControlPressure
        {
            get { return this.TableBody[7]; }
            set
            {
                this.TableBody[7] = value;
                this.Header.TableEdited |= TELVOTRO_TableEditState.UnsentEdits;
            }
        }

        public bool ControlActive
        {
            // Byte 14 packs ControlActive in bit 0, ControlProfiling in bit 1, ControlSampleQty
            // through GetByte with 4 and 7, and NewControlSystem in bit 7.
            get { return this.byteEditor.GetBool(14, 0); }
            set
            {
                this.byteEditor.SetBool(14, 0, value);
                this.Header.TableEdited |= TELVOTRO_TableEditState.UnsentEdits;
            }
        }

        public bool ControlProfiling
        {
            get { return this.byteEditor.GetBool(14, 1); }
            set
            {
                this.byteEditor.SetBool(14, 1, value);
                this.Header.TableEdited |= TELVOTRO_TableEditState.UnsentEdits;
            }
        }

        public byte InletSolenoidDeadband
        {
            get { return this.TableBody[8]; }
            set
            {
                this.TableBody[8] = value;
                this.Header.TableEdited |= TELVOTRO_TableEditState.UnsentEdits;
            }
        }

        public byte ExhaustSolenoidDeadband
        {
            get { return this.TableBody[9]; }
            set
            {
                this.TableBody[9] = value;
                this.Header.TableEdited |= TELVOTRO_TableEditState.UnsentEdits;
            }
        }

        public byte InletCoefficient
        {
            get { return this.TableBody[10]; }
            set
            {
                this.TableBody[10] = value;
                this.Header.TableEdited |= TELVOTRO_TableEditState.UnsentEdits;
            }
        }

        public byte ExhaustCoefficient
        {
            get { return this.TableBody[11]; }
            set
            {
                this.TableBody[11] = value;
                this.Header.TableEdited |= TELVOTRO_TableEditState.UnsentEdits;
            }
        }

        public byte PressureThreshold
        {
            get { return this.TableBody[12]; }
            set
            {
                this.TableBody[12] = value;
                this.Header.TableEdited |= TELVOTRO_TableEditState.UnsentEdits;
            }
        }

        public byte ControlRetryCount
        {
            get { return this.TableBody[13]; }
            set
            {
                this.TableBody[13] = value;
                this.Header.TableEdited |= TELVOTRO_TableEditState.UnsentEdits;
            }
        }

        public int ControlSampleQty
        {
            get { return this.byteEditor.GetByte(14, 4, 7); }
            set
            {
                this.byteEditor.SetByte(14, 4, 7, value);
                this.Header.TableEdited |= TELVOTRO_TableEditState.UnsentEdits;
            }
        }

        public bool NewControlSystem
        {
            get { return this.byteEditor.GetBool(14, 7); }
            set
            {
                this.byteEditor.SetBool(14, 7, value);
                this.Header.TableEdited |= TELVOTRO_TableEditState.UnsentEdits;
            }
        }

        public DateTime ControlHighTime
        {
            get
            {
                try
                {
                    // Uses the same minute, hour, day, month and year-since-2000 layout at bytes
                    // 18–22. The date is rebuilt on every read, and an invalid byte combination
                    // returns DateTime.MinValue instead of throwing.
                    return new DateTime(2000 + this.TableBody[22], this.TableBody[21], this.TableBody[20], this.TableBody[19], this.TableBody[18], 0);
                }
                catch
                {
                    return DateTime.MinValue;
                }
            }
        }

        public DateTime ControlLowTime
        {
            get
            {
                try
                {
                    return new DateTime(2000 + this.TableBody[27], this.TableBody[26], this.TableBody[25], this.TableBody[24], this.TableBody[23], 0);
                }
                catch
                {
                    return DateTime.MinValue;
                }
            }
        }

        public ushort CurrentInferredFlow
        {
            // Bytes 28–33 are read-only inferred-flow fields: two big-endian words followed by two
            // single bytes.
            get { return TableBody.ReadUInt16BigEndian(28); }
        }

        public ushort InferredFlowLevel
        {
            get { return TableBody.ReadUInt16BigEndian(30); }
        }

        public byte InferredFlowStart
        {
            get { return this.TableBody[32]; }
        }

        public byte InferredFlowEnd
        {
            get { return this.TableBody[33]; }
        }

        #endregion

        #region Silvermint Profile Members

        public ushort DesiredProfPointer
        {
            // The first word of the trailing 78-byte block; bytes +2 to +17 of that block are not
            // mapped here.
            get { return TableBody.ReadUInt16BigEndian(this.dtaiProfilePos); }
            set
            {
                TableBody.WriteUInt16BigEndian(this.dtaiProfilePos, value);
                this.Header.TableEdited |= TELVOTRO_TableEditState.UnsentEdits;
            }
        }

        public string Profile1Name
        {
            // The names start at +18, +38 and +58 within the trailing block.
            get { return this.TableBody.ReadCharArray(this.dtaiProfilePos + 18, PROF_NAME_SIZE); }
            set
            {
                value.WriteCharArray(this.TableBody, this.dtaiProfilePos + 18, PROF_NAME_SIZE);
                this.Header.TableEdited |= TELVOTRO_TableEditState.UnsentEdits;
            }
        }

        public string Profile2Name
        {
            get { return this.TableBody.ReadCharArray(this.dtaiProfilePos + 18 + PROF_NAME_SIZE, PROF_NAME_SIZE); }
            set
            {
                value.WriteCharArray(this.TableBody, this.dtaiProfilePos + 18 + PROF_NAME_SIZE, PROF_NAME_SIZE);
                this.Header.TableEdited |= TELVOTRO_TableEditState.UnsentEdits;
            }
        }

        public string Profile3Name
        {
            get { return this.TableBody.ReadCharArray(this.dtaiProfilePos + 18 + PROF_NAME_SIZE * 2, PROF_NAME_SIZE); }
            set
            {
                value.WriteCharArray(this.TableBody, this.dtaiProfilePos + 18 + PROF_NAME_SIZE * 2, PROF_NAME_SIZE);
                this.Header.TableEdited |= TELVOTRO_TableEditState.UnsentEdits;
            }
        }

        #endregion

        private byte ReadByte(byte[] bytes, int pos)
        {
            // Profile entries are plain bytes, returned with no conversion.
            return bytes[pos];
        }

        private void WriteByte(byte[] bytes, int pos, byte value, int profileIndex)
        {
            bytes[pos] = value;
            // pos is the offset within tableBytes supplied by the list; Convert.ToUInt16 throws
            // OverflowException above 65535.
            this.LastWrite.StorMemoryChanged(Convert.ToUInt16(pos), new byte[] { value });
            this.Header.TableEdited |= TELVOTRO_TableEditState.UnsentEdits;
        }
    }
}
