/*
 * A list of two-byte items stored most significant byte first, built on ByteArrayList by attaching
 * read and write handlers for that order. Writes through these handlers only change the bytes;
 * nothing is logged or marked edited.
 */
using System;
using Tellano.Utils;

namespace JALVOLIO.TELVOTRO.Types {
    public class BigEndianUshortList : ByteArrayList<ushort> {
        public BigEndianUshortList(byte[] bytes, int startOfObjects, int byteCount) :
            base(bytes, startOfObjects, byteCount, 2) {
            Initialise();
        }

        public BigEndianUshortList(byte[] bytes) : base(bytes, 2) {
            Initialise();
        }

        private void Initialise() {
            base.OnRead += new Read(ReadBigEndianUshort);
            base.OnWrite += new Write(WriteBigEndianUshort);
        }

        private ushort ReadBigEndianUshort(byte[] bytes, int pos) {
            // Bytes 0x12,0x34 are swapped to 0x34,0x12 before BitConverter, which yields 0x1234 on
            // a little-endian host.
            return BitConverter.ToUInt16(new byte[] { bytes[pos + 1], bytes[pos] }, 0);
        }

        private void WriteBigEndianUshort(byte[] bytes, int pos, ushort value) {
            bytes[pos] = (byte)((value & 0xFF00) >> 8);
            bytes[pos + 1] = (byte)(value & 0x00FF);
        }
    }
}
