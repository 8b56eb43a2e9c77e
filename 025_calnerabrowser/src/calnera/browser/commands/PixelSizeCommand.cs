using calnera.ImageAbstraction;

namespace calnera.browser.commands
{
    /// <summary>Sets the pixel (voxel) size of an image set; undo goes back to the revision before.</summary>
    public class PixelSizeCommand : CoreRevisionCommand
    {
        private readonly IImage5D m_image;
        private readonly PixelSize m_pixelSize;

        public PixelSizeCommand(Document document, IImage5D image, PixelSize pixelSize)
            : base(document)
        {
            m_image = image;
            m_pixelSize = pixelSize;
        }

        protected override bool executeCore(ImageStackPtr imageStack)
        {
            ScopeBasePtr scope = GetScope(imageStack, m_image);
            if (scope.IsNull)
                return false;
            scope.SetPixelSize(m_pixelSize);
            return true;
        }

        protected override void fireChanged(bool undone)
        {
            Document.firePixelSizeChanged(m_image);
        }

        public override string getDescription()
        {
            return "Change pixel size";
        }
    }
}
