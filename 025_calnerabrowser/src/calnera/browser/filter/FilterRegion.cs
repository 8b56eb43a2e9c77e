using System.Drawing;
using calnera.ImageAbstraction;

namespace calnera.browser.filter
{
    /// <summary>
    /// The part of one plane (frame, plane, bounds and channels) a filter reads or writes, and the
    /// source that holds its pixels.
    /// </summary>
    public class FilterRegion : System.IDisposable
    {
        /// <summary>A region over all channels of the scope.</summary>
        public FilterRegion(Document document, IImage5D scope, int plane, int frame, Rectangle bounds)
            : this(document, scope, plane, frame, bounds, new Range(0, scope.Bounds.SizeC - 1))
        {
        }

        public FilterRegion(Document document, IImage5D scope, int plane, int frame, Rectangle bounds, Range channels)
            : this(new ScopeFilterRegionSource(document, scope), plane, frame, bounds, channels)
        {
        }

        public FilterRegion(IFilterRegionSource source, int plane, int frame, Rectangle bounds, Range channels)
        {
            Source = source;
            Plane = plane;
            Frame = frame;
            Bounds = bounds;
            Channels = channels;
        }

        public IFilterRegionSource Source { get; }

        public int Plane { get; set; }

        public int Frame { get; set; }

        public Rectangle Bounds { get; set; }

        /// <summary>The top left corner of the bounds in the source.</summary>
        public Point Location
        {
            get { return Bounds.Location; }
        }

        public Size Size
        {
            get { return Bounds.Size; }
            set { Bounds = new Rectangle(Bounds.Location, value); }
        }

        public Range Channels { get; set; }

        /// <summary>A region of the same source with its own plane, frame, bounds and channels.</summary>
        public FilterRegion createCopy()
        {
            return new FilterRegion(Source, Plane, Frame, Bounds, new Range(Channels));
        }

        /// <summary>The region holds no resources of its own; the source belongs to its document.</summary>
        public void Dispose()
        {
        }
    }
}
