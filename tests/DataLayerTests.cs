using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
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
        public void SitesChannelsAndLines()
        {
            Assert.Equal(new[] { "12", "13" }, ixrivio.GetSiteList());
            Assert.Equal(new[] { "1", "2" }, ixrivio.GetChannels("12"));
            Assert.Equal(new[] { "Level-Max", "Mean" }, ixrivio.GetChannelLines("12", "1"));
            Assert.Equal(new[] { "12,1", "12,2", "13,1" }, ixrivio.GetChannelData().Select(r => string.Join(",", r)));
        }

        [Fact]
        public void GetDataGivesThePointsInTheRangeAscending()
        {
            var points = ixrivio.GetData("12", "1", "Mean", Start.AddMinutes(15), Start.AddMinutes(30));
            Assert.Equal(new[] { Start.AddMinutes(15), Start.AddMinutes(30) }, points.Select(p => p.Timestamp));
            Assert.Equal(new[] { 2.5, 3.5 }, points.Select(p => p.Value));
        }

        [Fact]
        public void GetAttributesGroupsByTimestamp()
        {
            Dictionary<DateTime, Dictionary<int, string>> attributes = ixrivio.GetAttributes("12", "1", "Max", Start, Start.AddDays(1));
            Assert.Equal(new[] { Start, Start.AddHours(1) }, attributes.Keys);
            Assert.Equal("Reservoir level", attributes[Start][2]);
            Assert.Equal("5", attributes[Start][11]);
            Assert.Equal("mm", attributes[Start.AddHours(1)][3]);
        }

        [Fact]
        public void GetAlarmsOnlySinceTheTimeGiven()
        {
            var alarms = ixrivio.GetAlarms(Start.AddMinutes(30));
            Assert.Equal(new[] { "Channel 1 ok", "Channel 1 low alarm" }, alarms.Select(a => a.Description));
            Assert.Equal(13, alarms[1].IxrivioId);
            Assert.Equal(1, alarms[1].Channel);
        }

        [Fact]
        public void OutputRowsLandInTheConfiguredTable()
        {
            ixrivio.InsertNewOutputData(new List<object[]> { new object[] { "12", "1", "North Reservoir", Start, 4.25 } });
            object[] row = TestDatabase.Rows("SELECT SiteId, Channel, SiteName, ReadTime, Reading FROM OutputData").Single();
            Assert.Equal(new object[] { 12, 1, "North Reservoir", Start, 4.25 }, row);
        }

        [Fact]
        public void RequestsGetNewIdsAndKeepTheirItemsAndStatus()
        {
            int first = ixrivio.InsertNewRequest("12", "1", Start, "GPS");
            int second = ixrivio.InsertNewRequest("12", "2", Start, "C6");
            Assert.NotEqual(first, second);
            ixrivio.InsertNewRequestItem("1", "HighThreshold", second, 300);
            ixrivio.UpdateRequestStatus(second, 1);

            Assert.Equal(new object[] { 2, "C6", 1 }, TestDatabase.Rows("SELECT Channel, DeviceType, Status FROM Requests WHERE RequestId = @p0", second).Single());
            Assert.Equal(0, TestDatabase.Rows("SELECT Status FROM Requests WHERE RequestId = @p0", first).Single()[0]);
            Assert.Equal(new object[] { "1", "HighThreshold", 300 }, TestDatabase.Rows("SELECT Channel, ItemType, ItemValue FROM RequestItems WHERE RequestId = @p0", second).Single());
        }

        [Fact]
        public void LocalModeConnectsThroughTheIniFile()
        {
            string dir = TestFiles.NewFolder();
            File.WriteAllText(dir + "/ixrivio6.ini", "MSSQLDataSource=localhost\nMSSQLCatalog=ixrivio\nMSSQLUser=ixrivio\nMSSQLPassword=ixrivio\n");
            TestFiles.RunWithSettings(ReadSitesLocally, new[] { "IxrivioType", "Local", "IniDirectory", dir + "\\ixrivio6.ini", "IxrivioDatabase", "Data Source=nowhere.invalid" });
        }

        static void ReadSitesLocally()
        {
            Assert.Equal(new[] { "12", "13" }, IxrivioFactory.Create().GetSiteList());
        }
    }
}
