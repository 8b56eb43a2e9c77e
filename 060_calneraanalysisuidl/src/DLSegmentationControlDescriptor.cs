/*
 * Links segmentation operations to their settings editor. SupportsOperation accepts an adapter
 * only when its operation is a DLSegmentationOperation. CreateSettingsControl builds a
 * DLSegmentationOperationControl and hands it the experiment, the operation and a new view model
 * made from both.
 */
using System.Windows.Forms;

using calnera.analysis.core;
using calnera.analysis.operations.dl;
using calnera.analysis.ui.wpf.deprecated;
using calnera.vision.ui.wpf.deprecated;

namespace calnera.analysis.ui.dl
{
	class DLSegmentationControlDescriptor : IOperationSettingsDescriptor
	{
		public bool SupportsOperation(OperationAdapter operationAdapter)
		{
			return operationAdapter.Operation is DLSegmentationOperation;
		}

		public Control CreateSettingsControl(Experiment experiment, Operation operation)
		{
			if (operation is DLSegmentationOperation DLSegmentationOperation)
			{
				var control = new DLSegmentationOperationControl();
				control.SetOperation(experiment, DLSegmentationOperation, new DLSegmentationViewModel(experiment, DLSegmentationOperation));
				return control;
			}

			// Any other operation type gets no control, so callers receive null.
			return null;
		}
	}
}
