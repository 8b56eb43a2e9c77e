/*
 * A descriptor recognizes DLImageToImageOperation, given directly or through an OperationAdapter,
 * and builds a DLImageToImageOperationControl for it. It wires in the experiment, the operation
 * and a new DLImageToImageViewModel. Through IOutputSettingsControl, the control reports no output
 * visualization and no extra output text.
 */
using System.Windows.Forms;
using calnera.analysis.core;
// using calnera.analysis.core.OutputDescription.DataSource; (no such namespace; nothing of it is used here)
using calnera.analysis.ui.wpf.deprecated;
// using calnera.vision.ui.wpf.views; (no such namespace; nothing of it is used here)
using calnera.vision.ui.wpf.deprecated;
using calnera.analysis.operations.dl;

namespace calnera.analysis.ui.dl
{
    internal class DLImageToImageControlDescriptor : IOperationSettingsDescriptor
    {
        public Control CreateSettingsControl(Experiment experiment, Operation operation)
        {
            // Any other operation type gets null instead of a control.
            if (operation is DLImageToImageOperation)
            {
                var control = new DLImageToImageOperationControl();
                // A new view model is built on every call, so each control gets its own view model
                // over the same operation.
                control.SetOperation(
                    experiment, 
                    operation as DLImageToImageOperation,
                    new DLImageToImageViewModel(experiment, operation as DLImageToImageOperation),
                    null);
                return control;
            }
            return null;
        }

        public bool SupportsOperation(OperationAdapter operationAdapter)
        {
            if (operationAdapter.Operation is DLImageToImageOperation)
            {
                return true;
            }
            return false;
        }
    }

    internal class DLImageToImageOperationControl : PropertyOperationControl<DLImageToImageOperation>, IOutputSettingsControl
    {
        /// <summary>
        /// Both visualization properties return None and the information text is empty.
        /// </summary>
        public OutputVisualization OutputControlVisualization
        {
            get
            {
                return OutputVisualization.None;
            }
        }

        public OutputVisualization OutputDialogVisualization
        {
            get
            {
                return OutputVisualization.None;
            }
        }

        public string AdditionalInformationAboutOutputs => string.Empty;
    }

}
