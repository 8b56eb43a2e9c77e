/*
 * Offers several intensity normalization filters behind one voxel operation, chosen by a string
 * method id. All parameters of all methods live in one settings object, so values for inactive
 * methods persist across switches and in saved JSON. UpdateOperationFromSettings first makes
 * Filter an instance of the class for the current id through SwitchMethod, then copies only the
 * parameters that class uses, plus the plane-wise flag. Configure runs that sync, checks the input
 * port and hands range checks to the filter's own Configure. MethodOptions maps display names to
 * ids and splits the methods into global and local groups.
 */
using System;
using System.Linq;

using calnera.analysis.core;
using calnera.analysis.design;
using calnera.analysis.imageProcessing.processing;
using calnera.analysis.imageToImage.filters.normalization;
using calnera.analysis.preferences;
using calnera.analysis.utils;
using calnera.units;
using Newtonsoft.Json;
using System.Xml;

namespace calnera.analysis.imageToImage.operations
{
    [Operation( Id,
        Name = "Normalization",
        CategoryId = "operation.category.voxel",
        HelpId = 1082 )]
    public class NormalizationImageToImageOperation : ImageToImageOperation
    {
        public const string Id = "calnera.analysis.voxel.Normalization";

        /// <summary>
        /// Backs every property and is replaced wholesale by LoadJsonSettings.
        /// </summary>
        NormalizationOperationSettings m_settings;

        public NormalizationImageToImageOperation( OperationDescriptor descriptor )
            : base( descriptor )
        {
            // No filter is created here. The default method id makes UpdateOperationFromSettings
            // create one through SwitchMethod, because CurrentMethodId returns null while Filter
            // matches no known class.
            m_settings = NormalizationOperationSettings.CreateDefault();
            UpdateOperationFromSettings();
        }

        /// <summary>
        /// Script-facing method that uses MethodOptions display names. A Method of PercentileBased
        /// reads as Histogram based, and an unknown id reads as an empty string.
        /// </summary>
        [Scriptable( Name = "Method" )]
        public string MethodName
        {
            get => MethodOptions.FirstOrDefault( x => x.Value == Method )?.Name ?? string.Empty;

            set
            {
                // A name with no match is ignored and the method stays unchanged; assigning Mean
                // variance sets MeanVariance.
                var item = MethodOptions.FirstOrDefault( x => x.Name == value );
                if ( item != null )
                {
                    Method = item.Value;
                }
            }
        }

        public string Method
        {
            get => m_settings.Method;
            set
            {
                // Stores only the id; the filter instance is swapped on the next
                // UpdateOperationFromSettings. Preview accuracy is announced because
                // RequiresAdditionalPlanesFor2DPreview depends on the method.
                if ( Method != value )
                {
                    m_settings.Method = value;
                    OnPropertyChanged( nameof( Method ) );
                    OnIs2DPreviewAccurateChanged();
                }
            }
        }

        /// <summary>
        /// Copied only into the adaptive histogram filter.
        /// </summary>
        [Scriptable]
        public double Contrast
        {
            get => m_settings.Contrast;
            set
            {
                if ( Contrast != value )
                {
                    m_settings.Contrast = value;
                    OnPropertyChanged( nameof( Contrast ) );
                }
            }
        }

        /// <summary>
        /// Script-facing Diameter, tagged as micrometers; it feeds the adaptive histogram and
        /// advanced filters.
        /// </summary>
        [Scriptable( Name = "Diameter" )]
        public UnitValue DiameterUnitValue
        {
            get => Length.Micrometers( Diameter ).AsUnitValue();
            set => Diameter = UnitConverter.AsUnitSetting( value ).Value;
        }

        public double Diameter
        {
            get => m_settings.Diameter;
            set
            {
                if ( Diameter != value )
                {
                    m_settings.Diameter = value;
                    OnPropertyChanged( nameof( Diameter ) );
                }
            }
        }

        /// <summary>
        /// Copied only into the adaptive histogram filter.
        /// </summary>
        [Scriptable]
        public double Sharpness
        {
            get => m_settings.Sharpness;
            set
            {
                if ( Sharpness != value )
                {
                    m_settings.Sharpness = value;
                    OnPropertyChanged( nameof( Sharpness ) );
                }
            }
        }

