using System;
using JALVOLIO.GPS.Types;
using System.Text.RegularExpressions;
using System.Text;
using Tellano;

namespace JALVOLIO.GPS
{
    /// <summary>
    /// Base class for all GPS channels
    /// Implements functionality that is same in all channels
    /// </summary>
    public abstract class GPS_Channel : GPS_RawChannel
    {
        /// <summary>
        /// Every channel must have a parent LGR assigned at creation
        /// </summary>
        protected GPS_LGR lgr;

        /// <summary>
        /// Profile that holds all alarms for this channel 
        /// </summary>
        private GPS_Profile alarmProfile;

        /// <summary>
        /// ChannelLine (notepad fields) that correlate to the current channelIndex.
        /// May be null if channelIndex not found in the Notepad Fields.
        /// </summary>
        protected ChannelLine notepadChannelLine;

        /// <summary>
        /// Channel Type, is set to the concrete notepad strategy type while channel 
        /// is being created.
        /// </summary>
        public abstract GPS_NotepadChannelType ChannelType { get; }

        /// <summary>
        /// Full units string of this channel (scale factor and units)
        /// </summary>
        public abstract string GetFullUnits();

        /// <summary>
        /// Rate string of this channel
        /// </summary>
        public abstract string GetRate();

        public abstract double Resolution { get; }

        public abstract double OutputRange { get; }

        public abstract double OutputOffset { get; }

        public abstract double InputRange { get; }

        public abstract double InputOffset { get; }

        /// <summary>
        /// Create GPS channel and initialize all fields and profiles in correct order
        /// </summary>
        /// <param name="trend">parent LGR that contains this channel</param>
        /// <param name="channelIndex">index of this channel</param>
        internal GPS_Channel(GPS_LGR lgr, int channelIndex)
            : base(lgr.MemoryLow, channelIndex)
        {
            notepadChannelLine = null;
            this.lgr = lgr;
            int alarmCount = 0;

            // A zero or negative logging rate leaves the profile with no points, so the size
            // checks below only match empty tables.
            int numberOfDataPoints = 0;
            if (LoggingRate.Ticks > 0)
            {
                // One day divided by the logging rate gives one point per logged reading, e.g. a
                // 15 minute rate gives 96 points.
                numberOfDataPoints = Convert.ToInt32(TimeSpan.FromHours(24).Ticks / LoggingRate.Ticks);
            }

            // The alarm profile always uses this channel's reading size and pointer, so its length
            // must match BytesPerReading times the daily point count.
            alarmProfile = new GPS_Profile(
                 BytesPerReading,       //reading size is always based on this because alarm profile shares pointer with channel profile
                 numberOfDataPoints,    //number of data points
                 'A',                   //alarm profile type
                 ProfilePointer         //ptr to this profile
                 );

            //Determine if the profile table needs and cello profile table added.  The GPS profile doesn't have these
            //while the LGRX does have these
            if (ProfilePointer != 0)
            {
                // CelloProfiles is null when the file has no cello profile table; the table is
                // then created only on the first alarm edit.
                if (lgr.CelloProfiles != null)
                {
                    int celloProfileTableIndex = lgr.CelloProfiles.GetProfilePosition(ProfilePointer);
                    //If the profile in the table is the correct size and isn't a profile it previously created, use it
                    if (lgr.CelloProfiles.GetProfileLength(ProfilePointer) == BytesPerReading * numberOfDataPoints)
                    {
                        // A matching length with no table position means the profile is not yet in
                        // the table, so it is added on the first edit.
                        if (celloProfileTableIndex > -1)
                        {
                            alarmProfile.AddTable(lgr.CelloProfiles, celloProfileTableIndex);
                        }
                        else
                        {
                            // OnFirstEdit runs once, before the first write, so an unedited file
                            // is never extended.
                            alarmProfile.OnFirstEdit += addCelloProfile;
                        }
                    }
                    else
                    {
                        //This is the case where a profile from the Regulo/Modulo configuration tool was created.
                        //For some reason we don't keep the profile size correct for these cello profiles created.
                        lgr.CelloProfiles.RemoveProfile(ProfilePointer);
                        // The mis-sized entry has just been removed, so a correctly sized one is
                        // added back on the first edit.
                        alarmProfile.OnFirstEdit += addCelloProfile;
                    }
                }
                else
                {
                    // Creating the table also adds this channel's profile, in that order.
                    alarmProfile.OnFirstEdit += addCelloProfilesTable;
                }
            }

            alarmCount = 0;
            foreach (GPS_ProfileTable table in lgr.GPS_Profiles)
            {
                // The stored location may be in either byte order, so both forms are compared with
                // ProfilePointer.
                ushort reversedAddress = reverseAddress(table.Location);

                if (table.Profile.Type == 'A')
                {
                    //address may be stored by the GPS file or reversed memory address depending on the version, so support both
                    if (table.Location == ProfilePointer || reversedAddress == ProfilePointer)
                    {
                        // A table of the wrong length would not hold one reading per point, so it
                        // is skipped rather than attached.
                        if (table.Profile.Length != BytesPerReading * numberOfDataPoints)
                        {
                            continue;
                        }

                        alarmCount++;
                        // Alarm readings start at byte 7 of each matching GPS profile table.
                        alarmProfile.AddTable(table, 7);
                    }
                }
            }

            // With no matching alarm table a new one is added on the first edit, in addition to
            // any cello handler set above.
            if (alarmCount == 0)
            {
                alarmProfile.OnFirstEdit += addProfileTable;
            }

            // Notepad lines are optional; notepadChannelLine stays null when the notepad is absent
            // or has fewer lines than the channel index.
            if (lgr.Notepad != null && ChannelIndex < lgr.Notepad.ChannelLines.Count)
            {
                notepadChannelLine = lgr.Notepad.ChannelLines[channelIndex];
            }
        }

