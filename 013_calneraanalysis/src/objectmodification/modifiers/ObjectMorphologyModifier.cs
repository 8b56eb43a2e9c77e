/*
 * Runs a morphological operation on each segment's region mask and publishes the resulting masks
 * as new segments, optionally grouped under the source. Initialize turns the user settings into
 * per-voxel operation settings and, when the method can produce overlapping results and merging is
 * requested, creates an octree that gathers them. In that merge mode Modify only feeds masks into
 * the octree, and FinishFrame publishes and clears its contents for each frame. Otherwise Modify
 * publishes results right away, taking their time bounds from the source segment.
 */
namespace calnera.analysis.objectmodification.modifiers;

using System;
using System.Collections.Generic;
using System.Threading;

using calnera.analysis.core;
using calnera.analysis.objectmodification.operations;
using calnera.analysis.objectmodification.publishers;
using calnera.objectstore;
using calnera.objectstore.geometry;
using calnera.objectstore.math;
using calnera.objectstore.regionmask;

public class ObjectMorphologyModifier : ObjectModifier
{
    private ObjectPublisher m_publisher;
    private CancellationToken m_token;

    /// <summary>
    /// User settings read in Initialize, CanRunMultiThreaded and Modify; they should be set before
    /// Initialize, because the derived settings are built only there.
    /// </summary>
    internal ObjectMorphologySettings Settings;

    private AdvancedObjectModificationSettings m_modificationSettings;
    /// <summary>
    /// True only when the method produces overlapping objects and merging is requested, the same
    /// condition under which CanRunMultiThreaded is false.
    /// </summary>
    private bool m_mergeOverlappingObjects;

    private int m_frame;
    private long m_partIndex;

    private OctreeNode<RegionMask3D> m_mergeOctree;

    /// <summary>
    /// Merging writes the shared octree from every Modify call, so multithreading is refused
    /// exactly when the merge path is active.
    /// </summary>
    public bool CanRunMultiThreaded => !Settings.MergeOverlappingObjects || !Settings.Method.ResultsInOverlappingObjects();

    public int AllowedNumberOfThreads => int.MaxValue;

    public ObjectMorphologyModifier()
    {
        Settings = ObjectMorphologySettings.CreateDefault();
    }

