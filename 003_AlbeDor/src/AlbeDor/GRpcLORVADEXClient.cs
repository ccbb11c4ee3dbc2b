/*
 * Runs the start-up of a document add-in that depends on a separate local engine process reached
 * over gRPC. AppBaseCtx gathers INI settings, the logger, the RPC client and the shared flags
 * once, and OfficeAddin reads and updates that single context throughout. StartProtection sets the
 * order: connect the engine, offer repair, load registration, adjust the scan mode, warn about
 * expiry or a stopped guard plugin, report activity, then start the status sync, product
 * recommendation and update check. Results reach the user through message boxes, tip windows and
 * two events. The context's cancellation source ends the sync loop and any download.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Grpc.Core;
using RpcProto;
using Serilog;
using Serilog.Core;
using GRpcBase;

namespace AlbeDor
{
    /// <summary>
    /// Shared state for one add-in instance. Every OfficeAddin method reads its settings from here
    /// and writes its connection, registration and expiry results back here, so later steps see
    /// what earlier steps found.
    /// </summary>
    public class AppBaseCtx
    {
        public Serilog.ILogger AppLogger { get; }
        public IniOperations IniOp { get; }
        public RpcBase.OAVWS_CLIENT_ID ClientId { get; }
        public string AddinName { get; }
        public string AddinVersion { get; }
        public string HostName { get; }
        public string HostVersion { get; }
        /// <summary>
        /// A value of 1 is treated elsewhere as VBA engine mode. In that mode the scan-mode setting
        /// is left alone and activity reports name the engine "vba" instead of "oavcore".
        /// </summary>
        public int VbaWarningLevel { get; set; }
        public string UserProgramDataDir { get; }
        public string AddinWorkPath { get; }
        public string WebServerHost { get; }
        public string UserMachineUuid { get; }
        /// <summary>
        /// Set by ConnectCore as soon as the RPC client starts. It can be true even when the
        /// follow-up handshake fails and CoreBaseInfo stays null.
        /// </summary>
        public Boolean IsConnectedCore { get; set; }
        public Boolean IsAppRegistered { get; set; }
        public Boolean IsProtecting { get; set; }
        public Boolean IsHostInAutomation { get; }
        /// <summary>
        /// Starts at 100 so it is well above the 7-day warning threshold until
        /// IsRegisterSoontoExpire computes a real value.
        /// </summary>
        public int DaysToExpire { get; set; }
        public RpcBase GRpcBaseClient { get; }
        public RespConnect CoreBaseInfo { get; set; }
        /// <summary>
        /// A single source for the whole add-in. Cancelling it ends the SyncThisAddinStatus loop
        /// and is passed to the update download.
        /// </summary>
        public CancellationTokenSource AppCancelTokenSource { get; }
        public SimpleRegInfo UserRegisterBaseInfo { get; set; }
        public String AppLanguage { get; set; }

        public AppBaseCtx(RpcBase.OAVWS_CLIENT_ID clientId, string addinName, string addinVer, string hostName, string hostVer)
        {
            // The logger comes first because IniOperations receives it.
            AppLogger = Common.InitAddinLogger(hostName + "_addin");
            IniOp = new IniOperations(Common.GetAppIniFilePath(), AppLogger);
            ClientId = clientId;
            AddinName = addinName;
            AddinVersion = addinVer;
            HostName = hostName;
            HostVersion = hostVer;
            VbaWarningLevel = Common.GetVBAWarningLevel(hostName, hostVer);
            UserProgramDataDir = Common.GetMyProgramDataPath();
            // Both the engine's executable and the repair tool are looked for under this path.
            // When the key is missing the path is empty.
            AddinWorkPath = IniOp.ReadString("general", "InstallPath", "");
            WebServerHost = IniOp.ReadString("general", "WebServerHost", "https://updates.example");
            UserMachineUuid = IniOp.ReadString("general", "InstalledUUID", "");
            IsConnectedCore = false;
            IsAppRegistered = false;
            IsProtecting = false;
            // Detects a host started for automation by looking for the switch anywhere in its
            // command line.
            IsHostInAutomation = Environment.CommandLine.Contains("/automation");
            DaysToExpire = 100;
            // The client is created here but not connected. ConnectCore starts it later.
            GRpcBaseClient = new RpcBase(ClientId, AppLogger);
            CoreBaseInfo = null;
            AppCancelTokenSource = new CancellationTokenSource();
            UserRegisterBaseInfo = null;
        }
    }

    /// <summary>
    /// Drives the add-in through the shared AppBaseCtx. Its methods assume StartProtection's order:
    /// ConnectCore, then InitRegisteredInfo, then the checks that read the registration.
    /// </summary>
    public class OfficeAddin : IDisposable
    {
        private readonly AppBaseCtx BaseCtx;
        private readonly Serilog.ILogger AppLogger;
        // 扫描完成事件
        public event EventHandler<ScanVirusDoneEventArgs> ScanVirusDoneEvent;
        // 产品推荐事件
        public event EventHandler<ProductRecommendDoneEventArgs> ProductRecommendLoaded;
        /// <summary>
        /// Holds the named update mutex only when CheckAppUpdate created it. It stays null
        /// otherwise, so Dispose releases it only in that case.
        /// </summary>
        private Mutex UpdateMutex;
        //事件触发
        public void OnScanVirusCompleted(Boolean isVirus, string virusName, Boolean isCleaned)
        {
            // The null-conditional invoke means that with no subscribers the call does nothing.
            ScanVirusDoneEvent?.Invoke(this, new ScanVirusDoneEventArgs(isVirus, virusName, isCleaned));
        }

        private void OnProductRecommendLoaded(ProductRecommend itemProduct, Bitmap productIconBitmap)
        {
            // The bitmap may be null when the recommendation has no icon URL or the icon download
            // failed. Subscribers must handle that.
            ProductRecommendLoaded?.Invoke(this, new ProductRecommendDoneEventArgs(itemProduct, productIconBitmap));
        }

        public OfficeAddin(AppBaseCtx appBaseCtx)
        {
            BaseCtx = appBaseCtx;
            AppLogger = appBaseCtx.AppLogger;
        }

        public void Dispose()
        {
            if (UpdateMutex != null)
            {
                // Release comes before clearing the field, so a second Dispose call finds null and
                // does nothing.
                UpdateMutex.ReleaseMutex();
                UpdateMutex = null;
            }
        }

        /// <summary>
        /// Returns true only when the RPC client started and the handshake returned server info.
        /// IsConnectedCore reflects just the first of those two steps.
        /// </summary>
        public Boolean ConnectCore()
        {
            Boolean connRes = false;
            try
            {
                AppLogger.Information("try connect core");
                // Reset first so that a failed or declined attempt leaves the flag false instead
                // of keeping an earlier success.
                BaseCtx.IsConnectedCore = false;
                string coreInstalledDir = BaseCtx.IniOp.ReadString("general", "InstallPath", "");
                AppLogger.Debug("read core app dir:" + coreInstalledDir);
                // With no install path the process check and restart prompt are skipped, and the
                // connection is tried directly.
                if (coreInstalledDir != "")
                {
                    string oavcoreApp = Path.Combine(coreInstalledDir, "oavcore.exe");
                    AppMutex.ExeMutex exeMutex = new AppMutex.ExeMutex();
                    if (!exeMutex.IsExeRunning("oavcore"))
                    {
                        AppLogger.Debug("core is stopped try restart it:" + oavcoreApp);
                        // The user must agree before the engine is launched. Declining returns
                        // false at once, without any connection attempt.
                        if (MessageBox.Show("Office安全助手需要启动防御引擎以保护您的文档，是否启动？", "提示", MessageBoxButtons.YesNo) == DialogResult.Yes)
                        {
                            Common.RunApp(true, false, oavcoreApp, "");
                            // Gives the newly launched process a second to start listening before
                            // the first connection attempt.
                            Thread.Sleep(1000);
                        }
                        else
                        {
                            AppLogger.Debug("user select not start core,exit");
                            return false;
                        }
                    }
                }

                //connect to loccal rpc server with try 3s
                AppLogger.Information("try connect core,limit 3s");
                // Up to three attempts with a one-second pause after each failure. A dead engine
                // therefore blocks the caller for about three seconds, including the pause after
                // the last failed attempt.
                for (int i = 0; i < 3; i++)
                {
                    // The port is read again on every attempt and defaults to 8469 when the key is
                    // missing. The server address is always the local machine.
                    string rpcPort = BaseCtx.IniOp.ReadString("general", "ConnCorePort", "8469");
                    string rpcServerAddr = "localhost" + ":" + rpcPort;
                    Boolean gcconn = BaseCtx.GRpcBaseClient.StartRpcClient(rpcServerAddr, BaseCtx.AddinVersion);
                    if (gcconn)
                    {
                        BaseCtx.IsConnectedCore = true;
                        break;
                    }

                    Thread.Sleep(1000);
                }
                AppLogger.Information(string.Format("connect core state:{0}", BaseCtx.IsConnectedCore));
                if (BaseCtx.IsConnectedCore)
                {
                    AppLogger.Information("try get core base info");
                    // The handshake sends the add-in version. A failure clears CoreBaseInfo so no
                    // stale server info from an earlier call remains.
                    if (!BaseCtx.GRpcBaseClient.Connect(BaseCtx.AddinVersion, out var gcServerInfo))
                    {
                        BaseCtx.CoreBaseInfo = null;
                    }
                    else
                    {
                        BaseCtx.CoreBaseInfo = gcServerInfo;
                        connRes = true;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception is logged and turned into a false result. The flags keep whatever
                // state they had reached.
                AppLogger.Error("connect core error:" + ex.Message);
            }
            return connRes;
        }

        /// <summary>
        /// Clears earlier registration state on every call and returns the same object stored in
        /// the context. When the client is not connected, the result is an empty SimpleRegInfo and
        /// the app counts as unregistered.
        /// </summary>
        public SimpleRegInfo InitRegisteredInfo()
        {
            BaseCtx.IsAppRegistered = false;
            BaseCtx.UserRegisterBaseInfo = new SimpleRegInfo();
            if (BaseCtx.GRpcBaseClient.IsConnected)
            {
                BaseCtx.GRpcBaseClient.RegisteredInfo(out var regInfo);
                // The user name, auth type and expiry date are copied only for a registered
                // response. Otherwise the fields of the new SimpleRegInfo keep their defaults.
                if (regInfo != null && regInfo.IsRegistered)
                {
                    BaseCtx.IsAppRegistered = true;
                    BaseCtx.UserRegisterBaseInfo.RegisterName = regInfo.UserName;
                    BaseCtx.UserRegisterBaseInfo.AuthType = regInfo.AuthType;
                    BaseCtx.UserRegisterBaseInfo.ExpireDate = regInfo.ExpiredDate;
                }
            }

            return BaseCtx.UserRegisterBaseInfo;
        }

        /// <summary>
        /// Decides from the response code of the last engine connection. It returns true only when
        /// the code is one of the two listed errors, the user confirms, and the repair tool exists
        /// and was started. Every other path returns false, so the start-up continues.
        /// </summary>
        public Boolean IsCoreHasErrorNeedRepair()
        {
            Boolean needRepairRes = false;
            try
            {
                // The numeric response code kept by the RPC client is cast to the enum so it can
                // be compared with named error values.
                var errcode = (RpcBase.ERROR_CODE)BaseCtx.GRpcBaseClient.ConnectCoreRespCode;
                if (errcode == RpcBase.ERROR_CODE.ErrLostAutoService || errcode == RpcBase.ERROR_CODE.ErrAppIntegrityIsBroken)
                {
                    string strMsg = "引擎环境加载失败（其它杀软禁用相关功能)，软件即将进行自我修复(需要.NET4.52支持)，请在杀软提示窗中点'允许修改'.\n\n 点‘确定’进行软件修复，点‘取消'不执行修复操作(防御功能受损)";
                    string strTitle = "Office安全助手-自我修复提示";
                    if (MessageBox.Show(strMsg, strTitle, MessageBoxButtons.OKCancel, MessageBoxIcon.Question) == DialogResult.OK)
                    {
                        string repairToolFile = Path.Combine(BaseCtx.AddinWorkPath, "oavrepairtool.exe");
                        if (File.Exists(repairToolFile))
                        {
                            // The tool is started without waiting for it to finish. A true result
                            // makes StartProtection stop the start-up.
                            System.Diagnostics.Process.Start(repairToolFile);
                            needRepairRes = true;
                        }
                    }
                }
            }
            catch (Exception eu)
            {
                AppLogger.Information(eu.StackTrace);
            }

            return needRepairRes;
        }

        /// <summary>
        /// Turns on the local scan engine only when the INI key is missing or "0". Any other stored
        /// value is left as the user set it.
        /// </summary>
        public void SetDefaultScanMode(string hostName, string cleanEngTypeKeyName)
        {
            //用vba启动器不需要设置position值，默认启动方式就是vba
            if (this.BaseCtx.VbaWarningLevel == 1)
            {
                return;
            }

            if (String.IsNullOrEmpty(hostName))
            {
                this.BaseCtx.AppLogger.Information("hostname is null, not need set scan mode");
                return;
            }

            if (this.BaseCtx.IniOp.ReadString("AppSetting", cleanEngTypeKeyName, "0") == "0")
            {
                //自动设置本地扫描引擎
                //vba启动器不需要设置扫描引擎类型
                this.BaseCtx.IniOp.WriteString("AppSetting", cleanEngTypeKeyName, "1");
            }
        }

        /// <summary>
        /// Returns true when a registered, dated licence ends in under 7 days. As a side effect,
        /// DaysToExpire is updated for the tip window.
        /// </summary>
        public Boolean IsRegisterSoontoExpire()
        {
            Boolean res = false;
            AppLogger.Information("check sn register expire");
            try
            {
                // InitRegisteredInfo must have run first; this dereferences UserRegisterBaseInfo,
                // and a null would be caught below and yield false.
                if (BaseCtx.UserRegisterBaseInfo.RegisterName == null || BaseCtx.UserRegisterBaseInfo.RegisterName == "")
                {
                    AppLogger.Debug("incorrect register information");
                    return res;
                }

                // Records whose AuthType is 2247 skip the date check and never report as expiring.
                if (BaseCtx.UserRegisterBaseInfo.AuthType != 2247)
                {
                    string authDate = BaseCtx.UserRegisterBaseInfo.ExpireDate;
                    if (!Common.IsDate(authDate))
                    {
                        AppLogger.Debug("invalid expire date");
                        return res;
                    }
                    DateTime registerDate = Convert.ToDateTime(authDate);
                    DateTime nowDate = DateTime.Now;
                    // TimeSpan.Days drops the fraction, so an expiry 6 days 23 hours away gives 6
                    // and warns, while 7 days 1 hour gives 7 and does not. A date in the past
                    // gives a negative count, which is also under 7.
                    BaseCtx.DaysToExpire = registerDate.Subtract(nowDate).Days;
                    if (BaseCtx.DaysToExpire < 7)
                    {
                        res = true;
                        AppLogger.Information(string.Format("will be expire, regkey expire diff: {0}", BaseCtx.DaysToExpire));
                    }
                }
            }
            catch (Exception ex)
            {
                AppLogger.Error(ex, "checkRegisterExpired exception");
            }

            return res;
        }

        /// <summary>
        /// Returns true with a display name when a specific guard plugin is set to start
        /// automatically but is not running. Other plugins in that state are not reported.
        /// </summary>
        public Boolean GetDeadGuardPlugin(out string deadPluginDesc)
        {
            Boolean res = false;
            deadPluginDesc = "";
            // Both a live connection and a registration are required. Otherwise no RPC call is
            // made and the result is false with an empty description.
            if (!BaseCtx.IsConnectedCore || !BaseCtx.IsAppRegistered)
            {
                AppLogger.Debug("unregister not need check guardplugins status");
                return res;
            }

            try
            {
                AppLogger.Information("check guard plugins status");
                if (BaseCtx.GRpcBaseClient.GetPluginsStatusInfoList(out var pluginsStatusInfo))
                {
                    // An empty or missing list counts as "nothing dead" and returns false.
                    if (pluginsStatusInfo == null || pluginsStatusInfo.PluginStatusInfoList == null || pluginsStatusInfo.PluginStatusInfoList.Count < 1)
                    {
                        AppLogger.Debug("not found any plugins exit checkGuardPluginsStatus");
                        return res;
                    }

                    foreach (var pInfo in pluginsStatusInfo.PluginStatusInfoList)
                    {
                        // Only plugins that should be running but are not are considered, and the
                        // loop stops at the first matching ID.
                        if (pInfo.AutoStart && !pInfo.IsRunning)
                        {
                            if (pInfo.PluginID == "immunitySynaptics")
                            {
                                deadPluginDesc = "Synaptics 感染型病毒免疫器";
                                AppLogger.Information(string.Format("synaptics info:{0}", pInfo));
                                res = true;
                                break;
                            }
                        }
                    }

                    // An empty description means no match was found. It stays in step with the
                    // false result.
                    if (deadPluginDesc != "")
                    {
                        AppLogger.Information(string.Format("found dead plugin:{0}", deadPluginDesc));
                    }
                }
            }
            catch (Exception ex)
            {
                AppLogger.Error(ex, "checkGuardPluginsStatus exception");
            }

            return res;
        }

        /// <summary>
        /// Sends a report that the add-in is active. The payload names the engine mode and the host
        /// name and version, sent as JSON bytes.
        /// </summary>
        public void ReportAddinActive(RpcBase.FeedBackDataType feedbackDataType)
        {
            AppLogger.Information("start reportAddinActive");
            // The engine label follows VbaWarningLevel: level 1 reports "vba", and any other level
            // reports "oavcore".
            string engine = BaseCtx.VbaWarningLevel == 1 ? "vba" : "oavcore";
            string msgbody = Newtonsoft.Json.JsonConvert.SerializeObject(new AddinActiveReportBase() { Engine = engine, HostName = BaseCtx.HostName, HostVer = BaseCtx.HostVersion });
            // Encoding.Default gives bytes in the system default encoding. Non-ASCII host names
            // can therefore be encoded differently on different machines.
            byte[] msgbytes = Encoding.Default.GetBytes(msgbody);
            var feedBackMsg = new RpcBase.RequestFeedBack()
            {
                Uuid = BaseCtx.UserMachineUuid,
                AppVer = BaseCtx.AddinVersion,
                DataType = feedbackDataType,
                Data = msgbytes
            };
            AppLogger.Debug("active report:" + feedBackMsg.ToString());
            // No try/catch here, unlike ReportFeedBack. Any exception from serialising or sending
            // reaches the caller.
            BaseCtx.GRpcBaseClient.ReportFeedBack(feedBackMsg);
        }

        /// <summary>
        /// Serialises any object, including anonymous ones, to JSON and sends it with the machine
        /// UUID and add-in version. Failures are logged and swallowed.
        /// </summary>
        public void ReportFeedBack(RpcBase.FeedBackDataType dataType, object jsonObject)
        {
            try
            {
                string msgbody = Newtonsoft.Json.JsonConvert.SerializeObject(jsonObject);
                byte[] msgbytes = Encoding.Default.GetBytes(msgbody);
                var feedBackMsg = new RpcBase.RequestFeedBack()
                {
                    Uuid = BaseCtx.UserMachineUuid,
                    AppVer = BaseCtx.AddinVersion,
                    DataType = dataType,
                    Data = msgbytes
                };
                AppLogger.Debug(string.Format("report data type: {0}", dataType));
                BaseCtx.GRpcBaseClient.ReportFeedBack(feedBackMsg);
            }
            catch (Exception ex)
            {
                AppLogger.Error(ex, "reportFeedBack exception");
            }
        }

        public void ShowSoonToExpireTipWindow(int daysToExpire)
        {
            // The window is shown without blocking, so start-up carries on while it is open.
            var frmAbout = new UIForms.FrmUnRegister();
            frmAbout.SetContent("Office安全助手-将过期提醒", string.Format("软件将于{0}天后过期", daysToExpire), "请及时更新注册信息，以免影响防御功能.", true, 5000);
            frmAbout.Show();
        }

        public void ShowGuardPluginDeadTipWindow(string deadGuardPluginName)
        {
            // The window gets the web host and INI access, and is centred on the screen.
            var frmAbout = new UIForms.FrmAbout(BaseCtx.WebServerHost, BaseCtx.IniOp) { StartPosition = FormStartPosition.CenterScreen };
            frmAbout.SetContent("Office安全助手-功能异常提醒", "部分插件运行异常，请扫描以上二维码联系我们,异常插件如下:", Color.Red, deadGuardPluginName);
            frmAbout.Show();
        }

        /// <summary>
        /// 向服务端同步插件客户端状态
        /// </summary>
        /// <param name="addinId"></param>
        /// <returns></returns>
        public async Task SyncThisAddinStatus(string addinId)
        {
            AppLogger.Information("syncThisAddinStatus");
            int tickInterval = 0;
            // Read once before the loop. Later changes to IsProtecting are not reflected in what
            // is sent.
            bool autoStart = BaseCtx.IsProtecting;
            while (!BaseCtx.AppCancelTokenSource.IsCancellationRequested)
            {
                tickInterval++;
                // The counter reaches 6 on the sixth pass and is then reset, so a sync goes out
                // after about five seconds and then about every six seconds.
                if (tickInterval > 5)
                {
                    tickInterval = 0;
                    //同步到插件守护
                    try
                    {
                        var pluginStatusInfo = new PLUGINSTATUSINFO()
                        {
                            PluginID = addinId,
                            PluginExeName = "OfficeAddinInstaller",
                            Version = BaseCtx.AddinVersion,
                            AutoStart = autoStart,
                            IsRunning = true,
                            LastSyncSecond = Common.GetNowTS(),
                        };
                        BaseCtx.GRpcBaseClient.SyncPluginStatus(pluginStatusInfo);
                    }
                    catch (Exception ex)
                    {
                        // A failed sync is written to the console only. The loop keeps running and
                        // tries again on the next cycle.
                        Console.WriteLine(ex);
                    }
                }

                // A delay without the token. Cancellation is noticed only when the loop condition
                // is checked again, up to about a second later.
                await Task.Delay(1000);
            }
        }


        /// <summary>
        /// Fetches the recommendation list from the web host, picks one entry at random, tries to
        /// download its icon, and raises ProductRecommendLoaded. Any failure before the event is
        /// logged, and no event is raised.
        /// </summary>
        public async Task GetProductRecommendInfo()
        {
            Bitmap productIconBitmap = null;
            try
            {
                // Sets TLS 1.2 for the whole process, not just this request.
                System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;

                var reqProductRecommend = new ReqClientCommon
                {
                    Uuid = BaseCtx.UserMachineUuid,
                    AppVer = BaseCtx.AddinVersion,
                    Data = new Dictionary<string, string> { { "app_name", BaseCtx.AddinName }, { "app_ver", BaseCtx.AddinVersion } }
                };
                var reqInfoJson = Newtonsoft.Json.JsonConvert.SerializeObject(reqProductRecommend);
                string url = BaseCtx.WebServerHost + "/dalrorelurity/product_recommend";
                // A reachability probe against the host root. If it fails, the recommendation POST
                // is not attempted.
                if (!Common.GetHttpData(BaseCtx.WebServerHost, Encoding.UTF8, out var resbody))
                {
                    AppLogger.Information("network is off");
                    return;
                }
                using (var client = new System.Net.Http.HttpClient())
                {
                    var content = new System.Net.Http.StringContent(reqInfoJson);
                    content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");
                    var response = await client.PostAsync(url, content);
                    if (response.IsSuccessStatusCode)
                    {
                        var responseBody = Newtonsoft.Json.JsonConvert.DeserializeObject<RespServerCommon>(await response.Content.ReadAsStringAsync());
                        // A reply code of 0 or a missing data field is treated as "no
                        // recommendation".
                        if (responseBody == null || responseBody.Code == 0 || responseBody.Data == null)
                        {
                            AppLogger.Information("get itemProduct info failed or recommend is empty.");
                            return;
                        }
                        // The data field is turned back into text and parsed a second time as the
                        // product list.
                        var itemList = Newtonsoft.Json.JsonConvert.DeserializeObject<List<ProductRecommend>>(responseBody.Data.ToString());
                        if (itemList == null || itemList.Count < 1)
                        {
                            AppLogger.Information("get itemProduct info failed or recommend is empty.");
                            return;
                        }

                        Random rd = new Random();
                        // The upper bound of Random.Next is exclusive, so with 3 items the index
                        // is 0, 1 or 2.
                        int itemIndex = rd.Next(0, itemList.Count);
                        var itemProduct = itemList[itemIndex];
                        if (!String.IsNullOrEmpty(itemProduct.IconUrl))
                        {
                            string iconDownloadUrl = itemProduct.IconUrl;
                            try
                            {
                                using (var iconClient = new System.Net.Http.HttpClient())
                                {
                                    var iconResponse = await iconClient.GetAsync(iconDownloadUrl);
                                    if (iconResponse.IsSuccessStatusCode)
                                    {
                                        using (var memoryStream = new System.IO.MemoryStream(await iconResponse.Content.ReadAsByteArrayAsync()))
                                        using (var iconImage = Image.FromStream(memoryStream))
                                        {
                                            // A copy: an image read from a stream needs that stream
                                            // for as long as it lives.
                                            productIconBitmap = new Bitmap(iconImage);
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                AppLogger.Error(ex.StackTrace);
                                // An icon failure does not stop the recommendation. The event is
                                // still raised, with a null bitmap.
                                productIconBitmap = null;
                            }
                        }

                        AppLogger.Information("get itemProduct info success, itemProduct name=" + itemProduct.ProductName);
                        OnProductRecommendLoaded(itemProduct, productIconBitmap);
                    }
                }
            }
            catch (Exception ex)
            {
                AppLogger.Error(ex.StackTrace);
            }
        }

        /// <summary>
        /// The add-ins' start: connects the engine, checks registration and guard plugins, reports
        /// the add-in active and starts the status sync, recommendation and update check. False when
        /// the engine needs repair and the add-in must not go on.
        /// </summary>
        public Boolean StartProtection(string cleanEngTypeKeyName, RpcBase.FeedBackDataType activeReportType)
        {
            // IsProtecting holds the full connection result, so a failed handshake also counts as
            // not protecting.
            BaseCtx.IsProtecting = ConnectCore();
            // This must come right after ConnectCore because it reads that connection's response
            // code. A true result ends the start-up with false.
            if (IsCoreHasErrorNeedRepair())
                return false;
            // Must come before the expiry and plugin checks, which read UserRegisterBaseInfo and
            // IsAppRegistered.
            InitRegisteredInfo();
            SetDefaultScanMode(BaseCtx.HostName, cleanEngTypeKeyName);
            if (IsRegisterSoontoExpire())
                ShowSoonToExpireTipWindow(BaseCtx.DaysToExpire);
            if (GetDeadGuardPlugin(out string deadPlugin))
            {
                ShowGuardPluginDeadTipWindow(deadPlugin);
                ReportFeedBack(RpcBase.FeedBackDataType.FeedBackDataType_PluginsDeadStatusReport, new { plugin = deadPlugin });
            }
            ReportAddinActive(activeReportType);
            // The sync loop and the recommendation are not awaited. They run on without blocking
            // start-up, and their results arrive later through the RPC client and the event.
            _ = SyncThisAddinStatus(BaseCtx.AddinName);
            _ = GetProductRecommendInfo();
            // Runs last and on the caller's thread. A local update found here can prompt the user
            // and exit the application.
            CheckAppUpdate(BaseCtx.HostName);
            return true;
        }

        /// <summary>
        /// A named system mutex lets only one update check run at a time across processes. With a
        /// prepared local update, the user is asked on the main thread. Otherwise a web check and
        /// download run in the background.
        /// </summary>
        public void CheckAppUpdate(string hostName)
        {
            UpdateMgr upMgr = null;
            try
            {
                // 先判断是否有其它更新程序在运行
                UpdateMutex = new Mutex(true, "lorvadexImmunityAddinCheckUpdateMutex", out bool isCreateSuc);
                if (isCreateSuc == false)
                {
                    UpdateMutex.Dispose();
                    UpdateMutex = null;
                    AppLogger.Information("lorvadexImmunityAddinCheckUpdateMutex is running, return.");
                    return;
                }

                AppLogger.Information("checkForupdate: start");
                string downloadDir = Path.Combine(BaseCtx.UserProgramDataDir, "Downloads");
                upMgr = new UpdateMgr(BaseCtx.WebServerHost, downloadDir, "cleanmacroSetup", AppLogger);
                if (upMgr.CheckLocalUpdate() == true)
                {
                    AppLogger.Information("checkForupdate: found local update");
                    // Prompting needs the main UI thread. If the call is on another thread, the
                    // check ends without asking.
                    if (Common.IsRunningOnMainThread() == false)
                    {
                        AppLogger.Information("PromptUserToUpdate: not running on main thread, will be exit");
                        return;
                    }

                    AppLogger.Information("PromptUserToUpdate: prompt user to update");
                    if (MessageBox.Show("Office安全助手检测到新版本" + upMgr.GetUpdateVersion() + "，是否更新？", "Office安全助手-更新提示", MessageBoxButtons.YesNo) == DialogResult.Yes)
                    {
                        // The installer is launched before Application.Exit so the update can
                        // replace the files of the running add-in.
                        upMgr.ShellLocalUpdateApp();
                        AppLogger.Information("PromptUserToUpdate: exit current program");
                        Application.Exit();
                    }
                }
                else
                {
                    // Clears any stored local update state before the web check starts a new one.
                    upMgr.ResetLocalUpdateInfo();
                    Task.Run(async () =>
                    {
                        var mapVers = BaseCtx.IniOp.ReadSection("AppVersions");
                        // With no [AppVersions] section, a single entry is built from the host
                        // name and the add-in's own version, so the server still gets one version
                        // to compare.
                        if (mapVers == null || mapVers.Count == 0)
                        {
                            AppLogger.Information("checkForupdate: no version info, try fill oavcore version");
                            mapVers = new Dictionary<string, string>();
                            mapVers.Add("LorvadexImmunity" + hostName + "Addin", BaseCtx.AddinVersion);
                        }

                        //build update request
                        string webLogicCtrl = "/dalrorelurity/update_from_ui";
                        AppLogger.Information("check update from website");
                        if (upMgr.CheckForUpdate(webLogicCtrl, mapVers, out var updateInfo))
                        {
                            AppLogger.Information("has new update version");
                            // The download observes the context's cancellation token, so
                            // cancelling the add-in also stops it.
                            await upMgr.DownloadUpdate(BaseCtx.AppCancelTokenSource.Token);
                        }
                        else
                        {
                            AppLogger.Information("not need update");
                        }
                    }).ContinueWith(t => AppLogger.Error(t.Exception, "checkForupdate: failed at download error"), TaskContinuationOptions.OnlyOnFaulted);
                }
            }
            catch (Exception)
            {
                // Catches failures that happen while creating the mutex or during the local update
                // path on this thread.
                AppLogger.Error("checkForupdate: failed at download error");
            }
        }
    }

    /// <summary>
    /// A value-type record of one host application: its name, version, install folder, full path
    /// and kind.
    /// </summary>
    public struct OfficeAppInfo
    {
        public string AppName { get; set; }
        public string AppVer { get; set; }
        public string InstallDir { get; set; }
        public string AppFullPath { get; set; }
        public OfficeAppType AppType { get; set; }
    }
}
