/*
 * Reads and writes four-byte linear readings that carry four values. The first three bytes are
 * scaled through the Linear base, and the fourth is scaled directly against Header.Range. A 0xFF
 * first byte marks the whole reading as missing, and WriteRead then fills all four bytes with
 * 0xFF.
 */
using System;
using tellano.timeSeriesData;
using System.IO;

namespace tellano.IXRIVIO
{
    class Strategy03 : Linear
    {

        public Strategy03(DatHeader header, byte[] rawData) : base(header, rawData) { }

        public override int BytesPerReading
        {
            get { return 4; }
        }

        public override int ValuesPerReading
        {
            get { return 4; }
           
        }

        public override int MaximumValue
        {
            get { return 254; } //Since 255 is not an acceptable value.
            
        }

        public override double[] GetReading(byte[] rawData, int Pos)
        {
            // Only the first byte is tested for the marker.
            if ((rawData[Pos] & 0xFF) == 0xFF)
                return null;


            // The fourth value uses only the low seven bits of its byte, times Range over 254. For
            // example, byte 0x7F with Range 10 gives 127 * 10 / 254 = 5.0.
            double[] values = { 
                        GetScaledValue(rawData[Pos] & 0xff), 
                        GetScaledValue(rawData[Pos + 1]& 0xff),
                        GetScaledValue(rawData[Pos + 2]& 0xff),
                        (double)((rawData[Pos + 3] & 0x7F) * Header.Range) / MaximumValue
                                };


            return values;

        }

        public override void WriteRead(BinaryWriter writer, int readIndex)
        {
            IDataRecord r = Records[readIndex];
            if (r.NoData)
            {
                writer.Write(Convert.ToByte(0xFF));
                writer.Write(Convert.ToByte(0xFF));
                writer.Write(Convert.ToByte(0xFF));
                writer.Write(Convert.ToByte(0xFF));
                return;
            }
            writer.Write(Convert.ToByte(GetRawReading(r.Values[0])));
            writer.Write(Convert.ToByte(GetRawReading(r.Values[1])));
            writer.Write(Convert.ToByte(GetRawReading(r.Values[2])));
            
             // This reverses the fourth-value decode, so 5.0 / 10 * 254 = 127. Convert.ToByte
             // rounds to the nearest byte and throws if the result is outside 0 to 255.
             Double scaledValue = r.Values[3] / Header.Range * MaximumValue;
             writer.Write(Convert.ToByte(scaledValue));
            

        }


      
    }
}
