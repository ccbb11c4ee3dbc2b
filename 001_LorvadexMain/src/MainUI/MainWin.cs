/*
 * Declares the page and state enums the main window switches between, plus the view-model tree it
 * binds to. AppViewModels is the root. Its constructor creates one counter view model, one
 * registration-page view model and one plugin-page view model, and its own properties carry
 * home-page status, plugin panel states, and the current scan-and-clean step and path.
 * RegisterPageViewModel and SettingPageViewModel hold registration details and setting switches.
 * Every property with a private backing member, except OfficialWebsite, stores into that member
 * and raises PropertyChanged with its own name only when the value changes.
 */
using AlbeDor;
using LorvadexMain.Utils;
using System.Windows;

namespace LorvadexMain.MainUI
{ 
    /// <summary>
    /// 切换页面
    /// </summary>
    public enum SwitchPagesIdx
    {
        /// <summary>
        /// Values run 0 to 5 in declaration order, and Home is 0, so a fresh AppViewModels starts
        /// on Home until ActivePageIdx is set.
        /// </summary>
        Home,         // 主页
        ScanClean,  // 检测清除页
        GuardPlugin,  // 办公防护插件页
        Setting,  //  设置页
        Register,    // 注册
        ContactUs   // 联系我们
    }

    /// <summary>
    /// 未注册页面
    /// </summary>
    public enum UnRegPageIdx
    {
        /// <summary>
        /// None is 0 and is also the initial UnregPageIdx of RegisterPageViewModel.
        /// </summary>
        None,
        OffLine,
    }

    public enum ScanSourceID
    {
        /// <summary>
        /// None is 0 and numbering jumps to 2 for FullScan, so 1 has no name; a value of 1 cast to
        /// this type matches no member, and Enum.IsDefined reports false for it.
        /// </summary>
        None,
        FullScan = 2, 
        FastScan = 3,
        CustomScan = 4,
        RightMenuScan = 5,
        LastUnprocessedScan = 6,
    }
    
    /// <summary>
    /// Three states valued 0 to 2; Disabled is 0 and is the initial state of both plugin panel
    /// properties in AppViewModels.
    /// </summary>
    public enum PluginButtonState
    {
        Disabled, // 禁用
        EnabledDisconnected, //  启用但是未连接
        Enabled, // 启用并且已经连接
    }

    /// <summary>
    /// UI
    /// </summary>
    public class AppViewModels : MyNotifyPropertyChanged
    {
        #region 主页

        /// <summary>
        /// Backing members here are private auto-properties; a new instance is not protecting, and
        /// all its texts are null until assigned.
        /// </summary>
        private bool _IsProtecting { get; set; } = false;
        private string _ProtectStateText { get; set; }
        private string _AppVer { get; set; }
        private string _OfficialWebsite { get; set; }
        /// <summary>
        /// App版本
        /// </summary>
        public string AppVer
        {
            get { return _AppVer; }
            set
            {
                // Strings compare by value, so reassigning the same version text raises no AppVer
                // event.
                if (_AppVer != value)
                {
                    _AppVer = value;
                    OnPropertyChanged("AppVer");
                }
            }
        }

        /// <summary>
        /// 官方链接
        /// </summary>
        public string OfficialWebsite
        {
            get { return _OfficialWebsite; }
            set
            {
                // A changed value is stored, but no PropertyChanged is raised, so a view bound to
                // OfficialWebsite keeps the value it read first until it reads the property again.
                if (_OfficialWebsite != value)
                {
                    _OfficialWebsite = value;
                }
            }
        }
        /// <summary>
        /// No initializer, so the active page starts at Home, the enum's 0 value, whereas
        /// DesignTimeViewModel starts at ScanClean.
        /// </summary>
        private SwitchPagesIdx _ActivePageIdx { get; set; }
        /// <summary>
        /// 切换页
        /// </summary>
        public SwitchPagesIdx ActivePageIdx
        {
            get { return _ActivePageIdx; }
            set
            {
                // Selecting the current page again raises nothing, so a handler on ActivePageIdx
                // sees only real switches: Home to Setting fires, Setting to Setting does not.
                if (value != _ActivePageIdx)
                {
                    _ActivePageIdx = value;
                    OnPropertyChanged("ActivePageIdx");
                }
            }
        }

