/*
 * Base for event payloads, where each reading carries its own time and subclass constructors fill
 * the events collection in time order. Seeking is a binary search over that collection. GetData
 * copies the events in a window into a new collection while updating dataMin and dataMax, and
 * GetAllData hands back the collection itself. Each event holds one value.
 */
using System;
using Tellano;
using tellano.timeSeriesData;

namespace tellano.IXRIVIO
{
    public abstract class NonLinear : IxrivioContentsBase
    {
        protected DataRecordCollection events;

        public NonLinear(DatHeader header, byte[] rawData)
            : base(header, rawData)
        {
            events = new DataRecordCollection(1, GetInterval(), Header.SiteName, Header.Units, Header.Measurand, StreamID,header.Strategy);
        }

        protected abstract EventDataRecord GetEventRead(byte[] data, long readingIndex);

        public abstract TimeSpan RawToTimeSpan(long rawOffset);

        /// <summary>
        /// An exact match returns its index. Otherwise forwards gives the first later event and
        /// backwards the last earlier one, so -1 or Count may come back. Example: times 10, 20, 30
        /// and a seek of 25 give 2 forwards and 1 backwards.
        /// </summary>
        public override int FindReadIndex(DateTime seekTime, bool roundForwards)
        {
            int bottom = 0;
            int top = events.Count - 1;
            while (bottom <= top)
            {
                int midPos = (bottom + top) / 2;
                DateTime thisDT = events[midPos].ReadTime;
                if (thisDT < seekTime) bottom = midPos + 1;
                else if (thisDT > seekTime) top = midPos - 1;
                else return midPos;
            }
            if (!roundForwards) return top;
            else return bottom;
        }

        public override bool IsLinear
        {
            get { return false; }
        }

        public override int ValuesPerReading
        {
            get { return 1; }
        }

        public override int MaximumValue
        {
            // 32766, the divisor in the Event rate scale.
            get { return 0x7FFE; }
        }

        internal override byte[] GetRawData(DateTime Start, DateTime End)
        {
            // Events are not stored at fixed offsets, so byte slicing by time is not offered.
            throw new NotSupportedException();
        }

        public override DateTime GetLastReadTime()
        {
            if (events.Count == 0) return Header.StartDate;
            return events[events.Count - 1].ReadTime;
        }

        protected long getRawValue(byte[] data, long dataIndex)
        {
            // Returns -1 when fewer than 4 bytes remain; otherwise an unsigned little-endian
            // 32-bit value. The top byte is widened to long first so 0xFF << 24 doesn't turn
            // negative.
            if (data.Length < dataIndex + 4) return -1;
            return 0 + data[dataIndex] + (data[dataIndex + 1] << 8) + (data[dataIndex + 2] << 16) + ((long)data[dataIndex + 3] << 24);
        }

        public override DataRecordCollection GetAllData()
        {
           return events;
        }

        public override DataRecordCollection GetData(DateTime Start, DateTime End)
        {
            dataMax[0] = double.MinValue;
            dataMin[0] = double.MaxValue;
            string streamID = Header.IxrivioID.ToString() + "_" + Header.Channel.ToString();
            DataRecordCollection readings = new DataRecordCollection(ValuesPerReading, new TimeSpan(0), Header.SiteName, Header.Units, Header.Measurand, streamID, Header.Strategy);
            // A window lying between two events makes StartIndex exceed EndIndex, and the result
            // is empty.
            int StartIndex = FindReadIndex(Start, true);
            int EndIndex = FindReadIndex(End, false);
            for (int i = StartIndex; i <= EndIndex; i++)
            {
                IDataRecord read = events[i];
                if (read.Values[0] < dataMin[0]) dataMin[0] = read.Values[0];
                if (read.Values[0] > dataMax[0]) dataMax[0] = read.Values[0];
                readings.Add(read);
            }
            return readings;
        }

        public override DataRecordCollection Records
        {
            get { return events; }
        }
    }
}
