/*
 * Names the kinds of reading a GPS logger channel can record, as an enum whose members count up
 * from 0 in the order written.
 */
namespace Tellano
{
    /// <summary>
    /// What a GPS logger channel records, decoded from its status byte.
    /// </summary>
    public enum Gps_ExtendedStrategy
    {
        /// <summary>
        /// First member, so 0; each member after it is one more, up to 17 for
        /// GPS_EXT_STRAT_SHIFT_TOT, so inserting or reordering members changes every value after
        /// the change.
        /// </summary>
        GPS_EXT_STRAT_OTHER,
        GPS_EXT_STRAT_LAST_SAMPLED,
        GPS_EXT_STRAT_AVERAGE,
        GPS_EXT_STRAT_PEAK_HOLD,
        GPS_EXT_STRAT_MEAN,
        GPS_EXT_STRAT_OVERRIDE,
        GPS_EXT_STRAT_IN_TOTAL,
        GPS_EXT_STRAT_SHAFT_ENCODER,
        GPS_EXT_STRAT_INANDOUT,
        GPS_EXT_STRAT_INANDOUT_SELECTOR,
        GPS_EXT_STRAT_INOUT_REVERSE,
        GPS_EXT_STRAT_INANDOUT_TOTAL,
        GPS_EXT_STRAT_BATCH_TOT,
        GPS_EXT_STRAT_PULSE,
        GPS_EXT_STRAT_RUNNING_COUNT,
        GPS_EXT_STRAT_QUAN_TOT,
        GPS_EXT_STRAT_DAILY_TOT,
        GPS_EXT_STRAT_SHIFT_TOT
    }
}
