/*
 * Drives the page editor's mouse handling through the view's own handlers and checks selection,
 * moves, copies, resizing, guides, groups and painting. Each test opens a blank 400 by 300 page
 * and places rectangles straight into the document's object list. It then clicks and drags in
 * document coordinates, which the helpers turn into workspace pixels. The assertions read back the
 * view's selection list, object regions, the guide list, the property grid and the undo history
 * through Frame.UndoRedo, so the view must keep all of these in step after every gesture.
 */
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Itipro8;
using Itipro8.Objects;
using Xunit;

namespace Itipro8.Tests
{
    public class PageEditorTests : EditorTest
    {
        [Fact]
        public void PaintDrawsPageObjectsAndSelectionWhereTheMouseConverts()
        {
            // OpenPage starts the main window on first use and fixes the zoom at 1.
            OpenPage();
            // The page is cleared to white so the pixel check below can tell the page apart from
            // the drawn selection.
            using (Graphics g = Graphics.FromImage(Doc.BackgroundImage))
                g.Clear(Color.White);
            ItiRect rect = AddRect(-100, -50, 80, 40);
            // The point (-60, -30) lies inside the rectangle, which spans -100 to -20 across and
            // -50 to -10 down, so a plain click selects it.
            Click(-60, -30);
            Assert.Same(rect, View._selected_objects.Single());
            // On_Paint is called directly onto an offscreen bitmap the size of the workspace, so
            // the test reads back exactly what one paint pass draws.
            Bitmap shot = new Bitmap(Frame.Workspace.Width, Frame.Workspace.Height);
            using (Graphics g = Graphics.FromImage(shot))
                View.On_Paint(Frame.Workspace, new PaintEventArgs(g, Frame.Workspace.ClientRectangle));
            // ToControlRect is the same document-to-pixel mapping the mouse helpers use, so these
            // pixels line up with what the clicks hit.
            Point page = View.ToControlRect(new RectangleF(150, 100, 1, 1)).Location;
            Point corner = View.ToControlRect(new RectangleF(-100, -50, 1, 1)).Location;
            Assert.Equal(Color.White.ToArgb(), shot.GetPixel(page.X, page.Y).ToArgb());
            // The selected rectangle's top-left corner at (-100, -50) is expected to be painted
            // blue.
            Assert.Equal(Color.Blue.ToArgb(), shot.GetPixel(corner.X, corner.Y).ToArgb());

            //ページの左の外側の押下は何もしない
            View.m_itiCreateOption = ItiEnumCreateOption.createText;
            // The press at x -260 is left of the page, so in text-create mode no text object may
            // be added and the list keeps only the rectangle.
            Drag(-260, 0, -100, 40);
            Assert.Single(Doc.m_listObjects);
        }

        [Fact]
        public void BandSelectsObjectsWhollyInsideAndCtrlKeepsEarlier()
        {
            OpenPage();
            // Three separate rectangles: a spans -150..-110, b spans 0..40 and c spans 100..140
            // across.
            ItiRect a = AddRect(-150, -100, 40, 20), b = AddRect(0, 0, 40, 20), c = AddRect(100, 50, 40, 20);
            ItiGroup group = new ItiGroup(new[] { AddRect(-150, 80, 20, 20), AddRect(-100, 80, 20, 20) });
            // The two members are taken off the top level and replaced by the group, so only the
            // group itself is in m_listObjects.
            Doc.m_listObjects.RemoveAll(o => group.m_listGroupObject.Contains(o));
            Doc.m_listObjects.Add(group);
            // The band from (-160, -110) to (50, 30) wholly encloses a and b but not c, which
            // starts at (100, 50).
            Drag(-160, -110, 50, 30);
            Assert.Equal(new ItiDrawObject[] { a, b }, View._selected_objects);
            // The property grid must receive both selected objects.
            Assert.Equal(2, Frame.m_propertyGrid.SelectedObjects.Length);
            // The Ctrl band from (-160, 70) to (-115, 110) wholly encloses only the first member
            // (-150..-130, 80..100). The result must hold that member, not the whole group, and
            // the earlier selection must be kept.
            Drag(-160, 70, -115, 110, Keys.Control);
            // Both sides are sorted by hash code because only membership is checked here, not
            // order.
            Assert.Equal(new ItiDrawObject[] { a, b, group.m_listGroupObject[0] }.OrderBy(o => o.GetHashCode()), View._selected_objects.OrderBy(o => o.GetHashCode()));
            Assert.False(c.SetSelection);
            // A plain band around c replaces the selection, and a's selection flag must be
            // cleared.
            Drag(90, 40, 150, 80);
            Assert.Same(c, View._selected_objects.Single());
            Assert.False(a.SetSelection);
        }

