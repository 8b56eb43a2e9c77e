using calnera.browser;
using calnera.ImageAbstraction;

namespace DeepLearningTrainer;

internal static partial class DLTrainerSetupConverter
{
    /// <summary>
    /// The pixel type saved with the training; null for a training saved without one (or with a
    /// type no image of the document has any more), so the caller takes the annotated images' type.
    /// </summary>
    private static PixelType? GetSavedTrainingPixelType(DLTrainerSetup setup, Document document)
    {
        if (setup.PixelType is not PixelType saved)
            return null;
        IImageContainer images = document.ImageContainer;
        for (int i = 0; images != null && i < images.ImageCount; i++)
        {
            if (images.GetImageAt(i).PixelType == saved)
                return saved;
        }
        return null;
    }
}
