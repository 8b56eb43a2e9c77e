/*
 * Registers the object store's user interface with the host: context-menu entries, menu managers,
 * actions with their enablers, feature editors and viewers, a settings palette and 2D editing
 * tools. The ContextMenuHelper extension methods put every entry under one fixed context-menu
 * location, grouped by category. The host calls each provider method, and getExtensionObject
 * returns the plugin itself for any extension point.
 */
using calnera.browser;
using calnera.browser.commands;
using calnera.browser.menus;
using calnera.browser.runtime;
using calnera.ImageAbstraction;
using calnera.objectstore.features;
using calnera.objectstore.figures;
using calnera.objectstore.regionmask;
using calnera.objectstoreui;
using calnera.objectstoreui.actions;
using calnera.objectstoreui.featureeditors;
using calnera.objectstoreui.menus;
using calnera.objectstoreui.palette;
using calnera.objectstoreui.tools;

namespace calnera.objectstoreui
{
    internal static class ContextMenuHelper
    {
        /// <summary>
        /// Adds every contribution to the same category. They all share one enabler and one
        /// validator, which defaults to null.
        /// </summary>
        public static void Add(
            this IMenuToolbarRegistry registry, 
            UIContributionInfo[] contributions,
            string category, 
            UIContributionEnabler enabler, 
            UIContributionValidator validator = null)
        {
            // Every entry goes to the "context.objects.dialog" location. The category string only
            // picks the group inside it.
            var location = new MenuToolbarLocation("context.objects.dialog", category);
            foreach (var contribution in contributions)
            {
                registry.AddEntry(location, new ActionMenuToolbarEntry(contribution, validator, enabler));
            }
        }

        public static void Add(
            this IMenuToolbarRegistry registry,
            UIContributionInfo contribution,
            string category,
            UIContributionEnabler enabler,
            UIContributionValidator validator = null)
        {
            var location = new MenuToolbarLocation("context.objects.dialog", category);
            registry.AddEntry(location, new ActionMenuToolbarEntry(contribution, validator, enabler));
        }
    }

    [PluginFeature(20)]
    public class ObjectStoreUIPlugin : IPlugin, IActionProvider, IPaletteProvider, IMenuToolbarProvider, IToolProvider, IFeatureEditorProvider, IPreferencePageProvider
    {
        public object getExtensionObject(string extensionPointId)
        {
            return this;
        }

        /// <summary>
        /// Each line assigns a property its own current value, so no setting changes.
        /// </summary>
        public virtual void registerPreferencePages(PreferencePageRegistry registry)
        {
            //Really this is just here to make sure the types are not trimmed away
            RegionMaskInterpolator.MaximumDilation = RegionMaskInterpolator.MaximumDilation;
            ObjectFigureFactory.TraceResolution = ObjectFigureFactory.TraceResolution;
            ObjectFigureFactory.TraceStepSize = ObjectFigureFactory.TraceStepSize;

            ObjectFigureFactory.UseSelectionShadow = ObjectFigureFactory.UseSelectionShadow;

            preferences.ObjectPreferences.ShowExperimentalFeatures = preferences.ObjectPreferences.ShowExperimentalFeatures;
            preferences.ObjectPreferences.ShowComparisonBarchart = preferences.ObjectPreferences.ShowComparisonBarchart;
        }

        public void RegisterMenuToolbarEntries(IMenuToolbarRegistry menuToolbarRegistry)
        {
            // One enabler instance is shared by every selection-dependent entry in the groups
            // below.
            var enabler = new SelectionAvailableActionEnabler();
            var actions = new UIContributionInfo[]
            {
                new RenameObjectsAction(),
                new DeleteObjectsAction(),
            };
            menuToolbarRegistry.Add(actions, "edit", enabler, null);

            // Merge gets its own enabler instead of the shared selection enabler.
            menuToolbarRegistry.Add(new MergeObjectsAction(), "edit", new MergeObjectsEnabler());

            actions = new UIContributionInfo[]
            {
                new CreateCompartmentAction(),
                new GroupObjectsAction(),
                new GroupByFeatureAction(),
                new AddToGroupAction(),
                new RemoveFromGroupAction(),
            };
            menuToolbarRegistry.Add(actions, "groups", enabler);
            // The group-feature entry is given a null enabler, unlike the other entries in the
            // same category.
            menuToolbarRegistry.Add(new CreateGroupFeatureAction(), "groups", null);

            // Two transfer entries are added, one for each flag value. Each is paired with a
            // validator built with the same flag.
            menuToolbarRegistry.Add(new TransferObjectsAction(true), "analysis", enabler, new TransferObjectsValidator(true));
            menuToolbarRegistry.Add(new TransferObjectsAction(false), "analysis", enabler, new TransferObjectsValidator(false));

            actions = new UIContributionInfo[]
            {
                new AddObjectTagAction(),
                new RemoveObjectTagAction(),
            };
            menuToolbarRegistry.Add(actions, "tags", enabler);
        }

        public void RegisterMenuToolbarManager(IMenuToolbarRegistry menuToolbarRegistry)
        {
            // Besides the context-menu manager, a second manager for "objectDialog.importExport"
            // is registered. It holds two named groups, each created with false.
            menuToolbarRegistry.RegisterMenuToolbarManager(new ContextMenuManager());
            var manager = new MenuToolbarManager("objectDialog.importExport");

            // ... and allow hooking stuff in ...

            manager.Add(new GroupMenuManager("importExportGeneral", false));
            manager.Add(new GroupMenuManager("importExportSpecial", false));

            menuToolbarRegistry.RegisterMenuToolbarManager(manager);
        }

