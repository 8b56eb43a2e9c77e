/*
 * Creates a segment spot from geometries supplied by the caller. CreateSpotCommand copies the list
 * only when it is not null; otherwise the new SegmentObject keeps its own geometries.
 */
using System.Collections.Generic;

using calnera.objectstore;
using calnera.objectstore.geometry;


namespace calnera.objecttrackeditor.commands
{
    class CreateSpotWithGeometry : CreateSpotCommand
    {
        public CreateSpotWithGeometry(ObjectStoreCommandContext context, ObjectInfo objectInfo, List<Geometry> geometries)
            : base(context, objectInfo)
        {
            Geometries = geometries;
        }

        protected override StorageObject CreateObject()
        {
            return new SegmentObject();
        }
    }
}
