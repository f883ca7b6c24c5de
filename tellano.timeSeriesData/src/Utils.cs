/*
 * Extension methods that move DateTime values to summary interval boundaries and turn intervals
 * into lengths, for the summary code in DataRecordCollection. Fixed-length intervals work in whole
 * ticks through GetTicks, while Month and Year use calendar arithmetic. Each switch throws for a
 * value it has no case for, such as EventsOnly.
 */
using System;
using FormulaParser;
using Tellano.Utils;

namespace tellano.timeSeriesData
{
    public static class Utils
    {
        

        /// <summary>
        /// Fixed length of each interval in ticks, with 0 for None. Month, Year and EventsOnly have
        /// no fixed length and reach the throw.
        /// </summary>
        private static long GetTicks(this types.SummaryInterval interval)
        {
            switch (interval)
            {
                case types.SummaryInterval.None:
                    return 0;
                case types.SummaryInterval.Min15:
                    return 9000000000;
                case types.SummaryInterval.Min30:
                    return 18000000000;
                case types.SummaryInterval.Hour1:
                    return 36000000000;
                case types.SummaryInterval.Hour2:
                    return 72000000000;
                case types.SummaryInterval.Hour3:
                    return 108000000000;
                case types.SummaryInterval.Hour4:
                    return 144000000000;
                case types.SummaryInterval.Hour6:
                    return 216000000000;
                case types.SummaryInterval.Hour12:
                    return 432000000000;
                case types.SummaryInterval.Day:
                    return 864000000000;
                case types.SummaryInterval.Week:
                    return 6048000000000;
            }
            throw new Exception("Interval is not constant.");
        }

        public static DateTime GetIntervalStart(this DateTime time, types.SummaryInterval interval)
        {
            switch (interval)
            {
                case types.SummaryInterval.None:
                    return time;
                case types.SummaryInterval.Min15:
                case types.SummaryInterval.Min30:
                case types.SummaryInterval.Hour1:
                case types.SummaryInterval.Hour2:
                case types.SummaryInterval.Hour3:
                case types.SummaryInterval.Hour4:
                case types.SummaryInterval.Hour6:
                case types.SummaryInterval.Hour12:
                case types.SummaryInterval.Day:
                case types.SummaryInterval.Week:
                    long ticks = interval.GetTicks();
                    // Floors the tick count to a multiple of the interval, counted from DateTime
                    // tick zero: 10:40 gives 10:00 with Hour1 and 10:30 with Min15. Week
                    // boundaries are whole multiples of 7 days from tick zero, and the result's
                    // Kind is Unspecified.
                    return new DateTime((time.Ticks / ticks) * ticks);                     
                case types.SummaryInterval.Month:
                    // Month and Year truncate to the first day at midnight.
                    return new DateTime(time.Year, time.Month, 1);                    
                case types.SummaryInterval.Year:
                    return new DateTime(time.Year, 1, 1);
            }
            throw new Exception("Unknown interval");
        }

        public static DateTime AddInterval(this DateTime time, types.SummaryInterval interval)
        {
            switch (interval)
            {
                // None returns the time itself, so stepping by None never advances.
                case types.SummaryInterval.None:
                    return time;
                case types.SummaryInterval.Min15:
                case types.SummaryInterval.Min30:
                case types.SummaryInterval.Hour1:
                case types.SummaryInterval.Hour2:
                case types.SummaryInterval.Hour3:
                case types.SummaryInterval.Hour4:
                case types.SummaryInterval.Hour6:
                case types.SummaryInterval.Hour12:
                case types.SummaryInterval.Day:
                case types.SummaryInterval.Week:
                    return time.AddTicks(interval.GetTicks());
                case types.SummaryInterval.Month:
                    // AddMonths keeps the day where it can and otherwise clamps to the month's
                    // last day, so 31 January plus one month is the last day of February.
                    return time.AddMonths(1);
                case types.SummaryInterval.Year:
                    return time.AddYears(1);
            }
            throw new Exception("Unknown interval");
        }

        public static DateTime SubtractInterval(this DateTime time, types.SummaryInterval interval)
        {
            switch (interval)
            {
                case types.SummaryInterval.None:
                    return time;
                case types.SummaryInterval.Min15:
                case types.SummaryInterval.Min30:
                case types.SummaryInterval.Hour1:
                case types.SummaryInterval.Hour2:
                case types.SummaryInterval.Hour3:
                case types.SummaryInterval.Hour4:
                case types.SummaryInterval.Hour6:
                case types.SummaryInterval.Hour12:
                case types.SummaryInterval.Day:
                case types.SummaryInterval.Week:
                    return time.AddTicks(-interval.GetTicks());
                case types.SummaryInterval.Month:
                    // Subtracting a month clamps the same way, so 31 March minus one month is the
                    // last day of February.
                    return time.AddMonths(-1);
                case types.SummaryInterval.Year:
                    return time.AddYears(-1);
            }
            throw new Exception("Unknown interval");
        }

        /// <summary>
        /// None has no case here and throws. Month and Year are approximated as 30 and 365 days.
        /// </summary>
        public static TimeSpan ToTimeSpan(this types.SummaryInterval interval)
        {
            // EventsOnly also falls through to the throw.
            switch (interval)
            {
                case types.SummaryInterval.Min15:
                    return new TimeSpan(0, 15, 0);
                case types.SummaryInterval.Min30:
                    return new TimeSpan(0, 30, 0);
                case types.SummaryInterval.Hour1:
                    return new TimeSpan(1, 0, 0);
                case types.SummaryInterval.Hour2:
                    return new TimeSpan(2, 0, 0);
                case types.SummaryInterval.Hour3:
                    return new TimeSpan(3, 0, 0);
                case types.SummaryInterval.Hour4:
                    return new TimeSpan(4, 0, 0);
                case types.SummaryInterval.Hour6:
                    return new TimeSpan(6, 0, 0);
                case types.SummaryInterval.Hour12:
                    return new TimeSpan(12, 0, 0);
                case types.SummaryInterval.Day:
                    return new TimeSpan(1, 0, 0, 0);
                case types.SummaryInterval.Week:
                    return new TimeSpan(7, 0, 0, 0);
                case types.SummaryInterval.Month:
                    return new TimeSpan(30, 0, 0, 0);
                case types.SummaryInterval.Year:
                    return new TimeSpan(365, 0, 0, 0);
            }
            throw new Exception("Unknown interval");
        }


    }
}
