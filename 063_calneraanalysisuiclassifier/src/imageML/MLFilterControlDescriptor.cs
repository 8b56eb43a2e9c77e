/*
 * Supplies the settings panel for the scikit filter descriptor. A caller checks the descriptor id
 * first, then asks for an MLFilterControl tied to the experiment, the operation, and a serializer
 * adapter bound to a training-panel action id.
 */
using calnera.analysis.classifier;
using calnera.analysis.classifier.operation.scikit;
using calnera.analysis.core;
using calnera.machinelearning.core;
using System.Windows.Forms;

namespace calnera.analysis.ui.classifier.imageML
{
    class MLFilterControlDescriptor : OperationSettingsDescriptor
    {
        public override Control CreateSettingsControl(Experiment experiment, Operation operation)
        {
            var actionId = "machinelearning.actions.ShowTrainigPanel";
            var adapter =
                new IUIAdapter<ISerializer>(new MachineLearningSerializer(), actionId);

            // Any other operation type gives null instead of a control, so callers must handle
            // that.
            if (operation is ClassifierFilterOperation op)
            {
                var settingsControl = new MLFilterControl();
                settingsControl.SetOperation(experiment, op, adapter);
                return settingsControl;
            }
            return null;            
        }

        public override bool SupportsOperation(string descriptorId)
        {
            return descriptorId == "calnera.analysis.filter.Scikit";
        }
    }
}
