/*
 * Builds the clipping panel from a WPF control, a view model set as the control's data context,
 * and a controller that works on that same view model. The host gets the control from GetControl
 * and passes the viewer context through SetViewerContext, which goes to the controller. Dispose
 * detaches the data context, clears the controller's context and drops all three objects, after
 * which SetViewerContext does nothing.
 */
using calnera.browser;

using BrowserControls;

namespace calnera.eveviewer.Palettes;

using System.Windows;

using eve;
using eve.model;
using eveviewer.viewer;

internal class ClippingPanelAdapter : PanelAdapter
{
    private ClippingPanelControl m_control;
    private ClippingPanelViewModel m_viewModel;
    private ClippingPanelController m_controller;

    public ClippingPanelAdapter(string id) : base(id)
    {
        HelpId = 2009;
        
        m_control = new ClippingPanelControl();
        m_viewModel = new ClippingPanelViewModel();
        m_control.DataContext = m_viewModel;

        // The controller gets the view model but no viewer context yet; that arrives later through
        // SetViewerContext.
        m_controller = new ClippingPanelController(m_viewModel);
    }

    public override FrameworkElement GetControl()
    {
        return m_control;
    }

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

    public override void SetViewerContext(ViewerContext viewerContext)
    {
        if (m_controller != null)
            m_controller.ViewerContext = viewerContext;
    }
}
