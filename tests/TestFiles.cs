using System;
using System.Linq;
using System.Xml.Linq;
using System.IO;
using Tellano;
using tellano.IXRIVIO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Makes the files that the tests read: a fresh folder per test, .dat files written through
    /// the library's own header writer, and app settings changed for the length of a test.
    /// </summary>
    static class TestFiles
    {
        public static string NewFolder()
        {
            string dir = Path.Combine(Path.GetTempPath(), "ixrivio-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>
        /// Writes &lt;dir&gt;\&lt;site padded to 4&gt;_&lt;channel padded to 2&gt;.dat and returns its path, joined
        /// with a backslash as the code joins it.
        /// </summary>
        public static string WriteDat(string dir, int site, int channel, int strategy, DateTime start, int interval, double range, double offset, byte[] data, string units = "m")
        {
            string path = dir + "\\" + site.ToString("D4") + "_" + channel.ToString("D2") + ".dat";
            using (var writer = new BinaryWriter(File.Create(path)))
            {
                new DatHeader(site.ToString(), channel, "Site " + site, (Dat_Strategy)strategy, start, interval, "Level", units, range, offset).WriteHeader(writer);
                writer.Write(data);
            }
            return path;
        }

        /// <summary>
        /// Runs a static test body in a new application domain whose configuration file is the
        /// tests' own with the given app settings changed, as a host started with that file would
        /// see them. Values for the body go through AppDomain.SetData; a failure comes back as
        /// the body's exception.
        /// </summary>
        public static void RunWithSettings(CrossAppDomainDelegate body, string[] keysAndValues, params object[] data)
        {
            string baseDir = AppDomain.CurrentDomain.BaseDirectory;
            var config = XDocument.Load(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile);
            XElement settings = config.Root.Element("appSettings");
            for (int i = 0; i < keysAndValues.Length; i += 2)
            {
                settings.Elements("add").Where(e => (string)e.Attribute("key") == keysAndValues[i]).Remove();
                settings.Add(new XElement("add", new XAttribute("key", keysAndValues[i]), new XAttribute("value", keysAndValues[i + 1])));
            }
            string file = Path.Combine(NewFolder(), "host.config");
            config.Save(file);
            AppDomain domain = AppDomain.CreateDomain("settings", null, new AppDomainSetup { ApplicationBase = baseDir, ConfigurationFile = file });
            try
            {
                for (int i = 0; i < data.Length; i += 2)
                    domain.SetData((string)data[i], data[i + 1]);
                domain.DoCallBack(new Runner { Body = body }.Run);
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        /// <summary>Carries a failure that cannot cross domains back as its text.</summary>
        [Serializable]
        class Runner
        {
            public CrossAppDomainDelegate Body;

            public void Run()
            {
                try
                {
                    Body();
                }
                catch (Exception e) when (!e.GetType().IsSerializable)
                {
                    throw new Exception(e.ToString());
                }
            }
        }

        public static T Data<T>(string name)
        {
            return (T)AppDomain.CurrentDomain.GetData(name);
        }
    }
}
