/*
 * Re-positions analysis objects from a source storage's coordinate space into a target extent and
 * adds them to one layer list of a preview result. The constructor derives a per-axis zoom from
 * the complete sizes of both extents and an offset from their cropped origins. Every scaling
 * routine maps a coordinate p to (p - source origin) * zoom + target origin. PublishObject either
 * meshes a segment with that transform or rescales the object's geometry or bounds in place. It
 * then tags the object, gives it a fresh negative id and appends it, locking the list when several
 * threads publish.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using calnera.analysis;
using calnera.analysis.core;
using calnera.analysis.segmentation.utils;
using calnera.objectstore;
using calnera.objectstore.geometry;
using calnera.objectstore.regionmask;
using calnera.objectstore.trace;
using calnera.objectstore.track;

namespace calnera.analysis.preview;

public class PreviewResultObjectPublisher
{
    /// <summary>
    /// Shared options for every preview mesh: no smoothing, and simplification on.
    /// </summary>
    public static AnalysisMeshOptions PreviewMeshingSettings { get; } = new AnalysisMeshOptions
    {
        SmoothingIterations = 0,
        SurfaceQuality = AnalysisMeshQuality.Medium,
        UseMeshSimplification = true
    };

    /// <summary>
    /// Null when meshing was not requested, which switches segments to region-mask scaling.
    /// </summary>
    private readonly IAnalysisMeshing? meshing;
    private readonly PreviewResult m_result;
    /// <summary>
    /// The result's list for the layer; stays null when the layer is missing, and then
    /// PublishObject ignores every object.
    /// </summary>
    private readonly ICollection<StorageObject>? m_outputList;
    private readonly ObjectTag? m_outputTag;
    private readonly ObjectTag m_filteredPreviewTag = new()
    {
        Name = PreviewResult.FilteredPreviewTag
    };

    private readonly bool m_multithreaded;
    private readonly Extent m_source;
    private readonly Extent m_target;
    /// <summary>
    /// Target size divided by source size per axis, taken from the complete bounds; e.g. 512 over
    /// 2048 gives 0.25.
    /// </summary>
    private readonly Tuple3D<double> m_zoom;
    private readonly Scaling3D m_scaling;
    private readonly Translation3D m_translation;
    /// <summary>
    /// Starts at zero and is decremented before use, so ids run -1, -2 and so on, and stay unique
    /// within one publisher even across threads.
    /// </summary>
    private long m_nextId;

    public PreviewResultObjectPublisher(IAnalysisMeshing meshing, ObjectStorage sourceStorage, Extent targetExtent,
        PreviewResult result, string outputTag, string layerId, bool meshObjects, bool multithreaded)
    {
        m_result = result;
        if (result.LayerObjects.TryGetValue(layerId, out List<StorageObject>? layerObjects))
        {
            m_outputList = layerObjects;
        }

        if (!string.IsNullOrEmpty(outputTag))
        {
            m_outputTag = new ObjectTag
            {
                Name = outputTag
            };
        }

        this.meshing = meshObjects ? meshing : null;
        m_multithreaded = multithreaded;
        m_source = sourceStorage.Extent;
        m_target = targetExtent ?? throw new ArgumentNullException(nameof(targetExtent));

        m_zoom = new Tuple3D<double>(
            m_target.CompleteBounds.SizeX / (double)m_source.CompleteBounds.SizeX,
            m_target.CompleteBounds.SizeY / (double)m_source.CompleteBounds.SizeY,
            m_target.CompleteBounds.SizeZ / (double)m_source.CompleteBounds.SizeZ);
        m_scaling = Scaling3D.Create(m_zoom.Select(z => (float)z).ToArray());
        var tmpTranslation = new Span<float>(new float[3]);
        // The translation equals target origin minus source origin times zoom, so p * zoom +
        // translation matches the Scale methods: with source X1 100, target X1 0 and zoom 0.25 it
        // is -25, and x 500 maps to 100 either way.
        tmpTranslation[0] = (float)(m_target.CroppedBounds.X1 - m_source.CroppedBounds.X1 * m_zoom.X);
        tmpTranslation[1] = (float)(m_target.CroppedBounds.Y1 - m_source.CroppedBounds.Y1 * m_zoom.Y);
        tmpTranslation[2] = (float)(m_target.CroppedBounds.Z1 - m_source.CroppedBounds.Z1 * m_zoom.Z);
        m_translation = Translation3D.Create(tmpTranslation);
    }

    public void PublishObject(StorageObject? obj, bool filtered, CancellationToken cancellation)
    {
        if (m_outputList == null || obj == null) return;

        switch (obj)
        {
            case SegmentObject segment:
            {
                // A null mesh or a cancellation after meshing drops the segment instead of
                // publishing it.
                if (meshing != null)
                {
                    var mesh = meshing.CreateMesh(segment, m_scaling, m_translation, PreviewMeshingSettings, cancellation);
                    if (mesh == null) return;
                    segment.Mesh = mesh;
                    if (cancellation.IsCancellationRequested) return;
                }
                else
                {
                    ScaleSegment(segment);
                    // Segments whose geometries were all filtered out are not published.
                    if (segment.Geometries == null || segment.Geometries.Count == 0) return;
                }

                break;
            }
            default:
                ScaleObject(obj, cancellation);
                break;
        }

        // Tags are matched by name, so an object already carrying the tag gets no duplicate.
        obj.Tags ??= [];
        if (m_outputTag != null && obj.Tags.All(tag => tag.Name != m_outputTag.Name)) obj.Tags.Add(m_outputTag);
        if (filtered && obj.Tags.All(tag => tag.Name != PreviewResult.FilteredPreviewTag)) obj.Tags.Add(m_filteredPreviewTag);
        obj.Id = Interlocked.Decrement(ref m_nextId);
        if (m_multithreaded)
        {
            lock (m_outputList) m_outputList.Add(obj);
        }
        else
        {
            m_outputList.Add(obj);
        }
    }


    private void ScaleObject(StorageObject obj, CancellationToken cancellation)
    {
        switch (obj)
        {
            case Line3DObject line3D:
                ScaleLine3D(line3D);
                break;
            case MarkerObject marker:
                ScaleMarker(marker);
                break;
            case RegionObject region:
                ScaleRegion(region);
                break;
            case SegmentObject segment:
                ScaleSegment(segment);
                break;
            case TraceObject trace:
                ScaleTrace(trace);
                break;
            case TrackObject track:
                ScaleTrack(track);
                break;
        }
    }

    private bool ScaleLine3D(Line3DObject line3D)
    {
        // Returns false and leaves the object unchanged when it has no geometries; otherwise the
        // geometry list is replaced by newly built lines and the bounds are recomputed.
        if (line3D.Geometries == null || line3D.Geometries.Count == 0) return false;

        var geometries = new List<Geometry>();
        foreach (Line3DGeometry line in line3D.Geometries)
        {
            geometries.Add(ScaleLine(line));
        }

        line3D.Geometries = geometries;
        line3D.UpdateBounds();

        return true;
    }

    private Line3DGeometry ScaleLine(Line3DGeometry line)
    {
        var lineCoords = new List<Point3D>();
        foreach (var point in line.Line)
        {
            // Each vertex is rounded to the nearest voxel: x 107 with source X1 100, target X1 0
            // and zoom 0.25 gives 1.75, which becomes 2.
            lineCoords.Add(new Point3D((int)Math.Round((point.X - m_source.CroppedBounds.X1) * m_zoom.X + m_target.CroppedBounds.X1), (int)Math.Round((point.Y - m_source.CroppedBounds.Y1) * m_zoom.Y + m_target.CroppedBounds.Y1), (int)Math.Round((point.Z - m_source.CroppedBounds.Z1) * m_zoom.Z + m_target.CroppedBounds.Z1)));
        }

        return new Line3DGeometry(lineCoords);
    }

    private void ScaleMarker(MarkerObject marker)
    {
        // The origin from before scaling is kept because the point location below is relative to
        // it.
        var sourceX1 = marker.Bounds.X1;
        var sourceY1 = marker.Bounds.Y1;
        var sourceZ1 = marker.Bounds.Z1;
        // Low edges are floored and high edges ceiled so the box widens outward; this box is final
        // only when the marker has no point geometry.
        marker.Bounds.X1 = (int)Math.Floor((marker.Bounds.X1 - m_source.CroppedBounds.X1) * m_zoom.X + m_target.CroppedBounds.X1);
        marker.Bounds.X2 = (int)Math.Ceiling((marker.Bounds.X2 - m_source.CroppedBounds.X1) * m_zoom.X + m_target.CroppedBounds.X1);
        marker.Bounds.Y1 = (int)Math.Floor((marker.Bounds.Y1 - m_source.CroppedBounds.Y1) * m_zoom.Y + m_target.CroppedBounds.Y1);
        marker.Bounds.Y2 = (int)Math.Ceiling((marker.Bounds.Y2 - m_source.CroppedBounds.Y1) * m_zoom.Y + m_target.CroppedBounds.Y1);
        marker.Bounds.Z1 = (int)Math.Floor((marker.Bounds.Z1 - m_source.CroppedBounds.Z1) * m_zoom.Z + m_target.CroppedBounds.Z1);
        marker.Bounds.Z2 = (int)Math.Ceiling((marker.Bounds.Z2 - m_source.CroppedBounds.Z1) * m_zoom.Z + m_target.CroppedBounds.Z1);

        if (marker.Geometries == null || marker.Geometries.OfType<PointFGeometry>().Count() == 0) return;

        // Only the first point geometry is used; the marker and geometry bounds then collapse to
        // the single voxel returned in lowPart, and the geometry location becomes floatPart.
        var geom = marker.Geometries.OfType<PointFGeometry>().First();
        Point3D lowPart = default;
        calnera.objectstore.geometry.Point3DF floatPart = default;
        // The point location is relative to the marker's box, so the bounds from before the box
        // scaling above are added before zooming.
        var x = (sourceX1 + geom.Location.X - m_source.CroppedBounds.X1) * m_zoom.X + m_target.CroppedBounds.X1;
        var y = (sourceY1 + geom.Location.Y - m_source.CroppedBounds.Y1) * m_zoom.Y + m_target.CroppedBounds.Y1;
        var z = (sourceZ1 + geom.Location.Z - m_source.CroppedBounds.Z1) * m_zoom.Z + m_target.CroppedBounds.Z1;
        PointFGeometry.SplitMarkerLocation(x, y, z, ref lowPart, ref floatPart);
        marker.Bounds.X1 = marker.Bounds.X2 = lowPart.X;
        marker.Bounds.Y1 = marker.Bounds.Y2 = lowPart.Y;
        marker.Bounds.Z1 = marker.Bounds.Z2 = lowPart.Z;
        geom.Bounds.X1 = geom.Bounds.X2 = lowPart.X;
        geom.Bounds.Y1 = geom.Bounds.Y2 = lowPart.Y;
        geom.Bounds.Z1 = geom.Bounds.Z2 = lowPart.Z;
        geom.Location = floatPart;
    }

    private void ScaleRegion(RegionObject region)
    {
        // Same mapping as elsewhere with outward rounding: X1 101 and X2 103, source X1 100,
        // target X1 0 and zoom 0.5 give X1 floor(0.5) = 0 and X2 ceil(1.5) = 2.
        region.Bounds.X1 = (int)Math.Floor((region.Bounds.X1 - m_source.CroppedBounds.X1) * m_zoom.X + m_target.CroppedBounds.X1);
        region.Bounds.X2 = (int)Math.Ceiling((region.Bounds.X2 - m_source.CroppedBounds.X1) * m_zoom.X + m_target.CroppedBounds.X1);
        region.Bounds.Y1 = (int)Math.Floor((region.Bounds.Y1 - m_source.CroppedBounds.Y1) * m_zoom.Y + m_target.CroppedBounds.Y1);
        region.Bounds.Y2 = (int)Math.Ceiling((region.Bounds.Y2 - m_source.CroppedBounds.Y1) * m_zoom.Y + m_target.CroppedBounds.Y1);
        region.Bounds.Z1 = (int)Math.Floor((region.Bounds.Z1 - m_source.CroppedBounds.Z1) * m_zoom.Z + m_target.CroppedBounds.Z1);
        region.Bounds.Z2 = (int)Math.Ceiling((region.Bounds.Z2 - m_source.CroppedBounds.Z1) * m_zoom.Z + m_target.CroppedBounds.Z1);
    }

    private void ScaleSegment(SegmentObject? segment)
    {
        if (segment?.Geometries is null || segment.Geometries.Count == 0) return;

        // Geometries are kept only if their bounds before zooming overlap the result's cropped
        // extent and they are region masks; all others are discarded.
        segment.Geometries = segment.Geometries.Where(geom => m_result.Extent.CroppedBounds.Overlaps(geom.Bounds))
            .OfType<RegionMaskGeometry>()
            .SelectMany(geom =>
            {
                var zoomedMask = RegionMaskOperations.Zoom(geom.RegionMask, m_source.CroppedBounds.X1, m_source.CroppedBounds.Y1, m_target.CroppedBounds.X1, m_target.CroppedBounds.Y1, m_zoom.X, m_zoom.Y);
                // When Z shrinks or stays the same, each slice maps to one target slice.
                if (m_zoom.Z <= 1)
                {
                    return
                    [
                        new RegionMaskGeometry(zoomedMask, RegionMaskOperations.Zoom(geom.Z, m_source.CroppedBounds.Z1, m_target.CroppedBounds.Z1, m_zoom.Z, true))
                    ];
                }

                // When Z is enlarged, the slice is copied to every target slice from startZ to
                // endZ inclusive, all sharing the same zoomed mask object; e.g. 6 and 8 give
                // slices 6, 7 and 8.
                var startZ = RegionMaskOperations.Zoom(geom.Z, m_source.CroppedBounds.Z1, m_target.CroppedBounds.Z1, m_zoom.Z, true);
                var endZ = RegionMaskOperations.Zoom(geom.Z, m_source.CroppedBounds.Z1, m_target.CroppedBounds.Z1, m_zoom.Z, false);
                return Enumerable.Range(startZ, endZ - startZ + 1).Select(z => new RegionMaskGeometry(zoomedMask, z));
            }).ToList<Geometry>();
        // Bounds are recomputed from the new geometry list.
        segment.UpdateBounds();
    }

    private void ScaleTrace(TraceObject trace)
    {
        TraceTransformations.Transform(trace, m_source.CroppedBounds.X1, m_source.CroppedBounds.Y1, m_source.CroppedBounds.Z1, m_target.CroppedBounds.X1, m_target.CroppedBounds.Y1, m_target.CroppedBounds.Z1, m_zoom.X, m_zoom.Y, m_zoom.Z);
    }

    private void ScaleTrack(TrackObject track)
    {
        // Tracks also get a time shift, the difference between target and source T1.
        TrackTransformations.Transform(track, m_source.CroppedBounds.X1, m_source.CroppedBounds.Y1, m_source.CroppedBounds.Z1, m_target.CroppedBounds.X1, m_target.CroppedBounds.Y1, m_target.CroppedBounds.Z1, m_zoom.X, m_zoom.Y, m_zoom.Z, m_target.CroppedBounds.T1 - m_source.CroppedBounds.T1);
    }
}
