/*
 * Collects string values used for AI model handling in one place; apart from the literal AiModelV,
 * each value is taken from WellKnownConstants.
 */
using Zenrelio.AiModel;

namespace ContainerApps.AiModels
{
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public static class Constants
    {
        public const string AiModelV = "aimodelv";
        /// <summary>
        /// The two expression-bodied properties read WellKnownConstants on every access, while the
        /// static fields below copy their values once, when the class is first initialized.
        /// </summary>
        public static string ApiKeyEnvVarName => WellKnownConstants.ApiKeyEnvironmentVariableName;
        public static string CziFormat => WellKnownConstants.CziFormat;
        public static string ObjectsFormat = WellKnownConstants.ObjectsFormat;
        public static string SupportedChannelStructureCZI = WellKnownConstants.SupportedChannelStructureCZI;
        public static string TrainedDataChannelStructureCZI = WellKnownConstants.TrainedDataChannelStructureCZI;
        public static string SupportedChannelStructureSIS = WellKnownConstants.SupportedPixelTypeSIS;
        public static string MinimumImageSize = WellKnownConstants.MinimumImageSize;
    }
}
