/*
 * Plugin that contributes the convert-to-segment and split trace actions, each enabled by a
 * selection, both as edit entries in the objects dialog context menu and to the action manager. It
 * also offers the trace tool in two viewer types for writable objects. It returns itself for any
 * extension point id, serving as every provider interface it implements.
 */
using calnera.browser;
using calnera.browser.menus;
using calnera.browser.runtime;
using calnera.objectstoreui.traces.actions;
using calnera.objectstoreui.traces.tools;

namespace calnera.objectstoreui.traces
{
    [PluginFeature(20)]
    [PluginFeature(42)]
    class TracesPlugin : IPlugin, IActionProvider, IToolProvider, IMenuToolbarProvider
    {
        object IPlugin.getExtensionObject(string extensionPointId)
        {
            return this;
        }

        /// <summary>
        /// Registers no menu or toolbar manager of its own.
        /// </summary>
        void IMenuToolbarProvider.RegisterMenuToolbarManager(IMenuToolbarRegistry menuToolbarRegistry)
        {
        }

        void IMenuToolbarProvider.RegisterMenuToolbarEntries(IMenuToolbarRegistry menuToolbarRegistry)
        {
            // A fresh enabler per registration; the action manager registration below builds its
            // own.
            var enabler = new SelectionAvailableActionEnabler();

            AddEntry(menuToolbarRegistry, new ConvertTracesToSegmentAction(), "edit", enabler, null);
            AddEntry(menuToolbarRegistry, new SplitTracesAction(), "edit", enabler, null);
        }

        void IActionProvider.registerActions(ActionManager actionManager)
        {
            var enabler = new SelectionAvailableActionEnabler();

            actionManager.addAction(new ConvertTracesToSegmentAction(), enabler);
            actionManager.addAction(new SplitTracesAction(), enabler);
        }

        void IToolProvider.registerTools(ToolManager toolManager)
        {
            // Offers the tool only in the two viewer ids listed.
            var validator = new ViewerTypeUIContributionValidator(new[] { "stackviewmodule.viewer.2D", "eveviewerplugin.viewer.eve" });
            // Enables the tool only when the objects are writable.
            var enabler = new WritableObjectsActionEnabler();

            toolManager.addTool(new TraceToolInfo(), validator, enabler);

            // Make sure the preferences are initialized
            preferences.TracePreferences.SimplifyPixelSizeAware = preferences.TracePreferences.SimplifyPixelSizeAware;
            preferences.TracePreferences.SimplificationThresholdInPixels = preferences.TracePreferences.SimplificationThresholdInPixels;
        }

        private void Add(IMenuToolbarRegistry registry, UIContributionInfo[] contributions, string category, UIContributionEnabler enabler, UIContributionValidator validator = null)
        {
            var location = new MenuToolbarLocation("context.objects.dialog", new[] { category });

            foreach (var contribution in contributions)
            {
                registry.AddEntry(location, new ActionMenuToolbarEntry(contribution, validator, enabler));
            }
        }

        /// <summary>
        /// Places one entry under the given category of the objects dialog context menu; a null
        /// validator is passed through unchanged.
        /// </summary>
        private void AddEntry(IMenuToolbarRegistry registry, UIContributionInfo contribution, string category, UIContributionEnabler enabler, UIContributionValidator validator = null)
        {
            var location = new MenuToolbarLocation("context.objects.dialog", new[] { category });

            registry.AddEntry(location, new ActionMenuToolbarEntry(contribution, validator, enabler));
        }
    }
}
