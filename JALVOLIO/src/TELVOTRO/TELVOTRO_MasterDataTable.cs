/*
 * Decodes a logger's master table. The constructor reads fixed byte offsets from the raw table
 * bytes: manufacturer text, version, channel counts, baud ids, control mode, clock, user count and
 * a 24-bit memory size. The editable properties read and write TableBody directly. Each setter
 * follows the same three steps: change the bytes in place, record the changed offset and bytes
 * through LastWrite.StorMemoryChanged, and set the header's TableEdited flag. Multi-byte fields do
 * not share one byte order. PesID and UserCount are big-endian, while the alarm action codes are
 * written low byte first.
 */
using System;
using System.Text;
using JALVOLIO.Utils;
using Tellano.Utils;

namespace JALVOLIO.TELVOTRO {
    public class TELVOTRO_MasterDataTable : TELVOTRO_TableBase {
        byte majorVersion, minorVersion, baudRateId, defaultBaudRateId, clockDayOfWeek;
        int memorySize;
        readonly int[] baudLookup = new int[8] { 75, 300, 600, 1200, 2400, 4800, 9600, 19200 };

        public string Manufacturer { get; private set; }
        public DateTime LoggerTime { get; private set; }
        public byte AnalogInputQty { get; private set; }
        public byte AnalogOutputQty { get; private set; }
        public byte DigitalInputQty { get; private set; }
        public byte DigitalOutputQty { get; private set; }
        public PesControlType PesControl { get; private set; }
        public ushort UserCount { get; private set; }
        public ByteArrayList<ushort> AlarmActionCodes { get; private set; }

        public enum PesControlType { Standby = 0, Logging = 1, ClearMemory = 0xFE }

        public TELVOTRO_MasterDataTable(TableHeader header, byte[] tableBytes, long filePos) :
            base(header, tableBytes, filePos) {

            // Five ASCII bytes starting at offset 2.
            Manufacturer = Encoding.ASCII.GetString(tableBytes, 2, 5);
            majorVersion = tableBytes[7];
            minorVersion = tableBytes[8];
            AnalogInputQty = tableBytes[9];
            AnalogOutputQty = tableBytes[10];
            DigitalInputQty = tableBytes[11];
            DigitalOutputQty = tableBytes[12];
            baudRateId = tableBytes[13];
            defaultBaudRateId = tableBytes[14];
            // Byte 18 is cast without a range check, so any value other than 0, 1 or 0xFE becomes
            // an unnamed PesControlType value rather than an error.
            PesControl = (PesControlType)Convert.ToInt32(tableBytes[18]);
            try {
                // The clock is stored seconds first: 55 second, 56 minute, 57 hour, 58 day, 59
                // month, 60 years after 2000; bytes 30,15,9,4,7,24 give 2024-07-04 09:15:30 UTC,
                // and an impossible field such as month 0 makes the constructor throw, falling
                // back to MinValue.
                LoggerTime = new DateTime(
                        2000 + tableBytes[60],
                        tableBytes[59],
                        tableBytes[58],
                        tableBytes[57],
                        tableBytes[56],
                        tableBytes[55],
                        DateTimeKind.Utc);
            } catch {
                LoggerTime = DateTime.MinValue;
            }
            clockDayOfWeek = tableBytes[61];
            // Two bytes at offset 62, most significant first.
            UserCount = tableBytes.ReadUInt16BigEndian(62);
            // Three bytes at offset 64 form a big-endian 24-bit size; bytes 0x01,0x00,0x00 give
            // 65536, and the largest possible value is 16777215.
            memorySize = tableBytes[64] << 16;
            memorySize = memorySize + (tableBytes[65] << 8);
            memorySize = memorySize + tableBytes[66];

            // The alarm action codes occupy the last 16 bytes of TableBody, read as two-byte
            // items; a body shorter than 16 bytes gives a negative start.
            int start = TableBody.Length - 16;
            AlarmActionCodes = new ByteArrayList<ushort>(TableBody, start, 16, 2);
            // The handlers give these codes low-byte-first storage and log each write, unlike the
            // big-endian PesID and UserCount.
            AlarmActionCodes.OnRead += new ByteArrayList<ushort>.Read(AlarmActionCodes_OnRead);
            AlarmActionCodes.OnWrite += new ByteArrayList<ushort>.Write(AlarmActionCodes_OnWrite);
        }

        /// <summary>
        /// Big-endian at body offsets 0 and 1; the setter logs both bytes at offset 0.
        /// </summary>
        public ushort PesID {
            get { return TableBody.ReadUInt16BigEndian(0); }
            set {
                TableBody.WriteUInt16BigEndian(0, value);
                Header.TableEdited |= LGRHeader.EditedFlags.TableEdited;
                LastWrite.StorMemoryChanged(0, new byte[] { TableBody[0], TableBody[1] });
            }
        }

