/*
 * Provides the settings control for tracing operations. It wraps the operation in a property
 * control backed by a TracingViewModel, returns null for any other operation, and exposes the same
 * tracing-operation test to adapters through SupportsOperation.
 */
using calnera.analysis.ui.preview;
using calnera.analysis.ui.wpf.deprecated;
using calnera.analysis.core;
using calnera.analysis.tracing.neuronTracer;
using calnera.vision.ui.wpf.deprecated;

using SysControl = System.Windows.Forms.Control;

namespace calnera.analysis.ui.tracing.neuronTracer
{
    class TracingControlDescriptor : IOperationSettingsDescriptor
    {
        public SysControl CreateSettingsControl(Experiment experiment, Operation operation)
        {
            if (operation is ITracingOperation tracingOperation)
            {
                PropertyOperationControl<Operation> control = new PropertyOperationControl<Operation>();
                control.SetOperation(experiment, operation, new TracingViewModel(experiment, operation));

                return control;
            }

            // Non-tracing operations get no control here.
            return null;
        }

        public bool SupportsOperation(OperationAdapter operationAdapter)
        {
            return operationAdapter.Operation is ITracingOperation;
        }
    }
}
