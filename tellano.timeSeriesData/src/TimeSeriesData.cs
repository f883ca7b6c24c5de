/*
 * Turns streams of time-stamped readings into derived and summarised series. DataComputation and
 * DataAggregator run a Formula per timestamp across several streams: they copy each symbol's first
 * value into formula.Values at the symbol's index, then call Execute. CustomTimeSeriesReader wraps
 * an in-memory DataRecordCollection as a DataReaderBase. The base class's interval overload of
 * GetReadings groups raw reads into averaged or consumption buckets aligned to calendar
 * boundaries. DataAnalyser gathers value ranges per series and per unit for axis layout, and
 * DataRecord and EventDataRecord are the record types passed between them.
 */
using System;
using System.Collections.Generic;
using FormulaParser;
using tellano.timeSeriesData.types;
using Tellano;
using Tellano.Utils;
using System.Linq;

namespace tellano.timeSeriesData {

	public class DataComputation {

		/// <summary>
		/// Outer key is a read time in ticks and inner key is a stream ID; the value is the whole
		/// block holding a record at that time, not the record itself, so ApplyFormula must look
		/// the record up again with GetRead.
		/// </summary>
		private Dictionary<long, Dictionary<string, DataRecordCollection>> timeDataBlocks =
			new Dictionary<long, Dictionary<string, DataRecordCollection>>();

		/// <summary>
		/// Blocks are registered in order of TimeRange.Start, and every record's tick points back
		/// to its block. If two blocks share a StreamID and a tick, the later-starting block
		/// overwrites the earlier entry at that tick.
		/// </summary>
		public void AddDataBlocks(List<DataRecordCollection> streamBlocks) {
			foreach (DataRecordCollection block in streamBlocks.OrderBy(o => o.TimeRange.Start)) {
				Dictionary<string, DataRecordCollection> streamList = null;
				for (int x = 0; x < block.Count; x++) {
					if (!timeDataBlocks.ContainsKey(block[x].ReadTime.Ticks)) {
						streamList = new Dictionary<string,DataRecordCollection>();
						timeDataBlocks[block[x].ReadTime.Ticks] = streamList;
					} else {
						streamList = timeDataBlocks[block[x].ReadTime.Ticks];
					}
					streamList[block.StreamID] = block;
				}
			}
		}

		/// <summary>
		/// Emits one record per registered tick, in the dictionary's enumeration order; no sort is
		/// applied here. A record gets a value only when every formula symbol has a usable read at
		/// that exact tick.
		/// </summary>
		public DataRecordCollection ApplyFormula(Formula formula) {
			DataRecordCollection data = new DataRecordCollection();

			// Any exception ends the loop silently, and data then holds only the records added
			// before it.
			try {
				string symbol = null;
				foreach (long ticks in timeDataBlocks.Keys) {
					Dictionary<string, DataRecordCollection> timeSet = timeDataBlocks[ticks];
					DataRecord dataRecord = new DataRecord(ticks);
					// hasData stays true only while every symbol has a usable value, so the
					// record's NoData is set to its inverse.
					bool hasData = true;
					// formula.Symbols and formula.Values are parallel arrays, so a symbol's value
					// must be written at the same index x.
					for (int x = 0; x < formula.Symbols.Length; x++) {
						symbol = formula.Symbols[x];
						// A stream missing from this tick clears hasData but lets the loop
						// continue, while a present but unusable read breaks out at once; either
						// way Execute is skipped.
						if (timeSet.ContainsKey(symbol)) {
							IDataRecord currentRecord = timeSet[symbol].GetRead(ticks);
							if (currentRecord != null &&
								!currentRecord.NoData &&
								!currentRecord.CsoNoData) {

								// Only the first value of a multi-value read feeds the formula.
								formula.Values[x] = currentRecord.Values[0];
							} else {
								hasData = false;
								break;
							}
						} else {
							hasData = false;
						}
					}
					dataRecord.NoData = !hasData;
					if (hasData) {
						dataRecord.Values = new double[] {formula.Execute()};
					}
					data.Add(dataRecord);
				}
			} catch { }
			return data;
		}
	}
}
namespace tellano.timeSeriesData {

