/*
 * Hosts an EveSettingsControl in a panel and binds it to an EveSettingsViewModel that an
 * EveSettingsController drives. The viewer context the host passes in later is forwarded to the
 * controller. When the panel is disposed, the controller is detached from that context and
 * disposed.
 */
using calnera.eveviewer.renderlayer;
using calnera.imaging;
using calnera.imaging.wpf;
using calnera.segments;
using System.Windows;
using System.Windows.Controls;
using calnera.browser;
using calnera.exceptionhandling;
using System.Windows.Interop;
using System.Windows.Forms.Integration;
using calnera.eveviewer.Palettes.render;

namespace calnera.eveviewer.Palettes
{
    class EveSettingsAdapter : PanelAdapter
    {
        EveSettingsControl m_control;
        EveSettingsViewModel m_viewModel;
        EveSettingsController m_controller;

        public EveSettingsAdapter(string id) : base(id)
        {
            this.HelpId = 2011;
            m_control = new EveSettingsControl();
            m_viewModel = new EveSettingsViewModel();
            m_controller = new EveSettingsController(m_viewModel);
            m_control.DataContext = m_viewModel;
        }

        public override FrameworkElement GetControl()
        {
            return m_control;
        }

        /// <summary>
        /// DataContext is cleared before the view model reference is dropped, which unhooks the
        /// bindings first. The controller's ViewerContext is reset to null ahead of its own Dispose
        /// call.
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
                m_controller.Dispose();
                m_controller = null;
            }
        }

        /// <summary>
        /// After Dispose the controller is null, so a late call does nothing.
        /// </summary>
        public override void SetViewerContext(calnera.browser.ViewerContext viewerContext)
        {
            if (m_controller != null)
                m_controller.ViewerContext = viewerContext;
        }
    }
}
