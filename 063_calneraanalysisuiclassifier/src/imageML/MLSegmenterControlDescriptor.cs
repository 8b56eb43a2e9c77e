/*
 * Factory that builds the settings panel for the scikit segmentation descriptor, wiring the
 * operation and a UI adapter into a new MLSegmenterControl.
 */
using System.Windows.Forms;
using calnera.analysis.classifier;
using calnera.analysis.classifier.operation.scikit;
using calnera.analysis.core;
using calnera.machinelearning.core;

namespace calnera.analysis.ui.classifier.imageML
{
    class MLSegmenterControlDescriptor : OperationSettingsDescriptor
    {
        public override Control CreateSettingsControl(Experiment experiment, Operation operation)
        {
            var actionId = "machinelearning.actions.ShowTrainigPanel";
            // The adapter pairs a machine-learning serializer with the action id above and is
            // handed to the control.
            var adapter = new IUIAdapter<ISerializer>(new MachineLearningSerializer(), actionId);

            var mlOperation = operation as ClassifierSegmentationOperation;
            if ( mlOperation != null )
            {
                var mlSegmenterControl = new MLSegmenterControl();
                mlSegmenterControl.SetOperation(experiment, mlOperation, adapter);
                return mlSegmenterControl;
            }

            // Any operation that is not a ClassifierSegmentationOperation gets no control.
            return null;
        }

        public override bool SupportsOperation(string descriptorId)
        {
            // Exact, case-sensitive match on a single descriptor id.
            return descriptorId == "calnera.analysis.segmentation.Scikit";
        }
    }
}
