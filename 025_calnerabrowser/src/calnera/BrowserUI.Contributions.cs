using System.Collections.Generic;
using System.Linq;
using calnera.browser;
using calnera.browser.menus;
using calnera.browser.runtime;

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

        /// <summary>The view panels the plug-ins contribute.</summary>
        public static ViewPanelRegistry ViewPanelRegistry { get; private set; } = new ViewPanelRegistry();

        static partial void InitContributionsPartial()
        {
            ActionManager actions = new ActionManager();
            ExtensionHelper.InitExtensions<IActionProvider>(ExtensionPoints.Actions, p => p.registerActions(actions));

            PaletteManager palettes = new PaletteManager();
            ExtensionHelper.InitExtensions<IPaletteProvider>(ExtensionPoints.Palettes, p => p.registerPalettes(palettes));

            ViewPanelRegistry viewPanels = new ViewPanelRegistry();
            ExtensionHelper.InitExtensions<IViewPanelProvider>(ExtensionPoints.ViewPanels, p => p.registerViewPanels(viewPanels));

            // Managers first, so entries of any plug-in find the managers of every other; the
            // actions go in before the plug-ins' own entries.
            MenuToolbarRegistry menus = new MenuToolbarRegistry();
            ExtensionHelper.InitExtensions<IMenuToolbarProvider>(ExtensionPoints.Menus, p => p.RegisterMenuToolbarManager(menus));
            AddActionEntries(menus, actions);
            ExtensionHelper.InitExtensions<IMenuToolbarProvider>(ExtensionPoints.Menus, p => p.RegisterMenuToolbarEntries(menus));

            ActionManager = actions;
            PaletteManager = palettes;
            ViewPanelRegistry = viewPanels;
            Menus = menus;
        }

        /// <summary>
        /// Adds each action under its menu bar path ("Menu/Group") to the main menu and under its
        /// tool bar path ("Toolbar:Group") to the main tool bar, sorted by sort label or label.
        /// </summary>
        private static void AddActionEntries(MenuToolbarRegistry menus, ActionManager actions)
        {
            IEnumerable<UIContributionInfo> sorted = actions.getAllActions()
                .OrderBy(a => a.sortLabel ?? a.label ?? a.id, System.StringComparer.OrdinalIgnoreCase);
            foreach (UIContributionInfo info in sorted)
            {
                ActionMenuToolbarEntry entry = new ActionMenuToolbarEntry(info, actions.getValidator(info), actions.getEnabler(info));
                if (!string.IsNullOrEmpty(info.menubarPath))
                    menus.AddEntry(new MenuToolbarLocation(MainMenuId, info.menubarPath.Split(new[] { '/' }, System.StringSplitOptions.RemoveEmptyEntries)), entry);
                if (!string.IsNullOrEmpty(info.toolbarPath))
                    menus.AddEntry(new MenuToolbarLocation(MainToolbarId, info.toolbarPath.Split(new[] { ':' }, System.StringSplitOptions.RemoveEmptyEntries)), entry);
            }
        }
    }
}
