/*
 * Reads a retry byte at offset 122 and three flags in bits 0, 1 and 2 of offset 258 through the
 * inherited TableByteEditor helpers; nothing here writes.
 */
using System;
using JALVOLIO.Utils;

namespace JALVOLIO.GPS.Types
{
	public class CelloCso : TableByteEditor
	{
		public CelloCso(TableBase table, UInt16 startAddress) : base (table, startAddress) { }

		public byte RetryControl { 
			get { return this.GetByte(122, 0, 255); }
		}

		public bool MeterReadCh1 { 
			get { return this.GetBool(258, 0); }
		}

		public bool MeterReadCh2 {
			get { return this.GetBool(258, 1); }
		}

		public bool CopyToNotepad {
			get { return this.GetBool(258, 2); }
		}
	}
}
