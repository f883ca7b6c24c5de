/*
 * Holds a Cello6 alarm table as eight Channel records and converts between those records and the
 * table's body bytes. Setting TableBodyC6, either directly or through the SetupPacket setter,
 * parses the records. Reading TableBodyC6 serialises them back over the stored body.
 * RequestResponsePacket and SetupPacket wrap that body in a Cello6 packet with their own type
 * codes, and of the two only the setup packet gets a CRC appended.
 */
using System;
using System.Collections.Generic;
using System.IO;
using JALVOLIO.Cello6.Types;
using Tellano.Utils;

namespace JALVOLIO.Cello6
{
    /// <summary>
    /// Alarm table (strategy 0x0D): one 5-byte record for each of the eight channels, in channel
    /// order: the channel index (1-based), then the high and the low threshold as 2-byte raw
    /// counts per log period.
    /// </summary>
    public class C6_AlarmsTable : C6_Table, IC6_Packet
    {
        const int ChannelCount = 8;
        const int RecordLength = 5;

        FrameNumber frameNumber;

        public C6_AlarmsTable(TableHeader header, byte[] tableBytes, long filePos, int version) :
            base(header, tableBytes, filePos)
        {
            // Assigning through the property rather than the field parses the bytes into Channels
            // right away.
            TableBodyC6 = tableBytes;
            frameNumber = new FrameNumber();
        }

        /// <summary>All eight channels; channel n is Channels[n - 1].</summary>
        public List<Channel> Channels
        {
            get;
            private set;
        }

        protected override byte[] TableBodyC6
        {
            // The records are written over a copy of the stored body, so bytes after them stay.
            get
            {
                using (var stream = new MemoryStream())
                {
                    foreach (Channel channel in Channels)
                        channel.Write(stream);
                    byte[] records = stream.ToArray();
                    // The result is as long as the longer of the two. For example, 40 record bytes
                    // over a 44-byte body keep the body's last 4 bytes, and over a 30-byte body
                    // the result grows to 40.
                    byte[] bytes = new byte[Math.Max(TableBody.Length, records.Length)];
                    Array.Copy(TableBody, bytes, TableBody.Length);
                    Array.Copy(records, bytes, records.Length);
                    return bytes;
                }
            }

            // A record that the body is too short to hold reads as its channel with no thresholds.
            set
            {
                using (var stream = new MemoryStream(value))
                {
                    Channels = new List<Channel>();
                    // Each record needs five bytes. A 12-byte body parses channels 1 and 2,
                    // leaving 2 bytes, so channels 3 to 8 are built from i + 1 with zero
                    // thresholds.
                    for (int i = 0; i < ChannelCount; i++)
                        Channels.Add(stream.BytesRemaining() >= RecordLength ? new Channel(stream) : new Channel(i + 1));
                }
            }
        }

        public byte[] RequestResponsePacket
        {
            get
            {
                using (var stream = new MemoryStream())
                {
                    // This packet is written without a CRC, unlike SetupPacket.
                    stream.WriteC6Packet(RequestResponsePacketType, FrameNumber, TableBodyC6);
                    return stream.ToArray();
                }
            }
        }

        public ushort RequestResponsePacketType
        {
            get { return 0x8015; }
        }

        public byte[] SetupPacket
        {
            get
            {
                using (var stream = new MemoryStream())
                {
                    stream.WriteC6Packet(SetupPacketType, FrameNumber, TableBodyC6);
                    stream.AppendCRC();
                    return stream.ToArray();
                }
            }

            set
            {
                using (var stream = new MemoryStream(value))
                {
                    byte[] body = null;
                    // ReadC6Packet fills body through the ref argument. Assigning it replaces
                    // every channel.
                    stream.ReadC6Packet(ref body);
                    TableBodyC6 = body;
                }
            }
        }

        public ushort SetupPacketType
        {
            get { return 0x0014; }
        }

        public ushort FrameNumber
        {
            get { return frameNumber.Value; }
        }

        public C6_TableStrategy Strategy
        {
            get { return C6_TableStrategy.Alarms; }
        }

        public class Channel
        {
            public int Index { get; set; }
            public ushort HighThreshold { get; set; }
            public ushort LowThreshold { get; set; }

            public Channel(Stream stream)
            {
                // A parsed channel takes its index from the record's first byte, not from its
                // position in the list.
                Index = stream.ReadByte();
                HighThreshold = (ushort)stream.ReadVarULong(2);
                LowThreshold = (ushort)stream.ReadVarULong(2);
            }

            public Channel(int index)
            {
                Index = index;
            }

            public void Write(Stream stream)
            {
                // The index is cast to a byte, so only its low 8 bits are written.
                stream.WriteByte((byte)Index);
                stream.WriteVarULong(HighThreshold, 2);
                stream.WriteVarULong(LowThreshold, 2);
            }
        }
    }
}
