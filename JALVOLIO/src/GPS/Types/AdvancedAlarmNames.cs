/*
 * Names six advanced alarm kinds, numbered one to six in order.
 */
namespace JALVOLIO.GPS.Types
{
	public enum AdvancedAlarmNames
	{
		LowAlarm = 1,
		HighAlarm,
		LowLowAlarm,
		HighHighAlarm,
		LowControlAlarm,
		HighControlAlarm
	}
}
