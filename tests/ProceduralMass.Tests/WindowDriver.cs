using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using ProceduralMass.MassVariation;
using ProceduralMass.UI;

namespace ProceduralMass.Tests
{
    /// <summary>
    /// Opens FormMain and uses it as a user would: clicks its buttons and menu items by their field
    /// names, and answers the modal dialogs it opens (Mono's file, folder and message boxes).
    /// </summary>
    internal sealed class WindowDriver : IDisposable
    {
        public FormMain Form { get; private set; }

        /// <summary>
        /// File names for the file dialogs to come, taken in order.
        /// </summary>
        public Queue<string> Files { get; } = new Queue<string>();

        /// <summary>
        /// The texts of the message boxes answered so far.
        /// </summary>
        public List<string> Messages { get; } = new List<string>();

        private readonly Timer timer = new Timer { Interval = 50 };

        public WindowDriver()
        {
            // A file dialog whose remembered folder is gone (a temp folder wiped) opens on the desktop;
            // where the desktop's folder is missing too, Mono's dialog refuses every name: it is made here.
            Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.Desktop));
            Form = new FormMain();
            Form.Show();
            Application.DoEvents();
            timer.Tick += AnswerDialogs;
        }

        public T Get<T>(string field)
        {
            return (T)typeof(FormMain).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(Form);
        }

        public void Set(string field, object value)
        {
            typeof(FormMain).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(Form, value);
        }

        /// <summary>
        /// Clicks the toolbar button, menu item or button held in the named field, with the given
        /// answers queued for the file dialogs it opens.
        /// </summary>
        public void Click(string field, params string[] files)
        {
            foreach (var f in files)
                Files.Enqueue(f);
            object control = typeof(FormMain).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Form);
            timer.Start();
            try
            {
                if (control is ToolStripSplitButton)
                    ((ToolStripSplitButton)control).PerformButtonClick();
                else if (control is ToolStripItem)
                    ((ToolStripItem)control).PerformClick();
                else
                    ((Button)control).PerformClick();
                Application.DoEvents();
            }
            finally
            {
                timer.Stop();
            }
        }

        /// <summary>
        /// Runs the action with the modifier keys held down, as Control.ModifierKeys reports them
        /// (Mono's X11 keyboard state).
        /// </summary>
        public static void Hold(Keys keys, Action action)
        {
            var x11 = typeof(Control).Assembly.GetType("System.Windows.Forms.XplatUIX11");
            object keyboard = x11.GetField("Keyboard", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            var state = (byte[])keyboard.GetType().GetField("key_state_table", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(keyboard);
            int[] codes = { (keys & Keys.Control) != 0 ? 0x11 : -1, (keys & Keys.Shift) != 0 ? 0x10 : -1, (keys & Keys.Alt) != 0 ? 0x12 : -1 };
            foreach (int c in codes.Where(c => c >= 0))
                state[c] = 0x80;
            try
            {
                action();
                Application.DoEvents();
            }
            finally
            {
                foreach (int c in codes.Where(c => c >= 0))
                    state[c] = 0;
            }
        }

        /// <summary>
        /// Presses ("Down"), moves ("Move") or releases ("Up") the mouse on the control at the pixel.
        /// </summary>
        public static void Mouse(Control control, string what, Point pixel, MouseButtons button = MouseButtons.Left)
        {
            typeof(Control).GetMethod("OnMouse" + what, BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(control, new object[] { new MouseEventArgs(button, 1, pixel.X, pixel.Y, 0) });
            Application.DoEvents();
        }

        /// <summary>
        /// Clicks the node's picture in its tree view (scrolled into sight first), with the
        /// modifier keys held.
        /// </summary>
        public static void ClickNode(TreeNode node, Keys keys = Keys.None)
        {
            node.EnsureVisible();
            Application.DoEvents();
            Hold(keys, () => Mouse(node.TreeView, "Down", new Point(node.Bounds.X + 3, node.Bounds.Y + 3)));
        }

        /// <summary>
        /// Chooses the page in the page chooser of the sub-window held in the named field.
        /// </summary>
        public void ShowPage(string subWindow, string page)
        {
            object window = Get<object>(subWindow);
            var chooser = (ComboBox)window.GetType().GetField("cbPage", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(window);
            chooser.SelectedItem = page;
            Application.DoEvents();
        }

        /// <summary>
        /// Calls a control's protected On... method, as the control does on user input, so that it
        /// raises its events (e.g. Raise(canvas, "OnKeyDown", new KeyEventArgs(Keys.Escape))).
        /// </summary>
        public static void Raise(Control control, string onMethod, EventArgs e)
        {
            control.GetType().GetMethod(onMethod, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(control, new object[] { e });
            Application.DoEvents();
        }

        /// <summary>
        /// Opens the control's context menu as a right click at the given point of it does (the
        /// window message that names the control as the menu's source).
        /// </summary>
        public static void ContextMenu(Control control, Point location)
        {
            Point p = control.PointToScreen(location);
            var message = System.Windows.Forms.Message.Create(control.Handle, 0x007B, control.Handle, (IntPtr)((p.Y << 16) | (p.X & 0xFFFF)));
            control.GetType().GetMethod("WndProc", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(control, new object[] { message });
            Application.DoEvents();
        }

        /// <summary>
        /// The canvas pixel of the world point (x, y).
        /// </summary>
        public static Point Pixel(PaintCanvas canvas, float x, float y)
        {
            return new Point((int)Math.Round(canvas.XToScreen(x)), (int)Math.Round(canvas.YToScreen(y)));
        }

        /// <summary>
        /// Presses the left button at one world point, moves in four steps to another and releases.
        /// </summary>
        public static void Drag(PaintCanvas canvas, float x0, float y0, float x1, float y1)
        {
            Mouse(canvas, "Down", Pixel(canvas, x0, y0));
            for (int i = 1; i <= 4; i++)
                Mouse(canvas, "Move", Pixel(canvas, x0 + (x1 - x0) * i / 4, y0 + (y1 - y0) * i / 4));
            Mouse(canvas, "Up", Pixel(canvas, x1, y1));
        }

        /// <summary>
        /// Enters the text in the property grid's row with the given label, as its text box commits
        /// it (Mono's grid entries take it through SetValue(object, out string)).
        /// Returns the row.
        /// </summary>
        public static GridItem EditProperty(PropertyGrid grid, string label, object text)
        {
            GridItem item = grid.SelectedGridItem;
            while (item.Parent != null)
                item = item.Parent;
            item = FindItem(item, label);
            item.GetType().GetMethod("SetValue", new[] { typeof(object), typeof(string).MakeByRefType() })
                .Invoke(item, new object[] { text, null });
            Application.DoEvents();
            return item;
        }

        private static GridItem FindItem(GridItem parent, string label)
        {
            foreach (GridItem item in parent.GridItems)
            {
                if (item.Label == label && item.GridItemType == GridItemType.Property)
                    return item;
                var found = FindItem(item, label);
                if (found != null)
                    return found;
            }
            return null;
        }

        /// <summary>
        /// Clicks the button of the property grid's own toolbar that shows the tab of the given type.
        /// </summary>
        public static void SelectPropertyTab(PropertyGrid grid, Type tabType)
        {
            foreach (ToolStripItem button in FindAll<ToolStrip>(grid).SelectMany(t => t.Items.Cast<ToolStripItem>()))
            {
                var tab = button.GetType().GetProperty("PropertyTab", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (tab != null && tabType.IsInstanceOfType(tab.GetValue(button)))
                    button.PerformClick();
            }
            Application.DoEvents();
        }

        /// <summary>
        /// Answers a modal form that is none of the standard dialogs (e.g. the program's own).
        /// </summary>
        public Action<Form> OnDialog { get; set; }

        private readonly HashSet<Form> answered = new HashSet<Form>();

        /// <summary>
        /// Answers the dialog opened last, once. The answer is posted, not given inside the tick, so
        /// that a message box the dialog then shows (e.g. to confirm overwriting a file) gets its
        /// own ticks.
        /// </summary>
        private void AnswerDialogs(object sender, EventArgs e)
        {
            var open = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal);
            if (open == null || answered.Contains(open) || Loading(open))
                return;
            answered.Add(open);
            // Mono keeps a file dialog's form and shows it again: once hidden, it is answered anew.
            EventHandler hidden = null;
            hidden = (s, a) => { if (!open.Visible) { answered.Remove(open); open.VisibleChanged -= hidden; } };
            open.VisibleChanged += hidden;
            var buttons = FindAll<Button>(open).ToList();
            Action answer = null;
            var accept = buttons.FirstOrDefault(b => b.Text == "Open" || b.Text == "Save");
            if (accept != null)
            {
                // A file dialog: the file name box is the combo box after the filter's.
                var name = FindAll<ComboBox>(open).Where(c => c.GetType() == typeof(ComboBox)).ElementAt(1);
                if (Files.Count == 0)
                {
                    answer = buttons.First(b => b.Text == "Cancel").PerformClick;
                }
                else
                {
                    name.Text = Files.Dequeue();
                    answer = accept.PerformClick;
                }
            }
            else if (open.GetType().Name == "MessageBoxForm")
            {
                var text = open.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
                Messages.Add(text == null ? open.Text : (string)text.GetValue(open));
                answer = (buttons.FirstOrDefault(b => b.Text == "OK" || b.Text == "Yes") ?? buttons.First()).PerformClick;
            }
            else if (open.Text == "Browse For Folder")
            {
                // The folder is the one the caller set as the dialog's SelectedPath.
                answer = () => { open.DialogResult = DialogResult.OK; open.Close(); };
            }
            else if (OnDialog != null)
            {
                var onDialog = OnDialog;
                answer = () => onDialog(open);
            }
            if (answer != null)
                open.BeginInvoke(answer);
        }

        private object stoppedThumbnails;

        /// <summary>
        /// Mono's file dialog lists its folder on one thread, then makes thumbnails of the images in
        /// it on another that holds a lock while it hands each to the window: Open or Cancel pressed
        /// meanwhile waits for that lock, and both wait for ever. A file dialog is answered once its
        /// folder is listed and, its thumbnails stopped, the lock was free for two ticks in a row.
        /// </summary>
        private bool Loading(Form open)
        {
            const BindingFlags any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            var view = FindAll<ListView>(open).FirstOrDefault(v => v.GetType().Name == "MWFFileView");
            if (view == null)
                return false;
            object vfs = view.GetType().GetField("vfs", any).GetValue(view);
            var lister = (System.Threading.Thread)vfs.GetType().GetField("worker", any).GetValue(vfs);
            object thumbnails = view.GetType().GetField("thumbCreator", any).GetValue(view);
            bool free = (lister == null || !lister.IsAlive) && thumbnails != null;
            if (free)
            {
                thumbnails.GetType().GetField("stopped", any).SetValue(thumbnails, true);
                object thumbnailLock = thumbnails.GetType().GetField("lockobject", any).GetValue(thumbnails);
                free = System.Threading.Monitor.TryEnter(thumbnailLock);
                if (free)
                    System.Threading.Monitor.Exit(thumbnailLock);
            }
            bool wait = !free || stoppedThumbnails != thumbnails;
            stoppedThumbnails = free && wait ? thumbnails : null;
            return wait;
        }

        private static IEnumerable<T> FindAll<T>(Control parent) where T : Control
        {
            foreach (Control c in parent.Controls)
            {
                if (c is T)
                    yield return (T)c;
                foreach (var d in FindAll<T>(c))
                    yield return d;
            }
        }

        public void Dispose()
        {
            timer.Dispose();
            Form.Close();
            Form.Dispose();
            Application.DoEvents();
            // The drawing objects the window left are finalized now, not while the next window draws.
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }
    }
}
