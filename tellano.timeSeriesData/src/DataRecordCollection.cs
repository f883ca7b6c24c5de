/*
 * Holds the records of one stream with its metadata and keeps ValueRange and TimeRange current as
 * records are added. Add watches time order through lastRead and clears InOrder when a read goes
 * back in time; Sort then restores order and drops duplicate times. GetRange and GetRead use the
 * binary search in findPos, so they need the records in time order. ApplyFormula, ApplySummary and
 * Transform rewrite values, records or times in place, while ExtractStatisticalStream and
 * TakeSample build new collections from the existing records.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tellano.Utils;
using FormulaParser;

namespace tellano.timeSeriesData
{
    /// <summary>
    /// A record with NoData, CsoNoData or NotLogged set counts as holding no values: Add, getLimits
    /// and ApplyFormula never read its Values.
    /// </summary>
    public class DataRecordCollection : IList<IDataRecord>
    {
		public int ValuesPerRead {get; set;}
		public System.TimeSpan LoggingRate {get; set;}
		public string DisplayName {get; set;}
		public string Units {get; set;}
		public string Measurand { get; set; }
		public string StreamID { get; set; }
		public Tellano.Dat_Strategy Strategy { get; set; }
        public int StatisticalIndex { get; set; }
        /// <summary>
        /// True until Add receives a read earlier than the previous one; Sort and Clear set it
        /// back.
        /// </summary>
        public bool InOrder { get; private set; }
        /// <summary>
        /// Start is MaxValue and End is MinValue while empty.
        /// </summary>
        public types.TimeLimits TimeRange {get; set;}
        public types.ValueLimits ValueRange { get; set; }
		
        /// <summary>
        /// Constructors that take a list keep the caller's list object itself as this store, and
        /// ApplySummary replaces it.
        /// </summary>
        protected List<IDataRecord> items;
        /// <summary>
        /// Time of the last record added, which Add compares against to catch out-of-order reads.
        /// </summary>
        private DateTime lastRead = DateTime.MinValue;

        public DataRecordCollection()
        {
            this.ValuesPerRead = 1;
			this.LoggingRate = new TimeSpan (0);
			this.DisplayName = String.Empty;
			this.Units = String.Empty;
			this.Measurand = String.Empty;
			this.StreamID = String.Empty;
			this.Strategy = Tellano.Dat_Strategy.Dat_ByTimes;
			this.items = new List<IDataRecord>();
            this.TimeRange = new types.TimeLimits();
            this.ValueRange = new types.ValueLimits();
            this.InOrder = true;
        }

        /// <summary>
        /// getLimits throws if the times go backwards. ValuesPerRead is 1 here, so only the first
        /// value of each record feeds ValueRange.
        /// </summary>
        public DataRecordCollection(List<IDataRecord> records) : this()
        {
            this.items = records;
            getLimits();
        }

		public DataRecordCollection(int valuesPerRead, TimeSpan loggingRate, String displayName, String units, String measurand, string streamId, Tellano.Dat_Strategy strategy) : this()
        {
            this.ValuesPerRead = valuesPerRead;
			this.LoggingRate = loggingRate;
			this.DisplayName = displayName;
			this.Units = units;
			this.Measurand = measurand;
			this.StreamID = streamId;
			this.Strategy = strategy;
        }

		/// <summary>
		/// The metadata is set before getLimits runs, so all ValuesPerRead values of each record
		/// are checked.
		/// </summary>
		public DataRecordCollection(int valuesPerRead, TimeSpan loggingRate, String displayName, String units, String measurand, string streamId, Tellano.Dat_Strategy strategy, List<IDataRecord> records) : this(valuesPerRead, loggingRate, displayName, units, measurand, streamId, strategy)
        {
            this.items = records;
            getLimits();
        }

        /// <summary>
        /// With copyItems the same record objects are re-added through Add, so the ranges and
        /// InOrder are rebuilt from them. StatisticalIndex is not carried over.
        /// </summary>
        public DataRecordCollection(DataRecordCollection dataRecordCollection, bool copyItems) : this(dataRecordCollection.ValuesPerRead, dataRecordCollection.LoggingRate, dataRecordCollection.DisplayName, dataRecordCollection.Units, dataRecordCollection.Measurand, dataRecordCollection.StreamID, dataRecordCollection.Strategy)
        {
            if (copyItems == true)
            {
                foreach (IDataRecord dr in dataRecordCollection)
                {
                    Add(dr);
                }
            }
        }

        /// <summary>
        /// Builds a one-value stream from value position idx of each record. Its StreamID is this
        /// ID followed by "_" and idx, and its strategy is Dat_StatisticalDifferenceStream.
        /// </summary>
        public DataRecordCollection ExtractStatisticalStream(int idx)
        {
            // idx must be below ValuesPerRead: with 3 values per read, idx 3 throws.
            if (ValuesPerRead < idx + 1)
            {
                throw new NotSupportedException(string.Format("Cannot read stream {0} from a data reader with {1} streams", idx, ValuesPerRead));
            }
            
            DataRecordCollection dr = new DataRecordCollection(1, LoggingRate, DisplayName, Units, Measurand, StreamID + "_" + idx, Tellano.Dat_Strategy.Dat_StatisticalDifferenceStream);
            
            foreach (IDataRecord IR in this)
            {
			    // Each new record copies the time and all three flags; a flagged record gets null
			    // Values instead of reading the source array.
			    dr.Add(new DataRecord(IR.ReadTime, 1, IR.NoData) {
                    CsoNoData = IR.CsoNoData, 
                    NotLogged = IR.NotLogged, 
                    Values = (IR.NoData || IR.CsoNoData || IR.NotLogged) ? null : new double[] { IR.Values[idx] }
                });
		    }
		    return dr;

        }

        public IDataRecord[] GetAllRecords() {
            return items.ToArray();
        }

        /// <summary>
        /// Returns a new array. A window covering the whole TimeRange returns everything without
        /// searching, and a reversed window returns an empty array.
        /// </summary>
        public IDataRecord[] GetRange(DateTime startTime, DateTime endTime)
        {
            if (startTime <= TimeRange.Start && endTime >= TimeRange.End)
            {
                return items.ToArray();
            }
            else if (startTime > endTime)
            {
                DataRecord[] emptyArray = new DataRecord[0];
                return emptyArray;
            }
            else
            {
                // The start rounds up to the first record at or after startTime, and the end
                // rounds down to the last record at or before endTime. Example: with reads at
                // 10:00, 10:15, 10:30 and 10:45, the window 10:05 to 10:40 gives indices 1 and 2,
                // so two records.
                int startIndex = findPos(startTime.Ticks, true);
                int endIndex = findPos(endTime.Ticks, false);
                return items.GetRange(startIndex, endIndex - startIndex + 1).ToArray();
            }
        }

        /// <summary>
        /// Binary search over ReadTime ticks on sorted records. A time before the first read
        /// returns 0, and one after the last read returns the last index, whatever roundUp asks.
        /// </summary>
        private int findPos(long seekTicks, bool roundUp)
        {
            int min = 0, max = items.Count - 1;
            if (seekTicks < items[min].ReadTime.Ticks)
                return 0;
            if (seekTicks > items[max].ReadTime.Ticks)
                return max;
            int range = 0;
            while (true)
            {
                // Midpoint of min and max, rounded down.
                range = Convert.ToInt32(Math.Floor(Convert.ToDouble(max + min) / 2));
                if (items[range].ReadTime.Ticks == seekTicks)
                    return range;
                else if (seekTicks > items[range].ReadTime.Ticks)
                    min = range + 1;
                else
                    max = range - 1;
                if (min > max)
                    break;
            }
            // On a miss, min has passed max: min is the first record above the sought time and max
            // the last one below it.
            if (roundUp)
                return min;
            else
                return max;
        }

        /// <summary>
        /// Writes each result back into the record's own Values array, so every holder of the same
        /// record object sees the change. ValueRange is rebuilt from the results and TimeRange is
        /// left as it is.
        /// </summary>
        public void ApplyFormula(FormulaParser.Formula formula) 
        {
            ValueRange.Max = double.MinValue;
            ValueRange.Min = double.MaxValue;

			// loop through all values
			for(int i = 0; i < items.Count; i++) 
			{
                for(int s = 0; s < ValuesPerRead; s++) 
                {
					// A Values array shorter than ValuesPerRead is tolerated here; the positions
					// it lacks are skipped.
					if(items[i].Values != null && items[i].Values.Length > s && items[i].NoData == false && items[i].CsoNoData == false && items[i].NotLogged == false)
					{
					    // apply formula to value
					    formula.Values[0] = items[i].Values[s];
					    items[i].Values[s] = formula.Execute();
					    // update limits

					    if(items[i].Values[s] < ValueRange.Min) 
                        {
						    ValueRange.Min = items[i].Values[s];
					    }
					    if(items[i].Values[s] > ValueRange.Max) 
                        {
						    ValueRange.Max = items[i].Values[s];
					    } 
                    }
				}
			} 

			// DP is recalculated from the new Max.
			calculateDecimalPlaces(); 	
		}

        /// <summary>
        /// Replaces the records with one record per summary interval. If the units parse to a rate
        /// with a base unit, reads are summed as consumption; otherwise each interval gets the
        /// mean. LoggingRate then becomes the interval's length, so Month counts as 30 days.
        /// </summary>
        public void ApplySummary(types.SummaryInterval interval)
        {
            // An empty collection or a zero logging rate leaves everything unchanged.
            if (items.Count == 0 || LoggingRate.Ticks == 0)
                return;
            // The summary helpers rebuild both ranges as they emit records.
            TimeRange.Start = DateTime.MaxValue;
            TimeRange.End = DateTime.MinValue;
            ValueRange.Min = Double.MaxValue;
            ValueRange.Max = Double.MinValue;
            
            lastRead = DateTime.MinValue;
            types.SummaryType summaryType = types.SummaryType.Average;
            // go from instantaneous rate to consumption if units are in a rate unit
            int units = Units.ParseUnits();
            double pointsPerRate = 1;
            // Only unit codes below 256 are looked up for a base unit and rate span.
            if (units < 256)
            {
                TimeSpan rateSpan;
                Tellano.Units newUnits;
                Tellano.Utils.EnumExtensions.GetBaseUnitInfo((Tellano.Units)units, out newUnits, out rateSpan);
                if (rateSpan.Ticks > 0)
                {
                    Units = Tellano.Utils.EnumExtensions.EngString(newUnits);                    
                    // Example: with rateSpan one hour and a 15 minute logging rate, pointsPerRate
                    // is 4, and each interval's sum is divided by 4.
                    pointsPerRate = (double)rateSpan.Ticks / LoggingRate.Ticks;
                    summaryType = types.SummaryType.Consumption;
                }
            }

            if (summaryType == types.SummaryType.Consumption)            
                this.items = getConsumptionSummary(interval, pointsPerRate);            
            else            
                this.items = getMeanSummary(interval);
            
            // lastRead follows the new last record, so later Adds compare against the summary.
            LoggingRate = interval.ToTimeSpan();
            if (items.Count > 0)
                lastRead = items[items.Count - 1].ReadTime;
        }
                
        /// <summary>
        /// Keeps every sampleStep-th record and also keeps the last one. For example, 10 records
        /// with a step of 4 keep indices 0, 4, 8 and 9. sampleStep must be positive. The sample keeps
        /// this collection's values per read, logging rate, names, units and strategy.
        /// </summary>
        public DataRecordCollection TakeSample(int sampleStep)
        {
            DataRecordCollection newDR = new DataRecordCollection(this, false);
            for (int i = 0; i < items.Count; i += sampleStep)
            {
                newDR.Add(items[i]);
            }
            // For an empty collection, (Count - 1) % sampleStep is -1 or 0 in C#, so nothing is
            // added.
            if ((items.Count - 1) % sampleStep > 0)
                newDR.Add(items[items.Count - 1]);
            return newDR;

        }

        /// <summary>
        /// A read counts toward the interval that it closes. intervalStart begins one logging rate
        /// past the boundary, so an hour from 11:00 with 15 minute reads takes the reads at 11:15,
        /// 11:30, 11:45 and 12:00. Reads are matched by position, one per logging rate step, not by
        /// their ReadTime.
        /// </summary>
        private List<IDataRecord> getConsumptionSummary(types.SummaryInterval interval, double pointsPerRate)
        {
            // This is used for creating summaries when the base units are a rate (i.e. 10L/s summarised over 15 minutes)
            // This function will sum all values for a unit, then divide it by the number of values that were found per rate unit
            List<IDataRecord> newItems = new List<IDataRecord>();
            // The first boundary at or after the first read, so a partial leading interval is
            // skipped. Example: a first read at 10:07 with Hour1 floors to 10:00, which moves on
            // to 11:00.
            DateTime intervalStart = Utils.GetIntervalStart(items[0].ReadTime, interval);
            if (intervalStart < items[0].ReadTime)
                intervalStart = Utils.AddInterval(intervalStart, interval);

            DateTime intervalEnd = Utils.AddInterval(intervalStart, interval);
            intervalStart = intervalStart.AddTicks(LoggingRate.Ticks);

            int idx = 0;
            // Skip reads before first complete sample
            while (idx < items.Count && items[idx].ReadTime < intervalStart)
            {
                idx ++;
            }
            // Becomes true once a NoData or CsoNoData read is met. It is passed to the emitted
            // record, that record gets no values, and later reads of the interval are not summed.
            bool hasData = false;
            double[] arrVals = new double[ValuesPerRead];
            while (true)
            {
                
                // if we've got to the end of the block...
                if (intervalStart > intervalEnd)
                {
                    // add the summary to the collection                    
                    IDataRecord dr = new DataRecord(Utils.SubtractInterval(intervalEnd, interval), ValuesPerRead, hasData);
                    intervalEnd = Utils.AddInterval(intervalEnd, interval);
                    if (hasData == false)
                    {
                        dr.Values = arrVals;
                        // Get the value range
                        for (int s = 0; s < ValuesPerRead; s++)
                        {
                            arrVals[s] = arrVals[s] / pointsPerRate;
                            if (arrVals[s] < ValueRange.Min)
                            {
                                ValueRange.Min = arrVals[s];
                            }
                            if (arrVals[s] > ValueRange.Max)
                            {
                                ValueRange.Max = arrVals[s];
                            }

                        }

                    }


                    // update time range
                    if (dr.ReadTime < TimeRange.Start)
                    {
                        TimeRange.Start = dr.ReadTime;
                    }
                    if (dr.ReadTime > TimeRange.End)
                    {
                        TimeRange.End = dr.ReadTime;
                    }
                    newItems.Add(dr);
                    hasData = false;
                    arrVals = new double[ValuesPerRead];
                }

                // break out when we get to the end of the data set
                if (idx == items.Count)
                {
                    // The end of the data is tested after the emit check, so reads of a final
                    // interval that was never passed are dropped.
                    break;
                }

                // Otherwise, summate out the values
                if (hasData == false)
                {
                    if (items[idx].NoData || items[idx].CsoNoData)
                    {
                        hasData = true;
                    }
                    else
                    {
                        for (int s = 0; s < ValuesPerRead; s++)
                        {
                            arrVals[s] += items[idx].Values[s];
                        }

                    }
                }
                
                
                idx++;
                intervalStart += LoggingRate;
            }

            return newItems;
        }

        /// <summary>
        /// Here reads count from the boundary itself, so an hour from 11:00 with 15 minute reads
        /// takes 11:00 to 11:45. An interval is emitted only if its read count equals the logging
        /// rate steps that fit in it, here 60 / 15 = 4; a shorter interval, as at the end of the
        /// data, is dropped.
        /// </summary>
        private List<IDataRecord> getMeanSummary(types.SummaryInterval interval)
        {
            // This is used for creating summaries when the base units are an integration (i.e. 10m3 summarised over 15 minutes) of the stream 
            // is known to be linear (i.e. Dat_Strategy = Dat_ByTimes). 
            // This function will work out the mean value over the interval and present this as the summary
            List<IDataRecord> newItems = new List<IDataRecord>();
            DateTime intervalStart = Utils.GetIntervalStart(items[0].ReadTime, interval);
            if (intervalStart < items[0].ReadTime)
                intervalStart = Utils.AddInterval(intervalStart, interval);

            int idx = 0;
            // Skip reads before first complete sample
            while (idx < items.Count && items[idx].ReadTime < intervalStart)
            {
                idx ++;
            }
            bool hasData = false;
            double[] arrVals = new double[ValuesPerRead];
            int readCount = 0;
            DateTime firstReadingStart = intervalStart;
            DateTime intervalEnd = Utils.AddInterval(intervalStart, interval);
            while (true)
            {
                // If we're at the end of a block or at the end of the data set...
                if (intervalStart == intervalEnd || idx == items.Count)
                {                    
                    // ... we need to see if we've read a value for every point or not
                    if ((intervalEnd.Ticks - firstReadingStart.Ticks) / LoggingRate.Ticks == readCount)
                    {

                        // add the summary to the collection if so
                        DataRecord dr = new DataRecord(Utils.SubtractInterval(intervalEnd, interval), ValuesPerRead, hasData);
                        if (hasData == false)
                        {
                            dr.Values = arrVals;

                            // get value ranges
                            for (int s = 0; s < ValuesPerRead; s++)
                            {
                                arrVals[s] = arrVals[s] / readCount;
                                if (arrVals[s] < ValueRange.Min)
                                {
                                    ValueRange.Min = arrVals[s];
                                }
                                if (arrVals[s] > ValueRange.Max)
                                {
                                    ValueRange.Max = arrVals[s];
                                }

                            }
                        }


                        // update time range
                        if (dr.ReadTime < TimeRange.Start)
                        {
                            TimeRange.Start = dr.ReadTime;
                        }
                        if (dr.ReadTime > TimeRange.End)
                        {
                            TimeRange.End = dr.ReadTime;
                        }
                        newItems.Add(dr);
                    }
                    // The next interval's expected count is measured from this boundary.
                    firstReadingStart = intervalEnd;
                    intervalEnd = Utils.AddInterval(intervalEnd, interval);
                    readCount = 0;
                    hasData = false;
                    arrVals = new double[ValuesPerRead];
                    // break out when we get to the end of the data set
                    if (idx == items.Count)
                    {
                        break;
                    }
                }

                // don't overrun the data set
                if (idx < items.Count)
                {
                    // Every read is counted, flagged or not, so a flagged read still completes the
                    // interval but leaves its record without values.
                    readCount++;
                    // sum values together
                    if (hasData == false)
                    {
                        if (items[idx].NoData || items[idx].CsoNoData)
                        {
                            hasData = true;
                        }
                        else
                        {
                            for (int s = 0; s < ValuesPerRead; s++)
                            {
                                arrVals[s] += items[idx].Values[s];
                            }

                        }
                    }
                    

                }
                idx ++;
                intervalStart += LoggingRate;
            }
            return newItems;
        }

        /// <summary>
        /// Recomputes lastRead, ValueRange and TimeRange from scratch. It throws if the records are
        /// not in time order, and skips the values of NoData, CsoNoData and NotLogged records.
        /// </summary>
        private void getLimits() 
        {
            // ValueRange restarts, but TimeRange is only widened from what it holds, which is
            // empty when called from a constructor. Unlike Add, every record widens TimeRange,
            // flagged or not.
            lastRead = DateTime.MinValue;
            ValueRange.Max = double.MinValue;
            ValueRange.Min = double.MaxValue;

            for (int i = 0; i < items.Count; i++)
            {
                if (items[i].ReadTime < lastRead)
                {
                    throw new Exception("DataRecordCollection: Initialization array must be in time order.");
                }
                lastRead = items[i].ReadTime;
                for (int s = 0; s < ValuesPerRead; s++)
                {
                    if (items[i].NoData == false && items[i].CsoNoData == false && items[i].NotLogged == false)
                    {
                        // A record without flags must have at least ValuesPerRead values.
                        if (items[i].Values[s] < ValueRange.Min)
                        {
                            ValueRange.Min = items[i].Values[s];
                        }
                        if (items[i].Values[s] > ValueRange.Max)
                        {
                            ValueRange.Max = items[i].Values[s];
                        }
                    }
                }
                if (items[i].ReadTime < TimeRange.Start) 
                { 
                    TimeRange.Start = items[i].ReadTime; 
                }
                if (items[i].ReadTime > TimeRange.End) 
                { 
                    TimeRange.End = items[i].ReadTime; 
                }
            }
            calculateDecimalPlaces();
        }

        /// <summary>
        /// Chooses DP from the size of Max: 5 when Max is 0, and 2 when no value was seen.
        /// Otherwise it is 5 minus the digits before the point, never below 0. Examples: Max 123.4
        /// has 3 digits and gives 2; Max 0.05 gives floor(-1.3) + 1 = -1 digits and so 6; Max
        /// 1000000 gives 0.
        /// </summary>
        private void calculateDecimalPlaces() 
        {
            if (ValueRange.Max == 0)
                ValueRange.DP = 5;
            else if (ValueRange.Max == Double.MinValue)
                ValueRange.DP = 2;
            else
            {
                int DPneeded = Convert.ToInt32(Math.Floor(Math.Log10(ValueRange.Max < 0 ? -ValueRange.Max : ValueRange.Max))) + 1;
                ValueRange.DP = DPneeded > 5 ? 0 : 5 - DPneeded;
            }

        }

		#region IList<IDataRecord> Members

        public int Count
        {
            get { return items.Count; }
        }

        /// <summary>
        /// Returns the record whose time equals ticks exactly, or null. findPos rounds down, so a
        /// time between two reads finds the earlier one, which then fails the equality test.
        /// </summary>
        public IDataRecord GetRead(long ticks)
        {
            int pos = findPos(ticks, false);
            IDataRecord dr = items[pos];
            if (dr.ReadTime.Ticks == ticks) {
                return dr;
            }
            return null;
        }

        /// <summary>
        /// Adds a data record to the data set - records added out of time order clear InOrder and need a call to Sort
        /// </summary>
        /// <param name="reading">Reading.</param>
        public void Add(IDataRecord reading) {
			if(reading.ReadTime < lastRead) {
				this.InOrder = false;
			}
			// A flagged record is stored but changes neither ValueRange nor TimeRange.
			if(reading.NoData == false && reading.CsoNoData == false && reading.NotLogged == false)
            {
			    for(int s = 0; s < ValuesPerRead; s++) 
                {
				    if(reading.Values[s] < ValueRange.Min) 
					    ValueRange.Min = reading.Values[s]; 
				    if(reading.Values[s] > ValueRange.Max) 
					    ValueRange.Max = reading.Values[s]; 
			    } 
			    if(reading.ReadTime < TimeRange.Start) { TimeRange.Start = reading.ReadTime; }
			    if(reading.ReadTime > TimeRange.End) { TimeRange.End = reading.ReadTime; }
			}
            items.Add(reading);
			// lastRead takes this time even when it is earlier, so order is checked only against
			// the record just before.
			lastRead = reading.ReadTime;
        }
        
        /// <summary>
        /// Sorts the items in time order - to be used after adding items that are out of order
        /// </summary>
        public void Sort() {
			// List.Sort is not stable, so among records with the same time it is not determined
			// which one survives the duplicate removal below.
			items.Sort(delegate(IDataRecord r1, IDataRecord r2) { return r1.ReadTime.CompareTo(r2.ReadTime); });
			// remove duplicate timestamps
			int index = 0;
			int lastIndex = items.Count - 1;
			while(index < lastIndex) 
			{
				// Equal times sit next to each other after sorting; the later one is removed and
				// index stays put to compare with the next record.
				if(items[index].ReadTime == items[index + 1].ReadTime) 
				{
					items.RemoveAt(index + 1);
					lastIndex --;
				}
				else 
				{
					index ++;
				}
			}
			// ValueRange and TimeRange keep the values gathered by Add.
			InOrder = true;
			if (items.Count > 0) lastRead = items[items.Count - 1].ReadTime;
        }

        public IDataRecord this[int index]
        {
            get { return items[index]; }
            // Replacing a record by index updates neither the ranges nor InOrder.
            set { items[index] = value; }
        }

        public void Clear()
        {
            items.Clear();
			TimeRange.Start = DateTime.MaxValue;
			TimeRange.End = DateTime.MinValue;
            ValueRange.Min = double.MaxValue;
            ValueRange.Max = double.MinValue;
            lastRead = DateTime.MinValue;
            InOrder = true;
        }

        public IDataRecord[] ToArray()
        {
            return items.ToArray();
        }

		#endregion

		#region IEnumerable<IDataRecord> Members

        public IEnumerator<IDataRecord> GetEnumerator()
        {
            return items.GetEnumerator();
        }

		#endregion

		#region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return items.GetEnumerator();
        }

		#endregion

		#region IList<IDataRecord> Members

        /// <summary>
        /// Matches by reference, since == on an interface type compares object identity.
        /// </summary>
        public int IndexOf(IDataRecord item)
        {
            for (int i = 0; i < items.Count; i++)
            {
                if (items[i] == item)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// The positional mutators and CopyTo throw; the list changes through Add, Sort, Clear, the
        /// indexer and ApplySummary.
        /// </summary>
        public void Insert(int index, IDataRecord item)
        {
            throw new NotSupportedException("DataRecordCollection does not support Insert.");
        }

        public void RemoveAt(int index)
        {
            throw new NotSupportedException("DataRecordCollection does not support RemoveAt.");
        }

		#endregion

		#region ICollection<IDataRecord> Members

        public bool Contains(IDataRecord item)
        {
            for (int i = 0; i < items.Count; i++)
            {
                if (items[i] == item)
                {
                    return true;
                }
            }
            return false;
        }

        public void CopyTo(IDataRecord[] array, int arrayIndex)
        {
            throw new NotSupportedException("DataRecordCollection does not support CopyTo.");
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public bool Remove(IDataRecord item)
        {
            throw new NotSupportedException("DataRecordCollection does not support Remove.");
        }

		#endregion

        /// <summary>
        /// Throws unless the strategy is uniform. The record objects themselves are changed: 3
        /// records from 10:00 at 15 minutes become 10:00, 10:15 and 10:30.
        /// </summary>
        public void Transform(DateTime firstReadTime, TimeSpan newLoggingRate)
        {
            // Re-stamps the reads of a uniform series from the first read time at the new logging rate

            if (!Strategy.IsUniform())
            {
                throw new Exception("Cannot transform non-linear data.");
            }
            LoggingRate = newLoggingRate;
            long timeStamp = firstReadTime.Ticks;
            for (int i = 0; i < items.Count; i++)
            {
                items[i].ReadTime = new DateTime(timeStamp);
                timeStamp += newLoggingRate.Ticks;
            }
            TimeRange.End = items[items.Count - 1].ReadTime;

        }

    }
}
