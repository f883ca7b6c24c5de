/*
 * Exercises the Ixrivio data layer against the sample database. xUnit builds the class afresh for
 * each test, so the constructor reseeds the tables first. Each test then calls the layer and
 * checks what it returned, or reads back through TestDatabase what it wrote.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Tellano.IxrivioOPC.IxrivioConnection;
using Tellano.IxrivioOPC.IxrivioConnection.Interfaces;
using Xunit;

namespace Tests
{
    public class DataLayerTests
    {
        static readonly DateTime Start = new DateTime(2024, 1, 5, 10, 0, 0);
        readonly IIxrivio ixrivio = IxrivioFactory.Create();

        public DataLayerTests()
        {
            TestDatabase.Sample(Start);
        }

        [Fact]
        public void GetAlarmsOnlySinceTheTimeGiven()
        {
            // Sample puts alarms at Start, +30 and +45 minutes; asking from +30 returns the last
            // two, so an alarm exactly at the given time is included.
            var alarms = ixrivio.GetAlarms(Start.AddMinutes(30));
            Assert.Equal(new[] { "Channel 1 ok", "Channel 1 low alarm" }, alarms.Select(a => a.Description));
            Assert.Equal(13, alarms[1].IxrivioId);
            Assert.Equal(1, alarms[1].Channel);
        }

        [Fact]
        public void OutputRowsLandInTheConfiguredTable()
        {
            // Site and channel go in as strings and come back from the table as the integers 12
            // and 1.
            ixrivio.InsertNewOutputData(new List<object[]> { new object[] { "12", "1", "North Reservoir", Start, 4.25 } });
            object[] row = TestDatabase.Rows("SELECT SiteId, Channel, SiteName, ReadTime, Reading FROM OutputData").Single();
            Assert.Equal(new object[] { 12, 1, "North Reservoir", Start, 4.25 }, row);
        }

        [Fact]
        public void RequestsFromSeveralThreadsAllGetIdsOfTheirOwn()
        {
            var ids = new ConcurrentBag<int>();
            Parallel.For(0, 4, new ParallelOptions { MaxDegreeOfParallelism = 4 }, thread =>
            {
                for (int i = 0; i < 10; i++)
                    ids.Add(ixrivio.InsertNewRequest("12", "1", Start, "GPS"));
            });
            // Four threads each make ten requests: 40 distinct ids means no id was handed out
            // twice.
            Assert.Equal(40, ids.Distinct().Count());
        }
    }
}