	/// <summary>
	/// Serves all reads and metadata from the single collection given to the constructor; the
	/// getters below forward to it.
	/// </summary>
	public class CustomTimeSeriesReader : DataReaderBase {
		TimeSpan loggingRate;
		string units;
		string displayName;
		string measurand;
		string dataStreamID;
		int valuesPerRead;

		DataRecordCollection readings;

		public CustomTimeSeriesReader(DataRecordCollection readings) {
			this.readings = readings;
		}

		/// <summary>
		/// Returns a new collection with the wrapped metadata and a new list built from GetRange,
		/// so adding to or removing from the result leaves readings unchanged.
		/// </summary>
		public override DataRecordCollection GetReadings(DateTime startTime, DateTime endTime) {
			return new DataRecordCollection(
				readings.ValuesPerRead, readings.LoggingRate, readings.DisplayName, readings.Units,
				readings.Measurand, readings.StreamID, readings.Strategy,
				new List<IDataRecord>(readings.GetRange(startTime, endTime)));
		}

		public override DataRecordCollection GetReadings() {
			return new DataRecordCollection(
				readings.ValuesPerRead, readings.LoggingRate, readings.DisplayName, readings.Units,
				readings.Measurand, readings.StreamID, readings.Strategy,
				new List<IDataRecord>(readings.GetAllRecords()));
		}

		/// <summary>
		/// DataAggregator uses this array for index-based access, where position x in one stream is
		/// lined up with position x in the others.
		/// </summary>
		public IDataRecord[] GetBaseArray() {
			return readings.ToArray();
		}

		public override double MinValue {
			get { return readings.ValueRange.Min; }
		}
		public override double MaxValue {
			get { return readings.ValueRange.Max; }
		}
		/// <summary>
		/// Changes the wrapped collection itself, so Strategy and every later GetReadings result
		/// carry the new strategy.
		/// </summary>
		public void setStrategy(Dat_Strategy strategy) {
			readings.Strategy = strategy;
		}

		public override Dat_Strategy Strategy {
			get { return readings.Strategy; }
		}
		public override int ValuesPerRead {
			get { return readings.ValuesPerRead; }
		}
		public override TimeSpan LoggingRate {
			get { return readings.LoggingRate; }
		}
		public override string DisplayName {
			get { return readings.DisplayName; }
		}
		public override string Units {
			get { return readings.Units; }
		}
		public override string Measurand {
			get { return readings.Measurand; }
		}
		public override string DataStreamID {
			get { return readings.StreamID; }
		}

		}

}
namespace tellano.timeSeriesData {

	public class DataAggregator {

		DataHomogenizer dataSets;
		Formula formula;

		public DataAggregator(DataHomogenizer dataSets, Formula formula) {
			this.dataSets = dataSets;
			this.formula = formula;
		}

		/// <summary>
		/// Matches each formula symbol to the homogenized reader whose DataStreamID equals it, then
		/// combines the arrays index by index. A symbol with no matching reader leaves its slot in
		/// records null.
		/// </summary>
		public DataRecordCollection Aggregate(string units, string streamId) {
			CustomTimeSeriesReader[] dataSets = this.dataSets.Homogenize();

			IDataRecord[][] records = new IDataRecord[dataSets.Length][];


			for (int x = 0; x < formula.Symbols.Length; x++) {
				for (int y = 0; y < dataSets.Length; y++) {
					if (dataSets[y].DataStreamID == formula.Symbols[x]) {
						records[x] = dataSets[y].GetBaseArray();
						break;
					}
				}
			}
			// The record count comes from the first symbol's array. The loop below reads
			// records[y][x] for every symbol, so each matched array needs at least that many
			// entries.
			int recordCount = 0;
			if (records.Length > 0) {
				recordCount = records[0].Length;
			}

			IDataRecord[] homogenizedRecords = new IDataRecord[recordCount];

			for (int x = 0; x < recordCount; x++) {
				// Any input without a usable value (NoData, CsoNoData or NotLogged) makes the output
				// record NoData, without running the formula.
				bool noData = false;
				for (int y = 0; y < formula.Symbols.Length; y++) {
					if (records[y][x].NoData || records[y][x].CsoNoData || records[y][x].NotLogged) {
						noData = true;
						break;
					} else {
						formula.Values[y] = records[y][x].Values[0];
					}
				}
				// The output time is the first symbol's read time at index x.
				homogenizedRecords[x] = new DataRecord(records[0][x].ReadTime.Ticks);
				if (!noData) {
					homogenizedRecords[x].Values = new double[] {formula.Execute()};
				} else {
					homogenizedRecords[x].NoData = true;
				}
			}

			// When no units are given, the first reader's units are used, or an empty string when
			// there are no readers.
			if (units == null) {
				if (dataSets.Length > 0) {
					units = dataSets[0].Units;
				} else {
					units = string.Empty;
				}
			}

			// A missing stream ID becomes every reader ID joined with "|". For example, readers
			// "A" and "B" give "A|B", which is also used as the display name below.
			if (streamId == null) {
				streamId = String.Empty;
				string token = String.Empty;
				foreach (CustomTimeSeriesReader reader in dataSets) {
					streamId += (token + reader.DataStreamID);
					token = "|";
				}
			}

			Dat_Strategy strategy = Dat_Strategy.Instrument;
			if (dataSets.Length > 0) {
				strategy = dataSets[0].Strategy;
			}
			// The result has one value per read, the homogenizer's CommonInterval and an empty
			// measurand.
			return new DataRecordCollection(
				1, this.dataSets.CommonInterval, streamId, units,
				"", streamId, strategy, new List<IDataRecord>(homogenizedRecords));
		}

