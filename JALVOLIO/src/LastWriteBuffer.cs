/*
 * Records the most recent write into a table's memory: the address, the bytes written, a bit mask
 * and the kind of update. Each record raises OnMemoryWrite for any subscribers, and Copy gives a
 * detached snapshot.
 */
using Tellano;

namespace JALVOLIO
{
    public class LastWriteBuffer
    {
        public LastWriteBuffer()
        {
            WriteType = RemoteUpdateType.Unknown;
        }

        public delegate void OnMemoryChanged(LastWriteBuffer WriteBuffer);

        public event OnMemoryChanged OnMemoryWrite;

        public ushort Location { get; private set; }

        public byte[] Written { get; private set; }

        public byte Mask { get; private set; }

        public bool Modified { get; private set; }

        public RemoteUpdateType WriteType { get; private set; }

        public void StorMemoryChanged(ushort location, byte[] newValue, byte mask = 0xff, RemoteUpdateType writeType = RemoteUpdateType.None)
        {
            Modified = true;
            Location = location;
            // Keeps the caller's array itself, so later changes to that array show through
            // Written.
            Written = newValue;
            Mask = mask;
            WriteType = writeType;
            if (OnMemoryWrite != null)
            {
                OnMemoryWrite(this);
            }
        }

        /// <summary>
        /// Deep-copies the bytes into a new buffer that has no subscribers. Call it only after a
        /// write has been stored, since Written starts out null.
        /// </summary>
        internal LastWriteBuffer Copy()
        {
            var writeBuffer = new LastWriteBuffer();
            var value = new byte[Written.Length];
            System.Array.Copy(Written, value, Written.Length);
            writeBuffer.StorMemoryChanged(Location, value, Mask, WriteType);
            return writeBuffer;
        }
    }
}
