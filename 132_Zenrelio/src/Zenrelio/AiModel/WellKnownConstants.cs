/*
 * Gathers shared names: the environment variable that holds the API key, property and
 * specification keys, and the format values those keys may take.
 */
using System;

namespace Zenrelio.AiModel
{
    public static class WellKnownConstants
    {
        /// <summary>
        /// These fields are static but not readonly, so an assignment anywhere changes the value
        /// for every reader.
        /// </summary>
        public static string ApiKeyEnvironmentVariableName = "APIKey";
        public static string GpuRequiredKey = "GpuRequired";
        public static string ClassNamesKey = "ClassNames";
        public static string DataSetIdKey = "DatasetId";
        public static string DataSetNameKey = "DatasetName";

        public static string FileFormatKey = "Format";
        public static string CziFormat = "czi";
        public static string ObjectsFormat = "objects";
        public static string SupportedChannelStructureCZI = "SupportedChannelStructureCZI";
        public static string TrainedDataChannelStructureCZI = "TrainedDataChannelStructureCZI";
        public static string SupportedPixelTypeSIS = "SupportedPixelTypeSIS";
        public static string MinimumImageSize = "MinimumImageSize";
        /// <summary>
        /// Text form of Guid.Empty, the value a version with no parent holds.
        /// </summary>
        public static string DefaultParentVersionId = Guid.Empty.ToString();
    }
}
