/*
 * Decodes count-style event payloads, where each 4-byte reading is a time stamp. Repeated time
 * stamps merge into one event by raising its Count, and a no-data reading flags the event before
 * it. After sorting, each event's value is its Count scaled by the time since the previous event.
 * The value range is kept in dataMin, dataMax and the collection's ValueRange.
 */
using System;
using Tellano;
using tellano.timeSeriesData;

namespace tellano.IXRIVIO
{
    public abstract class Event : NonLinear
    {
        public Event(DatHeader header, byte[] rawData)
            : base(header, rawData)
        {
            int readings = rawData.Length / BytesPerReading;
            int eventIndex = 0;
            DateTime lastEvent = header.StartDate;
            for (int i = 0; i < readings; i++)
            {
                EventDataRecord thisRead = GetEventRead(rawData, i);
                if (thisRead.NoData)
                {
                    // A no-data reading marks the previous event; one before any event has
                    // nothing to mark.
                    if (eventIndex > 0) events[eventIndex - 1].NoData = true;
                }
                else if (lastEvent == thisRead.ReadTime)
                {
                    // Same time as the last event means another count for it; a first reading
                    // exactly at StartDate matches too and, with no event yet, is dropped.
                    if (eventIndex > 0) ((EventDataRecord)events[eventIndex - 1]).Count++;
                }
                else
                {
                    events.Add(thisRead);
                    lastEvent = thisRead.ReadTime;
                    eventIndex++;
                }
            }
            if (!events.InOrder) events.Sort();
            dataMax[0] = double.MinValue;
            dataMin[0] = double.MaxValue;
            for (int j = 0; j < events.Count; j++)
            {
                TimeSpan interval = new TimeSpan(0, 0, 0, 0, Header.Interval * 100);
                // The first event is timed from the file's start.
                DateTime lastReading = j == 0 ? Header.StartDate : events[j - 1].ReadTime;
                TimeSpan duration = events[j].ReadTime - lastReading;
                // Intervals per elapsed time, times Range over MaximumValue, plus Offset, to 5
                // places. Example: a 1 s interval, 4 s since the previous event, Range 32766 and
                // Offset 0 give 0.25, so a Count of 2 yields 0.5.
                double scaleValue = Math.Round(interval.Ticks / Convert.ToDouble(duration.Ticks) * Header.Range / MaximumValue + Header.Offset,5);
                events[j].Values[0] = ((EventDataRecord)events[j]).Count * scaleValue;
                if (events[j].Values[0] < dataMin[0])
                {
                    dataMin[0] = events[j].Values[0];
                    events.ValueRange.Min = dataMin[0];
                }
                if (events[j].Values[0] > dataMax[0])
                {
                    dataMax[0] = events[j].Values[0];
                    events.ValueRange.Max = dataMax[0];
                }
            }
        }

        public override int BytesPerReading
        {
            get { return 4; }
        }
    }
}
