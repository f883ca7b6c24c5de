/*
 * Base for every table: its header, its body bytes and the file offset it was read from. Writing
 * emits the header, then the body, then 0xFF filler up to TableLength. Changing the body size
 * always adjusts the header lengths as well and marks the header extended, which is what makes
 * LGRFile.Save rewrite the whole file.
 */
using System.IO;

namespace JALVOLIO
{
    public abstract class TableBase
    {
        private TableHeader header;

        private byte[] tableBytes;

        /// <summary>
        /// File offset of the table's header; UpdateFile writes the table back there.
        /// </summary>
        protected long filePos;

        private LastWriteBuffer lastWrite = new LastWriteBuffer();

        public TableBase(TableHeader header, byte[] tableBytes, long filePos)
        {
            this.header = header;
            this.tableBytes = tableBytes;
            this.filePos = filePos;
        }

        public TableHeader Header
        {
            get
            {
                return header;
            }
        }

        internal byte[] TableBody
        {
            get
            {
                return tableBytes;
            }
        }

        public long FilePos
        {
            get
            {
                return filePos;
            }
        }

        internal LastWriteBuffer LastWrite
        {
            get
            {
                return lastWrite;
            }
        }

        public LastWriteBuffer LastWriteCopy
        {
            get
            {
                // Fails if nothing has been written yet, since the buffer's Written is still null.
                return lastWrite.Copy();
            }
        }

        /// <summary>
        /// Returns the old length, which is the index of the first new zero byte. For example, a
        /// 100-byte body extended by 20 returns 100 and becomes 120 bytes, and both header lengths
        /// grow by 20.
        /// </summary>
        protected internal int Extend(int extraBytes)
        {
            int curLen = tableBytes.Length;
            var newArray = new byte[curLen + extraBytes];
            System.Array.Copy(tableBytes, newArray, tableBytes.Length);
            tableBytes = newArray;
            header.Extend(extraBytes);
            return curLen;
        }

        protected internal void UpdateTableBody(byte[] tableBody)
        {
            // The difference may be negative: swapping 100 bytes for 90 shrinks both header
            // lengths by 10 and still marks the header extended.
            Header.Extend(tableBody.Length - tableBytes.Length);
            tableBytes = tableBody;
        }

        internal void UpdateFile(string FileName, FileStream fileStream)
        {
            FileStream saveStream = null;
            bool tempFile = false;
            try
            {
                // Opens the file itself and closes it afterwards. If that fails, it falls back to
                // the caller's stream and leaves it open.
                saveStream = new FileStream(FileName, FileMode.Open, FileAccess.ReadWrite, FileShare.None);
                tempFile = true;
            }
            catch
            {
                saveStream = fileStream;
                saveStream.Position = 0;
            }

            saveStream.Position = FilePos;
            var writer = new BinaryWriter(saveStream);

            Write(writer);
            if (tempFile) saveStream.Close();
        }

        internal void Write(BinaryWriter writer)
        {
            var startAddress = writer.BaseStream.Position;
            Header.Write(writer);


            writer.Write(tableBytes);
            // Pads with 0xFF until TableLength bytes, header included, have been written. For
            // example, TableLength 20 with a 7-byte header and a 10-byte body adds three 0xFF
            // bytes. A longer body gets no padding and is not cut.
            while ((writer.BaseStream.Position - startAddress < Header.TableLength))
            {
                writer.Write((byte)0xFF);
            }
        }

        public byte[] Bytes
        {
            get
            {
                // Serializes to memory, so the result never depends on a file.
                var ms = new MemoryStream();
                var writer = new BinaryWriter(ms);
                Write(writer);
                return ms.ToArray();
            }
        }

    }


}
