/*
 * Base for fixed-interval payloads, where reading i lies at StartDate plus i intervals and takes
 * BytesPerReading bytes. Times and byte offsets therefore convert by plain arithmetic. GetData
 * rounds the window onto the reading grid, GetRawData slices the matching bytes, and getData
 * decodes them through the subclass's GetReading. Each getData call builds a fresh collection,
 * replacing Records and recomputing DataMin and DataMax, so Records stays empty until GetData or
 * GetAllData is called.
 */
using System;
using tellano.timeSeriesData;
using Tellano;

namespace tellano.IXRIVIO
{
    abstract class Linear : IxrivioContentsBase
    {
        DataRecordCollection readings;

        public abstract double[] GetReading(byte[] rawData, int Pos);

        public Linear(DatHeader header, byte[] rawData) : base(header, rawData) {
            readings = new DataRecordCollection(ValuesPerReading, new TimeSpan(Convert.ToInt64(Header.Interval) * 1000000), Header.SiteName, Header.Units, Header.Measurand, StreamID,header.Strategy);
        }

        public override bool IsLinear
        {
            get { return true; }
        }

        internal override byte[] GetRawData(DateTime Start, DateTime End)
        {
            // No payload gives no bytes.
            if (Data == null) return new byte[0];
            DateTime LastReadTime = GetLastReadTime();
            if (End > LastReadTime) End = LastReadTime;
            long interval = GetInterval().Ticks;
            // Example: a 1 s interval, 2 bytes per reading, and Start 3 s and End 7 s after
            // StartDate give byte offset 6 and length (4+1)×2 = 10, bytes 6 to 15; the length is
            // cut at the payload's end.
            long startRead = (Start.Ticks - Header.StartDate.Ticks) / interval;
            startRead = startRead * BytesPerReading;
            long Length = (((End.Ticks - Start.Ticks) / interval) + 1) * BytesPerReading;
            if (Length > Data.Length - startRead) Length = Data.Length - startRead;
            if (Length < 1) return new byte[0];
            byte[] newReadings = new byte[Length];
            for (long i = 0; i < Length; i++)
            {
                if (i + startRead == Data.Length) break;
                newReadings[i] = Data[i + startRead];
            }
            return newReadings;
        }

        public override DateTime GetLastReadTime()
        {
            int numReadings = 0;
            if (Data != null) numReadings = Data.Length / BytesPerReading;
            if (numReadings == 0) return Header.StartDate;
            // n readings end n-1 intervals after the start; none means the start itself.
            return Header.StartDate + new TimeSpan(GetInterval().Ticks * (numReadings - 1));
        }

        public override DataRecordCollection GetAllData()
        {
            byte[] rawData = Data == null ? new byte[0] : Data;
            return getData(Header.StartDate, ref rawData);
        }

        public override DataRecordCollection GetData(DateTime Start, DateTime End)
        {
            
            if (Start < Header.StartDate) Start = Header.StartDate;
            // The same step as GetInterval, Interval tenths of a second.
            TimeSpan ts = new TimeSpan(10000000L * Header.Interval / 10);
            // Start is rounded up and End down to whole intervals counted from the file's start,
            // so readings fall on their own times.
            long startRem = ((Start.Ticks - Header.StartDate.Ticks) % ts.Ticks + ts.Ticks) % ts.Ticks;
            // Adding ts before the second % keeps the remainder non-negative for times before
            // StartDate. Example: with a 1 s step, Start 2.5 s after StartDate has remainder 0.5 s
            // and becomes 3 s, and End at 7.2 s becomes 7 s.
            if (startRem != 0) Start = new DateTime(Start.Ticks - startRem + ts.Ticks);
            long endRem = ((End.Ticks - Header.StartDate.Ticks) % ts.Ticks + ts.Ticks) % ts.Ticks;
            if (endRem != 0) End = new DateTime(End.Ticks - endRem);
            byte[] rawData = GetRawData(Start, End);
            return getData(Start, ref rawData);
        }

