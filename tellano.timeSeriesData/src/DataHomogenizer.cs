/*
 * Collects blocks of readings grouped by stream ID and rebuilds each stream on one shared time
 * grid. AddDataBlock only stores blocks. Homogenize takes the greatest common divisor of all
 * logging rates as the grid step and spans the grid over the union of all block time ranges. It
 * then fills one array per stream through fillCommonIntervalArray, so every returned reader has
 * the same slot count and times. CommonInterval, ReadingCount and DataRange report the values from
 * the last Homogenize call.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace tellano.timeSeriesData
{
    public class DataHomogenizer
    {
        /// <summary>
        /// The first non-zero logging rate seen by AddDataBlock; the GCD fold in Homogenize starts
        /// from it.
        /// </summary>
        private long firstLoggingRateTicks;
        private long commonTicks;
        private long readingCount;
        private int blockCount;
        /// <summary>
        /// Blocks per StreamID in the order they were added; the last block of each list supplies
        /// its stream's output metadata.
        /// </summary>
        Dictionary<string, List<DataRecordCollection>> streams = new Dictionary<string, List<DataRecordCollection>>();
        types.TimeLimits dataRange = new types.TimeLimits();

        public DataHomogenizer()
        {}

        public void AddDataBlock(DataRecordCollection readings)
        {
            blockCount++;
            TimeSpan thisLoggingRate = readings.LoggingRate;

            if (!streams.ContainsKey(readings.StreamID))
            {
                streams.Add(readings.StreamID, new List<DataRecordCollection>());
            }
            streams[readings.StreamID].Add(readings);
            // A block with a zero rate leaves the seed at zero, so the next block gets a chance to
            // set it.
            if (firstLoggingRateTicks == 0)
            {
                firstLoggingRateTicks = thisLoggingRate.Ticks;
            }
        }


        public virtual CustomTimeSeriesReader[] Homogenize()
        {
            List<CustomTimeSeriesReader> readers;
            
            if (firstLoggingRateTicks == 0)
            {
                // With no non-zero rate at all, the grid falls back to one day.
                firstLoggingRateTicks = new TimeSpan(24, 0, 0).Ticks;
            }
            
            commonTicks = firstLoggingRateTicks;
            dataRange.Start = DateTime.MaxValue;
            dataRange.End = DateTime.MinValue;
            readingCount = 0;
            foreach (KeyValuePair<string, List<DataRecordCollection>> pair in streams)
            {
                foreach (DataRecordCollection block in pair.Value)
                {
                    // GCD(a, 0) is a, so a zero-rate block leaves the step unchanged. Example:
                    // rates of 15 and 10 minutes give a 5 minute step.
                    commonTicks = GCD(commonTicks, block.LoggingRate.Ticks);
                    if (dataRange.Start > block.TimeRange.Start)
                    {
                        dataRange.Start = block.TimeRange.Start;
                    }
                    if (dataRange.End < block.TimeRange.End)
                    {
                        dataRange.End = block.TimeRange.End;
                    }
                }
            }

            // Start is still MaxValue when every block had an empty time range, so there is
            // nothing to place.
            if (dataRange.Start == DateTime.MaxValue)
            {
                return new CustomTimeSeriesReader[0];
            }

            // Align the date range to the common interval
            if (dataRange.Start.Ticks % commonTicks != 0)
            {
                // Start rounds up and End rounds down, so the grid stays inside the data. Example
                // with a 5 minute step: 10:02 becomes 10:05 and 10:58 becomes 10:55.
                dataRange.Start = new DateTime((dataRange.Start.Ticks / commonTicks) * commonTicks + commonTicks);
            }
            if (dataRange.End.Ticks % commonTicks != 0)
            {
                dataRange.End = new DateTime((dataRange.End.Ticks / commonTicks) * commonTicks);
            }


            readers = new List<CustomTimeSeriesReader>();

            // readingCount counts both ends, so 10:05 to 10:55 at 5 minutes gives 50 / 5 + 1 = 11
            // slots.
            if (dataRange.Start != DateTime.MaxValue)
            {
                // Calculate the maximum number of readings that can fit into
                // this date range given that the common logging rate is less
                // than or equal to all reading rates
                readingCount = ((dataRange.End.Ticks - dataRange.Start.Ticks) / commonTicks) + 1;
                TimeSpan commonInterval = new TimeSpan(commonTicks);

                // Process each stream
                foreach (KeyValuePair<string, List<DataRecordCollection>> pair in streams)
                {
                    // Create a regular time series reader with a reading record
                    // number predicted by the common date range and interval calculated
                    // above
                    DataRecordCollection sampleData = pair.Value[pair.Value.Count - 1];
                    // Allow for initialisation to have null values in
                    // main array
                    IDataRecord[] commonArray = new IDataRecord[readingCount];
                    
                    // Fills commonArray in place, with dataRange.Start as the first grid time.
                    fillCommonIntervalArray(ref commonArray, pair.Value, dataRange.Start, commonInterval);
                    // The list constructor checks time order and computes the ranges of the new
                    // collection.
                    DataRecordCollection c = new DataRecordCollection(
                    sampleData.ValuesPerRead,
                    commonInterval,
                    sampleData.DisplayName,
                    sampleData.Units,
                    sampleData.Measurand,
                    sampleData.StreamID,
                    sampleData.Strategy,
					new List<IDataRecord>(commonArray));
                    readers.Add(new CustomTimeSeriesReader(c));
                }
            }
            return readers.ToArray();
        }

        /// <summary>
        /// Walks the grid from firstRead in steps of loggingRate, with idx as the slot of _read,
        /// taking blocks in order of their start. Real records go into matching slots and grid
        /// times around them get placeholders. A later block that overlaps earlier slots can
        /// overwrite them.
        /// </summary>
        void fillCommonIntervalArray(ref IDataRecord[] commonArray, List<DataRecordCollection> blocks, DateTime firstRead, TimeSpan loggingRate)
        {
            long idx = 0;
            
            DateTime _read = firstRead;
            DataRecordCollection sampleBlock = null;
            foreach (DataRecordCollection block in blocks.OrderBy(block => block.TimeRange.Start))
            {
                // Set before the skip test, so the tail fill after the loop uses the last block in
                // start order even when it was skipped.
                sampleBlock = block;
                // A block of NoData records alone has no time range to place.
                if (block.Count == 0 || block.TimeRange.Start == DateTime.MaxValue)
                {
                    continue;
                }
                while (_read < block.TimeRange.Start)
                {
					// A grid time on the block's own rate is passed true with NotLogged false, and
					// one between its reads is marked NotLogged. Example: on a 5 minute grid with
					// a 15 minute block rate, 10:15 is on the rate but 10:05 and 10:10 are not.
					bool hasData = _read.Ticks % block.LoggingRate.Ticks == 0;
					DataRecord newDataRecord = new DataRecord(_read, block.ValuesPerRead, hasData); 
					newDataRecord.NotLogged = !hasData;
					commonArray[idx] = newDataRecord;
                    _read += loggingRate;
                    idx++;
                }
                int i = 0;
                // i indexes the block's records, and each pass compares block[i] with the grid
                // time _read.
                while (_read <= block.TimeRange.End)
                {
                    // The record lies after this grid time, so the slot gets a placeholder.
                    if (block[i].ReadTime > _read)
                    {
						bool hasData = _read.Ticks % block.LoggingRate.Ticks == 0;
						DataRecord newDataRecord = new DataRecord(_read, block.ValuesPerRead, hasData); 
						newDataRecord.NotLogged = !hasData;
						commonArray[idx] = newDataRecord;
                        _read += loggingRate;
                        idx++;
                    }
                    else if (block[i].ReadTime == _read)
                    {
                        commonArray[idx] = block[i];
						i++;
                        if (i == block.Count)
                        {
                            _read += loggingRate;
                            idx ++;
                            break; //_read passed beyond the end of block, end of while loop detecting next next block
                        }
                        _read += loggingRate;
                        idx++;
                    }
                    // A little bit of error recovery: sometimes the ReadTime is all over the shop, realign it
                    // and overwrite data as required                     
                    else if (commonArray[idx] != null)
                    {
                        // The record lies before _read but this slot is already filled, for
                        // example by an overlapping earlier block, so the grid steps on and the
                        // record is compared again.
                        _read += loggingRate;
                        idx ++;
                    }
                    else
                    {
                        // A record off the grid cannot be placed; leaving the loop hands the rest
                        // of the block's span to the placeholder loop below.
                        if (block[i].ReadTime.Ticks % loggingRate.Ticks > 0)
                            break;
                        // Wind back the index so that it's on the correct idx
                        long steps = (_read.Ticks - block[i].ReadTime.Ticks) / loggingRate.Ticks;
                        // A read from before the grid's first point has no slot: it is passed over.
                        if (steps > idx)
                        {
                            i++;
                            continue;
                        }
                        // This introduces issues with timezone and DST that can all be bypassed by simply
                        // resetting the read back to the next correctly timed reading anyway
                        _read = block[i].ReadTime;
                        // Example: with _read at 10:20, a record at 10:10 and a 5 minute step,
                        // steps is 2. The grid moves back two slots, and the next pass stores the
                        // record as an exact match.
                        idx -= steps;
                    }
                    
                }
                // Reached after a break: fills the grid times left in this block's span with
                // placeholders.
                while (_read <= block.TimeRange.End)
                {
					bool hasData = _read.Ticks % block.LoggingRate.Ticks == 0;
					DataRecord newDataRecord = new DataRecord(_read, block.ValuesPerRead, hasData); 
					newDataRecord.NotLogged = !hasData;
					commonArray[idx] = newDataRecord;
                    _read += loggingRate;
                    idx ++;
                } 
            }

            // Pads from the last block's end to dataRange.End, using that block's rate and values
            // per read.
            while (_read <= dataRange.End)
            {
                bool hasData = _read.Ticks % sampleBlock.LoggingRate.Ticks == 0;
				DataRecord newDataRecord = new DataRecord(_read, sampleBlock.ValuesPerRead, hasData);
				newDataRecord.NotLogged = !hasData;
				commonArray[idx] = newDataRecord;
				_read += loggingRate;
                idx ++;
            }

        }

        private int compareDataRecordCollection(DataRecordCollection drc1, DataRecordCollection drc2)
        {
            return drc1.TimeRange.Start.CompareTo(drc2.TimeRange.Start);
        }

        private long GCD(long a, long b)
        {
            // Euclid's algorithm: GCD(15, 10) becomes GCD(10, 5), then GCD(5, 0), which is 5.
            return (b == 0) ? a : GCD(b, a % b);
        }

        public TimeSpan CommonInterval
        {
            // Zero before the first Homogenize call.
            get { return new TimeSpan(commonTicks); }
        }

        public long ReadingCount
        {
            // Zero before any Homogenize call, or when the last call returned no readers.
            get { return readingCount; }
        }

        public types.TimeLimits DataRange
        {
            // Returned by reference; before any call Start is MaxValue and End is MinValue.
            get { return dataRange; }
        }

        public int BlockCount
        {
            // Counts every AddDataBlock call, including calls that pass blocks with empty ranges.
            get { return this.blockCount; }
        }
    }
}
