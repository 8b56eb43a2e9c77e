/*
 * Builds the settings panel for a CombineOutputsOperation, which is a single multi-select list of
 * inputs that requires at least two choices. An InputAdapter links that list to the operation's
 * primary input port. User selections flow into Operation.Inputs through a PropertyChanged
 * handler, and OperationChanged pushes Operation.Inputs back into the adapter. The constructor
 * runs InitializeProperties, which creates the adapter that OperationChanged updates and
 * DisposeManaged releases.
 */
using calnera.analysis.core;
using calnera.analysis.ui.generic.objects;
using calnera.analysis.ui.wpf;
using calnera.analysis.ui.wpf.adapters;
using calnera.analysisoperations.merge;
using System.Collections.Generic;

namespace calnera.analysis.ui.generic.objects
{
    internal class CombineOutputsViewModel : GenericViewModelBase<CombineOutputsOperation>
    {
        private InputAdapter m_inputAdapter;

        public CombineOutputsViewModel(Experiment experiment, CombineOutputsOperation operation) : base(experiment, operation)
        {
            InitializeProperties();
        }

        /// <summary>
        /// The input adapter is disposed after the base cleanup; the null check covers the case
        /// where the adapter was never assigned.
        /// </summary>
        protected override void DisposeManaged()
        {
            base.DisposeManaged();
            m_inputAdapter?.Dispose();
        }

        public override void InitializeOperation()
        {
            // Connect input port with the channel for display.
            SettingsControlGeneralInitializations.ConnectInputPort(Operation.InputPorts[0], 2);
            // Output objects get the RANDOM color mode when the operation is first set up.
            SettingsControlGeneralInitializations.UpdateObjectColorSettings(Operation.Adapter, ColorMode.RANDOM);
        }

        private void InitializeProperties()
        {
            var inputProperty = new MultipleOptionsPropertyModel<InputIdentifier>
            {
                Id = "Inputs",
                Name = "Inputs",
                OptionType = "Input",
                Description = "Select the objects to combine.",
                MinimumNumberOfOptions = 2
            };
            m_inputAdapter = new InputAdapter(Operation.GetPrimaryInputPort(), inputProperty)
            {
                SelectedInputs = Operation.Inputs
            };
            // The handler is tied to SelectedTypedOptions and copies the adapter's SelectedInputs,
            // not the property model's raw options, into the operation.
            inputProperty.PropertyChanged += Update(nameof(MultipleOptionsPropertyModel<InputIdentifier>.SelectedTypedOptions), e =>
            {
                Operation.Inputs = m_inputAdapter.SelectedInputs;
            });

            Items = new List<PropertyModelBase>
            {
                inputProperty,
            };
        }

        protected override void OperationChanged(string propertyName)
        {
            // propertyName is ignored, so every change to the operation reloads the whole input
            // selection from Operation.Inputs.
            m_inputAdapter.SelectedInputs = Operation.Inputs;
        }
    }
}