        private DataRecordCollection getData(DateTime readTime, ref byte[] rawData)
        {
            // Trailing bytes too few for a whole reading are ignored by the integer division.
            int NumReadings = rawData.Length / BytesPerReading;
            dataMin = new double[ValuesPerReading];
            dataMax = new double[ValuesPerReading];
            for (int j = 0; j < ValuesPerReading; j++)
            {
                dataMin[j] = Double.MaxValue;
                dataMax[j] = Double.MinValue;
            }
            TimeSpan interval = GetInterval();
            string streamID = Header.IxrivioID.ToString() + "_" + Header.Channel.ToString();
            // A single-value strategy 03 decoder adds its value index, so each index is its own
            // stream.
            if (GetType() == typeof(Strategy03Single)) streamID += "_" + ((Strategy03Single)this).ValueIndex;
            readings = new DataRecordCollection(ValuesPerReading, new TimeSpan(Convert.ToInt64(Header.Interval)  * 1000000), Header.SiteName, Header.Units, Header.Measurand, streamID,Header.Strategy);
            for (int Rast = 0; Rast < NumReadings; Rast++)
            {
                timeSeriesData.DataRecord read = new DataRecord(readTime.Ticks + (interval.Ticks * Rast));
                read.Values = GetReading(rawData, Rast * BytesPerReading);
                bool noData = false;
                // GetReading returns null for plain no-data and double.MaxValue for the sentinel
                // that also sets CsoNoData. Both keep a reading at its time with zeroed values and
                // are left out of min and max.
                if (read.Values == null) noData = true;
                else if (read.Values[0] == Double.MaxValue)
                {
                    noData = true;
                    read.CsoNoData = true;
                }
                if (noData)
                {
                    read.Values = new double[ValuesPerReading];
                    read.NoData = true;
                }
                else
                {
                    for (int valueIndex = 0; valueIndex < ValuesPerReading; valueIndex++)
                    {
                        if (read.Values[valueIndex] < dataMin[valueIndex]) dataMin[valueIndex] = read.Values[valueIndex];
                        if (read.Values[valueIndex] > dataMax[valueIndex]) dataMax[valueIndex] = read.Values[valueIndex];
                    }
                }
               
                readings.Add(read);
            }
            for (int j = 0; j < ValuesPerReading; j++)
            {
                // A max still at its start value means no reading had data, so 0 is reported for
                // both.
                if (dataMax[j] == Double.MinValue)
                {
                    dataMin[j] = 0;
                    dataMax[j] = 0;
                }
            }
            return readings;
        }

        protected double GetScaledValue(int rawValue)
        {
            // Example: Range 100, Offset 0 and MaximumValue 32766 map raw 16383 to 50.
            return (rawValue * Header.Range) / MaximumValue + Header.Offset;
        }

        protected int GetRawReading(double value)
        {
            // Inverse of GetScaledValue; Convert.ToInt32 rounds to the nearest integer, halves to
            // even.
            return Convert.ToInt32((value - Header.Offset) / Header.Range * MaximumValue);
        }

        public override int FindReadIndex(DateTime seekTime, bool roundForwards)
        {
            // Times outside the data clamp to the first or last index of the current Records.
            if (seekTime < Header.StartDate) return 0;
            if (seekTime > GetLastReadTime()) return Records.Count - 1;            
            TimeSpan interval = new TimeSpan(0, 0, 0, 0, Header.Interval * 100);
            // Rounding to 6 places before Ceiling or Floor keeps floating error at an exact
            // reading time from shifting the index. Example: with a 1 s step, a seek 2.5 s after
            // StartDate gives 3 forwards and 2 backwards.
            double foundPos = Math.Round(Convert.ToDouble(seekTime.Ticks - Header.StartDate.Ticks) / interval.Ticks, 6);
            if (roundForwards) return Convert.ToInt32(Math.Ceiling(foundPos));
            else return Convert.ToInt32(Math.Floor(foundPos));
        }
        public override DataRecordCollection Records
        {
            get { return readings; }
        }
    }
}
