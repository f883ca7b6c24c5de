/*
 * Serves processed history by fetching raw points from the Ixrivio store through DataRawDBA and
 * reducing them to one aggregate point per interval. The caller drives ProcessDatapoint once per
 * interval, passing the same rawDataIndex by reference. The method starts at that index, walks
 * forward or backward while points stay inside the interval end, and leaves the index on the first
 * point outside it, ready for the next interval. COUNT and AVERAGE are handled; any other
 * aggregate returns OpcInvalidAggregate.
 */
using System;
using Tellano.IxrivioOPC.IxrivioConnection;
using IxrivioLogManager;

namespace HDAPluginDBA
{
    public class DataProcessedDBA
    {
        //DataProcessed
        HandleList itemHandles;
        DataRawDBA dataRawHnd;

        public DataProcessedDBA(HandleList itemHandList, DataRawDBA rawHnd)
        {
            itemHandles = itemHandList;
            dataRawHnd = rawHnd;
        }

        public DataPoint[] GetItemData(ItemInfo item, DateTime startTime, DateTime endTime)
        {
            DataPoint[] ret;
            try
            {
                LogWriter.LogInfo("DataProcessedDBA.GetItemData item:" + item.Name + " tag:" + item.Tag + " Start:" + startTime.ToString() + " End:" + endTime.ToString());
                // This is the same store read as the raw path. A failure is logged and rethrown,
                // not turned into an empty result.
                ret = dataRawHnd.GetIxrivioData(item.Name, startTime, endTime);
            }
            catch(Exception e)
            {
                LogWriter.LogException("DataProcessedDBA.GetItemData failed:" + e.Message, e);
                throw;
            }
            return ret;
        }

        /// <summary>
        /// The point at rawDataIndex on entry is counted without a timestamp check, so it must be a
        /// valid index inside the interval. Example: with timestamps 10, 20, 30, index 0, forward,
        /// intervalEnd 25, the index moves to 1 (20 is inside) and then 2 (30 is outside). The
        /// count is 2 and the index ends at 2. At the array end it stops at Length, or at -1 in
        /// reverse.
        /// </summary>
        public int ProcessDatapoint(DataPoint[] rawData, bool reverse, int aggregate, int datapointQuality, ref int rawDataIndex, DateTime intervalStart, DateTime intervalEnd, out DataPoint dp)
        {
            LogWriter.LogInfo("DataProcessedDBA.ProcessDatapoint data points:" + rawData.Length + " reverse:" + reverse.ToString() + " aggregate:" + aggregate.ToString() + " rawDataIndex:" + rawDataIndex.ToString() + " Start:" + intervalStart.ToString() + " End:" + intervalEnd.ToString());

            dp = null;
            int ret = 0;

            switch (aggregate)
            {
                case (int)AggregateType.OPCHDA_COUNT:
                    int count = 1; //incorporate first point
                    while (true)
                    {
                        if (reverse)
                            rawDataIndex--;
                        else
                            rawDataIndex++;
                        if (rawDataIndex < 0 || rawDataIndex >= rawData.Length) break;
                        if (!InInterval(rawData[rawDataIndex].timestamp, intervalEnd, reverse)) break;
                        count++;
                    }
                    dp = new DataPoint();
                    dp.val = count;
                    dp.quality = datapointQuality;
                    // The result is stamped with the interval start, not with any raw point's
                    // time; the quality is whatever the caller supplies.
                    dp.timestamp = intervalStart;

                    break;
                case (int)AggregateType.OPCHDA_AVERAGE:
                    double sum = Convert.ToDouble(rawData[rawDataIndex].val);
                    int num = 1;
                    while (true)
                    {
                        if (reverse)
                            rawDataIndex--;
                        else
                            rawDataIndex++;
                        if (rawDataIndex < 0 || rawDataIndex >= rawData.Length) break;
                        if (!InInterval(rawData[rawDataIndex].timestamp, intervalEnd, reverse)) break;
                        sum += Convert.ToDouble(rawData[rawDataIndex].val);
                        num++;
                    }

                    dp = new DataPoint();
                    dp.val = sum / num;
                    dp.quality = datapointQuality;
                    dp.timestamp = intervalStart;
                    break;
                default:
                    ret = HRESULTS.OpcInvalidAggregate;
                    // The index is put out of range so that it no longer points into the array
                    // after an unsupported aggregate.
                    rawDataIndex = -1;
                    break;
            }
            return ret;
        }

        /// <summary>
        /// Only the far end of the interval is tested. Walking forward, a point is inside when it
        /// is at or before endTime. Walking in reverse, it is inside when it is at or after
        /// endTime. A point exactly at endTime counts in both directions.
        /// </summary>
        bool InInterval(DateTime dat, DateTime endTime, bool reverse)
        {
            if (reverse)
            {
                if (dat < endTime)
                    return false;
            }
            else
            {
                if (dat > endTime)
                    return false;
            }

            return true;
        }
    }
}
