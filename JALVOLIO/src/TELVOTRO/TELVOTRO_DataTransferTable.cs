/*
 * Wraps the whole table byte array as a list of big-endian 16-bit equipment identifiers, built
 * once when the table is constructed.
 */
namespace JALVOLIO.TELVOTRO
{
    public class TELVOTRO_DataTransferTable : TELVOTRO_TableBase
    {
        public Types.BigEndianUshortList EquipmentIDList { get; private set; }

        public TELVOTRO_DataTransferTable(TableHeader header, byte[] tableBytes, long filePos)
            : base(header, tableBytes, filePos)
        {
            this.EquipmentIDList = new Types.BigEndianUshortList(tableBytes);
        }
    }
}
