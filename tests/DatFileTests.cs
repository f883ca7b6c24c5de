/*
 * Checks DatFileReader and IxrivioFileFinder against .dat files that TestFiles.WriteDat builds
 * from a site, channel, strategy, start time, interval and raw record bytes, among other
 * arguments. Each strategy is checked for how raw records become read times, scaled values and
 * no-data marks. The event strategies are also checked for writing records back through WriteRead.
 * The interval counts 100 ms steps, so 9000 is 15 minutes, 600 one minute and 10 one second.
 */
using System;
using System.IO;
using System.Linq;
using Tellano;
using tellano.IXRIVIO;
using tellano.timeSeriesData;
using Xunit;

namespace Tests
{
    public class DatFileTests
    {
        static readonly DateTime Start = new DateTime(2024, 1, 5, 10, 0, 0);
        const int Min15 = 9000;

        [Fact]
        public void Strategy2ReadingsTimesAndNoData()
        {
            // Strategy 2 keeps one byte per reading, scaled by full scale / 254. At full scale
            // 100, 0x00, 0x7F and 0xFE give 0, 50 and 100, 0xFF marks no data, and 0x32 gives 50 ×
            // 100 / 254 ≈ 19.685.
            string path = TestFiles.WriteDat(TestFiles.NewFolder(), 12, 1, 2, Start, Min15, 100, 0, new byte[] { 0x00, 0x7F, 0xFE, 0xFF, 0x32 });
            var file = new DatFileReader(path);
            Assert.False(file.InvalidFile, file.LastError);
            // Five readings at 15-minute steps put the last one at 10:00 plus an hour.
            Assert.Equal(Start.AddHours(1), file.Contents.GetLastReadTime());

            DataRecordCollection data = file.Contents.GetData(Start, Start.AddHours(2));
            Assert.Equal(Enumerable.Range(0, 5).Select(i => Start.AddMinutes(15 * i)), data.Select(r => r.ReadTime));
            Assert.Equal(new double[] { 0, 50, 100 }, data.Take(3).Select(r => r.Values[0]));
            Assert.True(data[3].NoData);
            Assert.Equal(19.685, data[4].Values[0], 3);
        }

        [Fact]
        public void CropFileKeepsTheReadingsFromStartToEndInclusive()
        {
            // The units hold a char above 127, which the header keeps in one byte.
            string path = TestFiles.WriteDat(TestFiles.NewFolder(), 12, 1, 2, Start, 600, 254, 0, new byte[] { 0, 1, 2, 3, 4, 5, 6, 7 }, "\u00b0C");
            var file = new DatFileReader(path);
            // Values 0 to 7 sit at minutes 0 to 7. Each array holds a crop's start and end minute,
            // then the minutes expected back: 2 to 5 keeps four readings, both ends included, and
            // 4 to 4 keeps one.
            foreach (var range in new[] { new[] { 2, 5, 2, 3, 4, 5 }, new[] { 4, 4, 4 } })
            {
                byte[] cropped = file.CropFile(Start.AddMinutes(range[0]), Start.AddMinutes(range[1]));
                // The cropped bytes form a whole file again, opened with the site and channel
                // given separately.
                var croppedFile = new DatFileReader(cropped, "12", 1);
                Assert.Equal("\u00b0C", croppedFile.Contents.Header.Units);
                DataRecordCollection data = croppedFile.Contents.GetAllData();
                Assert.Equal(range.Skip(2).Select(m => Start.AddMinutes(m)), data.Select(r => r.ReadTime));
                Assert.Equal(range.Skip(2).Select(m => (double)m), data.Select(r => r.Values[0]));
            }
        }

        [Fact]
        public void StartOffTheWholeIntervalKeepsTheFileTimes()
        {
            DateTime start = Start.AddMinutes(7);
            // The start is seven minutes past the quarter hour, and readings stay on start + 15k
            // instead of snapping to quarter hours.
            string path = TestFiles.WriteDat(TestFiles.NewFolder(), 12, 2, 2, start, Min15, 254, 0, new byte[] { 1, 2, 3 });
            var file = new DatFileReader(path);

            DataRecordCollection all = file.Contents.GetData(start, start.AddHours(1));
            Assert.Equal(new[] { start, start.AddMinutes(15), start.AddMinutes(30) }, all.Select(r => r.ReadTime));
            Assert.Equal(new double[] { 1, 2, 3 }, all.Select(r => r.Values[0]));

            DateTime last = file.Contents.GetLastReadTime();
            // A range that is one instant at the last reading returns just that reading.
            DataRecordCollection lastOnly = file.Contents.GetData(last, last);
            Assert.Single(lastOnly);
            Assert.Equal(3, lastOnly[0].Values[0]);

            // Both ends fall between readings, so only the 15-minute reading inside them is
            // returned.
            DataRecordCollection inside = file.Contents.GetData(start.AddMinutes(1), start.AddMinutes(29));
            Assert.Equal(new[] { start.AddMinutes(15) }, inside.Select(r => r.ReadTime));
        }

