using System;
using System.Collections.Generic;
using System.Drawing;

namespace Itipro8.Objects
{
    /// <summary>
    /// 表の連結。上端に見出しの文字欄 m_listLinkRect を列ごとに並べる。
    /// </summary>
    [Serializable]
    public class ItiTableLink : ItiDrawObject
    {
        public List<ItiRect> m_listLinkRect = new List<ItiRect>();

        /// <summary>
        /// 各列の右端の位置（領域の左端から）
        /// </summary>
        public List<float> m_listWidth = new List<float>();
        public float m_fHeaderHeight = 24;
        public bool m_bIsMovingCrossLine;
        private int m_nMovingLine = -1;
        private bool m_bGeneralizedFontSize;

        /// <summary>
        /// 全ての見出しを同じ文字の大きさにする
        /// </summary>
        public bool IsGeneralizedFontSize
        {
            get { return m_bGeneralizedFontSize; }
            set
            {
                m_bGeneralizedFontSize = value;
                Refresh();
            }
        }

        public override RectangleF Region
        {
            get { return m_rcRegion; }
            set
            {
                m_rcRegion = value;
                Refresh();
            }
        }

        /// <summary>
        /// 領域の幅に合う数の列を等分に作り、見出しの文字欄を作る
        /// </summary>
        public void Initialize()
        {
            RectangleF r = NormalRegion;
            int n = Math.Max(1, (int)(r.Width / 100));
            m_listWidth.Clear();
            m_listLinkRect.Clear();
            for (int i = 1; i <= n; i++)
            {
                m_listWidth.Add(r.Width * i / n);
                ItiRect header = new ItiRect();
                header.Text = "0";
                header.m_bHideZero = true;
                header.Index = i;
                m_listLinkRect.Add(header);
            }
            Refresh();
        }

        /// <summary>
        /// 見出しの文字欄を列に合わせて並べ、文字の大きさを決める
        /// </summary>
        public override void Refresh()
        {
            RectangleF r = NormalRegion;
            if (m_listWidth.Count == 0)
                return;
            float scale = m_listWidth[m_listWidth.Count - 1] != 0 ? r.Width / m_listWidth[m_listWidth.Count - 1] : 1;
            float height = Math.Min(m_fHeaderHeight, r.Height);
            float minSize = float.MaxValue;
            for (int i = 0; i < m_listWidth.Count; i++)
            {
                m_listWidth[i] *= scale;
                if (i >= m_listLinkRect.Count)
                    continue;
                float left = i > 0 ? m_listWidth[i - 1] : 0;
                ItiRect header = m_listLinkRect[i];
                header.Region = new RectangleF(r.Left + left, r.Top, m_listWidth[i] - left, height);
                header.FontSize = Math.Max(1, Math.Min(height * 0.6f, header.Region.Width * 1.6f / Math.Max(1, header.Text.Length)));
                minSize = Math.Min(minSize, header.FontSize);
            }
            if (m_bGeneralizedFontSize)
            {
                foreach (ItiRect header in m_listLinkRect)
                    header.FontSize = minSize;
            }
        }

        public bool HitCrossLine(PointF pt, float tolerance)
        {
            RectangleF r = NormalRegion;
            if (!r.Contains(pt))
                return false;
            for (int i = 0; i < m_listWidth.Count - 1; i++)
            {
                if (Math.Abs(r.Left + m_listWidth[i] - pt.X) <= tolerance)
                {
                    m_nMovingLine = i;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// つかんだ列の境界を pt へ動かす（隣の境界は越えない）。bEnd で離す。
        /// </summary>
        public void ResizeTexture(object sender, PointF pt, bool bEnd)
        {
            if (m_nMovingLine >= 0 && m_nMovingLine < m_listWidth.Count - 1)
            {
                float min = m_nMovingLine > 0 ? m_listWidth[m_nMovingLine - 1] + 1 : 1;
                m_listWidth[m_nMovingLine] = Math.Max(min, Math.Min(m_listWidth[m_nMovingLine + 1] - 1, pt.X - NormalRegion.Left));
                Refresh();
            }
            if (bEnd)
                m_nMovingLine = -1;
            Invalidate();
        }

        public override void Draw(Graphics g, float fZoom)
        {
            RectangleF r = NormalRegion;
            using (Pen pen = FramePen(Color.Purple, fZoom))
            {
                g.DrawRectangle(pen, r.X, r.Y, r.Width, r.Height);
                float height = Math.Min(m_fHeaderHeight, r.Height);
                for (float y = r.Top + height; y < r.Bottom; y += height)
                    g.DrawLine(pen, r.Left, y, r.Right, y);
                for (int i = 0; i < m_listWidth.Count - 1; i++)
                    g.DrawLine(pen, r.Left + m_listWidth[i], r.Top, r.Left + m_listWidth[i], r.Bottom);
            }
            foreach (ItiRect header in m_listLinkRect)
            {
                header.SetPreview = SetPreview;
                header.Draw(g, fZoom);
            }
        }

        public override object Clone()
        {
            ItiTableLink clone = (ItiTableLink)base.Clone();
            clone.m_listWidth = new List<float>(m_listWidth);
            clone.m_listLinkRect = new List<ItiRect>();
            foreach (ItiRect header in m_listLinkRect)
                clone.m_listLinkRect.Add((ItiRect)header.Clone());
            return clone;
        }
    }
}
