/*
 * Turns one trial log into a CSV file with one row per plot. LogovertFile reads every line into
 * LogEntry objects, builds the output header from the distinct trait names, folds the entries into
 * one row per plot, and writes the rows. The kind of header seen most recently (note taking, plot,
 * strip or FRS mobile) decides how each later line is parsed, so _currentHeader, _headerType and
 * _frsMobileHeaderColumns are shared state that changes while reading. GetNewHeader must run
 * before ReadPlotData, because it fills _traitOrder, which fixes the column order of every row.
 * Plots whose second identifier ends in x go to a separate filler file beside the main output.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using LogovertDesktop.Exceptions;
using Velviza.FRS.Logger;

namespace LogovertDesktop
{
    public class Logovert
    {
		/// <summary>
		/// Columns 2 to 4 hold the plot identifiers, column 5 the trait name and column 6 its
		/// value, as CreateLogEntryFromNTLine reads them.
		/// </summary>
		private const int ColumnsInNoteTakingLine = 7;
		/// <summary>
		/// In strip lines this column holds the cycle marker, which must contain T or 0 for the
		/// line to be used.
		/// </summary>
		private const int CycleCountColumn = 5;

        /// <summary>
        /// Skip covers tare and moisture-curve messages; Unknown makes ReadLogEntries throw.
        /// </summary>
        public enum LineType
        {
            Header,
            NoteTaking,
            Plot,
			Strip,
			Skip,
            FrsMobile,
            Unknown
        }

        /// <summary>
        /// Set from the most recent header line; DetermineLineType uses it to route every data line
        /// that is not seven columns wide, and every FRS mobile data line.
        /// </summary>
        public enum HeaderType
        {
            NoteTaking,
            Plot,
			Strip,
            FrsMobile,
            Unknown
        }

        /// <summary>
        /// The header line now in force. A data line exactly equal to it is treated as a repeated
        /// header, and plot and strip lines take their trait names from its columns by position.
        /// </summary>
        string _currentHeader;
        /// <summary>
        /// Filled by ReadLogEntries in file order. For FRS mobile lines, a reading equal to an
        /// earlier one replaces it.
        /// </summary>
        public IList<LogEntry> _logEntries;
		public IList<String> _traits;
		/// <summary>
		/// _plotData, _fillerPlotData and _traitOrder are created once with the instance and are
		/// cleared by LogovertFile, so each call on the same instance starts afresh.
		/// </summary>
		public IList<String> _plotData = new List<String>();
        public IList<String> _fillerPlotData = new List<String>();
        public string _newHeader;
        public IList<String> _traitOrder = new List<String>();

        /// <summary>
        /// Trait names treated as raw sensor readings; they are left out of the header and the rows
        /// unless includeRawData is true.
        /// </summary>
        private string[] _rawDataHeaders = {"ZeroF","ZeroV","CurrentF","CurrentV","SlopeMotionQ",
                                            "UncompWeight","Temp","BDS MV","BDS Q","Latitude","Longitude"};

        HeaderType _headerType;

        /// <summary>
        /// Every distinct header line met while reading, in order. A header is added only when it
        /// differs from the one in force.
        /// </summary>
        List<String> _headers;

        bool _includeRawData;
        /// <summary>
        /// Set by ReadPlotData when any plot's second identifier ends in x, and cleared after the
        /// filler file is written.
        /// </summary>
        bool _hasFourRowData;

        /// <summary>
        /// Split columns of the last FRS mobile header. CreateLogEntryFromFrsMobileLine names
        /// traits by indexing into this array, so an FRS mobile data line needs such a header
        /// before it.
        /// </summary>
        private string[] _frsMobileHeaderColumns;

        /// <summary>
        /// Raised for any failure other than a missing input file. The conversion stops at the step
        /// that failed.
        /// </summary>
        public event EventHandler<LogovertErrorEventArgs> ErrorOccured;

        /// <summary>
        /// The steps run in the order they depend on: ReadLogEntries sets the header state and the
        /// entries, GetNewHeader derives _traitOrder, and ReadPlotData builds rows from both. Only
        /// then are the files written, with the filler file before the main file.
        /// </summary>
        public void LogovertFile(string inFile, string outFile, bool includeRawData)
        {
            // _headers is rebuilt on every call, and the rows, header and trait order of an earlier
            // call are cleared.
            _headers = new List<string>();
            _plotData.Clear();
            _fillerPlotData.Clear();
            _traitOrder.Clear();
            _newHeader = null;
            _includeRawData = includeRawData;

            try
            {
                ReadLogEntries(inFile);
                GetNewHeader();
                ReadPlotData();
                if (_hasFourRowData)
                {
                    string filler = CreateFillerFilePath(outFile);
                    WriteNewFillerLog(filler);
                    // Cleared so the next call on this instance does not write a filler file
                    // unless its own data needs one.
                    _hasFourRowData = false;
                }
                WriteNewLog(outFile);
            }
            catch (FileNotFoundException)
            {
                // A missing input file still yields an output file. The output folder is created
                // if needed, and WriteNewLog writes an empty first line and no rows.
                string outDirectory = Path.GetDirectoryName(outFile);
                if (!String.IsNullOrEmpty(outDirectory))
                {
                    System.IO.Directory.CreateDirectory(outDirectory);
                }
                // create the out file
                WriteNewLog(outFile);

            }
            catch (Exception e)
            {
                // With no handler attached, the exception is swallowed here and the caller gets no
                // signal.
                if (ErrorOccured != null)
                {
                    ErrorOccured(this, new LogovertErrorEventArgs() { InFileName = inFile, ExceptionData = e });
                }
            }
        }

        private static string CreateFillerFilePath(string outFile)
        {
            // Inserts -filler before the last dot, so C:\trials\site.csv becomes
            // C:\trials\site-filler.csv. A path with no dot makes LastIndexOf return -1, and
            // Substring then throws.
            int index = outFile.LastIndexOf('.');
            string pathTrunc = outFile.Substring(0, index);
            string fileEnding = outFile.Substring(index);
            return String.Format("{0}-filler{1}", pathTrunc, fileEnding);
        }

        /// <summary>
        /// Reads the whole file into _logEntries and switches parsing mode whenever a header line
        /// appears. The first line is always taken as the header, and a line of Unknown kind aborts
        /// the read with a LogovertException.
        /// </summary>
        public void ReadLogEntries(string filename)
        {

            // open the file shareable for read operations
            // assign header every time the header is found.
            using (FileStream fs = File.Open(filename, System.IO.FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (StreamReader logFile = new StreamReader(fs))
            {
                int lineNumber = 0;
                string line;

                // since the header can change in the middle of the file
                // we have a chicken and the egg problem
                // so we'll go ahead and read the first line in the file to determine
                // if it is a header - we already have it at this point, so 
                // check it, but don't read the file again.
                _currentHeader = logFile.ReadLine(); // we'll just set the first line to the header
                lineNumber++;

                try
                {
                    // _currentHeader already equals this line, so DetermineHeaderType does not add
                    // it to _headers; the explicit Add below does.
                    _headerType = DetermineHeaderType(_currentHeader);
                }
                catch (IndexOutOfRangeException)
                {
                    ErrorLogger.WriteErrorToLog(String.Format("ReadLogEntries.FirstDetermineHeaderType.line#{0}:{1}",
                                                              lineNumber,
                                                              _currentHeader));
                    throw;
                }

                _headers.Add(_currentHeader);

                _logEntries = new List<LogEntry>();
                while (!logFile.EndOfStream)
                {
                    line = logFile.ReadLine();
                    lineNumber++;
                    // Only a leading NUL character is stripped here; other lines keep their
                    // surrounding whitespace until the entry builders trim them.
                    string cleanLine = CleanLine(line);

                    switch (DetermineLineType(cleanLine))
                    {
                        case LineType.Header:
                            {
                                try
                                {
                                    // A changed header also replaces _currentHeader inside
                                    // DetermineHeaderType, so later plot and strip lines take
                                    // their names from the new columns.
                                    _headerType = DetermineHeaderType(cleanLine);
                                }
                                catch (IndexOutOfRangeException)
                                {
                                    ErrorLogger.WriteErrorToLog(String.Format("ReadLogEntries.2ndDetermineHeaderType.line#{0}:{1}",
                                                              lineNumber,
                                                              _currentHeader));
                                    throw;
                                }
                                break;
                            }
                        case LineType.NoteTaking:
                            {
                                LogEntry le = CreateLogEntryFromNTLine(cleanLine);
                                // An entry is invalid when the line had at most one character, so
                                // blank lines are dropped.
                                if (le.IsValid)
                                {
                                    _logEntries.Add(le);
                                }
                                break;
                            }
                        case LineType.FrsMobile:
                            {
                                LogEntry le = CreateLogEntryFromFrsMobileLine(cleanLine);
                                // Contains and Remove use LogEntry's Equals, so that method
                                // decides which earlier entry a new reading replaces or a deleted
                                // one removes. A repeated reading is removed and added again,
                                // which moves it to the end of the list.
                                if (le.IsValid && !le.WasDeleted)
                                {
                                    if (_logEntries.Contains(le))
                                    {
                                        _logEntries.Remove(le);
                                    }
                                    _logEntries.Add(le);
                                }
                                else if (le.IsValid && le.WasDeleted)
                                {
                                    _logEntries.Remove(le);
                                }
                                break;
                            }
                        case LineType.Plot:
                            {
                                // Every column after the identifiers becomes an entry, even an
                                // empty one, so a trait still reaches the header when all its
                                // cells are blank.
                                IList<LogEntry> entriesList = CreateLogEntryFromPlotLine(cleanLine);
                                foreach (var le in entriesList)
                                {
                                    if (le.IsValid)
                                    {
                                        _logEntries.Add(le);
                                    }
                                }
                                break;
                            }
						case LineType.Strip:
							{
								// An empty list means the cycle column failed its check, and the
								// line adds nothing.
								IList<LogEntry> entriesList = CreateLogEntryFromStripLine(cleanLine);
								foreach (var le in entriesList)
								{
									if (le.IsValid)
									{
										_logEntries.Add(le);
									}
								}
								break;
							}
                        case LineType.Unknown:
                            {
                                ErrorLogger.WriteErrorToLog("Unknown line encountered in file.");
                                ErrorLogger.WriteErrorToLog(String.Format("Line:{0}", cleanLine));
                                throw new LogovertException("Unknown Line type in file.");
                            }
						case LineType.Skip:
                            {
                                // skip the line for now.
                                break;
                            }
                    }
                }
            }
        }

        /// <summary>
        /// As a side effect, this makes the line the current header and records it in _headers when
        /// it differs from the previous header.
        /// </summary>
        private HeaderType DetermineHeaderType(string line)
        {
            if (line.CompareTo(_currentHeader) != 0)
            {
                _currentHeader = line;
                _headers.Add(line);
            }

            string[] columns = null;

            try
            {
                columns = line.Split(new[] { ',' });
            }
            catch (Exception e)
            {
                ErrorLogger.WriteErrorToLog(String.Format("spliting line:{0}", line));
                ErrorLogger.WriteErrorToLog(e.ToString(), e.Message, e.StackTrace);
                throw;
            }

            try
            {
                // The checks run in this order. TraitName anywhere in the line means note taking.
                // Fewer than six columns means FRS mobile, so Date,Time,Range,Row,Height is FRS
                // mobile. Otherwise column 5 decides: Cycle means strip and Weight means plot. A
                // line still unmatched that contains Date,Time,Range,Row, is FRS mobile.
                if (line.Contains("TraitName"))
	            {
                    return HeaderType.NoteTaking;
	            }
                else if (columns.Length < 6)
                {
                    // Kept so FRS mobile data lines can name their traits by column position.
                    _frsMobileHeaderColumns = columns;
                    return HeaderType.FrsMobile;
                }
                else if (columns[5].Contains("TraitName"))
	            {
                    return HeaderType.NoteTaking;
	            }
				else if (columns[5].Contains("Cycle"))
				{
					return HeaderType.Strip;
				}
				else if (columns[5].Contains("Weight"))
                {
                    return HeaderType.Plot;
                }
                else if (line.Contains("Date,Time,Range,Row,"))
                {
                    _frsMobileHeaderColumns = columns;
                    return HeaderType.FrsMobile;
                }
            }
            catch (IndexOutOfRangeException ie)
            {
                ErrorLogger.WriteErrorToLog(String.Format("Determining line:{0}", line));

                if (columns != null)
                {
                    ErrorLogger.WriteErrorToLog(String.Format("columns contains a length of:{0}", columns.Length));
                    int col = 0;
                    foreach (var column in columns)
                    {
                        ErrorLogger.WriteErrorToLog(String.Format("column{0}:'{1}'",
                                                                  col++,
                                                                  column));
                    }
                }
                else
                {
                    ErrorLogger.WriteErrorToLog("columns is null");
                }

                ErrorLogger.WriteErrorToLog("IndexOutOfRangeException", ie.Message, ie.StackTrace);
                throw;
            }

            // With an Unknown header type, every later line that is not seven columns wide becomes
            // Unknown and stops the read.
            return HeaderType.Unknown;
        }

        /// <summary>
        /// Decides how ReadLogEntries parses a cleaned line. Header checks come first, then tare
        /// messages, then column count, and only then the header type.
        /// </summary>
        public LineType DetermineLineType(string line)
        {
            string[] columns = null;

            // split the line into columns
            try
            {
                columns = line.Split(new[] { ',' });

                // test for header line
                if (line.Equals(_currentHeader))
                {
                    return LineType.Header;
                }
                // Any line with this prefix counts as a header even when it differs from the
                // current one, so a new FRS mobile header in the middle of the file is caught
                // here.
                if (line.Contains("Date,Time,Range,Row,"))
                {
                    return LineType.Header;
                }
            }
            catch (Exception e)
            {
                ErrorLogger.WriteErrorToLog(String.Format("spliting line:{0}", line));
                ErrorLogger.WriteErrorToLog(e.ToString(), e.Message, e.StackTrace);
                throw;
            }

            // skip tare action lines
            if (line.Contains("Moisture Curve:") || line.Contains("Retare Warning!") || line.Contains("Tare Performed"))
            {
                return LineType.Skip;
            }

            // a line with seven columns is a note taking line
            if (columns.Length == ColumnsInNoteTakingLine && _headerType != HeaderType.FrsMobile)
			{
				// Under every header type but FRS mobile, a seven-column line is parsed as note
				// taking.
				return LineType.NoteTaking;
			}

            // no longer checking for Plot or Strip line by content
            // now checking the header for what the data file type is.
            switch (_headerType)
            {
                
                
                    // Under a note-taking header, every other line is parsed as note taking. An
                    // empty line becomes an invalid entry, while a non-empty line with fewer than
                    // seven columns makes CreateLogEntryFromNTLine throw IndexOutOfRangeException.
                    case HeaderType.NoteTaking:
                        return LineType.NoteTaking;
                    case HeaderType.FrsMobile:
                        return LineType.FrsMobile;
                    case HeaderType.Plot:
                        {
                            if (columns.Length == ColumnsInNoteTakingLine)
                            {
                                return LineType.NoteTaking;
                            }
                            else if (columns.Length > ColumnsInNoteTakingLine)
                            {
                                // More than seven columns is a weight line. Anything narrower, an
                                // empty line included, is Unknown and stops the read.
                                return LineType.Plot;
                            }
                            else
                            {
                                return LineType.Unknown;
                            }
                        }
                    case HeaderType.Strip:
                        {
                            if (columns.Length == ColumnsInNoteTakingLine)
                            {
                                return LineType.NoteTaking;
                            }
                            else if (columns.Length > ColumnsInNoteTakingLine)
                            {
                                // Strip lines use the same width rule as plot lines; the cycle
                                // check happens later, in CreateLogEntryFromStripLine.
                                return LineType.Strip;
                            }
                            else
                            {
                                return LineType.Unknown;
                            }
                        }

                default:
                        return LineType.Unknown;
                
                }
            }

        /// <summary>
        /// Only a line that starts with a NUL character is changed: the NUL is dropped and the rest
        /// trimmed, so NUL followed by " 12,3" becomes "12,3". Any other line, including null or
        /// empty, comes back untouched.
        /// </summary>
        private string CleanLine(string line)
        {
            if (!String.IsNullOrEmpty(line))
            {
                if(line[0].CompareTo((char)0x0) == 0)
                {
                    // remove the first character from this line
                    return line.Substring(1).Trim();
                }
            }
            return line;
        }

        private LogEntry CreateLogEntryFromNTLine(string line)
        {
            LogEntry le = new LogEntry();
            le.IsValid = false;

            // make sure there are characters to operate on
            if (String.IsNullOrEmpty(line))
            {
                return le;
            }

            // Leading NUL, space, line-feed and carriage-return characters are stripped before the
            // usual trim.
            char[] garbageChars = { (char)0x0, (char)0x20, (char)0xA, (char)0xD };

            string sLine = line.TrimStart(garbageChars).Trim();
            // A line of one character or fewer leaves the entry invalid.
            if (sLine.Length > 1)
            {
                string[] columns = sLine.Split(new[] { ',' });
                // Example: a,b,12,3,A,Height,95 gives plot 12/3/A with trait Height and value 95.
                Plot p = new Plot() { ID1 = columns[2], ID2 = columns[3],
                                        ID3 = (String.IsNullOrEmpty(columns[4])) ?  String.Empty : columns[4] };
                le.PlotIdentifiers = p;
                le.TraitName = columns[5];
                le.TraitData = columns[6];
                le.IsValid = true;
            }

            return le;
        }

        private LogEntry CreateLogEntryFromFrsMobileLine(string line)
        {
            LogEntry le = new LogEntry();
            le.IsValid = false;
            le.WasDeleted = false;

            // make sure there are characters to operate on
            if (String.IsNullOrEmpty(line))
            {
                return le;
            }

            char[] garbageChars = { (char)0x0, (char)0x20, (char)0xA, (char)0xD };

            string sLine = line.TrimStart(garbageChars).Trim();
            if (sLine.Length > 1)
            {
                string[] columns = sLine.Split(new[] { ',' });
                // FRS mobile lines carry only two plot identifiers, so ID3 is not set.
                Plot p = new Plot()
                {
                    ID1 = columns[2],
                    ID2 = columns[3]
                };
                le.PlotIdentifiers = p;

                // what we need is the trait that has data
                // we'll start the counter at 4
                // so that column 4 is the default.
                int index = 4;
                int length = columns.Length;
                // The last non-empty column from index 4 onward wins. With header
                // Date,Time,Range,Row,Height,Lodging, the line d,t,5,7,,3 gives Lodging with value
                // 3; a line with all those columns empty falls back to column 4 with empty data.
                for (int col = index; col < length; col++)
                {
                    if (!String.IsNullOrEmpty(columns[col]))
                    {
                        // there is something there
                        index = col;
                    }
                }

                // The stored header must have at least index + 1 columns, or this throws.
                le.TraitName = _frsMobileHeaderColumns[index];
                le.TraitData = columns[index];
                // Any value containing "deleted" marks the entry, so ReadLogEntries removes the
                // matching earlier reading instead of adding one.
                if (le.TraitData.Contains("deleted"))
                {
                    le.WasDeleted = true;
                }
                le.IsValid = true;
            }

            return le;
        }

        /// <summary>
        /// Makes one entry per column from 5 onward, each named by the header column at the same
        /// position. The current header must be at least as wide as the line.
        /// </summary>
        private IList<LogEntry> CreateLogEntryFromPlotLine(string line)
        {
            IList<LogEntry> result = new List<LogEntry>();

            // make sure there are characters to operate on
            if (String.IsNullOrEmpty(line))
            {
                // this may need to return as invalid, but for now returning empty
                // seems to work fine.
                return result;
            }

            string[] headerColumns = _currentHeader.Split(new[] { ',' });

            char[] garbageChars = { (char)0x0, (char)0x20, (char)0xA, (char)0xD };
            
            string sLine = line.TrimStart(garbageChars).Trim();

            if (sLine.Length > 1)
            {

                string[] columns = sLine.Split(new[] { ',' });
                Plot p = new Plot() { ID1 = columns[2], ID2 = columns[3], 
                                        ID3 = (String.IsNullOrEmpty(columns[4])) ?  String.Empty : columns[4] };

                for (int i = 5; i < columns.Length; i++) // start with 5, since the first 5 have other values
                {
                    LogEntry le = new LogEntry();
                    le.PlotIdentifiers = p;
                    le.TraitName = headerColumns[i];
                    le.TraitData = columns[i];
                    
                    le.IsValid = true;

                    result.Add(le);
                }
            }

            return result;
        }

        /// <summary>
        /// Works like a plot line, but values start at column 6, because column 5 holds the cycle
        /// marker. Header columns beyond the end of the line are skipped rather than read.
        /// </summary>
        private IList<LogEntry> CreateLogEntryFromStripLine(string line)
        {
            IList<LogEntry> result = new List<LogEntry>();

            // make sure there are characters to operate on
            if (String.IsNullOrEmpty(line))
            {
                // this may need to return as invalid, but for now returning empty
                // seems to work fine.
                return result;
            }

            string[] headerColumns = _currentHeader.Split(new[] { ',' });

            char[] garbageChars = { (char)0x0, (char)0x20, (char)0xA, (char)0xD };
            
            string sLine = line.TrimStart(garbageChars).Trim();
            if (sLine.Length > 1)
            {
                // Column 5 must contain T or 0 for the line to count; for example, 10 passes,
                // while 3 gives an empty list.
                string[] columns = sLine.Split(new[] { ',' });

                // we need to check to make sure we have a valid strip line
                if (columns[CycleCountColumn].Contains("T") || 
                    columns[CycleCountColumn].Contains("0"))
                {

                    Plot p = new Plot() { ID1 = columns[2], ID2 = columns[3], 
                                            ID3 = (String.IsNullOrEmpty(columns[4])) ?  String.Empty : columns[4] };

                    for (int i = 6; i < headerColumns.Length; i++) // start with 6, since the first 6 have other values
                    {
                        if (i < columns.Length)
                        {
                            LogEntry le = new LogEntry();
                            le.PlotIdentifiers = p;
                            le.TraitName = headerColumns[i];
                            le.TraitData = columns[i];

                            le.IsValid = true;

                            result.Add(le);
                        }
                    }
                }
            }

            return result;
        }


        /// <summary>
        /// Builds the output header: key columns taken by position from the current header, then
        /// each distinct trait name, skipping raw sensor traits unless they were requested. Kept
        /// traits are appended to _traitOrder, which ReadPlotData uses for column order.
        /// </summary>
        public string GetNewHeader()
        {
            StringBuilder sb = new StringBuilder();

            // LINQ grouping keeps groups in the order their keys first appear, so trait columns
            // follow the order of the file.
            IEnumerable<IGrouping<string,LogEntry>> uniqueHeaders = from trait in _logEntries
                                                                    group trait by trait.TraitName;

			_traits = new List<String>();
            foreach (var item in uniqueHeaders)
            {
                _traits.Add(item.Key);
            }

            string[] headerColumns = _currentHeader.Split(new[] { ',' });
            // Only the last header read supplies the key names. For example,
            // Date,Time,Range,Row,Table,Weight starts the output with Range,Row,Table, while FRS
            // mobile headers give only two key columns.
            if (_headerType == HeaderType.FrsMobile)
            {
                sb.Append(headerColumns[2]);
                sb.Append(",");
                sb.Append(headerColumns[3]);
                sb.Append(",");
            }
            else
            {
                sb.Append(headerColumns[2]);
                sb.Append(",");
                sb.Append(headerColumns[3]);
                sb.Append(",");
                sb.Append(headerColumns[4]);
                sb.Append(",");
            }
            // The comma is left out only after the last trait that is kept, as ReadPlotData does
            // for the rows.
            string lastKeptTrait = _traits.LastOrDefault(t => _includeRawData || !_rawDataHeaders.Contains(t));
            foreach (var item in _traits)
            {
                if (_includeRawData || !_rawDataHeaders.Contains(item))
                {
                    // remember which order they get placed into the headers
                    _traitOrder.Add(item);

                    // since we're not doing an append line construct
                    // include the comma after each column
                    // but not after the last

                    sb.Append(item);
                    if (lastKeptTrait.CompareTo(item) != 0)
                    {
                        sb.Append(",");
                    }
                }
            }
            return _newHeader = sb.ToString();
        }

        /// <summary>
        /// Folds entries into one CSV row per plot: the key columns, then one cell for each trait
        /// in _traitOrder, left empty where the plot has no value.
        /// </summary>
        public void ReadPlotData()
        {
            // The anonymous-type key compares ID1, ID2 and ID3 by value, so entries from anywhere
            // in the file join the same row. Rows are sorted on ID1 as text, so 10 comes before 9.
            var plots = from entry in _logEntries
                         group entry by (new { entry.PlotIdentifiers.ID1, entry.PlotIdentifiers.ID2, entry.PlotIdentifiers.ID3 }) into plotGroup
                         orderby plotGroup.Key.ID1
                         select plotGroup;

            foreach (var plotGroup in plots)
            {
                Dictionary<string, string> rowData = new Dictionary<string, string>();

                StringBuilder sb = new StringBuilder();

                bool fourRow = false;
                // A second identifier ending in x, such as 4x, sends the row to the filler file
                // instead of the main one.
                if (plotGroup.Key.ID2.EndsWith("x"))
                {
                    fourRow = true;
                    _hasFourRowData = true;
                }

                sb.Append(plotGroup.Key.ID1);
                sb.Append(",");
                sb.Append(plotGroup.Key.ID2);
                sb.Append(",");
                // some files, such as FRS Labtop file do not have a 
                // table column
                if (_headerType != HeaderType.FrsMobile)
                {
                    sb.Append(plotGroup.Key.ID3);
                    sb.Append(",");
                }

                foreach (var entry in plotGroup)
                {
                    if (_includeRawData || !_rawDataHeaders.Contains(entry.TraitName))
                    {
                        // When a plot has several values for one trait, the last one read replaces
                        // the earlier ones.
                        if (rowData.ContainsKey(entry.TraitName))
                        {
                            rowData.Remove(entry.TraitName);
                        }
                        rowData.Add(entry.TraitName, entry.TraitData);
                    }
                }
                // Every trait in _traitOrder gets a cell, so a plot missing a trait still gets an
                // empty cell and the row stays as wide as the header.
                foreach (var headerColumn in _traitOrder)
                {

                    if (_includeRawData || !_rawDataHeaders.Contains(headerColumn))
                    {

                        if (rowData.ContainsKey(headerColumn))
                        {
                            string val = "";
                            if (rowData.TryGetValue(headerColumn, out val))
                            {
                                sb.Append(val);
                            }
                        }
                        // the issue is we should only put a comma
                        // if it's not the end of a line.
                        if (_traitOrder[_traitOrder.Count - 1].CompareTo(headerColumn) != 0)
                        {
                            sb.Append(",");
                        }
                    }
                }
                if (fourRow)
                {
                    _fillerPlotData.Add(sb.ToString());
                }
                else
                {
                    _plotData.Add(sb.ToString());
                }
            }
        }

        /// <summary>
        /// File.Create replaces any existing file, and WriteThrough asks the system to write
        /// straight to disk. The header comes first, then each main row.
        /// </summary>
        public void WriteNewLog(string filename)
        {
            using (FileStream fs = File.Create(filename, 128, FileOptions.WriteThrough))
            using (StreamWriter logFile = new StreamWriter(fs))
            {
                logFile.WriteLine(_newHeader);
                foreach (var line in _plotData)
                {
                    logFile.WriteLine(line);
                }
            }
        }

        /// <summary>
        /// Uses the same header and layout as WriteNewLog, but writes only the rows whose second
        /// identifier ended in x.
        /// </summary>
        public void WriteNewFillerLog(string filename)
        {
            using (FileStream fs = File.Create(filename, 128, FileOptions.WriteThrough))
            using (StreamWriter logFile = new StreamWriter(fs))
            {
                logFile.WriteLine(_newHeader);
                foreach (var line in _fillerPlotData)
                {
                    logFile.WriteLine(line);
                }
            }
        }

    }
}