        //creates a cello profile table in the GPS file
        private void addCelloProfilesTable()
        {
            lgr.Add_GPS_CelloProfileTable();
            addCelloProfile();
        }
        //adds this cello profile to the lgrx file
        private void addCelloProfile()
        {
            lgr.CelloProfiles.AddProfile(this);
        }

        private void addProfileTable()
        {
            lgr.Add_GPS_AlarmProfileTable(this);
        }

        private ushort reverseAddress(ushort address)
        {
            // Swaps the two bytes, e.g. 0x1234 becomes 0x3412.
            byte lowByte = (byte)(address & 0x00ff);
            byte highByte = (byte)((address & 0xff00) >> 8);
            return Convert.ToUInt16((lowByte << 8) + highByte);
        }

        /// <summary>
        /// Measurand string value from the notepad
        /// </summary>
        public string Measurand
        {
            get
            {
                // Any missing notepad, line or field gives an empty string instead of an
                // exception.
                try
                {
                    return lgr.Notepad.ChannelLines[ChannelIndex].Fields[1].Value;
                }
                catch
                {
                    return "";
                }

            }
        }

        /// <summary>
        /// Channel name string value from the notepad
        /// </summary>
        public string Name
        {
            get
            {
                try
                {
                    // Reads the same field as Measurand.
                    return lgr.Notepad.ChannelLines[ChannelIndex].Fields[1].Value;
                }
                catch
                {
                    return "";
                }
            }
        }

        /// <summary>
        /// Logging rate this channel
        /// </summary>
        public TimeSpan LoggingRate
        {
            get
            {
                TimeSpan basePeriod;
                // A missing time base gives a zero rate, which callers treat as no logging.
                try
                {
                    basePeriod = lgr.MemoryLow.TimeBase;
                    // Period counts time-base units, e.g. a 1 minute base and Period 15 give 15
                    // minutes.
                    basePeriod = new TimeSpan(basePeriod.Ticks * Period);
                }
                catch
                {
                    basePeriod = new TimeSpan(0);
                }

                return basePeriod;
            }
        }

        /// <summary>
        /// GPS_Profile that holds alarms informations about the points and settings
        /// </summary>
        public GPS_Profile AlarmProfile
        {
            get { return alarmProfile; }
        }

        /// <summary>
        /// ChannelLine (notepad fields) that correlate to the current channelIndex.
        /// May be null if channelIndex not found in the Notepad Fields.
        /// </summary>
        public ChannelLine NotepadChannelLine
        {
            get { return notepadChannelLine; }
        }

