/*
 * Holds one open page: its background bitmap, drawn objects, horizontal and vertical guide
 * positions, guide lock and table. The whole instance is saved with BinaryFormatter. Fields marked
 * NonSerialized, such as zoom, path, modified flag and formula-picking state, are not written, so
 * Open restores zoom and path itself. Save copies the bitmap's DPI into private fields and Open
 * reapplies it to the restored bitmap. Static TWAIN helpers keep the chosen scanner's name in a
 * file in the work folder and acquire pages from it through a manager created on each use.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;
using Itipro8.Objects;
using Itipro8.PropSheet.Table;
using Twain;

namespace Itipro8
{
    /// <summary>
    /// 開いているドキュメント（背景画像、オブジェクト、ガイド）。ファイルにはそのまま直列化して保存する。
    /// </summary>
    [Serializable]
    public class ItiDocument
    {
        /// <summary>
        /// 表示倍率
        /// </summary>
        [NonSerialized] public float m_fZoom = 1;
        /// <summary>
        /// Serialized with the document, so saved files contain the page image itself.
        /// </summary>
        public Bitmap BackgroundImage;
        /// <summary>
        /// Filled from the background's resolution in Save and reapplied in Open.
        /// </summary>
        private float m_fDpiX, m_fDpiY;
        public List<ItiDrawObject> m_listObjects = new List<ItiDrawObject>();

        /// <summary>
        /// ガイドの位置（横ガイドはY、縦ガイドはX）
        /// </summary>
        public List<float> m_listHGuide = new List<float>();
        public List<float> m_listVGuide = new List<float>();
        public bool m_bLockGuid;
        public ItiTable m_itiTable = new ItiTable();

        [NonSerialized] public bool IsModified;
        [NonSerialized] public string FilePath;

        /// <summary>
        /// 数式編集で項目を選ぶ状態の場合、true
        /// </summary>
        [NonSerialized] public bool IsSelectObjectModeForFormulaEdit;
        [NonSerialized] public string SelectedObjectIdx;
        [NonSerialized] public string SelectedObjectName;

        /// <summary>
        /// 論理ピクセル単位で表示する場合、true
        /// </summary>
        public static bool DisplaySystemPixelUnit = false;

        public ItiDocument(Bitmap backgroundImage)
        {
            // The caller's bitmap is kept by reference. The 96-dpi fallback below therefore
            // changes that same bitmap object.
            BackgroundImage = backgroundImage;
            //解像度のない画像は 96dpi とする（pt への換算に使う）
            if (backgroundImage.HorizontalResolution <= 0 || backgroundImage.VerticalResolution <= 0)
                backgroundImage.SetResolution(96, 96);
        }

        /// <summary>
        /// その種類で使われていない最小のIndex（1から）
        /// </summary>
        public int GetAvailableObjectIndex(Type type)
        {
            // Only objects whose runtime type equals the given type count, so subclasses do not
            // share a numbering. For example, used indexes {1, 2, 4} give 3, and no matches give
            // 1.
            HashSet<int> used = new HashSet<int>();
            foreach (ItiDrawObject obj in m_listObjects)
            {
                if (obj.GetType() == type)
                    used.Add(obj.Index);
                // Only direct members of a top-level group are examined. Deeper nesting is not
                // walked.
                if (obj is ItiGroup)
                {
                    foreach (ItiDrawObject sub in ((ItiGroup)obj).m_listGroupObject)
                        if (sub.GetType() == type)
                            used.Add(sub.Index);
                }
            }
            int index = 1;
            while (used.Contains(index))
                index++;
            return index;
        }

        /// <summary>
        /// オブジェクト数（グループはメンバーの数）
        /// </summary>
        public static int GetObjectsCount(List<ItiDrawObject> objects)
        {
            int count = 0;
            foreach (ItiDrawObject obj in objects)
                count += obj is ItiGroup ? ((ItiGroup)obj).m_listGroupObject.Count : 1;
            return count;
        }

        /// <summary>
        /// ラベル表のセルの参照を、ドキュメントの現在のオブジェクトに合わせる
        /// </summary>
        public void RelinkLabelTables()
        {
            // Each label table receives the full top-level list so it can resolve its cell
            // references against it.
            foreach (ItiDrawObject obj in m_listObjects)
                if (obj is ItiLabelTable)
                    ((ItiLabelTable)obj).RelinkCells(m_listObjects);
        }

        public void Save(string path)
        {
            // DPI is captured right before serializing so the file records the current background
            // resolution.
            m_fDpiX = BackgroundImage.HorizontalResolution;
            m_fDpiY = BackgroundImage.VerticalResolution;
            using (FileStream fs = File.Create(path))
                new BinaryFormatter().Serialize(fs, this);
            // These run only if serialization did not throw, so a failed save leaves the old path
            // and modified state.
            FilePath = path;
            IsModified = false;
        }

        public static ItiDocument Open(string path)
        {
            ItiDocument doc;
            using (FileStream fs = File.OpenRead(path))
                doc = (ItiDocument)new BinaryFormatter().Deserialize(fs);
            // Deserialization does not run field initializers, so m_fZoom would otherwise be 0.
            // Tolerance and the coordinate conversions divide by it.
            doc.BackgroundImage.SetResolution(doc.m_fDpiX, doc.m_fDpiY);
            doc.m_fZoom = 1;
            doc.FilePath = path;
            return doc;
        }

        #region TWAIN

        private static TwainSourceManager TwainManager
        {
            // A new manager is built from the configured folder on every access. Nothing is cached
            // between calls.
            get { return new TwainSourceManager(ItiRegistry.AutoValue.TwainSourceFolder); }
        }

        /// <summary>
        /// 選択されているTWAIN機器の名前（なければ null）
        /// </summary>
        private static string SelectedTwainName
        {
            get
            {
                string path = ItiApp.WorkPath + "SelectedTwain.dat";
                // A missing file reads as "NONE". Otherwise the device name is the file's first
                // line.
                string name = File.Exists(path) ? File.ReadAllLines(path)[0] : "NONE";
                // "NONE" is mapped to null, so callers only have to test for null.
                return name == "NONE" ? null : name;
            }
        }

        /// <summary>
        /// TWAIN機器を選ぶ。選んだ場合は名前（なしは "NONE"）を SelectedTwain.dat の1行目に書き、true を返す。
        /// </summary>
        public static bool SelectTwain(IntPtr owner)
        {
            using (Form dlg = new Form())
            {
                ListBox list = new ListBox { Dock = DockStyle.Fill };
                list.Items.Add("NONE");
                // "NONE" is always entry 0, and the devices follow it.
                list.Items.AddRange(TwainManager.GetSourceNames());
                // Preselects the first device when there is one, otherwise "NONE".
                list.SelectedIndex = list.Items.Count > 1 ? 1 : 0;
                Button ok = new Button { Text = "OK", Dock = DockStyle.Bottom, DialogResult = DialogResult.OK };
                dlg.Text = "機器の選択";
                dlg.Controls.Add(list);
                dlg.Controls.Add(ok);
                dlg.AcceptButton = ok;
                dlg.StartPosition = FormStartPosition.CenterParent;
                // Double-clicking an entry closes the dialog with OK, the same as pressing the
                // button.
                list.DoubleClick += delegate { dlg.DialogResult = DialogResult.OK; };
                if (dlg.ShowDialog(Control.FromHandle(owner)) != DialogResult.OK)
                    return false;
                // The chosen text is stored as-is. Picking "NONE" writes "NONE", which
                // SelectedTwainName later turns into null.
                File.WriteAllText(ItiApp.WorkPath + "SelectedTwain.dat", list.SelectedItem + Environment.NewLine);
                return true;
            }
        }

        /// <summary>
        /// TWAINの状態（3 は選択した機器が使える）
        /// </summary>
        public static int GetTwainState()
        {
            // Passes null to the manager when no device has been chosen.
            return TwainManager.GetState(SelectedTwainName);
        }

        /// <summary>
        /// 選択した機器から1ページ読み取る。機器が選ばれていない場合は null。
        /// </summary>
        public static Bitmap AcquireTwain()
        {
            string name = SelectedTwainName;
            // Returns null without contacting the manager when no device is chosen.
            return name == null ? null : TwainManager.Acquire(name);
        }

        #endregion
    }
}
