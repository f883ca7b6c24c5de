/*
 * Extends an advanced alarm channel with data drawn from the whole logger: the matching basic
 * channel for engineering-unit conversion, and the alarm profiles and weekly flags gathered from
 * every advanced-alarm profile table for that channel. When advanced alarms are disabled these
 * arrays stay null and BytesPerReading stays 0.
 */
using JALVOLIO.GPS.Types;

namespace JALVOLIO.GPS
{
    public class GPS_ChannelAdv : AdvAlarmChannel
    {
        protected GPS_LGR lgr;

        GPS_Channel ch;
        GPS_Profile[] advAlmProfiles;
        bool[] weeklyProfiles;
        int bytesPerReading;

        #region Public Properties
        public double HysteresisEngineering
        {
            get { return ch.GetEngineeringValue(HysteresisValue); }
            // Convert.ToUInt16 rounds the raw value to the nearest integer and throws if it falls
            // outside 0 to 65535.
            set { HysteresisValue = System.Convert.ToUInt16(ch.GetRawValue(value)); }
        }

        public int BytesPerReading
        {
            get { return bytesPerReading; }
        }

        public GPS_Profile[] AdvProfiles
        {
            get { return advAlmProfiles; }
        }

        public bool[] WeeklyProfiles
        {
            get { return weeklyProfiles; }
        }

        #endregion

        internal GPS_ChannelAdv(GPS_LGR lgr, int channelIndex)
            : base(lgr.AdvancedAlarmsTable, channelIndex, 0x0980)
        {
            this.lgr = lgr;

            ch = lgr.Channels[ChannelIndex];

            if (AdvAlmEnabled == true)
            {
                int noOfAlarms;

                if (ProfileControlAlarms)
                {
                    noOfAlarms = 6;
                }
                else
                {
                    noOfAlarms = 4;
                }

                advAlmProfiles = new GPS_Profile[noOfAlarms];
                weeklyProfiles = new bool[noOfAlarms];

                // from the advanced alarms profiles table (if any)
                // add the relevant details to the advanced alarm profiles.
                foreach (GPS_AdvAlmProfileTable tbl in lgr.GPS_AdvAlmProfiles)
                {
                    // Profile tables number channels from 1 while channelIndex starts at 0; if
                    // several tables match, later ones overwrite the slots filled by earlier ones.
                    if (tbl.Channel == channelIndex + 1)
                    {
                        bytesPerReading = System.Convert.ToUInt16(tbl.BytesPerReading);

                        // Copying stops at the shorter of the two lengths, so a table with fewer
                        // profiles leaves the remaining slots null.
                        for (int j = 0; j < noOfAlarms && j < tbl.AdvProfile.Length; j++)
                        {
                            advAlmProfiles[j] = tbl.AdvProfile[j];
                            weeklyProfiles[j] = tbl.AlmWeeklyProfile[j];
                        }
                    }
                }
            }
        }
    }
}
