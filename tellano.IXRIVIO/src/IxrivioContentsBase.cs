/*
 * Base for every decoded payload. It keeps the header, the raw bytes after it and an id_channel
 * stream id, and declares the decoding, seeking and writing members that each strategy supplies.
 */
using System;
using tellano.timeSeriesData;
using System.IO;
using Tellano;


namespace tellano.IXRIVIO
{
    public abstract class IxrivioContentsBase
    {
        DatHeader header;
        byte[] rawData;
        string streamId;
        protected double[] dataMin;
        protected double[] dataMax;

        public abstract DateTime GetLastReadTime();
        internal abstract byte[] GetRawData(DateTime Start, DateTime End);
        public abstract int BytesPerReading { get; }
        public abstract int ValuesPerReading { get; }
        public abstract int MaximumValue { get; }
        public abstract bool IsLinear { get; }
        public abstract DataRecordCollection GetData(DateTime Start, DateTime End);
        public abstract DataRecordCollection GetAllData();
        public abstract int FindReadIndex(DateTime seekTime, bool roundForwards);
        public abstract void WriteRead(BinaryWriter writer, int readIndex);
        public abstract DataRecordCollection Records { get; }
               
        public IxrivioContentsBase(DatHeader header, byte[] rawData)
        {
            this.header = header;
            this.rawData = rawData;
            // Calls the abstract ValuesPerReading before subclass constructors run; the shown
            // overrides return constants, so the arrays get the right length.
            dataMax = new double[ValuesPerReading];
            dataMin = new double[ValuesPerReading];
            streamId = header.IxrivioID + "_" + header.Channel.ToString();
        }
        public DatHeader Header { get { return header; } }
        public byte[] Data { get { return rawData; } }
        public string StreamID { get { return streamId; } }
        /// <summary>
        /// Interval × 1,000,000 ticks, i.e. tenths of a second; Interval 600 gives one minute.
        /// </summary>
        public TimeSpan GetInterval() { return new TimeSpan(Convert.ToInt64(Header.Interval) * 1000000); }
        public double[] DataMin { get { return dataMin; } }
        public double[] DataMax { get { return dataMax; } }

    };

}
