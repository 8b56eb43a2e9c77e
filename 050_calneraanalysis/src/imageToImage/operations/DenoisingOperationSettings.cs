/*
 * Plain settings record for a denoising operation, with public fields serialized by
 * Newtonsoft.Json and starting values from CreateDefault. The StringEnumConverter attribute makes
 * OutputMode serialize as its enum name rather than its number.
 */
using calnera.analysis.core;
using calnera.analysis.imageProcessing;
using calnera.analysis.imageProcessing.processing;
using calnera.analysis.imageProcessing.utils;
using calnera.analysis.utils;
using calnera.ImageAbstraction;
using calnera.processing;
using calnera.processing.settings;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Reflection;

namespace calnera.analysis.imageToImage.operations {
   [Obfuscation(Exclude = true)]
   internal class DenoisingOperationSettings {
      public string Method = null!;
      public bool PerformPlaneWise;
      public double Diameter;
      public double IntensityRange;
      public double Strength;
      public double Rank;
      public double StrengthPercentage;
      [JsonConverter(typeof(StringEnumConverter))]
      public VoxelOperationOutputMode OutputMode;
      public string OutputFilePath = null!;
      public bool CreateNewChannels = false;

      /// <summary>
      /// Returns a new instance on each call, so callers can change it without affecting one
      /// another. The defaults are DiscreteGaussian with diameter 5, applied to the whole volume
      /// rather than plane by plane, with output to a temporary document, no file path and no new
      /// channels.
      /// </summary>
      public static DenoisingOperationSettings CreateDefault() {
         return new DenoisingOperationSettings {
            Method = "DiscreteGaussian",
            PerformPlaneWise = false,
            Diameter = 5,
            IntensityRange = 10,
            Strength = 1,
            Rank = 0.5,
            StrengthPercentage = 1.0,
            OutputMode = VoxelOperationOutputMode.TempDocument,
            OutputFilePath = String.Empty,
            CreateNewChannels = false
         };
      }
   }
}
