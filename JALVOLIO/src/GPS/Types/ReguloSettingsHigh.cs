/*
 * Reads and writes two floats and three bytes at high fixed offsets through the inherited
 * TableByteEditor helpers, and passes true to every float access. Fmax and Fmin take four bytes
 * each (64960–64963 and 64964–64967), so the single-byte fields start at 64968.
 */
using JALVOLIO.Utils;

namespace JALVOLIO.GPS.Types
{
	public class ReguloSettingsHigh : TableByteEditor
	{
		public ReguloSettingsHigh(TableBase table, ushort startAddress) : base(table, startAddress) { }

		public float Fmax
		{
			get { return GetFloat(64960, true); }
			set { SetFloat(64960, value, true); }
		}

		public float Fmin
		{
			get { return GetFloat(64964, true); }
			set { SetFloat(64964, value, true); }
		}

		public byte FlowRatio
		{
			get { return GetByte(64968, 0, 255); }
			set { SetByte(64968, 0, 255, value); }
		}

		public byte MinPulseCount
		{
			get { return GetByte(64969, 0, 255); }
			set { SetByte(64969, 0, 255, value); }
		}

		public byte CurveFactor
		{
			get { return GetByte(64970, 0, 255); }
			set { SetByte(64970, 0, 255, value); }
		}
	}
}
