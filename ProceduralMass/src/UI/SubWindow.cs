using System;
using System.Linq;
using System.Windows.Forms;

namespace ProceduralMass.UI
{
    /// <summary>
    /// One view pane of the main window: a page chooser on top and the view of the chosen page
    /// below. The panes given to Initialize share the page names; when a pane is given a page that
    /// another active pane shows, the two exchange their pages, so no view is wanted twice.
    /// </summary>
    public partial class SubWindow : UserControl
    {
        public event EventHandler<PageChangedEventArgs> PageChanged;

        private static SubWindow[] windows = new SubWindow[0];

        private bool active = false;
        private string currentPage = null;
        private Control content = null;
        private bool pageSetting = false;

        public SubWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Offers the page names in every window and gives the i-th window the i-th page. No
        /// PageChanged is raised: a window shows its page when it becomes active.
        /// </summary>
        public static void Initialize(SubWindow[] windows, string[] pageNames)
        {
            SubWindow.windows = windows;
            for (int i = 0; i < windows.Length; i++)
            {
                windows[i].cbPage.Items.Clear();
                windows[i].cbPage.Items.AddRange(pageNames);
                windows[i].SetPage(pageNames[i % pageNames.Length]);
            }
        }

        /// <summary>
        /// A window is active while it is shown. Setting true raises PageChanged so the owner moves
        /// the view of the current page into it; if another active window shows that page, this one
        /// takes the first page no active window shows.
        /// </summary>
        public bool Active
        {
            get
            {
                return active;
            }
            set
            {
                active = value;
                if (!active)
                    return;

                if (ShownElsewhere(currentPage))
                {
                    string free = cbPage.Items.Cast<string>().FirstOrDefault(p => !ShownElsewhere(p));
                    if (free != null)
                        SetPage(free);
                }
                OnPageChanged();
            }
        }

        public string CurrentPage
        {
            get
            {
                return currentPage;
            }
        }

        /// <summary>
        /// Shows the control filling the panel below the page chooser, in place of the one shown
        /// before, so that its Bounds start at (0, 0) as the snapshots that draw it by its Bounds
        /// expect. The caller removes the control from its old parent first.
        /// </summary>
        public void SetContent(Control content)
        {
            if (this.content != null && this.content.Parent == pnContent)
                pnContent.Controls.Remove(this.content);
            this.content = content;
            content.Dock = DockStyle.Fill;
            pnContent.Controls.Add(content);
        }

        private bool ShownElsewhere(string page)
        {
            return windows.Any(w => w != this && w.active && w.currentPage == page);
        }

        private void SetPage(string page)
        {
            currentPage = page;
            pageSetting = true;
            cbPage.SelectedItem = page;
            pageSetting = false;
        }

        private void OnPageChanged()
        {
            if (PageChanged != null)
                PageChanged(this, new PageChangedEventArgs(currentPage));
        }

        private void cbPage_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (pageSetting)
                return;

            string oldPage = currentPage;
            currentPage = cbPage.SelectedItem as string;

            // The active window that showed the chosen page takes this window's old page.
            SubWindow other = windows.FirstOrDefault(w => w != this && w.active && w.currentPage == currentPage);
            if (other != null)
                other.SetPage(oldPage);

            if (active)
                OnPageChanged();
            if (other != null)
                other.OnPageChanged();
        }

        public class PageChangedEventArgs : EventArgs
        {
            public PageChangedEventArgs(string pageName)
            {
                PageName = pageName;
            }

            public string PageName { get; protected set; }
        }
    }
}