        void IActionProvider.registerActions(ActionManager actionManager)
        {
            // Two enabler instances are shared across the actions below. Actions given null are
            // registered without an enabler.
            var documentAvailableEnabler = new DocumentAvailableActionEnabler();
            var selectionAvailableEnabler = new SelectionAvailableActionEnabler();
            actionManager.addAction(new ShowDialogAction(), documentAvailableEnabler);
            actionManager.addAction(new CustomFeaturesAction(), null);
            actionManager.addAction(new JumpToObjectAction(), null);
            actionManager.addAction(new ScrollDialogToObjectAction(), null);
            actionManager.addAction(new CreateGroupFeatureAction(), null);
            actionManager.addAction(new CreateCountFeatureAction(), null);
            actionManager.addAction(new RenameObjectsAction(), selectionAvailableEnabler);
            actionManager.addAction(new EditRegionAction(), new EditRegionActionEnabler());
            actionManager.addAction(new AdvancedObjectModificationAction(), selectionAvailableEnabler);
            actionManager.addAction(new DeleteObjectsAction(), selectionAvailableEnabler);
            actionManager.addAction(new DeleteAllObjectsAction(), new WritableObjectsActionEnabler());
            actionManager.addAction(new AddObjectTagAction(), selectionAvailableEnabler);
            actionManager.addAction(new RemoveObjectTagAction(), selectionAvailableEnabler);
            actionManager.addAction(new GroupObjectsAction(), selectionAvailableEnabler);
            actionManager.addAction(new AddToGroupAction(), selectionAvailableEnabler);
            actionManager.addAction(new RemoveFromGroupAction(), selectionAvailableEnabler);
            actionManager.addAction(new CreateCompartmentAction(), selectionAvailableEnabler);
            actionManager.addAction(new MergeObjectsAction(), new MergeObjectsEnabler());
            actionManager.addAction(new CopyMoveDialogAction(), selectionAvailableEnabler);
            actionManager.addAction(new CloneDialogAction(), selectionAvailableEnabler);
            actionManager.addAction(new ImportObjectsAction(), documentAvailableEnabler);
            actionManager.addAction(new ExportObjectsAction(), documentAvailableEnabler);
            actionManager.addAction(new ShowFeaturesAction(), null);
            actionManager.addAction(new ResetLegendAction(), new ResetLegendActionEnabler());
        }

        void IFeatureEditorProvider.RegisterFeatureEditors(IFeatureEditorRegistry registry)
        {
            // The local function only accepts types that are both editor and viewer, and registers
            // the same instance in both roles.
            void AddFeatureEditorAndViewer<T>(T editor) where T : IFeatureEditor, IFeatureViewer
            {
                registry.AddFeatureEditor(editor);
                registry.AddFeatureViewer(editor);
            }
            AddFeatureEditorAndViewer(ChannelFeatureEditor.Instance);
            AddFeatureEditorAndViewer(ComputeFeatureEditor.Instance);
            AddFeatureEditorAndViewer(GroupStatisticsFeatureEditor.Instance);
            AddFeatureEditorAndViewer(IsFrameTouchedFeatureEditor.Instance);
            // The math editor can edit only when its feature toggle is enabled, but it is always
            // registered as a viewer.
            if (FeatureToggleServiceExtensions.IsEnabled<MathFeatureToggleDefinition>(Browser.GetApplicationService<IFeatureToggleService>()))
            {
                registry.AddFeatureEditor(MathFeatureEditor.Instance);
            }
            registry.AddFeatureViewer(MathFeatureEditor.Instance);
            AddFeatureEditorAndViewer(ObjCountFeatureEditor.Instance);
            AddFeatureEditorAndViewer(Symmetry2DFeatureEditor.Instance);
            AddFeatureEditorAndViewer(TagFeatureEditor.Instance);
            AddFeatureEditorAndViewer(Texture2DFeatureEditor.Instance);

            // simply display values
            registry.AddFeatureViewer(StoredFeatureEditor.Instance);
            registry.AddFeatureViewer(PersistentFeatureEditor.Instance);
        }

        void IPaletteProvider.registerPalettes(PaletteManager paletteManager)
        {
            // The object settings panel is the only palette this plugin registers.
            paletteManager.RegisterPanel(new ObjectSettingsPanelDescriptor());
        }

        void IToolProvider.registerTools(ToolManager toolManager)
        {
            // The validator limits the tools to the 2D stack viewer. The enabler ties them to
            // writable objects. The magic wand gets its own validator instance with the same
            // viewer id.
            var vt = new ViewerTypeUIContributionValidator("stackviewmodule.viewer.2D");
            var wo = new WritableObjectsActionEnabler();
            toolManager.addTool(new DropObjectToolInfo(), vt, wo);
            toolManager.addTool(new DrawToolInfo(), vt, wo);
            toolManager.addTool(new MoveToolInfo(),vt, wo);
            toolManager.addTool(new MagicWandToolInfo(), new ViewerTypeUIContributionValidator("stackviewmodule.viewer.2D"), wo);
        }


    }
}
