using System;
using System.Windows.Forms;
using Itipro8.Objects;

namespace Itipro8.PropSheet
{
    /// <summary>
    /// 文字欄の書式（入力モード、文字、数式）を編集する画面。ページをクリックできるようにモードレスで開く。
    /// </summary>
    public class ItiFormatBox : Form
    {
        internal ComboBox cmbMode = new ComboBox { Left = 80, Top = 10, Width = 200, DropDownStyle = ComboBoxStyle.DropDownList };
        internal TextBox txtText = new TextBox { Left = 80, Top = 40, Width = 200 };
        internal TextBox txtFormula = new TextBox { Left = 80, Top = 70, Width = 200 };
        private ItiRect m_rect;

        public ItiFormatBox()
        {
            cmbMode.Items.AddRange(new object[] { ItiRectTextMode.Text, ItiRectTextMode.Number, ItiRectTextMode.Formula, ItiRectTextMode.Date });
            Button pick = new Button { Text = "項目を選択", Left = 80, Top = 100, Width = 100 };
            Button ok = new Button { Text = "OK", Left = 120, Top = 140 };
            Button cancel = new Button { Text = "キャンセル", Left = 205, Top = 140 };
            pick.Click += delegate { ItiApp.MainFrame.Document.IsSelectObjectModeForFormulaEdit = true; };
            ok.Click += delegate { Apply(); };
            cancel.Click += delegate { Hide(); };
            Controls.AddRange(new Control[] { new Label { Text = "入力モード", Left = 10, Top = 13, Width = 70 }, cmbMode, new Label { Text = "文字", Left = 10, Top = 43, Width = 70 }, txtText,
                new Label { Text = "数式", Left = 10, Top = 73, Width = 70 }, txtFormula, pick, ok, cancel });
            Text = "文字欄の書式";
            ClientSize = new System.Drawing.Size(295, 175);
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            ShowInTaskbar = false;
        }

        /// <summary>
        /// 文字欄を編集する
        /// </summary>
        public void Edit(ItiRect rect)
        {
            m_rect = rect;
            cmbMode.SelectedItem = rect.TextMode;
            txtText.Text = rect.Text;
            txtFormula.Text = rect.Formula;
            if (!Visible)
            {
                //プロパティ欄の上に置く
                StartPosition = FormStartPosition.Manual;
                Location = ItiApp.MainFrame.m_propertyGrid.PointToScreen(new System.Drawing.Point(0, 0));
                Show(ItiApp.MainFrame);
            }
        }

        /// <summary>
        /// 数式の項目選択で選ばれた名前を、編集中の数式に加える
        /// </summary>
        public void InsertFormulaName(string name)
        {
            txtFormula.Text += name;
        }

        /// <summary>
        /// 編集内容を文字欄と数式シートに反映する
        /// </summary>
        public void Apply()
        {
            if (m_rect == null)
                return;
            m_rect.TextMode = (ItiRectTextMode)cmbMode.SelectedItem;
            m_rect.Formula = txtFormula.Text;
            m_rect.Text = m_rect.TextMode == ItiRectTextMode.Date && txtText.Text == "" ? DateTime.Today.ToString("yyyy/MM/dd") : txtText.Text;
            m_rect.UpdateSheet(ItiApp.MainFrame.SheetForFormula);
            ItiApp.MainFrame.Document.IsModified = true;
            ItiApp.MainFrame.UpdateToolStrip();
            m_rect.Invalidate();
            Hide();
        }

        /// <summary>
        /// 閉じたらメインウィンドウに入力を戻す
        /// </summary>
        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);
            if (!Visible && ItiApp.MainFrame != null)
                ItiApp.MainFrame.m_propertyGrid.Focus();
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            //閉じても破棄せず、次の編集で使う
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                Hide();
            }
            base.OnFormClosing(e);
        }
    }
}
