/*
 * Builds .lgr files with LgrFiles, opens them through LGR.Open and casts the result to the device
 * class that the protocol and logger type lead to, then checks the decoded fields. Tests that
 * change values open with true, edit, then Save and Close, and reopen read-only to see the change
 * survive. Failed opens are expected to return null or throw, and to leave the file free for
 * exclusive access.
 */
using System;
using System.IO;
using System.Linq;
using JALVOLIO;
using JALVOLIO.Cello6;
using JALVOLIO.GPS;
using JALVOLIO.GPS.Types;
using JALVOLIO.TELVOTRO;
using Tellano;
using Xunit;

namespace Tests
{
    public class JalvolioTests
    {
        /// <summary>
        /// Site 12 with one channel, Level, whose raw 0 to 1000 maps to 10.00 m, with the low alarm
        /// enabled, the input high, and raw thresholds 800 and 200.
        /// </summary>
        static string GpsFile(string dir, string siteName = "North Reservoir")
        {
            return LgrFiles.Write(dir, 12, LgrFiles.Gps, siteName,
                LgrFiles.LoggerType("N1000", "Cello 4"),
                LgrFiles.GpsMemoryLow(0x01 | 0x20, 800, 200),
                LgrFiles.Notepad(new[] { "Level", "10.00 m", "0", "1000", "0" }));
        }

        [Fact]
        public void OpensAGpsFile()
        {
            var lgr = (GPS_LGR)LGR.Open(GpsFile(TestFiles.NewFolder()), false);
            Assert.Equal(Device.GPS, lgr.DeviceType);
            Assert.Equal("North Reservoir", lgr.Header.SiteName);
            GPS_Channel channel = lgr.Channels[0];
            Assert.Equal("Level", channel.Name);
            // Engineering value is raw over input range times output range: 800/1000*10 = 8 and
            // 200/1000*10 = 2.
            Assert.Equal(8, channel.HighThresholdEngineering);
            Assert.Equal(2, channel.LowThresholdEngineering);
            // Flags 0x01|0x20 set the low-enable bit and the input-high bit as LgrFiles lays them
            // out.
            Assert.True(channel.LowAlarmEnabled);
            Assert.False(channel.HighAlarmEnabled);
            Assert.True(channel.InputCurrentlyHigh);
            Assert.False(channel.InputCurrentlyLow);
            Assert.Equal(TimeSpan.FromMinutes(15), channel.RateToTimespan("15 MIN"));

            // A range without unit text still gives its scale and decimals. The second channel
            // has a strategy but is not selected, and the first a negative profile offset.
            byte[] memory = LgrFiles.GpsMemoryLow(0, 1500, 500, 2);
            // Index 7 + n is body byte n, past the table's seven-byte prefix. 0x52 is the second
            // channel's strategy byte, written here without its low bit.
            memory[7 + 0x52] = 3 << 1;
            // 0xFF 0xFE at the first channel's profile offset reads as the signed value -2.
            memory[7 + 0x250] = 0xFF;
            memory[7 + 0x251] = 0xFE;
            var bare = (GPS_LGR)LGR.Open(LgrFiles.Write(TestFiles.NewFolder(), 13, LgrFiles.Gps, "Bare", memory,
                LgrFiles.Notepad(new[] { "Level", "2.50", "0", "1000", "0" }, new[] { "Flow", "2.50", "0", "1000", "0" })), false);
            // Range text "2.50" with no unit: 1500/1000*2.5 = 3.75 and 500/1000*2.5 = 1.25.
            Assert.Equal(3.75, bare.Channels[0].HighThresholdEngineering);
            Assert.Equal(1.25, bare.Channels[0].LowThresholdEngineering);
            Assert.Null(bare.Channels[1]);
            Assert.Equal(-2, bare.MemoryLow.Channels[0].ProfileOffset);
        }

