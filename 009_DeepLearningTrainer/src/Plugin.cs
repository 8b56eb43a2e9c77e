/*
 * Plugin entry point that hands itself back for every extension point. It registers the semantic
 * and instance trainer actions, enabled only for writable documents with object data, along with a
 * preference page, a view panel, and the types and document extension exposed to scripting. Both
 * menu and toolbar hooks are empty.
 */
#nullable enable

using calnera.browser;
using calnera.browser.menus;
using calnera.browser.runtime;
using calnera.ImageAbstraction;
using DeepLearningTrainer.actions;
using DeepLearningTrainer.data;
using DeepLearningTrainer.preferences;
using DeepLearningTrainer.scripting;
using System;
using calnera.objectstore.styles;

namespace DeepLearningTrainer
{
    [PluginFeature(PluginFeatures.ACTION | PluginFeatures.MENU_BUILDER | PluginFeatures.PREFERENCE_PAGE | PluginFeatures.VIEW_PANEL | PluginFeatures.COMPONENT_DATA_SUPPORT)]
    public class Plugin : IPlugin, IActionProvider, IMenuToolbarProvider, IViewPanelProvider, IPreferencePageProvider, TeltaTec.Scripting.IScriptingPlugin
    {
        public object getExtensionObject(string extensionPointId)
        {
            return this;
        }

        public void registerActions(ActionManager actionManager)
        {
            // Both trainer actions share one enabler instance.
            UIContributionEnabler enabler = new WritableDocumentAndDataAvailableActionEnabler(Modifications.Objects);
            actionManager.addAction(new OpenSemanticTrainerAction(), enabler);
            actionManager.addAction(new OpenInstanceTrainerAction(), enabler);
        }

        public void registerPreferencePages(PreferencePageRegistry registry)
        {
            registry.registerPreferencePage(new DLPreferencePage());
        }

        public void RegisterMenuToolbarEntries(IMenuToolbarRegistry menuToolbarRegistry)
        {
        }

        public void RegisterMenuToolbarManager(IMenuToolbarRegistry menuToolbarRegistry)
        {
        }

        public void registerViewPanels(ViewPanelRegistry registry)
        {
            registry.registerPanel(new FormsViewPanelDescriptor());

            // Ensure options are created on startup
            DLTrainerPreferences.NumOfSteps = DLTrainerPreferences.NumOfSteps;
            DLTrainerPreferences.PreferredTileSize = DLTrainerPreferences.PreferredTileSize;
            DLTrainerPreferences.BatchSize = DLTrainerPreferences.BatchSize;
            DLTrainerPreferences.LearningRate = DLTrainerPreferences.LearningRate;
            DLTrainerPreferences.SamplingCoverageThreshold = DLTrainerPreferences.SamplingCoverageThreshold;
            DLTrainerPreferences.UseSimpleSamplingMethod = DLTrainerPreferences.UseSimpleSamplingMethod;
            DLTrainerPreferences.ShowSampledRegions = DLTrainerPreferences.ShowSampledRegions;
        }

        /// <summary>
        /// These types make up the scripting module, and PyTraining is its wrapper.
        /// </summary>
        public Type[] GetScriptingTypes()
        {
            return new Type[]
            {
                typeof(AssemblyDescriptorForScripting_calnera_deep_learning),
                typeof(PyModule_calnera_deep_learning),
                // Wrappers:
                typeof(PyTraining),
            };
        }

        public Type[] GetScriptingExtensions()
        {
            return new Type[]
            {
                typeof(DocumentExtension)
            };
        }
    }
}
