/*
 * Holds a Cello6 dial-out settings table as typed properties and converts it to and from a fixed
 * byte layout. Building from raw bytes assigns TableBodyC6, whose setter parses the bytes into the
 * properties. Its getter rebuilds the bytes from the current property values. Both packet
 * properties wrap that rebuilt body, so property edits appear in the next packet built.
 * SetDataSendOptions edits the DataToSend flags through SetOrClear.
 */
using System;
using System.IO;
using Tellano.Utils;
using JALVOLIO.Cello6.Types;
using JALVOLIO.Utils;

namespace JALVOLIO.Cello6
{
	public class C6_DialoutTable : C6_Table, IC6_Packet
	{
		#region Enums
		public enum AlarmOnMemFullOption {
			SendLatestData = 0x01,
			SendAlarmSMS = 0x02,
			NoAction = 0x03
		};

		[Flags]
		public enum DataSendOptions {
			SendLatestIndex = 0x01,
			SendAllIndex = 0x02,
			SendData = 0x04,
			Unused3 = 0x08,
			Unused4 = 0x10,
			Unused5 = 0x20,
			Unused6 = 0x40,
			Unused7 = 0x80
		};
		#endregion

		#region Fields
		private FrameNumber frameNumber;
		#endregion

		#region Properties
		public int GasHour { get; set; }
		public C6_DataSendTime DataSendTime { get; set; }
		public C6_DataSendTime GsmListenTime { get; set; }
		public C6_DataSendTime LoopbackTime { get; set; }
		public string SmsNumber { get; set; }
		public string SmsOwnNumber { get; set; }
		public int ProtocolId { get; set; }
		public int ValidityPeriod { get; set; }
		public int DataCodingScheme { get; set; }
		public AlarmOnMemFullOption AlarmOnMemFull { get; set; }
		public int MaxDailySms { get; set; }
		public DataSendOptions DataToSend { get; set; }
		public bool SmsRetryEnabled { get; set; }
		#endregion

		#region Constructor
		/// <summary>
		/// The base constructor runs first; assigning TableBodyC6 afterwards fills the properties
		/// from tableBytes.
		/// </summary>
		public C6_DialoutTable(TableHeader header, byte[] tableBytes, long filePos)
			: base(header, tableBytes, filePos) {
			TableBodyC6 = tableBytes;
			frameNumber = new FrameNumber();
		}

		/// <summary>
		/// Passes a clone of the source's TableBody, so the new instance parses its own array.
		/// </summary>
		public C6_DialoutTable(C6_DialoutTable dialout)
			: this(dialout.Header, (byte[]) dialout.TableBody.Clone(), dialout.FilePos) {
		}
		#endregion

		#region Methods
		/// <summary>
		/// The non-short-circuit |= applies all three flags even after one has changed; the result
		/// is true if at least one flag changed.
		/// </summary>
		public bool SetDataSendOptions(bool sendLatestIndex, bool sendAllIndex, bool sendData) {
			bool changed = false;
			changed |= SetOrClear(DataSendOptions.SendLatestIndex, sendLatestIndex);
			changed |= SetOrClear(DataSendOptions.SendAllIndex, sendAllIndex);
			changed |= SetOrClear(DataSendOptions.SendData, sendData);

			return changed;
		}

		/// <summary>
		/// Touches the flag only when it differs and reports whether it did. Example: DataToSend
		/// 0x05 with SendAllIndex and true becomes 0x07 and returns true; the same call again
		/// returns false.
		/// </summary>
		private bool SetOrClear(DataSendOptions mask, bool value) {
			var oldValue = (mask & DataToSend) != 0;

			if(value != oldValue) {
				if(value)
					DataToSend |= mask;
				else
					DataToSend &= ~mask;

				return true;
			}

			return false;
		}
		#endregion

		#region C6_Table implementations
		/// <summary>
		/// Order and widths must match the setter: one byte for GasHour, three send times, two
		/// 20-wide ASCII numbers, then seven one-byte fields ending with the retry flag as 1 or 0.
		/// </summary>
		protected override byte[] TableBodyC6 {
			get {
				using(var result = new MemoryStream()) {
					result.WriteByte((byte) GasHour);
					result.WriteC6DataSendTime(DataSendTime);
					result.WriteC6DataSendTime(GsmListenTime);
					result.WriteC6DataSendTime(LoopbackTime);
					result.WriteAscii(SmsNumber, 20);
					result.WriteAscii(SmsOwnNumber, 20);
					result.WriteByte((byte) ProtocolId);
					result.WriteByte((byte) ValidityPeriod);
					result.WriteByte((byte) DataCodingScheme);
					result.WriteByte((byte) AlarmOnMemFull);
					result.WriteByte((byte) MaxDailySms);
					result.WriteByte((byte) DataToSend);
					result.WriteByte((byte) (SmsRetryEnabled ? 1 : 0));

					return result.ToArray();
				}
			}
			set {
				// Stream.ReadByte returns -1 past the end, so on a short body the fields read with
				// ReadByte get -1, and SmsRetryEnabled reads as false.
				using(var body = new MemoryStream(value)) {
					GasHour = body.ReadByte();
					DataSendTime = body.ReadC6DataSendTime();
					GsmListenTime = body.ReadC6DataSendTime();
					LoopbackTime = body.ReadC6DataSendTime();
					SmsNumber = body.ReadAscii(20).StripTrailing('\0');
					SmsOwnNumber = body.ReadAscii(20).StripTrailing('\0');
					ProtocolId = body.ReadByte();
					ValidityPeriod = body.ReadByte();
					DataCodingScheme = body.ReadByte();
					AlarmOnMemFull = (AlarmOnMemFullOption) body.ReadByte();
					MaxDailySms = body.ReadByte();
					DataToSend = (DataSendOptions) body.ReadByte();
					SmsRetryEnabled = body.ReadByte() > 0;
				}
			}
		}
		#endregion

		#region IC6_Packet implementations
		/// <summary>
		/// Wraps the freshly built body with the response type; unlike SetupPacket, no CRC is
		/// appended.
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
			get { return 0x8095; }
		}


		public byte[] SetupPacket {
			get {
				using(var result = new MemoryStream()) {
					result.WriteC6Packet(SetupPacketType, FrameNumber, TableBodyC6);
					result.AppendCRC();
					return result.ToArray();
				}
			}
			// Takes the body out of the packet and reparses it, discarding the packet type that
			// ReadC6Packet returns.
			set {
				using(var packet = new MemoryStream(value)) {
					byte[] tableBody = null;
					packet.ReadC6Packet(ref tableBody);
					TableBodyC6 = tableBody;
				}
			}
		}

		public ushort SetupPacketType {
			get { return 0x0104; }
		}

		public ushort FrameNumber {
			get { return frameNumber.Value; }
		}

		public C6_TableStrategy Strategy {
			get { return C6_TableStrategy.Dialout; }
		}
		#endregion
	}
}
