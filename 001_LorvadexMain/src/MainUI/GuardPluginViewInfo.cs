/*
 * Describes one guard plugin as a row item for the UI, implementing INotifyPropertyChanged
 * directly. The state, colour, auto-run, running, button-visibility, sync-time and background
 * properties raise PropertyChanged when they change. Name, icon, description and auto-run text are
 * plain auto-properties. Their setters go through the shared OnPropertyChanged helper, which
 * reports the calling property's name.
 */
using RpcProto;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace LorvadexMain.MainUI
{
    public class GuardPluginViewInfo : INotifyPropertyChanged
    {
        // 定义事件
        public event PropertyChangedEventHandler PropertyChanged;

        public PLUGINITEMCONTENT PluginItemContent { get; set; }

        /// <summary>
        /// Plain auto-properties such as this one, IconImg, GuardAutoRunText and Description raise
        /// no PropertyChanged, so a change made after binding does not reach the UI.
        /// </summary>
        public string PluginName { get; set; }

        public BitmapImage IconImg { get; set; }

        private string _stateText;
        public string StateText
        {
            get => _stateText;
            set
            {
                // String == compares by value, so setting identical text twice raises only one
                // notification.
                if (value == _stateText) return;
                _stateText = value;
                OnPropertyChanged();
            }
        }
        private Brush _stateTextColor;

        public Brush StateTextColor
        {
            get => _stateTextColor;
            set
            {
                // Brushes are compared by reference, so an equal-looking but distinct Brush
                // instance still notifies.
                if (value == _stateTextColor) return;
                _stateTextColor = value;
                OnPropertyChanged();
            }
        }

        public string GuardAutoRunText { get; set; }

        private bool _AutoRun;
        public bool IsAutoRun
        {
            get => _AutoRun;
            set
            {
                // The notification carries "IsAutoRun", the property name, not the backing field's
                // name.
                if (value == _AutoRun) return;
                _AutoRun = value;

                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Although named as a visibility, this is a bool, unlike ActionBtnVisibility, which holds
        /// a Visibility value.
        /// </summary>
        private bool _AutoRunSwitchVisibility { get; set; }

        public bool AutoRunSwitchVisibility
        {
            get => _AutoRunSwitchVisibility;
            set
            {
                if(_AutoRunSwitchVisibility != value)
                {
                    _AutoRunSwitchVisibility = value;
                    OnPropertyChanged();
                }
            }
        }

        private bool _IsRunning;
        /// <summary>
        /// Bindings must use this exact spelling "IsRunning", since CallerMemberName reports the
        /// property name, not the field _IsRunning.
        /// </summary>
        public bool IsRunning
        {
            get => _IsRunning;
            set
            {
                if (value == _IsRunning) return;
                _IsRunning = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The default Visibility value is Visible, so the action button shows until the value is
        /// set otherwise.
        /// </summary>
        private Visibility _ActionBtnVisibility;
        public Visibility ActionBtnVisibility
        {
            get => _ActionBtnVisibility;
            set
            {
                if (value == _ActionBtnVisibility) return;
                _ActionBtnVisibility = value;
                OnPropertyChanged();
            }
        }

        public string Description { get; set; }

        private string _LastSyncTime;
        public string LastSyncTime
        {
            get => _LastSyncTime;
            set
            {
                if (value == _LastSyncTime) return;
                _LastSyncTime = value;
                OnPropertyChanged();
            }
        }


        private Brush _Background { get; set; }

        public Brush Background
        {
            get => _Background;
            set
            {
                if(_Background != value)
                {
                    _Background = value;
                    OnPropertyChanged();
                }
            }
        }

        // 辅助方法，用于引发PropertyChanged事件
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // With no subscribers the null-conditional call does nothing. CallerMemberName fills
            // in the invoking property's name when the caller passes none.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

    }
}
