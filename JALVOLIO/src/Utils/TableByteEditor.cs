/*
 * Reads and writes typed values in a table body by absolute address, with startAddress subtracted
 * to get the body index. Each setter changes the body, records the write in the table's
 * LastWriteBuffer, which raises its event, and sets edited bit 0x02 in the table header. HL and
 * WORD/DWORD values put the high byte first; LH values put the low byte first.
 */
using System;
using System.Text;
using Tellano;

namespace JALVOLIO.Utils
{
    public class TableByteEditor
    {
        private TableBase table;

        /// <summary>
        /// The address of body index 0. With 1024, address 1072 reads body[48].
        /// </summary>
        private ushort startAddress;

        public TableByteEditor(TableBase table)
        {
            this.table = table;
            startAddress = 0;
        }
        public TableByteEditor(TableBase table, ushort startAddress)
        {
            this.table = table;
            this.startAddress = startAddress;
        }
        public TableBase Table
        {
            get { return table; }
        }

        private void storMemoryChanged(ushort location, int length, byte mask, RemoteUpdateType writeType)
        {
            var value = new byte[length];
            // Copies the bytes after they have changed, so the record holds the new value under
            // its absolute address.
            Array.Copy(table.TableBody,location - startAddress, value, 0, length);
            table.LastWrite.StorMemoryChanged(location, value, mask, writeType);
            table.Header.TableEdited |= 2;
        }

        public byte[] Bytes
        {
            get
            {
                return table.TableBody;
            }
        }

        public bool GetBool(ushort location, int bitShift)
        {
            // For example, a byte of 0x05 with bitShift 2 gives (0x05 >> 2) & 1 = 1, which is
            // true.
            return ((table.TableBody[location - startAddress] >> bitShift) & 0x01) > 0;
        }

        public void SetBool(ushort location, int bitShift, bool setBit)
        {
            // The recorded mask marks the single bit touched, and the write kind tells whether it
            // was set or cleared.
            byte mask = (byte)(0x01 << bitShift);
            if (setBit)
            {
                table.TableBody[location - startAddress] |= mask;
            }
            else
            {
                table.TableBody[location - startAddress] &= (byte)(~mask);
            }
            storMemoryChanged(location, 1, mask, setBit ? RemoteUpdateType.SetBit : RemoteUpdateType.ClearBit);
        }

        public byte GetByte(ushort location, int bitShift, byte bitMask)
        {
            var loc = location - startAddress;
            // For example, 0xB4 with shift 4 and mask 0x0F gives 0x0B.
            return Convert.ToByte((table.TableBody[loc] >> bitShift) & bitMask);

        }

        public byte[] GetBytes(ushort location, int length)
        {
            var loc = location - startAddress;
            // Only the upper end is checked; it throws rather than returning a short array.
            if (loc + length > table.TableBody.Length)
            {
                throw new IndexOutOfRangeException();
            }
            var value = new byte[length];
            Array.Copy(table.TableBody, loc, value, 0, value.Length);
            return value;
        }

        public UInt16 GetUShortHL(UInt16 location)
        {
            var loc = location - startAddress;
            var b1 = table.TableBody[loc];
            var b2 = table.TableBody[loc + 1];
            // The bytes 0x12, 0x34 give 0x1234 here, while GetUShortLH reads the same bytes as
            // 0x3412.
            return Convert.ToUInt16(((b1 & 0xFF)<< 8) + (b2 & 0xFF));
        }

        public UInt16 GetUShortLH(UInt16 location)
        {
            var loc = location - startAddress;
            var b1 = table.TableBody[loc];
            return Convert.ToUInt16(((table.TableBody[loc + 1] & 0xFF) << 8) + (b1 & 0xFF));
        }

        public void SetByte(ushort location, int bitShift, byte bitMask, int value)
        {
            // The field's mask, moved into place, is recorded as the write mask: mask 0x0F with
            // shift 4 records 0xF0.
            var writeVal = (byte)(bitMask << bitShift);
            var loc = location - startAddress;
            if(bitMask == 0xFF && bitShift == 0) //no masking required
            {
                table.TableBody[loc] = (byte)value;
            }
            else
            {
                // Clears the field, then ORs in the value cut to the mask. Value 0x1A with mask
                // 0x0F and shift 4 stores 0xA0 in the top nibble and keeps the low nibble.
                table.TableBody[loc] &= (byte)~(bitMask << bitShift);
                table.TableBody[loc] |= (byte)((value & bitMask) << bitShift);
            }
            storMemoryChanged(location, 1, writeVal, RemoteUpdateType.None);
        }

        public void SetUShortHL(UInt16 location, UInt16 value)
        {
            table.Header.TableEdited |= 2;
            var loc = location - startAddress;
            // BitConverter uses host order, so on a little-endian host the bytes are reversed to
            // put the high byte first: 0x1234 is stored as 12 34.
            var vBytes = BitConverter.GetBytes(value);
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(vBytes);
            }
            table.TableBody[loc] = vBytes[0];
            table.TableBody[loc + 1] = vBytes[1];
            table.LastWrite.StorMemoryChanged(location, vBytes, 0xff, RemoteUpdateType.None);
        }

