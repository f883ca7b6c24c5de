/*
 * Reads one table from a binary stream and returns the typed object for it. It records where the
 * table starts, reads its header, and returns null when the declared length is under 5. Otherwise
 * it reads the body and switches on the header's strategy to build the matching class. Strategy
 * numbers 1 to 8 of each group share one class, and any unlisted strategy becomes an
 * UnimplementedTable. The byte-array overload wraps the array in a MemoryStream and takes the same
 * path.
 */
using JALVOLIO.TELVOTRO.Types;
using System.IO;

namespace JALVOLIO.TELVOTRO {
    class TELVOTRO_TableFactory : ITableFactory {
        public TELVOTRO_TableFactory() { }

        #region ITableFactory Members
        /// <summary>
        /// Only the first table in the array is read; any bytes after it are ignored.
        /// </summary>
        public TableBase CreateTable(byte[] bytes) {
            var reader = new BinaryReader(new MemoryStream(bytes));
            return CreateTable(reader);
        }

        public TableBase CreateTable(BinaryReader reader) {
            // Captured before the header is read, so filePos points at the start of the table's
            // header, not its body.
            long filePos = reader.BaseStream.Position;
            var tableHeader = new TableHeader(reader);

            // TableLength counts five bytes that are not part of the body, so smaller values
            // cannot describe a table.
            if(tableHeader.TableLength < 5)
                return null;

            // A length of 69 yields a 64-byte body. BinaryReader.ReadBytes returns fewer bytes
            // without throwing when the stream ends early. A short body then reaches the table
            // constructors, which index fixed offsets.
            byte[] tableBody = reader.ReadBytes(tableHeader.TableLength - 5);

            // This mapping is what makes the casts in TELVOTRO_LGR's constructor hold; a strategy
            // moved to another class here must be moved there too.
            switch(tableHeader.TableStrategyTELVOTRO) {
                case JALVOLIO.TELVOTRO.Types.TELVOTRO_TableStrategy.Master:
                    return new TELVOTRO_MasterDataTable(tableHeader, tableBody, filePos);
                case Types.TELVOTRO_TableStrategy.Analog1:
                case Types.TELVOTRO_TableStrategy.Analog2:
                case Types.TELVOTRO_TableStrategy.Analog3:
                case Types.TELVOTRO_TableStrategy.Analog4:
                case Types.TELVOTRO_TableStrategy.Analog5:
                case Types.TELVOTRO_TableStrategy.Analog6:
                case Types.TELVOTRO_TableStrategy.Analog7:
                case Types.TELVOTRO_TableStrategy.Analog8:
                    return new TELVOTRO_AnalogInputTable(tableHeader, tableBody, filePos);
                case Types.TELVOTRO_TableStrategy.DigitalOut1:
                case Types.TELVOTRO_TableStrategy.DigitalOut2:
                case Types.TELVOTRO_TableStrategy.DigitalOut3:
                case Types.TELVOTRO_TableStrategy.DigitalOut4:
                case Types.TELVOTRO_TableStrategy.DigitalOut5:
                case Types.TELVOTRO_TableStrategy.DigitalOut6:
                case Types.TELVOTRO_TableStrategy.DigitalOut7:
                case Types.TELVOTRO_TableStrategy.DigitalOut8:
                    return new TELVOTRO_DigitalOutputTable(tableHeader, tableBody, filePos);
                case Types.TELVOTRO_TableStrategy.DigitalAlarm1:
                case Types.TELVOTRO_TableStrategy.DigitalAlarm2:
                case Types.TELVOTRO_TableStrategy.DigitalAlarm3:
                case Types.TELVOTRO_TableStrategy.DigitalAlarm4:
                case Types.TELVOTRO_TableStrategy.DigitalAlarm5:
                case Types.TELVOTRO_TableStrategy.DigitalAlarm6:
                case Types.TELVOTRO_TableStrategy.DigitalAlarm7:
                case Types.TELVOTRO_TableStrategy.DigitalAlarm8:
                    return new TELVOTRO_DigitalAlarmTable(tableHeader, tableBody, filePos);
                case Types.TELVOTRO_TableStrategy.Scratchpad1:
                case Types.TELVOTRO_TableStrategy.Scratchpad2:
                case Types.TELVOTRO_TableStrategy.Scratchpad3:
                case Types.TELVOTRO_TableStrategy.Scratchpad4:
                case Types.TELVOTRO_TableStrategy.Scratchpad5:
                case Types.TELVOTRO_TableStrategy.Scratchpad6:
                case Types.TELVOTRO_TableStrategy.Scratchpad7:
                case Types.TELVOTRO_TableStrategy.Scratchpad8:
                    return new TELVOTRO_ScratchpadTable(tableHeader, tableBody, filePos);
                case Types.TELVOTRO_TableStrategy.ModemControl1:
                case Types.TELVOTRO_TableStrategy.ModemControl2:
                case Types.TELVOTRO_TableStrategy.ModemControl3:
                case Types.TELVOTRO_TableStrategy.ModemControl4:
                case Types.TELVOTRO_TableStrategy.ModemControl5:
                case Types.TELVOTRO_TableStrategy.ModemControl6:
                case Types.TELVOTRO_TableStrategy.ModemControl7:
                case Types.TELVOTRO_TableStrategy.ModemControl8:
                    return new TELVOTRO_ModemControlTable(tableHeader, tableBody, filePos);
                case Types.TELVOTRO_TableStrategy.DataTransfer1:
                case Types.TELVOTRO_TableStrategy.DataTransfer2:
                case Types.TELVOTRO_TableStrategy.DataTransfer3:
                case Types.TELVOTRO_TableStrategy.DataTransfer4:
                case Types.TELVOTRO_TableStrategy.DataTransfer5:
                case Types.TELVOTRO_TableStrategy.DataTransfer6:
                case Types.TELVOTRO_TableStrategy.DataTransfer7:
                case Types.TELVOTRO_TableStrategy.DataTransfer8:
                    return new TELVOTRO_DataTransferTable(tableHeader, tableBody, filePos);
                case Types.TELVOTRO_TableStrategy.ControlAndProfile:
                    return new TELVOTRO_ControlAndProfileTable(tableHeader, tableBody, filePos);
                case Types.TELVOTRO_TableStrategy.Display:
                    return new TELVOTRO_DisplayTable(tableHeader, tableBody, filePos);
                default:
                    // Unknown strategies still produce a table, so the stream advances past them
                    // and they stay in the collection.
                    return new UnimplementedTable(tableHeader, tableBody, filePos);
            }
        }
        #endregion
    }
}
