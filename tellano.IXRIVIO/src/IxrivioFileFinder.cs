/*
 * Builds Windows paths and search patterns for .dat files under one data folder and opens the
 * matches as DatFileReader objects. Ids are zero-padded to four digits and channels to two, so id
 * 123 channel 5 gives 0123_05.dat for the active file. Names with a further underscore suffix are
 * inactive files, and timestamped files live in a Transients subfolder. The date-range GetFiles
 * opens every file for a channel and keeps only those that overlap the range.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Tellano;

namespace tellano.IXRIVIO
{
    public class IxrivioFileFinder
    {
        string dataPath = "";

        public IxrivioFileFinder(string dataPath)
        {
            // Drops one trailing backslash so later joins with a backslash don't double it.
            if (dataPath.Substring(dataPath.Length - 1, 1) == "\\") this.dataPath = dataPath.Substring(0, dataPath.Length - 1);
            else this.dataPath = dataPath;
        }

        public string[] GetFileList(string PMACID)
        {
            // ?? leaves no room for an inactive file's extra suffix, so this lists the id's active
            // files only.
            return Directory.GetFiles(dataPath, PMACID.PadLeft(4, '0') + "_??.dat");
        }

        public string[] GetFileList(string PMACID, int channelNumber)
        {
            // The * after the channel matches both the active file and its inactive
            // underscore-suffixed files.
            return Directory.GetFiles(dataPath, PMACID.PadLeft(4, '0') + "_" + channelNumber.ToString("D2") + "*.dat");
        }

        public string[] GetTransientFileList(string PMACID, int channelNumber)
        {
            return Directory.GetFiles(dataPath + "\\Transients", PMACID.PadLeft(4, '0') + "_" + channelNumber.ToString("D2") + "*.dat");
        }
        public string[] GetTransientFileList(string PMACID, int channelNumber,DateTime startDate)
        {
            // Matches transient files that start in the given second, whatever their milliseconds.
            return Directory.GetFiles(dataPath + "\\Transients", PMACID.PadLeft(4, '0') + "_" + channelNumber.ToString("D2") 
                + "_("+startDate.Year.ToString("D4")+"-"+startDate.Month.ToString("D2")+"-"+startDate.Day.ToString("D2")
                + ")"+startDate.Hour.ToString("D2")+"."+startDate.Minute.ToString("D2")+"."+startDate.Second.ToString("D2") + "*.dat");
        }

        public string[] GetActiveFileList(string PMACID, int channelNumber)
        {
            // Channel 0 means every active file for the id.
            if (channelNumber == 0)
                return Directory.GetFiles(dataPath, PMACID.PadLeft(4, '0') + "_??.dat");
            else
                return Directory.GetFiles(dataPath, PMACID.PadLeft(4, '0') + "_" + channelNumber.ToString("D2") + ".dat");
        }

        public string[] GetInactiveFileList(string PMACID, int channelNumber)
        {
            return Directory.GetFiles(dataPath, PMACID.PadLeft(4, '0') + "_" + channelNumber.ToString("D2") + "_*.dat");
        }

        public List<DatFileReader> GetFiles(string[] fileList)
        {
            List<DatFileReader> result = new List<DatFileReader>();
            for (int i = 0; i < fileList.Length; i++)
                result.Add(new DatFileReader(fileList[i]));
            return result;
        }

        public DatFileReader GetActiveFile(string PMACID,int channel)
        {
            DatFileReader result = null;
            string filePath = dataPath + "\\" + PMACID.PadLeft(4, '0') + "_" + channel.ToString("D2") + ".dat";
            if (File.Exists(filePath))
                result = new DatFileReader(filePath);
            return result;
        }

        public DatFileReader GetTransientFile(string PMACID, int channel, DateTime startDate)
        {
            DatFileReader result = null;
            // The full name adds milliseconds as three digits, so the start must match to the
            // millisecond.
            string filePath = dataPath + "\\Transients\\" + PMACID.PadLeft(4, '0') + "_" + channel.ToString("D2")
                + "_(" + startDate.Year.ToString("D4") + "-" + startDate.Month.ToString("D2") + "-" + startDate.Day.ToString("D2")
                + ")" + startDate.Hour.ToString("D2") + "." + startDate.Minute.ToString("D2") + "." + startDate.Second.ToString("D2")+"."+startDate.Millisecond.ToString("D3") + ".dat";

            if (File.Exists(filePath))
                result = new DatFileReader(filePath);
           
            return result;
        }

        public List<DatFileReader> GetFiles(string PMACID, int Channel, DateTime startDate, DateTime endDate)
        {
            string[] fileList = GetFileList(PMACID, Channel);
            List<DatFileReader> result = new List<DatFileReader>();
            foreach (string fileName in fileList)
            {
                // Any failure, including a file whose Contents is null, skips that file without
                // notice.
                try
                {
                    DatFileReader file = new DatFileReader(fileName);
                    DateTime fileStartDate = file.Contents.Header.StartDate;
                    DateTime fileEndDate = file.Contents.GetLastReadTime();
                    // Files with no overlap are skipped; readStart and readEnd bound the overlap.
                    if (fileEndDate < startDate || fileStartDate > endDate) continue;
                    DateTime readStart = startDate < fileStartDate ? fileStartDate : startDate;
                    DateTime readEnd = endDate > fileEndDate ? fileEndDate : endDate;
                    if (readStart <= readEnd)
                    {
                        result.Add(file);
                        // The returned collection is dropped; the call matters for its effect on
                        // the contents, such as Linear replacing Records, DataMin and DataMax with
                        // the clipped range.
                        file.Contents.GetData(readStart, readEnd);
                    }
                }
                catch{ }
            }
            return result;
        }
    }
}