        /// <summary>
        /// Get custom converted value for notepad channel field
        /// </summary>
        /// <returns></returns>
        public string GetUnits()
        {
            // Only an index strictly greater than the line count returns early; an equal index
            // reaches the try block, whose catch returns "".
            if (ChannelIndex > lgr.Notepad.ChannelLines.Count)
                return "";
            try
            {
                // Peak-hold channels build units from notepad fields 3 and 5 as "x/y"; a peak-hold
                // channel that is not a pulse channel fails the cast and gets "".
                if (ExtendedStrategy == Gps_ExtendedStrategy.GPS_EXT_STRAT_PEAK_HOLD)
                {
                    GPS_NotepadChannel_Pulse pulse = (GPS_NotepadChannel_Pulse)this;
                    return pulse.NotepadChannelLine.Fields[3].Value.Trim() + "/" + pulse.NotepadChannelLine.Fields[5].Value.Trim();
                }
                else
                {
                    return parseUnits(GetFullUnits());
                }
            }
            catch
            {
            }
            return "";
        }

        /// <summary>
        /// Get scaling factor for this GPS channel
        /// </summary>
        /// <returns></returns>
        public double GetScaleFactor()
        {
            // Any parse failure falls back to a scale factor of 1.
            if (ChannelIndex > lgr.Notepad.ChannelLines.Count)
                return 1;
            try
            {
                return parseScaleFactor(GetFullUnits());
            }
            catch
            {
            }
            return 1;
        }

        /// <summary>
        /// Get decimal points for this GPS Channel, all displayed values are
        /// rounded to this number
        /// </summary>
        /// <returns></returns>
        public int GetDecimalPlaces()
        {
            // Any parse failure falls back to 0 decimal places.
            if (ChannelIndex > lgr.Notepad.ChannelLines.Count)
                return 0;
            try
            {
                return parseDecimalPlaces(GetFullUnits());
            }
            catch
            {
            }
            return 0;
        }

        #region Notepad conversions

        /// <summary>
        /// Parses for the engineering units in a notepad maximum /minimum column
        /// </summary>
        /// <param name="notepadValue">The full notepad maximum/minimum/units string (i.e. "001.00 Deg")</param>
        /// <returns>The units string (i.e. "Deg")</returns>
        protected string parseUnits(string notepadValue)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(notepadValue);
            int index = 0;
            // Skips leading digits, spaces and dots; the rest is the units, e.g. "001.00 Deg"
            // gives "Deg", and "2.50" none.
            for (; index < bytes.Length && ((bytes[index] >= 48 && bytes[index] <= 57) || bytes[index] == 32 || bytes[index] == 46); index++)
            {
            }

            return notepadValue.Substring(index).Trim();
        }

        /// <summary>
        /// Parses for the scale factor in a notepad maximum/minimum column
        /// </summary>
        /// <param name="notepadValue">The full notepad maximum/minimum/units string (i.e. "001.00 Deg")</param>
        /// <returns>The scaling factor (i.e. "1.00")</returns>
        protected double parseScaleFactor(string notepadValue)
        {
            notepadValue = notepadValue.Trim();
            byte[] bytes = Encoding.ASCII.GetBytes(notepadValue);
            int index = 0;
            StringBuilder sbuilder = new StringBuilder();
            // Collects leading digits, spaces and dots, e.g. "001.00 Deg" gives 1.00; an
            // unparsable prefix gives 1.
            for (; index < bytes.Length && ((bytes[index] >= 48 && bytes[index] <= 57) || bytes[index] == 32 || bytes[index] == 46); index++)
            {
                sbuilder.Append((char)bytes[index]);
            }

            try
            {
                return Double.Parse(sbuilder.ToString());
            }
            catch
            {
                return 1;
            }
        }

        /// <summary>
        /// Parses the decimal places in a notepad maximum/minimum column
        /// </summary>
        /// <param name="notepadValue">The notepad maximum/minimum/units string (i.e. "00001.00 Deg")</param>
        /// <returns>The decimal places (i.e. "2")</returns>
        protected int parseDecimalPlaces(string notepadValue)
        {
            // Counts the digits after the first dot, e.g. "00001.00 Deg" gives 2; no dot gives 0.
            int index = notepadValue.IndexOf('.');
            if (index == -1)
                return 0;
            index++; //step through decimal place
            byte[] bytes = Encoding.ASCII.GetBytes(notepadValue);
            int decimalPlaceCount = 0;
            while (index < bytes.Length && bytes[index] >= 48 && bytes[index] <= 57)
            {
                index++;
                decimalPlaceCount++;
            }

            return decimalPlaceCount;
        }

