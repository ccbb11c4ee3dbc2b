/*
 * Exercises the main program's helpers against the engine and web server that TestEnv starts. Each
 * test builds an app context from the test ini, then drives one of these: core-service restarts,
 * payment and registration calls, registration-file parsing, argument parsing, scan-answer and
 * result classification, ini-backed settings with their timer and registry effects, or language
 * text formatting. Several tests change shared state, such as the ini, a running-flag file in the
 * temp folder and per-user registry keys. They restore it in finally blocks or by a later call,
 * which relies on the assembly-wide setting that runs tests one after another.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using AlbeDor;
using LorvadexMain.MainUI;
using LorvadexMain.Utils;
using Microsoft.Win32;
using Newtonsoft.Json;
using Xunit;

namespace Lorvadex.Tests
{
    public class MainProgramTests
    {
        /// <summary>
        /// Reading TestEnv.WebHost runs its static constructor, so the ini with the engine port,
        /// web host and UUID exists before InitAppBaseContext reads it. A null return means no
        /// error, and ctx is the context the test then uses.
        /// </summary>
        private static BaseAppContext AppContext()
        {
            _ = TestEnv.WebHost; // the test ini first, whichever test runs first
            Assert.Null(Common.InitAppBaseContext("oavmain", "0001.00.00", 3, CancellationToken.None, false, out var ctx));
            return ctx;
        }

        [Fact]
        public async Task RestartCoreServiceConnectsOrTellsWhyNot()
        {
            var ctx = AppContext();
            // With the running flag present and the engine port from the ini, a restart succeeds
            // and returns a client whose Connect reports the engine's server version.
            var (errNo, client) = await MainCommon.RestartCoreService(ctx);
            Assert.Equal(CoreErrorNO.Ok, errNo);
            Assert.True(client.Connect(ctx.AppVer, out var info));
            Assert.Equal("1.0.0.0", info.ServerVer);

            // Deleting the running-flag file in the temp folder makes the next restart report
            // CoreBinNotExist. File.Delete does nothing if the file is already gone.
            string flag = Path.Combine(Path.GetTempPath(), "lorvadex_oavcore.running");
            File.Delete(flag);
            try
            {
                Assert.Equal(CoreErrorNO.CoreBinNotExist, (await MainCommon.RestartCoreService(ctx)).Item1);
            }
            finally
            {
                // Recreating the flag here, even when the assert fails, lets later restarts in
                // this and other tests find it.
                new AppMutex.ExeMutex().SetExeRunningFlag("oavcore");
            }
            // A port just released by FreePort has no listener, so connecting fails and the
            // restart ends in CoreOpenTimeout. The finally block puts the engine port back for
            // later tests.
            ctx.AppConfigIni.WriteString("general", "ConnCorePort", TestEnv.FreePort().ToString());
            try
            {
                Assert.Equal(CoreErrorNO.CoreOpenTimeout, (await MainCommon.RestartCoreService(ctx)).Item1);
            }
            finally
            {
                ctx.AppConfigIni.WriteString("general", "ConnCorePort", TestEnv.EnginePort.ToString());
            }
        }

        [Fact]
        public async Task RegistrationWizardTalksToTheWebServer()
        {
            var ctx = AppContext();
            // The rates arrive as JSON in the response Data. They are keyed by pay mode name and
            // indexed by plan, and the asserts check values served from the web server's data
            // files.
            var (ok, rates) = await Common.PostJsonAsync(ctx.WebServerHost + "/officesecurity/pay/PayRateInfo", new ReqClientCommon { Uuid = ctx.Uuid, AppVer = ctx.AppVer }.ToJson());
            Assert.True(ok);
            var define = PaymentRatesDefine.FromJson(rates.Data.ToString());
            Assert.Equal("3", define.PayModeList["FD"].ModeId);
            Assert.False(define.PayModeList["Qrcode"].Enable);
            Assert.Equal(139, define.PayRates[1].Price);

            // The prepay order reuses the first plan's type id with pay mode 3, the FD mode id
            // checked above.
            var order = new ReqUserPrePayDefine { UserPhone = "13800000000", MachineId = ctx.MachineIDHash, PayModeId = "3", PlanTypeId = define.PayRates[0].PlanTypeId, PlanPrice = 29 };
            var (prepayOk, prepay) = await Common.PostJsonAsync(ctx.WebServerHost + "/officesecurity/pay/prepay", new ReqClientCommon { Uuid = ctx.Uuid, AppVer = ctx.AppVer, Data = order }.ToJson());
            Assert.True(prepayOk);
            var info = RespPrepayInfo.FromJson(prepay.Data.ToString());
            // The payment URI comes base64-encoded and encrypted with the UUID and the server's
            // seed. Decrypting with the same pair yields a URL made of the host, the page path and
            // the order's unique id.
            string uri = Encoding.UTF8.GetString(MainCommon.EnDeCrypt(ctx.Uuid, info.Seed, Convert.FromBase64String(info.Uri)));
            Assert.StartsWith(ctx.WebServerHost + "/officesecurity/pay/page?order=" + info.UniqueId, uri);
            // A changed UUID must give a different result, so the key depends on the UUID and not
            // only on the seed.
            Assert.NotEqual(uri, Encoding.UTF8.GetString(MainCommon.EnDeCrypt(ctx.Uuid + "x", info.Seed, Convert.FromBase64String(info.Uri))));

            // Code 0 in the response body is what both registration calls must return.
            Assert.Equal(0, (await Common.PostJsonAsync(ctx.WebServerHost + "/officesecurity/user_register", new ReqClientCommon { Uuid = ctx.Uuid, Data = info.UniqueId }.ToJson())).Item2.Code);
            Assert.Equal(0, (await Common.PostJsonAsync(ctx.WebServerHost + "/officesecurity/push_registered_info", new ReqClientCommon { Uuid = ctx.Uuid, Data = order }.ToJson())).Item2.Code);
        }

        [Fact]
        public void ParseAndSaveWebRegInfoSavesOnlyValidContent()
        {
            string file = Path.Combine(TestEnv.NewDir(), "register.dat");
            // Text that is not JSON, and JSON carrying only bind_device, both return a non-empty
            // error and write no file.
            Assert.NotEmpty(MainCommon.ParseAndSaveWebRegInfo(file, "not json"));
            Assert.NotEmpty(MainCommon.ParseAndSaveWebRegInfo(file, "{\"bind_device\":true}"));
            Assert.False(File.Exists(file));
            string content = JsonConvert.SerializeObject(new REGFILEBASEINFO { Version = "1", BindDevice = true, CustomerType = 2 });
            // An empty return means success, and the file then holds the content exactly as given.
            Assert.True(string.IsNullOrEmpty(MainCommon.ParseAndSaveWebRegInfo(file, content)));
            Assert.Equal(content, File.ReadAllText(file));
        }

        [Fact]
        public void ArgsParserTakesTheRightClickScanPaths()
        {
            // The quoted path loses its quotes and -silent is not taken as a path. Giving paths
            // marks a right-menu scan, while an empty argument array leaves the source None.
            var args = new LorvadexMain.ArgsParser.ArgsParser(new[] { "-silent", "\"C:\\docs\\a.xls\"", "D:\\b.doc" });
            Assert.Equal(ScanSourceID.RightMenuScan, args.ScanSource);
            Assert.Equal(new[] { "C:\\docs\\a.xls", "D:\\b.doc" }, args.ScanPaths);
            Assert.Equal(ScanSourceID.None, new LorvadexMain.ArgsParser.ArgsParser(new string[0]).ScanSource);
        }

        [Fact]
        public void ScanAnswersAreClassifiedByVerdictAndExtendType()
        {
            // WbgState 2 with a plain virus name is a virus, while a name starting with Heuristic
            // is suspicious. ExtendType 51, 52 and 53 map to encrypted, bad and big files, and
            // state 1 with ExtendType 50 gives None.
            Assert.Equal(ScanResultDataType.Virus, MainCommon.ClassifyScanAnswer(new RpcProto.RespScanFile { WbgState = 2, VirusName = "Macro.Test.Marker" }));
            Assert.Equal(ScanResultDataType.Suspicious, MainCommon.ClassifyScanAnswer(new RpcProto.RespScanFile { WbgState = 2, VirusName = "Heuristic.Macro.Test" }));
            Assert.Equal(ScanResultDataType.Encrypted, MainCommon.ClassifyScanAnswer(new RpcProto.RespScanFile { ExtendType = 51 }));
            Assert.Equal(ScanResultDataType.BadFile, MainCommon.ClassifyScanAnswer(new RpcProto.RespScanFile { ExtendType = 52 }));
            Assert.Equal(ScanResultDataType.BigFile, MainCommon.ClassifyScanAnswer(new RpcProto.RespScanFile { ExtendType = 53 }));
            Assert.Equal(ScanResultDataType.None, MainCommon.ClassifyScanAnswer(new RpcProto.RespScanFile { WbgState = 1, ExtendType = 50 }));
        }

        [Fact]
        public void SettingsAreLoadedFromAndSavedToTheIni()
        {
            var ini = TestEnv.Ini;
            // Only these two AppSetting keys are written here, and ScanSpecialFiles, not written
            // by this test, loads as false.
            ini.WriteString("AppSetting", "ScanShowBadFile", "1");
            ini.WriteString("AppSetting", "TimerScanCleanHour", "14");
            var settings = new SettingPageViewModel();
            MainCommon.LoadSettings(ini, settings);
            Assert.True(settings.ScanShowBadFile);
            Assert.False(settings.ScanSpecialFiles);
            Assert.Equal(14, settings.TimerScanCleanHour);
            settings.ScanShowBadFile = false;
            // SaveSetting writes one named property back, storing false as 0 and the hour as its
            // number text.
            MainCommon.SaveSetting(ini, settings, "ScanShowBadFile");
            MainCommon.SaveSetting(ini, settings, "TimerScanCleanHour");
            Assert.Equal("0", ini.ReadString("AppSetting", "ScanShowBadFile", ""));
            Assert.Equal("14", ini.ReadString("AppSetting", "TimerScanCleanHour", ""));

            // With clean hour 14 and the last run the day before, 14:30 is due only once
            // TimerScanClean is on. A last run on the same day, or a time of 15:00 that is past
            // hour 14, is not due.
            var day = new DateTime(2026, 12, 13);
            Assert.False(MainCommon.IsTimerScanCleanDue(settings, day.AddHours(14.5), day.AddDays(-1)));
            settings.TimerScanClean = true;
            Assert.True(MainCommon.IsTimerScanCleanDue(settings, day.AddHours(14.5), day.AddDays(-1)));
            Assert.False(MainCommon.IsTimerScanCleanDue(settings, day.AddHours(14.5), day));
            Assert.False(MainCommon.IsTimerScanCleanDue(settings, day.AddHours(15), day.AddDays(-1)));

            const string run = @"Software\Microsoft\Windows\CurrentVersion\Run";
            // Turning both options on writes a shell command for all files and for directories
            // that quotes the exe and passes %1, plus a Run value holding the quoted exe. Turning
            // them off removes both shell keys and the Run value.
            settings.RightMenuScan = settings.AutoStartOnSystemStartup = true;
            MainCommon.ApplyShellSettings(settings, "/opt/lorvadex/LorvadexMain.exe", "Scan with Lorvadex");
            foreach (string type in new[] { "*", "Directory" })
                Assert.Equal("\"/opt/lorvadex/LorvadexMain.exe\" \"%1\"", Registry.CurrentUser.OpenSubKey(@"Software\Classes\" + type + @"\shell\LorvadexScan\command").GetValue(""));
            Assert.Equal("\"/opt/lorvadex/LorvadexMain.exe\"", Registry.CurrentUser.OpenSubKey(run).GetValue("LorvadexMain"));
            settings.RightMenuScan = settings.AutoStartOnSystemStartup = false;
            MainCommon.ApplyShellSettings(settings, "/opt/lorvadex/LorvadexMain.exe", "Scan with Lorvadex");
            Assert.Null(Registry.CurrentUser.OpenSubKey(@"Software\Classes\*\shell\LorvadexScan"));
            Assert.Null(Registry.CurrentUser.OpenSubKey(@"Software\Classes\Directory\shell\LorvadexScan"));
            Assert.Null(Registry.CurrentUser.OpenSubKey(run).GetValue("LorvadexMain"));
        }

        [Fact]
        public void LanguageTextsWithPlaceholdersFormat()
        {
            // The language folder is found relative to this source file's compile-time path, so
            // the test needs the source tree beside the build.
            string dir = Path.Combine(Path.GetDirectoryName(SourceFile()), "..", "..", "001_LorvadexMain", "src", "Language");
            // Each text containing {0} is formatted with four arguments. A placeholder index above
            // 3 or malformed braces throws, and an escaped brace leaves one in the output, so
            // either case fails the test.
            foreach (string file in Directory.GetFiles(dir, "*.xaml"))
                foreach (string text in System.Xml.Linq.XDocument.Load(file).Root.Elements().Select(e => e.Value).Where(t => t.Contains("{0}")))
                    Assert.DoesNotContain("{", string.Format(text, 1, 2, 3, 4));
        }

        /// <summary>
        /// CallerFilePath supplies the path of this source file when the method is called without
        /// an argument.
        /// </summary>
        private static string SourceFile([CallerFilePath] string path = "") => path;

        [Fact]
        public void WorkResultClassificationSortsEachDataTypeAndClears()
        {
            // AddClassification returns true for virus, encrypted, bad-file and suspicious entries
            // and false for BigFile and None.
            var result = new WorkResultClassification();
            Assert.True(result.AddClassification(ScanResultDataType.Virus, "v.xls", "Macro.Test"));
            Assert.True(result.AddClassification(ScanResultDataType.Encrypted, "e.xls", ""));
            Assert.True(result.AddClassification(ScanResultDataType.BadFile, "b.xls", ""));
            Assert.True(result.AddClassification(ScanResultDataType.Suspicious, "s.xls", "Heuristic"));
            Assert.False(result.AddClassification(ScanResultDataType.BigFile, "big.xls", ""));
            Assert.False(result.AddClassification(ScanResultDataType.None, "n.xls", ""));
            result.AddCleanFailedItem("f.xls");
            // The virus entry keeps its name, each other kept type holds its one file, and clean
            // failures have their own list. Clear empties both the virus and the failure lists.
            Assert.Equal("Macro.Test", result.VirusList.Single().VirusName);
            Assert.Equal(new[] { "f.xls" }, result.GetCleanFailedList());
            foreach (var (type, file) in new[] { (ScanResultDataType.Encrypted, "e.xls"), (ScanResultDataType.BadFile, "b.xls"), (ScanResultDataType.Suspicious, "s.xls") })
                Assert.Equal(new object[] { file }, result.GetClassification(type));
            result.Clear();
            Assert.Empty(result.VirusList);
            Assert.Empty(result.GetCleanFailedList());
        }
    }
}
