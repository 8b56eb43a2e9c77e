/*
 * Wraps one of six denoising filters as a voxel operation. All user-facing settings live in a
 * single DenoisingOperationSettings object, which is saved and loaded as JSON. Property setters
 * only write into that object and raise change notifications. UpdateOperationFromSettings then
 * uses SwitchMethod to make Filter an instance of the chosen method's type and copies that
 * method's parameters onto it. The constructor, LoadJsonSettings and Configure all run that
 * update, so the filter reflects the current settings before Configure checks it against the
 * connected input's extent.
 */
using calnera.analysis.core;
using calnera.analysis.design;
using calnera.analysis.imageProcessing.operations;
using System;
using System.Linq;
using calnera.analysis.utils;
using calnera.units;
using calnera.analysis.imageToImage.filters.denoising;
using Newtonsoft.Json;
using calnera.analysis.imageToImage.processing;

namespace calnera.analysis.imageToImage.operations
{
    [Operation(Id,
        Name = "Denoising",
        CategoryId = "operation.category.voxel",
        HelpId = 1078)]
    public class DenoisingImageToImageOperation : ImageToImageOperation
    {
        #region Constants and Fields

        public const string Id = "calnera.analysis.voxel.Denoising";

        /// <summary>
        /// Pairs display names with the method ids stored in settings. Each Value must match the
        /// case labels in SwitchMethod, CurrentMethodId and UpdateOperationFromSettings. Name is
        /// what scripts pass through MethodName, so "Flow-driven" selects "CurvatureFlow".
        /// </summary>
        public static readonly OptionItem<string>[] MethodOptions = new OptionItem<string>[]
        {
            new OptionItem<string>
            {
                Name = "Bilateral",
                Value = "Bilateral"
            },
            new OptionItem<string>
            {
                Name = "Discrete Gaussian",
                Value = "DiscreteGaussian"
            },
            new OptionItem<string>
            {
                Name = "Flow-driven",
                Value = "CurvatureFlow"
            },
            new OptionItem<string>
            {
                Name = "Mean",
                Value = "Mean"
            },
            new OptionItem<string>
            {
                Name = "Median",
                Value = "Median"
            },
            new OptionItem<string>
            {
                Name = "Particle enhancement",
                Value = "ParticleEnhancement"
            }
        };

        // settings to be stored and loaded
        private DenoisingOperationSettings m_settings;
        #endregion

        #region Properties

        #region Settings

        [Scriptable(Name = "Method")]
        public string MethodName
        {
            get
            {
                // Reverse lookup from the stored id to its display name; an id with no matching
                // option yields an empty string, not null.
                var method = MethodOptions.FirstOrDefault(x => x.Value == Method);
                return method?.Name ?? string.Empty;
            }
            set
            {
                // Matching is by exact, case-sensitive display name; an unknown name leaves Method
                // unchanged and reports nothing.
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
                    // Only the setting changes here; Filter is replaced later, when
                    // UpdateOperationFromSettings runs.
                    m_settings.Method = value;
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
                    // Besides the property itself, plane-wise settings and 2D preview accuracy are
                    // notified, since RequiresAdditionalPlanesFor2DPreview is derived from this
                    // flag.
                    OnPlaneWiseSettingsChanged();
                    OnIs2DPreviewAccurateChanged();
                }
            }
        }
      
