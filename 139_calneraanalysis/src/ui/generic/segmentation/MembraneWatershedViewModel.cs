/*
 * Connects a membrane watershed segmentation operation to its settings panel. The constructor
 * creates the preview and a tools adapter first, then builds four property models: channel,
 * intensity threshold, split sensitivity and maximum object size. That order matters because the
 * threshold's intensity adapter needs the preview's viewer context, and the tools adapter collects
 * the models' tools. Change handlers push model edits into the operation, and OperationChanged
 * pulls all values back. InitializeOperation also seeds threshold and size defaults derived from
 * the primary input's extent.
 */
using calnera.ImageAbstraction;
using calnera.analysis.core;
using calnera.analysis.preview;
using calnera.analysis.segmentation;
using calnera.analysis.segmentation.operations;
using calnera.analysis.ui.preview;
using calnera.analysis.ui.wpf;
using calnera.analysis.ui.wpf.adapters;
using calnera.analysis.ui.wpf.tools;
using System;
using System.ComponentModel;
using System.Linq;
using Vision.Wpf.Controls;

namespace calnera.analysis.ui.generic.segmentation
{
    internal class MembraneWatershedViewModel : GenericViewModelBase<MembraneWatershedSegmentationOperation>
    {
        #region Default values implementations

        /// <summary>
        /// Picks a threshold halfway up the value range of the pixel type: 255 / 2 = 127.5 for
        /// UInt8, 65535 / 2 = 32767.5 for UInt16 and 4294967295 / 2 = 2147483647.5 for UInt32.
        /// Float32 gets 0.5, and any other type falls back to 1.
        /// </summary>
        private double DefaultThreshold(Extent? extent)
        {
            if (extent is null) return 1;
            else return extent.PixelType switch
            {
                PixelType.UInt8 => 127.5,
                PixelType.UInt16 => 32767.5,
                PixelType.UInt32 => UInt32.MaxValue / 2.0,
                PixelType.Float32 => 0.5,
                _ => 1
            };
        }

        /// <summary>
        /// Returns one fifth of the whole image area in square micrometers: pixel area times pixel
        /// count, divided by 5. For example, 0.5 × 0.5 µm pixels on a 1000 × 800 image give 0.25 ×
        /// 800000 / 5 = 40000 µm².
        /// </summary>
        private static double DefaultAreaInMicroMeters(Extent extent)
        {
            if (extent is null) return 1;
            double sizeInSquareMicrometers = extent.PixelSize.X * extent.PixelSize.Y;
            double sizeInPx = extent.CompleteBounds.SizeX * extent.CompleteBounds.SizeY; ;
            return sizeInSquareMicrometers * sizeInPx / 5;
        }

        #endregion

        private Preview m_preview;
        private ToolsAdapter? m_toolsAdapter;
        private ChannelWithComponentAdapter? m_channelsAdapter;
        private IntensityPropertyModel? m_threshold;
        private IntensityAdapter? m_thresholdAdapter;
        private PercentagePropertyModel? m_sensitivity;
        private UnitSettingPropertyModel? m_maximumObjectSize;

        public override IPreviewViewModel PreviewModel => m_preview;

        /// <summary>
        /// Exposes the tools that InitializeProperties gathers from the property models.
        /// </summary>
        public override IToolsViewModel ToolModel => m_toolsAdapter!;

        public MembraneWatershedViewModel(Experiment experiment, MembraneWatershedSegmentationOperation operation)
            : base(experiment, operation)
        {
            // Both objects must exist before InitializeProperties runs, since it reads
            // m_preview.ViewerContext for the IntensityAdapter and calls AddTools on
            // m_toolsAdapter.
            m_preview = new(experiment, operation);
            m_toolsAdapter = new();
            InitializeProperties();
        }

        /// <summary>
        /// Disposes the preview and the three adapters created by this view model after the base
        /// cleanup.
        /// </summary>
        protected override void DisposeManaged()
        {
            base.DisposeManaged();
            m_preview?.Dispose();
            m_toolsAdapter?.Dispose();
            m_channelsAdapter?.Dispose();
            m_thresholdAdapter?.Dispose();
        }

