using calnera.browser;
using System.Collections.Generic;
using calnera.objectstore.geometry;
using calnera.objectstore.features;

namespace calnera.objectstore.commands
{
    /// <summary>
    /// Creates a new <see cref="MarkerObject"/> for each plane/frame combination
    /// The geometry is applied only for the specified plane/frame
    /// </summary>
    public class CreateMarkerCommand : AbstractCreateObjectCommand
    {
        private readonly Point3D m_point;
        private readonly int m_t;

        public CreateMarkerCommand(Document document, Point3D location, int frame) : base(document)
        {
            this.m_point = location;
            this.m_t = frame;
            Color = 0;
        }

        public CreateMarkerCommand(Document document, int x, int y, int z, int t) : base(document)
        {
            this.m_point = new Point3D(x, y, z);
            this.m_t = t;
            Color = 0;
        }

        public CreateMarkerCommand(Document document, int x, int y, int z, int t, string name, int color)
            : base(document)
        {
            this.m_point = new Point3D(x, y, z);
            this.m_t = t;
            Color = color;
            Name = name;
        }

        public string Name { get; set; } = "Marker";


        override public string getDescription()
        {
            return "New marker object";
        }

        protected override StorageObject CreateObject(IObjectStoreCommands commands)
        {
            // As CreatePreciseMarkerCommand, with the voxel as the geometry.
            var obj = new MarkerObject
            {
                Name = Name,
                Color = Color,
                Geometries = new List<Geometry>(new Geometry[] { new PointGeometry(m_point) })
            };
            obj.Bounds.T1 = m_t;
            obj.Bounds.T2 = m_t;
            return obj;
        }
    }

    /// <summary>
    /// Creates a new <see cref="MarkerObject"/>
    /// The geometry is applied only for the specified plane/frame
    /// </summary>
    public class CreatePreciseMarkerCommand : AbstractCreateObjectCommand
    {
        private int m_frame;
        private PointFGeometry m_location;
        private int m_color;

        /// <summary>
        /// Create a new marker with sub pixel accuracy
        /// </summary>
        /// <param name="x">Pixel position with subpixel precision (will be clipped so that x under -1 and over width will be set to -1 and width)</param>
        /// <param name="y">Pixel position with subpixel precision (will be clipped so that y under -1 and over height will be set to -1 and height)</param>
        /// <param name="z">Pixel position with subpixel precision (will be clipped so that z under -1 and over depth will be set to -1 and width)</param>
        public CreatePreciseMarkerCommand(Document document, Point3D position, float x, float y, float z, int t)
            : base(document)
        {
            Point3DF fpoint = new Point3DF(x, y, z);

            // Normalize the location so that it does not lead to an inconsistant state
            PointFGeometry.NormalizeMarkerLocation(ref position, ref fpoint);

            m_location = new PointFGeometry(position, fpoint);

            m_frame = t;
            m_color = 0;
        }

        public string Name { get; set; } = "Marker";

        override public string getDescription()
        {
            return "New marker object";
        }

        protected override StorageObject CreateObject(IObjectStoreCommands commands)
        {
            // Bounds are not set here, because they are updated automatically in CommitChanges
            var obj = new MarkerObject
            {
                Name = Name,
                Color = m_color,
                Geometries = new List<Geometry>(new Geometry[] { m_location })
            };

            // Only the time range is set here. The spatial bounds come from the geometry when
            // changes are committed.
            obj.Bounds.T1 = m_frame;
            obj.Bounds.T2 = m_frame;

            return obj;
        }
    }
}
