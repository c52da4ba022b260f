/*
 * Shows the assembly version, opens a page of release notes in the program registered for HTML
 * files, and opens the error log folder in Explorer. Settings are loaded once in the constructor
 * and kept in _settings, so the folder button opens the same folder that was checked for
 * ErrorLog.txt.
 */
using System;
using System.Windows;
using System.Reflection;
using System.IO;
using System.Diagnostics;

namespace LogovertDesktop
{
    /// <summary>
    /// Interaction logic for About.xaml
    /// </summary>
    public partial class About : Window
    {

        LogovertSettings _settings;
        string _logFile;

        public About()
        {
            InitializeComponent();
            var ver = Assembly.GetExecutingAssembly().GetName().Version;
            // ToString(4) prints all four version parts, for example 1.2.0.15.
            VersionTextBlock.Text = ver.ToString(4);
            ShowHideSendLogGrid();
        }

        private void ShowHideSendLogGrid() {
            _settings = new LogovertSettings();
            _settings.Load();
            _logFile = String.Format("{0}\\ErrorLog.txt", _settings.ErrorLogPath);
            // The folder button is shown only when ErrorLog.txt already exists in the configured
            // error log folder.
            if (File.Exists(_logFile))
            {
                SendLogGrid.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                // Hidden keeps the row's space in the layout, unlike Collapsed.
                SendLogGrid.Visibility = System.Windows.Visibility.Hidden;
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void SendLogButton_Click(object sender, RoutedEventArgs e)
        {

            ProcessStartInfo startInfo = new ProcessStartInfo
            {
                FileName = "explorer.exe",
                Arguments = _settings.ErrorLogPath
            };
            Process.Start(startInfo);
        }

        private void Button_Click_Changes(object sender, RoutedEventArgs e)
        {
            string browserPath = GetDefaultBrowserPath();
            ProcessStartInfo startInfo = new ProcessStartInfo
            {
                FileName = browserPath,
                Arguments = "http://gis.vendor.example/LogovertInstall/publish.htm"
            };
            Process.Start(startInfo);

        }

        /// <summary>
        /// Reads the default value of HKEY_CLASSES_ROOT\htmlfile\shell\open\command and returns the
        /// text between the first pair of double quotes, which is the program path. For example, a
        /// value of "C:\Apps\browser.exe" -- "%1" yields C:\Apps\browser.exe. A missing key or a
        /// command with no quotes makes this throw.
        /// </summary>
        private static string GetDefaultBrowserPath()
        {
            string key = @"htmlfile\shell\open\command";
            using (Microsoft.Win32.RegistryKey registryKey =
                Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(key, false))
            {
                return ((string)registryKey.GetValue(null, null)).Split('"')[1];
            }
        }

    }
}
