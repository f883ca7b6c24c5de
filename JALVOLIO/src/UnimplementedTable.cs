/*
 * Table kept as raw header and body with no typed fields, so it is written back unchanged.
 */
namespace JALVOLIO
{
    public class UnimplementedTable : TableBase
    {
        internal UnimplementedTable(TableHeader header, byte[] tableBytes, long filePos) : base(header, tableBytes, filePos)
        {

        }

    }
}
