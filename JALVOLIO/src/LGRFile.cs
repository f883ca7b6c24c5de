/*
 * Second wrapper for a logger file. It reads the header, then creates each table through a factory
 * chosen by the header's protocol. It can be built from a file on disk (optionally locked), from a
 * byte array, or from a header plus one buffer per table. A locked file keeps its stream open
 * until UnLock, Dispose or the finalizer releases it; unlocked file streams are closed right after
 * reading. Save has two modes. If any table grew or shrank, the whole file is rewritten. Otherwise
 * the header and the flagged tables are written in place at their recorded positions.
 */
using System;
using System.IO;
using System.Threading;
using JALVOLIO.TELVOTRO;
using JALVOLIO.Cello6;
using JALVOLIO.GPS;


namespace JALVOLIO
{
    public class LGRFile : IDisposable
    {
        /// <summary>
        /// Used by Save, WriteFile and WriteDebug. It stays empty for objects built from a header
        /// and table buffers.
        /// </summary>
        private string fileName = "";

        private LGRHeader header;

        private TableCollection tables = new TableCollection();

        /// <summary>
        /// A file stream for disk opens, which is closed again after reading unless locked. A
        /// MemoryStream for the byte-array constructor. Null for the buffer constructor.
        /// </summary>
        private Stream lgrStream;

        private bool locked;

        public LGRHeader Header
        {
            get { return header; }
        }

        public TableCollection Tables
        {
            get { return tables; }
        }

        public LGRFile(string fileName, bool lockFile)
        {
            OpenFileStream(fileName, lockFile);
        }

        /// <summary>
        /// Pads the id to at least four digits and adds a backslash when missing. For example, path
        /// "C:\logs" and id 42 give "C:\logs\0042.lgr"; id 12345 stays "12345.lgr". The path must
        /// not be empty, since its last character is read.
        /// </summary>
        public LGRFile(string path, int pmacid, bool lockFile)
        {
            string fileName = pmacid.ToString();
            while (fileName.Length < 4)
            {
                fileName = "0" + fileName;
            }
            if (path[path.Length - 1] != '\\')
            {
                path = path + @"\";
            }
            fileName = fileName + ".lgr";
            OpenFileStream(path + fileName, lockFile); 
        }

        public LGRFile(string fileName, byte[] fileBytes)
        {
            this.fileName = fileName;
            lgrStream = new MemoryStream(fileBytes);
            // The reader must wrap lgrStream, because readContents checks lgrStream's position to
            // know when to stop.
            readContents(new BinaryReader(lgrStream));
            
        }

        public LGRFile(LGRHeader header, byte[][] tableBuffers)
        {
            this.header = header;
            // Each buffer becomes one table, in the given order. The factory depends on the
            // header, so header must be set first.
            var factory = getFactory();
            foreach (var buffer in tableBuffers)
            {
                tables.Add(factory.CreateTable(buffer));
            }
        }

        ~LGRFile()
        {
            // Releases the file lock when the object is collected without Dispose having been
            // called.
            if (locked) UnLock();
        }

