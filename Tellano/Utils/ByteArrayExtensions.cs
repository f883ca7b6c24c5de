using System;
using System.Text;

namespace Tellano.Utils
{
    /// <summary>
    /// Fields of TELVOTRO tables: big-endian words, the logger's 3-byte float and fixed-width text.
    /// </summary>
    public static class ByteArrayExtensions
    {
        public static ushort ReadUInt16BigEndian(this byte[] bytes, int pos)
        {
            return (ushort)((bytes[pos] << 8) | bytes[pos + 1]);
        }

        public static void WriteUInt16BigEndian(this byte[] bytes, int pos, ushort value)
        {
            bytes[pos] = (byte)(value >> 8);
            bytes[pos + 1] = (byte)value;
        }

        /// <summary>
        /// The logger's float: a signed exponent byte, then a 16-bit big-endian mantissa taken as
        /// a fraction of 0x10000, so the value is mantissa / 65536 * 2^exponent (0x04 0x80 0x00 is 8).
        /// </summary>
        public static double ReadTelvotroFloat(this byte[] bytes, int pos)
        {
            return bytes.ReadUInt16BigEndian(pos + 1) / 65536.0 * Math.Pow(2, (sbyte)bytes[pos]);
        }

        /// <summary>Text of up to length bytes from pos, one character a byte (Latin-1), ending at the first NUL.</summary>
        public static string ReadCharArray(this byte[] bytes, int pos, int length)
        {
            int end = pos;
            while (end < pos + length && bytes[end] != 0)
                end++;
            return Encoding.GetEncoding(28591).GetString(bytes, pos, end - pos);
        }
    }
}
