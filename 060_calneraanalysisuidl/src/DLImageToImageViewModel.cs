/*
 * Presents the settings of a deep-learning image-to-image operation as a panel of property models
 * and keeps that panel and the operation in step in both directions. InitializeProperties builds
 * every model from the operation's current values and attaches a handler that writes each edit
 * back to the operation. OperationChanged goes the other way, re-reading the operation and
 * recomputing visibility, enabled state and limits from the model file's metadata. Choosing a new
 * model file starts AsyncLoadONNXModel, which reads the metadata on a worker thread and applies it
 * on the UI thread. A cache validator clears the operation's extrema cache whenever it reports an
 * invalidation.
 */
namespace calnera.analysis.ui.dl
{
    using analysis.core;
    using analysis.operations.dl;
    using analysis.ui.preview;
    using analysis.ui.wpf;
    using analysis.ui.wpf.adapters;
    using analysis.ui.wpf.tools;
    using analysis.utils;
    using analysisui.settings;
    using calnera.analysis.ui.preview;
    using ImageAbstraction;
    using System;
    using System.Runtime.ExceptionServices;
    using System.Threading.Tasks;

    class DLImageToImageViewModel : GenericViewModelBase<DLImageToImageOperation>
    {
        #region Fields
        public static int DefaultMaximumOverlap = 255;

        /// <summary>
        /// Both InitializeProperties and OperationChanged select from this one array, so the
        /// selected option is always one of these instances. Each display name maps to one
        /// normalization mode.
        /// </summary>
        public static readonly OptionItem<DLNormalizationMode>[] NormalizationItems = new[]
        {
            new OptionItem<DLNormalizationMode> { Name = "Full range", Value = DLNormalizationMode.FullRange },
            new OptionItem<DLNormalizationMode> { Name = "Data range", Value = DLNormalizationMode.DataRangeGlobal },
            new OptionItem<DLNormalizationMode> { Name = "Data range per time point", Value = DLNormalizationMode.DataRangeTimePoint },
            new OptionItem<DLNormalizationMode> { Name = "Manual", Value = DLNormalizationMode.Manual },
        };

        /// <summary>
        /// Exposed through PreviewModel; its ViewerContext is handed to both intensity adapters, so
        /// it must exist before InitializeProperties runs.
        /// </summary>
        private Preview m_preview;
        private ToolsAdapter m_toolsAdapter;
        private FilePropertyModel m_modelFilePath;

        /// <summary>
        /// Each of these property models mirrors one or two operation settings and is created once
        /// in InitializeProperties.
        /// </summary>
        private MultipleOptionsPropertyModel<ChannelIdentifierWithComponent> m_channels;
        private OptionsPropertyModel<DLNormalizationMode> m_normalization;
        private IntensityRangePropertyModel m_normalizationRange;
        private SeparatorModel m_modelInfoSeparator;
        private BooleanPropertyModel m_customizeSettings;
        private IntegerPropertyModel m_minOverlapX;
        private IntegerPropertyModel m_minOverlapY;
        private IntegerPropertyModel m_minOverlapZ;
        private DoubleRangePropertyModel m_inputRange;
        private DoubleRangePropertyModel m_predictionRange;
        private BooleanPropertyModel m_applyTileBlending;
        private BooleanPropertyModel m_customizeOutputRange;
        private IntensityRangePropertyModel m_outputRange;

        /// <summary>
        /// These adapters link property models to the primary input port's channels or the preview
        /// viewer; they are disposed together with the view model.
        /// </summary>
        private ChannelWithComponentAdapter m_channelsAdapter;
        private IntensityAdapter m_normalizationRangeAdapter;
        private IntensityAdapter m_outputRangeAdapter;

        private OperationCacheStateValidator m_cacheValidator;
        #endregion

        #region Properties
        public override IPreviewViewModel PreviewModel => m_preview;
        public override IToolsViewModel ToolModel => m_toolsAdapter;
        #endregion

