/*
 * Defines the integer codes for object kinds, their display names and fixed groupings. Every code
 * is below 256, which lets the storage object classes report them as bytes.
 */
using System;

namespace calnera.objectstore
{
    public static class ObjectTypes
    {
        public const int Object = 1;
        public const int Marker = 10;
        public const int MultiMarker = 11;
        public const int Region = 20;
        public const int Segment = 30;
        public const int Track = 40;
        public const int Trace = 50;
        public const int Group = 60;
        public const int Surface = 70;
        public const int Parent = 80;
        public const int Line3D = 90;

        public static int[] GetAll()
        {
            // Object and Parent are left out, and the nine codes listed are the ones
            // StorageObjectFactory can build.
            return new int[]
            {
                Marker,
                MultiMarker,
                Segment,
                Track,
                Region,
                Group,
                Surface,
                Line3D,
                Trace
            };
        }

        public static string GetName(int objectType)
        {
            switch(objectType)
            {
                case Marker:
                    return "Marker";
                case MultiMarker:
                    return "Multi Marker";
                case Segment:
                    return "Segment";
                case Trace:
                    return "Trace";
                case Track:
                    return "Track";
                case Region:
                    return "Region";
                case Group:
                    return "Group";
                case Surface:
                    return "Surface";
                case Line3D:
                    return "3D Polyline";
                // Object, Parent and any unknown code all read as Other.
                default:
                    return "Other";
            }
        }

        /// <summary>
        /// Segment and Trace appear in both groupings. These arrays are shared instances, so
        /// writing an element changes it for every reader.
        /// </summary>
        public static readonly int[] AllSegmentLikeObjects = new int[] { Marker, Region, Segment, Line3D, Trace };
        public static readonly int[] AllParentObjects = new int[] { Track, Group, Segment, Trace };
    }
}
