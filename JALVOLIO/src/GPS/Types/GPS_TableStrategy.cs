/*
 * Gives each GPS table kind its numeric code, with -1 for tables that have no handling.
 */
namespace JALVOLIO.GPS.Types {
	public enum GPS_TableStrategy {
		UnimplementedTable = -1,
		LoggerType = 0x00, MemoryLow = 0x02, MemoryHigh = 0x03, Notepad = 0x04,
		ModuloControlProfile = 0x5, CelloSMSTable = 0x7, CelloProfiles = 0x8, GPRS1 = 0x11,
		ReguloProfile = 0x12, GPRS2 = 0x14, Transients = 0x18, AdvAlarms = 0x16,
		AdvAlmProfiles = 0x1A
	}
}