		public DataRecordCollection Aggregate() {
			return Aggregate(null, null);
		}
	}
}
namespace tellano.timeSeriesData {
	using types;

	/// <summary>
	/// seriesList is keyed by stream ID, with a suffix per value index. unitList is keyed by the
	/// unit ID from ParseUnits, so series sharing a unit share one axis range.
	/// </summary>
	public class DataAnalyser {
		Dictionary<string, DataSeries> seriesList = new Dictionary<string, DataSeries>();
		Dictionary<int, Limits> unitList = new Dictionary<int, Limits>();

		private class DataSeries {
			public double minValue = Double.MaxValue;
			public double maxValue = Double.MinValue;
			public int unitId = 0xFF;
			public string unitStr = string.Empty;
			public string measurand = string.Empty;
			public string name = string.Empty;
		}

		private class Limits {
			public double minValue;
			public double maxValue;
		}

		public DataAnalyser() { }

		public void AddRecords(DataRecordCollection readings) {

			// Every value index of this collection gets the same unit ID and the collection's
			// overall ValueRange, not a per-index range.
			int unitId = readings.Units.ParseUnits();

			for (int x = 0; x < readings.ValuesPerRead; x++) {

				// For example, stream "S1" with three values per read gives "S1_0", "S1_1" and
				// "S1_2", while a single-value stream keeps "S1".
				string streamId = readings.StreamID + (readings.ValuesPerRead > 1 ? ("_" + x.ToString()) : "");

				DataSeries series = null;
				// A repeated stream ID only widens the stored range; the measurand, name and units
				// from its first AddRecords call are kept.
				if (seriesList.ContainsKey(streamId)) {
					series = seriesList[streamId];
					if (readings.ValueRange.Min < series.minValue) {
						series.minValue = readings.ValueRange.Min;
					}
					if (readings.ValueRange.Max > series.maxValue) {
						series.maxValue = readings.ValueRange.Max;
					}
				} else {
					series = new DataSeries();
					series.minValue = readings.ValueRange.Min;
					series.maxValue = readings.ValueRange.Max;
					series.measurand = readings.Measurand;
					series.name = readings.DisplayName;
					series.unitId = unitId;
					series.unitStr = readings.Units;

					seriesList.Add(streamId, series);
				}

				// The unit range merges every collection with that unit, so the axis covers all
				// series plotted against it.
				Limits axis = null;
				if (unitList.ContainsKey(unitId)) {

					axis = unitList[unitId];
					if (readings.ValueRange.Min < axis.minValue) {
						axis.minValue = readings.ValueRange.Min;
					}
					if (readings.ValueRange.Max > axis.maxValue) {
						axis.maxValue = readings.ValueRange.Max;
					}

				} else {
					axis = new Limits();
					axis.minValue = readings.ValueRange.Min;
					axis.maxValue = readings.ValueRange.Max;

					unitList.Add(unitId, axis);
				}
			}
		}

		public AnalysedDetails GetDetails() {
			AnalysedDetails details = new AnalysedDetails();
			details.unitList = GetAxisList();
			details.seriesList = GetSeriesList();
			return details;
		}

