using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AlbeDor;
using GRpcBase;
using RpcProto;
using Xunit;

namespace Lorvadex.Tests
{
    public class EngineAndUpdateTests
    {
        /// <summary>
        /// Text the test engine is expected to detect; the files here carry it inside a VBA
        /// comment.
        /// </summary>
        private const string Marker = "LORVADEX-TEST-MACRO-VIRUS";

        private static RpcBase ConnectedClient()
        {
            // The client is started from the ini settings, and .Result blocks until the start task
            // ends. A failed start fails the calling test here rather than later.
            var client = new RpcBase(RpcBase.OAVWS_CLIENT_ID.CLIENT_ID_TESTSERVER, TestEnv.Logger);
            Assert.True(client.StartRpcClientAsync(TestEnv.Ini, "1.0", 3).Result);
            return client;
        }

        [Fact]
        public async Task RpcBaseScansCleansAndReportsThroughTheEngine()
        {
            var client = ConnectedClient();
            Assert.True(client.IsConnected);
            // Connect is expected to succeed with response code 0 and report the app as
            // unregistered.
            Assert.True(client.Connect("1.0", out var info));
            Assert.Equal(0, info.RespCode);
            Assert.False(info.RegInfo.IsRegistered);

            string file = Path.Combine(TestEnv.NewDir(), "a.xls");
            File.WriteAllText(file, "Sub X()\n' " + Marker + "\nEnd Sub");
            var scan = client.RpcScanFile(file);
            Assert.Equal(2, scan.WbgState);
            Assert.Equal("Macro.Test.Marker", scan.VirusName);
            // The synchronous and async scans are expected to agree on state 2.
            Assert.Equal(2, (await client.RpcScanFileAsync(file, 10, CancellationToken.None)).WbgState);

            var (cleaned, resp) = await client.RpcCleanFileAsync(new ReqCleanFile { FilePath = file, VirusName = scan.VirusName }, 10, CancellationToken.None);
            Assert.True(cleaned);
            // After cleaning, the marker is gone and a rescan reads 0. Cleaning the now clean
            // file, or a path that does not exist, is expected to return false.
            Assert.DoesNotContain(Marker, File.ReadAllText(file));
            Assert.Equal(0, client.RpcScanFile(file).WbgState);
            Assert.False(client.RpcCleanFile(file, scan.VirusName));
            Assert.False(client.RpcCleanFile(file + ".missing", scan.VirusName));

            Assert.True(client.RegisteredInfo(out var reg));
            Assert.False(reg.IsRegistered);
            Assert.True(client.GetPluginsList(out var plugins));
            Assert.Contains(plugins.PluginsList, p => p.PluginDefine.PluginId == "immunitySynaptics");
            client.SyncPluginStatus(new PLUGINSTATUSINFO { PluginID = "rpc-test", IsRunning = true });
            // The test waits 300 ms after syncing the status and before reading the list back,
            // which is expected to contain the entry.
            await Task.Delay(300);
            Assert.True(client.GetPluginsStatusInfoList(out var status));
            Assert.Contains(status.PluginStatusInfoList, p => p.PluginID == "rpc-test" && p.IsRunning);
            Assert.True(client.StartGuardPlugins());
            Assert.Equal(1, client.RpcScanProcess().Code);
            var feedback = new RpcBase.RequestFeedBack { Uuid = "u", AppVer = "1.0", DataType = RpcBase.FeedBackDataType.FeedBackDataType_ScanClean, Data = new byte[] { 123, 125 } };
            client.ReportFeedBack(feedback);
            await client.ReportFeedBackAsync(feedback, CancellationToken.None);
            client.RestartCore();
            client.ExitCore();
            Assert.True(client.StopRpcClient());
        }

