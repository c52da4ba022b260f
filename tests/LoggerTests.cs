/*
 * Checks the two static loggers against files written into a per-test folder: the error log's line
 * format, its appending, its circular wrap-around and the inputs it refuses, then the backup log's
 * header, its rows and the inputs it refuses. Each test reads back what the logger wrote, so
 * CloseLog or the last write has to come before the assertions. The loggers are static, so a
 * backup path or map name set by one test can still be there in the next.
 */
using System;
using System.IO;
using System.Linq;
using Velviza.FRS.Logger;
using Xunit;

namespace LogovertTests
{
    public class LoggerTests : TempFolderTest
    {
        /// <summary>
        /// Matches the stamp and the comma after it, 24 characters in all: 10 for the date, a
        /// comma, 12 for the time and a comma.
        /// </summary>
        private const string Stamp = @"^\d\d/\d\d/\d{4},\d\d:\d\d:\d\d:\d{3},";

        private string[] ErrorLogLines()
        {
            // Folder already ends in a backslash, so joining the two strings gives the log's full
            // path.
            return File.ReadAllLines(Folder + "ErrorLog.txt");
        }

        [Fact]
        public void ErrorLogWritesTimestampedErrorAndDebugLines()
        {
            ErrorLogger.CreateLog(ErrorLogger.FileType.FlatOpenClose, Folder);
            ErrorLogger.WriteErrorToLog("plain");
            // The expected line shows the second argument filling the {0} placeholder.
            ErrorLogger.WriteErrorToLog("file {0} failed", "a.csv");
            // The expected line shows the three strings joined by commas after the ERROR_LOG tag.
            ErrorLogger.WriteErrorToLog("IOException", "disk full", "at Save()");
            ErrorLogger.WriteDebugToLog("checked");
            ErrorLogger.CloseLog();

            var lines = ErrorLogLines();
            Assert.All(lines, line => Assert.Matches(Stamp, line));
            // Substring(24) drops the stamp and leaves the tag and the message.
            Assert.Equal(new[] { "ERROR_LOG,plain", "ERROR_LOG,file a.csv failed",
                                 "ERROR_LOG,IOException,disk full,at Save()", "DEBUG_LOG,checked" },
                         lines.Select(line => line.Substring(24)));
        }

        [Fact]
        public void FlatLogsAppendToTheExistingLog()
        {
            ErrorLogger.CreateLog(ErrorLogger.FileType.FlatOpenClose, Folder);
            ErrorLogger.WriteErrorToLog("first");
            // Opening the log a second time, as FlatOpen, keeps the lines already in the file.
            ErrorLogger.CreateLog(ErrorLogger.FileType.FlatOpen, Folder);
            ErrorLogger.WriteErrorToLog("second");
            ErrorLogger.CloseLog();

            // Substring(34) skips the 24-character stamp and the 10 characters of ERROR_LOG and
            // its comma, which leaves only the message.
            Assert.Equal(new[] { "first", "second" }, ErrorLogLines().Select(line => line.Substring(34)));
        }

        [Theory]
        [InlineData(ErrorLogger.FileType.CircularOpenClose)]
        [InlineData(ErrorLogger.FileType.CircularOpen)]
        public void CircularLogStartsAgainAtTheTopPastItsSizeLimit(ErrorLogger.FileType type)
        {
            // Each line is about 40 bytes, so the third starts past the limit of 50 and goes to the top.
            ErrorLogger.CreateLog(type, Folder, 50);
            ErrorLogger.WriteErrorToLog("first");
            ErrorLogger.WriteErrorToLog("secnd");
            // With a two-character line break, each line takes 24 + 10 + 5 + 2 = 41 bytes. "first"
            // ends at 41 and "secnd" at 82. Because 82 is past the limit of 50, "third" overwrites
            // "first" at the top.
            ErrorLogger.WriteErrorToLog("third");
            ErrorLogger.CloseLog();

            Assert.Equal(new[] { "third", "secnd" }, ErrorLogLines().Select(line => line.Substring(34)));
            // logcfg.dat is expected to hold the offset just past the line at the top, which is
            // one line's length plus the line break.
            Assert.Equal(ErrorLogLines()[0].Length + Environment.NewLine.Length, int.Parse(File.ReadAllText(Folder + "logcfg.dat")));
        }

        [Fact]
        public void ErrorLogRefusesACircularLogWithoutSizeLimitAndAnEmptyPath()
        {
            var noLimit = Assert.Throws<LoggerException>(
                () => ErrorLogger.CreateLog(ErrorLogger.FileType.CircularOpen, Folder, 0));
            Assert.Equal("A circular log needs a size limit.", noLimit.Message);

            // A flat log is refused an empty folder too.
            var noPath = Assert.Throws<LoggerException>(
                () => ErrorLogger.CreateLog(ErrorLogger.FileType.FlatOpenClose, "", 0));
            Assert.Equal("No log location has been set.", noPath.Message);
        }

        [Fact]
        public void BackupLogWritesHeaderAndTimestampedRows()
        {
            // The LogPath setter requires the closing backslash. The maps subfolder is not created
            // here, so the write has to create it.
            BackupLogger.LogPath = Folder + "maps\\";
            BackupLogger.MapName = "North";
            var ids = new[] { new BackUpData("Range", "1"), new BackUpData("Row", "2") };
            var traits = new[] { new BackUpData("Weight", "3.5") };
            var extra = new[] { new BackUpData("Latitude", "40.1") };

            // The header is written once, and each WriteBackUp call adds one row under it.
            BackupLogger.WriteBackUpHeader(ids, traits, extra, ",");
            BackupLogger.WriteBackUp(ids, traits, extra, ",");
            BackupLogger.WriteBackUp(ids, traits, extra, ",");

            // The file sits in LogPath and is named after MapName with _backup.csv added.
            var lines = File.ReadAllLines(Folder + "maps\\North_backup.csv");
            Assert.Equal(3, lines.Length);
            Assert.Equal("Date,Time,Range,Row,Weight,Latitude", lines[0]);
            // Each row starts with the same stamp as the error log, then the values as ids,
            // traits, extra.
            Assert.All(lines.Skip(1), line => Assert.Matches(Stamp + "1,2,3.5,40.1$", line));
        }

        [Fact]
        public void BackupLogRefusesABadPathAndMissingPathOrMapName()
        {
            var empty = new BackUpData[0];

            // The setter throws at once when the path lacks its closing backslash.
            var badPath = Assert.Throws<LoggerException>(() => BackupLogger.LogPath = Folder + "maps");
            Assert.Equal("The log path must end in a backslash (\\).", badPath.Message);

            // Clears whatever an earlier test left in the static logger, such as a map name, so
            // that the map-name check is the one that fails.
            BackupLogger.ResetBackupLogger();
            BackupLogger.LogPath = Folder;
            var noMap = Assert.Throws<LoggerException>(() => BackupLogger.WriteBackUp(empty, empty, empty, ","));
            Assert.Equal("No map name has been specified.", noMap.Message);

            BackupLogger.MapName = "North";
            // MapName is set before this reset, yet the write fails on the log location, so the
            // reset clears the path set above.
            BackupLogger.ResetBackupLogger();
            var noPath = Assert.Throws<LoggerException>(() => BackupLogger.WriteBackUp(empty, empty, empty, ","));
            Assert.Equal("No log location has been set.", noPath.Message);
        }
    }
}
