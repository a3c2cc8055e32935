using System;
using System.Collections.Generic;
using System.Drawing;

namespace Itipro8.Objects
{
    /// <summary>
    /// 罫線。m_listHeight・m_listWidth は領域の上端・左端からの各行・各列の下端・右端の位置。
    /// </summary>
    [Serializable]
    public class ItiRectSet : ItiDrawObject
    {
        public int m_nNumRows;
        public int m_nNumColumns;
        public List<float> m_listHeight = new List<float>();
        public List<float> m_listWidth = new List<float>();

        /// <summary>
        /// 内側の線をドラッグ中の場合、true
        /// </summary>
        public bool m_bIsMovingCrossLine;

        /// <summary>
        /// つかんだ線（true は横線、false は縦線）と、その番号
        /// </summary>
        private bool m_bMovingRowLine;
        private int m_nMovingLine = -1;

        /// <summary>
        /// 内側の線が pt にあれば、その線をつかむ
        /// </summary>
        public bool HitCrossLine(PointF pt, float tolerance)
        {
            RectangleF r = Region;
            if (!r.Contains(pt))
                return false;
            for (int i = 0; i < m_listHeight.Count - 1; i++)
            {
                if (Math.Abs(r.Top + m_listHeight[i] - pt.Y) <= tolerance)
                {
                    m_bMovingRowLine = true;
                    m_nMovingLine = i;
                    return true;
                }
            }
            for (int i = 0; i < m_listWidth.Count - 1; i++)
            {
                if (Math.Abs(r.Left + m_listWidth[i] - pt.X) <= tolerance)
                {
                    m_bMovingRowLine = false;
                    m_nMovingLine = i;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// つかんだ内側の線を pt へ動かす（隣の線は越えない）。bEnd で離す。
        /// </summary>
        public void ResizeTexture(object sender, PointF pt, bool bEnd)
        {
            List<float> list = m_bMovingRowLine ? m_listHeight : m_listWidth;
            if (m_nMovingLine >= 0 && m_nMovingLine < list.Count - 1)
            {
                float v = m_bMovingRowLine ? pt.Y - Region.Top : pt.X - Region.Left;
                float min = m_nMovingLine > 0 ? list[m_nMovingLine - 1] + 1 : 1;
                list[m_nMovingLine] = Math.Max(min, Math.Min(list[m_nMovingLine + 1] - 1, v));
            }
            if (bEnd)
                m_nMovingLine = -1;
            Invalidate();
        }

        public override void ResizeTo(RectangleF region, ItiDrawObject original)
        {
            base.ResizeTo(region, original);
            ItiRectSet org = original as ItiRectSet;
            if (org == null)
                return;
            for (int i = 0; i < m_listHeight.Count && i < org.m_listHeight.Count; i++)
                m_listHeight[i] = org.Region.Height != 0 ? org.m_listHeight[i] * region.Height / org.Region.Height : 0;
            for (int i = 0; i < m_listWidth.Count && i < org.m_listWidth.Count; i++)
                m_listWidth[i] = org.Region.Width != 0 ? org.m_listWidth[i] * region.Width / org.Region.Width : 0;
        }

        public override void Draw(Graphics g, float fZoom)
        {
            RectangleF r = NormalRegion;
            using (Pen pen = FramePen(Color.Black, fZoom))
            {
                g.DrawRectangle(pen, r.X, r.Y, r.Width, r.Height);
                for (int i = 0; i < m_listHeight.Count - 1; i++)
                    g.DrawLine(pen, r.Left, r.Top + m_listHeight[i], r.Right, r.Top + m_listHeight[i]);
                for (int i = 0; i < m_listWidth.Count - 1; i++)
                    g.DrawLine(pen, r.Left + m_listWidth[i], r.Top, r.Left + m_listWidth[i], r.Bottom);
            }
        }

        public override object Clone()
        {
            ItiRectSet clone = (ItiRectSet)base.Clone();
            clone.m_listHeight = new List<float>(m_listHeight);
            clone.m_listWidth = new List<float>(m_listWidth);
            return clone;
        }
    }
}