        [Fact]
        public async Task RpcBaseAnswersWithoutAConnection()
        {
            var client = new RpcBase(RpcBase.OAVWS_CLIENT_ID.CLIENT_ID_TESTSERVER, TestEnv.Logger);
            // Nothing listens on a free port, so the start fails. Every call that follows is
            // expected to return its failure value without throwing: false, state 0, the requested
            // path echoed back, or the message "failed". StopRpcClient still returns true.
            Assert.False(client.StartRpcClient("127.0.0.1:" + TestEnv.FreePort(), "1.0"));
            Assert.False(client.IsConnected);
            Assert.False(client.Connect("1.0", out _));
            Assert.Equal(0, client.RpcScanFile("x").WbgState);
            Assert.Equal("x", (await client.RpcScanFileAsync("x", 1, CancellationToken.None)).FilePath);
            Assert.False(client.RpcCleanFile("x", "v"));
            Assert.False((await client.RpcCleanFileAsync(new ReqCleanFile { FilePath = "x" }, 1, CancellationToken.None)).Item1);
            Assert.Equal("failed", client.RpcScanProcess().Message);
            Assert.False(client.RegisteredInfo(out _));
            Assert.False(client.GetPluginsList(out _));
            Assert.False(client.GetPluginsStatusInfoList(out _));
            Assert.False(client.SyncPluginStatus(new PLUGINSTATUSINFO()));
            Assert.False(client.StartGuardPlugins());
            Assert.False(client.RegisterApp());
            Assert.False(client.SavePreRegData("x"));
            Assert.True(client.StopRpcClient());
        }

        [Fact]
        public async Task OfficeAddinConnectsChecksReportsAndRecommends()
        {
            var ctx = new AppBaseCtx(RpcBase.OAVWS_CLIENT_ID.CLIENT_ID_OAVEXCELADDINPLUGINS, "LorvadexImmunityExcelAddin", "1.0.0", "Excel", "16.0");
            var addin = new OfficeAddin(ctx);
            Assert.True(addin.ConnectCore());
            Assert.Equal("1.0.0.0", ctx.CoreBaseInfo.ServerVer);
            Assert.False(addin.IsCoreHasErrorNeedRepair());
            Assert.Null(addin.InitRegisteredInfo().RegisterName);
            Assert.False(ctx.IsAppRegistered);
            Assert.False(addin.IsRegisterSoontoExpire());
            Assert.False(addin.GetDeadGuardPlugin(out var dead));
            Assert.Equal("", dead);
            addin.ReportAddinActive(RpcBase.FeedBackDataType.FeedBackDataType_ExcelAddinProtectActiveReport);
            addin.ReportFeedBack(RpcBase.FeedBackDataType.FeedBackDataType_PluginsDeadStatusReport, new { plugin = dead });

            ProductRecommendDoneEventArgs recommended = null;
            addin.ProductRecommendLoaded += (s, e) => recommended = e;
            await addin.GetProductRecommendInfo();
            Assert.Equal("Lorvadex Office Guard", recommended.Product.ProductName);
            Assert.Equal(32, recommended.ProductIcon.Width);

            // The status sync is left running for 6.5 s, then stopped by cancelling the context's
            // token and awaited. The engine is then expected to list the add-in under the given id
            // with the context's version, 1.0.0.
            var sync = addin.SyncThisAddinStatus("excel-addin-test");
            await Task.Delay(6500);
            ctx.AppCancelTokenSource.Cancel();
            await sync;
            Assert.True(ctx.GRpcBaseClient.GetPluginsStatusInfoList(out var status));
            Assert.Contains(status.PluginStatusInfoList, p => p.PluginID == "excel-addin-test" && p.Version == "1.0.0");
            addin.Dispose();
        }

        [Fact]
        public void OfficeAddinFindsNoEngineWhenNoneListens()
        {
            var ini = TestEnv.Ini;
            // Other tests read the same ini, so the engine port is written back in finally
            // whatever happens.
            ini.WriteString("general", "ConnCorePort", TestEnv.FreePort().ToString());
            try
            {
                var ctx = new AppBaseCtx(RpcBase.OAVWS_CLIENT_ID.CLIENT_ID_OAVWORDADDINPLUGINS, "LorvadexImmunityWordAddin", "1.0.0", "Word", "16.0");
                Assert.False(new OfficeAddin(ctx).ConnectCore());
                Assert.False(ctx.IsConnectedCore);
            }
            finally
            {
                ini.WriteString("general", "ConnCorePort", TestEnv.EnginePort.ToString());
            }
        }

