/*
 * Runs the HDA plug-in over the sample database. Item resolves an item id through a Browser into a
 * server handle and returns the ItemInfo stored under it in the per-test handle list. The raw
 * reader, and the processed, attribute and modified readers built over it, take that ItemInfo and
 * a time range.
 */
using System;
using System.IO;
using System.Linq;
using HDAPluginDBA;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The HDA plug-in as its host calls it: one DBAPlugin for the process, one handle list, the
    /// readers built on the raw reader, and a browser.
    /// </summary>
    public class HdaTests
    {
        static readonly DateTime Start = new DateTime(2024, 1, 5, 10, 0, 0);
        /// <summary>
        /// Static, so one plug-in lives for every test in the class;
        /// ASecondPluginKeepsTheDefinitions constructs another.
        /// </summary>
        static readonly DBAPlugin plugin = new DBAPlugin();
        readonly HandleList handles = new HandleList();
        readonly DataRawDBA raw;

        public HdaTests()
        {
            TestDatabase.Sample(Start);
            raw = new DataRawDBA(handles);
        }

        ItemInfo Item(string id)
        {
            int[] server, errors;
            // 7 is the client handle; the server handle comes back in server[0] and indexes the
            // handle list.
            new Browser().GetItemHandles(handles, new[] { id }, new[] { 7 }, out server, out errors);
            return (ItemInfo)handles[server[0]];
        }

        [Fact]
        public void BrowsesDownToTheLinesOfAChannel()
        {
            var browser = new Browser();
            int[] errors;
            Assert.Equal(0, browser.CreateBrowser(new int[0], new Browser.OperatorCodes[0], new object[0], out errors));
            int count;
            string[] nodes;
            browser.GetEnum(Browser.BrowseType.OPCHDA_BRANCH, out count, out nodes);
            Assert.Equal(new[] { "Sites" }, nodes);
            // Each step goes down one branch and lists its children: Sites holds 12 and 13, and
            // site 12 holds channels 1 and 2.
            foreach (string[] step in new[] { new[] { "Sites", "12,13" }, new[] { "12", "1,2" } })
            {
                Assert.Equal(0, browser.ChangeBrowsePosition(Browser.BrowseDirection.OPCHDA_BROWSE_DOWN, step[0]));
                browser.GetEnum(Browser.BrowseType.OPCHDA_BRANCH, out count, out nodes);
                Assert.Equal(step[1], string.Join(",", nodes));
            }
            browser.ChangeBrowsePosition(Browser.BrowseDirection.OPCHDA_BROWSE_DOWN, "1");
            browser.GetEnum(Browser.BrowseType.OPCHDA_LEAF, out count, out nodes);
            // Channel 1's leaves are its lines, expected in a different order from the one in
            // which Sample inserts them.
            Assert.Equal(new[] { "Level-Max", "Mean" }, nodes);

            string itemId, position;
            browser.GetItemID("Mean", out itemId);
            browser.GetBranchPosition(out position);
            Assert.Equal("Sites.12.1.Mean", itemId);
            Assert.Equal("Sites.12.1", position);

            int[] server;
            browser.GetItemHandles(handles, new[] { itemId, "Sites.12.2.Mean" }, new[] { 1, 2 }, out server, out errors);
            Assert.Equal("Sites.12.2.Mean", ((ItemInfo)handles[server[1]]).Name);
        }

        [Fact]
        public void CreateBrowserReportsBadFilters()
        {
            int[] errors;
            // The return value counts the filters in error, and errors holds a code for each
            // filter; attribute 999 is unknown.
            Assert.Equal(1, new Browser().CreateBrowser(new[] { 999 }, new[] { Browser.OperatorCodes.OPCHDA_EQUAL }, new object[] { "x" }, out errors));
            Assert.Equal(HRESULTS.OpcUnknownAttribute, errors[0]);

            // Attribute 2 rejects an integer filter value, yet a null value passes.
            Assert.Equal(1, new Browser().CreateBrowser(new[] { 2 }, new[] { Browser.OperatorCodes.OPCHDA_EQUAL }, new object[] { 5 }, out errors));
            Assert.Equal(HRESULTS.OpcInvalidDataType, errors[0]);
            Assert.Equal(0, new Browser().CreateBrowser(new[] { 2 }, new[] { Browser.OperatorCodes.OPCHDA_EQUAL }, new object[] { null }, out errors));
        }

        [Fact]
        public void ASecondPluginKeepsTheDefinitions()
        {
            new DBAPlugin();
            // A second plug-in leaves the static Aggregates at two entries instead of adding to
            // them.
            Assert.Equal(2, DBAPlugin.Aggregates.Count);
        }

        [Fact]
        public void ReadsRawPoints()
        {
            // Readings sit at 0, 15, 30 and 45 minutes; a range ending at +30 returns three of
            // them, so its end is inclusive.
            DataPoint[] points = raw.GetItemData(Item("Sites.12.1.Mean"), Start, Start.AddMinutes(30));
            Assert.Equal(new[] { 1.5, 2.5, 3.5 }, points.Select(p => (double)p.val));
            Assert.All(points, p => Assert.Equal(262336, p.quality));
        }

        [Fact]
        public void ProcessesAverageAndCountPerInterval()
        {
            var processed = new DataProcessedDBA(handles, raw);
            DataPoint[] points = processed.GetItemData(Item("Sites.12.1.Mean"), Start, Start.AddHours(1));
            int index = 0;
            DataPoint average, count;
            // From 0 to 29 minutes lie the readings 1.5 and 2.5, so the average is 2.0. index,
            // passed by ref, is left at 2, the first point past the interval, so the next call
            // carries on from there.
            processed.ProcessDatapoint(points, false, (int)AggregateType.OPCHDA_AVERAGE, 0, ref index, Start, Start.AddMinutes(29), out average);
            Assert.Equal(2.0, average.val);
            Assert.Equal(2, index);
            // From 30 to 59 minutes lie the readings at 30 and 45, so the count is 2.
            processed.ProcessDatapoint(points, false, (int)AggregateType.OPCHDA_COUNT, 0, ref index, Start.AddMinutes(30), Start.AddMinutes(59), out count);
            Assert.Equal(2, count.val);

            index = 0;
            DataPoint none;
            // An aggregate the reader does not handle returns OpcInvalidAggregate and a null
            // point.
            Assert.Equal(HRESULTS.OpcInvalidAggregate, processed.ProcessDatapoint(points, false, (int)AggregateType.OPCHDA_MAXIMUM, 0, ref index, Start, Start.AddHours(1), out none));
            Assert.Null(none);
        }

        [Fact]
        public void ReadsAttributesFromTheDataLayerAndItsOwn()
        {
            ItemInfo item = Item("Sites.12.1.Level-Max");
            // Ids 2, 3, 4, 11, 12 and 15 have rows in ChannelAttributes. Ids 1 and 13 have none,
            // so their values come from the reader itself, with 13 giving the item id.
            DataPointAttr[] attributes = new[] { 2, 3, 4, 11, 12, 1, 13, 15 }.Select(id => new DataPointAttr { attributeID = id }).ToArray();
            Assert.Equal(0, new DataAttributesDBA(handles, raw).GetItemData(item, attributes, Start, Start.AddDays(1)));

            // The stored texts come back typed: 'False' as false, '5' as 5.0 and '900' as 900.0.
            Assert.Equal(new object[] { "Reservoir level", "m", false, 5.0, 0.0, (short)5, "Sites.12.1.Level-Max", 900.0 }, attributes.Select(a => a.val[0]));
            // Attribute 3 has rows at Start and an hour later, so it gives both values with their
            // times.
            Assert.Equal(new object[] { "m", "mm" }, attributes[1].val);
            Assert.Equal(new[] { Start, Start.AddHours(1) }, attributes[1].timestamp);
        }

        [Fact]
        public void ReadsModifiedValuesFromTheItemsFile()
        {
            ItemInfo item = Item("Sites.12.1.Mean");
            item.FileName = Path.Combine(TestFiles.NewFolder(), "modified.txt");
            // Only the first MOD line falls in the hour read. The RAW line at the same time is not
            // returned, and the second MOD lies two hours later.
            File.WriteAllText(item.FileName, "MOD,2024-01-05T10:15:00Z,2.75,0x00C0,2024-01-06T08:00:00Z,2,operator\nRAW,2024-01-05T10:15:00Z,2.5,0x00C0\n" +
                "MOD,2024-01-05T12:15:00Z,3.75,0x00C0,2024-01-06T08:00:00Z,2,operator\n");
            DataPointModified point = new DataModifiedDBA(handles, raw).GetItemData(item, Start, Start.AddHours(1)).Single();
            Assert.Equal(2.75, point.val);
            // Value, quality, edit type and user come from fields three, four, six and seven, with
            // 0x00C0 read as 192.
            Assert.Equal(192, point.quality);
            Assert.Equal("operator", point.user);
            Assert.Equal(2, point.editType);
        }
    }
}
