/*
 * Holds a text field that shows either plain text or a formula, and can write its formula or value
 * into a spreadsheet sheet. Setting Text also records whether the text reads as a number, which
 * both the sheet output and zero hiding use.
 */
using System;
using System.Drawing;
using System.Globalization;
using FarPoint.Win.Spread;

namespace Itipro8.Objects
{
    /// <summary>
    /// 文字欄
    /// </summary>
    [Serializable]
    public class ItiRect : ItiDrawObject
    {
        private string m_strText = "";

        /// <summary>
        /// 数値として読める文字列の場合はその文字列、それ以外は ""
        /// </summary>
        public string m_strNumerical = "";

        public string Formula { get; set; }
        public ItiRectTextMode TextMode { get; set; }

        /// <summary>
        /// 文字の自動入力モード
        /// </summary>
        public bool m_bInputTextStatus;

        /// <summary>
        /// ラベル表のセルに属する場合のラベル
        /// </summary>
        public string m_TableCellLabel;
        public bool IsInLabelTable { get; set; }
        public bool m_bHideZero;

        /// <summary>
        /// 文字の大きさ（画素）。0 は高さに合わせる。
        /// </summary>
        public float FontSize { get; set; }

        public ItiRect()
        {
            Formula = "";
        }

        public string Text
        {
            get { return m_strText; }
            set
            {
                m_strText = value ?? "";
                double d;
                // Null text becomes empty first. Parsing uses the invariant culture and allows
                // thousands separators, so "1,234.5" counts as numeric and "12/3" does not.
                m_strNumerical = double.TryParse(m_strText, NumberStyles.Number, CultureInfo.InvariantCulture, out d) ? m_strText : "";
            }
        }

        /// <summary>
        /// 数式シートのセルに、この欄の数式または値を書く
        /// </summary>
        public void UpdateSheet(SheetView sheet)
        {
            // The row is Index - 1, so Index 1 writes row 0; the column depends on IsInLabelTable.
            int col = IsInLabelTable ? 499 : 500;
            if (TextMode == ItiRectTextMode.Formula)
            {
                sheet.SetFormula(Index - 1, col, Formula.Replace("n", IsInLabelTable ? "SF" : "SG").Replace("t", ""));
            }
            else
            {
                // Clears any earlier formula before storing a value. Date text and non-numeric
                // text are stored as typed, and numeric text as the numeric string.
                sheet.SetFormula(Index - 1, col, "");
                sheet.SetValue(Index - 1, col, TextMode == ItiRectTextMode.Date || m_strNumerical == "" ? Text : m_strNumerical);
            }
        }

        public override void Draw(Graphics g, float fZoom)
        {
            RectangleF r = NormalRegion;
            using (Pen pen = FramePen(Color.SteelBlue, fZoom))
                g.DrawRectangle(pen, r.X, r.Y, r.Width, r.Height);
            string text = TextMode == ItiRectTextMode.Formula ? "=" + Formula : Text;
            // Skips the text when there is none, when the box is under one unit tall, or when zero
            // hiding is on and the number equals 0, such as "0.00".
            if (text == "" || r.Height < 1 || (m_bHideZero && m_strNumerical != "" && double.Parse(m_strNumerical, NumberStyles.Number, CultureInfo.InvariantCulture) == 0))
                return;
            // A FontSize of 0 sizes the text to 60% of the height, with a minimum of 1, for
            // example 12 px for a 20-unit box.
            float size = FontSize > 0 ? FontSize : Math.Max(1, r.Height * 0.6f);
            using (Font font = new Font(FontFamily.GenericSansSerif, size, GraphicsUnit.Pixel))
                g.DrawString(text, font, Brushes.Black, r);
        }
    }
}
