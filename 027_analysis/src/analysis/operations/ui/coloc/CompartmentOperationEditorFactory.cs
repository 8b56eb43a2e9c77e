/*
 * Handles operations whose descriptor identifier equals one fixed string and supplies a
 * CompartmentOperationView and a CompartmentOperationViewModel built from the experiment and the
 * operation. The view is created here without being given the view model.
 */
using calnera.analysis.core;
using calnera.analysis.ui;
using calnera.analysisoperations.coloc;
using System;
using System.Windows;

namespace analysis.operations.ui.coloc
{
	internal class CompartmentOperationEditorFactory : FrameworkElementOperatorEditorFactory<CompartmentOperationViewModel>
	{
		public override bool SupportsOperation(OperationAdapter operationAdapter)
		{
			return operationAdapter.OperationDescriptor.Identifier == "calnera.analysis.volume.Compartmentalization";
		}

		protected override FrameworkElement CreateView(Experiment experiment, Operation operation, CompartmentOperationViewModel viewModel)
		{
			return new CompartmentOperationView();
		}

		protected override CompartmentOperationViewModel CreateViewModel(Experiment experiment, Operation operation)
		{
			// Any other operation type is rejected with ArgumentException before a view model is
			// built.
			if (operation is not CompartmentOperation compartmentOperation)
				throw new ArgumentException("Invalid operation type", nameof(operation));

			return new CompartmentOperationViewModel(experiment, compartmentOperation);
		}
	}
}
