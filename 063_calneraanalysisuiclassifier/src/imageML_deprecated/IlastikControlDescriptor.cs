/*
 * Creates the settings control for the Ilastik segmentation descriptor. It builds a UI adapter
 * that pairs a Vigra configuration serializer with a command string and passes it to a new
 * IlastikControl together with the experiment and operation. SupportsOperation decides which
 * descriptor id this factory serves.
 */
using calnera.analysis.core;
using calnera.analysis.classifier.classifier.model;
using calnera.analysis.classifier;
using calnera.machinelearning.core;
using calnera.analysis.classifier.operation.vigra;
// using calnera.analysis.ui.classifier.lib;

namespace calnera.analysis.ui.classifier.imageML_deprecated
{
    class IlastikControlDescriptor :
              OperationSettingsDescriptor
    {

        public override System.Windows.Forms.Control CreateSettingsControl(
            Experiment experiment, calnera.analysis.core.Operation operation)
        {

            var command = "machinelearning.actions.ShowTrainigPanel";
            var trainingPanelAdapter = new IUIAdapter<ISerializer>(new VigraConfigSerializer(), command);

            // Any other operation type gets no control; the method returns null.
            IlastikSegmentationOperation vigraSegOp = operation as IlastikSegmentationOperation;
            if (vigraSegOp != null)
            {
                var control = new IlastikControl();
                control.SetOperation(experiment, vigraSegOp, trainingPanelAdapter);
                return control;
            }
            return null;
        }

        public override bool SupportsOperation(string descriptorId)
        {
            // Only this exact, case-sensitive id is accepted.
            bool b = descriptorId == "calnera.analysis.segmentation.Ilastik";
            return b;
        }
    }
}