        [Fact]
        public async Task CheckAppUpdateDownloadsANewerReleaseThatTheNextCallFinds()
        {
            var ctx = new AppBaseCtx(RpcBase.OAVWS_CLIENT_ID.CLIENT_ID_OAVEXCELADDINPLUGINS, "LorvadexImmunityExcelAddin", "1.0.0", "Excel", "16.0");
            string pkg = Path.Combine(ctx.UserProgramDataDir, "Downloads", "cleanmacroSetup.exe");
            // Disposing the add-in right after CheckAppUpdate is expected not to stop its
            // download. The loop polls up to 50 times every 200 ms (10 s) for the .json record
            // beside the package. A fresh UpdateMgr on the same folder and name must then accept
            // the package as version 9.0.0.
            using (var addin = new OfficeAddin(ctx))
                addin.CheckAppUpdate("Excel");
            for (int i = 0; i < 50 && !File.Exists(Path.ChangeExtension(pkg, ".json")); i++)
                await Task.Delay(200);
            Assert.True(File.Exists(pkg));
            var mgr = new UpdateMgr(TestEnv.WebHost, Path.GetDirectoryName(pkg), "cleanmacroSetup", TestEnv.Logger);
            Assert.True(mgr.CheckLocalUpdate());
            Assert.Equal("9.0.0", mgr.GetUpdateVersion());
        }

        [Fact]
        public async Task UpdateMgrDownloadsResumesAndRejectsAMismatchedPackage()
        {
            // A private server over copied data on a free port, because the test below rewrites
            // the package file.
            string data = TestEnv.CopyWebData();
            int port = TestEnv.FreePort();
            var server = WebServerStub.Program.Start(port, data);
            string host = "http://127.0.0.1:" + port;
            string package = Path.Combine(data, "cleanmacroSetup.exe");
            var versions = new System.Collections.Generic.Dictionary<string, string> { { "LorvadexImmunityExcelAddin", "1.0.0" } };
            try
            {
                string dir = TestEnv.NewDir();
                var mgr = new UpdateMgr(host, dir, "setup", TestEnv.Logger);
                Assert.False(mgr.CheckForUpdate("/dalrorelurity/update_from_ui", new System.Collections.Generic.Dictionary<string, string> { { "a", "9.0.0" } }, out _));
                Assert.True(mgr.CheckForUpdate("/dalrorelurity/update_from_ui", versions, out var info));
                File.WriteAllBytes(Path.Combine(dir, "setup.tmp"), File.ReadAllBytes(package).Take(700).ToArray());
                Assert.True(await mgr.DownloadUpdate(CancellationToken.None));
                Assert.Equal(File.ReadAllBytes(package), File.ReadAllBytes(Path.Combine(dir, "setup.exe")));
                Assert.True(new UpdateMgr(host, dir, "setup", TestEnv.Logger).CheckLocalUpdate());
                // Running the update is expected to remove both setup.exe and setup.json.
                mgr.ShellLocalUpdateApp();
                Assert.False(File.Exists(Path.Combine(dir, "setup.exe")));
                Assert.False(File.Exists(Path.Combine(dir, "setup.json")));

                // mgr still holds the size and MD5 from the earlier CheckForUpdate. Flipping one
                // bit keeps the size but changes the MD5; appending a byte changes the size. Both
                // downloads must fail and leave neither setup.tmp nor setup.exe behind.
                var bytes = File.ReadAllBytes(package);
                bytes[0] ^= 1;
                File.WriteAllBytes(package, bytes);
                Assert.False(await mgr.DownloadUpdate(CancellationToken.None));
                File.WriteAllBytes(package, bytes.Concat(new byte[] { 1 }).ToArray());
                Assert.False(await mgr.DownloadUpdate(CancellationToken.None));
                Assert.False(File.Exists(Path.Combine(dir, "setup.tmp")));
                Assert.False(File.Exists(Path.Combine(dir, "setup.exe")));
            }
            finally
            {
                server.Stop();
            }
            // The server has stopped listening, so the update check fails.
            Assert.False(new UpdateMgr(host, TestEnv.NewDir(), "setup", TestEnv.Logger).CheckForUpdate("/dalrorelurity/update_from_ui", versions, out _));
        }
    }
}
