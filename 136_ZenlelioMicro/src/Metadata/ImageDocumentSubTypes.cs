namespace Zenlelio.Micro.Metadata
{
    /// <summary>
    /// Image data SubTypes. Sub types can only be used with type "Data"
    /// </summary>
    public static class ImageDocumentSubTypes
    {
        /// <summary>
        /// Type identifier for PSF images
        /// </summary>
        public static string PSF
        {
            // Sub types apply only to documents of type "Data".
            get { return "PSF"; }
        }
    }
}
