/*
 * Plugin that registers one action, exporting a labeled image, which is enabled only while a
 * document is available. It returns itself for every extension point id.
 */
using calnera.browser;
using calnera.browser.menus;
using calnera.browser.runtime;
using calnera.ImageAbstraction;
using calnera.objectstore.figures;
using calnera.objectstore.regionmask;
using System.Windows.Forms;

namespace calnera.objectstoreui
{
    [PluginFeature(40)]
    public class LabeledImagePlugin : IPlugin, IActionProvider
    {
        public object getExtensionObject(string extensionPointId)
        {
            return this;
        }

        public void registerActions(ActionManager actionManager)
        {
            actionManager.addAction(new actions.ExportLabeledImageAction(), new DocumentAvailableActionEnabler());
        }

    }
}
