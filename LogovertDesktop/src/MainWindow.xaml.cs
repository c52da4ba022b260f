/*
 * Drives the conversion window: the input folder text reloads the file list, the output folder
 * text is copied to a field, and Convert captures the selected indices, saves the last input
 * folder and queues ConvertFiles on the thread pool. ConvertFiles queues one PerformConvert per
 * file, then polls the pool's thread counts until the workers appear finished and reports through
 * the Dispatcher. Error events from each converter are collected into one shared list under
 * theLock. Window_Loaded must run before Convert, because it creates the settings object and the
 * error log that later steps use.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Windows;

namespace LogovertDesktop
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {
        #region local data
        /// <summary>
        /// Errors reported by converters during one run; cleared at the start of each run and
        /// appended to from pool threads.
        /// </summary>
        private IList<LogovertErrorEventArgs> _errorFiles = new List<LogovertErrorEventArgs>();
        /// <summary>
        /// ConvertFiles reads this by index, so it must hold the same items, in the same order, as
        /// the list box the indices came from.
        /// </summary>
        private BackupLogList _filesList;
        /// <summary>
        /// Indices into listBox1.Items, captured on the UI thread so the worker never reads the
        /// selection itself.
        /// </summary>
        private IList<int> _selectedFilesIndices;
        /// <summary>
        /// Guards _errorFiles, which several pool threads can write to at once.
        /// </summary>
        private readonly object theLock = new object();
        /// <summary>
        /// Copy of the output text box, kept so worker threads can read the path without touching
        /// the control.
        /// </summary>
        private string _outPutPath;
        /// <summary>
        /// Copied from the checkbox at Convert time, for the same reason.
        /// </summary>
        private bool _includeRawData;
        /// <summary>
        /// Null until Window_Loaded creates and loads it.
        /// </summary>
        private LogovertSettings _appSettings;
        #endregion

        #region initializers

        public MainWindow()
        {
            InitializeComponent();
            _includeRawData = false;
        }

        /// <summary>
        /// Reads ErrorLogPath from _appSettings, so it has to run after the settings are loaded.
        /// </summary>
        private void InitializeLogger()
        {
            Velviza.FRS.Logger.ErrorLogger.CreateLog(Velviza.FRS.Logger.ErrorLogger.FileType.CircularOpenClose,
                                                     _appSettings.ErrorLogPath, 5 * Velviza.FRS.Logger.ErrorLogger.MegaByte);
        }

        #endregion
        
        private void BrowseInputFolderClick(object sender, RoutedEventArgs e)
        {
            var dialog = new System.Windows.Forms.FolderBrowserDialog
                             {
                                 SelectedPath = InputFolder.Text,
                                 Description = Properties.Resources.MainWindow_BrowseInputFolder_Click_Select_Input_Folder
                             };
            var result = dialog.ShowDialog();
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                InputFolder.Text = dialog.SelectedPath;

                // Puts the caret at the end so the tail of a long path stays visible.
                InputFolder.CaretIndex = InputFolder.Text.Length;
                InputFolder.Focus();
            }
        }

        private void ReloadFilesList()
        {
            _filesList = BackupLogList.Load(InputFolder.Text);
            
            // The list box's ItemsSource binds to its DataContext, so assigning the new list here
            // refreshes the shown files.
            listBox1.DataContext = _filesList;
        }

        private void BrowseOutputFolderClick(object sender, RoutedEventArgs e)
        {
            var dialog = new System.Windows.Forms.FolderBrowserDialog
                             {
                                 SelectedPath = OuputFolder.Text,
                                 Description =
                                     Properties.Resources
                                     .MainWindow_BrowseOutputFolder_Click_Select_Output_Folder
                             };
            var result = dialog.ShowDialog();
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                OuputFolder.Text = dialog.SelectedPath;

                OuputFolder.CaretIndex = OuputFolder.Text.Length;
                OuputFolder.Focus();
            }
        }

        /// <summary>
        /// Checks the input, sets the progress bar to one step per selected file, then hands the
        /// work to a pool thread so the UI thread stays free. Example: three selected files set
        /// Maximum to 3, and each finished PerformConvert adds 1.
        /// </summary>
        private void ConvertClick(object sender, RoutedEventArgs e)
        {
            if (listBox1.SelectedItems.Count <= 0)
            {
                MessageBox.Show("Please select a file to convert.");
                return;
            }
            
            if (String.IsNullOrEmpty(OuputFolder.Text))
            {
                MessageBox.Show("Please select an output folder");
                return;
            }

            Progress1.Value = 0.0;
            Progress1.Maximum = listBox1.SelectedItems.Count;
            
            Progress1.Visibility = Visibility.Visible;
            CompleteTextBlock.Visibility = Visibility.Hidden;

            // Locked because converter_ErrorOccured adds to the same list from pool threads.
            lock (theLock)
            {
                _errorFiles.Clear();
            }

            // Save can throw LogovertException, which ends this handler before anything is queued.
            _appSettings.LastInputFolder = InputFolder.Text;
            _appSettings.Save();

            // Captured on the UI thread and passed to the worker as its state object.
            _selectedFilesIndices = GetSelectedFiles();
            _includeRawData = System.Convert.ToBoolean(includeRawData.IsChecked);
                
            ThreadPool.QueueUserWorkItem(ConvertFiles, _selectedFilesIndices);
        }

        /// <summary>
        /// Maps each selected item back to its position in Items; IndexOf returns the first match.
        /// </summary>
        private IList<int> GetSelectedFiles()
        {
            var result = new List<int>();

            foreach (var item in listBox1.SelectedItems)
            {
                result.Add(listBox1.Items.IndexOf(item));
            }

            return result;
        }

        /// <summary>
        /// Treats the work as done when the pool's available worker count equals its maximum minus
        /// threadsDeep, so only the caller's own threads are busy. It checks once a second until
        /// then, however long the work takes. Example: with a maximum of 10 and threadsDeep 1,
        /// it stops once 9 are available.
        /// </summary>
        private void WaitForThreads(int threadsDeep)
        {
            var threads = 0;
            var iocThreads = 0;
            var availableThreads = 0;

            // poll until all threads are done.
            while (true)
            {
                // The completion-port counts land in iocThreads and are not used.
                ThreadPool.GetMaxThreads(out threads, out iocThreads);
                ThreadPool.GetAvailableThreads(out availableThreads, out iocThreads);
                if (availableThreads == (threads - threadsDeep))
                {
                    break; //done
                } 
                Thread.Sleep(TimeSpan.FromMilliseconds(1000));
            }
        }

        /// <summary>
        /// Runs on a pool thread. Builds one message per selected index, with the output path set
        /// to the output folder plus the file name, and queues PerformConvert for each, so files
        /// convert in parallel. Example: folder C:\Out and file a.log give C:\Out\a.log.
        /// </summary>
        private void ConvertFiles(object dataItems)
        {
            try
            {
                var items = (System.Collections.IList)dataItems;

                foreach (int index in items)
                {
                    var fileName = _filesList[index].FileName;
                    var outFileName = string.Format("{0}\\{1}", _outPutPath, fileName);
                    
                    // The null test is on the checkbox control; the value used is the flag copied
                    // in ConvertClick.
                    var msgData = new LogovertDataMsg { 
                            InputFile = _filesList[index].FilePath,
                            OutputFile = outFileName,
                            IncludeRawData = (includeRawData != null ? _includeRawData : false)
                        };

                    // Completion of these work items is only seen through WaitForThreads.
                    ThreadPool.QueueUserWorkItem(PerformConvert, msgData);
                }
            }
            catch (Exception e)
            {
                // An exception here stops queuing early; files already queued still run and the
                // done message still shows.
                Velviza.FRS.Logger.ErrorLogger.WriteErrorToLog("GeneralException", e.Message, e.StackTrace);
            }

            // poll until only this thread is still busy. Don't block the UI thread.
            WaitForThreads(1);

            // display the done message
            if (_errorFiles.Count > 0)
            {
                // Built after polling, from what the converters have added by then.
                var errorMsg = new StringBuilder();
                errorMsg.AppendLine("An error has occured with the following file(s):");
                lock (theLock)
                {
                    foreach (var exArg in _errorFiles)
                    {
                        errorMsg.Append(exArg.InFileName);
                        errorMsg.Append(string.Format(" Error:{0}", exArg.ExceptionData.Message));
                    }
                }
                // Control updates go through the Dispatcher because this method runs off the UI
                // thread.
                this.Dispatcher.Invoke(new Action(() => CompleteTextBlock.Text = "Error converting file(s)."));
                
                MessageBox.Show(errorMsg.ToString());
            }
            else
            {
                this.Dispatcher.Invoke(new Action(() => 
                    CompleteTextBlock.Text = "Done. Navigate to 'Ouput' folder to view converted files."));
            }

            this.Dispatcher.Invoke(new Action(() => CompleteTextBlock.Visibility = Visibility.Visible));
            this.Dispatcher.Invoke(new Action(() => Progress1.Visibility = Visibility.Hidden));
        }

        /// <summary>
        /// Converts one file with its own Logovert instance, subscribing to its error event first
        /// so errors raised during LogovertFile reach the shared list. The progress bar advances
        /// only when LogovertFile returns without throwing.
        /// </summary>
        private void PerformConvert(object msgData)
        {
            try
            {
                var convertData = (LogovertDataMsg) msgData; 
                var converter = new Logovert();
                converter.ErrorOccured += converter_ErrorOccured;
                converter.LogovertFile(convertData.InputFile, convertData.OutputFile, convertData.IncludeRawData);

                this.Dispatcher.Invoke(new Action(() => Progress1.Value += 1.0));
            }
            catch (Exception e)
            {
                // Exceptions caught here are added to _errorFiles, so the done message names the
                // file, and logged.
                lock (theLock)
                {
                    _errorFiles.Add(new LogovertErrorEventArgs { InFileName = ((LogovertDataMsg)msgData).InputFile,
                                                                 ExceptionData = e });
                }
                Velviza.FRS.Logger.ErrorLogger.WriteErrorToLog("GeneralException", e.Message, e.StackTrace);
            }
        }

        /// <summary>
        /// Runs on the converting thread; records the failure for the summary and writes it to the
        /// error log.
        /// </summary>
        void converter_ErrorOccured(object sender, LogovertErrorEventArgs e)
        {
            lock (theLock)
            {
                _errorFiles.Add(e);
                Velviza.FRS.Logger.ErrorLogger.WriteErrorToLog(e.InFileName, e.ExceptionData.Message,
                                                               e.ExceptionData.StackTrace);
            }
        }

        private void InputFolderTextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            ReloadFilesList();
        }

        /// <summary>
        /// Settings load first, because the input folder and the log path both come from them;
        /// setting InputFolder.Text fires InputFolderTextChanged, which loads the file list.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            _appSettings = new LogovertSettings();
            _appSettings.Load();

            InputFolder.Text = _appSettings.LastInputFolder;
            InitializeLogger();
        }

        /// <summary>
        /// Closes the log only if it was created, since Window_Loaded may not have reached
        /// InitializeLogger.
        /// </summary>
        private void Window_Unloaded(object sender, RoutedEventArgs e)
        {
            if (Velviza.FRS.Logger.ErrorLogger.IsCreated)
            {
                Velviza.FRS.Logger.ErrorLogger.CloseLog();
            }
        }

        private void AboutButton_Click(object sender, RoutedEventArgs e)
        {
            var aboutWindow = new About();
            aboutWindow.Show();
        }

        private void OuputFolder_TextChanged(object sender,
                                             System.Windows.Controls.TextChangedEventArgs e)
        {
            // Updated on every edit so ConvertFiles can read the path from a pool thread.
            _outPutPath = OuputFolder.Text;
        }

        private void listBox1_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Clears the previous run's status text once the selection changes.
            CompleteTextBlock.Text = string.Empty;
        }
    }
}
