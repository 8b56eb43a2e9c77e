using calnera.analysis.core;
using calnera.analysis.design;
using calnera.analysis.segmentation.labelers;
using calnera.analysis.segmentation.strategies;
using calnera.analysis.preferences;
using calnera.ImageAbstraction;
using Newtonsoft.Json.Converters;
using System.Linq;
using System.Reflection;
using System.Xml;
using Newtonsoft.Json;

namespace calnera.analysis.segmentation.operations
{
    /// <summary>
    /// Settings object for <see cref="RGBThresholdSettingsUI"/>.
    /// </summary>
    [Obfuscation]
    internal class RGBThresholdOperationSettings
    {
        /// <summary>
        /// Name Pattern for all objects created by this segmentation.
        /// </summary>
        public string ObjectNamePattern;

        /// <summary>
        /// Type of connectivity that is used to build the mask.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public ConnectivityType Connectivity;

        /// <summary>
        /// Perform segmentation plane-wise.
        /// </summary>
        public bool PerformPlaneWise;

        /// <summary>
        /// Parts within an object with holes are allowed.
        /// </summary>
        public bool AllowHoles;

        /// <summary>
        /// Is red channel threshold set?
        /// </summary>
        public bool IsRedChannelEnabled { get; set; }
        /// <summary>
        /// Lower threshold for red channel.
        /// </summary>
        public int LowerThresholdRed { get; set; }
        /// <summary>
        /// Upper threshold for red channel.
        /// </summary>
        public int UpperThresholdRed { get; set; }

        /// <summary>
        /// Is green channel threshold set?
        /// </summary>
        public bool IsGreenChannelEnabled { get; set; }
        /// <summary>
        /// Lower threshold for green channel.
        /// </summary>
        public int LowerThresholdGreen { get; set; }
        /// <summary>
        /// Upper threshold for green channel.
        /// </summary>
        public int UpperThresholdGreen { get; set; }

        /// <summary>
        /// Is blue channel threshold set?
        /// </summary>
        public bool IsBlueChannelEnabled { get; set; }
        /// <summary>
        /// Lower threshold for blue channel.
        /// </summary>
        public int LowerThresholdBlue { get; set; }
        /// <summary>
        /// Upper threshold for blue channel.
        /// </summary>
        public int UpperThresholdBlue { get; set; }

        /// <summary>
        /// Create settings object with default values.
        /// </summary>
        /// <returns></returns>
        public static RGBThresholdOperationSettings CreateDefault()
        {
            // Note: This is only used to deserialize an empty settings object from JSON, hence default values are possible.
            var prefs = AnalysisPreferences.Get();

            // Each channel defaults to the range 128 to 255 and is enabled; lower must not exceed
            // upper for Configure to succeed.
            var settings = new RGBThresholdOperationSettings
            {
                ObjectNamePattern = prefs.ObjectNamePattern,
                Connectivity = prefs.Connectivity,

                PerformPlaneWise = false,
                AllowHoles = prefs.AllowHoles,

                IsRedChannelEnabled = true,
                LowerThresholdRed = 128,
                UpperThresholdRed = 255,

                IsGreenChannelEnabled = true,
                LowerThresholdGreen = 128,
                UpperThresholdGreen = 255,

                IsBlueChannelEnabled = true,
                LowerThresholdBlue = 128,
                UpperThresholdBlue = 255,
            };

            return settings;
        }
    }

    /// <summary>
    /// Operation that performs a segmentation based on an user defined RGB threshold.
    /// </summary>
    [Operation(ID, Name = "RGB Threshold Segmenter", ShortName = "RGB Threshold", CategoryId = "operation.category.segmentation", HelpId = 1033)]
    public class RGBThresholdSegmentationOperation : SegmentationOperation
    {
        /// <summary>
        /// ID
        /// </summary>
        public new const string ID = "calnera.analysis.segmentation.RGBThreshold";

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="descriptor"></param>
        public RGBThresholdSegmentationOperation(OperationDescriptor descriptor) : base(descriptor)
        {
            // Strategy is not replaced here, so this operation uses whatever strategy the base
            // class sets.
            Labeler = new RGBThresholdLabeler();

            // The input need not be connected beforehand, because Configure connects the primary
            // port to the channels itself.
            base.InputPorts[0].MustBeConnected = false;
            // Multi-component channels are accepted because the thresholds apply per colour
            // component.
            base.InputPorts[0].SupportsMultiComponentChannels
                = true;
        }

        /// <summary>
        /// Gets/sets the lower threshold for red channel.
        /// </summary>
        [Scriptable]
        public int LowerThresholdRed
        {
            get
            {
                return (Labeler as RGBThresholdLabeler).LowerThresholdRed;
            }
            set
            {
                if (LowerThresholdRed != value)
                {
                    (Labeler as RGBThresholdLabeler).LowerThresholdRed = value;

                    OnPropertyChanged(nameof(LowerThresholdRed));
                }
            }
        }

