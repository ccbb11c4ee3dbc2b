/*
 * A fixed-size topmost window that shows a QR code of the server host above a line of colored text
 * and a detail area, all filled in by SetContent.
 */
using System.Drawing;
using System.Windows.Forms;

namespace AlbeDor.UIForms
{
    /// <summary>
    /// 联系我们窗口：官网二维码、提示文字与详细信息
    /// </summary>
    public class FrmAbout : Form
    {
        private readonly PictureBox QRCodeBox = new PictureBox { Dock = DockStyle.Top, Height = 180, SizeMode = PictureBoxSizeMode.Zoom };
        private readonly Label LabelText = new Label { Dock = DockStyle.Top, Height = 40, TextAlign = ContentAlignment.MiddleCenter };
        private readonly Label LabelDetail = new Label { Dock = DockStyle.Fill, TextAlign = ContentAlignment.TopCenter };

        public FrmAbout(string webServerHost, IniOperations iniOp)
        {
            Size = new Size(380, 320);
            TopMost = true;
            // MakeQRCodeImage returns null on failure, which leaves the box empty.
            QRCodeBox.Image = Common.MakeQRCodeImage(webServerHost);
            // Docking lays out the last added control first. Adding the fill label before the top
            // strips keeps the QR code at the top and the detail at the bottom.
            Controls.Add(LabelDetail);
            Controls.Add(LabelText);
            Controls.Add(QRCodeBox);
        }

        public void SetContent(string title, string text, Color textColor, string detail)
        {
            Text = title;
            LabelText.Text = text;
            LabelText.ForeColor = textColor;
            LabelDetail.Text = detail;
        }
    }
}