    public void Initialize(Extent extent, bool is3DPreview, bool runsIn2D, int internalThreadCount, ObjectPublisher publisher, CancellationToken token)
    {
        m_publisher = publisher;
        m_token = token;
        m_partIndex = 1;

        // The inclusion size is given in physical units and divided by the size of one voxel: area
        // for plane-wise work, volume otherwise. With pixel size 0.5, 0.5, 2 in 3D that is 0.5, so
        // an inclusion size of 10 becomes 20 voxels.
        var pixelSize = extent.PixelSize.X * extent.PixelSize.Y;

        if (!Settings.PerformPlaneWise)
        {
            pixelSize *= extent.PixelSize.Z;
        }

        // Steps are the same on all three axes. Only one inclusion bound is set, minimum for Above
        // and maximum for Below, and the voxel count is clamped to the range 0 to long.MaxValue
        // before the cast.
        m_modificationSettings = new AdvancedObjectModificationSettings
        {
            Modification = Settings.Method,
            StepsX = Settings.Steps,
            StepsY = Settings.Steps,
            StepsZ = Settings.Steps, 
            MinimumInclusionSize = Settings.InclusionSizeFilter != InclusionSizeFilter.Above ? null : (long)Math.Max(0, Math.Min(long.MaxValue, Settings.InclusionSize / pixelSize)),
            MaximumInclusionSize = Settings.InclusionSizeFilter != InclusionSizeFilter.Below ? null : (long)Math.Max(0, Math.Min(long.MaxValue, Settings.InclusionSize / pixelSize)),
            Shape = Settings.Shape,
            SkeletonType = Settings.SkeletonType,
            PerformPlaneWise = Settings.PerformPlaneWise
        };

        m_mergeOverlappingObjects = Settings.Method.ResultsInOverlappingObjects() && Settings.MergeOverlappingObjects;

        if (m_mergeOverlappingObjects)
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
            // The octree spans the cropped extent bounds so any result mask of the run fits inside
            // it.
            m_mergeOctree = RegionMask3DOctreeCreator.CreateFullOctree(minBounds, true);
        }
    }

    public void BeginFrame(calnera.objectstore.SelectionBounds frameBounds)
    {
        m_frame = frameBounds.T1.HasValue ? frameBounds.T1.Value : 0;
    }

    public void Modify(StorageObject segment)
    {
        // Each returned mask becomes one output object; cancellation or an empty result leaves no
        // output.
        var masks = RegionMaskOperations3D.PerformModification(segment, m_modificationSettings, m_token);

        if (m_token.IsCancellationRequested || masks.Length == 0)
        {
            return;
        }

        // In merge mode results go only into the octree and are published in FinishFrame.
        if (m_mergeOverlappingObjects)
        {
            foreach (var mask in masks)
            {
                RegionMaskOperations3D.MergeInto(m_mergeOctree, mask, m_token);

                if (m_token.IsCancellationRequested)
                {
                    return;
                }
            }

            return;
        }

        // Name suffix and group label per method; Dilation, Skeleton and Closing get no suffix,
        // ExtractInclusions uses "Inclusion". A single result keeps the source name plus the
        // suffix, and several results are also numbered 1, 2, 3 in order.
        string text = " Part";
        string name = "Parts";

        switch (Settings.Method)
        {
            case AdvancedObjectModification.Dilation:
            case AdvancedObjectModification.Skeleton:
            case AdvancedObjectModification.Closing:
                text = string.Empty;
                break;
            case AdvancedObjectModification.ExtractInclusions:
                text = " Inclusion";
                name = "Inclusions";
                break;
        }

        int index = 1;
        var createdObjects = new List<StorageObject>();
        foreach (var mask in masks)
        {
            var geometries = new System.Collections.Generic.List<Geometry>();

            foreach (var kvp in mask.RegionMasks)
            {
                geometries.Add(new RegionMaskGeometry(kvp.Value, kvp.Key));
            }

            var seg = new SegmentObject
            {
                Color = segment.Color,
                Name = masks.Length == 1 ? $"{segment.Name}{text}" : $"{segment.Name} {text} {index++}",
                Tags = segment.Tags,
                Geometries = geometries
            };

            seg.UpdateBounds();

            // Unlike merged output, each result keeps the source segment's own time bounds.
            seg.Bounds.T1 = segment.Bounds.T1;
            seg.Bounds.T2 = segment.Bounds.T2;

            m_publisher.Publish(seg, mask, false, m_token);
            createdObjects.Add(seg);
        }

        // A group holding the new objects is published only when there are at least two and
        // CreateGroups is set; it has no mask of its own.
        if (createdObjects.Count > 1 && Settings.CreateGroups)
        {
            var group = new GroupObject
            {
                Name = $"{segment.Name} {name}",
                Color = segment.Color,
                Tags = segment.Tags,
                Children = createdObjects
            };

            m_publisher.Publish(group, null, false, m_token);
        }
    }

    public void FinishFrame(calnera.objectstore.SelectionBounds frameBounds)
    {
        if (m_mergeOverlappingObjects)
        {
            // Merged objects are named from the run-wide counter, so for example the first gives
            // "Segment #001", and they carry color 0 and no tags.
            foreach (var mask in m_mergeOctree.GetAllObjects())
            {
                var geometries = new System.Collections.Generic.List<Geometry>();

                foreach (var kvp in mask.RegionMasks)
                {
                    geometries.Add(new RegionMaskGeometry(kvp.Value, kvp.Key));
                }

                var seg = new SegmentObject
                {
                    Color = 0,
                    Name = $"Segment {$"#{m_partIndex++:D3}"}",
                    Geometries = geometries
                };

                seg.UpdateBounds();

                seg.Bounds.T1 = m_frame;
                seg.Bounds.T2 = m_frame;

                m_publisher.Publish(seg, mask, false, m_token);
            }

            // Emptying the octree keeps one frame's merges out of the next.
            m_mergeOctree.Clear();
        }
    }

    public void Finish()
    {
        m_mergeOctree = null;
    }
}
