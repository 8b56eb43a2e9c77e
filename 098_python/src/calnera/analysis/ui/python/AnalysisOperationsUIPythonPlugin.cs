/*
 * Registers a settings control for Python scripting operations with the analysis UI. The plugin
 * returns itself for every extension point id and, when asked to register, gives the registry one
 * descriptor. The descriptor claims only operations that implement IPythonScriptingOperation. For
 * those it builds a PythonOperationControl tied to a new PythonScriptingViewModel, and for any
 * other operation it returns null.
 */
using calnera.analysis.core;
using calnera.analysis.operations.python;
using calnera.analysis.ui.python.Properties;
using calnera.analysis.ui.wpf.deprecated;
using calnera.browser.runtime;
// using calnera.vision.ui.controls; (no such namespace; nothing of it is used here)
using System.Windows.Forms;

namespace calnera.analysis.ui.python
{
    [PluginFeature(AnalyzerOperationTypes.VoxelOperation)]
    public class AnalysisOperationsUIPythonPlugin : IPlugin, IAnalysisUIExtension
    {
        #region IPlugin Members
        /// <summary>
        /// The extension point id is ignored, so this same object serves as both the IPlugin and
        /// the IAnalysisUIExtension.
        /// </summary>
        object IPlugin.getExtensionObject(string extensionPointId)
        {
            return this;
        }
        #endregion

        #region IAnalysisUIExtension Members
        public void RegisterAnalysisUIExtension(AnalysisUIRegistry registry)
        {
            registry.registerOperationSettings(new PythonScriptingControlDescriptor());
        }
        #endregion
    }

    class PythonScriptingControlDescriptor : IOperationSettingsDescriptor
    {
        public Control CreateSettingsControl(Experiment experiment, Operation operation)
        {
            if (operation is IPythonScriptingOperation)
            {
                PythonOperationControl control = new PythonOperationControl(operation, experiment);
                // The control's menu handlers cast its view model to PythonScriptingViewModel,
                // which is the type passed here.
                control.SetOperation(experiment, operation, new PythonScriptingViewModel(experiment, operation));

                return control;
            }

            return null;
        }

        public bool SupportsOperation(OperationAdapter operationAdapter)
        {
            return operationAdapter.Operation is IPythonScriptingOperation;
        }
    }
}