        /// <summary>
        /// This byte and the two masks after it are single bytes at offsets 15, 16 and 17, each
        /// logged as a one-byte change at its own offset.
        /// </summary>
        public byte PowerSupplyAlarmStatus {
            get { return TableBody[15]; }
            set {
                TableBody[15] = value;
                Header.TableEdited |= LGRHeader.EditedFlags.TableEdited;
                LastWrite.StorMemoryChanged(15, new byte[] { value });
            }
        }

        public byte PowerSupplyAlarmMask {
            get { return TableBody[16]; }
            set {
                TableBody[16] = value;
                LastWrite.StorMemoryChanged(16, new byte[] { value });
                Header.TableEdited |= LGRHeader.EditedFlags.TableEdited;
            }
        }

        public byte PowerSupplyDialoutMask {
            get { return TableBody[17]; }
            set {
                TableBody[17] = value;
                LastWrite.StorMemoryChanged(17, new byte[] { value });
                Header.TableEdited |= LGRHeader.EditedFlags.TableEdited;
            }
        }

        private ushort AlarmActionCodes_OnRead(byte[] bytes, int pos) {
            // BitConverter follows the host byte order, so this matches the low-byte-first write
            // in AlarmActionCodes_OnWrite on little-endian hosts.
            return BitConverter.ToUInt16(bytes, pos);
        }

        private void AlarmActionCodes_OnWrite(byte[] bytes, int pos, ushort item) {
            bytes[pos] = Convert.ToByte(item & 0xFF);
            bytes[pos + 1] = Convert.ToByte((item >> 8) & 0xFF);
            // pos is the item's offset within the list's byte array, and it is logged at that
            // offset; Convert.ToUInt16 throws if pos exceeds 65535.
            LastWrite.StorMemoryChanged(Convert.ToUInt16(pos), new byte[] { bytes[pos], bytes[pos + 1] });
            Header.TableEdited |= LGRHeader.EditedFlags.TableEdited;
        }

        /// <summary>
        /// The three dial-out strings are 12-byte fields at offsets 19, 31 and 43. Setting "555"
        /// stores three ASCII bytes followed by nine zero bytes, and longer text is cut at 12
        /// bytes. Characters outside ASCII become '?', and a null value throws in GetBytes.
        /// </summary>
        public string Dialout1 {
            get { return TableBody.ReadCharArray(19, 12); }
            set {
                var bytes = System.Text.Encoding.ASCII.GetBytes(value);
                var dial = new byte[12];
                int valueSize = bytes.Length > 12 ? 12 : bytes.Length;
                Array.Copy(bytes, dial, valueSize);
                Array.Copy(dial, 0, TableBody, 19, 12);
                // All 12 bytes are logged, so the zero padding that clears an older, longer number
                // is sent too.
                LastWrite.StorMemoryChanged(Convert.ToUInt16(19), dial);
                Header.TableEdited |= LGRHeader.EditedFlags.TableEdited;
            }
        }

        public string Dialout2 {
            get { return TableBody.ReadCharArray(31, 12); }
            set {
                var bytes = System.Text.Encoding.ASCII.GetBytes(value);
                var dial = new byte[12];
                int valueSize = bytes.Length > 12 ? 12 : bytes.Length;
                Array.Copy(bytes, dial, valueSize);
                Array.Copy(dial, 0, TableBody, 31, 12);
                LastWrite.StorMemoryChanged(Convert.ToUInt16(31), dial);
                Header.TableEdited |= LGRHeader.EditedFlags.TableEdited;
            }
        }

        public string Dialout3 {
            get { return TableBody.ReadCharArray(43, 12); }
            set {
                var bytes = System.Text.Encoding.ASCII.GetBytes(value);
                var dial = new byte[12];
                int valueSize = bytes.Length > 12 ? 12 : bytes.Length;
                Array.Copy(bytes, dial, valueSize);
                Array.Copy(dial, 0, TableBody, 43, 12);
                LastWrite.StorMemoryChanged(Convert.ToUInt16(43), dial);
                Header.TableEdited |= LGRHeader.EditedFlags.TableEdited;
            }
        }

        /// <summary>
        /// The size is reported in B below 1024, in KB below 1048576, and in MB above that. 500
        /// gives "500 B", 1536 gives "1.5 KB" and 65536 gives "64 KB". The number is formatted with
        /// the current culture's decimal separator.
        /// </summary>
        public string MemorySize {
            get {
                if(memorySize < Math.Pow(2f, 10f)) {
                    return memorySize.ToString() + " B";
                } else if(memorySize < Math.Pow(2f, 20f)) {
                    return (memorySize / Math.Pow(2f, 10f)).ToString() + " KB";
                } else {
                    return (memorySize / Math.Pow(2f, 20f)).ToString() + " MB";
                }
            }
        }

        public string Version {
            // Major 3 and minor 7 give "3.07"; TELVOTRO_LGR splits this text on the dot to fill
            // its version numbers.
            get { return majorVersion.ToString() + "." + minorVersion.ToString("D2"); }
        }
    }
}