		/// <summary>
		/// Array order follows unitList enumeration, and GetSeriesList computes axisIndex from that
		/// same enumeration.
		/// </summary>
		AnalysedUnits[] GetAxisList() {
			AnalysedUnits[] units = new AnalysedUnits[unitList.Count];
			int x = 0;
			foreach (KeyValuePair<int, Limits> obj in unitList) {
				AnalysedUnits unit = new AnalysedUnits();
				unit.limits.Min = obj.Value.minValue;
				unit.limits.Max = obj.Value.maxValue;
				unit.unitId = obj.Key;
				units[x++] = unit;
			}
			return units;
		}

		AnalysedSeries[] GetSeriesList() {
			AnalysedSeries[] series = new AnalysedSeries[seriesList.Count];
			int x = 0;
			foreach (KeyValuePair<string, DataSeries> obj in seriesList) {
				AnalysedSeries dataset = new AnalysedSeries();
				dataset.id = obj.Key;
				dataset.measurand = obj.Value.measurand;
				dataset.name = obj.Value.name;
				dataset.unitId = obj.Value.unitId;
				dataset.unitStr = obj.Value.unitStr;

				// axisIndex is the position of this series' unit in unitList. AddRecords adds
				// every series' unit there too, so a match is always found.
				int y = -1;
				foreach (KeyValuePair<int, Limits> unitEntry in unitList) {
					y++;
					if (unitEntry.Key == dataset.unitId) {
						dataset.axisIndex = y;
					}
				}
				series[x++] = dataset;
			}
			return series;
		}



	}
}
namespace tellano.timeSeriesData {
	using Tellano;
	using types;
	using System.Timers;

	public abstract class DataReaderBase {

		public abstract DataRecordCollection GetReadings(DateTime StartTime, DateTime EndTime);
		public abstract DataRecordCollection GetReadings();

		/// <summary>
		/// Entries are one second, minute, hour and day, looked up by casting rate to int when
		/// consumption is computed.
		/// </summary>
		TimeSpan[] RateInterval = new TimeSpan[] {
			new TimeSpan(0, 0, 1),
			new TimeSpan(0, 1, 0),
			new TimeSpan(1, 0, 0),
			new TimeSpan(1, 0, 0, 0)
		};

		DateTime firstDate;
		DateTime lastDate;

		UnitRate rate = UnitRate.Unparsed;
		string summaryUnits = "Unparsed";

		/// <summary>
		/// Indexed by casting a SummaryInterval to int. AddInterval, SubtractInterval and
		/// GetIntervalSpan handle Month and Year by calendar instead.
		/// </summary>
		static TimeSpan[] SummarySpans = new TimeSpan[] {
			new TimeSpan(0, 0, 0),
			new TimeSpan(0, 15, 0),
			new TimeSpan(0, 30, 0),
			new TimeSpan(1, 0, 0),
			new TimeSpan(2, 0, 0),
			new TimeSpan(3, 0, 0),
			new TimeSpan(4, 0, 0),
			new TimeSpan(6, 0, 0),
			new TimeSpan(12, 0, 0),
			new TimeSpan(1, 0, 0, 0),
			new TimeSpan(7, 0, 0, 0),
			new TimeSpan(31, 0, 0, 0),
		};

		public TimeSpan TimeSpanFromInterval(SummaryInterval interval) {
			return SummarySpans[(int)interval];
		}

		public DateTime GetSummaryStart() {
			return firstDate;
		}

		public DateTime GetSummaryEnd() {
			return lastDate;
		}

		public UnitRate Rate {
			get { return rate; }
		}

		/// <summary>
		/// Units are parsed on first use. EventsOnly returns the raw units, and every other
		/// interval returns the part before "/".
		/// </summary>
		public string GetUnits(SummaryInterval interval) {
			if (summaryUnits == "Unparsed") {
				parseUnits();
			}
			if (interval != SummaryInterval.EventsOnly) {
				return summaryUnits;
			} else {
				return Units;
			}
		}

