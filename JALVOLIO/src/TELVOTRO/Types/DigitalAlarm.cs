/*
 * Views one alarm, numbered by alarmIndex, inside a digital alarm table. All alarms share status
 * bytes 14 to 18, one bit each. Each alarm also has two five-byte timestamps and a slice of a
 * 313-byte block at the end of the body. That block holds a status byte, eight set codes, eight
 * clear codes, and three sets of names. Writable flags and codes are changed in place, logged
 * through LastWrite and marked edited. The three writable flags also keep a snapshot so callers
 * can ask whether they changed.
 */
using System;
using Tellano.Utils;

namespace JALVOLIO.TELVOTRO.Types {
    public class DigitalAlarm {
        private TELVOTRO_DigitalAlarmTable table;
        private int alarmIndex;
        private byte indexMask;
        /// <summary>
        /// Name widths; eight names of each kind fill 120, 80 and 80 bytes of the trailing block.
        /// </summary>
        const int MAXDIGNAM = 15;
        const int MAXDIGSET = 10;
        const int MAXDIGCLR = 10;
        /// <summary>
        /// 1 status byte + 16 set-code bytes + 16 clear-code bytes + 120 + 80 + 80 name bytes =
        /// 313.
        /// </summary>
        const int techStrucLen = 313;
        int techStrucStart;
        bool initialActive;
        bool initialDialoutAlarm;
        bool initialDialoutClear;

        public DigitalAlarm(TELVOTRO_DigitalAlarmTable table, int alarmIndex) {
            // The trailing block is located from the end of the body, so it stays in place
            // whatever precedes it.
            techStrucStart = table.TableBody.Length - techStrucLen;
            this.alarmIndex = alarmIndex;
            this.table = table;
            // alarmIndex 0 to 7 gives masks 0x01 to 0x80; index 8 or more overflows the byte and
            // throws.
            this.indexMask = Convert.ToByte(1 << alarmIndex);
            // Snapshots of the three writable bits that the *Changed properties compare against.
            initialActive = (table.TableBody[16] & indexMask) > 0;
            initialDialoutAlarm = (table.TableBody[17] & indexMask) > 0;
            initialDialoutClear = (table.TableBody[18] & indexMask) > 0;
        }

        public bool LiveStatus {
            get { return (table.TableBody[14] & indexMask) > 0; }
        }

        public bool LachedStatus {
            get { return (table.TableBody[15] & indexMask) > 0; }
        }

        public bool Active {
            get { return (table.TableBody[16] & indexMask) > 0; }
            set { updateBit(16, value); }
        }

        public bool DialoutOnAlarm {
            get { return (table.TableBody[17] & indexMask) > 0; }
            set { updateBit(17, value); }
        }

        public bool DialoutOnClear {
            get { return (table.TableBody[18] & indexMask) > 0; }
            set { updateBit(18, value); }
        }

        /// <summary>
        /// tablePos is one of the shared bytes 16, 17 or 18; the other alarms' bits in that byte
        /// are kept, and the mask sent with the log names this alarm's bit.
        /// </summary>
        private void updateBit(int tablePos, bool setBit) {
            Tellano.RemoteUpdateType remoteStatus = Tellano.RemoteUpdateType.CHANGE_BITS;
            if(setBit) {
                table.TableBody[tablePos] |= indexMask;
            } else {
                remoteStatus = Tellano.RemoteUpdateType.CLEAR_BITS;
                byte bitMask = Convert.ToByte((~indexMask) & 0xFF);
                table.TableBody[tablePos] &= bitMask;
            }
            table.LastWrite.StorMemoryChanged(Convert.ToUInt16(tablePos), new byte[] { table.TableBody[tablePos] }, indexMask, remoteStatus);
            table.Header.TableEdited |= LGRHeader.EditedFlags.TableEdited;
        }

        public DateTime FirstInTime {
            get {
                // Five bytes per alarm starting at 19: minute, hour, day, month, year after 2000,
                // with seconds always 0; alarm 2 uses bytes 29 to 33, and an impossible date
                // returns MinValue.
                int pos = 19 + (alarmIndex * 5);
                try {
                    return new DateTime(
                            2000 + table.TableBody[pos + 4],
                            table.TableBody[pos + 3],
                            table.TableBody[pos + 2],
                            table.TableBody[pos + 1],
                            table.TableBody[pos],
                            0);
                } catch {
                    return DateTime.MinValue;
                }
            }
        }

