/*
 * Supplies the WPF editor for operations whose descriptor identifier is
 * "calnera.analysis.selection". It pairs a new InputROI view with an InputRoiViewModel built from
 * the experiment and the operation.
 */
using calnera.analysis.core;
using calnera.analysis.impl;
using System.Windows;

namespace calnera.analysis.ui.settings
{
    internal class SelectionOperationEditorFactory : FrameworkElementOperatorEditorFactory<analysisui.settings.InputRoiViewModel>
    {
        public override bool SupportsOperation(OperationAdapter operationAdapter)
        {
            return operationAdapter.OperationDescriptor.Identifier == "calnera.analysis.selection";
        }

        protected override FrameworkElement CreateView(Experiment experiment, Operation operation, analysisui.settings.InputRoiViewModel viewModel)
        {
            return new analysisui.wpf.InputROI();
        }

        protected override analysisui.settings.InputRoiViewModel CreateViewModel(Experiment experiment, Operation operation)
        {
            // The as-cast yields null when the operation is not a SelectionOperation.
            return new analysisui.settings.InputRoiViewModel(experiment, operation as SelectionOperation);
        }
    }
}
