/*
 * Exposes a Cello6 packet's raw setup bytes, request/response bytes, type codes, frame number and
 * table strategy.
 */
using System;
using JALVOLIO.Cello6.Types;

namespace JALVOLIO.Cello6 {
	public interface IC6_Packet {
		byte[] RequestResponsePacket { get; }
		UInt16 RequestResponsePacketType { get; }
		byte[] SetupPacket { get; set;}
		UInt16 SetupPacketType { get; }
		UInt16 FrameNumber { get; }
		C6_TableStrategy Strategy { get; }
    }
}
