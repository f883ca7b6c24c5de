/*
 * Reads one table at a time from a binary stream and builds the class matching its Cello6 strategy
 * code. It keeps a modem version taken from a logger-type table's device code and passes it to
 * later installation and alarms tables, so one factory instance must read a file in order for
 * those tables to receive it. Unknown strategies, and any table whose constructor throws, come
 * back as an UnimplementedTable holding the raw bytes.
 */
using System.IO;
using JALVOLIO.Cello6.Types;
using JALVOLIO.GPS;
using JALVOLIO.GPS.Types;

namespace JALVOLIO.Cello6
{
    class C6_TableFactory : ITableFactory
    {
        /// <summary>
        /// Stays 0 until a logger-type table with a non-empty device code has been read.
        /// </summary>
        int modemVersion;

        public C6_TableFactory()
        {
        }

        public TableBase CreateTable(byte[] bytes)
        {
            BinaryReader br = new BinaryReader(new MemoryStream(bytes));

            return CreateTable(br);
        }

        public TableBase CreateTable(BinaryReader reader)
        {
            // The start position is kept so each table records where in the file it began.
            long pos = reader.BaseStream.Position;

            TableHeader header = new TableHeader(reader);

            // The body length is TableLength minus 5, so a smaller length gives null.
            if (header.TableLength < 5)
                return null;
            
            byte[] bytes = reader.ReadBytes(header.TableLength - 5);

            try
            {
                C6_TableStrategy strategy = header.TableStrategyC6;

                switch (strategy)
                {
                    case C6_TableStrategy.LoggerType:
                        GPS_LoggerTypeTable loggerTable = new GPS_LoggerTypeTable(header, bytes, pos);
                        if (!string.IsNullOrEmpty(loggerTable.DeviceCode))
                        {
                            // Characters 1 to 3 of the device code are read as decimal digits: a
                            // code whose second to fourth characters are 2, 1 and 5 gives 215. A
                            // code shorter than four characters throws here and is caught below.
                            modemVersion = ((loggerTable.DeviceCode[1] - '0') * 100) +
                                ((loggerTable.DeviceCode[2] - '0') * 10) +
                                loggerTable.DeviceCode[3] - '0';
                        }

                        return loggerTable;

                    case C6_TableStrategy.MemoryLow:
                        return new GPS_MemoryLowTable(header, bytes, pos);

                    case C6_TableStrategy.Notepad:
                        return new GPS_NotepadTable(header, bytes, pos);

                    case C6_TableStrategy.CelloSMSTable:
                        return new GPS_CelloSMSTable(header, bytes, pos);

                    case C6_TableStrategy.CelloProfiles:
                        return new GPS_CelloProfilesTable(header, bytes, pos);

                    case C6_TableStrategy.Installation:
                    case C6_TableStrategy.Installation119:
                        return new C6_InstallationTable(header, bytes, pos, modemVersion);

                    case C6_TableStrategy.GPRS:
                    case C6_TableStrategy.AdvancedGPRS:
                        return new C6_GPRSTable(header, bytes, pos);

                    case C6_TableStrategy.Dialout:
                        return new C6_DialoutTable(header, bytes, pos);

                    case C6_TableStrategy.Alarms:
                        return new C6_AlarmsTable(header, bytes, pos, modemVersion);

                    case C6_TableStrategy.PulseOutputs:
                        return new C6_PulseOutputsTable(header, bytes, pos);

                    case C6_TableStrategy.Thresholds:
                        return new C6_ThresholdsTable(header, bytes, pos);

                    default:
                        return new UnimplementedTable(header, bytes, pos);
                }
            }
            catch
            {
                return new UnimplementedTable(header, bytes, pos);
            }
        }
    }
}
