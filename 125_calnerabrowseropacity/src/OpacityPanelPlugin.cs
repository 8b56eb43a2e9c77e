/*
 * Plugin entry point that answers every extension-point request with itself and, as a palette
 * provider, registers the opacity panel descriptor with the palette manager.
 */
using calnera.browser.opacity.ui;
using calnera.browser.runtime;

namespace calnera.browser.opacity
{
    [PluginFeature(PluginFeaturePriority.Plugin)]
    public class OpacityPanelPlugin : IPlugin, IPaletteProvider
    {
        public const string ID = "calnera.browser.opacity-panel";

        object IPlugin.getExtensionObject(string extensionPointId)
        {
            return this;
        }

        void IPaletteProvider.registerPalettes(PaletteManager paletteManager)
        {
            paletteManager.RegisterPanel(new OpacityPanelDescriptor());
        }
    }
}
