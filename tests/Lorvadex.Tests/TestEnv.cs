using System;
using System.IO;
using Serilog;

namespace Lorvadex.Tests
{
    /// <summary>
    /// Points the per-user data folder (and so the ini) at a folder of the test run.
    /// </summary>
    public static class TestEnv
    {
        public static readonly string Root = Path.Combine(Path.GetTempPath(), "lorvadex-tests-" + System.Diagnostics.Process.GetCurrentProcess().Id);
        public static readonly ILogger Logger = new LoggerConfiguration().CreateLogger();

        static TestEnv()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Root, "data"));
        }

        /// <summary>
        /// Writes the program's ini (Common.GetAppIniFilePath) and returns its path.
        /// </summary>
        public static string WriteIni(params string[] lines)
        {
            string file = AlbeDor.Common.GetAppIniFilePath();
            File.WriteAllLines(file, lines);
            return file;
        }

        public static string NewDir()
        {
            string dir = Path.Combine(Root, Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }
    }
}
