/*
 * Threshold operation that exposes each threshold parameter as a property over one settings object
 * and applies the values to a filter chosen by the method id. The setters only write to the
 * settings, and they raise change notifications only when the value differs.
 * UpdateOperationFromSettings then creates a filter of the matching type when needed and copies
 * across the fields that filter uses. It runs on construction, after JSON loading and at the start
 * of Configure, so property changes reach the filter at the next configuration. Percentage, name
 * and unit wrappers convert scripted values into the stored fields.
 */
namespace calnera.analysis.imageToImage.operations
{
    using System;
    using System.Linq;
    using calnera.analysis.core;
    using calnera.analysis.design;
    using calnera.analysis.imageProcessing.filters;
    using calnera.analysis.imageToImage.filters;
    using calnera.analysis.imageToImage.filters.threshold;
    using calnera.analysis.utils;
    using calnera.ImageAbstraction;
    using calnera.processing.data;
    using Newtonsoft.Json;
    using calnera.analysis.imageProcessing.processing;
    using calnera.processing;
    using calnera.units;

    /// <summary>
    /// Registers the operation under the Id constant with its display names, category and help
    /// entry.
    /// </summary>
    [Operation(Id,
        Name = "Threshold Filter", ShortName = "Threshold",
        CategoryId = "operation.category.voxel", HelpId = 1085)]
    public class ThresholdImageToImageOperation : ImageToImageOperation
    {
        #region ID, Settings

        public const string Id = "calnera.analysis.voxel.Threshold";

        /// <summary>
        /// Holds every parameter value, including those the current method ignores, so switching
        /// methods keeps them. LoadJsonSettings replaces the whole object.
        /// </summary>
        private ThresholdOperationSettings m_settings;

        /// <summary>
        /// Choices offered for the method. Value is the filter id stored as Method, Name is the
        /// text that MethodName reads and writes, and Group separates global from local methods.
        /// </summary>
        public static readonly OptionItem<string>[] MethodOptions = {
            new OptionItem<string>()
            {
                Group = "Global",
                Name = "Simple",
                Value = SimpleThresholdFilter.FilterID
            },
            new OptionItem<string>()
            {
                Group = "Global",
                Name = "Range",
                Value = RangeThresholdFilter.FilterID
            },
            new OptionItem<string>()
            {
                Group = "Global",
                Name = "Percentile",
                Value = QuantileThresholdFilter.FilterID
            },
            new OptionItem<string>()
            {
                Group = "Global",
                Name = "Percentile range",
                Value = QuantileRangeThresholdFilter.FilterID
            },
            new OptionItem<string>()
            {
                Group = "Global",
                Name = "Auto",
                Value = AutoThresholdFilter.FilterID
            },

            new OptionItem<string>()
            {
                Group = "Local",
                Name = "Adaptive mean",
                Value = MeanVarianceLocalThresholdFilter.FilterID
            },
            new OptionItem<string>()
            {
                Group = "Local",
                Name = "Mean",
                Value = MeanLocalThresholdFilter.FilterID
            }
        };

        /// <summary>
        /// Method ids for which RequiresAdditionalPlanesFor2DPreview reports that no extra planes
        /// are needed; the stored Method is compared against this list.
        /// </summary>
        internal static readonly string[] GlobalAlgorithmIds =
        {
            SimpleThresholdFilter.FilterID,
            RangeThresholdFilter.FilterID,
            "Quantile",
            QuantileRangeThresholdFilter.FilterID,
            AutoThresholdFilter.FilterID
        };

        /// <summary>
        /// Scripts use option names rather than filter ids, and this property maps between the two
        /// through MethodOptions.
        /// </summary>
        [Scriptable(Name = "Method")]
        public string MethodName
        {
            get
            {
                // A Method that matches none of the options, null included, reads back as an empty
                // string.
                var item = MethodOptions.FirstOrDefault((x) => x.Value == Method);
                if (item is null)
                    return string.Empty;
                else
                    return item.Name;
            }
            set
            {
                // Names are compared exactly and case-sensitively. An unknown name is ignored and
                // leaves Method unchanged.
                var item = MethodOptions.FirstOrDefault((x) => x.Name == value);
                if (item is not null)
                {
                    Method = item.Value;
                }
            }
        }
        /// <summary>
        /// Filter id of the chosen method. Changing it does not replace the filter at once; that
        /// happens in UpdateOperationFromSettings.
        /// </summary>
        public string Method
        {
            get { return m_settings.Method; }
            set
            {
                if (Method != value)
                {
                    m_settings.Method = value;
                    OnPropertyChanged(nameof(Method));
                    // The method decides whether extra planes are needed for the 2D preview, so a
                    // change to the preview accuracy is signalled as well.
                    OnIs2DPreviewAccurateChanged();
                }
            }
        }

