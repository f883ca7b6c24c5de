/*
 * Reads two fixed 40-character strings from the table body, the initialisation sequence from bytes
 * 0–39 and the dial-out sequence from bytes 40–79, both read-only.
 */
using Tellano.Utils;

namespace JALVOLIO.TELVOTRO
{
    public class TELVOTRO_ModemControlTable : TELVOTRO_TableBase
    {
        public TELVOTRO_ModemControlTable(TableHeader header, byte[] tableBytes, long filePos)
            : base(header, tableBytes, filePos) { }

        public string ModemIniSequence
        {
            get { return TableBody.ReadCharArray(0, 40); }
        }

        public string ModemDialoutSequence
        {
            get { return TableBody.ReadCharArray(40,40); }
        }
    }
}
