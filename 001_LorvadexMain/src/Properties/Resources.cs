/*
 * Supplies image resources; each read of reg_unreg_vs_cn builds a new 400×240 bitmap.
 */
using System.Drawing;

namespace LorvadexMain.Properties
{
    /// <summary>
    /// 程序图片资源（缺失的原图以空白占位图代替）
    /// </summary>
    internal static class Resources
    {
        internal static Bitmap reg_unreg_vs_cn => new Bitmap(400, 240);
    }
}