        [Scriptable]
        public bool Binarize
        {
            get { return m_settings.Binarize; }
            set
            {
                if (Binarize != value)
                {
                    m_settings.Binarize = value;
                    OnPropertyChanged(nameof(Binarize));
                }
            }
        }

        /// <summary>
        /// Script-facing form of BrightObjects, given as the BrightString or DarkString text.
        /// </summary>
        [Scriptable]
        public string ObjectType
        {
            get
            {
                if(!BrightObjects)
                {
                    return DarkString;
                }
                else
                {
                    return BrightString;
                }
            }
            set
            {
                // The comparison ignores case, so "bright" or "BRIGHT" select bright objects.
                // "Dark", any other text and null all select dark objects.
                BrightObjects = BrightString.Equals(value, StringComparison.InvariantCultureIgnoreCase);
            }
        }

        public bool BrightObjects
        {
            get
            {
                return m_settings.BrightObjects;
            }
            set
            {
                if (BrightObjects != value)
                {
                    m_settings.BrightObjects = value;
                    OnPropertyChanged(nameof(BrightObjects));
                }
            }
        }

        /// <summary>
        /// Copied to the filter only for the simple method.
        /// </summary>
        [Scriptable]
        public double Threshold
        {
            get { return m_settings.Threshold; }
            set
            {
                if (Threshold != value)
                {
                    m_settings.Threshold = value;
                    OnPropertyChanged(nameof(Threshold));
                }
            }
        }

        /// <summary>
        /// The range method receives this as MinimumThreshold and UpperThreshold as
        /// MaximumThreshold.
        /// </summary>
        [Scriptable]
        public double LowerThreshold
        {
            get { return m_settings.LowerThreshold; }
            set
            {
                if (LowerThreshold != value)
                {
                    m_settings.LowerThreshold = value;
                    OnPropertyChanged(nameof(LowerThreshold));
                }
            }
        }

        [Scriptable]
        public double UpperThreshold
        {
            get { return m_settings.UpperThreshold; }
            set
            {
                if (UpperThreshold != value)
                {
                    m_settings.UpperThreshold = value;
                    OnPropertyChanged(nameof(UpperThreshold));
                }
            }
        }

        /// <summary>
        /// Percent view of Quantile: setting 25 stores 0.25, and a stored 0.9 reads back as 90.
        /// </summary>
        [Scriptable(Name = "Percentile")]
        public double QuantileAsPercentage
        {
            get { return Quantile * 100.0; }
            set { Quantile = value / 100.0; }
        }
        /// <summary>
        /// Stored as a fraction and copied only for the percentile method.
        /// </summary>
        public double Quantile
        {
            get { return m_settings.Quantile; }
            set
            {
                if (Quantile != value)
                {
                    m_settings.Quantile = value;
                    OnPropertyChanged(nameof(Quantile));
                }
            }
        }

        /// <summary>
        /// Percent views for the percentile range method; for example, 5 and 95 store 0.05 and
        /// 0.95.
        /// </summary>
        [Scriptable(Name = "LowerPercentile")]
        public double LowerQuantileAsPercentage
        {
            get { return LowerQuantile * 100.0; }
            set { LowerQuantile = value / 100.0; }
        }
        public double LowerQuantile
        {
            get { return m_settings.LowerQuantile; }
            set
            {
                if (LowerQuantile != value)
                {
                    m_settings.LowerQuantile = value;
                    OnPropertyChanged(nameof(LowerQuantile));
                }
            }
        }

        [Scriptable(Name = "UpperPercentile")]
        public double UpperQuantileAsPercentage
        {
            get { return UpperQuantile * 100.0; }
            set { UpperQuantile = value / 100.0; }
        }
        public double UpperQuantile
        {
            get { return m_settings.UpperQuantile; }
            set
            {
                if (UpperQuantile != value)
                {
                    m_settings.UpperQuantile = value;
                    OnPropertyChanged(nameof(UpperQuantile));
                }
            }
        }


