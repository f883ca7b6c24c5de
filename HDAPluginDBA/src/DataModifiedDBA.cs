/*
 * Reads an item's modification records from its data file through DataRawDBA.ReadDataFile and
 * turns them into DataPointModified values. Only lines starting with "MOD" (any case) are read.
 * Each is split on commas, and it is kept when its value timestamp lies within the requested
 * range. A line that fails to parse is logged and skipped. A file that cannot be opened or read
 * gives null instead of an empty array.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tellano.IxrivioOPC.IxrivioConnection;
using IxrivioLogManager;

namespace HDAPluginDBA
{
    public class DataModifiedDBA
    {
        //DataModified
        HandleList itemHandles;
        DataRawDBA dataRawHnd;

        public DataModifiedDBA(HandleList itemHandList, DataRawDBA rawHnd)
        {
            itemHandles = itemHandList;
            dataRawHnd = rawHnd;
        }

        /// <summary>
        /// Get data for item
        /// </summary>
        /// <param name="item"></param>
        /// <param name="startTime"></param>
        /// <param name="endTime"></param>
        /// <returns></returns>
        public DataPointModified[] GetItemData(ItemInfo item, DateTime startTime, DateTime endTime)
        {
            LogWriter.LogInfo("DataModifiedDBA.GetItemData item:" + item.Name + " tag:" + item.Tag + " Start:" + startTime.ToString() + " End:" + endTime.ToString());

            // ReadDataFile upper-cases each line before the prefix test, so lines starting "mod"
            // or "Mod" are returned too; a null result means the open or a read failed.
            List<string> data = dataRawHnd.ReadDataFile(item.FileName, "MOD");
            if (data == null) return null;

            List<DataPointModified> res = new List<DataPointModified>();
            foreach (string line in data)
            {
                try
                {
                    char[] sep = { ',' };
                    // Field layout used below: [1] value timestamp, [2] value, [3] quality, [4]
                    // modification time, [5] edit type, [6] user. A line with fewer than seven
                    // fields throws when indexed and is skipped by the catch.
                    string[] info = line.Split(sep);

                    DataPointModified val = new DataPointModified();

                    val.val = Convert.ToDouble(info[2]);
                    // The first two characters are dropped and the rest is read as hex, so
                    // "0x00C0" gives 192 (GOOD).
                    val.quality = Convert.ToInt32(info[3].Substring(2), 16);
                    if (info[1].EndsWith("Z"))
                    {
                        // A trailing Z is removed and the T separator becomes a space before
                        // parsing. Both branches parse as UTC, so the Z only changes the text, not
                        // the time zone.
                        string str = info[1].Remove(info[1].Length - 1, 1).Replace("T", " ");
                        val.timestamp = DateTime.Parse(str, null, System.Globalization.DateTimeStyles.AdjustToUniversal | System.Globalization.DateTimeStyles.AssumeUniversal);
                    }
                    else
                        val.timestamp = DateTime.Parse(info[1], null, System.Globalization.DateTimeStyles.AdjustToUniversal | System.Globalization.DateTimeStyles.AssumeUniversal);

                    if (info[4].EndsWith("Z"))
                    {
                        string str = info[4].Remove(info[4].Length - 1, 1).Replace("T", " ");
                        val.modificationTime = DateTime.Parse(str, null, System.Globalization.DateTimeStyles.AdjustToUniversal | System.Globalization.DateTimeStyles.AssumeUniversal);
                    }
                    else
                        val.modificationTime = DateTime.Parse(info[4], null, System.Globalization.DateTimeStyles.AdjustToUniversal | System.Globalization.DateTimeStyles.AssumeUniversal);

                    // Read as a plain integer; it is not checked against the HDAEditType values.
                    val.editType = Convert.ToInt32(info[5]);
                    val.user = info[6];
                    // Only the values whose timestamp lies in the requested range, ends included.
                    if (val.timestamp >= startTime && val.timestamp <= endTime)
                        res.Add(val);
                }
                catch (Exception e)
                {
                    // One bad line does not stop the loop; the remaining lines are still parsed.
                    LogWriter.LogException("DataModifiedDBA.GetItemData failed:" + e.Message, e);
                }
            }

            return res.ToArray();
        }
    }
}
