using System;

namespace Tellano.Utils
{
    public static class EnumExtensions
    {
        /// <summary>
        /// For a rate unit gives the unit that it is a rate of and the span of the rate
        /// (l/s gives l and one second); any other unit gives itself and a zero span.
        /// </summary>
        public static void GetBaseUnitInfo(this Units units, out Units baseUnits, out TimeSpan rateSpan)
        {
            switch (units)
            {
                case Units.LitresPerSecond:
                    baseUnits = Units.Litres; rateSpan = TimeSpan.FromSeconds(1); return;
                case Units.LitresPerMinute:
                    baseUnits = Units.Litres; rateSpan = TimeSpan.FromMinutes(1); return;
                case Units.LitresPerHour:
                    baseUnits = Units.Litres; rateSpan = TimeSpan.FromHours(1); return;
                case Units.CubicMetresPerSecond:
                    baseUnits = Units.CubicMetres; rateSpan = TimeSpan.FromSeconds(1); return;
                case Units.CubicMetresPerHour:
                    baseUnits = Units.CubicMetres; rateSpan = TimeSpan.FromHours(1); return;
                case Units.CubicMetresPerDay:
                    baseUnits = Units.CubicMetres; rateSpan = TimeSpan.FromDays(1); return;
            }
            baseUnits = units;
            rateSpan = TimeSpan.Zero;
        }

        /// <summary>
        /// The text shown for a unit; empty for None or an unknown code.
        /// </summary>
        public static string EngString(this Units units)
        {
            switch (units)
            {
                case Units.Metres: return "m";
                case Units.Bar: return "bar";
                case Units.LitresPerSecond: return "l/s";
                case Units.CubicMetresPerHour: return "m3/h";
                case Units.Percent: return "%";
                case Units.DegreesC: return "C";
                case Units.Volts: return "V";
                case Units.MilliAmps: return "mA";
                case Units.Litres: return "l";
                case Units.CubicMetres: return "m3";
                case Units.CubicMetresPerSecond: return "m3/s";
                case Units.LitresPerMinute: return "l/min";
                case Units.LitresPerHour: return "l/h";
                case Units.CubicMetresPerDay: return "m3/d";
                case Units.Millimetres: return "mm";
                case Units.Millibar: return "mbar";
            }
            return string.Empty;
        }

        /// <summary>
        /// Streams of 2, 3, 8 and 10 and streams made by time hold a reading every interval; the
        /// event strategies do not.
        /// </summary>
        public static bool IsUniform(this Dat_Strategy strategy)
        {
            switch (strategy)
            {
                case Dat_Strategy.Strategy02:
                case Dat_Strategy.Strategy03:
                case Dat_Strategy.Strategy08:
                case Dat_Strategy.Strategy10:
                case Dat_Strategy.Dat_ByTimes:
                case Dat_Strategy.Dat_StatisticalDifferenceStream:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Strategy 3 readings and the streams taken from them describe the interval that they
        /// close; the rest are instantaneous.
        /// </summary>
        public static DataStyle GetStyle(this Dat_Strategy strategy)
        {
            switch (strategy)
            {
                case Dat_Strategy.Strategy03:
                case Dat_Strategy.Dat_StatisticalDifferenceStream:
                    return DataStyle.Cumulative;
            }
            return DataStyle.Instantaneous;
        }
    }
}
