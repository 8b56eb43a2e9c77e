/*
 * Inverts voxel intensities with one fixed InvertIntensityFilter, so there is no method choice.
 * InvertOperationSettings holds only color-range, plane-wise and output options, saved as JSON.
 * UpdateOperationFromSettings copies MaintainColorRange to the filter and PerformPlaneWise to the
 * strategy; the constructor, LoadJsonSettings and Configure all run it. SetColorRangeToCustom
 * flips each output channel's display range within its pixel type.
 */
using calnera.analysis.core;
using calnera.analysis.design;
using calnera.analysis.imageProcessing.operations;
using calnera.analysis.imageToImage.filters.intensity;
using calnera.analysis.preferences;
using calnera.analysis.utils;
using calnera.ImageAbstraction;
using Newtonsoft.Json;
using System.Reflection;

namespace calnera.analysis.imageToImage.operations
{
    /// <summary>
    /// Settings for invert operation
    /// </summary>
    [System.Reflection.Obfuscation]
    internal class InvertOperationSettings
    {
        /// <summary>
        /// Perform operation plane wise
        /// </summary>
        public bool PerformPlaneWise;

        /// <summary>
        /// Keep color range
        /// </summary>
        public bool MaintainColorRange;

        /// <summary>
        /// Output mode
        /// </summary>
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public VoxelOperationOutputMode OutputMode;

        /// <summary>
        /// Output file path
        /// </summary>
        public string OutputFilePath;

        /// <summary>
        /// Create new channels for outputs
        /// </summary>
        public bool CreateNewChannels;

        /// <summary>
        /// Settings with default values
        /// </summary>
        public static InvertOperationSettings CreateDefault()
        {
            // MaintainColorRange follows the analysis preference at the moment defaults are
            // created; everything else is fixed.
            return new InvertOperationSettings()
            {
                PerformPlaneWise = false,
                MaintainColorRange = AnalysisPreferences.Get().VoxelOperationsMaintainColorRange,
                OutputMode = VoxelOperationOutputMode.NewDocument,
                OutputFilePath = string.Empty,
                CreateNewChannels = false
            };
        }
    }

    /// <summary>
    /// Invert operation
    /// </summary>
    [Operation(Id,
        Name = "Invert",
        CategoryId = "operation.category.voxel",
        HelpId = 1080)]
    public class InvertImageToImageOperation : ImageToImageOperation
    {
        #region Constants and Fields

        public const string Id = "calnera.analysis.voxel.Invert";

        // settings to be stored and loaded
        private InvertOperationSettings m_settings;

        #endregion

        #region Constructors

        /// <summary>
        ///  Constructor
        /// </summary>
        /// <param name="descriptor"></param>
        public InvertImageToImageOperation(OperationDescriptor descriptor) : base(descriptor)
        {
            // Filter is assigned once here and never replaced. It must exist before
            // UpdateOperationFromSettings, which casts it.
            Filter = new InvertIntensityFilter();

            m_settings = InvertOperationSettings.CreateDefault();

            // update underlying operation and save defaults as current values  
            UpdateOperationFromSettings();
        }
        #endregion                

        #region Properties

        /// <summary>
        /// Constant false, independent of PerformPlaneWise, and the PerformPlaneWise setter raises
        /// no OnIs2DPreviewAccurateChanged.
        /// </summary>
        public override bool RequiresAdditionalPlanesFor2DPreview => false;

        [Scriptable()]
        public bool MaintainColorRange
        {
            get { return m_settings.MaintainColorRange; }
            set
            {
                if (MaintainColorRange != value)
                {
                    m_settings.MaintainColorRange = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// The value reaches the processing strategy through UpdateOperationFromSettings, not
        /// directly from this setter.
        /// </summary>
        public override bool PerformPlaneWise
        {
            get { return m_settings.PerformPlaneWise; }
            set
            {
                if (PerformPlaneWise != value)
                {
                    m_settings.PerformPlaneWise = value;
                    OnPropertyChanged();
                    OnPlaneWiseSettingsChanged();
                }
            }
        }

        #region Output

        public override VoxelOperationOutputMode OutputMode
        {
            get { return m_settings.OutputMode; }
            set
            {
                if (OutputMode != value)
                {
                    m_settings.OutputMode = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// File path to the output file the operation should write to.
        /// Will be used when <see cref="OutputMode"/> is set to <see cref="VoxelOperationOutputMode.AsNewFile_OpenAfterExecute"/>
        /// </summary>
        public override string OutputFilePath
        {
            get { return m_settings.OutputFilePath; }
            set
            {
                if (OutputFilePath != value)
                {
                    m_settings.OutputFilePath = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Determines if a new channel should be created for the output
        /// </summary>
        public override bool CreateNewChannels
        {
            get { return m_settings.CreateNewChannels; }
            set
            {
                if (CreateNewChannels != value)
                {
                    m_settings.CreateNewChannels = value;
                    OnPropertyChanged();
                }
            }
        }

        #endregion

        #endregion
        #region Mandatory members

        public override void LoadJsonSettings(string json, ISettingsErrorHandler errorHandler)
        {
            // Replaces all settings, then pushes them to the existing filter and strategy.
            m_settings = LoadJsonSettings(json, errorHandler, InvertOperationSettings.CreateDefault);
            UpdateOperationFromSettings();
        }

        /// <summary>
        /// Saves the settings as JSON into the given element.
        /// </summary>
        public override void SaveSettings(System.Xml.XmlElement element, SerializationContext context)
        {
            // Only m_settings is serialised; the filter is fixed and needs no saved state.
            element.InnerText = JsonConvert.SerializeObject(m_settings);
        }
        #endregion

        #region private members

        private void UpdateOperationFromSettings()
        {
            // No method switch is needed, because the constructor already set the only filter type
            // this operation uses.
            var invert = Filter as InvertIntensityFilter;
            invert.MaintainColorRange = m_settings.MaintainColorRange;

            Strategy.PerformPlaneWise = m_settings.PerformPlaneWise;
        }

        #endregion
        #region Overrides of Operation

        /// <inheritdoc />
        public override OperationResult Configure()
        {
            // take values from settings in to see if things changed
            UpdateOperationFromSettings();

            // No input-port or filter check of its own; readiness depends only on base.Configure.
            return base.Configure();
        }


        protected override void SetColorRangeToCustom(ChannelIdentifier[] outputChannels)
        {
            // Display ranges are adjusted on the first output storage, for each output channel
            // passed in.
            var outputVoxelStorage = GetOutputStorage<VoxelStorage>(0);
            foreach (var channel in outputChannels)
            {
                var pixelTypeInformation = channel.PixelType.Info();
                // Integer types mirror around their maximum value, while floating-point types
                // mirror around zero, which simply negates the range.
                var bothEnds = pixelTypeInformation.IsFloatingPoint ? 0d: pixelTypeInformation.MaxValue;

                var channelSetting = outputVoxelStorage.GetChannelSettings(channel);

                // Subtracting reverses the order, so the old maximum gives the new lower bound.
                // For example, if MaxValue is 255, a range of 10..200 becomes 55..245; a float
                // range of 0.2..0.8 becomes -0.8..-0.2.
                var invertedMax = bothEnds - channelSetting.RangeMax;
                var invertedMin = bothEnds - channelSetting.RangeMin;

                // invertedMax is passed first because it is now the smaller value.
                channelSetting.SetRange(invertedMax, invertedMin);
                outputVoxelStorage.SetChannelSettings(channel, channelSetting);
            }
        }

        #endregion
    }
}
