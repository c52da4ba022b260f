using System;
using System.IO;
using Xunit;

// The loggers are static, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LogovertTests
{
    /// <summary>
    /// Gives each test a folder of its own, as a path ending in a backslash the way the program
    /// builds its paths, and removes it afterwards.
    /// </summary>
    public abstract class TempFolderTest : IDisposable
    {
        protected readonly string Folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")) + "\\";

        protected TempFolderTest()
        {
            Directory.CreateDirectory(Folder);
        }

        public void Dispose()
        {
            Directory.Delete(Folder, true);
        }
    }
}