        [Fact]
        public void ClickSelectsAndCtrlOrShiftClickDeselects()
        {
            OpenPage();
            ItiRect a = AddRect(-150, -100, 40, 20), b = AddRect(0, 0, 40, 20);
            // Shift-click adds b to the selection made by the first click.
            Click(-130, -90);
            Click(20, 10, Keys.Shift);
            Assert.Equal(new ItiDrawObject[] { a, b }, View._selected_objects);
            // Ctrl-click on an object that is already selected removes it.
            Click(20, 10, Keys.Control);
            Assert.Same(a, View._selected_objects.Single());
            // Shift-click on a selected object also removes it; with nothing left, the property
            // grid must hold no object.
            Click(-130, -90, Keys.Shift);
            Assert.Empty(View._selected_objects);
            Assert.Null(Frame.m_propertyGrid.SelectedObject);
            // A plain click on a replaces the selection of b rather than adding to it.
            Click(20, 10);
            Click(-130, -90);
            Assert.Same(a, View._selected_objects.Single());
            Assert.False(b.SetSelection);
        }

        [Fact]
        public void MoveCommitsDraggedCopiesKeepsLockedAndOneUndoPutsBack()
        {
            OpenPage();
            AddRect(-150, -100, 40, 20);
            ItiRect locked = AddRect(0, 0, 40, 20);
            // The locked rectangle is selected together with the other one, but it must not move.
            locked.SetLockRegion = true;
            Drag(-160, -110, 50, 30);
            // The press at (-130, -90) falls inside the first rectangle, so the drag moves the
            // selection by (+50, +50): -150 becomes -100 and -100 becomes -50.
            Drag(-130, -90, -80, -40);
            Assert.Equal(new RectangleF(-100, -50, 40, 20), Doc.m_listObjects[0].Region);
            Assert.Equal(new RectangleF(0, 0, 40, 20), Doc.m_listObjects[1].Region);
            Assert.True(Doc.IsModified);
            Assert.Equal(2, View._selected_objects.Count);
            // A single undo must restore the whole move. The restored object must keep Index 1,
            // the first index GetAvailableObjectIndex handed out.
            Frame.UndoRedo(true);
            Assert.Equal(new RectangleF(-150, -100, 40, 20), Doc.m_listObjects[0].Region);
            Assert.Equal(1, Doc.m_listObjects[0].Index);
            Frame.UndoRedo(false);
            Assert.Equal(new RectangleF(-100, -50, 40, 20), Doc.m_listObjects[0].Region);
        }

        [Fact]
        public void CtrlDragDropsCopiesWithNewIndexesAndSheetCells()
        {
            OpenPage();
            ItiRect rect = AddRect(-150, -100, 40, 20);
            rect.Text = "7";
            Click(-130, -90);
            // The Ctrl-drag by (+200, +100) leaves the original at (-150, -100) and drops a copy
            // at (50, 0). The copy takes the next index, 2, and becomes the only selected object.
            Drag(-130, -90, 70, 10, Keys.Control);
            Assert.Equal(2, Doc.m_listObjects.Count);
            ItiRect copy = (ItiRect)View._selected_objects.Single();
            Assert.Equal(2, copy.Index);
            Assert.Equal(new RectangleF(50, 0, 40, 20), copy.Region);
            Assert.Equal(new RectangleF(-150, -100, 40, 20), rect.Region);
            // The copy's text must also reach the formula sheet.
            Assert.Equal("7", Frame.SheetForFormula.GetValue(1, 500));
            // One undo removes the copy.
            Frame.UndoRedo(true);
            Assert.Single(Doc.m_listObjects);
        }

        [Fact]
        public void CopyPastTwoThousandObjectsMovesInstead()
        {
            OpenPage();
            // 2000 filler rectangles plus the dragged one give 2001 objects, enough to trip the
            // object limit.
            for (int i = 0; i < 2000; i++)
                AddRect(100, 100, 10, 10);
            ItiRect rect = AddRect(-150, -100, 40, 20);
            Click(-130, -90);
            // The Ctrl-drag must show the overload message and add nothing. The object is moved
            // instead: -150 + 30 = -120.
            Drag(-130, -90, -100, -90, Keys.Control);
            Assert.Equal(Properties.Resources.ErrorOverloadObject, Messages.Single());
            Assert.Equal(2001, Doc.m_listObjects.Count);
            Assert.Equal(-120, Doc.m_listObjects[2000].Region.X);
        }

