/*
 * Models the thresholds table as a list of channels, each a one-byte index followed by a
 * three-byte high and a three-byte low threshold. The stored body is parsed into Channels on
 * construction or when a setup packet is assigned; TableBodyC6 writes the channels back over a
 * copy of the stored body for Commit and the request-response packet, while SetupPacket sends only
 * the channel bytes.
 */
using System.Collections.Generic;
using System.IO;
using JALVOLIO.Cello6.Types;
using JALVOLIO.Utils;
using System.Linq;
using Tellano.Utils;
using System;

namespace JALVOLIO.Cello6
{
    public class C6_ThresholdsTable : C6_Table, IC6_Packet
    {
        FrameNumber frameNumber;

        public C6_ThresholdsTable(TableHeader header, byte[] tableBytes, long filePos) :
            base(header, tableBytes, filePos) {
                // Fills Channels from the stored bytes before anything reads them; without this
                // Channels stays null and every member that enumerates it would throw.
                TableBodyC6 = tableBytes;

            frameNumber = new FrameNumber();
        }
        
        public C6_ThresholdsTable(C6_ThresholdsTable thresholds) :
            this(thresholds.Header, (byte[])thresholds.TableBody.Clone(), thresholds.FilePos) {}

        #region Properties

        public List<Channel> Channels
        {
            get;
            private set;
        }
        
        #endregion

        #region Packet processing

        protected override byte[] TableBodyC6
        {
            get
            {
                using (MemoryStream stream = new MemoryStream())
                {
                    foreach (Channel channel in Channels)
                        channel.Write(stream);

                    // The result keeps the stored body's length: channel bytes overwrite its start
                    // and later bytes stay as stored. With a 56-byte body and two channels, the
                    // first 14 bytes are rewritten and the other 42 are kept.
                    byte[] bytes = new byte[TableBody.Length];
                    Array.Copy(TableBody, bytes, TableBody.Length);

                    byte[] channelByte = stream.ToArray();

                    Array.Copy(channelByte, bytes, channelByte.Length);

                    return bytes;
                }
            }

            set
            {
                using (var ms = new MemoryStream(value))
                {
                    Channels = new List<Channel>();
                    // At most eight 7-byte entries are read. Reading stops at the first index of
                    // 0, and once fewer than 7 bytes remain the remaining passes read nothing.
                    for (int i = 0; i < 8; i++)
                    {
                        if (ms.BytesRemaining() >= 7)
                        {
                            Channel channel = new Channel(ms);

                            if (channel.Index <= 0)
                                break;

                            Channels.Add(channel);
                        }
                    }
                }
            }
        }
        
        public byte[] RequestResponsePacket
        {
            get
            {
                using (var stream = new MemoryStream())
                {
                    stream.WriteC6Packet(RequestResponsePacketType, FrameNumber, TableBodyC6);

                    return stream.ToArray();
                }
            }
        }

        public ushort RequestResponsePacketType
        {
            get { return 0x8017; }
        }
        
        public byte[] SetupPacket
        {
            get
            {
                MemoryStream stream = new MemoryStream();

                foreach (Channel channel in Channels)
                {
                    // Channels with an index of 0 or less are left out of the setup packet.
                    if (channel.Index > 0)
                        channel.Write(stream);
                }

                byte[] tableBytes = stream.ToArray();

                // The packet is written from the start of the same stream, over the channel bytes
                // it was built from; tableBytes already holds a copy of them.
                stream.Position = 0;

                stream.WriteC6Packet(SetupPacketType, FrameNumber, tableBytes);
                stream.AppendCRC();
                
                return stream.ToArray();
            }

            set
            {
                using (var stream = new MemoryStream(value))
                {
                    byte[] body = null;

                    stream.ReadC6Packet(ref body);

                    TableBodyC6 = body;
                }
            }
        }

        public ushort SetupPacketType
        {
            get { return 0x0016; }
        }

        public ushort FrameNumber
        {
            get { return frameNumber.Value; }
        }

        #endregion

        public C6_TableStrategy Strategy
        {
            get { return C6_TableStrategy.Thresholds; }
        }
        
        public class Channel
        {
            public int Index { get; set; }
            public int HighThreshold { get; set; }
            public int LowThreshold { get; set; }

            /// <summary>
            /// Reads seven bytes: one for the index and three for each threshold through
            /// ReadVarULong.
            /// </summary>
            public Channel(Stream stream)
            {
                Index = stream.ReadByte();
                HighThreshold = (int)stream.ReadVarULong(3);
                LowThreshold = (int)stream.ReadVarULong(3);
            }

            public Channel(int index, int highThreshold, int lowThreshold)
            {
                this.Index = index;
                this.HighThreshold = highThreshold;
                this.LowThreshold = lowThreshold;
            }

            public void Write(Stream stream)
            {
                // The index is cast to one byte, matching the single byte the stream constructor
                // reads.
                stream.WriteByte((byte)Index);

                stream.WriteVarULong((ulong)HighThreshold, 3);
                stream.WriteVarULong((ulong)LowThreshold, 3);
            }
        }
    }
}
