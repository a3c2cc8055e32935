using System.Windows.Forms;

namespace Itipro8.PropSheet.ItiRectSet
{
    /// <summary>
    /// 罫線の行数・列数を指定するダイアログ
    /// </summary>
    public class ItiDlgRectSetRowColumn : Form
    {
        public NumericUpDown numRow = new NumericUpDown { Minimum = 1, Maximum = 100, Value = 3, Left = 90, Top = 12 };
        public NumericUpDown numCol = new NumericUpDown { Minimum = 1, Maximum = 100, Value = 3, Left = 90, Top = 42 };

        public ItiDlgRectSetRowColumn()
        {
            Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Left = 20, Top = 80 };
            Button cancel = new Button { Text = "キャンセル", DialogResult = DialogResult.Cancel, Left = 110, Top = 80 };
            Controls.Add(new Label { Text = "行数", Left = 20, Top = 14, Width = 60 });
            Controls.Add(numRow);
            Controls.Add(new Label { Text = "列数", Left = 20, Top = 44, Width = 60 });
            Controls.Add(numCol);
            Controls.Add(ok);
            Controls.Add(cancel);
            AcceptButton = ok;
            CancelButton = cancel;
            Text = "罫線の行数・列数";
            ClientSize = new System.Drawing.Size(220, 115);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = false;
            MinimizeBox = false;
        }
    }
}
