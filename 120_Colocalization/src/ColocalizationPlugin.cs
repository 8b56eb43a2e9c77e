using calnera.browser;
using calnera.browser.runtime;
using static calnera.BrowserUI;
using BrowserControls;
using Colocalization.Properties;
using System.Windows.Interop;
using Colocalization.data;
// using calnera.browser.document; // a namespace this code base lacks; nothing of it is used
// using ImageAbstract.Exceptions; // a namespace this code base lacks; nothing of it is used
// using Colocalization.util; // a namespace this code base lacks; nothing of it is used
using Colocalization.wpf;

namespace Colocalization
{
    [PluginFeature(PluginFeatureTypeID.ComponentEvaluation)]
    public class ColocalizationPlugin : IPlugin, IActionProvider, IPaletteProvider
    {
        public object getExtensionObject(string extensionPointId)
        {
            // The same instance serves every extension point, since this class implements both the
            // action and the palette provider.
            return this;
        }

        void IActionProvider.registerActions(ActionManager actionManager)
        {
            actionManager.addAction(new ShowPaletteAction());
        }

        void IPaletteProvider.registerPalettes(PaletteManager paletteManager)
        {
            // This id must equal the string ShowPaletteAction opens, or the menu entry finds no
            // palette.
            var id = "colocalization.palette.coloc";
            var panel = new ColocPanelDescriptor(
                id,
                "Colocalization",
                "Analysis",
                () => new wpf.ColocPanelAdapter(id)
            );
            panel.image = Resources.coloc_icon;
            paletteManager.RegisterPanel(panel);
        }
    }
}
