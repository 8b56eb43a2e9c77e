using Zenlelio.Micro.Document;

namespace Zenlelio.Micro.Imaging.ImageLibInfrastructure
{
    /// <summary>
    /// The file type pool of the image library when it runs without a host: the types image
    /// documents register.
    /// </summary>
    public class SimpleFileTypeInfoPoolService : FileTypeInfoPool
    {
        /// <summary>A pool holding the file types of <see cref="ImageDocument"/>.</summary>
        public static SimpleFileTypeInfoPoolService WithStandardTypes()
        {
            var pool = new SimpleFileTypeInfoPoolService();
            ImageDocument.AddFileTypeInfos(pool);
            return pool;
        }
    }
}
