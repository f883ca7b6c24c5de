/*
 * Default numbering runs from Second as 0 to Unparsed as 5.
 */
namespace tellano.timeSeriesData.types
{
	public enum UnitRate
	{
		Second,
		Minute,
		Hour,
		Day,
		None,
        Unparsed
	}
}
