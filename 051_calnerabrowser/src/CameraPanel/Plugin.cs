/*
 * Returns itself for every extension point id, and registers one CameraPanelDescriptor panel when
 * asked for palettes.
 */
namespace calnera.browser.CameraPanel;

using browser.runtime;

public class Plugin : IPlugin, IPaletteProvider
{
    public object getExtensionObject(string extensionPointId)
    {
        return this;
    }

    void IPaletteProvider.registerPalettes(PaletteManager paletteManager)
    {
        paletteManager.RegisterPanel(new CameraPanelDescriptor());
    }
}
