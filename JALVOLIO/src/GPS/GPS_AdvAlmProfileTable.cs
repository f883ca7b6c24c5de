using System;

namespace JALVOLIO.GPS
{
    /// <summary>
    /// Parses one channel's advanced alarm profiles: a 12-byte table header, then 4 or 6 profile
    /// blocks.
    /// </summary>
    public class GPS_AdvAlmProfileTable : GPS_Table
    {
        readonly ushort[] _almStartAddS;
        readonly ushort[] _almProfileLengthS;
        readonly byte[] _almTypeS;
        readonly bool[] _almWeeklyProfileS;
        readonly bool[] _almFixedThresholdS;

        readonly GPS_Profile[] _advProfile;

        public byte Channel;
        public ushort ChannelStartAddress;
        public ushort EachProfileLength; // Max length of each profiles (excl 13 bytes header)
        public ushort TotalProfileLength; // Total length taken up by the profiles (incl 13 bytes header)
        public bool ControlEnabled;
        public byte BytesPerReading;

        int almHeaderLength = 13; // Standard header length

        internal GPS_AdvAlmProfileTable(TableHeader header, byte[] tableBytes, long filePos) :
            base(header, tableBytes, filePos)
        {
            // This table holds the Advanced alarms table edited by hand
            // Each table may handle 4 profiles (if control disabled) or
            // six profiles (if control is enabled).

            // First part of table header
            if (tableBytes.Length >= 12)
            {
                Channel = tableBytes[0];
                // Multi-byte header fields are little-endian, for example bytes 0x34 then 0x12
                // give 0x1234.
                ChannelStartAddress = (ushort)((tableBytes[2] << 8) + tableBytes[1]);
                EachProfileLength = (ushort)((tableBytes[4] << 8) + tableBytes[3]); // one to be used. from C261's file.
                // Any nonzero byte among 5 to 8 enables control.
                ControlEnabled = Convert.ToBoolean(tableBytes[5] + tableBytes[6] + tableBytes[7] + tableBytes[8]);
                TotalProfileLength = (ushort)((tableBytes[10] << 8) + tableBytes[9]); // not to be used, as doesn't equal value from test C271's
                BytesPerReading = tableBytes[11]; // from test C271's
            }

            // determine how many alarms channels will be in each table
            int noOfAlarms;

            if (!ControlEnabled)
            {
                noOfAlarms = 4;
            }
            else
            {
                noOfAlarms = 6;
            }

            // data length of each alarm channel
            int profileLength = EachProfileLength + almHeaderLength;

            // Declare each array based on number of Channel Advanced alarms
            _almStartAddS = new ushort[noOfAlarms];
            _almProfileLengthS = new ushort[noOfAlarms];
            _almTypeS = new byte[noOfAlarms];
            _almWeeklyProfileS = new bool[noOfAlarms];
            _almFixedThresholdS = new bool[noOfAlarms];
            
            // for each of the possible advanced profiles load it into an advanced profile class
            _advProfile = new GPS_Profile[noOfAlarms];
            for (int i = 0; i < noOfAlarms; i++)
            {
                // Blocks that would run past the body are skipped, and their array slots keep
                // default values.
                if (12 + (i + 1) * profileLength > tableBytes.Length)
                    break;

                _almStartAddS[i] = (ushort)((tableBytes[13 + i * profileLength] << 8) + tableBytes[12 + i * profileLength]);
                _almProfileLengthS[i] = (ushort)((tableBytes[15 + i * profileLength] << 8) + tableBytes[14 + i * profileLength]);
                _almTypeS[i] = tableBytes[16 + i * profileLength];
                _almWeeklyProfileS[i] = Convert.ToBoolean(tableBytes[20 + i * profileLength] + tableBytes[19 + i * profileLength] + tableBytes[18 + i * profileLength] + tableBytes[17 + i * profileLength]);
                _almFixedThresholdS[i] = Convert.ToBoolean(tableBytes[24 + i * profileLength] + tableBytes[23 + i * profileLength] + tableBytes[22 + i * profileLength] + tableBytes[21 + i * profileLength]);

                // Without BytesPerReading no readings can be sized, so the profile slot stays null
                // while the alarm header values are kept.
                if (BytesPerReading == 0)
                    continue;

                // Readings per profile is the integer quotient, for example 96 / 2 gives 48.
                int advProfileLength = EachProfileLength / BytesPerReading;

                _advProfile[i] = new GPS_Profile(BytesPerReading, advProfileLength, 'A', _almStartAddS[i]);

                // Profile data starts 13 bytes into each block, at the absolute offset 12 + 13 + i
                // * blockLength.
                _advProfile[i].AddTable(this, 25 + (profileLength * i));
            }
        }

        #region Public Properties

        public ushort[] AlmStartAdd
        {
            get { return _almStartAddS; }
        }

        public ushort[] AlmProfileLength
        {
            get { return _almProfileLengthS; }
        }

        public byte[] AlmType
        {
            get { return _almTypeS; }
        }

        public bool[] AlmWeeklyProfile
        {
            get { return _almWeeklyProfileS; }
        }

        public bool[] AlmFixedThreshold
        {
            get { return _almFixedThresholdS; }
        }

        public GPS_Profile[] AdvProfile
        {
            get { return _advProfile; }
        }

        #endregion
    }
}
