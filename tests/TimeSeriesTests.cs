/*
 * Checks the time-series library by its results: windowed reads, summaries to coarser intervals,
 * single-value streams, homogenizing streams of different rates and aggregating them by a formula,
 * and where a reader's summary starts. Every input comes from Stream, so each record time is a
 * whole number of logging steps after Ten and expected values can be worked out by hand.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FormulaParser;
using Tellano;
using tellano.timeSeriesData;
using tellano.timeSeriesData.types;
using Xunit;

namespace Tests
{
    public class TimeSeriesTests
    {
        /// <summary>
        /// Anchor for every stream; it falls on a Friday at 10:00, which the weekly summary check
        /// relies on.
        /// </summary>
        static readonly DateTime Ten = new DateTime(2024, 1, 5, 10, 0, 0);

        static DataRecordCollection Stream(string id, string units, int minutes, params double[] values)
        {
            var c = new DataRecordCollection(1, TimeSpan.FromMinutes(minutes), id, units, "Flow", id, Dat_Strategy.Dat_ByTimes);
            // Record i is read at Ten plus i steps; a NaN becomes a record built with the flag
            // set, which the homogenizer test treats as NoData.
            for (int i = 0; i < values.Length; i++)
                c.Add(double.IsNaN(values[i]) ? new DataRecord(Ten.AddMinutes(minutes * i), 1, true) : new DataRecord(Ten.AddMinutes(minutes * i), values[i]));
            return c;
        }

        [Fact]
        public void GetRangeReturnsTheRecordsInsideTheWindow()
        {
            var c = Stream("s", "m", 10, 0, 1, 2, 3, 4);
            Assert.Equal(new[] { Ten.AddMinutes(10), Ten.AddMinutes(20) }, c.GetRange(Ten.AddMinutes(5), Ten.AddMinutes(25)).Select(r => r.ReadTime));
            // Reads lie at 10:00 to 10:40; a read at the window's start is included, as 10:20
            // shows.
            Assert.Equal(new[] { Ten.AddMinutes(20), Ten.AddMinutes(30) }, c.GetRange(Ten.AddMinutes(20), Ten.AddMinutes(35)).Select(r => r.ReadTime));
        }

        [Fact]
        public void SummaryAveragesANonRateUnit()
        {
            var c = Stream("s", "m", 5, Enumerable.Range(1, 13).Select(i => (double)i).ToArray());
            c.ApplySummary(SummaryInterval.Min15);
            Assert.Equal(TimeSpan.FromMinutes(15), c.LoggingRate);
            Assert.Equal("m", c.Units);
            Assert.Equal(new[] { Ten, Ten.AddMinutes(15), Ten.AddMinutes(30), Ten.AddMinutes(45) }, c.Select(r => r.ReadTime).Take(4));
            // Values 1 to 13 every five minutes form 15-minute groups (1,2,3), (4,5,6), (7,8,9),
            // (10,11,12) with means 2, 5, 8, 11; the 11:00 read starts a fifth group alone, so
            // only four are checked.
            Assert.Equal(new double[] { 2, 5, 8, 11 }, c.Take(4).Select(r => r.Values[0]));
        }

        [Fact]
        public void SummaryTotalsARateUnit()
        {
            var c = Stream("s", "l/s", 15, 2, 2, 2, 2, 2, 2, 2, 2, 2);
            c.ApplySummary(SummaryInterval.Hour1);
            Assert.Equal("l", c.Units);
            Assert.Equal(Ten, c[0].ReadTime);
            // Four 15-minute reads of 2 l/s fill the first hour: 2 l/s over 3600 seconds is 7200
            // l.
            Assert.Equal(7200, c[0].Values[0]);
        }

        [Fact]
        public void SummaryOfDataEndingBeforeTheFirstWholeIntervalIsEmpty()
        {
            foreach (string units in new[] { "l/s", "m" })
            {
                var c = Stream("s", units, 15, 2, 2, 2);
                // Moved to start at 10:05, the three reads end before 11:00, so neither unit gets
                // a whole hour.
                c.Transform(Ten.AddMinutes(5), TimeSpan.FromMinutes(15));
                c.ApplySummary(SummaryInterval.Hour1);
                Assert.Empty(c);
            }
        }

        [Fact]
        public void SampleAndStatisticalStreamKeepTheStreamsShape()
        {
            var c = new DataRecordCollection(2, TimeSpan.FromMinutes(10), "s", "l/s", "Flow", "s", Dat_Strategy.Dat_ByTimes);
            for (int i = 0; i < 4; i++)
                c.Add(new DataRecord(Ten.AddMinutes(10 * i), 2, false) { Values = new double[] { i, 10 + i } });
            DataRecordCollection sample = c.TakeSample(2);
            // Each sampled record keeps both values, and the maximum 13 is the last record's
            // second value.
            Assert.Equal(new[] { 2, 2, 2 }, sample.Select(r => r.Values.Length));
            Assert.Equal(2, sample.ValuesPerRead);
            Assert.Equal("l/s", sample.Units);
            Assert.Equal(13, sample.ValueRange.Max);

            // A record that was not logged has no values in the stream, and adds nothing to its range.
            c[3].NotLogged = true;
            DataRecordCollection stream = c.ExtractStatisticalStream(1);
            Assert.Null(stream[3].Values);
            // Index 1 holds 10+i; with record 3 not logged the maximum falls from 13 to 12.
            Assert.Equal(12, stream.ValueRange.Max);
            var list = new DataRecordCollection(new List<IDataRecord>(stream.GetAllRecords()));
            Assert.Equal(12, list.ValueRange.Max);
        }

        [Fact]
        public void HomogenizedStreamsOfTwoRatesAggregate()
        {
            var h = new DataHomogenizer();
            h.AddDataBlock(Stream("a", "m", 10, 1, 2, 3, 4, 5, 6, 7));
            DataRecordCollection b = Stream("b", "m", 15, 10, 20, 30, 40, 50);
            b[2].CsoNoData = true;
            h.AddDataBlock(b);
            // Rates of 10 and 15 minutes give a 5-minute grid, where both streams log only at
            // 10:00, 10:30 and 11:00.
            DataRecordCollection sum = new DataAggregator(h, new Formula("a+b")).Aggregate();

            Assert.Equal(TimeSpan.FromMinutes(5), sum.LoggingRate);
            // Points where a stream logs nothing (10:05, 10:10, ...) and b's CsoNoData read at
            // 10:30 are NoData.
            var whole = sum.Where(r => !r.NoData).ToDictionary(r => r.ReadTime, r => r.Values[0]);
            Assert.Equal(new[] { Ten, Ten.AddMinutes(60) }, whole.Keys);
            // 10:00 gives 1+10=11 and 11:00 gives 7+50=57; 10:30 drops out through b's CsoNoData
            // read.
            Assert.Equal(new double[] { 11, 57 }, whole.Values);
        }

        [Fact]
        public void HomogenizeTakesBlocksOfNoData()
        {
            var h = new DataHomogenizer();
            // The leading NoData records at 10:00 lie before the common grid, which starts at 10:10.
            h.AddDataBlock(Stream("a", "m", 10, double.NaN, 2, 3));
            h.AddDataBlock(Stream("b", "m", 10, double.NaN, double.NaN, 6, 7));
            h.AddDataBlock(Stream("c", "m", 10, double.NaN, double.NaN));
            // Stream c holds only NoData yet still gets a reader.
            CustomTimeSeriesReader[] readers = h.Homogenize();
            Assert.Equal(3, readers.Length);
            IDataRecord[] a = readers.Single(r => r.DataStreamID == "a").GetBaseArray();
            IDataRecord[] b = readers.Single(r => r.DataStreamID == "b").GetBaseArray();
            Assert.Equal(new[] { Ten.AddMinutes(10), Ten.AddMinutes(20), Ten.AddMinutes(30) }, b.Select(r => r.ReadTime));
            Assert.True(b[0].NoData);
            Assert.Equal(6, b[1].Values[0]);
            Assert.Equal(2, a[0].Values[0]);
        }

        [Fact]
        public void ReaderSummaryStartsAtTheFirstWholePeriod()
        {
            var reader = new CustomTimeSeriesReader(Stream("s", "m", 5, Enumerable.Range(1, 13).Select(i => (double)i).ToArray()));
            DataRecordCollection hours = reader.GetReadings(Ten.AddMinutes(-30), Ten.AddHours(2), SummaryInterval.Min30);
            // The summary starts where the data does, at 10:00, not at the 9:30 window start.
            Assert.Equal(Ten, reader.GetSummaryStart());
            Assert.NotEmpty(hours);

            // Ten is a Friday; a week read from Monday 10:00 starts on the next Monday.
            var days = Stream("s", "m", 1440, Enumerable.Range(1, 15).Select(i => (double)i).ToArray());
            days.Transform(Ten.AddDays(3), TimeSpan.FromDays(1));
            reader = new CustomTimeSeriesReader(days);
            reader.GetReadings(Ten, Ten.AddDays(20), SummaryInterval.Week);
            // The data starts on a Monday at 10:00, so that week is not whole and weeks start at
            // the next Monday's midnight, Ten's date plus ten days.
            Assert.Equal(Ten.Date.AddDays(10), reader.GetSummaryStart());
        }
    }
}
