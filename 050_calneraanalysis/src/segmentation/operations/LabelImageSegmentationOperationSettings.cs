/*
 * Settings record for label-image segmentation, stored as JSON, together with its defaults.
 * Connectivity, hole handling and the name pattern come from AnalysisPreferences at call time, and
 * the other flags are fixed.
 */
using System.Reflection;
using calnera.analysis.core;
using calnera.analysis.design;
using calnera.analysis.imageProcessing.utils;
using calnera.analysis.preferences;
using calnera.analysis.segmentation.labelers;
using calnera.analysis.segmentation.publishers;
using calnera.analysis.segmentation.strategies;
using calnera.ImageAbstraction;
using calnera.processing.execution;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace calnera.analysis.segmentation.operations
{
    [Obfuscation]
    public class LabelImageSegmentationOperationSettings
    {
        public string ObjectNamePattern;
        /// <summary>
        /// Stored by enum member name rather than numeric value.
        /// </summary>
        [JsonConverter(typeof (StringEnumConverter))]
        public ConnectivityType Connectivity;
        public bool PerformPlaneWise;
        public bool AllowHoles;
        public bool SplitComponents;
        public bool UseIntersectionRatioBasedMergingForPlaneWise;

        /// <summary>
        /// The defaults switch on component splitting and intersection-ratio merging, while
        /// plane-wise processing starts off.
        /// </summary>
        public static LabelImageSegmentationOperationSettings CreateDefault()
        {
            var preferences = AnalysisPreferences.Get();
            return new LabelImageSegmentationOperationSettings
            {
                ObjectNamePattern = preferences.ObjectNamePattern,
                Connectivity = preferences.Connectivity,
                PerformPlaneWise = false,
                AllowHoles = preferences.AllowHoles,
                SplitComponents = true,
                UseIntersectionRatioBasedMergingForPlaneWise = true
            };
        }
    }
}
