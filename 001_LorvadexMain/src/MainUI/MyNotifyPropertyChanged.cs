using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace LorvadexMain.MainUI
{
    /// <summary>
    /// 属性变更通知基类
    /// </summary>
    public class MyNotifyPropertyChanged : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Callers pass the property name as a literal string, or leave it out inside a property's
        /// setter, where the compiler supplies that property's name.
        /// </summary>
        public void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // Null-conditional invoke makes raising before any binding attaches a no-op.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
