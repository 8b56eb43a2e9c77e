/*
 * Supplies the settings control for aggregate-features operations: SupportsOperation accepts only
 * adapters wrapping an AggregateFeaturesOperation, and CreateSettingsControl builds the control
 * and binds it to the operation and experiment.
 */
using System.Windows.Forms;
using calnera.analysis.ui;
using calnera.analysis.core;
using calnera.analysisoperations.aggregatefeatures;
using calnera.objectstore.features;
using calnera.browser;

#pragma warning disable CS1998, CA1416, CS0067, CS0169, CS0649

namespace analysis.operations.ui.aggregatefeatures
{
    internal class AggregateFeaturesDescriptor : IOperationSettingsDescriptor
    {
        public Control CreateSettingsControl(Experiment experiment, Operation operation)
        {
            var control = new AggregateFeaturesControl();
            // The cast throws for any other operation type, so callers are expected to check
            // SupportsOperation first.
            control.SetOperation((AggregateFeaturesOperation) operation, experiment);
            return control;
        }

        public bool SupportsOperation(OperationAdapter operationAdaptor)
        {
            if (operationAdaptor.Operation is AggregateFeaturesOperation)
                return true;
            return false;
        }
    }
}
