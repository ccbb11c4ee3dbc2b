/*
 * Read-only dialog that shows a title, a caption and a block of item text.
 */
using System.Windows;

namespace LorvadexMain
{
    public partial class FrmResultItemsDetails : Window
    {
        public FrmResultItemsDetails(string frmTitle, string tipText, string text)
        {
            InitializeComponent();
            Title = frmTitle;
            TitleLabel.Text = tipText;
            ItemsListMemo.Text = text;

        }
    }
}