        /// <summary>
        /// Parses for logging rate in a notepad fields
        /// </summary>
        /// <param name="rate">The notepad logging rate string (i.e. "ZMIN" or "1 MIN")</param>
        /// <returns>The logging rate as a time span</returns>
        public TimeSpan RateToTimespan(string rate)
        {
            TimeSpan nominalRate = TimeSpan.FromHours(1);
            if (string.IsNullOrEmpty(rate) || rate.Length < 2)
            {
                return nominalRate;   // Return default value if string is null or shorter than 2 characters
            }

            // The second character is read, so "ZMIN" means one minute; any other second character
            // falls through to the number parse.
            char firstChar = char.ToLower(rate[1]);
            switch (firstChar)
            {
                case 'd':
                    return TimeSpan.FromDays(1);
                case 'h':
                    return TimeSpan.FromHours(1);
                case 'm':
                    return TimeSpan.FromMinutes(1);
                case 's':
                    return TimeSpan.FromSeconds(1);
                default:
                    var multiplier = 1;
                    // A number with a unit gives that many units, e.g. "15 MIN" gives 15 minutes.
                    var matched = Regex.Match(rate, @"\d+");  // Match one or more digits
                    if (matched.Success && int.TryParse(matched.Value, out multiplier))
                    {
                        var postValue = Regex.Replace(rate, @"[/\d\s]", String.Empty); // Remove digits, forward slashes, and whitespace
                        firstChar = postValue.Length > 0 ? char.ToLower(postValue[0]) : ' ';
                        switch (firstChar)
                        {
                            case 'd':
                                return TimeSpan.FromDays(multiplier);
                            case 'h':
                                return TimeSpan.FromHours(multiplier);
                            case 'm':
                                return TimeSpan.FromMinutes(multiplier);
                            case 's':
                                return TimeSpan.FromSeconds(multiplier);
                            default:
                                return nominalRate;
                        }
                    }

                    return nominalRate;
            }
        }

        /// <summary>
        /// Parses for the double value of the notepad field at a position.
        /// If the field cannot be parsed into a double value a 0 will be returned.
        /// WARNING - ONLY USE IN SITUATIONS WHERE A 0 CAN BE INTERPRETED!
        /// </summary>
        /// <param name="fieldIndex">Index of the field to return as a double value.</param>
        /// <returns>Notepad field as a double.</returns>
        protected double ParseDouble(int fieldIndex)
        {
            var valueString = GetNotepadField(fieldIndex);
            var value = 0.0;

            // Takes the first signed decimal number anywhere in the field, e.g. "-1.5 bar" gives
            // -1.5; no number gives 0.
            var match = Regex.Match(valueString, @"(\+|-)?(\d+\.?\d*|\.\d+)"); // Match numbers that allow for decimal digits, decimal points, leading +/-
            if (match.Success && double.TryParse(match.Value, out value))
            {
                return value;
            }

            return 0;
        }

        protected string GetNotepadField(int fieldIndex)
        {
            // An absent line or a field past the end gives an empty string, which ParseDouble
            // reads as 0.
            if (notepadChannelLine == null || fieldIndex >= notepadChannelLine.Fields.Count)
            {
                return string.Empty;
            }

            return notepadChannelLine.Fields[fieldIndex].Value;
        }

        #endregion

        #region Threshold conversions

        /// <summary>
        /// Convert a raw value read from the LGR file into a engineering value
        /// based on conversion from the notepad
        /// </summary>
        /// <param name="rawValue">raw threshold value</param>
        /// <returns></returns>
        public double GetEngineeringValue(int rawValue)
        {
            // Linear map from the raw input span to the output span, e.g. offsets 0, input range
            // 1000, output range 10 turn raw 500 into 5; InputRange must not be zero.
            double value = OutputOffset + ((rawValue - InputOffset) * OutputRange / InputRange);
            return Math.Round(value, GetDecimalPlaces());
        }

        /// <summary>
        /// Convert an engineering output value to a raw register value that is
        /// required to be set by an equation.
        /// </summary>
        /// <param name="engineeringValue">The output value after the convertion from the byte</param>
        /// <returns>raw threshold value</returns>
        public int GetRawValue(double engineeringValue)
        {
            // Inverse of GetEngineeringValue, rounded to the nearest raw count; OutputRange must
            // not be zero.
            return Convert.ToInt32(Math.Round(
                            InputRange * (engineeringValue - OutputOffset) / OutputRange + InputOffset
                        ));
        }

        /// <summary>
        /// Sets or Gets the high alarm threshold raw value
        /// </summary>
        public double HighThresholdEngineering
        {
            get
            {
                return GetEngineeringValue(HighThreshold);
            }
            set
            {
                // Thresholds are stored unsigned 16-bit, so a raw value below 0 or above 65535
                // throws OverflowException.
                HighThreshold = Convert.ToUInt16(GetRawValue(value));
            }
        }