        #region Constructor
        /// <summary>
        /// The order matters here: the preview and the tools adapter are created before
        /// InitializeProperties because it reads m_preview.ViewerContext and registers its items
        /// with m_toolsAdapter.AddTools.
        /// </summary>
        public DLImageToImageViewModel(Experiment experiment, DLImageToImageOperation operation)
                                     : base(experiment, operation)
        {
            m_preview = new Preview(experiment, operation)
            {
                UseOutputStyle = true,
                ShowMultipleOutputColorsWarning = true
            };
            m_toolsAdapter = new ToolsAdapter();

            m_cacheValidator = new OperationCacheStateValidator(operation);
            // The handler stays attached for the view model's lifetime and is detached in
            // DisposeManaged.
            m_cacheValidator.CacheInvalidated += cacheValidator_Invalidated;

            InitializeProperties();
        }

        protected override void DisposeManaged()
        {
            base.DisposeManaged();

            // The handler is detached before the validator is disposed so no invalidation can
            // reach a view model that is being torn down; nulling the field makes a second call
            // skip this block.
            if (m_cacheValidator != null)
            {
                m_cacheValidator.CacheInvalidated -= cacheValidator_Invalidated;
                m_cacheValidator.Dispose();
                m_cacheValidator = null;
            }

            m_preview?.Dispose();
            m_toolsAdapter?.Dispose();

            // Null-conditional calls tolerate adapters that were never created if
            // InitializeProperties did not reach them.
            m_channelsAdapter?.Dispose();
            m_normalizationRangeAdapter?.Dispose();
            m_outputRangeAdapter?.Dispose();
        }
        /// <summary>
        /// Interpret the state invalidation of the SettingsDialog as an invalidation
        /// of the Operation cache. This way, both information is kept in sync.
        /// Being called after the sync to cache was completed, this callback
        /// can be used to operate on the current (i.e., non-cached) state of this image
        /// set.
        /// </summary>
        private void cacheValidator_Invalidated(object sender, EventArgs e)
        {
            Operation.CleanExtremaCache();
        }

        /// <summary>
        /// Same as OperationViewModel::SetAccessInfo
        /// </summary>
        public override void InitializeOperation()
        {
            // The third argument is 0 here and in AsyncLoadONNXModel; the second is 1 here, and
            // AsyncLoadONNXModel later passes the model's input channel count, at least 1, in its
            // place.
            SettingsControlGeneralInitializations.ConnectInputPort(Operation.InputPorts[0], 1, 0);

            // Without a primary input port or an extent, the normalization bounds on the operation
            // are left as they are.
            Extent extent = Operation.GetPrimaryInputPort()?.Extent;
            if (extent != null)
            {
                double minNormalization = 0;
                double maxNormalization = 1;
                // The upper bound is the largest value of the input pixel type, e.g. UInt16 gives
                // the range [0, 65535] and UInt8 gives [0, 255]; Float and any other type give [0,
                // 1].
                switch (extent.PixelType)
                {
                    case PixelType.UInt8: maxNormalization = byte.MaxValue; break;
                    case PixelType.UInt16: maxNormalization = UInt16.MaxValue; break;
                    case PixelType.UInt32: maxNormalization = UInt32.MaxValue; break;
                    case PixelType.Float: default: maxNormalization = 1; break;
                    //float scales are likely normalized to [0;1],
                    // Setting max to 1 makes the position of the marker 
                    // (representing per-class normalization) on the slider closer to the final position
                    // (i.e. before user changes the marker range)
                }
                // Whenever an extent exists, these assignments overwrite any earlier normalization
                // range, which is what the manual range picker starts from.
                Operation.MinNormalization = minNormalization;
                Operation.MaxNormalization = maxNormalization;
            }
        }
        #endregion

