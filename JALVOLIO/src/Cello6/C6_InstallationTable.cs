/*
 * Holds a Cello6 installation table: device identity, log rate, eight meter channels and an
 * optional logger date, parsed from and rebuilt to bytes through TableBodyC6. A version number
 * given at construction sets the channel serial width, the packet types and Strategy, and decides
 * whether the date is written. The setup packet carries only the editable details of pulse
 * channels, in notepad mode behind a 34-byte notepad header. Its setter updates the existing
 * Channel objects in place. The nested Channel class owns each channel's record and the two-byte
 * volume-per-pulse encoding.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Tellano.Utils;
using JALVOLIO.Cello6.Types;
using JALVOLIO.GPS;
using JALVOLIO.Utils;

namespace JALVOLIO.Cello6
{
	public class C6_InstallationTable : C6_Table, IC6_Packet
	{
		#region ChannelType enum
		public enum ChannelType
		{
			State = 0,
			Pulse = 1,
			Unknown = 255
		}
		#endregion

		#region Fields
		private byte channelMap;
		private Channel[] channels;
		private FrameNumber frameNumber;
		/// <summary>
		/// Layout version; it selects field widths and packet types, and the SetupPacket setter may
		/// raise it by 100.
		/// </summary>
		private int version;
		#endregion

		#region Properties
		public ulong IMEI { get; private set; }
		public int TC45Version { get; private set; }
		public int FEPVersion { get; private set; }
		public string IMSI { get; private set; }
		public int LogRate { get; private set; }
		public IEnumerable<int> ActiveChannelIDs {
			get { return channelMap.EnumerateBitMap(); }
			private set { channelMap = value.ToBitMap(); }
		}
		public IEnumerable<Channel> ActiveChannels {
			// Indexes channels[id - 1], so the IDs from the bitmap are treated as one-based.
			get { return from int id in ActiveChannelIDs select channels[id - 1]; }
		}
		public Channel[] Channels {
			get { return channels; }
		}
		public DateTime LoggerDate { get; private set; }

		public GPS_NotepadTable NotepadTable { get; set; }
		#endregion

		#region Constructors
		/// <summary>
		/// version is stored before TableBodyC6 is assigned, because channel parsing reads it.
		/// </summary>
		internal C6_InstallationTable(TableHeader header, byte[] tableBytes, long filePos, int version)
			: base(header, tableBytes, filePos) {
			this.version = version;
			TableBodyC6 = tableBytes;
			frameNumber = new FrameNumber();
		}

		public C6_InstallationTable(C6_InstallationTable installation)
			: this(installation.Header, (byte[]) installation.TableBody.Clone(), installation.FilePos, installation.version) {
		}
		#endregion

		#region C6_Table implementations
		protected override byte[] TableBodyC6 {
			get {
				using(var stream = new MemoryStream()) {
					stream.WriteVarULong(IMEI, 7);
					stream.WriteAsciiInt((uint) TC45Version, 3);
					stream.WriteAsciiInt((uint) FEPVersion, 3);
					stream.WriteAscii(IMSI, 16);
					stream.WriteByte((byte) LogRate);
					stream.WriteByte(channelMap);
					foreach(var ch in channels)
						ch.Write(version, stream);
					// The date is written only at version 212 or later and only if one was read; a
					// default DateTime has zero ticks and is left out.
					if(version >= 212) {
						if(LoggerDate.Ticks > 0)
							stream.WriteC6AbsoluteDateTime(LoggerDate);
					}

					return stream.ToArray();
				}
			}
			set {
				using(var stream = new MemoryStream(TableBody)) {
					IMEI = stream.ReadVarULong(7);
					TC45Version = (int) stream.ReadAsciiInt(3);
					FEPVersion = (int) stream.ReadAsciiInt(3);
					IMSI = stream.ReadAscii(16).StripTrailing('\0');
					LogRate = stream.ReadByte();

					channelMap = (byte) stream.ReadByte();
					// All eight records are always parsed, enabled or not; bit chID of the map
					// only sets that channel's Enabled flag.
					channels = new Channel[8];
					for(int chID = 0; chID < 8; chID++)
						channels[chID] = new Channel(chID, (channelMap & (1 << chID)) != 0, version, stream);

					// A body without room for a date leaves LoggerDate at its default, which the
					// getter then omits.
					if(stream.BytesRemaining() >= 6)
						LoggerDate = stream.ReadC6AbsoluteDateTime();
					else
						LoggerDate = new DateTime();
				}
			}
		}
		#endregion

		#region IC6_Packet implementations
		public byte[] RequestResponsePacket {
			get {
				using(var result = new MemoryStream()) {
					result.WriteC6Packet(RequestResponsePacketType, FrameNumber, TableBodyC6);
					return result.ToArray();
				}
			}
		}

		public ushort RequestResponsePacketType {
			get { return version >= 119 ? (ushort) 0x0109 : (ushort) 0x010B; }
		}


		public byte[] SetupPacket {
			get {
				MemoryStream channelsPacket = new MemoryStream();

				// Need to upload Notepad header when in special mode. 
				if(0x011C == SetupPacketType) {
					if(NotepadTable == null)
						throw new Exception("Unable to build update packet: Notepad table not found.");

					// The fourth header line's value becomes four integer bytes, reversed so that
					// on a little-endian host the most significant byte comes first.
					var intBytes = BitConverter.GetBytes(Convert.ToInt32(NotepadTable.HeaderLine[3].Value));
					Array.Reverse(intBytes);
					channelsPacket.Write(intBytes, 0, 4);

					// The second header line is padded with '\0' to 30 characters and exactly 30
					// bytes are written, so longer text is cut off. Together with the 4 integer
					// bytes this makes the 34-byte header the setter skips.
					var header2Builder = new System.Text.StringBuilder(NotepadTable.HeaderLine[1].Value);
					while(header2Builder.Length < 30) {
						header2Builder.Append('\0');
					}
					var header2Text = header2Builder.ToString();

					var header2Bytes = System.Text.Encoding.ASCII.GetBytes(header2Text);
					channelsPacket.Write(header2Bytes, 0, 30);
				}

				// Upload details for pulse channels
				foreach(Channel ch in channels)
					if(ChannelType.Pulse == ch.ChannelType)
						ch.WriteDetails(version, channelsPacket);

				// Each pulse channel added 19 bytes at version 119 or later (ID, 14-byte serial,
				// display, two-byte volume per pulse, units), or 15 bytes below that; Enabled is
				// not considered.
				byte[] channelsPayload = channelsPacket.ToArray();
				channelsPacket = new MemoryStream();
				channelsPacket.WriteC6Packet(SetupPacketType, FrameNumber, channelsPayload);
				channelsPacket.AppendCRC();

				return channelsPacket.ToArray();
			}
			set {
				var packet = new MemoryStream(value);
				byte[] tableBody = null;
				var packetType = packet.ReadC6Packet(ref tableBody);
				// Parsing continues on the unwrapped body only.
				packet = new MemoryStream(tableBody);

				// Skip the 34-byte notepad header in front of the pulse-channel details.
				if(version >= 119) {
					// The header is assumed only when removing 34 bytes leaves whole 19-byte
					// records. A body of records alone never passes, since 19n - 34 is never a
					// multiple of 19. Example: length 72 = 34 + 2 * 19 is skipped; length 38 is
					// not.
					if((tableBody.Length - 34) % 19 == 0)
						packet.Position += 34;
				}

				// A mismatched packet type raises version by 100 before the records are read, so
				// the widths follow the new version, and the change persists. Example: version 116
				// given a 0x010F packet becomes 216, whose SetupPacketType is 0x011C.
				if(SetupPacketType != packetType)
					version += 100;

				while(packet.Position < packet.Length) {
					// Each record starts with a one-based channel ID. An ID outside 1 to 8
					// consumes only that byte, and reading resumes at the next byte.
					int chID = packet.ReadByte() - 1;
					if(chID >= 0 && channels.Length > chID && channels[chID] != null)
						channels[chID].ReadDetails(version, packet);
				}
			}
		}

		public ushort SetupPacketType {
			// Example: version 216 or above gives 0x011C, the notepad mode; 119 to 215 gives
			// 0x010F; anything lower gives 0x0106.
			get { return version >= 216 ? (ushort) 0x011C : (version >= 119 ? (ushort) 0x010F : (ushort) 0x0106); }
		}

		public ushort FrameNumber {
			get { return frameNumber.Value; }
		}

		public C6_TableStrategy Strategy {
			get { return version < 119 ? C6_TableStrategy.Installation : C6_TableStrategy.Installation119; }
		}
		#endregion

		#region Channel class
		public class Channel
		{
			#region Properties
			public int ChannelIndex {
				get { return index; }
			}

			public bool Enabled {
				get { return enabled; }
			}

			public string MeterSerial { get; set; }

			public int MeterDisplay { get; set; }

			public string MeterDisplayFormat {
				// The high nibble counts digits before the point and the low nibble counts digits
				// after it. Example: 0x52 gives xxxxx.yy.
				get { return string.Format("{0}.{1}", new string('x', (MeterDisplay & 0xF0) >> 4), new string('y', (MeterDisplay & 0x0F))); }
			}

			public double VolumePerPulse { get; set; }

			public int Units { get; set; }

			public ChannelType ChannelType { get; private set; }

			public uint InitialIndex { get; private set; }
			#endregion


			#region Fields and corresponding properties
			private readonly int index;
			private readonly bool enabled;
			#endregion

			#region Constructors
			/// <summary>
			/// Reads one full record in table order. An undefined channel type byte becomes
			/// Unknown, so Write later emits 255 in its place.
			/// </summary>
			internal Channel(int index, bool enabled, int version, Stream stream) {
				this.index = index;
				this.enabled = enabled;

				MeterSerial = stream.ReadAscii(version >= 119 ? 14 : 10).StripTrailing('\0');
				MeterDisplay = stream.ReadByte();
				ReadVolumePerPulse(stream);
				Units = stream.ReadByte();
				int ct = stream.ReadByte();
				if(Enum.IsDefined(typeof(ChannelType), ct))
					ChannelType = (ChannelType) ct;
				else
					ChannelType = ChannelType.Unknown;
				InitialIndex = stream.ReadUInt();
			}
			#endregion

			#region Methods
			internal void Write(int version, System.IO.Stream stream) {
				// Full table record: the same fields as the constructor reads, including type and
				// initial index, which the setup form leaves out.
				stream.WriteAscii(MeterSerial, version >= 119 ? 14 : 10);
				stream.WriteByte((byte) MeterDisplay);
				WriteVolumePerPulse(stream);
				stream.WriteByte((byte) Units);
				stream.WriteByte((byte) ChannelType);
				stream.WriteUInt(InitialIndex);
			}

			/// <summary>
			/// Setup-packet form: the one-based channel ID, then only the editable fields.
			/// ReadDetails reads those same fields after the SetupPacket setter has consumed the
			/// ID.
			/// </summary>
			internal void WriteDetails(int version, System.IO.Stream stream) {
				stream.WriteByte((byte) (ChannelIndex + 1));
				stream.WriteAscii(MeterSerial, version >= 119 ? 14 : 10);
				stream.WriteByte((byte) MeterDisplay);
				WriteVolumePerPulse(stream);
				stream.WriteByte((byte) Units);
			}

			internal void ReadDetails(int version, Stream stream) {
				MeterSerial = stream.ReadAscii(version >= 119 ? 14 : 10).StripTrailing('\0');
				MeterDisplay = stream.ReadByte();
				ReadVolumePerPulse(stream);
				Units = stream.ReadByte();
			}

			private void ReadVolumePerPulse(Stream stream) {
				// Two bytes: bit 7 of the first is the exponent sign, its low seven bits are the
				// power of ten, and the second byte is the mantissa. Example: 0x82 then 5 gives 5
				// / 100 = 0.05.
				int exp8 = stream.ReadByte();
				bool negative = (exp8 & 0x80) > 0;
				int exp = Math.Abs(exp8 & 0x7F);
				VolumePerPulse = stream.ReadByte();
				for(int i = 0; i < exp; ++i) {
					if(negative)
						VolumePerPulse /= 10.0;
					else
						VolumePerPulse *= 10.0;
				}
			}

			private void WriteVolumePerPulse(Stream stream) {
				// determine exponent
				int exp = 0;
				bool negative = false;
				double vpp = VolumePerPulse;
				// Values below 1 or with a fraction are scaled up, counting a negative exponent: to
				// at least 1, then on while the mantissa has a fraction and ten times it still fits
				// the byte. Example: 0.05 becomes 5 with exponent 2, 0.125 becomes 125 with 3.
				if(0 < vpp && (vpp < 1 || Math.Round(vpp, 6) % 1 != 0)) {
					negative = true;
					for(; vpp < 1 || (Math.Round(vpp, 6) % 1 != 0 && vpp * 10 <= 255); vpp *= 10)
						++exp;
				}
				else if(vpp >= 1) {
					// Whole values of 1 or more are divided while they are multiples of ten.
					// Example: 1500 becomes 15 with exponent 2. Zero takes neither branch and is
					// written as two zero bytes.
					for(; (vpp % 10) == 0; vpp /= 10)
						++exp;
				}

				// write exponent and value
				stream.WriteByte((byte) ((negative ? 1 : 0) << 7 | (exp & 0x7F)));
				// The mantissa must fit in one byte; results above 255 are truncated by the cast,
				// and a fraction left when ten times the mantissa would not fit is rounded.
				stream.WriteByte((byte) Math.Round(vpp));
			}
			#endregion
		}
		#endregion
	}
}
