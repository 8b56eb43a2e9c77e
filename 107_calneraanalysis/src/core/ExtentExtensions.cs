/*
 * Converts Bounds4D, or an Extent's cropped bounds, into the geometry, object, image region and
 * selection types, and looks up a channel of an extent by id.
 */
using System.Linq;

using calnera.objectstore;
using calnera.objectstore.geometry;

namespace calnera.analysis.core
{
    public static class ExtentExtensions
    {
        /// <summary>
        /// Keeps X, Y and Z only and drops the time range.
        /// </summary>
        public static GeometryBounds ToGeometryBounds(this Bounds4D bounds)
        {
            return new GeometryBounds()
            {
                X1 = bounds.X1,
                X2 = bounds.X2,
                Y1 = bounds.Y1,
                Y2 = bounds.Y2,
                Z1 = bounds.Z1,
                Z2 = bounds.Z2
            };
        }

        public static ObjectBounds ToObjectBounds(this Bounds4D bounds)
        {
            return new ObjectBounds()
            {
                X1 = bounds.X1,
                X2 = bounds.X2,
                Y1 = bounds.Y1,
                Y2 = bounds.Y2,
                Z1 = bounds.Z1,
                Z2 = bounds.Z2,
                T1 = bounds.T1,
                T2 = bounds.T2
            };
        }

        /// <summary>
        /// Converts <see cref="Bounds4D"/> to <see cref="ImageRegion"/>
        /// </summary>
        public static ImageRegion ToImageRegion(this Bounds4D bounds)
        {
            // FromLRTB receives X1, X2, Y1, Y2, Z1, Z2 in that order; time is not carried over.
            return ImageRegion.FromLRTB(bounds.X1, bounds.X2, bounds.Y1, bounds.Y2, bounds.Z1, bounds.Z2);
        }

        public static ChannelIdentifier FindChannel(this Extent extent, InputId channelReference)
        {
            // A null reference, or an extent without channels, yields null; otherwise the first
            // channel with the same Id is returned.
            if (channelReference == null)
            {
                return null;
            }

            string id = channelReference.Id;
            return extent.Channels?.FirstOrDefault(ch => ch.Id == id);
        }

        /// <summary>
        /// Uses the cropped bounds, not the full extent.
        /// </summary>
        public static ImageRegion ToImageRegion(this Extent extent)
        {
            return extent.CroppedBounds.ToImageRegion();
        }

        public static Selection ToSelection(this Bounds4D bounds)
        {
            var selBounds = new SelectionBounds
            {
                X1 = bounds.X1,
                X2 = bounds.X2,
                Y1 = bounds.Y1,
                Y2 = bounds.Y2,
                Z1 = bounds.Z1,
                Z2 = bounds.Z2,
                T1 = bounds.T1,
                T2 = bounds.T2
            };
            // The bounds, including time, are applied through SetBounds after construction.
            var sel = new Selection();
            sel.SetBounds(selBounds);
            return sel;
        }

        public static Selection ToSelection(this Extent extent)
        {
            return extent.CroppedBounds.ToSelection();
        }
    }
}
