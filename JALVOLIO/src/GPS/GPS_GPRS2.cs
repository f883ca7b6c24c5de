using JALVOLIO.GPS.Types;

namespace JALVOLIO.GPS
{
    /// <summary>
    /// Second part of the APN settings. The 0x0410 base continues on from the first part.
    /// </summary>
    public class GPS_GPRS2 : GPS_Table
    {
        private NewlogGprsSetup2 apn;

        /// <summary>
        /// returns the remainder of the apn settings contained in the logger
        /// </summary>
        public NewlogGprsSetup2 APN
        {
            get
            {
                return apn;
            }
        }
        internal GPS_GPRS2(TableHeader header, byte[] tableBytes, long filePos)
            : base(header,tableBytes,filePos)
        {
            apn = new NewlogGprsSetup2(this, 0x0410);
        }
    }
}
