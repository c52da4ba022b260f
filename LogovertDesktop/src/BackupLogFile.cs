/*
 * One backup log file in the input folder: its name alone, which the list shows and the output
 * file takes, and its full path, which is converted.
 */
using System.IO;

namespace LogovertDesktop
{
    public class BackupLogFile
    {
        public BackupLogFile(string filePath)
        {
            FilePath = filePath;
            FileName = Path.GetFileName(filePath);
        }

        public string FileName { get; set; }
        public string FilePath { get; set; }
    }
}
