using calnera.ImageAbstraction;

namespace calnera.browser
{
    public partial class Document
    {
        /// <summary>Frames were inserted at index into the image.</summary>
        public void fireFramesInserted(IImage5D image, int index, int count)
        {
            fireStructureChanged(new DocumentStructureChangedEventArgs(image, DocumentStructureChangedType.FramesInserted, index, count));
        }

        /// <summary>
        /// The desired scope id when no image set of the document has it, otherwise the id with the
        /// first free number appended ("roi", "roi1", "roi2" …).
        /// </summary>
        public string CreateUniqueScopeID(string desiredScopeId)
        {
            return commands.ImageContainerExtensions.CreateUniqueScopeID(ImageContainer, desiredScopeId);
        }
    }
}
