// ReSharper disable InconsistentNaming
// ReSharper disable NotAccessedField.Local
#pragma warning disable 169

namespace calnera.processing.itk;

// THE VALUES SET IN THIS CLASS must be correct since they are just PASSED to the native library.
// Since we design both pipelines, it SHOULD not be needed to do too many checks.
internal class ItkFilterSettings
{
    /// <summary>
    /// Connectivity code carried by the segmentation settings below. The explicit values are the
    /// integers the native side receives, so members must not be renumbered or reordered.
    /// </summary>
    internal enum CustomConnectivity
    {
        Face = 0,
        XYFull = 1,
        Full = 2,
    };

    /// <summary>
    /// Value of ChannelMathSettings.rescaleType; like every enum here it crosses to native code as
    /// its integer value.
    /// </summary>
    internal enum RescaleType
    {
        None = 0,
        ByFactor = 1,
        Automatically = 2,
    };

    /// <summary>
    /// Operation code for ChannelMathSettings.calculationType, with explicit values 0 to 7.
    /// </summary>
    internal enum CalculationType
    {
        Sum = 0,
        Subtract = 1,
        Divide = 2,
        Multiply = 3,
        Average = 4,
        Minimum = 5,
        Maximum = 6,
        AbsoluteDifference = 7
    };

    /// <summary>
    /// Tells whether the second operand is an image or a constant; used by
    /// ChannelMathSettings.input2Type and SubtractionSettings.input2Type, both of which also carry
    /// a constant field.
    /// </summary>
    internal enum InputType
    {
        Data = 0,
        Constant = 1
    };

    /// <summary>
    /// Shape code for MorphologySettings.shape.
    /// </summary>
    internal enum StructuringElement
    {
        Ball = 0,
        Box = 1
    };

    /// <summary>
    /// Operation code for MorphologySettings.filter, values 0 to 7.
    /// </summary>
    internal enum MorphologyFilter
    {
        Erosion = 0,
        Dilation = 1,
        Opening = 2,
        Closing = 3,
        PreserveBright = 4,
        PreserveDark = 5,
        PreserveDarkAndBright = 6,
        BeucherGradient = 7
    };

    /// <summary>
    /// Mode code for SubtractionSettings.subtractionType, values 0 to 4.
    /// </summary>
    internal enum SubtractionType
    {
        SubtractionPreserveBright = 0,
        SubtractionPreserveDark = 1,
        SubtractionPreserveBrightAndDark = 2,
        SubtractionPreserveDarkAndBright = 3,
        SubtractionWrapDark = 4
    }

    /// <summary>
    /// Only Spot has an explicit value; the rest count up in declaration order, so Hole is 1, Ridge
    /// 2, Valley 3, Saddle 4, Edge 5, Bright 6 and Dark 7. Inserting or moving a member changes
    /// every later value sent to native code.
    /// </summary>
    internal enum Texture2DFeatureType
    {
        Spot = 0,
        Hole,
        Ridge,
        Valley,
        Saddle,
        Edge,
        Bright,
        Dark
    };

    /// <summary>
    /// Like every struct in this class, it uses the default sequential layout, so the order and
    /// types of the fields define the bytes the native filter reads; reordering fields or changing
    /// a double to float breaks the call without any compile error.
    /// </summary>
    internal struct AdaptiveHistogramNormalizationSettings
    {
        public double sharpness;
        public double contrast;
        public double diameter;
        public double minimum;
        public double maximum;
    };

    internal struct AdvancedNormalizationSettings
    {
        public double diameter;
        public double dataMinimum;
        public double dataMaximum;
        public double lOGMinimum;
        public double lOGMaximum;
    };

    internal struct AnisotropicDiffusionDenoisingSettings
    {
        public double diameter;
        public double timeStep;
        public double conductance;
    };

    internal struct BilateralDenoisingSettings
    {
        public double diameter;
        public double intensityRange;
    };

    internal struct BlobFinderSegmentationSettings
    {
        public double level;
        public double diameter;
        public double threshold;
        public double logMinimum;
        public double logMaximum;
        /// <summary>
        /// Flag passed to native code as a 4-byte int rather than a bool.
        /// </summary>
        public int useExponentialNormalization;
        /// <summary>
        /// An enum with no explicit base type is int-sized, so connectivity takes 4 bytes right
        /// after the int flag.
        /// </summary>
        public CustomConnectivity connectivity;
    };

