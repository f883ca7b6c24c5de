/*
 * Decodes 5-byte event readings: a little-endian 32-bit count of intervals since StartDate, then a
 * state byte. The state byte is 0x00 for 0 and 0xFE for 1; anything else means no data. WriteRead
 * encodes a record the same way, so CropFile can rewrite the events.
 */
using System;
using System.IO;
using Tellano;
using tellano.timeSeriesData;

namespace tellano.IXRIVIO
{
    class Strategy20 : EventWithValue
    {
        public Strategy20(DatHeader header, byte[] rawData)
            : base(header, rawData)
        {
        }

        public override int BytesPerReading
        {
            get { return 5; }
        }

        protected override timeSeriesData.EventDataRecord GetEventRead(byte[] data, long readingIndex)
        {
            // Returns null when the reading would run past the payload.
            if (readingIndex * BytesPerReading + BytesPerReading > Data.Length) return null;
            long UpLoadDataIndex = readingIndex * BytesPerReading;
            long longTimeValue = getRawValue(data, UpLoadDataIndex);

            timeSeriesData.EventDataRecord read = new timeSeriesData.EventDataRecord(Header.StartDate + RawToTimeSpan(longTimeValue), false);
            switch (data[UpLoadDataIndex + 4])
            {
                case 0x00: read.Values = new double[1]; break;
                case 0xFE: read.Values = new double[] { 1 }; break;
                default: read.NoData = true; break;
            }
            return read;
        }

        public override TimeSpan RawToTimeSpan(long rawOffset)
        {
            TimeSpan interval = new TimeSpan(0, 0, 0, 0, Header.Interval * 100);
            // Example: Interval 10 (one second) and raw offset 30 give 30 seconds after StartDate.
            return new TimeSpan(interval.Ticks * rawOffset);
        }

        public override void WriteRead(BinaryWriter writer, int readIndex)
        {
            timeSeriesData.EventDataRecord read = (timeSeriesData.EventDataRecord)Records[readIndex];
            // Interval count since the file's start; any nonzero value is written back as 0xFE.
            long index = (read.ReadTime.Ticks - Header.StartDate.Ticks) / GetInterval().Ticks;
            writer.Write(Convert.ToUInt32(index));
            if (read.NoData) writer.Write(Convert.ToByte(0xFF));
            else writer.Write(Convert.ToByte(read.Values[0] == 0 ? 0x00 : 0xFE));
        }
    }
}
