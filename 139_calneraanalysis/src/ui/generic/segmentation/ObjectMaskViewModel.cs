/*
 * Presents the settings of an object mask operation: which channels to mask, a tag filter choosing
 * the document objects, whether to invert the mask, and whether groups and tracks are replaced by
 * their contained objects. Each property model writes its value into the operation through an
 * Update handler. OperationChanged copies all four operation values back into the models. Channel
 * and tag selection go through adapters that are disposed with this view model. No preview or
 * tools model is overridden here.
 */
using calnera.analysis.core;
using calnera.analysis.ui.wpf;
using calnera.analysis.ui.wpf.adapters;
using calnera.analysis.ui.wpf.tools;
using calnera.analysisoperations.voxel;

namespace calnera.analysis.ui.generic.segmentation
{
    internal class ObjectMaskViewModel : GenericViewModelBase<ObjectMaskOperation>
    {
        /// <summary>
        /// Both adapters are assigned in InitializeProperties during construction, so they are set
        /// by the time OperationChanged uses them.
        /// </summary>
        private calnera.analysis.ui.wpf.adapters.InputAdapter? m_channelsAdapter;
        private calnera.analysis.ui.wpf.adapters.TagsAdapter? m_tagsAdapter;
        /// <summary>
        /// Kept as fields, unlike the local channels and tags models, because OperationChanged must
        /// write to them.
        /// </summary>
        private BooleanPropertyModel m_invertMask;
        private BooleanPropertyModel m_useChildren;

        public ObjectMaskViewModel(Experiment experiment, ObjectMaskOperation operation)
            : base(experiment, operation)
        {
            InitializeProperties();
        }

        protected override void DisposeManaged()
        {
            base.DisposeManaged();
            m_channelsAdapter?.Dispose();
            m_tagsAdapter?.Dispose();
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
                Description = "Select the channels to which this filter should be applied."
            };
            // The adapter takes the operation's current channels before its handler is attached,
            // so this starting value is not pushed back into the operation.
            m_channelsAdapter = new InputAdapter(Operation.GetPrimaryInputPort(), channels)
            { SelectedInputs = Operation.Channels };
            channels.PropertyChanged += Update<MultipleOptionsPropertyModel<InputIdentifier>>(nameof(MultipleOptionsPropertyModel<InputIdentifier>.SelectedTypedOptions),
                e =>
                {
                    Operation.Channels = m_channelsAdapter.SelectedInputs;
                });

            var tags = new TagsPropertyModel
            {
                Id = "Tags",
                Name = "Tag filter",
                Description = "Restrict document objects to those marked by one of these tags for the masking process.\nSeparate tags with a comma.\nYou can also use wildcards to load objects in a fuzzier way.\nAt the moment, we support * for any arbitrary string.",
                SupportsWildcards = true
            };
            // The adapter starts from the operation's current tags; the handler is attached
            // afterwards, so this initial value is not written back to the operation.
            m_tagsAdapter = new TagsAdapter(Experiment, tags, false) { SelectedTags = Operation.Tags };
            // Only the SelectedTags property name is passed to Update with this action, the same
            // pattern as the channel selection above.
            tags.PropertyChanged += Update<TagsPropertyModel>(nameof(TagsPropertyModel.SelectedTags), e =>
            {
                Operation.Tags = m_tagsAdapter.SelectedTags;
            });

            m_invertMask = new BooleanPropertyModel
            {
                Id = "InvertMask",
                Name = "Invert mask",
                Description = "Check this option to maintain all pixels outside of the loaded objects.",
                Value = Operation.InvertMask
            };
            // The handler copies the checkbox value straight into the operation's InvertMask.
            m_invertMask.PropertyChanged += Update(e =>
            {
                Operation.InvertMask = m_invertMask.Value;
            });

            m_useChildren = new BooleanPropertyModel
            {
                Id = "UseChildren",
                Name = "Use children instead of groups / tracks",
                Description = "Check this option to replace all groups and tracks by the objects they contain.",
                Value = Operation.UseChildren,
                IsAdvanced = true,
            };
            // Same pattern for the advanced UseChildren flag: the model's value is copied into the
            // operation on each change.
            m_useChildren.PropertyChanged += Update(e =>
            {
                Operation.UseChildren = m_useChildren.Value;
            });
            Items = [
                channels,
                tags,
                m_invertMask,
                m_useChildren];
        }

        /// <summary>
        /// propertyName is not inspected; all four values are refreshed on any change.
        /// </summary>
        protected override void OperationChanged(string propertyName)
        {
            m_channelsAdapter.SelectedInputs = Operation.Channels;
            m_tagsAdapter.SelectedTags = Operation.Tags;
            m_invertMask.Value = Operation.InvertMask;
            m_useChildren.Value = Operation.UseChildren;
        }
    }
}
