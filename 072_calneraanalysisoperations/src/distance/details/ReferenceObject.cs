/*
 * Adds to a distance object its index, optional parent ids, a settable buffered geometry, and
 * itself as SyncRoot for locking.
 */
using calnera.objectstore;

namespace calnera.analysisoperations.distance.details;


internal class ReferenceObject : DistanceObject
{
    public object SyncRoot => this;

    public DistanceGeometry? BufferedGeometry { get; set; }


    public ReferenceObject(ObjectInfo info, int index) : base(info)
    {
        this.Index = index;
        this.ParentIds = null;
    }

    public int Index { get; }

    public long[]? ParentIds { get; set; }
}