        [Scriptable(Name = "Diameter")]
        public UnitValue DiameterUnitValue
        {
            get
            {
                // Diameter is held as a plain double that this getter treats as micrometers, so
                // 3.0 is exposed as 3 µm.
                return Length.Micrometers(Diameter).AsUnitValue();
            }
            set
            {
                // Whatever unit the script supplies goes through UnitConverter.AsUnitSetting, and
                // only the resulting Value number is stored.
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
        /// Exposed to scripts as Sensitivity; only the Bilateral filter receives this value in
        /// UpdateOperationFromSettings.
        /// </summary>
        [Scriptable(Name = "Sensitivity")]

        public double IntensityRange
        {
            get { return m_settings.IntensityRange; }
            set
            {
                if(IntensityRange != value)
                {
                    m_settings.IntensityRange = value;
                    OnPropertyChanged();
                }
            }
        }

        [Scriptable(Name = "StrengthPercentage")]

        public double StrengthPercentageForScripting
        {
            // Scripts work in percent while the setting holds a fraction: writing 25 stores 0.25,
            // and reading returns 0.25 * 100 = 25. Only the CurvatureFlow filter receives
            // StrengthPercentage.
            get { return StrengthPercentage * 100; }
            set { StrengthPercentage = value / 100; }
        }
        public double StrengthPercentage
        {
            get { return m_settings.StrengthPercentage; }
            set
            {
                if(StrengthPercentage != value)
                {
                    m_settings.StrengthPercentage = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Used only by ParticleEnhancement, and scripted without the percent scaling that
        /// StrengthPercentage and Rank get.
        /// </summary>
        [Scriptable]
        public double Strength
        {
            get { return m_settings.Strength; }
            set
            {
                if(Strength != value)
                {
                    m_settings.Strength = value;
                    OnPropertyChanged();
                }
            }
        }

        [Scriptable(Name = "Rank")]
        public double RankForScripting
        {
            // Same percent-to-fraction scaling as StrengthPercentageForScripting: a script Rank of
            // 50 stores 0.5, which only the Median filter receives.
            get { return Rank * 100; }
            set { Rank = value / 100; }
        }
        public double Rank
        {
            get { return m_settings.Rank; }
            set
            {
                if(Rank != value)
                {
                    m_settings.Rank = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// OutputMode, OutputFilePath and CreateNewChannels override base properties but are backed
        /// by m_settings, so they are saved and loaded with everything else.
        /// </summary>
        public override VoxelOperationOutputMode OutputMode
        {
            get { return m_settings.OutputMode; }
            set
            {
                if(OutputMode != value)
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
                if(OutputFilePath != value)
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
                if(CreateNewChannels != value)
                {
                    m_settings.CreateNewChannels = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// True exactly when processing is not plane-wise, which is why the PerformPlaneWise setter
        /// also raises OnIs2DPreviewAccurateChanged.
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

        public DenoisingImageToImageOperation(OperationDescriptor descriptor) : base(descriptor)
        {
            // Defaults must exist before UpdateOperationFromSettings, which reads m_settings and
            // creates the first Filter through SwitchMethod.
            m_settings = DenoisingOperationSettings.CreateDefault();

            // update underlying operation and save defaults as current values  
            UpdateOperationFromSettings();
        }

        #endregion

        #region Overrides of Operation

        /// <inheritdoc />
        public override void LoadJsonSettings(string json, ISettingsErrorHandler errorHandler)
        {
            // Replaces the whole settings object, passing CreateDefault as the factory for
            // defaults, then rebuilds the filter so a loaded method or parameter takes effect at
            // once.
            m_settings = LoadJsonSettings(json, errorHandler, DenoisingOperationSettings.CreateDefault);
            UpdateOperationFromSettings();
        }

        public override void SaveSettings(System.Xml.XmlElement element, SerializationContext context)
        {
            // Writes the complete settings object as JSON text, the shape LoadJsonSettings reads
            // back. The Filter itself is not written; it is recreated from these settings.
            element.InnerText = JsonConvert.SerializeObject(m_settings);
        }

        // Function to apply settings to Filter 
        private void UpdateOperationFromSettings()
        {
            // SwitchMethod must run first so the as-casts below find a filter of the matching
            // type.
            SwitchMethod(m_settings.Method);
            switch (m_settings.Method)
            {
                // Each case copies only the parameters its method uses. The rest, such as Rank for
                // Bilateral, stay in m_settings, so switching back restores them. A method id with
                // no case leaves Filter untouched.
                case "Bilateral":
                    {
                        var bilateral = Filter as BilateralDenoisingFilter;
                        bilateral.Diameter = m_settings.Diameter;
                        bilateral.IntensityRange = m_settings.IntensityRange;
                        break;
                    }
                case "CurvatureFlow":
                    {
                        var curvatureFlow = Filter as CurvatureFlowDenoisingFilter;
                        curvatureFlow.Diameter = m_settings.Diameter;
                        curvatureFlow.StrengthPercentage = m_settings.StrengthPercentage;
                        break;
                    }
                case "DiscreteGaussian":
                    {
                        var discreteGaussian = Filter as DiscreteGaussianDenoisingFilter;
                        discreteGaussian.Diameter = m_settings.Diameter;
                        break;
                    }
                case "Mean":
                    {
                        var mean = Filter as MeanDenoisingFilter;
                        mean.Diameter = m_settings.Diameter;
                        break;
                    }
                case "Median":
                    {
                        var median = Filter as MedianDenoisingFilter;
                        median.Diameter = m_settings.Diameter;
                        median.Rank = m_settings.Rank;
                        break;
                    }
                case "ParticleEnhancement":
                    {
                        var particleEnhancement = Filter as ParticleEnhancementDenoisingFilter;
                        particleEnhancement.Diameter = m_settings.Diameter;
                        particleEnhancement.Strength = m_settings.Strength;
                        break;
                    }
            }

            // Plane-wise mode reaches the processing Strategy for every method, including when
            // Method matched no case above.
            Strategy.PerformPlaneWise = m_settings.PerformPlaneWise;
        }

        /// <summary>
        /// Creates a fresh filter only when the requested id differs from the current filter's id,
        /// so repeated Configure calls keep the same filter object. Null, empty or unrecognised ids
        /// leave Filter as it is.
        /// </summary>
        private void SwitchMethod(string methodId)
        {
            if (String.IsNullOrEmpty(methodId))
                return;

            if (CurrentMethodId() == methodId)
                return;

            switch (methodId)
            {
                case "Bilateral":
                    Filter = new BilateralDenoisingFilter();
                    break;
                case "CurvatureFlow":
                    Filter = new CurvatureFlowDenoisingFilter();
                    break;
                case "DiscreteGaussian":
                    Filter = new DiscreteGaussianDenoisingFilter();
                    break;
                case "Mean":
                    Filter = new MeanDenoisingFilter();
                    break;
                case "Median":
                    Filter = new MedianDenoisingFilter();
                    break;
                case "ParticleEnhancement":
                    Filter = new ParticleEnhancementDenoisingFilter();
                    break;
            }
        }

        /// <summary>
        /// Maps the current Filter's type back to its method id. A null Filter or any other type
        /// gives null, which never equals a non-empty id, so SwitchMethod then creates a new
        /// filter.
        /// </summary>
        private string CurrentMethodId()
        {
            switch (Filter)
            {
                case BilateralDenoisingFilter _: return "Bilateral";
                case CurvatureFlowDenoisingFilter _: return "CurvatureFlow";
                case DiscreteGaussianDenoisingFilter _: return "DiscreteGaussian";
                case MeanDenoisingFilter _: return "Mean";
                case MedianDenoisingFilter _: return "Median";
                case ParticleEnhancementDenoisingFilter _: return "ParticleEnhancement";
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
            // A base error returns before the filter is consulted at all.
            if (result.IsError)
                return result;

            // most important operation here is to check whether the settings are valid
            var inputPort = InputPorts[0];
            // Input port 0 must be connected and must report an extent; both failures return the
            // same message.
            if (!inputPort.IsConnected)
                return OperationResult.Error("no input data");

            var extent = inputPort.Extent;
            if (extent == null)
                return OperationResult.Error("no input data");

            // The filter validates its own parameters against the input extent and against whether
            // execution runs in 3D; its result is joined with the base result through
            // OperationResult's + operator.
            result = Filter.Configure(extent, ExecutesIn3D(extent)) + result;

            return result;
        }
        #endregion
    }
}
