/*
 * Wraps a table strategy byte. Any of the three protocol strategy enums converts to it implicitly,
 * and it converts implicitly to byte, so one signature can accept a strategy from any protocol.
 */
using Tellano;

namespace JALVOLIO
{
    public class StrategyType
    {
        public byte Strategy { get; private set; }

        public StrategyType(TELVOTRO.Types.TELVOTRO_TableStrategy tableStrategy)
        {
            Strategy = (byte)tableStrategy;
        }

        public StrategyType(Cello6.Types.C6_TableStrategy tableStrategy)
        {
            Strategy = (byte)tableStrategy;
        }

        public StrategyType(GPS.Types.GPS_TableStrategy tableStrategy)
        {
            Strategy = (byte)tableStrategy;
        }

        public static implicit operator StrategyType(TELVOTRO.Types.TELVOTRO_TableStrategy tableStrategy)
        {
            return new StrategyType(tableStrategy);
        }

        public static implicit operator StrategyType(Cello6.Types.C6_TableStrategy tableStrategy)
        {
            return new StrategyType(tableStrategy);
        }

        public static implicit operator StrategyType(GPS.Types.GPS_TableStrategy tableStrategy)
        {
            return new StrategyType(tableStrategy);
        }

        public static implicit operator byte(StrategyType tableStrategy)
        {
            // Converting a null StrategyType to byte throws a NullReferenceException.
            return tableStrategy.Strategy;
        }

    }
}
