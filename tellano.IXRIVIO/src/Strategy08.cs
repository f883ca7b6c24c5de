/*
 * Decodes 2-byte little-endian signed readings, one value each, scaled linearly over 32766, and
 * writes them back in the same form for CropFile.
 */
using System;
using System.IO;
using Tellano;
using tellano.timeSeriesData;

namespace tellano.IXRIVIO
{
    class Strategy08 : Linear
    {
        public Strategy08(DatHeader header, byte[] rawData)
            : base(header, rawData)
        {
        }

        public override int BytesPerReading
        {
            get { return 2; }
        }

        public override int ValuesPerReading
        {
            get { return 1; }
        }

        public override int MaximumValue
        {
            get
            {
                return 0x7FFE;
            }
        }

        public override double[] GetReading(byte[] rawData, int Pos)
        {
            int value = rawData[Pos] & 0xFF;
            value += (rawData[Pos + 1] << 8) & 0xFF00;
            // 0x7FFF means no data; 0x3F7F becomes the double.MaxValue sentinel that Linear turns
            // into a CsoNoData reading.
            if (value == 0x7FFF) return null;
            else if (value == 0x3F7F) return new double[] { double.MaxValue };
            // The short cast sign-extends, so bytes FF FF give -1.
            return new double[] { GetScaledValue((short)value) };
        }

        public override void WriteRead(BinaryWriter writer, int readIndex)
        {
            IDataRecord read = Records[readIndex];
            // Reverse of GetReading: the flags first, then the scaled value converted back to raw.
            if (read.NoData) writer.Write(Convert.ToUInt16(0x7FFF));
            else if (read.CsoNoData) writer.Write(Convert.ToUInt16(0x3F7F));
            else writer.Write(Convert.ToInt16(GetRawReading(read.Values[0])));
        }
    }
}
