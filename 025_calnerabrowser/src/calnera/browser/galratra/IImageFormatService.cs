namespace calnera.browser
{
    /// <summary>
    /// Application service that tells how an image file is kept on disk, so that callers can name the
    /// files kept beside it (metadata, objects) before the image is opened as a document.
    /// </summary>
    public interface IImageFormatService
    {
        /// <summary>The format of the image at <paramref name="imagePath"/>.</summary>
        IImageFormat Find(string imagePath);
    }

    /// <summary>Every image the host keeps is one file (<see cref="ImageFileFormat"/>).</summary>
    public class ImageFormatService : IImageFormatService
    {
        public IImageFormat Find(string imagePath)
        {
            return ImageFileFormat.Default;
        }
    }
}
