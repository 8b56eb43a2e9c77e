/*
 * Creates a marker spot whose bounds collapse to the single voxel at the given centre. For
 * example, a centre of (3,4,5) gives X1=X2=3, Y1=Y2=4 and Z1=Z2=5. The frame, name, colour and
 * tags are filled in by CreateSpotCommand.Execute.
 */
using calnera.objectstore;
using calnera.objectstore.geometry;

namespace calnera.objecttrackeditor.commands
{
    public class CreateMarkerSpotCommand : CreateSpotCommand
    {
        Point3D m_center;
        public CreateMarkerSpotCommand(ObjectStoreCommandContext context, ObjectInfo objectInfo, Point3D center)
            : base(context, objectInfo)
        {
            m_center = center;
        }

        protected override StorageObject CreateObject()
        {
            return new MarkerObject { Bounds = new ObjectBounds { X1 = m_center.X, X2 = m_center.X, Y1 = m_center.Y, Y2 = m_center.Y, Z1 = m_center.Z, Z2 = m_center.Z } };
        }
    }
}
