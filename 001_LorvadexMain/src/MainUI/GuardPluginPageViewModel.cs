/*
 * Holds the bindable state of the guard-plugin page: whether a service is installed, plus a header
 * tip text and its brush. Each setter writes its private backing property. It calls the inherited
 * OnPropertyChanged only when the value differs, so assigning the same value again raises no
 * notification.
 */
using System.Windows.Media;

namespace LorvadexMain.MainUI
{
    public class GuardPluginPageViewModel : MyNotifyPropertyChanged
    {
        /// <summary>
        /// Starts false, so bindings read "not installed" until a value is assigned.
        /// </summary>
        private bool _ServiceInstalled { get; set; }= false;

        public bool ServiceInstalled
        {
            get => _ServiceInstalled;
            set
            {
                if(_ServiceInstalled != value)
                {
                    _ServiceInstalled = value;
                    OnPropertyChanged();
                }
            }
        }


        private string _GuardPluginsHeaderTip { get; set; }

        public string GuardPluginsHeaderTip
        {
            get => _GuardPluginsHeaderTip;
            set
            {
                if(_GuardPluginsHeaderTip != value)
                {
                    _GuardPluginsHeaderTip = value;
                    OnPropertyChanged();
                }
            }
        }

        private Brush _GuardPluginsHeaderTipColor { get; set; }

        public Brush GuardPluginsHeaderTipColor
        {
            get => _GuardPluginsHeaderTipColor;
            set
            {
                // Brush does not overload !=, so this compares references, and a new brush of the
                // same colour still raises a change.
                if(_GuardPluginsHeaderTipColor != value)
                {
                    _GuardPluginsHeaderTipColor = value;
                    OnPropertyChanged();
                }
            }
        }
    }
}
