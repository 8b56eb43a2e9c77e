/*
 * Serializable parameters for the morphology operation. Json.NET writes the public fields under
 * their names, and writes the marked enums as names rather than numbers. CreateDefault gives an
 * opening with a spherical element of radius 4, not plane-wise, with output to a temporary
 * document.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using calnera.processing.settings;
using calnera.analysis.core;
using calnera.analysis.imageToImage.filters;

namespace calnera.analysis.imageToImage.operations
{
    [System.Reflection.Obfuscation]
    class MorphologyOperationSettings
    {
        [JsonConverter( typeof( StringEnumConverter ) )]
        public MorphologyFilter Method;

        [JsonConverter( typeof( StringEnumConverter ) )]
        public StructuringElement Shape;

        /// <summary>
        /// Same number the operation labels as micrometers and checks against the voxel spacing in
        /// Configure.
        /// </summary>
        public double Radius;

        public bool PerformPlaneWise;

        [JsonConverter( typeof( StringEnumConverter ) )]
        public VoxelOperationOutputMode OutputMode;
        public string OutputFilePath;
        public bool CreateNewChannels;

        public static MorphologyOperationSettings CreateDefault()
        {
            return new MorphologyOperationSettings()
            {
                Method = MorphologyFilter.Opening,
                Shape = StructuringElement.Sphere,
                Radius = 4,
                PerformPlaneWise = false,

                OutputMode = VoxelOperationOutputMode.TempDocument,
                OutputFilePath = String.Empty,
                CreateNewChannels = false
            };
        }
    }
}
