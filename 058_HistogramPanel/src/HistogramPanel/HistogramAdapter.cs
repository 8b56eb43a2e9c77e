/*
 * Connects the histogram panel to the host browser. The constructor creates the control, a view
 * model set as its DataContext, and a controller built over that same view model. GetControl hands
 * out the control, and viewer contexts are passed on to the controller. Dispose sets the
 * controller's ViewerContext to null before dropping all three references.
 */
using System.Windows;
using calnera.browser;

namespace HistogramPanel
{
   internal class HistogramAdapter : calnera.browser.PanelAdapter
   {
      private HistogramControl m_control;
      private HistogramController m_controller;
      private HistogramViewModel m_viewModel;

      public HistogramAdapter(string id) : base(id)
      {
         HelpId = 6006;
         m_control = new HistogramControl();
         m_viewModel = new HistogramViewModel();
         m_control.DataContext = m_viewModel;
         m_controller = new HistogramController(m_viewModel);
      }

      public override FrameworkElement GetControl()
      {
         return m_control;
      }

      public override void Dispose()
      {
         if (m_controller != null)
         {
            m_controller.ViewerContext = null;
            m_controller = null;
         }

         if (m_control != null)
         {
            m_viewModel = null;
            m_control = null;
         }
      }

      public override void SetViewerContext(ViewerContext viewerContext)
      {
         m_controller.ViewerContext = viewerContext;
      }
   }
}