        [Fact]
        public void SettingsTablesReadAndWriteTheirFields()
        {
            byte[] sms = new byte[17];
            // Six bytes from offset 6 hold the year within the century, month, day, hour, minute
            // and second, which ChangeProposalTimeout reads back as one DateTime.
            new byte[] { 24, 1, 5, 10, 30, 0 }.CopyTo(sms, 6);
            var lgr = (GPS_LGR)LGR.Open(LgrFiles.Write(TestFiles.NewFolder(), 19, LgrFiles.Gps, "Settings",
                LgrFiles.Table(0x02, 1, new byte[0x300]), LgrFiles.Table(0x07, 2, sms), LgrFiles.Table(0x14, 3, new byte[1200])), false);
            Assert.Equal(new DateTime(2024, 1, 5, 10, 30, 0), ((GPS_CelloSMSTable)lgr.Tables[GPS_TableStrategy.CelloSMSTable]).ChangeProposalTimeout);

            NewlogGprsSetup2 apn = ((GPS_GPRS2)lgr.Tables[GPS_TableStrategy.GPRS2]).APN;
            apn.CliCsdMatch2 = "01234567890";
            // Writing the first match after the second must leave the second as it was, so the two
            // 11-character fields do not overlap.
            apn.CliCsdMatch1 = "09876543210";
            Assert.Equal("01234567890", apn.CliCsdMatch2);

            lgr.MemoryLow.DialoutDetails.GSMClass = "B";
            Assert.Equal("B", lgr.MemoryLow.DialoutDetails.GSMClass);
        }

        [Fact]
        public void ControlModeWithoutAStepTimeAndAOneByteProfile()
        {
            // Every control setting is zero: no profile step time and the profile pointer at 0.
            string dir = TestFiles.NewFolder();
            // Logger type R2000 under the GPS protocol opens as a Regulo, and its all-zero control
            // table reads as Fixed.
            var regulo = (Regulo_LGR)LGR.Open(LgrFiles.Write(dir, 17, LgrFiles.Gps, "Valve", LgrFiles.LoggerType("R2000", "Regulo"),
                LgrFiles.GpsMemoryLow(0, 0, 0), LgrFiles.Table(0x03, 2, new byte[16])), false);
            Assert.Equal(ReguloControlType.Fixed, regulo.ControlMode);

            var modulo = (Modulo_LGR)LGR.Open(LgrFiles.Write(dir, 18, LgrFiles.Gps, "Valve", LgrFiles.LoggerType("R1000", "Modulo"),
                LgrFiles.GpsMemoryLow(0, 0, 0), LgrFiles.Table(0x03, 2, new byte[16]), LgrFiles.Table(0x05, 3, new byte[768])), false);
            Assert.Equal(ReguloControlType.Fixed, modulo.ControlMode);
            // Writing -1 and reading it back shows that profile entries are signed.
            modulo.ControlProfiles[0][5] = -1;
            Assert.Equal(-1, modulo.ControlProfiles[0][5]);
        }

        [Fact]
        public void GpsThresholdAndEnableSaveAndReadBack()
        {
            // Non-ASCII letters in the site name check the header round trip; LgrFiles writes the
            // name as Latin-1.
            string path = GpsFile(TestFiles.NewFolder(), "R\u00e9servoir \u00e9t\u00e9");
            var lgr = (GPS_LGR)LGR.Open(path, true);
            GPS_Channel channel = lgr.Channels[0];
            // GetRawValue turns 9.5 m back into raw units, 9.5/10*1000 = 950, which reads back as
            // 9.5 after saving.
            channel.HighThreshold = (ushort)channel.GetRawValue(9.5);
            channel.HighAlarmEnabled = true;
            // The channel has no alarm profile yet: the first write adds its table.
            channel.AlarmProfile[3] = 300;
            Assert.Equal(300, channel.AlarmProfile[3]);
            lgr.Save();
            lgr.Close();

            var reopened = (GPS_LGR)LGR.Open(path, false);
            Assert.Equal(9.5, reopened.Channels[0].HighThresholdEngineering);
            Assert.True(reopened.Channels[0].HighAlarmEnabled);
            Assert.Equal(300, reopened.Channels[0].AlarmProfile[3]);
            // The first write to AlarmProfile added exactly one profile table, and saving kept it.
            Assert.Single(reopened.Tables.OfType<GPS_ProfileTable>());
            Assert.Equal("R\u00e9servoir \u00e9t\u00e9", reopened.Header.SiteName);
        }