        #region Methods
        private void InitializeProperties()
        {
            // True as soon as a path is set, even if its metadata has not loaded or reported an
            // error; all model-specific settings use it for visibility.
            bool hasONNXModel = !string.IsNullOrEmpty(Operation.ModelFilePath);
            // The output range controls appear when the preference asks for them or when the
            // operation already has a customized output range, so an existing customization is
            // still shown with the preference off.
            bool hasOutputRangeSettings = hasONNXModel && (DLPreferences.ShowOutputRange || Operation.CustomizeOutputRange);

            // With no model path these defaults leave the channel count and overlaps effectively
            // unbounded.
            int minChannels = 1;
            int maxChannels = int.MaxValue;
            int maxOverlapX = int.MaxValue;
            int maxOverlapY = int.MaxValue;
            int maxOverlapZ = int.MaxValue;
            bool supports3D = false;

            if (!string.IsNullOrEmpty(Operation.ModelFilePath))
            {
                ModelMetaData metadata = Operation.ONNXModelMetadata;
                // Without usable metadata the channel count is pinned to the current selection,
                // e.g. two selected channels give minimum = maximum = 2; OperationChanged keeps 1
                // to int.MaxValue in that case instead.
                int modelChannels = Operation.Channels.Length;
                if (metadata != null && metadata.ResultStatus.IsError == false)
                {
                    modelChannels = metadata.InputShape.C;
                    // The overlap limit is half the model's tile size, truncated: an input X of
                    // 256 gives 128, and after the "- 1" below the largest allowed overlap is 127;
                    // an odd size of 255 gives 127 and a maximum of 126.
                    maxOverlapX = (int)(metadata.InputShape.X * 0.5);
                    maxOverlapY = (int)(metadata.InputShape.Y * 0.5);
                    maxOverlapZ = (int)(metadata.InputShape.Z * 0.5);
                    supports3D = metadata.Is3D;
                }

                minChannels = modelChannels;
                maxChannels = modelChannels;
            }

            // The file filter depends on UseProtoBuf: only .pb files in that mode, otherwise the
            // listed model extensions plus all files.
            m_modelFilePath = new FilePropertyModel
            {
                Id = "ModelFilePath",
                Name = "Model",
                Description = "Enter the path to a deep learning model.",
                Filter = Operation.UseProtoBuf
                    ? "Protocol Buffer (*.pb)|*.pb"
                    : "DeepLearning Models (*.onnx,*.czmodel,*.czseg,*.czann)|*.onnx;*.czmodel;*.czseg;*.czann|All Files(*.*)|*.*",
                IsExport = false,
                ValueAsString = Operation.ModelFilePath,
            };
            // The old metadata is cleared before the new file is read. The load task is discarded,
            // not awaited, so an exception rethrown by AsyncLoadONNXModel stays in that task
            // instead of reaching this handler.
            m_modelFilePath.PropertyChanged += Update(nameof(m_modelFilePath.ValueAsString), e =>
            {
                Operation.ONNXModelMetadata = null;

                _ = AsyncLoadONNXModel();
            });

            // AllowDuplicates lets the same channel fill more than one model input slot.
            m_channels = new MultipleOptionsPropertyModel<ChannelIdentifierWithComponent>
            {
                Id = "Channels",
                Name = "Channels",
                OptionType = "Channel",
                Description = "Channels to be used for reconstruction.",
                MinimumNumberOfOptions = minChannels,
                MaximumNumberOfOptions = maxChannels,
                AllowDuplicates = true,
                IsVisible = hasONNXModel
            };

            // The adapter converts between the option selection and channel identifiers of the
            // primary input port; it is seeded with the channels already stored on the operation.
            m_channelsAdapter = new ChannelWithComponentAdapter(Operation.GetPrimaryInputPort(), m_channels)
            {
                SelectedInputs = Operation.Channels
            };
            m_channels.PropertyChanged += Update(nameof(m_channels.SelectedTypedOptions), e =>
            {
                Operation.Channels = m_channelsAdapter.SelectedInputs;
            });

            m_normalization = new OptionsPropertyModel<DLNormalizationMode>
            {
                Id = "Normalization",
                Name = "Normalization",
                Description = "Select a normalization range to apply before inference." +
                "\r\nFull range uses the intensity range of the input data pixel type, e.g. for 8bit it is [0,255]." +
                "\r\nData range uses the minimum and maximum values of input data over all timepoints. " +
                "\r\nData range per timepoint, uses the minimum and maximum values of input data per timepoint." +
                "\r\nManual allows users to select any desired range using the picker to be used for all channels and timepoints.",
                IsAdvanced = true,
                AvailableTypedOptions = NormalizationItems,
                SelectedTypedOption = NormalizationItems.FindMatchingOrFirst<DLNormalizationMode>(Operation.Normalization),
                IsVisible = hasONNXModel
            };
            // Besides storing the mode, this toggles the range picker, which is shown only for
            // Manual. The null check is needed because m_normalizationRange is assigned after this
            // handler is attached.
            m_normalization.PropertyChanged += Update(nameof(m_normalization.SelectedTypedOption), e =>
            {
                Operation.Normalization = m_normalization.SelectedTypedOption.Value;
                if (m_normalizationRange != null)
                    m_normalizationRange.IsVisible = m_normalization.IsVisible && Operation.Normalization == DLNormalizationMode.Manual;
            });

            // The Id is the text "MaxNormalization", taken from the operation property name.
            m_normalizationRange = new IntensityRangePropertyModel
            {
                Id = $"{nameof(Operation.MaxNormalization)}",
                Name = "Range",
                Description = "Enter the intensity range distribution manually to use the same range over multiple timepoint/imagesets.",
                IsAdvanced = true,
                IsVisible = hasONNXModel && Operation.Normalization == DLNormalizationMode.Manual,
                LowerValue = Operation.MinNormalization,
                UpperValue = Operation.MaxNormalization
            };
            m_normalizationRange.Tools = new IToolModel[]
            {
                new IntensityToolModel(Operation, m_normalizationRange, m_channelsAdapter),
            };
            // This Update overload receives every property change, so the switch writes only the
            // bound that changed and ignores all other properties.
            m_normalizationRange.PropertyChanged += Update(e =>
            {
                switch (e.PropertyName)
                {
                    case nameof(IntensityRangePropertyModel.LowerValue): Operation.MinNormalization = m_normalizationRange.LowerValue; break;
                    case nameof(IntensityRangePropertyModel.UpperValue): Operation.MaxNormalization = m_normalizationRange.UpperValue; break;
                }
            });
            // Created after the Tools array is set; it links the range model to the preview viewer
            // and to the selected channels.
            m_normalizationRangeAdapter = new IntensityAdapter(m_preview.ViewerContext, m_normalizationRange, m_channelsAdapter, PropertyViewLayoutContainer);

            m_modelInfoSeparator = new SeparatorModel
            {
                Id = $"{nameof(m_modelInfoSeparator)}",
                Name = string.Empty,
                IsAdvanced = true,
                IsVisible = hasONNXModel,
            };

            m_customizeSettings = new BooleanPropertyModel
            {
                Id = $"{nameof(Operation.CustomizeSettings)}",
                Name = "Customize model settings",
                Description = "Check this to customize the input range and minimun overlap used by the model.",
                IsAdvanced = true,
                IsVisible = hasONNXModel,
                Value = Operation.CustomizeSettings
            };
            // One checkbox enables or disables the three overlap fields and the input and
            // prediction ranges; the output range has its own checkbox. The null checks cover
            // fields that are assigned only after this handler is attached.
            m_customizeSettings.PropertyChanged += Update(nameof(m_customizeSettings.Value), e =>
            {
                Operation.CustomizeSettings = m_customizeSettings.Value;
                if (m_minOverlapX != null)
                    m_minOverlapX.IsActive = Operation.CustomizeSettings;
                if (m_minOverlapY != null)
                    m_minOverlapY.IsActive = Operation.CustomizeSettings;
                if (m_minOverlapZ != null)
                    m_minOverlapZ.IsActive = Operation.CustomizeSettings;
                if (m_inputRange != null)
                    m_inputRange.IsActive = Operation.CustomizeSettings;
                if (m_predictionRange != null)
                    m_predictionRange.IsActive = Operation.CustomizeSettings;
            });

            // The fields stay visible but inactive until custom settings are enabled. With no
            // model metadata, Maximum becomes int.MaxValue - 1.
            m_minOverlapX = new IntegerPropertyModel
            {
                Id = $"{nameof(Operation.MinOverlapX)}",
                Name = "Min overlap X",
                Description = "Customize the min overlap used by the model in X direction.",
                IsAdvanced = true,
                IsVisible = hasONNXModel,
                IsActive = Operation.CustomizeSettings,
                Minimum = 0,
                Maximum = maxOverlapX - 1,
                Value = Operation.MinOverlapX,
            };
            m_minOverlapX.PropertyChanged += Update(nameof(m_minOverlapX.Value), e =>
            {
                Operation.MinOverlapX = m_minOverlapX.Value;
            });

            m_minOverlapY = new IntegerPropertyModel
            {
                Id = $"{nameof(Operation.MinOverlapY)}",
                Name = "Min overlap Y",
                Description = "Customize the min overlap used by the model in Y direction.",
                IsAdvanced = true,
                IsVisible = hasONNXModel,
                IsActive = Operation.CustomizeSettings,
                Minimum = 0,
                Maximum = maxOverlapY - 1,
                Value = Operation.MinOverlapY,
            };
            m_minOverlapY.PropertyChanged += Update(nameof(m_minOverlapY.Value), e =>
            {
                Operation.MinOverlapY = m_minOverlapY.Value;
            });

            // Shown only for 3D models. A null overlap on the operation is displayed as 0, and any
            // edit stores a non-null value back.
            m_minOverlapZ = new IntegerPropertyModel
            {
                Id = $"{nameof(Operation.MinOverlapZ)}",
                Name = "Min overlap Z",
                Description = "Customize the min overlap used by the model in Z direction.",
                IsAdvanced = true,
                IsVisible = hasONNXModel && supports3D,
                IsActive = Operation.CustomizeSettings,
                Minimum = 0,
                Maximum = maxOverlapZ - 1,
                Value = Operation.MinOverlapZ ?? default,
            };
            m_minOverlapZ.PropertyChanged += Update(nameof(m_minOverlapZ.Value), e =>
            {
                Operation.MinOverlapZ = m_minOverlapZ.Value;
            });

            // Input and prediction ranges are plain double ranges without intensity tools, unlike
            // the normalization and output ranges.
            m_inputRange = new DoubleRangePropertyModel
            {
                Id = $"{nameof(Operation.MaxValue)}",
                Name = "Input range",
                Description = "Customize the intensity range used by the model for reconstruction. The default is 0 to 1.",
                IsAdvanced = true,
                IsVisible = hasONNXModel,
                IsActive = Operation.CustomizeSettings,
                LowerValue = Operation.MinValue,
                UpperValue = Operation.MaxValue
            };
            m_inputRange.PropertyChanged += Update(e =>
            {
                switch (e.PropertyName)
                {
                    case nameof(DoubleRangePropertyModel.LowerValue): Operation.MinValue = m_inputRange.LowerValue; break;
                    case nameof(DoubleRangePropertyModel.UpperValue): Operation.MaxValue = m_inputRange.UpperValue; break;
                }
            });

            m_predictionRange = new DoubleRangePropertyModel
            {
                Id = $"{nameof(Operation.MaxPrediction)}",
                Name = "Prediction range",
                Description = "Customize the output intensity range of the model. The default is 0 to 1.",
                IsAdvanced = true,
                IsVisible = hasONNXModel,
                IsActive = Operation.CustomizeSettings,
                LowerValue = Operation.MinPrediction,
                UpperValue = Operation.MaxPrediction
            };
            m_predictionRange.PropertyChanged += Update(e =>
            {
                switch (e.PropertyName)
                {
                    case nameof(DoubleRangePropertyModel.LowerValue): Operation.MinPrediction = m_predictionRange.LowerValue; break;
                    case nameof(DoubleRangePropertyModel.UpperValue): Operation.MaxPrediction = m_predictionRange.UpperValue; break;
                }
            });

            m_applyTileBlending = new BooleanPropertyModel
            {
                Id = $"{nameof(Operation.ApplyTileBlending)}",
                Name = "Apply tile blending",
                Description = "Enable blending between neighboring tiles to avoid tiling artifacts in the final result.",
                IsAdvanced = true,
                IsVisible = hasONNXModel,
                Value = Operation.ApplyTileBlending,
            };
            m_applyTileBlending.PropertyChanged += Update(nameof(m_applyTileBlending.Value), e =>
            {
                Operation.ApplyTileBlending = m_applyTileBlending.Value;
            });

            // Visibility here is computed once from the preference; later changes arrive through
            // OperationChanged.
            m_customizeOutputRange = new BooleanPropertyModel
            {
                Id = $"{nameof(Operation.CustomizeOutputRange)}",
                Name = "Customize operation output range",
                Description = "Define intensity range for output channels. Default is the full range of imageset pixeltype.",
                IsAdvanced = true,
                IsVisible = hasOutputRangeSettings,
                Value = Operation.CustomizeOutputRange,
            };
            // The output range can be edited only while this is checked; the null check covers
            // m_outputRange, which is created below.
            m_customizeOutputRange.PropertyChanged += Update(nameof(m_customizeOutputRange.Value), e =>
            {
                Operation.CustomizeOutputRange = m_customizeOutputRange.Value;
                if (m_outputRange != null)
                    m_outputRange.IsActive = Operation.CustomizeOutputRange;
            });

            m_outputRange = new IntensityRangePropertyModel
            {
                Id = $"{nameof(Operation.OutputMaxValue)}",
                Name = "Output range",
                Description = "Define intensity range for output channels. Default is the full range of imageset pixeltype.",
                IsAdvanced = true,
                IsVisible = hasOutputRangeSettings,
                IsActive = Operation.CustomizeOutputRange,
                LowerValue = Operation.OutputMinValue,
                UpperValue = Operation.OutputMaxValue
            };
            // Like the normalization range, the output range gets an intensity tool bound to the
            // operation and the channel selection.
            m_outputRange.Tools = new IToolModel[]
            {
                new IntensityToolModel(Operation, m_outputRange, m_channelsAdapter),
            };
            m_outputRange.PropertyChanged += Update(e =>
            {
                switch (e.PropertyName)
                {
                    case nameof(IntensityRangePropertyModel.LowerValue): Operation.OutputMinValue = m_outputRange.LowerValue; break;
                    case nameof(IntensityRangePropertyModel.UpperValue): Operation.OutputMaxValue = m_outputRange.UpperValue; break;
                }
            });
            m_outputRangeAdapter = new IntensityAdapter(m_preview.ViewerContext, m_outputRange, m_channelsAdapter, PropertyViewLayoutContainer);

            // Items holds every model in this order, and the same array is handed to the tools
            // adapter.
            Items = new PropertyModelBase[] {
                m_modelFilePath,
                m_channels,
                m_normalization,
                m_normalizationRange,
                m_modelInfoSeparator,
                m_customizeSettings,
                m_minOverlapX,
                m_minOverlapY,
                m_minOverlapZ,
                m_inputRange,
                m_predictionRange,
                m_applyTileBlending,
                m_customizeOutputRange,
                m_outputRange
            };

            // Registers the tools of the listed models, including the intensity tools attached to
            // the two range models.
            m_toolsAdapter.AddTools(Items);
        }

