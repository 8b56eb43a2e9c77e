/*
 * Holds the parameters of intensity threshold segmentation as public fields serialized with
 * Newtonsoft.Json, where the enum fields are written as their names, and supplies defaults for new
 * operations. The factory reads these fields to choose the threshold method, morphology, hole
 * filling, connectivity, filters and execution mode.
 */
using System;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using calnera.analysis.imageProcessing.utils;
using calnera.analysis.utils;
using calnera.analysis.preferences;
using calnera.processing.data;
using calnera.objectstore.regionmask;
using calnera.analysis.imageProcessing.processing;

namespace calnera.analysis.segmentation.operations {
    [Obfuscation]
    public class IntensityThresholdSegmentationSettings
    {
        #region Settings properties

        /// <summary>
        /// perform the segmentation plane wise - otherwise use the processors request 
        /// </summary>
        public bool PerformPlaneWise;

        public string ObjectNamePattern;
        /// <summary>
        /// Compared as a string by the factory: "Simple", "Range", "MeanLocal" and
        /// "MeanVarianceLocal" are handled explicitly, and any other value, such as "Quantile",
        /// "QuantileRange" or "Auto", takes the run-time range evaluation path.
        /// </summary>
        public string Method;
        
        [JsonConverter(typeof(StringEnumConverter))]
        public HistogramThresholdType ThresholdType;
        public bool UseHSI;
        /// <summary>
        /// For Simple, decides whether Threshold becomes the lower bound (true) or the upper bound
        /// (false); it is also passed to the local filters.
        /// </summary>
        public bool BrightObjects;
        /// <summary>
        /// Becomes the binarizer's DenoisingFactor as 2·Thinning − 1 and is also passed to the
        /// mean-variance filter.
        /// </summary>
        public double Thinning;
        public double Diameter;
        public double LocalThreshold;
        public double Quantile;
        public double LowerQuantile;
        public double UpperQuantile;
        
        /// <summary>
        /// With ImageSet, the quantile and auto methods cannot run in 3D, so processing becomes
        /// plane-wise.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public PreparationRange PreparationRange;

        /// <summary>
        /// These initializers give non-null threshold objects even when deserialized JSON lacks
        /// these members, since Newtonsoft.Json keeps initializer values for absent properties.
        /// </summary>
        public IntensityThreshold Threshold = new IntensityThreshold();
        public IntensityThreshold LowerThreshold = new IntensityThreshold();
        public IntensityThreshold UpperThreshold = new IntensityThreshold();
        public IntensityThresholdInversion InvertedThresholds = new IntensityThresholdInversion();
        /// <summary>
        /// Has no initializer; CreateDefault supplies one, and the factory reads its Active, Type,
        /// Radius and axis options.
        /// </summary>
        public MorphologySettings PreMorphology;
        public bool AllowHoles;
        [JsonConverter(typeof(StringEnumConverter))]
        public InclusionFillingMode InclusionFilling;
        /// <summary>
        /// Physical size of the largest inclusion to fill, converted to voxels by dividing by pixel
        /// area, or by volume with InclusionIn3D; ignored when InclusionFilling is All.
        /// </summary>
        public double InclusionSize;
        public bool InclusionIn3D;
        public MorphologySettings PostMorphology;
        [JsonConverter(typeof(StringEnumConverter))]
        public ConnectivityType Connectivity;
        /// <summary>
        /// True places connected-component separation after morphology, hole filling and parent
        /// cutting; false places it before them.
        /// </summary>
        public bool CheckConnectivityLast;
        public bool CoreThresholdFilterActive;
        /// <summary>
        /// Used only for the Simple and Range methods on non-compound pixel types, and only when
        /// CoreThresholdFilterActive is set.
        /// </summary>
        public double CoreThreshold;
        public bool SizeFilterActive;
        public UnitRangeSetting SizeFilter = new UnitRangeSetting {
            Type = UnitType.Area,
            LowerValue = 0.0d,
            UpperValue = 1.0d,
        };

        #endregion Settings properties

        #region Create default

        /// <summary>
        /// Creates default settings used for creating new Operations.
        /// </summary>
        public static IntensityThresholdSegmentationSettings CreateDefault() {

            // Object naming, hole policy and connectivity come from the analysis preferences; the
            // other defaults are fixed, for example Simple bright thresholding at 127 with both
            // morphologies inactive.
            AnalysisPreferences pref = AnalysisPreferences.Get();


            return new IntensityThresholdSegmentationSettings {
                PerformPlaneWise = false,

                ObjectNamePattern = pref.ObjectNamePattern,

                Method = "Simple",
                ThresholdType = HistogramThresholdType.Otsu,
                BrightObjects = true,
                Thinning = 0.5,
                Diameter = 3.0d,
                LocalThreshold = 0.0d,
                Quantile = 0.5d,
                LowerQuantile = 0.5d, 
                UpperQuantile = 1.0d,
                
                InvertedThresholds = new IntensityThresholdInversion(),
                Threshold = new IntensityThreshold {
                    Value = 127d
                },
                LowerThreshold = new IntensityThreshold {
                    Value =  127d
                },
                UpperThreshold = new IntensityThreshold {
                    Value = 255d
                },
                PreparationRange = PreparationRange.TimePoint,
                
                PreMorphology = new MorphologySettings {
                    Active = false,
                    Type = ThresholdMorphologyType.Closing,
                    Shape = StructuringElement.Box,
                    Radius = 1.0d,
                    DefinedInVoxels = false,
                    In3D = false
                },

                AllowHoles = pref.AllowHoles,
                InclusionFilling = InclusionFillingMode.All, 
                InclusionSize = 10.0d,
                InclusionIn3D = false,

                PostMorphology = new MorphologySettings {
                    Active = false,
                    Type = ThresholdMorphologyType.Opening,
                    Shape = StructuringElement.Box,
                    Radius = 1.0d,
                    DefinedInVoxels = false,
                    In3D = false
                },
                
                
                Connectivity = pref.Connectivity,
                CheckConnectivityLast = true,
                CoreThresholdFilterActive = false,
                CoreThreshold = 192.0d,
                SizeFilterActive = false,

                SizeFilter = new UnitRangeSetting {
                    Type = UnitType.Area,
                    LowerValue = 0.0d,
                    UpperValue = 1.0d,
                },
            };
        }
        #endregion Create default
    }
}
