/*
 * Draws a recognition area as an orange-red outline, using the pen that FramePen sets up and
 * widening it to 2 / fZoom.
 */
using System;
using System.Drawing;

namespace Itipro8.Objects
{
    /// <summary>
    /// 認識領域（枠だけを描く）
    /// </summary>
    [Serializable]
    public class ItiRecogRegion : ItiDrawObject
    {
        public override void Draw(Graphics g, float fZoom)
        {
            RectangleF r = NormalRegion;
            using (Pen pen = FramePen(Color.OrangeRed, fZoom))
            {
                pen.Width = 2 / fZoom;
                g.DrawRectangle(pen, r.X, r.Y, r.Width, r.Height);
            }
        }
    }
}
