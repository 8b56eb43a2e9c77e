/*
 * Creates the 4D render settings panel: a RenderSettingsControl bound to a RenderSettingsViewModel
 * that a RenderSettingsController keeps in step with the viewer. The host passes the viewer
 * context in through SetViewerContext. Dispose clears the binding and the controller's context.
 */
using calnera.browser;

namespace calnera.eveviewer.Palettes
{
    class RenderSettingsPanelAdapter : PanelAdapter
    {
        private RenderSettingsControl m_control;
        private RenderSettingsViewModel m_viewModel;
        private RenderSettingsController m_controller;

        public RenderSettingsPanelAdapter(string id) : base(id)
        {
            this.HelpId = 2010;
            m_control = new RenderSettingsControl();
            m_viewModel = new RenderSettingsViewModel();
            m_control.DataContext = m_viewModel;
            m_controller = new RenderSettingsController(m_viewModel);
        }

        public override System.Windows.FrameworkElement GetControl()
        {
            return m_control;
        }

        /// <summary>
        /// Setting the controller's ViewerContext to null unsubscribes it from the viewer and its
        /// models before the references are dropped.
        /// </summary>
        public override void Dispose()
        {
            if (m_control != null)
            {
                m_control.DataContext = null;
                m_control = null;
                m_viewModel = null;
            }

            if (m_controller != null)
            {
                m_controller.ViewerContext = null;
                m_controller = null;
            }
        }

        public override void SetViewerContext(calnera.browser.ViewerContext viewerContext)
        {
            if (m_controller != null)
                m_controller.ViewerContext = viewerContext;
        }
    }
}