        /// <summary>
        /// 是否正在防护
        /// </summary>
        public bool IsProtecting
        {
            get { return _IsProtecting; }
            set
            {
                if (_IsProtecting != value)
                {
                    _IsProtecting = value;
                    OnPropertyChanged("IsProtecting");
                }
            }
        }

        /// <summary>
        /// 防护状态
        /// </summary>
        public string ProtectStateText
        {
            get { return _ProtectStateText; }
            set
            {
                if (value != _ProtectStateText)
                {
                    _ProtectStateText = value;
                    OnPropertyChanged("ProtectStateText");
                }
            }
        }

        /// <summary>
        /// 插件云查按钮/其他按钮禁用和启用
        /// </summary>
        private PluginButtonState _PluginCloudScanPanelState { get; set; } = PluginButtonState.Disabled;
        /// <summary>
        /// Starts Disabled. The tooltip below is a separate property, so changing this state leaves
        /// the tooltip text as it was; the two are set independently.
        /// </summary>
        public PluginButtonState PluginCloudScanPanelState
        {
            get { return _PluginCloudScanPanelState; }
            set
            {
                if (value != _PluginCloudScanPanelState)
                {
                    _PluginCloudScanPanelState = value;
                    OnPropertyChanged("PluginCloudScanPanelState");
                }
            }
        }

        /// <summary>
        /// 插件云查/其他禁用可启用按钮的提示
        /// </summary>
        private string _PluginCloudScanPanelStateToolTip { get; set; }
        public string PluginCloudScanPanelStateToolTip
        {
            get { return _PluginCloudScanPanelStateToolTip; }
            set
            {
                // String comparison by value, so setting the same tooltip text twice raises one
                // event at most.
                if (value != _PluginCloudScanPanelStateToolTip)
                {
                    _PluginCloudScanPanelStateToolTip = value;
                    OnPropertyChanged("PluginCloudScanPanelStateToolTip");
                }
            }
        }


        /// <summary>
        /// Follows the cloud-scan panel pair: an independent state starting at Disabled, with its
        /// own tooltip property below that does not change with it.
        /// </summary>
        private PluginButtonState _PluginOfficeGuardPanelState { get; set; } = PluginButtonState.Disabled;
        /// <summary>
        /// 办公插件
        /// </summary>
        public PluginButtonState PluginOfficeGuardPanelState
        {
            get { return _PluginOfficeGuardPanelState; }
            set
            {
                if (value != _PluginOfficeGuardPanelState)
                {
                    _PluginOfficeGuardPanelState = value;
                    OnPropertyChanged("PluginOfficeGuardPanelState");
                }
            }
        }
        private string _PluginOfficeGuardPanelStateToolTip { get; set; }
        /// <summary>
        /// 办公插件禁用可启用按钮的提示
        /// </summary>
        public string PluginOfficeGuardPanelStateToolTip
        {
            get { return _PluginOfficeGuardPanelStateToolTip; }
            set
            {
                if (value != _PluginOfficeGuardPanelStateToolTip)
                {
                    _PluginOfficeGuardPanelStateToolTip = value;
                    OnPropertyChanged("PluginOfficeGuardPanelStateToolTip");
                }
            }
        }


        private string _CheckUpdateText { get; set; }
        /// <summary>
        /// 检测版本最新版
        /// </summary>
        public string CheckUpdateText
        {
            get { return _CheckUpdateText; }
            set
            {
                // A null-to-text or text-to-null change counts as a change and raises
                // CheckUpdateText; equal strings do not.
                if (value != _CheckUpdateText)
                {
                    _CheckUpdateText = value;
                    OnPropertyChanged("CheckUpdateText");
                }
            }
        }

