/*
 * Appends rows to a CSV-style backup file named after MapName inside LogPath: a header row of
 * names, or a data row of values, per call. Callers set LogPath and MapName first, and both write
 * methods go through OpenOrCreateFile and CloseFile, so the file is opened and closed on every
 * call. Both rows walk identifiers, traits and additionalData in the same order after a leading
 * date and time column pair, so each value lines up under its name. ResetBackupLogger clears both
 * settings.
 */
namespace Velviza.FRS.Logger
{
    using System;
    using System.Text;
    using System.IO;
    using System.Resources;
    using System.Reflection;

    /// <summary>
    /// Used for creation of the backup log from the backup data.
    /// </summary>
    public static class BackupLogger
    {
        /// <summary>
        /// Holds the directory that the file name is appended to by plain string concatenation,
        /// which is why a trailing backslash is required.
        /// </summary>
        private static string _logPath;

        /// <summary>
        /// Gets or sets the path to the backup logger
        /// </summary>
        public static string LogPath
        {
            get
            {
                return _logPath;
            }
            set
            {
                _logPath = value;

                // An empty path skips the backslash rule; a non-empty path without the trailing
                // backslash is rejected, e.g. "C:\logs" throws while "C:\logs\" passes.
                if (_logPath.Length > 0)
                {
                    if (_logPath[_logPath.Length - 1] != '\\')
                        throw new LoggerException(ResMan.GetString("BadPathString"));
                }

                // The directory is created when the path is assigned, so later writes only ever
                // need to create the file itself.
                if (!Directory.Exists(_logPath))
                {
                    Directory.CreateDirectory(_logPath);
                }
            }
        }

        /// <summary>
        /// Resets the values of the backup logger.
        /// </summary>
        public static void ResetBackupLogger()
        {
            // After a reset, every write throws LoggerException from OpenOrCreateFile until both
            // LogPath and MapName are set again.
            _logPath = string.Empty;
            MapName = string.Empty;
        }

        // resource manager
        private static readonly ResourceManager ResMan =
            new ResourceManager(
                "Velviza.FRS.Logger.Properties.Resources",
                Assembly.GetExecutingAssembly());

        /// <summary>
        /// Gets or sets the name of the map.
        /// </summary>
        public static string MapName { get; set; }

        /// <summary>
        /// Writes the backup header.
        /// </summary>
        /// <param name="identifiers">The identifiers.</param>
        /// <param name="traits">The traits.</param>
        /// <param name="additionalData">The additional data.</param>
        /// <param name="seperator">The seperator.</param>
        public static void WriteBackUpHeader(BackUpData[] identifiers,
                                             BackUpData[] traits,
                                             BackUpData[] additionalData,
                                             string seperator)
        {
            StreamWriter sw;

            FileStream fs = OpenOrCreateFile(out sw);

            StringBuilder sb = new StringBuilder();

            // The header starts with the two localized labels for the date and time columns that
            // WriteBackUp fills from GetDateTime.
            sb.Append(ResMan.GetString("DateString") + seperator + ResMan.GetString("TimeString") + seperator);

            foreach (BackUpData data in identifiers)
            {
                sb.Append(data.Name + seperator);
            }

            foreach (BackUpData data in traits)
            {
                sb.Append(data.Name + seperator);
            }

            foreach (BackUpData data in additionalData)
            {
                sb.Append(data.Name + seperator);
            }

            // Trim strips the first separator character and spaces from both ends, removing the
            // separator left after the last name; with ";" and names A and B, "<date>;<time>;A;B;"
            // becomes "<date>;<time>;A;B". An empty separator makes seperator[0] throw.
            sw.WriteLine(sb.ToString().Trim(seperator[0], ' '));

            CloseFile(fs, sw);
        }

        /// <summary>
        /// Writes the backup log.
        /// </summary>
        /// <param name="identifiers">The identifiers.</param>
        /// <param name="traits">The traits.</param>
        /// <param name="additionalData">The additional data.</param>
        /// <param name="seperator">The seperator.</param>
        public static void WriteBackUp(BackUpData[] identifiers,
                                       BackUpData[] traits,
                                       BackUpData[] additionalData,
                                       string seperator)
        {
            StreamWriter sw;

            FileStream fs = OpenOrCreateFile(out sw);

            StringBuilder sb = new StringBuilder();

            // The timestamp ends with its own comma, so after commas become the separator it
            // already ends with a separator ready for the first value.
            sb.Append(GetDateTime().Replace(",", seperator));

            foreach (BackUpData data in identifiers)
            {
                sb.Append(data.Data + seperator);
            }

            foreach (BackUpData data in traits)
            {
                sb.Append(data.Data + seperator);
            }

            foreach (BackUpData data in additionalData)
            {
                sb.Append(data.Data + seperator);
            }

            // Exactly one trailing separator is cut by length, so a multi-character separator is
            // removed whole; with all arrays empty the row is just the date and time.
            sw.WriteLine(sb.ToString(0, sb.Length - seperator.Length).Trim(' '));

            CloseFile(fs, sw);
        }

        /// <summary>
        /// The caller owns both the returned stream and the writer and must pass both to CloseFile.
        /// </summary>
        private static FileStream OpenOrCreateFile(out StreamWriter streamWriter)
        {
            if (string.IsNullOrEmpty(LogPath))
                throw new LoggerException(ResMan.GetString("NoLocationSetExceptionString"));

            if (string.IsNullOrEmpty(MapName))
                throw new LoggerException(ResMan.GetString("NoMapNameSpecifiedString"));

            FileStream fs;

            // An existing file is opened for appending and a missing one is created, so rows
            // always accumulate at the end.
            if (File.Exists(_logPath + MapName + "_backup.csv"))
            {
                fs = File.Open(_logPath + MapName + "_backup.csv",
                               FileMode.Append, FileAccess.Write);
            }
            else
            {
                fs = File.Open(_logPath + MapName + "_backup.csv",
                               FileMode.OpenOrCreate, FileAccess.ReadWrite);
            }

            streamWriter = new StreamWriter(fs);

            return fs;
        }

        private static void CloseFile(Stream fileStream, TextWriter streamWriter)
        {
            // Closing the writer first flushes its buffered text into the stream before the stream
            // itself closes.
            streamWriter.Close();
            fileStream.Close();
        }

        private static string GetDateTime()
        {
            string day;
            string month;
            string year;
            string hour;
            string minute;
            string second;
            string millisecond;

            // Uses local time, not UTC.
            DateTime dt = DateTime.Now;

            day = dt.Day.ToString();
            month = dt.Month.ToString();
            year = dt.Year.ToString();

            if (day.Length == 1)
                day = "0" + day;

            if (month.Length == 1)
                month = "0" + month;

            hour = dt.Hour.ToString();
            minute = dt.Minute.ToString();
            second = dt.Second.ToString();
            millisecond = dt.Millisecond.ToString();

            if (hour.Length == 1)
                hour = "0" + hour;

            if (minute.Length == 1)
                minute = "0" + minute;

            if (second.Length == 1)
                second = "0" + second;

            // Milliseconds are left-padded to three digits: 42 becomes "042" and 7 becomes "007".
            if (millisecond.Length < 3)
            {
                if (millisecond.Length == 2)
                    millisecond = "0" + millisecond;
                else if (millisecond.Length == 1)
                    millisecond = "00" + millisecond;
            }

            // Month comes before day; at 9:05:07 and 42 ms the time part is "09:05:07:042", and
            // the final comma ends the time field.
            return (month + "/" + day + "/" + year + "," +
                    hour + ":" + minute + ":" + second + ":" +
                    millisecond + ",");
        }
    }
}
