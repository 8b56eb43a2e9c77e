/*
 * Pairs an array of trace points with a line type. Both a null array and a zero-length array count
 * as empty.
 */
using System;
using calnera.objectstore;
using calnera.browser.util;

namespace calnera.objectstoreui.traces.tools
{
    public struct PointLineDescriptor
    {
        public static PointLineDescriptor Empty { get { return new PointLineDescriptor(new TracePoint[0], PointLineType.Unknown); } }

        public TracePoint[] Points;
        public PointLineType Type;

        public PointLineDescriptor(TracePoint[] points, PointLineType type)
        {
            Points = points;
            Type = type;
        }

        /// <summary>
        /// A default-constructed descriptor also reports empty, because its Points field is null.
        /// </summary>
        public bool IsEmpty { get { return Points == null || Points.Length == 0; } }
    }
}
