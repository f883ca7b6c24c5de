namespace Tellano
{
    /// <summary>
    /// How a pressure-control logger sets its outlet: from a profile or at a fixed or critical point.
    /// </summary>
    public enum ReguloControlType
    {
        None,
        FlowProfile,
        WeeklyProfile,
        DailyProfile,
        HighDailyProfile,
        CriticalPoint,
        Fixed
    }
}
