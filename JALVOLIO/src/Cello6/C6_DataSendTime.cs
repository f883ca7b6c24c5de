/*
 * Holds a logger's data-send schedule as a period, an Option whose meaning depends on the period,
 * and an hour and minute, and turns it into a readable sentence. Equality compares all four
 * values, and the hash combines the same four so equal schedules hash alike.
 */
using JALVOLIO.Utils;
using System;

namespace JALVOLIO.Cello6
{
    public class C6_DataSendTime
    {
        public C6_DataSendTime(C6_DataSendPeriod period, int option, int hour, int minute)
        {
            Period = period;
            Option = option;
            Hour = hour;
            Minute = minute;
        }

        public C6_DataSendPeriod Period { get; set; }
        public int Option { get; set; }
        public int Hour { get; set; }
        public int Minute { get; set; }

        public override string ToString()
        {
            // Both parts are zero-padded to two digits, so Hour 7 and Minute 5 give "07:05".
            string timeString = string.Format("{0}:{1}", Hour.ToString("D2"), Minute.ToString("D2"));

            switch (Period)
            {
                case C6_DataSendPeriod.SevenDay:
                    // Option 0 selects "including"; any other value selects "excluding".
                    return string.Format("Every 7 days {0} 29th at {1}",
                        Option == 0 ? "including" : "excluding", timeString);

                case C6_DataSendPeriod.Daily:
                    return "Daily at " + timeString;

                case C6_DataSendPeriod.Weekly:
                    // An Option that is not a defined C6_DayOfWeek value falls back to the daily
                    // wording with the same time.
                    if (Enum.IsDefined(typeof(C6_DayOfWeek), Option))
                        return string.Format("Weekly on {0} at {1}", ((C6_DayOfWeek)Option), timeString);
                    else
                        return "Daily at " + timeString;

                case C6_DataSendPeriod.Monthly:
                    return string.Format("Monthly on {0} at {1}",
                        IntegerExtensions.AddOrdinal(Option), timeString);

                case C6_DataSendPeriod.FourHourly:
                    // Only Option 0 gives 2am; any other value gives 1am, and Hour and Minute are
                    // not shown in this case.
                    return "Every 4 hours starting at " + (Option == 0 ? "2am" : "1am");

                case C6_DataSendPeriod.Never:
                    return "Never with time at " + timeString;

                default:
                    // A Period value not handled above yields an empty string rather than
                    // throwing.
                    return string.Empty;
            }
        }

        public override bool Equals(object obj)
        {
            // A null argument or an object of another type fails this test and returns false.
            if (obj is C6_DataSendTime)
            {
                C6_DataSendTime cmp = obj as C6_DataSendTime;

                return ((Period == cmp.Period) &&
                    (Option == cmp.Option) &&
                    (Hour == cmp.Hour) &&
                    (Minute == cmp.Minute));
            }

            return false;
        }

        public override int GetHashCode()
        {
            // XOR of the four field hashes gives equal objects equal hashes, as Equals requires.
            return Period.GetHashCode() ^ Option.GetHashCode() ^ Hour.GetHashCode() ^ Minute.GetHashCode();
        }
    }
}