        /// <summary>
        /// Two channels whose profiles stand in the cello profiles table at 0x8000 and 0x9000; the
        /// first entry is mis-sized, the second holds its day of 96 readings when rightSized.
        /// </summary>
        static string CelloProfilesFile(string dir, bool rightSized)
        {
            byte[] memory = LgrFiles.GpsMemoryLow(0x01, 800, 200, 2);
            // These are the high bytes of the two channels' profile pointers: 0x8000 for channel 0
            // and 0x9000 for channel 1.
            memory[7 + 0x270] = 0x80;
            memory[7 + 0x272] = 0x90;
            // The entry at 0x8000 holds ten bytes, far short of a day of 96 two-byte readings.
            var profiles = new System.Collections.Generic.List<byte> { 0x80, 0, 0, 10, 2 };
            profiles.AddRange(new byte[10]);
            // 192 bytes are 96 readings of two bytes each; the mis-sized case has 20.
            int length = rightSized ? 192 : 20;
            profiles.AddRange(new byte[] { 0x90, 0, 0, (byte)length, 2 });
            for (int i = 0; i < length / 2; i++)
                profiles.AddRange(new byte[] { 0, (byte)(100 + i) });
            profiles.AddRange(new byte[2]);
            return LgrFiles.Write(dir, 16, LgrFiles.Gps, "Profiles", memory,
                LgrFiles.Notepad(new[] { "Level", "10.00 m", "0", "1000", "0" }, new[] { "Flow", "10.00 l/s", "0", "1000", "0" }),
                LgrFiles.Table(0x08, 3, profiles.ToArray()));
        }

        [Fact]
        public void RemovingAMisSizedCelloProfileKeepsTheOthersInPlace()
        {
            string dir = TestFiles.NewFolder();
            var lgr = (GPS_LGR)LGR.Open(CelloProfilesFile(dir, true), false);
            Assert.Equal(100, lgr.Channels[1].AlarmProfile[0]);
            Assert.Equal(195, lgr.Channels[1].AlarmProfile[95]);

            // With the second entry mis-sized too, the file still opens.
            Assert.NotNull(LGR.Open(CelloProfilesFile(dir, false), false));
        }

        [Fact]
        public void MissingAndUnparsableFiles()
        {
            string dir = TestFiles.NewFolder();
            // A file that does not exist opens as null.
            Assert.Null(LGR.Open(dir + "\\9999.lgr", false));

            // A notepad without the memory table that its channels read fails to parse.
            string broken = LgrFiles.Write(dir, 13, LgrFiles.Gps, "Broken", LgrFiles.Notepad(new[] { "Level", "10.00 m", "0", "1000", "0" }));
            Assert.Null(LGR.Open(broken, true));
            // Opening with FileShare.None succeeds only if the failed open let go of the file.
            using (File.Open(broken, FileMode.Open, FileAccess.ReadWrite, FileShare.None)) { }

            // A profile table too short to parse is left out; the rest of the file still opens.
            string shortProfile = LgrFiles.Write(dir, 14, LgrFiles.Gps, "Profiles",
                LgrFiles.GpsMemoryLow(0, 0, 0),
                LgrFiles.Notepad(new[] { "Level", "10.00 m", "0", "1000", "0" }),
                LgrFiles.Table(0x12, 3, new byte[] { 0x41, 0 }));
            var lgr = (GPS_LGR)LGR.Open(shortProfile, false);
            Assert.Equal("Level", lgr.Channels[0].Name);

            // LGRFile hands on the failure to read a file of no known protocol, and leaves it unlocked.
            string unknown = LgrFiles.Write(dir, 15, 9, "Unknown");
            // Protocol 9 is none of Gps, Telvotro or Cello.
            Assert.ThrowsAny<Exception>(() => new LGRFile(unknown, true));
            using (File.Open(unknown, FileMode.Open, FileAccess.ReadWrite, FileShare.None)) { }

            // A header read from a file too short to hold one is written back with empty names.
            var written = new MemoryStream();
            // Ten zero bytes are too short to hold a header, yet it is written back at the full 60
            // bytes that LgrFiles.Write gives a header.
            new LGRHeader(new BinaryReader(new MemoryStream(new byte[10]))).Write(new BinaryWriter(written));
            Assert.Equal(60, written.Length);
        }

