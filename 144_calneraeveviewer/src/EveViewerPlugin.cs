/*
 * Entry point that adds the EVE viewer's actions, tools, palettes, preference pages, viewer
 * factory, menu entries and scripting types to the host registries. Every interface except the
 * scripting methods is implemented explicitly. The extension lookup returns this same object for
 * any extension point, so a single instance serves all roles. Many actions and tools are tied to
 * the viewer type through EveViewerFactory.ID, and one group is added only when the Vision4dPro
 * license feature validates.
 */
using calnera.browser;
using calnera.browser.menus;
using calnera.browser.runtime;
using calnera.eveviewer.actions;
using calnera.eveviewer.Palettes;
using calnera.eveviewer.preferences;
using calnera.eveviewer.scripting;
using calnera.eveviewer.scripting.enums;
using calnera.eveviewer.tools;
using calnera.eveviewer.viewer;
using imagecore.license;
using TeltaTec.Scripting;
using System;

namespace calnera.eveviewer
{
    [PluginFeature(PluginFeatures.Image)]
    public class EveViewerPlugin : IPlugin, IActionProvider, IMenuToolbarProvider, IPaletteProvider, IPreferencePageProvider, IViewerProvider, IToolProvider, IScriptingPlugin
    {
        public const string PluginID = "calnera.vision4d.plugin.eveviewer";

        /// <summary>
        /// The extensionPointId is ignored; whatever extension point asks, this plugin instance is
        /// returned.
        /// </summary>
        object IPlugin.getExtensionObject(string extensionPointId) => this;

        void IActionProvider.registerActions(ActionManager actionManager)
        {
            // One validator and one enabler instance are shared by every action below that takes
            // them, and the validator is given only the EVE viewer factory ID.
            ViewerTypeUIContributionValidator viewerTypeValidator = new (new[] { EveViewerFactory.ID });
            DataAvailableActionEnabler dataAvailableActionEnabler = new ();

            // TOOLBAR ACTIONS - START //

            // Camera Handling
            actionManager.addAction(new ToggleBookmarksAction(), dataAvailableActionEnabler, viewerTypeValidator);
            actionManager.addAction(new AddNewBookmarkAction(), dataAvailableActionEnabler, viewerTypeValidator);
            // The camera actions pass only a validator through the named argument, so they get no
            // enabler.
            actionManager.addAction(new CameraActionHome(), validator: viewerTypeValidator);
            actionManager.addAction(new CameraActionFront(), validator: viewerTypeValidator);
            actionManager.addAction(new CameraActionTop(), validator: viewerTypeValidator);
            actionManager.addAction(new CameraActionLeft(), validator: viewerTypeValidator);
            actionManager.addAction(new CameraActionRecenter(), validator: viewerTypeValidator);

            // This action is registered with neither an enabler nor a validator, unlike the
            // toolbar actions around it.
            actionManager.addAction(new VoxelCacheInfoAction());

            // Toggle Legend
            actionManager.addAction(new ToggleLegendAction(), new ToggleLegendActionEnabler(), viewerTypeValidator);

            // Toggle Clipping Handles
            actionManager.addAction(new ToggleClippingHandlesAction(), new ToggleClippingHandlesActionEnabler(), viewerTypeValidator);

            // Storyboard
            actionManager.addAction(new HighResolutionImageAction(), dataAvailableActionEnabler, viewerTypeValidator);
            actionManager.addAction(new HighResolutionImageHeadlessAction(), dataAvailableActionEnabler, viewerTypeValidator);
            actionManager.addAction(new ToggleStoryboardAction(), dataAvailableActionEnabler, viewerTypeValidator);
            actionManager.addAction(new CopyStoryboardQuaternionsAction());
            // The storyboard actions are registered by their own list, but they receive the same
            // viewer validator.
            storyboard.StoryboardActionList.RegisterActions(actionManager, viewerTypeValidator);

            // TOOLBAR ACTIONS - End //

            /////////////////////////////////////////////////////////////////

            // APPLICATION ACTIONS - START //

            // Screenshot
            actionManager.addAction(new ScreenshotScriptingAction());
            // APPLICATION ACTIONS - END //

            if (LicenseHelper.TryValidateFeature(LicenseFeature.Vision4dPro))
            {
                // This block is registered only if the license check succeeds while actions are
                // being registered; if it fails, none of these actions is added.
                actionManager.addAction(new ExtractIsosurfaceAction(), dataAvailableActionEnabler, viewerTypeValidator);
                actionManager.addAction(new ImportMeshesAction(), dataAvailableActionEnabler);
                // Export, convert and copy each use a fresh selection-based enabler instance.
                // Import, export and convert carry no viewer validator.
                actionManager.addAction(new ExportMeshesAction(), new SelectionAvailableActionEnabler());
                actionManager.addAction(new TransformMeshAction(), new SurfaceSelectionAvailableActionEnabler(), viewerTypeValidator);
                actionManager.addAction(new ConvertMeshAction(), new ConvertToObjectSelectionAvailableActionEnabler());
                actionManager.addAction(new PurgeSurfaceCacheAction(), validator: viewerTypeValidator);
                actionManager.addAction(new CopySurfaceAction(), new SelectionAvailableActionEnabler(), viewerTypeValidator);
                actionManager.addAction(new PasteSurfaceAction(), validator: viewerTypeValidator);
                actionManager.addAction(new JumpToObjectAction(), validator: viewerTypeValidator);
            }
        }

