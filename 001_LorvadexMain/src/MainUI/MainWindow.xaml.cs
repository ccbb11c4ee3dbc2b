using System.Windows;
using AlbeDor;

namespace LorvadexMain.MainUI
{
    /// <summary>
    /// 主窗口
    /// </summary>
    public partial class MainWindow : Window
    {
        private readonly BaseAppContext LorvadexAppCtx;
        private readonly ArgsParser.ArgsParser ArgsMgr;
        private readonly ServiceBaseInfo ServiceInfo;
        private readonly AppViewModels ViewModels = new AppViewModels();

        public MainWindow(BaseAppContext appCtx, ArgsParser.ArgsParser argsMgr, ServiceBaseInfo serviceBaseInfo)
        {
            InitializeComponent();
            LorvadexAppCtx = appCtx;
            ArgsMgr = argsMgr;
            ServiceInfo = serviceBaseInfo;
        }

        public void InitComponents()
        {
            DataContext = ViewModels;
            ViewModels.AppVer = LorvadexAppCtx.AppVer;
            ViewModels.OfficialWebsite = LorvadexAppCtx.WebServerHost;
            ViewModels.IsProtecting = ServiceInfo.RpcScanCleanClient?.IsConnected == true;
            var regInfo = ServiceInfo.RegisterInfo;
            ViewModels.RegisterPageVM.IsRegistered = regInfo?.IsRegistered == true;
            ViewModels.RegisterPageVM.MachineId = LorvadexAppCtx.MachineIDHash;
            ViewModels.RegisterPageVM.UserName = regInfo?.UserName;
            ViewModels.RegisterPageVM.PhoneNum = regInfo?.PhoneNum;
            ViewModels.RegisterPageVM.ExpiredDate = regInfo?.ExpiredDate;
            if (!ServiceInfo.IsNetworkAvailable)
                ViewModels.RegisterPageVM.UnregPageIdx = UnRegPageIdx.OffLine;
        }
    }
}