        /// <summary>
        /// Sets or Gets the low alarm threshold rew value
        /// </summary>
        public double LowThresholdEngineering
        {
            get
            {
                return GetEngineeringValue(LowThreshold);
            }
            set
            {
                LowThreshold = Convert.ToUInt16(GetRawValue(value));
            }
        }

        /// <summary>
        /// Sets or Gets the profile offset as an engineering value
        /// </summary>
        public double ProfOffsetEngineering
        {
            get
            {
                return GetEngineeringValue(ProfileOffset);
            }
            set
            {
                // The profile offset is stored signed 16-bit, so it must lie between -32768 and
                // 32767.
                ProfileOffset = Convert.ToInt16(GetRawValue(value));
            }
        }

        #endregion

        /// <summary>
        /// Decode the source setting for a GPS_Channel to a human readable format
        /// </summary>
        public Gps_ExtendedStrategy ExtendedStrategy
        {
            get
            {
                // Most strategies mask out bit 4 (0xEF) so it does not change the result; tests
                // run in order and the first match wins.
                if ((ChannelStatusByte & 0xEF) == 0x01)
                    return Gps_ExtendedStrategy.GPS_EXT_STRAT_LAST_SAMPLED;

                if ((ChannelStatusByte & 0xEF) == 0x02)
                    return Gps_ExtendedStrategy.GPS_EXT_STRAT_AVERAGE;

                if ((ChannelStatusByte & 0xEF) == 0x03)
                    return Gps_ExtendedStrategy.GPS_EXT_STRAT_PEAK_HOLD;

                if ((ChannelStatusByte & 0xEF) == 0x04)
                    return Gps_ExtendedStrategy.GPS_EXT_STRAT_MEAN;

                if ((ChannelStatusByte & 0xEF) == 0x05)
                    return Gps_ExtendedStrategy.GPS_EXT_STRAT_OVERRIDE;

                if ((ChannelStatusByte & 0xEF) == 0x06)
                    return Gps_ExtendedStrategy.GPS_EXT_STRAT_IN_TOTAL;

                // Codes 7, 0x87 and 9 use the 0x8F mask, which also ignores bits 4 to 6; bit 7
                // tells INANDOUT from the selector form.
                if ((ChannelStatusByte & 0x8F) == 0x07)
                {
                    if (lgr.MemoryLow.Status.ShaftEncoderEnabled)
                        return Gps_ExtendedStrategy.GPS_EXT_STRAT_SHAFT_ENCODER;

                    return Gps_ExtendedStrategy.GPS_EXT_STRAT_INANDOUT;
                }

                if ((ChannelStatusByte & 0x8F) == 0x87)
                    return Gps_ExtendedStrategy.GPS_EXT_STRAT_INANDOUT_SELECTOR;

                if ((ChannelStatusByte & 0xEF) == 0x08)
                    return Gps_ExtendedStrategy.GPS_EXT_STRAT_INOUT_REVERSE;

                if ((ChannelStatusByte & 0x8F) == 0x09)
                    return Gps_ExtendedStrategy.GPS_EXT_STRAT_INANDOUT_TOTAL;

                if ((ChannelStatusByte & 0xEF) == 0x0A)
                    return Gps_ExtendedStrategy.GPS_EXT_STRAT_BATCH_TOT;

                // The pulse test ignores bits 4 and 7.
                if ((ChannelStatusByte & 0x6F) == 0x0B)
                    return Gps_ExtendedStrategy.GPS_EXT_STRAT_PULSE;

                // Running count needs bit 7 set, unlike the other codes.
                if ((ChannelStatusByte & 0xEF) == 0x8C)
                    return Gps_ExtendedStrategy.GPS_EXT_STRAT_RUNNING_COUNT;

                if ((ChannelStatusByte & 0xEF) == 0x0D)
                    return Gps_ExtendedStrategy.GPS_EXT_STRAT_QUAN_TOT;

                if ((ChannelStatusByte & 0xEF) == 0x0E)
                    return Gps_ExtendedStrategy.GPS_EXT_STRAT_DAILY_TOT;

                if ((ChannelStatusByte & 0xEF) == 0x0F)
                    return Gps_ExtendedStrategy.GPS_EXT_STRAT_SHIFT_TOT;

                return Gps_ExtendedStrategy.GPS_EXT_STRAT_OTHER;
            }
        }
    }
}
