/*
 * Builds a table from stored table bytes, then passes the setup packet to its SetupPacket setter,
 * which for the tables shown here reparses the table body from the packet.
 */
using System.IO;

namespace JALVOLIO.Cello6
{
    public class C6_PacketFactory
    {
        C6_TableFactory Factory;

        public C6_PacketFactory()
        {
            Factory = new C6_TableFactory();
        }

        public TableBase Build(byte[] tableBytes, byte[] packetBytes)
        {
            BinaryReader reader = new BinaryReader(new MemoryStream(tableBytes));

            var table = Factory.CreateTable(reader);

            (table as IC6_Packet).SetupPacket = packetBytes;

            return table;
        }
    }
}
