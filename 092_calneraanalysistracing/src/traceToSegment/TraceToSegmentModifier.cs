/*
 * Turns each trace object into segment objects built from region masks and publishes them. Either
 * the whole trace becomes one mask, or each component gets its own mask. In that case connections
 * are added to the component they start from, and spines are kept or folded into their parent.
 * Overlaps are then removed level by level down the connection hierarchy. Initialize must run
 * first, because it stores the publisher and token and creates the mask builder. BeginFrame sets
 * the frame and preview bounds that Modify reads. SegmentToTraceIdMap is concurrent because Modify
 * may run on many threads.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using calnera.analysis.core;
using calnera.analysis.objectmodification.modifiers;
using calnera.analysis.objectmodification.publishers;
using calnera.objectstore;
using calnera.objectstore.geometry;
using calnera.objectstore.regionmask;

namespace calnera.analysis.tracing.traceToSegment;

/// <summary>
/// Converts trace objects into segment objects built from the region masks of the traces.
/// </summary>
public class TraceToSegmentModifier : ObjectModifier
{
    private ObjectPublisher m_publisher;
    private CancellationToken m_token;
    private TraceRegionMaskBuilder m_builder;
    private int m_frame;
    private SelectionBounds m_bounds;
    private bool m_is3DPreview;

    /// <summary>
    /// The operation replaces this object wholesale when it loads JSON settings, so code should not
    /// keep a reference to an older instance.
    /// </summary>
    internal TraceToSegmentSettings Settings;

    public bool CanRunMultiThreaded => true;

    public int AllowedNumberOfThreads => int.MaxValue;

    /// <summary> Gets or sets the map of created segments to the id of the trace they were created from. </summary>
    public ConcurrentDictionary<StorageObject, long> SegmentToTraceIdMap { get; set; }

    public TraceToSegmentModifier()
    {
        Settings = TraceToSegmentSettings.CreateDefault();
    }

    public void Initialize(Extent extent, bool is3DPreview, bool runsIn2D, int internalThreadCount, ObjectPublisher publisher, CancellationToken token)
    {
        m_publisher = publisher;
        m_token = token;
        // The mask builder takes its grid size from the extent's pixel dimensions and is shared by
        // every Modify call.
        m_builder = new TraceRegionMaskBuilder([extent.PixelSize.X, extent.PixelSize.Y, extent.PixelSize.Z], 0d, 0d, 0d, 1d, 1d, 1d);
        m_is3DPreview = is3DPreview;
    }

    public void BeginFrame(SelectionBounds frameBounds)
    {
        // Segments are stamped with this frame; frame bounds without a start time map to frame 0.
        m_frame = frameBounds.T1 ?? 0;
        m_bounds = frameBounds;
    }

    public void Modify(StorageObject obj)
    {
        // Every mode other than OneSegmentPerTrace works per component.
        var perComponent = Settings.ConversionMode != ConversionModes.OneSegmentPerTrace;
        const string partSuffix = " Part";
        const string groupSuffix = "Parts";

        // Non-trace objects and traces without components publish nothing.
        if (obj is not TraceObject trace || trace.Layout?.Trace?.Components == null || trace.Layout.Trace.Components.Length == 0)
            return;

        var masks = new List<RegionMask3D>();
        if (perComponent)
        {
            var componentMasks = new Dictionary<TraceComponent, RegionMask3D>();
            var hierarchy = new Dictionary<TraceComponent, ComponentHierarchy>();
            var includeSpines = Settings.ConversionMode == ConversionModes.OneSegmentPerComponentIncludingSpines;

            // With spines excluded they get no mask of their own, so componentMasks has no key for
            // them.
            IEnumerable<TraceComponent> components = includeSpines
                ? trace.Layout.Trace.Components
                : trace.Layout.Trace.Components.Where(c => c.Type != SemanticType.Spine);

            foreach (var component in components)
            {
                componentMasks[component] = m_builder.GetRegionMask(component);
                hierarchy[component] = new ComponentHierarchy();
            }

            foreach (var connection in trace.Layout.Trace.ComponentConnections)
            {
                // Each connection's region is unioned into exactly one component mask, chosen by
                // the end component's type.
                if (connection.EndComponent.Type == SemanticType.Spine)
                {
                    if (includeSpines)
                    {
                        componentMasks[connection.EndComponent] = RegionMaskOperations3D.Union(componentMasks[connection.EndComponent], m_builder.GetRegionMask(connection, true, true));
                    }
                    else
                    {
                        // spines are merged into the component they are attached to
                        var mask = componentMasks[connection.StartComponent];
                        // The connection and the whole spine are folded into the start component,
                        // so the spine survives only as part of its parent.
                        mask = RegionMaskOperations3D.Union(mask, m_builder.GetRegionMask(connection, true, true));
                        mask = RegionMaskOperations3D.Union(mask, m_builder.GetRegionMask(connection.EndComponent));
                        componentMasks[connection.StartComponent] = mask;
                    }
                }
                else
                {
                    // A connection to a non-spine component belongs to the component it starts
                    // from.
                    componentMasks[connection.StartComponent] = RegionMaskOperations3D.Union(componentMasks[connection.StartComponent], m_builder.GetRegionMask(connection, true, true));
                }

                // Nodes are created on demand so excluded spines still link parents to children.
                // If several connections end at one component, the last one processed sets its
                // Parent.
                if (!hierarchy.TryGetValue(connection.EndComponent, out var endNode))
                    hierarchy[connection.EndComponent] = endNode = new ComponentHierarchy();
                endNode.Parent = connection.StartComponent;

                if (!hierarchy.TryGetValue(connection.StartComponent, out var startNode))
                    hierarchy[connection.StartComponent] = startNode = new ComponentHierarchy();
                startNode.Children.Add(connection.EndComponent);
            }

            // walk the hierarchy level by level, removing what the parent levels already cover
            var exclusiveMasks = new Dictionary<TraceComponent, RegionMask3D>();
            // Roots are masked components with no incoming connection; excluded spines never start
            // a level.
            var level = componentMasks.Keys.Where(c => hierarchy[c].Parent == null).ToList();
            var covered = new RegionMask3D();
            while (level.Count > 0)
            {
                var nextLevel = new List<TraceComponent>();
                // Siblings subtract only earlier levels, not each other. Example: root A covers
                // {1,2}, children B {2,3} and C {3,4}. B keeps {3} and C keeps {3,4}, so voxel 3
                // appears in both.
                var coveredNext = covered;
                foreach (var component in level)
                {
                    // Excluded spines have no mask but still hand their children to the next
                    // level.
                    if (componentMasks.TryGetValue(component, out var mask))
                    {
                        exclusiveMasks[component] = RegionMaskOperations3D.Difference(mask, covered);
                        coveredNext = RegionMaskOperations3D.Union(mask, coveredNext);
                    }
                    nextLevel.AddRange(hierarchy[component].Children);
                }
                covered = coveredNext;
                level = nextLevel;
            }

            if (Settings.KeepLargestConnectedComponentOnly)
            {
                // Only the piece with the most voxels is kept from each component mask. A mask
                // with no connected piece at all contributes nothing.
                masks.AddRange(exclusiveMasks.Values.SelectMany(mask => RegionMaskOperations3D.ExtractConnectedComponents(mask, true, m_token)
                    .Select(x => (Mask: x, VoxelCount: x.GetVoxelCount()))
                    .OrderByDescending(x => x.VoxelCount)
                    .Select(x => x.Mask)
                    .Take(1)));
            }
            else
            {
                // Every connected piece of every exclusive mask is kept.
                masks.AddRange(exclusiveMasks.Values.SelectMany(mask => RegionMaskOperations3D.ExtractConnectedComponents(mask, true, m_token)));
            }
        }
        else
        {
            // The whole trace layout becomes one mask, later split only into its connected pieces.
            masks.Add(m_builder.GetRegionMask(trace.Layout.Trace));
        }

        var segments = new List<StorageObject>();
        var partIndex = 1;
        foreach (var mask in masks)
        {
            // Each mask is split into 3D-connected pieces, and each piece becomes a separate
            // segment.
            var pieces = RegionMaskOperations3D.ExtractConnectedComponents(mask, true, m_token);
            var pieceIndex = 1;
            foreach (var piece in pieces)
            {
                var geometries = new List<Geometry>();
                foreach (var plane in piece.RegionMasks)
                {
                    geometries.Add(new RegionMaskGeometry(plane.Value, plane.Key));
                }

                // Example for trace "T": a first mask with one piece gives "T Part 1"; a next mask
                // with two pieces gives "T Part 2 1" and "T Part 2 2".
                var segment = new SegmentObject
                {
                    Color = trace.Color,
                    Name = pieces.Length != 1
                        ? string.Format("{0}{1} {2} {3}", trace.Name, partSuffix, partIndex, pieceIndex++)
                        : string.Format("{0}{1} {2}", trace.Name, partSuffix, partIndex++),
                    Tags = trace.Tags,
                    Geometries = geometries
                };
                // Spatial bounds come from the geometries, and the time range is then pinned to
                // the current frame.
                segment.UpdateBounds();
                segment.Bounds.T1 = m_frame;
                segment.Bounds.T2 = m_frame;

                if (m_is3DPreview)
                {
                    // In 3D preview, a piece lying entirely outside the frame bounds on any axis
                    // is dropped. It is not published, grouped or mapped.
                    if (segment.Bounds.X2 < m_bounds.X1 || segment.Bounds.X1 > m_bounds.X2 ||
                        segment.Bounds.Y2 < m_bounds.Y1 || segment.Bounds.Y1 > m_bounds.Y2 ||
                        segment.Bounds.Z2 < m_bounds.Z1 || segment.Bounds.Z1 > m_bounds.Z2)
                        continue;
                }

                // The segment is published together with the piece mask it was built from.
                m_publisher.Publish(segment, piece, false, m_token);
                segments.Add(segment);
            }
        }

        // A group is made only when more than one segment was published. It uses the full trace
        // mask, not the union of the published pieces.
        if (segments.Count > 1 && Settings.CreateGroups)
        {
            var group = new GroupObject
            {
                Name = string.Format("{0} {1}", trace.Name, groupSuffix),
                Color = trace.Color,
                Tags = trace.Tags,
                Children = segments
            };
            m_publisher.Publish(group, m_builder.GetRegionMask(trace.Layout.Trace), false, m_token);
        }

        // Ids are recorded only in per-trace mode, where each segment maps back to exactly one
        // trace.
        if (SegmentToTraceIdMap != null && !perComponent)
        {
            foreach (var segment in segments)
            {
                SegmentToTraceIdMap[segment] = trace.Id;
            }
        }
    }

    /// <summary>
    /// No per-frame work remains, because Modify publishes each segment as soon as it is built.
    /// </summary>
    public void FinishFrame(SelectionBounds frameBounds)
    {
    }

    /// <summary>
    /// Nothing is held across frames, so there is nothing to flush.
    /// </summary>
    public void Finish()
    {
    }
}
