/*
 * Abstract TableBase subtype for GPS tables; its constructor hands header, bytes and position
 * straight to TableBase.
 */
using JALVOLIO.GPS.Types;

namespace JALVOLIO.GPS
{
    public abstract class GPS_Table : TableBase
    {
        internal GPS_Table(TableHeader header, byte[] tableBytes, long filePos)
            : base(header, tableBytes, filePos)
        {
        }
    }
}
