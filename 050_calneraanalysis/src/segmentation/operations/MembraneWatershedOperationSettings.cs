using System.Reflection;
using calnera.analysis.design;
using calnera.analysis.utils;
using calnera.analysis.preferences;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json;

namespace calnera.analysis.segmentation.operations
{
    /// <summary>
    /// Settings object for <see cref="MembraneWatershedSettingsUI"/>.
    /// </summary>
    [Obfuscation]
    public class MembraneWatershedOperationSettings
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
        /// Binarization Threshold
        /// </summary>
        public double Threshold;

        /// <summary>
        /// Split Level for Watershed
        /// </summary>
        public double Level;

        /// <summary>
        /// Maximum Object Size
        /// </summary>
        public UnitSetting MaximumObjectSize;

        /// <summary>
        /// Create settings object with default values.
        /// </summary>
        /// <returns></returns>
        public static MembraneWatershedOperationSettings CreateDefault()
        {
            // Note: This is only used to deserialize an empty settings object from JSON, hence default values are possible.
            var prefs = AnalysisPreferences.Get();

            // Preference-backed fields follow the current user preferences, so a load that omits
            // them can give different results on different machines.
            var settings = new MembraneWatershedOperationSettings
            {
                ObjectNamePattern = prefs.ObjectNamePattern,
                Connectivity = prefs.Connectivity,

                PerformPlaneWise = false,
                AllowHoles = prefs.AllowHoles,
               
                Threshold = 128,
                Level = 0.24807436041781425, 
                MaximumObjectSize = new UnitSetting { Type = UnitType.Area, Value = 1 },
            };

            // A new instance is returned on each call, so callers may change it without affecting
            // other settings objects.
            return settings;
        }
    }
}
