/*
 * Turns an ObjectTypes code into a new instance of the matching storage object class.
 * CreateOrDefault returns null for codes it does not cover, such as Object and Parent, while
 * Create turns that null into an ArgumentException.
 */
using System;
using calnera.objectstore;

namespace calnera.objectstore
{
    public static class StorageObjectFactory
    {
        public static StorageObject CreateOrDefault(int type)
        {
            // For example, code 30 yields a SegmentObject whose NumericTypeId reports 30 again.
            switch(type)
            {
                case ObjectTypes.Segment:
                    return new SegmentObject();

                case ObjectTypes.Trace:
                    return new TraceObject();

                case ObjectTypes.Group:
                    return new GroupObject();

                case ObjectTypes.Marker:
                    return new MarkerObject();

                case ObjectTypes.MultiMarker:
                    return new MultiMarkerObject();

                case ObjectTypes.Line3D:
                    return new Line3DObject();

                case ObjectTypes.Region:
                    return new RegionObject();

                case ObjectTypes.Surface:
                    return new SurfaceObject();

                case ObjectTypes.Track:
                    return new TrackObject();

                default:
                    return null;
            }
        }

        public static StorageObject Create(int type)
        {
            var obj = CreateOrDefault(type);
            if(obj == null)
                throw new ArgumentException("Invalid storage object type");
            return obj;
        }
    }
}
