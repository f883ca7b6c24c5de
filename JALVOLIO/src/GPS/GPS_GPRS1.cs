using JALVOLIO.GPS.Types;

namespace JALVOLIO.GPS
{
    /// <summary>
    /// First part of the APN settings. The 0x03c0 base is the offset handed to the setup reader for
    /// this table.
    /// </summary>
    public class GPS_GPRS1 : GPS_Table
    {
        private NewlogGprsSetup1 apn;

        /// <summary>
        /// returns the partial apn settings contained in the logger
        /// </summary>
        public NewlogGprsSetup1 APN
        {
            get
            {
                return apn;
            }
        }

        /// <summary>
        /// Here the APN reader is built over this table's own bytes.
        /// </summary>
        internal GPS_GPRS1(TableHeader header, byte[] tableBytes, long filePos)
            : base(header,tableBytes, filePos)
        {
            apn = new NewlogGprsSetup1(this, 0x03c0);
        }
    }
}
