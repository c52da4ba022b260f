/*
 * Builds an observable list with one BackupLogFile for each .csv file directly inside a folder.
 * Subfolders are not searched, and a missing folder gives an empty list rather than an error.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;

namespace LogovertDesktop
{
    public class BackupLogList : ObservableCollection<BackupLogFile>
    {

        public static BackupLogList Load(string path)
        {
            // search the path for appropriate files and add them to the list
            BackupLogList result = new BackupLogList();

            if (Directory.Exists(path))
            {
                IEnumerable<string> backupFiles = Directory.EnumerateFiles(path, "*.csv", SearchOption.TopDirectoryOnly);

                foreach (var file in backupFiles)
                {
                    result.Add(new BackupLogFile(file));
                }
            }

            return result;
        }
    }

}