        /// <summary>
        /// Copied only into the mean variance filter.
        /// </summary>
        [Scriptable( Name = "#StdDev" )]
        public int NumberOfVariancesToMaintain
        {
            get => m_settings.NumberOfVariancesToMaintain;
            set
            {
                if ( NumberOfVariancesToMaintain != value )
                {
                    m_settings.NumberOfVariancesToMaintain = value;
                    OnPropertyChanged( nameof( NumberOfVariancesToMaintain ) );
                }
            }
        }

        /// <summary>
        /// Shared by the mean variance and percentile-based filters.
        /// </summary>
        [Scriptable]
        public bool MaintainOutliers
        {
            get => m_settings.MaintainOutliers;
            set
            {
                if ( MaintainOutliers != value )
                {
                    m_settings.MaintainOutliers = value;
                    OnPropertyChanged( nameof( MaintainOutliers ) );
                }
            }
        }

        /// <summary>
        /// Scripts see percentages while the settings hold fractions: 5 becomes 0.05, and 0.05
        /// reads back as 5.
        /// </summary>
        [Scriptable( Name = "LowerPercentile" )]
        public double LowerQuantileAsPercentage
        {
            get => LowerQuantile * 100;
            set => LowerQuantile = value / 100;
        }

        public double LowerQuantile
        {
            get => m_settings.LowerQuantile;
            set
            {
                if ( LowerQuantile != value )
                {
                    m_settings.LowerQuantile = value;
                    OnPropertyChanged( nameof( LowerQuantile ) );
                }
            }
        }

        /// <summary>
        /// Same scaling as the lower percentile, so the default 0.95 appears as 95.
        /// </summary>
        [Scriptable( Name = "UpperPercentile" )]
        public double UpperQuantileAsPercentage
        {
            get => UpperQuantile * 100;
            set => UpperQuantile = value / 100;
        }

        public double UpperQuantile
        {
            get => m_settings.UpperQuantile;
            set
            {
                if ( UpperQuantile != value )
                {
                    m_settings.UpperQuantile = value;
                    OnPropertyChanged( nameof( UpperQuantile ) );
                }
            }
        }

        /// <summary>
        /// Mean and Difference feed only the sigmoid filter.
        /// </summary>
        [Scriptable( Name = "ObjectMean" )]
        public double Mean
        {
            get => m_settings.Mean;
            set
            {
                if ( Mean != value )
                {
                    m_settings.Mean = value;
                    OnPropertyChanged( nameof( Mean ) );
                }
            }
        }

        [Scriptable]
        public double Difference
        {
            get => m_settings.Difference;
            set
            {
                if ( Difference != value )
                {
                    m_settings.Difference = value;
                    OnPropertyChanged( nameof( Difference ) );
                }
            }
        }

        /// <summary>
        /// Relies on PreparationIds and PreparationNames being parallel arrays. The getter finds
        /// the range's index among the ids and returns the name at that index. The setter does the
        /// reverse and casts the id back to PreparationRange.
        /// </summary>
        [Scriptable( Name = "Range" )]
        public string PreparationRangeAsString
        {
            get => PreparationRangeExtensions.PreparationNames[ Array.IndexOf(
                PreparationRangeExtensions.PreparationIds, PreparationRange ) ];
            set => PreparationRange = (PreparationRange)PreparationRangeExtensions.PreparationIds[
                Array.IndexOf( PreparationRangeExtensions.PreparationNames, value ) ];
        }

        public PreparationRange PreparationRange
        {
            get => m_settings.PreparationRange;
            set
            {
                if ( PreparationRange != value )
                {
                    m_settings.PreparationRange = value;
                    OnPropertyChanged( nameof( PreparationRange ) );
                }
            }
        }

        /// <summary>
        /// Passed to every method's filter, together with PreparationRange.
        /// </summary>
        [Scriptable]
        public bool MaintainColorRange
        {
            get => m_settings.MaintainColorRange;
            set
            {
                if ( MaintainColorRange != value )
                {
                    m_settings.MaintainColorRange = value;
                    OnPropertyChanged( nameof( MaintainColorRange ) );
                }
            }
        }

        public override bool PerformPlaneWise
        {
            get => m_settings.PerformPlaneWise;
            set
            {
                // Besides the usual notification, raises the plane-wise and preview-accuracy
                // events, because the strategy and RequiresAdditionalPlanesFor2DPreview both
                // depend on this flag.
                if ( PerformPlaneWise != value )
                {
                    m_settings.PerformPlaneWise = value;
                    OnPropertyChanged( nameof( PerformPlaneWise ) );
                    OnPlaneWiseSettingsChanged();
                    OnIs2DPreviewAccurateChanged();
                }
            }
        }