        /// <summary>
        /// Gets/sets the lower threshold for green channel.
        /// </summary>
        [Scriptable]
        public int LowerThresholdGreen
        {
            get
            {
                return (Labeler as RGBThresholdLabeler).LowerThresholdGreen;
            }
            set
            {
                if (LowerThresholdGreen != value)
                {
                    (Labeler as RGBThresholdLabeler).LowerThresholdGreen = value;

                    OnPropertyChanged(nameof(LowerThresholdGreen));
                }
            }
        }

        /// <summary>
        /// Gets/sets the lower threshold for blue channel.
        /// </summary>
        [Scriptable]
        public int LowerThresholdBlue
        {
            get
            {
                return (Labeler as RGBThresholdLabeler).LowerThresholdBlue;
            }
            set
            {
                if (LowerThresholdBlue != value)
                {
                    (Labeler as RGBThresholdLabeler).LowerThresholdBlue = value;

                    OnPropertyChanged(nameof(LowerThresholdBlue));
                }
            }
        }
        
        /// <summary>
        /// Gets/sets the upper threshold for red channel.
        /// </summary>
        [Scriptable]
        public int UpperThresholdRed
        {
            get
            {
                return (Labeler as RGBThresholdLabeler).UpperThresholdRed;
            }
            set
            {
                if (UpperThresholdRed != value)
                {
                    (Labeler as RGBThresholdLabeler).UpperThresholdRed = value;

                    OnPropertyChanged(nameof(UpperThresholdRed));
                }
            }
        }

        /// <summary>
        /// Gets/sets the upper threshold for green channel.
        /// </summary>
        [Scriptable]
        public int UpperThresholdGreen
        {
            get
            {
                return (Labeler as RGBThresholdLabeler).UpperThresholdGreen;
            }
            set
            {
                if (UpperThresholdGreen != value)
                {
                    (Labeler as RGBThresholdLabeler).UpperThresholdGreen = value;

                    OnPropertyChanged(nameof(UpperThresholdGreen));
                }
            }
        }
        /// <summary>
        /// Gets/sets the upper threshold for blue channel.
        /// </summary>
        [Scriptable]
        public int UpperThresholdBlue
        {
            get
            {
                return (Labeler as RGBThresholdLabeler).UpperThresholdBlue;
            }
            set
            {
                if (UpperThresholdBlue != value)
                {
                    (Labeler as RGBThresholdLabeler).UpperThresholdBlue = value;

                    OnPropertyChanged(nameof(UpperThresholdBlue));
                }
            }
        }

        /// <summary>
        /// Enable red channel for calculation.
        /// </summary>
        [Scriptable]
        public bool IsRedChannelEnabled
        {
            get
            {
                return (Labeler as RGBThresholdLabeler).IsRedChannelEnabled;
            }
            set
            {
                if (IsRedChannelEnabled != value)
                {
                    (Labeler as RGBThresholdLabeler).IsRedChannelEnabled = value;

                    OnPropertyChanged(nameof(IsRedChannelEnabled));
                }
            }
        }

        /// <summary>
        /// Enable green channel for calculation.
        /// </summary>
        [Scriptable]
        public bool IsGreenChannelEnabled
        {
            get
            {
                return (Labeler as RGBThresholdLabeler).IsGreenChannelEnabled;
            }
            set
            {
                if (IsGreenChannelEnabled != value)
                {
                    (Labeler as RGBThresholdLabeler).IsGreenChannelEnabled = value;

                    OnPropertyChanged(nameof(IsGreenChannelEnabled));
                }
            }
        }

        /// <summary>
        /// Enable blue channel for calculation.
        /// </summary>
        [Scriptable]
        public bool IsBlueChannelEnabled
        {
            get
            {
                return (Labeler as RGBThresholdLabeler).IsBlueChannelEnabled;
            }
            set
            {
                if (IsBlueChannelEnabled != value)
                {
                    (Labeler as RGBThresholdLabeler).IsBlueChannelEnabled = value;

                    OnPropertyChanged(nameof(IsBlueChannelEnabled));
                }
            }
        }

        /// <inheritdoc/>
        public override ChannelIdentifierWithComponent[] GetNecessaryChannels()
        {
            // Each channel is requested with a null component, which selects all of its
            // components.
            var channels = StorageFactory
                    .FindLatestChannels(GetPrimaryInputPort())
                    .Select(c => new ChannelIdentifierWithComponent(c, null)).ToArray();

            // All components of all channels are used for segmentation, they're all equivalently named 'red', 'blue', etc.
            // So we can't get specific channels based on their component type. However the RGBThresholdOperation itself supports this, not the UI.

            return channels;
        }