        static string C6File(string dir, params byte[] installationTrailing)
        {
            // Site 14 under the Cello protocol, with one Flow channel, an installation table with
            // log rate 15 and four volumes per pulse, and alarm high/low thresholds of 10/2 and
            // 30/4 for channels 1 and 2.
            return LgrFiles.Write(dir, 14, LgrFiles.Cello, "East Meter",
                LgrFiles.LoggerType("C261", "Cello 6"),
                LgrFiles.GpsMemoryLow(0x03, 100, 10),
                LgrFiles.Notepad(new[] { "Flow", "10.00 l/s", "0", "1000", "0" }),
                LgrFiles.C6Installation(15, new[] { new byte[] { 0x81, 5 }, new byte[] { 0x01, 1 }, new byte[] { 0x82, 25 }, new byte[] { 0x83, 125 } }, installationTrailing),
                LgrFiles.C6Alarms(10, 2, 30, 4));
        }

        [Fact]
        public void C6InstallationAndAlarmsReadAndCommit()
        {
            string path = C6File(TestFiles.NewFolder());
            var lgr = (C6_LGR)LGR.Open(path, true);
            Assert.Equal(Device.C6, lgr.DeviceType);
            Assert.Equal(15, lgr.Installation.LogRate);
            // A volume per pulse is the mantissa times ten to the exponent, and the exponent
            // byte's top bit makes it negative: 0x81 5 is 5*10^-1 = 0.5, and 0x01 1 is 1*10^1 =
            // 10.
            Assert.Equal(new[] { 0.5, 10 }, lgr.Installation.Channels.Take(2).Select(c => c.VolumePerPulse));
            Assert.Equal(new[] { 1, 2 }, lgr.Alarms.Channels.Take(2).Select(c => c.Index));
            Assert.Equal(30, lgr.Alarms.Channels[1].HighThreshold);
            Assert.Equal(2, lgr.Alarms.Channels[0].LowThreshold);

            lgr.Alarms.Channels[1].HighThreshold = 45;
            // Commit returns true here, and after Save and Close the reopened file shows 45 while
            // channel 1 keeps 10.
            Assert.True(lgr.Alarms.Commit());
            lgr.Save();
            lgr.Close();

            var reopened = (C6_LGR)LGR.Open(path, false);
            Assert.Equal(45, reopened.Alarms.Channels[1].HighThreshold);
            Assert.Equal(10, reopened.Alarms.Channels[0].HighThreshold);
        }

        [Fact]
        public void CommittingTheInstallationKeepsItsValuesAndLeavesNoStaleTable()
        {
            // The logger date and, after it, the bytes of a whole table that the installation
            // table does not keep.
            string path = C6File(TestFiles.NewFolder(), new byte[] { 24, 1, 5, 10, 0, 0 }.Concat(LgrFiles.C6Alarms(1, 1)).ToArray());
            var lgr = (C6_LGR)LGR.Open(path, true);
            // The table count before the commit. The reopened file must have as many, so the
            // trailing alarm-table bytes are not saved as a table of their own.
            int tables = lgr.Tables.Count;
            Assert.True(lgr.Installation.Commit());
            lgr.Save();
            lgr.Close();

            var reopened = (C6_LGR)LGR.Open(path, false);
            Assert.Equal(tables, reopened.Tables.Count);
            // Alarms keep the thresholds C6File gave, 30 for channel 2, not those of the trailing
            // C6Alarms(1, 1).
            Assert.Equal(30, reopened.Alarms.Channels[1].HighThreshold);
            // All four volumes survive the commit, including 0x82 25 = 0.25 and 0x83 125 = 0.125.
            Assert.Equal(new[] { 0.5, 10, 0.25, 0.125 }, reopened.Installation.Channels.Take(4).Select(c => c.VolumePerPulse));
        }

