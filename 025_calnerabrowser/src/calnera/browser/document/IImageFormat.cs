using System.IO;

namespace calnera.browser
{
    /// <summary>How an image is kept on disk: it names the files kept beside the image.</summary>
    public interface IImageFormat
    {
        /// <summary>The file beside the image that holds its data of one kind (".objects", ".cache" …).</summary>
        string GetAuxiliaryFileName(string imagePath, string extension);
    }

    /// <summary>An image in one file: its auxiliary files share its name with their own extension.</summary>
    public class ImageFileFormat : IImageFormat
    {
        public static readonly ImageFileFormat Default = new ImageFileFormat();

        public string GetAuxiliaryFileName(string imagePath, string extension)
        {
            return Path.ChangeExtension(imagePath, extension);
        }
    }
}
