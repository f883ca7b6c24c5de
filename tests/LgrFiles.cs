using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Tests
{
    /// <summary>
    /// Builds .lgr files as the format lays them out: a 60-byte header, tables of
    /// [length LE][edited][number][content length BE][strategy][body], and 0x0000 at the end.
    /// </summary>
    static class LgrFiles
    {
        public const int Gps = 1, Telvotro = 3, Cello = 4;
        static readonly Encoding Latin1 = Encoding.GetEncoding(28591);

        public static string Write(string dir, int site, int protocol, string siteName, params byte[][] tables)
        {
            var file = new List<byte>();
            byte[] header = new byte[60];
            header[0] = (byte)protocol;
            Latin1.GetBytes(siteName).CopyTo(header, 2);
            Latin1.GetBytes("01234567890").CopyTo(header, 32);
            file.AddRange(header);
            foreach (byte[] table in tables)
                file.AddRange(table);
            file.AddRange(new byte[2]);
            string path = dir + "\\" + site.ToString("D4") + ".lgr";
            File.WriteAllBytes(path, file.ToArray());
            return path;
        }

        public static byte[] Table(int strategy, int number, byte[] body)
        {
            int length = body.Length + 5;
            return new byte[] { (byte)length, (byte)(length >> 8), 0, (byte)number, (byte)(body.Length >> 8), (byte)body.Length, (byte)strategy }.Concat(body).ToArray();
        }

        /// <summary>Logger type table: device code at 2, device name at 7.</summary>
        public static byte[] LoggerType(string code, string name)
        {
            byte[] body = new byte[31];
            Latin1.GetBytes(code).CopyTo(body, 2);
            Latin1.GetBytes(name).CopyTo(body, 7);
            return Table(0x00, 0, body);
        }

        /// <summary>
        /// Memory table of a GPS-family logger with its first channels selected and logging last
        /// values every 15 minutes (time base 1 minute), each with the given flags (bit0 low enable,
        /// bit1 high enable, bit4 input low, bit5 input high) and raw thresholds.
        /// </summary>
        public static byte[] GpsMemoryLow(byte flags, ushort high, ushort low, int channels = 1)
        {
            byte[] body = new byte[0x280];
            body[97] = 1;
            body[98] = 1;
            for (int i = 0; i < channels; i++)
            {
                body[0x40 + 2 * i] = 15;
                body[0x50 + 2 * i] = 3 << 1 | 1;
                body[0x201 + i] = flags;
                body[0x210 + 4 * i] = (byte)(high >> 8);
                body[0x211 + 4 * i] = (byte)high;
                body[0x212 + 4 * i] = (byte)(low >> 8);
                body[0x213 + 4 * i] = (byte)low;
            }
            return Table(0x02, 1, body);
        }

        /// <summary>
        /// Notepad table: a description, a header line, then two lines a channel whose second holds
        /// the channel's name and its output range/offset and input range/offset in fields 1, 3, 5, 7, 9.
        /// </summary>
        public static byte[] Notepad(params string[][] channels)
        {
            var lines = new List<string> { "Test file", "No\0Name\0\0Range\0\0Offset\0\0InRange\0\0InOffset" };
            foreach (string[] c in channels)
            {
                lines.Add("-");
                lines.Add(string.Join("\0", "1", c[0], "", c[1], "", c[2], "", c[3], "", c[4]));
            }
            var body = new List<byte>();
            foreach (string line in lines)
            {
                body.Add((byte)(line.Length + 1));
                body.AddRange(Latin1.GetBytes(line));
                body.Add(0);
            }
            body.Add(0);
            return Table(0x04, 2, body.ToArray());
        }

        /// <summary>
        /// Cello6 installation table (version 119 and later): IMEI, two 3-digit versions, IMSI,
        /// log rate, channel map and eight channel records, channel n with the n-th volume per pulse
        /// as [exponent, mantissa] (0x81 5 is 0.5); then any trailing bytes given (the logger date).
        /// </summary>
        public static byte[] C6Installation(int logRate, byte[][] volumesPerPulse, params byte[] trailing)
        {
            var body = new List<byte>();
            body.AddRange(new byte[7]);
            body.AddRange(Latin1.GetBytes("001002"));
            body.AddRange(new byte[16]);
            body.Add((byte)logRate);
            body.Add(0x03);
            for (int ch = 0; ch < 8; ch++)
            {
                body.AddRange(new byte[14]);
                body.Add(0x52);
                body.AddRange(ch < volumesPerPulse.Length ? volumesPerPulse[ch] : new byte[] { 0, 1 });
                body.AddRange(new byte[] { 1, 1, 0, 0, 0, 0 });
            }
            body.AddRange(trailing);
            return Table(0x0E, 3, body.ToArray());
        }

        /// <summary>Cello6 alarm table: eight records [index][high BE16][low BE16].</summary>
        public static byte[] C6Alarms(params ushort[] highLow)
        {
            var body = new List<byte>();
            for (int ch = 0; ch < 8; ch++)
            {
                ushort high = ch * 2 < highLow.Length ? highLow[ch * 2] : (ushort)0;
                ushort low = ch * 2 + 1 < highLow.Length ? highLow[ch * 2 + 1] : (ushort)0;
                body.AddRange(new byte[] { (byte)(ch + 1), (byte)(high >> 8), (byte)high, (byte)(low >> 8), (byte)low });
            }
            return Table(0x0D, 4, body.ToArray());
        }

        /// <summary>
        /// TELVOTRO analog input table of 80 bytes: log rate 1 minute, range 10 (the logger's float
        /// 0x04 0xA000), units code 0, raw alarm low and high levels at 8 and 9, status, mask and
        /// dialout bits at 15, 16 and 17, measurand in the last 15 bytes.
        /// </summary>
        public static byte[] TelvotroAnalog(int number, byte low, byte high, byte status, string measurand)
        {
            byte[] body = new byte[80];
            body[0] = 0x02; body[1] = 0x58;
            body[2] = 0x04; body[3] = 0xA0; body[4] = 0x00;
            body[8] = low;
            body[9] = high;
            body[15] = status;
            Latin1.GetBytes(measurand).CopyTo(body, 65);
            return Table(number, number, body);
        }
    }
}
