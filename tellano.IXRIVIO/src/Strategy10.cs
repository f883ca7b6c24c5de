/*
 * Reads and writes two-byte little-endian linear readings that hold one signed 16-bit value. Two
 * codes are reserved: 0x7FFF for no data, and 0x3F7F, which decodes to Double.MaxValue and is
 * written for CsoNoData records.
 */
using System;
using tellano.timeSeriesData;
using System.IO;

namespace tellano.IXRIVIO
{
    class Strategy10 : Linear
    {


        public Strategy10(DatHeader header, byte[] rawData) : base(header, rawData) { }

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
            get { return 32766; }
        }




        public override double[] GetReading(byte[] rawData, int Pos)
        {
            int val = rawData[Pos] & 0xFF;
            // The low byte comes first and the high byte second, so the bytes 0x7F, 0x3F give
            // 0x3F7F = 16255.
            val += (rawData[Pos + 1] << 8) & 0xFF00;
            if (val == 32767)
                return null;
            if (val == 16255)
                return new double[1] { Double.MaxValue };

            // The Int16 cast turns codes above 32767 negative before scaling; for example, 0xFFFE
            // becomes -2.
            return new double[1] { base.GetScaledValue((Int16)val) };
        }

        public override void WriteRead(BinaryWriter writer, int readIndex)
        {
            IDataRecord r = Records[readIndex];
            if (r.NoData)
            {
                writer.Write(Convert.ToUInt16(0x7FFF));
                return;
            }

            if (r.CsoNoData)
            {
                writer.Write(Convert.ToUInt16(0x3F7F));
                return;
            }
            writer.Write(Convert.ToInt16(GetRawReading(r.Values[0])));
        }


    }
}
