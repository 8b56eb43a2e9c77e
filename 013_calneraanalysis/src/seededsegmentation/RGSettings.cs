/*
 * Region-growing settings serialized with Newtonsoft.Json, with the enum properties written as
 * their member names rather than numbers. Each CreateDefault builds a fresh object. Connectivity,
 * hole handling, plane-wise mode and the name pattern come from the analysis preferences current
 * at call time, and every other property gets a fixed constant. SRGSettings adds the seeding
 * options. Its CreateDefault hides the base one and does not call it, so the shared defaults are
 * written twice and must be changed in both places.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Reflection;
using calnera.analysis.core;
using calnera.analysis.preferences;
using calnera.analysis.segmentation;
using calnera.analysis.utils;

namespace calnera.analysis.seededsegmentation
{
    [Obfuscation(Exclude = true)]
    internal class RGSettings
    {
        /// <summary>
        /// Because of StringEnumConverter the JSON holds the enum member name, so renaming a
        /// ConnectivityType member breaks reading of stored settings.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public ConnectivityType Connectivity { get; set; }

        public bool AllowHoles { get; set; }

        public bool PerformPlaneWise { get; set; }

        public string ObjectNamePattern { get; set; }

        [JsonConverter(typeof(StringEnumConverter))]
        public RegionGrowingType RGMethod { get; set; }

        public bool MaskSeeds { get; set; }

        public double MaximumDistance { get; set; }

        public double Threshold { get; set; }

        public bool LowContrastBorders { get; set; }

        public static RGSettings CreateDefault()
        {
            AnalysisPreferences prefs = AnalysisPreferences.Get();
            return new RGSettings
            {
                Connectivity = prefs.Connectivity,
                AllowHoles = prefs.AllowHoles,
                PerformPlaneWise = prefs.PerformPlaneWise,
                ObjectNamePattern = prefs.ObjectNamePattern,
                RGMethod = RegionGrowingType.Watershed,
                MaskSeeds = false,
                MaximumDistance = 127,
                Threshold = 128,
                LowContrastBorders = false
            };
        }
    }

    [Obfuscation(Exclude = true)]
    internal class SRGSettings : RGSettings
    {
        [JsonConverter(typeof(StringEnumConverter))]
        public SeedingType SeedingMethod { get; set; }

        public double SeedDetection { get; set; }

        public bool SizeFilterActive { get; set; }

        public UnitRangeSetting SizeFilter { get; set; }

        /// <summary>
        /// Declared with new, so the method chosen depends on the static type named at the call,
        /// and RGSettings.CreateDefault never yields the seeding fields.
        /// </summary>
        public static new SRGSettings CreateDefault()
        {
            AnalysisPreferences prefs = AnalysisPreferences.Get();
            return new SRGSettings
            {
                Connectivity = prefs.Connectivity,
                AllowHoles = prefs.AllowHoles,
                PerformPlaneWise = prefs.PerformPlaneWise,
                ObjectNamePattern = prefs.ObjectNamePattern,
                SeedingMethod = SeedingType.NucleusBased,
                SeedDetection = 0.5,
                SizeFilterActive = false,
                SizeFilter = new UnitRangeSetting
                {
                    LowerValue = 0,
                    UpperValue = 1
                },
                RGMethod = RegionGrowingType.Watershed,
                MaskSeeds = false,
                MaximumDistance = 127,
                Threshold = 128,
                LowContrastBorders = false
            };
        }
    }
}