        /// <summary>
        /// Maps the threshold type to its display name through two lists that must share positions.
        /// The index of the type in HistogramThresholdIds selects the name at the same index in
        /// HistogramThresholdNames.
        /// </summary>
        [Scriptable(Name = "ThresholdType")]
        public String ThresholdTypeAsString
        {
            get
            {
                var item = HistogramThresholder.HistogramThresholdIds.ToList().IndexOf(ThresholdType);
                return HistogramThresholder.HistogramThresholdNames[item];
            }
            set
            {
                // Reverse lookup: the index of the name picks the id at the same position, which
                // is then cast to the enum. The name must be present in the list.
                ThresholdType = (HistogramThresholdType)HistogramThresholder.HistogramThresholdIds[HistogramThresholder.HistogramThresholdNames.ToList().IndexOf(value)];
            }
        }
        /// <summary>
        /// Copied to the filter only for the auto method.
        /// </summary>
        public HistogramThresholdType ThresholdType
        {
            get { return m_settings.ThresholdType; }
            set
            {
                if (ThresholdType != value)
                {
                    m_settings.ThresholdType = value;
                    OnPropertyChanged(nameof(ThresholdType));
                }
            }
        }

        /// <summary>
        /// Uses the same positional mapping between two lists as ThresholdTypeAsString, here for
        /// the preparation range.
        /// </summary>
        [Scriptable(Name = "Range")]
        public String PreparationRangeAsString
        {
            get
            {
                var item = PreparationRangeExtensions.PreparationIds.ToList().IndexOf(PreparationRange);
                return PreparationRangeExtensions.PreparationNames[item];
            }
            set
            {
                PreparationRange = (PreparationRange)(PreparationRangeExtensions.PreparationIds[PreparationRangeExtensions.PreparationNames.ToList().IndexOf(value)]);
            }
        }
        /// <summary>
        /// Copied to the auto, percentile and percentile range filters.
        /// </summary>
        public PreparationRange PreparationRange
        {
            get { return m_settings.PreparationRange; }
            set
            {
                if (PreparationRange != value)
                {
                    m_settings.PreparationRange = value;
                    OnPropertyChanged(nameof(PreparationRange));
                }
            }
        }

        [Scriptable(Name = "Diameter")]
        public UnitValue DiameterUnitValue
        {
            get
            {
                // The stored diameter is reported as micrometres.
                return Length.Micrometers(Diameter).AsUnitValue();
            }
            set
            {
                // Stores the Value of the setting that UnitConverter builds from the scripted unit
                // value.
                Diameter = UnitConverter.AsUnitSetting(value).Value;
            }
        }
        /// <summary>
        /// Used by both local methods, mean and adaptive mean.
        /// </summary>
        public double Diameter
        {
            get { return m_settings.Diameter; }
            set
            {
                if (Diameter != value)
                {
                    m_settings.Diameter = value;
                    OnPropertyChanged(nameof(Diameter));
                }
            }
        }

        /// <summary>
        /// Copied only for the adaptive mean method.
        /// </summary>
        [Scriptable]
        public double LocalThreshold
        {
            get { return m_settings.LocalThreshold; }
            set
            {
                if (LocalThreshold != value)
                {
                    m_settings.LocalThreshold = value;
                    OnPropertyChanged(nameof(LocalThreshold));
                }
            }
        }

        /// <summary>
        /// Percent view of Thinning: setting 10 stores 0.1. Thinning reaches only the adaptive mean
        /// filter.
        /// </summary>
        [Scriptable(Name = "Thinning")]
        public double ThinningAsPercentage
        {
            get { return Thinning * 100.0; }
            set { Thinning = value / 100.0; }
        }
        public double Thinning
        {
            get { return m_settings.Thinning; }
            set
            {
                if (Thinning != value)
                {
                    m_settings.Thinning = value;
                    OnPropertyChanged(nameof(Thinning));
                }
            }
        }

        #region virtuals

        /// <summary>
        /// Also copied to Strategy.PerformPlaneWise whenever UpdateOperationFromSettings runs.
        /// </summary>
        public override bool PerformPlaneWise
        {
            get
            {
                return m_settings.PerformPlaneWise;
            }
            set
            {
                if (PerformPlaneWise != value)
                {
                    m_settings.PerformPlaneWise = value;
                    OnPropertyChanged(nameof(PerformPlaneWise));
                    // Plane-wise mode feeds RequiresAdditionalPlanesFor2DPreview, so both the
                    // plane-wise settings and the preview accuracy are reported as changed.
                    OnPlaneWiseSettingsChanged();
                    OnIs2DPreviewAccurateChanged();
                }
            }
        }

