/*
 * Supplies the view model of a tiled image stack: plane and tick counts come from a tile source
 * adapter, view bounds and hit testing from a tile layouter. updateConstraints rebuilds the
 * adapter, layouter and grid descriptor from the current scope and derives zoom limits and the
 * starting zoom from the scope's 2D size, so until it runs the counts are 0 and the bounds empty.
 * TransformViewerLocation maps a viewer point to the tile under it, then to a native pixel inside
 * that tile and to the scope, plane and frame of the tile's source.
 */
using System;

using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.CompilerServices;

using calnera.ImageAbstraction;
using calnera.browser;
// using calnera.Common; (not in this code base; nothing of it is used here)
using calnera.browser.gallery;


namespace calnera.tilesorter.viewer {
    class TileStackViewModel : StackViewModel {

        private TileSourceAdapter m_tileSourceAdapter;
        private TileLayouter m_tileLayouter;
        private GridDescriptor m_gridDescriptor;

        private double m_zoomFactorMin;
        private double m_zoomFactorMax;


        public TileStackViewModel(ViewModelEventHandler eventhandler) : base(eventhandler)
        {

        }

        private void releaseResources()
        {
        }

        /// <summary>
        /// The setter only stores the adapter; it hooks no events and does not dispose the previous
        /// adapter.
        /// </summary>
        public TileSourceAdapter TileSourceAdapter {
            get {
                return m_tileSourceAdapter;
            }
            set {
                if(m_tileSourceAdapter != value)
                {
                    m_tileSourceAdapter = value;
                }
            }
        }

        public TileLayouter TileLayouter {
            get {
                return m_tileLayouter;
            }
            // Compared by reference so handlers on the old layouter are removed before the new one
            // is subscribed; updateConstraints replaces the layouter on every call, and without
            // this the old layouter would keep calling into this model.
            set {
                TileLayouter oldLayouter = m_tileLayouter;
                if(!Object.ReferenceEquals(oldLayouter, value)) {

                    if(oldLayouter != null) {
                        m_tileLayouter.LayoutSizeChangedEvent -= tileLayouterDidLayoutSizeChanged;
                        m_tileLayouter.LayoutParameterChangedEvent -= tileLayouterDidLayoutParameterChanged;
                    }

                    m_tileLayouter = value;

                    if(value != null) {
                        m_tileLayouter.LayoutSizeChangedEvent += tileLayouterDidLayoutSizeChanged;
                        m_tileLayouter.LayoutParameterChangedEvent += tileLayouterDidLayoutParameterChanged;
                    }

                }
            }
        }

        public GridDescriptor GridDescriptor
        {
            get {
                return m_gridDescriptor;
            } 
            set {
                m_gridDescriptor = value;
            }
        }

        public override uint getPlaneMax(uint tick) {
            return getPlaneMax();
        }

        /// <summary>
        /// Count minus one in unsigned arithmetic: 5 planes give index 4, while a missing adapter
        /// gives a count of 0, which wraps to uint.MaxValue under default unchecked arithmetic.
        /// </summary>
        public override uint getPlaneMax() {
            uint pc = getPlaneCount();
            return getPlaneCount() - 1;
        }

        public override uint getPlaneCount() {
            if(TileSourceAdapter != null) {
                uint pc = TileSourceAdapter.Planes;
                return pc;
            }
            return 0;
        }

        /// <summary>
        /// Same unsigned rule as getPlaneMax, applied to frames counted as ticks.
        /// </summary>
        public override uint getTickMax() {
            uint tc = getTickCount();
            return getTickCount() - 1;
        }

        public override uint getTickCount() {
            if(TileSourceAdapter != null) {
                uint tc = TileSourceAdapter.Frames;
                return tc;
            }
            return 0;
        }

        public override Rectangle getViewBoundsMax() {
            if(TileLayouter != null) {
                Rectangle r = TileLayouter.NativeLayoutArea;
                return r;
            }
            return Rectangle.Empty;
        }

       

        public override double getZoomFactorMax() {
            return m_zoomFactorMax;
        }

        public override double getZoomFactorMin() {
            return m_zoomFactorMin;
        }

