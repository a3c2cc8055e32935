/*
 * Handles mouse input and painting for the page editor, in document coordinates: image pixels with
 * the origin at the page centre. A left press records the point, then either creates a zero-sized
 * object in a create mode or, in select mode, grabs a resize handle, a cross line, an object or a
 * guide and snapshots the selection. Mouse moves read the flags set by the press, in a fixed
 * priority, to move a guide, size a new object, drag a cross line, resize, draw a selection
 * rectangle or move preview copies. On_Paint applies the same transform as the conversions: page
 * origin, zoom, then page centre. The selection, copy and snapshot lists are shared state between
 * these handlers.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Itipro8.Objects;

namespace Itipro8
{
    /// <summary>
    /// ページ編集ビュー。マウス操作の押下・移動・ダブルクリックと描画を処理する（離す処理は On_LButtonUp）。
    /// ドキュメント座標は背景画像の中心を原点とする画素単位。
    /// </summary>
    internal partial class ItiObjectView : IDisposable
    {
        /// <summary>
        /// Most handlers return early when this is null or has no background image.
        /// </summary>
        public ItiDocument Document { get; set; }

        /// <summary>
        /// 選択中のオブジェクト（グループはメンバーで選ぶ）。移動・複製のドラッグ中はそのプレビューの複製。
        /// </summary>
        public List<ItiDrawObject> _selected_objects = new List<ItiDrawObject>();
        /// <summary>
        /// During a move drag this counts the preview copies, not the originals.
        /// </summary>
        public int ObjectCount { get { return _selected_objects.Count; } }

        /// <summary>
        /// Set by every left press, including double-clicks, and cleared outside this class.
        /// </summary>
        public bool m_bDragging;
        /// <summary>
        /// While true, On_MouseMove ignores all movement.
        /// </summary>
        public bool bDoubleClickPeriod;
        /// <summary>
        /// 押下した点（ドキュメント座標）。押していない間は (-1, -1)。
        /// </summary>
        public PointF m_ptLBtnDown = new PointF(-1, -1);
        /// <summary>
        /// 範囲選択の矩形
        /// </summary>
        public RectangleF rtLastSelect;
        /// <summary>
        /// On_RulerMouseDown switches this back to select.
        /// </summary>
        public ItiEnumCreateOption m_itiCreateOption = ItiEnumCreateOption.select;
        /// <summary>
        /// Starts from a stored setting. Used when creating in the shape mode.
        /// </summary>
        public ItiKindShape CreatingShape;
        /// <summary>
        /// Holds the value of at most one grabbed guide in total across this list and the vertical
        /// one. Guides are found again by value.
        /// </summary>
        public List<float> m_listSelectedHGuide = new List<float>();
        public List<float> m_listSelectedVGuide = new List<float>();
        /// <summary>
        /// 移動・複製のドラッグ中、元の選択オブジェクト
        /// </summary>
        public List<ItiDrawObject> m_listCopiedObj = new List<ItiDrawObject>();
        public ItiDrawObject m_itiPrevObjCopy;
        /// <summary>
        /// 押下時の、選択を含むドキュメントのオブジェクトの番号とその複製（Undo用）
        /// </summary>
        public List<int> _old_selected_indexs = new List<int>();
        public List<ItiDrawObject> _old_selected_objects = new List<ItiDrawObject>();
        /// <summary>
        /// True while a cross line of a rect set or table link is being dragged.
        /// </summary>
        public bool bIsTextureResize;
        /// <summary>
        /// Set when a press grabs a resize handle. It is not cleared by later presses in this
        /// class.
        /// </summary>
        public bool bIsObjectResize;
        /// <summary>
        /// Becomes true on the first move while a handle is held.
        /// </summary>
        public bool bObjectChangingSize;
        public bool bIsGuideReLocation;
        /// <summary>
        /// True only when this press newly selected the object under the pointer.
        /// </summary>
        public bool bAddByLBtnDown;
        /// <summary>
        /// The hit object's selection state before this press changed it.
        /// </summary>
        public bool bPrevCheckObjectSelection;
        /// <summary>
        /// Set by CreateObject. The object being sized is the first selected object.
        /// </summary>
        public bool m_bIsObjectCreating;
        /// <summary>
        /// Thin rectangles, one screen pixel thick, showing where the held guide now sits.
        /// </summary>
        public RectangleF rtVirtualGuideHorizontal;
        public RectangleF rtVirtualGuideVertical;
        public ItiEnumResize m_itiResizeState = ItiEnumResize.none;

        /// <summary>
        /// 押下時の選択オブジェクトの複製（サイズ変更の基準）
        /// </summary>
        private Dictionary<ItiDrawObject, ItiDrawObject> m_dicResizeStart = new Dictionary<ItiDrawObject, ItiDrawObject>();
        /// <summary>
        /// 移動の複製の押下時の領域
        /// </summary>
        private List<RectangleF> m_listCopyStart = new List<RectangleF>();
        /// <summary>
        /// Ctrlを押して空き場所から範囲選択する間、それまでの選択
        /// </summary>
        private List<ItiDrawObject> m_listCtrlKeptSelection = new List<ItiDrawObject>();

        public ItiObjectView()
        {
            // Casts the stored integer setting to a shape kind.
            CreatingShape = (ItiKindShape)ItiRegistry.AutoValue.ItiShapeNType;
        }

        /// <summary>
        /// The image's pixel size, also used as document-unit size.
        /// </summary>
        private float ImageWidth { get { return Document.BackgroundImage.Width; } }
        private float ImageHeight { get { return Document.BackgroundImage.Height; } }

        /// <summary>
        /// 当たり判定の幅（画面で4ピクセル）
        /// </summary>
        private float Tolerance { get { return 4 / Document.m_fZoom; } }

        /// <summary>
        /// ページの左上の位置（ワークスペースの中央に置く）
        /// </summary>
        private PointF PageOrigin
        {
            get
            {
                // Centres the zoomed page in the workspace. A 1000-wide client showing an 800-wide
                // image at zoom 1 gives X = 100. A page larger than the workspace gives a negative
                // origin.
                Size cs = ItiApp.MainFrame.Workspace.ClientSize;
                return new PointF((cs.Width - ImageWidth * Document.m_fZoom) / 2, (cs.Height - ImageHeight * Document.m_fZoom) / 2);
            }
        }

        /// <summary>
        /// ワークスペースの点を、ページ左上を原点とする画素単位にする
        /// </summary>
        public PointF ConvertToUnitPoint(Point point)
        {
            PointF origin = PageOrigin;
            // Undoes the centring and zoom. With origin (100, 50), zoom 2 and mouse (300, 250),
            // the result is (100, 100).
            return new PointF((point.X - origin.X) / Document.m_fZoom, (point.Y - origin.Y) / Document.m_fZoom);
        }

        /// <summary>
        /// Gives the same result as ConvertToUnitPoint.
        /// </summary>
        public PointF ConvertToLogicPixel(Point point)
        {
            return ConvertToUnitPoint(point);
        }

        /// <summary>
        /// ワークスペースの点をドキュメント座標（ページ中心が原点）にする
        /// </summary>
        public PointF ToDocPoint(Point point)
        {
            PointF pt = ItiDocument.DisplaySystemPixelUnit ? ConvertToLogicPixel(point) : ConvertToUnitPoint(point);
            // Shifts by half the image size so the page centre becomes the origin. On an 800×600
            // page, (400, 300) becomes (0, 0).
            return new PointF(pt.X - Document.BackgroundImage.Width / 2, pt.Y - Document.BackgroundImage.Height / 2);
        }

        /// <summary>
        /// ドキュメント座標の矩形をワークスペースの矩形にする
        /// </summary>
        public Rectangle ToControlRect(RectangleF rect)
        {
            PointF origin = PageOrigin;
            float z = Document.m_fZoom;
            return Rectangle.Round(new RectangleF(origin.X + (rect.X + ImageWidth / 2) * z, origin.Y + (rect.Y + ImageHeight / 2) * z, rect.Width * z, rect.Height * z));
        }

        #region マウス押下・移動

        /// <summary>
        /// マウス左ボタンの押下。作成モードでは新しいオブジェクトを作り、選択モードではハンドル、罫線、オブジェクト、ガイドをつかむ。
        /// </summary>
        public void On_LButtonDown(object sender, MouseEventArgs e)
        {
            // Only the left button acts. Other buttons, or no open page, leave all state
            // untouched.
            if (e.Button != MouseButtons.Left || Document == null || Document.BackgroundImage == null)
                return;
            // The second click of a double-click is routed away so it does not start a new press
            // or change the selection.
            if (e.Clicks > 1)
            {
                On_LButtonDblClk(sender, e);
                return;
            }
            // Set before the outside-page test below, so a press left of or above the page still
            // counts as a drag. On_MouseMove then ignores it.
            m_bDragging = true;
            // Per-press state is reset here, so nothing from the previous drag carries over.
            m_ptLBtnDown = ToDocPoint(e.Location);
            bAddByLBtnDown = false;
            bIsGuideReLocation = false;
            bIsTextureResize = false;
            m_itiResizeState = ItiEnumResize.none;
            m_listCopiedObj.Clear();
            m_listCtrlKeptSelection.Clear();
            m_listSelectedHGuide.Clear();
            m_listSelectedVGuide.Clear();

            //ページの左・上の外側、数式の項目選択中は何もしない
            if (m_ptLBtnDown.X < -ImageWidth / 2 || m_ptLBtnDown.Y < -ImageHeight / 2 || Document.IsSelectObjectModeForFormulaEdit)
                return;

            if (m_itiCreateOption == ItiEnumCreateOption.select)
            {
                // The snapshot is taken after PressSelect, so it includes an object this very
                // press just selected.
                PressSelect(sender, m_ptLBtnDown);
                RecordOldSelection();
            }
            else
            {
                // Create modes always start a new object, even over an existing one.
                CreateObject(sender, m_ptLBtnDown);
            }
            ItiApp.MainFrame.Workspace.Invalidate();
        }

        /// <summary>
        /// ダブルクリックの押下。続く離す操作は On_LButtonUp で捨てる。
        /// </summary>
        public void On_LButtonDblClk(object sender, MouseEventArgs e)
        {
            // Only sets flags. The selection and the pressed point stay as they were.
            m_bDragging = true;
            bDoubleClickPeriod = true;
        }

        private void PressSelect(object sender, PointF pt)
        {
            float tol = Tolerance;
            // Ctrl or Shift adds the clicked object to the selection instead of replacing it.
            bool bAdd = (Control.ModifierKeys & (Keys.Control | Keys.Shift)) != 0;
            if (ObjectCount > 0)
            {
                // Handles are tested first and only when something is selected, so a handle lying
                // over another object wins the press.
                m_itiResizeState = HitHandle(pt);
                if (m_itiResizeState != ItiEnumResize.none)
                {
                    bIsObjectResize = true;
                    return;
                }
                foreach (ItiDrawObject obj in _selected_objects)
                {
                    // The first selected object whose cross line is hit gets its moving flag, and
                    // the search stops there.
                    if (obj is ItiRectSet && ((ItiRectSet)obj).HitCrossLine(pt, tol))
                        ((ItiRectSet)obj).m_bIsMovingCrossLine = bIsTextureResize = true;
                    else if (obj is ItiTableLink && ((ItiTableLink)obj).HitCrossLine(pt, tol))
                        ((ItiTableLink)obj).m_bIsMovingCrossLine = bIsTextureResize = true;
                    if (bIsTextureResize)
                        return;
                }
            }

            // Searches top-level objects from the front, with label tables tried after all others.
            ItiDrawObject hit = GetObjectOnPoint(pt, sender, true, false, false);
            if (hit is ItiGroup)
                hit = ObjectContainPoint(hit, pt, sender, true, false, true) ?? hit;
            if (hit == null)
            {
                // Only plain Ctrl, not Ctrl+Shift, keeps the old selection so the selection
                // rectangle adds to it.
                if (Control.ModifierKeys == Keys.Control)
                    m_listCtrlKeptSelection.AddRange(_selected_objects);
                ClearSelectObjectList(sender, true);
                if (!Document.m_bLockGuid)
                {
                    // Only the first guide within tolerance is grabbed. Horizontal guides take
                    // priority, because the vertical test also requires the horizontal list to be
                    // empty.
                    foreach (float h in Document.m_listHGuide)
                        if (Math.Abs(h - pt.Y) <= tol && m_listSelectedHGuide.Count == 0)
                            m_listSelectedHGuide.Add(h);
                    foreach (float v in Document.m_listVGuide)
                        if (Math.Abs(v - pt.X) <= tol && m_listSelectedHGuide.Count + m_listSelectedVGuide.Count == 0)
                            m_listSelectedVGuide.Add(v);
                    bIsGuideReLocation = m_listSelectedHGuide.Count + m_listSelectedVGuide.Count > 0;
                }
                return;
            }
            bPrevCheckObjectSelection = hit.SetSelection;
            // Pressing an object that is already selected leaves the selection alone, so a
            // following drag moves every selected object.
            if (!hit.SetSelection)
            {
                if (!bAdd)
                    ClearSelectObjectList(sender, true);
                _selected_objects.Add(hit);
                hit.SetSelection = true;
                bAddByLBtnDown = true;
            }
        }

        /// <summary>
        /// 選択を含むドキュメントのオブジェクトの番号と複製を記録する
        /// </summary>
        private void RecordOldSelection()
        {
            _old_selected_indexs.Clear();
            _old_selected_objects.Clear();
            m_dicResizeStart.Clear();
            // While this is true, clones keep their Index, so snapshots keep the same numbering as
            // the originals.
            ItiApp.bNoIncreaseIndex = true;
            foreach (ItiDrawObject obj in _selected_objects)
            {
                // Group members are recorded through their parent, because only top-level objects
                // are in the document list. A group is recorded once even when several of its
                // members are selected.
                ItiDrawObject top = obj.m_bIsGroupMember && obj.m_itiGroupParent != null ? obj.m_itiGroupParent : obj;
                int j = Document.m_listObjects.IndexOf(top);
                if (j > -1 && !_old_selected_indexs.Contains(j))
                {
                    _old_selected_indexs.Add(j);
                    _old_selected_objects.Add(top.Clone() as ItiDrawObject);
                }
                // The resize baseline is keyed by the selected object itself, so a group member
                // gets its own baseline.
                m_dicResizeStart[obj] = obj.Clone() as ItiDrawObject;
            }
            ItiApp.bNoIncreaseIndex = false;
        }

        /// <summary>
        /// 作成モードのオブジェクトを押下点に大きさ0で作る
        /// </summary>
        private void CreateObject(object sender, PointF pt)
        {
            ClearSelectObjectList(sender, true);
            ItiDrawObject obj;
            switch (m_itiCreateOption)
            {
                case ItiEnumCreateOption.createText: obj = new ItiRect(); break;
                case ItiEnumCreateOption.createImage: obj = new ItiImage(); break;
                case ItiEnumCreateOption.createShap: obj = new ItiShape { m_shape = CreatingShape }; break;
                case ItiEnumCreateOption.createRectSet: obj = new ItiRectSet(); break;
                case ItiEnumCreateOption.createTableLinker: obj = new ItiTableLink(); break;
                case ItiEnumCreateOption.createLabelTable: obj = new ItiLabelTable(); break;
                case ItiEnumCreateOption.createRecogRegion: obj = new ItiRecogRegion(); break;
                // Covers createChecker. Select mode never reaches this method.
                default: obj = new ItiCheck(); break;
            }
            obj.Index = Document.GetAvailableObjectIndex(obj.GetType());
            // Name is the type name minus its first three characters plus the index. For example,
            // an ItiRect with index 3 becomes "Rect3".
            obj.Name = obj.GetType().Name.Substring(3) + obj.Index;
            // Starts at zero size on the pressed point. Mouse moves then grow it.
            obj.Region = new RectangleF(pt, SizeF.Empty);
            obj.m_bIsCreating = true;
            m_bIsObjectCreating = true;
            // Added to the document immediately. ClearSmallSizeObject removes it later if it stays
            // below the minimum size.
            Document.m_listObjects.Add(obj);
            _selected_objects.Add(obj);
            obj.SetSelection = true;
        }

        /// <summary>
        /// ルーラーからのドラッグを始める。ページに新しいガイドを置き、つかんだ状態にする。
        /// </summary>
        public void On_RulerMouseDown(bool bHorizontalGuide, Point point)
        {
            if (Document == null || Document.BackgroundImage == null || Document.m_bLockGuid)
                return;
            ClearSelectObjectList(ItiApp.MainFrame.Workspace, true);
            m_itiCreateOption = ItiEnumCreateOption.select;
            PointF pt = ToDocPoint(point);
            // Clamps the pressed point to the page's left and top edges. The new guide below uses
            // the unclamped pointer value.
            m_ptLBtnDown = new PointF(Math.Max(pt.X, -ImageWidth / 2), Math.Max(pt.Y, -ImageHeight / 2));
            m_bDragging = true;
            bIsGuideReLocation = true;
            m_listSelectedHGuide.Clear();
            m_listSelectedVGuide.Clear();
            m_listCopiedObj.Clear();
            if (bHorizontalGuide)
            {
                // The new guide goes into the document and is held at once, so the following moves
                // drag it by value.
                Document.m_listHGuide.Add(pt.Y);
                m_listSelectedHGuide.Add(pt.Y);
            }
            else
            {
                Document.m_listVGuide.Add(pt.X);
                m_listSelectedVGuide.Add(pt.X);
            }
            ItiApp.MainFrame.UpdateToolStrip();
        }

        /// <summary>
        /// マウス移動。ドラッグ中は作成中の大きさ、サイズ変更、移動の複製、範囲選択、ガイドを更新する。
        /// </summary>
        public void On_MouseMove(object sender, MouseEventArgs e)
        {
            // Movement counts only while pressed, and not in the double-click period.
            if (!m_bDragging || bDoubleClickPeriod || Document == null || Document.BackgroundImage == null)
                return;
            PointF pt = ToDocPoint(e.Location);
            // Guide dragging is checked before the outside-page test, so a guide pulled from a
            // ruler keeps following the pointer.
            if (bIsGuideReLocation)
            {
                MoveGuide(m_listSelectedHGuide, Document.m_listHGuide, pt.Y);
                MoveGuide(m_listSelectedVGuide, Document.m_listVGuide, pt.X);
                // Guide markers are 1/zoom thick so they stay one screen pixel wide.
                rtVirtualGuideHorizontal = m_listSelectedHGuide.Count > 0 ? new RectangleF(-ImageWidth / 2, pt.Y, ImageWidth, 1 / Document.m_fZoom) : RectangleF.Empty;
                rtVirtualGuideVertical = m_listSelectedVGuide.Count > 0 ? new RectangleF(pt.X, -ImageHeight / 2, 1 / Document.m_fZoom, ImageHeight) : RectangleF.Empty;
            }
            else if (m_ptLBtnDown.X < -ImageWidth / 2 || m_ptLBtnDown.Y < -ImageHeight / 2 || Document.IsSelectObjectModeForFormulaEdit)
            {
                return;
            }
            else if (m_itiCreateOption != ItiEnumCreateOption.select)
            {
                if (m_bIsObjectCreating && ObjectCount > 0)
                {
                    ItiDrawObject obj = _selected_objects[0];
                    // Shapes keep a signed size so a line keeps its drag direction, while other
                    // objects are normalized. A press at (10, 10) moved to (0, 5) gives a shape
                    // (10, 10, -10, -5) but other objects (0, 5, 10, 5).
                    if (obj is ItiShape)
                        obj.Region = new RectangleF(m_ptLBtnDown, new SizeF(pt.X - m_ptLBtnDown.X, pt.Y - m_ptLBtnDown.Y));
                    else
                        obj.Region = new RectangleF(Math.Min(pt.X, m_ptLBtnDown.X), Math.Min(pt.Y, m_ptLBtnDown.Y), Math.Abs(pt.X - m_ptLBtnDown.X), Math.Abs(pt.Y - m_ptLBtnDown.Y));
                }
            }
            else if (bIsTextureResize)
            {
                // Only objects flagged by PressSelect move their cross lines.
                foreach (ItiDrawObject obj in _selected_objects)
                {
                    if (obj is ItiRectSet && ((ItiRectSet)obj).m_bIsMovingCrossLine)
                        ((ItiRectSet)obj).ResizeTexture(sender, pt, false);
                    else if (obj is ItiTableLink && ((ItiTableLink)obj).m_bIsMovingCrossLine)
                        ((ItiTableLink)obj).ResizeTexture(sender, pt, false);
                }
            }
            else if (m_itiResizeState != ItiEnumResize.none)
            {
                bObjectChangingSize = true;
                // Mode 0 keeps the resize in progress. The resize is finished by calling with mode
                // 1.
                ResizeObject(sender, pt, 0);
            }
            else if (ObjectCount == 0)
            {
                // The selection rectangle is normalized, so dragging up or left works too.
                rtLastSelect = new RectangleF(Math.Min(pt.X, m_ptLBtnDown.X), Math.Min(pt.Y, m_ptLBtnDown.Y), Math.Abs(pt.X - m_ptLBtnDown.X), Math.Abs(pt.Y - m_ptLBtnDown.Y));
            }
            else if (pt != m_ptLBtnDown)
            {
                // Preview copies are made on the first move away from the pressed point and reused
                // after that.
                if (m_listCopiedObj.Count == 0)
                    MakeCopies();
                // Each copy is placed from its start region plus the total offset, not the last
                // step, so positions do not drift. Index k lines up with m_listCopyStart because
                // MakeCopies fills both lists in the same order.
                for (int k = 0; k < ObjectCount; k++)
                {
                    RectangleF r = m_listCopyStart[k];
                    r.Offset(pt.X - m_ptLBtnDown.X, pt.Y - m_ptLBtnDown.Y);
                    _selected_objects[k].Region = r;
                    // Ctrl is read on every move, so pressing or releasing it mid-drag switches
                    // the copy flag.
                    _selected_objects[k].SetCopying = (Control.ModifierKeys & Keys.Control) == Keys.Control;
                }
            }
            ItiApp.MainFrame.Workspace.Invalidate();
        }

        private static void MoveGuide(List<float> selected, List<float> guides, float value)
        {
            // Nothing is held in this direction.
            if (selected.Count == 0)
                return;
            // Finds the guide by value. If two guides share a value, the first one moves.
            int i = guides.IndexOf(selected[0]);
            if (i > -1)
                guides[i] = value;
            // The held value follows the guide so the next move finds it again.
            selected[0] = value;
        }

        /// <summary>
        /// 移動のプレビューの複製を作る。選択は複製になり、元は m_listCopiedObj に移る。
        /// 固定したオブジェクトは複製せず、グループのメンバーはグループごとに1つ複製する。
        /// </summary>
        private void MakeCopies()
        {
            // The originals move to m_listCopiedObj, and the selection is rebuilt from clones.
            m_listCopiedObj.AddRange(_selected_objects);
            _selected_objects.Clear();
            m_listCopyStart.Clear();
            List<ItiGroup> groups = new List<ItiGroup>();
            foreach (ItiDrawObject obj in m_listCopiedObj)
            {
                // Locked objects get no copy, so the new selection can be shorter than
                // m_listCopiedObj.
                if (obj.SetLockRegion)
                    continue;
                ItiDrawObject source = obj;
                if (obj.m_bIsGroupMember && obj.m_itiGroupParent != null)
                {
                    // A group is copied once, however many of its members are selected.
                    if (groups.Contains(obj.m_itiGroupParent))
                        continue;
                    groups.Add(obj.m_itiGroupParent);
                    source = obj.m_itiGroupParent;
                }
                ItiDrawObject copy = source.Clone() as ItiDrawObject;
                // Copies are marked as previews and are not added to the document.
                copy.SetPreview = true;
                _selected_objects.Add(copy);
                m_listCopyStart.Add(copy.Region);
            }
        }

        #endregion

        #region 当たり判定

        /// <summary>
        /// pt にあるオブジェクト。bTopMost は手前から探す、bRectOnly は文字欄だけ、bGroupMember はグループのメンバーを返す。
        /// ラベル表は、その上の他のオブジェクトより後に探す。
        /// </summary>
        public ItiDrawObject GetObjectOnPoint(PointF pt, object sender, bool bTopMost, bool bRectOnly, bool bGroupMember)
        {
            // The first pass skips label tables and the second pass includes them, so any other
            // object under the point, in front of or behind a table, is found before the table.
            for (int pass = 0; pass < 2; pass++)
            {
                for (int n = 0; n < Document.m_listObjects.Count; n++)
                {
                    // With bTopMost the list is walked from its end. On_Paint draws in list order,
                    // so the end is in front.
                    ItiDrawObject obj = Document.m_listObjects[bTopMost ? Document.m_listObjects.Count - 1 - n : n];
                    if (pass == 0 && obj is ItiLabelTable)
                        continue;
                    // A text-field-only search also looks inside groups, since text fields can be
                    // group members.
                    ItiDrawObject hit = ObjectContainPoint(obj, pt, sender, bTopMost, bRectOnly, bGroupMember || bRectOnly);
                    if (hit != null)
                        return hit;
                }
            }
            return null;
        }

        /// <summary>
        /// obj が pt を含めば obj（グループで bGroupMember の場合はそのメンバー）、含まなければ null
        /// </summary>
        public ItiDrawObject ObjectContainPoint(ItiDrawObject obj, PointF pt, object sender, bool bTopMost, bool bRectOnly, bool bGroupMember)
        {
            // Members are searched recursively in the same direction, so nested groups are handled
            // too.
            if (obj is ItiGroup && bGroupMember)
            {
                List<ItiDrawObject> members = ((ItiGroup)obj).m_listGroupObject;
                for (int n = 0; n < members.Count; n++)
                {
                    ItiDrawObject hit = ObjectContainPoint(members[bTopMost ? members.Count - 1 - n : n], pt, sender, bTopMost, bRectOnly, bGroupMember);
                    if (hit != null)
                        return hit;
                }
                return null;
            }
            if (bRectOnly && !(obj is ItiRect))
                return null;
            // The object's HitTest decides, using the zoom-adjusted tolerance.
            return obj.HitTest(pt, Tolerance) ? obj : null;
        }

        /// <summary>
        /// 範囲選択の矩形に収まるか（Ctrlで残したそれまでの選択も含める）
        /// </summary>
        public bool ContainObjectWithinRegion(ItiDrawObject obj)
        {
            // Objects kept from a Ctrl press count as inside. Others must lie wholly within the
            // rectangle.
            return m_listCtrlKeptSelection.Contains(obj) || rtLastSelect.Contains(obj.NormalRegion);
        }

        private static PointF HandlePoint(RectangleF r, ItiEnumResize handle)
        {
            // Handles sit on the corners and edge midpoints. For r = (0, 0, 100, 50), top is (50,
            // 0), right is (100, 25) and bottomLeft is (0, 50).
            float x = handle == ItiEnumResize.topLeft || handle == ItiEnumResize.left || handle == ItiEnumResize.bottomLeft ? r.Left
                : handle == ItiEnumResize.top || handle == ItiEnumResize.bottom ? r.Left + r.Width / 2 : r.Right;
            float y = handle == ItiEnumResize.topLeft || handle == ItiEnumResize.top || handle == ItiEnumResize.topRight ? r.Top
                : handle == ItiEnumResize.left || handle == ItiEnumResize.right ? r.Top + r.Height / 2 : r.Bottom;
            return new PointF(x, y);
        }

        /// <summary>
        /// 選択オブジェクトのサイズ変更ハンドルが pt にあれば、その種類
        /// </summary>
        private ItiEnumResize HitHandle(PointF pt)
        {
            // The grab area is 1.5 × Tolerance, which is 6 screen pixels either way.
            float tol = Tolerance * 1.5f;
            foreach (ItiDrawObject obj in _selected_objects)
            {
                // Locked objects have no grabbable handles. On_Paint draws theirs in grey.
                if (obj.SetLockRegion)
                    continue;
                // Relies on the enum order topLeft through left covering all eight handles.
                for (ItiEnumResize h = ItiEnumResize.topLeft; h <= ItiEnumResize.left; h++)
                {
                    PointF p = HandlePoint(obj.NormalRegion, h);
                    if (Math.Abs(p.X - pt.X) <= tol && Math.Abs(p.Y - pt.Y) <= tol)
                        return h;
                }
            }
            return ItiEnumResize.none;
        }

        #endregion

        #region 選択・サイズ変更・作成の補助

        /// <summary>
        /// 選択を解除する。bNoInvalidate が true の場合、再描画しない。
        /// </summary>
        public void ClearSelectObjectList(object sender, bool bNoInvalidate)
        {
            // Preview flags are cleared along with selection flags.
            foreach (ItiDrawObject obj in _selected_objects)
            {
                obj.SetSelection = false;
                obj.SetPreview = false;
            }
            _selected_objects.Clear();
            if (Document != null)
            {
                // Label tables not being edited get their selection state reset to NORMAL.
                foreach (ItiDrawObject obj in Document.m_listObjects)
                {
                    ItiLabelTable table = obj as ItiLabelTable;
                    if (table != null && table.State != ItiLabelTable.ItiLabelTableState.EDITING)
                        table.SelState = ItiLabelTable.ItiLabelSel.NORMAL;
                }
            }
            if (!bNoInvalidate)
                ItiApp.MainFrame.Workspace.Invalidate();
        }

        /// <summary>
        /// つかんだハンドルを pt へ動かした大きさにする。mode 1 でサイズ変更を終える。
        /// </summary>
        public void ResizeObject(object sender, PointF pt, int mode)
        {
            // The offset is measured from the pressed point and applied to the baseline, not to
            // the current region, so repeated moves do not accumulate.
            float dx = pt.X - m_ptLBtnDown.X, dy = pt.Y - m_ptLBtnDown.Y;
            ItiEnumResize h = m_itiResizeState;
            foreach (ItiDrawObject obj in _selected_objects)
            {
                ItiDrawObject org;
                // Objects without a baseline from the press are skipped.
                if (obj.SetLockRegion || h == ItiEnumResize.none || !m_dicResizeStart.TryGetValue(obj, out org))
                    continue;
                RectangleF r = org.NormalRegion;
                float l = r.Left, t = r.Top, right = r.Right, b = r.Bottom;
                // The grabbed handle moves only its own edges.
                if (h == ItiEnumResize.topLeft || h == ItiEnumResize.left || h == ItiEnumResize.bottomLeft)
                    l += dx;
                if (h == ItiEnumResize.topRight || h == ItiEnumResize.right || h == ItiEnumResize.bottomRight)
                    right += dx;
                if (h == ItiEnumResize.topLeft || h == ItiEnumResize.top || h == ItiEnumResize.topRight)
                    t += dy;
                if (h == ItiEnumResize.bottomLeft || h == ItiEnumResize.bottom || h == ItiEnumResize.bottomRight)
                    b += dy;
                // Dragging past the opposite edge flips the rectangle. With baseline (0, 0, 100,
                // 50), the right handle and dx = -130, right becomes -30 and the result is (-30,
                // 0, 30, 50).
                RectangleF nr = new RectangleF(Math.Min(l, right), Math.Min(t, b), Math.Abs(right - l), Math.Abs(b - t));
                //直線は向きを保つ
                if (org.Region.Width < 0)
                    nr = new RectangleF(nr.Right, nr.Y, -nr.Width, nr.Height);
                // Like the width flip just above, a negative-height baseline gets its sign back.
                // For example, (0, 0, 30, 50) becomes (0, 50, 30, -50).
                if (org.Region.Height < 0)
                    nr = new RectangleF(nr.X, nr.Bottom, nr.Width, -nr.Height);
                // ResizeTo receives the baseline too, along with the new rectangle.
                obj.ResizeTo(nr, org);
                if (mode == 1)
                    obj.EndResize();
            }
            ItiApp.MainFrame.Workspace.Invalidate();
        }

        /// <summary>
        /// 作成中で最小の大きさ（9 × nMinScale）に満たないオブジェクトを消す。直線は縦横どちらかが足りればよい。
        /// </summary>
        public void ClearSmallSizeObject(object sender, ItiEnumCreateOption option, int nMinScale)
        {
            // With nMinScale 2 the minimum side is 18.
            float min = 9 * nMinScale;
            // Walks backwards so RemoveAt does not shift entries not yet visited.
            for (int i = ObjectCount - 1; i >= 0; i--)
            {
                ItiDrawObject obj = _selected_objects[i];
                RectangleF r = obj.NormalRegion;
                bool bLine = obj is ItiShape && ((ItiShape)obj).m_shape == ItiKindShape.line;
                // A line is removed only when both sides are short, so a 100×0 line stays. Other
                // objects go when either side is short, so a 100×5 rectangle goes when the minimum
                // is 9. Only objects still marked as being created are considered.
                if (obj.m_bIsCreating && (bLine ? r.Width < min && r.Height < min : r.Width < min || r.Height < min))
                {
                    Document.m_listObjects.Remove(obj);
                    _selected_objects.RemoveAt(i);
                }
            }
            // The property panel is cleared whether or not anything was removed.
            ItiApp.MainFrame.ClearProperty();
            ItiApp.MainFrame.Workspace.Invalidate();
        }

        /// <summary>
        /// ラベル表のセル編集中に作ったオブジェクトを、編集中のセルに入れる。セルの外なら消して false を返す。
        /// </summary>
        public bool ProcessRectObjInCellEditing()
        {
            ItiLabelTable table = ItiApp.MainFrame.ForcedEdit_LabelTable;
            ItiDrawObject obj = _selected_objects[0];
            // Uses the first selected object and tests only its centre against the cell being
            // edited.
            if (!table.EditingCellRect.Contains(obj.Center))
            {
                Document.m_listObjects.Remove(obj);
                ClearSelectObjectList(ItiApp.MainFrame.Workspace, false);
                ItiApp.MainFrame.ClearProperty();
                return false;
            }
            if (obj is ItiRect)
            {
                ItiRect rect = (ItiRect)obj;
                rect.IsInLabelTable = true;
                // The cell label is "tn" plus the index. For example, index 7 gives "tn7".
                rect.m_TableCellLabel = "tn" + rect.Index;
                table.NewCellRects.Add(rect);
            }
            else if (obj is ItiShape)
            {
                ((ItiShape)obj).IsInLabelTable = true;
                table.NewCellShapes.Add((ItiShape)obj);
            }
            else if (obj is ItiCheck)
            {
                ((ItiCheck)obj).IsInLabelTable = true;
                table.NewCellChecks.Add((ItiCheck)obj);
            }
            else if (obj is ItiImage)
            {
                ((ItiImage)obj).IsInLabelTable = true;
                table.NewCellImages.Add((ItiImage)obj);
            }
            // Types not listed above are left as they are, and the method still reports true.
            return true;
        }

        /// <summary>
        /// 画像オブジェクトの画像ファイルを選ぶ。outputPath の設定で選ぶ画面を開き、結果を inputPath に書く。取り消しは 0。
        /// </summary>
        public int GetFileOpenNameWithPreview(string outputPath, string inputPath)
        {
            using (ItiImagePickDialog dlg = new ItiImagePickDialog(outputPath))
            {
                if (dlg.ShowDialog(ItiApp.MainFrame) != DialogResult.OK)
                    return 0;
                dlg.WriteResult(inputPath);
                // Reports 1 only after the result file has been written.
                return 1;
            }
        }

        #endregion

        #region 描画

        /// <summary>
        /// ページ、オブジェクト、移動の複製、選択ハンドル、ガイド、範囲選択を描く
        /// </summary>
        public void On_Paint(object sender, PaintEventArgs e)
        {
            if (Document == null || Document.BackgroundImage == null)
                return;
            Graphics g = e.Graphics;
            float z = Document.m_fZoom;
            PointF origin = PageOrigin;
            // The graphics state is saved and restored so these transforms do not affect later
            // drawing on this Graphics.
            GraphicsState state = g.Save();
            g.TranslateTransform(origin.X, origin.Y);
            g.ScaleTransform(z, z);
            // The page is drawn with its top-left at the origin, in image pixels.
            g.DrawImage(Document.BackgroundImage, 0, 0, ImageWidth, ImageHeight);
            // The origin then moves to the page centre, so objects draw directly in document
            // coordinates.
            g.TranslateTransform(ImageWidth / 2, ImageHeight / 2);
            foreach (ItiDrawObject obj in Document.m_listObjects)
                obj.Draw(g, z);
            // Preview copies exist only during a move, so they are drawn only then. Otherwise the
            // selected objects are already in the document list.
            if (m_listCopiedObj.Count > 0)
            {
                foreach (ItiDrawObject obj in _selected_objects)
                    obj.Draw(g, z);
            }
            // Handle half-size is 3 screen pixels, so each handle is a 6-pixel square at any zoom.
            float hs = 3 / z;
            foreach (ItiDrawObject obj in _selected_objects)
            {
                // No handles are drawn on preview copies or on objects still being created.
                if (obj.SetPreview || obj.m_bIsCreating)
                    continue;
                for (ItiEnumResize h = ItiEnumResize.topLeft; h <= ItiEnumResize.left; h++)
                {
                    PointF p = HandlePoint(obj.NormalRegion, h);
                    g.FillRectangle(obj.SetLockRegion ? Brushes.Gray : Brushes.Blue, p.X - hs, p.Y - hs, hs * 2, hs * 2);
                }
            }
            // Pen widths of 1/zoom draw one-screen-pixel lines.
            using (Pen guide = new Pen(Color.DeepSkyBlue, 1 / z))
            using (Pen held = new Pen(Color.Red, 1 / z) { DashStyle = DashStyle.Dash })
            {
                // A held guide, matched by value, is drawn dashed red. All other guides use the
                // plain pen.
                foreach (float h in Document.m_listHGuide)
                    g.DrawLine(m_listSelectedHGuide.Contains(h) ? held : guide, -ImageWidth / 2, h, ImageWidth / 2, h);
                foreach (float v in Document.m_listVGuide)
                    g.DrawLine(m_listSelectedVGuide.Contains(v) ? held : guide, v, -ImageHeight / 2, v, ImageHeight / 2);
                if (!rtVirtualGuideHorizontal.IsEmpty)
                    g.DrawRectangle(held, rtVirtualGuideHorizontal.X, rtVirtualGuideHorizontal.Y, rtVirtualGuideHorizontal.Width, rtVirtualGuideHorizontal.Height);
                if (!rtVirtualGuideVertical.IsEmpty)
                    g.DrawRectangle(held, rtVirtualGuideVertical.X, rtVirtualGuideVertical.Y, rtVirtualGuideVertical.Width, rtVirtualGuideVertical.Height);
                // The selection rectangle is shown only while dragging in select mode with nothing
                // selected.
                if (m_bDragging && m_itiCreateOption == ItiEnumCreateOption.select && ObjectCount == 0 && !rtLastSelect.IsEmpty)
                    g.DrawRectangle(held, rtLastSelect.X, rtLastSelect.Y, rtLastSelect.Width, rtLastSelect.Height);
            }
            g.Restore(state);
        }

        #endregion

        /// <summary>
        /// Only empties the lists. The objects themselves are not disposed here.
        /// </summary>
        public void Dispose()
        {
            _selected_objects.Clear();
            m_listCopiedObj.Clear();
            _old_selected_objects.Clear();
            m_dicResizeStart.Clear();
        }
    }
}
