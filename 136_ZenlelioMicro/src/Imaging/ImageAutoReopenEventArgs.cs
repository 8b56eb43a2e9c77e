/*
 * Cancelable event data for an automatic image reopen, carrying the opening options and whether
 * the reopen is for a preview.
 */
namespace Zenlelio.Micro.Imaging;

public class ImageAutoReopenEventArgs : System.ComponentModel.CancelEventArgs
{
    private ImageOpeningOptions options;

    private bool isPreview;

    public ImageAutoReopenEventArgs(ImageOpeningOptions options, bool isPreview)
    {
        this.options = options;
        this.isPreview = isPreview;
    }

    public ImageOpeningOptions Options { get { return options; } }

    public bool IsPreview { get { return isPreview; } }
}