        [Fact]
        public void Strategy3HoldsFourValuesAndGivesAStatisticalStream()
        {
            // Strategy 3 holds four one-byte values per record, and the raw 10, 20, 30 read as 11,
            // 21, 31. A record of four 0xFF bytes is wholly no data.
            string path = TestFiles.WriteDat(TestFiles.NewFolder(), 12, 3, 3, Start, Min15, 254, 1, new byte[] { 10, 20, 30, 0x85, 0xFF, 0xFF, 0xFF, 0xFF });
            var file = new DatFileReader(path);
            DataRecordCollection data = file.Contents.GetAllData();
            Assert.Equal(new double[] { 11, 21, 31, 5 }, data[0].Values);
            Assert.True(data[1].NoData);

            // Index 1 pulls each record's second value into a stream of its own; a no-data record
            // gives null Values, not a number.
            DataRecordCollection means = data.ExtractStatisticalStream(1);
            Assert.Equal(Dat_Strategy.Dat_StatisticalDifferenceStream, means.Strategy);
            Assert.Equal(21, means[0].Values.Single());
            Assert.Null(means[1].Values);

            // Choosing index 2 adds it to the stream ID and makes GetAllData return the third
            // value, 31.
            file.SetStatisticalIndex(2);
            Assert.Equal("12_3_2", file.GetStreamID());
            Assert.Equal(31, file.Contents.GetAllData()[0].Values[0]);
        }

        [Fact]
        public void Strategy8And10ReadSixteenBitsWithBothNoDataMarks()
        {
            foreach (int strategy in new[] { 8, 10 })
            {
                // Both strategies read little-endian 16-bit words. 0x3FFF at full scale 100 gives
                // 50, 0x7FFF is no data, and 0x3F7F is the second mark, which also sets CsoNoData.
                string path = TestFiles.WriteDat(TestFiles.NewFolder(), 12, 4, strategy, Start, Min15, 100, 0, new byte[] { 0xFF, 0x3F, 0xFF, 0x7F, 0x7F, 0x3F });
                DataRecordCollection data = new DatFileReader(path).Contents.GetAllData();
                Assert.Equal(50, data[0].Values[0], 3);
                Assert.True(data[1].NoData);
                Assert.True(data[2].NoData && data[2].CsoNoData);
            }
        }

        [Fact]
        public void Strategy17EventsCountRepeatsAndMarkNoData()
        {
            // Strategy 17 records are 32-bit times in interval units, one second each here;
            // 0xFFFFFFFF is the no-data mark.
            byte[] data = new uint[] { 0, 4, 4, 10, 0xFFFFFFFF }.SelectMany(BitConverter.GetBytes).ToArray();
            string path = TestFiles.WriteDat(TestFiles.NewFolder(), 12, 5, 17, Start, 10, 0x7FFE, 0, data);
            var file = new DatFileReader(path);
            DataRecordCollection events = file.Contents.GetAllData();

            // The event at the start date has no time to count its rate from, and is skipped.
            Assert.Equal(new[] { Start.AddSeconds(4), Start.AddSeconds(10) }, events.Select(r => r.ReadTime));
            // The two events at 4 s merge into one record with Count 2, and its value of 0.5
            // equals those 2 events over the 4 s since the start.
            Assert.Equal(2, ((EventDataRecord)events[0]).Count);
            Assert.Equal(0.5, events[0].Values[0], 5);
            // The no-data mark after the 10 s event flags that event instead of adding a record,
            // so the last read time stays at 10 s.
            Assert.True(events[1].NoData);
            Assert.Equal(Start.AddSeconds(10), file.Contents.GetLastReadTime());

            // A no-data reading before any event has no event to mark.
            data = new uint[] { 0xFFFFFFFF, 4 }.SelectMany(BitConverter.GetBytes).ToArray();
            // Here the mark comes first and is dropped, leaving only the event at 4 s.
            events = new DatFileReader(TestFiles.WriteDat(TestFiles.NewFolder(), 12, 5, 17, Start, 10, 0x7FFE, 0, data)).Contents.GetAllData();
            Assert.Equal(new[] { Start.AddSeconds(4) }, events.Select(r => r.ReadTime));
        }

