/*
 * Exposes fixed-length ASCII text fields of a table as properties. Addresses are absolute;
 * TableByteEditor subtracts startAddress to find each field in the table body.
 */
using JALVOLIO.Utils;

namespace JALVOLIO
{
    public class NewlogGprsSetup2 : TableByteEditor
    {
        public NewlogGprsSetup2(TableBase table, ushort startAddress) : base(table, startAddress)
        {
        }

        /// <summary>
        /// The three APN fields are 16 bytes each and sit back to back at 1072, 1088 and 1104. With
        /// startAddress 1024, this one begins at body index 48. A field that runs past the body
        /// reads as empty.
        /// </summary>
        public string ApnServerName2
        {
            get
            {
                return GetString(1072, 16);
            }
            set
            {
                SetString(1072, 16, value);
            }
        }

        public string ApnUserName2
        {
            get
            {
                return GetString(1088, 16);
            }
            set
            {
                SetString(1088, 16, value);
            }
        }

        public string ApnPassword2
        {
            get
            {
                return GetString(1104, 16);
            }
            set
            {
                SetString(1104, 16, value);
            }
        }

        /// <summary>
        /// The first match field ends where the second, 16 bytes on, begins.
        /// </summary>
        public string CliCsdMatch1
        {
            get
            {
                return GetString(2128,16);
            }
            set
            {
                SetString(2128, 16, value);
            }
        }

        public string CliCsdMatch2
        {
            // Unlike the other fields this one is 23 bytes long, running from 2144 up to 2167.
            get
            {
                return GetString(2144,23);
            }
            set
            {
                SetString(2144, 23, value);
            }
        }
    }
}
