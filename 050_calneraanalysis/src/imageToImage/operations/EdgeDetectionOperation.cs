/*
 * Edge detection voxel operation offering three methods: Canny, a gradient-magnitude filter
 * labelled Simple, and Sobel. All settings sit in an EdgeDetectionOperationSettings object that is
 * saved and loaded as JSON. Setters write only to that object. UpdateOperationFromSettings, run by
 * the constructor, LoadJsonSettings and Configure, swaps Filter to the chosen method's type and
 * copies across the parameters that method uses. Configure then requires a connected input with an
 * extent and lets the filter validate itself against it.
 */
using System;
using System.Linq;
using System.Reflection;

using calnera.analysis.core;
using calnera.analysis.design;
using calnera.analysis.imageProcessing.operations;
using calnera.analysis.imageToImage.filters.edgeDetection;
using calnera.analysis.imageToImage.processing;
using calnera.analysis.preferences;
using calnera.analysis.utils;

using calnera.units;

using Newtonsoft.Json;

namespace calnera.analysis.imageToImage.operations
{
    /// <summary>
    /// Public field bag serialised whole by JsonConvert; each field corresponds to one property of
    /// the operation below.
    /// </summary>
    [System.Reflection.Obfuscation]
    internal class EdgeDetectionOperationSettings
    {
        public string Method;

        public bool PerformPlaneWise;

        public double Diameter;

        public double LowerThreshold;

        public double UpperThreshold;

        public bool MaintainColorRange;

        /// <summary>
        /// OutputMode is written as the enum member's name rather than its number.
        /// </summary>
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public VoxelOperationOutputMode OutputMode;

        public string OutputFilePath;

        public bool CreateNewChannels;

        /// <summary>
        /// Defaults are GradientMagnitude (shown as Simple), diameter 5, and thresholds 10 and 20.
        /// MaintainColorRange is read from the analysis preferences on each call, so it follows
        /// whatever preference is in effect when defaults are created.
        /// </summary>
        public static EdgeDetectionOperationSettings CreateDefault()
        {
            return new EdgeDetectionOperationSettings()
            {
                Method = "GradientMagnitude",
                PerformPlaneWise = false,
                Diameter = 5f,
                LowerThreshold = 10f,
                UpperThreshold = 20f,
                MaintainColorRange = AnalysisPreferences.Get().VoxelOperationsMaintainColorRange,
                OutputMode = VoxelOperationOutputMode.NewDocument,
                OutputFilePath = string.Empty,
                CreateNewChannels = false
            };
        }
    }

    [Operation(Id,
        Name = "Edge Detection",
        CategoryId = "operation.category.voxel",
        HelpId = 1079)]
    public class EdgeDetectionImageToImageOperation : ImageToImageOperation
    {
        #region Constants and Fields

        public const string Id = "calnera.analysis.voxel.EdgeDetection";

        /// <summary>
        /// The Value strings must match the case labels in SwitchMethod, CurrentMethodId and
        /// UpdateOperationFromSettings; "Simple" is the display name for "GradientMagnitude".
        /// </summary>
        public static readonly OptionItem<string>[] MethodOptions = new OptionItem<string>[]
        {
            new OptionItem<string>
            {
                Name = "Canny",
                Value = "Canny"
            },
            new OptionItem<string>
            {
                Name = "Simple",
                Value = "GradientMagnitude"
            },
            new OptionItem<string>
            {
                Name = "Sobel",
                Value = "Sobel"
            }

        };

        // settings to be stored and loaded
        private EdgeDetectionOperationSettings m_settings;

        #endregion

        #region Properties

        #region Settings

        [Scriptable(Name = "Method")]
        public string MethodName
        {
            get
            {
                // An id without a matching option reads as an empty string.
                var method = MethodOptions.FirstOrDefault(x => x.Value == Method);
                return method?.Name ?? string.Empty;
            }
            set
            {
                // An unknown or differently cased name is ignored, and Method keeps its previous
                // id.
                var method = MethodOptions.FirstOrDefault(x => x.Name == value);
                if (method != null)
                {
                    Method = method.Value;
                }
            }
        }

        public string Method
        {
            get { return m_settings.Method; }
            set
            {
                if (Method != value)
                {
                    // Filter is not replaced here; that waits for the next
                    // UpdateOperationFromSettings.
                    m_settings.Method = value;
                    OnPropertyChanged();
                }
            }
        }      