        public DateTime LastInTime {
            get {
                // Same five-byte layout as FirstInTime, in a second run that starts right after
                // the eight first-in entries.
                int pos = 59 + (alarmIndex * 5);
                try {
                    return new DateTime(
                            2000 + table.TableBody[pos + 4],
                            table.TableBody[pos + 3],
                            table.TableBody[pos + 2],
                            table.TableBody[pos + 1],
                            table.TableBody[pos],
                            0);
                } catch {
                    return DateTime.MinValue;
                }
            }
        }

        public bool Status {
            // Reads this alarm's bit in the first byte of the trailing block.
            get { return (table.TableBody[techStrucStart] & indexMask) > 0; }
        }

        public ushort SetAlarmActionCode {
            get {
                // Alarm 3 reads the two bytes at techStrucStart + 7; the getter uses
                // BitConverter's host byte order.
                var i = techStrucStart + 1 + (alarmIndex * 2);
                return BitConverter.ToUInt16(table.TableBody, i);
            }
            set {
                var i = techStrucStart + 1 + (alarmIndex * 2);
                var bytes = Utils.ByteArrayExtensions.WriteUInt16(table.TableBody, i, value);
                // Logged at the code's offset with the bytes WriteUInt16 returns and this alarm's
                // bit mask.
                table.LastWrite.StorMemoryChanged(Convert.ToUInt16(i), bytes, indexMask);
                table.Header.TableEdited |= LGRHeader.EditedFlags.TableEdited;
            }
        }

        public ushort ClearAlarmActionCode {
            get {
                // Clear codes follow the 16 bytes of set codes, so alarm 0's clear code starts at
                // techStrucStart + 17.
                var i = techStrucStart + 1 + 16 + (alarmIndex * 2);
                return BitConverter.ToUInt16(table.TableBody, i);
            }
            set {
                var i = techStrucStart + 1 + 16 + (alarmIndex * 2);
                var bytes = Utils.ByteArrayExtensions.WriteUInt16(table.TableBody, i, value);
                table.LastWrite.StorMemoryChanged(Convert.ToUInt16(i), bytes, indexMask);
                table.Header.TableEdited |= LGRHeader.EditedFlags.TableEdited;
            }
        }

        public string InputName {
            // Names start after the status byte and both code arrays, at 15 bytes each.
            get { return table.TableBody.ReadCharArray(techStrucStart + 1 + 32 + (alarmIndex * MAXDIGNAM), MAXDIGNAM); }
        }

        public string StateSetName {
            // Set-state names follow the 120 bytes of input names, at 10 bytes each.
            get { return table.TableBody.ReadCharArray(techStrucStart + 1 + 32 + 120 + (alarmIndex * MAXDIGSET), MAXDIGSET); }
        }

        public string StateClearName {
            // Clear-state names follow the 80 bytes of set-state names, also 10 bytes each.
            get { return table.TableBody.ReadCharArray(techStrucStart + 1 + 32 + 120 + 80 + (alarmIndex * MAXDIGCLR), MAXDIGCLR); }
        }

        public bool ActiveChanged {
            // True when the live bit differs from the snapshot; setting a bit and then restoring
            // it reads as unchanged.
            get { return initialActive != ((table.TableBody[16] & indexMask) > 0); }
        }

        public void ClearActiveChanged() {
            initialActive = (table.TableBody[16] & indexMask) > 0;
        }

        public bool DialoutAlarmChanged {
            get { return initialDialoutAlarm != ((table.TableBody[17] & indexMask) > 0); }
        }

        public void ClearDialoutAlarmChanged() {
            initialDialoutAlarm = (table.TableBody[17] & indexMask) > 0;
        }

        public bool DialoutClearChanged {
            get { return initialDialoutClear != ((table.TableBody[18] & indexMask) > 0); }
        }

        public void ClearDialoutClearChanged() {
            initialDialoutClear = (table.TableBody[18] & indexMask) > 0;
        }
    }
}
