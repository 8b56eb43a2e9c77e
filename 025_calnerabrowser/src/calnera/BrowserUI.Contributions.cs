using System.Collections.Generic;
using System.Linq;
using calnera.browser;
using calnera.browser.menus;
using calnera.browser.runtime;
using Microsoft.Extensions.Logging;

namespace calnera
{
    public static partial class BrowserUI
    {
        /// <summary>Id of the main window's menu bar manager.</summary>
        public const string MainMenuId = "mainmenu";

        /// <summary>Id of the main window's tool bar manager.</summary>
        public const string MainToolbarId = "maintoolbar";

        /// <summary>The actions the plug-ins contribute.</summary>
        public static ActionManager ActionManager { get; private set; } = new ActionManager();

        /// <summary>The menu and tool bar managers and their entries.</summary>
        public static IMenuToolbarRegistry Menus { get; private set; } = new MenuToolbarRegistry();

        /// <summary>The palettes the plug-ins contribute.</summary>
        public static PaletteManager PaletteManager { get; private set; } = new PaletteManager();

        /// <summary>The viewer tools the plug-ins contribute.</summary>
        public static ToolManager ToolManager { get; private set; } = new ToolManager();

        /// <summary>The exporters the plug-ins contribute.</summary>
        public static ExporterRegistry ExporterRegistry { get; private set; } = new ExporterRegistry();

        /// <summary>The viewer types the plug-ins contribute.</summary>
        public static calnera.browser.ui.UIExtensionRegistry ExtensionRegistry { get; } = new calnera.browser.ui.UIExtensionRegistry();

        /// <summary>The keys bound to the actions.</summary>
        public static calnera.browser.ui.keys.KeyBindingService BindingService { get; } = new calnera.browser.ui.keys.KeyBindingService();

        /// <summary>The view panels the plug-ins contribute.</summary>
        public static ViewPanelRegistry ViewPanelRegistry { get; private set; } = new ViewPanelRegistry();

        static partial void InitContributionsPartial()
        {
            ActionManager actions = new ActionManager();
            ExtensionHelper.InitExtensions<IActionProvider>(ExtensionPoints.Actions, p => p.registerActions(actions));

            PaletteManager palettes = new PaletteManager();
            ExtensionHelper.InitExtensions<IPaletteProvider>(ExtensionPoints.Palettes, p => p.registerPalettes(palettes));
            palettes.RegisterPanel(new SnapshotManagerPanelDescriptor()); // the host's own palette (123)

            ToolManager tools = new ToolManager();
            ExtensionHelper.InitExtensions<IToolProvider>(ExtensionPoints.Tools, p => p.registerTools(tools));

            ExporterRegistry exporters = new ExporterRegistry();
            ExtensionHelper.InitExtensions<IExporterProvider>(ExtensionPoints.Exporters, p => p.registerExporter(exporters));
            AddExportersWithoutProvider(exporters);

            ExtensionHelper.InitExtensions<IViewerProvider>(ExtensionPoints.Viewers, p => p.registerViewerFactories(ViewerManager.ViewerFactoryRegistry));

            ViewPanelRegistry viewPanels = new ViewPanelRegistry();
            ExtensionHelper.InitExtensions<IViewPanelProvider>(ExtensionPoints.ViewPanels, p => p.registerViewPanels(viewPanels));

            // Managers first, so entries of any plug-in find the managers of every other; the
            // actions go in before the plug-ins' own entries.
            MenuToolbarRegistry menus = new MenuToolbarRegistry();
            ExtensionHelper.InitExtensions<IMenuToolbarProvider>(ExtensionPoints.Menus, p => p.RegisterMenuToolbarManager(menus));
            AddActionEntries(menus, actions.getAllActions().Select(a => new ActionMenuToolbarEntry(a, actions.getValidator(a), actions.getEnabler(a))));
            AddActionEntries(menus, tools.getAllTools().Select(t => new ActionMenuToolbarEntry(t, tools.getValidator(t), tools.getEnabler(t))));
            ExtensionHelper.InitExtensions<IMenuToolbarProvider>(ExtensionPoints.Menus, p => p.RegisterMenuToolbarEntries(menus));

            ActionManager = actions;
            PaletteManager = palettes;
            ToolManager = tools;
            ExporterRegistry = exporters;
            ViewPanelRegistry = viewPanels;
            Menus = menus;
        }

        /// <summary>
        /// Exporters no provider registers are found by their class in the plug-in assemblies:
        /// one instance of each concrete exporter class with a parameterless constructor whose
        /// type is not registered yet.
        /// </summary>
        private static void AddExportersWithoutProvider(ExporterRegistry exporters)
        {
            if (!(Browser.ExtensionRegistry is ExtensionRegistry registry))
                return;
            HashSet<System.Type> registered = new HashSet<System.Type>(exporters.getExporters().Select(e => e.GetType()));
            foreach (System.Type type in registry.PluginTypes(typeof(Exporter)).Where(t => !registered.Contains(t)))
            {
                try
                {
                    exporters.registerExporter((Exporter)System.Activator.CreateInstance(type, true));
                }
                catch (System.Exception ex)
                {
                    Log.Error("Could not create exporter " + type.FullName, ex);
                }
            }
        }

        /// <summary>
        /// Adds each action under its menu bar path ("Menu/Group") to the main menu and under its
        /// tool bar path ("Toolbar:Group") to the main tool bar, sorted by sort label or label.
        /// </summary>
        private static void AddActionEntries(MenuToolbarRegistry menus, IEnumerable<ActionMenuToolbarEntry> entries)
        {
            IEnumerable<ActionMenuToolbarEntry> sorted = entries
                .OrderBy(e => e.Info.sortLabel ?? e.Info.label ?? e.Info.id, System.StringComparer.OrdinalIgnoreCase);
            foreach (ActionMenuToolbarEntry entry in sorted)
            {
                UIContributionInfo info = entry.Info;
                if (!string.IsNullOrEmpty(info.menubarPath))
                    menus.AddEntry(new MenuToolbarLocation(MainMenuId, info.menubarPath.Split(new[] { '/' }, System.StringSplitOptions.RemoveEmptyEntries)), entry);
                if (!string.IsNullOrEmpty(info.toolbarPath))
                    menus.AddEntry(new MenuToolbarLocation(MainToolbarId, info.toolbarPath.Split(new[] { ':' }, System.StringSplitOptions.RemoveEmptyEntries)), entry);
            }
        }
    }
}
