/*
 * Summary periods for ApplySummary and Utils; no Utils switch has an EventsOnly case, so each one
 * throws on it.
 */
namespace tellano.timeSeriesData.types
{
	public enum SummaryInterval 
    {
        None = 0,
        Min15,
        Min30,
        Hour1,
        Hour2,
        Hour3,
        Hour4,
        Hour6,
        Hour12,
        Day,
        Week,
        Month,
        Year,
        EventsOnly
    }
}
