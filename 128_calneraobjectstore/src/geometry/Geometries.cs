using System;
using System.Collections.Generic;
using System.IO;
using calnera.objectstore.regionmask;

namespace calnera.objectstore.geometry
{
    /// <summary>
    /// A single voxel; its bounds are the point.
    /// </summary>
    public class PointGeometry : Geometry
    {
        public PointGeometry()
        {
        }

        public PointGeometry(Point3D location)
        {
            Bounds = new GeometryBounds { X1 = location.X, X2 = location.X, Y1 = location.Y, Y2 = location.Y, Z1 = location.Z, Z2 = location.Z };
        }

        public override byte NumericTypeId => GeometryTypes.Point;

        public override byte[] Data { get => null; set { } }

        public Point3D Location => new Point3D(Bounds.X1, Bounds.Y1, Bounds.Z1);

        protected override GeometryBounds UpdateBounds(GeometryBounds oldBounds) => oldBounds ?? new GeometryBounds();
    }

    /// <summary>
    /// A voxel and a sub-voxel offset inside it; the offset is stored as three floats.
    /// </summary>
    public class PointFGeometry : Geometry
    {
        public PointFGeometry()
        {
        }

        public PointFGeometry(Point3D voxel, Point3DF location)
        {
            Location = location;
            Bounds = new GeometryBounds { X1 = voxel.X, X2 = voxel.X, Y1 = voxel.Y, Y2 = voxel.Y, Z1 = voxel.Z, Z2 = voxel.Z };
        }

        public override byte NumericTypeId => GeometryTypes.PointF;

        /// <summary>
        /// Offset from the voxel's corner, each component in [0, 1).
        /// </summary>
        public Point3DF Location { get; set; }

        public override byte[] Data
        {
            get
            {
                using (var stream = new MemoryStream(3 * sizeof(float)))
                using (var writer = new BinaryWriter(stream))
                {
                    writer.Write(Location.X);
                    writer.Write(Location.Y);
                    writer.Write(Location.Z);
                    writer.Flush();
                    return stream.ToArray();
                }
            }
            set
            {
                if (value == null || value.Length < 3 * sizeof(float))
                {
                    Location = default;
                    return;
                }
                using (var reader = new BinaryReader(new MemoryStream(value)))
                {
                    Location = new Point3DF(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
                }
            }
        }

        protected override GeometryBounds UpdateBounds(GeometryBounds oldBounds) => oldBounds ?? new GeometryBounds();

        /// <summary>
        /// Moves whole voxels of the offset into the voxel, so the offset lies in [0, 1).
        /// </summary>
        public static void NormalizeMarkerLocation(ref Point3D voxel, ref Point3DF location)
        {
            SplitMarkerLocation(voxel.X + (double)location.X, voxel.Y + (double)location.Y, voxel.Z + (double)location.Z, ref voxel, ref location);
        }

        public static void NormalizeMarkerLocation(ref Point3D voxel, ref Point3DF? location)
        {
            if (!location.HasValue)
                return;
            Point3DF value = location.Value;
            NormalizeMarkerLocation(ref voxel, ref value);
            location = value;
        }

        /// <summary>
        /// Splits a position into its voxel and the offset inside it.
        /// </summary>
        public static void SplitMarkerLocation(double x, double y, double z, ref Point3D voxel, ref Point3DF location)
        {
            double fx = Math.Floor(x), fy = Math.Floor(y), fz = Math.Floor(z);
            voxel = new Point3D((int)fx, (int)fy, (int)fz);
            location = new Point3DF((float)(x - fx), (float)(y - fy), (float)(z - fz));
        }
    }

    /// <summary>
    /// An axis-aligned rectangle or ellipse in one plane, turned by Rotation (radians) about its
    /// centre; the rotation is the data.
    /// </summary>
    public abstract class RotatedBoxGeometry : Geometry
    {
        public double Rotation { get; set; }

        protected RotatedBoxGeometry() { }

        /// <summary>
        /// The box in plane z.
        /// </summary>
        protected RotatedBoxGeometry(Bounds2D box, int z) =>
            Bounds = new GeometryBounds { X1 = box.X1, Y1 = box.Y1, X2 = box.X2, Y2 = box.Y2, Z1 = z, Z2 = z };

        protected Bounds2D Box => Bounds.Bounds2D;

