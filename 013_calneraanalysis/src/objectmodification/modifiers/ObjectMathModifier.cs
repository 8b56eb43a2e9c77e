/*
 * Applies a set operation (intersection, difference or merge) to the region masks of segment
 * objects, frame by frame, and publishes the results as new segments. Calls run in the order
 * Initialize, then BeginFrame, Modify for each segment and FinishFrame for each frame, then
 * Finish. For Intersect and Difference, BeginFrame unions the second input's segments for the
 * frame into one operand mask, and Modify splits each result into connected components. For Merge,
 * Modify only accumulates masks, either into a running union or into an octree, and FinishFrame
 * publishes the merged objects.
 */
namespace calnera.analysis.objectmodification.modifiers;

using System.Threading;

using calnera.analysis.core;
using calnera.analysis.objectmodification.operations;
using calnera.analysis.objectmodification.publishers;
using calnera.objectstore;
using calnera.objectstore.geometry;
using calnera.objectstore.math;
using calnera.objectstore.regionmask;

public class ObjectMathModifier : ObjectModifier
{
    /// <summary>
    /// Second input; its segment objects in the frame are unioned into the operand mask for
    /// Intersect and Difference.
    /// </summary>
    private readonly InputPort m_inputPort2;
    private ObjectMathSettings m_settings;
    private ObjectPublisher m_publisher;
    private CancellationToken m_cancellationToken;

    private int m_frame;
    /// <summary>
    /// Running counter for merged segment names, set to 1 only in Initialize, so numbering
    /// continues across frames rather than restarting.
    /// </summary>
    private long m_partIndex;

    /// <summary>
    /// For Intersect and Difference this holds the union of the second input's segments for the
    /// current frame; for Merge without the overlap-only option it is the running union of
    /// processed segments. It is replaced in BeginFrame and set to null in FinishFrame, so Modify
    /// needs a BeginFrame first.
    /// </summary>
    private RegionMask3D m_objectMask;
    /// <summary>
    /// Created only for Merge with MergeOnlyOverlappingObjects; otherwise it stays null, which is
    /// why FinishFrame clears it with a null check.
    /// </summary>
    private OctreeNode<RegionMask3D> m_mergeOctree;

    public ObjectMathModification ModificationType
    {
        get => m_settings.Modification;
        set => m_settings.Modification = value;
    }

    public bool NeedsSecondInput => ModificationType != ObjectMathModification.Merge;

    public bool MergeOnlyOverlappingObjects
    {
        get => m_settings.MergeOnlyOverlappingObjects;
        set => m_settings.MergeOnlyOverlappingObjects = value;
    }

    public bool UseFullConnectivity
    {
        get => m_settings.UseFullConnectivity;
        set => m_settings.UseFullConnectivity = value;
    }

    public bool OnlyModifiedObjects
    {
        get => m_settings.OnlyModifiedObjects;
        set => m_settings.OnlyModifiedObjects = value;
    }

    internal ObjectMathSettings Settings
    {
        get => m_settings;
        set => m_settings = value;
    }

    /// <summary>
    /// Merge writes the shared m_objectMask or m_mergeOctree on every Modify call, so that mode is
    /// kept to one thread.
    /// </summary>
    public bool CanRunMultiThreaded => ModificationType != ObjectMathModification.Merge;

    public int AllowedNumberOfThreads => int.MaxValue;

    public ObjectMathModifier(InputPort inputPort2)
    {
        m_inputPort2 = inputPort2;
        m_settings = ObjectMathSettings.CreateDefault();
    }

    public void Initialize(Extent extent, bool is3DPreview, bool runsIn2D, int internalThreadCount, ObjectPublisher publisher, CancellationToken token)
    {
        m_publisher = publisher;
        m_cancellationToken = token;
        m_partIndex = 1;

        // The octree spans the cropped extent bounds so any segment of the run fits inside it.
        if (ModificationType == ObjectMathModification.Merge && MergeOnlyOverlappingObjects)
        {
            var minBounds = new OctreeNodeBounds
            {
                X1 = extent.CroppedBounds.X1,
                X2 = extent.CroppedBounds.X2,
                Y1 = extent.CroppedBounds.Y1,
                Y2 = extent.CroppedBounds.Y2,
                Z1 = extent.CroppedBounds.Z1,
                Z2 = extent.CroppedBounds.Z2
            };
            m_mergeOctree = RegionMask3DOctreeCreator.CreateFullOctree(minBounds, true);
        }
    }

