/*
 * Registers the batch analysis action under the BatchAnalysis plugin feature. getExtensionObject
 * returns the plugin itself for any extension point id, so the host finds the action provider
 * through it.
 */
using calnera.analysisui.actions;
using calnera.browser;
using calnera.browser.runtime;
using System;

namespace calnera.analysisui
{
    [PluginFeature(PluginFeatures.BatchAnalysis)]
    public class BatchAnalysisPlugin
        : IPlugin
        , IActionProvider
    {
        #region IActionProvider impl

        public virtual void registerActions(ActionManager actionManager)
        {
            #region Batch Analysis

            actionManager.addAction(new BatchAnalysisActionEx());

            #endregion            
        }

        #endregion

        public virtual Object getExtensionObject(string extensionPointId)
        {
            return this;
        }
    }
}
