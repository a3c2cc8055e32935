/*
 * Provides the geometry, hit testing, pen and copy logic that every object drawn on a page shares.
 * Region is the one stored rectangle, and Center, Size and NormalRegion are all derived from it
 * through the virtual property, so a subclass that overrides Region, as a group does, changes them
 * too. A resize calls ResizeTo for each preview and then EndResize to make width and height
 * positive. Clone makes a shallow copy and, unless the global flag blocks it, asks the open
 * document for a fresh Index.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Itipro8.Objects
{
    /// <summary>
    /// ページ上に描くオブジェクトの基底クラス。座標は背景画像の中心を原点とする画素単位。
    /// </summary>
    [Serializable]
    public abstract class ItiDrawObject : ICloneable
    {
        protected RectangleF m_rcRegion;

        public int Index { get; set; }
        public string Name { get; set; }

        [Browsable(false)] public bool SetSelection { get; set; }
        [Browsable(false)] public bool SetPreview { get; set; }
        [Browsable(false)] public bool SetCopying { get; set; }
        /// <summary>
        /// 位置を固定する（移動・サイズ変更しない）
        /// </summary>
        public bool SetLockRegion { get; set; }

        public bool m_bIsCreating;
        public bool m_bIsCreated;
        public bool m_bSnapOneself;
        public bool m_bIsGroupMember;
        public ItiGroup m_itiGroupParent;

        /// <summary>
        /// 幅・高さ（pt）
        /// </summary>
        public float WidthPt { get; private set; }
        public float HeightPt { get; private set; }

        /// <summary>
        /// 回転角度（度）
        /// </summary>
        public float Curl { get; set; }

        public virtual RectangleF Region
        {
            get { return m_rcRegion; }
            set { m_rcRegion = value; }
        }

        [Browsable(false)]
        public PointF Center
        {
            get { return new PointF(Region.X + Region.Width / 2, Region.Y + Region.Height / 2); }
            // Moves the region so its middle lands on the given point, keeping the current width
            // and height.
            set { Region = new RectangleF(value.X - Region.Width / 2, value.Y - Region.Height / 2, Region.Width, Region.Height); }
        }

        [Browsable(false)]
        public SizeF Size
        {
            get { return Region.Size; }
            set { Region = new RectangleF(Region.Location, value); }
        }

        /// <summary>
        /// 幅・高さの向きを正にした領域
        /// </summary>
        [Browsable(false)]
        public RectangleF NormalRegion
        {
            get
            {
                RectangleF r = Region;
                // Width or height can be negative after a drag. For example, (10, 10, -4, 6) has
                // Left 10 and Right 6, so it becomes (6, 10, 4, 6).
                return new RectangleF(Math.Min(r.Left, r.Right), Math.Min(r.Top, r.Bottom), Math.Abs(r.Width), Math.Abs(r.Height));
            }
        }

        /// <summary>
        /// サイズ変更を終え、領域の向きを正にする
        /// </summary>
        public virtual void EndResize()
        {
            Region = NormalRegion;
        }

        /// <summary>
        /// 領域に合わせて内容を並べ直す
        /// </summary>
        public virtual void Refresh()
        {
        }

        /// <summary>
        /// サイズ変更のプレビュー。original は押下時の状態。
        /// </summary>
        public virtual void ResizeTo(RectangleF region, ItiDrawObject original)
        {
            Region = region;
        }

        /// <summary>
        /// ページの再描画を求める
        /// </summary>
        public void Invalidate()
        {
            if (ItiApp.MainFrame != null)
                ItiApp.MainFrame.Workspace.Invalidate();
        }

        /// <summary>
        /// 幅・高さをpt単位で digits 桁に丸めて求める
        /// </summary>
        public void CalcHW(int digits)
        {
            // Without a background image 72 dpi is assumed, so one pixel counts as one point. At
            // 300 dpi a 300-pixel width gives 300 * 72 / 300 = 72 pt.
            float dpi = 72;
            if (ItiApp.MainFrame != null && ItiApp.MainFrame.Document != null && ItiApp.MainFrame.Document.BackgroundImage != null)
                dpi = ItiApp.MainFrame.Document.BackgroundImage.HorizontalResolution;
            WidthPt = (float)Math.Round(Math.Abs(Region.Width) * 72 / dpi, digits);
            HeightPt = (float)Math.Round(Math.Abs(Region.Height) * 72 / dpi, digits);
        }

        public virtual bool HitTest(PointF pt, float tolerance)
        {
            RectangleF r = NormalRegion;
            // Grows the box by tolerance on every side, so a point up to tolerance outside the
            // frame still counts as a hit.
            r.Inflate(tolerance, tolerance);
            return r.Contains(pt);
        }

        public abstract void Draw(Graphics g, float fZoom);

        /// <summary>
        /// 枠線用のペン（プレビュー中は破線）
        /// </summary>
        protected Pen FramePen(Color color, float fZoom)
        {
            // The pen width is 1 / fZoom, for example 0.5 at zoom 2. The caller owns the returned
            // pen and must dispose it.
            Pen pen = new Pen(SetPreview ? Color.Gray : color, 1 / fZoom);
            if (SetPreview)
                pen.DashStyle = DashStyle.Dash;
            return pen;
        }

        /// <summary>
        /// 複製。ItiApp.bNoIncreaseIndex が false の場合は新しいIndexを付ける。
        /// </summary>
        public virtual object Clone()
        {
            // This is a shallow copy, so reference fields such as the group parent stay shared
            // with the source object.
            ItiDrawObject clone = (ItiDrawObject)MemberwiseClone();
            if (!ItiApp.bNoIncreaseIndex && ItiApp.MainFrame != null && ItiApp.MainFrame.Document != null)
                clone.Index = ItiApp.MainFrame.Document.GetAvailableObjectIndex(GetType());
            return clone;
        }
    }
}