    public void BeginFrame(calnera.objectstore.SelectionBounds frameBounds)
    {
        // Outputs are stamped with this time index; a frame without T1 uses 0.
        m_frame = frameBounds.T1.HasValue ? frameBounds.T1.Value : 0;
        m_objectMask = new RegionMask3D();

        if (!NeedsSecondInput)
        {
            return;
        }

        // If the second input has no object storage, the operand stays the empty mask created
        // above.
        if (m_inputPort2.Storage is not ObjectStorage objStore)
        {
            return;
        }

        // Selects primary parts and features of segment-type objects in the port's scope and tags,
        // limited to this frame's bounds.
        Selection sel = new ();
        sel.SetParts(calnera.objectstore.ObjectParts.Primary | calnera.objectstore.ObjectParts.Features);
        sel.ObjectTypes = [(int)calnera.objectstore.ObjectType.Segment];
        sel.SetScope(objStore.ScopeID);
        sel.SetTags(m_inputPort2.GetObjectTags());
        sel.SetBounds(frameBounds);

        using var store = AnalysisCore.Site.GetObjectStoreFactory(objStore.Document, true).CreateStore();
        foreach (ObjectInfo objInfo in ObjectStoreHelper.LoadObjects(store, sel))
        {
            // On cancellation the union built so far is kept as the operand.
            if (m_cancellationToken.IsCancellationRequested)
            {
                return;
            }

            var regionMask = objInfo.GetRegionMask();

            if (ModificationType == ObjectMathModification.Merge)
            {
                m_publisher.RegisterOriginalObject(objInfo.ToStorageObject(), regionMask);
            }

            m_objectMask = RegionMaskOperations3D.Union(m_objectMask, regionMask);
        }
    }

    public void Modify(StorageObject segment)
    {
        if (segment is null)
        {
            return;
        }

        var regionMask = segment.GetRegionMask();

        if (regionMask.IsEmpty)
        {
            return;
        }

        // The source is registered with the publisher before any result derived from it is
        // published.
        m_publisher.RegisterOriginalObject(segment, regionMask);

        RegionMask3D newRegionMask;

        switch (ModificationType)
        {
            case ObjectMathModification.Intersect:
                newRegionMask = RegionMaskOperations3D.Intersection(regionMask, m_objectMask);
                break;

            // Merge publishes nothing here; output waits for FinishFrame, once every segment of
            // the frame has been gathered.
            case ObjectMathModification.Merge:
                if (MergeOnlyOverlappingObjects)
                {
                    RegionMaskOperations3D.MergeInto(m_mergeOctree, regionMask, m_cancellationToken);
                    return;
                }

                m_objectMask = RegionMaskOperations3D.Union(regionMask, m_objectMask);
                return;

            default:
                newRegionMask = RegionMaskOperations3D.Difference(regionMask, m_objectMask);
                break;
        }

        // The result is split into connected pieces, so a difference that cuts a segment in two
        // yields two objects; an empty result yields none.
        var components = RegionMaskOperations3D.ExtractConnectedComponents(newRegionMask, UseFullConnectivity, m_cancellationToken);

        int index = 1;
        foreach (var mask in components)
        {
            var geometries = new System.Collections.Generic.List<Geometry>();

            foreach (var kvp in mask.RegionMasks)
            {
                geometries.Add(new RegionMaskGeometry(kvp.Value, kvp.Key));
            }

            // One component keeps the source name; three give "Cell Part 1", "Cell Part 2" and
            // "Cell Part 3" for a source named "Cell". Color and tags are copied from the source.
            var seg = new SegmentObject
            {
                Color = segment.Color,
                Name = components.Length == 1 ? segment.Name : $"{segment.Name} Part {index++}",
                Tags = segment.Tags,
                Geometries = geometries
            };

            seg.UpdateBounds();

            seg.Bounds.T1 = m_frame;
            seg.Bounds.T2 = m_frame;

            m_publisher.Publish(seg, mask, OnlyModifiedObjects, m_cancellationToken);
        }
    }

    public void FinishFrame(calnera.objectstore.SelectionBounds frameBounds)
    {
        // Only Merge has deferred output; the octree already holds grouped masks, whereas the
        // plain union is split into connected components here.
        if (ModificationType == ObjectMathModification.Merge)
        {
            System.Collections.Generic.IEnumerable<RegionMask3D> components;

            if (MergeOnlyOverlappingObjects)
            {
                components = m_mergeOctree.GetAllObjects();
            }
            else
            {
                components = RegionMaskOperations3D.ExtractConnectedComponents(m_objectMask, UseFullConnectivity, m_cancellationToken);
            }

            foreach (var mask in components)
            {
                var geometries = new System.Collections.Generic.List<Geometry>();

                foreach (var kvp in mask.RegionMasks)
                {
                    geometries.Add(new RegionMaskGeometry(kvp.Value, kvp.Key));
                }

                // Merged objects get color 0, no tags and a counter name padded to three digits:
                // counter 7 gives "Segment #007", 1000 gives "Segment #1000".
                var seg = new SegmentObject
                {
                    Color = 0,
                    Name = $"Segment {$"#{m_partIndex++:D3}"}",
                    Geometries = geometries
                };

                seg.UpdateBounds();

                seg.Bounds.T1 = m_frame;
                seg.Bounds.T2 = m_frame;

                m_publisher.Publish(seg, mask, OnlyModifiedObjects, m_cancellationToken);
            }
        }

        // Frame state is dropped here; the octree is emptied but kept for the next frame.
        m_objectMask = null;
        m_mergeOctree?.Clear();
    }

    public void Finish()
    {
        // Releases the octree once the run is over.
        m_mergeOctree = null;
    }
}