        private System.Windows.Media.Brush _CheckUpdateForeground { get; set; }
        /// <summary>
        /// CheckUpdateText 前景字符串颜色
        /// </summary>
        public System.Windows.Media.Brush CheckUpdateForeground
        {
            get { return _CheckUpdateForeground; }
            set
            {
                // Brushes compare by reference here, so a new brush object of the same colour
                // still raises CheckUpdateForeground, while reassigning the same object does not.
                if (value != _CheckUpdateForeground)
                {
                    _CheckUpdateForeground = value;
                    OnPropertyChanged("CheckUpdateForeground");
                }
            }
        }
        #endregion

        #region 扫描清除页面

        /// <summary>
        /// No initializer, so the step starts at WorkStepIdle, the enum's 0 value.
        /// </summary>
        private WorkStepType _ScanCleanWorkStep { get; set; }
        /// <summary>
        /// 工作步骤
        /// </summary>
        public WorkStepType ScanCleanWorkStep
        {
            get { return _ScanCleanWorkStep; }
            set
            {
                if (value != _ScanCleanWorkStep)
                {
                    _ScanCleanWorkStep = value;
                    OnPropertyChanged("ScanCleanWorkStep");
                }
            }
        }

        private string _CurrentProcessPath { get; set; }

        /// <summary>
        /// 当前处理的完整路径
        /// </summary>
        public string CurrentProcessPath
        {
            get { return _CurrentProcessPath; }
            set
            {
                // Compared by string value, so reporting the same path twice in a row raises only
                // one CurrentProcessPath event.
                if (value != _CurrentProcessPath)
                {
                    _CurrentProcessPath = value;
                    OnPropertyChanged("CurrentProcessPath");
                }
            }
        }

        private string _ProcessStatusText { get; set; }

        /// <summary>
        /// 扫描清除进度文本
        /// </summary>
        public string ProcessStatusText
        {
            get { return _ProcessStatusText; }
            set
            {
                if (value != _ProcessStatusText)
                {
                    _ProcessStatusText = value;
                    OnPropertyChanged("ProcessStatusText");
                }
            }
        }

        /// <summary>
        /// Replacing the counter object itself raises no notification; only the counters inside it
        /// notify on their own.
        /// </summary>
        public ScanCleanCounterViewModel ScanCleanCounterVM { get; set; }
        #endregion

        #region  注册 页面
        public RegisterPageViewModel RegisterPageVM { get; set; }
        #endregion

        #region 办公防护插件 页面

        public GuardPluginPageViewModel GuardPluginPageVM { get; set; }
        #endregion


        /// <summary>
        /// Creates the child view models up front, so binding paths through ScanCleanCounterVM,
        /// RegisterPageVM and GuardPluginPageVM do not start at null right after construction;
        /// their setters are public and a swap raises no event.
        /// </summary>
        public AppViewModels()
        {
            ScanCleanCounterVM = new ScanCleanCounterViewModel();
            RegisterPageVM = new RegisterPageViewModel();
            GuardPluginPageVM = new GuardPluginPageViewModel();
        }
    }

    /// <summary>
    /// 注册标签页
    /// </summary>
    public class RegisterPageViewModel:MyNotifyPropertyChanged
    {
        
        /// <summary>
        /// Starts false, with UnregPageIdx at None, so a fresh instance reports not registered and
        /// no sub-page chosen.
        /// </summary>
        private bool _IsRegistered{ get; set; } = false;
        /// <summary>
        /// 是否已经申请注册
        /// </summary>
        public bool IsRegistered
        {
            get { return _IsRegistered; }
            set
            {
                if (_IsRegistered != value)
                {
                    _IsRegistered = value;
                    OnPropertyChanged("IsRegistered");
                }
            }
        }

        private UnRegPageIdx _UnregPageIdx { get; set; } = UnRegPageIdx.None;

        /// <summary>
        /// 未申请注册页面
        /// </summary>
        public UnRegPageIdx UnregPageIdx
        {
            get { return _UnregPageIdx; }
            set
            {
                // Enum values compare directly, so reselecting the current sub-page raises
                // nothing.
                if (_UnregPageIdx != value)
                {
                    _UnregPageIdx = value;
                    OnPropertyChanged("UnregPageIdx");
                }
            }
        }

