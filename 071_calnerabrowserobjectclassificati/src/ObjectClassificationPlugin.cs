/*
 * Plugin entry point that, on construction, seeds the user data directory with the embedded bundle
 * definitions. It then serves as its own extension object, registering one view panel descriptor
 * and one action that opens the panel.
 */
using static calnera.Browser;
using calnera.browser.objectclassification.actions;
// using calnera.ImageCore.Export;
// using calnera.ImageCore.Metadata.Tags;
using calnera.machinelearning.core.oc;
using calnera.objectstore;
// using calnera.objectstore.filters;
using calnera.objectstore.styles;
// using calnera.objectstore.store;
// using calnera.png;
using calnera.browser.runtime;
using System.IO;
using System.Xml;

namespace calnera.browser.objectclassification
{
	[PluginFeature(36)]
    public class ObjectClassificationPlugin: IPlugin, IViewPanelProvider, IActionProvider
    {
        public ObjectClassificationPlugin()
        {
            //Copy embedded Bundle Definitions into user data directory
            var path = LocationService.ResolveDataPath("bundles.xml");
            // The file is written only when it is absent, so an existing bundles.xml in the data
            // directory is left as it is.
            if (!File.Exists(path))
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(Properties.Resources.bundles);
                doc.Save(path);
            }
        }

		/// <summary>
		/// Returns the plugin itself for any extension point id, since the class implements both
		/// provider interfaces.
		/// </summary>
		public object getExtensionObject(string extensionPointId)
        {
            return this;
        }

        public void registerActions(ActionManager actionManager)
        {
            actionManager.addAction(new OCOpenPanelAction(),
                                    new WritableObjectsActionEnabler());
        }

        public void registerViewPanels(ViewPanelRegistry registry)
        {
            registry.registerPanel(new ObjectClassificationDescriptor());
        }

    }
}