        [Scriptable(Name = "Diameter")]
        public UnitValue DiameterUnitValue
        {
            get
            {
                return Length.Micrometers(Diameter).AsUnitValue();
            }
            set
            {
                // Only the numeric Value of the converted setting is kept; the getter above always
                // reports it in micrometers.
                Diameter = UnitConverter.AsUnitSetting(value).Value;
            }
        }
        public double Diameter
        {
            get { return m_settings.Diameter; }
            set
            {
                if (Diameter != value)
                {
                    m_settings.Diameter = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Only Canny receives the thresholds; the other two methods never read them.
        /// </summary>
        [Scriptable()]
        public double LowerThreshold
        {
            get { return m_settings.LowerThreshold; }
            set
            {
                if (LowerThreshold != value)
                {
                    m_settings.LowerThreshold = value;
                    OnPropertyChanged();
                }
            }
        }

        [Scriptable()]
        public double UpperThreshold
        {
            get { return m_settings.UpperThreshold; }
            set
            {
                if (UpperThreshold != value)
                {
                    m_settings.UpperThreshold = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Copied to all three filter types, unlike Diameter, which Sobel does not receive.
        /// </summary>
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

        public override bool PerformPlaneWise
        {
            get { return m_settings.PerformPlaneWise; }
            set
            {
                if (PerformPlaneWise != value)
                {
                    m_settings.PerformPlaneWise = value;
                    OnPropertyChanged();
                    // The extra notifications accompany the change because
                    // RequiresAdditionalPlanesFor2DPreview is computed from this flag.
                    OnPlaneWiseSettingsChanged();
                    OnIs2DPreviewAccurateChanged();
                }
            }
        }

        /// <summary>
        /// Output settings are backed by m_settings so they persist with the JSON.
        /// </summary>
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

        /// <summary>
        /// Plane-wise runs need no neighbouring planes for a 2D preview; otherwise they are
        /// required.
        /// </summary>
        public override bool RequiresAdditionalPlanesFor2DPreview
        {
            get
            {
                // by definition of the filter diameter
                return !PerformPlaneWise;
            }
        }
        #endregion

        #endregion

        #region Constructors

        public EdgeDetectionImageToImageOperation(OperationDescriptor descriptor) : base(descriptor)
        {
            // Settings must be populated first because UpdateOperationFromSettings reads them to
            // create the initial filter.
            m_settings = EdgeDetectionOperationSettings.CreateDefault();

            // update underlying operation and save defaults as current values  
            UpdateOperationFromSettings();
        }

        #endregion

        #region Overrides of Operation

        /// <inheritdoc />
        public override void LoadJsonSettings(string json, ISettingsErrorHandler errorHandler)
        {
            // The loaded settings fully replace the current ones, and the filter is rebuilt from
            // them immediately.
            m_settings = LoadJsonSettings(json, errorHandler, EdgeDetectionOperationSettings.CreateDefault);
            UpdateOperationFromSettings();
        }

        public override void SaveSettings(System.Xml.XmlElement element, SerializationContext context)
        {
            // Only m_settings is serialised; the filter object is reconstructed from it on load.
            element.InnerText = JsonConvert.SerializeObject(m_settings);
        }

        // Function to apply settings to Filter 
        private void UpdateOperationFromSettings()
        {
            // Ensures Filter has the type the casts below expect before any parameter is copied.
            SwitchMethod(m_settings.Method);

            switch (m_settings.Method)
            {
                // Canny gets diameter, both thresholds and color-range handling.
                case "Canny":
                    var canny = Filter as CannyEdgeDetectionFilter;
                    canny.Diameter = m_settings.Diameter;
                    canny.LowerThreshold = m_settings.LowerThreshold;
                    canny.UpperThreshold = m_settings.UpperThreshold;
                    canny.MaintainColorRange = m_settings.MaintainColorRange;
                    break;
                case "GradientMagnitude":
                    var gradientMagnitudeEdgeDetectionFilter = Filter as GradientMagnitudeEdgeDetectionFilter;
                    gradientMagnitudeEdgeDetectionFilter.Diameter = m_settings.Diameter;
                    gradientMagnitudeEdgeDetectionFilter.MaintainColorRange = m_settings.MaintainColorRange;
                    break;
                // Sobel gets only MaintainColorRange. Diameter and both thresholds stay stored, so
                // switching back to another method restores them.
                case "Sobel":
                    var sobelEdgeDetectionFilter = Filter as SobelEdgeDetectionFilter;
                    sobelEdgeDetectionFilter.MaintainColorRange = m_settings.MaintainColorRange;
                    break;
            }

            // Applied regardless of which method case ran.
            Strategy.PerformPlaneWise = m_settings.PerformPlaneWise;
        }

        /// <summary>
        /// Reuses the existing filter when its type already matches, so parameters set on it are
        /// not discarded by repeated calls. Null, empty or unknown ids change nothing.
        /// </summary>
        private void SwitchMethod(string methodId)
        {
            if (String.IsNullOrEmpty(methodId))
                return;

            if (CurrentMethodId() == methodId)
                return;

            switch (methodId)
            {
                case "Canny":
                    Filter = new CannyEdgeDetectionFilter();
                    break;
                case "GradientMagnitude":
                    Filter = new GradientMagnitudeEdgeDetectionFilter();
                    break;
                case "Sobel":
                    Filter = new SobelEdgeDetectionFilter();
                    break;
            }
        }

        /// <summary>
        /// A null or unrecognised Filter yields null, which forces SwitchMethod to build a new
        /// filter for any valid id.
        /// </summary>
        private string CurrentMethodId()
        {
            switch (Filter)
            {
                case CannyEdgeDetectionFilter _: return "Canny";
                case GradientMagnitudeEdgeDetectionFilter _: return "GradientMagnitude";
                case SobelEdgeDetectionFilter _: return "Sobel";

                default: return null;
            };
        }

        /// <summary>
        /// Validates all settings
        /// Validates the inputport according to all the operations' requirements
        /// </summary>
        /// <returns>An operation result indicating whether this operation is ready to be executed or not</returns>
        public override OperationResult Configure()
        {
            // take values from settings in to see if things changed
            UpdateOperationFromSettings();

            // base checks configuration of ports for compatibility
            var result = base.Configure();
            // Port-compatibility errors from the base stop validation early.
            if (result.IsError)
                return result;

            // most important operation here is to check whether the settings are valid
            var inputPort = InputPorts[0];
            // A disconnected port and a missing extent both produce "no input data".
            if (!inputPort.IsConnected)
                return OperationResult.Error("no input data");

            var extent = inputPort.Extent;
            if (extent == null)
                return OperationResult.Error("no input data");

            // The filter's own check, made against the extent and the 3D decision, is combined
            // with the base result.
            result = Filter.Configure(extent, ExecutesIn3D(extent)) + result;

            return result;
        }
        #endregion
    }
}
