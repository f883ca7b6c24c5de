/*
 * Gives named access to flag bits, a counter and a timestamp at fixed byte offsets in the SMS
 * status table, through a TableByteEditor bound to this table. Three update flags in byte 16 can
 * also be set; the other members are read-only.
 */
using System;
using JALVOLIO;
using JALVOLIO.Utils;

namespace JALVOLIO.GPS
{
    public class GPS_CelloSMSTable : GPS_Table
    {
        TableByteEditor reader;

        public GPS_CelloSMSTable(TableHeader header, byte[] tableBytes, long filePos) :
            base(header, tableBytes, filePos)
        {
            reader = new TableByteEditor(this);
        }

        #region Changed received

        /// <summary>
        /// Bits 0 to 2 of byte 0 are read as separate flags.
        /// </summary>
        public bool Param1ReceivedOK { get { return reader.GetBool(0, 0); } }
        public bool Param2ReceivedOK { get { return reader.GetBool(0, 1); } }
        public bool ChangeProposed { get { return reader.GetBool(0, 2); } }
        public byte NotepadReceivedOK { get { return reader.GetByte(1, 0, 255); } }
        public UInt32 NotepadLines
        {
            get
            {
                // Bytes 2 to 5 form a big-endian number with byte 2 most significant: 00 00 01 02
                // gives 258.
                return (UInt32)reader.GetByte(5, 0, 255)
                    + ((UInt32)reader.GetByte(4, 0, 255) << 8)
                    + ((UInt32)reader.GetByte(3, 0, 255) << 16)
                    + ((UInt32)reader.GetByte(2, 0, 255) << 24);
            }
        }
        public DateTime ChangeProposalTimeout
        {
            get
            {
                // Bytes 6 to 11 are taken as the year after 2000, month, day, hour, minute and
                // second. Out-of-range values, including an all-zero field, make DateTime throw.
                return new DateTime(2000 + reader.GetByte(6, 0, 255),
                        reader.GetByte(7, 0, 255),
                        reader.GetByte(8, 0, 255),
                        reader.GetByte(9, 0, 255),
                        reader.GetByte(10, 0, 255),
                        reader.GetByte(11, 0, 255));
            }
        }

        /// <summary>
        /// Bits 0 to 2 of byte 16 are the only writable flags; bits 3 to 6 are exposed read-only.
        /// </summary>
        public bool MemUpdateParam1 { get { return reader.GetBool(16, 0); } set { reader.SetBool(16, 0, value); } }
        public bool MemUpdateParam2 { get { return reader.GetBool(16, 1); } set { reader.SetBool(16, 1, value); } }
        public bool MemUpdateParam3 { get { return reader.GetBool(16, 2); } set { reader.SetBool(16, 2, value); } }
        public bool DialInUpdate { get { return reader.GetBool(16, 3); } }
        public bool DataSendRegUpdate { get { return reader.GetBool(16, 4); } }
        public bool StartStopRequired { get { return reader.GetBool(16, 5); } }
        public bool NotepadUpdate { get { return reader.GetBool(16, 6); } }

        #endregion
    }
}
