/*
 * Turns stored segments into DistanceGeometry values in physical units for the distance measures.
 * The constructor maps a shape name to one of four loaders and to the object parts that loader
 * needs: bounding box, bounding-box centre, full outline geometry or geometry centre. Every later
 * load goes through that single delegate. Voxel indices are multiplied by PixelSize, so all output
 * coordinates share the pixel-size unit. Reference objects may have their geometry built once and
 * buffered on the object itself, guarded by its SyncRoot, so parallel callers share one result.
 */
namespace calnera.analysisoperations.distance.details;

using calnera.analysis;
using calnera.analysis.preferences;
using calnera.ImageAbstraction;
using calnera.objectstore;
using calnera.objectstore.featureprovider;
using calnera.objectstore.geometry;
using calnera.objectstore.regionmask;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using Point = calnera.objectstore.geometry.Point2D;
using Point3D = calnera.objectstore.math.Point3D;

internal class DistanceGeometryLoader
{
    /// <summary>
    /// Chosen once in the constructor and called by both public load paths, so the shape cannot
    /// change for the life of the loader.
    /// </summary>
    private readonly Func<StorageObject, CancellationToken, DistanceGeometry> m_geometryLoader;

    /// <summary>
    /// Both preferences are read once, when the loader is created; later preference changes do not
    /// affect an existing instance.
    /// </summary>
    private readonly int distanceContourOctreeThreshold = AnalysisPreferences.Get().DistanceContourOctreeThreshold;
    private readonly bool preloadReferenceGeometry = AnalysisPreferences.Get().DistancePreloadReferenceGeometry;
    
    public PixelSize PixelSize { get; }
    /// <summary>
    /// Parts that must be loaded on each StorageObject before a load call; the geometry shapes need
    /// Geometry in addition to Bounds.
    /// </summary>
    public ObjectParts RequiredObjectParts { get; }

    public DistanceGeometryLoader(string distanceShape, PixelSize pixelSize)
    {
        PixelSize = pixelSize;
        // Any name other than the four below throws NotImplementedException, so a constructed
        // loader always has a delegate.
        switch (distanceShape)
        {
            case "BoundingBox":
                RequiredObjectParts = ObjectParts.Bounds;
                m_geometryLoader = LoadBoundingBox;
                break;
            case "BoundingBoxCenter":
                RequiredObjectParts = ObjectParts.Bounds;
                m_geometryLoader = LoadBoundingBoxCenter;
                break;
            case "Geometry":
                RequiredObjectParts = ObjectParts.Bounds | ObjectParts.Geometry;
                m_geometryLoader = LoadGeometry;
                break;
            case "GeometryCenter":
                RequiredObjectParts = ObjectParts.Bounds | ObjectParts.Geometry;
                m_geometryLoader = LoadGeometryCenter;
                break;
            default:
                throw new NotImplementedException("Unknown distance shape: " + distanceShape);
        }
    }

    public DistanceGeometry LoadDistanceGeometry(DistanceObject subject, CancellationToken token)
    {
        // References take the buffered path, so with preloading on each reference is converted
        // once; other objects are converted on every call.
        if (subject is ReferenceObject reference)
            return LoadReferenceDistanceGeometry(reference, token);
        return m_geometryLoader(subject.StorageObject, token);
    }

    public DistanceGeometry LoadReferenceDistanceGeometry(ReferenceObject reference, CancellationToken token)
    {
        if (preloadReferenceGeometry)
        {
            // Fast path without locking: once a reference has been buffered, readers return it
            // directly.
            var buffered = reference.BufferedGeometry;
            if (buffered != null)
                return buffered;

            lock (reference.SyncRoot)
            {
                // Checked again under the lock because another thread may have buffered the
                // geometry between the first check and taking the lock.
                if (reference.BufferedGeometry is null)
                {
                    reference.BufferedGeometry = m_geometryLoader(reference.StorageObject, token);
                    // The raw geometries are dropped after conversion; later calls only read the
                    // buffered result, so this reference does not need them again.
                    reference.StorageObject.Geometries = null;
                }
                return reference.BufferedGeometry;
            }
        }
        
        return m_geometryLoader(reference.StorageObject, token);
    }

    /// <summary>
    /// Collapses the object to one point: the bounds centroid, shifted by half a voxel to the voxel
    /// middle. Example: centroid X 10 with pixel size 0.2 gives X1 = X2 = 2.1.
    /// </summary>
    private DistanceGeometry LoadBoundingBoxCenter(StorageObject segment, CancellationToken token)
    {
        Centroid.Location centroid = Centroid.GetCentroid(segment.Bounds);
        return new DistanceGeometry
        {
            X1 = (centroid.X + 0.5) * PixelSize.X,
            X2 = (centroid.X + 0.5) * PixelSize.X,
            Y1 = (centroid.Y + 0.5) * PixelSize.Y,
            Y2 = (centroid.Y + 0.5) * PixelSize.Y,
            Z1 = (centroid.Z + 0.5) * PixelSize.Z,
            Z2 = (centroid.Z + 0.5) * PixelSize.Z,
            IsPoint = true,
            IsSinglePlane = true
        };
    }