        [Fact]
        public void HandleDragResizesAndUndoRestoresSize()
        {
            OpenPage();
            AddRect(-100, -50, 40, 20);
            // The click selects the rectangle so that its handles exist.
            Click(-80, -40);
            // (-60, -30) is the bottom-right corner, -100 + 40 and -50 + 20. Dragging it to (-20,
            // 0) gives width -20 - (-100) = 80 and height 0 - (-50) = 50.
            Drag(-60, -30, -20, 0);
            Assert.Equal(new RectangleF(-100, -50, 80, 50), Doc.m_listObjects[0].Region);
            Frame.UndoRedo(true);
            Assert.Equal(new RectangleF(-100, -50, 40, 20), Doc.m_listObjects[0].Region);
        }

        [Fact]
        public void GuidesComeFromRulersMoveAndGoBackToDelete()
        {
            OpenPage();
            // The document point (0, -150) is mapped to pixels as the top edge of the 400 by 300
            // page. The ruler press is made 30 pixels above it.
            Point top = View.ToControlRect(new RectangleF(0, -150, 0, 0)).Location;
            View.On_RulerMouseDown(true, new Point(top.X, top.Y - 30));
            Move(0, -20);
            // While the guide is being dragged, only the virtual guide rectangle shows it; nothing
            // is stored yet.
            Assert.False(View.rtVirtualGuideHorizontal.IsEmpty);
            Move(0, 40);
            Up(0, 40);
            // Releasing at y 40 stores one horizontal guide. AssertNear allows for pixel rounding
            // between document and control coordinates.
            AssertNear(40, Doc.m_listHGuide.Single());
            Assert.True(View.rtVirtualGuideHorizontal.IsEmpty);

            // A press on the existing guide at y 40 picks it up, and it moves to 60.
            Down(100, 40);
            Move(100, 60);
            Up(100, 60);
            AssertNear(60, Doc.m_listHGuide.Single());

            // With guides locked, the same kind of drag must leave the guide at 60.
            Doc.m_bLockGuid = true;
            Drag(100, 60, 100, 80);
            AssertNear(60, Doc.m_listHGuide.Single());
            Doc.m_bLockGuid = false;

            Down(100, 60);
            Move(100, -100);
            // Releasing at control y -5, above the workspace, deletes the guide instead of placing
            // it.
            View.On_LButtonUp(Frame.Workspace, new MouseEventArgs(MouseButtons.Left, 1, top.X, -5, 0));
            Assert.Empty(Doc.m_listHGuide);
        }

        [Fact]
        public void GroupMembersAreClickedAndMovedWithTheirGroup()
        {
            OpenPage();
            AddRect(-150, -100, 40, 20);
            AddRect(-50, -100, 40, 20);
            // The band from (-160, -110) to (0, -70) encloses both rectangles, which are then
            // grouped into a single top-level object.
            Drag(-160, -110, 0, -70);
            Frame.GroupSelectedObjects();
            ItiGroup group = (ItiGroup)Doc.m_listObjects.Single();
            // A click on empty space clears the selection, so the next click selects the member on
            // its own.
            Click(100, 100);
            Click(-30, -90);
            Assert.Same(group.m_listGroupObject[1], View._selected_objects.Single());
            // Dragging one member down 50 moves the whole group. The group is read again from the
            // list because the list may now hold another instance.
            Drag(-30, -90, -30, -40);
            group = (ItiGroup)Doc.m_listObjects.Single();
            // The group spans from -150 to -10 across, a width of 140, and now sits at y -50.
            Assert.Equal(new RectangleF(-150, -50, 140, 20), group.Region);
            // The first undo restores the move; the second undoes the grouping and leaves two
            // objects.
            Frame.UndoRedo(true);
            Assert.Equal(-100, ((ItiGroup)Doc.m_listObjects.Single()).Region.Y);
            Frame.UndoRedo(true);
            Assert.Equal(2, Doc.m_listObjects.Count);
        }

        [Fact]
        public void ReleaseClosingDoubleClickIsSwallowed()
        {
            OpenPage();
            View.m_itiCreateOption = ItiEnumCreateOption.createText;
            // A first press and release, followed by a press carrying a click count of 2, form a
            // double-click.
            Down(0, 0);
            View.On_LButtonUp(Frame.Workspace, At(new PointF(0, 0)));
            View.On_LButtonDown(Frame.Workspace, At(new PointF(0, 0), 2));
            // The drag that follows the double-click press must create no text object, must end
            // the double-click period and must leave the create mode set.
            Move(50, 50);
            Up(50, 50);
            Assert.False(View.bDoubleClickPeriod);
            Assert.Empty(Doc.m_listObjects);
            Assert.Equal(ItiEnumCreateOption.createText, View.m_itiCreateOption);
        }
    }
}
