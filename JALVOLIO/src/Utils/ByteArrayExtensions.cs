using System;

namespace JALVOLIO.Utils
{
    public static class ByteArrayExtensions
    {
        /// <summary>
        /// Writes value at pos in machine byte order, as BitConverter reads it back, and returns
        /// the two bytes written.
        /// </summary>
        public static byte[] WriteUInt16(byte[] bytes, int pos, ushort value)
        {
            byte[] written = BitConverter.GetBytes(value);
            Array.Copy(written, 0, bytes, pos, 2);
            return written;
        }
    }
}