		/// <summary>
		/// The letter right after the first "/" picks the rate, ignoring case. For example, "kW/h"
		/// gives summary units "kW" and rate Hour, "m3/d" gives Day, and "kW" gives None with the
		/// units unchanged. A trailing "/" with nothing after it makes Substring throw.
		/// </summary>
		private void parseUnits() {
			int index = Units.IndexOf("/");
			if (index != -1) {
				summaryUnits = Units.Substring(0, index);
				switch (Units.Substring(index + 1, 1).ToLower()) {
					default:
						rate = UnitRate.None;
						break;
					case "h":
						rate = UnitRate.Hour;
						break;
					case "m":
						rate = UnitRate.Minute;
						break;
					case "s":
						rate = UnitRate.Second;
						break;
					case "d":
					case "j":
						rate = UnitRate.Day;
						break;
				}
			} else {
				rate = UnitRate.None;
				summaryUnits = Units;
			}
		}

		/// <summary>
		/// Reads between StartTime and EndTime are grouped into buckets of one interval. Each
		/// bucket's record is stamped at the bucket start and holds the average, or the consumption
		/// when the units are a rate. Only buckets closed by a later read are added, so reads after
		/// the last boundary produce no record.
		/// </summary>
		public DataRecordCollection GetReadings(DateTime StartTime, DateTime EndTime, SummaryInterval Interval) {
			const int Current = 1;

			SummaryType type = SummaryType.Average;

			parseUnits();

			DataRecordCollection result = new DataRecordCollection(
				ValuesPerRead, LoggingRate, DisplayName, Units,
				Measurand, DataStreamID, Strategy);

			// Rate units switch the summary to consumption, and the result's units drop the "/…"
			// part.
			if (rate != UnitRate.None) {
				type = SummaryType.Consumption;
				result.Units = summaryUnits;
			}

			if (StartTime >= EndTime) {
				return result;
			}

			DataRecordCollection sourceData = GetReadings(StartTime, EndTime);

			if (sourceData.Count == 0) {
				return result;
			}

			// The first read is rounded up to a boundary and the last down. These are kept for
			// GetSummaryStart and GetSummaryEnd.
			DateTime currentDate = GetSummaryDate(sourceData[0].ReadTime, Interval, RoundDirection.Next);
			firstDate = currentDate;
			lastDate = GetSummaryDate(sourceData[sourceData.Count - 1].ReadTime, Interval, RoundDirection.Previous);

			DateTime nextDate;

			nextDate = AddInterval(currentDate, Interval);

			int x = 0;
			// Reads before the first boundary are skipped; if all are before it, the result is
			// empty.
			while (currentDate > sourceData[x].ReadTime) {
				x++;
				if (x == sourceData.Count) {
					return result;
				}
			}

			// For cumulative data, the value for read x is taken from read x+1. The loop stops one
			// read early so x+1 stays in range.
			int FinalOffset = Strategy.GetStyle() == DataStyle.Cumulative ? Current : 0;
			int NumRecords = sourceData.Count;
			if (FinalOffset == Current) {
				NumRecords--;
			}

			int[] averageCount = new int[ValuesPerRead];
			double[] averageSum = new double[ValuesPerRead];

			bool dataGap = false;
			for (; x < NumRecords; x++) {
				// A read at or past nextDate closes the bucket ending at nextDate before this read
				// is counted. Only one bucket closes per read.
				if (sourceData[x].ReadTime >= nextDate) {
					// set time of read to start of interval;
					DateTime timeOfRead = SubtractInterval(nextDate, Interval);

					DataRecord record = new DataRecord();
					record.ReadTime = timeOfRead;
					record.Values = new double[ValuesPerRead];
					// The bucket is NoData if a gap was flagged or if no read fell exactly on the
					// boundary.
					record.NoData = dataGap || (sourceData[x].ReadTime > nextDate);

					if (!record.NoData) {
						for (int y = 0; y < ValuesPerRead; y++) {
							record.Values[y] = averageSum[y];
							switch (type) {
								case SummaryType.Average:
									record.Values[y] /= averageCount[y];
									break;
								case SummaryType.Consumption:
									if (rate == UnitRate.None) {
										throw new Exception("Cannot calculate consumption if data is not a rate.");
									}
									if (rate == UnitRate.Unparsed) {
										throw new Exception("Cannot calculate consumption without first parsing units");
									}
									TimeSpan workingUnit = RateInterval[(int)rate];
									TimeSpan workingSpan = nextDate - timeOfRead;
									
									// For example, rate Hour with a Min15 interval gives isRate =
									// 3600 s / 900 s = 4. An average of 8 per hour then becomes 8
									// / 4 = 2 for the quarter hour.
									double isRate = workingUnit.Ticks / (double)workingSpan.Ticks;
									record.Values[y] /= isRate;
									record.Values[y] /= averageCount[y];
									break;
							}
						}
					}
					result.Add(record);
					currentDate = nextDate;
					nextDate = AddInterval(nextDate, Interval);

					for (int y = 0; y < ValuesPerRead; y++) {
						averageSum[y] = 0;
						averageCount[y] = 0;
					}
					// If the read is more than one interval past the new boundary, it is not
					// counted and the following bucket is marked as a gap.
					dataGap = sourceData[x].ReadTime > nextDate;
				}
				if (!dataGap) {
					IDataRecord record = sourceData[x + FinalOffset];
					// A NoData read marks the rest of the current bucket as a gap, so its record
					// will be NoData.
					if (record.NoData) {
						dataGap = true;
					} else {
						for (int y = 0; y < ValuesPerRead; y++) {
							averageSum[y] += record.Values[y];
							averageCount[y]++;
						}
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Month and Year use calendar arithmetic, so month-end and leap days follow
		/// DateTime.AddMonths and AddYears instead of a fixed span.
		/// </summary>
		public static DateTime AddInterval(DateTime dateTime, SummaryInterval Interval) {
			switch (Interval) {
				case SummaryInterval.Month:
					return dateTime.AddMonths(1);
				case SummaryInterval.Year:
					return dateTime.AddYears(1);
				default:
					return dateTime + SummarySpans[(int)Interval];
			}
		}

		public static DateTime SubtractInterval(DateTime dateTime, SummaryInterval Interval) {
			switch (Interval) {
				case SummaryInterval.Month:
					return dateTime.AddMonths(-1);
				case SummaryInterval.Year:
					return dateTime.AddYears(-1);
				default:
					return dateTime - SummarySpans[(int)Interval];
			}
		}

		/// <summary>
		/// For Month and Year, the length depends on the start date. For example, 1 February in a
		/// non-leap year gives 28 days.
		/// </summary>
		public static TimeSpan GetIntervalSpan(DateTime dateTime, SummaryInterval Interval) {
			switch (Interval) {
				case SummaryInterval.Month:
					return dateTime.AddMonths(1) - dateTime;
				case SummaryInterval.Year:
					return dateTime.AddYears(1) - dateTime;
			}
			return SummarySpans[(int)Interval];
		}

		enum RoundDirection { Next, Previous }

		/// <summary>
		/// Next rounds up to the following boundary and Previous rounds down, and a time already on
		/// a boundary is returned unchanged. Results are built with DateTimeKind.Utc whatever the
		/// input's kind.
		/// </summary>
		DateTime GetSummaryDate(DateTime dateTime, SummaryInterval Interval, RoundDirection direction) {
			int amount = (direction == RoundDirection.Next? 1 : 0);

			DateTime candidateDate = dateTime;
			switch (Interval) {
				case SummaryInterval.Min15:
				case SummaryInterval.Min30:
				case SummaryInterval.Hour1:
				case SummaryInterval.Hour2:
				case SummaryInterval.Hour3:
				case SummaryInterval.Hour4:
				case SummaryInterval.Hour6:
				case SummaryInterval.Hour12:
					// Sub-day boundaries are found by stepping from midnight. For example, Hour6
					// at 07:30 steps 00:00, 06:00, 12:00 and gives 12:00 for Next or 06:00 for
					// Previous.
					candidateDate = new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, 0, 0, 0, 0, DateTimeKind.Utc);
					DateTime lastFound = candidateDate;
					while (candidateDate < dateTime) {
						lastFound = candidateDate;
						candidateDate = AddInterval(candidateDate, Interval);
					}

					if (candidateDate != dateTime) {

						if (direction == RoundDirection.Previous) {
							candidateDate = lastFound;
						}
					}
					break;
				case SummaryInterval.Day:
					candidateDate = new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, 0, 0, 0, 0, DateTimeKind.Utc);
					// For example, 10:00 rounds to the next midnight for Next and to the same
					// day's midnight for Previous.
					candidateDate = candidateDate.AddDays((dateTime == candidateDate? 0 : amount));
					break;
				case SummaryInterval.Week:
					candidateDate = new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, 0, 0, 0, 0, DateTimeKind.Utc);
					// Weeks start on Monday. For example, a Wednesday goes back 2 days for
					// Previous and forward 5 days for Next, and Monday midnight stays put; later
					// on a Monday, Next goes on to the following Monday.
					candidateDate = candidateDate.AddDays(AjustDay(dateTime.DayOfWeek, direction));
					if (candidateDate < dateTime) candidateDate = candidateDate.AddDays(7 * amount);
					break;
				case SummaryInterval.Month:
					candidateDate = new DateTime(dateTime.Year, dateTime.Month, 1, 0, 0, 0, 0, DateTimeKind.Utc);
					candidateDate = candidateDate.AddMonths(dateTime == candidateDate? 0 : amount);
					break;
				case SummaryInterval.Year:
					candidateDate = new DateTime(dateTime.Year, 1, 1, 0, 0, 0, 0, DateTimeKind.Utc);
					candidateDate = candidateDate.AddYears(dateTime == candidateDate? 0 : amount);
					break;
				default:
					throw new Exception("Invalid Interval");
			}
			return candidateDate;
		}

		/// <summary>
		/// Returns the day offset to a Monday: negative back to the current week's Monday for
		/// Previous, positive forward to the next Monday for Next.
		/// </summary>
		int AjustDay(DayOfWeek day, RoundDirection direction) {
			switch (day) {
				case DayOfWeek.Monday:
					return 0;

				case DayOfWeek.Tuesday:
					return direction == RoundDirection.Previous? -1 : 6;

				case DayOfWeek.Wednesday:
					return direction == RoundDirection.Previous? -2 : 5;

				case DayOfWeek.Thursday:
					return direction == RoundDirection.Previous? -3 : 4; 

				case DayOfWeek.Friday:
					return direction == RoundDirection.Previous? -4 : 3;

				case DayOfWeek.Saturday:
					return direction == RoundDirection.Previous? -5 : 2;

				case DayOfWeek.Sunday:
					return direction == RoundDirection.Previous? -6 : 1;

				default:
					throw new Exception("Invalid Day");
			}
		}

		public abstract int ValuesPerRead { get; }
		public abstract Tellano.Dat_Strategy Strategy { get; }
		public abstract TimeSpan LoggingRate { get; }
		public abstract string DisplayName { get; }
		public abstract string Units { get; }
		public abstract string Measurand { get; }
		public abstract string DataStreamID { get; }
		public abstract double MinValue { get; }
		public abstract double MaxValue { get; }

		protected DataReaderBase() { }
	}
}
namespace tellano.timeSeriesData {