        [Fact]
        public void Strategy33EventsAndTheirWriteBack()
        {
            // At the 100 ms interval bit 31 adds 50 ms: raw 0x80000003 is 350 ms after the start.
            byte[] data = new uint[] { 2, 0x80000003, 0x80000003, 10 }.SelectMany(BitConverter.GetBytes).ToArray();
            string path = TestFiles.WriteDat(TestFiles.NewFolder(), 12, 7, 33, Start, 1, 0x7FFE, 0, data);
            var file = new DatFileReader(path);
            DataRecordCollection events = file.Contents.GetAllData();
            // Raw 2 is 200 ms, the doubled 0x80000003 becomes one event at 350 ms, and 10 is 1000
            // ms.
            Assert.Equal(new[] { 200, 350, 1000 }, events.Select(r => (int)(r.ReadTime - Start).TotalMilliseconds));

            var written = new MemoryStream();
            // Writing each record back must reproduce all 16 bytes, so the merged 350 ms event is
            // written out twice again with bit 31 set.
            using (var writer = new BinaryWriter(written))
                for (int i = 0; i < events.Count; i++) file.Contents.WriteRead(writer, i);
            Assert.Equal(data, written.ToArray());

            // GetData also fills DataMin and DataMax with the range of the values it read.
            file.Contents.GetData(Start, Start.AddSeconds(2));
            Assert.Equal(events.Min(r => r.Values[0]), file.Contents.DataMin[0]);
            Assert.Equal(events.Max(r => r.Values[0]), file.Contents.DataMax[0]);
        }

        [Fact]
        public void Strategy20StatesAndTheirWriteBack()
        {
            // Strategy 20 records are five bytes: a 32-bit time (seconds at this interval), then a
            // state byte. At full scale 1, 0x00 reads as 0, 0xFE as 1 and 0x11 as no data.
            byte[] data = { 0, 0, 0, 0, 0x00, 3, 0, 0, 0, 0xFE, 5, 0, 0, 0, 0x11 };
            string path = TestFiles.WriteDat(TestFiles.NewFolder(), 12, 6, 20, Start, 10, 1, 0, data);
            var file = new DatFileReader(path);
            DataRecordCollection events = file.Contents.GetAllData();
            Assert.Equal(new[] { Start, Start.AddSeconds(3), Start.AddSeconds(5) }, events.Select(r => r.ReadTime));
            Assert.Equal(0, events[0].Values[0]);
            Assert.Equal(1, events[1].Values[0]);
            Assert.True(events[2].NoData);

            var written = new MemoryStream();
            using (var writer = new BinaryWriter(written))
                for (int i = 0; i < events.Count; i++) file.Contents.WriteRead(writer, i);
            // Write-back keeps the first two records byte for byte but writes the no-data state as
            // 0xFF, not the 0x11 it was read from.
            Assert.Equal(data.Take(14).Concat(new byte[] { 0xFF }), written.ToArray());
            file.Contents.GetData(Start, Start.AddSeconds(3));
            Assert.Equal(0, file.Contents.DataMin[0]);
            Assert.Equal(1, file.Contents.DataMax[0]);
        }

        [Fact]
        public void HeaderAndUnknownStrategy()
        {
            string dir = TestFiles.NewFolder();
            // ReadHeader gets the strategy from a file with no records at all.
            Assert.Equal(Dat_Strategy.Strategy20, DatFileReader.ReadHeader(TestFiles.WriteDat(dir, 12, 7, 20, Start, 10, 1, 0, new byte[0])).Strategy);

            // An unknown strategy does not throw: the reader flags the file and records why in
            // LastError.
            var unknown = new DatFileReader(TestFiles.WriteDat(dir, 12, 8, 99, Start, 10, 1, 0, new byte[] { 1 }));
            Assert.True(unknown.InvalidFile);
            Assert.NotEmpty(unknown.LastError);
        }

        [Fact]
        public void FileFinderListsAndOpensASitesChannels()
        {
            string dir = TestFiles.NewFolder();
            TestFiles.WriteDat(dir, 12, 1, 2, Start, Min15, 254, 0, new byte[] { 7 });
            TestFiles.WriteDat(dir, 12, 2, 2, Start, Min15, 254, 0, new byte[] { 8, 9 });
            TestFiles.WriteDat(dir, 13, 1, 2, Start, Min15, 254, 0, new byte[] { 1 });
            var finder = new IxrivioFileFinder(dir + "\\");

            // Files are named with a four-digit site and a two-digit channel, yet the finder is
            // asked with the bare ID "12"; site 13's file is not listed.
            Assert.Equal(new[] { "0012_01.dat", "0012_02.dat" }, finder.GetFileList("12").Select(Path.GetFileName).OrderBy(n => n));
            DatFileReader channel2 = finder.GetActiveFile("12", 2);
            Assert.Equal("12", channel2.Contents.Header.IxrivioID);
            Assert.Equal(9, channel2.Contents.GetAllData()[1].Values[0]);
            // A channel with no file gives null rather than an exception.
            Assert.Null(finder.GetActiveFile("12", 3));
        }
    }
}
