/*
 * Wraps a parsed Cello6 log file and picks out its typed configuration tables. Build reads tables
 * from a stream one after another through a single C6_TableFactory, then the constructor looks up
 * each kind by strategy in the collection and keeps a reference, exposed through read-only
 * properties. A kind that is absent, or that parsed to a different table class, leaves its
 * property null.
 */
using System.IO;
using JALVOLIO.Cello6.Types;
using JALVOLIO.GPS;
using JALVOLIO.GPS.Types;

namespace JALVOLIO.Cello6
{
    public class C6_LGR : GPS_LGR
    {
        readonly C6_AlarmsTable alarms;
        readonly C6_DialoutTable dialout;
        readonly C6_GPRSTable gprs;
        readonly C6_InstallationTable installation;
        readonly C6_PulseOutputsTable pulseOutputs;
        readonly C6_ThresholdsTable thresholds;

        public C6_LGR(LGRFile lgr)
            : this(lgr.Header, lgr.Tables)
        {}

        public C6_LGR(LGRHeader header, TableCollection tables) :
            base(header, tables)
        {
            // The header's protocol value is copied onto this object.
            Protocol = header.LoggerProtocol;

            TableBase tbl = null;

            if (Tables.TryGetTable(C6_TableStrategy.Alarms, out tbl))
                alarms = tbl as C6_AlarmsTable;

            if (Tables.TryGetTable(C6_TableStrategy.Dialout, out tbl))
                dialout = tbl as C6_DialoutTable;

            // The advanced GPRS table is tried first, so when both exist the plain GPRS table is
            // not used.
            if (Tables.TryGetTable(C6_TableStrategy.AdvancedGPRS, out tbl) ||
                Tables.TryGetTable(C6_TableStrategy.GPRS, out tbl))
                gprs = tbl as C6_GPRSTable;

            // Likewise Installation119 takes precedence over Installation.
            if (Tables.TryGetTable(C6_TableStrategy.Installation119, out tbl) ||
                Tables.TryGetTable(C6_TableStrategy.Installation, out tbl))
                installation = tbl as C6_InstallationTable;

            // The notepad table is attached only when an installation table was found; otherwise
            // it stays reachable only through Tables.
            if (installation != null)
            {
                if (Tables.TryGetTable(GPS_TableStrategy.Notepad, out tbl))
                    installation.NotepadTable = tbl as GPS_NotepadTable;
            }

            if (Tables.TryGetTable(C6_TableStrategy.PulseOutputs, out tbl))
                pulseOutputs = tbl as C6_PulseOutputsTable;

            if (Tables.TryGetTable(C6_TableStrategy.Thresholds, out tbl))
                thresholds = tbl as C6_ThresholdsTable;
        }

        #region Properties

        public C6_AlarmsTable Alarms
        {
            get { return alarms; }
        }

        public C6_DialoutTable Dialout
        {
            get { return dialout; }
        }

        public C6_GPRSTable GPRS
        {
            get { return gprs; }
        }

        public C6_InstallationTable Installation
        {
            get { return installation; }
        }

        public C6_PulseOutputsTable PulseOutputs
        {
            get { return pulseOutputs; }
        }

        public C6_ThresholdsTable Thresholds
        {
            get { return thresholds; }
        }

        #endregion
        
        internal static LGR Build(LGRHeader header, Stream stream)
        {
            TableCollection tables = new TableCollection();
            // One reader and one factory serve the whole stream, so state the factory gathers from
            // earlier tables carries over to later ones.
            BinaryReader reader = new BinaryReader(stream);

            C6_TableFactory TableFactory = new C6_TableFactory();

            // Reading stops once seven or fewer bytes remain after the current position, so such a
            // tail is never parsed as a table.
            while (stream.Position + 7 < stream.Length)
            {
                tables.Add(TableFactory.CreateTable(reader));
            }

            return new C6_LGR(header, tables);
        }
    }
}
