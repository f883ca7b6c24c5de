/*
 * Loads a .dat payload from an existing header and data, from an in-memory byte image, or from a
 * file on disk. It then picks a contents decoder by the header's strategy and records any decoding
 * failure instead of throwing it. The stream id joins the file's id and channel, and it gains a
 * statistical index once SetStatisticalIndex swaps in a single-value decoder. CropFile writes a
 * new header followed by only the readings or events inside a time window. While writing, it moves
 * the header's start date and puts it back afterwards.
 */
using System;
using System.IO;
using Tellano;

namespace tellano.IXRIVIO
{
    public class DatFileReader
    {
        /// <summary>
        /// Set by BuildContents when the strategy is unknown, a decoder throws, or the header
        /// failed to parse; such failures are kept here rather than thrown.
        /// </summary>
        bool invalidFile = false;        
        /// <summary>
        /// Id and channel joined by an underscore, e.g. "123_5"; GetStreamID appends the
        /// statistical index.
        /// </summary>
        string streamid = "";
        /// <summary>
        /// Stays -1 until SetStatisticalIndex is called.
        /// </summary>
        int statisticalIndex = -1;
        string lastError = "";

        public DatFileReader(DatHeader header, DateTime lastModified, byte[] data)
        {
            streamid = header.IxrivioID + "_" + header.Channel;
            FileName = streamid + ".dat";
            LastModified = lastModified;
            BuildContents(header, data);
        }

        public DatFileReader(byte[] fileBytes, string ixrivioId, int channel)
        {
            streamid = ixrivioId + "_" + channel.ToString();
            MemoryStream fileStream = new MemoryStream(fileBytes);
            BinaryReader reader = new BinaryReader(fileStream);
            DatHeader header = new DatHeader(reader, ixrivioId, channel);
            byte[] data = null;
            // 78 is the fixed header size (30+1+12+2+15+10+4+4 bytes); data stays null when
            // nothing follows the header.
            if (fileStream.Length > 78) data = reader.ReadBytes((int)fileStream.Length - 78);
            reader.Close();
            fileStream.Close();
            BuildContents(header, data);
        }