        /// <summary>
        /// The reverse of InitializeProperties: each call refreshes every model from the operation,
        /// whatever propertyName says.
        /// </summary>
        protected override void OperationChanged(string propertyName)
        {
            // While BlockRunningOperation is set, nothing is refreshed and the panel keeps its
            // current values until a later notification.
            if (Operation.BlockRunningOperation != null)
                return;

            bool hasONNXModel = !string.IsNullOrEmpty(Operation.ModelFilePath);
            bool hasOutputRangeSettings = hasONNXModel && (DLPreferences.ShowOutputRange || Operation.CustomizeOutputRange);

            int minChannels = 1;
            int maxChannels = int.MaxValue;
            int maxOverlapX = int.MaxValue;
            int maxOverlapY = int.MaxValue;
            int maxOverlapZ = int.MaxValue;
            bool supports3D = false;

            if (!string.IsNullOrEmpty(Operation.ModelFilePath))
            {
                ModelMetaData metadata = Operation.ONNXModelMetadata;
                // Channel limits follow the model only when its metadata loaded without error;
                // otherwise any number of channels from 1 upward is allowed.
                if (metadata != null && metadata.ResultStatus.IsError == false)
                {
                    minChannels = metadata.InputShape.C;
                    maxChannels = metadata.InputShape.C;
                    maxOverlapX = (int)(metadata.InputShape.X * 0.5);
                    maxOverlapY = (int)(metadata.InputShape.Y * 0.5);
                    maxOverlapZ = (int)(metadata.InputShape.Z * 0.5);
                    supports3D = metadata.Is3D;
                }
            }

            // Every assignment is guarded so the refresh tolerates fields that
            // InitializeProperties has not assigned yet.
            if (m_modelFilePath != null)
                m_modelFilePath.ValueAsString = Operation.ModelFilePath;
            // Only here is the model path field hidden; it is visible only for the ONNXSemantic
            // model type.
            if (m_modelFilePath != null)
                m_modelFilePath.IsVisible = Operation.ModelType == DLModelTypes.ONNXSemantic;

            if (m_channels != null)
                m_channels.MinimumNumberOfOptions = minChannels;
            if (m_channels != null)
                m_channels.MaximumNumberOfOptions = maxChannels;
            if (m_channels != null)
                m_channels.IsVisible = hasONNXModel;
            if (m_channelsAdapter != null)
                m_channelsAdapter.SelectedInputs = Operation.Channels;

            // The mode is reselected from the shared NormalizationItems array, and the manual
            // range is shown only for Manual mode.
            if (m_normalization != null)
                m_normalization.SelectedTypedOption = NormalizationItems.FindMatchingOrFirst<DLNormalizationMode>(Operation.Normalization);
            if (m_normalization != null)
                m_normalization.IsVisible = hasONNXModel;
            if (m_normalizationRange != null)
                m_normalizationRange.IsVisible = hasONNXModel && Operation.Normalization == DLNormalizationMode.Manual;
            if (m_normalizationRange != null)
                m_normalizationRange.LowerValue = Operation.MinNormalization;
            if (m_normalizationRange != null)
                m_normalizationRange.UpperValue = Operation.MaxNormalization;

            if (m_modelInfoSeparator != null)
                m_modelInfoSeparator.IsVisible = hasONNXModel;
            if (m_customizeSettings != null)
                m_customizeSettings.IsVisible = hasONNXModel;
            if (m_customizeSettings != null)
                m_customizeSettings.Value = Operation.CustomizeSettings;

            if (m_minOverlapX != null)
                m_minOverlapX.IsVisible = hasONNXModel;
            if (m_minOverlapX != null)
                m_minOverlapX.IsActive = Operation.CustomizeSettings;
            // The limit is recomputed each time, so switching to a model with a smaller tile
            // lowers the allowed overlap, e.g. a 128-wide tile gives 63.
            if (m_minOverlapX != null)
                m_minOverlapX.Maximum = maxOverlapX - 1;
            if (m_minOverlapX != null)
                m_minOverlapX.Value = Operation.MinOverlapX;

            if (m_minOverlapY != null)
                m_minOverlapY.IsVisible = hasONNXModel;
            if (m_minOverlapY != null)
                m_minOverlapY.IsActive = Operation.CustomizeSettings;
            if (m_minOverlapY != null)
                m_minOverlapY.Maximum = maxOverlapY - 1;
            if (m_minOverlapY != null)
                m_minOverlapY.Value = Operation.MinOverlapY;

            if (m_minOverlapZ != null)
                m_minOverlapZ.IsVisible = hasONNXModel && supports3D;
            if (m_minOverlapZ != null)
                m_minOverlapZ.IsActive = Operation.CustomizeSettings;
            if (m_minOverlapZ != null)
                m_minOverlapZ.Maximum = maxOverlapZ - 1;
            // As in InitializeProperties, a null Z overlap is shown as 0.
            if (m_minOverlapZ != null)
                m_minOverlapZ.Value = Operation.MinOverlapZ ?? default;

            if (m_inputRange != null)
                m_inputRange.IsVisible = hasONNXModel;
            if (m_inputRange != null)
                m_inputRange.IsActive = Operation.CustomizeSettings;
            if (m_inputRange != null)
                m_inputRange.LowerValue = Operation.MinValue;
            if (m_inputRange != null)
                m_inputRange.UpperValue = Operation.MaxValue;

            if (m_predictionRange != null)
                m_predictionRange.IsVisible = hasONNXModel;
            if (m_predictionRange != null)
                m_predictionRange.IsActive = Operation.CustomizeSettings;
            if (m_predictionRange != null)
                m_predictionRange.LowerValue = Operation.MinPrediction;
            if (m_predictionRange != null)
                m_predictionRange.UpperValue = Operation.MaxPrediction;

            if (m_applyTileBlending != null)
                m_applyTileBlending.IsVisible = hasONNXModel;
            if (m_applyTileBlending != null)
                m_applyTileBlending.Value = Operation.ApplyTileBlending;

            // Both output range controls follow the same visibility rule computed from the
            // preference and the customization flag.
            if (m_customizeOutputRange != null)
                m_customizeOutputRange.IsVisible = hasOutputRangeSettings;
            if (m_customizeOutputRange != null)
                m_customizeOutputRange.Value = Operation.CustomizeOutputRange;
            if (m_outputRange != null)
                m_outputRange.IsVisible = hasOutputRangeSettings;
            if (m_outputRange != null)
                m_outputRange.IsActive = Operation.CustomizeOutputRange;
            if (m_outputRange != null)
                m_outputRange.LowerValue = Operation.OutputMinValue;
            if (m_outputRange != null)
                m_outputRange.UpperValue = Operation.OutputMaxValue;
        }


