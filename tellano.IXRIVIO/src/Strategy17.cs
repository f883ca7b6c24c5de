/*
 * Decodes and encodes event readings as 32-bit counts of sampling intervals after
 * Header.StartDate, with 0xFFFFFFFF as the no-data marker.
 */
using System;
using tellano.timeSeriesData;
using System.IO;

namespace tellano.IXRIVIO
{
    class Strategy17: Event
    {
        public Strategy17(DatHeader header, byte[] rawData) : base(header, rawData) { }

        protected override EventDataRecord GetEventRead(byte[] data, long readingIndex)
        {
            // Returns null when a whole reading would not fit within Data.
            if ((readingIndex * BytesPerReading) + BytesPerReading > Data.Length)
                return null;

            long pos = readingIndex * BytesPerReading;


            long rawValue = getRawValue(data, pos);

            if (rawValue == 0xFFFFFFFFL)
                return new EventDataRecord(new DateTime(0), true);


            return new EventDataRecord(Header.StartDate + RawToTimeSpan(rawValue), false);

        }

        public override TimeSpan RawToTimeSpan(long rawOffset)
        {
            // Header.Interval counts 100 ms units. Interval 5 gives 500 ms per step, so a raw
            // offset of 12 lands 6 seconds after StartDate.
            TimeSpan SamplingRate = new TimeSpan(0, 0, 0, 0, Header.Interval * 100);
            return new TimeSpan(SamplingRate.Ticks * (rawOffset));

        }


        public override void WriteRead(BinaryWriter writer, int readIndex)
        {
            EventDataRecord r = (EventDataRecord)Records[readIndex];


            long relativeDateTime = (r.ReadTime.Ticks - Header.StartDate.Ticks) / GetInterval().Ticks;
            // The same offset is written once for each event counted in the record. For a NoData
            // record, the marker follows.
            for (int i = 0; i < r.Count; i++)
                writer.Write(Convert.ToUInt32(relativeDateTime));


            if (r.NoData)
                writer.Write(Convert.ToUInt32(0xFFFFFFFFL));


        }

    }
}
