using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Itipro8;
using Itipro8.Objects;
using Itipro8.PropSheet.ItiRectSet;
using Xunit;

namespace Itipro8.Tests
{
    public class CreateObjectTests : EditorTest
    {
        [Fact]
        public void TextFieldOpensFormatBoxSetsSheetAndGoesToBack()
        {
            OpenPage();
            AddRect(100, 100, 20, 20);
            Assert.Null(Create(ItiEnumCreateOption.createText, 0, 0, 5, 30));
            ItiRect rect = (ItiRect)Create(ItiEnumCreateOption.createText, -50, -20, 50, 20);
            Assert.Same(rect, Doc.m_listObjects[0]);
            Assert.False(rect.m_bIsCreating);
            Assert.Equal(new SizeF(100, 40), ItiRegistry.AutoValue.LastObjectSize);
            Assert.Equal("0", Frame.SheetForFormula.GetValue(rect.Index - 1, 500));
            Assert.True(Frame.m_formatBox.Visible);
            Frame.m_formatBox.cmbMode.SelectedItem = ItiRectTextMode.Formula;
            Frame.m_formatBox.txtFormula.Text = "n1+1";
            Frame.m_formatBox.Apply();
            Assert.Equal("SG1+1", Frame.SheetForFormula.GetFormula(rect.Index - 1, 500));
            Frame.UndoRedo(true);
            Assert.Single(Doc.m_listObjects);
        }

        [Fact]
        public void TextEditorTypesIntoFieldFollowingInputStatus()
        {
            OpenPage();
            ItiRect rect = AddRect(-50, -20, 100, 40);
            Click(0, 0);
            Assert.True(Frame.TextEditor.Visible && Frame.TextEditor.ReadOnly);
            Click(0, 0);
            Assert.True(rect.m_bInputTextStatus);
            Assert.False(Frame.TextEditor.ReadOnly);
            Frame.TextEditor.Text = "15";
            Assert.Equal(EDITOR_STATE.CANDIDATING, Frame.TextEditor.State);
            typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Frame.TextEditor, new object[] { new KeyEventArgs(Keys.Enter) });
            Assert.Equal("15", rect.m_strNumerical);
            Assert.Equal(EDITOR_STATE.INACTIVE, Frame.TextEditor.State);
            Assert.False(Frame.m_formatBox.Visible);
            Click(0, 0);
            Assert.True(Frame.m_formatBox.Visible);
        }

        [Fact]
        public void FormulaPickNamesTheClickedField()
        {
            OpenPage();
            ItiRect a = AddRect(-150, -100, 40, 20), b = AddRect(0, 0, 40, 20);
            b.IsInLabelTable = true;
            b.m_TableCellLabel = "tn2";
            Click(-130, -90);
            Frame.ShowItiFormatBox(a);
            Frame.m_formatBox.Controls.OfType<Button>().First(x => x.Text == "項目を選択").PerformClick();
            Click(-130, -90);
            Assert.True(Doc.IsSelectObjectModeForFormulaEdit);
            Click(20, 10);
            Assert.False(Doc.IsSelectObjectModeForFormulaEdit);
            Assert.Equal("tn2", Frame.m_formatBox.txtFormula.Text);
            Assert.Same(a, View._selected_objects.Single());
        }

        private void PickFile(string path)
        {
            Answer(form =>
            {
                ItiImagePickDialog dlg = form as ItiImagePickDialog;
                if (dlg == null)
                    return false;
                if (path == null)
                    dlg.DialogResult = DialogResult.Cancel;
                else
                {
                    dlg.txtPath.Text = path;
                    dlg.numDpi.Value = 144;
                    dlg.DialogResult = DialogResult.OK;
                }
                return true;
            });
        }

        [Fact]
        public void ImageObjectLoadsPickedFileOrPdfPage()
        {
            OpenPage();
            PickFile(null);
            ItiImage image = (ItiImage)Create(ItiEnumCreateOption.createImage, -50, -50, 50, 50);
            Assert.True(image.NoImage);
            Assert.Contains("||", File.ReadAllText(Dir + "outputImage.XML"));

            PickFile(Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "twain", "page1.png"));
            image = (ItiImage)Create(ItiEnumCreateOption.createImage, 60, -50, 120, 50);
            Assert.Equal(827, image.Image.Width);
            Assert.Equal(144, ItiRegistry.AutoValue.PDFFileDPI);

            File.WriteAllText(Dir + "bad.png", "x");
            PickFile(Dir + "bad.png");
            Create(ItiEnumCreateOption.createImage, -150, 60, -100, 100);
            Assert.Contains(Properties.Resources.InvalidBackImageName, Messages.Single());

