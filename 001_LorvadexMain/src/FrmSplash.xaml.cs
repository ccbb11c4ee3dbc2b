/*
 * Splash window with simulated load progress. StartLoadingAsync steps the bar on a timer until it
 * finishes or is cancelled. StopLoadingAndCloseAsync cancels that loop, waits for it to end, then
 * fills the bar and closes the window.
 */
using AlbeDor;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace LorvadexMain
{
    /// <summary>
    /// FrmSplash.xaml 的交互逻辑
    /// </summary>
    public partial class FrmSplash : Window
    {
        private readonly BaseAppContext AppCtx;
        private bool loadingCompleted = false;

        private string AppVer { get; set; }
        private CancellationTokenSource CancellationTokenSource = new CancellationTokenSource();
        public FrmSplash(BaseAppContext ctx)
        {
            InitializeComponent();
            AppCtx = ctx;
            AppVerLbl.Text = ctx.AppVer;
        }
        
        public async Task StopLoadingAndCloseAsync()
        {
            this.CancellationTokenSource.Cancel();

            // Polls the flag set at the end of StartLoadingAsync, which must have been started;
            // otherwise this wait never ends.
            while (!loadingCompleted)
            {
                await Task.Delay(100);
            }

            this.Dispatcher.Invoke(() =>
            {
                ProgressBar1.Value = 100;
                Close();
            });
        }

        public async Task StartLoadingAsync(int maxValue)
        {
            for (int i = 0; i < maxValue; i++)
            {
                if (CancellationTokenSource.Token.IsCancellationRequested)
                {
                    break;
                }
                // Uses integer math: with maxValue 5 the bar shows 0, 20, 40, 60, 80, and 100 is
                // set only on close. A maxValue of 0 skips the loop and completes at once.
                this.Dispatcher.Invoke(() => ProgressBar1.Value = (i * 100) / maxValue);
                await Task.Delay(200);
            }

            loadingCompleted = true;
        }

    }
}
