/*
 * Exposes a ModuloPressureControl view, created once over this table with the fixed value 0xFA00
 * and returned by ReguloSettings.
 */
using JALVOLIO.GPS.Types;

namespace JALVOLIO.GPS
{
    public class GPS_ModuloProfiles:GPS_Table
    {
        private ModuloPressureControl reguloControlPressure;

        public ModuloPressureControl ReguloSettings
        {
            get { return reguloControlPressure; }
        }

        internal GPS_ModuloProfiles(TableHeader header, byte[] tableBytes, long filePos) :
            base(header, tableBytes, filePos)
        {
            reguloControlPressure = new ModuloPressureControl(this, 0xFA00);
        }
    }
}
