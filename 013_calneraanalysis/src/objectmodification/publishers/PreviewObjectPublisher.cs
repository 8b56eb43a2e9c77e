/*
 * Forwards each published object to a preview result publisher so the modification's output can be
 * shown as a preview. Masks, the OnlyModifiedObjects flag and original-object registration are all
 * ignored here, so unchanged objects are previewed like any other, and Initialize and Finish do
 * nothing.
 */
using calnera.analysis.core;
using calnera.analysis.preview;
using calnera.objectstore;
using calnera.objectstore.regionmask;
using System.Threading;

namespace calnera.analysis.objectmodification.publishers
{
    public class PreviewObjectPublisher : ObjectPublisher
    {
        private PreviewResultObjectPublisher m_publisher;

        public PreviewObjectPublisher(IAnalysisMeshing meshing, ObjectStorage sourceStorage, Extent targetExtent, PreviewResult result, string outputTag, string layerId, bool meshObjects)
        {
            m_publisher = new PreviewResultObjectPublisher(meshing, sourceStorage, targetExtent, result, outputTag, layerId, meshObjects, true);
        }

        public void Initialize()
        {
        }

        public void Publish(StorageObject segment, RegionMask3D mask, bool OnlyModifiedObjects, CancellationToken cancellation)
        {
            m_publisher.PublishObject(segment, false, cancellation);
        }

        public void Finish()
        {
        }

        public void RegisterOriginalObject(StorageObject segment, RegionMask3D mask)
        {
        }
    }
}
