/*
 * Plugin entry point that registers a metadata viewer factory, three actions and a rename-channel
 * menu entry with the host. getExtensionObject returns this same instance for every extension
 * point id, so one object serves as each provider interface it implements. Each action is
 * registered together with an enabler object, and the same kind of menu entry is added under two
 * separate context locations.
 */
using calnera.browser;
using calnera.browser.menus;
using calnera.browser.runtime;
using metadataviewer.actions;

namespace metadataviewer
{
    [PluginFeature(10)]
    public class MetadataViewerPlugin : IPlugin, IViewerProvider, IActionProvider, IMenuToolbarProvider
    {
        object IPlugin.getExtensionObject(string extensionPointId)
        {
            return this;
        }

        void IViewerProvider.registerViewerFactories(ViewerFactoryRegistry registry)
        {
            registry.registerViewerFactory(new MetadataViewerFactory());
        }

        void IActionProvider.registerActions(ActionManager actionManager)
        {
            // The audit trail and defragmentation actions get enablers built from a Modifications
            // value, while the edit-structure dialog gets a document-availability enabler.
            actionManager.addAction(new ShowAuditTrailDialog(), new DataAvailableActionEnabler(calnera.ImageAbstraction.Modifications.AuditTrail));
            actionManager.addAction(new ShowEditStructureDialogAction(), new DocumentAvailableActionEnabler());

            actionManager.addAction(new DefragmentationAction(), new DataAvailableActionEnabler(calnera.ImageAbstraction.Modifications.Structure));
        }

        /// <summary>
        /// No manager is registered here; this provider contributes only the entries added below.
        /// </summary>
        void IMenuToolbarProvider.RegisterMenuToolbarManager(IMenuToolbarRegistry menuToolbarRegistry)
        {
        }

        void IMenuToolbarProvider.RegisterMenuToolbarEntries(IMenuToolbarRegistry menuToolbarRegistry)
        {
            {
                // Each location gets its own entry instance, and the brace blocks let both use the
                // same local names.
                MenuToolbarLocation location = new MenuToolbarLocation("context.channel", new[] { "start" });
                var entry = new RenameChannelMenuEntry();
                menuToolbarRegistry.AddEntry(location, entry);
            }

            {
                MenuToolbarLocation location = new MenuToolbarLocation("context.channelbar", new[] { "start" });
                var entry = new RenameChannelMenuEntry();
                menuToolbarRegistry.AddEntry(location, entry);
            }
        }
    }
}
