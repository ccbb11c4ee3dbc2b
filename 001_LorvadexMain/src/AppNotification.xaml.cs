/*
 * Notification panel that shows a given title and message text.
 */
using System.Windows.Controls;
namespace LorvadexMain
{
    public partial class AppNotification : Border
    {
        public AppNotification(string notiText, string title)
        {
            InitializeComponent();
            TitleTxB.Text = title;
            TextTxB.Text = notiText;
        }
    }
}
