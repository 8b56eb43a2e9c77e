using analysis.operations.ui.filter2d.preview;
// using analysis.operations.ui.filter2d.voxel.preview; (no such namespace; nothing of it is used here)

using analysisoperations.filter2d;

using calnera.analysis.core;
using calnera.analysis.ui;
using calnera.analysis.ui.wpf.deprecated;
// using calnera.analysis.ui.wpf.services; (no such namespace; nothing of it is used here)
// using calnera.analysis.ui.wpf.voxel.preview; (no such namespace; nothing of it is used here)

using System.Windows.Forms;

namespace analysis.operations.ui.filter2d.voxel;

/// <summary>
/// Registers the settings panel for filter operations; matched by descriptor type, then built per
/// operation.
/// </summary>
class FilterOperationSettingsDescriptor : calnera.analysis.ui.IOperationSettingsDescriptor
{
    public bool SupportsOperation(OperationAdapter operationAdapter)
    {
        return operationAdapter.OperationDescriptor is FilterOperationDescriptor;
    }

    public Control CreateSettingsControl(Experiment experiment, Operation operation)
    {
        // Returns null for any other operation type, so callers get no control rather than a
        // mismatched one.
        if (operation is FilterOperation filterOperation)
        {
            var control = new FilterOperationControl();

            var viewModel = new FilterOperationSettingsViewModel(experiment, filterOperation);
            // The control takes the experiment and view model together; it reads the experiment
            // later through the view model when refreshing the preview.
            control.SetOperation(experiment, filterOperation, viewModel);

            return control;
        }

        return null;
    }
}
