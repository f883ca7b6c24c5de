/*
 * Provides raw history in two ways. Item data comes from the Ixrivio store through one static
 * client shared by every instance, and each point gets the fixed quality RAW | GOOD. Text data
 * comes from an item's file, read line by line with an optional line-type prefix filter;
 * DataModifiedDBA uses this path. File reads are serialized by a Mutex created per instance, so
 * separate instances do not block each other.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.IO;
using System.Threading;
using Tellano.IxrivioOPC.IxrivioConnection;
using Tellano.IxrivioOPC.IxrivioConnection.Interfaces;
using IxrivioLogManager;

namespace HDAPluginDBA
{
    public class DataRawDBA
    {
        /// <summary>
        /// Created once when the type is first used and shared by all instances and threads.
        /// </summary>
        static IIxrivio ixrivio = IxrivioFactory.Create();

        //DataRaw
        internal Mutex fileLock;

        HandleList itemHandles;

        public DataRawDBA(HandleList itemHandList)
        {
            itemHandles = itemHandList;
            fileLock = new Mutex();
        }

        public DataPoint[] GetItemData(ItemInfo item, DateTime startTime, DateTime endTime)
        {
            DataPoint[] ret;
            try
            {
                LogWriter.LogInfo("DataRawDBA.GetItemData item:" + item.Name + " tag:" + item.Tag + " Start:" + startTime.ToString() + " End:" + endTime.ToString());
                // The error is logged here and rethrown to the caller.
                ret = GetIxrivioData(item.Name, startTime, endTime);
            }
            catch(Exception e)
            {
                LogWriter.LogException("DataRawDBA.GetItemData failed:" + e.Message, e);
                throw;
            }
            return ret;
        }

        /// <summary>
        /// The reference is split on '.', and its last three parts are used as site, channel and
        /// line: "a.S1.C2.L3" gives S1, C2 and L3. A reference with fewer than three parts
        /// throws.
        /// </summary>
        internal DataPoint[] GetIxrivioData(string ixrivioReference, DateTime startTime, DateTime endTime)
        {
            string[] parts = ixrivioReference.Split(new char[] { '.' });

            string site = parts[parts.Length - 3].Trim();
            string channel = parts[parts.Length - 2].Trim();
            string line = parts[parts.Length - 1].Trim();

            var dbValues = ixrivio.GetData(site, channel, line, startTime, endTime);
            List<DataPoint> ret = new List<DataPoint>();
            foreach(IxrivioDataPoint pdp in dbValues)
                ret.Add(new DataPoint{timestamp=pdp.Timestamp, quality=(int)(OPCHDAQuality.RAW | OPCHDAQuality.GOOD), val=pdp.Value});

            return ret.ToArray();
        }

        internal List<string> ReadDataFile(string filename, string lineType)
        {
            // The mutex is held for the whole read and released below on both the success and the
            // error path. A Mutex must be released on the thread that took it, which holds because
            // the method is synchronous.
            fileLock.WaitOne();
            List<string> ret = new List<string>();
            System.IO.StreamReader file = null;
            try
            {
                file = File.OpenText(filename);
                string s;
                while ((s = file.ReadLine()) != null)
                {
                    if (lineType != null)
                    {
                        // The line is upper-cased but lineType is not, so lineType must be given
                        // in upper case to match anything; a null lineType takes every line.
                        if (s.ToUpper().StartsWith(lineType))
                        {
                            ret.Add(s);
                        }
                    }
                    else
                    {
                        ret.Add(s);
                    }
                }
                file.Close();
            }
            catch
            {
                // Any open or read error yields null instead of a partial list; a file opened
                // before a read error is closed.
                ret = null;
                if (file != null)
                    file.Close();
            }
            fileLock.ReleaseMutex();
            return ret;
        }
    }
}
