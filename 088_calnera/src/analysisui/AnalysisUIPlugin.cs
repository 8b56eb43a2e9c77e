/*
 * Plugin for the Analysis feature. The host calls its registration methods to add analysis
 * actions, the analysis and multi-run view panels, four preference pages, two menu managers and
 * three menu entries, one of them the disk space status bar entry. getExtensionObject returns the
 * plugin itself for any extension point id, so this one instance serves every provider interface
 * it implements. AnalysisViewPanelDescriptor creates the analysis view panel on demand.
 */
using calnera.analysisui.actions;
using calnera.analysisui.multiRunPanel;
using calnera.analysisui.preferences;
using calnera.analysisui.viewpanel;
using calnera.browser;
using calnera.browser.menus;
using calnera.browser.runtime;
using imagecore.license;
using System;

namespace calnera.analysisui
{
    [PluginFeature(PluginFeatures.Analysis)]
    public class AnalysisUIPlugin
    : IPlugin
    , IActionProvider
    , IViewPanelProvider
    , IPreferencePageProvider
    , IMenuToolbarProvider
    {
        #region public methods

        /// <summary>
        /// ShowAnalysisUIAction and AggregationWindowAction get a DocumentAvailableActionEnabler;
        /// the other actions are added without one.
        /// </summary>
        public virtual void registerActions(ActionManager actionManager)
        {
            // Analysis Window
            actionManager.addAction(new ShowAnalysisUIAction(), new DocumentAvailableActionEnabler());

            // ShowPreviewAction
            actionManager.addAction(new ShowAnalysisPreviewOperationAction());

            // AddAnalysisOperationAction
            actionManager.addAction(new AddAnalysisOperationAction());

            // Docker Control Panel
            actionManager.addAction(new OpenDockerManagerAction());

            // The license is checked once, at registration; the aggregation window action is added
            // only if the BatchAnalysis feature validates then.
            if (LicenseHelper.TryValidateFeature(PluginFeatures.BatchAnalysis))
            {
                // Show aggregation window
                actionManager.addAction(new AggregationWindowAction(), new DocumentAvailableActionEnabler());
            }
        }

        public virtual void registerViewPanels(ViewPanelRegistry registry)
        {
            registry.registerPanel(new AnalysisViewPanelDescriptor());
            registry.registerPanel(new MultiRunViewPanelDescriptor());
        }

        public virtual void registerPreferencePages(PreferencePageRegistry registry)
        {
            registry.registerPreferencePage(new AnalysisPreferencesPage());
            registry.registerPreferencePage(new OperationsPreferencePage());
            registry.registerPreferencePage(new AiModelPreferencePage());
            registry.registerPreferencePage(new CellposePreferencesPage());

            // The preference defaults are initialized after the pages are registered.
            AnalysisUIPreferences.Init();
        }

        /// <summary>
        /// Creates two menu managers by id so that entries can be added to them: the analysis panel
        /// context menu with an "importExport" group, and the pipeline context menu with no groups.
        /// </summary>
        public virtual void RegisterMenuToolbarManager(IMenuToolbarRegistry menuToolbarRegistry)
        {
            // Analysis View context menu

            MenuToolbarManager analysisContextMenu = new MenuToolbarManager("analysisPanel.contextMenu");
            analysisContextMenu.Add(new GroupMenuManager("importExport"));
            menuToolbarRegistry.RegisterMenuToolbarManager(analysisContextMenu);

            MenuToolbarManager contextAnalysisPipeline = new MenuToolbarManager("context.analysis.pipeline");
            menuToolbarRegistry.RegisterMenuToolbarManager(contextAnalysisPipeline);
        }

        public virtual void RegisterMenuToolbarEntries(IMenuToolbarRegistry menuToolbarRegistry)
        {
            // Each location pairs a menu id with a group path; the same variable is reused for the
            // next location.
            var loc = new MenuToolbarLocation("context.objects.dialog", new string[] { "features" });
            menuToolbarRegistry.AddEntry(loc, new AnalysisObjectMenuEntry());

            loc = new MenuToolbarLocation("context.objects.dialog", new string[] { "analysis" });
            menuToolbarRegistry.AddEntry(loc, new CustomImportMenuEntry());

            // AnalysisStatusbarEntry only adds its label when the menubar kind is Statusbar.
            loc = new MenuToolbarLocation("Status:Left");
            menuToolbarRegistry.AddEntry(loc, new AnalysisStatusbarEntry());
        }

        /// <summary>
        /// The id is ignored; the same plugin object is returned for every extension point.
        /// </summary>
        public virtual Object getExtensionObject(string extensionPointId)
        {
            return this;
        }
        #endregion
    }

    #region reg. extensions

    #region view panel

    /// <summary>
    /// View panel descriptor
    /// </summary>
    public class AnalysisViewPanelDescriptor : ViewPanelDescriptor
    {
        /// <summary>
        /// Id shared by everything that refers to the analysis view panel.
        /// </summary>
        public static readonly string VIEWPANEL_ID = "analysisui.viewpanel";

        public AnalysisViewPanelDescriptor()
        {
            Id = VIEWPANEL_ID;
            Name = "Analysis";
            WithUniqueContext = true;
        }

        /// <summary>
        /// Each call creates a new AnalysisViewPanel for the given viewer context.
        /// </summary>
        public override IViewPanel CreateViewPanel(ViewerContext viewerContext)
        {
            return new AnalysisViewPanel(viewerContext);
        }
    }

    #endregion

    #endregion
}
