/*
 * Window that downloads an update through UpdateMgr and shows its progress. The manager's progress
 * event drives the bar. When the bar loads, a background task runs the download; on success it
 * launches the local updater and closes, and otherwise it hides the bar. The manual button cancels
 * the shared token, opens the full download page on the web host and closes the window. Labels
 * come from LangManager.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using AlbeDor;

namespace LorvadexMain
{
    /// <summary>
    /// FrmUpgrading.xaml 的交互逻辑
    /// </summary>
    public partial class FrmUpgrading : Window
    {
        private readonly BaseAppContext LorvadexAppCtx;
        private readonly UpdateMgr UpMgr;

        private readonly CancellationTokenSource CancellationTokenSrc;
        public FrmUpgrading(BaseAppContext appCtx, UpdateMgr upMgr)
        {
            InitializeComponent();
            CancellationTokenSrc = new CancellationTokenSource();

            this.LorvadexAppCtx = appCtx;
            this.UpMgr = upMgr;

            UpgradingBar.Minimum = 0;
            UpgradingBar.Maximum = 100;
            UpMgr.DownloadProgressChanged += UpMgr_DownloadProgressChanged;

            Title = LangManager.GetStr("Upgrading");
            UpdateTipManualTitle.Text = LangManager.GetStr("UpdateTipManual");
            UpdateManualBtn.Content = LangManager.GetStr("ManualUpdate");
        }

        private void UpMgr_DownloadProgressChanged(object sender, DownloadProgressEventArgs e)
        {
            // The bar is updated through the Dispatcher so the handler also works when the event
            // is raised off the UI thread.
            this.Dispatcher.Invoke(() => {
                UpgradingBar.Value = e.Percentage;
            });
        }
        
        private void UpgradingBar_Loaded(object sender, RoutedEventArgs e)
        {
            UpgradingBar.Value = 1;

            Task.Run(async () => {
                if (await UpMgr?.DownloadUpdate(CancellationTokenSrc.Token))
                {
                    UpMgr?.ShellLocalUpdateApp();
                    this.Dispatcher.Invoke(() => { this.Close(); });
                }
                else
                {
                    // When DownloadUpdate returns false, the window stays open with the manual
                    // update option.
                    this.Dispatcher.Invoke(() => UpgradingBar.Visibility = Visibility.Collapsed);
                }
            });
        }

        private void UpdateManualBtn_Click(object sender, RoutedEventArgs e)
        {
            // Cancels the token passed to DownloadUpdate so the background download can stop as
            // the window closes.
            CancellationTokenSrc.Cancel();
            Process.Start(LorvadexAppCtx.WebServerHost + "/officesecurity/full_download");
            this.Close();

        }
    }
}
