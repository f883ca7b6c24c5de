/*
 * Holds the fixed 60-byte file header. Byte 0 carries the Temporary flag in its top bit and the
 * protocol in its low seven bits. Byte 1 is the alarm flag. Then come the site name (30 bytes),
 * telephone number (15) and config name (13), each zero-padded Latin-1. The four public setters
 * mark the header Edited; parsing clears that mark once it is done. Write and UpdateFile put the
 * same 60 bytes back at the start of the file.
 */
using System.IO;
using Tellano;

namespace JALVOLIO
{
    public class LGRHeader
    {
        /// <summary>
        /// Bits of a table header's edited flags.
        /// </summary>
        public static class EditedFlags
        {
            /// <summary>The table was changed here and is written by the next save.</summary>
            public const int TableEdited = 0x02;
        }

        /// <summary>
        /// Set only by the constructors.
        /// </summary>
        public Logger_Protocol LoggerProtocol { get; private set; }

        public bool Temporary
        {
            get { return temporary; }
            set
            {
                Edited = true;
                temporary = value;
            }
        }

        public bool ReactToAlarms
        {
            get { return reactToAlarms; }
            set
            {
                Edited = true;
                reactToAlarms = value;
            }
        }

        public string SiteName
        {
            get { return siteName; }
            set
            {
                Edited = true;
                siteName = value;
            }
        }

        public string TelephoneNumber
        {
            get { return telephoneNumber; }
            set
            {
                Edited = true;
                telephoneNumber = value;
            }
        }

        /// <summary>
        /// Unlike the four fields below, setting this never marks the header edited, and only the
        /// constructors can set it.
        /// </summary>
        public string CfgFileName { get; private set; } = string.Empty;

        /// <summary>
        /// Becomes true through any of the Temporary, ReactToAlarms, SiteName or TelephoneNumber
        /// setters.
        /// </summary>
        public bool Edited { get; private set; }
        
        private string siteName = string.Empty;
        private string telephoneNumber = string.Empty;
        private bool temporary = false;
        private bool reactToAlarms = false;
        public const int MAXSITENAME = 30;
        public const int MAXTELNUM = 15;
        public const int MAXLOGCFG = 13;

        public LGRHeader(BinaryReader reader)
        {
            const int HEADER_SIZE = 60;

            // This checks the stream's total length, not the bytes left. For a shorter stream
            // nothing is read: protocol is the enum's zero value, the strings are empty and Edited
            // is false.
            if (reader.BaseStream.Length < HEADER_SIZE) return;

            var headBytes = reader.ReadBytes(HEADER_SIZE);


            // For example, byte 0 of 0x83 gives Temporary true and protocol 3.
            Temporary = (headBytes[0] & 0x80) > 0;
            LoggerProtocol = (Logger_Protocol)(headBytes[0] & 0x7F);
            // Only exactly 1 counts as true, which matches the 1 or 0 that Write stores.
            ReactToAlarms = headBytes[1] == 1;
            var index = 2;

            SiteName = BytesToString(ref headBytes, index, MAXSITENAME);
            index += MAXSITENAME;

            TelephoneNumber = BytesToString(ref headBytes, index, MAXTELNUM);
            index += MAXTELNUM;

            // Offsets run 2, 32, 47; the names fill the last 58 of the 60 bytes.
            CfgFileName = BytesToString(ref headBytes, index, MAXLOGCFG);

            // The setters above set Edited while parsing, so it is cleared to show the header
            // matches the file.
            Edited = false;
        }

        /// <summary>
        /// Runs the setters, so a header built this way starts with Edited true.
        /// </summary>
        public LGRHeader(Logger_Protocol loggerProtocol, bool reactToAlarms, string siteName, string telephoneNumber, string cfgFileName)
        {
            LoggerProtocol = loggerProtocol;
            Temporary = false;
            ReactToAlarms = reactToAlarms;
            SiteName = siteName;
            TelephoneNumber = telephoneNumber;
            CfgFileName = cfgFileName;

        }

        /// <summary>
        /// Text ends at the first zero byte; without one the whole fixed field is returned. Each
        /// byte is one character (Latin-1), as writeString writes it back.
        /// </summary>
        private string BytesToString(ref byte[] bytes, int start, int length)
        {
            var temp = System.Text.Encoding.GetEncoding(28591).GetString(bytes, start, length);
            var stop = temp.IndexOf('\0');
            if (stop > -1)
            {
                return temp.Substring(0, stop);
            }
            return temp;
        }

        internal void UpdateFile(string FileName, FileStream fileStream)
        {
            FileStream saveStream = null;
            bool tempFile = false;
            try
            {
                // An exclusive open of its own, closed after writing. If it fails, for instance
                // because the caller's stream already holds the file, the given stream is used and
                // left open.
                saveStream = new FileStream(FileName, FileMode.Open, FileAccess.ReadWrite, FileShare.None);
                tempFile = true;
            }
            catch
            {
                saveStream = fileStream;
            }

            // Overwrites only the first 60 bytes; the tables after the header are not touched.
            saveStream.Position = 0;
            var writer = new BinaryWriter(saveStream);

            try
            {
                Write(writer);
            }
            finally
            {
                if (tempFile) saveStream.Close();
            }
        }

        /// <summary>
        /// Writes all 60 bytes: the protocol and alarm bytes, then the three zero-padded names.
        /// </summary>
        public void Write(BinaryWriter writer)
        {
            // For example, protocol 5 with Temporary set gives 5 + 128 = 133. A protocol value
            // above 127 loses its top bit.
            var lpTemp = (byte)((((int)LoggerProtocol) & 127) + (temporary ? 128 : 0));

            writer.Write(lpTemp);
            writer.Write((byte)(reactToAlarms ? 1 : 0));

            writeString(writer, siteName, MAXSITENAME);
            writeString(writer, TelephoneNumber, MAXTELNUM);
            writeString(writer, CfgFileName, MAXLOGCFG);

        }

        /// <summary>
        /// Cuts or pads to exactly length bytes, one byte a character (Latin-1), so a header read
        /// and written again keeps every byte.
        /// </summary>
        private void writeString(BinaryWriter writer, string value, int length)
        {
            // The value must not be null. For example, a 20-character site name keeps its first 30
            // characters only if it had that many; a 40-character one is cut to 30.
            if (value.Length > length)
            {
                value = value.Substring(0, length);
            }
            writer.Write(System.Text.Encoding.GetEncoding(28591).GetBytes(value));
            // Pads with zeros so each field takes exactly its length: "AB" in the 13-byte field is
            // 2 bytes followed by 11 zeros.
            for (var i = value.Length; i < length; i++)
            {
                writer.Write((byte)0);
            }
        }

        public static LGRHeader Create(Stream stream)
        {
            // Parsing starts at the stream's current position, not at offset 0.
            var reader = new BinaryReader(stream);
            return new LGRHeader(reader);
        }

    }
}
