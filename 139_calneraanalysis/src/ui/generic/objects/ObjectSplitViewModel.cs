/*
 * Builds the settings panel and preview for an object-split operation: a one-choice input selector
 * and a percentage slider for split sensitivity. Each property's PropertyChanged handler is
 * wrapped by Update and writes the UI value into the operation, and OperationChanged copies
 * operation state back into both properties, so edits in either direction stay in step.
 * InitializeProperties must run before OperationChanged can fire, because it creates the adapter
 * and slider that method writes to.
 */
using calnera.analysis.core;
using calnera.analysis.objectmodification.operations;
using calnera.analysis.ui.preview;
using calnera.analysis.ui.wpf;
using calnera.analysis.ui.wpf.adapters;
// using ShareUI.CS.Utils; (no such namespace; nothing of it is used here)
using System.ComponentModel;

namespace calnera.analysis.ui.generic.objects
{
    class ObjectSplitViewModel : GenericViewModelBase<ObjectSplitOperation>
    {        
        private Preview m_preview;

        private InputAdapter m_inputAdapter;
        private PercentagePropertyModel m_splitSensitivity;

        public override IPreviewViewModel PreviewModel => m_preview;

        public ObjectSplitViewModel(Experiment experiment, ObjectSplitOperation operation)
            : base(experiment, operation)
        {
            m_preview = new Preview(experiment, operation);

            InitializeProperties();
        }

        protected override void DisposeManaged()
        {
            base.DisposeManaged();

            m_preview?.Dispose();
            m_inputAdapter?.Dispose();
        }

        public override void InitializeOperation()
        {
            // Connects the primary input port with arguments 1 and 0, then sets the object color
            // mode to ORIGINAL.
            SettingsControlGeneralInitializations.ConnectInputPort(Operation.GetPrimaryInputPort(), 1, 0);

            SettingsControlGeneralInitializations.UpdateObjectColorSettings(Operation.Adapter, ColorMode.ORIGINAL);
        }

        private void InitializeProperties()
        {
            var inputObject = Operation.GetPrimaryInputPort();

            // MaximumNumberOfOptions = 1 limits the selector to a single input object.
            var inputProperty = new MultipleOptionsPropertyModel<InputIdentifier>()
            {
                Id = "InputPorts",
                Name = "Input",
                OptionType = "Input",
                Description = "Select the object to split.",
                MaximumNumberOfOptions = 1,
            };

            // The adapter is seeded with the port's current object tags, so the selector opens
            // showing the existing connection.
            m_inputAdapter = new InputAdapter(Operation.GetPrimaryInputPort(), inputProperty)
            {
                SelectedInputs = Operation.GetPrimaryInputPort().ObjectTags
            };

            // The handler is registered for SelectedTypedOptions, and on that change it reconnects
            // the primary port to whatever the adapter now holds.
            inputProperty.PropertyChanged += Update(nameof(MultipleOptionsPropertyModel<InputIdentifier>.SelectedTypedOptions), e =>
            {
                Operation.GetPrimaryInputPort().SetConnection(m_inputAdapter.SelectedInputs);
            });

            m_splitSensitivity = new PercentagePropertyModel()
            {
                Id = "SplitSensitivity",
                Name = "Split sensitivity",
                Description =
                    "This operation uses a watershed algorithm for splitting the segments." + "\n" +
                    "This value controls into how many parts the segments are split." +
                    "The higher the sensitivity the more and smaller objects you get.",
                PercentageValue = Operation.SplitSensitivity,
            };
            // No property name is given here, so the slider's changes copy PercentageValue into
            // the operation without a name filter.
            m_splitSensitivity.PropertyChanged += Update(e =>
            {
                Operation.SplitSensitivity = m_splitSensitivity.PercentageValue;
            });

            Items = new PropertyModelBase[]
            {
                inputProperty,
                m_splitSensitivity,
            };
        }

        protected override void OperationChanged(string propertyName)
        {
            // propertyName is not consulted: the input selection and the sensitivity are both
            // reread on every change.
            m_inputAdapter.SelectedInputs = Operation.GetPrimaryInputPort().ObjectTags;

            m_splitSensitivity.PercentageValue = Operation.SplitSensitivity;
        }
    }
}
