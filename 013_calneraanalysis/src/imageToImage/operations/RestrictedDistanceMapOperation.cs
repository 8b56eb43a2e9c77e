/*
 * Runs the distance-map filter as a voxel image operation and stores its options in a
 * JSON-serialized settings object. The property setters change only m_settings and raise change
 * notifications. UpdateOperationFromSettings copies the values to the filter and to the strategy,
 * and it runs at construction, after loading and at the start of Configure. Configure then checks
 * the maximum distance against the input pixel size. During image creation, output channels get a
 * three-point color gradient and a value range.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Xml;

using calnera.analysis.core;
using calnera.analysis.design;
using calnera.analysis.imageProcessing.filters;
using calnera.analysis.imageProcessing.operations;
using calnera.analysis.utils;
using calnera.ImageAbstraction;
using calnera.processing;
using calnera.processing.settings;
using calnera.units;

using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace calnera.analysis.imageToImage.operations
{
    /// <summary>
    /// Plain public fields, written as a whole by JsonConvert in SaveSettings. OutputMode is
    /// written as its enum name rather than a number.
    /// </summary>
    [Obfuscation(Exclude = true, ApplyToMembers = true)]
    class RestrictedDistanceMapOperationSettings
    {
        public bool PerformPlaneWise;
        public double Threshold;
        public bool InsideIsPositive;
        public double MaxDistance;
        [JsonConverter(typeof(StringEnumConverter))]
        public VoxelOperationOutputMode OutputMode;
        public string OutputFilePath;
        public bool CreateNewChannels;

        public static RestrictedDistanceMapOperationSettings CreateDefault()
        {
            return new RestrictedDistanceMapOperationSettings
            {
                PerformPlaneWise = false,
                MaxDistance = 127,
                Threshold = 128,
                InsideIsPositive = false,
                OutputMode = VoxelOperationOutputMode.TempDocument,
                OutputFilePath = string.Empty,
                CreateNewChannels = false
            };
        }
    }

    /// <summary>
    /// The operation is registered under RestrictedDistanceMapOperationID;
    /// AnalysisRegionGrowingOperationProvider registers this type.
    /// </summary>
    [Operation(RestrictedDistanceMapOperationID, Name = "Distance Map", CategoryId = "operation.category.voxel", HelpId = 1089)]
    public class RestrictedDistanceMapOperation : ImageToImageOperation
    {
        public const string RestrictedDistanceMapOperationID = "calnera.analysis.voxel.RestrictedDistanceMap";
        /// <summary>
        /// In Configure this caps MaxDistance at 256 of the smallest pixel edge.
        /// </summary>
        public const int MaxDistanceInVoxels = 256;
        private RestrictedDistanceMapOperationSettings m_settings;

        public RestrictedDistanceMapOperation(OperationDescriptor descriptor)
            : base(descriptor)
        {
            // Filter has to be set before UpdateOperationFromSettings, because that method casts
            // Filter and writes to it.
            Filter = new RestrictedDistanceMapFilter();
            m_settings = RestrictedDistanceMapOperationSettings.CreateDefault();
            UpdateOperationFromSettings();
        }

        public override bool RequiresAdditionalPlanesFor2DPreview
        {
            // Preview needs extra planes only when the distance is computed in 3D, that is, when
            // it is not computed plane by plane.
            get { return !PerformPlaneWise; }
        }

        #region public Properties (scripting)
        [Scriptable]
        public double Threshold
        {
            get { return m_settings.Threshold; }
            // The filter is not touched here; it picks up the new value at the next Configure or
            // settings load.
            set
            {
                if (Threshold != value)
                {
                    m_settings.Threshold = value;
                    OnPropertyChanged(nameof(Threshold));
                }
            }
        }

        [Scriptable(Name = "MaxDistance")]
        public UnitValue MaxDistanceUnitValue
        {
            // The stored MaxDistance is treated as micrometers when shown to scripts. The setter
            // keeps the numeric Value of the unit setting it is given.
            get { return Length.Micrometers(MaxDistance).AsUnitValue(); }
            set
            {
                MaxDistance = value.AsUnitSetting().Value;
            }
        }

        public double MaxDistance
        {
            get { return m_settings.MaxDistance; }
            set
            {
                if (MaxDistance != value)
                {
                    m_settings.MaxDistance = value;
                    OnPropertyChanged(nameof(MaxDistance));
                }
            }
        }

        [Scriptable]
        public bool InsideIsPositive
        {
            get { return m_settings.InsideIsPositive; }
            set
            {
                if (InsideIsPositive != value)
                {
                    m_settings.InsideIsPositive = value;
                    OnPropertyChanged(nameof(InsideIsPositive));
                }
            }
        }
        #endregion public Properties (scripting)
        public override bool PerformPlaneWise
        {
            get { return m_settings.PerformPlaneWise; }
            set
            {
                if (PerformPlaneWise != value)
                {
                    m_settings.PerformPlaneWise = value;
                    OnPropertyChanged(nameof(PerformPlaneWise));
                    // Switching plane-wise mode also changes the plane-wise settings and whether
                    // the 2D preview is accurate, so both are notified.
                    OnPlaneWiseSettingsChanged();
                    OnIs2DPreviewAccurateChanged();
                }
            }
        }

        public override VoxelOperationOutputMode OutputMode
        {
            get { return m_settings.OutputMode; }
            set
            {
                if (OutputMode != value)
                {
                    m_settings.OutputMode = value;
                    OnPropertyChanged(nameof(OutputMode));
                }
            }
        }

        public override string OutputFilePath
        {
            get
            {
                return m_settings.OutputFilePath;
            }
            set
            {
                if (OutputFilePath != value)
                {
                    m_settings.OutputFilePath = value;
                    OnPropertyChanged(nameof(OutputFilePath));
                }
            }
        }

        public override bool CreateNewChannels
        {
            get
            {
                return m_settings.CreateNewChannels;
            }
            set
            {
                if (CreateNewChannels != value)
                {
                    m_settings.CreateNewChannels = value;
                    OnPropertyChanged(nameof(CreateNewChannels));
                }
            }
        }

        public override void LoadJsonSettings(string json, ISettingsErrorHandler errorHandler)
        {
            // Missing or bad JSON falls back to the CreateDefault factory through the base helper.
            // The result is then pushed to the filter and the strategy.
            m_settings = LoadJsonSettings(json, errorHandler, RestrictedDistanceMapOperationSettings.CreateDefault);
            UpdateOperationFromSettings();
        }

        public override void SaveSettings(XmlElement element, SerializationContext context)
        {
            // The whole settings object is stored as JSON text inside the XML element.
            element.InnerText = JsonConvert.SerializeObject(m_settings);
        }

        /// <summary>
        /// Setting the filter properties clears its processing buffer only for values that differ,
        /// so calling this again with unchanged settings does no extra work.
        /// </summary>
        private void UpdateOperationFromSettings()
        {
            var filter = Filter as RestrictedDistanceMapFilter;
            filter.Threshold = m_settings.Threshold;
            filter.InsideIsPositive = m_settings.InsideIsPositive;
            filter.MaxDistance = m_settings.MaxDistance;

            Strategy.PerformPlaneWise = m_settings.PerformPlaneWise;
        }

        public override OperationResult Configure()
        {
            // update filter settings
            UpdateOperationFromSettings();

            // base.Configure runs after the filter is synced, so it sees the current values.
            var baseResult = base.Configure();

            // check remaining operation specific settings
            if (baseResult.IsError)
            {
                return baseResult;
            }
            // Only the first input port is checked; without a connection or extent the operation
            // is not ready.
            var inputPort = InputPorts[0];
            if (!inputPort.IsConnected)
            {
                return OperationResult.Error("no input data");
            }
            var pixelInformation = inputPort.Extent;
            if (pixelInformation == null)
            {
                return OperationResult.Error("no input data");
            }

            // check maximum distance
            var pixelDistance = Math.Min(pixelInformation.PixelSize.X, pixelInformation.PixelSize.Y);
            // The smallest pixel edge sets the step. Z counts only when the operation runs in 3D.
            if (ExecutesIn3D(pixelInformation))
            {
                pixelDistance = Math.Min(pixelDistance, pixelInformation.PixelSize.Z);
            }

            // Example: 3D pixels of 0.5 × 0.5 × 2 µm give a pixel distance of 0.5 and a limit of
            // 256 × 0.5 = 128 µm. A MaxDistance from 0.5 to 128 passes.
            var maxDistance = MaxDistanceInVoxels * pixelDistance;
            var filter = Filter as RestrictedDistanceMapFilter;
            if (filter.MaxDistance > maxDistance)
            {
                return OperationResult.Error("Max. distance has to be less than " + Length.Micrometers(maxDistance).AsUnitValue().StringValue);
            }
            if (filter.MaxDistance < pixelDistance)
            {
                return OperationResult.Error("Max. distance has to be at least " + Length.Micrometers(pixelDistance).AsUnitValue().StringValue);
            }

            return baseResult;
        }

        #region overrides for image creation
        protected override void SetColorRangeToCustom(ChannelIdentifier[] channels)
        {
            var filter = Filter as RestrictedDistanceMapFilter;
            var outputStorage = GetOutputStorage<VoxelStorage>(0);
            var pixelInformation = outputStorage.Extent.PixelType.Info();
            // Floating-point output gets a range of ±MaxDistance, for example −10 to 10 for a
            // MaxDistance of 10. Integer output gets a range from 0 to the largest value of the
            // pixel type.
            var min = pixelInformation.IsFloatingPoint ? -filter.MaxDistance : 0.0;
            var max = pixelInformation.IsFloatingPoint ?  filter.MaxDistance : pixelInformation.MaxValue;
            foreach (var channel in channels)
            {
                UpdateChannelSettings(outputStorage, channel, min, max);
            }
        }

        /// <summary>
        /// Builds a gradient from foreground color through black to background color and applies
        /// the given range to a single channel.
        /// </summary>
        private void UpdateChannelSettings(VoxelStorage storage, ChannelIdentifier channel, double min, double max)
        {
            var channelSettings = storage.GetChannelSettings(channel);
            var lastColor = channelSettings.Gradient.ControlPoints.Last().Color;

            Color backgroundColor;
            Color foregroundColor;
            // A gray last gradient color gives no usable hue, so fixed magenta and green are used.
            // Otherwise the last color and its inverse are used.
            if (utils.ColorUtils.IsGrayScaleColor(lastColor))
            {
                backgroundColor = Color.Magenta;
                foregroundColor = Color.Green;
            }
            else
            {
                backgroundColor = utils.ColorUtils.GetInvertColor(lastColor);
                foregroundColor = lastColor;
            }
            var invert = (Filter as RestrictedDistanceMapFilter).InsideIsPositive;
            // With InsideIsPositive the two end colors swap places, so each side of the object
            // keeps the same color when the sign flips.
            if (invert)
            {
                var tmpColor = backgroundColor;
                backgroundColor = foregroundColor;
                foregroundColor = tmpColor;
            }

            // Black sits at the middle position of the gradient, between the two end colors.
            channelSettings.Gradient = new ColorGradient
            {
                ControlPoints = new[]
                {
                    new GradientPoint(foregroundColor, 0f),
                    new GradientPoint(Color.Black, 0.5f),
                    new GradientPoint(backgroundColor, 1f)
                }
            };
            channelSettings.SetRange(min, max);

            // The changed settings are written back through SetChannelSettings.
            storage.SetChannelSettings(channel, channelSettings);
        }
        #endregion overrides for image creation
    }
}
