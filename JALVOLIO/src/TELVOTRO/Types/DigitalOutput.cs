/*
 * Binds one digital output to a digital-output table by index and single-bit mask, and creates a
 * DigitalOutputEnumerator for the same table and index.
 */
using System;
using Tellano.Utils;

namespace JALVOLIO.TELVOTRO.Types {
    public partial class DigitalOutput {
        private TELVOTRO_DigitalOutputTable table;
        private int outputIndex;
        private byte indexMask;

        public DigitalOutput(TELVOTRO_DigitalOutputTable table, int outputIndex) {
            enumerator = new DigitalOutputEnumerator(table, outputIndex);
            this.table = table;
            this.outputIndex = outputIndex;
            // Indexes 0 to 7 give masks 0x01 to 0x80; index 8 or more overflows and throws.
            indexMask = Convert.ToByte(1 << outputIndex);
        }
    }
}
