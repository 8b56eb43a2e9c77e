/*
 * Static helpers that read one object from an object store and turn it into a Spot or a Track for
 * the track editor, returning null for a zero id, a null store or a missing object.
 */
using System;
using System.Linq;
using calnera.objectstore;
using calnera.trackeditor;
using Selection = calnera.objectstore.Selection;

namespace calnera.objecttrackeditor.tools
{
    internal class TrackEditLoading
    {
        public static Spot LoadSpotObject(IObjectStore objectStore, long objectId)
        {
            if (objectId == 0)
                return null;

            if (objectStore == null)
                return null;

            ObjectInfo objectInfo;
            {
                var sel = new Selection();
                sel.SetId(objectId);
                sel.SetParts(ObjectParts.Core | ObjectParts.Bounds2D);
                objectInfo = objectStore.LoadObjects(sel).FirstOrDefault();
                if (objectInfo == null)
                    return null;
            }

            // Objects whose TypeId is not one of these two values give no spot.
            if (!(new byte[] { 30, 10 }.Contains(objectInfo.TypeId)))       // filter Track and Tracklets
                return null;

            var bounds = objectInfo.Bounds;
            // The spot lies at the centre of the bounds, for example X1=10, X2=20 gives 15; its
            // frame is the start time T1.
            var centerZ = (bounds.Z1 + bounds.Z2) / 2;
            var frame = bounds.T1;
            var centerX = (bounds.X1 + bounds.X2) / 2;
            var centerY = (bounds.Y1 + bounds.Y2) / 2;

            return new Spot(objectId, frame, objectInfo.Name, centerX, centerY, centerZ);
        }


        public static Track LoadTrackObject(IObjectStore objectStore, long objectId)
        {
            if (objectId == 0)
                return null;

            if (objectStore == null)
                return null;

            ObjectInfo objectInfo;
            {
                var sel = new Selection();
                sel.SetId(objectId);
                sel.SetParts(ObjectParts.Core | ObjectParts.Bounds2D | ObjectParts.TrackLayout | ObjectParts.Event);
                // Without a track layout the object cannot be filled into a Track, so null is
                // returned.
                objectInfo = objectStore.LoadTracks(sel, false).FirstOrDefault();
                if (objectInfo?.TrackLayout == null)
                    return null;
            }

            var track = new Track(objectId);

            calnera.objecttrackeditor.trackeditormodel.ObjectTrackEditorModel.FillTrackModel(track, objectInfo);

            return track;
        }
    }
}