        public override byte[] Data
        {
            get => Rotation == 0.0 ? null : BitConverter.GetBytes(Rotation);
            set => Rotation = (value != null && value.Length >= sizeof(double)) ? BitConverter.ToDouble(value, 0) : 0.0;
        }

        protected override GeometryBounds UpdateBounds(GeometryBounds oldBounds) => oldBounds ?? new GeometryBounds();
    }

    public class RectangleGeometry : RotatedBoxGeometry
    {
        public RectangleGeometry() { }

        public RectangleGeometry(Bounds2D bounds, int z) : base(bounds, z) { }

        public override byte NumericTypeId => GeometryTypes.Rectangle;

        public Bounds2D RectangleBounds => Box;
    }

    public class EllipseGeometry : RotatedBoxGeometry
    {
        public EllipseGeometry() { }

        public EllipseGeometry(Bounds2D bounds, int z) : base(bounds, z) { }

        public override byte NumericTypeId => GeometryTypes.Ellipse;

        public Bounds2D EllipseBounds => Box;
    }

    /// <summary>
    /// A polygon with holes in plane Z, in image pixel coordinates.
    /// </summary>
    public class PolygonGeometry : Geometry
    {
        private readonly byte m_typeId;

        public PolygonGeometry()
            : this(GeometryTypes.Polygon)
        {
        }

        internal PolygonGeometry(byte typeId)
        {
            m_typeId = typeId;
            Polygon = new Polygon();
        }

        public PolygonGeometry(Polygon polygon, int z)
            : this(GeometryTypes.Polygon)
        {
            Polygon = polygon;
            Bounds = UpdateBounds(new GeometryBounds { Z1 = z, Z2 = z });
        }

        public override byte NumericTypeId => m_typeId;

        public Polygon Polygon { get; set; }

        public int Z => Bounds.Z1;

        public override byte[] Data
        {
            get => GeometrySerializer.WritePolygon(Polygon);
            set => Polygon = GeometrySerializer.ReadPolygon(value);
        }

        public override void Translate(int dx, int dy, int dz)
        {
            Polygon = Polygon.WithOffset(Polygon, dx, dy);
            base.Translate(dx, dy, dz);
        }

        protected override GeometryBounds UpdateBounds(GeometryBounds oldBounds)
        {
            var result = oldBounds?.Copy() ?? new GeometryBounds();
            Bounds2D? bounds = (Polygon?.Contour != null) ? Polygon.GetBounds() : null;
            if (bounds.HasValue)
            {
                result.X1 = bounds.Value.X1;
                result.X2 = bounds.Value.X2;
                result.Y1 = bounds.Value.Y1;
                result.Y2 = bounds.Value.Y2;
            }
            return result;
        }
    }

    /// <summary>
    /// A region mask in plane Z; the mask keeps its own image coordinates.
    /// </summary>
    public class RegionMaskGeometry : Geometry
    {
        private RegionMask m_regionMask;

        public RegionMaskGeometry()
        {
        }

        public RegionMaskGeometry(RegionMask regionMask, int z)
        {
            m_regionMask = regionMask;
            Bounds = UpdateBounds(new GeometryBounds { Z1 = z, Z2 = z });
        }

        public override byte NumericTypeId => GeometryTypes.RegionMask;

        public RegionMask RegionMask
        {
            get => m_regionMask;
            set
            {
                m_regionMask = value;
                Bounds = UpdateBounds(Bounds);
            }
        }

        public int Z => Bounds.Z1;

        public override byte[] Data
        {
            get => RegionMaskSerializer.WriteRegionMask(m_regionMask);
            set => m_regionMask = RegionMaskSerializer.ReadRegionMask(value);
        }

        public override void Translate(int dx, int dy, int dz)
        {
            if (m_regionMask != null)
                m_regionMask = RegionMask.Translate(m_regionMask, dx, dy);
            base.Translate(dx, dy, dz);
        }

        protected override GeometryBounds UpdateBounds(GeometryBounds oldBounds)
        {
            var result = oldBounds?.Copy() ?? new GeometryBounds();
            if (m_regionMask != null)
            {
                Bounds2D bounds = m_regionMask.Bounds;
                result.X1 = bounds.X1;
                result.X2 = bounds.X2;
                result.Y1 = bounds.Y1;
                result.Y2 = bounds.Y2;
            }
            return result;
        }
    }

