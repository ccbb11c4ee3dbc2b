/*
 * A centred topmost reminder window with a title and two text lines that can close itself after a
 * delay.
 */
using System.Drawing;
using System.Windows.Forms;

namespace AlbeDor.UIForms
{
    /// <summary>
    /// 注册提醒窗口：标题与两行提示，可在指定毫秒后自动关闭
    /// </summary>
    public class FrmUnRegister : Form
    {
        private readonly Label LabelLine1 = new Label { Dock = DockStyle.Top, Height = 40, TextAlign = ContentAlignment.MiddleCenter };
        private readonly Label LabelLine2 = new Label { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter };
        private readonly Timer CloseTimer = new Timer();

        public FrmUnRegister()
        {
            Size = new Size(360, 160);
            StartPosition = FormStartPosition.CenterScreen;
            TopMost = true;
            // The fill label is added first so that the top label docks above it.
            Controls.Add(LabelLine2);
            Controls.Add(LabelLine1);
            // Stopping the timer first makes it fire only once. The Windows Forms timer ticks on
            // the UI thread, so Close runs there.
            CloseTimer.Tick += (s, e) => { CloseTimer.Stop(); Close(); };
        }

        public void SetContent(string title, string line1, string line2, bool autoClose, int closeAfterMs)
        {
            Text = title;
            LabelLine1.Text = line1;
            LabelLine2.Text = line2;
            // A zero or negative delay leaves the form open, since Interval must be positive.
            if (autoClose && closeAfterMs > 0)
            {
                CloseTimer.Interval = closeAfterMs;
                CloseTimer.Start();
            }
        }
    }
}