        /// <summary>
        /// Registration details are held as strings exactly as assigned; nothing here validates or
        /// formats them.
        /// </summary>
        private string _MachineId { get; set; }

        /// <summary>
        /// 机器码
        /// </summary>
        public string MachineId
        {
            get { return _MachineId; }
            set
            {
                if (_MachineId != value)
                {
                    _MachineId = value;
                    OnPropertyChanged("MachineId");
                }
            }
        }

        private string _UserName { get; set; }

        /// <summary>
        /// 用户账号
        /// </summary>
        public string UserName
        {
            get { return _UserName; }
            set
            {
                if (_UserName != value)
                {
                    _UserName = value;
                    OnPropertyChanged("UserName");
                }
            }
        }

        private string _PhoneNum { get; set; }

        /// <summary>
        /// 绑定手机号
        /// </summary>
        public string PhoneNum
        {
            get { return _PhoneNum; }
            set
            {
                if (_PhoneNum != value)
                {
                    _PhoneNum = value;
                    OnPropertyChanged("PhoneNum");
                }
            }
        }

        /// <summary>
        /// Kept as text, not a date, so no parsing happens here and any string is accepted and
        /// shown as given.
        /// </summary>
        private string _ExpiredDate { get; set; }
        /// <summary>
        /// 到期时间
        /// </summary>
        public string ExpiredDate
        {
            get { return _ExpiredDate; }
            set
            {
                if (_ExpiredDate != value)
                {
                    _ExpiredDate = value;
                    OnPropertyChanged("ExpiredDate");
                }
            }
        }

        private string _AuthLimit { get; set; }

        /// <summary>
        /// 授权权限
        /// </summary>
        public string AuthLimit
        {
            get { return _AuthLimit; }
            set
            {
                if (_AuthLimit != value)
                {
                    _AuthLimit = value;
                    OnPropertyChanged("AuthLimit");
                }
            }
        }

        /// <summary>
        /// Stored as a plain string; nothing here checks that it forms a usable link before a view
        /// reads it.
        /// </summary>
        private string _ManualRegisterUrl { get; set; }

        /// <summary>
        /// 手动申请链接
        /// </summary>
        public string ManualRegisterUrl
        {
            get { return _ManualRegisterUrl; }
            set
            {
                if (_ManualRegisterUrl != value)
                {
                    _ManualRegisterUrl = value;
                    OnPropertyChanged("ManualRegisterUrl");
                }
            }
        }
    }

    /// <summary>
    /// 设置页面
    /// </summary>
    public class SettingPageViewModel:MyNotifyPropertyChanged
    {
        //右键菜单扫描
        private bool _RightMenuScan { get; set; } = false;
        /// <summary>
        /// 右键菜单扫描
        /// </summary>
        public bool RightMenuScan
        {
            get { return _RightMenuScan; }
            set
            {
                // Like every switch in this class, a bool starting false that raises its change
                // event only when flipped, so toggling on and then off raises two events.
                if (_RightMenuScan != value)
                {
                    _RightMenuScan = value;
                    OnPropertyChanged("RightMenuScan");
                }
            }
        }

        //云查杀
        private bool _CloudScan { get; set; } = false;
        /// <summary>
        /// 云查杀
        /// </summary>
        public bool CloudScan
        {
            get { return _CloudScan; }
            set
            {
                if (_CloudScan != value)
                {
                    _CloudScan = value;
                    OnPropertyChanged("CloudScan");
                }
            }
        }

        //开机自动启动
        private bool _AutoStartOnSystemStartup { get; set; } = false;
        /// <summary>
        /// 开机自动启动
        /// </summary>
        public bool AutoStartOnSystemStartup
        {
            get { return _AutoStartOnSystemStartup; }
            set
            {
                if (_AutoStartOnSystemStartup != value)
                {
                    _AutoStartOnSystemStartup = value;
                    OnPropertyChanged("AutoStartOnSystemStartup");
                }
            }
        }

