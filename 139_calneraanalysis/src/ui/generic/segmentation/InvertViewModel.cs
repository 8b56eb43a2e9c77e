/*
 * Binds the settings of an image inversion operation to editable property models: a channel
 * selection and an advanced flag for keeping the original color range. Edits in each model are
 * pushed into the operation through handlers built by Update. OperationChanged copies the
 * operation's current values back into the models, so the two sides stay in step in both
 * directions. The constructor builds the preview first and then the properties. DisposeManaged
 * releases the preview and the channel adapter after the base cleanup.
 */
using calnera.analysis.core;
using calnera.analysis.imageToImage.operations;
using calnera.analysis.preview;
using calnera.analysis.ui.preview;
using calnera.analysis.ui.wpf;
using calnera.analysis.ui.wpf.adapters;

namespace calnera.analysis.ui.generic.segmentation
{
    internal class InvertViewModel : GenericViewModelBase<InvertImageToImageOperation>
    {
        /// <summary>
        /// Preview bound to the same experiment and operation; it is exposed through PreviewModel
        /// and disposed with this view model.
        /// </summary>
        private Preview m_preview;
        private InputAdapter? m_channelsAdapter;
        private BooleanPropertyModel m_maintainColorRangeProperty;

        public override IPreviewViewModel? PreviewModel => m_preview;

        public InvertViewModel(Experiment experiment, InvertImageToImageOperation operation)
            : base(experiment, operation)
        {
            m_preview = new Preview(experiment, operation);
            InitializeProperties();
        }

        protected override void DisposeManaged()
        {
            base.DisposeManaged();
            m_preview?.Dispose();
            m_channelsAdapter?.Dispose();
        }

        public override void InitializeOperation()
        {
            SettingsControlGeneralInitializations.ConnectInputPort(Operation.InputPorts[0], 1, 0);
        }

        private void InitializeProperties()
        {
            var channels = new MultipleOptionsPropertyModel<InputIdentifier>
            {
                Id = "Channels",
                Name = "Channels",
                OptionType = "Channel",
                Description = "Select channels to which this filter should be applied."
            };
            // The adapter is created and given the operation's current channels before the handler
            // below is attached. This initial assignment therefore cannot trigger a write back
            // into the operation, and the handler's reference to m_channelsAdapter is already set
            // when it runs.
            m_channelsAdapter = new InputAdapter(Operation.GetPrimaryInputPort(), channels)
            { SelectedInputs = Operation.Channels };
            // Update receives the SelectedTypedOptions property name together with the action that
            // copies the adapter's selection into the operation.
            channels.PropertyChanged += Update<MultipleOptionsPropertyModel<InputIdentifier>>(nameof(MultipleOptionsPropertyModel<InputIdentifier>.SelectedTypedOptions),
                e =>
                {
                    Operation.Channels = m_channelsAdapter.SelectedInputs;
                });

            m_maintainColorRangeProperty = new BooleanPropertyModel
            {
                Id = "MaintainColorRange",
                Name = "Maintain original color range",
                Description = "The output of this operation will use the complete intensity range and might thus be unrelated to the color range.\nThis parameter selects whether or not this operation adapts the color range to meet the output.",
                IsAdvanced = true,
                Value = Operation.MaintainColorRange
            };
            m_maintainColorRangeProperty.PropertyChanged += Update(e =>
            {
                Operation.MaintainColorRange = m_maintainColorRangeProperty.Value;
            });

            Items = [
                channels,
                m_maintainColorRangeProperty
                ];
        }

        protected override void OperationChanged(string propertyName)
        {
            // Called with the changed property's name, but every value is refreshed regardless of
            // which one changed.
            m_channelsAdapter.SelectedInputs = Operation.Channels;
            m_maintainColorRangeProperty.Value = Operation.MaintainColorRange;
        }
    }
}
