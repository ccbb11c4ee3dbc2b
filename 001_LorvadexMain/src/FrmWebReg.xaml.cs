/*
 * A WPF wizard window takes the user from a welcome page to a plan-selection form and then to a
 * QR-code payment page, or to an error page when the server calls fail. Register-now loads payment
 * modes and plans from the server into two lists that are bound to combo boxes. Next checks the
 * input, requests a prepay, decrypts the returned URI into a QR image and stores the payment id in
 * PayUniqueId. A background poll then posts that id every second until the server reports success,
 * saves the returned data to register.dat, raises WebRegisteredSuccessEvent and closes the window.
 * The upgrade button sends the same input to fetch existing registration data instead of paying.
 */
using AlbeDor;
using LorvadexMain.Utils;
using Serilog;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Windows;
using System.Windows.Controls;

namespace LorvadexMain
{
    /// <summary>
    /// FrmWebReg.xaml 的交互逻辑
    /// </summary>
    public partial class FrmWebReg : Window
    {
        /// <summary>
        /// Filled by FillPrepayRateInfo with enabled payment modes only, then bound to PayModeCbx
        /// by UpdatePayInfoBinding; entries are appended and the list is never cleared.
        /// </summary>
        private readonly List<PayModeComboBoxItem> PayModeList = new List<PayModeComboBoxItem>();
        /// <summary>
        /// Enabled plans only; the selected entry supplies the plan id and price sent with the
        /// prepay request.
        /// </summary>
        private readonly List<PayRateComboBoxItem> PayRateList = new List<PayRateComboBoxItem>();

        private BaseAppContext LorvadexAppCtx { get; set; }
        private ILogger AppLogger { get; set; }
        private IniOperations IniOp { get; set; }

        /// <summary>
        /// Maps each wizard page to its panel so ShowWizPageIndex can make exactly one of them
        /// visible.
        /// </summary>
        private Dictionary<PageIndex, Grid> PageBox;
        /// <summary>
        /// Stays empty until a prepay succeeds; TickerQueryPayStatus returns as soon as it sees it
        /// empty.
        /// </summary>
        private string PayUniqueId { get; set; }

        /// <summary>
        /// Raised on the dispatcher thread after the registration data has been saved and just
        /// before the window closes.
        /// </summary>
        public event EventHandler WebRegisteredSuccessEvent;
        /// <summary>
        /// Cancelled in Window_Closing; the payment poll checks the derived token on each pass, so
        /// closing the window ends polling.
        /// </summary>
        private readonly CancellationTokenSource CancellationTokenSource = new CancellationTokenSource();
        private CancellationToken cancelToken;
        /// <summary>
        /// The null-conditional invoke makes this a no-op when nothing has subscribed.
        /// </summary>
        public void OnWebRegisteredSuccess()
        {
            WebRegisteredSuccessEvent?.Invoke(this, new EventArgs());
        }
        /// <summary>
        /// Seconds of countdown before the free-use button is enabled; zero or less skips the
        /// countdown and starts loading plans at once.
        /// </summary>
        private readonly int DelayEnableFreeCount;
        public FrmWebReg(BaseAppContext ctx, int delayEnableFreeCount)
        {
            InitializeComponent();
            cancelToken = CancellationTokenSource.Token;
            LorvadexAppCtx = ctx;
            AppLogger = ctx.Logger;
            IniOp = ctx.AppConfigIni;
            DelayEnableFreeCount = delayEnableFreeCount;
            // Runs after InitializeComponent, because it reads and writes the named controls
            // created there.
            InitForm();
        }

