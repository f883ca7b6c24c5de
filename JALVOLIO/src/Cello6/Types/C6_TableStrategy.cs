/*
 * Gives each Cello6 table kind its numeric code, with -1 for tables that have no handling.
 */
namespace JALVOLIO.Cello6.Types {
	public enum C6_TableStrategy {
		UnimplementedTable = -1,
		LoggerType = 0x00, MemoryLow = 0x02, Notepad = 0x04, CelloSMSTable = 0x07,
		CelloProfiles = 0x08, Installation = 0x0A, GPRS = 0x0B, Dialout = 0x0C,
		Alarms = 0x0D, Installation119 = 0x0E, PulseOutputs = 0x0F, Thresholds = 0x10,
		AdvancedGPRS = 0x15
	}
}
