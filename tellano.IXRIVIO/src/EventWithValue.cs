/*
 * Decodes event payloads where every reading is kept as its own event with its decoded value,
 * sorted by time if needed; dataMin and dataMax are only reset here to their extreme start values.
 */
using System;
using Tellano;
using tellano.timeSeriesData;

namespace tellano.IXRIVIO
{
    public abstract class EventWithValue : NonLinear
    {
        public EventWithValue(DatHeader header, byte[] rawData)
            : base(header, rawData)
        {
            int readings = rawData.Length / BytesPerReading;
            for (int i = 0; i < readings; i++)
            {
                EventDataRecord read = GetEventRead(rawData, i);
                events.Add(read);
            }
            if (!events.InOrder) events.Sort();
            dataMax[0] = double.MinValue;
            dataMin[0] = double.MaxValue;
        }
    }
}