        void IPaletteProvider.registerPalettes(PaletteManager paletteManager)
        {
            paletteManager.RegisterPanel(new RenderSettingsPanelDescriptor());
            paletteManager.RegisterPanel(new EveSettingsPanelDescriptor());
            paletteManager.RegisterPanel(new ClippingPanelDescriptor());
        }

        void IViewerProvider.registerViewerFactories(ViewerFactoryRegistry registry)
        {
            // This is a single factory registration, and its ID is the one the viewer-type
            // validators above reference.
            registry.registerViewerFactory(new EveViewerFactory());
        }

        void IPreferencePageProvider.registerPreferencePages(PreferencePageRegistry registry)
        {
            registry.registerPreferencePage(new EveGeneralPreferencesPage());
            registry.registerPreferencePage(new EveDataSettingsPreferencesPage());
            registry.registerPreferencePage(new EveRenderSettingsPreferencesPage());
        }

        void IMenuToolbarProvider.RegisterMenuToolbarEntries(IMenuToolbarRegistry menuToolbarRegistry)
        {
            // The status bar entry goes to the left status area. The three menu groups are placed
            // under Actions, before View, in the order Palettes, Interaction, Camera.
            MenuToolbarLocation location = new ("Status:Left");
            menuToolbarRegistry.AddEntry(location, new EveStatusbarEntry());

            location = new MenuToolbarLocation($"Actions", Placements.Before, "View");
            menuToolbarRegistry.AddEntry(location, new GroupMenuManager("Palettes"));
            menuToolbarRegistry.AddEntry(location, new GroupMenuManager("Interaction"));
            menuToolbarRegistry.AddEntry(location, new GroupMenuManager("Camera"));
        }
        void IMenuToolbarProvider.RegisterMenuToolbarManager(IMenuToolbarRegistry menuToolbarRegistry)
        {
            // nothing to register here
        }

        void IToolProvider.registerTools(ToolManager toolManager)
        {
            // The validator is set up the same way as for actions, but built separately here.
            ViewerTypeUIContributionValidator viewerTypeValidator = new ViewerTypeUIContributionValidator(new[] { EveViewerFactory.ID });

            toolManager.addTool(new SelectionInteractorTool(), viewerTypeValidator);
            toolManager.addTool(new ZoomInteractorTool(), viewerTypeValidator);
            toolManager.addTool(new PanningInteractorTool(), viewerTypeValidator);
            toolManager.addTool(new RotationInteractorTool(), viewerTypeValidator);

            // The flythrough tool, and in the next block the annotation split, magic wand and
            // drop-object tools, are added only when the Vision4dPro feature validates.
            if (LicenseHelper.TryValidateFeature(LicenseFeature.Vision4dPro))
            {
                toolManager.addTool(new FlythroughInteractorTool(),viewerTypeValidator);
            }

            if (global::imagecore.license.LicenseHelper.TryValidateFeature(LicenseFeature.Vision4dPro))
            {
                toolManager.addTool(new AnnotationSplitTool(), viewerTypeValidator);
                toolManager.addTool(new MagicWandTool(), viewerTypeValidator);
                toolManager.addTool(new DropObject3DTool(true), viewerTypeValidator);
            }
        }

        public Type[] GetScriptingTypes()
        {
            // A new array of nine types is returned on every call.
            return new [] {
                typeof(CalneraAssemblyDescriptor),
                typeof(PyCamera),
                typeof(PyClippingPlane),
                typeof(PyMovieExportSettings),
                typeof(PyOpacityCurve),
                typeof(PyStoryboard),
                typeof(PyViewer4D),
                typeof(PyExportProfile),
                typeof(PyVideoFormat),
            };
        }

        public Type[] GetScriptingExtensions()
        {
            // There are no scripting extensions; this is an empty collection expression, never
            // null.
            return [];
        }
    }
}
