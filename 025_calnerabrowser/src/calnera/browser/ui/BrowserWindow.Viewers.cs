using System;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Extensions.Logging;

namespace calnera.browser
{
    /// <summary>
    /// The viewer types in the main window: those that ask for it are offered in the File menu,
    /// the View menu and the tool bar, and switch the active viewer to their type. The tool bar is
    /// filled anew when the active viewer or its document changes, as the menus are when opened.
    /// </summary>
    public partial class BrowserWindow
    {
        private ViewerContext m_toolBarViewerContext;

        private void BuildViewerEntries()
        {
            ViewerFactory[] factories = BrowserUI.ViewerManager.ViewerFactoryRegistry.getViewerFactories();

            ToolStripMenuItem file = (ToolStripMenuItem)m_menuStrip.Items[0];
            ToolStripMenuItem[] fileEntries = factories.Where(f => f.ShowInFileMenu).Select(f => ViewerTypeItem(f)).ToArray();
            if (fileEntries.Length > 0)
            {
                ToolStripItem preferences = file.DropDownItems.Cast<ToolStripItem>().FirstOrDefault(i => i.Text == "Preferences...");
                int at = preferences == null ? file.DropDownItems.Count : Math.Max(0, file.DropDownItems.IndexOf(preferences) - 1);
                file.DropDownItems.Insert(at, new ToolStripSeparator());
                foreach (ToolStripMenuItem entry in fileEntries.Reverse())
                    file.DropDownItems.Insert(at + 1, entry);
                file.DropDownOpening += (s, e) => UpdateViewerTypeItems(fileEntries);
            }

            ViewerFactory[] viewEntries = factories.Where(f => f.ShowInViewMenu).ToArray();
            if (viewEntries.Length > 0)
            {
                ToolStripMenuItem view = m_menuStrip.Items.OfType<ToolStripMenuItem>().FirstOrDefault(i => i.Text == "View");
                if (view == null)
                {
                    view = new ToolStripMenuItem("View");
                    m_menuStrip.Items.Add(view);
                }
                // The contributed View entries are made anew on each opening, then these follow.
                EventHandler fill = (s, e) =>
                {
                    if (view.DropDownItems.Count > 0)
                        view.DropDownItems.Add(new ToolStripSeparator());
                    ToolStripMenuItem[] items = viewEntries.Select(f => ViewerTypeItem(f)).ToArray();
                    view.DropDownItems.AddRange(items);
                    UpdateViewerTypeItems(items);
                };
                fill(view, EventArgs.Empty);
                view.DropDownOpening += fill;
            }

            // The entries wrap into more rows rather than into an overflow menu.
            m_toolStrip.LayoutStyle = ToolStripLayoutStyle.Flow;
            BrowserUI.ViewerManager.ViewerContextActivated += OnToolBarViewerChanged;
            BrowserUI.ViewerManager.ViewerContextDeactivated += OnToolBarViewerChanged;
            FormClosed += (s, e) =>
            {
                BrowserUI.ViewerManager.ViewerContextActivated -= OnToolBarViewerChanged;
                BrowserUI.ViewerManager.ViewerContextDeactivated -= OnToolBarViewerChanged;
                WatchToolBarViewer(null);
            };
            RefreshToolBar();
        }

        /// <summary>An entry that switches the active viewer to the viewer type.</summary>
        private ToolStripMenuItem ViewerTypeItem(ViewerFactory factory)
        {
            var item = new ToolStripMenuItem(factory.Label ?? factory.Id) { Tag = factory };
            item.Click += (s, e) => ShowInViewerType(factory);
            return item;
        }

        /// <summary>Entries are enabled with an active viewer showing a document, checked for its type.</summary>
        private static void UpdateViewerTypeItems(ToolStripItem[] items)
        {
            ViewerContext active = BrowserUI.ViewerManager.getActiveViewerContext();
            foreach (ToolStripItem item in items)
            {
                item.Enabled = active?.getDocument() != null;
                if (item is ToolStripMenuItem menuItem)
                    menuItem.Checked = active != null && ReferenceEquals(active.getViewerFactory(), item.Tag);
                else if (item is ToolStripButton button)
                    button.Checked = active != null && ReferenceEquals(active.getViewerFactory(), item.Tag);
            }
        }

