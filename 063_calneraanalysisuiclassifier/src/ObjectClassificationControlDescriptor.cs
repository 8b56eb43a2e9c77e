/*
 * Provides the settings control for object classification operations. SupportsOperation accepts
 * exactly one descriptor id. CreateSettingsControl wraps an ObjectClassificationSerializer and a
 * fixed action identifier in an adapter, then passes that adapter and the operation to a new
 * ObjectClassificationControl.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;
using calnera.analysis.classifier;
using calnera.analysis.core;
// using calnera.analysis.machinelearning.classifiers;
using calnera.analysis.ui.classifier.Properties;
using calnera.analysis.ui.settings;
using calnera.machinelearning.core;
using calnera.machinelearning.core.oc;
// using calnera.ui.common.controls;
using BrowserControls;
// using calnera.analysis.machinelearning.deprecated.oc;

namespace calnera.analysis.ui.classifier
{
    class ObjectClassificationControlDescriptor : OperationSettingsDescriptor
    {
        public override Control CreateSettingsControl(Experiment experiment, Operation operation)
        {
            string analysisRegistryIdentifier = "ml.oc.actions.ShowTrainingPanel";

            var uiAdapter 
                = new IUIAdapter<ISerializer>(new ObjectClassificationSerializer(), analysisRegistryIdentifier);

            // Only an ObjectClassificationOperation gets a control. Any other operation type, or a
            // null operation, falls through to the null return, so callers must handle null.
            var descriptorOperation = operation as ObjectClassificationOperation;
            if (descriptorOperation != null)
            {
                var objectClassificationControl = new ObjectClassificationControl();
                objectClassificationControl.SetOperation(experiment, descriptorOperation, uiAdapter);
                return objectClassificationControl;
            }
            return null;
        }

        public override bool SupportsOperation(string descriptorId)
        {
            // The string comparison is exact and case-sensitive. Any other id, including null,
            // returns false.
            return descriptorId == "calnera.analysis.volume.ObjectClassification";
        }
    }
}