        public override VoxelOperationOutputMode OutputMode
        {
            get => m_settings.OutputMode;
            set
            {
                if ( OutputMode != value )
                {
                    m_settings.OutputMode = value;
                    OnPropertyChanged( nameof( OutputMode ) );
                }
            }
        }

        public override string OutputFilePath
        {
            get => m_settings.OutputFilePath;
            set
            {
                if ( OutputFilePath != value )
                {
                    m_settings.OutputFilePath = value;
                    OnPropertyChanged( nameof( OutputFilePath ) );
                }
            }
        }

        public override bool CreateNewChannels
        {
            get => m_settings.CreateNewChannels;
            set
            {
                if ( CreateNewChannels != value )
                {
                    m_settings.CreateNewChannels = value;
                    OnPropertyChanged( nameof( CreateNewChannels ) );
                }
            }
        }

        /// <summary>
        /// False in plane-wise mode, and false for any global method id whatever the mode, so only
        /// local methods run across planes report true.
        /// </summary>
        public override bool RequiresAdditionalPlanesFor2DPreview
            => !PerformPlaneWise && !m_globalAlgorithmIds.Contains( m_settings.Method );

        /// <summary>
        /// Parses into a fresh settings object, passing CreateDefault to the base loader, then
        /// swaps the filter if the loaded method differs from the current one.
        /// </summary>
        public override void LoadJsonSettings( string json, ISettingsErrorHandler errorHandler )
        {
            m_settings = LoadJsonSettings<NormalizationOperationSettings>( json, errorHandler, NormalizationOperationSettings.CreateDefault );
            UpdateOperationFromSettings();
        }

        /// <summary>
        /// Saves every method's parameters, not just those of the active method.
        /// </summary>
        public override void SaveSettings( XmlElement element, SerializationContext context )
        {
            element.InnerText = JsonConvert.SerializeObject( m_settings );
        }

        void UpdateOperationFromSettings()
        {
            // Must come before the switch below, which casts Filter to the class matching the id.
            // An empty or unknown id matches no case, so then only the plane-wise flag is applied.
            SwitchMethod( m_settings.Method );

            // Each case copies only the fields its filter class uses; for example, Sigmoid
            // receives Mean and Difference, while Simple gets only the range options.
            switch ( m_settings.Method )
            {
                case "AdaptiveHistogram":
                {
                    var filter = Filter as AdaptiveHistogramNormalizationFilter;
                    filter.Contrast = m_settings.Contrast;
                    filter.Diameter = m_settings.Diameter;
                    filter.Sharpness = m_settings.Sharpness;
                    filter.PreparationRange = m_settings.PreparationRange;
                    filter.MaintainColorRange = m_settings.MaintainColorRange;
                    break;
                }
                case "Advanced":
                {
                    var filter = Filter as AdvancedNormalizationFilter;
                    filter.Diameter = m_settings.Diameter;
                    filter.PreparationRange = m_settings.PreparationRange;
                    filter.MaintainColorRange = m_settings.MaintainColorRange;
                    break;
                }
                case "MeanVariance":
                {
                    var filter = Filter as MeanVarianceNormalizationFilter;
                    filter.NumberOfVariancesToMaintain = m_settings.NumberOfVariancesToMaintain;
                    filter.MaintainOutliers = m_settings.MaintainOutliers;
                    filter.PreparationRange = m_settings.PreparationRange;
                    filter.MaintainColorRange = m_settings.MaintainColorRange;
                    break;
                }
                case "PercentileBased":
                {
                    var filter = Filter as PercentileBasedNormalizationFilter;
                    filter.LowerQuantile = m_settings.LowerQuantile;
                    filter.UpperQuantile = m_settings.UpperQuantile;
                    filter.MaintainOutliers = m_settings.MaintainOutliers;
                    filter.PreparationRange = m_settings.PreparationRange;
                    filter.MaintainColorRange = m_settings.MaintainColorRange;
                    break;
                }
                case "Sigmoid":
                {
                    var filter = Filter as SigmoidIntensityFilter;
                    filter.Mean = m_settings.Mean;
                    filter.Difference = m_settings.Difference;
                    filter.PreparationRange = m_settings.PreparationRange;
                    filter.MaintainColorRange = m_settings.MaintainColorRange;
                    break;
                }
                case "Simple":
                {
                    var filter = Filter as SimpleNormalizationFilter;
                    filter.PreparationRange = m_settings.PreparationRange;
                    filter.MaintainColorRange = m_settings.MaintainColorRange;
                    break;
                }
            }

            Strategy.PerformPlaneWise = m_settings.PerformPlaneWise;
        }

