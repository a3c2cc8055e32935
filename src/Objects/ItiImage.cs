/*
 * Draws a bitmap stretched into the normalized region. When there is no image, or while
 * previewing, it draws a dark green box with crossed diagonals instead.
 */
using System;
using System.ComponentModel;
using System.Drawing;

namespace Itipro8.Objects
{
    /// <summary>
    /// 画像オブジェクト
    /// </summary>
    [Serializable]
    public class ItiImage : ItiDrawObject
    {
        private Bitmap m_image;

        /// <summary>
        /// 画像が読み込まれていない場合、true
        /// </summary>
        public bool NoImage { get; set; }
        public bool IsInLabelTable { get; set; }

        [Browsable(false)]
        public Bitmap Image
        {
            get { return m_image; }
            set
            {
                m_image = value;
                NoImage = value == null;
            }
        }

        public override void Draw(Graphics g, float fZoom)
        {
            RectangleF r = NormalRegion;
            // Both flags are checked because NoImage can also be set directly, apart from the
            // bitmap.
            if (!NoImage && m_image != null && !SetPreview)
            {
                g.DrawImage(m_image, r);
                return;
            }
            using (Pen pen = FramePen(Color.DarkGreen, fZoom))
            {
                g.DrawRectangle(pen, r.X, r.Y, r.Width, r.Height);
                g.DrawLine(pen, r.Left, r.Top, r.Right, r.Bottom);
                g.DrawLine(pen, r.Right, r.Top, r.Left, r.Bottom);
            }
        }
    }
}
