/*
 * One row of the Alarms table as GetAlarms reads it: site, channel number, alarm time,
 * description.
 */
using System;

namespace Tellano.IxrivioOPC.IxrivioConnection
{
    public class IxrivioAlarm
    {
        /// <summary>The site the alarm belongs to.</summary>
        public int IxrivioId { get; set; }
        public int Channel { get; set; }
        public DateTime AlarmTime { get; set; }
        public string Description { get; set; }
    }
}
