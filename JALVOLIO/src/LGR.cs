/*
 * Loads a logger file into memory and writes it back. Open(string) opens the file, retrying while
 * it is busy, and parses it through Open(Stream). Open(Stream) reads the header and hands the
 * header and stream to a builder chosen by the header's protocol. A locked open keeps the
 * exclusive stream in LgrFileStream for Save. An unlocked open closes the stream once parsing
 * ends, so that object cannot be saved. Save needs the locked stream; Close and Dispose release
 * it.
 */
using System;
using System.IO;
using System.Threading;
using Tellano;

namespace JALVOLIO
{
    public class LGR : IDisposable
    {
        public LGRHeader Header { get; set; }

        public TableCollection Tables { get; set; }

        public Device DeviceType { get; set; }

        public Logger_Protocol Protocol { get; set; }

        public int MajorVersion { get; set; }

        public int MinorVersion { get; set; }

        public string FileName { get; set; }

        internal FileStream LgrFileStream { get; set; }

        /// <summary>
        /// Casts the Device enum value straight to a char, so the enum's underlying numbers act as
        /// character codes.
        /// </summary>
        public char DeviceCode
        {
            get
            {
                return (char)DeviceType;
            }
        }

        /// <summary>
        /// Leaves the device undefined and the version at 0.0; the other properties stay unset
        /// until a builder or caller fills them.
        /// </summary>
        public LGR()
        {
            DeviceType = Device.UNDEFINED;
            MajorVersion = 0;
            MinorVersion = 0;
 
        }

        /// <summary>
        /// Returns null instead of throwing in three cases: the file is missing, it stays
        /// unopenable after the retries, or it fails to parse.
        /// </summary>
        public static LGR Open(string fileName, bool lockFile)
        {
            if (!File.Exists(fileName)) return null;

            FileStream logStream = null;

            //retry up to 5 times
            //with exponentially increasing wait to see if file is available
            int waitint = 100;
            // On each failure the wait doubles: 100, 200, 400, 800 and 1600 ms. The sixth failed
            // attempt finds retryCount at 5 and gives up, after about 3.1 s of sleeping.
            int retryCount = 0;

            while (true)
            {
                try
                {
                    if (lockFile)
                    {
                        // FileShare.None keeps every other opener out until this stream is closed,
                        // which is what lets Save rewrite the file safely.
                        logStream = File.Open(fileName, FileMode.Open, FileAccess.ReadWrite, FileShare.None);
                    }
                    else
                    {
                        // A read-only open that still lets other processes read and write the file
                        // meanwhile.
                        logStream = File.Open(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                    }
                    break;
                }
                catch
                {
                    if (retryCount > 4) return null;

                    Thread.Sleep(waitint);
                    waitint *= 2;
                    retryCount++;
                }
            }
            
            LGR newLGR = null;
            try
            {
                newLGR = Open(logStream);
            }
            catch
            {
                // A file that fails to parse is not left open (and locked).
            }
            if (newLGR == null)
            {
                logStream.Close();
                return null;
            }
            newLGR.FileName = fileName;
            if (lockFile)
            {
                // Only a locked open keeps the stream; Save throws while LgrFileStream is null.
                newLGR.LgrFileStream = logStream;
            }
            else
            {
                logStream.Close();
                logStream.Dispose();
            }
            return newLGR;
        }
        
        /// <summary>
        /// Reads from the stream's current position, and the builder continues straight after the
        /// header. Any protocol without a builder yields null.
        /// </summary>
        public static LGR Open(Stream stream)
        {
            var header = LGRHeader.Create(stream);
            switch (header.LoggerProtocol)
            {
                case Logger_Protocol.ethernet_gps:
                case Logger_Protocol.gps:
                    return GPS.GPS_LGR.Build(header, stream);
                case Logger_Protocol.serial_telvotro:
                    return TELVOTRO.TELVOTRO_LGR.Build(header, stream);
                case Logger_Protocol.cello:
                    return Cello6.C6_LGR.Build(header, stream);
                    
                default:
                    return null;
            }
        }

        public void Save()
        {
            Save(TableEdited.Rx | TableEdited.TxStrategyOrB427 | TableEdited.TxCfgOrLgrOnB755);
        }

        /// <summary>
        /// Each table first gets ModifiedTableFlags ORed in, then bit 0x02 cleared, so the saved
        /// flags never carry that bit even when it was passed in. Passing 0 only clears that bit.
        /// </summary>
        public void Save(TableEdited ModifiedTableFlags)
        {
            if (LgrFileStream == null)
            {
                throw new System.Exception("File must be open with lock for saving!");
            }

            foreach (var table in Tables)
            {
                if (ModifiedTableFlags > 0)
                {
                    table.Header.TableEdited |= (int)ModifiedTableFlags;
                }
                const int invMask = 253; // 11111101
                table.Header.TableEdited = (table.Header.TableEdited & invMask);
            }

            // Rewrites from the start and cuts the file where the new content ends, so no old tail
            // is left to be read as tables.
            LgrFileStream.Position = 0;
            // The layout is the header, each table in collection order, then a two-byte zero.
            Write(LgrFileStream);
            LgrFileStream.SetLength(LgrFileStream.Position);
        }

        public void Write(Stream stream)
        {
            var writer = new BinaryWriter(stream);
            Header.Write(writer);
            foreach (var t in Tables)
            {
                t.Write(writer);
            }
            // A table header whose length reads as 0 is taken as the end of the tables.
            writer.Write((ushort)0); //end table identifier
        }

        public void Close()
        {
            Dispose();
            // Clearing the reference makes a later Save throw instead of writing to a closed
            // stream.
            LgrFileStream = null;
        }
        
        public void Dispose()
        {
            if (LgrFileStream != null)
            {
                LgrFileStream.Close();
                LgrFileStream.Dispose();
            }

        }
    }
}