        /// <summary>Switches the active viewer to the type; a type that refuses to start (e.g. for want of a licence) says why.</summary>
        private void ShowInViewerType(ViewerFactory factory)
        {
            ViewerContext active = BrowserUI.ViewerManager.getActiveViewerContext();
            if (active == null)
                return;
            ViewerFactory previous = active.getViewerFactory();
            try
            {
                Browser.ExecuteCommand(BrowserUI.CommandFactory.getChangeViewerTypeCommand(factory.Id, active));
            }
            catch (Exception ex)
            {
                Log.Error("Could not show the viewer " + factory.Id, ex);
                MessageBox.Show(this, "The " + (factory.Label ?? factory.Id) + " could not be shown:\n\n" + ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                // A type whose control could not be made gives the viewer back to the type it had.
                if (!ReferenceEquals(active.getViewerFactory(), previous))
                {
                    try
                    {
                        active.setViewerFactory(previous);
                    }
                    catch (Exception back)
                    {
                        Log.Error("Could not show the viewer " + previous?.Id + " again", back);
                    }
                }
            }
            RefreshToolBar();
        }

        private void OnToolBarViewerChanged(ViewerContext viewerContext)
        {
            BrowserUI.RunUI(RefreshToolBar);
        }

        /// <summary>The tool bar follows the document and viewer type of the active viewer too.</summary>
        private void WatchToolBarViewer(ViewerContext viewerContext)
        {
            if (ReferenceEquals(viewerContext, m_toolBarViewerContext))
                return;
            if (m_toolBarViewerContext != null)
            {
                m_toolBarViewerContext.DocumentChanged -= OnToolBarDocumentChanged;
                m_toolBarViewerContext.ViewerTypeChanged -= OnToolBarViewerTypeChanged;
            }
            m_toolBarViewerContext = viewerContext;
            if (viewerContext != null)
            {
                viewerContext.DocumentChanged += OnToolBarDocumentChanged;
                viewerContext.ViewerTypeChanged += OnToolBarViewerTypeChanged;
            }
        }

        private void OnToolBarDocumentChanged(ViewModel sender, DocumentChangedEventArgs e)
        {
            BrowserUI.RunUI(RefreshToolBar);
        }

        private void OnToolBarViewerTypeChanged(object sender, EventArgs e)
        {
            BrowserUI.RunUI(RefreshToolBar);
        }

        /// <summary>
        /// Fills the tool bar anew for the active viewer: the contributed entries, then the viewer
        /// types that ask for a tool bar button.
        /// </summary>
        private void RefreshToolBar()
        {
            if (IsDisposed)
                return;
            WatchToolBarViewer(BrowserUI.ViewerManager.getActiveViewerContext());
            m_toolStrip.SuspendLayout();
            foreach (ToolStripItem item in m_toolStrip.Items.Cast<ToolStripItem>().ToArray())
                item.Dispose();
            m_toolStrip.Items.Clear();
            BrowserUI.Menus.GetMenuToolbarManager(BrowserUI.MainToolbarId).FillMenubar(new Bar(BrowserUI.MainToolbarId, calnera.browser.menus.MenuToolBarKind.primary, this), m_toolStrip.Items);
            ToolStripItem[] viewerTypes = BrowserUI.ViewerManager.ViewerFactoryRegistry.getViewerFactories().Where(f => f.ShowInViewToolbar)
                .Select(f =>
                {
                    var button = new ToolStripButton(f.ShortLabel ?? f.Label ?? f.Id) { Tag = f, ToolTipText = f.Label, DisplayStyle = ToolStripItemDisplayStyle.Text };
                    button.Click += (s, e) => ShowInViewerType(f);
                    return (ToolStripItem)button;
                }).ToArray();
            if (viewerTypes.Length > 0)
            {
                if (m_toolStrip.Items.Count > 0)
                    m_toolStrip.Items.Add(new ToolStripSeparator());
                m_toolStrip.Items.AddRange(viewerTypes);
                UpdateViewerTypeItems(viewerTypes);
            }
            m_toolStrip.ResumeLayout();
            m_toolStrip.Visible = m_toolStrip.Items.Count > 0;
        }
    }
}