        /// <summary>
        /// Runs at most one metadata read per call. It disables the path field and brackets the
        /// work with BeginLoadingModel and EndLoadingModel. The file is read on a worker thread,
        /// the result is applied on the UI thread, and any exception is rethrown only after
        /// cleanup.
        /// </summary>
        private async Task AsyncLoadONNXModel()
        {
            // The most long-running part, which should not block the UI
            string modelFilePath = m_modelFilePath?.ValueAsString;
            if (m_modelFilePath != null)
                m_modelFilePath.IsEnabled = false;
            Operation.BeginLoadingModel();

            Exception exception = null;
            try
            {
                // Task.Run moves the file read off the UI thread; the continuation after it is not
                // assumed to be on the UI thread, so later state changes go through
                // BrowserUI.RunAsync.
                var metadata = await Task.Run(() => ModelMetaData.Load(modelFilePath));

                await BrowserUI.RunAsync(() =>
                {
                    // Avoid race-conditions if file name was changed again,
                    // while loading metadata in background.
                    if (m_modelFilePath?.ValueAsString == modelFilePath)
                    {
                        // The metadata is applied only if the path field still holds the file that
                        // was read, so a stale result from an earlier selection is dropped.
                        Operation.SetONNXModelInfo(modelFilePath, metadata, true, true);
                        int inputChannels = 0;
                        // The metadata is read back from the operation after SetONNXModelInfo
                        // instead of using the local value, so the port is connected to match what
                        // the operation now holds.
                        ModelMetaData newMetaData = Operation.ONNXModelMetadata;
                        if (newMetaData != null && newMetaData.ResultStatus.IsError == false)
                        {
                            inputChannels = newMetaData.InputShape.C;
                            // The port is reconnected with the model's channel count, e.g. C = 3
                            // gives 3, while C = 0 is raised to 1.
                            SettingsControlGeneralInitializations.ConnectInputPort(Operation.InputPorts[0],
                            Math.Max(1, inputChannels), 0);
                        }
                    }
                });
            }
            catch (Exception ex)
            {
                // The exception is held rather than rethrown here so that EndLoadingModel and
                // re-enabling the path field still run after a failed load.
                exception = ex;
            }

            // This cleanup runs after both success and failure. The held exception is then
            // rethrown through ExceptionDispatchInfo, which keeps its original stack trace for
            // whoever observes the task.
            await BrowserUI.RunAsync(() =>
            {
                Operation.EndLoadingModel();
                if (m_modelFilePath != null)
                    m_modelFilePath.IsEnabled = true;
            });

            // propagate exceptions for the caller
            if (exception != null)
                ExceptionDispatchInfo.Capture(exception).Throw();
        }
        #endregion
    }
}
