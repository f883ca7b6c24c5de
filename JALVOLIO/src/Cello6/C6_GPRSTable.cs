/*
 * Holds a Cello6 GPRS table in one of two byte layouts, plain or advanced, chosen by
 * IsAdvancedGPRS. The constructor sets that mode from the header's strategy before parsing. It
 * must do so first, because TableBodyC6 picks its field widths, and which fields exist, from the
 * mode. The packet types and Strategy also follow the mode. The SetupPacket setter can flip the
 * mode to match an incoming packet before reparsing.
 */
using System;
using System.IO;
using Tellano.Utils;
using JALVOLIO.Cello6.Types;
using JALVOLIO.Utils;

namespace JALVOLIO.Cello6
{
	public class C6_GPRSTable : C6_Table, IC6_Packet
	{
		#region Enums
		public enum APNConfiguration
		{
			PrimaryAPNOnly = 0,
			PrimaryAPNThenSecondaryAPNIfPrimaryFails = 1,
			SecondaryAPNThenPrimaryIfSecondaryFails = 2,
			RandomAPNThenTheOtherAPNIfItFails = 3
		}
		#endregion

		#region Fields
		/// <summary>
		/// Raw configuration byte; stored as a byte so an undefined value is kept and only fails
		/// when Configuration is read.
		/// </summary>
		private byte configByte;
		private FrameNumber frameNumber;
		#endregion

		#region Properties
		public bool IsAdvancedGPRS { get; private set; }
		/// <summary>
		/// Throws for any byte outside 0 to 3; a plain table's body parses configByte to 0,
		/// PrimaryAPNOnly.
		/// </summary>
		public APNConfiguration Configuration {
			get {
				if(!Enum.IsDefined(typeof(APNConfiguration), (int) configByte))
					throw new InvalidOperationException("Configuration is undefined: 0x" + configByte.ToString("X2"));
				return (APNConfiguration) configByte;
			}
			set { configByte = (byte) value; }
		}
		public string PrimaryAPN { get; set; }
		public string PrimaryUsername { get; set; }
		public string PrimaryPassword { get; set; }
		public string SecondaryAPN { get; set; }
		public string SecondaryUsername { get; set; }
		public string SecondaryPassword { get; set; }
		public string PrimaryServerAddress { get; set; }
		public int PrimaryServerPort { get; set; }
		public string SecondaryServerAddress { get; set; }
		public int SecondaryServerPort { get; set; }
		public bool Enabled { get; set; }
		#endregion

		#region Constructors
		public C6_GPRSTable(TableHeader header, byte[] tableBytes, long filePos)
			: base(header, tableBytes, filePos) {
			// Must precede the TableBodyC6 assignment, since the setter chooses the layout from
			// this flag.
			IsAdvancedGPRS = header.TableStrategyC6 == C6_TableStrategy.AdvancedGPRS;
			TableBodyC6 = tableBytes;
			frameNumber = new FrameNumber();
		}

		/// <summary>
		/// Passes a clone of the source's TableBody, so the new instance parses its own array.
		/// </summary>
		public C6_GPRSTable(C6_GPRSTable gprs)
			: this(gprs.Header, (byte[]) gprs.TableBody.Clone(), gprs.FilePos) {
		}
		#endregion

