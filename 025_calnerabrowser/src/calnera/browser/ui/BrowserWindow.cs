using System;
using System.Drawing;
using System.Windows.Forms;
using calnera.browser.runtime;

namespace calnera.browser
{
    /// <summary>
    /// The main window: the menus and tool bar built from the plug-ins' contributions, a palette
    /// area and a status bar.
    /// </summary>
    public partial class BrowserWindow : Form
    {
        private readonly MenuStrip m_menuStrip = new MenuStrip();
        private readonly ToolStrip m_toolStrip = new ToolStrip();
        private readonly StatusStrip m_statusStrip = new StatusStrip();
        private readonly Panel m_viewerArea = new Panel { Dock = DockStyle.Fill, BackColor = SystemColors.AppWorkspace };

        public BrowserWindow()
        {
            IProduct product = calnera.Browser.Product;
            Text = product != null ? product.GetApplicationName() + " " + product.BuildVersion : "calnera";
            Size = new Size(1200, 800);
            StartPosition = FormStartPosition.CenterScreen;

            MainMenuStrip = m_menuStrip;
            Controls.Add(m_viewerArea);
            Controls.Add(m_toolStrip);
            Controls.Add(m_menuStrip);
            Controls.Add(m_statusStrip);
            m_statusStrip.Items.Add(new ToolStripStatusLabel("Ready"));
            m_statusStrip.Items.Add(new calnera.browser.jobs.JobProgressStatus(calnera.Browser.JobManager));

            BuildMenus();
            BuildViewerEntries();
        }

        /// <summary>The menu bar, as built from the contributions.</summary>
        public MenuStrip MenuBar => m_menuStrip;

        /// <summary>The tool bar, as built from the contributions.</summary>
        public ToolStrip ToolBar => m_toolStrip;

        /// <summary>The area the viewers and palettes are placed in.</summary>
        public Panel ViewerArea => m_viewerArea;

        private void BuildMenus()
        {
            ToolStripMenuItem file = new ToolStripMenuItem("File");
            m_menuStrip.Items.Add(file);
            BuildContributedMenus();
            BuildEditMenus(file);

            ToolStripMenuItem preferences = new ToolStripMenuItem("Preferences...");
            preferences.Click += (s, e) => BrowserUI.PreferencePageRegistry.ShowPreferencesDialog();
            ToolStripMenuItem exit = new ToolStripMenuItem("Exit");
            exit.Click += (s, e) => Close();
            if (file.DropDownItems.Count > 0)
                file.DropDownItems.Add(new ToolStripSeparator());
            file.DropDownItems.Add(preferences);
            file.DropDownItems.Add(new ToolStripSeparator());
            file.DropDownItems.Add(exit);
        }

        partial void BuildContributedMenus();
    }
}
