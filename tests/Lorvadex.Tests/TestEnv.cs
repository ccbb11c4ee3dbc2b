using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Serilog;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Lorvadex.Tests
{
    /// <summary>
    /// Points the per-user data folder (and so the ini) at a folder of the test run, and starts the
    /// engine and web server stand-ins on free ports named in that ini.
    /// </summary>
    public static class TestEnv
    {
        public static readonly string Root = Path.Combine(Path.GetTempPath(), "lorvadex-tests-" + System.Diagnostics.Process.GetCurrentProcess().Id);
        public static readonly ILogger Logger = new LoggerConfiguration().CreateLogger();
        public static readonly int EnginePort = FreePort();
        public static readonly string WebHost;
        public static readonly string WebDataDir;

        static TestEnv()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Root, "data"));
            OavCoreStub.Program.Start(EnginePort);
            WebDataDir = CopyWebData();
            int webPort = FreePort();
            WebServerStub.Program.Start(webPort, WebDataDir);
            WebHost = "http://127.0.0.1:" + webPort;
            File.WriteAllLines(AlbeDor.Common.GetAppIniFilePath(), new[] { "[general]", "ConnCorePort=" + EnginePort, "WebServerHost=" + WebHost, "InstalledUUID=test-uuid" });
        }

        public static AlbeDor.IniOperations Ini => new AlbeDor.IniOperations(AlbeDor.Common.GetAppIniFilePath(), Logger);

        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>A copy of the web stand-in's data files that a test may change.</summary>
        public static string CopyWebData()
        {
            string dir = NewDir();
            foreach (var file in Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data")))
                File.Copy(file, Path.Combine(dir, Path.GetFileName(file)));
            return dir;
        }

        public static string NewDir()
        {
            string dir = Path.Combine(Root, Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }
    }
}