		#region C6_Table implementations
		protected override byte[] TableBodyC6 {
			get {
				// Advanced bodies add a config byte and secondary credentials, but shorten
				// usernames to 10 and server addresses to 20; plain bodies use 20 and 25. The
				// widths passed sum to 130 for advanced and 109 for plain.
				int userPassLen = IsAdvancedGPRS ? 10 : 20;
				int serverAddrLen = IsAdvancedGPRS ? 20 : 25;

				using(var result = new MemoryStream()) {

					if(IsAdvancedGPRS)
						result.WriteByte(configByte);
					result.WriteAscii(PrimaryAPN, 20);
					result.WriteAscii(PrimaryUsername, userPassLen);
					result.WriteAscii(PrimaryPassword, 10);
					if(IsAdvancedGPRS) {
						result.WriteAscii(SecondaryAPN, 20);
						result.WriteAscii(SecondaryUsername, userPassLen);
						result.WriteAscii(SecondaryPassword, 10);
					}
					result.WriteAscii(PrimaryServerAddress, serverAddrLen);
					// Ports and the enabled flag are written as fixed-width ASCII digits, four and
					// one wide.
					result.WriteAsciiInt((uint) PrimaryServerPort, 4);
					result.WriteAscii(SecondaryServerAddress, serverAddrLen);
					result.WriteAsciiInt((uint) SecondaryServerPort, 4);
					result.WriteAsciiInt((uint) (Enabled ? 1 : 0), 1);

					return result.ToArray();
				}
			}
			// Must mirror the getter's layout for the current mode.
			set {
				int userPassLen = IsAdvancedGPRS ? 10 : 20;
				int serverAddrLen = IsAdvancedGPRS ? 20 : 25;
				using(var body = new MemoryStream(value)) {
					if(IsAdvancedGPRS)
						configByte = (byte) body.ReadByte();
					else
						configByte = 0;

					PrimaryAPN = body.ReadAscii(20).StripTrailing('\0');
					PrimaryUsername = body.ReadAscii(userPassLen).StripTrailing('\0');
					PrimaryPassword = body.ReadAscii(10).StripTrailing('\0');
					if(IsAdvancedGPRS) {
						SecondaryAPN = body.ReadAscii(20).StripTrailing('\0');
						SecondaryUsername = body.ReadAscii(userPassLen).StripTrailing('\0');
						SecondaryPassword = body.ReadAscii(10).StripTrailing('\0');
					}
					else {
						// Plain bodies carry no secondary credentials, so these are reset to empty
						// rather than keeping values from an earlier advanced parse.
						SecondaryAPN = "";
						SecondaryUsername = "";
						SecondaryPassword = "";
					}
					PrimaryServerAddress = body.ReadAscii(serverAddrLen).StripTrailing('\0');
					PrimaryServerPort = (int) body.ReadAsciiInt(4);
					SecondaryServerAddress = body.ReadAscii(serverAddrLen).StripTrailing('\0');
					SecondaryServerPort = (int) body.ReadAsciiInt(4);
					Enabled = body.ReadAsciiInt(1) != 0;
				}
			}
		}
		#endregion

		#region IC6_Packet implementations
		/// <summary>
		/// No CRC is appended here; SetupPacket adds one.
		/// </summary>
		public byte[] RequestResponsePacket {
			get {
				using(var result = new MemoryStream()) {
					result.WriteC6Packet(RequestResponsePacketType, FrameNumber, TableBodyC6);
					return result.ToArray();
				}
			}
		}

		public ushort RequestResponsePacketType {
			get { return IsAdvancedGPRS ? (ushort) 0x80E0 : (ushort) 0x80D4; }
		}


		public byte[] SetupPacket {
			get {
				using(var result = new MemoryStream()) {
					result.WriteC6Packet(SetupPacketType, FrameNumber, TableBodyC6);
					result.AppendCRC();
					return result.ToArray();
				}
			}
			// Any packet type other than the current SetupPacketType toggles the mode before
			// parsing. Example: a plain table, type 0x0113, given a 0x011F packet becomes advanced
			// and parses the advanced layout. Strategy and both packet types change with it.
			set {
				using(var packet = new MemoryStream(value)) {
					byte[] tableBody = null;
					var packetType = packet.ReadC6Packet(ref tableBody);
					if(SetupPacketType != packetType)
						IsAdvancedGPRS = !IsAdvancedGPRS;
					TableBodyC6 = tableBody;
				}
			}
		}

		public ushort SetupPacketType {
			get { return IsAdvancedGPRS ? (ushort) 0x011F : (ushort) 0x0113; }
		}

		public ushort FrameNumber {
			get { return frameNumber.Value; }
		}

		public C6_TableStrategy Strategy {
			get { return IsAdvancedGPRS ? C6_TableStrategy.AdvancedGPRS : C6_TableStrategy.GPRS; }
		}
		#endregion
	}
}
