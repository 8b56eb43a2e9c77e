/*
 * Holds the parameters of every normalization method in one flat object, so Json.NET saves all of
 * them under their field names whatever method is active. Method is a string id, while
 * PreparationRange and OutputMode are written as enum names. CreateDefault picks MeanVariance with
 * NumberOfVariancesToMaintain 2, quantiles 0.05 to 0.95, sigmoid mean 127 and difference 30,
 * diameter 5 and time-point preparation. It reads the colour-range flag from the analysis
 * preferences when it runs.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using calnera.analysis.imageProcessing.processing;
using calnera.analysis.core;

namespace calnera.analysis.imageToImage.operations
{
    [System.Reflection.Obfuscation]
    class NormalizationOperationSettings
    {
        /// <summary>
        /// A filter is chosen only when this matches one of the ids handled in SwitchMethod;
        /// otherwise the current filter is kept.
        /// </summary>
        public String Method;
        public bool PerformPlaneWise;

        public int NumberOfVariancesToMaintain;
        public double LowerQuantile;
        public double UpperQuantile;

        public bool MaintainOutliers;

        public double Mean;
        public double Difference;

        public double Diameter;
        public double Contrast;
        public double Sharpness;

        [JsonConverter( typeof( StringEnumConverter ) )]
        public PreparationRange PreparationRange;
        public bool MaintainColorRange;

        [JsonConverter( typeof( StringEnumConverter ) )]
        public VoxelOperationOutputMode OutputMode;
        public string OutputFilePath;
        public bool CreateNewChannels;

        public static NormalizationOperationSettings CreateDefault()
        {
            return new NormalizationOperationSettings()
            {
                Method = "MeanVariance",
                PerformPlaneWise = false,

                NumberOfVariancesToMaintain = 2,
                LowerQuantile = 0.05,
                UpperQuantile = 0.95,

                MaintainOutliers = false,

                Mean = 127,
                Difference = 30,

                Diameter = 5,
                Contrast = 0,
                Sharpness = 0,

                PreparationRange = PreparationRange.TimePoint,
                MaintainColorRange = calnera.analysis.preferences.AnalysisPreferences.Get().VoxelOperationsMaintainColorRange,

                OutputMode = VoxelOperationOutputMode.TempDocument,
                OutputFilePath = String.Empty,
                CreateNewChannels = false
            };
        }
    }
}
