/*
 * Contributes one action to the action manager: the group-by-feature action, with an enabler based
 * on whether a selection is available.
 */
using calnera.analysis.core;
using calnera.analysis.ui;
using calnera.analysisoperations.grouping;
using calnera.browser.runtime;
using calnera.objectstoreui.actions;
using calnera.browser;

namespace analysis.operations.ui
{
    [PluginFeature(PluginFeatureType.ActionProvider)]
    public class AnalysisOperationsUICSActions : IPlugin, IActionProvider
    {
        #region IPlugin implementation

        /// <summary>
        /// Returns this instance for any extension point id.
        /// </summary>
        public object getExtensionObject(string extensionPointId)
        {
            return this;
        }

        #endregion

        #region IActionProvider

        public void registerActions(ActionManager actionManager)
        {
            actionManager.addAction(new GroupByFeatureAction(), new SelectionAvailableActionEnabler());
        }

        #endregion
    }
}
