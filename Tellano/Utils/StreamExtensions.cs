using System;
using System.IO;
using System.Text;

namespace Tellano.Utils
{
    /// <summary>
    /// Reading and writing the fields of Cello6 tables and packets: unsigned numbers high byte
    /// first, zero-padded ASCII numbers, NUL-padded ASCII text, dates and framed packets.
    /// </summary>
    public static class StreamExtensions
    {
        /// <summary>Writes the low byteCount bytes of value, high byte first.</summary>
        public static void WriteVarULong(this Stream stream, ulong value, int byteCount)
        {
            for (int i = byteCount - 1; i >= 0; i--)
                stream.WriteByte((byte)(value >> (8 * i)));
        }

        public static ulong ReadVarULong(this Stream stream, int byteCount)
        {
            ulong value = 0;
            for (int i = 0; i < byteCount; i++)
                value = (value << 8) | (byte)stream.ReadByte();
            return value;
        }

        public static void WriteUInt(this Stream stream, uint value)
        {
            stream.WriteVarULong(value, 4);
        }

        public static uint ReadUInt(this Stream stream)
        {
            return (uint)stream.ReadVarULong(4);
        }

        /// <summary>Writes value as decimal digits, zero-padded to width: 7 in 3 gives "007".</summary>
        public static void WriteAsciiInt(this Stream stream, uint value, int width)
        {
            stream.WriteAscii(value.ToString().PadLeft(width, '0'), width);
        }

        /// <summary>Reads width decimal digits; anything that is not a digit counts as none.</summary>
        public static uint ReadAsciiInt(this Stream stream, int width)
        {
            uint value;
            uint.TryParse(stream.ReadAscii(width).StripTrailing('\0'), out value);
            return value;
        }

        /// <summary>Writes text in exactly width bytes: cut when longer, NUL-padded when shorter.</summary>
        public static void WriteAscii(this Stream stream, string text, int width)
        {
            byte[] field = new byte[width];
            byte[] bytes = Encoding.ASCII.GetBytes(text ?? string.Empty);
            Array.Copy(bytes, field, Math.Min(width, bytes.Length));
            stream.Write(field, 0, width);
        }

        /// <summary>Reads width bytes as text, padding included.</summary>
        public static string ReadAscii(this Stream stream, int width)
        {
            byte[] field = new byte[width];
            int read = stream.Read(field, 0, width);
            return Encoding.ASCII.GetString(field, 0, Math.Max(read, 0));
        }

        /// <summary>Six bytes: year less 2000, month, day, hour, minute, second.</summary>
        public static void WriteC6AbsoluteDateTime(this Stream stream, DateTime time)
        {
            stream.Write(new[] { (byte)(time.Year - 2000), (byte)time.Month, (byte)time.Day, (byte)time.Hour, (byte)time.Minute, (byte)time.Second }, 0, 6);
        }

        public static DateTime ReadC6AbsoluteDateTime(this Stream stream)
        {
            byte[] b = new byte[6];
            stream.Read(b, 0, 6);
            return new DateTime(2000 + b[0], b[1], b[2], b[3], b[4], b[5]);
        }

        public static long BytesRemaining(this Stream stream)
        {
            return stream.Length - stream.Position;
        }

        /// <summary>A packet: type, frame number and body length (two bytes each), then the body.</summary>
        public static void WriteC6Packet(this Stream stream, ushort packetType, ushort frameNumber, byte[] body)
        {
            stream.WriteVarULong(packetType, 2);
            stream.WriteVarULong(frameNumber, 2);
            stream.WriteVarULong((ulong)body.Length, 2);
            stream.Write(body, 0, body.Length);
        }

        /// <summary>Reads a packet that WriteC6Packet wrote; gives its type and sets body.</summary>
        public static ushort ReadC6Packet(this Stream stream, ref byte[] body)
        {
            ushort packetType = (ushort)stream.ReadVarULong(2);
            stream.ReadVarULong(2);
            body = new byte[stream.ReadVarULong(2)];
            stream.Read(body, 0, body.Length);
            return packetType;
        }

        /// <summary>Appends the CRC-16 (CCITT, start 0xFFFF) of everything in the stream, high byte first.</summary>
        public static void AppendCRC(this Stream stream)
        {
            ushort crc = 0xFFFF;
            stream.Position = 0;
            int b;
            while ((b = stream.ReadByte()) >= 0)
            {
                crc ^= (ushort)(b << 8);
                for (int i = 0; i < 8; i++)
                    crc = (crc & 0x8000) != 0 ? (ushort)((crc << 1) ^ 0x1021) : (ushort)(crc << 1);
            }
            stream.WriteVarULong(crc, 2);
        }
    }
}
