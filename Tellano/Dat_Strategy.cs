namespace Tellano
{
    /// <summary>
    /// How a data stream was recorded. The file strategies carry the number of the .dat header's
    /// strategy byte; the others describe streams made in memory and lie outside the byte range.
    /// </summary>
    public enum Dat_Strategy
    {
        Strategy02 = 2,
        Strategy03 = 3,
        Strategy08 = 8,
        Strategy10 = 10,
        Strategy17 = 17,
        Strategy20 = 20,
        Strategy33 = 33,
        Dat_ByTimes = 1000,
        Dat_StatisticalDifferenceStream = 1001,
        Instrument = 1002
    }
}