        public DatFileReader(string FileName)
        {
            this.FileName = FileName;
            LastModified = File.GetLastWriteTime(FileName);
            int ixrivioId = 0;
            int channel = 0;
            try
            {
                // The two characters after the first underscore are the channel, and the text
                // between the last backslash and that underscore is the id, e.g. ...\0123_05.dat
                // gives channel 5 and id 123; any value not yet parsed when one fails stays 0.
                channel = Convert.ToInt32(FileName.Substring(FileName.IndexOf("_") + 1, 2));
                string pathToId = FileName.Substring(0, FileName.IndexOf("_"));
                ixrivioId = Convert.ToInt32(pathToId.Substring(pathToId.LastIndexOf("\\") + 1));
            }
            catch { }
            streamid = ixrivioId.ToString() + "_" + channel.ToString();
            DatHeader fileHeader = null;
            byte[] bytes = null;
            // FileShare.ReadWrite lets the file be opened while another process still has it open
            // for writing.
            using (FileStream fileStream = File.Open(FileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                using (BinaryReader reader = new BinaryReader(fileStream))
                {
                    fileHeader = new DatHeader(reader, ixrivioId.ToString(), channel);
                    if (fileStream.Length > 78) bytes = reader.ReadBytes((int)fileStream.Length - 78);
                    fileStream.Flush();
                    reader.Close();
                }
                fileStream.Dispose();
            }
            BuildContents(fileHeader, bytes);
        }

        /// <summary>
        /// An unknown strategy or any exception from a decoder leaves Contents as it was (null for
        /// a new reader) and sets invalidFile and lastError instead of propagating.
        /// </summary>
        private void BuildContents(DatHeader header, byte[] data)
        {
            try
            {
                switch (header.Strategy)
                {
                    case Dat_Strategy.Strategy02:
                        Contents = new Strategy02(header, data);
                        break;
                    case Dat_Strategy.Strategy03:
                        Contents = new Strategy03(header, data);
                        break;
                    case Dat_Strategy.Strategy08:
                        Contents = new Strategy08(header, data);
                        break;
                    case Dat_Strategy.Strategy10:
                        Contents = new Strategy10(header, data);
                        break;
                    case Dat_Strategy.Strategy17:
                        Contents = new Strategy17(header, data);
                        break;
                    case Dat_Strategy.Strategy20:
                        Contents = new Strategy20(header, data);
                        break;
                    case Dat_Strategy.Strategy33:
                        Contents = new Strategy33(header, data);
                        break;
                    default:
                        throw new Exception("Stratergy Not Implemented.");

                }
                // A decoder was built, but reading the header hit an error, so the file is still
                // flagged.
                if (!Contents.Header.Valid)
                {
                    invalidFile = true;
                    lastError = "Invalid Header";
                }
            }
            catch (Exception e)
            {
                invalidFile = true;
                lastError = e.Message;
            }

        }

        public string GetStreamID()
        {
            // With no index set the result ends in an underscore, e.g. "123_5_"; with index 2 it
            // is "123_5_2".
            return streamid + "_" + (statisticalIndex > -1 ? statisticalIndex.ToString() : "");
        }

        public void SetStatisticalIndex(int index)
        {
            // Only strategy 03 can be reduced here; the new decoder reads the same header and
            // bytes but takes just the byte at index, and Contents is replaced so later reads see
            // only that value.
            if (Contents.Header.Strategy == Dat_Strategy.Strategy03)
            {
                Contents = new Strategy03Single(Contents.Header, Contents.Data);
                ((Strategy03Single)Contents).ValueIndex = index;
                statisticalIndex = index;
            }
            else throw new Exception("Cannot convert none statistical file");
        }


        public bool InvalidFile
        {
            get { return invalidFile; }
        }

        public string LastError
        {
            get { return lastError; }
        }

        public IxrivioContentsBase Contents { get; set; }

        public string FileName { get; set; }
        public DateTime LastModified { get; set; }

        /// <summary>
        /// Returns a complete .dat image: the header with StartDate moved to the first kept
        /// reading, then the kept readings or events. A start later than end throws.
        /// </summary>
        public byte[] CropFile(DateTime start, DateTime end)
        {
            if (start > end) throw new Exception("Start must not be greater than end!");
            BinaryWriter writer = new BinaryWriter(new MemoryStream());

            // Interval is in tenths of a second, so Interval 10 gives a one-second step.
            TimeSpan interval = new TimeSpan(0, 0, 0, 0, Contents.Header.Interval * 100);
            DateTime headerStartDate = Contents.Header.StartDate;
            DateTime startDate = Contents.Header.StartDate;
            DateTime endDate = Contents.GetLastReadTime();
            if (Contents.IsLinear)
            {
                int startReadIndex = 0;
                // Exclusive end index: the number of whole readings in the payload.
                int endReadIndex = Contents.Data.Length / Contents.BytesPerReading;
                if (start > Contents.Header.StartDate)
                {
                    // Rounding to 6 places before Ceiling stops floating error from pushing an
                    // exact boundary up one reading. Example: with a 1 s interval, a start 2.5 s
                    // after StartDate gives index 3 and a new start date 3 s after it.
                    startReadIndex = Convert.ToInt32(Math.Ceiling(Math.Round((Convert.ToDouble(start.Ticks) - Contents.Header.StartDate.Ticks) / interval.Ticks, 6)));
                    startDate = startDate.AddTicks(interval.Ticks * startReadIndex);
                }
                if (end < endDate)
                {
                    // One past the last reading at or before end, so a reading exactly at end is kept.
                    endReadIndex = Convert.ToInt32(Math.Floor(Math.Round((Convert.ToDouble(end.Ticks) - Contents.Header.StartDate.Ticks) / interval.Ticks, 6))) + 1;
                }
                // Moving the header start makes the first kept reading fall at index 0 of the
                // cropped file.
                Contents.Header.StartDate = startDate;
                Contents.Header.WriteHeader(writer);
                if (startReadIndex < endReadIndex)
                {
                    // Example: 2 bytes per reading and indices 3 to 8 copy bytes 6 to 15; an empty
                    // window writes only the header.
                    int startIndex = startReadIndex*Contents.BytesPerReading;
                    byte[] buffer = new byte[endReadIndex*Contents.BytesPerReading - startIndex];
                    Array.Copy(Contents.Data, startIndex, buffer, 0, buffer.Length);
                    writer.Write(buffer);
                }
            }
            else
            {
                int startReadIndex = 0;
                // Inclusive end index, unlike the linear branch.
                int endReadIndex = Contents.Records.Count - 1;
                if (start > Contents.Header.StartDate)
                {
                    // First event at or after start; the header then takes the time of the event
                    // just before it, if there is one.
                    startReadIndex = Contents.FindReadIndex(start, true);
                    if (startReadIndex>0) startDate = Contents.Records[startReadIndex-1].ReadTime;
                }
                if (end < endDate) endReadIndex = Contents.FindReadIndex(end, false);
                Contents.Header.StartDate = startDate;
                Contents.Header.WriteHeader(writer);
                for (int i = startReadIndex; i <= endReadIndex; i++) Contents.WriteRead(writer, i);
            }
            // Restores the in-memory header so only the returned bytes carry the new start date.
            Contents.Header.StartDate = headerStartDate;
            writer.BaseStream.Position = 0;
            BinaryReader reader = new BinaryReader(writer.BaseStream);
            return reader.ReadBytes((int)writer.BaseStream.Length);
        }

        /// <summary>
        /// Reads only the 78-byte header, with the same name parsing as the file constructor, and
        /// decodes no data.
        /// </summary>
        public static DatHeader ReadHeader(string fileName)
        {
            DatHeader fileHeader = null;
            int ixrivioId = 0;
            int channel = 0;
            try
            {
                channel = Convert.ToInt32(fileName.Substring(fileName.IndexOf("_") + 1, 2));
                string pathToId = fileName.Substring(0, fileName.IndexOf("_"));
                ixrivioId = Convert.ToInt32(pathToId.Substring(pathToId.LastIndexOf("\\") + 1));
            }
            catch { }
            using (FileStream fileStream = File.Open(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                using (BinaryReader reader = new BinaryReader(fileStream))
                {
                    fileHeader = new DatHeader(reader, ixrivioId.ToString(), channel);
                    fileStream.Flush();
                    reader.Close();
                }
            }
            return fileHeader;
        }
    }
}
