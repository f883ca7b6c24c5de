/*
 * Wraps one digital-output table read from a logger file and exposes its body as four
 * DigitalOutput views, each built on this same table with a fixed index from 0 to 3.
 */
using JALVOLIO.TELVOTRO.Types;

namespace JALVOLIO.TELVOTRO {
    public class TELVOTRO_DigitalOutputTable : TELVOTRO_TableBase {
        public DigitalOutput DigitalOutput1 { get; private set; }
        public DigitalOutput DigitalOutput2 { get; private set; }
        public DigitalOutput DigitalOutput3 { get; private set; }
        public DigitalOutput DigitalOutput4 { get; private set; }

        public TELVOTRO_DigitalOutputTable(TableHeader header, byte[] tableBytes, long filePos) :
            base(header, tableBytes, filePos) {
            // Index n selects the bit 1 << n within the shared table bytes, so output 1 uses mask
            // 0x01 and output 4 uses mask 0x08.
            DigitalOutput1 = new DigitalOutput(this, 0);
            DigitalOutput2 = new DigitalOutput(this, 1);
            DigitalOutput3 = new DigitalOutput(this, 2);
            DigitalOutput4 = new DigitalOutput(this, 3);
        }
    }
}
