/*
 * Decodes the 7-byte header at the start of a profile table body, which holds the profile type
 * character, status flag bits, a bank byte, and a start address and length stored low byte first.
 * It then builds a GPS_Profile and attaches this table as its data source, with readings starting
 * at byte 7. GPS_LGR.Add_GPS_AlarmProfileTable writes this same layout when it creates a new
 * table.
 */
using JALVOLIO.Utils;
using System;

namespace JALVOLIO.GPS
{
    public class GPS_ProfileTable : GPS_Table
    {
        char profileType;
        bool incomplete;
        bool edited;
        bool notSent;
        bool notAcknowledged;
        bool failedAcknowledged;
        byte bank;
        ushort start;
        ushort length;
        GPS_Profile profile;

        /// <summary>
        /// The physical location of the profile on the device by table number
        /// </summary>
        public ushort Location
        {
            get
            {
                return start;
            }
        }

        /// <summary>
        /// Returns an empty, or filled GPS_Profile
        /// </summary>
        public GPS_Profile Profile
        {
            get
            {
                return profile;
            }
        }

        internal GPS_ProfileTable(TableHeader header, byte[] tableBytes, long filePos)
            : base(header, tableBytes, filePos)
        {
            profileType = (char)tableBytes[0];
            // Byte 1 is a bit set: bit 0 incomplete, bit 1 edited, bit 2 not sent, bit 3 not
            // acknowledged and bit 4 failed acknowledgement.
            incomplete = ((tableBytes[1] & 0x01) > 0);
            edited = ((tableBytes[1] & 0x02) > 0);
            notSent = ((tableBytes[1] & 0x04) > 0);
            notAcknowledged = ((tableBytes[1] & 0x08) > 0);
            failedAcknowledged = ((tableBytes[1] & 0x10) > 0);
            bank = tableBytes[2];
            // Low byte first, so bytes 3 = 0x10 and 4 = 0x02 give start 0x0210.
            start = Convert.ToUInt16((tableBytes[4] << 8) + tableBytes[3]);
            length = Convert.ToUInt16((tableBytes[6] << 8) + tableBytes[5]);
            profile = new GPS_Profile(1, length, profileType, start);
            // The readings follow the 7-byte header, so the profile reads them from byte 7 onward.
            profile.AddTable(this, 7);
        }
    }
}
