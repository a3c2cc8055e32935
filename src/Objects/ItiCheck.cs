/*
 * Draws a check box as a black frame around the normalized region, with an X across both diagonals
 * when IsChecked is set; in preview the frame pen turns gray and dashed.
 */
using System;
using System.Drawing;

namespace Itipro8.Objects
{
    /// <summary>
    /// チェックボックス
    /// </summary>
    [Serializable]
    public class ItiCheck : ItiDrawObject
    {
        public bool IsChecked { get; set; }
        /// <summary>
        /// データ連携しないチェック（クリックで切り替えない）
        /// </summary>
        public bool NoLinkData { get; set; }
        /// <summary>
        /// 連結した表の項目番号。-1 は連結なし。
        /// </summary>
        public int TableFieldIndex { get; set; }
        public bool IsInLabelTable { get; set; }

        public ItiCheck()
        {
            // A new box starts with -1, the value for no linked table field.
            TableFieldIndex = -1;
        }

        public override void Draw(Graphics g, float fZoom)
        {
            RectangleF r = NormalRegion;
            using (Pen pen = FramePen(Color.Black, fZoom))
            {
                g.DrawRectangle(pen, r.X, r.Y, r.Width, r.Height);
                if (IsChecked)
                {
                    g.DrawLine(pen, r.Left, r.Top, r.Right, r.Bottom);
                    g.DrawLine(pen, r.Right, r.Top, r.Left, r.Bottom);
                }
            }
        }
    }
}