        /// <summary>
        /// Returns Invalid when there is no layouter, no tile under the point, or no hardware
        /// source for that tile.
        /// </summary>
        public override ImageStackLocation TransformViewerLocation(Point viewerLocation) {

            if(TileLayouter == null) {
                return ImageStackLocation.Invalid;
            }
            
            GalleryItemReference item = TileLayouter.getItemAt(viewerLocation);
            if(item == null) {
                return ImageStackLocation.Invalid;
            }

            ImageStackLocation isl;

            Point gp = TileLayouter.getPosition(item);

            // The point is made tile-local, then divided by the native scale factor and truncated:
            // a tile at (200,100), a viewer point at (230,140) and a factor of 0.25 give local
            // (30,40) and native pixel (120,160).
            int dy = viewerLocation.Y - gp.Y;

            Point l1 = new Point(viewerLocation.X - gp.X, dy);

            Point s = TileLayouter.getNativePosition(item);
            Size ns = TileLayouter.NativeTileSize;

            double x1 = (double)l1.X;
            double x2 = x1 / TileLayouter.NativeScaleFactor;
            double y1 = (double)l1.Y;
            double y2 = y1 / TileLayouter.NativeScaleFactor;

            Point l3 = new Point((int)x2, (int)y2);

            TileSourceDescriptor src = TileSourceAdapter.sourceForTile(item, TileSourceDescriptorPurpose.HARDWARE);
            if(src == null) {
                return ImageStackLocation.Invalid;
            }

            isl = new ImageStackLocation();
            isl.Image = src.Scope;
            isl.Plane = src.Plane;
            isl.Tick = src.Frame;
            
            // The result is a zero-size rectangle at that native pixel, tagged with the tile's
            // scope, plane and frame.
            Rectangle rc = new Rectangle(l3.X, l3.Y, 0, 0);
            isl.Bounds = rc;

            isl.VisibleChannels = getVisibleChannels();

            return isl;
        }


        protected TileSourceAdapter createTileSource(Document document, IImage5D scope)
        {
            TileSourceAdapter tsa = new ContinuousTileSourceAdapter(document, scope);
            return tsa;
        }

        /// <summary>
        /// Runs the base constraints first, then replaces the adapter, layouter and grid descriptor
        /// with fresh objects built from the current scope.
        /// </summary>
        protected override void updateConstraints(bool resetChannelVisibility)
        {
            base.updateConstraints(resetChannelVisibility);

            IImage5D scope = getScope();

            TileSourceAdapter = createTileSource(getDocument(), scope);

            Rectangle r = scope.Bounds.Bounds2D;
            Size size = new Size(r.Width, r.Height);
            TileLayouter = new TileLayouter(size, null);

            this.GridDescriptor = new GridDescriptor(scope.Bounds.SizeZ, size);

            // Zoom limits come from the scope's 2D size, capped at 1: for 1024×512 the minimum is
            // 32/1024 = 0.03125 (larger side shown at 32 px), the maximum is 1, and the starting
            // zoom is 100/1024 ≈ 0.098. Scopes wider or taller than 2048 px get a maximum below 1.
            double w = 32d / size.Width;
            double h = 32d / size.Height;
            m_zoomFactorMin = Math.Min(1.0, Math.Min(w, h));

            double wMax = 2048d / size.Width;
            double hMax = 2048d / size.Height;
            m_zoomFactorMax = Math.Min(1.0, Math.Min(wMax, hMax));

            double newZoomFactor2 = 100d / size.Width;
            double newZoomFactor3 = 100d / size.Height;

            double zf = Math.Min(1.0, Math.Min(newZoomFactor2, newZoomFactor3));
            setZoomFactor(zf);

            // The layouter's scale is set directly as well as the model zoom, so both start at the
            // same value.
            TileLayouter.Scale = zf;
        }

        /// <summary>
        /// Subscribed by the TileLayouter setter; both bodies are empty, so layout events cause no
        /// action here.
        /// </summary>
        protected void tileLayouterDidLayoutSizeChanged(GalleryLayouter sender, LayoutSizeChangedEventArgs args)
        {
        }

        protected void tileLayouterDidLayoutParameterChanged(GalleryLayouter sender, LayoutParameterChangedEventArgs args)
        {

        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing) {
                releaseResources(); 
            }
        }

        /// <summary>
        /// Sealed, so subclasses extend Dispose(bool) instead; releaseResources has an empty body.
        /// </summary>
        public sealed override void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
