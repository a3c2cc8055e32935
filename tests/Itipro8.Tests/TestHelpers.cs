/*
 * Base class for the editor tests. Its constructor points the app's work path at a fresh temporary
 * folder, resets the settings and the undo history, and starts a timer. While a test waits inside
 * a modal loop, that timer records and closes message boxes and answers other dialogs. Start and
 * OpenPage create the main window and a blank page. The mouse helpers map document points to
 * workspace pixels with the view's own ToControlRect and call its handlers directly, setting Ctrl
 * and Shift in the X11 keyboard state around each gesture. Dispose stops the timer, clears the
 * modifiers and closes the window.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Itipro8;
using Itipro8.MainClasses;
using Itipro8.Objects;

namespace Itipro8.Tests
{
    /// <summary>
    /// Starts the main window on a blank page and drives the page editor's mouse handlers as the workspace does.
    /// </summary>
    public abstract class EditorTest : IDisposable
    {
        /// <summary>
        /// Stays null until Start; Doc can also be null while the frame has no document.
        /// </summary>
        internal MainFrame Frame;
        internal ItiObjectView View { get { return Frame.m_view; } }
        internal ItiDocument Doc { get { return Frame.Document; } }
        /// <summary>
        /// Unique for each test instance and ends with a separator, so file names can be appended
        /// directly.
        /// </summary>
        protected readonly string Dir = Path.Combine(Path.GetTempPath(), "itipro8-tests-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
        /// <summary>Texts of the message boxes closed by the test.</summary>
        protected readonly List<string> Messages = new List<string>();
        /// <summary>
        /// A Windows Forms timer ticks on the UI thread, so it also runs inside DoEvents and inside
        /// a modal dialog's message loop, every 50 ms.
        /// </summary>
        private readonly Timer m_closer = new Timer { Interval = 50 };
        /// <summary>
        /// A one-shot handler; CloseDialogs clears it once it reports that it answered a form.
        /// </summary>
        private Func<Form, bool> m_answer;

        protected EditorTest()
        {
            Directory.CreateDirectory(Dir);
            ItiApp.WorkPath = Dir;
            // The start window is off by default, so Start shows it only when a test turns it on
            // first.
            ItiRegistry.AutoValue = new ItiRegistry { ShowStartUpDialog = false };
            // The undo history is reset so that undo steps from an earlier test cannot reach this
            // one.
            ItiUndoRedoAction.Reset();
            m_closer.Tick += CloseDialogs;
            m_closer.Start();
        }

        internal MainFrame Start()
        {
            Frame = new MainFrame();
            // Registering the frame on ItiApp lets code that finds the frame through ItiApp reach
            // this instance.
            ItiApp.MainFrame = Frame;
            Frame.Show();
            Pump();
            return Frame;
        }

        internal ItiDocument OpenPage(int width = 400, int height = 300)
        {
            if (Frame == null)
                Start();
            Frame.SetDocument(new ItiDocument(new Bitmap(width, height)));
            Pump();
            // Zoom is fixed at 1 after the pump so the pixel positions the helpers compute are
            // predictable.
            Doc.m_fZoom = 1;
            return Doc;
        }

        public virtual void Dispose()
        {
            m_closer.Stop();
            SetModifiers(Keys.None);
            if (Frame != null)
                Frame.Dispose();
            ItiApp.MainFrame = null;
        }

        protected static void Pump()
        {
            // Ten rounds give posted messages, and any messages they post in turn, a chance to
            // run.
            for (int i = 0; i < 10; i++)
                Application.DoEvents();
        }

        /// <summary>Answers the next dialog with the handler (true when answered); message boxes are closed and kept.</summary>
        protected void Answer(Func<Form, bool> answer)
        {
            m_answer = answer;
        }

        private void CloseDialogs(object sender, EventArgs e)
        {
            // The open forms are copied to a list first, because closing a form changes the
            // collection being enumerated.
            foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
            {
                // Message boxes are recognised by their type name, and their text is read from a
                // private field before they are closed.
                if (form.GetType().Name == "MessageBoxForm")
                {
                    Messages.Add((string)form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form));
                    form.Close();
                }
                else if (m_answer != null && form.Modal && m_answer(form))
                    m_answer = null;
            }
        }

        internal static void SetModifiers(Keys keys)
        {
            // Ctrl and Shift are faked in the X11 platform layer's key state table, which is what
            // reading Control.ModifierKeys consults there.
            Type x11 = typeof(Form).Assembly.GetType("System.Windows.Forms.XplatUIX11");
            object keyboard = x11.GetField("Keyboard", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            // If no keyboard object exists yet, there is no key state to change and nothing is
            // done.
            if (keyboard == null)
                return;
            byte[] state = (byte[])keyboard.GetType().GetField("key_state_table", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(keyboard);
            // Entry 0x11 is the Control key and entry 0x10 the Shift key; the high bit 0x80 marks
            // a key as held down.
            state[0x11] = (byte)((keys & Keys.Control) != 0 ? 0x80 : 0);
            state[0x10] = (byte)((keys & Keys.Shift) != 0 ? 0x80 : 0);
        }

        internal MouseEventArgs At(PointF doc, int clicks = 1)
        {
            // A zero-size rectangle maps a single document point. The click count lets a test send
            // the second press of a double-click.
            Point p = View.ToControlRect(new RectangleF(doc, SizeF.Empty)).Location;
            return new MouseEventArgs(MouseButtons.Left, clicks, p.X, p.Y, 0);
        }

        internal void Down(float x, float y) { View.On_LButtonDown(Frame.Workspace, At(new PointF(x, y))); }
        internal void Move(float x, float y) { View.On_MouseMove(Frame.Workspace, At(new PointF(x, y))); }
        internal void Up(float x, float y) { View.On_LButtonUp(Frame.Workspace, At(new PointF(x, y))); }

        internal void Drag(float x1, float y1, float x2, float y2, Keys modifiers = Keys.None)
        {
            SetModifiers(modifiers);
            Down(x1, y1);
            // One move to the midpoint and one to the end give the handlers movement before the
            // release; the modifiers are cleared again afterwards.
            Move((x1 + x2) / 2, (y1 + y2) / 2);
            Move(x2, y2);
            Up(x2, y2);
            SetModifiers(Keys.None);
            Pump();
        }

        internal void Click(float x, float y, Keys modifiers = Keys.None)
        {
            // Click sends no move and does not pump.
            SetModifiers(modifiers);
            Down(x, y);
            Up(x, y);
            SetModifiers(Keys.None);
        }

        /// <summary>Draws an object in a create mode, as the tool strip sets it; returns the new object, if any.</summary>
        internal ItiDrawObject Create(ItiEnumCreateOption mode, float x1, float y1, float x2, float y2)
        {
            View.m_itiCreateOption = mode;
            // The list is snapshotted first so the new object can be found as the first object not
            // in the snapshot; null if the drag created none.
            List<ItiDrawObject> before = new List<ItiDrawObject>(Doc.m_listObjects);
            Drag(x1, y1, x2, y2);
            return Doc.m_listObjects.Find(o => !before.Contains(o));
        }

        internal ItiRect AddRect(float x, float y, float w, float h)
        {
            // The rectangle is added straight to the list without going through the view. It is
            // not selected, and no undo step is recorded.
            ItiRect rect = new ItiRect { Index = Doc.GetAvailableObjectIndex(typeof(ItiRect)), Region = new RectangleF(x, y, w, h) };
            Doc.m_listObjects.Add(rect);
            return rect;
        }

        protected static void AssertNear(float expected, float actual)
        {
            // A tolerance of ±2 covers rounding between document and pixel coordinates.
            Xunit.Assert.InRange(actual, expected - 2, expected + 2);
        }
    }
}