    /// <summary>
    /// Bounds hold inclusive voxel indices, so the upper edge adds one voxel. Example: X1 4, X2 6
    /// and pixel size 0.5 give 2.0 to 3.5, the width of three voxels.
    /// </summary>
    private DistanceGeometry LoadBoundingBox(StorageObject segment, CancellationToken token)
    {
        return new DistanceGeometry
        {
            X1 = segment.Bounds.X1 * PixelSize.X,
            X2 = (segment.Bounds.X2 + 1) * PixelSize.X,
            Y1 = segment.Bounds.Y1 * PixelSize.Y,
            Y2 = (segment.Bounds.Y2 + 1) * PixelSize.Y,
            Z1 = segment.Bounds.Z1 * PixelSize.Z,
            Z2 = (segment.Bounds.Z2 + 1) * PixelSize.Z,
            IsPoint = false,
            IsSinglePlane = segment.Bounds.Z1 == segment.Bounds.Z2
        };
    }

    /// <summary>
    /// Same half-voxel point as LoadBoundingBoxCenter, but the centroid is taken from the
    /// geometries instead of the bounds.
    /// </summary>
    private DistanceGeometry LoadGeometryCenter(StorageObject segment, CancellationToken token)
    {
        Centroid.Location centroid = Centroid.GetCentroid(segment.Geometries);
        return new DistanceGeometry
        {
            X1 = (centroid.X + 0.5) * PixelSize.X,
            X2 = (centroid.X + 0.5) * PixelSize.X,
            Y1 = (centroid.Y + 0.5) * PixelSize.Y,
            Y2 = (centroid.Y + 0.5) * PixelSize.Y,
            Z1 = (centroid.Z + 0.5) * PixelSize.Z,
            Z2 = (centroid.Z + 0.5) * PixelSize.Z,
            IsPoint = true,
            IsSinglePlane = true
        };
    }

    private DistanceGeometry LoadGeometry(StorageObject segment, CancellationToken token)
    {
        return LoadGeometry(segment.GetRegionMask(), token);
    }

    /// <summary>
    /// The extent is computed as in LoadBoundingBox. In addition, each plane of the mask is traced
    /// into outline polygons, and planes that yield none are left out of Polygons.
    /// </summary>
    public DistanceGeometry LoadGeometry(RegionMask3D regionMask, CancellationToken token) 
    {
        var polygons = regionMask.RegionMasks.Select(mask => ToDistancePolygon(mask.Value, mask.Key, token).ToArray()).Where(polys => polys.Length != 0).ToArray();
        return new DistanceGeometry
        {
            X1 = regionMask.X1 * PixelSize.X,
            X2 = (regionMask.X2 + 1) * PixelSize.X,
            Y1 = regionMask.Y1 * PixelSize.Y,
            Y2 = (regionMask.Y2 + 1) * PixelSize.Y,
            Z1 = regionMask.Z1 * PixelSize.Z,
            Z2 = (regionMask.Z2 + 1) * PixelSize.Z,
            IsPoint = false,
            IsSinglePlane = regionMask.Z1 == regionMask.Z2,
            Polygons = polygons
        };
    }

    /// <summary>
    /// Lazy iterator that is forced by the ToArray in LoadGeometry. Each polygon covers one voxel
    /// layer from z to z+1 in physical units, and its points sit at the layer middle, z + 0.5.
    /// </summary>
    private IEnumerable<DistancePolygon> ToDistancePolygon(RegionMask mask, int z, CancellationToken token)
    {
        Polygon[] polygons = RegionMaskToPolygonBuilder.GetPolygons(mask, outline: true, token);
        foreach (Polygon polygon in polygons)
        {
            // Polygons with an empty outer contour are skipped, so every DistancePolygon has
            // contour points.
            if (polygon.Contour.Count == 0)
                continue;

            double z2 = (z + 0.5) * PixelSize.Z;
            // Missing holes become an empty array, so consumers never see null Holes.
            yield return new DistancePolygon
            {
                Z1 = z * PixelSize.Z,
                Z2 = (z + 1) * PixelSize.Z,
                Contour = ToDistanceContour(polygon.Contour, z2),
                Holes = polygon.Holes?.Select(hole => ToDistanceContour(hole, z2)).ToArray() ?? []
            };
        }
    }

    /// <summary>
    /// Scales x and y by the pixel size and gives every point the same z; the preference threshold
    /// is passed on to DistanceContour.
    /// </summary>
    private DistanceContour ToDistanceContour(List<Point> contour, double z)
    {
        return new DistanceContour(contour.Select(point => new Point3D { X = point.X * PixelSize.X, Y = point.Y * PixelSize.Y, Z = z }).ToArray(), distanceContourOctreeThreshold);
    }
}
