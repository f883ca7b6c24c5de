/*
 * Holds the fixed 78-byte .dat header and converts it to and from binary, little-endian as
 * BinaryReader and BinaryWriter use. The layout is a 30-byte site name, a strategy byte, six
 * 16-bit date parts and a 16-bit interval. After them come a 15-byte measurand, 10-byte units, and
 * two 32-bit floats for range and offset. The reading constructor consumes exactly those bytes, so
 * the reader is left at the first data byte. WriteHeader writes the same layout back.
 */
using Tellano;
using System;
using System.IO;

namespace tellano.IXRIVIO
{
    public class DatHeader
    {
        string ixrivioId;
        int channel;

        public string SiteName { get; set; }
        public Dat_Strategy Strategy { get; set; }
        public DateTime StartDate { get; set; }
        /// <summary>
        /// Tenths of a second between readings; other code turns it into 100 ms units.
        /// </summary>
        public int Interval { get; set; }
        public string Measurand { get; set; }
        public string Units { get; set; }
        public double Range { get; set; }
        public double Offset { get; set; }

        public string IxrivioID { get { return ixrivioId; } }
        public int Channel { get { return channel; } }
        public bool Valid { get { return valid; } }

        public DatHeader(BinaryReader reader, string ixrivioId, int channel)
        {
            valid = true;
            this.ixrivioId = ixrivioId;
            this.channel = channel;
            try
            {
                SiteName = ReadString(reader, 30);
                Strategy = (Dat_Strategy)reader.ReadByte();
                // Read in the order year, month, day, hour, minute, second and marked UTC; an
                // impossible date throws and makes the header invalid.
                StartDate = new DateTime(reader.ReadInt16(), reader.ReadInt16(), reader.ReadInt16(), reader.ReadInt16(), reader.ReadInt16(), reader.ReadInt16(), DateTimeKind.Utc);
                Interval = reader.ReadUInt16();
                Measurand = ReadString(reader, 15);
                Units = ReadString(reader, 10);
                Range = reader.ReadSingle();
                Offset = reader.ReadSingle();
            }
            catch
            {
                // Fields already read keep their values; later ones keep their defaults.
                valid = false;
            }
        }
        bool valid = true;

        public DatHeader(string ixrivioId, int channel, string siteName, Dat_Strategy strategy, DateTime startDate, int interval, string measurand, string units, double range, double offset)
        {
            SiteName = siteName;
            Strategy = strategy;
            StartDate = startDate;
            Interval = interval;
            Measurand = measurand;
            Units = units;
            Range = range;
            Offset = offset;
            this.ixrivioId = ixrivioId;
            this.channel = channel; 
            valid = true;
        }

        /// <summary>
        /// Consumes the whole fixed width so the stream stays aligned, but keeps only the bytes
        /// before the first zero byte, each mapped straight to a char.
        /// </summary>
        private string ReadString(BinaryReader reader,int Bytes)
        {
            string name = "";
            byte[] nameBytes = reader.ReadBytes(Bytes);
            for (int i = 0; i < Bytes; i++)
            {
                if (nameBytes[i] == 0) return name;
                name += (char)nameBytes[i];
            }
            return name;
        }

        public void WriteHeader(BinaryWriter writer)
        {
            // Each text field is written one byte per char, as the reader maps them, and padded
            // with zeros to its fixed width; text longer than the width is not truncated.
            writer.Write(Array.ConvertAll(SiteName.ToCharArray(), Convert.ToByte));
            WriteNulls(writer, 30 - SiteName.Length);
            writer.Write(Convert.ToByte(Strategy));
            writer.Write(Convert.ToInt16(StartDate.Year));
            writer.Write(Convert.ToInt16(StartDate.Month));
            writer.Write(Convert.ToInt16(StartDate.Day));
            writer.Write(Convert.ToInt16(StartDate.Hour));
            writer.Write(Convert.ToInt16(StartDate.Minute));
            writer.Write(Convert.ToInt16(StartDate.Second));
            // Convert.ToUInt16 throws for an interval outside 0 to 65535.
            writer.Write(Convert.ToUInt16(Interval));
            writer.Write(Array.ConvertAll(Measurand.ToCharArray(), Convert.ToByte));
            WriteNulls(writer, 15 - Measurand.Length);
            writer.Write(Array.ConvertAll(Units.ToCharArray(), Convert.ToByte));
            WriteNulls(writer, 10 - Units.Length);
            writer.Write(Convert.ToSingle(Range));
            writer.Write(Convert.ToSingle(Offset));
        }

        /// <summary>
        /// A negative count, from text longer than its width, writes nothing.
        /// </summary>
        private void WriteNulls(BinaryWriter writer,int Count)
        {
            // The char goes through the writer's encoding; with the default UTF-8 it is one zero
            // byte.
            for(int i=0;i<Count;i++)writer.Write('\0');
        }
    }
}
