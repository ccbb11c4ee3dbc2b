using System.ComponentModel;

namespace LorvadexMain.MainUI
{
    /// <summary>
    /// 属性变更通知基类
    /// </summary>
    public class MyNotifyPropertyChanged : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Callers pass the property name as a literal string, so renaming a property without
        /// updating its string silently breaks the binding.
        /// </summary>
        public void OnPropertyChanged(string propertyName)
        {
            // Null-conditional invoke makes raising before any binding attaches a no-op.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
