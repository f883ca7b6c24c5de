/*
 * Abstract base shared by this logger family's table classes, passing construction straight to
 * TableBase.
 */
using JALVOLIO.Utils;

namespace JALVOLIO.TELVOTRO {
    public abstract class TELVOTRO_TableBase : TableBase {
        internal TELVOTRO_TableBase(TableHeader header, byte[] tableBytes, long filePos) :
            base(header, tableBytes, filePos) { }
    }
}
