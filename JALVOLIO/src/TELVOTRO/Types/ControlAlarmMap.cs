/*
 * Presents one byte of a table body as seven control alarm flags, bits 0 to 6. Each setter changes
 * the byte in place and logs the full byte with the bit's mask and CHANGE_BITS or CLEAR_BITS
 * through LastWrite. It also marks the table edited. Unlike AnalogAlarmMap it keeps no snapshot,
 * so it offers no change test.
 */
using System;

namespace JALVOLIO.TELVOTRO.Types {
    public class ControlAlarmMap {
        private TableBase table;
        private int bytePos = -1;

        public ControlAlarmMap(TableBase table, int bytePos) {
            this.table = table;
            this.bytePos = bytePos;
        }

        public bool ControlHighFailed {
            get { return getBit(0); }
            set { updateBit(0, value); }
        }

        public bool ControlLowFailed {
            get { return getBit(1); }
            set { updateBit(1, value); }
        }

        public bool ControlHighRegained {
            get { return getBit(2); }
            set { updateBit(2, value); }
        }

        public bool ControlLowRegained {
            get { return getBit(3); }
            set { updateBit(3, value); }
        }

        public bool ControlHighFailing {
            get { return getBit(4); }
            set { updateBit(4, value); }
        }

        public bool ControlLowFailing {
            get { return getBit(5); }
            set { updateBit(5, value); }
        }

        public bool InferredLowAlarm {
            get { return getBit(6); }
            set { updateBit(6, value); }
        }

        private bool getBit(int bit) {
            byte b = Convert.ToByte(1 << bit);
            return (table.TableBody[bytePos] & b) > 0;
        }

        /// <summary>
        /// Setting bit 6 uses mask 0x40: 0x01 becomes 0x41 and is logged with CHANGE_BITS, and
        /// clearing it again uses 0xBF.
        /// </summary>
        private void updateBit(int bit, bool setBit) {
            Tellano.RemoteUpdateType remoteStatus = Tellano.RemoteUpdateType.CHANGE_BITS;
            byte mask = Convert.ToByte(1 << bit);
            if(setBit) {
                table.TableBody[bytePos] |= mask;
            } else {
                remoteStatus = Tellano.RemoteUpdateType.CLEAR_BITS;
                byte bitMask = Convert.ToByte((~mask) & 0xFF);
                table.TableBody[bytePos] &= bitMask;
            }
            table.LastWrite.StorMemoryChanged(Convert.ToUInt16(bytePos), new byte[] { table.TableBody[bytePos] }, mask, remoteStatus);
            table.Header.TableEdited |= LGRHeader.EditedFlags.TableEdited;
        }
    }
}
