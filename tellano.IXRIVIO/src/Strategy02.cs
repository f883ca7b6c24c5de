/*
 * Reads and writes one-byte linear readings that hold one value each. Byte 0xFF marks a missing
 * reading, and every other byte is scaled through the Linear base; GetReading and WriteRead mirror
 * each other.
 */
using System;
using tellano.timeSeriesData;
using System.IO;

namespace tellano.IXRIVIO
{
    class Strategy02 : Linear
    {
        public Strategy02(DatHeader header, byte[] rawData) : base(header, rawData) { }

        public override int BytesPerReading
        {
            get { return 1; }
        }

        public override int MaximumValue
        {
            // 255 is kept as the no-data marker, so 254 is the highest data code.
            get { return 254; }
        }

        public override int ValuesPerReading
        {
            get { return 1; }
        }


        public override double[] GetReading(byte[] rawData, int Pos)
        {
            int val = rawData[Pos] & 0xFF;
            // Null means there is no reading at this position; WriteRead writes 0xFF back for a
            // NoData record.
            if (val == 0xFF)
                return null;

            return new double[] { base.GetScaledValue(val) };
        }

        public override void WriteRead(BinaryWriter writer, int readIndex)
        {
            IDataRecord r = Records[readIndex];
            if (r.NoData)
            {
                writer.Write(Convert.ToByte(0xFF));
                return;
            }
            writer.Write(Convert.ToByte(GetRawReading(r.Values[0])));
        }



    }
}
