/*
 * Carries the dialog's choices from UploadManager to the copy and upload jobs; its properties can
 * be set only when it is created.
 */
using calnera.browser;

namespace AITrainings
{
    public class UploadToCloudSettings
    {
        public required Document Document { get; init; }
        public required string DatasetName { get; init; }
        public required string[] ImageSets { get; init; }
        public required int[] Channels { get; init; }
        public bool CropXandY { get; init; }
        public bool SkipEmptyPlanes { get; init; }
        public bool SkipEmptyTimePoints { get; init; }
        public bool IncludeObjects { get; init; }
        public bool IsSemanticSegmentation { get; init; }
        /// <summary>
        /// Defaults to an empty array when not set at creation.
        /// </summary>
        public (string classId, string className)[] Classes { get; init; } = [];
    }
}
