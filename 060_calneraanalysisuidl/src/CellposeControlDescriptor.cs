/*
 * Creates the settings control for Cellpose segmentation operations. SupportsOperation checks the
 * type of the adapter's operation, and CreateSettingsControl builds a new view and view model for
 * a matching operation.
 */
using calnera.analysis.core;
using calnera.analysis.operations.cellpose;
using System.Windows.Forms;

namespace calnera.analysis.ui.dl;

internal class CellposeControlDescriptor : IOperationSettingsDescriptor
{
    #region IOperationSettingsDescriptor
    public Control? CreateSettingsControl(Experiment experiment, Operation operation)
    {
        if (operation is CellposeSegmentationOperation cellposeOperation)
        {
            var cellposeControlView = new CellposeOperationControl();
            var cellposeViewModel = new CellposeViewModel(experiment, cellposeOperation);
            // The view gets the experiment, the operation and the view model before it is
            // returned.
            cellposeControlView.SetOperation(experiment, cellposeOperation, cellposeViewModel);
            return cellposeControlView;
        }
        // Any other operation type gets null, meaning no control.
        return null;
    }

    public bool SupportsOperation(OperationAdapter operationAdapter)
    {
        return operationAdapter.Operation is CellposeSegmentationOperation;
    }

    #endregion
}
