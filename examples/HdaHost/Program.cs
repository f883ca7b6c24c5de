/*
 * Drives the HDA plug-in's classes directly and prints what each returns. One HandleList is shared
 * by the browser, which turns item IDs into server handles, and by the raw reader, on which the
 * processed, attribute and modified readers are built. The browser has to be walked down to the
 * item's branch before GetItemID and GetItemHandles, and the handle they give selects the item for
 * every read. The reads cover the two hours from Start, except the attribute read, which spans a
 * day on either side.
 */
using System;
using System.IO;
using System.Linq;
using HDAPluginDBA;

namespace HdaHost
{
    /// <summary>
    /// Does the HDA host's part with the plug-in and prints what it gets: the plug-in object once,
    /// one handle list, the readers, a browser walk, item handles, then raw, processed, attribute
    /// and modified reads. Settings come from HdaHost.exe.config, data from the sample folder
    /// (the Ixrivio rows in sample/rows.sql, modified values in files named after the items).
    /// </summary>
    static class Program
    {
        /// <summary>
        /// The reads run from 10:00 to 12:00 on this day.
        /// </summary>
        static readonly DateTime Start = new DateTime(2024, 1, 5, 10, 0, 0);

        static void Main()
        {
            // The configured SampleFolder becomes the current directory, so the plug-in's relative
            // data files resolve there.
            Environment.CurrentDirectory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, System.Configuration.ConfigurationManager.AppSettings["SampleFolder"]);
            // Only constructed, never kept; later code uses DBAPlugin solely through its static
            // ItemAttributes.
            new DBAPlugin();
            var handles = new HandleList();
            var raw = new DataRawDBA(handles);
            var processed = new DataProcessedDBA(handles, raw);
            var attributes = new DataAttributesDBA(handles, raw);
            var modified = new DataModifiedDBA(handles, raw);

            var browser = new Browser();
            int[] errors;
            // Empty arrays create a browser with no attribute filter.
            Console.WriteLine("CreateBrowser: " + browser.CreateBrowser(new int[0], new Browser.OperatorCodes[0], new object[0], out errors));
            Console.WriteLine("Root: " + Enum(browser, Browser.BrowseType.OPCHDA_BRANCH));
            // The walk goes Sites, then 12, then 1; at "1" leaves are listed instead of branches.
            foreach (string branch in new[] { "Sites", "12", "1" })
            {
                browser.ChangeBrowsePosition(Browser.BrowseDirection.OPCHDA_BROWSE_DOWN, branch);
                Console.WriteLine("Down to " + branch + ": " + Enum(browser, branch == "1" ? Browser.BrowseType.OPCHDA_LEAF : Browser.BrowseType.OPCHDA_BRANCH));
            }
            string itemId, position;
            browser.GetItemID("Level-Mean", out itemId);
            browser.GetBranchPosition(out position);
            Console.WriteLine("Branch position: " + position + ", item id: " + itemId);

            int[] serverHandles;
            browser.GetItemHandles(handles, new[] { itemId }, new[] { 1 }, out serverHandles, out errors);
            // The handle list maps a server handle back to its ItemInfo.
            var item = (ItemInfo)handles[serverHandles[0]];
            Console.WriteLine("Server handle: " + serverHandles[0]);

            Console.WriteLine("Raw:");
            foreach (DataPoint p in raw.GetItemData(item, Start, Start.AddHours(2)))
                Console.WriteLine("  {0:yyyy-MM-dd HH:mm} {1} quality {2}", p.timestamp, p.val, p.quality);

            Console.WriteLine("Processed, 30-minute intervals:");
            // One processed read; the same points serve both aggregates.
            DataPoint[] points = processed.GetItemData(item, Start, Start.AddHours(2));
            foreach (AggregateType aggregate in new[] { AggregateType.OPCHDA_AVERAGE, AggregateType.OPCHDA_COUNT })
            {
                int index = 0;
                // Intervals step by 30 minutes. The loop ends only when ProcessDatapoint moves
                // index past the end of points or below zero, so each call has to advance it.
                for (DateTime interval = Start; index >= 0 && index < points.Length; interval = interval.AddMinutes(30))
                {
                    // One tick before the next interval, so an interval starting at 10:00 ends at
                    // 10:29:59.9999999 and a point at exactly 10:30 belongs to the next one.
                    DateTime end = interval.AddMinutes(30).AddTicks(-1);
                    // ProcessDatapoint starts from a raw point inside the interval; the points
                    // come in time order from Start, so the next one is never before the interval.
                    if (points[index].timestamp > end)
                    {
                        // An empty interval leaves index untouched for the next one.
                        Console.WriteLine("  {0} {1:HH:mm} no data", aggregate, interval);
                        continue;
                    }
                    DataPoint dp;
                    processed.ProcessDatapoint(points, false, (int)aggregate, 0, ref index, interval, end, out dp);
                    Console.WriteLine("  {0} {1:HH:mm} {2}", aggregate, dp.timestamp, dp.val);
                }
            }
            int badIndex = 0;
            DataPoint none;
            // Here the return code is printed, not a data point.
            Console.WriteLine("  OPCHDA_MAXIMUM: 0x{0:X8}", processed.ProcessDatapoint(points, false, (int)AggregateType.OPCHDA_MAXIMUM, 0, ref badIndex, Start, Start.AddHours(2), out none));

            Console.WriteLine("Attributes:");
            // Each requested entry is filled in place by GetItemData and printed with its name
            // from DBAPlugin.ItemAttributes.
            DataPointAttr[] requested = new[] { 1, 2, 3, 4, 7, 8, 11, 12, 13 }.Select(id => new DataPointAttr { attributeID = id }).ToArray();
            attributes.GetItemData(item, requested, Start.AddDays(-1), Start.AddDays(1));
            foreach (DataPointAttr a in requested)
                Console.WriteLine("  {0} {1}: {2}", a.attributeID, DBAPlugin.ItemAttributes[a.attributeID].Name, string.Join(", ", a.val));

            Console.WriteLine("Modified:");
            foreach (DataPointModified m in modified.GetItemData(item, Start, Start.AddHours(2)))
                Console.WriteLine("  {0:yyyy-MM-dd HH:mm} {1} by {2} at {3:yyyy-MM-dd HH:mm}", m.timestamp, m.val, m.user, m.modificationTime);

            // A fresh browser with a filter on attribute 999; its return value and the first
            // per-attribute error are printed.
            Console.WriteLine("CreateBrowser with attribute 999: {0}, error 0x{1:X8}", new Browser().CreateBrowser(new[] { 999 }, new[] { Browser.OperatorCodes.OPCHDA_EQUAL }, new object[] { null }, out errors), errors[0]);
        }

        static string Enum(Browser browser, Browser.BrowseType type)
        {
            int count;
            string[] nodes;
            // The count is ignored; the names are simply joined.
            browser.GetEnum(type, out count, out nodes);
            return string.Join(", ", nodes);
        }
    }
}