        // 插件页面
        // office 安全与防护“办公防护插件”设置
        // 实时监控(插件开启)
        private bool _OfficeGuardAddin { get; set; } = false;
        /// <summary>
        /// office 安全与防护“办公防护插件”设置(插件开启)
        /// </summary>
        public bool OfficeGuardAddin
        {
            get { return _OfficeGuardAddin; }
            set
            {
                if (_OfficeGuardAddin != value)
                {
                    _OfficeGuardAddin = value;
                    OnPropertyChanged("OfficeGuardAddin");
                }
            }
        }

        // 高级设置
        /// <summary>
        /// 高级设置->发现可疑文件(启发式查杀)
        /// </summary>
        private bool _HeuristicScan { get; set; } = false;
        /// <summary>
        /// The summary above the private backing member describes this property; it starts false.
        /// </summary>
        public bool HeuristicScan
        {
            get { return _HeuristicScan; }
            set
            {
                if (_HeuristicScan != value)
                {
                    _HeuristicScan = value;
                    OnPropertyChanged("HeuristicScan");
                }
            }
        }

        /// <summary>
        /// 高级设置->文件云查||反馈未知文件(如果开启)
        /// </summary>
        private bool _Cloudfeedback { get; set; } = false;
        /// <summary>
        /// Its casing differs from CloudScan; the event carries the exact string Cloudfeedback,
        /// which a binding path must match letter for letter.
        /// </summary>
        public bool Cloudfeedback
        {
            get { return _Cloudfeedback; }
            set
            {
                if (_Cloudfeedback != value)
                {
                    _Cloudfeedback = value;
                    OnPropertyChanged("Cloudfeedback");
                }
            }
        }
        //扫描后自动处理风险
        private bool _AutoCleanAfterScanDesc { get; set; } = false;
        /// <summary>
        /// 扫描后自动处理风险
        /// </summary>
        public bool AutoCleanAfterScanDesc
        {
            get { return _AutoCleanAfterScanDesc; }
            set
            {
                if (_AutoCleanAfterScanDesc != value)
                {
                    _AutoCleanAfterScanDesc = value;
                    OnPropertyChanged("AutoCleanAfterScanDesc");
                }
            }
        }

        //定时扫描清除
        private bool _TimerScanClean { get; set; } = false;
        /// <summary>
        /// 定时扫描清除
        /// </summary>
        public bool TimerScanClean
        {
            get { return _TimerScanClean; }
            set
            {
                if (_TimerScanClean != value)
                {
                    _TimerScanClean = value;
                    OnPropertyChanged("TimerScanClean");
                }
            }
        }

        /// <summary>
        /// Stored independently of TimerScanClean, so an hour value is kept while the timer switch
        /// is off; the setter accepts any int without a range check.
        /// </summary>
        private int _TimerScanCleanHour { get; set; } = 0;
        /// <summary>
        /// 定时扫描清除小时
        /// </summary>
        public int TimerScanCleanHour
        {
            get { return _TimerScanCleanHour; }
            set
            {
                if (_TimerScanCleanHour != value)
                {
                    _TimerScanCleanHour = value;
                    OnPropertyChanged("TimerScanCleanHour");
                }
            }
        }

        //扫描损坏文件
        private bool _ScanShowBadFile { get; set; } = false;
        /// <summary>
        /// 扫描损坏文件
        /// </summary>
        public bool ScanShowBadFile
        {
            get { return _ScanShowBadFile; }
            set
            {
                // Starts false, and the event fires only when the switch actually changes.
                if (_ScanShowBadFile != value)
                {
                    _ScanShowBadFile = value;
                    OnPropertyChanged("ScanShowBadFile");
                }
            }
        }

        //扫描可疑文件
        private bool _ScanSpecialFiles { get; set; } = false;
        /// <summary>
        /// 扫描可疑文件
        /// </summary>
        public bool ScanSpecialFiles
        {
            get { return _ScanSpecialFiles; }
            set
            {
                // Same compare-then-notify setter as the other switches; the event name matches
                // the property name exactly.
                if (_ScanSpecialFiles != value)
                {
                    _ScanSpecialFiles = value;
                    OnPropertyChanged("ScanSpecialFiles");
                }
            }
        }
    }
}
