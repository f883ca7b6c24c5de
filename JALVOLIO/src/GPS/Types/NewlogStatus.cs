/*
 * Exposes logging status fields at offsets 96 to 98 through the inherited TableByteEditor helpers.
 * Byte 96 holds five bit flags (bits 0, 2, 4, 5 and 7), of which only RotatingStore and
 * OneSecTimeRes can be written. Bytes 97 and 98 are whole-byte time-base values that can be read
 * and written.
 */
using System;
using JALVOLIO.Utils;

namespace JALVOLIO.GPS.Types
{
	public class NewlogStatus : TableByteEditor
	{
		public NewlogStatus(TableBase table, UInt16 startAddress) : base (table, startAddress) { }

		public bool Logging
		{
			get { return this.GetBool(96, 0); }
		}

		public bool RotatingStore
		{
			get { return this.GetBool(96, 2); }
			set { this.SetBool(96, 2, value); }
		}

		public bool ClearStoreOnStart
		{
			get { return this.GetBool(96, 4); }
		}

		public bool OneSecTimeRes
		{
			get { return this.GetBool(96, 5); }
			set { this.SetBool(96, 5, value); }
		}

		public bool ShaftEncoderEnabled
		{
			get { return this.GetBool(96, 7); }
		}

		public byte TimeBase
		{
			get { return this.GetByte(97, 0, 255); }
			set { this.SetByte(97, 0, 255, value); }
		}

		public byte TimeBaseUnits
		{
			get { return this.GetByte(98, 0, 255); }
			set { this.SetByte(98, 0, 255, value); }
		}
	}
}
