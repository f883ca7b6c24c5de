/*
 * Marks why a profile counts as edited, using separate bit values.
 */
namespace JALVOLIO.GPS.Types {
	public enum ProfileEdited {
		NotAcknowledged = 0x01,
		NotSent = 0x02
	}
}
