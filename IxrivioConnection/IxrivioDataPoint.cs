/*
 * One reading of a channel line: its read time and value.
 */
using System;

namespace Tellano.IxrivioOPC.IxrivioConnection
{
    public class IxrivioDataPoint
    {
        public DateTime Timestamp { get; set; }
        public double Value { get; set; }
    }
}
