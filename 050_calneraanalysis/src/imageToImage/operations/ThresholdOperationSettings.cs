/*
 * Declares the JSON-serializable settings for a threshold operation. Its fields cover the method
 * name, several threshold and quantile values, the preparation range and the base output options.
 * It provides a default factory and no other logic.
 */
using calnera.analysis.core;
using calnera.analysis.design;
using calnera.analysis.imageProcessing.processing;
using calnera.analysis.preferences;
using calnera.analysis.utils;
using calnera.units;
using calnera.processing.data;
using calnera.ImageAbstraction;
using calnera.processing.settings;
using Newtonsoft.Json.Converters;
using System.Reflection;
using Newtonsoft.Json;

namespace calnera.analysis.imageToImage.operations
{
    [Obfuscation(Exclude = true)]
    internal class ThresholdOperationSettings
    {
        /// <summary>
        /// The defaults are all constants. Unlike the other settings here, none of them comes from
        /// preferences.
        /// </summary>
        public static ThresholdOperationSettings CreateDefault()
        {
            return new ThresholdOperationSettings
            {
                Method = "Simple",
                PerformPlaneWise = false,
                ThresholdType = HistogramThresholdType.Triangle,
                Binarize = false,
                BrightObjects = true,
                Thinning = 0.5,
                Diameter = 3,
                LocalThreshold = 0,
                Quantile = 0.5,
                LowerQuantile = 0.5,
                UpperQuantile = 1.0,
                Threshold = 127,
                LowerThreshold = 127,
                UpperThreshold = 255,
                PreparationRange = PreparationRange.TimePoint,
                OutputMode = VoxelOperationOutputMode.TempDocument,
                OutputFilePath = string.Empty,
                CreateNewChannels = false
            };
        }

        /// <summary>
        /// Method is a free string, defaulting to "Simple", and nothing in this type restricts its
        /// values.
        /// </summary>
        public string Method;
        public bool PerformPlaneWise;
        /// <summary>
        /// The threshold type is saved by enum name, so renaming a member breaks older saved
        /// settings.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public HistogramThresholdType ThresholdType;
        public bool Binarize;
        public bool BrightObjects;
        public double Thinning;
        public double Diameter;
        public double LocalThreshold;
        public double Quantile;
        public double LowerQuantile;
        public double UpperQuantile;
        public double Threshold;
        public double LowerThreshold;
        public double UpperThreshold;
        /// <summary>
        /// The preparation range is also saved by name, and it defaults to TimePoint.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public PreparationRange PreparationRange;
        // Below are values from base class that need to be scriptable and json-serializable
        [JsonConverter(typeof(StringEnumConverter))]
        public VoxelOperationOutputMode OutputMode;
        public string OutputFilePath;
        public bool CreateNewChannels;
    }
}
