using calnera.analysis.core;
using calnera.browser.menus;
// using calnera.common; (no such namespace; nothing of it is used here)
// using calnera.view.nodetrees; (no such namespace; nothing of it is used here)
using System.Windows;
using System.Windows.Controls;

namespace calnera.analysisui.wpf
{
    /// <summary>
    /// Controls the display of a menu that applies to pipelines.
    /// </summary>
    public partial class PipelineMenu : UserControl
    {
        class MyIMenuToolBar : IMenuToolBar
        {
            public string Id => "context.analysis.pipeline";

            public calnera.browser.ViewerContext ViewerContext { get; set; }

            public calnera.browser.ui.IBrowserWindow Window { get; set; }

            public object Selection { get; set; }

            public MenuToolBarKind Kind => MenuToolBarKind.SelectionContextMenu;

            public System.Drawing.Size IconSize => new System.Drawing.Size(16, 16);
        }

        public PipelineMenu()
        {
            InitializeComponent();

            m_manager = BrowserUI.Menus.GetMenuToolbarManager("context.analysis.pipeline");
            m_menuToolbar = new MyIMenuToolBar();
            // Items defined in XAML come first; everything after this count is dynamic and gets
            // rebuilt each time the menu opens.
            m_fixedItemCount = m_menu.Items.Count;
        }

        private void MenuItem_SubmenuOpened(object sender, RoutedEventArgs e)
        {
            // in case of injected menu there could be an hierarchy of menus
            if (e.Source != m_menu)
                return;

            if (m_manager is not null)
            {
                // The selection is refreshed on every opening because the DataContext may have
                // changed since the last one.
                m_menuToolbar.Selection = (DataContext as PipelineItem)?.PipelineDescriptor;

                // remove all dynamic menu entries that may exist from last call
                for (var i = m_menu.Items.Count - 1; i >= m_fixedItemCount; i--)
                    m_menu.Items.RemoveAt(i);

                // rebuild all entries (including any removed last time)
                m_manager.FillMenubar(m_menuToolbar, m_menu.Items);
            }
        }

        // variables
        private readonly IMenuToolbarManager m_manager;
        private MyIMenuToolBar m_menuToolbar;
        private readonly int m_fixedItemCount;
    }
}