        private void OpenFileStream(string fileName, bool lockFile)
        {
            FileInfo fi = new FileInfo(fileName);

            if (!fi.Exists)
            {
                // Unlike LGR.Open, a missing file throws here instead of returning null.
                throw new FileNotFoundException();
            }

            locked = lockFile;
            this.fileName = fileName;

            // A failure to open or parse closes the stream and reaches the caller.
            try
            {
                //retry up to 5 times
                //with exponentially increasing wait to see if file is available
                int waitint = 100;
                int retryCount = 0;

                while (true)
                {
                    try
                    {
                        if (lockFile)
                        {
                            lgrStream = File.Open(fileName, FileMode.Open, FileAccess.ReadWrite, FileShare.None);
                        }
                        else
                        {
                            lgrStream = File.Open(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                        }
                        break;
                    }
                    catch (IOException e)
                    {
                        // Only IOException is retried, with the same doubling wait from 100 ms to
                        // 1600 ms; the sixth failure is rethrown. Any other exception goes
                        // straight to the outer handler.
                        if (retryCount > 4) throw e;

                        Thread.Sleep(waitint);
                        waitint *= 2;
                        retryCount++;
                    }
                }

                readContents(new BinaryReader(lgrStream));
            }
            catch
            {
                // Resetting locked stops the finalizer and Dispose from acting on a stream that
                // has already been closed here.
                locked = false;
                if (lgrStream != null) lgrStream.Close();
                throw;
            }

            if (!lockFile && lgrStream != null) lgrStream.Close();
        }

        private void readContents(BinaryReader reader)
        {
            header = new LGRHeader(reader);
            var factory = getFactory();
            
            // Reads tables while more than seven bytes remain, that is, more than one table
            // header. The two-byte end marker is therefore never read as a table. For example, a
            // 60-byte header followed only by the marker gives a length of 62; 60 + 7 < 62 is
            // false, so the file has no tables.
            while (lgrStream.Position + 7 < lgrStream.Length)
            {
                tables.Add(factory.CreateTable(reader));
            }
        }

        private ITableFactory getFactory()
        {
            switch (header.LoggerProtocol)
            {
                case Tellano.Logger_Protocol.serial_telvotro:
                    return new TELVOTRO.TELVOTRO_TableFactory();
                case Tellano.Logger_Protocol.gps:
                case Tellano.Logger_Protocol.ethernet_gps:
                    return new GPS_TableFactory();
                case Tellano.Logger_Protocol.cello:
                    return new C6_TableFactory();
                default:
                    // A protocol without a factory throws, so no LGRFile can be built for it.
                    throw new Exception("Logger Type Not supported");
            }
        }
        
        public void Dispose()
        {
            if (locked) UnLock();
        }

        public void Save()
        {
            Save(TableEdited.Rx | TableEdited.TxStrategyOrB427 | TableEdited.TxCfgOrLgrOnB755);
        }

        /// <summary>
        /// A table that has been extended has a changed length, so every table after it moves. That
        /// case needs a full rewrite; otherwise each table keeps its place and can be patched at
        /// FilePos.
        /// </summary>
        public void Save(TableEdited ModifiedTableFlags)
        {
            var extended = false;

            for (int i = 0; i < Tables.Count; i++)
            {
                if(Tables[i].Header.Extended)
                {
                    extended = true;
                    break;
                }
            }
            
            if(extended)
            {
                foreach (var tableBase in tables)
                {
                    // As in LGR.Save, the given flags are ORed in and then bit 0x02 is cleared,
                    // here for every table.
                    if (ModifiedTableFlags > 0)
                    {
                        tableBase.Header.TableEdited |= (int)ModifiedTableFlags;
                    }
                    const int invMask = 253; // 11111101
                    tableBase.Header.TableEdited = (tableBase.Header.TableEdited & invMask);
                }
                
                WriteFile(fileName);
                return;
            }

            // The header is rewritten only when one of its setters has run.
            if (Header.Edited)
            {
                Header.UpdateFile(fileName, (FileStream)lgrStream);
            }
            for (int i = 0; i < Tables.Count; i++)
            {
                // Only tables whose edited flags carry the Tx bit are written in place; all others
                // are left untouched on disk.
                if ((Tables[i].Header.TableEdited & (int)TableEdited.Tx) > 0)
                {
                    if (ModifiedTableFlags > 0)
                    {
                        Tables[i].Header.TableEdited |= (int)ModifiedTableFlags;
                    }
                    const int invMask = 253; // 11111101
                    Tables[i].Header.TableEdited = (Tables[i].Header.TableEdited & invMask);
                    Tables[i].UpdateFile(fileName, (FileStream)lgrStream);
                }
            }
        }
        
        public void Write(Stream stream)
        {
            var writer = new BinaryWriter(stream);
            Header.Write(writer);
            foreach (TableBase t in tables)
            {
                t.Write(writer);
            }
            writer.Write((ushort)0);
        }

        
        /// <summary>
        /// File.Create creates or empties the file. If that fails, for example because this
        /// object's own locked stream holds it, the content is written into lgrStream from its
        /// start instead. That fallback stream is left open, since the object owns it.
        /// </summary>
        private void WriteFile(string newName)
        {
            Stream saveFile = null;
            bool newFileCreated = false;
            
            try
            {
                saveFile = File.Create(newName);
                newFileCreated = true;
            }
            catch
            {
                saveFile = lgrStream;
                saveFile.Position = 0;
            }
            
            Write(saveFile);

            if (newFileCreated) saveFile.Close();
        }

        public void UnLock()
        {
            // Disposes the stream whether or not it was locked; lgrStream keeps its reference.
            locked = false;

            if (lgrStream != null)
            {
                lgrStream.Dispose();
            }
        }

        public void WriteDebug()
        {

            // Writes a .txt beside the file, with the same name, containing the header fields and
            // a dump of each table.
            using (var writer = new StreamWriter(Path.ChangeExtension(fileName, ".txt")))
            {
                writer.Write("Config Name:     ");
                writer.WriteLine(Header.CfgFileName);
                writer.Write("Logger Type:     ");
                writer.WriteLine(Header.LoggerProtocol);
                writer.Write("SiteName:        ");
                writer.WriteLine(Header.SiteName);
                writer.Write("TelephoneNumber: ");
                writer.WriteLine(Header.TelephoneNumber);


                foreach (TableBase table in tables)
                {
                    writer.Write("\r\nTable:          ");
                    writer.WriteLine(table.Header.TableNumber);
                    writer.Write("Strategy:       ");
                    writer.WriteLine(table.Header.TableStrategyByte);
                    writer.Write("Length:         ");
                    writer.WriteLine(table.Header.TableLength);
                    writer.Write("Content Length: ");
                    writer.WriteLine(table.Header.ContentLength);

                    for (int i = 0; i < table.TableBody.Length; i++)
                    {
                        writer.Write(table.TableBody[i].ToString("x2"));
                    }
                    writer.Write("\r\n");
                    for (int i = 0; i < table.TableBody.Length; i++)
                    {
                        // Bytes above 32 print as a space plus the character, so every byte takes
                        // two columns. The rest, space included, print as two hex digits: 0x41
                        // gives " A", 0x20 gives "20".
                        if (table.TableBody[i] > 32)
                        {
                            writer.Write(" ");
                            writer.Write((char) table.TableBody[i]);
                        }
                        else
                        {
                            writer.Write(table.TableBody[i].ToString("x2"));
                        }
                    }
                    writer.Write("\r\n");
                }
                writer.Close();
            }
        

        }

        /// <summary>
        /// Counts differing positions over tbl1's length only. tbl2 must be at least that long, and
        /// its extra bytes are ignored. For example, {1,2,3} against {1,0,3,9} gives 1.
        /// </summary>
        public static int CompareTables(TableBase tbl1, TableBase tbl2)
        {
            int errorCount = 0;
            for (int i = 0; i < tbl1.TableBody.Length; i++)
            {
                if (tbl1.TableBody[i] != tbl2.TableBody[i])
                {
                    errorCount++;
                }
            }
            return errorCount;
        }


    }
}
