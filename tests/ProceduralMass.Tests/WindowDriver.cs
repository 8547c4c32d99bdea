using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using ProceduralMass.MassVariation;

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

        private readonly HashSet<Form> answered = new HashSet<Form>();

        /// <summary>
        /// Answers the dialog opened last, once. The answer is posted, not given inside the tick, so
        /// that a message box the dialog then shows (e.g. to confirm overwriting a file) gets its
        /// own ticks.
        /// </summary>
        private void AnswerDialogs(object sender, EventArgs e)
        {
            var open = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal);
            if (open == null || !answered.Add(open))
                return;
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
            if (answer != null)
                open.BeginInvoke(answer);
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
        }
    }
}
