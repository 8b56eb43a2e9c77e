using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using calnera.browser.menus;
using calnera.browser.ui;
using Microsoft.Extensions.Logging;

namespace calnera.browser
{
    public partial class BrowserWindow : IBrowserWindow
    {
        private static readonly ILogger Log = LogManager.GetLogger(typeof(BrowserWindow));

        public Form GetForm() => this;

        private ViewerContext m_noViewerContext;

        /// <summary>
        /// The context the menu and tool bar entries act on: the active viewer's, or while no
        /// viewer is open one that shows no document (as a drop onto the window gets).
        /// </summary>
        private ViewerContext ActiveViewerContext => BrowserUI.ViewerManager.getActiveViewerContext() ?? (m_noViewerContext ?? (m_noViewerContext = new ViewerContext()));

        /// <summary>The main window's bars as the contributed entries see them.</summary>
        private class Bar : IMenuToolBar
        {
            private readonly BrowserWindow m_window;

            public Bar(string id, MenuToolBarKind kind, BrowserWindow window)
            {
                Id = id;
                Kind = kind;
                m_window = window;
            }

            public string Id { get; }
            public ViewerContext ViewerContext => m_window.ActiveViewerContext;
            public IBrowserWindow Window => m_window;
            public object Selection => null;
            public MenuToolBarKind Kind { get; }
            public Size IconSize => new Size(16, 16);
        }

        partial void BuildContributedMenus()
        {
            Bar menuBar = new Bar(BrowserUI.MainMenuId, MenuToolBarKind.Menu, this);
            MenuToolbarManager mainMenu = BrowserUI.Menus.GetMenuToolbarManager(BrowserUI.MainMenuId);
            ToolStripMenuItem file = (ToolStripMenuItem)m_menuStrip.Items[0];

            foreach (IMenuToolbarEntry entry in mainMenu.Entries.ToList())
            {
                if (!(entry is GroupMenuManager menu))
                {
                    entry.FillMenubar(menuBar, m_menuStrip.Items);
                    continue;
                }
                if (menu.Id == file.Text)
                {
                    menu.FillMenubar(menuBar, file.DropDownItems);
                    // The contributions come first; refilled on each opening as the other menus
                    // are, the host's own entries staying and Save going back after Open....
                    int filled = file.DropDownItems.Count;
                    file.DropDownOpening += (s, e) =>
                    {
                        file.DropDownItems.Remove(m_save);
                        for (; filled > 0; filled--)
                            file.DropDownItems.RemoveAt(0);
                        ToolStripItemCollection fresh = new ToolStripMenuItem().DropDownItems;
                        menu.FillMenubar(menuBar, fresh);
                        foreach (ToolStripItem entry in fresh.Cast<ToolStripItem>().ToList())
                        {
                            fresh.Remove(entry);
                            file.DropDownItems.Insert(filled++, entry);
                        }
                        InsertSave(file);
                    };
                    continue;
                }
                ToolStripMenuItem item = new ToolStripMenuItem(menu.Id);
                menu.FillMenubar(menuBar, item.DropDownItems);
                // Refilled on each opening, so enablers see the state of that moment.
                item.DropDownOpening += (s, e) =>
                {
                    item.DropDownItems.Clear();
                    menu.FillMenubar(menuBar, item.DropDownItems);
                };
                m_menuStrip.Items.Add(item);
            }

            if (BrowserUI.ExporterRegistry.getExporters().Count > 0)
            {
                ToolStripMenuItem export = new ToolStripMenuItem("Export");
                foreach (Exporter exporter in BrowserUI.ExporterRegistry.getExporters())
                {
                    Exporter chosen = exporter;
                    export.DropDownItems.Add(new ToolStripMenuItem(exporter.ToString(), null, (s, e) => RunExporter(chosen)) { ToolTipText = exporter.Description });
                }
                if (file.DropDownItems.Count > 0)
                    file.DropDownItems.Add(new ToolStripSeparator());
                file.DropDownItems.Add(export);
            }

            if (BrowserUI.PaletteManager.getPanels().Count > 0)
            {
                ToolStripMenuItem window = new ToolStripMenuItem("Window");
                foreach (PanelDescriptor panel in BrowserUI.PaletteManager.getPanels().OrderBy(p => p.Category).ThenBy(p => p.label))
                {
                    PanelDescriptor shown = panel;
                    window.DropDownItems.Add(new ToolStripMenuItem(panel.label ?? panel.id, panel.image, (s, e) => BrowserUI.PaletteManager.showPalette(shown.id)));
                }
                m_menuStrip.Items.Add(window);
                BrowserUI.PaletteManager.PaletteRequested += OnPaletteRequested;
            }

            Bar toolBar = new Bar(BrowserUI.MainToolbarId, MenuToolBarKind.primary, this);
            BrowserUI.Menus.GetMenuToolbarManager(BrowserUI.MainToolbarId).FillMenubar(toolBar, m_toolStrip.Items);
            m_toolStrip.Visible = m_toolStrip.Items.Count > 0;
        }

        /// <summary>Runs the exporter on the active viewer (null when none is open); its failure is reported.</summary>
        private void RunExporter(Exporter exporter)
        {
            try
            {
                exporter.run(BrowserUI.ViewerManager.getActiveViewerContext());
            }
            catch (Exception ex)
            {
                runtime.MessageBoxErrorHandler.ReportFailure(exporter.ToString(), ex);
            }
        }

        /// <summary>Shows the palette in a tool window beside the main window.</summary>
        private void OnPaletteRequested(object sender, PanelDescriptor panel)
        {
            Form existing = OwnedForms.FirstOrDefault(f => (string)f.Tag == panel.id);
            if (existing != null)
            {
                existing.Activate();
                return;
            }
            PanelAdapter adapter = null;
            try
            {
                adapter = panel.CreatePanelAdapter();
                adapter.SetViewerContext(null);
                Control host = HostPaletteControl(adapter);
                Form palette = new Form
                {
                    Text = panel.label,
                    Tag = panel.id,
                    FormBorderStyle = panel.CanResize ? FormBorderStyle.SizableToolWindow : FormBorderStyle.FixedToolWindow,
                    Size = new Size(320, 480),
                    Owner = this,
                    ShowInTaskbar = false,
                };
                palette.Controls.Add(host);
                PanelAdapter opened = adapter;
                palette.FormClosed += (s, e) => opened.Dispose();
                palette.Show();
            }
            catch (Exception ex)
            {
                adapter?.Dispose();
                runtime.MessageBoxErrorHandler.ReportFailure(panel.label ?? panel.id, ex);
            }
        }

        /// <summary>
        /// The palette's (WPF) control in a WinForms host. A method of its own, so that where WPF is
        /// missing only this call fails and OnPaletteRequested reports it.
        /// </summary>
        private static Control HostPaletteControl(PanelAdapter adapter)
        {
            return new ElementHost { Dock = DockStyle.Fill, Child = adapter.GetControl() };
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            BrowserUI.PaletteManager.PaletteRequested -= OnPaletteRequested;
            base.OnFormClosed(e);
        }
    }
}
