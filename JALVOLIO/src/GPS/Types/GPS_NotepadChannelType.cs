/*
 * Names three kinds of notepad channel: pulse, sample and state.
 */
namespace JALVOLIO.GPS.Types {
	public enum GPS_NotepadChannelType {
		Pulse,
		Sample,
		State
	}
}
