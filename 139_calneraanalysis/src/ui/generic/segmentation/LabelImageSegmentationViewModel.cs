/*
 * Binds a label-image segmentation operation to a settings panel. The constructor builds a preview
 * and two property models: a single-choice channel selector and an advanced merging flag. Both
 * models are published as Items. Change handlers write each edit in a model into the operation.
 * OperationChanged copies the operation's current values back into the models, so the two stay in
 * step in both directions. InitializeOperation separately wires the first input port and random
 * object colors.
 */
using calnera.ImageAbstraction;
using calnera.analysis.core;
using calnera.analysis.preview;
using calnera.analysis.segmentation.operations;
using calnera.analysis.ui.preview;
using calnera.analysis.ui.wpf;
using calnera.analysis.ui.wpf.adapters;
using System.ComponentModel;
using System.Linq;
using Vision.Wpf.Controls;

namespace calnera.analysis.ui.generic.segmentation
{
    internal class LabelImageSegmentationViewModel : GenericViewModelBase<LabelImageSegmentationOperation>
    {
        private Preview? m_preview;
        private ChannelWithComponentAdapter? m_channelsAdapter;
        private BooleanPropertyModel? m_useIntersectionRatioBasedMergingForPlaneWise;

        public override IPreviewViewModel? PreviewModel => m_preview;

        public LabelImageSegmentationViewModel(Experiment experiment, LabelImageSegmentationOperation operation)
            : base(experiment, operation)
        {
            // The preview is created before the properties and is exposed through PreviewModel;
            // this view model owns it and disposes it in DisposeManaged.
            m_preview = new Preview(experiment, operation);
            InitializeProperties();
        }

        /// <summary>
        /// Releases the preview and the channel adapter, both created by this view model, after the
        /// base cleanup has run.
        /// </summary>
        protected override void DisposeManaged()
        {
            base.DisposeManaged();
            m_preview?.Dispose();
            m_channelsAdapter?.Dispose();
        }

        public override void InitializeOperation()
        {
            // The following control initializations have to be done explicitly as the related controls are not part
            // of the Items collection.
            SettingsControlGeneralInitializations.ConnectInputPort(Operation.InputPorts[0]);
            SettingsControlGeneralInitializations.UpdateObjectColorSettings(Operation.Adapter, ColorMode.RANDOM);
        }

        private void InitializeProperties()
        {
            var channelModel = new MultipleOptionsPropertyModel<ChannelIdentifierWithComponent>()
            {
                Id = "Channel",  // do not change!
                Name = Resources.p_Channel_Name,
                OptionType = "Channel", // do not change!
                Description = Resources.p_Channel_Desc,
                MaximumNumberOfOptions = 1,
            };
            // The adapter links channelModel to the primary input port and is seeded with the
            // operation's current channel, so the panel opens showing the existing choice.
            m_channelsAdapter = new ChannelWithComponentAdapter(Operation.GetPrimaryInputPort(), channelModel)
            {
                SelectedInputs = [Operation.Channel],
            };
            channelModel.PropertyChanged += Update<PropertyChangedEventArgs>(nameof(channelModel.SelectedTypedOptions), e =>
            {
                // MaximumNumberOfOptions is 1, so the first selected input is the whole selection.
                Operation.Channel = m_channelsAdapter.SelectedInputs?.FirstOrDefault()!;
            });

            // Shown only while the operation runs plane-wise; OperationChanged re-evaluates
            // IsVisible, so toggling PerformPlaneWise elsewhere shows or hides this option.
            m_useIntersectionRatioBasedMergingForPlaneWise = new BooleanPropertyModel
            {
                Id = nameof(Operation.UseIntersectionRatioBasedMergingForPlaneWise),
                Name = Resources.p_AdvancedMerging_Name,
                Description = Resources.p_AdvancedMerging_Desc,
                IsAdvanced = true,
                IsVisible = Operation.PerformPlaneWise,
                Value = Operation.UseIntersectionRatioBasedMergingForPlaneWise,
            };
            m_useIntersectionRatioBasedMergingForPlaneWise.PropertyChanged += Update<PropertyChangedEventArgs>(nameof(m_useIntersectionRatioBasedMergingForPlaneWise.Value), e =>
            {
                Operation.UseIntersectionRatioBasedMergingForPlaneWise = m_useIntersectionRatioBasedMergingForPlaneWise.Value;
            });

            Items =
            [
                channelModel,
                m_useIntersectionRatioBasedMergingForPlaneWise,
            ];
        }

        /// <summary>
        /// propertyName is not inspected: any change to the operation refreshes every model and the
        /// merging option's visibility from it.
        /// </summary>
        protected override void OperationChanged(string? propertyName)
        {
            m_channelsAdapter!.SelectedInputs = [Operation.Channel];
            m_useIntersectionRatioBasedMergingForPlaneWise!.IsVisible = Operation.PerformPlaneWise;
            m_useIntersectionRatioBasedMergingForPlaneWise!.Value = Operation.UseIntersectionRatioBasedMergingForPlaneWise;
        }
    }
}
