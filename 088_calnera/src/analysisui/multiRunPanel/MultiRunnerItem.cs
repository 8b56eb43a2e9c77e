/*
 * An immutable queue entry: the image to analyse, its label, and the tag added to stored objects.
 */
namespace calnera.analysisui.multiRunPanel;

internal class MultiRunnerItem
{
    internal MultiRunnerItem(string imageID, string uniqueLabel, string storeObjectTag)
    {
        ImageId = imageID;
        UniqueLabel = uniqueLabel;
        StoreObjectMultiRunTag = storeObjectTag;
    }

    public string ImageId { get; }
    public string StoreObjectMultiRunTag { get; }
    public string UniqueLabel { get; }
}
