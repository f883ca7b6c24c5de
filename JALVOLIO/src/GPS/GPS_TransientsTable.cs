/*
 * Exposes transient settings as a TransientsSettings view, created once over this table with the
 * fixed value 0x0A00.
 */
using JALVOLIO.GPS.Types;

namespace JALVOLIO.GPS
{
    public class GPS_TransientsTable:GPS_Table
    {

        private TransientsSettings transientsSettings;

        public TransientsSettings TransientsSettings
        {
            get { return transientsSettings; }
        }

        internal GPS_TransientsTable(TableHeader header, byte[] tableBytes, long filePos) :
            base(header, tableBytes, filePos)
        {
            transientsSettings = new TransientsSettings(this, 0x0A00);

        }
    }
}