    /// <summary>
    /// A polyline through voxels (also the stored form of 3D measurements).
    /// </summary>
    public class Line3DGeometry : Geometry
    {
        private readonly byte m_typeId;

        public Line3DGeometry()
            : this(new List<Point3D>())
        {
        }

        public Line3DGeometry(List<Point3D> line)
            : this(line, GeometryTypes.Line3D)
        {
        }

        internal Line3DGeometry(List<Point3D> line, byte typeId)
        {
            m_typeId = typeId;
            Line = line;
        }

        public override byte NumericTypeId => m_typeId;

        public List<Point3D> Line { get; set; }

        public override byte[] Data
        {
            get => GeometrySerializer.WriteLine3D(Line);
            set => Line = GeometrySerializer.ReadLine3D(value) ?? new List<Point3D>();
        }

        public override void Translate(int dx, int dy, int dz)
        {
            Line = Line.WithOffset(dx, dy, dz);
            base.Translate(dx, dy, dz);
        }

        protected override GeometryBounds UpdateBounds(GeometryBounds oldBounds) => PointBounds(Line, oldBounds);

        internal static GeometryBounds PointBounds(List<Point3D> points, GeometryBounds oldBounds)
        {
            if (points == null || points.Count == 0)
                return oldBounds ?? new GeometryBounds();
            var result = new GeometryBounds { X1 = int.MaxValue, Y1 = int.MaxValue, Z1 = int.MaxValue, X2 = int.MinValue, Y2 = int.MinValue, Z2 = int.MinValue };
            foreach (var p in points)
            {
                result.X1 = Math.Min(result.X1, p.X);
                result.X2 = Math.Max(result.X2, p.X);
                result.Y1 = Math.Min(result.Y1, p.Y);
                result.Y2 = Math.Max(result.Y2, p.Y);
                result.Z1 = Math.Min(result.Z1, p.Z);
                result.Z2 = Math.Max(result.Z2, p.Z);
            }
            return result;
        }
    }

    /// <summary>
    /// A set of marker voxels of one object.
    /// </summary>
    public class MultiMarkerGeometry : Geometry
    {
        public MultiMarkerGeometry()
            : this(new List<Point3D>())
        {
        }

        public MultiMarkerGeometry(List<Point3D> markers)
        {
            Markers = markers;
        }

        public override byte NumericTypeId => GeometryTypes.MultiMarker;

        public List<Point3D> Markers { get; set; }

        public override byte[] Data
        {
            get => GeometrySerializer.WriteMultiMarker(Markers);
            set => Markers = GeometrySerializer.ReadMultiMarker(value) ?? new List<Point3D>();
        }

        public override void Translate(int dx, int dy, int dz)
        {
            Markers = Markers.WithOffset(dx, dy, dz);
            base.Translate(dx, dy, dz);
        }

        protected override GeometryBounds UpdateBounds(GeometryBounds oldBounds) => Line3DGeometry.PointBounds(Markers, oldBounds);
    }

    /// <summary>
    /// Creates a geometry from its stored type id, bounds and data.
    /// </summary>
    public static class GeometryFactory
    {
        /// <summary>
        /// Null for a type id no geometry has.
        /// </summary>
        public static Geometry CreateOrDefault(long type, long id, GeometryBounds bounds, byte[] data)
        {
            Geometry geometry;
            switch (type)
            {
                case GeometryTypes.Point: geometry = new PointGeometry(); break;
                case GeometryTypes.PointF: geometry = new PointFGeometry(); break;
                case GeometryTypes.Rectangle: geometry = new RectangleGeometry(); break;
                case GeometryTypes.Ellipse: geometry = new EllipseGeometry(); break;
                case GeometryTypes.OrthogonalPolygon:
                case GeometryTypes.Polygon: geometry = new PolygonGeometry((byte)type); break;
                case GeometryTypes.RegionMask: geometry = new RegionMaskGeometry(); break;
                case GeometryTypes.Line3D:
                case GeometryTypes.Measure3D: geometry = new Line3DGeometry(new List<Point3D>(), (byte)type); break;
                case GeometryTypes.BoundingBox: geometry = new BoundingBoxGeometry(); break;
                case GeometryTypes.MultiMarker: geometry = new MultiMarkerGeometry(); break;
                default: return null;
            }
            geometry.Id = id;
            geometry.Data = data;
            geometry.Bounds = bounds;
            return geometry;
        }
    }
}
