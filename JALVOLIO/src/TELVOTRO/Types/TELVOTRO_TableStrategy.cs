/*
 * Gives each TELVOTRO table its numeric code, with -1 for tables that have no handling. Master is
 * 0, and eight groups of eight follow without gaps from 0x01 to 0x38. Control-and-profile and
 * display come after a gap.
 */
namespace JALVOLIO.TELVOTRO.Types {
	public enum TELVOTRO_TableStrategy {
		UnimplementedTable = -1,
		/// <summary>
		/// Within each group of eight, channel n sits at the group base plus n minus 1. For
		/// example, DigitalOut3 is 0x11 + 2 = 0x13.
		/// </summary>
		Master = 0x00, Analog1 = 0x01, Analog2 = 0x02, Analog3 = 0x03, Analog4 = 0x04, Analog5 = 0x05, Analog6 = 0x06, Analog7 = 0x07, Analog8 = 0x08,
		DigitalData1 = 0x09, DigitalData2 = 0x0A, DigitalData3 = 0x0B, DigitalData4 = 0x0C,
		DigitalData5 = 0x0D, DigitalData6 = 0x0E, DigitalData7 = 0x0F, DigitalData8 = 0x10,
		DigitalOut1 = 0x11, DigitalOut2 = 0x12, DigitalOut3 = 0x13, DigitalOut4 = 0x14,
		DigitalOut5 = 0x15, DigitalOut6 = 0x16, DigitalOut7 = 0x17, DigitalOut8 = 0x18,
		DigitalAlarm1 = 0x19, DigitalAlarm2 = 0x1A, DigitalAlarm3 = 0x1B, DigitalAlarm4 = 0x1C,
		DigitalAlarm5 = 0x1D, DigitalAlarm6 = 0x1E, DigitalAlarm7 = 0x1F, DigitalAlarm8 = 0x20,
		Scratchpad1 = 0x21, Scratchpad2 = 0x22, Scratchpad3 = 0x23, Scratchpad4 = 0x24,
		Scratchpad5 = 0x25, Scratchpad6 = 0x26, Scratchpad7 = 0x27, Scratchpad8 = 0x28,
		ModemControl1 = 0x29, ModemControl2 = 0x2A, ModemControl3 = 0x2B, ModemControl4 = 0x2C,
		ModemControl5 = 0x2D, ModemControl6 = 0x2E, ModemControl7 = 0x2F, ModemControl8 = 0x30,
		DataTransfer1 = 0x31, DataTransfer2 = 0x32, DataTransfer3 = 0x33, DataTransfer4 = 0x34,
		DataTransfer5 = 0x35, DataTransfer6 = 0x36, DataTransfer7 = 0x37, DataTransfer8 = 0x38,

		/// <summary>
		/// Codes 0x39 to 0x40 have no name here.
		/// </summary>
		ControlAndProfile = 0x41,

		Display = 0x42
	}
}
