/*
 * Numbers the three profile kinds: safe is 0, daily 1, peak 2.
 */
namespace JALVOLIO.TELVOTRO.Types {
	public enum TELVOTRO_ProfileType {
		Safe = 0,
		Daily = 1,
		Peak = 2
	}
}