    internal struct CannyEdgeDetectionSettings
    {
        public double diameter;
        public double lowerThreshold;
        public double upperThreshold;
        public double globalMinimum;
        public double globalMaximum;
    };

    /// <summary>
    /// Five doubles followed by three int-sized enum fields; the enums select how the doubles are
    /// used for the chosen operation.
    /// </summary>
    internal struct ChannelMathSettings
    {
        public double constant;
        public double rescaleOffset;
        public double rescaleFactor;
        public double rescaleMinimum;
        public double rescaleMaximum;
        public CalculationType calculationType;
        public InputType input2Type;
        public RescaleType rescaleType;
    }

    internal struct CurvatureFlowDenoisingSettings
    {
        public double diameter;
        public double timeStep;
    }

    /// <summary>
    /// Settings shape for filters that take a diameter plus an int legacy-mode flag.
    /// </summary>
    internal struct DiameterLegacySettings
    {
        public double diameter;
        public int useLegacyMode;
    }

    internal struct DiameterMinMaxSettings
    {
        public double diameter;
        public double minimum;
        public double maximum;
    };

    /// <summary>
    /// Smallest settings shape: a single double.
    /// </summary>
    internal struct DiameterSettings
    {
        public double diameter;
    };

    internal struct GradientMagnitudeQuantileEvaluationSettings
    {
        public double diameter;
        public double lowerQuantile;
        public double upperQuantile;
    };

    /// <summary>
    /// numberOfBins is an int, matching the int binCount in the Histogram result struct.
    /// </summary>
    internal struct HistogramSettings
    {
        public double minimum;
        public double maximum;
        public int numberOfBins;
    };

    internal struct InnerSphereSettings
    {
        public double centerX;
        public double centerY;
        public double centerZ;
    };

    /// <summary>
    /// Both flags travel as ints, following the diameter.
    /// </summary>
    internal struct LOGRangeAndThresholdSettings
    {
        public double diameter;
        public int evaluateRangeOnly;
        public int useExponentialNormalization;
    };

    /// <summary>
    /// splitComponents is an int flag, followed by the int-sized connectivity.
    /// </summary>
    internal struct LabelImageSegmentationSettings
    {
        public int splitComponents;
        public CustomConnectivity connectivity;
    };

    internal struct MeanVarianceLocalThresholdBinarizerSettings
    {
        public double diameter;
        public double denoisingFactor;
        public double minimumSignalStrength;
        public int brightObjects;
        public int binarize;
    };

    internal struct MeanVarianceLocalThresholdSegmentationSettings
    {
        public double diameter;
        public double denoisingFactor;
        public double minimumSignalStrength;
        public int brightObjects;
        public CustomConnectivity connectivity;
    };

    internal struct MebraneWatershedSegmentationSettings
    {
        public double threshold;
        public double level;
        public int maximumDistance;
        public CustomConnectivity connectivity;
    };

    internal struct MedianDenoisingSettings
    {
        public double diameter;
        public double rank;
    };

    internal struct MembraneEnhancementSettings
    {

        public double membraneWidth;
        public double maxGapSize;
        public double dataMinimum;
        public double dataMaximum;
        public double globalMinimum;
        public double globalMaximum;
    };

    internal struct MinMaxSettings
    {
        public double minimum;
        public double maximum;
    };

    internal struct MorphologySettings
    {
        public double radius;
        public MorphologyFilter filter;
        public StructuringElement shape;
    };

    internal struct NormalizationSettings
    {
        public double minimum;
        public double maximum;
        public double minimumOfInterest;
        public double maximumOfInterest;
        public double targetMinimumPercentile;
        public double targetMaximumPercentile;

    };

    internal struct NucleusSeedingSegmentationSettings
    {
        public double threshold;
        public double contrast;
        public CustomConnectivity connectivity;
    };

