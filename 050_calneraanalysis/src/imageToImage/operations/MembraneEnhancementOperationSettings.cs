/*
 * Holds the persisted options of a membrane enhancement operation as public fields for JSON
 * serialisation: plane-wise mode, maximum gap size, membrane width, color-range handling and
 * output destination.
 */
using calnera.analysis.core;
using calnera.analysis.design;
using calnera.analysis.imageProcessing.operations;
using calnera.analysis.imageToImage.processing;
using calnera.analysis.preferences;
using calnera.analysis.utils;
using calnera.units;
using Newtonsoft.Json;
using System.Reflection;

namespace calnera.analysis.imageToImage.operations
{
    [System.Reflection.Obfuscation]
    internal class MembraneEnhancementOperationSettings
    {
        public bool PerformPlaneWise;

        public double MaxGapSize;

        public double MembraneWidth;

        public bool MaintainColorRange;

        /// <summary>
        /// OutputMode is written as the enum member's name rather than its number.
        /// </summary>
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public VoxelOperationOutputMode OutputMode;

        public string OutputFilePath;

        public bool CreateNewChannels;

        /// <summary>
        /// Gap size and width both default to 1.0; MaintainColorRange comes from the analysis
        /// preferences whenever defaults are created.
        /// </summary>
        public static MembraneEnhancementOperationSettings CreateDefault()
        {
            return new MembraneEnhancementOperationSettings()
            {
                PerformPlaneWise = false,
                MaxGapSize = 1.0,
                MembraneWidth = 1.0,
                MaintainColorRange = AnalysisPreferences.Get().VoxelOperationsMaintainColorRange,
                OutputMode = VoxelOperationOutputMode.NewDocument,
                OutputFilePath = string.Empty,
                CreateNewChannels = false
            };
        }
    }   
}
