/*
 * Panel adapter that owns one OpacityPanel bound to one OpacityPanelViewModel, chooses the VR or
 * standard help topic, and passes viewer context changes on to the view model.
 */
using static calnera.Browser;
using System.Windows;

namespace calnera.browser.opacity.ui
{
    class OpacityPanelAdapter : PanelAdapter
    {
        private OpacityPanelViewModel m_viewModel;
        private OpacityPanel m_control;

        public OpacityPanelAdapter(string id) : base(id)
        {
            HelpId = Product.IsVR ? BrowserControls.HelpIDs.OpacityPanelVR : BrowserControls.HelpIDs.OpacityPanel;

            m_viewModel = new OpacityPanelViewModel();

            m_control = new OpacityPanel()
            {
                DataContext = m_viewModel
            };
        }

        public override FrameworkElement GetControl()
        {
            return m_control;
        }

        public override void SetViewerContext(ViewerContext viewerContext)
        {
            if (m_viewModel != null)
            {
                m_viewModel.ViewerContext = viewerContext;
            }
        }

        /// <summary>
        /// Detaches the panel from the view model and clears its viewer context, then drops both
        /// references; after this SetViewerContext does nothing and GetControl returns null.
        /// </summary>
        public override void Dispose()
        {
            if (m_control != null)
            {
                m_control.DataContext = null;
                m_control = null;
            }

            if (m_viewModel != null)
            {
                m_viewModel.ViewerContext = null;
                m_viewModel = null;
            }
        }
    }
}
