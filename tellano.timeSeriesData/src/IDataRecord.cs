/*
 * Contract for one timestamped read: its values and three flags that each mark it as holding none.
 */
using System;

namespace tellano.timeSeriesData
{
    public interface IDataRecord
    {
        DateTime ReadTime { get; set; }
        double[] Values { get; set; }
        bool NoData { get; set; }
        bool CsoNoData { get; set; }
        bool NotLogged { get; set; }
    }
}