        /// <summary>
        /// Output mode, path and channel choice live in the settings object, so they are serialized
        /// with the threshold parameters.
        /// </summary>
        public override VoxelOperationOutputMode OutputMode
        {
            get
            {
                return m_settings.OutputMode;
            }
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

        /// <summary>
        /// True only when the operation does not work plane-wise and Method is not in
        /// GlobalAlgorithmIds. For example, Mean with PerformPlaneWise false gives true, Simple
        /// gives false, and any method with PerformPlaneWise true gives false.
        /// </summary>
        public override bool RequiresAdditionalPlanesFor2DPreview
        {
            get
            {
                return !PerformPlaneWise && !GlobalAlgorithmIds.Contains(m_settings.Method);
            }
        }

        #endregion

        #endregion

        #region constructors

        public ThresholdImageToImageOperation(OperationDescriptor descriptor) : base(descriptor)
        {
            // Defaults are set first and the filter is then created and filled from them, so
            // Filter matches Method from the start.
            m_settings = ThresholdOperationSettings.CreateDefault();
            UpdateOperationFromSettings();
        }

        #endregion

        #region serialization

        public override void LoadJsonSettings(string json, ISettingsErrorHandler errorHandler)
        {
            // CreateDefault is passed as the factory to the shared loader. The settings object is
            // replaced and the filter is then rebuilt so it matches the loaded method and values.
            m_settings = LoadJsonSettings(json, errorHandler, ThresholdOperationSettings.CreateDefault);
            UpdateOperationFromSettings();
        }

        public override void SaveSettings(System.Xml.XmlElement element, SerializationContext context)
        {
            // Writes the whole settings object as JSON into the element text, the form that
            // LoadJsonSettings reads back.
            element.InnerText = JsonConvert.SerializeObject(m_settings);
        }

        #endregion

        /// <summary>
        /// Brings Filter in line with m_settings: it first makes sure the filter has the type for
        /// Method, then copies only the fields that type uses.
        /// </summary>
        private void UpdateOperationFromSettings()
        {
            // This call must come before the switch, because each case casts Filter to the type
            // for its method. Without it, a cast after a method change would meet a filter of the
            // old type.
            SwitchMethod(m_settings.Method);
            // An empty or unknown method id matches no case, so no values are copied and only the
            // plane-wise mode is applied.
            switch (m_settings.Method)
            {
                case AutoThresholdFilter.FilterID:
                {
                    var filter = (AutoThresholdFilter)Filter;
                    filter.BrightObjects = m_settings.BrightObjects;
                    filter.Binarize = m_settings.Binarize;
                    filter.PreparationRange = m_settings.PreparationRange;
                    filter.ThresholdType = m_settings.ThresholdType;
                    break;
                }

                case MeanLocalThresholdFilter.FilterID:
                {
                    // The mean method is set through the shared local base type. Unlike the
                    // adaptive mean case below, it receives no Thinning or LocalThreshold.
                    var filter = (MeanVarianceLocalThresholdFilterBase)Filter;
                    filter.Binarize = m_settings.Binarize;
                    filter.BrightObjects = m_settings.BrightObjects;
                    filter.Diameter = m_settings.Diameter;
                    break;
                }

                case MeanVarianceLocalThresholdFilter.FilterID:
                {
                    var filter = (MeanVarianceLocalThresholdFilterBase)Filter;
                    filter.Binarize = m_settings.Binarize;
                    filter.BrightObjects = m_settings.BrightObjects;
                    filter.Thinning = m_settings.Thinning;
                    filter.Diameter = m_settings.Diameter;
                    filter.LocalThreshold = m_settings.LocalThreshold;
                    break;
                }

                case QuantileThresholdFilter.FilterID:
                {
                    var filter = (QuantileThresholdFilter)Filter;
                    filter.BrightObjects = m_settings.BrightObjects;
                    filter.Binarize = m_settings.Binarize;
                    filter.PreparationRange = m_settings.PreparationRange;
                    filter.Quantile = m_settings.Quantile;
                    break;
                }

                // Neither the percentile range filter nor the range filter receives a
                // BrightObjects value.
                case QuantileRangeThresholdFilter.FilterID:
                {
                    var filter = (QuantileRangeThresholdFilter)Filter;
                    filter.Binarize = m_settings.Binarize;
                    filter.LowerQuantile = m_settings.LowerQuantile;
                    filter.UpperQuantile = m_settings.UpperQuantile;
                    filter.PreparationRange = m_settings.PreparationRange;
                    break;
                }

                case RangeThresholdFilter.FilterID:
                {
                    var filter = (RangeThresholdFilter)Filter;
                    filter.Binarize = m_settings.Binarize;
                    filter.MinimumThreshold = m_settings.LowerThreshold;
                    filter.MaximumThreshold = m_settings.UpperThreshold;
                    break;
                }

                case SimpleThresholdFilter.FilterID:
                {
                    var filter = (SimpleThresholdFilter)Filter;
                    filter.BrightObjects = m_settings.BrightObjects;
                    filter.Binarize = m_settings.Binarize;
                    filter.Threshold = m_settings.Threshold;
                    break;
                }
            }
            // Runs for every method id, unknown ones included.
            Strategy.PerformPlaneWise = m_settings.PerformPlaneWise;
        }

        /// <summary>
        /// Replaces Filter with a new instance only when the id is known and differs from the
        /// current filter's id, so an unchanged method keeps the existing filter object and its
        /// state.
        /// </summary>
        private void SwitchMethod(String methodId)
        {
            // A null or empty id leaves the filter as it is.
            if (string.IsNullOrEmpty(methodId)) return;
            if (CurrentMethodId() == methodId) return;
            // An unknown id matches no case, which leaves Filter unchanged.
            switch (methodId)
            {
                case SimpleThresholdFilter.FilterID:
                    Filter = new SimpleThresholdFilter();
                    break;
                case RangeThresholdFilter.FilterID:
                    Filter = new RangeThresholdFilter();
                    break;
                case QuantileThresholdFilter.FilterID:
                    Filter = new QuantileThresholdFilter();
                    break;
                case QuantileRangeThresholdFilter.FilterID:
                    Filter = new QuantileRangeThresholdFilter();
                    break;
                case AutoThresholdFilter.FilterID:
                    Filter = new AutoThresholdFilter();
                    break;
                case MeanLocalThresholdFilter.FilterID:
                    Filter = new MeanLocalThresholdFilter();
                    break;
                case MeanVarianceLocalThresholdFilter.FilterID:
                    Filter = new MeanVarianceLocalThresholdFilter();
                    break;
            }

        }

        /// <summary>
        /// Derives the id from the runtime type of Filter, and the first matching case wins. A null
        /// Filter or an unlisted type gives null, which never equals a non-empty id, so
        /// SwitchMethod then creates a new filter.
        /// </summary>
        private string CurrentMethodId()
        {
            switch (Filter)
            {
                case SimpleThresholdFilter _:
                    return SimpleThresholdFilter.FilterID;
                case RangeThresholdFilter _:
                    return RangeThresholdFilter.FilterID;
                case QuantileThresholdFilter _:
                    return QuantileThresholdFilter.FilterID;
                case QuantileRangeThresholdFilter _:
                    return QuantileRangeThresholdFilter.FilterID;
                case AutoThresholdFilter _:
                    return AutoThresholdFilter.FilterID;
                case MeanLocalThresholdFilter _:
                    return MeanLocalThresholdFilter.FilterID;
                case MeanVarianceLocalThresholdFilter _:
                    return MeanVarianceLocalThresholdFilter.FilterID;
            }

            return null;
        }

        #region execution
        /// <summary>
        /// Pushes pending property changes to the filter, runs the base checks, checks the input,
        /// and then configures the filter against the input extent.
        /// </summary>
        public override OperationResult Configure()
        {
            UpdateOperationFromSettings();
            var result = base.Configure();
            // A base error is returned as it is, and the filter is not configured.
            if (result.IsError)
                return result;

            // Only the first input port is used. A disconnected port or a missing extent gives "no
            // input data".
            var port = InputPorts[0];
            if (!port.IsConnected)
                return OperationResult.Error("no input data");

            var extent = port.Extent;
            if (extent == null)
                return OperationResult.Error("no input data");

            // The filter is configured with the extent and with ExecutesIn3D for that extent. Its
            // result is combined with the base result by the + operator of OperationResult.
            result = Filter.Configure(extent, ExecutesIn3D(extent)) + result;

            return result;
        }
        #endregion

        /// <summary>
        /// The texts that ObjectType returns and compares against; the match against BrightString
        /// ignores case.
        /// </summary>
        public const string BrightString = "Bright";
        public const string DarkString = "Dark";

        #region property changed
        /// <summary>
        /// True when the option's Value equals the current Method id.
        /// </summary>
        private bool IsCurrentMethod( OptionItem<string> x)
        {
            return x.Value == Method;
        }
        #endregion
    }

}
