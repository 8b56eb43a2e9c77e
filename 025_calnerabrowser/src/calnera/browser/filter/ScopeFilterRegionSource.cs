using System;
using System.Drawing;
using calnera.ImageAbstraction;
using imagecore.interop;

namespace calnera.browser.filter
{
    /// <summary>
    /// A scope of a document as a filter source or output: reads and writes go to the scope of the
    /// document's image stack, writes are announced as region changes of the document.
    /// </summary>
    public class ScopeFilterRegionSource : IFilterRegionSource
    {
        public ScopeFilterRegionSource(Document document, IImage5D scope)
        {
            Document = document;
            Scope = scope;
        }

        public Document Document { get; }

        public IImage5D Scope { get; }

        private ScopeBasePtr NativeScope
        {
            get { return Document.TryGetImageStack().GetScope(Scope.Id); }
        }

        public Rectangle BoundingRectangle
        {
            get { return Scope.Bounds.Bounds2D; }
        }

        public PixelType PixelType
        {
            get { return Scope.PixelType; }
        }

        public PixelSize PixelSize
        {
            get { return Scope.PixelSize; }
        }

        public int SizeZ
        {
            get { return Scope.Bounds.SizeZ; }
        }

        public IntensityRange GetIntensityRange(int c)
        {
            return NativeScope.GetIntensityRange(c);
        }

        public void Read(Rectangle scaledBounds, Rectangle region, IntPtr data, long bufferSize, int t, int z, int c)
        {
            if (!NativeScope.readChannelData(scaledBounds, region, data, t, z, c))
                throw new InvalidOperationException("Reading plane " + z + " of time point " + t + " failed.");
        }

        public void RegionModified(Rectangle region, int t, int z)
        {
            Document.fireRegionModified(Scope, t, z);
        }

        public void Write(IntPtr data, long bufferSize, Rectangle region, int t, int z, int c)
        {
            if (!NativeScope.writeChannelData(data, region, t, z, c))
                throw new InvalidOperationException("Writing plane " + z + " of time point " + t + " failed.");
        }
    }
}
