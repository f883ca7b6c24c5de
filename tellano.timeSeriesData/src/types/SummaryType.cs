/*
 * ApplySummary picks one: Average takes means, and Consumption sums rate reads.
 */
namespace tellano.timeSeriesData.types
{
	public enum SummaryType 
    {
        Average,
        Consumption
    }
}
