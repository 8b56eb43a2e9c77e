using calnera.ImageAbstraction;

namespace calnera.browser.commands
{
    public abstract partial class UndoableCommand
    {
        /// <summary>
        /// The image of the command's document with the given id, looked up again on each call
        /// (the image object may be replaced between execute, undo and redo); null if the
        /// document holds none.
        /// </summary>
        protected IImage5D GetImage5D(string imageId)
        {
            IImageContainer container = Document?.ImageContainer;
            if (container == null)
                return null;
            for (int i = 0; i < container.ImageCount; i++)
            {
                IImage5D image = container.GetImageAt(i);
                if (image != null && image.Id == imageId)
                    return image;
            }
            return null;
        }
    }
}
