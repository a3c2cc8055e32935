/*
 * Checks the start window and the file handling behind it: recent files, saving and reopening
 * documents, image files, the scanner source choice and the show-next-time setting. Tests reach
 * private controls and protected methods by reflection. Clicks are raised through Control.OnClick
 * and followed by a message pump, so the dialog's handlers run as they would for a user's click.
 * Settings live in ItiRegistry.AutoValue and files in the per-test Dir, both of which EditorTest
 * sets up before each test.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Itipro8;
using Itipro8.Objects;
using Xunit;

namespace Itipro8.Tests
{
    public class StartWindowTests : EditorTest
    {
        private static Label[] RecentLabels(StartUpDialog dlg)
        {
            // The recent entries are the labels in the table inside the dialog's single group box.
            // Sorting by table row puts the top entry at index 0.
            TableLayoutPanel table = dlg.Controls.OfType<GroupBox>().Single().Controls.OfType<TableLayoutPanel>().Single();
            return table.Controls.OfType<Label>().OrderBy(l => table.GetRow(l)).ToArray();
        }

        private static void RaiseClick(Control control)
        {
            // OnClick is protected, so it is invoked by reflection; the pump then lets any work
            // the handler posted finish.
            typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { EventArgs.Empty });
            Pump();
        }

        private T Field<T>(object owner, string name)
        {
            // The name must match a private instance field declared on the owner's own runtime
            // type.
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        private string SavedDocument(string name)
        {
            // Builds a page holding one rectangle with text "42" and one horizontal guide at 10.
            // It then saves the page into the test folder and returns the full path.
            OpenPage();
            AddRect(-50, -20, 100, 40).Text = "42";
            Doc.m_listHGuide.Add(10);
            Doc.FilePath = Dir + name;
            Frame.SaveDocument(false);
            return Dir + name;
        }

        [Fact]
        public void StartShowsRecentFilesNewestFirst()
        {
            ItiRegistry.AutoValue.ShowStartUpDialog = true;
            // The list is filled oldest first and the window lists it newest first, numbered from
            // 1, showing only file names.
            ItiRegistry.AutoValue.RecentFileList.AddRange(new[] { "/d/old.iti", "/d/mid.iti", "/d/a&b.iti" });
            Start();
            Label[] labels = RecentLabels(Frame.m_dlgStartUp);
            Assert.Equal(new[] { "1.a&b.iti", "2.mid.iti", "3.old.iti" }, labels.Select(l => l.Text));
            // UseMnemonic is off, so the "&" shows literally instead of marking an access key.
            Assert.False(labels[0].UseMnemonic);
        }

        [Fact]
        public void RecentEntryOpensDocumentAndMissingEntryLeavesList()
        {
            string path = SavedDocument("form.iti");
            // After the save the list reads gone, form, other. Because the labels run newest
            // first, the last label is the oldest entry, gone.iti.
            ItiRegistry.AutoValue.RecentFileList.Insert(0, Dir + "gone.iti");
            ItiRegistry.AutoValue.RecentFileList.Add(Dir + "other.iti");
            File.WriteAllText(Dir + "other.iti", "");
            Frame.ShowStartUpDialog(1);
            Pump();
            StartUpDialog dlg = Frame.m_dlgStartUp;

            // Clicking an entry whose file does not exist shows a message naming the path and
            // drops it from the list, leaving two labels.
            RaiseClick(RecentLabels(dlg).Last());
            Assert.Contains(Dir + "gone.iti", Messages.Single());
            Assert.DoesNotContain(Dir + "gone.iti", ItiRegistry.AutoValue.RecentFileList);
            Assert.Equal(2, RecentLabels(dlg).Length);

            // The last label is now form.iti. Opening it loads the saved text, moves the path to
            // the newest end of the list, and closes and disposes the dialog.
            RaiseClick(RecentLabels(dlg).Last());
            Assert.Equal(path, Doc.FilePath);
            Assert.Equal("42", ((ItiRect)Doc.m_listObjects[0]).Text);
            Assert.Equal(path, ItiRegistry.AutoValue.RecentFileList.Last());
            Assert.Null(Frame.m_dlgStartUp);
            Assert.True(dlg.IsDisposed);
        }

        [Fact]
        public void SaveAndOpenKeepPageObjectsAndGuides()
        {
            string path = SavedDocument("saved.iti");
            // Saving clears the modified flag and records the path as the newest recent file.
            Assert.False(Doc.IsModified);
            Assert.Equal(path, ItiRegistry.AutoValue.RecentFileList.Last());
            // The resolution is changed and the document marked modified so that the second save
            // writes it again.
            Doc.BackgroundImage.SetResolution(150, 150);
            Doc.IsModified = true;
            Frame.SaveDocument(false);

            // A different 10 by 10 document is set first, so the checks below can only pass if the
            // file is really read back.
            Frame.SetDocument(new ItiDocument(new Bitmap(10, 10)));
            Assert.True(Frame.OpenDocument(path));
            Assert.False(Doc.IsModified);
            Assert.Equal(new SizeF(400, 300), Doc.BackgroundImage.Size);
            Assert.Equal(150, Doc.BackgroundImage.HorizontalResolution);
            Assert.Equal(new RectangleF(-50, -20, 100, 40), Doc.m_listObjects.Single().Region);
            Assert.Equal(10, Doc.m_listHGuide.Single());
        }

        [Fact]
        public void ImageFileBecomesThePageAndBadFileIsRefused()
        {
            Start();
            File.WriteAllText(Dir + "bad.png", "not an image");

            // A file that is not an image is refused with a message built from its file name.
            // Start opened no page, so Doc stays null.
            Assert.False(Frame.OpenImageFile(Dir + "bad.png"));
            Assert.Equal("bad.png" + Properties.Resources.InvalidBackImageName, Messages.Single());
            Assert.Null(Doc);

            // A real image beside the program becomes the page at its own pixel size, with a
            // resolution near 100.
            Assert.True(Frame.OpenImageFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "twain", "page1.png")));
            Assert.Equal(new Size(827, 1169), Doc.BackgroundImage.Size);
            AssertNear(100, Doc.BackgroundImage.HorizontalResolution);
        }

        [Fact]
        public void ScannerReadsChosenSourceAndEnablesBothWindows()
        {
            ItiRegistry.AutoValue.ShowStartUpDialog = true;
            Start();
            StartUpDialog dlg = Frame.m_dlgStartUp;
            // With no scanner source chosen, the click shows one message, leaves both windows
            // enabled and creates no page.
            RaiseClick(Field<Label>(dlg, "lblImageFromScanner"));
            Assert.Single(Messages);
            Assert.True(Frame.Enabled && dlg.Enabled);
            Assert.Null(Doc);

            // The next modal dialog, the source chooser, is answered with OK by the EditorTest
            // timer.
            Answer(form => { form.DialogResult = DialogResult.OK; return true; });
            RaiseClick(Field<Label>(dlg, "lblTwainSetting"));
            // The chosen source name is written as the first line of SelectedTwain.dat in the work
            // folder and also shown on the dialog's label.
            Assert.Equal("page1.png", File.ReadAllLines(Dir + "SelectedTwain.dat")[0]);
            Assert.Equal(3, ItiDocument.GetTwainState());
            Assert.Equal("page1.png", Field<Label>(dlg, "lblTwain").Text);

            // With a source chosen, the scan produces a page the size of the source image and
            // closes the start window.
            RaiseClick(Field<Label>(dlg, "lblImageFromScanner"));
            Assert.Equal(new Size(827, 1169), Doc.BackgroundImage.Size);
            Assert.True(Frame.Enabled);
            Assert.Null(Frame.m_dlgStartUp);
        }

        [Fact]
        public void DoNotShowNextTimeIsKeptForTheNextStart()
        {
            ItiRegistry.AutoValue.ShowStartUpDialog = true;
            Start();
            // Checking the box updates the setting at once; Save and Load then round-trip it
            // before the next start.
            Frame.m_dlgStartUp.chkShowNext.Checked = true;
            Assert.False(ItiRegistry.AutoValue.ShowStartUpDialog);
            ItiRegistry.Save();
            ItiRegistry.Load();
            Frame.Dispose();
            Start();
            Assert.Null(Frame.m_dlgStartUp);
            // An explicit request still shows the window even when the setting is off.
            Frame.ShowStartUpDialog(1);
            Assert.True(Frame.m_dlgStartUp.Visible);
            // The stored setting is put back to true when the test ends.
            ItiRegistry.AutoValue.ShowStartUpDialog = true;
            ItiRegistry.Save();
        }

        [Fact]
        public void EscapeClosesStartWindowAndTutorialShipsBesideProgram()
        {
            ItiRegistry.AutoValue.ShowStartUpDialog = true;
            Start();
            // The frame is disabled first so the test can see that closing the window enables it
            // again.
            Frame.Enabled = false;
            Message msg = new Message();
            // ProcessCmdKey is protected and is invoked by reflection with Escape; the message
            // itself is an empty default.
            typeof(StartUpDialog).GetMethod("ProcessCmdKey", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Frame.m_dlgStartUp, new object[] { msg, Keys.Escape });
            Pump();
            Assert.Null(Frame.m_dlgStartUp);
            Assert.True(Frame.Enabled);
            Assert.True(File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "tutorial.html")));
        }
    }
}
