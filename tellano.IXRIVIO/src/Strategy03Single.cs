/*
 * Reads one byte out of each 4-byte strategy 03 reading, the byte chosen by ValueIndex, giving a
 * single-value linear stream. DatFileReader.SetStatisticalIndex creates it and sets the index
 * before any reading is decoded.
 */
using System;
using System.IO;
using Tellano;
using tellano.timeSeriesData;

namespace tellano.IXRIVIO
{
    class Strategy03Single : Linear
    {
        private int valueIndex = -1;

        public Strategy03Single(DatHeader header, byte[] rawData)
            : base(header, rawData)
        {
           
        }

        public int ValueIndex
        {
            get { return valueIndex; }
            set { valueIndex = value; }
        }

        public override int BytesPerReading
        {
            get { return 4; }
        }

        public override int ValuesPerReading
        {
            get { return 1; }
        }
        

        public override double[] GetReading(byte[] rawData, int Pos)
        {
            if (valueIndex == -1) throw new Exception("The ValueIndex Must be set before reading");
            // A byte of 255 means no data for this value.
            if ((rawData[Pos + valueIndex] & 0xff) == 255) return null;
            double[] value = new double[1];
            // Byte 3 uses only its low 7 bits and no offset; the others are scaled over 254 with
            // the offset. Example: Range 100, Offset 0 and byte 127 give 50.
            if (valueIndex == 3) value[0] = (((rawData[Pos + 3] & 0x7F) ) * Header.Range) / MaximumValue;
            else value[0] = GetScaledValue(rawData[Pos + valueIndex] & 0xFF);
            return value;
        }

        public override int MaximumValue
        {
            get
            {
                return 0xFE;
            }
        }

        public override void WriteRead(BinaryWriter writer, int readIndex)
        {
            throw new NotSupportedException();
        }
    }
}
