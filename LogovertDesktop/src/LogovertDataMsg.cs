/*
 * Carries one file's input path, output path and raw-data flag to a worker.
 */
namespace LogovertDesktop
{
    public class LogovertDataMsg
    {
        public string InputFile { get; set; }
        public string OutputFile { get; set; }
        public bool IncludeRawData { get; set; }
    }
}
