/*
 * Starts the WPF app: sets up the shared app context, checks install integrity, the background
 * service and the core process, then shows the splash screen while it connects to the core and
 * builds the main window in the background. InitApp runs first and fills the logger, config and
 * context that every later step uses. An exit monitor then polls for an "oavinstalling" process.
 * It cancels AppQuitCtx and shuts the app down when it finds one. ServiceBaseInfo collects the
 * network, core and registration state and is passed to MainWindow.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using AlbeDor;
using GRpcBase;
using Serilog;
using Application = System.Windows.Application;
using MessageBox = System.Windows.MessageBox;
using LorvadexMain.ArgsParser;
using LorvadexMain.MainUI;
using LorvadexMain.Utils;

namespace LorvadexMain
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {
        #region AppQuit
        /// <summary>
        /// Cancelled when InitApp fails or when the exit monitor sees "oavinstalling". Its token is
        /// handed to the app context, and it ends the TickerAppExitMonitor loop.
        /// </summary>
        private readonly CancellationTokenSource AppQuitCtx = new CancellationTokenSource();
        #endregion

        #region Private Members
        private System.Windows.Application ThisApp { get; set; }
        private BaseAppContext LorvadexAppCtx { get; set; }
        private ArgsParser.ArgsParser ArgsMgr { get; set; }

        private ILogger AppLogger { get; set; }
        private IniOperations IniOp { get; set; }
        private ServiceBaseInfo _ServiceBaseInfo { get; set; }
        #endregion

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            ThisApp = Current;
            var appVer = ThisApp.GetType().Assembly.GetName().Version;
            var appVerStr = $"{appVer.Major:D4}.{appVer.Minor:D2}.{appVer.Revision:D2}";

            // Nothing else runs if the context, integrity, service or core checks fail or are
            // declined.
            if (!InitApp(appVerStr))
            {
                UnInitAppAndExit();
                return;
            }
            ArgsMgr = new ArgsParser.ArgsParser();
            // Set before the network probe and core connection below, so later HTTPS calls in this
            // process use TLS 1.2.
            System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

            AppLogger.Information("check office addin status");
            var officeInfo = new OfficeInfo(AppLogger);
            _ServiceBaseInfo.OfficeInfo = officeInfo;
            OfficeAppInfo officeApp = default;
            // The add-in prompt is considered only when GetUserExcelWpsInfo returns null or empty.
            // It is shown only when the detected app is Excel and the registry shows no add-in.
            if (string.IsNullOrEmpty(officeInfo.GetUserExcelWpsInfo(out officeApp)))
            {
                var isInstalled = OfficeInfo.IsAddinInstalledFromReg("Excel");
                if (officeApp.AppType == OfficeAppType.Excel && !isInstalled)
                {
                    // FrmInstallAddin writes "1" here when "never show" is checked. A missing key
                    // reads as "0", so the prompt appears.
                    var neverTip = IniOp.ReadString("AppSetting", "NeverShowTipInstallOfficeAddin", "0");
                    if (neverTip != "1")
                    {
                        //install addin tip
                        var frmInstallAddin = new FrmInstallAddin(LorvadexAppCtx);
                        // Modal, so the add-in prompt finishes before the splash screen appears. It is
                        // the only window then, so closing it must not shut the application down.
                        ShutdownMode = ShutdownMode.OnExplicitShutdown;
                        frmInstallAddin.ShowDialog();
                        ShutdownMode = ShutdownMode.OnLastWindowClose;
                    }
                }
            }

            AppLogger.Information("Init Splash...");
            var frmSplash = new FrmSplash(LorvadexAppCtx);
            frmSplash.Show();
            MainWindow frmMain = null;
            var mainWindowLoaded = false;
            // The splash closes on both the success and failure paths. The flag lets only the
            // success path open the main window, modally.
            frmSplash.Closed += (s, args) =>
            {
                if (mainWindowLoaded)
                {
                    frmMain?.ShowDialog();
                }
            };

            // Runs the splash animation on the thread pool so this method can return. The 180 is
            // passed through unchanged.
            Task.Run(() => frmSplash.StartLoadingAsync(180));
            // Core init, the network probe and main-window creation run off the UI thread. Only
            // window creation is marshalled back through the Dispatcher.
            Task.Run(async () =>
            {
                var initResult = await InitCoreService();
                var result = initResult.Item1;
                var errMsg = initResult.Item2;
                if (!result)
                {
                    AppLogger.Error("Init core  service failed");
                    // The splash closes before the error box, and mainWindowLoaded is still false,
                    // so the Closed handler shows nothing.
                    await frmSplash.StopLoadingAndCloseAsync();
                    Dispatcher.Invoke(() =>
                    {
                        MessageBox.Show(errMsg, LangManager.GetStr("InitAppErr"), MessageBoxButton.OK, MessageBoxImage.Error);
                        UnInitAppAndExit();
                    });
                    return;
                }

                var webSrv = LorvadexAppCtx.WebServerHost;
                // With no configured host, a fixed public URL is used only as a connectivity
                // probe.
                if (string.IsNullOrEmpty(webSrv))
                {
                    webSrv = "https://www.baidu.com";
                }
                // Only the success flag is kept. The response body is discarded.
                var isNetworkAvailable = Common.GetHttpData(webSrv, Encoding.UTF8, out _);
                _ServiceBaseInfo.IsNetworkAvailable = isNetworkAvailable;

                await Dispatcher.InvokeAsync(() =>
                {
                    AppLogger.Information("Init Main...");
                    // The main window must be created on the UI thread, and mainWindowLoaded is
                    // set before the splash closes so the Closed handler sees it.
                    frmMain = new MainWindow(LorvadexAppCtx, ArgsMgr, _ServiceBaseInfo);
                    frmMain.InitComponents();
                    mainWindowLoaded = true;
                });

                // Closing the splash fires its Closed handler, which then shows the main window.
                await frmSplash.StopLoadingAndCloseAsync();
            });
            // Reached at once, because neither background task is awaited.
            Console.WriteLine(@"OnStartup");
        }

        /// <summary>
        /// Null-conditional because InitApp may fail before LorvadexAppCtx is assigned. It clears
        /// the running flag before shutdown.
        /// </summary>
        private void UnInitAppAndExit()
        {
            LorvadexAppCtx?.ExeMutexInfo?.RemoveExeRunningFlag();
            ThisApp.Shutdown();
        }

        /// <summary>
        /// Returns false at the first failed or declined step. The order is: context, language,
        /// scan logger, package integrity, service install, core start, exit monitor.
        /// </summary>
        private bool InitApp(string appVer)
        {
            // A non-null return means the context could not be built. The quit token is cancelled
            // and startup stops.
            if (Common.InitAppBaseContext("oavmain", appVer, 3, AppQuitCtx.Token, false, out var appCtx) != null)
            {
                AppQuitCtx.Cancel();
                return false;
            }
            AppLogger = appCtx.Logger;
            IniOp = appCtx.AppConfigIni;
            LorvadexAppCtx = appCtx;
            _ServiceBaseInfo = new ServiceBaseInfo();

            // Must come before any LangManager.GetStr call below. Without the loaded dictionary,
            // GetStr returns the raw keys.
            ReloadLang();

            // A second logger, written to scanv1.log in the user program-data folder, is stored on
            // the context as ScanLogger.
            var appLogger = Common.InitAppLogger(Path.Combine(appCtx.UserProgramDataDir, "scanv1.log"), 3, false);
            appCtx.ScanLogger = appLogger;

            var package = new PackageParser(appCtx.AppDir);
            // Counts as broken only when the parser reports it and the missing list is non-empty.
            if (package.AppIntegrityIsBroken(out var missList) && missList != null && missList.Count > 0)
            {
                AppLogger.Error($"AppIntegrityIsNotFixed, missList:{missList}");
                var title = LangManager.GetStr("AppIntegrityIsBrokenErrTitle");
                if (MessageBox.Show(LangManager.GetStr("AppIntegrityIsBrokenErrMsg"), title, MessageBoxButton.OKCancel,
                        MessageBoxImage.Error) == MessageBoxResult.OK)
                {
                    var appTool = Path.Combine(appCtx.AppDir, "oavrepairtool.exe");
                    if (!File.Exists(appTool))
                    {
                        MessageBox.Show(LangManager.GetStr("NotFoundAppItem", "oavrepairtool.exe"),
                            LangManager.GetStr("NotFoundApp"), MessageBoxButton.OK, MessageBoxImage.Error);
                        return false;
                    }
                    // The repair tool is launched, but startup still stops. The app is not resumed
                    // after the repair.
                    Common.RunApp(true, false, appTool, "");
                }
                AppLogger.Error("软件完整性校验失败，需修复");
                return false;
            }

            var wmiMgr = new WMIService(AppLogger);
            var serviceFp = Path.Combine(appCtx.AppDir, "lorvadexService.exe");
            // If the service is not valid for that executable path, the user must accept an
            // install with "/install". Cancelling or a failed install ends startup.
            if (!wmiMgr.IsValidService("lorvadexService", serviceFp))
            {
                AppLogger.Information("未安装自启动服务，尝试安装oavService服务");
                var title = LangManager.GetStr("ServiceNeedInstallTitle");
                if (MessageBox.Show(LangManager.GetStr("ServiceNeedInstallMsg"), title, MessageBoxButton.OKCancel, MessageBoxImage.Information) == MessageBoxResult.OK)
                {
                    var installStatus = Common.RunApp(true, true, serviceFp, "/install");
                    if (!installStatus)
                    {
                        AppLogger.Error("安装服务失败");
                        return false;
                    }
                }
                else
                {
                    AppLogger.Error("用户取消安装服务");
                    return false;
                }
            }

            var corePath = Path.Combine(appCtx.AppDir, "oavcore.exe");
            // When "oavcore" is not running, the user may start it. The fixed 5-second sleep gives
            // it time before the connection attempt.
            if (!LorvadexAppCtx.ExeMutexInfo.IsExeRunning("oavcore"))
            {
                var title = LangManager.GetStr("CoreNeedStartTitle");
                if (MessageBox.Show(LangManager.GetStr("CoreNeedStartMsg"), title, MessageBoxButton.OKCancel, MessageBoxImage.Information) == MessageBoxResult.OK)
                {
                    Common.RunApp(true, true, corePath, "");
                    Thread.Sleep(5000);
                }
                else
                {
                    AppLogger.Error("用户取消启动查杀引擎服务");
                    return false;
                }
            }

            // Started only after every check passes, so a failed init never runs the monitor.
            Task.Run(TickerAppExitMonitor);
            return true;
        }

        /// <summary>
        /// Polls once a second. Whether the loop ends by detecting "oavinstalling" or by
        /// cancellation elsewhere, it closes the main window and shuts down on the UI thread.
        /// </summary>
        private async Task TickerAppExitMonitor()
        {
            while (!AppQuitCtx.IsCancellationRequested)
            {
                if (LorvadexAppCtx.ExeMutexInfo.IsExeRunning("oavinstalling"))
                {
                    LorvadexAppCtx.Logger.Information("recv upgrading exit signal now set app exit flag");
                    AppQuitCtx.Cancel();
                    break;
                }

                await Task.Delay(1000);
            }

            ThisApp.Dispatcher.Invoke(() =>
            {
                ThisApp.MainWindow?.Close();
                ThisApp.Shutdown();
            });
        }

        /// <summary>
        /// Picks zh-CN only for an exact "zh-CN" setting and en-US for anything else. Failures go
        /// only to the console, leaving the current resources as they were.
        /// </summary>
        private void ReloadLang()
        {
            try
            {
                var langDir = "en-US";
                if (LorvadexAppCtx.AppLanguage == "zh-CN")
                {
                    langDir = "zh-CN";
                }

                var pathPrefix = "/Language";
                var uri = new Uri(pathPrefix + "/" + langDir + ".xaml", UriKind.Relative);
                var resDict = new ResourceDictionary { Source = uri };
                var oldDictIndex = -1;
                // Replaces the first merged dictionary whose source starts with "/Language" and
                // adds one only if none exists. This keeps a single language dictionary across
                // reloads.
                for (var i = 0; i < Resources.MergedDictionaries.Count; i++)
                {
                    var item = Resources.MergedDictionaries[i];
                    var originStr = item.Source?.OriginalString;
                    if (item.Source != null && originStr.StartsWith(pathPrefix))
                    {
                        oldDictIndex = i;
                        break;
                    }
                }
                if (oldDictIndex >= 0)
                {
                    Resources.MergedDictionaries[oldDictIndex] = resDict;
                }
                else
                {
                    Resources.MergedDictionaries.Add(resDict);
                }
            } catch (Exception e)
            {
                Console.WriteLine(e.StackTrace);
            }
        }

        /// <summary>
        /// Returns (success, message) and never passes exceptions on. The message is a localized
        /// error text, or "Init success".
        /// </summary>
        public async Task<(bool, string)> InitCoreService()
        {
            var result = false;
            string errMsg = "Init unknown error";
            try
            {
                AppLogger.Information("正在检查杀引擎...");
                var (errNo, scanCleanClient) = await LorvadexMain.Utils.MainCommon.RestartCoreService(LorvadexAppCtx);
                // Maps each restart error to its own localized message. Any code other than Ok
                // stops before the client is stored.
                switch (errNo)
                {
                    case CoreErrorNO.Ok:
                        break;
                    case CoreErrorNO.CoreOpenTimeout:
                        errMsg = LangManager.GetStr("ConnectCoreTimeOut");
                        return (result, errMsg);
                    case CoreErrorNO.CoreBinNotExist:
                        errMsg = LangManager.GetStr("CoreAppNotExist");
                        return (result, errMsg);
                    default:
                        errMsg = LangManager.GetStr("ConnectCoreFailed");
                        return (result, errMsg);
                }

                _ServiceBaseInfo.RpcScanCleanClient = scanCleanClient;
                AppLogger.Debug($"core resp: {scanCleanClient.ConnectCoreRespCode}");
                RpcProto.RespConnect respConnect = null;
                // Connect can succeed and still carry a refusal code, so the response code is
                // checked separately after it.
                if (!scanCleanClient.Connect(LorvadexAppCtx.AppVer, out respConnect))
                {
                    errMsg = LangManager.GetStr("GetCoreServiceInfoFailed");
                    return (result, errMsg);
                }

                // A lost auto-start service or a broken app integrity both mean the engine refuses
                // service; the message includes the server host.
                if (scanCleanClient.ConnectCoreRespCode == (int)RpcBase.ERROR_CODE.ErrLostAutoService || scanCleanClient.ConnectCoreRespCode == (int)RpcBase.ERROR_CODE.ErrAppIntegrityIsBroken)
                {
                    errMsg = LangManager.GetStr("CoreServiceIsDisabled", LorvadexAppCtx.WebServerHost);
                    return (result, errMsg);
                }

                // The registration fields are copied into a new REGINFO rather than storing
                // respConnect.RegInfo itself.
                _ServiceBaseInfo.CoreVersion = respConnect.ServerVer.Trim();
                _ServiceBaseInfo.RegisterInfo = new RpcProto.REGINFO()
                {
                    IsRegistered = respConnect.RegInfo.IsRegistered,
                    UserName = respConnect.RegInfo.UserName,
                    PhoneNum = respConnect.RegInfo.PhoneNum,
                    ExpiredDate = respConnect.RegInfo.ExpiredDate,
                    AuthLimit = respConnect.RegInfo.AuthLimit,
                    AuthType = respConnect.RegInfo.AuthType,
                };
                result = true;
                errMsg = "Init success";
            }
            catch (Exception e)
            {
                AppLogger.Error(e, "Init Main form failed, unknown exception.");
                errMsg = LangManager.GetStr("InitAppUnknownException");
            }
            return (result, errMsg);
        }
    }
}
