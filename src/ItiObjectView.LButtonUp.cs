using System;
using System.Collections.Generic;
using System.Windows.Forms;

using System.Xml;
using System.IO;

using Itipro8.MainClasses;
using Itipro8.Objects;
using Itipro8.PropSheet.ItiRectSet;
using System.Drawing;

using FarPoint.Win.Spread;

namespace Itipro8
{
    internal partial class ItiObjectView : IDisposable
    {
        /// <summary>
        /// パレット内のマウス左ボタンが離されたイベントを処理する。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void On_LButtonUp(Object sender, MouseEventArgs e)
        {
            //ドラッグされていない場合、復帰する
            if (!m_bDragging)
                return;
            // The drag flag is cleared before any other test, including the zoom check that
            // follows, so an early return can never leave a stale drag active for the next press.
            m_bDragging = false;

            //拡大率０だった場合、復帰する
            if (ItiApp.MainFrame.Document.m_fZoom <= 0)
                return;

            // The release that comes with a double-click is consumed here and the flag is reset,
            // so a double-click finishes no selection or creation gesture.
            if (bDoubleClickPeriod)
            {
                bDoubleClickPeriod = false;
                return;
            }

            //座標を変換し単位ptを調整する
            PointF pointWindow;

            //システム標準ピクセル単位（７２dpi）の場合
            if (!ItiDocument.DisplaySystemPixelUnit)
                //ドキュメント独自の座標を計算する
                pointWindow = this.ConvertToUnitPoint(e.Location);
            //論理ピクセル単位の場合
            else
                //ドキュメント独自の座標を計算する
                pointWindow = this.ConvertToLogicPixel(e.Location);

            // Moves the origin to the centre of the background image. `Width` and `Height` are
            // integers, so the halves use integer division: an image 801 wide gives 400, and a
            // converted point at X 500 becomes 100. The press point in `m_ptLBtnDown` is compared
            // against these centred values throughout.
            pointWindow.X = pointWindow.X - Document.BackgroundImage.Width / 2;
            pointWindow.Y = pointWindow.Y - Document.BackgroundImage.Height / 2;

            // In formula pick mode a release only names the cell under the pointer for the formula
            // being edited. No selection, creation or resize logic runs.
            if (Document.IsSelectObjectModeForFormulaEdit)
            {
                // Finds the object under the centred release point. The result may be `null`, and
                // in that case the code below neither records anything nor leaves pick mode.
                ItiDrawObject subObject = GetObjectOnPoint(pointWindow, sender, true, true, false);

                // An object that is already selected cannot be picked as a formula reference. The
                // release is ignored and pick mode stays on.
                if (_selected_objects.IndexOf(subObject) != -1)
                {
                    return;
                }

                // Only text rectangles can be referenced. Any other object, or empty space, falls
                // through to the press-point reset and the return below, and pick mode stays on.
                if (subObject is ItiRect)
                {
                    // Because `&&` binds tighter than `||`, the `"n"` form is chosen when the
                    // rectangle has a non-negative index and a `null` cell label, or whenever its
                    // cell label is the empty string. Otherwise the cell label itself is used.
                    if (((ItiRect)subObject).Index >= 0 && ((ItiRect)subObject).m_TableCellLabel == null
                        || ((ItiRect)subObject).m_TableCellLabel == "")
                    {
                        // The reference is the letter n followed by the object index, so a
                        // rectangle with `Index` 12 is recorded as "n12", together with its
                        // display name.
                        Document.SelectedObjectIdx = "n" + ((ItiRect)subObject).Index;
                        Document.SelectedObjectName = subObject.Name;
                    }
                    else
                    {
                        // For a rectangle with a table cell label, the label is used both as the
                        // reference and as the displayed name.
                        Document.SelectedObjectIdx = ((ItiRect)subObject).m_TableCellLabel;
                        Document.SelectedObjectName = Document.SelectedObjectIdx;
                    }
                    // Leaving pick mode here means that only a successful pick of a rectangle ends
                    // it. `ShowProperty` then refreshes the property sheet with the chosen
                    // reference.
                    Document.IsSelectObjectModeForFormulaEdit = false;
                    ItiApp.MainFrame.ShowProperty();
                }
                // The press point is set to (0,0), not to the (-1,-1) used by the closing block.
                // Returning here also skips the reset of the virtual guides and resize flags.
                m_ptLBtnDown = new Point();
                return;
            }

            //前に選択したのを非選択オブジェクトにする

            if (!rtLastSelect.IsEmpty)
                rtLastSelect = new Rectangle();

            // Holds the rectangle dragged out in the create modes. Select mode does not use it.
            RectangleF drawZone = new Rectangle();
            // A press point left of or above the top-left corner of the centred background (for
            // example X below -400 for an 800-wide image) ends the handler. The closing reset
            // block is skipped.
            if (m_ptLBtnDown.X < (-1) * Document.BackgroundImage.Width / 2
                || m_ptLBtnDown.Y < (-1) * Document.BackgroundImage.Height / 2)
                return;

            // The formula sheet comes from the main frame in the normal interactive case and from
            // the application-level sheet when running from the command line. Later rows are
            // written into whichever one is chosen.
            SheetView sheet = !ItiApp.IsProcessCommandLine ? ItiApp.MainFrame.SheetForFormula : ItiApp.fpSheetForFormula;

            // The mode is copied once, so the switch works on the value at entry. Cases that
            // assign `m_itiCreateOption` (for example after a label table click or an empty
            // creation) change the mode only for the next release.
            ItiEnumCreateOption itiCreateOption = m_itiCreateOption;
            switch (itiCreateOption)
            {
                // オブジェクの選択状態を作る
                case ItiEnumCreateOption.select:


                    #region オブジェクの選択状態を作る

                    // The rubber band applies only when nothing is selected and no horizontal or
                    // vertical guide is selected. Otherwise the release belongs to the paste,
                    // resize or guide branches below.
                    if (ObjectCount < 1 && m_listSelectedHGuide.Count < 1 && m_listSelectedVGuide.Count < 1)
                    {
                        #region region内に入っているオジェクトを選択状態とする


                        //選択状態にする矩形を作る。
                        rtLastSelect = new RectangleF(new PointF(Math.Min(m_ptLBtnDown.X, pointWindow.X), Math.Min(m_ptLBtnDown.Y, pointWindow.Y))
                             , new SizeF(Math.Abs(m_ptLBtnDown.X - pointWindow.X), Math.Abs(m_ptLBtnDown.Y - pointWindow.Y)));

                        // The equality test means the old selection is kept only when Ctrl alone
                        // is held. With Ctrl+Shift, or with no modifier, the current selection is
                        // cleared before the band is applied, and the repaint is left to the
                        // `Invalidate` call further down.
                        if (Control.ModifierKeys != Keys.Control)
                        {
                            //一旦選択状態のオジェクトをクリアするが、
                            //選択オジェクを即時クリア（InvalidAll)しない。
                            ClearSelectObjectList(sender, true);
                        }

                        // By default every object in the document is a candidate. While a label
                        // table is being edited, the candidates are replaced by that table's new
                        // cell rectangles, shapes, checks and images, so the band cannot pick
                        // objects outside the table.
                        List<ItiDrawObject> drCandidateList = Document.m_listObjects;
                        if (ItiApp.MainFrame.ForcedEdit_LabelTable != null
                            && ItiApp.MainFrame.ForcedEdit_LabelTable.State == ItiLabelTable.ItiLabelTableState.EDITING)
                        {
                            drCandidateList = new List<ItiDrawObject>();
                            foreach (ItiRect ir in ItiApp.MainFrame.ForcedEdit_LabelTable.NewCellRects)
                            {
                                drCandidateList.Add(ir);
                            }

                            foreach (ItiShape ishape in ItiApp.MainFrame.ForcedEdit_LabelTable.NewCellShapes)
                            {
                                drCandidateList.Add(ishape);
                            }

                            foreach (ItiCheck iCheck in ItiApp.MainFrame.ForcedEdit_LabelTable.NewCellChecks)
                            {
                                drCandidateList.Add(iCheck);
                            }

                            foreach (ItiImage ImagObj in ItiApp.MainFrame.ForcedEdit_LabelTable.NewCellImages)
                            {
                                drCandidateList.Add(ImagObj);
                            }
                        }

                        // A band with zero width or height selects nothing, so a plain click
                        // without movement in this mode only clears the selection. Objects already
                        // marked selected are skipped, which keeps duplicates out of
                        // `_selected_objects` when Ctrl adds to an existing selection.
                        foreach (ItiDrawObject drObj in drCandidateList)
                        {
                            //選択状態となるオジェクトを選択する。
                            if (drObj is ItiGroup
                                && rtLastSelect.Width != 0 && rtLastSelect.Height != 0)
                            {
                                // Members of a group are tested and selected one by one, and the
                                // group object itself is never added. Every selected rectangle
                                // also has its automatic text input status turned on.
                                ItiGroup groupObj = drObj as ItiGroup;
                                foreach (ItiDrawObject drSubObj in groupObj.m_listGroupObject)
                                {
                                    if (ContainObjectWithinRegion(drSubObj) && !drSubObj.SetSelection)
                                    {
                                        _selected_objects.Add(drSubObj);
                                        drSubObj.SetSelection = true;

                                        //文字の自動入力モードをオンにする
                                        if (drSubObj is ItiRect)
                                        {
                                            ((ItiRect)drSubObj).m_bInputTextStatus = true;
                                        }

                                    }
                                }
                            }
                            else if (rtLastSelect.Width != 0 && rtLastSelect.Height != 0
                                && ContainObjectWithinRegion(drObj) && !drObj.SetSelection)
                            {
                                // An ungrouped object is added once it passes the containment test
                                // and is not already selected. Rectangles get the same automatic
                                // text input flag as group members.
                                _selected_objects.Add(drObj);
                                drObj.SetSelection = true;

                                //文字の自動入力モードをオンにする
                                if (drObj is ItiRect)
                                {
                                    ((ItiRect)drObj).m_bInputTextStatus = true;
                                }
                            }
                        }


                        //プロパティの更新（全ての選択オジェクトに対して指定する）
                        ItiApp.MainFrame.ShowProperty();

                        //選択オジェクトを即時クリアする。
                        ItiApp.MainFrame.Workspace.Invalidate();

                        #endregion region内に入っているオジェクトを選択状態とする
                    }

                    //複製モードの場合
                    else if (m_listCopiedObj.Count > 0)
                    {

                        #region 複製モードの場合

                        // Clears the application refresh suppression before the paste or duplicate
                        // is committed.
                        ItiApp.DontRefresh = false;

                        //複製対象の状態を反転する
                        List<ItiDrawObject> temporaryList = new List<ItiDrawObject>();
                        // Swaps the two lists through a temporary list. Afterwards
                        // `_selected_objects` holds what was in `m_listCopiedObj`, and
                        // `m_listCopiedObj` holds the previous selection. Both branches below
                        // depend on this exchange.
                        temporaryList.AddRange(m_listCopiedObj);

                        m_listCopiedObj.Clear();
                        m_listCopiedObj.AddRange(_selected_objects);

                        _selected_objects.Clear();
                        _selected_objects.AddRange(temporaryList);
                        temporaryList.Clear();

                        // The document is marked modified before it is known which branch runs, so
                        // even a paste that is refused by the object limit still counts as a
                        // change.
                        ItiApp.MainFrame.Document.IsModified = true;

                        // Set when an `ItiRectSet` is placed or repositioned. At the end of the
                        // branch it puts every other selected object into preview mode.
                        bool bRectSelectionFlag = false;

                        //コントロールボタンを押したかどうかを保存しておく
                        bool ctrlPressed = (Control.ModifierKeys & Keys.Control) == Keys.Control;

                        //２０００オブジェクトを超過するオブジェクトの貼付けのチェック
                        if (ctrlPressed)
                        {
                            // Counts only the objects not yet in the document, with a group
                            // counted as its members. For example, a document holding 1990 objects
                            // plus three new single objects and a new group of eight gives 1990 +
                            // 11 = 2001, which is over 2000.
                            int iObjCount = 0;
                            foreach (ItiDrawObject obj in m_listCopiedObj)
                            {
                                if (Document.m_listObjects.IndexOf(obj) < 0)
                                {
                                    if (obj is ItiGroup)
                                    {
                                        iObjCount += ((ItiGroup)obj).m_listGroupObject.Count;
                                    }
                                    else
                                    {
                                        iObjCount++;
                                    }
                                }
                            }

                            if (ItiDocument.GetObjectsCount(Document.m_listObjects) + iObjCount > 2000)
                            {
                                MessageBox.Show(Properties.Resources.ErrorOverloadObject, Application.ProductName);
                                ItiApp.MainFrame.UpdateToolStrip();
                                ItiApp.MainFrame.Workspace.Invalidate();
                                // Over the limit, a message is shown and the Ctrl flag is cleared.
                                // The release then takes the non-Ctrl path below, which
                                // repositions objects instead of adding new ones.
                                ctrlPressed = false;
                            }
                        }

                        if (ctrlPressed)
                        {
                            // Keeps a copy of the swapped-in list so the selection can be restored
                            // if no object is placed. The objects in it are deselected before the
                            // new ones take over.
                            List<ItiDrawObject> selectObjectList = new List<ItiDrawObject>();
                            selectObjectList.AddRange(_selected_objects);

                            //前の選択対象を選択解除する
                            foreach (ItiDrawObject drawObject in _selected_objects)
                            {
                                drawObject.SetSelection = false;
                            }

                            //前の選択リストをクリアする
                            _selected_objects.Clear();

                            // Every object flagged `m_bSnapOneself` is skipped entirely. Each
                            // other object is taken out of creating, copying and preview state,
                            // selected, has its resize ended, and gets a fresh index for its type.
                            foreach (ItiDrawObject drawObject in m_listCopiedObj)
                            {
                                if (!drawObject.m_bSnapOneself)
                                {
                                    drawObject.m_bIsCreating = false;
                                    drawObject.SetSelection = true;
                                    drawObject.SetCopying = false;
                                    drawObject.SetPreview = false;
                                    drawObject.EndResize();

                                    if (drawObject is ItiRect)
                                    {
                                        ItiRect rcRObj = drawObject as ItiRect;

                                        //複製した矩形オジェクのインデックスを取得する
                                        rcRObj.Index = Document.GetAvailableObjectIndex(typeof(ItiRect));
                                        // A pasted rectangle is selected, and then its formula or
                                        // value is written into the sheet row for its new index.
                                        _selected_objects.Add(drawObject);
                                        //追加するItiRectに数式も付ける
                                        try
                                        {
                                            if (rcRObj.TextMode == ItiRectTextMode.Formula)
                                            {
                                                // Every "n" in the formula is replaced by "SF"
                                                // inside a label table or "SG" outside one, and
                                                // every "t" is removed. For example "n3+n4" outside
                                                // a table becomes "SG3+SG4".
                                                string FormulaStr = rcRObj.Formula.Replace("n", rcRObj.IsInLabelTable ? "SF" : "SG");
                                                FormulaStr = FormulaStr.Replace("t", "");

                                                // The sheet row is the object index minus one, so
                                                // `Index` 1 is row 0. Column 499 holds label table
                                                // cells and column 500 holds the other rectangles.
                                                sheet.SetFormula(rcRObj.Index - 1, rcRObj.IsInLabelTable ? 499 : 500, FormulaStr);
                                            }
                                            else
                                            {
                                                // A non-formula rectangle gets a constant formula,
                                                // and then a value: its text for date mode or an
                                                // empty numerical string, otherwise its numerical
                                                // string.
                                                sheet.SetFormula(rcRObj.Index - 1, rcRObj.IsInLabelTable ? 499 : 500, "0");
                                                if (rcRObj.TextMode == ItiRectTextMode.Date
                                                    || rcRObj.m_strNumerical == "")
                                                {
                                                    sheet.SetValue(rcRObj.Index - 1, rcRObj.IsInLabelTable ? 499 : 500, rcRObj.Text);
                                                }
                                                else
                                                {
                                                    sheet.SetValue(rcRObj.Index - 1, rcRObj.IsInLabelTable ? 499 : 500, rcRObj.m_strNumerical);
                                                }
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            // Sheet errors are only logged, so one bad formula
                                            // does not stop the remaining pasted objects from
                                            // being placed.
                                            ItiApp.WriteEVNETECLogFile(ex.ToString());
                                        }

                                        // While a label table is being edited, a pasted rectangle
                                        // becomes one of its cells and is appended to the table's
                                        // new cell rectangles, which the rubber band later uses as
                                        // candidates.
                                        ItiLabelTable subLabel = ItiApp.MainFrame.ForcedEdit_LabelTable;
                                        if (subLabel != null && subLabel.State == ItiLabelTable.ItiLabelTableState.EDITING)
                                        {
                                            rcRObj.IsInLabelTable = true;
                                            subLabel.NewCellRects.Add(rcRObj);
                                        }
                                    }
                                    else if (drawObject is ItiGroup)
                                    {
                                        // Group members are not added to the selection themselves.
                                        // Only members that are already flagged selected are
                                        // added. Each member receives a fresh index for its own
                                        // type, and the sheet is written for member rectangles.
                                        foreach (ItiDrawObject temp in (drawObject as ItiGroup).m_listGroupObject)
                                        {
                                            if (temp.SetSelection == true)
                                            {
                                                _selected_objects.Add(temp);
                                            }
                                            // During this loop each member is added to the
                                            // document right after it gets its index.
                                            temp.Index = Document.GetAvailableObjectIndex(temp.GetType());
                                            Document.m_listObjects.Add(temp);

                                            if (temp is ItiRect)
                                            {
                                                ItiRect rc_temp = temp as ItiRect;

                                                //追加するItiRectに数式も付ける
                                                try
                                                {
                                                    if (rc_temp.TextMode == ItiRectTextMode.Formula)
                                                    {
                                                        string FormulaStr = rc_temp.Formula.Replace("n", rc_temp.IsInLabelTable ? "SF" : "SG");
                                                        FormulaStr = FormulaStr.Replace("t", "");
                                                        sheet.SetFormula(rc_temp.Index - 1, rc_temp.IsInLabelTable ? 499 : 500, FormulaStr);
                                                    }
                                                    else
                                                    {
                                                        sheet.SetFormula(rc_temp.Index - 1, rc_temp.IsInLabelTable ? 499 : 500, "");
                                                        if (rc_temp.TextMode == ItiRectTextMode.Date
                                                            || rc_temp.m_strNumerical == "")
                                                        {
                                                            sheet.SetValue(rc_temp.Index - 1, rc_temp.IsInLabelTable ? 499 : 500, rc_temp.Text);
                                                        }
                                                        else
                                                        {
                                                            sheet.SetValue(rc_temp.Index - 1, rc_temp.IsInLabelTable ? 499 : 500, rc_temp.m_strNumerical);
                                                        }
                                                    }
                                                }
                                                catch (Exception ex)
                                                {
                                                    ItiApp.WriteEVNETECLogFile(ex.ToString());
                                                }
                                            }
                                        }

                                        // The members are taken out again, so the document ends
                                        // with the group, added below, and not with its members as
                                        // separate top-level entries.
                                        foreach (ItiDrawObject temp in (drawObject as ItiGroup).m_listGroupObject)
                                        {
                                            Document.m_listObjects.Remove(temp);
                                        }
                                    }
                                    else if (drawObject is ItiCheck)
                                    {
                                        ItiCheck itiCheck = drawObject as ItiCheck;
                                        // Checks, shapes and images each get an index for their
                                        // own type and are selected. During label table editing
                                        // they are also added to the table's new cell lists.
                                        // Unlike rectangles, these are not flagged as inside the
                                        // table here.
                                        itiCheck.Index = Document.GetAvailableObjectIndex(typeof(ItiCheck));
                                        _selected_objects.Add(drawObject);

                                        ItiLabelTable subLabel = ItiApp.MainFrame.ForcedEdit_LabelTable;
                                        if (subLabel != null && subLabel.State == ItiLabelTable.ItiLabelTableState.EDITING)
                                        {
                                            subLabel.NewCellChecks.Add(itiCheck);
                                        }
                                    }
                                    else if (drawObject is ItiShape)
                                    {
                                        ItiShape itiShape = drawObject as ItiShape;
                                        itiShape.Index = Document.GetAvailableObjectIndex(typeof(ItiShape));
                                        _selected_objects.Add(drawObject);

                                        ItiLabelTable subLabel = ItiApp.MainFrame.ForcedEdit_LabelTable;
                                        if (subLabel != null && subLabel.State == ItiLabelTable.ItiLabelTableState.EDITING)
                                        {
                                            subLabel.NewCellShapes.Add(itiShape);
                                        }
                                    }
                                    else if (drawObject is ItiImage)
                                    {
                                        ItiImage itiImage = drawObject as ItiImage;
                                        itiImage.Index = Document.GetAvailableObjectIndex(typeof(ItiImage));
                                        _selected_objects.Add(drawObject);

                                        ItiLabelTable subLabel = ItiApp.MainFrame.ForcedEdit_LabelTable;
                                        if (subLabel != null && subLabel.State == ItiLabelTable.ItiLabelTableState.EDITING)
                                        {
                                            subLabel.NewCellImages.Add(itiImage);
                                        }
                                    }
                                    else
                                    {
                                        // Any other kind of object only receives a fresh index for
                                        // its runtime type and is selected.
                                        drawObject.Index = Document.GetAvailableObjectIndex(drawObject.GetType());
                                        _selected_objects.Add(drawObject);
                                    }

                                    //貼付けた図形追加　一気に貼付けならけずに図形を変数へ追加、Ctrlで図形解析後なら来ないはずだが一応変更無し

                                    if (Document.m_listObjects.IndexOf(drawObject) < 0)
                                    {
                                        // The undo snapshot is taken before each object is added,
                                        // and only for objects not already in the document, so an
                                        // object that is already present is not added twice.
                                        ItiUndoRedoAction.Add(Document, 0, int.MaxValue);
                                        Document.m_listObjects.Add(drawObject);
                                    }

                                    // A placed `ItiRectSet` sets the preview flag, which is
                                    // applied after the whole branch finishes.
                                    if (drawObject is ItiRectSet)
                                    {
                                        bRectSelectionFlag = true;
                                    }
                                }
                            }

                            // If no object was placed, for example because every one was flagged
                            // `m_bSnapOneself`, the list saved before the loop becomes the
                            // selection again and is re-marked selected.
                            if (ObjectCount == 0)
                            {
                                _selected_objects.AddRange(selectObjectList);
                                foreach (ItiDrawObject drawObject in _selected_objects)
                                {
                                    drawObject.SetSelection = true;
                                }
                            }

                            selectObjectList.Clear();
                            selectObjectList = null;

                        }
                        else
                        {
                            // `k` walks `m_listCopiedObj` (the previous selection) in step with
                            // `_selected_objects`. It advances only when a geometry is applied, so
                            // locked objects and extra members of the same group do not use up an
                            // entry.
                            int k = 0;
                            //選択オジェクトのサイズ変更が行われた場合
                            for (int i = 0; i < ObjectCount; i++)
                            {
                                ItiDrawObject drawObject = _selected_objects[i];
                                // Locked objects are skipped without ending their resize or
                                // clearing their preview.
                                if (drawObject.SetLockRegion == true)
                                    continue;

                                drawObject.EndResize();
                                drawObject.SetPreview = false;

                                ItiDrawObject pastedObject = null;
                                if (k < m_listCopiedObj.Count)
                                {
                                    pastedObject = m_listCopiedObj[k];

                                    // For a group member, only the first selected member of each
                                    // group applies the group's region. That region is taken from
                                    // the matching entry, which must itself be a group. The scan
                                    // over earlier positions in `_selected_objects` detects later
                                    // members of the same group.
                                    if (drawObject.m_bIsGroupMember && drawObject.m_itiGroupParent != null)
                                    {
                                        bool bContainInGroup = false;
                                        for (int j = 0; j < i; j++)
                                        {
                                            if (_selected_objects[j].m_bIsGroupMember
                                                && _selected_objects[j].m_itiGroupParent != null
                                                && _selected_objects[j].m_itiGroupParent == drawObject.m_itiGroupParent)
                                            {
                                                bContainInGroup = true;
                                                break;
                                            }
                                        }
                                        //各グループに最初の一度だけ処理する
                                        if (!bContainInGroup && pastedObject is ItiGroup)
                                        {
                                            drawObject.m_itiGroupParent.EndResize();
                                            drawObject.m_itiGroupParent.Region = (pastedObject as ItiGroup).Region;
                                            k++;
                                        }
                                    }
                                    else
                                    {
                                        // An ungrouped object takes region, centre, size and
                                        // rotation from the matching entry, in that order.
                                        drawObject.Region = pastedObject.Region;
                                        drawObject.Center = pastedObject.Center;
                                        drawObject.Size = pastedObject.Size;
                                        drawObject.Curl = pastedObject.Curl;
                                        k++;

                                        if (drawObject is ItiRectSet)
                                        {
                                            bRectSelectionFlag = true;
                                        }
                                    }
                                }
                            }

                            // Outside label table cell editing, the undo entry must show the state
                            // from before the change. The stored old objects are swapped into the
                            // document, the snapshot is taken, and then the current state is put
                            // back.
                            ItiLabelTable forcedEditLabel = ItiApp.MainFrame.ForcedEdit_LabelTable;
                            if (forcedEditLabel == null || forcedEditLabel.State != ItiLabelTable.ItiLabelTableState.EDITING)
                            {
                                // This flag stays set across the cloning and swapping below and is
                                // cleared at the end of the block.
                                ItiApp.bNoIncreaseIndex = true;
                                //Undoアクション用状態変更前のサイズボックスの2次元配列Indexを取得する
                                List<ItiDrawObject> oldSelectedObject = new List<ItiDrawObject>();

                                // For each recorded index `j` (indices of -1 are skipped), the
                                // current object is cloned, and the old object from
                                // `_old_selected_objects` is refreshed and put into slot `j`. The
                                // clones keep the state after the change.
                                for (int i = 0; i < _old_selected_indexs.Count; i++)
                                {
                                    int j = _old_selected_indexs[i];
                                    if (j > -1)
                                    {
                                        // The clone taken here is what ends up in the document, so
                                        // after this block the slots hold clones, not the objects
                                        // that were selected before. This is why the selection is
                                        // rebuilt from the document afterwards.
                                        ItiDrawObject newSelObj = ItiApp.MainFrame.Document.m_listObjects[j].Clone() as ItiDrawObject;
                                        oldSelectedObject.Add(newSelObj);
                                        ItiApp.MainFrame.Document.m_listObjects.RemoveAt(j);
                                        ItiDrawObject changingObj = _old_selected_objects[i];

                                        // Only rectangles and table links among the old objects
                                        // are refreshed before the snapshot.
                                        if (changingObj is ItiRect)
                                        {
                                            changingObj.Refresh();
                                        }
                                        else if (changingObj is ItiTableLink)
                                        {
                                            changingObj.Refresh();
                                        }

                                        ItiApp.MainFrame.Document.m_listObjects.Insert(j, _old_selected_objects[i]);
                                    }
                                }
                                //サイズ変更が行われた後アンドウアクションを追加する
                                ItiUndoRedoAction.Add(Document, 0, int.MaxValue);

                                // `cc` counts only the non-negative indices, so the clones in
                                // `oldSelectedObject` are paired with the same slots, in the same
                                // order, as when they were created.
                                int cc = 0;
                                for (int i = 0; i < _old_selected_indexs.Count; i++)
                                {
                                    int j = _old_selected_indexs[i];
                                    if (j > -1)
                                    {
                                        ItiDrawObject changedObj = oldSelectedObject[cc];

                                        // A table link clone with generalized font size is
                                        // refreshed before it goes back into the document.
                                        if (changedObj is ItiTableLink && ((ItiTableLink)changedObj).IsGeneralizedFontSize)
                                            changedObj.Refresh();

                                        ItiApp.MainFrame.Document.m_listObjects.RemoveAt(j);
                                        ItiApp.MainFrame.Document.m_listObjects.Insert(j, oldSelectedObject[cc]);
                                        cc++;
                                    }

                                }

                                // The selection is rebuilt from the slots that were just restored.
                                // Each object is re-marked selected, an ungrouped object is added
                                // directly, and for a group only its members that are flagged
                                // selected are added.
                                _selected_objects.Clear();

                                //《カットオーバー判定》

                                //選択オブジェクトリストにカットオーバー図形を出来たら再選択

                                for (int i = 0; i < _old_selected_indexs.Count; i++)
                                {

                                    int j = _old_selected_indexs[i];
                                    if (j > -1)
                                    {
                                        ItiApp.MainFrame.Document.m_listObjects[j].SetSelection = true;
                                        if (!(ItiApp.MainFrame.Document.m_listObjects[j] is ItiGroup))
                                            _selected_objects.Add(ItiApp.MainFrame.Document.m_listObjects[j]);

                                        if (ItiApp.MainFrame.Document.m_listObjects[j] is ItiGroup)
                                        {
                                            ItiGroup gp = ItiApp.MainFrame.Document.m_listObjects[j] as ItiGroup;
                                            foreach (ItiDrawObject subdr in gp.m_listGroupObject)
                                            {
                                                if (subdr.SetSelection)
                                                {
                                                    _selected_objects.Add(subdr);
                                                }
                                            }
                                        }
                                    }
                                }
                                ItiApp.bNoIncreaseIndex = false;
                            }
                            else
                            {
                                ItiUndoRedoAction.Add(Document, 0, int.MaxValue);
                            }


                        }

                        // When an `ItiRectSet` was involved, every other selected object goes into
                        // preview mode, while the grid set itself stays out of preview.
                        if (bRectSelectionFlag)
                        {
                            foreach (ItiDrawObject drawObject in _selected_objects)
                            {
                                if (!(drawObject is ItiRectSet))
                                {
                                    drawObject.SetPreview = true;
                                }
                            }
                        }

                        // The pending copy list and the previous copy reference are cleared, so
                        // the next release in select mode no longer sees a pending paste.
                        m_listCopiedObj.Clear();

                        m_itiPrevObjCopy = null;

                        //プロパティの更新
                        ItiApp.MainFrame.ShowProperty();

                        //オジェクトを描画する
                        ItiApp.MainFrame.Workspace.Invalidate();
                        break;

                        #endregion


                    }

                    //リサイズ状態の場合
                    else if (ObjectCount > 0)
                    {
                        // Ending a texture resize on a grid set: if the first selected object is
                        // an `ItiRectSet`, it finishes the resize at the release point and the
                        // handler leaves the switch. Undo and property updates below are skipped
                        // in that case.
                        if (_selected_objects[0] is ItiRectSet && bIsTextureResize)
                        {
                            ItiRectSet selRset = _selected_objects[0] as ItiRectSet;

                            //クロスラインの移動用フラグをはずす
                            selRset.m_bIsMovingCrossLine = false;

                            //カーソルを移動可能しないようにする
                            ItiApp.MainFrame.Workspace.Cursor = Cursors.Default;

                            // The final argument `true` is passed when the texture resize is
                            // finished at release.
                            selRset.ResizeTexture(sender, pointWindow, true);
                            bIsTextureResize = false;
                            break;
                        }

                        // For table links, only the first one that is moving its cross line
                        // finishes its texture resize and refreshes the properties. The loop then
                        // stops, and the handler goes on to the move or click logic below.
                        for (int i = 0; i < _selected_objects.Count; i++)
                        {
                            if (_selected_objects[i] is ItiTableLink && bIsTextureResize)
                            {
                                ItiTableLink selTableLink = _selected_objects[i] as ItiTableLink;
                                if (selTableLink.m_bIsMovingCrossLine)
                                {

                                    //クロスラインの移動用フラグをはずす
                                    selTableLink.m_bIsMovingCrossLine = false;

                                    //カーソルを移動可能しないようにする
                                    ItiApp.MainFrame.Workspace.Cursor = Cursors.Default;

                                    selTableLink.ResizeTexture(sender, pointWindow, true);
                                    bIsTextureResize = false;

                                    //編集平行モードを設定する
                                    selTableLink.IsGeneralizedFontSize = selTableLink.IsGeneralizedFontSize;

                                    ItiApp.MainFrame.ShowProperty();

                                    break;
                                }
                            }
                        }

                        //選択オジェクトのサイズ変更が行われた場合
                        if (m_ptLBtnDown != pointWindow)
                        {
                            //図形の移動後、再表示
                            ResizeObject(sender, pointWindow, 1);

                            // Reached when the release point differs from the press point.
                            // `ResizeObject` applies the final move or size, and the same undo
                            // exchange as in the paste branch records the state from before the
                            // change.
                            bIsObjectResize = false;


                            ItiLabelTable forcedEditLabel = ItiApp.MainFrame.ForcedEdit_LabelTable;
                            if (forcedEditLabel == null || forcedEditLabel.State != ItiLabelTable.ItiLabelTableState.EDITING)
                            {
                                List<ItiDrawObject> oldSelectedObject = new List<ItiDrawObject>();
                                ItiApp.bNoIncreaseIndex = true;
                                //Undoアクション用状態変更前のサイズボックスの2次元配列Indexを取得する
                                for (int i = 0; i < _old_selected_indexs.Count; i++)
                                {
                                    int j = _old_selected_indexs[i];
                                    if (j > -1)
                                    {
                                        ItiDrawObject newSelObj = ItiApp.MainFrame.Document.m_listObjects[j].Clone() as ItiDrawObject;
                                        oldSelectedObject.Add(newSelObj);
                                        ItiApp.MainFrame.Document.m_listObjects.RemoveAt(j);
                                        ItiApp.MainFrame.Document.m_listObjects.Insert(j, _old_selected_objects[i]);
                                    }
                                }
                                //サイズ変更が行われた後アンドウアクションを追加する
                                ItiUndoRedoAction.Add(Document, 0, int.MaxValue);

                                int cc = 0;
                                for (int i = 0; i < _old_selected_indexs.Count; i++)
                                {
                                    int j = _old_selected_indexs[i];
                                    if (j > -1)
                                    {
                                        ItiDrawObject changedObj = oldSelectedObject[cc];

                                        if (changedObj is ItiTableLink && ((ItiTableLink)changedObj).IsGeneralizedFontSize)
                                            changedObj.Refresh();

                                        ItiApp.MainFrame.Document.m_listObjects.RemoveAt(j);
                                        ItiApp.MainFrame.Document.m_listObjects.Insert(j, oldSelectedObject[cc]);
                                        cc++;
                                    }
                                }

                                _selected_objects.Clear();

                                //《カットオーバー判定》

                                //選択オブジェクトリストにカットオーバー図形を出来たら再選択

                                for (int i = 0; i < _old_selected_indexs.Count; i++)
                                {
                                    int j = _old_selected_indexs[i];
                                    if (j > -1)
                                    {
                                        // After a resize, every restored object also leaves
                                        // preview mode before it is selected again.
                                        ItiApp.MainFrame.Document.m_listObjects[j].SetPreview = false;
                                        ItiApp.MainFrame.Document.m_listObjects[j].SetSelection = true;

                                        if (!(ItiApp.MainFrame.Document.m_listObjects[j] is ItiGroup))
                                            _selected_objects.Add(ItiApp.MainFrame.Document.m_listObjects[j]);

                                        if (ItiApp.MainFrame.Document.m_listObjects[j] is ItiGroup)
                                        {
                                            ItiGroup gp = ItiApp.MainFrame.Document.m_listObjects[j] as ItiGroup;
                                            foreach (ItiDrawObject subdr in gp.m_listGroupObject)
                                            {
                                                if (subdr.SetSelection)
                                                {
                                                    _selected_objects.Add(subdr);
                                                }
                                            }
                                        }
                                    }
                                }
                                ItiApp.bNoIncreaseIndex = false;
                            }
                            else
                            {
                                ItiUndoRedoAction.Add(Document, 0, int.MaxValue);
                            }

                            // Only a real move or resize marks the document modified here. A click
                            // without movement does so only when it toggles a check.
                            ItiApp.MainFrame.Document.IsModified = true;
                            ItiApp.MainFrame.UpdateToolStrip();
                        }
                        //移動はなくただリサイズ状態が終了した場合
                        else
                        {
                            // A release at the same point as the press is a click. For a group,
                            // the member under the point is used when one is found, so the click
                            // acts on the member and not on the whole group.
                            ItiDrawObject changedObject = GetObjectOnPoint(pointWindow, sender, true, false, false);

                            if (changedObject is ItiGroup)
                            {
                                ItiDrawObject drawSubObj = ObjectContainPoint(changedObject, pointWindow, sender, true, false, true);
                                if (drawSubObj != null)
                                {
                                    changedObject = drawSubObj;
                                }
                            }

                            //選択中でない矩形オブジェクトの場合

                            if (changedObject is ItiRect && (Control.ModifierKeys & Keys.Control) != Keys.Control && (Control.ModifierKeys & Keys.Shift) != Keys.Shift)
                            {
                                // A click on a rectangle with neither Ctrl nor Shift makes that
                                // rectangle the only selection, clearing the selected flag on
                                // every other object first.
                                ItiRect selObject = changedObject as ItiRect;
                                for (int i = 0; i < ObjectCount; i++)
                                {
                                    if (selObject != _selected_objects[i])
                                    {
                                        _selected_objects[i].SetSelection = false;
                                    }
                                }

                                _selected_objects.Clear();

                                _selected_objects.Add(changedObject);
                                changedObject.SetSelection = true;

                                //文字の自動入力モードをオンにする
                                if (ItiRegistry.AutoValue.InputTextStatus)
                                {
                                    // With automatic input on, the format box opens at once while
                                    // the text editor is in candidate state. When the editor is
                                    // inactive, it opens only if the click lands on the editor's
                                    // bounds.
                                    if (ItiApp.MainFrame.TextEditor.State
                                        == EDITOR_STATE.CANDIDATING)
                                    {
                                        //文字欄（ItiRect)の書式設定を指定する
                                        ItiApp.MainFrame.ShowItiFormatBox(selObject);
                                    }
                                    else if (ItiApp.MainFrame.TextEditor.State == EDITOR_STATE.INACTIVE)
                                    {
                                        Rectangle reTextEdit = new Rectangle(ItiApp.MainFrame.TextEditor.Left
                                            , ItiApp.MainFrame.TextEditor.Top
                                            , ItiApp.MainFrame.TextEditor.Width
                                            , ItiApp.MainFrame.TextEditor.Height);
                                        // The click is tested as a 1×1 rectangle in raw control
                                        // coordinates (`e.X`, `e.Y`), not the centred document
                                        // point, against the text editor's position.
                                        Rectangle reMouseUp = new Rectangle(e.X, e.Y, 1, 1);

                                        if (reTextEdit.IntersectsWith(reMouseUp))
                                        {
                                            //文字欄（ItiRect)の書式設定を指定する
                                            ItiApp.MainFrame.ShowItiFormatBox(selObject);
                                        }
                                    }
                                }
                                else
                                {
                                    Rectangle reTextEdit = new Rectangle(ItiApp.MainFrame.TextEditor.Left
                                        , ItiApp.MainFrame.TextEditor.Top
                                        , ItiApp.MainFrame.TextEditor.Width
                                        , ItiApp.MainFrame.TextEditor.Height);
                                    Rectangle reMouseUp = new Rectangle(e.X, e.Y, 1, 1);

                                    if (reTextEdit.IntersectsWith(reMouseUp))
                                    {
                                        // With automatic input off, the first click on the editor
                                        // area only turns on the rectangle's input status, and a
                                        // second click there opens the format box.
                                        if (selObject.m_bInputTextStatus)
                                        {
                                            //文字欄（ItiRect)の書式設定を指定する
                                            ItiApp.MainFrame.ShowItiFormatBox(selObject);
                                        }
                                        else
                                        {
                                            selObject.m_bInputTextStatus = true;
                                        }
                                    }
                                }
                            }

                            //選択中のオブジェクトを再度クリックした場合、非選択にする
                            if (
                                changedObject != null
                                && changedObject.SetSelection
                                && _selected_objects.IndexOf(changedObject) != -1
                                && bAddByLBtnDown == false)
                            {
                                // Ctrl or Shift alone (exact equality, so not both together) on an
                                // object that was already selected before this press removes it
                                // from the selection. `bAddByLBtnDown` excludes objects that were
                                // added by the press itself.
                                if (Control.ModifierKeys == Keys.Control
                                    || Control.ModifierKeys == Keys.Shift)
                                {
                                    // A group is removed only when none of its members is in the
                                    // selection, so clicking a group whose member is selected
                                    // leaves both selected.
                                    if (changedObject is ItiGroup)
                                    {
                                        ItiGroup grpObj = changedObject as ItiGroup;
                                        bool subGrpSelected = false;
                                        foreach (ItiDrawObject sub_obj in grpObj.m_listGroupObject)
                                        {
                                            if (_selected_objects.Contains(sub_obj))
                                            {
                                                subGrpSelected = true;
                                                break;
                                            }
                                        }

                                        if (!subGrpSelected)
                                        {
                                            _selected_objects.Remove(changedObject);
                                            changedObject.SetSelection = false;
                                        }
                                    }
                                    else
                                    {
                                        _selected_objects.Remove(changedObject);
                                        changedObject.SetSelection = false;
                                    }


                                    // After deselection, the property sheet is cleared when
                                    // nothing is left selected, and otherwise it is refreshed.
                                    if (ObjectCount == 0)
                                    {
                                        ItiApp.MainFrame.ClearProperty();
                                    }
                                    else
                                    {
                                        ItiApp.MainFrame.ShowProperty();
                                    }

                                    ItiApp.MainFrame.Workspace.Invalidate();
                                    // Leaves the switch at once, so the label table and check
                                    // handling below does not act on the object just deselected.
                                    break;
                                }
                            }

                            if (changedObject != null
                                && changedObject.SetSelection
                                && _selected_objects.IndexOf(changedObject) != -1
                                && changedObject is ItiLabelTable)
                            {
                                ItiLabelTable ilabel = changedObject as ItiLabelTable;
                                // The first click on a selected label table moves it from normal
                                // to selected state. A second click enters cell editing.
                                if (ilabel.SelState == ItiLabelTable.ItiLabelSel.NORMAL)
                                {
                                    ilabel.SelState = ItiLabelTable.ItiLabelSel.SELECTED;
                                }
                                else if (ilabel.SelState == ItiLabelTable.ItiLabelSel.SELECTED)
                                {
                                    // The cell under the click comes from the offset divided by
                                    // the cell size. A table at left 100, 300 wide with 3 columns
                                    // has cells 100 wide, so a click at X 250 gives 150 / 100 =
                                    // 1.5, truncated to column 1.
                                    ilabel.ForcedColIdx = (int)((pointWindow.X - ilabel.Region.Left) / (ilabel.Region.Width / (float)ilabel.m_nNumColumns));
                                    ilabel.ForcedRowIdx = (int)((pointWindow.Y - ilabel.Region.Top) / (ilabel.Region.Height / (float)ilabel.m_nNumRows));

                                    // Clamping keeps edge clicks in range. A click at the right
                                    // border, X 400, would give 3, which becomes column 2, and a
                                    // point left of the table gives 0.
                                    ilabel.ForcedColIdx = Math.Max(0, Math.Min(ilabel.ForcedColIdx, ilabel.m_nNumColumns - 1));
                                    ilabel.ForcedRowIdx = Math.Max(0, Math.Min(ilabel.ForcedRowIdx, ilabel.m_nNumRows - 1));

                                    ilabel.State = ItiLabelTable.ItiLabelTableState.EDITING;

                                    // While editing, the mode becomes select if the table already
                                    // has rectangles and text creation if it has none. The new
                                    // mode applies from the next press.
                                    if (ilabel.m_listRects.Count > 0)
                                        m_itiCreateOption = ItiEnumCreateOption.select;
                                    else
                                        m_itiCreateOption = ItiEnumCreateOption.createText;
                                }
                            }

                            // A check box is toggled only when it is selected, its selection state
                            // matches the one recorded as `bPrevCheckObjectSelection`, and it has
                            // link data.
                            if (changedObject != null
                                && changedObject.SetSelection
                                && _selected_objects.IndexOf(changedObject) != -1
                                && changedObject is ItiCheck
                                && bPrevCheckObjectSelection == changedObject.SetSelection
                                && !(changedObject as ItiCheck).NoLinkData
                                )
                            {
                                // A check bound to a table field is left unchanged while the table
                                // data is linked. Any other check flips its value and marks the
                                // document modified.
                                if ((changedObject as ItiCheck).TableFieldIndex > -1 && ItiApp.MainFrame.Document.m_itiTable.m_bTableDataLinked)
                                {
                                    //連保用チェックの場合は変更出来ないので処理なし
                                }
                                else
                                {
                                    (changedObject as ItiCheck).IsChecked = !(changedObject as ItiCheck).IsChecked;
                                    ItiApp.MainFrame.Document.IsModified = true;
                                }
                            }
                        }



                        //プロパティの更新
                        ItiApp.MainFrame.ShowProperty();

                        //オジェクトを描画する
                        ItiApp.MainFrame.Workspace.Invalidate();
                        break;
                    }



                    //グライド線の移動が行われた場合、基準線は移動できないので、削除する
                    if (!(Document.m_bLockGuid) && ObjectCount < 1)
                    {
                        // Guide deletion uses the raw control position, not the document point. A
                        // release above or left of the control (negative Y or X) removes the first
                        // selected guide, from both the document and the selection.
                        Point pointGraphicView = e.Location;
                        if (bIsGuideReLocation)
                        {
                            int x = pointGraphicView.X;
                            int y = pointGraphicView.Y;
                            // The vertical guide is tested first, so a release with both
                            // coordinates negative removes only a vertical guide, if one is
                            // selected.
                            if (x < 0 && m_listSelectedVGuide.Count > 0)
                            {
                                float v = m_listSelectedVGuide[0];
                                Document.m_listVGuide.Remove(v);
                                m_listSelectedVGuide.Remove(v);
                            }
                            else if (y < 0 && m_listSelectedHGuide.Count > 0)
                            {
                                float h = m_listSelectedHGuide[0];
                                Document.m_listHGuide.Remove(h);
                                m_listSelectedHGuide.Remove(h);
                            }
                            ItiApp.MainFrame.Workspace.Invalidate();
                        }
                        // The relocation flag is cleared whenever guides are unlocked and nothing
                        // is selected, whether or not a guide was moved.
                        bIsGuideReLocation = false;

                    }

                    //ラベル表の編集中に編集セルの外をクリックした場合、編集状態を解除する
                    ItiLabelTable editingLabelTable = ItiApp.MainFrame.ForcedEdit_LabelTable;
                    // The selection counts as inside the label table when its first object is a
                    // rectangle, check, image or shape flagged as a table cell.
                    bool bSelectInLabelTable = _selected_objects.Count > 0
                        && (_selected_objects[0] is ItiRect && ((ItiRect)_selected_objects[0]).IsInLabelTable
                            || _selected_objects[0] is ItiCheck && ((ItiCheck)_selected_objects[0]).IsInLabelTable
                            || _selected_objects[0] is ItiImage && ((ItiImage)_selected_objects[0]).IsInLabelTable
                            || _selected_objects[0] is ItiShape && ((ItiShape)_selected_objects[0]).IsInLabelTable);

                    // When a table's selection state is not normal and the selection is not a
                    // table cell, the table leaves editing if the click falls outside the cell
                    // being edited.
                    if (editingLabelTable != null
                        && editingLabelTable.SelState != ItiLabelTable.ItiLabelSel.NORMAL
                        && !bSelectInLabelTable)
                    {
                        // The edit cell's rectangle is built from the same equal division as the
                        // cell picking above. For a table at (100,50) sized 300×200 with 3 columns
                        // and 2 rows, cell (1,1) is at (200,150) with size 100×100.
                        RectangleF editingCellRect = new RectangleF(editingLabelTable.Region.Left + editingLabelTable.Region.Width / editingLabelTable.m_nNumColumns * editingLabelTable.ForcedColIdx
                            , editingLabelTable.Region.Top + editingLabelTable.Region.Height / editingLabelTable.m_nNumRows * editingLabelTable.ForcedRowIdx
                            , editingLabelTable.Region.Width / editingLabelTable.m_nNumColumns
                            , editingLabelTable.Region.Height / editingLabelTable.m_nNumRows);
                        RectangleF clickPointRect = new RectangleF(pointWindow.X, pointWindow.Y, 1, 1);

                        if (!editingCellRect.IntersectsWith(clickPointRect))
                        {
                            ItiApp.MainFrame.ForcedEdit_LabelTable.State = ItiLabelTable.ItiLabelTableState.NORMAL;
                            ItiApp.MainFrame.ShowProperty();
                            ItiApp.MainFrame.Workspace.Invalidate();
                        }
                    }

                    #endregion オブジェクの選択状態を作る
                    // Select mode ends here. The closing block after the switch still runs.
                    break;
                // Creating a text box. If no object was created during the drag, the properties
                // are cleared and the view goes back to select mode.
                case ItiEnumCreateOption.createText:

                    //図形作成フラグをリセットする
                    m_bIsObjectCreating = false;

                    //図形が作成されていない時、図形選択状態にする
                    if (ObjectCount <= 0)
                    {
                        ItiApp.MainFrame.ClearProperty();

                        ItiApp.MainFrame.Workspace.Invalidate();

                        m_itiCreateOption = ItiEnumCreateOption.select;
                        break;
                    }


                    // The drag rectangle is normalized with min and abs, so dragging up or to the
                    // left gives the same zone as dragging down or to the right.
                    drawZone = new RectangleF(new PointF(Math.Min(pointWindow.X, m_ptLBtnDown.X), Math.Min(pointWindow.Y, m_ptLBtnDown.Y))
                         , new SizeF(Math.Abs(pointWindow.X - m_ptLBtnDown.X), Math.Abs(m_ptLBtnDown.Y - pointWindow.Y)));

                    //作られた矩形の大きさは小さすぎるの場合
                    if (drawZone.Size.Width < 9 || drawZone.Size.Height < 9)
                    {
                        //作られた矩形を消す
                        ClearSmallSizeObject(sender, ItiEnumCreateOption.createText, 1);
                        break;
                    }

                    // The undo snapshot is taken after the size check, so a discarded box leaves
                    // no undo entry.
                    ItiUndoRedoAction.Add(Document, 0, Document.m_listObjects.Count - 1);

                    if (ItiApp.MainFrame.ForcedEdit_LabelTable != null
                        && ItiApp.MainFrame.ForcedEdit_LabelTable.State == ItiLabelTable.ItiLabelTableState.EDITING
                        )
                    {
                        // During label table cell editing, a `false` result from
                        // `ProcessRectObjInCellEditing` ends the handler at once. The press point
                        // is set to (-1,-1), and the rest of the closing reset is skipped.
                        bool bCont = ProcessRectObjInCellEditing();
                        if (!bCont)
                        {
                            m_ptLBtnDown = new PointF(-1, -1);
                            return;
                        }
                    }
                    
                    //プロパティを表示する
                    ItiApp.MainFrame.ShowProperty();

                    // The format box is opened for the new rectangle, and its size is stored as
                    // the size of the last created object.
                    ItiApp.MainFrame.ShowItiFormatBox(_selected_objects[0] as ItiRect);

                    //最後作った矩形オオジェクのサイズを記録する
                    ItiRegistry.AutoValue.LastObjectSize = _selected_objects[0].Region.Size;

                    //作ったオジェクトを最前面表示する設定の場合
                    if (!ItiRegistry.AutoValue.CreateObjTopOrder)
                        ItiApp.MainFrame.ObjectOrderBack();

                    ItiApp.MainFrame.Document.IsModified = true;

                    //オジェクトを作成済みと登録する
                    _selected_objects[0].m_bIsCreating = false;

                    // Once the rectangle is marked created, its sheet row (index minus one) gets
                    // an empty formula and the value "0", in column 499 inside a label table or
                    // column 500 outside one.
                    _selected_objects[0].CalcHW(3);

                    //数値型として表示
                    sheet.SetFormula(((ItiRect)_selected_objects[0]).Index - 1, ((ItiRect)_selected_objects[0]).IsInLabelTable ? 499 : 500, "");
                    sheet.SetValue(((ItiRect)_selected_objects[0]).Index - 1, ((ItiRect)_selected_objects[0]).IsInLabelTable ? 499 : 500, "0");

                    _selected_objects[0].Invalidate();

                    break;

                // Creating an image box works like the text case up to the undo snapshot. Then the
                // image is chosen through an exchange of XML files with
                // `GetFileOpenNameWithPreview`.
                case ItiEnumCreateOption.createImage:

                    m_bIsObjectCreating = false;

                    //図形が作成されていない時、図形選択状態にする
                    if (ObjectCount <= 0)
                    {
                        ItiApp.MainFrame.ClearProperty();
                        ItiApp.MainFrame.Workspace.Invalidate();
                        m_itiCreateOption = ItiEnumCreateOption.select;
                        break;
                    }

                    drawZone = new RectangleF(new PointF(Math.Min(pointWindow.X, m_ptLBtnDown.X), Math.Min(pointWindow.Y, m_ptLBtnDown.Y))
                         , new SizeF(Math.Abs(pointWindow.X - m_ptLBtnDown.X), Math.Abs(m_ptLBtnDown.Y - pointWindow.Y)));

                    //作られた矩形の大きさは小さすぎるの場合
                    if (drawZone.Size.Width < 9 || drawZone.Size.Height < 9)
                    {
                        //作られた矩形を消す
                        ClearSmallSizeObject(sender, ItiEnumCreateOption.createImage, 1);
                        break;
                    }

                    ItiUndoRedoAction.Add(Document, 0, Document.m_listObjects.Count - 1);

                    if (ItiApp.MainFrame.ForcedEdit_LabelTable != null
                        && ItiApp.MainFrame.ForcedEdit_LabelTable.State == ItiLabelTable.ItiLabelTableState.EDITING
                        )
                    {
                        bool bCont = ProcessRectObjInCellEditing();
                        if (!bCont)
                        {
                            m_ptLBtnDown = new PointF(-1, -1);
                            return;
                        }
                    }

                    //作ったオジェクトを最前面表示する設定の場合
                    if (!ItiRegistry.AutoValue.CreateObjTopOrder)
                        ItiApp.MainFrame.ObjectOrderBack();

                    ItiApp.MainFrame.Document.IsModified = true;

                    //最後作ったサイズを保存する
                    ItiRegistry.AutoValue.LastObjectSize = _selected_objects[0].Region.Size;

                    //オジェクトを作成済みと登録する
                    _selected_objects[0].m_bIsCreating = false;
                    ((ItiImage)_selected_objects[0]).NoImage = true;

                    _selected_objects[0].Invalidate();

                    // The path and bitmap are declared before the `try` so the error handlers can
                    // use them. The path stays empty if an error occurs before the reader fills
                    // it.
                    string objectImagePath = "";
                    Bitmap objImageBitmap = null;

                    try
                    {
                        // The decoder's filter string is trimmed: two "*.gif;" entries of 6
                        // characters and the 23-character GIF entry are removed. If any of these
                        // substrings is absent, `IndexOf` returns -1, `Remove` throws, and the
                        // general handler below shows its message.
                        string filterStr = Extension.ImageCodec.DecodeFilterString;
                        int targetIndex = filterStr.IndexOf("*.gif;");
                        filterStr = filterStr.Remove(targetIndex, 6);
                        targetIndex = filterStr.IndexOf("*.gif;");
                        filterStr = filterStr.Remove(targetIndex, 6);
                        filterStr = filterStr.Remove(filterStr.IndexOf("GIF Files(*.gif)|*.gif|"), 23);
                        // The replacements rename the combined entry, merge the TIF/TIFF and
                        // JPG/JPEG pairs into single entries, drop the all-files entry, and
                        // replace the half-width spelling of the word for file with the full-width
                        // one.
                        filterStr = filterStr.Replace("すべての画像ﾌｧｲﾙ(*.bmp;*.jpg;*.jpeg;*.png;*.tif;*.tiff;*.pdf;)", "対応する画像ファイル");
                        filterStr = filterStr.Replace("TIF Files(*.tif)|*.tif|TIFF Files(*.tiff)|*.tiff|", "TIFF Files (*.tif,*.tiff)|*.tif;*.tiff|");
                        filterStr = filterStr.Replace("JPG Files(*.jpg)|*.jpg|JPEG Files(*.jpeg)|*.jpeg|", "JPEG Files (*.jpg,*.jpeg)|*.jpg;*.jpeg|");
                        filterStr = filterStr.Replace("|すべてのﾌｧｲﾙ (*.*)|*.*", "");
                        filterStr = filterStr.Replace("ﾌｧｲﾙ", "ファイル");

                        filterStr += "||";

                        XmlWriterSettings settings = new XmlWriterSettings();
                        settings.Encoding = System.Text.Encoding.UTF8;
                        settings.Indent = true;
                        settings.IndentChars = "   ";

                        // The request file is written to the work folder with root `SampleTest`
                        // and the children `Filter`, `DefaultPath` and `DPI`, in that order.
                        XmlWriter xmlWriter = XmlWriter.Create(ItiApp.WorkPath + "outputImage.XML", settings);
                        // ルート要素を作る
                        xmlWriter.WriteStartElement("SampleTest");
                        // <SampleTest/>内の構築

                        // 子要素を作る
                        xmlWriter.WriteStartElement("Filter");
                        xmlWriter.WriteValue(filterStr);
                        // </Filter>
                        xmlWriter.WriteEndElement();

                        // 子要素を作る
                        xmlWriter.WriteStartElement("DefaultPath");
                        xmlWriter.WriteValue(ItiRegistry.AutoValue.PreviousImageObjectPath);
                        // </DefaultPath>
                        xmlWriter.WriteEndElement();

                        // 子要素を作る
                        xmlWriter.WriteStartElement("DPI");
                        xmlWriter.WriteValue(ItiRegistry.AutoValue.PDFFileDPI);
                        // </DPI>
                        xmlWriter.WriteEndElement();

                        // </SampleTest>
                        xmlWriter.WriteEndElement();

                        xmlWriter.Close();

                        xmlWriter = null;
                        settings = null;

                        string pathStr = ItiApp.WorkPath + "inputImage.XML";
                        // A return value of 0 ends the handler straight away. The property refresh
                        // after the `try` and the closing reset block both do not run.
                        if (GetFileOpenNameWithPreview(ItiApp.WorkPath + "outputImage.XML", pathStr) == 0)
                        {

                            return;
                        }


                        XmlReaderSettings readerSettings = new XmlReaderSettings();
                        readerSettings.IgnoreWhitespace = true;

                        XmlReader xReader = XmlReader.Create(ItiApp.WorkPath + "inputImage.XML", readerSettings);
                        // `ReadStartElement` requires this exact order: `SampleTest`, `FilePath`,
                        // `Dpi`, `ImageCount`, then that many `ImagePath` elements. An element
                        // that is out of order or missing throws, and the general handler below
                        // handles it.
                        xReader.ReadStartElement("SampleTest");

                        xReader.ReadStartElement("FilePath");
                        objectImagePath = xReader.ReadContentAsString();
                        xReader.ReadEndElement();

                        xReader.ReadStartElement("Dpi");
                        // The DPI read back is stored in the registry value, so the next request
                        // file carries it.
                        ItiRegistry.AutoValue.PDFFileDPI = xReader.ReadContentAsInt();
                        xReader.ReadEndElement();

                        xReader.ReadStartElement("ImageCount");
                        int iImageCount = xReader.ReadContentAsInt();
                        xReader.ReadEndElement();

                        List<String> imagePathList = new List<string>();

                        for (int i = 0; i < iImageCount; i++)
                        {
                            xReader.ReadStartElement("ImagePath");
                            String subImagePath = xReader.ReadContentAsString();
                            imagePathList.Add(subImagePath);
                            xReader.ReadEndElement();
                        }

                        xReader.ReadEndElement();

                        xReader.Close();
                        xReader = null;
                        readerSettings = null;


                        //PDFは複数のjpegのイメージのパスがあるため、最初のイメージを指定する
                        string CopyPath;
                        // When the first returned path differs from the chosen file, that first
                        // image is copied to "RandomImageObj.bmp" in its own folder, replacing any
                        // older copy, and the first image is deleted. Otherwise the chosen file is
                        // decoded in place. An `ImageCount` of 0 makes `imagePathList[0]` throw,
                        // which the general handler catches.
                        if (imagePathList[0] != objectImagePath)
                        {
                            //ビットマップの画像を読み込む
                            CopyPath = imagePathList[0].Substring(0, imagePathList[0].LastIndexOf("\\") + 1);
                            CopyPath += "RandomImageObj.bmp";
                            if (File.Exists(CopyPath))
                            {
                                File.Delete(CopyPath);
                            }
                            File.Copy(imagePathList[0], CopyPath, true);

                            File.Delete(imagePathList[0]);
                        }
                        else
                        {
                            CopyPath = imagePathList[0];
                        }

                        imagePathList.RemoveAt(0);

                        ItiRegistry.AutoValue.PreviousImageObjectPath = objectImagePath;
                        // The chosen path is remembered as the default for the next dialog before
                        // the copy is decoded.
                        objImageBitmap = Extension.ImageCodec.Decode(CopyPath);

                        //PDFの場合、指定されたDPIを解像度に設定する
                        if (objectImagePath.ToLower().EndsWith(".pdf"))
                        {
                            // For a PDF, the decoded bitmap's resolution is set to the returned
                            // DPI in both directions. For example, 200 gives 200×200.
                            objImageBitmap.SetResolution(ItiRegistry.AutoValue.PDFFileDPI, ItiRegistry.AutoValue.PDFFileDPI);
                        }

                        ItiImage itiImage = _selected_objects[0] as ItiImage;

                        itiImage.Image = objImageBitmap;

                        // A `null` image is turned into an exception, so the user sees the same
                        // message as for an unreadable file.
                        if (itiImage.Image == null)
                        {
                            throw new SystemException();
                        }

                        // After the image is set, a second undo snapshot is taken. The image is
                        // flagged as a table cell whenever a forced-edit label table exists,
                        // whatever that table's state.
                        ItiUndoRedoAction.Add(Document, 0, int.MaxValue);
                        if (ItiApp.MainFrame.ForcedEdit_LabelTable != null)
                        {
                            itiImage.IsInLabelTable = true;

                        }

                    }
                    catch (System.OutOfMemoryException)
                    {
                        // On running out of memory, the partly loaded bitmap is released, the file
                        // name is reported, and a forced full collection is run.
                        if (objImageBitmap != null)
                        {
                            objImageBitmap.Dispose();
                            objImageBitmap = null;
                        }

                        // The file name is everything after the last backslash. For "C:\a\b.png",
                        // `LastIndexOf` gives 4, so the substring starts at 5 with length 10 − 4 −
                        // 1 = 5, which is "b.png". With no backslash, the whole path is used.
                        MessageBox.Show("メモリが不足しているため、" + objectImagePath.Substring(objectImagePath.LastIndexOf("\\") + 1, objectImagePath.Length - objectImagePath.LastIndexOf("\\") - 1) + "を読み込めません。"
                            , Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                        GC.Collect(2, GCCollectionMode.Forced);
                    }
                    catch (Exception)
                    {
                        MessageBox.Show(objectImagePath.Substring(objectImagePath.LastIndexOf("\\") + 1, objectImagePath.Length - objectImagePath.LastIndexOf("\\") - 1) + Properties.Resources.InvalidBackImageName
                            , Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    }

                    //プロパティを表示する
                    ItiApp.MainFrame.ShowProperty();

                    // This runs after either error handler as well, so the image box stays in the
                    // document even when no image was loaded.
                    _selected_objects[0].Invalidate();

                    break;


                // Creating a shape. As in the other create cases, an empty creation falls back to
                // select mode.
                case ItiEnumCreateOption.createShap:

                    //図形が作成されていない時、図形選択状態にする
                    m_bIsObjectCreating = false;
                    if (ObjectCount <= 0)
                    {
                        ItiApp.MainFrame.ClearProperty();
                        ItiApp.MainFrame.Workspace.Invalidate();
                        m_itiCreateOption = ItiEnumCreateOption.select;
                        break;
                    }

                    drawZone = new RectangleF(new PointF(Math.Min(pointWindow.X, m_ptLBtnDown.X), Math.Min(pointWindow.Y, m_ptLBtnDown.Y))
                         , new SizeF(Math.Abs(pointWindow.X - m_ptLBtnDown.X), Math.Abs(m_ptLBtnDown.Y - pointWindow.Y)));

                    //作られた矩形の大きさは小さすぎるの場合
                    if (ItiRegistry.AutoValue.ItiShapeNType != (int)ItiKindShape.line && (drawZone.Size.Width < 9 || drawZone.Size.Height < 9)
                        || (ItiRegistry.AutoValue.ItiShapeNType == (int)ItiKindShape.line && drawZone.Size.Width < 9 && drawZone.Size.Height < 9))
                    {
                        //作られた矩形を消す
                        ClearSmallSizeObject(sender, ItiEnumCreateOption.createShap, 1);
                        break;
                    }

                    // The undo snapshot comes before the region is normalized and before the shape
                    // settings are copied from the registry.
                    ItiUndoRedoAction.Add(Document, 0, Document.m_listObjects.Count - 1);

                    //↑↓逆向きの領域調整を行う
                    RectangleF region = _selected_objects[0].Region;
                    // A region dragged backwards is normalized. X 300 with width −100 becomes X
                    // 200 with width 100.
                    _selected_objects[0].Region = new RectangleF(Math.Min(region.Left, region.Right),
                        Math.Min(region.Top, region.Bottom),
                        Math.Abs(region.Width),
                        Math.Abs(region.Height));

                    if (ItiApp.MainFrame.ForcedEdit_LabelTable != null
                        && ItiApp.MainFrame.ForcedEdit_LabelTable.State == ItiLabelTable.ItiLabelTableState.EDITING
                        )
                    {
                        bool bCont = ProcessRectObjInCellEditing();
                        if (!bCont)
                        {
                            m_ptLBtnDown = new PointF(-1, -1);
                            return;
                        }
                    }
                    // Only a line turns back to its drag direction, from the press point to the
                    // release point; every other shape keeps the rebuilt region.
                    if (region.Width < 0 && CreatingShape == ItiKindShape.line)
                    {
                        // Traced example: normalized X 200, width 100 is shifted to X 300 with
                        // width −100, which restores the original drag. The height is restored in
                        // the same way below.
                        RectangleF newRectF = _selected_objects[0].Region;
                        newRectF.Offset(newRectF.Width, 0);
                        newRectF.Size = new SizeF(-newRectF.Width, newRectF.Height);
                        _selected_objects[0].Region = newRectF;
                    }

                    if (region.Height < 0 && CreatingShape == ItiKindShape.line)
                    {
                        RectangleF newRectF = _selected_objects[0].Region;
                        newRectF.Offset(0, newRectF.Height);
                        newRectF.Size = new SizeF(newRectF.Width, -newRectF.Height);
                        _selected_objects[0].Region = newRectF;
                    }



                    _selected_objects[0].m_bIsCreating = false;

                    _selected_objects[0].CalcHW(3);



                    // The shape kind chosen for creation is applied before the `none` test and
                    // before the registry defaults are copied.
                    if (_selected_objects[0] is ItiShape)
                    {
                        ItiShape itiShape = _selected_objects[0] as ItiShape;
                        itiShape.m_shape = CreatingShape;

                        // A shape with no kind is removed from the document and the selection,
                        // and nothing else is done.
                        if (itiShape.m_shape == ItiKindShape.none)
                        {
                            Document.m_listObjects.Remove(itiShape);
                            ClearSelectObjectList(sender, true);
                            break;
                        }
                        else
                        {
                            // Corner count, rounding, pen, dash, fill and line-end settings are
                            // copied from the stored defaults. Rotation is copied for every kind
                            // except a line.
                            itiShape.m_nNumberOfBorn = ItiRegistry.AutoValue.ItiShapeNumOfBorn;
                            itiShape.m_nRoundedSize = ItiRegistry.AutoValue.ItiShapeRoundedSize;

                            if (itiShape.m_shape != ItiKindShape.line)
                                itiShape.Curl = ItiRegistry.AutoValue.ItiShapeAngle;

                            // ドラッグ　線種 「枠線」固定
                            if (itiShape.m_shape == ItiKindShape.line || itiShape.m_shape == ItiKindShape.check1 || itiShape.m_shape == ItiKindShape.check2)
                            {
                                // Lines and the two check kinds are always drawn with an edge.
                                // Other kinds take the stored edged setting.
                                itiShape.m_bEdged = true;
                            }
                            else
                            {
                                itiShape.m_bEdged = ItiRegistry.AutoValue.ItiShapeIsEdged;
                            }

                            itiShape.m_colorPen = ItiRegistry.AutoValue.ItiShapePenColor;
                            itiShape.m_fPenWidth = ItiRegistry.AutoValue.ItiShapeFPenWidth;
                            itiShape.m_bDashLine = ItiRegistry.AutoValue.ItiShapeIsDashLine;
                            itiShape.m_fDash1 = ItiRegistry.AutoValue.ItiShapeFDash1;
                            itiShape.m_fDash2 = ItiRegistry.AutoValue.ItiShapeFDash2;
                            itiShape.m_bFilled = ItiRegistry.AutoValue.ItiShapeIsFilled;
                            itiShape.m_colorBrush = ItiRegistry.AutoValue.ItiShapeBrushColor;
                            itiShape.m_nFillPattern = ItiRegistry.AutoValue.ItiShapeNFillPattern;
                            itiShape.m_nLineStyleBegin = ItiRegistry.AutoValue.ItiShapeLineStyleBegin;
                            itiShape.m_nLineStyleEnd = ItiRegistry.AutoValue.ItiShapeLineStyleEnd;
                            itiShape.m_fSizeBeginPt = ItiRegistry.AutoValue.ItiShapeSizeBeginPt;
                            itiShape.m_fSizeEndPt = ItiRegistry.AutoValue.ItiShapeSizeEndPt;

                            itiShape.Invalidate();

                            //プロパティを表示する
                            ItiApp.MainFrame.ShowProperty();


                            //作ったオジェクトを最前面表示する設定の場合
                            if (!ItiRegistry.AutoValue.CreateObjTopOrder)
                                ItiApp.MainFrame.ObjectOrderBack();

                            ItiApp.MainFrame.Document.IsModified = true;

                            ItiRegistry.AutoValue.LastObjectSize = itiShape.Size;

                            // The created kind is stored back, and that stored kind chooses which
                            // size rule the next shape creation uses.
                            ItiRegistry.AutoValue.ItiShapeNType = (int)itiShape.m_shape;

                        }

                    }

                    break;

                // Creating a ruled grid. A drag smaller than 9 in either direction is replaced by
                // a 250×250 zone at the drag's top-left corner instead of being discarded.
                case ItiEnumCreateOption.createRectSet:

                    drawZone = new RectangleF(new PointF(Math.Min(pointWindow.X, m_ptLBtnDown.X), Math.Min(pointWindow.Y, m_ptLBtnDown.Y))
                                                         , new SizeF(Math.Abs(pointWindow.X - m_ptLBtnDown.X), Math.Abs(m_ptLBtnDown.Y - pointWindow.Y)));

                    bool bAbnormalSize = false;

                    //図形作成フラグをリセットする
                    m_bIsObjectCreating = false;

                    //作られた矩形の大きさは小さすぎるの場合
                    if (drawZone.Size.Width < 9 || drawZone.Size.Height < 9)
                    {
                        //作られた矩形を消す
                        drawZone.Size = new SizeF(250, 250);
                        drawZone.Location = new PointF(drawZone.Left, drawZone.Top);
                        bAbnormalSize = true;
                    }

                    //図形が作成されていない時、処理を終える
                    if (ObjectCount <= 0)
                    {
                        // Without a created object the case ends here, before the switch back to
                        // select mode at its end.
                        break;
                    }

                    else
                    {
                        if (bAbnormalSize)
                        {
                            // The enlarged zone is applied only when the drag was too small.
                            // Otherwise the drawn region is kept.
                            _selected_objects[0].Region = drawZone;
                            _selected_objects[0].Invalidate();
                        }

                        //罫線ヒンジオジェクトのタイプを表示する
                        ItiRectSet rectSet = _selected_objects[0] as ItiRectSet;



                        //▼キー操作をシュミレートする処理
                        KeyEventArgs kArgs = new KeyEventArgs(Keys.Space);

                        //タッチ入力を処理中フラグをきる
                        ItiApp.MainFrame.Workspace.bTouchSelecting = false;

                        //キーの処理をシュミレート
                        ItiApp.MainFrame.MainFrame_KeyUp(this, kArgs);


                        // A Space key release is simulated, and touch selection is cleared, before
                        // the row and column dialog opens over the drawing control.
                        ItiDlgRectSetRowColumn dlgRectColumn = new ItiDlgRectSetRowColumn();

                        // Any result other than OK removes the new grid from the document, clears
                        // the selection and properties, and leaves the case before the switch to
                        // select mode.
                        if (dlgRectColumn.ShowDialog((sender as PictureBox)) != DialogResult.OK)
                        {
                            dlgRectColumn.Dispose();
                            Document.m_listObjects.Remove(_selected_objects[0]);
                            ClearSelectObjectList(sender, true);
                            ItiApp.MainFrame.ClearProperty();
                            rectSet.Invalidate();
                            break;
                        }

                        // The undo snapshot is taken only after the dialog is confirmed.
                        ItiUndoRedoAction.Add(Document, 0, Document.m_listObjects.Count - 1);

                        // The dialog values become the row and column counts. At least one of each
                        // is needed, because dividing by zero gives infinity, and
                        // `Convert.ToInt32` rejects that with an `OverflowException`.
                        rectSet.m_nNumRows = Convert.ToInt32(dlgRectColumn.numRow.Value);
                        rectSet.m_nNumColumns = Convert.ToInt32(dlgRectColumn.numCol.Value);
                        dlgRectColumn.Dispose();

                        _selected_objects[0].m_bIsCreating = false;
                        _selected_objects[0].m_bIsCreated = true;
                        _selected_objects[0].CalcHW(3);


                        // Cells get equal integer sizes rounded to the nearest value, with ties to
                        // even. A height of 305 over 4 rows gives 76.25, so 76, with cumulative
                        // edges 76, 152, 228, 304. The grid height shrinks to 304.
                        RectangleF gridRegion = rectSet.Region;

                        //縦を分割する
                        int cellSize = Convert.ToInt32(gridRegion.Height / rectSet.m_nNumRows);
                        int edge = 0;

                        for (int line = 1; line <= rectSet.m_nNumRows; line++)
                        {
                            edge = edge + cellSize;
                            rectSet.m_listHeight.Add(edge);
                        }
                        // The region takes the total of the rounded cells, so it can shrink or
                        // grow by a few units. A width of 250 over 3 columns gives cells of 83,
                        // edges 83, 166, 249, and a final width of 249.
                        gridRegion.Height = Convert.ToSingle(edge);

                        //横を分割する
                        cellSize = Convert.ToInt32(gridRegion.Width / rectSet.m_nNumColumns);
                        edge = 0;

                        for (int line = 1; line <= rectSet.m_nNumColumns; line++)
                        {
                            edge = edge + cellSize;
                            rectSet.m_listWidth.Add(edge);
                        }
                        gridRegion.Width = Convert.ToSingle(edge);
                        // The snapped region is stored back on the grid after both divisions.
                        rectSet.Region = gridRegion;


                        rectSet.Invalidate();

                        //プロパティを表示する
                        ItiApp.MainFrame.ShowProperty();

                        //作ったオジェクトを最前面表示する設定の場合
                        if (!ItiRegistry.AutoValue.CreateObjTopOrder)
                            ItiApp.MainFrame.ObjectOrderBack();

                        ItiApp.MainFrame.Document.IsModified = true;
                        ((MainFrame)((PictureBox)sender).FindForm()).UpdateToolStrip();
                    }

                    // Reached after a confirmed grid or after the dialog was skipped because no
                    // object existed. The next press is back in select mode.
                    m_itiCreateOption = ItiEnumCreateOption.select;
                    break;

                // Creating a table link. The minimum size here is 18, not 9.
                case ItiEnumCreateOption.createTableLinker:

                    drawZone = new RectangleF(new PointF(Math.Min(pointWindow.X, m_ptLBtnDown.X), Math.Min(pointWindow.Y, m_ptLBtnDown.Y))
                            , new SizeF(Math.Abs(pointWindow.X - m_ptLBtnDown.X), Math.Abs(m_ptLBtnDown.Y - pointWindow.Y)));

                    bool bAbnSize = false;

                    //図形作成フラグをリセットする
                    m_bIsObjectCreating = false;

                    //作られた矩形の大きさは小さすぎるの場合
                    if (drawZone.Size.Width < 18 || drawZone.Size.Height < 18)
                    {
                        //作られた矩形を消す
                        drawZone.Size = new SizeF(250, 250);
                        drawZone.Location = new PointF(drawZone.Left, drawZone.Top);
                        bAbnSize = true;
                        // A too-small drag only calls `ClearSmallSizeObject` with argument 2. The
                        // enlarged zone computed just before it is not applied in this path.
                        ClearSmallSizeObject(sender, ItiEnumCreateOption.createTableLinker, 2);
                    }
                    else
                    {
                        // Only a created `ItiTableLink` is finished. The undo snapshot precedes
                        // `Initialize`, which sets up the link from its current region.
                        if (ObjectCount > 0 && _selected_objects[0] is ItiTableLink)
                        {
                            //Undoアクションを追加する
                            ItiUndoRedoAction.Add(Document, 0, Document.m_listObjects.Count - 1);

                            _selected_objects[0].m_bIsCreating = false;
                            _selected_objects[0].CalcHW(3);

                            ItiTableLink tableLink = (ItiTableLink)_selected_objects[0];
                            if (bAbnSize)
                            {
                                tableLink.Region = drawZone;
                            }

                            // The size of the last created object is stored after `Initialize`, so
                            // it reflects the region the link has at that point.
                            tableLink.Initialize();


                            tableLink.m_bIsCreating = false;

                            //新しいオジェクト作った時、この値を保存して使いやすくする
                            ItiRegistry.AutoValue.LastObjectSize = _selected_objects[0].Region.Size;


                            //連保対象の見出行のレイアウトカラムが表示されるため、最初は左寄せとする
                            for (int i = 0; i < tableLink.m_listLinkRect.Count; i++)
                            {
                                // Every header rectangle of the link is set to show zero values.
                                ItiRect ItiRectHeader = tableLink.m_listLinkRect[i];
                                ItiRectHeader.m_bHideZero = false;
                            }

                            tableLink.Invalidate();

                            //プロパティを表示する
                            ItiApp.MainFrame.RefreshProperty();

                            //作ったオジェクトを最前面表示する設定の場合
                            if (!ItiRegistry.AutoValue.CreateObjTopOrder)
                                ItiApp.MainFrame.ObjectOrderBack();

                            ItiApp.MainFrame.Document.IsModified = true;
                        }
                    }

                    break;

                // Creating a label table. A drag smaller than 18 in either direction becomes a
                // 50×50 table at the drag's top-left corner and is kept.
                case ItiEnumCreateOption.createLabelTable:

                    drawZone = new RectangleF(new PointF(Math.Min(pointWindow.X, m_ptLBtnDown.X), Math.Min(pointWindow.Y, m_ptLBtnDown.Y))
                                                         , new SizeF(Math.Abs(pointWindow.X - m_ptLBtnDown.X), Math.Abs(m_ptLBtnDown.Y - pointWindow.Y)));

                    bool bAbnormalSizeRegionLblTable = false;

                    //図形作成フラグをリセットする
                    m_bIsObjectCreating = false;

                    //作られた矩形の大きさは小さすぎるの場合
                    if (drawZone.Size.Width < 18 || drawZone.Size.Height < 18)
                    {
                        //作られた矩形を消す
                        drawZone.Size = new SizeF(50, 50);
                        drawZone.Location = new PointF(drawZone.Left, drawZone.Top);
                        bAbnormalSizeRegionLblTable = true;
                    }

                    //図形が作成されていない時、処理を終える
                    if (ObjectCount <= 0)
                    {
                        break;
                    }

                    // The resizing to 50×50 and the undo snapshot happen only when the created
                    // object really is a label table.
                    if (ObjectCount > 0 && _selected_objects[0] is ItiLabelTable)
                    {
                        ItiLabelTable labTable = (ItiLabelTable)_selected_objects[0];
                        if (bAbnormalSizeRegionLblTable)
                        {
                            labTable.Region = drawZone;
                            labTable.Invalidate();
                        }

                        ItiUndoRedoAction.Add(Document, 0, Document.m_listObjects.Count - 1);

                        // A new label table always starts with one row and one column in normal
                        // state. Multiplying the size by 1 leaves the region unchanged.
                        labTable.m_nNumRows = 1;
                        labTable.m_nNumColumns = 1;
                        labTable.Region = new RectangleF(labTable.Region.Location, new SizeF(labTable.Region.Width * 1, labTable.Region.Height * 1));

                        labTable.m_nNumRows = 1;
                        labTable.m_nNumColumns = 1;
                        labTable.State = ItiLabelTable.ItiLabelTableState.NORMAL;
                        labTable.m_bIsCreating = false;

                        labTable.Invalidate();

                        //プロパティを表示する
                        ItiApp.MainFrame.ShowProperty();

                        //作ったオジェクトを最前面表示する設定の場合
                        if (!ItiRegistry.AutoValue.CreateObjTopOrder)
                            ItiApp.MainFrame.ObjectOrderBack();

                        ItiApp.MainFrame.Document.IsModified = true;

                        // Only a successful label table creation returns to select mode. A failed
                        // type check leaves the mode unchanged.
                        m_itiCreateOption = ItiEnumCreateOption.select;
                    }


                    break;
                // Creating a recognition region uses the 9-unit minimum and discards smaller
                // drags.
                case ItiEnumCreateOption.createRecogRegion:

                    //Rectangleを生成する（読み取り開始点、大きさ）
                    drawZone = new RectangleF(new PointF(Math.Min(pointWindow.X, m_ptLBtnDown.X), Math.Min(pointWindow.Y, m_ptLBtnDown.Y))
                                        , new SizeF(Math.Abs(pointWindow.X - m_ptLBtnDown.X), Math.Abs(m_ptLBtnDown.Y - pointWindow.Y)));


                    m_bIsObjectCreating = false;

                    //作られた矩形の大きさは小さすぎるの場合
                    if (drawZone.Size.Width < 9 || drawZone.Size.Height < 9)
                    {
                        //作られた矩形を消す
                        ClearSmallSizeObject(sender, ItiEnumCreateOption.createRecogRegion, 1);
                        break;
                    }

                    //図形が作成されていない時、処理を終える
                    if (ObjectCount <= 0)
                    {
                        break;
                    }

                    // Unlike the text, shape and check cases, no undo snapshot is taken before the
                    // region is finished, and no size is stored as the last created size.
                    _selected_objects[0].m_bIsCreating = false;


                    //作ったオジェクトを最前面表示する設定の場合
                    if (!ItiRegistry.AutoValue.CreateObjTopOrder)
                        ItiApp.MainFrame.ObjectOrderBack();

                    ItiApp.MainFrame.Document.IsModified = true;

                    //プロパティを表示する
                    ItiApp.MainFrame.ShowProperty();

                    //オジェクトを描画する
                    _selected_objects[0].Invalidate();

                    break;

                // Creating a check box follows the text case without the sheet writes: size test,
                // undo snapshot, cell editing check, order, then storing its size.
                case ItiEnumCreateOption.createChecker:

                    m_bIsObjectCreating = false;

                    //図形が作成されていない時、図形選択状態にする
                    if (ObjectCount <= 0)
                    {
                        ItiApp.MainFrame.ClearProperty();

                        ItiApp.MainFrame.Workspace.Invalidate();

                        // With no created check, the case falls back to select mode, and the
                        // `else` branch below does not run.
                        m_itiCreateOption = ItiEnumCreateOption.select;
                    }
                    else
                    {
                        drawZone = new RectangleF(new PointF(Math.Min(pointWindow.X, m_ptLBtnDown.X), Math.Min(pointWindow.Y, m_ptLBtnDown.Y))
                                                         , new SizeF(Math.Abs(pointWindow.X - m_ptLBtnDown.X), Math.Abs(m_ptLBtnDown.Y - pointWindow.Y)));

                        //作られた矩形の大きさは小さすぎるの場合
                        if (drawZone.Size.Width < 9 || drawZone.Size.Height < 9)
                        {
                            //作られた矩形を消す
                            ClearSmallSizeObject(sender, ItiEnumCreateOption.createChecker, 1);
                            break;
                        }

                        // The snapshot is taken after the size test, so a discarded check leaves
                        // no undo entry.
                        ItiUndoRedoAction.Add(Document, 0, Document.m_listObjects.Count - 1);

                        if (ItiApp.MainFrame.ForcedEdit_LabelTable != null
                            && ItiApp.MainFrame.ForcedEdit_LabelTable.State == ItiLabelTable.ItiLabelTableState.EDITING
                            )
                        {
                            bool bCont = ProcessRectObjInCellEditing();
                            if (!bCont)
                            {
                                m_ptLBtnDown = new PointF(-1, -1);
                                return;
                            }
                        }

                        //作ったオジェクトを最前面表示する設定の場合
                        if (!ItiRegistry.AutoValue.CreateObjTopOrder)
                            ItiApp.MainFrame.ObjectOrderBack();

                        ItiApp.MainFrame.Document.IsModified = true;
                        ItiRegistry.AutoValue.LastObjectSize = _selected_objects[0].Region.Size;

                        _selected_objects[0].m_bIsCreating = false;

                        //プロパティを表示する
                        ItiApp.MainFrame.ShowProperty();

                        //オジェクトを描画する
                        _selected_objects[0].Invalidate();
                    }

                    break;
            }
            

            // This closing block runs after every `break` from the switch, but not after the early
            // returns above. It refreshes the toolbar and resets the press point to (-1,-1).
            ItiApp.MainFrame.UpdateToolStrip();
            m_ptLBtnDown = new Point(-1, -1);
            rtVirtualGuideHorizontal = RectangleF.Empty;
            rtVirtualGuideVertical = RectangleF.Empty;
            // Clearing the virtual guides, the press-added flag and the resize state means the
            // next press starts with no leftover selection or resize gesture.
            bAddByLBtnDown = false;
            m_itiResizeState = ItiEnumResize.none;
            bIsObjectResize = false;
            bObjectChangingSize = false;
        }
    }
}
