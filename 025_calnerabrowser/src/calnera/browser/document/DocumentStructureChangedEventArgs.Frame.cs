using calnera.ImageAbstraction;

namespace calnera.browser
{
    public partial class DocumentStructureChangedEventArgs
    {
        /// <summary>Planes of one frame were inserted or removed; -1 as index when they are scattered.</summary>
        public DocumentStructureChangedEventArgs(IImage5D image, DocumentStructureChangedType change, int frame, int index, int count)
            : this(image, change, index, count)
        {
            Frame = frame;
        }

        /// <summary>The frame whose planes changed; -1 when no single frame is meant.</summary>
        public int Frame { get; } = -1;
    }
}
