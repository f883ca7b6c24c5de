/*
 * Models the pulse-output table, whose editable body is a single byte: a bitmask of replicated
 * channels. The constructor parses the stored body into that mask, ReplicatedChannels reads and
 * writes it as channel numbers, and TableBodyC6 turns it back into bytes for Commit and for the
 * request-response and setup packets. Assigning SetupPacket reads a packet and reparses its body,
 * replacing the mask.
 */
using System.Collections.Generic;
using System.IO;
using JALVOLIO.Cello6.Types;
using JALVOLIO.Utils;
using System.Linq;
using Tellano.Utils;

namespace JALVOLIO.Cello6
{
    public class C6_PulseOutputsTable : C6_Table, IC6_Packet
    {
        byte replicatedMask;
        FrameNumber frameNumber;

        public C6_PulseOutputsTable(TableHeader header, byte[] tableBytes, long filePos) :
            base(header, tableBytes, filePos)
        {
            // Parses the stored body so the mask matches it; Commit later compares the
            // re-serialised body with this stored one.
            TableBodyC6 = tableBytes;
            frameNumber = new FrameNumber();
        }
        
        public C6_PulseOutputsTable(C6_PulseOutputsTable outputs) :
            this(outputs.Header, (byte[])outputs.TableBody.Clone(), outputs.FilePos) {}

        #region Properties
        
        public IEnumerable<int> ReplicatedChannels
        {
            get 
            {
                return BitManipulation.EnumerateBitMap(replicatedMask);
            }
            set
            {
                replicatedMask = BitManipulation.ToBitMap(value);
            }
        }
        
        #endregion

        #region Packet processing

        protected override byte[] TableBodyC6
        {
            get
            {
                // Bytes after the first in the stored body are not reproduced, so Commit sees a
                // length change when the stored body was longer than one byte.
                return new byte[]
                {
                    replicatedMask
                };
            }

            set
            {
                using (var ms = new MemoryStream(value))
                {
                    // Only the first byte is read; on an empty array ReadByte returns -1, which
                    // the cast turns into 0xFF.
                    replicatedMask = (byte)ms.ReadByte();
                }
            }
        }
        
        public byte[] RequestResponsePacket
        {
            get
            {
                using (var stream = new MemoryStream())
                {
                    // Unlike SetupPacket, this packet has no CRC appended.
                    stream.WriteC6Packet(RequestResponsePacketType, FrameNumber, TableBodyC6);

                    return stream.ToArray();
                }
            }
        }

        public ushort RequestResponsePacketType
        {
            get { return 0x811A; }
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

                    stream.ReadC6Packet(ref body);

                    TableBodyC6 = body;
                }
            }
        }

        public ushort SetupPacketType
        {
            get { return 0x0119; }
        }

        public ushort FrameNumber
        {
            get { return frameNumber.Value; }
        }

        #endregion
        
        public C6_TableStrategy Strategy
        {
            get { return C6_TableStrategy.PulseOutputs; }
        }
    }
}
