/*
 * Drives the main window. InitComponents binds the view models, localizes the controls, loads
 * settings and guard plugins, and starts the scheduled-scan timer; it must run before the window
 * loads, because the Loaded handler is attached there. Fast, full, custom, timer and right-menu
 * scans all go through RunScanClean, which walks Office documents on a worker task, asks the
 * engine over RPC about each file and hands each answer back to the UI thread through
 * AddScanAnswer. Virus rows then either wait for CleanBtn or go straight to RunClean, and a
 * finished run ends in FinishScanClean. ScanCleanWorkStep gates re-entry, and WorkCancelSrc is
 * replaced at each start so that Stop targets the current run.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using AlbeDor;
using GRpcBase;
using LorvadexMain.Utils;
using RpcProto;

namespace LorvadexMain.MainUI
{
    /// <summary>
    /// 主窗口：主页、检测清除、办公防护插件、设置、注册、联系我们，一页一个标签，由 ActivePageIdx 切换
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Compared against the lowercased result of Path.GetExtension, so entries must stay
        /// lowercase and keep their leading dot; files with any other extension are never sent to
        /// the engine.
        /// </summary>
        private static readonly string[] OfficeDocumentExts = { ".doc", ".docx", ".docm", ".dot", ".dotm", ".xls", ".xlsx", ".xlsm", ".xlsb", ".xla", ".xlam", ".xlt", ".xltm" };

        private readonly BaseAppContext LorvadexAppCtx;
        private readonly ArgsParser.ArgsParser ArgsMgr;
        private readonly ServiceBaseInfo ServiceInfo;
        private readonly AppViewModels ViewModels = new AppViewModels();
        private readonly SettingPageViewModel SettingVM = new SettingPageViewModel();
        /// <summary>
        /// Bound to the results grid, so it must only be changed on the UI thread; the worker loop
        /// in RunScanClean reaches it through Dispatcher.Invoke.
        /// </summary>
        private readonly ObservableCollection<DetectedResultViewModel> DetectedRows = new ObservableCollection<DetectedResultViewModel>();
        private readonly ObservableCollection<GuardPluginViewInfo> GuardPlugins = new ObservableCollection<GuardPluginViewInfo>();
        /// <summary>
        /// Holds the per-kind file lists and the clean-failed list that the detail buttons show;
        /// cleared at the start of each scan.
        /// </summary>
        private readonly WorkResultClassification WorkResults = new WorkResultClassification();
        /// <summary>
        /// Replaced rather than reset at each scan and each manual clean, so a cancelled source
        /// never blocks the next run.
        /// </summary>
        private CancellationTokenSource WorkCancelSrc = new CancellationTokenSource();
        /// <summary>
        /// Starts as default(DateTime), whose date never equals today, so the first due tick fires;
        /// afterwards it holds the day of the last scheduled start.
        /// </summary>
        private DateTime TimerScanCleanDay;

        /// <summary>
        /// May be null. RunClean and FinishScanClean do not check it; they are reached only after
        /// RunScanClean has returned early on null.
        /// </summary>
        private RpcBase ScanCleanClient => ServiceInfo.RpcScanCleanClient;

        /// <summary>
        /// Only stores its arguments; nothing is bound or wired until InitComponents.
        /// </summary>
        public MainWindow(BaseAppContext appCtx, ArgsParser.ArgsParser argsMgr, ServiceBaseInfo serviceBaseInfo)
        {
            InitializeComponent();
            LorvadexAppCtx = appCtx;
            ArgsMgr = argsMgr;
            ServiceInfo = serviceBaseInfo;
        }

        public void InitComponents()
        {
            InitLang();
            ViewModels.OfficialWebsite = LorvadexAppCtx.WebServerHost;
            DataContext = ViewModels;
            SettingPanel.DataContext = SettingVM;
            DetectedResultGrid.ItemsSource = DetectedRows;
            GuardPluginGrid.ItemsSource = GuardPlugins;
            // Keeps the tab control following ActivePageIdx, so RunScanClean setting the index
            // changes the visible page; PagesTab_SelectionChanged carries changes the other way.
            ViewModels.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == "ActivePageIdx")
                    PagesTab.SelectedIndex = (int)ViewModels.ActivePageIdx;
            };

            ViewModels.AppVer = LorvadexAppCtx.AppVer;
            // A null client counts as not connected, so the window shows the not-protecting text.
            ViewModels.IsProtecting = ScanCleanClient?.IsConnected == true;
            ViewModels.ProtectStateText = LangManager.GetStr(ViewModels.IsProtecting ? "Protecting" : "NotProtecting");
            ViewModels.ScanCleanWorkStep = WorkStepType.WorkStepIdle;
            ViewModels.RegisterPageVM.MachineId = LorvadexAppCtx.MachineIDHash;
            ShowRegisterInfo(ServiceInfo.RegisterInfo);
            if (!ServiceInfo.IsNetworkAvailable)
                ViewModels.RegisterPageVM.UnregPageIdx = UnRegPageIdx.OffLine;

            // Loaded before the PropertyChanged handler is attached, so filling in the saved
            // values does not write each one back to the ini or rewrite the registry once per
            // property.
            MainCommon.LoadSettings(LorvadexAppCtx.AppConfigIni, SettingVM);
            // Brings the registry entries in line with the loaded settings once at startup.
            ApplyShellSettings();
            // Every setting change is saved under its property name, then the shell entries and
            // the panel states are recomputed.
            SettingVM.PropertyChanged += (s, e) =>
            {
                MainCommon.SaveSetting(LorvadexAppCtx.AppConfigIni, SettingVM, e.PropertyName);
                ApplyShellSettings();
                UpdatePluginPanelStates();
            };
            UpdatePluginPanelStates();
            LoadGuardPlugins();

            // The scheduled scan and clean: once a day at its hour, as the full-scan button starts one.
            var scanTimer = new System.Windows.Threading.DispatcherTimer { Interval = TimeSpan.FromMinutes(1) };
            // Fires every minute. With the hour set to 3 and the last run yesterday, the 03:01
            // tick starts a full scan and records today, so the 03:02 tick is no longer due. A run
            // still in progress through the whole hour makes that day's scheduled scan skip.
            scanTimer.Tick += (s, e) =>
            {
                if (IsWorking || !MainCommon.IsTimerScanCleanDue(SettingVM, DateTime.Now, TimerScanCleanDay))
                    return;
                // Recorded before the scan starts, so the day is used up even if RunScanClean
                // returns at once, for example when there is no client.
                TimerScanCleanDay = DateTime.Today;
                // The handler ignores its arguments, so a null RoutedEventArgs is enough.
                FullScanBtn_Click(this, null);
            };
            scanTimer.Start();

            // Awaited in order: the update check starts only after the right-menu scan returns,
            // which is after its clean when auto-clean is on.
            Loaded += async (s, e) =>
            {
                if (ArgsMgr.ScanSource == ScanSourceID.RightMenuScan)
                    await RunScanClean(ArgsMgr.ScanPaths);
                await CheckUpdate();
            };
        }

        private void ApplyShellSettings()
        {
            // The menu command and the Run entry point at LorvadexMain.exe in AppDir, and the menu
            // text follows the current language.
            MainCommon.ApplyShellSettings(SettingVM, Path.Combine(LorvadexAppCtx.AppDir, "LorvadexMain.exe"), LangManager.GetStr("RightMenuScanItem"));
        }

        private void InitLang()
        {
            Title = LangManager.GetStr("MainWindowTitle");
            var texts = new Dictionary<ContentControl, string>
            {
                { HomeTab, "PageHome" }, { ScanCleanTab, "PageScanClean" }, { GuardPluginTab, "PageGuardPlugin" },
                { SettingTab, "PageSetting" }, { RegisterTab, "PageRegister" }, { ContactUsTab, "PageContactUs" },
                { CheckUpdateBtn, "CheckUpdate" }, { FastScanBtn, "FastScan" }, { FullScanBtn, "FullScan" },
                { CustomScanBtn, "CustomScan" }, { CleanBtn, "Clean" }, { StopBtn, "Stop" },
                { ShowEncryptedBtn, "EncryptedFiles" }, { ShowBadFileBtn, "BadFiles" }, { ShowSuspiciousBtn, "SuspiciousFiles" },
                { ShowCleanFailedBtn, "CleanFailedFiles" }, { StartGuardPluginsBtn, "StartGuardPlugins" }, { RegisterBtn, "Register" },
                { RightMenuScanChk, "RightMenuScan" }, { CloudScanChk, "CloudScan" }, { AutoStartOnSystemStartupChk, "AutoStartOnSystemStartup" },
                { OfficeGuardAddinChk, "OfficeGuardAddin" }, { HeuristicScanChk, "HeuristicScan" }, { CloudfeedbackChk, "Cloudfeedback" },
                { AutoCleanAfterScanDescChk, "AutoCleanAfterScanDesc" }, { ScanShowBadFileChk, "ScanShowBadFile" },
                { ScanSpecialFilesChk, "ScanSpecialFiles" }, { TimerScanCleanChk, "TimerScanClean" },
            };
            // Each ContentControl's content is replaced by the localized string for its key;
            // TextBlocks and grid headers are handled separately below.
            foreach (var item in texts)
                item.Key.Content = LangManager.GetStr(item.Value);
            var labels = new Dictionary<TextBlock, string>
            {
                { AppVerLbl, "AppVersion" }, { OfficeGuardPanelLbl, "OfficeGuardPanel" }, { CloudScanPanelLbl, "CloudScanPanel" },
                { TotalCountLbl, "TotalCount" }, { VirusCountLbl, "VirusCount" }, { CleanedCountLbl, "CleanedCount" },
                { CleanFailedCountLbl, "CleanFailedCount" }, { EncryptedCountLbl, "EncryptedCount" }, { BadDocFileCountLbl, "BadDocFileCount" },
                { UserNameLbl, "UserName" }, { PhoneNumLbl, "PhoneNum" }, { ExpiredDateLbl, "ExpiredDate" },
                { AuthLimitLbl, "AuthLimit" }, { MachineIdLbl, "MachineId" }, { ContactUsLbl, "ContactUs" },
            };
            foreach (var item in labels)
                item.Key.Text = LangManager.GetStr(item.Value);
            PathCol.Header = LangManager.GetStr("FilePath");
            VirusNameCol.Header = LangManager.GetStr("VirusName");
            ActionCol.Header = LangManager.GetStr("Action");
            DescriptionCol.Header = LangManager.GetStr("Description");
            PluginNameCol.Header = LangManager.GetStr("PluginName");
            PluginDescriptionCol.Header = LangManager.GetStr("Description");
            PluginAutoRunCol.Header = LangManager.GetStr("AutoRun");
            PluginStateCol.Header = LangManager.GetStr("PluginState");
            PluginLastSyncCol.Header = LangManager.GetStr("LastSyncTime");
        }

        private void PagesTab_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged bubbles up from selectors nested inside the tabs, such as the
            // grids. Without this check, a row selection would overwrite the page index.
            if (e.Source != PagesTab)
                return;
            // The cast relies on the tab order matching the SwitchPagesIdx values.
            ViewModels.ActivePageIdx = (SwitchPagesIdx)PagesTab.SelectedIndex;
            if (ViewModels.ActivePageIdx == SwitchPagesIdx.GuardPlugin)
                RefreshGuardPluginsStatus();
        }

        #region 主页
        private void UpdatePluginPanelStates()
        {
            bool connected = ScanCleanClient?.IsConnected == true;
            // There are three outcomes per panel. The setting off gives Disabled. The setting on
            // with no engine connection, or with the Excel add-in missing from the registry, gives
            // EnabledDisconnected. Only when every condition holds is the result Enabled.
            ViewModels.PluginOfficeGuardPanelState = !SettingVM.OfficeGuardAddin ? PluginButtonState.Disabled
                : connected && OfficeInfo.IsAddinInstalledFromReg("Excel") ? PluginButtonState.Enabled : PluginButtonState.EnabledDisconnected;
            ViewModels.PluginCloudScanPanelState = !SettingVM.CloudScan ? PluginButtonState.Disabled
                : connected && ServiceInfo.IsNetworkAvailable ? PluginButtonState.Enabled : PluginButtonState.EnabledDisconnected;
            // The tooltip key is "PluginState" plus the enum name, for example
            // "PluginStateEnabled".
            ViewModels.PluginOfficeGuardPanelStateToolTip = LangManager.GetStr("PluginState" + ViewModels.PluginOfficeGuardPanelState);
            ViewModels.PluginCloudScanPanelStateToolTip = LangManager.GetStr("PluginState" + ViewModels.PluginCloudScanPanelState);
        }

        private async void CheckUpdateBtn_Click(object sender, RoutedEventArgs e) => await CheckUpdate();

        /// <summary>
        /// Asks the web server for a newer release, as the add-ins do; a newer one opens FrmUpgrading.
        /// </summary>
        private async Task CheckUpdate()
        {
            ViewModels.CheckUpdateText = LangManager.GetStr("CheckingUpdate");
            ViewModels.CheckUpdateForeground = Brushes.Gray;
            var upMgr = new UpdateMgr(LorvadexAppCtx.WebServerHost, LorvadexAppCtx.DownloadDir, "cleanmacroSetup", LorvadexAppCtx.Logger);
            // When the AppVersions section is empty, only LorvadexMain is reported, with the
            // running AppVer.
            var versions = LorvadexAppCtx.AppConfigIni.ReadSection("AppVersions");
            if (versions.Count == 0)
                versions["LorvadexMain"] = LorvadexAppCtx.AppVer;
            // Runs the network request off the UI thread; the out value is not used.
            bool hasUpdate = await Task.Run(() => upMgr.CheckForUpdate("/dalrorelurity/update_from_ui", versions, out _));
            if (!hasUpdate)
            {
                ViewModels.CheckUpdateText = LangManager.GetStr("NoNewVersion");
                ViewModels.CheckUpdateForeground = Brushes.Green;
                return;
            }
            ViewModels.CheckUpdateText = LangManager.GetStr("NewVersionFound", upMgr.GetUpdateVersion());
            ViewModels.CheckUpdateForeground = Brushes.Red;
            // The upgrade dialog is modal and owned by this window, so the main window waits until
            // it closes.
            new FrmUpgrading(LorvadexAppCtx, upMgr) { Owner = this }.ShowDialog();
        }
        #endregion

        #region 检测清除
        private async void FastScanBtn_Click(object sender, RoutedEventArgs e)
        {
            // Scans the file list that OfficeInfo reports for the Office scan folders.
            ServiceInfo.OfficeInfo.GetOfficeScanDirFileList(out var paths);
            await RunScanClean(paths);
        }

        private async void FullScanBtn_Click(object sender, RoutedEventArgs e)
        {
            // Roots of ready fixed drives only; removable, network and not-ready drives are left
            // out.
            await RunScanClean(DriveInfo.GetDrives().Where(d => d.DriveType == DriveType.Fixed && d.IsReady).Select(d => d.RootDirectory.FullName).ToList());
        }

        private async void CustomScanBtn_Click(object sender, RoutedEventArgs e)
        {
            using (var dialog = new System.Windows.Forms.FolderBrowserDialog())
            {
                // Cancelling the dialog starts nothing.
                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    await RunScanClean(new List<string> { dialog.SelectedPath });
            }
        }

        private async void CleanBtn_Click(object sender, RoutedEventArgs e)
        {
            // Acts only while detections wait for a clean; at any other step the click does
            // nothing.
            if (ViewModels.ScanCleanWorkStep != WorkStepType.WorkStepStandByClean)
                return;
            // A new source is needed because Stop during the scan may have cancelled the old one;
            // with that token, RunClean would stop before its first file.
            WorkCancelSrc = new CancellationTokenSource();
            await RunClean();
        }

        private void StopBtn_Click(object sender, RoutedEventArgs e) => WorkCancelSrc.Cancel();

        /// <summary>
        /// StandByClean and ScanCleanDone do not count as working. A new scan may therefore start
        /// while detections wait, and it clears them.
        /// </summary>
        private bool IsWorking => ViewModels.ScanCleanWorkStep == WorkStepType.WorkStepScanning || ViewModels.ScanCleanWorkStep == WorkStepType.WorkStepCleaning;

        /// <summary>
        /// Scans every Office document under the paths with the engine, then cleans the viruses
        /// found when AutoCleanAfterScanDesc is on, otherwise waits for the clean button.
        /// </summary>
        private async Task RunScanClean(List<string> paths)
        {
            // Ignored while a scan or clean runs, or when there is no engine client.
            if (IsWorking || ScanCleanClient == null)
                return;
            WorkCancelSrc = new CancellationTokenSource();
            var token = WorkCancelSrc.Token;
            // Results of the previous run are dropped before the new one starts.
            WorkResults.Clear();
            DetectedRows.Clear();
            ViewModels.ScanCleanCounterVM.Clear();
            ViewModels.ActivePageIdx = SwitchPagesIdx.ScanClean;
            ViewModels.ScanCleanWorkStep = WorkStepType.WorkStepScanning;
            ViewModels.ProcessStatusText = LangManager.GetStr("Scanning");
            // Walking the folders and awaiting the RPCs runs off the UI thread, so large drives do
            // not freeze the window.
            await Task.Run(async () =>
            {
                foreach (string file in EnumerateOfficeDocuments(paths))
                {
                    // Also stops when the application is exiting.
                    if (token.IsCancellationRequested || LorvadexAppCtx.ExitAppCtx.IsCancellationRequested)
                        break;
                    Dispatcher.Invoke(() => ViewModels.CurrentProcessPath = file);
                    // One request per file, awaited before the next, so files are scanned one at a
                    // time with the run's token.
                    var resp = await ScanCleanClient.RpcScanFileAsync(file, 30, token);
                    // Invoke is synchronous, so the counters are updated before the next file is
                    // requested.
                    Dispatcher.Invoke(() => AddScanAnswer(file, resp));
                }
            });
            // This runs back on the UI thread, since the await resumes in the window's context.
            ViewModels.CurrentProcessPath = "";
            // With auto-clean on, viruses go straight to RunClean using the scan's token; if Stop
            // was pressed during the scan, that clean ends before its first file.
            if (ViewModels.ScanCleanCounterVM.VirusCount > 0 && SettingVM.AutoCleanAfterScanDesc)
            {
                await RunClean();
                return;
            }
            if (ViewModels.ScanCleanCounterVM.VirusCount > 0)
            {
                // Waits for CleanBtn; the status text carries the virus count.
                ViewModels.ScanCleanWorkStep = WorkStepType.WorkStepStandByClean;
                ViewModels.ProcessStatusText = LangManager.GetStr("StandByClean", ViewModels.ScanCleanCounterVM.VirusCount);
                return;
            }
            // Reached only when no virus was found.
            FinishScanClean();
        }

        private void AddScanAnswer(string file, RespScanFile resp)
        {
            var counter = ViewModels.ScanCleanCounterVM;
            // Counts every answer, including the ones hidden or rejected below.
            counter.TotalCount++;
            var dataType = MainCommon.ClassifyScanAnswer(resp);
            // Bad files show only with ScanShowBadFile on, and suspicious files only with
            // ScanSpecialFiles on; hidden answers are kept out of WorkResults and the grid.
            if ((dataType == ScanResultDataType.BadFile && !SettingVM.ScanShowBadFile) || (dataType == ScanResultDataType.Suspicious && !SettingVM.ScanSpecialFiles))
                return;
            // When WorkResults refuses the entry, no counter or row is added.
            if (!WorkResults.AddClassification(dataType, file, resp.VirusName))
                return;
            // Only Virus, Encrypted and BadFile have counters; other accepted kinds get a row but
            // no count.
            if (dataType == ScanResultDataType.Virus)
                counter.VirusCount++;
            else if (dataType == ScanResultDataType.Encrypted)
                counter.EncryptedCount++;
            else if (dataType == ScanResultDataType.BadFile)
                counter.BadDocFileCount++;
            // Only virus rows are checkable, pre-checked and marked for cleaning; every other kind
            // is shown as ignored.
            bool isVirus = dataType == ScanResultDataType.Virus;
            DetectedRows.Add(new DetectedResultViewModel
            {
                DataType = dataType,
                ResultPathTitle = file,
                VirusName = resp.VirusName,
                Action = isVirus ? DoActionType.Clean : DoActionType.Ignore,
                CheckBoxVisible = isVirus ? Visibility.Visible : Visibility.Collapsed,
                RowIsChecked = isVirus,
                ActionText = LangManager.GetStr(isVirus ? "WaitClean" : "Ignored"),
                Description = LangManager.GetStr("ResultType" + dataType),
            });
        }

        /// <summary>
        /// Cleans the checked virus rows (all of them when AutoCleanAfterScanDesc is on) through the engine.
        /// </summary>
        private async Task RunClean()
        {
            // Uses whichever source is current: a fresh one from CleanBtn, or the scan's own one
            // on the auto-clean path.
            var token = WorkCancelSrc.Token;
            var counter = ViewModels.ScanCleanCounterVM;
            ViewModels.ScanCleanWorkStep = WorkStepType.WorkStepCleaning;
            ViewModels.ProcessStatusText = LangManager.GetStr("Cleaning");
            // Takes a snapshot with ToList before any row changes. With auto-clean on, every virus
            // row is cleaned whatever its checkbox says. With it off, three virus rows with one
            // unchecked give two clean requests.
            foreach (var row in DetectedRows.Where(r => r.DataType == ScanResultDataType.Virus && (r.RowIsChecked || SettingVM.AutoCleanAfterScanDesc)).ToList())
            {
                if (token.IsCancellationRequested)
                    break;
                ViewModels.CurrentProcessPath = row.ResultPathTitle;
                // Runs on the UI thread between awaits, so rows and counters can be changed
                // directly. The second tuple element is not used.
                var (cleaned, _) = await ScanCleanClient.RpcCleanFileAsync(new ReqCleanFile { FilePath = row.ResultPathTitle, VirusName = row.VirusName }, 30, token);
                if (cleaned)
                {
                    counter.CleanedCount++;
                    row.ActionText = LangManager.GetStr("Cleaned");
                    row.DescriptionForeground = Brushes.Green;
                }
                else
                {
                    counter.CleanFailedCount++;
                    // Failed paths feed the clean-failed detail list.
                    WorkResults.AddCleanFailedItem(row.ResultPathTitle);
                    row.ActionText = LangManager.GetStr("CleanFailed");
                    row.DescriptionForeground = Brushes.Red;
                }
                // Hides the checkbox on both success and failure, so a handled row cannot be
                // selected again.
                row.CheckBoxVisible = Visibility.Collapsed;
            }
            ViewModels.CurrentProcessPath = "";
            FinishScanClean();
        }

        /// <summary>
        /// Ends a run: shows its summary in a notification and reports it to the engine.
        /// </summary>
        private void FinishScanClean()
        {
            var counter = ViewModels.ScanCleanCounterVM;
            // Marks the run done, which lets a new scan start.
            ViewModels.ScanCleanWorkStep = WorkStepType.WorkStepScanCleanDone;
            ViewModels.ProcessStatusText = LangManager.GetStr("ScanCleanDone", counter.TotalCount, counter.VirusCount, counter.CleanedCount, counter.CleanFailedCount);
            // The notification is not modal and is owned by this window.
            new Window
            {
                Owner = this,
                SizeToContent = SizeToContent.WidthAndHeight,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                Content = new AppNotification(ViewModels.ProcessStatusText, LangManager.GetStr("ScanCleanDoneTitle")),
            }.Show();
            // The counters are sent as JSON encoded in UTF-8.
            string report = Newtonsoft.Json.JsonConvert.SerializeObject(counter);
            // Fire-and-forget: the returned task is discarded, and the request is tied to the
            // application's exit cancellation.
            _ = ScanCleanClient.ReportFeedBackAsync(new RpcBase.RequestFeedBack
            {
                Uuid = LorvadexAppCtx.Uuid,
                AppVer = LorvadexAppCtx.AppVer,
                DataType = RpcBase.FeedBackDataType.FeedBackDataType_ScanClean,
                Data = Encoding.UTF8.GetBytes(report),
            }, LorvadexAppCtx.ExitAppCtx);
        }

        /// <summary>
        /// A lazy iterator, so folders are walked only as fast as the scan loop consumes files, and
        /// cancellation also stops the walk.
        /// </summary>
        private static IEnumerable<string> EnumerateOfficeDocuments(IEnumerable<string> paths)
        {
            var folders = new Stack<string>();
            // Given files are yielded first, and only with an Office extension; paths that are
            // neither a file nor a folder are skipped silently.
            foreach (string path in paths)
            {
                if (File.Exists(path) && OfficeDocumentExts.Contains(Path.GetExtension(path).ToLower()))
                    yield return path;
                else if (Directory.Exists(path))
                    folders.Push(path);
            }
            // An explicit stack replaces recursion. The last given folder is walked first, and
            // each folder is fully listed before its subfolders.
            while (folders.Count > 0)
            {
                string folder = folders.Pop();
                // Empty defaults let an unreadable folder be skipped instead of ending the scan.
                // If listing files succeeds but listing subfolders throws, the files are still
                // yielded.
                string[] files = new string[0], subFolders = new string[0];
                try
                {
                    files = Directory.GetFiles(folder);
                    subFolders = Directory.GetDirectories(folder);
                }
                catch (Exception)
                {
                }
                foreach (string file in files.Where(f => OfficeDocumentExts.Contains(Path.GetExtension(f).ToLower())))
                    yield return file;
                foreach (string sub in subFolders)
                    folders.Push(sub);
            }
        }

        private void ShowDetailsBtn_Click(object sender, RoutedEventArgs e)
        {
            // The sender picks the title key and the list; any sender other than the first three
            // buttons shows the clean-failed files.
            var (key, items) = sender == ShowEncryptedBtn ? ("EncryptedFiles", WorkResults.GetClassification(ScanResultDataType.Encrypted))
                : sender == ShowBadFileBtn ? ("BadFiles", WorkResults.GetClassification(ScanResultDataType.BadFile))
                : sender == ShowSuspiciousBtn ? ("SuspiciousFiles", WorkResults.GetClassification(ScanResultDataType.Suspicious))
                : ("CleanFailedFiles", WorkResults.GetCleanFailedList().Cast<object>().ToList());
            // The tip key is the title key plus "Tip", formatted with the item count; the items
            // are joined one per line.
            new FrmResultItemsDetails(LangManager.GetStr(key), LangManager.GetStr(key + "Tip", items.Count), string.Join(Environment.NewLine, items)) { Owner = this }.ShowDialog();
        }
        #endregion

        #region 办公防护插件
        private void LoadGuardPlugins()
        {
            var pageVM = ViewModels.GuardPluginPageVM;
            // Checks through WMI that the service exists under this name and points at
            // lorvadexService.exe in AppDir.
            pageVM.ServiceInstalled = new WMIService(LorvadexAppCtx.Logger).IsValidService("lorvadexService", Path.Combine(LorvadexAppCtx.AppDir, "lorvadexService.exe"));
            pageVM.GuardPluginsHeaderTip = LangManager.GetStr(pageVM.ServiceInstalled ? "GuardServiceInstalled" : "GuardServiceNotInstalled");
            pageVM.GuardPluginsHeaderTipColor = pageVM.ServiceInstalled ? Brushes.Green : Brushes.Red;
            // Cleared before the fetch, so a failed fetch leaves an empty grid instead of stale
            // rows.
            GuardPlugins.Clear();
            if (ScanCleanClient == null || !ScanCleanClient.GetPluginsList(out var pluginsList))
                return;
            foreach (var item in pluginsList.PluginsList)
            {
                GuardPlugins.Add(new GuardPluginViewInfo
                {
                    PluginItemContent = item,
                    PluginName = item.PluginDefine.PluginName,
                    Description = item.PluginDefine.Description,
                    IsAutoRun = item.AutoStart,
                    IsRunning = item.IsRunning,
                    StateText = item.StateText,
                });
            }
            // The live running state and sync time are filled in from a second call.
            RefreshGuardPluginsStatus();
        }

        private void RefreshGuardPluginsStatus()
        {
            // Errors are logged rather than thrown, because this runs from UI events.
            try
            {
                if (ScanCleanClient == null || !ScanCleanClient.GetPluginsStatusInfoList(out var status))
                    return;
                foreach (var info in status.PluginStatusInfoList)
                {
                    // Matched by plugin id; status entries for plugins not in the grid are
                    // ignored.
                    var row = GuardPlugins.FirstOrDefault(p => p.PluginItemContent.PluginDefine.PluginId == info.PluginID);
                    if (row == null)
                        continue;
                    row.IsRunning = info.IsRunning;
                    row.StateText = LangManager.GetStr(info.IsRunning ? "PluginRunning" : "PluginStopped");
                    row.StateTextColor = info.IsRunning ? Brushes.Green : Brushes.Red;
                    // Unix seconds are converted to local time and formatted with the current
                    // culture.
                    row.LastSyncTime = DateTimeOffset.FromUnixTimeSeconds(info.LastSyncSecond).LocalDateTime.ToString();
                }
            }
            catch (Exception ex)
            {
                LorvadexAppCtx.Logger.Error(ex, "refresh guard plugins status failed");
            }
        }

        private void StartGuardPluginsBtn_Click(object sender, RoutedEventArgs e)
        {
            // Does nothing without a client; the grid is refreshed either way.
            ScanCleanClient?.StartGuardPlugins();
            RefreshGuardPluginsStatus();
        }
        #endregion

        #region 注册
        private void ShowRegisterInfo(REGINFO regInfo)
        {
            var registerVM = ViewModels.RegisterPageVM;
            // A null regInfo shows as unregistered, with every field empty.
            registerVM.IsRegistered = regInfo?.IsRegistered == true;
            registerVM.UserName = regInfo?.UserName;
            registerVM.PhoneNum = regInfo?.PhoneNum;
            registerVM.ExpiredDate = regInfo?.ExpiredDate;
            registerVM.AuthLimit = regInfo?.AuthLimit.ToString();
            RegisterStateLbl.Text = LangManager.GetStr(registerVM.IsRegistered ? "Registered" : "Unregistered");
            RegisterBtn.Visibility = registerVM.IsRegistered ? Visibility.Collapsed : Visibility.Visible;
        }

        private void RegisterBtn_Click(object sender, RoutedEventArgs e)
        {
            var frmWebReg = new FrmWebReg(LorvadexAppCtx, 0) { Owner = this };
            // After a successful web registration, the info is read again from the engine; if that
            // read fails, the page keeps its old data.
            frmWebReg.WebRegisteredSuccessEvent += (s, args) =>
            {
                if (ScanCleanClient != null && ScanCleanClient.RegisteredInfo(out var regInfo))
                    ShowRegisterInfo(regInfo);
            };
            frmWebReg.ShowDialog();
        }
        #endregion

        private void OfficialWebsiteBtn_Click(object sender, RoutedEventArgs e)
        {
            Process.Start(LorvadexAppCtx.WebServerHost);
        }
    }
}
