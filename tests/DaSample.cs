using System;
using System.IO;

namespace Tests
{
    /// <summary>
    /// A data folder for the DA plug-in: .lgr files of a GPS (site 12), a Cello6 (site 14, two
    /// channels of 0.5 and 10 per pulse) and a TELVOTRO (site 15) logger under lgr\, strategy-2
    /// .dat files for their channels under dat\, and the sites and channels in the database, the
    /// first of them channel 1 of site 11, which has no files.
    /// </summary>
    static class DaSample
    {
        public static readonly DateTime Start = new DateTime(2024, 1, 5, 10, 0, 0);

        public static string Create()
        {
            string dir = TestFiles.NewFolder();
            string lgr = dir + "\\lgr", dat = dir + "\\dat";
            Directory.CreateDirectory(dir + "/lgr");
            Directory.CreateDirectory(dir + "/dat");
            LgrFiles.Write(lgr, 12, LgrFiles.Gps, "North Reservoir",
                LgrFiles.LoggerType("N1000", "Cello 4"),
                LgrFiles.GpsMemoryLow(0x01 | 0x20, 800, 200),
                LgrFiles.Notepad(new[] { "Level", "10.00 m", "0", "1000", "0" }));
            LgrFiles.Write(lgr, 14, LgrFiles.Cello, "East Meter",
                LgrFiles.LoggerType("C261", "Cello 6"),
                LgrFiles.GpsMemoryLow(0x02 | 0x10, 100, 10, 2),
                LgrFiles.Notepad(new[] { "Flow", "10.00 l/s", "0", "1000", "0" }, new[] { "Return", "10.00 l/s", "0", "1000", "0" }),
                LgrFiles.C6Installation(15, new[] { new byte[] { 0x81, 5 }, new byte[] { 0x01, 1 } }),
                LgrFiles.C6Alarms(10, 2, 3, 1));
            LgrFiles.Write(lgr, 15, LgrFiles.Telvotro, "West Tank",
                LgrFiles.TelvotroAnalog(1, 50, 200, 0x01, "Level"));
            foreach (int site in new[] { 12, 14, 15 })
                TestFiles.WriteDat(dat, site, 1, 2, Start, 9000, 254, 0, new byte[] { 10, 20, (byte)(site + 30) });
            TestFiles.WriteDat(dat, 14, 2, 2, Start, 9000, 127, 0, new byte[] { 33 });
            TestDatabase.Sample(Start);
            TestDatabase.Run("DELETE FROM Channels");
            TestDatabase.Run("INSERT INTO Sites (SiteId, SiteName) VALUES (14, 'East Meter'), (15, 'West Tank')");
            TestDatabase.Run("INSERT INTO Channels (SiteId, Channel) VALUES (11, 1), (12, 1), (14, 1), (14, 2), (15, 1)");
            return dir;
        }

        /// <summary>The app settings of an IXRIVIO-mode start on the folder.</summary>
        public static string[] Settings(string dir, string type = "IXRIVIO")
        {
            return new[] { "IxrivioType", type, "JalvoLioFolder", dir + "\\lgr", "IxrivioDataFolder", dir + "\\dat",
                "CurrentDirectory", AppDomain.CurrentDomain.BaseDirectory, "RefreshRate", "200" };
        }
    }
}
