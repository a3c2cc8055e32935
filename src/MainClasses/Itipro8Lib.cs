/*
 * Resets the font of a control and all its descendants to the system default family, while keeping
 * each control's own size and style.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Itipro8.MainClasses
{
    /// <summary>
    /// 共通処理
    /// </summary>
    public static class Itipro8Lib
    {
        /// <summary>
        /// フォームと全コントロールのフォントをシステムフォントにする（大きさとスタイルは保つ）
        /// </summary>
        public static void ResetControlFont(Control control)
        {
            control.Font = new Font(SystemFonts.DefaultFont.FontFamily, control.Font.Size, control.Font.Style);
            // Recurses into each child, so controls nested in panels or group boxes are reached
            // too.
            foreach (Control child in control.Controls)
            {
                ResetControlFont(child);
            }
        }
    }
}
