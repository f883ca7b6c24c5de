/*
 * Defines two GPS_Channel kinds, pulse and sample, that take their settings by field position from
 * the notepad channel line at ChannelIndex on the lgr given at construction. The pulse kind builds
 * its units from fields 3 and 7. It reports field 7 as its rate only under the Historical or
 * DuringChange strategies, and derives range and resolution from how that rate compares with
 * LoggingRate. The sample kind reads its ranges and offsets directly from fields 3, 5, 7 and 9,
 * has no rate, and divides output by input range for resolution.
 */
using System;
using System.Linq;
using JALVOLIO.GPS.Types;

namespace JALVOLIO
{
    namespace GPS
    {
        public class GPS_NotepadChannel_Pulse : GPS_Channel
        {
            internal GPS_NotepadChannel_Pulse(GPS_LGR lgr, int channelIndex) : base(lgr, channelIndex)
            {

            }

            public override GPS_NotepadChannelType ChannelType
            {
                get
                {
                    return GPS_NotepadChannelType.Pulse;
                }
            }

            public override string GetFullUnits()
            {
                if (ChannelIndex > lgr.Notepad.ChannelLines.Count)
                    return "";

                // The field reads sit in a try with an empty catch, so any exception from the
                // lookups, such as a line too short to have field 7, ends in the empty string
                // below instead of propagating.
                try
                {
                    string units = lgr.Notepad.ChannelLines[ChannelIndex].Fields[3].Value;
                    string rate = lgr.Notepad.ChannelLines[ChannelIndex].Fields[7].Value;
                    // Units and rate are joined with no separator, so units "mm" and rate "10"
                    // give "mm10".
                    return units + rate;
                }
                catch { }

                return "";
            }

            /// <summary>
            /// If we store historically, return the polling rate
            /// Polling rate may be the last field on the line
            /// assume that it is the rate.
            /// </summary>
            /// <returns></returns>
            public override string GetRate()
            {
                if (ChannelIndex >= lgr.Notepad.ChannelLines.Count)
                    return "";

                if (Strategy == GPS_Strategy.Historical || Strategy == GPS_Strategy.DuringChange)
                {
                    // Field 7 is only read when the line has at least eight fields; a shorter line
                    // yields no rate.
                    if (lgr.Notepad.ChannelLines[ChannelIndex].Fields.Count > 7)
                        return lgr.Notepad.ChannelLines[ChannelIndex].Fields[7].Value;
                }

                return "";
            }

            /// <summary>
            /// If the pulse significant is set to e.g. 10 then the quadrature counts for every 10 saved counts, only one will be saved
            /// This will mean that the resolution is reduced by that factor.
            /// in your plot CSV, you should normally keep the significance as 1.
            /// </summary>
            public double PulseSignificance
            {
                get
                {
                    // Taken from field 3 of this channel's notepad line through ParseDouble.
                    return ParseDouble(3);
                }
            }

            public override double Resolution
            {
                get
                {
                    // Both values are TotalSeconds, so they are in seconds.
                    double loggingRateMs = LoggingRate.TotalSeconds;
                    double pollingRateMs = RateToTimespan(GetRate ()).TotalSeconds;

                    // With significance 1, a 10 s polling rate and a 5 s logging rate this gives 1
                    // * 10 / 5 = 2; a logging rate of 1 s or less skips the division and returns
                    // significance times polling seconds.
                    if (loggingRateMs > 1)
                        return PulseSignificance * pollingRateMs / loggingRateMs;
                    else
                        return PulseSignificance * pollingRateMs;
                }
            }

            public override double OutputRange
            {
                get
                {
                    //Give a default of 1!  LoggingRate is not set
                    if (LoggingRate.Ticks == 0)
                        return 1.0;

                    TimeSpan pollingRate = RateToTimespan(GetRate());
                    // With a 10 s polling rate and a 2 s logging rate the ratio is 5, so the
                    // result is the scale factor times 32767 times 5.
                    double samplingratio = Convert.ToDouble(pollingRate.Ticks) / (LoggingRate.Ticks);

                    return GetScaleFactor() * InputRange * samplingratio;
                }
            }

            public override double OutputOffset
            {
                get
                {
                    return 0;
                }
            }

            public override double InputRange
            {
                get
                {
                    // The input range is fixed at 0x7FFF (32767) and does not come from the
                    // notepad line.
                    return Convert.ToDouble(0x7FFF);
                }
            }

            public override double InputOffset
            {
                get
                {
                    return 0;
                }
            }
        }

        public class GPS_NotepadChannel_Sample : GPS_Channel
        {
            internal GPS_NotepadChannel_Sample(GPS_LGR lgr, int channelIndex) : base(lgr, channelIndex)
            {

            }
            
            public override GPS_NotepadChannelType ChannelType
            {
                get
                {
                    return GPS_NotepadChannelType.Sample;
                }
            }

            public override string GetFullUnits()
            {
                if (ChannelIndex > lgr.Notepad.ChannelLines.Count)
                    return "";

                try
                {
                    return lgr.Notepad.ChannelLines[ChannelIndex].Fields[3].Value;
                }
                catch { }

                return "";
            }

            public override string GetRate()
            {
                // Sample channels carry no rate, so callers always get the empty string.
                return "";
            }

            public override double OutputRange
            {
                // The range and offset properties read fields 3, 5, 7 and 9 of the channel line
                // through ParseDouble.
                get { return ParseDouble(3); }
            }

            public override double OutputOffset
            {
                get { return ParseDouble(5); }
            }

            public override double InputRange
            {
                get { return ParseDouble(7); }
            }

            public override double InputOffset
            {
                get { return ParseDouble(9); }
            }

            public override double Resolution
            {
                get
                {
                    double range = InputRange;
                    // This is output units per input unit; a zero or negative input range is
                    // treated as 1, so output range 100 with input range 0 gives 100.
                    return OutputRange / (range > 0 ? range : 1);
                }
            }
        }
    }
}
