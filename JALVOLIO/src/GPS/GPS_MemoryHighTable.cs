/*
 * Exposes the high-memory Regulo settings as a ReguloSettingsHigh view, created once over this
 * table with the fixed value 0xFD00.
 */
using JALVOLIO.GPS.Types;

namespace JALVOLIO.GPS
{
    public class GPS_MemoryHighTable : GPS_Table
    {

        private ReguloSettingsHigh reguloSettingsHigh;

        public ReguloSettingsHigh ReguloSettings
        {
            get { return reguloSettingsHigh; }
        }

        internal GPS_MemoryHighTable(TableHeader header, byte[] tableBytes, long filePos) :
            base(header, tableBytes, filePos)
        {
            reguloSettingsHigh = new ReguloSettingsHigh(this, 0xFD00);

        }

    }
}
