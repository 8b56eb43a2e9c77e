/*
 * Holds optional engine settings; a null property carries no value for that setting.
 */
namespace imagecore.interop
{
    public class ImageCoreSettings
    {
        public bool? CachingEnabled { get; set; }
        public long? MaximumCacheSize { get; set; }
        public int? UndoSteps { get; set; }
        public int? CompressionThreadCount { get; set; }
        public RgbMergeMode? RgbMergeMode { get; set; }
    }
}
