namespace Tellano
{
    /// <summary>
    /// Whether a reading holds the value at its time (Instantaneous) or what built up over the
    /// interval that it closes (Cumulative).
    /// </summary>
    public enum DataStyle
    {
        Instantaneous,
        Cumulative
    }
}