        private void InitForm()
        {
            // Four pages; any index not in this map would hide every panel.
            PageBox = new Dictionary<PageIndex, Grid>
            {
                {PageIndex.PgIdxWelcome, PanelRegWelcome },
                {PageIndex.PgIdxInputInfo, PanelRegInputInfo },
                { PageIndex.PgIdxPrePay, PanelRegPrePay },
                { PageIndex.PgIdxNetworkError, PanelRegNetworkError }
            };
            PayUniqueId = "";
            // An empty hash here later sends register-now straight to the network error page.
            EditMachineID.Text = LorvadexAppCtx.MachineIDHash;
            RegPanelVsImage.Source = Utils.MainCommon.Bitmap2BitmapImage(global::LorvadexMain.Properties.Resources.reg_unreg_vs_cn);
            // The button text is also the address that OfficialWebUrlBtn_Click opens.
            OfficialWebUrlBtn.Content = LorvadexAppCtx.WebServerHost;
            ShowWizPageIndex(PageIndex.PgIdxWelcome);
        }
        /// <summary>
        /// Goes through the Dispatcher for each panel so it can be called from task continuations
        /// as well as the UI thread; Collapsed also removes the hidden pages from layout.
        /// </summary>
        private void ShowWizPageIndex(PageIndex pageIndex)
        {
            foreach (var item in PageBox)
            {
                if (item.Key == pageIndex)
                {
                    this.Dispatcher.Invoke(() =>
                    {
                        item.Value.Visibility = Visibility.Visible;
                    });
                }
                else
                {
                    this.Dispatcher.Invoke(() =>
                    {
                        item.Value.Visibility = Visibility.Collapsed;
                    });
                }
            }
        }
        /// <summary>
        /// An empty list leaves its combo box unbound, so SelectedIndex stays -1 and
        /// GetUserInputInfo rejects the form; setting index 0 on the plan box also fires
        /// PlaneTypeCbx_SelectionChanged, which fills in the description and price.
        /// </summary>
        private void UpdatePayInfoBinding()
        {
            if (PayModeList.Count > 0)
            {
                this.Dispatcher.Invoke(() =>
                {
                    PayModeCbx.ItemsSource = PayModeList;
                    PayModeCbx.SelectedIndex = 0;
                });
            }
            if (PayRateList.Count > 0)
            {
                this.Dispatcher.Invoke(() =>
                {
                    PlaneTypeCbx.ItemsSource = PayRateList;
                    PlaneTypeCbx.SelectedIndex = 0;
                });
            }
        }
        private void SetNextPayPanelBtnEnable(bool enable)
        {
            this.Dispatcher.Invoke(() =>
            {
                NextPayPanelBtn.IsEnabled = enable;
            });
        }
        /// <summary>
        /// The request body is built once, so it carries the PayUniqueId held at start. Each pass
        /// waits one second and then stops if the id was cleared or the one-hour timer has expired.
        /// Failed posts and codes other than 1 count as not paid yet, so polling goes on. The loop
        /// ends on success, on window close or on application exit.
        /// </summary>
        private async Task TickerQueryPayStatus()
        {
            ReqClientCommon req = new ReqClientCommon
            {
                Uuid = LorvadexAppCtx.Uuid,
                AppVer = LorvadexAppCtx.AppVer,
                Data = PayUniqueId
            };
            string url = LorvadexAppCtx.WebServerHost + "/officesecurity/user_register";
            bool success = false;

            // Only the flag of this timer is read, so the one-hour limit takes effect at the first
            // check after the hour passes, up to a second late plus any post still in progress.
            var _timeout = new CancellationTokenSource(TimeSpan.FromHours(1));
            try
            {
                // Leaving through cancellation keeps success false, so no message is shown and the
                // window is not closed from here.
                while (!cancelToken.IsCancellationRequested && !LorvadexAppCtx.ExitAppCtx.IsCancellationRequested)
                {
                    await Task.Delay(1000);
                    if (string.IsNullOrEmpty(PayUniqueId))
                    {
                        return;
                    }
                    if (_timeout.IsCancellationRequested) { AppLogger.Error("pay time out"); return; }

                    (bool post_ok, RespServerCommon recvInfoData) = await AlbeDor.Common.PostJsonAsync(url, req.ToJson());
                    if (!post_ok)
                    {
                        Console.WriteLine("请求支付状态失败"); continue;
                    }
                    // Code 1 means the payment is done and Data holds the registration content.
                    if (recvInfoData.Code != 1)
                    {
                        continue;
                    }
                    // If saving fails the loop keeps polling, so a later response can still be
                    // saved.
                    if (SaveRegisterInfo(Encoding.UTF8.GetBytes(recvInfoData.Data as string)))
                    {
                        success = true;
                        break;
                    }
                }
                if (success)
                {
                    // The poll runs on a pool thread started from a continuation, so the message
                    // box, event and Close have to be marshalled to the UI thread.
                    this.Dispatcher.Invoke(() =>
                    {
                        _ = MessageBox.Show(this, "软件注册成功，请关闭本对话框或重启后激活注册", "提示", MessageBoxButton.OK, MessageBoxImage.Information);
                        OnWebRegisteredSuccess();
                        Close();
                    });
                }
            }
            catch (Exception ex)
            {
                AppLogger.Error(ex, "TickerQueryPayStatus error");
            }
        }
        /// <summary>
        /// Converts the bytes back to a string and hands it to ParseAndSaveWebRegInfo, whose null
        /// or empty return means success; exceptions are written to the console and reported as
        /// false.
        /// </summary>
        private bool SaveRegisterInfo(byte[] contentBytes)
        {
            bool retval = false;
            try
            {
                string regDatFile = System.IO.Path.Combine(LorvadexAppCtx.UserProgramDataDir, "register.dat");
                string content = Encoding.UTF8.GetString(contentBytes);
                if (string.IsNullOrEmpty(Utils.MainCommon.ParseAndSaveWebRegInfo(regDatFile, content)))
                {
                    retval = true;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
            return retval;
        }
        /// <summary>
        /// An empty ErrInfo means RateInfo is valid; every error path returns RateInfo as default,
        /// so callers must check ErrInfo first.
        /// </summary>
        private async Task<(string ErrInfo, PaymentRatesDefine RateInfo)> GetPayRateInfo()
        {
            PaymentRatesDefine retRateDef = default;
            string retErrInfo;

            try
            {
                string url = LorvadexAppCtx.WebServerHost + "/officesecurity/pay/PayRateInfo";
                ReqClientCommon reqClientCommon = new ReqClientCommon
                {
                    Uuid = LorvadexAppCtx.Uuid,
                    AppVer = LorvadexAppCtx.AppVer,
                    Data = null
                };
                (bool post_ok, RespServerCommon recvInfoData) = await AlbeDor.Common.PostJsonAsync(url, reqClientCommon.ToJson());
                if (!post_ok)
                {
                    AppLogger.Error("GetPayRateInfo post failed");
                    retErrInfo = "GetPayRateInfo post failed";
                    return (retErrInfo, retRateDef);
                }
                // Code 1 is the only success code; for anything else the server message is added
                // to the error text.
                if (recvInfoData.Code != 1)
                {
                    retErrInfo = "GetPayRateInfo server response error code:" + recvInfoData.Message;
                    return (retErrInfo, retRateDef);
                }

                var data = recvInfoData.Data;
                if (data == null)
                {
                    retErrInfo = "GetPayRateInfo server response data is null";
                    return (retErrInfo, retRateDef);
                }

                // Data is converted with ToString and parsed again as JSON into the rate
                // definition.
                retRateDef = PaymentRatesDefine.FromJson(data.ToString());
                retErrInfo = "";
            }
            catch (Exception ex)
            {
                retErrInfo = "GetPayRateInfo failed, unknown error";
                AppLogger.Error(ex, retErrInfo);
            }
            return (retErrInfo, retRateDef);
        }
        /// <summary>
        /// Returns true only when the server returned at least one mode and one plan. Disabled
        /// entries are skipped after that check, so true can still leave a list empty, which leaves
        /// that combo box unselected and makes GetUserInputInfo fail.
        /// </summary>
        private async Task<bool> FillPrepayRateInfo()
        {
            bool retSuccess = false;
            try
            {
                var (err, rateInfo) = await GetPayRateInfo();
                if (!string.IsNullOrEmpty(err))
                {
                    AppLogger.Error("GetPayRateInfo failed, error:" + err);
                    return retSuccess;
                }

                var list = rateInfo.PayModeList;
                if (list == null || list.Count < 1)
                {
                    AppLogger.Error("get paymodeInfo is null");
                    return retSuccess;
                }

                List<PaymentRateItem> rateList = rateInfo.PayRates;
                if (rateList == null || rateList.Count < 1)
                {
                    AppLogger.Error("get payRates is null");
                    return retSuccess;
                }


                // Only the values of the mode collection are used; its keys are ignored.
                foreach (var pair in list)
                {
                    var item = pair.Value;
                    if (item.Enable)
                    {
                        PayModeList.Add(new PayModeComboBoxItem { PayModeTypeId = item.ModeId, PayModeTypeName = item.Name });
                    }
                }
                foreach (PaymentRateItem item in rateList)
                {
                    if (item.Enable)
                    {
                        PayRateList.Add(new PayRateComboBoxItem { PlanTypeId = item.PlanTypeId, PayTitle = item.PayTitle, Price = item.Price, Description = item.Description });
                    }
                }
                retSuccess = true;
            }
            catch (Exception ex)
            {
                AppLogger.Error(ex, "fill prerateInfo failed.");
            }
            return retSuccess;
        }
        /// <summary>
        /// Reads controls directly, so it must run on the UI thread. Checks run in order and the
        /// first failure returns its message with a default request. For example " 12345 " trims to
        /// 5 digits and passes, while "1234" fails the length check.
        /// </summary>
        private (string ErrInfo, ReqUserPrePayDefine UserPrePayInfo) GetUserInputInfo()
        {
            string retErrInfo;
            ReqUserPrePayDefine userPrepayInfo = default;

            try
            {
                string userPhone = EditUserPhone.Text.Trim();
                int phoneLen = userPhone.Length;
                // The accepted length is 5 to 20 characters inclusive, measured after trimming.
                if (phoneLen < 5 || phoneLen > 20)
                {
                    EditUserPhone.SelectAll();
                    EditUserPhone.Focus();
                    retErrInfo = "注册手机号长度范围为5-20个数字";
                    return (retErrInfo, userPrepayInfo);
                }
                if (!Common.IsNumber(userPhone))
                {
                    EditUserPhone.SelectAll();
                    EditUserPhone.Focus();
                    retErrInfo = "注册手机号必须全部为数字";
                    return (retErrInfo, userPrepayInfo);
                }
                if (string.IsNullOrEmpty(LorvadexAppCtx.MachineIDHash))
                {
                    retErrInfo = "获取机器码错误";
                    return (retErrInfo, userPrepayInfo);
                }

                // SelectedIndex is -1 when nothing is selected, including when the list was empty
                // and never bound.
                if (PayModeCbx.SelectedIndex < 0)
                {
                    retErrInfo = "必须选择一种支付模式";
                    return (retErrInfo, userPrepayInfo);
                }
                if (PlaneTypeCbx.SelectedIndex < 0)
                {
                    retErrInfo = "必须选择一种注册套餐类型";
                    return (retErrInfo, userPrepayInfo);
                }
                // The casts rely on the ItemsSource values set by UpdatePayInfoBinding; the index
                // checks above rule out a null selection.
                PayRateComboBoxItem payRateCbxItem = (PayRateComboBoxItem)PlaneTypeCbx.SelectedItem;
                string planTypeId = payRateCbxItem.PlanTypeId;
                float payAmount = payRateCbxItem.Price;
                // The phone number fills both UserName and UserPhone, and the price comes from the
                // local plan item.
                userPrepayInfo = new ReqUserPrePayDefine
                {
                    UserName = userPhone,
                    UserPhone = userPhone,
                    MachineId = LorvadexAppCtx.MachineIDHash,
                    PayModeId = ((PayModeComboBoxItem)PayModeCbx.SelectedItem).PayModeTypeId,
                    PlanTypeId = planTypeId,
                    PlanPrice = payAmount,
                };
                retErrInfo = "";
            }
            catch (Exception ex)
            {
                retErrInfo = "verify user input info failed.";
                AppLogger.Error(ex, retErrInfo);
            }
            return (retErrInfo, userPrepayInfo);
        }
        //向服务器请求预支付信息
        private async Task<(string ErrInfo, RespPrepayInfo prepayInfo)> RequestPrepay(ReqUserPrePayDefine userPrePayInfo)
        {
            // Empty ErrInfo with a non-default prepayInfo means success; any thrown exception,
            // including bad Base64, ends up in the catch with a generic message.
            string retErrInfo = "";
            RespPrepayInfo retPrepayInfo = default;

            try
            {
                ReqClientCommon reqClientCommon = new ReqClientCommon
                {
                    Uuid = LorvadexAppCtx.Uuid,
                    AppVer = LorvadexAppCtx.AppVer,
                    Data = userPrePayInfo,
                };
                (bool post_ok, RespServerCommon recvData) = await AlbeDor.Common.PostJsonAsync(LorvadexAppCtx.WebServerHost + "/officesecurity/pay/prepay", reqClientCommon.ToJson());
                if (!post_ok)
                {
                    retErrInfo = "连接获取器获取支付信息失败，请重试或联系我们";
                    return (retErrInfo, retPrepayInfo);
                }
                if (recvData.Code != 1)
                {
                    retErrInfo = "获取支付信息失败，" + recvData.Message;
                    return (retErrInfo, retPrepayInfo);
                }

                RespPrepayInfo respPrepayInfo = RespPrepayInfo.FromJson(recvData.Data.ToString());
                //将uri从服务器解密为本机字符串
                byte[] uriBytes = Convert.FromBase64String(respPrepayInfo.Uri);
                // Decryption is keyed by the client Uuid and the server-supplied Seed and has to
                // come before the QR step, since the QR code encodes the decrypted URI.
                byte[] decryptUriBytes = Utils.MainCommon.EnDeCrypt(LorvadexAppCtx.Uuid, respPrepayInfo.Seed, uriBytes);
                respPrepayInfo.Uri = Encoding.UTF8.GetString(decryptUriBytes);

                var bitmap = Common.MakeQRCodeImage(respPrepayInfo.Uri);
                // A null bitmap is returned as an error, so no prepay info comes back and the
                // caller never sets PayUniqueId.
                if (bitmap == null)
                {
                    retErrInfo = "生成支付信息二维码失败";
                    return (retErrInfo, retPrepayInfo);
                }
                var img = Utils.MainCommon.Bitmap2BitmapImage(bitmap);
                // Marshalled through the Dispatcher so the updates land on the UI thread whatever
                // thread the await resumed on.
                this.Dispatcher.Invoke(() =>
                {
                    ImgPrepay.Source = img;
                    LblUserPhone.Text = userPrePayInfo.UserPhone;
                    LblProductName.Text = respPrepayInfo.Description;
                    // The amount shown is the price of the selected local plan, not a value
                    // returned by the server.
                    LblPayAmount.Text = userPrePayInfo.PlanPrice.ToString();
                });
                retErrInfo = "";
                retPrepayInfo = respPrepayInfo;
            }
            catch (Exception ex)
            {
                retErrInfo = "request prepay failed.";
                AppLogger.Error(ex, retErrInfo);
            }
            return (retErrInfo, retPrepayInfo);
        }
        #region 事件处理函数
        /// <summary>
        /// Disables itself first so a repeat click cannot start a second load that would append
        /// duplicate entries to the two lists; the continuation runs off the UI thread, which is
        /// why it calls only Dispatcher-based helpers.
        /// </summary>
        private void BtnRegisterNow_Click(object sender, RoutedEventArgs e)
        {
            BtnRegisterNow.IsEnabled = false;
            if (string.IsNullOrEmpty(LorvadexAppCtx.MachineIDHash))
            {
                ShowWizPageIndex(PageIndex.PgIdxNetworkError);
                return;
            }
            FillPrepayRateInfo().ContinueWith(t =>
            {
                // FillPrepayRateInfo catches its own exceptions, so every failure reaches here as
                // a false result and shows the error page.
                if (t.IsCompleted && t.Result)
                {
                    UpdatePayInfoBinding();
                    ShowWizPageIndex(PageIndex.PgIdxInputInfo);
                }
                else
                {
                    ShowWizPageIndex(PageIndex.PgIdxNetworkError);
                }
            });
        }

        private void OfficialWebUrlBtn_Click(object sender, RoutedEventArgs e)
        {
            // Opens the host string through the shell, so the host value must be something the
            // shell can open.
            Process.Start(OfficialWebUrlBtn.Content.ToString());
        }

        /// <summary>
        /// Also fires when UpdatePayInfoBinding selects index 0; choosing a plan replaces any red
        /// error text with its description and turns a red tip blue again.
        /// </summary>
        private void PlaneTypeCbx_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (PlaneTypeCbx.SelectedItem != null)
            {
                PayRateComboBoxItem rateItem = (PayRateComboBoxItem)PlaneTypeCbx.SelectedItem;
                MemRegModeTip.Text = rateItem.Description;
                LblPlanePrice.Text = rateItem.Price.ToString();
                if (MemRegModeTip.Foreground == System.Windows.Media.Brushes.Red)
                {
                    MemRegModeTip.Foreground = System.Windows.Media.Brushes.Blue;
                }
            }
            else
            {
                MemRegModeTip.Text = "";
                LblPlanePrice.Text = "0";
            }
        }

        /// <summary>
        /// Input is checked on the UI thread before any network work; the button stays disabled
        /// until the prepay task finishes.
        /// </summary>
        private void NextPayPanelBtn_Click(object sender, RoutedEventArgs e)
        {
            (string ErrInfo, ReqUserPrePayDefine UserPrePayInfo) = GetUserInputInfo();
            if (!string.IsNullOrEmpty(ErrInfo))
            {
                MemRegModeTip.Text = ErrInfo;
                MemRegModeTip.Foreground = System.Windows.Media.Brushes.Red;
                return;
            }
            NextPayPanelBtn.IsEnabled = false;
            var task = RequestPrepay(UserPrePayInfo);
            task.ContinueWith(t =>
            {
                // Next is enabled again whatever the outcome, so the user can retry after an error.
                SetNextPayPanelBtnEnable(true);
                // Faulted covers only exceptions that escape RequestPrepay; errors it catches
                // itself come back through the error string below.
                if (t.IsFaulted)
                {
                    this.Dispatcher.Invoke(() =>
                    {
                        MemRegModeTip.Text = "获取支付信息失败，请重试或联系我们";
                        MemRegModeTip.Foreground = System.Windows.Media.Brushes.Red;
                        MessageBox.Show(this, "获取支付信息失败，请重试或联系我们", "错误", MessageBoxButton.OK, MessageBoxImage.Error);
                    });
                    return;
                }
                (string prepayErrInfo, RespPrepayInfo prepayInfo) = t.Result;
                if (!string.IsNullOrEmpty(prepayErrInfo))
                {
                    this.Dispatcher.Invoke(() =>
                    {
                        MemRegModeTip.Text = prepayErrInfo;
                        MemRegModeTip.Foreground = System.Windows.Media.Brushes.Red;
                        MessageBox.Show(this, "请求支付信息出错，错误信息:" + prepayErrInfo, "错误", MessageBoxButton.OK, MessageBoxImage.Error);
                    });
                    return;
                }
                // The id has to be set before the poll starts, because the poll returns at once
                // when it is empty; with the extra delay here the first status request goes out
                // about two seconds after the prepay.
                PayUniqueId = prepayInfo.UniqueId;
                Task.Delay(1000).ContinueWith(_ =>
                {
                    return TickerQueryPayStatus();
                });
                ShowWizPageIndex(PageIndex.PgIdxPrePay);
            });
        }

        /// <summary>
        /// The OK choice closes the window, which goes through Window_Closing and cancels the poll.
        /// </summary>
        private void PayDoneBtn_Click(object sender, RoutedEventArgs e)
        {
            string msgBoxInfo = "注册版本可持续保护您的文档安全，确认取消注册吗？";
            string caption = "提示";
            if (MessageBox.Show(this, msgBoxInfo, caption, MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK)
            {
                Close();
            }
        }
        /// <summary>
        /// With a count of 3 the button reads (3), (2), (1) a second apart and is enabled about
        /// three seconds after load. With zero or less it is enabled at once and plan loading
        /// starts as if Register now had been clicked, with null event args.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (DelayEnableFreeCount > 0)
            {
                BtnUseUnRegVer.IsEnabled = false;
                Task.Run(async () =>
                {
                    int count = DelayEnableFreeCount;
                    while (count > 0)
                    {
                        this.Dispatcher.Invoke(() =>
                        {
                            BtnUseUnRegVer.Content = string.Format("免费使用({0})", count);
                        });
                        await Task.Delay(1000);
                        count--;
                    }
                    this.Dispatcher.Invoke(() =>
                    {
                        BtnUseUnRegVer.IsEnabled = true;
                    });
                });
            }
            else
            {
                BtnUseUnRegVer.IsEnabled = true;
                BtnRegisterNow_Click(BtnRegisterNow, null);
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // While the countdown keeps the free-use button disabled, every close is refused,
            // including Close calls from the other handlers.
            if (!BtnUseUnRegVer.IsEnabled)
            {
                e.Cancel = true;
                return;
            }
            // Cancelling here makes the payment poll stop at its next loop check.
            CancellationTokenSource.Cancel();
        }

        private void BtnUseUnRegVer_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void BtnNetworkErrorCloseReg_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Uses the same input checks as Next but posts to a different endpoint to fetch existing
        /// registration data; the button stays disabled because every reported outcome closes the
        /// window.
        /// </summary>
        private void UpgradeRegisterInfoBtn_Click(object sender, RoutedEventArgs e)
        {
            var (Error, UserPrePayInfo) = GetUserInputInfo();
            if (!string.IsNullOrEmpty(Error))
            {
                MemRegModeTip.Text = Error;
                MemRegModeTip.Foreground = System.Windows.Media.Brushes.Red;
                return;
            }
            UpgradeRegisterInfoBtn.IsEnabled = false;
            Task.Run(async () =>
            {
                string url = LorvadexAppCtx.WebServerHost + "/officesecurity/push_registered_info";
                ReqClientCommon reqClientCommon = new ReqClientCommon
                {
                    Uuid = LorvadexAppCtx.Uuid,
                    AppVer = LorvadexAppCtx.AppVer,
                    Data = UserPrePayInfo
                };
                (bool post_ok, RespServerCommon recvInfoData) = await Common.PostJsonAsync(url, reqClientCommon.ToJson());
                // The null-conditional also treats a missing response object as a failure, which
                // shows the error box and closes the window.
                if (!post_ok || recvInfoData?.Code != 1)
                {
                    this.Dispatcher.Invoke(() =>
                    {
                        _ = MessageBox.Show(this, "获取已有注册信息失败或注册已过期，请稍后再试或联系我们解决，谢谢！", "获取注册信息失败", MessageBoxButton.OK, MessageBoxImage.Error);
                        Close();
                    });
                }
                else
                {
                    // On success this takes the same path as a finished payment: save to
                    // register.dat, raise the event, then close.
                    if (recvInfoData.Code == 1 && SaveRegisterInfo(Encoding.UTF8.GetBytes(recvInfoData.Data as string)))
                    {
                        this.Dispatcher.Invoke(() =>
                        {
                            _ = MessageBox.Show(this, "软件注册成功，请关闭本对话框或重启后激活注册", "提示", MessageBoxButton.OK, MessageBoxImage.Information);
                            OnWebRegisteredSuccess();
                            Close();
                        });
                    }
                }
            });
        }
        #endregion
    }
}
