/*
 * Registers a resizable well-picking panel with the host browser and wires each panel instance
 * together. The plugin hands itself out for every extension point and, through the palette
 * interface, registers one descriptor. That descriptor's factory creates an adapter that owns a
 * view model, a WPF panel bound to it, and a controller that tracks the viewer context. The host
 * passes the viewer context to the adapter, which forwards it to the controller, and Dispose
 * releases all three.
 */
using System.Windows;
using System.Windows.Controls;

using calnera.browser;
using calnera.browser.runtime;

namespace WellPicker
{
    [PluginFeatureAttribute(10)]
    public class Plugin : IPlugin, IPaletteProvider
    {
        public object getExtensionObject(string extensionPointId)
        {
            // The id is ignored, so the same instance answers for any extension point.
            return this;
        }

        void IPaletteProvider.registerPalettes(PaletteManager paletteManager)
        {
            paletteManager.RegisterPanel(new WellPickerDescriptor
            {
                CanResize = true,
            });
        }
    }

    internal class WellPickerAdapter : PanelAdapter
    {
        WellPicker.ViewModel.WellPickerController m_controller;
        WellPicker.ViewModel.WellPickerViewModel m_viewModel;
        WellPicker.Controls.WellPickerPanel m_control;

        public WellPickerAdapter(string id) : base(id)
        {
            HelpId = 6012;
            m_viewModel = new WellPicker.ViewModel.WellPickerViewModel();
            m_control = new WellPicker.Controls.WellPickerPanel();
            m_control.DataContext = m_viewModel;
            m_controller = new WellPicker.ViewModel.WellPickerController(m_viewModel);
        }

        public override void Dispose()
        {
            // Clearing the context first removes the viewer-context handlers before the
            // controller's Dispose drops the remaining subscriptions.
            m_controller.ViewerContext = null;
            m_controller.Dispose();
            m_controller = null;
            m_viewModel = null;
            m_control = null;
        }

        public override FrameworkElement GetControl()
        {
            return m_control;
        }

        public override void SetViewerContext(ViewerContext viewerContext)
        {
            m_controller.ViewerContext = viewerContext;
        }
    }


    class WellPickerDescriptor : PanelDescriptor
    {

        public WellPickerDescriptor()
        {
            id = "wellpicker.palette.wellpicker";
            label = "Well Picker";
            Category = "Navigation"; 

            image = new BrowserControls.MultiresolutionImage(Properties.Resources.wellpicker_palette_icon);
        }

        public override PanelAdapter CreatePanelAdapter()
        {
            return new WellPickerAdapter(id);
        }
    }

}
