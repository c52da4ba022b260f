/*
 * Stores the last input folder and the error log path as XML under the common application data
 * folder. The constructor works out both paths and creates the folder; Load then reads the file
 * or, when it is missing or unreadable, resets the input folder and writes a new file through
 * Save. Callers must call Load before relying on the values, and IsLoaded records that it ran.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using LogovertDesktop.Exceptions;

namespace LogovertDesktop
{
    /// <summary>
    /// The settings object that contains the last input folder and log file path information.
    /// </summary>
    [Serializable]
    [XmlRoot(ElementName = "config", IsNullable = false)]
    public class LogovertSettings
    {
        /// <summary>
        /// Folder name for the AllaLix program data root
        /// </summary>
        private const string LogovertProgramDataFolder = @"AllaLix\Logovert\";

        /// <summary>
        /// The run time setting file name
        /// </summary>
        private const string SettingsFileName = "LogovertSettings.xml";

        /// <summary>
        /// The last input folder the user selected.
        /// </summary>
        private string _lastInputFolder;

        /// <summary>
        /// The fully qualified path to the log file.
        /// </summary>
        private string _errorLogPath;

        /// <summary>
        /// The fully qualified file path to the application data XML settings file.
        /// </summary>
        private string _settingsFilePath;

        /// <summary>
        /// Initializes a new instance of the <see cref="LogovertSettings"/> class.
        /// </summary>
        public LogovertSettings()
        {
            // The log path is the program-data folder itself, ending in a separator; the settings
            // path adds the file name. Example: a data root of D:\Data gives D:\Data plus the
            // folder constant, then LogovertSettings.xml.
            var programData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            _errorLogPath = Path.Combine(programData, LogovertProgramDataFolder);
            _settingsFilePath = Path.Combine(_errorLogPath, SettingsFileName);

            // GetDirectoryName of a path ending in a separator returns that path without the
            // separator, so this checks the program's own folder.
            if (!Directory.Exists(Path.GetDirectoryName(_errorLogPath)))
            {
                try
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(_errorLogPath));
                }
                catch (IOException ex)
                {
                    // Only IOException is wrapped; other exception types pass through unchanged.
                    throw new LogovertException("Unable to create application data directory.", ex);
                }
            }
        }

        /// <summary>
        /// Gets or sets the last input folder.
        /// </summary>
        /// <value>
        /// The last input folder.
        /// </value>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security",
            "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
        public string LastInputFolder
        {
            get
            {
                // Null and empty both come back as an empty string, so the result can go straight
                // into a text box.
                if (!String.IsNullOrEmpty(_lastInputFolder))
                {
                    return _lastInputFolder;
                }
                return String.Empty;
            }
            set
            {
                _lastInputFolder = value;
            }
        }

        /// <summary>
        /// Gets or sets the error log path.
        /// </summary>
        /// <value>
        /// The error log path.
        /// </value>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security",
            "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
        public string ErrorLogPath
        {
            get
            {
                return _errorLogPath;
            }
            set
            {
                _errorLogPath = value;
            }
        }

        /// <summary>
        /// Indicates whether or not Settings have been loaded, either by default or from file.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is loaded; otherwise, <c>false</c>.
        /// </value>
        [XmlIgnore]
        public bool IsLoaded { get; private set; }

        /// <summary>
        /// Loads the settings from the last location, and sets up a default settings object if file isn't found.
        /// </summary>
        public void Load()
        {
            if (File.Exists(_settingsFilePath))
            {
                try
                {
                    // XmlSerializer builds its object with the public parameterless constructor,
                    // so deserializing runs the directory check again.
                    using (Stream fileStream = new FileStream(_settingsFilePath, FileMode.Open, FileAccess.Read))
                    {
                        var loadSerializer = new XmlSerializer(typeof(LogovertSettings));
                        // DTDs are refused and no resolver is used while reading the file.
                        var readerSettings = new XmlReaderSettings
                                                 {
                                                     DtdProcessing = DtdProcessing.Prohibit,
                                                     XmlResolver = null
                                                 };

                        using (var xmlReader = XmlReader.Create(fileStream, readerSettings))
                        {
                            var loadSettings = (LogovertSettings)loadSerializer.Deserialize(xmlReader);
                            // Only these two values are copied; _settingsFilePath stays as this
                            // instance's constructor set it.
                            LastInputFolder = loadSettings.LastInputFolder;
                            ErrorLogPath = loadSettings.ErrorLogPath;
                        }
                    }
                }
                catch (XmlException)
                {
                    // Malformed XML, a serializer failure or a read error all fall back to
                    // defaults, which overwrites the file.
                    SetDefault();
                }
                catch (InvalidOperationException)
                {
                    SetDefault();
                }
                catch (IOException)
                {
                    SetDefault();
                }
            }
            else
            {
                SetDefault();
            }

            // Set even when the defaults were used.
            IsLoaded = true;
        }

        /// <summary>
        /// Saves this settings instance to file.
        /// </summary>
        public void Save()
        {
            try
            {
                // FileMode.Create creates or truncates, so each save replaces the whole file.
                using (Stream fileStream = new FileStream(_settingsFilePath, FileMode.Create))
                {
                    var saveSerializer = new XmlSerializer(typeof(LogovertSettings));
                    saveSerializer.Serialize(fileStream, this);
                }
            }
            catch (IOException iox)
            {
                // ConvertClick and SetDefault call Save without catching, so this exception
                // reaches them.
                throw new LogovertException("Error saveing settings file.", iox);
            }
            catch (XmlException xmlx)
            {
                throw new LogovertException("Error writing settings file.", xmlx);
            }
        }
        #region private methods

        /// <summary>
        /// Sets default values for the LogovertSettings instance
        /// </summary>
        private void SetDefault()
        {
            // ErrorLogPath keeps the constructor's value; only the input folder is reset before
            // writing.
            LastInputFolder = String.Empty;
            Save();
        }

        #endregion
    }
}
