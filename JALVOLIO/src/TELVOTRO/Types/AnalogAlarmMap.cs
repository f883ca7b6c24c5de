/*
 * Presents one byte of a table body as six alarm flags, bits 0 to 5. Reads test the live byte.
 * Each setter changes the byte in place and records the change through LastWrite with the bit's
 * mask and CHANGE_BITS or CLEAR_BITS, then marks the table edited. HasChanged compares the byte
 * with a snapshot taken at construction or at the last ClearHasChanged call.
 */
using System;

namespace JALVOLIO.TELVOTRO.Types {
    public class AnalogAlarmMap {
        private TableBase table;
        private byte initialValue;
        private int bytePos = -1;

        public AnalogAlarmMap(TableBase table, int bytePos) {
            this.table = table;
            this.bytePos = bytePos;
            // The snapshot is taken from the body as it is when the map is built.
            initialValue = table.TableBody[bytePos];
        }

        public bool AlarmHigh {
            get { return getBit(0); }
            set { updateBit(0, value); }
        }

        public bool AlarmLow {
            get { return getBit(1); }
            set { updateBit(1, value); }
        }

        public bool NormalAfterHigh {
            get { return getBit(2); }
            set { updateBit(2, value); }
        }

        public bool NormalAfterLow {
            get { return getBit(3); }
            set { updateBit(3, value); }
        }

        public bool CurrentlyHigh {
            get { return getBit(4); }
            set { updateBit(4, value); }
        }

        public bool CurrentlyLow {
            get { return getBit(5); }
            set { updateBit(5, value); }
        }

        private bool getBit(int bit) {
            byte b = Convert.ToByte(1 << bit);
            return (table.TableBody[bytePos] & b) > 0;
        }

        /// <summary>
        /// Clearing bit 2 on 0x07 uses mask 0x04 and its complement 0xFB, leaving 0x03; the whole
        /// byte, the mask 0x04 and CLEAR_BITS are then logged.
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

        public bool HasChanged {
            get { return initialValue != table.TableBody[bytePos]; }
        }

        public void ClearHasChanged() {
            initialValue = table.TableBody[bytePos];
        }
    }
}
