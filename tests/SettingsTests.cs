using System;
using System.Configuration;
using System.IO;
using IniHelper;
using IxrivioLogManager;
using Xunit;

namespace Tests
{
    public class SettingsTests
    {
        static string[] LocalSetup(string type)
        {
            string dir = TestFiles.NewFolder();
            Directory.CreateDirectory(dir + "/logs");
            string ini = dir + "\\ixrivio6.ini";
            File.WriteAllText(ini, "[Paths]\nLGRFiles=" + dir + "\\lgr\nDataFiles=" + dir + "\\data\n[Database]\nMSSQLDataSource=localhost\nMSSQLCatalog=ixrivio\nMSSQLUser=ixrivio\nMSSQLPassword=secret\n");
            return new[] { "IxrivioType", type, "IniDirectory", ini, "CurrentDirectory", dir };
        }

        [Fact]
        public void CheckConfigFileFieldsPassesAValidLocalSetup()
        {
            TestFiles.RunWithSettings(ConfigurationManager.Configuration.CheckConfigFileFields, LocalSetup("Local"));
        }

        [Fact]
        public void CheckConfigFileFieldsRejectsTypeInTheWrongCase()
        {
            Assert.Throws<ConfigurationErrorsException>(() => TestFiles.RunWithSettings(ConfigurationManager.Configuration.CheckConfigFileFields, LocalSetup("local")));
        }

        [Fact]
        public void IniReaderLoadsFoldersAndConnectionString()
        {
            string[] setup = LocalSetup("Local");
            TestFiles.RunWithSettings(LoadIni, setup, "dir", Path.GetDirectoryName(setup[3].Replace('\\', '/')));
        }

        static void LoadIni()
        {
            string dir = TestFiles.Data<string>("dir");
            IniReader.Load();
            Assert.Equal(dir + "\\lgr", IniReader.LgrDir);
            Assert.Equal(dir + "\\data", IniReader.DatDir);
            Assert.Equal("Data Source=localhost;Initial Catalog=ixrivio;User Id=ixrivio;Password=secret;", IniReader.ConnStr);
        }

        [Fact]
        public void LogWriterWritesToTheConfiguredFile()
        {
            string marker = "log line " + Guid.NewGuid();
            LogWriter.LogWarning(marker);
            string log = Path.Combine(Path.GetDirectoryName(typeof(LogWriter).Assembly.Location), "logs", DateTime.Now.ToString("dd.MM.yyyy") + ".log");
            Assert.Contains(marker, File.ReadAllText(log));
        }
    }
}