        public override void InitializeOperation()
        {
            // The following control initializations have to be done explicitly as the related controls are not part
            // of the Items collection.
            SettingsControlGeneralInitializations.ConnectInputPort(Operation.InputPorts[0]);
            SettingsControlGeneralInitializations.UpdateObjectColorSettings(Operation.Adapter, ColorMode.RANDOM);

            // Defaults are pushed only when the primary input has an extent, since the threshold
            // depends on its pixel type and the area on its pixel size and bounds.
            var extent = Operation.GetPrimaryInputPort().Extent;
            if (extent is not null)
            {
                Operation.UpdateDefaultSettings(
                    DefaultThreshold(extent),
                    DefaultAreaInMicroMeters(extent));
            }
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
            m_channelsAdapter = new ChannelWithComponentAdapter(Operation.GetPrimaryInputPort(), channelModel)
            {
                SelectedInputs = [Operation.Channel],
            };
            channelModel.PropertyChanged += Update<PropertyChangedEventArgs>(nameof(channelModel.SelectedTypedOptions), e =>
            {
                Operation.Channel = m_channelsAdapter.SelectedInputs?.FirstOrDefault()!;
            });


            m_threshold = new IntensityPropertyModel
            {
                Id = nameof(Operation.Threshold),
                Name = Resources.p_ObjectMembraneThreshold_Name,
                Description = Resources.p_ObjectMembraneThreshold_Desc,
                SelectionRange = SelectionRange.Above,
                Value = Operation.Threshold,
            };
            // The channel adapter is passed here and to the IntensityAdapter below, so
            // m_channelsAdapter has to be built before the threshold model.
            m_threshold.Tools = new[] { new IntensityToolModel(Operation, m_threshold, m_channelsAdapter) };
            m_threshold.PropertyChanged += Update<PropertyChangedEventArgs>(nameof(m_threshold.Value), e =>
            {
                Operation.Threshold = m_threshold.Value;
            });
            // Connects the threshold model to the preview's viewer context and to the property
            // layout container, using the same channel adapter as the tool.
            m_thresholdAdapter = new IntensityAdapter(m_preview.ViewerContext,
                                                m_threshold, m_channelsAdapter,
                                                PropertyViewLayoutContainer);


            m_sensitivity = new PercentagePropertyModel()
            {
                Id = nameof(Operation.SplitSensitivity),
                Name = Resources.p_SplitSensitivity_Name,
                Description = Resources.p_SplitSensitivity_Desc,
                PercentageValue = Operation.SplitSensitivity,
            };
            // Unlike the channel and threshold handlers, no property name is passed here, so the
            // registration is not limited to PercentageValue.
            m_sensitivity.PropertyChanged += Update<PropertyChangedEventArgs>(e =>
            {
                Operation.SplitSensitivity = m_sensitivity.PercentageValue;
            });


            m_maximumObjectSize = new UnitSettingPropertyModel()
            {
                Id = nameof(Operation.MaximumObjectSize),
                Name = Resources.p_ObjectMaximumObjectSize_Name,
                Description = Resources.p_ObjectMaximumObjectSize_Desc,
                DiameterString = Resources.res.GetString("p_MaxObjectSize_Diameter_Name"),
                AreaString = Resources.res.GetString("p_MaxObjectSize_Area_Name"),
                VolumeString = Resources.res.GetString("p_MaxObjectSize_Volume_Name"),
                Value = Operation.MaximumObjectSize,
            };
            // The unit setting tool is attached before AddTools runs on Items at the end of this
            // method.
            m_maximumObjectSize.Tools = new[]
            {
                new UnitSettingToolModel(m_maximumObjectSize)
            };
            m_maximumObjectSize.PropertyChanged += Update<PropertyChangedEventArgs>(e =>
            {
                Operation.MaximumObjectSize = m_maximumObjectSize.Value;
            });


            Items =
            [
                channelModel,
                m_threshold,
                m_sensitivity,
                m_maximumObjectSize,
            ];
            // Runs after Items is assigned, because it receives that list; the threshold's
            // intensity tool and the size model's unit setting tool are the tools set above.
            m_toolsAdapter.AddTools(Items!);
        }

        /// <summary>
        /// propertyName is not inspected: every model, including the channel selection, is
        /// refreshed from the operation on any change.
        /// </summary>
        protected override void OperationChanged(string? propertyName)
        {
            m_channelsAdapter!.SelectedInputs = [Operation.Channel];
            m_threshold!.Value = Operation.Threshold;
            m_sensitivity!.PercentageValue = Operation.SplitSensitivity;
            m_maximumObjectSize!.Value = Operation.MaximumObjectSize;
        }
    }
}
