/*
 * Holds the membrane operation's parameters as public fields that Json.NET serializes by name, so
 * renaming a field changes the saved JSON key. CreateDefault supplies the starting values and
 * reads the colour-range flag from the analysis preferences at the moment it is called.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using calnera.analysis.core;

namespace calnera.analysis.imageToImage.operations
{
    class MembraneEnhancementOperationSettings
    {
        public double MaxGapSize;
        public double MembraneWidth;
        public bool MaintainColorRange;

        public bool PerformPlaneWise;

        /// <summary>
        /// Written as the enum member name rather than its number.
        /// </summary>
        [JsonConverter( typeof( StringEnumConverter ) )]
        public VoxelOperationOutputMode OutputMode;
        public string OutputFilePath;
        public bool CreateNewChannels;

        public static MembraneEnhancementOperationSettings CreateDefault()
        {
            return new MembraneEnhancementOperationSettings()
            {
                MaxGapSize = 2,
                MembraneWidth = 0.5,
                MaintainColorRange = calnera.analysis.preferences.AnalysisPreferences.Get().VoxelOperationsMaintainColorRange,
                PerformPlaneWise = false,

                OutputMode = VoxelOperationOutputMode.CreateInMemory,
                OutputFilePath = String.Empty,
                CreateNewChannels = false
            };
        }
    }
}