        [Fact]
        public void TelvotroAnalogAlarmsReadAndSave()
        {
            // The third input is unconfigured: its range is zero.
            byte[] spare = LgrFiles.TelvotroAnalog(3, 0, 0, 0, "Spare");
            // Body byte 3 is the middle byte of the range float 0x04 0xA0 0x00; clearing it leaves
            // the range at zero.
            spare[7 + 3] = 0;
            // Inputs 1 and 2 carry status 0x01 and 0x02, which read below as the high and the low
            // alarm bits.
            string path = LgrFiles.Write(TestFiles.NewFolder(), 15, LgrFiles.Telvotro, "West Tank",
                LgrFiles.TelvotroAnalog(1, 50, 200, 0x01, "Level"),
                LgrFiles.TelvotroAnalog(2, 0, 127, 0x02, "Pressure"), spare);
            var lgr = (TELVOTRO_LGR)LGR.Open(path, true);
            Assert.Equal(Device.DU_400, lgr.DeviceType);
            var first = lgr.AnalogInput[0];
            Assert.True(first.AlarmStatus.AlarmHigh);
            Assert.False(first.AlarmStatus.AlarmLow);
            Assert.True(lgr.AnalogInput[1].AlarmStatus.AlarmLow);
            Assert.Equal(7.87, first.AlarmLevelHigh);
            Assert.Equal(1.97, first.AlarmLevelLow);
            Assert.Equal("Pressure", lgr.AnalogInput[1].Measurand);
            Assert.Equal(0, lgr.AnalogInput[2].Range);

            first.AlarmLevelHigh = 9;
            first.AlarmActionCodes[15] = 0x0102;
            first.AlarmMask.AlarmHigh = true;
            first.AlarmDialout.AlarmLow = true;
            lgr.Save();
            lgr.Close();

            var reopened = ((TELVOTRO_LGR)LGR.Open(path, false)).AnalogInput[0];
            // Compared to one decimal place, since the level goes back through a raw byte and 9
            // returns only approximately.
            Assert.Equal(9, reopened.AlarmLevelHigh, 1);
            Assert.True(reopened.AlarmMask.AlarmHigh);
            // The low mask bit, never set, stays clear.
            Assert.False(reopened.AlarmMask.AlarmLow);
            Assert.True(reopened.AlarmDialout.AlarmLow);
            Assert.Equal(0x0102, reopened.AlarmActionCodes[15]);
            Assert.Equal("Level", reopened.Measurand);
        }

        [Fact]
        public void LgrFileOpensSavesAndWritesItsDump()
        {
            // The file gets an upper-case .LGR extension, and the dump is then looked for at the
            // same name with .txt.
            string path = GpsFile(TestFiles.NewFolder()).Replace(".lgr", ".LGR");
            File.Move(path.Replace(".LGR", ".lgr"), path);
            using (var file = new LGRFile(path, true))
            {
                // GPS_LGR is built over an already open LGRFile; saving and the dump go through
                // the file, which the using block disposes.
                var gps = new GPS_LGR(file);
                gps.Channels[0].LowThreshold = 300;
                file.Save();
                file.WriteDebug();
            }
            // Raw 300 on the 0 to 1000 input with a 10.00 m range is 3 m.
            Assert.Equal(3, ((GPS_LGR)LGR.Open(path, false)).Channels[0].LowThresholdEngineering);
            string dump = File.ReadAllText(path.Replace(".LGR", ".txt"));
            Assert.Contains("North Reservoir", dump);
            // The dump holds a line of "Strategy:", spaces and a number.
            Assert.Matches(@"Strategy: +\d+\r?\n", dump);
        }
    }
}
