/*
 * Creates a marker spot at a fractional 3D position. The position is split into a whole voxel,
 * which sets the bounds, and a PointFGeometry that carries the exact location.
 */
using System.Collections.Generic;

using calnera.objectstore;
using calnera.objectstore.geometry;


namespace calnera.objecttrackeditor.commands
{
    public class CreateSubPixelMarkerSpotCommand : CreateSpotCommand
    {
        Point3DD m_center;
        public CreateSubPixelMarkerSpotCommand(ObjectStoreCommandContext context, ObjectInfo objectInfo, Point3DD center, int frame)
            : base(context, objectInfo)
        {
            m_center = center;
            Frame = frame;
        }

        protected override StorageObject CreateObject() 
        {
            Point3D voxel = default(Point3D);
            Point3DF location = default(Point3DF);
            // SplitMarkerLocation fills both the voxel and the location through their ref
            // arguments.
            PointFGeometry.SplitMarkerLocation(m_center.X, m_center.Y, m_center.Z, ref voxel, ref location);
            return new MarkerObject 
            { 
                Bounds = new ObjectBounds { X1 = voxel.X, X2 = voxel.X, Y1 = voxel.Y, Y2 = voxel.Y, Z1 = voxel.Z, Z2 = voxel.Z, T1 = Frame, T2 = Frame },
                Geometries = new List<Geometry>(new Geometry[] { new PointFGeometry(voxel, location) })
            };
        }
    }
}
