/*
 * Dialog offering to run OfficeAddInstaller.exe from the app folder, or to skip with an option
 * never to be asked again. The install runs on a background task. UI updates go through the
 * Dispatcher, and both buttons stay disabled while it works.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using AlbeDor;
using Serilog;

namespace LorvadexMain
{
    public partial class FrmInstallAddin : Window
    {
        private readonly ILogger AppLogger = null;
        private readonly IniOperations IniOp = null;
        private readonly BaseAppContext AppCtx = null;

        public FrmInstallAddin(BaseAppContext ctx)
        {
            InitializeComponent();
            AppCtx = ctx;
            AppLogger = ctx.Logger;
            IniOp = ctx.AppConfigIni;
            InitLang();
        }

        private void InitLang()
        {
            Title = LangManager.GetStr("InstallAddinTitle");
            NeverTipInstallOfficeAddinChk.Content = LangManager.GetStr("NeverTipInstallOfficeAddin");
            InstallAddinBtn.Content = LangManager.GetStr("InstallAddin");
            SkipInstallAddinBtn.Content = LangManager.GetStr("SkipInstallAddin");
        }

        /// <summary>
        /// The "never" flag is written only when skipping with the box checked. App.OnStartup reads
        /// it before showing this dialog.
        /// </summary>
        private void SkipInstallAddinBtn_Click(object sender, RoutedEventArgs e)
        {
            if (NeverTipInstallOfficeAddinChk.IsChecked == true)
            {
                IniOp.WriteString("AppSetting", "NeverShowTipInstallOfficeAddin", "1");
            }
            this.Close();
        }

        /// <summary>
        /// Uses InvokeAsync so it can be called from the background install task as well as the UI
        /// thread.
        /// </summary>
        private void SetWorkStatus(bool isWorking)
        {
            this.Dispatcher.InvokeAsync(() =>
            {
                SkipInstallAddinBtn.IsEnabled = !isWorking;
                InstallAddinBtn.IsEnabled = !isWorking;
            });
        }

        private void InstallAddinBtn_Click(object sender, RoutedEventArgs e)
        {
            AppLogger.Information("install office addin");
            SetWorkStatus(true);
            var installAddinApp = Path.Combine(AppCtx.AppDir, "OfficeAddInstaller.exe");
            // Checked before starting the background work, so a missing installer just shows an
            // error and re-enables the buttons.
            if (!File.Exists(installAddinApp))
            {
                AppLogger.Error("install office addin failed, " + installAddinApp + " not found");
                MessageBox.Show(LangManager.GetStr("NotFoundAppItem", "OfficeAddInstaller.exe"),
                    LangManager.GetStr("NotFoundApp"), MessageBoxButton.OK, MessageBoxImage.Error);
                SetWorkStatus(false);
                return;
            }
            Task.Run(() =>
            {
                try
                {
                    // The installer result is not used. After a fixed 15-second wait, success is
                    // judged only by the registry check.
                    Common.RunApp(false, true, installAddinApp, "");
                    Thread.Sleep(15000);
                    var isInstalled = OfficeInfo.IsAddinInstalledFromReg("Excel");
                    if (isInstalled)
                    {
                        AppLogger.Information("install office addin success");
                        this.Dispatcher.InvokeAsync(() =>
                        {
                            MessageBox.Show(LangManager.GetStr("InstallSuccessItem","Office Addin"),LangManager.GetStr("InstallSuccessTitle"),MessageBoxButton.OK,MessageBoxImage.Information);
                            this.Close();
                        });
                    }
                    else
                    {
                        AppLogger.Error("install office addin failed");
                        this.Dispatcher.InvokeAsync(() =>
                        {
                            MessageBox.Show(LangManager.GetStr("InstallFailedItem", "OfficeAddInstaller.exe"),
                                LangManager.GetStr("InstallFailedTitle"), MessageBoxButton.OK,
                                MessageBoxImage.Error);
                        });
                        SetWorkStatus(false);
                    }
                }
                catch (Exception exception)
                {
                    AppLogger.Error(exception.StackTrace);
                    this.Dispatcher.InvokeAsync(() => MessageBox.Show(LangManager.GetStr("InstallFailedItem", "OfficeAddInstaller.exe"),
                        LangManager.GetStr("InstallFailedTitle"), MessageBoxButton.OK, MessageBoxImage.Error));
                }
                finally
                {
                    // Re-enables the buttons on every outcome, including after a failure path has
                    // already done so.
                    SetWorkStatus(false);
                }
            });
        }
    }
}
