using System;
using System.Collections.Generic;
using Tellano;

namespace JALVOLIO.GPS
{
    /// <summary>
    /// Regulo Specific LGR
    /// </summary>
    public class Regulo_LGR : GPS_LGR
    {
        internal LastWriteBuffer LastWriten { get { return lastWrite; } }

        public LastWriteBuffer LastWriteCopy { get { return lastWrite.Copy(); } }

        public Regulo_LGR(LGRFile lgr) : this(lgr.Header, lgr.Tables) { }
        
        /// <summary>
        /// Profiles containing the regulo control profiles (Daily, Weekly, Flow), can be 0 or more
        /// </summary>
        List<GPS_Profile> controlProfiles = new List<GPS_Profile>();

        LastWriteBuffer lastWrite = new LastWriteBuffer();

        public Regulo_LGR(LGRHeader header, TableCollection tables)
            : base(header, tables)
        {

            try
            {
                MemoryLow.ReguloSettings.Table.LastWrite.OnMemoryWrite += new LastWriteBuffer.OnMemoryChanged(onWriteLow);
                MemoryHigh.ReguloSettings.Table.LastWrite.OnMemoryWrite += new LastWriteBuffer.OnMemoryChanged(onWriteHigh);
            }
            catch
            {
                throw new Exception("Incomplete LGR");
            }

            //find all profiles for optional change, there may be none or more than 3
            foreach (TableBase table in Tables.FindAll((StrategyType)Types.GPS_TableStrategy.ReguloProfile))
            {
                char type = ((GPS_ProfileTable)table).Profile.Type;
                //only certain parts of profile are available to the user to edit, others are ignored
                switch (type)
                {
                    case 'D':
                    case 'F':
                    case 'W':
                        controlProfiles.Add(((GPS_ProfileTable)table).Profile);
                        break;
                    default:
                        break;
                }
            }

        }

        private void onWriteLow(LastWriteBuffer WriteBuffer)
        {
            // Either memory half replaces the same buffer, so lastWrite holds the latest write
            // from either.
            lastWrite = WriteBuffer;
            MemoryLow.Header.TableEdited |= 2;
        }

        private void onWriteHigh(LastWriteBuffer WriteBuffer)
        {
            lastWrite = WriteBuffer;
            MemoryHigh.Header.TableEdited |= 2;
        }

        /// <summary>
        /// All control profiles for the Regulo specific configuration
        /// </summary>
        public List<GPS_Profile> ControlProfiles { get { return controlProfiles; } }

        /// <summary>
        /// Loacation of modulo control settings in memory
        /// </summary>
        public Types.ReguloSettings Settings { get { return MemoryLow.ReguloSettings; } }

        public Types.ReguloSettingsHigh SettingsMemHigh { get { return MemoryHigh.ReguloSettings; } }

        /// <summary>
        /// Work out the control mode from the control settings
        /// </summary>
        public ReguloControlType CalculateControlMode(int qclnumlowpoints, bool enablepressurecontrol, bool startingprofiling, bool currentlyprofiling, ushort profilepointer, int profilesteptime, bool weeklyprofile, bool flowprofile)
        {
            ReguloControlType controlMode = ReguloControlType.None;
            ReguloControlType profileMode = ReguloControlType.None;

            //determine the profile type from the profile location
            if (flowprofile)
            {
                // A flow profile is recognised only at address 64512.
                if (profilepointer == 64512)
                    profileMode = ReguloControlType.FlowProfile;
            }
            else if (weeklyprofile)
            {
                // A weekly profile ends at 64512, so its start is 64512 minus the step count, e.g.
                // a 60 minute step gives 64344. With no step time no step-based
                // address is recognised.
                if (profilesteptime > 0 && profilepointer == 64512 - 10080 / profilesteptime)
                    profileMode = ReguloControlType.WeeklyProfile;
            }
            else if (profilepointer == 64000)
            {
                profileMode = ReguloControlType.DailyProfile;
            }
            else if (profilepointer == 64256)
            {
                profileMode = ReguloControlType.HighDailyProfile;
            }
            else if (profilesteptime > 0 && profilepointer == 64512 - 2880 / profilesteptime)
            {
                profileMode = ReguloControlType.DailyProfile;
            }
            else if (profilesteptime > 0 && profilepointer == 64512 - 1440 / profilesteptime)
            {
                profileMode = ReguloControlType.HighDailyProfile;
            }

            // Critical-point control wins over every profile setting.
            if (qclnumlowpoints > 0)
            {
                controlMode = ReguloControlType.CriticalPoint;
            }
            else if (enablepressurecontrol)
            {
                // With pressure control on and no profiling, control is fixed.
                if (!startingprofiling && !currentlyprofiling)
                    controlMode = ReguloControlType.Fixed;
                else
                    controlMode = profileMode;
            }
            else if (profileMode == ReguloControlType.None)
            {
                controlMode = ReguloControlType.Fixed;
            }
            else
            {
                controlMode = profileMode;
            }

            return controlMode;
        }

        /// <summary>
        /// Control mode of the current settings
        /// </summary>
        public ReguloControlType ControlMode
        {
            get
            {
                // UseControlProfile is passed as the "currently profiling" flag.
                return CalculateControlMode(MemoryLow.ReguloSettings.QCLNumLowPoints,
                    MemoryLow.ReguloSettings.EnablePressureControl,
                    MemoryLow.ReguloSettings.StartProfiling,
                    MemoryLow.ReguloSettings.UseControlProfile,
                    MemoryLow.ReguloSettings.ProfilePointer,
                    MemoryLow.ReguloSettings.ProfileStepTime,
                    MemoryLow.ReguloSettings.WeeklyProfile,
                    MemoryLow.ReguloSettings.FlowProfile);
            }
        }
    }
}