        /// <inheritdoc/>
        public override OperationResult Configure()
        {
            // do not require the extent input port to be connected -> we can work on non-whole channels in a script as
            // in that use case the extent input and channel input are separate pipeline blocks

            var primaryInputPort = GetPrimaryInputPort();

            // Only the extent is required; without it there is nothing to size the segmentation
            // from, so configuration stops with an error.
            if (primaryInputPort?.Extent == null)
            {
                return OperationResult.Error("no input data");
            }

            var channels = GetNecessaryChannels();

            // Connection is set before the pixel type check and before the base configuration,
            // which then sees these channels.
            primaryInputPort.SetConnection(channels.Select(ch => (InputId)ch).ToArray(), false);

            // Compound pixel types are rejected after connecting, so the port keeps its new
            // connection even when this error is returned.
            if (primaryInputPort.Extent.PixelType.Info().IsCompound)
            {
                return OperationResult.Error(
                    "RGB Threshold Segmenter does not support compound pixel types as input. Use Intensity Threshold Segmenter instead.");
            }

            // Threshold ranges are checked only after the base configuration succeeds.
            var ret = base.Configure();

            if (ret.IsError)
            {
                return ret;
            }

            // Equal lower and upper values are allowed; a disabled channel's range is never
            // checked.
            if (IsRedChannelEnabled && LowerThresholdRed > UpperThresholdRed)
            {
                return OperationResult.Error("Red lower threshold must be lower than or equal to upper threshold!");
            }
            if (IsGreenChannelEnabled && LowerThresholdGreen > UpperThresholdGreen)
            {
                return OperationResult.Error("Green lower threshold must be lower than or equal to upper threshold!");
            }
            if (IsBlueChannelEnabled && LowerThresholdBlue > UpperThresholdBlue)
            {
                return OperationResult.Error("Blue lower threshold must be lower than or equal to upper threshold!");
            }

            return ret;
        }

        /// <inheritdoc/>
        public override void LoadJsonSettings(string json, ISettingsErrorHandler errorHandler)
        {
            var settings = LoadJsonSettings(json, errorHandler, RGBThresholdOperationSettings.CreateDefault);

            ObjectNamePattern = settings.ObjectNamePattern;

            Labeler.Connectivity = settings.Connectivity;

            Strategy.PerformPlaneWise = settings.PerformPlaneWise;
            ObjectCreator.AllowHoles = settings.AllowHoles;

            // Values go straight to the labeler without range checks; invalid ranges are only
            // reported at the next Configure.
            var lbl = Labeler as RGBThresholdLabeler;

            lbl.IsRedChannelEnabled = settings.IsRedChannelEnabled;
            lbl.LowerThresholdRed = settings.LowerThresholdRed;
            lbl.UpperThresholdRed = settings.UpperThresholdRed;

            lbl.IsGreenChannelEnabled = settings.IsGreenChannelEnabled;
            lbl.LowerThresholdGreen = settings.LowerThresholdGreen;
            lbl.UpperThresholdGreen = settings.UpperThresholdGreen;

            lbl.IsBlueChannelEnabled = settings.IsBlueChannelEnabled;
            lbl.LowerThresholdBlue = settings.LowerThresholdBlue;
            lbl.UpperThresholdBlue = settings.UpperThresholdBlue;

            // One refresh for all settings, since the direct labeler writes raise no individual
            // events.
            OnPropertyChanged(string.Empty);
        }

        /// <inheritdoc/>
        public override void SaveSettings(XmlElement element, SerializationContext context)
        {
            // The settings type is internal, so its JSON shape is only produced and read inside
            // this assembly.
            var settings = RGBThresholdOperationSettings.CreateDefault();

            settings.ObjectNamePattern = ObjectNamePattern;

            settings.Connectivity = Labeler.Connectivity;

            settings.PerformPlaneWise = Strategy.PerformPlaneWise;
            settings.AllowHoles = ObjectCreator.AllowHoles;

            var lbl = Labeler as RGBThresholdLabeler;

            settings.IsRedChannelEnabled = lbl.IsRedChannelEnabled;
            settings.LowerThresholdRed = lbl.LowerThresholdRed;
            settings.UpperThresholdRed = lbl.UpperThresholdRed;

            settings.IsGreenChannelEnabled = lbl.IsGreenChannelEnabled;
            settings.LowerThresholdGreen = lbl.LowerThresholdGreen;
            settings.UpperThresholdGreen = lbl.UpperThresholdGreen;

            settings.IsBlueChannelEnabled = lbl.IsBlueChannelEnabled;
            settings.LowerThresholdBlue = lbl.LowerThresholdBlue;
            settings.UpperThresholdBlue = lbl.UpperThresholdBlue;

            // The JSON is stored as the element's text, matching what LoadJsonSettings reads back.
            element.InnerText = JsonConvert.SerializeObject(settings);
        }

        public override bool RequiresAdditionalPlanesFor2DPreview => false;
    }
}
