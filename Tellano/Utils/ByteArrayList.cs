namespace Tellano.Utils
{
    /// <summary>
    /// A fixed-size list of items kept in a byte array: item i lies at start + i * itemSize. How an
    /// item is read from and written to its bytes is left to the OnRead and OnWrite handlers.
    /// </summary>
    public class ByteArrayList<T>
    {
        public delegate T Read(byte[] bytes, int pos);

        public delegate void Write(byte[] bytes, int pos, T item);

        public event Read OnRead;

        public event Write OnWrite;

        readonly byte[] bytes;
        readonly int start;
        readonly int itemSize;

        public ByteArrayList(byte[] bytes, int start, int byteCount, int itemSize)
        {
            this.bytes = bytes;
            this.start = start;
            this.itemSize = itemSize;
            Count = byteCount / itemSize;
        }

        public ByteArrayList(byte[] bytes, int itemSize) : this(bytes, 0, bytes.Length, itemSize)
        {
        }

        public int Count { get; private set; }

        public T this[int index]
        {
            get { return OnRead(bytes, start + index * itemSize); }
            set { OnWrite(bytes, start + index * itemSize, value); }
        }
    }
}
