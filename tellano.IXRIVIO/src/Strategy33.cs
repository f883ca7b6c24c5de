/*
 * Handles event readings like strategy 17, except that bit 31 of each 32-bit offset is a half-step
 * flag. At a 100 ms interval the flag adds 50 ms, which gives 50 ms resolution. WriteRead sets the
 * flag from the remainder of the elapsed time, and RawToTimeSpan strips it before scaling.
 */
using System;
using tellano.timeSeriesData;
using System.IO;

namespace tellano.IXRIVIO
{
    class Strategy33 : Event
    {
        public Strategy33(DatHeader header, byte[] rawData) : base(header, rawData) { }

        protected override EventDataRecord GetEventRead(byte[] data, long readingIndex)
        {
            if ((readingIndex * BytesPerReading) + BytesPerReading > Data.Length)
                return null;

            long pos = readingIndex * BytesPerReading;

            long rawValue = getRawValue(data, pos);

            // The all-ones marker is checked before decoding because it also has bit 31 set.
            if (rawValue == 0xFFFFFFFFL)
                return new EventDataRecord(new DateTime(0), true);

            return new EventDataRecord(Header.StartDate + RawToTimeSpan(rawValue), false);

        }

        public override TimeSpan RawToTimeSpan(long rawOffset)
        {
            TimeSpan SamplingRate = new TimeSpan(0, 0, 0, 0, Header.Interval * 100);
            bool parity = ((rawOffset & 0x80000000L) > 0);
            // The flag is cleared at every interval but adds time only when Interval is 1. For
            // example, raw 0x8000000A gives 10 * 100 ms + 50 ms = 1050 ms.
            rawOffset &= 0x7FFFFFFFL;
            TimeSpan ts = new TimeSpan(SamplingRate.Ticks * (rawOffset));
            if(Header.Interval == 1 & parity)
            {
                TimeSpan td = new TimeSpan(0, 0, 0, 0, 50);
                ts = ts + td;
            }
            return ts;
        }

        public override void WriteRead(BinaryWriter writer, int readIndex)
        {
            EventDataRecord r = (EventDataRecord)Records[readIndex];

            // As strategy 17, with bit 31 set for the extra 50 ms that RawToTimeSpan adds back at
            // the 100 ms interval.
            long elapsed = r.ReadTime.Ticks - Header.StartDate.Ticks;
            long relativeDateTime = elapsed / GetInterval().Ticks;
            // If GetInterval() is 100 ms, then 1060 ms elapsed gives offset 10 with 60 ms left
            // over, so bit 31 is set and the written value is 0x8000000A.
            if (Header.Interval == 1 && elapsed % GetInterval().Ticks >= TimeSpan.TicksPerMillisecond * 50)
                relativeDateTime |= 0x80000000L;
            for (int i = 0; i < r.Count; i++)
                writer.Write(Convert.ToUInt32(relativeDateTime));

            if (r.NoData)
                writer.Write(Convert.ToUInt32(0xFFFFFFFFL));
        }
    }
}
