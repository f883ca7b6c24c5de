/*
 * Turns a raw table record into a typed table object. The byte-array overload wraps the bytes in a
 * reader and passes it to the reader overload. That overload reads a TableHeader, takes the rest
 * of the record as data and picks a class by the header's GPS strategy. Unknown strategies, and
 * any exception thrown while a typed table is built, give an UnimplementedTable holding the same
 * header, data and start offset, so a caller gets null only when the declared length is under 5.
 */
namespace JALVOLIO.GPS
{
    using System.IO;

    using JALVOLIO.GPS.Types;

    public class GPS_TableFactory : ITableFactory
    {
        /// <summary>
        /// Internal, so only code in the same assembly can create a factory.
        /// </summary>
        internal GPS_TableFactory()
        {
        }

        public TableBase CreateTable(byte[] bytes)
        {
            // The stream starts at offset 0 of the array, so on this path the start offset the
            // reader overload records is 0.
            BinaryReader byteReader = new BinaryReader(new MemoryStream(bytes));
            return CreateTable(byteReader);
        }

        public TableBase CreateTable(BinaryReader reader)
        {
            // Offset of the record's first header byte, taken before the header is read and passed
            // unchanged to whichever table is built.
            long currentPosition = reader.BaseStream.Position;
            var header = new TableHeader(reader);
            // TableLength counts five bytes ahead of the data, so a length of 20 leaves 15 data
            // bytes. A length under 5 would give a negative count, so null is returned, with the
            // header already consumed from the stream.
            if (header.TableLength < 5)
                return null;
            // BinaryReader.ReadBytes returns a shorter array if the stream ends first, so a
            // truncated record still reaches a table constructor, with fewer data bytes.
            byte[] data = reader.ReadBytes(header.TableLength - 5);
            try
            {
                switch (header.TableStrategyGPS)
                {
                    case GPS_TableStrategy.LoggerType:
                        return new GPS_LoggerTypeTable(header, data, currentPosition);
                    case GPS_TableStrategy.MemoryLow:
                        return new GPS_MemoryLowTable(header, data, currentPosition);
                    case GPS_TableStrategy.MemoryHigh:
                        return new GPS_MemoryHighTable(header, data, currentPosition);
                    case GPS_TableStrategy.Notepad:
                        return new GPS_NotepadTable(header, data, currentPosition);
                    case GPS_TableStrategy.ModuloControlProfile:
                        return new GPS_ModuloProfiles(header, data, currentPosition);
                    case GPS_TableStrategy.CelloSMSTable:
                        return new GPS_CelloSMSTable(header, data, currentPosition);
                    case GPS_TableStrategy.CelloProfiles:
                        return new GPS_CelloProfilesTable(header, data, currentPosition);
                    case GPS_TableStrategy.GPRS1:
                        return new GPS_GPRS1(header, data, currentPosition);
                    case GPS_TableStrategy.ReguloProfile:
                        return new GPS_ProfileTable(header, data, currentPosition);
                    case GPS_TableStrategy.GPRS2:
                        return new GPS_GPRS2(header, data, currentPosition);
                    case GPS_TableStrategy.Transients:
                        return new GPS_TransientsTable(header, data, currentPosition);
                    case GPS_TableStrategy.AdvAlarms:
                        return new GPS_AdvAlarmsTable(header, data, currentPosition);
                    case GPS_TableStrategy.AdvAlmProfiles:
                        return new GPS_AdvAlmProfileTable(header, data, currentPosition);
                    default:
                        return new UnimplementedTable(header, data, currentPosition);
                }
            }
            catch
            {
                // Any exception from a typed constructor is swallowed, and the record is kept as
                // an UnimplementedTable with the header and data already read.
                return new UnimplementedTable(header, data, currentPosition);
            }
        }
    }
}
