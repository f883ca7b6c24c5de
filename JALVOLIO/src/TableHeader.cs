/*
 * Reads and writes the 7-byte header in front of each table. Bytes 0–1 hold the total length
 * (little-endian through BinaryWriter), byte 2 the edited flags, byte 3 the table number, bytes
 * 4–5 the content length with its high byte first, and byte 6 the strategy. A length of 0 marks
 * the end of the tables. Equality and hashing use only the table number.
 */
using System;
using System.IO;
using JALVOLIO.TELVOTRO.Types;
using JALVOLIO.GPS.Types;
using JALVOLIO.Cello6.Types;

namespace JALVOLIO
{
    public class TableHeader
    {
        private ushort tableLength;
        private ushort contentLength;
        private int tableEdited;
        private byte tableNumber;
        private byte tableStrategy;
        private bool extended = false;

        internal TableHeader(BinaryReader reader)
        {
            try
            {
                // At the end of the stream ReadBytes returns fewer than seven bytes, so parsing
                // throws; that failure, like any other here, surfaces as "Invalid Table".
                readHeadBytes(reader.ReadBytes(7));
            }
            catch
            {
                throw new Exception("Invalid Table");
            }
        }

        internal TableHeader(byte[] tableBytes)
        {
            if (tableBytes.Length >= 7)
            {
                // Only the first seven bytes are used; the rest of the buffer belongs to the table
                // body.
                readHeadBytes(tableBytes);
            }
            else
            {
                throw new Exception("Invalid Table");
            }
        }

        public TableHeader(byte strategy, byte number, ushort contentLength, ushort totalLength)
        {
            tableLength = totalLength;
            tableEdited = 0;
            tableNumber = number;
            this.contentLength = contentLength;
            tableStrategy = strategy;
        }
        
        private void readHeadBytes(byte[] headBytes)
        {
            tableLength = BitConverter.ToUInt16(headBytes, 0);
            // The zero written after the last table reads as a header of length 0, with number and
            // strategy set to 255 and the other fields left at 0.
            if (tableLength == 0)
            {
                tableStrategy = 255;
                tableNumber = 255;
            }
            else
            {
                tableEdited = headBytes[2];
                tableNumber = headBytes[3];
                contentLength = headBytes[5];
                // For example, byte 4 = 0x01 and byte 5 = 0x2C give a content length of 256 + 44 =
                // 300.
                contentLength += Convert.ToUInt16((headBytes[4] << 8));
                tableStrategy = headBytes[6];
            }
        }

        internal TableHeader(byte tableStrategy, byte tableNumber)
        {
            this.tableStrategy = tableStrategy;
            this.tableNumber = tableNumber;
            tableEdited = 0;
            contentLength = 4;
            tableLength = 5;
        }

        public void Write(BinaryWriter writer)
        {
            writer.Write(tableLength);
            // Only the low eight bits of the flags reach the file; 0x1FF is saved as 0xFF.
            writer.Write((byte)(tableEdited & 0xFF));
            writer.Write(tableNumber);
            writer.Write((byte)((contentLength & 0xFF00) >> 8));
            writer.Write((byte)(contentLength & 0xFF));
            writer.Write(tableStrategy);
        }

        public ushort TableLength
        {
            get
            {
                return tableLength;
            }
        }

        public ushort ContentLength
        {
            get { return contentLength; }
        }

        public byte TableNumber
        {
            get { return tableNumber; }
        }

        public byte TableStrategyByte
        {
            get { return tableStrategy; }
        }

        public TELVOTRO_TableStrategy TableStrategyTELVOTRO
        {
            get { return (TELVOTRO_TableStrategy)tableStrategy; }
        }

        public C6_TableStrategy TableStrategyC6
        {
            get { return (C6_TableStrategy)tableStrategy; }
        }

        public GPS_TableStrategy TableStrategyGPS
        {
            get { return (GPS_TableStrategy)tableStrategy; }
        }

        public int TableEdited
        {
            get { return tableEdited; }
            set { tableEdited = value; }
        }

        public bool Extended
        {
            get
            {
                return extended;
            }
        }
        
        internal void Extend(int byteCount)
        {
            extended = true;
            // Convert.ToUInt16 throws OverflowException when a result leaves 0–65535, for example
            // when 65530 is extended by 10.
            tableLength = Convert.ToUInt16(tableLength + byteCount);
            contentLength = Convert.ToUInt16(contentLength + byteCount);
        }

        public override bool Equals(object obj)
        {
            if (obj != null && obj is TableHeader)
            {
                var other = obj as TableHeader;
                // Two headers with the same table number count as equal even if every other field
                // differs.
                return this.tableNumber == other.tableNumber;
            }
            return false;
        }
        
        public override int GetHashCode()
        {
            return tableNumber.GetHashCode();
        }
    }
}
