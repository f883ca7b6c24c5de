/*
 * Maps pressure-regulation settings onto fixed offsets of a table through the inherited
 * TableByteEditor bit, byte and word helpers, with every member both readable and writable.
 * Offsets 65, 67 and 79 hold display and reservoir offsets. The rest form a run from 258 to 287
 * that covers profile flags, profile timing and pointer, valve coefficients, deadbands and
 * timeouts, and QCL settings. Bytes 258, 259 and 275 are shared by several members as separate
 * bits.
 */
using System;
using JALVOLIO.Utils;

namespace JALVOLIO.GPS.Types
{
	public class ReguloSettings : TableByteEditor
	{
		public ReguloSettings(TableBase table, UInt16 startAddress) : base (table, startAddress) { }

		public byte OutletOffsetForDisplay
		{
			get { return this.GetByte(65, 0, 255); }
			set { this.SetByte(65, 0, 255, value); }
		}

		public byte InletOffsetForDisplay
		{
			get { return this.GetByte(67, 0, 255); }
			set { this.SetByte(67, 0, 255, value); }
		}

		public byte ReservoirOffset
		{
			get { return this.GetByte(79, 0, 255); }
			set { this.SetByte(79, 0, 255, value); }
		}

		/// <summary>
		/// Byte 258 carries four independent flags in bits 1, 3, 4 and 7; bits 0, 2, 5 and 6 are
		/// not mapped by this class.
		/// </summary>
		public bool FlowProfile
		{
			get { return this.GetBool(258, 1); }
			set { this.SetBool(258, 1, value); }
		}

		public bool StartProfiling
		{
			get { return this.GetBool(258, 3); }
			set { this.SetBool(258, 3, value); }
		}

		public bool UseControlProfile
		{
			get { return this.GetBool(258, 4); }
			set { this.SetBool(258, 4, value); }
		}

		public bool EnablePressureControl
		{
			get { return this.GetBool(258, 7); }
			set { this.SetBool(258, 7, value); }
		}

		/// <summary>
		/// Bit 7 of byte 259 is this flag. ProfileStepTime reads the same byte but passes 127, the
		/// value of bits 0 to 6 all set, where the other byte members pass 255.
		/// </summary>
		public bool WeeklyProfile
		{
			get { return this.GetBool(259, 7); }
			set { this.SetBool(259, 7, value); }
		}

		public byte ProfileStepTime
		{
			get { return this.GetByte(259, 0, 127); }
			set { this.SetByte(259, 0, 127, value); }
		}

		public byte ProfileOffset
		{
			get { return this.GetByte(260, 0, 255); }
			set { this.SetByte(260, 0, 255, value); }
		}

		/// <summary>
		/// A 16-bit word starting at 261, so it spans 261 and 262 and the next field starts at 263;
		/// GetWORD decides the byte order.
		/// </summary>
		public UInt16 ProfilePointer
		{
			get { return this.GetWORD(261); }
			set { this.SetWORD(261, value); }
		}

		public byte TargetPressure
		{
			get { return this.GetByte(263, 0, 255); }
			set { this.SetByte(263, 0, 255, value); }
		}

		public byte Threshold
		{
			get { return this.GetByte(264, 0, 255); }
			set { this.SetByte(264, 0, 255, value); }
		}

		public byte InletValveCoefficient
		{
			get { return this.GetByte(265, 0, 255); }
			set { this.SetByte(265, 0, 255, value); }
		}

		public byte ExhaustValveCoefficient
		{
			get { return this.GetByte(266, 0, 255); }
			set { this.SetByte(266, 0, 255, value); }
		}

		public byte NumSamplesToAverageOutlet { 
			get { return this.GetByte(267, 0, 255); }
			set { this.SetByte(267, 0, 255, value); }
		}

		public byte InletValveDeadband { 
			get { return this.GetByte(268, 0, 255); }
			set { this.SetByte(268, 0, 255, value); }
		}

		public byte ExhaustValveDeadband
		{
			get { return this.GetByte(269, 0, 255); }
			set { this.SetByte(269, 0, 255, value); }
		}

		public byte FlowProfilePulseCount
		{
			get { return this.GetByte(270, 0, 255); }
			set { this.SetByte(270, 0, 255, value); }
		}

		public byte FlowProfileTimeFactor
		{
			get { return this.GetByte(271, 0, 255); }
			set { this.SetByte(271, 0, 255, value); }
		}

		public byte ReservoirPressureThresholdHysteresis
		{
			get { return this.GetByte(272, 0, 255); }
			set { this.SetByte(272, 0, 255, value); }
		}

		public byte ReservoirPressureThreshold
		{
			get { return this.GetByte(273, 0, 255); }
			set { this.SetByte(273, 0, 255, value); }
		}

		/// <summary>
		/// Bits 0 and 4 of byte 275 are the two QCL flags; offsets 274 and 276 are not mapped by
		/// this class.
		/// </summary>
		public bool QCLActive
		{
			get { return this.GetBool(275, 0); }
			set { this.SetBool(275, 0, value); }
		}

		public bool QCLAdaptive
		{
			get { return this.GetBool(275, 4); }
			set { this.SetBool(275, 4, value); }
		}

		public byte QCLNumLowPoints
		{
			get { return this.GetByte(277, 0, 255); }
			set { this.SetByte(277, 0, 255, value); }
		}

		public byte MaxPressureInControlRange
		{
			get { return this.GetByte(278, 0, 255); }
			set { this.SetByte(278, 0, 255, value); }
		}

		public byte MinPressureInControlRange
		{
			get { return this.GetByte(279, 0, 255); }
			set { this.SetByte(279, 0, 255, value); }
		}

		public byte QCLGainTargetInc
		{
			get { return this.GetByte(280, 0, 255); }
			set { this.SetByte(280, 0, 255, value); }
		}

		public byte QCLGainTargetDec
		{
			get { return this.GetByte(281, 0, 255); }
			set { this.SetByte(281, 0, 255, value); }
		}

		public byte LowPointTimout
		{
			get { return this.GetByte(282, 0, 255); }
			set { this.SetByte(282, 0, 255, value); }
		}

		public byte MaxPumpOnTime
		{
			get { return this.GetByte(283, 0, 255); }
			set { this.SetByte(283, 0, 255, value); }
		}

		/// <summary>
		/// A whole-byte value at 284, separate from the QCLAdaptive bit in byte 275.
		/// </summary>
		public byte QCLAdaptiveByte
		{
			get { return this.GetByte(284, 0, 255); }
			set { this.SetByte(284, 0, 255, value); }
		}

		public byte ExhaustValveTimeout
		{
			get { return this.GetByte(285, 0, 255); }
			set { this.SetByte(285, 0, 255, value); }
		}

		public byte InletValveTimeout
		{
			get { return this.GetByte(286, 0, 255); }
			set { this.SetByte(286, 0, 255, value); }
		}

		public byte LowBatteryThreshold
		{
			get { return this.GetByte(287, 0, 255); }
			set { this.SetByte(287, 0, 255, value); }
		}
	}
}