        public void SetUShortLH(UInt16 location, UInt16 value)
        {
             table.Header.TableEdited |= 2;
            var loc = location - startAddress;
            var vBytes = BitConverter.GetBytes(value);
            // The two reversals cancel on a little-endian host, and a single reversal applies on a
            // big-endian one. Either way the low byte comes first: 0x1234 is stored as 34 12.
            Array.Reverse(vBytes);
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(vBytes);
            }
            table.TableBody[loc] = vBytes[0];
            table.TableBody[loc + 1] = vBytes[1];
            table.LastWrite.StorMemoryChanged(location, vBytes, 0xff, RemoteUpdateType.None);
        }

        public float GetFloat(UInt16 location, bool bigEndian)
        {
            var temp = new byte[4];
            Array.Copy(table.TableBody, location - startAddress, temp, 0, 4);
            if (bigEndian)
            {
                // Reverses the four bytes before BitConverter decodes them in host order.
                Array.Reverse(temp);
            }
            var ret = BitConverter.ToSingle(temp, 0);
            // A stored NaN reads as 0, so it cannot be told apart from a stored zero.
            if (Single.IsNaN(ret))
            {
                ret = (Single) 0.0;
            }
            return ret;
        }

        public void SetFloat(UInt16 location, float value, bool bigEndian)
        {
            var bytes = BitConverter.GetBytes(value);
            if (bigEndian)
            {
                Array.Reverse(bytes);
            }
            Array.Copy(bytes, 0, table.TableBody, location - startAddress, 4);

            storMemoryChanged(location, 4, 255, RemoteUpdateType.None);
        }

        public string GetString(UInt16 location, int length)
        {
            // Out-of-range fields read as an empty string instead of throwing.
            if (location - startAddress + length > table.TableBody.Length)
            {
                return string.Empty;
            }
            var temp = new byte[length];
            Array.Copy(table.TableBody, location - startAddress, temp, 0, length);
            // ASCII decoding turns bytes above 0x7F into '?', and the text stops at the first zero
            // byte.
            var ret = Encoding.ASCII.GetString(temp);
            if (ret.IndexOf('\0') > -1)
            {
                return ret.Substring(0, ret.IndexOf('\0'));
            }
            return ret;

        }

        public int GetAsciiInt(ushort location, int length)
        {
            try
            {
                var loc = location - startAddress;
                if (loc + length > table.TableBody.Length)
                {
                    return 0;
                }
                // Trailing zeros are trimmed before parsing, so "0042" followed by zeros reads as
                // 42. Any text that fails to parse gives 0.
                return Convert.ToInt32(Encoding.ASCII.GetString(table.TableBody, loc, length).TrimEnd('\0'));
            }
            catch
            {
                return 0;
            }
        }

        public void SetString(ushort location, int length, string value)
        {
            if (value == null) value = string.Empty;
            if (value.Length < length)
            {
                // Pads with zero characters or cuts, so exactly length bytes are always written:
                // "AB" in 4 bytes becomes 41 42 00 00. Characters outside ASCII are stored as '?'.
                value = value + new String((char)0, (length - value.Length));
            }
            else if (value.Length > length)
            {
                value = value.Substring(0, length);
            }

            var temp = Encoding.ASCII.GetBytes(value);
            
            // The range is checked before copying, so a throw leaves the body unchanged.
            if (location - startAddress + temp.Length > table.TableBody.Length)
            {
                throw new InvalidOperationException("Overflow");
            }

            Array.Copy(temp, 0, table.TableBody, location - startAddress, temp.Length);
            storMemoryChanged(location, length, 255, RemoteUpdateType.None);

        }

        public void SetAciiInt(ushort location, int length, int value)
        {
             // Pads with leading zeros: 42 with length 4 is "0042". Longer numbers are cut on the
             // right by SetString, so 12345 with length 4 stores "1234".
             SetString(location, length, value.ToString("D" + length));
        }

        public UInt32 GetDWORD(ushort location)
        {
            // Big-endian: the bytes 01 02 03 04 read as 0x01020304.
            return ((uint)table.TableBody[location - startAddress] << 24)
            + ((uint)table.TableBody[location - startAddress + 1] << 16)
            + ((uint)table.TableBody[location - startAddress + 2] << 8)
            + table.TableBody[location - startAddress + 3];
        }

        public UInt16 GetWORD(ushort location)
        {
           // The array is built low byte first for BitConverter, so on a little-endian host the
           // body bytes 12 34 read as 0x1234, matching SetWORD below.
           return BitConverter.ToUInt16(new byte[] { table.TableBody[location - startAddress + 1], table.TableBody[location - startAddress] }, 0);          
        }

        public void SetWORD(ushort location, UInt16 value)
        {
            table.TableBody[location - startAddress] = (byte)(value >> 8);
            table.TableBody[location - startAddress + 1] = (byte)(value & 0xFF);
            storMemoryChanged(location, 2, 255, RemoteUpdateType.None);
        }
    }
}
