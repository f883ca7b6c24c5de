/*
 * Exposes eight advanced-alarm channel views over this table's bytes, indexed 0 to 7, each built
 * from this table and the same base value 0x0980; the list is filled once in the constructor.
 */
using System.Collections.Generic;
using JALVOLIO.GPS.Types;

namespace JALVOLIO.GPS
{
    public class GPS_AdvAlarmsTable : GPS_Table
    {
        readonly List<AdvAlarmChannel> _advAlarmsCh = new List<AdvAlarmChannel>();

        internal GPS_AdvAlarmsTable(TableHeader header, byte[] tableBytes, long filePos) :
            base(header, tableBytes, filePos)
        {

            for (int i = 0; i < 8; i++)
            {
                _advAlarmsCh.Add(
                    new AdvAlarmChannel(this,
                        i,
                        0x0980)
                            );
            }
        }

        public List<AdvAlarmChannel> AdvAlarmsCh
        {
            get { return _advAlarmsCh; }
        }
    }
}
