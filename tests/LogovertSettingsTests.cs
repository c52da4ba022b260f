/*
 * Checks that a save and a load round-trip both folders through the shared settings file under the
 * common application data folder. It also checks that loading works while another reader holds
 * that file, and that a missing or broken file loads as defaults. These tests use the machine's
 * real settings file.
 */
using System;
using System.IO;
using LogovertDesktop;
using Xunit;

namespace LogovertTests
{
    public class LogovertSettingsTests
    {
        private static readonly string SettingsFile = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
            @"AllaLix\Logovert\LogovertSettings.xml");

        [Fact]
        public void SaveKeepsBothFoldersForTheNextLoad()
        {
            new LogovertSettings { LastInputFolder = @"C:\Trials\North", ErrorLogPath = @"D:\Logs\" }.Save();

            var loaded = new LogovertSettings();
            loaded.Load();
            Assert.Equal(@"C:\Trials\North", loaded.LastInputFolder);
            Assert.Equal(@"D:\Logs\", loaded.ErrorLogPath);

            // A file that the user may only read, here held by a reader that shares it for reading.
            using (new FileStream(SettingsFile, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                // Load has to work even while the read handle above is open.
                loaded = new LogovertSettings();
                loaded.Load();
                Assert.Equal(@"C:\Trials\North", loaded.LastInputFolder);
            }
        }

        [Fact]
        public void LoadFallsBackToDefaultsWhenTheFileIsMissingOrMalformed()
        {
            foreach (var setUp in new Action[] { () => File.Delete(SettingsFile),
                                                 () => File.WriteAllText(SettingsFile, "<config><LastInput") })
            {
                // Saving a non-empty folder first means an empty result after Load shows the
                // default and not the saved value.
                new LogovertSettings { LastInputFolder = @"C:\Trials\North" }.Save();
                setUp();

                var settings = new LogovertSettings();
                settings.Load();
                Assert.Equal("", settings.LastInputFolder);
                // In both the deleted case and the truncated case, Load leaves a file containing
                // the closing config tag.
                Assert.Contains("</config>", File.ReadAllText(SettingsFile));
            }
        }
    }
}