	public class DataRecord : IDataRecord {

		public DataRecord() { }

		/// <summary>
		/// The time is built from raw ticks with an unspecified kind. Values stays null until it is
		/// assigned.
		/// </summary>
		public DataRecord(long ticks) {
            ReadTime = new DateTime(ticks);
		}
		
		/// <summary>
		/// A NoData record is left with Values null, so readers must check NoData before indexing
		/// Values.
		/// </summary>
		public DataRecord(DateTime readTime, int valuesPerRead, bool noData) {
			ReadTime = readTime;
			NoData = noData;
			if (!noData) {
				Values = new double[valuesPerRead];
			}
		}

		public DataRecord(DateTime readTime, double value) {
			ReadTime = readTime;
			Values = new double[1];
			Values[0] = value;
		}

		public DateTime ReadTime { get; set; }
		public double[] Values { get; set; }
		public bool NoData { get; set; }
		public bool CsoNoData { get; set; }
		public bool NotLogged { get; set; }
	}

	public class EventDataRecord : IDataRecord
	{
		/// <summary>
		/// Values starts as one element holding double.MinValue, so code reading Values[0] finds an
		/// element. Count starts at 1.
		/// </summary>
		public EventDataRecord(DateTime readTime, bool noData)
		{
			ReadTime = readTime;
			NoData = noData;
			Count = 1;
			Values = new double[] { double.MinValue };
        }

		public DateTime ReadTime { get; set; }
		public double[] Values { get; set; }
		public bool NoData { get; set; }
		public bool CsoNoData { get; set; }
		public bool NotLogged { get; set; }
		public int Count { get; set; }
        public bool BackwardsEvent { get; set; }
    }

}
