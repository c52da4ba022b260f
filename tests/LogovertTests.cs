/*
 * Feeds sample logs of each layout through Logovert.LogovertFile and compares the CSV lines it
 * writes. The layouts are note taking, plot, strip, FRS mobile and sensor backup, and the tests
 * also cover filler rows, a missing input and an unknown line. Errors come back through
 * ErrorOccured into _errors. The constructor creates the error log in the test folder, so the
 * lines logged there can be read. The last test checks which files BackupLogList takes from a
 * folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LogovertDesktop;
using LogovertDesktop.Exceptions;
using Velviza.FRS.Logger;
using Xunit;

namespace LogovertTests
{
    public class LogovertTests : TempFolderTest
    {
        /// <summary>
        /// Filled by the ErrorOccured handler that each Convert call attaches; an empty list means
        /// no error event was raised.
        /// </summary>
        private readonly List<LogovertErrorEventArgs> _errors = new List<LogovertErrorEventArgs>();

        public LogovertTests()
        {
            // As MainWindow does before converting.
            ErrorLogger.CreateLog(ErrorLogger.FileType.CircularOpenClose, Folder, 5242880);
        }

        /// <summary>
        /// Writes to trial.csv in the test folder every time, and returns null when no output file
        /// was made, which is how a failed conversion shows here.
        /// </summary>
        private string[] Convert(string inFile, bool includeRawData = false)
        {
            var logovert = new Logovert();
            logovert.ErrorOccured += (sender, e) => _errors.Add(e);
            logovert.LogovertFile(inFile, Folder + "trial.csv", includeRawData);
            return File.Exists(Folder + "trial.csv") ? File.ReadAllLines(Folder + "trial.csv") : null;
        }

        /// <summary>
        /// A call with a single string binds to the path overload, because C# prefers a normal form
        /// over a params expansion. This overload therefore gets two or more lines and writes them
        /// to in.csv first.
        /// </summary>
        private string[] Convert(params string[] lines)
        {
            File.WriteAllLines(Folder + "in.csv", lines);
            return Convert(Folder + "in.csv");
        }

        [Fact]
        public void NoteTakingLogGivesOneRowPerPlotSortedByTheFirstId()
        {
            // Each input line carries one trait of one plot. The output gives each plot one row
            // with a column per trait name, and Date and Time are dropped.
            var output = Convert("Date,Time,Range,Row,Table,TraitName,TraitData",
                                 "01/02/2020,10:00:00:000,2,1,A,Height,95",
                                 "01/02/2020,10:00:01:000,1,1,A,Height,90",
                                 "01/02/2020,10:00:02:000,1,1,A,Lodging,3");

            // Plot 1 sorts first although it came second. Plot 2 has no Lodging reading, so its
            // row ends in an empty field.
            Assert.Equal(new[] { "Range,Row,Table,Height,Lodging", "1,1,A,90,3", "2,1,A,95," }, output);
            Assert.Empty(_errors);
        }

        [Fact]
        public void PlotLogNamesTraitsByTheHeaderAndSkipsTareLines()
        {
            // The tare line and the moisture-curve line hold no plot and are skipped.
            var output = Convert("Date,Time,Range,Row,Table,Weight,Moisture,Test Weight",
                                 "01/02/2020,10:00:00:000,Tare Performed",
                                 "01/02/2020,10:00:01:000,Moisture Curve: 4",
                                 "01/02/2020,10:00:02:000,1,2,A,3.5,12,55");

            Assert.Equal(new[] { "Range,Row,Table,Weight,Moisture,Test Weight", "1,2,A,3.5,12,55" }, output);

            // One converter converting a second file writes that file's header and rows alone.
            var logovert = new Logovert();
            // The converter is used again for second.csv, whose trait names differ, so it must not
            // carry over the header from first.csv.
            logovert.LogovertFile(Folder + "in.csv", Folder + "first.csv", false);
            File.WriteAllLines(Folder + "in.csv", new[] { "Date,Time,Range,Row,Table,Weight,Height,Width",
                                                          "01/02/2020,10:00:00:000,7,1,B,4.0,80,20" });
            logovert.LogovertFile(Folder + "in.csv", Folder + "second.csv", false);
            Assert.Equal(new[] { "Range,Row,Table,Weight,Height,Width", "7,1,B,4.0,80,20" },
                         File.ReadAllLines(Folder + "second.csv"));
        }

        [Fact]
        public void StripLogKeepsOnlyRowsWhoseCycleHoldsTOrZero()
        {
            // The Cycle column only filters rows and is not written out.
            var output = Convert("Date,Time,Range,Row,Table,Cycle,Height,Width",
                                 "01/02/2020,10:00:00:000,1,1,A,T1,80,20",
                                 "01/02/2020,10:00:01:000,2,1,A,3,81,21",
                                 "01/02/2020,10:00:02:000,3,1,A,10,82,22");

            // T1 holds a T and 10 holds a 0, so both rows stay, while 3 holds neither and is
            // dropped.
            Assert.Equal(new[] { "Range,Row,Table,Height,Width", "1,1,A,80,20", "3,1,A,82,22" }, output);
        }

        [Fact]
        public void FrsMobileLogKeepsTheLastReadingAndRemovesDeletedOnes()
        {
            var output = Convert("Date,Time,Range,Row,Height,Lodging",
                                 "01/02/2020,10:00:00:000,1,1,50,",
                                 "01/02/2020,10:00:01:000,1,1,55,",
                                 "01/02/2020,10:00:02:000,2,1,,2",
                                 "01/02/2020,10:00:03:000,2,1,60,",
                                 "01/02/2020,10:00:04:000,2,1,deleted,");
            // For plot 1,1, 55 replaces 50. For plot 2,1, 60 is then deleted, so Height is empty,
            // and the earlier Lodging of 2 stays.
            Assert.Equal(new[] { "Range,Row,Height,Lodging", "1,1,55,", "2,1,,2" }, output);

            // A header of under six columns is an FRS mobile header too.
            output = Convert("Date,Time,Range,Row,Height", "01/02/2020,10:00:00:000,1,1,50");
            Assert.Equal(new[] { "Range,Row,Height", "1,1,50" }, output);

            // A seven-column FRS mobile log is read as FRS mobile, not as note taking.
            output = Convert("Date,Time,Range,Row,Height,Lodging,Color", "01/02/2020,10:00:00:000,1,2,,3,");
            // Height and Color have no value in any row, so both are left out of the header and of
            // the row.
            Assert.Equal(new[] { "Range,Row,Lodging", "1,2,3" }, output);
        }

        [Fact]
        public void BackupLogLeavesRawSensorColumnsOutUnlessAsked()
        {
            // Writes a real backup file through the static logger; Folder already ends in the
            // backslash that LogPath requires.
            BackupLogger.LogPath = Folder;
            BackupLogger.MapName = "North";
            var ids = new[] { new BackUpData("Range", "1"), new BackUpData("Row", "2"), new BackUpData("Table", "A") };
            var traits = new[] { new BackUpData("Weight", "3.5"), new BackUpData("Moisture", "12") };
            var raw = new[] { new BackUpData("Latitude", "40.1"), new BackUpData("Longitude", "-90.2") };
            BackupLogger.WriteBackUpHeader(ids, traits, raw, ",");
            BackupLogger.WriteBackUp(ids, traits, raw, ",");

            // Without raw data only the ids and traits come through, and the Date and Time of the
            // backup rows are dropped.
            Assert.Equal(new[] { "Range,Row,Table,Weight,Moisture", "1,2,A,3.5,12" },
                         Convert(Folder + "North_backup.csv"));
            Assert.Equal(new[] { "Range,Row,Table,Weight,Moisture,Latitude,Longitude", "1,2,A,3.5,12,40.1,-90.2" },
                         Convert(Folder + "North_backup.csv", true));
        }

        [Fact]
        public void RowsWhoseSecondIdEndsInXGoToTheFillerFile()
        {
            // The second id of this row, 4x, ends in x, which marks it as filler.
            var output = Convert("Date,Time,Range,Row,Table,Weight,Moisture,Test Weight",
                                 "01/02/2020,10:00:00:000,1,4x,A,3.5,12,55",
                                 "01/02/2020,10:00:01:000,2,4,A,3.6,13,56");

            Assert.Equal(new[] { "Range,Row,Table,Weight,Moisture,Test Weight", "2,4,A,3.6,13,56" }, output);
            // Filler rows go to a second file that takes the output name with -filler before the
            // extension and uses the same header.
            Assert.Equal(new[] { "Range,Row,Table,Weight,Moisture,Test Weight", "1,4x,A,3.5,12,55" },
                         File.ReadAllLines(Folder + "trial-filler.csv"));
        }

        [Fact]
        public void MissingInputFileStillGivesAnOutputFile()
        {
            // A missing input still produces an output file, holding one empty line, and raises no
            // error event.
            Assert.Equal(new[] { "" }, Convert(Folder + "missing.csv"));
            Assert.Empty(_errors);
        }

        [Fact]
        public void UnknownLineRaisesErrorOccuredAndIsWrittenToTheErrorLog()
        {
            // A line that fits no known layout leaves no output file, so the helper returns null.
            Assert.Null(Convert("Date,Time,Range,Row,Table,Weight,Moisture,Test Weight", "garbage"));

            var error = Assert.Single(_errors);
            Assert.Equal(Folder + "in.csv", error.InFileName);
            Assert.IsType<LogovertException>(error.ExceptionData);
            // The same error also goes to the error log opened in the constructor, with the
            // offending line in it.
            Assert.Contains(File.ReadAllLines(Folder + "ErrorLog.txt"), line => line.EndsWith("ERROR_LOG,Line:garbage"));
        }

        [Fact]
        public void LoadListsTheCsvFilesDirectlyInTheFolder()
        {
            Directory.CreateDirectory(Folder + "sub");
            foreach (var name in new[] { "b.csv", "a.csv", "notes.txt", "sub\\c.csv" })
            {
                File.WriteAllText(Folder + name, "");
            }

            // A folder dialog gives the folder without a closing separator.
            var folder = Folder.TrimEnd('\\');
            // The folder comes without a trailing backslash, so Load has to add the separator
            // itself when it builds FilePath.
            var list = BackupLogList.Load(folder);
            // Only .csv files directly in the folder are listed; notes.txt and sub\c.csv are not.
            // Sorting makes the check independent of the order in which the files are enumerated.
            Assert.Equal(new[] { "a.csv", "b.csv" }, list.Select(file => file.FileName).OrderBy(name => name));
            Assert.All(list, file => Assert.Equal(Path.Combine(folder, file.FileName), file.FilePath));
            // A folder that does not exist gives an empty list and no exception.
            Assert.Empty(BackupLogList.Load(Folder + "missing"));
        }
    }
}
