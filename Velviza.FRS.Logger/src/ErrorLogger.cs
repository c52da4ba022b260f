namespace Velviza.FRS.Logger
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Resources;
    using System.Reflection;

    /// <summary>
    /// Writes timestamped error and debug entries to the error log.
    /// </summary>
    public static class ErrorLogger
    {
        /// <summary>
        /// Creates a log file with the options described next.
        /// </summary>
        public enum FileType
        {
            /// <summary>
            /// Log File will be closed after each writing
            /// </summary>
            FlatOpenClose,
            /// <summary>
            /// Log File will be closed after each writing with a specified circular size
            /// </summary>
            CircularOpenClose,
            /// <summary>
            /// Log File will be closed after the program shuts down 
            /// </summary>
            FlatOpen,
            /// <summary>
            /// Log File will be closed after the program shuts down with a circular size
            /// </summary>
            CircularOpen
        }

        private static FileType _fileType = FileType.FlatOpenClose;

        private static string _logPath = "";

        /// <summary>
        /// Size limit of the log file.
        /// </summary>
        public static int SizeLimit { get; set; }

        /// <summary>
        /// Determine if the log file is ready 
        /// </summary>
        public static bool IsCreated { get; set; }

        // constant sizes
        private const int BeginningOfFilePosition = 0;

        /// <summary>
        /// Size of megabyte
        /// </summary>
        public const int MegaByte = 1048576;

        // used for stream control
        private static FileStream _fileStream;
        private static StreamWriter _streamWriter;

        // resource manager
        private static readonly ResourceManager ResMan =
            new ResourceManager(
                "Velviza.FRS.Logger.Properties.Resources",
                Assembly.GetExecutingAssembly());

        private static long _lastKnownCircularFilePosition;

        /// <summary>
        /// Create the log.
        /// </summary>
        /// <param name="type">The type of the log.</param>
        /// <param name="path">The path where the log will be stored.</param>
        public static void CreateLog(FileType type, string path)
        {

            DoLogCreateOrOpen(type, path, SizeLimit);
        }

        /// <summary>
        /// Create the log
        /// </summary>
        /// <param name="type">The type of the log.</param>
        /// <param name="path">The path where the log will be stored.</param>
        /// <param name="sizeLimit">The size limitation of the error log.</param>
        public static void CreateLog(FileType type, string path, int sizeLimit)
        {
            DoLogCreateOrOpen(type, path, sizeLimit);
        }

        private static void DoLogCreateOrOpen(FileType type, string path, int sizeLimit)
        {
            // A log that an earlier call keeps open is closed first, so its file is released.
            if (_fileStream != null && _fileStream.CanWrite)
                CloseLog();

            _lastKnownCircularFilePosition = BeginningOfFilePosition;
            SizeLimit = sizeLimit;
            _logPath = path;
            _fileType = type;

            if (type == FileType.CircularOpen || type == FileType.CircularOpenClose)
            {
                if (SizeLimit == 0)
                {
                    throw new LoggerException(ResMan.GetString("NoSizeLimitSetExceptionString"));
                }
            }

            if (_logPath == "")
            {
                throw new LoggerException(ResMan.GetString("NoLocationSetExceptionString"));
            }

            _fileStream = File.Open(_logPath + "ErrorLog.txt",
                            FileMode.OpenOrCreate, FileAccess.ReadWrite);

            if (type != FileType.CircularOpen && type != FileType.CircularOpenClose)
                _fileStream.Position = _fileStream.Length;
            else
            {
                _lastKnownCircularFilePosition = GetCircularLinePosition();
                _fileStream.Position = _lastKnownCircularFilePosition;
            }

            _streamWriter = new StreamWriter(_fileStream);

            if (type == FileType.FlatOpenClose || type == FileType.CircularOpenClose)
                CloseLog();

            IsCreated = true;
        }

        /// <summary>
        /// Sets the circular line position to zero.
        /// </summary>
        public static void SetCircularLinePositionToZero()
        {
            _lastKnownCircularFilePosition = BeginningOfFilePosition;
        }

        private static int GetCircularLinePosition()
        {
            if (File.Exists(_logPath + "logcfg.dat"))
            {
                using (FileStream fs = File.Open(_logPath + "logcfg.dat",
                                FileMode.Open, FileAccess.ReadWrite))
                {
                    using (StreamReader sr = new StreamReader(fs))
                    {
                        string line = sr.ReadLine();

                        sr.Close();
                        fs.Close();

                        return Convert.ToInt32(line);
                    }
                }
            }
            return 0;
        }

        private static void SaveCircularLinePositionToFile()
        {
            using (FileStream fs = File.Open(_logPath + "logcfg.dat",
                            FileMode.OpenOrCreate, FileAccess.ReadWrite))
            {
                fs.Position = BeginningOfFilePosition;
                using (StreamWriter sw = new StreamWriter(fs))
                {
                    sw.WriteLine(_lastKnownCircularFilePosition);
                    sw.Close();
                    fs.Close();
                }
            }
        }

        /// <summary>
        /// Writes debugging message to the log using the DEBUG conditional.
        /// </summary>
        /// <param name="errorString">The string displayed from within the debugger.</param>
        [Conditional("DEBUG")]
        public static void WriteDebugToLog(string errorString)
        {
            lock (typeof(ErrorLogger))
            {
                if (_fileType == FileType.FlatOpenClose)
                {
                    OpenLog();
                    _streamWriter.WriteLine(GetDateTime() + "DEBUG_LOG," +
                                     errorString);
                    CloseLog();
                }
                else if (_fileType == FileType.CircularOpenClose)
                {
                    OpenLog();
                    _streamWriter.WriteLine(GetDateTime() + "DEBUG_LOG," +
                                     errorString);
                    DoCircularIfLimitReached();
                    CloseLog();
                }
                else if (_fileType == FileType.FlatOpen)
                {
                    _streamWriter.WriteLine(GetDateTime() + "DEBUG_LOG," +
                                     errorString);
                }
                else if (_fileType == FileType.CircularOpen)
                {
                    _streamWriter.Flush();
                    _streamWriter.WriteLine(GetDateTime() + "DEBUG_LOG," +
                                     errorString);
                    DoCircularIfLimitReached();
                }
                else
                {
                    throw new BadFileTypeException(ResMan.GetString("BadFileTypeExceptionString"));
                }    
            }
            
        }

        /// <summary>
        /// Writes an error to the log for execution from a routine application.
        /// </summary>
        /// <param name="errorString">String to be logged to the log.</param>
        public static void WriteErrorToLog(string errorString)
        {
            lock (typeof(ErrorLogger))
            {
                if (_fileType == FileType.FlatOpenClose)
                {
                    OpenLog();
                    _streamWriter.WriteLine(GetDateTime() + "ERROR_LOG," +
                                     errorString);
                    CloseLog();
                }
                else if (_fileType == FileType.CircularOpenClose)
                {
                    OpenLog();
                    _streamWriter.WriteLine(GetDateTime() + "ERROR_LOG," +
                                     errorString);
                    DoCircularIfLimitReached();
                    CloseLog();
                }
                else if (_fileType == FileType.FlatOpen)
                {
                    _streamWriter.WriteLine(GetDateTime() + "ERROR_LOG," +
                                     errorString);
                }
                else if (_fileType == FileType.CircularOpen)
                {
                    _streamWriter.Flush();
                    _streamWriter.WriteLine(GetDateTime() + "ERROR_LOG," +
                                     errorString);
                    DoCircularIfLimitReached();
                }
                else
                {
                    throw new BadFileTypeException(ResMan.GetString("BadFileTypeExceptionString"));
                }
            }
        }

        /// <summary>
        /// Writes an error to the log for execution from a routine application.
        /// </summary>
        /// <param name="errorString">Formatted String to be logged to the log.</param>
        /// <param name="args">Object implementing the 'ToString' method.</param>
        public static void WriteErrorToLog(string errorString, params object[] args)
        {
            WriteErrorToLog(string.Format(errorString, args));
        }

        /// <summary>
        /// Write an error to the log for usage with exception handling in C#.
        /// </summary>
        /// <param name="exceptionName">The name of the exception.</param>
        /// <param name="errorString">Message describing the error.</param>
        /// <param name="stackTrace">Stack trace of the exception.</param>
        public static void WriteErrorToLog(string exceptionName, string errorString,
                                                    string stackTrace)
        {
            lock (typeof(ErrorLogger))
            {
                if (_fileType == FileType.FlatOpenClose)
                {
                        OpenLog();
                        _streamWriter.WriteLine(GetDateTime() + "ERROR_LOG," +
                                         exceptionName + "," +
                                         errorString + "," +
                                         stackTrace);
                        CloseLog();
                }
                else if (_fileType == FileType.CircularOpenClose)
                {
                        OpenLog();
                        _streamWriter.WriteLine(GetDateTime() + "ERROR_LOG," +
                                          exceptionName + "," +
                                          errorString + "," +
                                          stackTrace);
                        DoCircularIfLimitReached();
                        CloseLog();
                }
                else if (_fileType == FileType.FlatOpen)
                {
                        _streamWriter.WriteLine(GetDateTime() + "ERROR_LOG," +
                                          exceptionName + "," +
                                          errorString + "," +
                                          stackTrace);
                }
                else if (_fileType == FileType.CircularOpen)
                {
                        _streamWriter.Flush();
                        _streamWriter.WriteLine(GetDateTime() + "ERROR_LOG," +
                                          exceptionName + "," +
                                          errorString + "," +
                                          stackTrace);
                        DoCircularIfLimitReached();
                }
                else
                {
                    throw new BadFileTypeException(ResMan.GetString("BadFileTypeExceptionString"));
                }
            }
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

            if (millisecond.Length < 3)
            {
                if (millisecond.Length == 2)
                    millisecond = "0" + millisecond;
                else if (millisecond.Length == 1)
                    millisecond = "00" + millisecond;
            }

            return (month + "/" + day + "/" + year + "," +
                    hour + ":" + minute + ":" + second + ":" +
                    millisecond + ",");
        }

        private static void DoCircularIfLimitReached()
        {
            if (_fileStream.Position >= SizeLimit)
            {
                _fileStream.Position = BeginningOfFilePosition;
            }
        }

        private static void OpenLog()
        {
            _fileStream = File.Open(_logPath + "ErrorLog.txt",
                               FileMode.Open, FileAccess.ReadWrite);

            if (_fileType == FileType.FlatOpenClose || _fileType == FileType.FlatOpen)
                _fileStream.Position = _fileStream.Length;
            else
            {
                _lastKnownCircularFilePosition = GetCircularLinePosition();
                _fileStream.Position = _lastKnownCircularFilePosition;
            }

            _streamWriter = new StreamWriter(_fileStream);
        }

        /// <summary>
        /// Perform closure operations on log to ensure the log is saved. This should be
        /// performed at the aplications shutdown.
        /// </summary>
        public static void CloseLog()
        {
            try
            {
                if (_streamWriter != null)
                {
                    _streamWriter.Flush();
                }

                if (_fileStream != null)
                {
                    _lastKnownCircularFilePosition = _fileStream.Position;
                }

                if (_streamWriter != null)
                {
                    _streamWriter.Close();
                }

                if (_fileStream != null)
                {
                    _fileStream.Close();
                }

                if (_fileStream != null)
                {
                    _fileStream.Dispose();
                }
            }
            catch (ObjectDisposedException)
            {

            }
            finally
            {
                SaveCircularLinePositionToFile();
            }
        }

    }
}
