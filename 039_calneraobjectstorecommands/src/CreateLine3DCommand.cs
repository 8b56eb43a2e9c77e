/*
 * Builds a 3D polyline object either from a list of points or from the ids of existing objects.
 * The points constructor works out the bounding box of all points at frame t, and the bounds
 * constructor takes the bounds as given. The ids constructor leaves the work to CreateObject,
 * where LoadObjects turns each object's bounds centre into a point, taking the objects in
 * ascending id order, and builds the bounds and frame from those points. After loading, the ids
 * are dropped, so a later CreateObject reuses the loaded points.
 */
using calnera.browser;
using calnera.objectstore.geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace calnera.objectstore.commands
{
    /// <summary>
    /// Creates a new <see cref="Line3DObject"/>
    /// </summary>
    public class CreateLine3DCommand : AbstractCreateObjectCommand
    {
        /// <summary>
        /// Set only by the ids constructor and set back to null once LoadObjects has run.
        /// </summary>
        private long[] m_objectIds;
        private List<Point3D> m_points;
        private ObjectBounds m_bounds;

        public CreateLine3DCommand(Document document, List<Point3D> points, int t) : base(document)
        {
            m_points = points;

            // calculate object bounds from points -> used for undo/redo
            if (points.Count < 1)
            {
                // An empty list gives bounds that fix only the frame, T1 = T2 = t.
                m_bounds = new ObjectBounds { T1 = t, T2 = t };
            }
            else
            {
                Point3D firstPt = m_points[0];
                int minX = firstPt.X;
                int maxX = firstPt.X;
                int minY = firstPt.Y;
                int maxY = firstPt.Y;
                int minZ = firstPt.Z;
                int maxZ = firstPt.Z;
                // Starts at 1 because point 0 set the first min and max. Example: (1,5,2) and
                // (4,0,2) give X 1..4, Y 0..5, Z 2..2.
                for (int i = 1; i < m_points.Count; i++)
                {
                    firstPt = m_points[i];
                    if (minX > firstPt.X) minX = firstPt.X;
                    if (maxX < firstPt.X) maxX = firstPt.X;
                    if (minY > firstPt.Y) minY = firstPt.Y;
                    if (maxY < firstPt.Y) maxY = firstPt.Y;
                    if (minZ > firstPt.Z) minZ = firstPt.Z;
                    if (maxZ < firstPt.Z) maxZ = firstPt.Z;
                }

                m_bounds = new ObjectBounds(minX, maxX, minY, maxY, minZ, maxZ, t, t);
            }
        }

        public CreateLine3DCommand(Document document, ObjectBounds bounds, List<Point3D> points) : base(document)
        {
            this.m_points = points;
            m_bounds = bounds;
        }

        public CreateLine3DCommand(Document document, long[] objectIds) : base(document)
        {
            this.m_objectIds = objectIds;
        }


        public string Name { get; set; } = "3D Polyline";

        override public string getDescription()
        {
            return "New 3D polyline object";
        }

        protected override StorageObject CreateObject(IObjectStoreCommands commands)
        {
            // Loading happens only when no points exist yet, so both point-based constructors skip
            // it.
            if (this.m_points == null && this.m_objectIds != null)
            {
                LoadObjects(commands);
            }

            var obj = new Line3DObject
            {
                Name = Name,
                Color = this.Color,
                Bounds = this.m_bounds,
                Geometries = new List<Geometry>(new Geometry[] { new Line3DGeometry(this.m_points) })
            };

            return obj;
        }

        private void LoadObjects(IObjectStoreCommands commands)
        {
            // Ids are sorted, so the polyline's vertices follow ascending id order, not the order
            // of the given array.
            IEnumerable<ObjectBounds> bounds = from obj in commands.GetObjects(this.m_objectIds.OrderBy(x => x))
                                               select obj.Bounds;
            m_points = new List<Point3D>();

            // Stays true until the first object is seen; with no objects the point list is empty
            // and all bounds, including the frame, are 0.
            bool anyPoint = true;
            int minX = 0;
            int maxX = 0;
            int minY = 0;
            int maxY = 0;
            int minZ = 0;
            int maxZ = 0;
            int maxT = 0;
            foreach (var objBounds in bounds)
            {
                // Integer midpoint that rounds toward zero: X1 = 3, X2 = 6 gives 4.
                int x = (objBounds.X1 + objBounds.X2) / 2;
                int y = (objBounds.Y1 + objBounds.Y2) / 2;
                int z = (objBounds.Z1 + objBounds.Z2) / 2;
                if (anyPoint)
                {
                    minX = x;
                    maxX = x;
                    minY = y;
                    maxY = y;
                    minZ = z;
                    maxZ = z;
                    // The frame is the largest T1 among the objects and is used as both T1 and T2
                    // of the polyline's bounds.
                    maxT = objBounds.T1;
                    anyPoint = false;
                }
                else
                {
                    if (minX > x) minX = x;
                    if (maxX < x) maxX = x;
                    if (minY > y) minY = y;
                    if (maxY < y) maxY = y;
                    if (minZ > z) minZ = z;
                    if (maxZ < z) maxZ = z;
                    if (maxT < objBounds.T1) maxT = objBounds.T1;
                }
                this.m_points.Add(new Point3D(x, y, z));
            }
            this.m_bounds = new ObjectBounds(minX, maxX, minY, maxY, minZ, maxZ, maxT, maxT);
            // Clearing the ids means CreateObject finds m_points set next time and does not load
            // again.
            this.m_objectIds = null;
        }
    }
}
