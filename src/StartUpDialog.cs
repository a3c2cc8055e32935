/*
 * Shows a fixed-size start window whose clickable image labels pass the user's choice to the main
 * frame: open a file, open an image file, read from the scanner or open the tutorial. The TWAIN
 * label lets the user pick a scan device. On load it sets tooltips and reads the selected device
 * name from SelectedTwain.dat. It then builds one numbered label per recent file from the registry
 * list, with the last entry first. Clicking a recent entry opens it through the main frame, or
 * drops it from the list and rebuilds when the file is gone. bFirstShown travels with every
 * request to the main frame and flips each time the "do not show next time" box changes.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;

namespace Itipro8
{
	/// <summary>
	/// スタートアップスレッドを起動させるフォーム
	/// </summary>
	public class StartUpDialog :  Form
	{
		/// <summary>
		///   新規、既存ファイルページから選択されたファイル名を格納
  		/// </summary>
		public List<string> m_strRecentFiles = new  List<string>();

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public StartUpDialog()
		{
			//
			// Windows フォーム デザイナ サポートに必要です。
			//
			InitializeComponent();

			//コントロールのフォントは、システムフォントを使用するように変更
            Itipro8.MainClasses.Itipro8Lib.ResetControlFont(this);
		}

		/// <summary>
		/// The tooltips created with this container are disposed with it in Dispose.
		/// </summary>
		private IContainer components;//VS2012

		private System.Windows.Forms.Label lblItiproOpen;
		private System.Windows.Forms.Label lblImageFromScanner;
		/// <summary>
		/// When UpdateControls changes Checked, chkShowNext_CheckedChanged runs as well and flips
		/// bFirstShown.
		/// </summary>
		public  System.Windows.Forms.CheckBox chkShowNext;
		private System.Windows.Forms.Label lblImageFromFile;

		/// <summary>
		/// 表示・非表示設定
		/// </summary>
		private void chkShowNext_CheckedChanged(object sender, EventArgs e)
		{
			// The box means "do not show next time", so the stored setting is its inverse: a
			// checked box stores false.
			ItiRegistry.AutoValue.ShowStartUpDialog = !chkShowNext.Checked;
			// Flips rather than sets, so the value depends on how many times the box has changed
			// since the form was created.
			bFirstShown = !bFirstShown;

			ItiApp.MainFrame.UpdateToolStrip();
		}
		private System.Windows.Forms.TableLayoutPanel tblHistory;

		private System.Windows.Forms.Label lblTwain;
		private System.Windows.Forms.Label lblTwainSetting;

		/// <summary>
		///使用後、リソースをクリーンアップしてください。
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Disposing components also disposes toolTip1 and the recent-file tooltip created with
			// it.
			if( disposing )
			{
				if( components != null )
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// Layout is in absolute pixels on an 801 by 600 client area with no autoscaling, so
		/// positions match the background image; tblHistory has 11 fixed 22-pixel rows.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(StartUpDialog));
            this.lblItiproOpen = new System.Windows.Forms.Label();
            this.lblImageFromScanner = new System.Windows.Forms.Label();
            this.lblImageFromFile = new System.Windows.Forms.Label();
            this.tblHistory = new System.Windows.Forms.TableLayoutPanel();
            this.chkShowNext = new System.Windows.Forms.CheckBox();
            this.lblTwain = new System.Windows.Forms.Label();
            this.lblTwainSetting = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.lblTutorial = new System.Windows.Forms.Label();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // lblItiproOpen
            // 
            this.lblItiproOpen.BackColor = System.Drawing.Color.Transparent;
            this.lblItiproOpen.Cursor = System.Windows.Forms.Cursors.Hand;
            this.lblItiproOpen.Font = new System.Drawing.Font("Meiryo UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblItiproOpen.Image = global::Itipro8.Properties.Resources.FileOpen_00;
            this.lblItiproOpen.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.lblItiproOpen.Location = new System.Drawing.Point(523, 93);
            this.lblItiproOpen.Name = "lblItiproOpen";
            this.lblItiproOpen.Size = new System.Drawing.Size(203, 62);
            this.lblItiproOpen.TabIndex = 0;
            this.lblItiproOpen.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.lblItiproOpen.Click += new System.EventHandler(this.lblItiproOpen_Click);
            this.lblItiproOpen.MouseDown += new System.Windows.Forms.MouseEventHandler(this.lblItiproOpen_MouseDown);
            this.lblItiproOpen.MouseLeave += new System.EventHandler(this.lblItiproOpen_MouseLeave);
            this.lblItiproOpen.MouseHover += new System.EventHandler(this.lblItiproOpen_MouseHover);
            this.lblItiproOpen.MouseUp += new System.Windows.Forms.MouseEventHandler(this.lblItiproOpen_MouseUp);
            // 
            // lblImageFromScanner
            // 
            this.lblImageFromScanner.BackColor = System.Drawing.Color.Transparent;
            this.lblImageFromScanner.Cursor = System.Windows.Forms.Cursors.Hand;
            this.lblImageFromScanner.Font = new System.Drawing.Font("Meiryo UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblImageFromScanner.Image = global::Itipro8.Properties.Resources.Scanner_00;
            this.lblImageFromScanner.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.lblImageFromScanner.Location = new System.Drawing.Point(123, 93);
            this.lblImageFromScanner.Name = "lblImageFromScanner";
            this.lblImageFromScanner.Size = new System.Drawing.Size(203, 62);
            this.lblImageFromScanner.TabIndex = 0;
            this.lblImageFromScanner.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.lblImageFromScanner.Click += new System.EventHandler(this.lblImageFromScanner_Click);
            this.lblImageFromScanner.MouseDown += new System.Windows.Forms.MouseEventHandler(this.lblImageFromScanner_MouseDown);
            this.lblImageFromScanner.MouseLeave += new System.EventHandler(this.lblImageFromScanner_MouseLeave);
            this.lblImageFromScanner.MouseHover += new System.EventHandler(this.lblImageFromScanner_MouseHover);
            this.lblImageFromScanner.MouseUp += new System.Windows.Forms.MouseEventHandler(this.lblImageFromScanner_MouseUp);
            // 
            // lblImageFromFile
            // 
            this.lblImageFromFile.BackColor = System.Drawing.Color.Transparent;
            this.lblImageFromFile.Cursor = System.Windows.Forms.Cursors.Hand;
            this.lblImageFromFile.Font = new System.Drawing.Font("Meiryo UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblImageFromFile.Image = global::Itipro8.Properties.Resources.Bitmap_00;
            this.lblImageFromFile.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.lblImageFromFile.Location = new System.Drawing.Point(123, 396);
            this.lblImageFromFile.Name = "lblImageFromFile";
            this.lblImageFromFile.Size = new System.Drawing.Size(203, 64);
            this.lblImageFromFile.TabIndex = 0;
            this.lblImageFromFile.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.lblImageFromFile.Click += new System.EventHandler(this.lblImageFromFile_Click);
            this.lblImageFromFile.MouseDown += new System.Windows.Forms.MouseEventHandler(this.lblImageFromFile_MouseDown);
            this.lblImageFromFile.MouseLeave += new System.EventHandler(this.lblImageFromFile_MouseLeave);
            this.lblImageFromFile.MouseHover += new System.EventHandler(this.lblImageFromFile_MouseHover);
            this.lblImageFromFile.MouseUp += new System.Windows.Forms.MouseEventHandler(this.lblImageFromFile_MouseUp);
            // 
            // tblHistory
            // 
            this.tblHistory.BackColor = System.Drawing.Color.Transparent;
            this.tblHistory.ColumnCount = 1;
            this.tblHistory.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tblHistory.Location = new System.Drawing.Point(2, 10);
            this.tblHistory.Margin = new System.Windows.Forms.Padding(3, 10, 3, 3);
            this.tblHistory.Name = "tblHistory";
            this.tblHistory.RowCount = 11;
            this.tblHistory.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 22F));
            this.tblHistory.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 22F));
            this.tblHistory.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 22F));
            this.tblHistory.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 22F));
            this.tblHistory.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 22F));
            this.tblHistory.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 22F));
            this.tblHistory.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 22F));
            this.tblHistory.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 22F));
            this.tblHistory.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 22F));
            this.tblHistory.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 22F));
            this.tblHistory.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 22F));
            this.tblHistory.Size = new System.Drawing.Size(270, 226);
            this.tblHistory.TabIndex = 0;
            // 
            // chkShowNext
            // 
            this.chkShowNext.AutoSize = true;
            this.chkShowNext.BackColor = System.Drawing.Color.Transparent;
            this.chkShowNext.Location = new System.Drawing.Point(661, 563);
            this.chkShowNext.Name = "chkShowNext";
            this.chkShowNext.Size = new System.Drawing.Size(134, 17);
            this.chkShowNext.TabIndex = 7;
            this.chkShowNext.Text = "次回から表示しない";
            this.chkShowNext.UseVisualStyleBackColor = false;
            this.chkShowNext.CheckedChanged += new System.EventHandler(this.chkShowNext_CheckedChanged);
            // 
            // lblTwain
            // 
            this.lblTwain.AutoSize = true;
            this.lblTwain.BackColor = System.Drawing.Color.Transparent;
            this.lblTwain.Location = new System.Drawing.Point(50, 277);
            this.lblTwain.Name = "lblTwain";
            this.lblTwain.Size = new System.Drawing.Size(151, 13);
            this.lblTwain.TabIndex = 8;
            this.lblTwain.Text = "機器が選択されていません";
            // 
            // lblTwainSetting
            // 
            this.lblTwainSetting.BackColor = System.Drawing.Color.Transparent;
            this.lblTwainSetting.Cursor = System.Windows.Forms.Cursors.Hand;
            this.lblTwainSetting.Font = new System.Drawing.Font("Meiryo UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblTwainSetting.Image = global::Itipro8.Properties.Resources.TWAIN_00;
            this.lblTwainSetting.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.lblTwainSetting.Location = new System.Drawing.Point(264, 302);
            this.lblTwainSetting.Name = "lblTwainSetting";
            this.lblTwainSetting.Size = new System.Drawing.Size(145, 25);
            this.lblTwainSetting.TabIndex = 0;
            this.lblTwainSetting.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.lblTwainSetting.Click += new System.EventHandler(this.lblTwainSetting_Click);
            this.lblTwainSetting.MouseDown += new System.Windows.Forms.MouseEventHandler(this.lblTwainSetting_MouseDown);
            this.lblTwainSetting.MouseLeave += new System.EventHandler(this.lblTwainSetting_MouseLeave);
            this.lblTwainSetting.MouseHover += new System.EventHandler(this.lblTwainSetting_MouseHover);
            this.lblTwainSetting.MouseUp += new System.Windows.Forms.MouseEventHandler(this.lblTwainSetting_MouseUp);
            // 
            // groupBox1
            // 
            this.groupBox1.BackColor = System.Drawing.Color.Transparent;
            this.groupBox1.Controls.Add(this.tblHistory);
            this.groupBox1.Location = new System.Drawing.Point(482, 260);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(278, 236);
            this.groupBox1.TabIndex = 9;
            this.groupBox1.TabStop = false;
            // 
            // toolTip1
            // 
            this.toolTip1.AutoPopDelay = 5000;
            this.toolTip1.InitialDelay = 500;
            this.toolTip1.ReshowDelay = 500;
            this.toolTip1.ShowAlways = true;
            // 
            // lblTutorial
            // 
            this.lblTutorial.BackColor = System.Drawing.Color.Transparent;
            this.lblTutorial.Cursor = System.Windows.Forms.Cursors.Hand;
            this.lblTutorial.Font = new System.Drawing.Font("Meiryo UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblTutorial.Image = global::Itipro8.Properties.Resources.tutorial_00;
            this.lblTutorial.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.lblTutorial.Location = new System.Drawing.Point(491, 550);
            this.lblTutorial.Name = "lblTutorial";
            this.lblTutorial.Size = new System.Drawing.Size(145, 34);
            this.lblTutorial.TabIndex = 10;
            this.lblTutorial.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.lblTutorial.Click += new System.EventHandler(this.lblTutorial_Click);
            this.lblTutorial.MouseDown += new System.Windows.Forms.MouseEventHandler(this.lblTutorial_MouseDown);
            this.lblTutorial.MouseLeave += new System.EventHandler(this.lblTutorial_MouseLeave);
            this.lblTutorial.MouseHover += new System.EventHandler(this.lblTutorial_MouseHover);
            this.lblTutorial.MouseUp += new System.Windows.Forms.MouseEventHandler(this.lblTutorial_MouseUp);
            // 
            // StartUpDialog
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.ClientSize = new System.Drawing.Size(801, 600);
            this.Controls.Add(this.lblTutorial);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.lblTwain);
            this.Controls.Add(this.chkShowNext);
            this.Controls.Add(this.lblItiproOpen);
            this.Controls.Add(this.lblTwainSetting);
            this.Controls.Add(this.lblImageFromScanner);
            this.Controls.Add(this.lblImageFromFile);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "StartUpDialog";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "スタートウィンドウ";
            this.Load += new System.EventHandler(this.Form_Load);
            this.groupBox1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

		}
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.ToolTip toolTip1;
		/// <summary>
		/// Tooltip for the recent-file labels, replaced on every call to UpdateControls.
		/// </summary>
		private ToolTip m_tipRecentFile;

		private void Form_Load(object sender, System.EventArgs e)
		{
			toolTip1.SetToolTip(lblItiproOpen, Properties.Resources.TipFileOpen);
			toolTip1.SetToolTip(lblImageFromFile, Properties.Resources.TipImageOpen);
			toolTip1.SetToolTip(lblImageFromScanner, Properties.Resources.TipScannerRead);
			toolTip1.SetToolTip(lblTwainSetting, Properties.Resources.TipTwainSetting);
			toolTip1.SetToolTip(chkShowNext, Properties.Resources.TipShowNext);
			
			// ツールストリップのレイアウトを更新する。
			ItiApp.MainFrame.UpdateToolStrip();
            try
            {
                ItiDocument.GetTwainState();
                // WorkPath is joined to the file name with no separator, so it must end with one.
                // A missing or empty file throws (an empty file makes ReadLine return null) and
                // falls to the catch, which shows "no device selected"; the using block closes
                // the file on the way.
                using (StreamReader selectedTwainReader = File.OpenText(ItiApp.WorkPath + "SelectedTwain.dat"))
                {
                    String sTemp = selectedTwainReader.ReadLine();
                    // The literal NONE on the first line means no device is chosen; any other
                    // first line is shown as the device name.
                    if (sTemp.CompareTo("NONE") == 0)
                    {
                        lblTwain.Text = "機器が選択されていません";
                    }
                    else
                    {
                        lblTwain.Text = sTemp;
                    }
                }
            }
            catch (Exception)
            {
                lblTwain.Text = "機器が選択されていません";
            }
            // The recent-file rows are built last, after the tooltips and the device label are
            // set.
            UpdateControls();
		}
				
        /// <summary>
        /// モードによって、コントロールの活性・不活性を再設定
        /// </summary>
		public void UpdateMode(int mode)
		{
			// Modes 0 and 1 both enable the open-file label and the history table; any other value
			// leaves them as they are.
			if (mode == 0) //最初のまどを表示
			{
				lblItiproOpen.Enabled = true;
				tblHistory.Enabled = true;
			}
			else if (mode == 1) //スタートアップスレッドで表示
			{
				lblItiproOpen.Enabled = true;
				tblHistory.Enabled = true;
			}
		}

        /// <summary>
        /// 更新
        /// </summary>
		public void UpdateControls()
		{
			// Rebuilt from the registry list on every call. The click handler indexes this copy,
			// so after removing an entry it calls this method again to keep the labels and the
			// list in step.
			m_strRecentFiles.Clear();
			
            foreach(String sFileName in  ItiRegistry.AutoValue.RecentFileList)
			{
				m_strRecentFiles.Add(sFileName);
			}
			
            
            // Labels from the previous build leave the table and are disposed first; otherwise
            // old rows would stay beside the new ones.
            if( lbl_No != null)
			{
				for(int i = 0; i < lbl_No.Length; i++)
				{
					this.tblHistory.Controls.Remove(lbl_No[i]);
					lbl_No[i].Dispose();
				}
				
                lbl_No = null;
			}
			
			// The array length equals the file count, so an empty list gives no rows.
			lbl_No = new Label[m_strRecentFiles.Count];
			// The tooltip of the previous build goes with its labels.
			if (m_tipRecentFile != null)
				m_tipRecentFile.Dispose();
			// Created in components, so the form's Dispose also releases it.
			ToolTip tip = m_tipRecentFile = new ToolTip(components);
			tip.AutoPopDelay = 5000;
			tip.InitialDelay = 500;
			tip.ReshowDelay = 500;
			tip.ShowAlways = true;

			for(int i = 0; i < m_strRecentFiles.Count; i++)
			{
				lbl_No[i] = new Label();
				lbl_No[i].Dock = DockStyle.None;
				lbl_No[i].UseMnemonic = false;
				lbl_No[i].AutoSize = true;
				// Row i shows the entry counted from the end of the list: with three files, row 0
				// shows index 2 and row 2 shows index 0, so the last entry gets number 1.
				String sPath = m_strRecentFiles[m_strRecentFiles.Count-1-i];
				// Keeps the text after the last directory separator, e.g. "C:\docs\a.iti" gives "a.iti".
				// With no separator, LastIndexOf is -1 and the whole string is kept.
				sPath = sPath.Substring(sPath.LastIndexOf(Path.DirectorySeparatorChar)+1, sPath.Length-sPath.LastIndexOf(Path.DirectorySeparatorChar)-1);
                // UseMnemonic is off, so an '&' in a file name is shown as written.
                lbl_No[i].Text = Convert.ToString(i+1) + "." + sPath;
				lbl_No[i].Cursor = Cursors.Hand;
				lbl_No[i].Visible = true;
				lbl_No[i].Click+=new EventHandler(lblRecentFile_Click);

				// Placed in column 0, row i of the history table.
				tblHistory.Controls.Add(lbl_No[i], 0, i);

				// The tooltip shows the full path, while the label shows only the name.
				tip.SetToolTip(lbl_No[i], m_strRecentFiles[m_strRecentFiles.Count-1-i]);
			}

			// The box is the inverse of the stored setting; if this changes Checked, the
			// CheckedChanged handler writes the same value back and flips bFirstShown.
			chkShowNext.Checked = !(ItiRegistry.AutoValue.ShowStartUpDialog);
		}

		/// <summary>
		/// Finds the clicked label by reference in lbl_No. Its position i maps to list entry
		/// Count-1-i, the same mapping UpdateControls used.
		/// </summary>
		private void lblRecentFile_Click( object sender, EventArgs e)
		{
			//履歴の削除
			for( int i = 0; i < lbl_No.Length; i++)
			{
				if(lbl_No[i] == ((Label)sender))
				{
					// A missing file is reported, removed from the registry list and the rows
					// rebuilt, then the main frame's recent list is refreshed with an empty
					// argument.
					if(System.IO.File.Exists( m_strRecentFiles[m_strRecentFiles.Count-1-i]) == false)
					{
						MessageBox.Show(String.Format(Properties.Resources.FileNoFile, m_strRecentFiles[m_strRecentFiles.Count - 1 - i]), Application.ProductName);
						ItiRegistry.AutoValue.RecentFileList.Remove(m_strRecentFiles[m_strRecentFiles.Count-1-i]);
						UpdateControls();
                        ItiApp.MainFrame.UpdateRecentFileList("");
                        return;
					}
                    // An existing file goes to the main frame as a FileOpen request carrying its
                    // full path.
                    ItiApp.MainFrame.ProcessReqireOfStartUpDlg(ItiStartUpReqire.FileOpen, m_strRecentFiles[m_strRecentFiles.Count - 1 - i], bFirstShown);
					return;
				}
			}
		}
	
		private void lblItiproOpen_Click(object sender, System.EventArgs e)
		{
            // Same FileOpen request as a recent-file click, but with an empty path instead of a
            // chosen file.
            ItiApp.MainFrame.ProcessReqireOfStartUpDlg(ItiStartUpReqire.FileOpen, "", bFirstShown);
		}
		
		private void lblImageFromFile_Click(object sender, System.EventArgs e)
		{
            ItiApp.MainFrame.ProcessReqireOfStartUpDlg(ItiStartUpReqire.ImageFromFile, "", bFirstShown);
		}
		
		private void lblImageFromScanner_Click(object sender, System.EventArgs e)
		{
            // Both this dialog and the main frame are disabled before the scanner request is
            // passed on.
            Enabled = false;
			ItiApp.MainFrame.Enabled = false;
            ItiApp.MainFrame.ProcessReqireOfStartUpDlg(ItiStartUpReqire.ImageFromScanner, "", bFirstShown);
		}
		
		protected override bool ProcessCmdKey( ref Message msg, Keys keyData)
		{
			// Escape closes the form, and the key is still handed to the base handler afterwards.
			if( keyData == Keys.Escape)
			{
				Close();
			}
			return base.ProcessCmdKey( ref msg, keyData);
		}

		protected override void OnClosed(EventArgs e)
		{
			base.OnClosed(e);
				
			// Runs after the base close handling, so every close, by Escape or otherwise, sends
			// ClosedByUser with the current bFirstShown.
			ItiApp.MainFrame.ProcessReqireOfStartUpDlg(ItiStartUpReqire.ClosedByUser, "", bFirstShown);
		}
		
		private void lblTwainSetting_Click(object sender, System.EventArgs e)
		{
			// Disabled while the device picker runs and enabled again at the end whether or not it
			// succeeded, since the catch does not rethrow.
			Enabled = false;

            try
            {

                // Only when SelectTwain returns true is the state checked and the name file read
                // again.
                if (ItiDocument.SelectTwain(this.Handle))
                {
                    //スキャナのチェック
                    int iState = ItiDocument.GetTwainState();
                    // Any state other than 3 shows a warning, but the label is still updated from
                    // the file.
                    if (iState != 3)
                    {
                        MessageBox.Show("スキャナからの読み取りができませんでした。スキャナの接続を確認してください。", Application.ProductName);
                    }
                    //選択されたTWAIN名の取得
                    using (StreamReader selectedTwainReader = File.OpenText(ItiApp.WorkPath + "SelectedTwain.dat"))
                    {
                        String sTemp = selectedTwainReader.ReadLine();
                        if (sTemp.CompareTo("NONE") == 0)
                        {
                            lblTwain.Text = "機器が選択されていません";
                        }
                        else
                        {
                            lblTwain.Text = sTemp;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, including a missing or empty name file, shows "no device" and
                // writes the exception message to the log.
                lblTwain.Text = "機器が選択されていません";
                ItiApp.WriteEVNETECLogFile(ex.Message);
            }
			Enabled = true;
		}

		/// <summary>
		/// Pressed shows the _02 image, MouseUp and MouseHover show _01, and MouseLeave returns to
		/// _00; the other image labels below follow the same pattern.
		/// </summary>
		private void lblImageFromScanner_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			lblImageFromScanner.Image = Properties.Resources.Scanner_02;
		}

		private void lblImageFromScanner_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			lblImageFromScanner.Image = Properties.Resources.Scanner_01;
		}

		private void lblImageFromScanner_MouseHover(object sender, EventArgs e)
		{
			lblImageFromScanner.Image = Properties.Resources.Scanner_01;
		}

		private void lblImageFromScanner_MouseLeave(object sender, EventArgs e)
		{
			lblImageFromScanner.Image = Properties.Resources.Scanner_00;
		}

		private void lblTwainSetting_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			lblTwainSetting.Image = Properties.Resources.TWAIN_01;
		}

		private void lblTwainSetting_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			lblTwainSetting.Image = Properties.Resources.TWAIN_02;
		}

		private void lblTwainSetting_MouseLeave(object sender, EventArgs e)
		{
			lblTwainSetting.Image = Properties.Resources.TWAIN_00;
		}

		private void lblTwainSetting_MouseHover(object sender, EventArgs e)
		{
			lblTwainSetting.Image = Properties.Resources.TWAIN_01;
		}

		private void lblImageFromFile_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			lblImageFromFile.Image = Properties.Resources.Bitmap_02;
		}

		private void lblImageFromFile_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			lblImageFromFile.Image = Properties.Resources.Bitmap_01;
		}

		private void lblImageFromFile_MouseHover(object sender, EventArgs e)
		{
			lblImageFromFile.Image = Properties.Resources.Bitmap_01;
		}

		private void lblImageFromFile_MouseLeave(object sender, EventArgs e)
		{
			lblImageFromFile.Image = Properties.Resources.Bitmap_00;
		}

		private void lblItiproOpen_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			lblItiproOpen.Image = Properties.Resources.FileOpen_02;
		}

		private void lblItiproOpen_MouseHover(object sender, EventArgs e)
		{
			lblItiproOpen.Image = Properties.Resources.FileOpen_01;
		}

		private void lblItiproOpen_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			lblItiproOpen.Image = Properties.Resources.FileOpen_01;
		}

		private void lblItiproOpen_MouseLeave(object sender, EventArgs e)
		{
			lblItiproOpen.Image = Properties.Resources.FileOpen_00;
		}
		private System.Windows.Forms.Label lblTutorial;

		private void lblTutorial_Click(object sender, System.EventArgs e)
		{
			// Reuses the main frame's tutorial menu handler, passing this label as the sender.
			ItiApp.MainFrame.menuHelpTutorial_Click(sender, e);
		}

		private void lblTutorial_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			lblTutorial.Image = Properties.Resources.tutorial_01;
		}

		private void lblTutorial_MouseLeave(object sender, EventArgs e)
		{
			lblTutorial.Image = Properties.Resources.tutorial_00;
		}

		private void lblTutorial_MouseHover(object sender, EventArgs e)
		{
			lblTutorial.Image = Properties.Resources.tutorial_01;
		}

		private void lblTutorial_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			lblTutorial.Image = Properties.Resources.tutorial_02;
		}

		/// <summary>
		/// Starts false and is sent with every request to the main frame.
		/// </summary>
		public bool bFirstShown = false;

		/// <summary>
		/// Recent-file labels, index i matching table row i; null until UpdateControls first runs.
		/// </summary>
		private Label[] lbl_No = null;
	}

}
