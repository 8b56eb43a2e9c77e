/*
 * Event data for an image data change, giving which aspects changed as hints plus optional bounds
 * for the changed, preview, dirty and active regions and a full-frame marker.
 */
namespace Zenlelio.Micro.Imaging;

using System;

public class ImageDataChangedEventArgs : EventArgs
{
    /// <summary>
    /// Single shared instance returned by All; its settable properties are shared by every caller
    /// that uses it.
    /// </summary>
    private static readonly ImageDataChangedEventArgs AllChanged = new ImageDataChangedEventArgs(ImageDataChangeHints.All);

    /// <summary>
    /// Without hints, every aspect is reported as changed, like All but as a fresh instance.
    /// </summary>
    public ImageDataChangedEventArgs()
    {
        Hints = ImageDataChangeHints.All;
    }

    public ImageDataChangedEventArgs(ImageDataChangeHints hints)
    {
        Hints = hints;
    }

    /// <summary>
    /// Each longer constructor adds parameters in this order; properties not passed keep their
    /// default values.
    /// </summary>
    public ImageDataChangedEventArgs(ImageDataChangeHints hints, SubsetBounds bounds)
    {
        Hints = hints;
        Bounds = bounds;
    }

    public ImageDataChangedEventArgs(ImageDataChangeHints hints, SubsetBounds bounds, SubsetBounds previewBounds, SubsetBounds dirtyBounds)
    {
        Hints = hints;
        Bounds = bounds;
        PreviewBounds = previewBounds;
        DirtyBounds = dirtyBounds;
    }

    public ImageDataChangedEventArgs(ImageDataChangeHints hints, SubsetBounds bounds, SubsetBounds previewBounds, SubsetBounds dirtyBounds, bool isFullFrame)
    {
        Hints = hints;
        Bounds = bounds;
        PreviewBounds = previewBounds;
        DirtyBounds = dirtyBounds;
        IsFullFrame = isFullFrame;
    }

    public ImageDataChangedEventArgs(ImageDataChangeHints hints, SubsetBounds bounds, SubsetBounds previewBounds, SubsetBounds dirtyBounds, bool isFullFrame, SubsetBounds activeBounds)
    {
        Hints = hints;
        Bounds = bounds;
        PreviewBounds = previewBounds;
        DirtyBounds = dirtyBounds;
        IsFullFrame = isFullFrame;
        ActiveBounds = activeBounds;
    }

    public static ImageDataChangedEventArgs All
    {
        get
        {
            return AllChanged;
        }
    }

    public ImageDataChangeHints Hints { get; }

    public SubsetBounds Bounds { get; }

    public SubsetBounds PreviewBounds { get; }

    public SubsetBounds DirtyBounds { get; }

    /// <summary>
    /// Only the constructors or code in the same assembly can set this; it defaults to false.
    /// </summary>
    public bool IsFullFrame { get; internal set; }

    /// <summary>
    /// Unlike most properties here, this and DxRenderSpecific can be changed after construction.
    /// </summary>
    public bool RequestSynchronousComposition { get; set; }

    public ImageDataChangedDxRenderSpecificArgs DxRenderSpecific { get; set; }

    public SubsetBounds ActiveBounds { get; }
}