            string pdf = "%PDF-1.4\n1 0 obj<</Type/Catalog/Pages 2 0 R>>endobj\n2 0 obj<</Type/Pages/Kids[3 0 R]/Count 1>>endobj\n"
                + "3 0 obj<</Type/Page/Parent 2 0 R/MediaBox[0 0 72 36]>>endobj\ntrailer<</Root 1 0 R>>\n%%EOF\n";
            File.WriteAllText(Dir + "page.pdf", pdf, Encoding.ASCII);
            PickFile(Dir + "page.pdf");
            image = (ItiImage)Create(ItiEnumCreateOption.createImage, -150, -140, -100, -110);
            Assert.Equal(144, image.Image.Width);
            Assert.Equal(144, image.Image.HorizontalResolution);
        }

        [Fact]
        public void ShapesTakeKindAndSettingDefaults()
        {
            OpenPage();
            ItiRegistry.AutoValue.ItiShapePenColor = Color.Red;
            foreach (ItiKindShape kind in new[] { ItiKindShape.rectangle, ItiKindShape.ellipse, ItiKindShape.polygon, ItiKindShape.roundRect, ItiKindShape.check1, ItiKindShape.check2 })
            {
                Frame.cmbShape.SelectedItem = kind;
                ItiShape shape = (ItiShape)Create(ItiEnumCreateOption.createShap, 50, 50, 0, 0);
                Assert.Equal(kind, shape.m_shape);
                Assert.Equal(Color.Red, shape.m_colorPen);
                Assert.Equal(new SizeF(50, 50), shape.NormalRegion.Size);
                Assert.Equal(shape.NormalRegion, shape.Region);
            }
            Assert.Null(Create(ItiEnumCreateOption.createShap, 0, 0, 0, 50));
            Frame.cmbShape.SelectedItem = ItiKindShape.line;
            ItiShape line = (ItiShape)Create(ItiEnumCreateOption.createShap, 100, 50, 100, 0);
            Assert.Equal(-50, line.Region.Height);
            Assert.True(line.m_bEdged);
            Assert.Equal((int)ItiKindShape.line, ItiRegistry.AutoValue.ItiShapeNType);
        }

        [Fact]
        public void RuledLinesAskRowsAndColumnsAndInnerLinesDrag()
        {
            OpenPage();
            Answer(form => { form.DialogResult = DialogResult.Cancel; return true; });
            Assert.Null(Create(ItiEnumCreateOption.createRectSet, -100, -100, 100, 100));
            Answer(form => { ((ItiDlgRectSetRowColumn)form).numRow.Value = 2; ((ItiDlgRectSetRowColumn)form).numCol.Value = 4; form.DialogResult = DialogResult.OK; return true; });
            ItiRectSet set = (ItiRectSet)Create(ItiEnumCreateOption.createRectSet, -100, -100, 100, 100);
            Assert.Equal(new float[] { 100, 200 }, set.m_listHeight);
            Assert.Equal(new float[] { 50, 100, 150, 200 }, set.m_listWidth);
            Assert.Equal(ItiEnumCreateOption.select, View.m_itiCreateOption);
            Drag(-50, 50, -30, 50);
            AssertNear(70, set.m_listWidth[0]);
            Assert.Equal(new SizeF(200, 200), set.Region.Size);
        }

        [Fact]
        public void TableLinkBuildsHeadersAndColumnsDrag()
        {
            OpenPage();
            ItiTableLink link = (ItiTableLink)Create(ItiEnumCreateOption.createTableLinker, -150, -50, 150, 50);
            Assert.Equal(3, link.m_listLinkRect.Count);
            Assert.False(link.m_listLinkRect[0].m_bHideZero);
            Assert.Null(Create(ItiEnumCreateOption.createTableLinker, 0, 60, 10, 100));
            View.m_itiCreateOption = ItiEnumCreateOption.select;
            Click(0, 0);
            Drag(-50, 0, 0, 0);
            AssertNear(150, link.m_listLinkRect[0].Region.Width);
            link.m_listLinkRect[0].Text = "長い見出しの項目";
            link.IsGeneralizedFontSize = true;
            Assert.Single(link.m_listLinkRect.Select(r => r.FontSize).Distinct());
        }

        [Fact]
        public void LabelTableCellsTakeNewObjectsWhileEditing()
        {
            OpenPage();
            ItiLabelTable table = (ItiLabelTable)Create(ItiEnumCreateOption.createLabelTable, -100, -50, 100, 50);
            Assert.Equal(ItiLabelTable.ItiLabelTableState.NORMAL, table.State);
            Click(0, 0);
            Assert.Equal(ItiLabelTable.ItiLabelSel.SELECTED, table.SelState);
            Click(0, 0);
            Assert.Equal(ItiLabelTable.ItiLabelTableState.EDITING, table.State);
            Assert.Same(table, Frame.ForcedEdit_LabelTable);
            Assert.Equal(ItiEnumCreateOption.createText, View.m_itiCreateOption);
            ItiRect rect = (ItiRect)Create(ItiEnumCreateOption.createText, -40, -20, 40, 20);
            Assert.Same(rect, table.NewCellRects.Single());
            Assert.True(rect.IsInLabelTable);
            Assert.Null(Create(ItiEnumCreateOption.createText, 120, 60, 180, 100));
            View.m_itiCreateOption = ItiEnumCreateOption.select;
            Click(150, 120);
            Assert.Equal(ItiLabelTable.ItiLabelTableState.NORMAL, table.State);
        }

        [Fact]
        public void RecognitionRegionIsCreatedOrDroppedWhenSmall()
        {
            OpenPage();
            Assert.IsType<ItiRecogRegion>(Create(ItiEnumCreateOption.createRecogRegion, -50, -50, 50, 50));
            Assert.Null(Create(ItiEnumCreateOption.createRecogRegion, 60, 60, 65, 100));
            Assert.Single(Doc.m_listObjects);
        }

        [Fact]
        public void CheckBoxTogglesOnSecondClickUnlessBoundToLinkedTable()
        {
            OpenPage();
            ItiCheck check = (ItiCheck)Create(ItiEnumCreateOption.createChecker, -10, -10, 10, 10);
            View.m_itiCreateOption = ItiEnumCreateOption.select;
            Click(100, 100);
            Click(0, 0);
            Assert.False(check.IsChecked);
            Click(0, 0);
            Assert.True(check.IsChecked);
            check.TableFieldIndex = 0;
            Doc.m_itiTable.m_bTableDataLinked = true;
            Click(0, 0);
            Assert.True(check.IsChecked);
        }
    }
}
