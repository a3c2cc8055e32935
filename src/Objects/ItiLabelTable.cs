/*
 * Models a table of equal cells whose cell objects live in the document's list and are also
 * referenced from four per-type lists. Switching State to EDITING points those lists back at the
 * document's current objects, matched by type and Index. EditingCellRect picks the cell at
 * ForcedColIdx and ForcedRowIdx, and drawing highlights that cell under the grid lines.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Itipro8.Objects
{
    /// <summary>
    /// ラベル表。セルに描いたオブジェクトはドキュメントのリストにもあり、表のリストにも入る。
    /// </summary>
    [Serializable]
    public class ItiLabelTable : ItiDrawObject
    {
        public enum ItiLabelTableState
        {
            NORMAL,
            EDITING
        }

        public enum ItiLabelSel
        {
            NORMAL,
            SELECTED
        }

        public int m_nNumRows = 1;
        public int m_nNumColumns = 1;
        private ItiLabelTableState m_state;
        public ItiLabelSel SelState { get; set; }

        /// <summary>
        /// 編集中のセルの列・行
        /// </summary>
        public int ForcedColIdx { get; set; }
        public int ForcedRowIdx { get; set; }

        public List<ItiRect> m_listRects = new List<ItiRect>();
        public List<ItiShape> NewCellShapes = new List<ItiShape>();
        public List<ItiCheck> NewCellChecks = new List<ItiCheck>();
        public List<ItiImage> NewCellImages = new List<ItiImage>();

        public List<ItiRect> NewCellRects { get { return m_listRects; } }

        public ItiLabelTableState State
        {
            get { return m_state; }
            set
            {
                m_state = value;
                // Only a switch into EDITING relinks the cells, and only when a document is open.
                if (value == ItiLabelTableState.EDITING && ItiApp.MainFrame != null && ItiApp.MainFrame.Document != null)
                    RelinkCells(ItiApp.MainFrame.Document.m_listObjects);
            }
        }

        /// <summary>
        /// 編集中のセルの矩形（表を等分する）
        /// </summary>
        public RectangleF EditingCellRect
        {
            get
            {
                RectangleF r = Region;
                // For example, a 300 by 200 table at origin (0, 0) with 3 columns and 2 rows gives
                // (100, 100, 100, 100) for column 1, row 1. It uses Region as stored, not the
                // normalized region.
                return new RectangleF(r.Left + r.Width / m_nNumColumns * ForcedColIdx, r.Top + r.Height / m_nNumRows * ForcedRowIdx, r.Width / m_nNumColumns, r.Height / m_nNumRows);
            }
        }

        /// <summary>
        /// セルのオブジェクトが複製に置き換わった後、同じ種類・Indexのドキュメントのオブジェクトを指し直す
        /// </summary>
        public void RelinkCells(List<ItiDrawObject> objects)
        {
            Relink(m_listRects, objects);
            Relink(NewCellShapes, objects);
            Relink(NewCellChecks, objects);
            Relink(NewCellImages, objects);
        }

        private static void Relink<T>(List<T> cells, List<ItiDrawObject> objects) where T : ItiDrawObject
        {
            // Walks backwards so RemoveAt does not shift entries that are not yet visited. A cell
            // whose type and Index match nothing in the document is dropped; otherwise the first
            // match replaces it.
            for (int i = cells.Count - 1; i >= 0; i--)
            {
                T found = objects.Find(o => o.GetType() == cells[i].GetType() && o.Index == cells[i].Index) as T;
                if (found == null)
                    cells.RemoveAt(i);
                else
                    cells[i] = found;
            }
        }

        public override void Draw(Graphics g, float fZoom)
        {
            RectangleF r = NormalRegion;
            if (m_state == ItiLabelTableState.EDITING)
            {
                // The translucent yellow fill (alpha 60) is drawn before the frame, so the grid
                // stays visible over the editing cell.
                using (Brush brush = new SolidBrush(Color.FromArgb(60, Color.Yellow)))
                    g.FillRectangle(brush, EditingCellRect);
            }
            using (Pen pen = FramePen(Color.DarkCyan, fZoom))
            {
                g.DrawRectangle(pen, r.X, r.Y, r.Width, r.Height);
                // Draws inner lines only, at i / rows of the height, so a single row draws none.
                for (int i = 1; i < m_nNumRows; i++)
                    g.DrawLine(pen, r.Left, r.Top + r.Height * i / m_nNumRows, r.Right, r.Top + r.Height * i / m_nNumRows);
                for (int i = 1; i < m_nNumColumns; i++)
                    g.DrawLine(pen, r.Left + r.Width * i / m_nNumColumns, r.Top, r.Left + r.Width * i / m_nNumColumns, r.Bottom);
            }
        }

        public override object Clone()
        {
            ItiLabelTable clone = (ItiLabelTable)base.Clone();
            // The new lists hold the same cell objects, so the clone and the source share cells
            // until they are relinked.
            clone.m_listRects = new List<ItiRect>(m_listRects);
            clone.NewCellShapes = new List<ItiShape>(NewCellShapes);
            clone.NewCellChecks = new List<ItiCheck>(NewCellChecks);
            clone.NewCellImages = new List<ItiImage>(NewCellImages);
            return clone;
        }
    }
}
