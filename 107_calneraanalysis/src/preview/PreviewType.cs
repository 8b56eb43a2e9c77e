/*
 * Two preview kinds: ImageToImage is 0 and Segmentation is 1.
 */
namespace calnera.analysis.preview
{
    public enum PreviewType
    {
        ImageToImage,
        Segmentation
    }
}
