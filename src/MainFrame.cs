/*
 * Builds the main editing window: menu, toolbar, rulers, a workspace that paints the page, a
 * property grid and a text box laid over the selected text field. Mouse input on the workspace,
 * the text box and the rulers is turned into workspace client coordinates and passed to the shared
 * ItiObjectView. The view and this form refer to the same document, which SetDocument switches for
 * both. Edits take an undo snapshot through ItiUndoRedoAction.Add before they change the object
 * list. After state changes, UpdateToolStrip refreshes the check marks, the enabled items and the
 * title. Typed text reaches the document only through CommitTextEditor, which is called before
 * saving, undoing, switching fields and closing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using FarPoint.Win.Spread;
using Itipro8.MainClasses;
using Itipro8.Objects;
using Itipro8.PropSheet;

namespace Itipro8
{
    /// <summary>
    /// スタートウィンドウからの要求
    /// </summary>
    public enum ItiStartUpReqire
    {
        FileOpen,
        ImageFromFile,
        ImageFromScanner,
        /// <summary>
        /// Reported when the user closes the start window; the handler drops the dialog reference
        /// and re-enables this form.
        /// </summary>
        ClosedByUser
    }

    /// <summary>
    /// ページを表示するワークスペース
    /// </summary>
    public class ItiWorkspace : PictureBox
    {
        /// <summary>
        /// タッチ入力を処理中の場合、true
        /// </summary>
        public bool bTouchSelecting;
    }

    /// <summary>
    /// 選択した文字欄の上に置く入力エディタ
    /// </summary>
    public class ItiTextEditor : TextBox
    {
        /// <summary>
        /// CommitTextEditor writes the text back only in the CANDIDATING state, which is set by
        /// user typing.
        /// </summary>
        public EDITOR_STATE State = EDITOR_STATE.INACTIVE;
    }

    /// <summary>
    /// メインウィンドウ（ページ編集、ツールストリップ、プロパティ、メニュー）
    /// </summary>
    public class MainFrame : Form
    {
        /// <summary>
        /// 開いているドキュメント
        /// </summary>
        public ItiDocument Document { get; private set; }

        public ItiWorkspace Workspace = new ItiWorkspace { Dock = DockStyle.Fill, BackColor = Color.DimGray };
        /// <summary>
        /// Added as a child of Workspace, so its Left and Top are workspace client coordinates.
        /// </summary>
        public ItiTextEditor TextEditor = new ItiTextEditor { Multiline = true, Visible = false, BorderStyle = BorderStyle.FixedSingle };
        /// <summary>
        /// Passed to UpdateSheet whenever committed text changes a text field.
        /// </summary>
        public SheetView SheetForFormula = new SheetView();

        internal ItiObjectView m_view = new ItiObjectView();
        /// <summary>
        /// Null whenever no start window is open. ShowStartUpDialog uses this to keep a single
        /// instance.
        /// </summary>
        internal StartUpDialog m_dlgStartUp;
        internal ItiFormatBox m_formatBox = new ItiFormatBox();
        internal PropertyGrid m_propertyGrid = new PropertyGrid { Dock = DockStyle.Right, Width = 260 };
        /// <summary>
        /// One button per creation mode; UpdateToolStrip checks only the button for the current
        /// mode.
        /// </summary>
        internal Dictionary<ItiEnumCreateOption, ToolStripButton> m_dicModeButtons = new Dictionary<ItiEnumCreateOption, ToolStripButton>();
        internal ToolStripComboBox cmbShape = new ToolStripComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
        private ToolStripMenuItem menuSave, menuUndo, menuRedo, menuRecent, menuLockGuide, menuInputText;
        private ToolStripButton tbSave, tbUndo, tbRedo;
        private Panel rulerTop = new Panel { Dock = DockStyle.Top, Height = 20, BackColor = Color.WhiteSmoke, Cursor = Cursors.HSplit };
        private Panel rulerLeft = new Panel { Dock = DockStyle.Left, Width = 20, BackColor = Color.WhiteSmoke, Cursor = Cursors.VSplit };
        /// <summary>
        /// Text field the editor is currently bound to, or null.
        /// </summary>
        private ItiRect m_editRect;
        /// <summary>
        /// True while PlaceTextEditor loads a field's text, so that loading is not taken for user
        /// typing.
        /// </summary>
        private bool m_bLoadingEditor;

        public MainFrame()
        {
            Text = "Itipro8";
            ClientSize = new Size(1000, 720);
            // Lets the form see key releases first, so releasing Space resets the workspace cursor
            // even while a child has focus.
            KeyPreview = true;
            KeyUp += MainFrame_KeyUp;

            MenuStrip menu = new MenuStrip();
            ToolStripMenuItem file = new ToolStripMenuItem("ファイル(&F)");
            file.DropDownItems.Add(new ToolStripMenuItem("開く(&O)...", null, delegate { ProcessReqireOfStartUpDlg(ItiStartUpReqire.FileOpen, "", false); }) { ShortcutKeys = Keys.Control | Keys.O });
            file.DropDownItems.Add(new ToolStripMenuItem("画像ファイルを開く(&I)...", null, delegate { ProcessReqireOfStartUpDlg(ItiStartUpReqire.ImageFromFile, "", false); }));
            file.DropDownItems.Add(menuSave = new ToolStripMenuItem("上書き保存(&S)", null, delegate { SaveDocument(false); }) { ShortcutKeys = Keys.Control | Keys.S });
            file.DropDownItems.Add(new ToolStripMenuItem("名前を付けて保存(&A)...", null, delegate { SaveDocument(true); }));
            file.DropDownItems.Add(menuRecent = new ToolStripMenuItem("最近使ったファイル(&R)"));
            file.DropDownItems.Add(new ToolStripMenuItem("スタートウィンドウ(&W)", null, delegate { ShowStartUpDialog(1); }));
            file.DropDownItems.Add(new ToolStripMenuItem("終了(&X)", null, delegate { Close(); }));
            ToolStripMenuItem edit = new ToolStripMenuItem("編集(&E)");
            edit.DropDownItems.Add(menuUndo = new ToolStripMenuItem("元に戻す(&U)", null, delegate { UndoRedo(true); }) { ShortcutKeys = Keys.Control | Keys.Z });
            edit.DropDownItems.Add(menuRedo = new ToolStripMenuItem("やり直し(&R)", null, delegate { UndoRedo(false); }) { ShortcutKeys = Keys.Control | Keys.Y });
            edit.DropDownItems.Add(new ToolStripMenuItem("グループ化(&G)", null, delegate { GroupSelectedObjects(); }) { ShortcutKeys = Keys.Control | Keys.G });
            edit.DropDownItems.Add(menuLockGuide = new ToolStripMenuItem("ガイドをロック(&L)", null, delegate { if (Document != null) { Document.m_bLockGuid = !Document.m_bLockGuid; Document.IsModified = true; UpdateToolStrip(); } }));
            edit.DropDownItems.Add(menuInputText = new ToolStripMenuItem("文字の自動入力(&T)", null, delegate { ItiRegistry.AutoValue.InputTextStatus = !ItiRegistry.AutoValue.InputTextStatus; PlaceTextEditor(); UpdateToolStrip(); }));
            ToolStripMenuItem help = new ToolStripMenuItem("ヘルプ(&H)");
            help.DropDownItems.Add(new ToolStripMenuItem("チュートリアル(&T)", null, menuHelpTutorial_Click));
            menu.Items.AddRange(new ToolStripItem[] { file, edit, help });

            ToolStrip tools = new ToolStrip();
            tools.Items.Add(new ToolStripButton("開く", null, delegate { ProcessReqireOfStartUpDlg(ItiStartUpReqire.FileOpen, "", false); }));
            tools.Items.Add(tbSave = new ToolStripButton("保存", null, delegate { SaveDocument(false); }));
            tools.Items.Add(tbUndo = new ToolStripButton("元に戻す", null, delegate { UndoRedo(true); }));
            tools.Items.Add(tbRedo = new ToolStripButton("やり直し", null, delegate { UndoRedo(false); }));
            tools.Items.Add(new ToolStripSeparator());
            // Indexed by the enum's integer value, so the names must follow the order of
            // ItiEnumCreateOption and cover every value.
            string[] modeNames = { "選択", "文字欄", "画像", "図形", "罫線", "表連結", "ラベル表", "認識領域", "チェック" };
            foreach (ItiEnumCreateOption mode in Enum.GetValues(typeof(ItiEnumCreateOption)))
            {
                // Copied to a local so each button's delegate captures its own mode.
                ItiEnumCreateOption m = mode;
                ToolStripButton button = new ToolStripButton(modeNames[(int)mode], null, delegate { m_view.m_itiCreateOption = m; UpdateToolStrip(); });
                m_dicModeButtons[mode] = button;
                tools.Items.Add(button);
            }
            foreach (ItiKindShape kind in Enum.GetValues(typeof(ItiKindShape)))
                if (kind != ItiKindShape.none)
                    cmbShape.Items.Add(kind);
            // Set before the handler below is attached, so the initial selection neither changes
            // the mode nor writes the setting.
            cmbShape.SelectedItem = m_view.CreatingShape;
            cmbShape.SelectedIndexChanged += delegate
            {
                // Picking a shape also saves it as the default shape kind and switches to shape
                // creation.
                m_view.CreatingShape = (ItiKindShape)cmbShape.SelectedItem;
                ItiRegistry.AutoValue.ItiShapeNType = (int)m_view.CreatingShape;
                m_view.m_itiCreateOption = ItiEnumCreateOption.createShap;
                UpdateToolStrip();
            };
            tools.Items.Add(cmbShape);

            Workspace.MouseDown += m_view.On_LButtonDown;
            Workspace.MouseMove += m_view.On_MouseMove;
            Workspace.MouseUp += Workspace_MouseUp;
            Workspace.Paint += m_view.On_Paint;
            Workspace.Resize += delegate { FitZoom(); };
            Workspace.Controls.Add(TextEditor);
            // The editor covers the page, so its mouse events are shifted by its position and
            // handled as if they happened on the workspace beneath it.
            TextEditor.MouseDown += delegate (object s, MouseEventArgs e) { m_view.On_LButtonDown(Workspace, FromEditor(e)); };
            TextEditor.MouseMove += delegate (object s, MouseEventArgs e) { m_view.On_MouseMove(Workspace, FromEditor(e)); };
            TextEditor.MouseUp += delegate (object s, MouseEventArgs e) { Workspace_MouseUp(Workspace, FromEditor(e)); };
            // Only changes made outside a load mark the editor as having text to commit.
            TextEditor.TextChanged += delegate { if (!m_bLoadingEditor) TextEditor.State = EDITOR_STATE.CANDIDATING; };
            // Enter commits, and SuppressKeyPress keeps the newline out of the multiline box.
            TextEditor.KeyDown += delegate (object s, KeyEventArgs e) { if (e.KeyCode == Keys.Enter) { CommitTextEditor(); e.SuppressKeyPress = true; } };
            TextEditor.Leave += delegate { CommitTextEditor(); };
            foreach (Panel ruler in new Panel[] { rulerTop, rulerLeft })
            {
                Panel r = ruler;
                // Only the left button starts a ruler drag. The flag tells the view whether the
                // top or the left ruler was pressed.
                r.MouseDown += delegate (object s, MouseEventArgs e) { if (e.Button == MouseButtons.Left) { m_view.On_RulerMouseDown(r == rulerTop, FromRuler(r, e).Location); Workspace.Invalidate(); } };
                r.MouseMove += delegate (object s, MouseEventArgs e) { m_view.On_MouseMove(Workspace, FromRuler(r, e)); };
                r.MouseUp += delegate (object s, MouseEventArgs e) { Workspace_MouseUp(Workspace, FromRuler(r, e)); };
            }
            // Any property grid edit marks the document modified and repaints.
            m_propertyGrid.PropertyValueChanged += delegate { if (Document != null) Document.IsModified = true; Workspace.Invalidate(); UpdateToolStrip(); };

            // Docked controls are laid out from the last one added: the menu and toolbar take the
            // top edge, then the property grid takes the right, and the editor panel fills the
            // rest. Inside the panel, the top ruler spans the full width before the left ruler and
            // the workspace.
            Panel editor = new Panel { Dock = DockStyle.Fill };
            editor.Controls.Add(Workspace);
            editor.Controls.Add(rulerLeft);
            editor.Controls.Add(rulerTop);
            Controls.Add(editor);
            Controls.Add(m_propertyGrid);
            Controls.Add(tools);
            Controls.Add(menu);
            MainMenuStrip = menu;
            // An empty path only builds the recent files menu from the stored list.
            UpdateRecentFileList("");
            UpdateToolStrip();
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            // Shown only after the main window is visible, so the start window has a shown owner.
            if (ItiRegistry.AutoValue.ShowStartUpDialog)
                ShowStartUpDialog(0);
        }

        private MouseEventArgs FromEditor(MouseEventArgs e)
        {
            // A click at (5,3) inside an editor placed at Left 100 and Top 40 becomes (105,43) on
            // the workspace.
            return new MouseEventArgs(e.Button, e.Clicks, e.X + TextEditor.Left, e.Y + TextEditor.Top, e.Delta);
        }

        private MouseEventArgs FromRuler(Control ruler, MouseEventArgs e)
        {
            // Goes through screen coordinates, because a ruler and the workspace have different
            // origins.
            Point p = Workspace.PointToClient(ruler.PointToScreen(e.Location));
            return new MouseEventArgs(e.Button, e.Clicks, p.X, p.Y, e.Delta);
        }

        private void Workspace_MouseUp(object sender, MouseEventArgs e)
        {
            // Only left-button releases with an open document reach the view.
            if (e.Button == MouseButtons.Left && Document != null)
                m_view.On_LButtonUp(sender, e);
        }

        /// <summary>
        /// ページ全体がワークスペースに収まる倍率にする
        /// </summary>
        private void FitZoom()
        {
            // Chooses the smaller of the width and height ratios, keeping a 20 pixel margin. A
            // 800x600 workspace with a 1600x1000 image gives 780/1600 = 0.4875 and 580/1000 =
            // 0.58, so the zoom is 0.4875. The 0.01 floor keeps the zoom positive when the
            // workspace is tiny.
            if (Document != null && Document.BackgroundImage != null)
                Document.m_fZoom = Math.Max(0.01f, Math.Min((Workspace.ClientSize.Width - 20f) / Document.BackgroundImage.Width, (Workspace.ClientSize.Height - 20f) / Document.BackgroundImage.Height));
            // The editor is repositioned because its bounds depend on the zoom.
            PlaceTextEditor();
            Workspace.Invalidate();
        }

        #region スタートウィンドウ・ドキュメント

        /// <summary>
        /// スタートウィンドウを表示する（mode 0 は起動時、1 はメニューから）
        /// </summary>
        public void ShowStartUpDialog(int mode)
        {
            // A second request brings the existing window forward instead of opening another.
            if (m_dlgStartUp != null)
            {
                m_dlgStartUp.Activate();
                return;
            }
            m_dlgStartUp = new StartUpDialog();
            m_dlgStartUp.UpdateMode(mode);
            m_dlgStartUp.Show(this);
        }

        private void CloseStartUpDialog()
        {
            if (m_dlgStartUp != null)
                m_dlgStartUp.Close();
        }

        /// <summary>
        /// スタートウィンドウ（とメニュー）からの要求を処理する
        /// </summary>
        public void ProcessReqireOfStartUpDlg(ItiStartUpReqire reqire, string path, bool bFirstShown)
        {
            switch (reqire)
            {
                case ItiStartUpReqire.FileOpen:
                    // An empty path comes from the menu or toolbar and means the user is asked for
                    // a file.
                    if (path == "")
                    {
                        using (OpenFileDialog dlg = new OpenFileDialog { Filter = "Itipro8 文書 (*.iti)|*.iti" })
                        {
                            // Cancelling leaves the start window open and the current document
                            // unchanged.
                            if (dlg.ShowDialog(this) != DialogResult.OK)
                                return;
                            path = dlg.FileName;
                        }
                    }
                    // The start window closes only when the document actually opened.
                    if (OpenDocument(path))
                        CloseStartUpDialog();
                    break;
                case ItiStartUpReqire.ImageFromFile:
                    using (OpenFileDialog dlg = new OpenFileDialog { Filter = Extension.ImageCodec.DecodeFilterString })
                    {
                        if (dlg.ShowDialog(this) != DialogResult.OK)
                            return;
                        if (OpenImageFile(dlg.FileName))
                            CloseStartUpDialog();
                    }
                    break;
                case ItiStartUpReqire.ImageFromScanner:
                    bool bScanned = false;
                    try
                    {
                        // Null means no scanner source is set, which is a different case from a
                        // read failure (an exception).
                        Bitmap page = ItiDocument.AcquireTwain();
                        if (page == null)
                            MessageBox.Show("スキャナが選択されていません。スキャナの設定で機器を選んでください。", Application.ProductName);
                        else
                        {
                            // A scanned page is a new, unsaved document, so it starts as modified
                            // and Save is enabled.
                            SetDocument(new ItiDocument(page) { IsModified = true });
                            bScanned = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        ItiApp.WriteEVNETECLogFile(ex.Message);
                        MessageBox.Show("スキャナからの読み取りができませんでした。スキャナの接続を確認してください。", Application.ProductName);
                    }
                    finally
                    {
                        // Runs in every case so both windows can be used again after a scan
                        // attempt.
                        Enabled = true;
                        if (m_dlgStartUp != null)
                            m_dlgStartUp.Enabled = true;
                    }
                    // Closed after the finally block, only after a page was actually loaded.
                    if (bScanned)
                        CloseStartUpDialog();
                    break;
                case ItiStartUpReqire.ClosedByUser:
                    // Forgetting the reference lets the next ShowStartUpDialog create a new
                    // window.
                    m_dlgStartUp = null;
                    Enabled = true;
                    break;
            }
        }

        /// <summary>
        /// 画像ファイルを背景にした新しいドキュメントを開く。読めない場合はメッセージを出して false。
        /// </summary>
        public bool OpenImageFile(string path)
        {
            // Null from the decoder is treated as an unreadable image.
            Bitmap image = Extension.ImageCodec.Decode(path);
            if (image == null)
            {
                MessageBox.Show(Path.GetFileName(path) + Properties.Resources.InvalidBackImageName, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return false;
            }
            SetDocument(new ItiDocument(image) { IsModified = true });
            return true;
        }

        public bool OpenDocument(string path)
        {
            try
            {
                // Any failure while opening leaves the current document as it is, and the full
                // exception is logged. The recent list changes only on success.
                SetDocument(ItiDocument.Open(path));
                UpdateRecentFileList(path);
                return true;
            }
            catch (Exception ex)
            {
                ItiApp.WriteEVNETECLogFile(ex.ToString());
                MessageBox.Show(path + " を開けません。", Application.ProductName);
                return false;
            }
        }

        /// <summary>
        /// 上書き保存（保存先がないか bAskPath の場合は保存先を聞く）
        /// </summary>
        public void SaveDocument(bool bAskPath)
        {
            if (Document == null)
                return;
            // Pending typed text is committed first so it is included in the saved file.
            CommitTextEditor();
            string path = Document.FilePath;
            // No file path yet, or "save as", means the user is asked where to save.
            if (path == null || bAskPath)
            {
                using (SaveFileDialog dlg = new SaveFileDialog { Filter = "Itipro8 文書 (*.iti)|*.iti" })
                {
                    if (dlg.ShowDialog(this) != DialogResult.OK)
                        return;
                    path = dlg.FileName;
                }
            }
            Document.Save(path);
            // The saved path becomes the newest recent file, and the title and Save state are
            // refreshed.
            UpdateRecentFileList(path);
            UpdateToolStrip();
        }

        internal void SetDocument(ItiDocument doc)
        {
            // Selection is cleared before Document is replaced, so the view releases objects of
            // the old document.
            m_formatBox.Hide();
            m_view.ClearSelectObjectList(Workspace, true);
            Document = doc;
            m_view.Document = doc;
            m_view.m_itiCreateOption = ItiEnumCreateOption.select;
            // Undo steps hold objects of the previous document, so the history is discarded.
            ItiUndoRedoAction.Reset();
            // Fits the zoom to the new page image, which also moves the text editor and repaints.
            FitZoom();
            ClearProperty();
            UpdateToolStrip();
        }

        /// <summary>
        /// 最近使ったファイルに path を最新として加え（"" は加えない）、メニューとスタートウィンドウを更新する
        /// </summary>
        public void UpdateRecentFileList(string path)
        {
            // This is the persisted settings list, changed in place, so the next ItiRegistry.Save
            // writes it.
            List<string> list = ItiRegistry.AutoValue.RecentFileList;
            if (path != "")
            {
                // Removing before adding moves an existing entry to the end, which holds the
                // newest entry without duplicates.
                list.Remove(path);
                list.Add(path);
                //スタートウィンドウの表の行数まで
                while (list.Count > 11)
                    list.RemoveAt(0);
            }
            menuRecent.DropDownItems.Clear();
            // Walks backward so the newest file is listed first.
            for (int i = list.Count - 1; i >= 0; i--)
            {
                string file = list[i];
                // Doubling "&" stops WinForms from reading it as a mnemonic. Each delegate
                // captures its own path through the local variable file.
                menuRecent.DropDownItems.Add(new ToolStripMenuItem(Path.GetFileName(file).Replace("&", "&&"), null, delegate { OpenRecentFile(file); }) { ToolTipText = file });
            }
            menuRecent.Enabled = list.Count > 0;
            // The start window is refreshed only when a path was actually added.
            if (m_dlgStartUp != null && path != "")
                m_dlgStartUp.UpdateControls();
        }

        private void OpenRecentFile(string path)
        {
            // A missing file is removed from the list and the menu is rebuilt. The start window is
            // refreshed explicitly, because an empty path does not refresh it.
            if (!File.Exists(path))
            {
                MessageBox.Show(String.Format(Properties.Resources.FileNoFile, path), Application.ProductName);
                ItiRegistry.AutoValue.RecentFileList.Remove(path);
                UpdateRecentFileList("");
                if (m_dlgStartUp != null)
                    m_dlgStartUp.UpdateControls();
                return;
            }
            // Passing the path skips the open dialog.
            ProcessReqireOfStartUpDlg(ItiStartUpReqire.FileOpen, path, false);
        }

        /// <summary>
        /// プログラムの隣のチュートリアルを既定のビューアで開く
        /// </summary>
        public void menuHelpTutorial_Click(object sender, EventArgs e)
        {
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "tutorial.html");
            try
            {
                //Mono は文書を直接実行しようとするので、Unix では xdg-open に渡す
                if (Environment.OSVersion.Platform == PlatformID.Unix)
                    Process.Start("xdg-open", "\"" + path + "\"");
                else
                    Process.Start(path);
            }
            catch (Exception ex)
            {
                // A failure is logged and reported, and the program keeps running.
                ItiApp.WriteEVNETECLogFile(ex.Message);
                MessageBox.Show(path + " を開けません。", Application.ProductName);
            }
        }

        #endregion

        #region ツールストリップ・プロパティ

        /// <summary>
        /// 作成モード、保存、Undo・Redo、メニューの状態を更新する
        /// </summary>
        public void UpdateToolStrip()
        {
            foreach (KeyValuePair<ItiEnumCreateOption, ToolStripButton> pair in m_dicModeButtons)
                pair.Value.Checked = m_view.m_itiCreateOption == pair.Key;
            bool bModified = Document != null && Document.IsModified;
            // Saving is offered only when there are unsaved changes.
            menuSave.Enabled = tbSave.Enabled = bModified;
            // Undo and redo need both a document and a recorded step.
            menuUndo.Enabled = tbUndo.Enabled = Document != null && ItiUndoRedoAction.CanUndo;
            menuRedo.Enabled = tbRedo.Enabled = Document != null && ItiUndoRedoAction.CanRedo;
            menuLockGuide.Checked = Document != null && Document.m_bLockGuid;
            menuInputText.Checked = ItiRegistry.AutoValue.InputTextStatus;
            // An open, modified file a.iti gives the title "Itipro8 - a.iti *"; with no saved path
            // only the asterisk is added.
            Text = "Itipro8" + (Document != null && Document.FilePath != null ? " - " + Path.GetFileName(Document.FilePath) : "") + (bModified ? " *" : "");
        }

        /// <summary>
        /// 選択をプロパティに表示する。数式の項目選択で選ばれた名前は、編集中の数式に加える。
        /// </summary>
        public void ShowProperty()
        {
            // A non-empty SelectedObjectIdx is a name picked while editing a formula. It goes into
            // the format box only when that box is visible, and it is cleared in either case so it
            // is used once.
            if (Document != null && !string.IsNullOrEmpty(Document.SelectedObjectIdx))
            {
                if (m_formatBox.Visible)
                    m_formatBox.InsertFormulaName(Document.SelectedObjectIdx);
                Document.SelectedObjectIdx = null;
            }
            RefreshProperty();
            PlaceTextEditor();
        }

        public void RefreshProperty()
        {
            // Shows every selected object at once, so the grid edits shared properties together.
            m_propertyGrid.SelectedObjects = m_view._selected_objects.ToArray();
        }

        public void ClearProperty()
        {
            m_propertyGrid.SelectedObject = null;
            PlaceTextEditor();
        }

        /// <summary>
        /// 文字欄の書式を開く
        /// </summary>
        public void ShowItiFormatBox(ItiRect rect)
        {
            // A null field is ignored.
            if (rect != null)
                m_formatBox.Edit(rect);
        }

        /// <summary>
        /// 文字欄が1つだけ選ばれている場合、その上に入力エディタを置く。自動入力か欄の入力モードがオンなら入力できる。
        /// </summary>
        private void PlaceTextEditor()
        {
            // The editor is used only when exactly one object is selected and it is an ItiRect.
            ItiRect rect = m_view._selected_objects.Count == 1 ? m_view._selected_objects[0] as ItiRect : null;
            // Previews, fields still being drawn, and fields not in the document's top-level list
            // hide the editor. A field merged into a group by GroupSelectedObjects is no longer in
            // that list.
            if (rect == null || rect.SetPreview || rect.m_bIsCreating || Document == null || !Document.m_listObjects.Contains(rect))
            {
                // Pending text is committed to the old field before the editor is unbound.
                if (m_editRect != null)
                    CommitTextEditor();
                m_editRect = null;
                TextEditor.Visible = false;
                // Also moved far outside the view, so the hidden box cannot sit over the page.
                TextEditor.Bounds = new Rectangle(-1000, -1000, 1, 1);
                return;
            }
            // On a field change, the old field's text is committed first. The new field's text is
            // then loaded under m_bLoadingEditor so TextChanged does not treat it as typing.
            if (rect != m_editRect)
            {
                CommitTextEditor();
                m_editRect = rect;
                m_bLoadingEditor = true;
                TextEditor.Text = rect.Text;
                m_bLoadingEditor = false;
                TextEditor.State = EDITOR_STATE.INACTIVE;
            }
            // Bounds are recalculated on every call, so zooming and moving keep the editor over
            // the field.
            TextEditor.Bounds = m_view.ToControlRect(rect.NormalRegion);
            // Typing is allowed when either the global automatic input setting or the field's own
            // input flag is on.
            TextEditor.ReadOnly = !(ItiRegistry.AutoValue.InputTextStatus || rect.m_bInputTextStatus);
            TextEditor.Visible = true;
        }

        /// <summary>
        /// 入力エディタで入力した文字を文字欄に確定する
        /// </summary>
        public void CommitTextEditor()
        {
            // Only text the user typed is written back.
            if (m_editRect != null && TextEditor.State == EDITOR_STATE.CANDIDATING && Document != null)
            {
                // The whole object list is recorded before the change, so undo restores the
                // previous text.
                ItiUndoRedoAction.Add(Document, 0, int.MaxValue);
                m_editRect.Text = TextEditor.Text;
                m_editRect.UpdateSheet(SheetForFormula);
                Document.IsModified = true;
                UpdateToolStrip();
            }
            // Reset in every case so the same text is never committed twice.
            TextEditor.State = EDITOR_STATE.INACTIVE;
            Workspace.Invalidate();
        }

        /// <summary>
        /// 選択中か、セルを編集中のラベル表
        /// </summary>
        public ItiLabelTable ForcedEdit_LabelTable
        {
            // A table in the editing state anywhere in the document comes before the selection,
            // and the first one in document order is returned.
            get
            {
                if (Document == null)
                    return null;
                foreach (ItiDrawObject obj in Document.m_listObjects)
                    if (obj is ItiLabelTable && ((ItiLabelTable)obj).State == ItiLabelTable.ItiLabelTableState.EDITING)
                        return (ItiLabelTable)obj;
                foreach (ItiDrawObject obj in m_view._selected_objects)
                    if (obj is ItiLabelTable)
                        return (ItiLabelTable)obj;
                return null;
            }
        }

        #endregion

        #region 編集

        /// <summary>
        /// 選択を含むドキュメントのオブジェクト（グループのメンバーはグループ）を、ドキュメントの順に
        /// </summary>
        private List<ItiDrawObject> SelectedTopObjects()
        {
            // Document must not be null. Each top-level object is listed once, in document order,
            // if it is selected or is the group parent of a selected object.
            List<ItiDrawObject> tops = new List<ItiDrawObject>();
            foreach (ItiDrawObject obj in Document.m_listObjects)
                if (m_view._selected_objects.Exists(s => s == obj || s.m_itiGroupParent == obj))
                    tops.Add(obj);
            return tops;
        }

        /// <summary>
        /// 選択オブジェクトを最背面へ移す
        /// </summary>
        public void ObjectOrderBack()
        {
            // Removing and inserting at index 0 keeps the selected objects' relative order:
            // [A,B,C,D] with B and D selected becomes [B,D,A,C].
            List<ItiDrawObject> tops = SelectedTopObjects();
            foreach (ItiDrawObject obj in tops)
                Document.m_listObjects.Remove(obj);
            Document.m_listObjects.InsertRange(0, tops);
            Workspace.Invalidate();
        }

        /// <summary>
        /// 選択オブジェクトをグループにする
        /// </summary>
        public void GroupSelectedObjects()
        {
            if (Document == null)
                return;
            List<ItiDrawObject> tops = SelectedTopObjects();
            // Grouping needs at least two top-level objects.
            if (tops.Count < 2)
                return;
            // The snapshot is taken before any object is moved.
            ItiUndoRedoAction.Add(Document, 0, int.MaxValue);
            // tops[0] comes first in document order, so after the removals the group takes its
            // place: [A,B,C,D] with B and D grouped becomes [A,G,C].
            int at = Document.m_listObjects.IndexOf(tops[0]);
            foreach (ItiDrawObject obj in tops)
                Document.m_listObjects.Remove(obj);
            ItiGroup group = new ItiGroup(tops);
            // The index comes from the document's next free index for groups, and the name is
            // built from that index.
            group.Index = Document.GetAvailableObjectIndex(typeof(ItiGroup));
            group.Name = "Group" + group.Index;
            Document.m_listObjects.Insert(at, group);
            m_view.ClearSelectObjectList(Workspace, true);
            // The members of the new group are selected, so the property grid shows them.
            foreach (ItiDrawObject obj in group.m_listGroupObject)
            {
                obj.SetSelection = true;
                m_view._selected_objects.Add(obj);
            }
            Document.IsModified = true;
            ShowProperty();
            UpdateToolStrip();
            Workspace.Invalidate();
        }

        /// <summary>
        /// 元に戻す（bUndo が false はやり直し）
        /// </summary>
        public void UndoRedo(bool bUndo)
        {
            if (Document == null)
                return;
            // Pending text is committed first. If there is any, it becomes its own undo step, and
            // this also empties the redo list.
            CommitTextEditor();
            // Selection is cleared before the object list is replaced, so the view no longer
            // refers to the old objects.
            m_view.ClearSelectObjectList(Workspace, true);
            if (bUndo ? ItiUndoRedoAction.Undo(Document) : ItiUndoRedoAction.Redo(Document))
            {
                // Selection and preview flags are reset on every restored object and group member,
                // to match the empty selection list.
                foreach (ItiDrawObject obj in Document.m_listObjects)
                {
                    obj.SetSelection = obj.SetPreview = false;
                    if (obj is ItiGroup)
                        ((ItiGroup)obj).m_listGroupObject.ForEach(sub => sub.SetSelection = sub.SetPreview = false);
                }
            }
            ClearProperty();
            UpdateToolStrip();
            Workspace.Invalidate();
        }

        /// <summary>
        /// キーを離した。タッチ・キー操作による一時状態を終える。
        /// </summary>
        public void MainFrame_KeyUp(object sender, KeyEventArgs e)
        {
            // Releasing Space puts back the normal workspace cursor.
            if (e.KeyCode == Keys.Space)
                Workspace.Cursor = Cursors.Default;
        }

        #endregion

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // Typed text is committed before the view is disposed, so it reaches the document.
            CommitTextEditor();
            m_view.Dispose();
            base.OnFormClosed(e);
        }
    }
}