        void SwitchMethod( string methodId )
        {
            // A null or empty id keeps whatever filter is present.
            if ( string.IsNullOrEmpty( methodId ) )
            {
                return;
            }

            // Keeps the existing instance when its class already matches, so an unchanged method
            // does not rebuild the filter on each Configure.
            if ( CurrentMethodId() == methodId )
            {
                return;
            }

            // A new filter starts with its own values until UpdateOperationFromSettings copies the
            // settings in right afterwards. An unrecognised id leaves Filter unchanged.
            switch ( methodId )
            {
                case "AdaptiveHistogram":
                    Filter = new AdaptiveHistogramNormalizationFilter();
                    break;
                case "Advanced":
                    Filter = new AdvancedNormalizationFilter();
                    break;
                case "MeanVariance":
                    Filter = new MeanVarianceNormalizationFilter();
                    break;
                case "PercentileBased":
                    Filter = new PercentileBasedNormalizationFilter();
                    break;
                case "Sigmoid":
                    Filter = new SigmoidIntensityFilter();
                    break;
                case "Simple":
                    Filter = new SimpleNormalizationFilter();
                    break;
            }
        }

        /// <summary>
        /// Reverses SwitchMethod's mapping using the runtime type. It returns null for a missing or
        /// other filter, which makes SwitchMethod create one.
        /// </summary>
        string CurrentMethodId()
        {
            switch ( Filter )
            {
                case AdaptiveHistogramNormalizationFilter: return "AdaptiveHistogram";
                case AdvancedNormalizationFilter: return "Advanced";
                case MeanVarianceNormalizationFilter: return "MeanVariance";
                case PercentileBasedNormalizationFilter: return "PercentileBased";
                case SigmoidIntensityFilter: return "Sigmoid";
                case SimpleNormalizationFilter: return "Simple";
            }
            return null;
        }

        public override OperationResult Configure()
        {
            // Syncs the method and parameters before base validation so that both steps see the
            // current filter.
            UpdateOperationFromSettings();
            var result = base.Configure();

            if ( result.IsError )
            {
                return result;
            }

            // Only the first input port matters, and an unconnected port and a missing extent give
            // the same error.
            InputPort input = InputPorts[ 0 ];

            if ( !input.IsConnected )
            {
                return OperationResult.Error( "no input data" );
            }

            Extent inputExtent = input.Extent;
            if ( inputExtent == null )
            {
                return OperationResult.Error( "no input data" );
            }

            // Each filter does its own parameter range checks, given the extent and whether
            // execution is 3D. Its result is combined with the base result rather than replacing
            // it.
            result = Filter.Configure( inputExtent, ExecutesIn3D( inputExtent ) ) + result;

            return result;
        }

        /// <summary>
        /// Display names and ids for each method. The first four form the global group and must
        /// stay first, because m_globalAlgorithmIds reads them by index.
        /// </summary>
        public static readonly OptionItem<string>[] MethodOptions =
        {
            new OptionItem<string>()
            {
                Group = "Global",
                Name = "Histogram based",
                Value = "PercentileBased",
            },
            new OptionItem<string>()
            {
                Group = "Global",
                Name = "Mean variance",
                Value = "MeanVariance",
            },
            new OptionItem<string>()
            {
                Group = "Global",
                Name = "Sigmoid",
                Value = "Sigmoid",
            },
            new OptionItem<string>()
            {
                Group = "Global",
                Name = "Simple",
                Value = "Simple",
            },
            new OptionItem<string>()
            {
                Group = "Local",
                Name = "Adaptive histogram based",
                Value = "AdaptiveHistogram",
            },
            new OptionItem<string>()
            {
                Group = "Local",
                Name = "Advanced",
                Value = "Advanced",
            },
        };

        /// <summary>
        /// Taken by position from MethodOptions, so reordering that array changes which methods
        /// count as global. It must stay declared after MethodOptions, because static field
        /// initializers run in textual order.
        /// </summary>
        private static readonly string[] m_globalAlgorithmIds = new[]
        {
            MethodOptions[ 0 ].Value,
            MethodOptions[ 1 ].Value,
            MethodOptions[ 2 ].Value,
            MethodOptions[ 3 ].Value
        };
    }

}
