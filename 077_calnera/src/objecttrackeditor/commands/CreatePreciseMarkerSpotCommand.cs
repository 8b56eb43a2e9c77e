using System.Collections.Generic;

using calnera.objectstore;
using calnera.objectstore.geometry;


namespace calnera.objecttrackeditor.commands
{
    public class CreatePreciseMarkerSpotCommand : CreateSpotCommand
    {
        /// <summary>
        /// Constructor that add a sub-pixel geometry to position the marker precisely in 3D
        /// </summary>
        public CreatePreciseMarkerSpotCommand(ObjectStoreCommandContext context, ObjectInfo objectInfo, Point3D center, Point3DF location)
            : base(context, objectInfo)
        {
            // The whole-pixel center and the fractional location are kept together in one
            // geometry, which takes the place of any geometry on the object.
            PointFGeometry geom = new PointFGeometry(center, location);
            this.Geometries = new List<Geometry>(new Geometry[] { geom });
        }

        protected override StorageObject CreateObject()
        {
            return new MarkerObject();
        }
    }
}
