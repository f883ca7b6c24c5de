namespace Tellano
{
    /// <summary>
    /// Engineering unit codes as a logger stores them in one byte. A code 30 higher than 0 or 1 is
    /// the same unit in thousandths; None (0xFF) means no unit.
    /// </summary>
    public enum Units : byte
    {
        Metres = 0,
        Bar = 1,
        LitresPerSecond = 2,
        CubicMetresPerHour = 3,
        Percent = 4,
        DegreesC = 5,
        Volts = 6,
        MilliAmps = 7,
        Litres = 8,
        CubicMetres = 9,
        CubicMetresPerSecond = 10,
        LitresPerMinute = 11,
        LitresPerHour = 12,
        CubicMetresPerDay = 13,
        Millimetres = 30,
        Millibar = 31,
        None = 0xFF
    }
}