    /// <summary>
    /// All eight doubles come before the six int fields; the native struct has to list them in the
    /// same order.
    /// </summary>
    internal struct ObjectnessMeasureSettings
    {
        public double alpha;
        public double beta;
        public double gamma;
        public double minSigma;
        public double maxSigma;
        public double maskThreshold;
        public double globalMinimum;
        public double globalMaximum;
        public int objectDimension;
        public int numSigmaSteps;
        public int brightObjects;
        public int useLogarithmicStepMethod;
        public int maskInput;
        public int invertMask;
    }

    internal struct ParticleEnhancementDenoisingSettings
    {
        public double diameter;
        public double lambda;
    }

    /// <summary>
    /// Integer voxel coordinates, 12 bytes in total; it is the element type of the seeds array in
    /// SeededThresholdSegmentationSettings.
    /// </summary>
    internal struct Point
    {
        public int x;
        public int y;
        public int z;
    }

    /// <summary>
    /// The 8-byte scalar comes before the three int coordinates, so field order here differs from
    /// Point.
    /// </summary>
    internal struct PointWithScalar
    {
        public long scalar;
        public int x;
        public int y;
        public int z;
    }

    /// <summary>
    /// Each colour channel has an int enable flag and an int lower and upper bound, followed by
    /// connectivity.
    /// </summary>
    internal struct RGBThresholdSegmentationSettings
    {
        public int isRedChannelEnabled;
        public int lowerThresholdRed;
        public int upperThresholdRed;
        public int isGreenChannelEnabled;
        public int lowerThresholdGreen;
        public int upperThresholdGreen;
        public int isBlueChannelEnabled;
        public int lowerThresholdBlue;
        public int upperThresholdBlue;
        public CustomConnectivity connectivity;
    }

    internal struct RGSeedingSettings
    {
        public double seedDetection;
        public double minIntensity;
        public double maxIntensity;
        public int brightObj;
        public CustomConnectivity connectivity;
    };

    internal struct RestrictedDistanceMapSettings
    {
        public double maxDistance;
        public double backgroundThreshold;
        public int insideIsPositive;
    };

    internal struct ScalarSettings
    {
        public double scalar;
    }

    /// <summary>
    /// Holds only a raw pointer to seedCount Point values, not the points themselves, so whoever
    /// fills it must keep that memory valid and unmoved for the whole native call.
    /// </summary>
    internal struct SeededThresholdSegmentationSettings
    {
        public double minimum;
        public double maximum;
        /// <summary>
        /// The pointer field is why this member is unsafe.
        /// </summary>
        public unsafe Point* seeds;
        public int seedCount;
        public CustomConnectivity connectivity;
    }

    internal struct SeededWatershedBasedSegmentationSettings
    {
        public double maximumDistance;
        public double threshold;
        public int maskSeeds;
        public int lowContrastBorders;
        public CustomConnectivity connectivity;
    };

    internal struct SigmoidSettings
    {
        public double mean;
        public double difference;
        public double minimum;
        public double maximum;
    };

    internal struct SimpleWatershedSegmentationSettings
    {
        public double threshold;
        public double maximumDistance;
        public double level;
        public double minimumIntensity;
        public double maximumIntensity;
        public int objectBased;
        public int bright;
        public int limitToMaxKernelRadius;
        public CustomConnectivity connectivity;
    };

    /// <summary>
    /// The constant is paired with input2Type, whose Constant value marks the second operand as a
    /// constant.
    /// </summary>
    internal struct SubtractionSettings
    {
        public double constant;
        public double shift;
        public SubtractionType subtractionType;
        public InputType input2Type;
    };

    /// <summary>
    /// feature takes a Texture2DFeatureType code; normalize is an int flag.
    /// </summary>
    internal struct Texture2DSettings
    {
        public double diameter;
        public double threshold;
        public int normalize;
        public Texture2DFeatureType feature;
    };

    internal struct ThresholdBinarizerSettings
    {
        public double minimum;
        public double maximum;
        public int binarize;
    };

    internal struct ThresholdSegmentationSettings
    {
        public double minimum;
        public double maximum;
        public CustomConnectivity connectivity;
    };

    /// <summary>
    /// Settings of the filters that take no parameters (Sobel, Invert).
    /// </summary>
    internal struct EmptySettings
    {
    };

    /// <summary>
    /// Same two-double layout as MinMaxSettings, kept as a separate type.
    /// </summary>
    internal struct ThresholdSettings
    {
        public double minimum;
        public double maximum;
    };


}
