/*
 * Holds the bindable state for scan results: one row object per detected item, a set of scan and
 * clean counters, and design-time objects filled with sample values. Each class derives from
 * MyNotifyPropertyChanged. Most of their properties compare the incoming value with the stored one
 * and raise PropertyChanged with the property's name only when the two differ, so a bound view
 * refreshes once per real change. WorkStepType names the steps of a scan-and-clean run.
 * DesignTimeViewModel and DesignTimeDataHelper build fixed sample objects in their constructors.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;

namespace LorvadexMain.MainUI
{
    /// <summary>
    /// Members take the values 0 to 4 in declaration order, as their trailing comments note, so an
    /// unset field of this type holds WorkStepIdle.
    /// </summary>
    public enum WorkStepType
    {
        WorkStepIdle,       // 0
        WorkStepScanning,   // 1
        WorkStepStandByClean,   // 2
        WorkStepCleaning,   // 3
        WorkStepScanCleanDone,   // 4
    }

    /// <summary>
    /// One row of the result list. DataType, VirusName, Action and ResultPathTitle store values
    /// without raising PropertyChanged, so a view sees a new value for them only when it reads the
    /// property again. The display properties below do notify.
    /// </summary>
    public class DetectedResultViewModel : MyNotifyPropertyChanged
    {
        private LorvadexMain.Utils.ScanResultDataType _dataType;
        /// <summary>
        /// 对象类型
        /// </summary>
        public LorvadexMain.Utils.ScanResultDataType DataType
        {
            get
            {
                return _dataType;
            }

            set
            {
                _dataType = value;
            }
        }
        private string _VirusName;
        /// <summary>
        /// 病毒名
        /// </summary>
        public string VirusName
        {
            get
            {
                return _VirusName;
            }

            set
            {
                _VirusName = value;
            }
        }

        /// <summary>
        /// The initializer equals the enum's default anyway, since Ignore is 0; Unknown (-1) is
        /// reached only by an explicit assignment.
        /// </summary>
        private LorvadexMain.Utils.DoActionType _action = LorvadexMain.Utils.DoActionType.Ignore;
        /// <summary>
        /// 处理方法
        /// </summary>
        public LorvadexMain.Utils.DoActionType Action
        {
            get
            {
                return _action;
            }

            set
            {
                // An equal value returns early, and a different value is stored without raising
                // any event, so this check only skips a redundant store.
                if (value == _action) return;

                _action = value;
            }
        }

        /// <summary>
        /// Collapsed by default, so a new row hides its check box until something sets Visible.
        /// </summary>
        private System.Windows.Visibility _CheckBoxVisible = System.Windows.Visibility.Collapsed;
        /// <summary>
        /// CheckBox 是否显示
        /// </summary>
        public System.Windows.Visibility CheckBoxVisible
        {
            get
            {
                return _CheckBoxVisible;
            }

            set
            {
                if (value == _CheckBoxVisible) return;

                _CheckBoxVisible = value;
                OnPropertyChanged("CheckBoxVisible");
            }
        }

        /// <summary>
        /// The backing store is a private auto-property rather than a plain field, which behaves
        /// the same for the compare-and-notify setter; rows start unchecked.
        /// </summary>
        private bool _RowIsChecked { get; set; } = false;
        /// <summary>
        /// 是否选中
        /// </summary>
        public bool RowIsChecked
        {
            get
            {
                return _RowIsChecked;
            }

            set
            {
                // Assigning the current state again raises nothing, so a pass that checks every
                // row notifies only the rows whose state flips.
                if (value == _RowIsChecked) return;

                _RowIsChecked = value;
                OnPropertyChanged("RowIsChecked");
            }
        }

        private string _actionText;

        /// <summary>
        /// 处理状态文本
        /// </summary>
        public string ActionText
        {
            get
            {
                return _actionText;
            }

            set
            {
                // Strings compare by value here, so an equal but separate string raises no event,
                // while null to empty counts as a change.
                if (value == _actionText) return;

                _actionText = value;
                OnPropertyChanged("ActionText");
            }
        }

        private string _Description;
        /// <summary>
        /// 处理说明
        /// </summary>
        public string Description
        {
            get
            {
                return _Description;
            }

            set
            {
                if (value == _Description) return;

                _Description = value;
                OnPropertyChanged("Description");
            }
        }

        /// <summary>
        /// No initializer, so the brush is null until the first assignment.
        /// </summary>
        private System.Windows.Media.Brush _DescriptionForeground { get; set; }

        /// <summary>
        /// 处理说明文字的颜色
        /// </summary>
        public System.Windows.Media.Brush DescriptionForeground
        {
            get
            {
                return _DescriptionForeground;
            }

            set
            {
                // Brush does not overload the equality operators, so this compares references: a
                // second brush object of the same colour still raises DescriptionForeground, while
                // assigning the same object again does not.
                if (value != _DescriptionForeground)
                {
                    _DescriptionForeground = value;
                    OnPropertyChanged("DescriptionForeground");
                }
            }
        }

        /// <summary>
        /// Set through an object initializer, as DesignTimeDataHelper does, and raises no change
        /// event if reassigned later.
        /// </summary>
        public string ResultPathTitle { get; set; }
    }

    /// <summary>
    /// Counters for one scan-and-clean pass, all starting at 0; each setter notifies only when its
    /// count actually changes.
    /// </summary>
    public class ScanCleanCounterViewModel : MyNotifyPropertyChanged
    {
        private int _TotalCount { get; set; }

        /// <summary>
        /// 扫描总数
        /// </summary>
        public int TotalCount
        {
            get { return _TotalCount; }
            set
            {
                if (value != _TotalCount)
                {
                    _TotalCount = value;
                    OnPropertyChanged("TotalCount");
                }
            }
        }

        private int _VirusCount { get; set; }

        /// <summary>
        /// 风险文件总数
        /// </summary>
        public int VirusCount
        {
            get { return _VirusCount; }
            set
            {
                if (value != _VirusCount)
                {
                    _VirusCount = value;
                    OnPropertyChanged("VirusCount");
                }
            }
        }

        private int _CleanedCount { get; set; }

        /// <summary>
        /// 成功清除风险数
        /// </summary>
        public int CleanedCount
        {
            get { return _CleanedCount; }
            set
            {
                if (value != _CleanedCount)
                {
                    _CleanedCount = value;
                    OnPropertyChanged("CleanedCount");
                }
            }
        }

        private int _EncryptedCount { get; set; }
        /// <summary>
        /// 加密文件数
        /// </summary>
        public int EncryptedCount
        {
            get { return _EncryptedCount; }
            set
            {
                if (value != _EncryptedCount)
                {
                    _EncryptedCount = value;
                    OnPropertyChanged("EncryptedCount");
                }
            }
        }

        private int _CleanFailedCount { get; set; }
        /// <summary>
        /// 清除失败数
        /// </summary>
        public int CleanFailedCount
        {
            get { return _CleanFailedCount; }
            set
            {
                if (value != _CleanFailedCount)
                {
                    _CleanFailedCount = value;
                    OnPropertyChanged("CleanFailedCount");
                }
            }
        }

        private int _BadDocFileCount { get; set; }
        /// <summary>
        /// 损坏文件数
        /// </summary>
        public int BadDocFileCount
        {
            get { return _BadDocFileCount; }
            set
            {
                if (value != _BadDocFileCount)
                {
                    _BadDocFileCount = value;
                    OnPropertyChanged("BadDocFileCount");
                }
            }
        }

        /// <summary>
        /// 清空所有
        /// </summary>
        public void Clear()
        {
            // Resets each counter through its setter, so only counters that were non-zero raise
            // PropertyChanged; after a run with TotalCount 10 and every other count 0, exactly one
            // event fires.
            TotalCount = 0;
            VirusCount = 0;
            CleanedCount = 0;
            EncryptedCount = 0;
            CleanFailedCount= 0;
            BadDocFileCount = 0;
        }
    }

    /// <summary>
    /// Shares the property names ScanCleanWorkStep, ActivePageIdx and ScanCleanCounterVM with
    /// AppViewModels, so a binding path written against one resolves on the other. Its defaults
    /// select the scan-clean page in the scanning step, not the zero values Home and WorkStepIdle.
    /// </summary>
    public class DesignTimeViewModel: MyNotifyPropertyChanged
    {
        /// <summary>
        /// 工作步骤
        /// </summary>
        private WorkStepType _ScanCleanWorkStep { get; set; } = WorkStepType.WorkStepScanning;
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

        private SwitchPagesIdx _ActivePageIdx { get; set; } = SwitchPagesIdx.ScanClean;

        public SwitchPagesIdx ActivePageIdx
        {
            get { return _ActivePageIdx; }
            set
            {
                if (value != _ActivePageIdx)
                {
                    _ActivePageIdx = value;
                    OnPropertyChanged("ActivePageIdx");
                }
            }
        }

        public ScanCleanCounterViewModel ScanCleanCounterVM { get; set; }

        public DesignTimeViewModel()
        {
            // The initializer runs every counter setter before anything can subscribe, so the
            // events it raises reach no handler.
            ScanCleanCounterVM = new ScanCleanCounterViewModel
            {
                TotalCount = 10,
                VirusCount = 1,
                CleanedCount = 2,
                EncryptedCount = 3,
                CleanFailedCount = 4,
                BadDocFileCount = 5
            };
        }
    }

    /// <summary>
    /// Exposes a one-row sample list for design-time binding; it is a plain List, so adding or
    /// removing rows later raises no collection change event.
    /// </summary>
    public class DesignTimeDataHelper
    {
        public List<DetectedResultViewModel> DataSamples { get; set; }

        public DesignTimeDataHelper()
        {
            DataSamples = new List<DetectedResultViewModel>
            {
                new DetectedResultViewModel
                {
                    // The sample row sets every display property except CheckBoxVisible, which
                    // keeps its Collapsed default, and uses a red description brush with DataType
                    // Virus.
                    RowIsChecked = false,
                    Action = LorvadexMain.Utils.DoActionType.Ignore,
                    ActionText = "加密的大文件",
                    Description = "virus name",
                    DescriptionForeground = Brushes.Red,
                    VirusName = "virus name",
                    ResultPathTitle = "path",
                    DataType = Utils.ScanResultDataType.Virus
                },
            };
        }
    }
}
