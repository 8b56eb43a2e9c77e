/*
 * Holds the user's choices for a calculation: mode, operation, constant, reference, rescaling,
 * colour-range handling and output. Newtonsoft.Json serializes the fields, and the enum fields are
 * written as member names by StringEnumConverter. CreateDefault supplies the starting values and
 * takes only MaintainColorRange from the analysis preferences.
 */
using calnera.analysis.binaryImageToImage.processing;
using calnera.analysis.core;
using calnera.analysis.preferences;
using calnera.processing.settings;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Reflection;

namespace calnera.analysis.binaryImageToImage.operations
{
    [Obfuscation]
    class CalculationsSettings
    {
        /// <summary>
        /// Because enums are stored by name, renaming a member makes older stored text no longer
        /// match that member.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public CalculationMode CalculationMode;
        [JsonConverter(typeof(StringEnumConverter))]
        public CalculationType CalculationType;
        public double Constant;
        [JsonConverter(typeof(StringEnumConverter))]
        public ReferenceType Reference;
        public int ReferenceOffset;
        [JsonConverter(typeof(StringEnumConverter))]
        public RescaleType RescaleType;
        public double RescaleOffset;
        public double RescaleFactor;
        public bool MaintainColorRange;
        [JsonConverter(typeof(StringEnumConverter))]
        public VoxelOperationOutputMode OutputMode;
        public string OutputFilePath;
        public bool CreateNewChannels;

        /// <summary>
        /// Preferences are read on each call, so MaintainColorRange follows the current preference
        /// while the other defaults stay fixed, for example Sum with Constant 1 and a Relative
        /// reference at offset 1.
        /// </summary>
        public static CalculationsSettings CreateDefault()
        {
            return new CalculationsSettings
            {
                CalculationMode = CalculationMode.Channel,
                CalculationType = CalculationType.Sum,
                Constant = 1,
                Reference = ReferenceType.Relative,
                ReferenceOffset = 1,
                MaintainColorRange = AnalysisPreferences.Get().VoxelOperationsMaintainColorRange,
                RescaleType = RescaleType.None,
                RescaleOffset = 0,
                RescaleFactor = 10,
                OutputMode = VoxelOperationOutputMode.TempDocument,
                OutputFilePath = string.Empty,
                CreateNewChannels = true
            };
        }
    };
}
