/*
 * Hosts a gallery control and keeps it in step with a shared viewer context in both directions.
 * Viewport events from the context are passed to BrowserUI.RunUI, and the handler then moves the
 * gallery's visible area for offset changes and resizes thumbnails and the layouter scale for zoom
 * changes. Scrolling the gallery writes the new offset back to the view model, and mouse wheel
 * events become zoom commands through StackViewModelCommands. Each gallery interaction handler
 * returns true and does nothing else. Disposal cancels thumbnailing and unhooks the context and
 * gallery events before the base control is disposed.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

using calnera.ImageAbstraction;
using calnera.browser;
using calnera.browser.drawing;
using calnera.browser.gallery;
using calnera.browser.commands;

namespace calnera.tilesorter.viewer {
    public class TileSorterViewerControl : Control, ViewerControl, GalleryInteractionHandler{

        private LayeredPane m_layeredPane;
        private calnera.browser.ViewerContext m_viewerContext;

        private GalleryControl m_galleryControl;

        /// <summary>
        /// Called from Dispose(true); besides stopping thumbnail work it unhooks this control from
        /// the viewer context and from the gallery's visible-area event, so neither source keeps
        /// calling into a disposed control.
        /// </summary>
        private void releaseResources()
        {
            m_galleryControl.ItemThumbnailer.cancel();

            unregisterViewerContextEvents();

            m_galleryControl.VisibleAreaChangedEvent -= new GalleryControl.VisibleAreaChangedEventHandler(onVisibleAreaChanged);
        }

        #region ViewerControl implementation

        public virtual Control getControl()
        {
            return this;
        }

        /// <summary>
        /// Mouse and key input come from the gallery's panel, not from this outer control, so
        /// callers hook that panel.
        /// </summary>
        public virtual Control getMouseControl()
        {
            Control ctrl = m_galleryControl.Panel;
            return ctrl;
        }

        public virtual Control getKeyControl()
        {
            Control ctrl = m_galleryControl.Panel;
            return ctrl;
        }

        public virtual LayeredPane getLayeredPane()
        {
            return m_layeredPane;
        }

        public virtual Object GetViewerSettings()
        {
            Object settings = ViewerSettingsBuilder.GetViewerSettings();
            return settings;
        }

        #endregion ViewerControl implementation


        #region GalleryInteractionHandler implementation

        public virtual bool handleDoubleClick(GalleryInteractionProvider sender,
            GalleryItemReference item)
        {
            return true;
        }

        public virtual bool handleClick(GalleryInteractionProvider sender,
            GalleryItemReference item,
                                     MouseButtons button)
        {
            return true;
        }

        public virtual bool handleHover(GalleryInteractionProvider sender,
            GalleryItemReference item)
        {
            return true;
        }

        public virtual bool handleWheel(GalleryInteractionProvider sender,
            Point position, int delta)
        {
            return true;
        }

        public virtual bool handleDrag(GalleryInteractionProvider sender,
            GalleryItemReference item, Point position)
        {
            return true;
        }

        public virtual bool handleDragFinished(GalleryInteractionProvider sender,
            GalleryItemReference item, Point position)
        {
            return true;
        }

        public virtual bool handleKeyDown(GalleryInteractionProvider sender, int keyValue)
        {
            return true;
        }

        public virtual bool handleSelection(GalleryInteractionProvider sender,
            GalleryItemReference itemToSelect, bool add)
        {
            return true;
        }
    
        #endregion GalleryInteractionHandler implementation

        /// <summary>
        /// Guarded against a null context; unregisterViewerContextEvents must remove the same
        /// handler methods so the += and -= pairs match, otherwise the context keeps a reference to
        /// this control.
        /// </summary>
        protected void registerViewerContextEvents()
        {
            if (m_viewerContext != null) {
                m_viewerContext.ViewPortChanged += new ViewPortChangedEventHandler(onViewPortChanged);
                m_viewerContext.MouseWheel += new MouseEventHandler(onMouseWheel);
            }
        }

        protected void unregisterViewerContextEvents()
        {
            if (m_viewerContext != null) {
                m_viewerContext.ViewPortChanged -= new ViewPortChangedEventHandler(onViewPortChanged);
                m_viewerContext.MouseWheel -= new MouseEventHandler(onMouseWheel);
            }
        }

        /// <summary>
        /// A zero scale and an empty native tile size are ignored. Thumbnail sides are clamped to
        /// at least 32 px: native 1000×500 at scale 0.05 gives 50×25, stored as 50×32, while the
        /// layouter still receives the unclamped 0.05.
        /// </summary>
        protected void setScale(double scale)
        {
            if (scale == 0.0) return;

            TileStackViewModel vm = m_viewerContext.getViewModel() as TileStackViewModel;
            if (vm.TileLayouter.NativeTileSize.IsEmpty) return;

            int tw = Math.Max(32, (int)(vm.TileLayouter.NativeTileSize.Width * scale));
            int th = Math.Max(32, (int)(vm.TileLayouter.NativeTileSize.Height * scale));
            Size thsize = new Size(tw, th);

            m_galleryControl.ItemThumbnailer.ThumbnailSize = thsize;
            vm.TileLayouter.Scale = scale;

        }

        /// <summary>
        /// Scrolling in the gallery writes its top-left back as the view model's offset, the
        /// reverse of the OFFSET branch in onViewPortChangedOnUI.
        /// </summary>
        protected void onVisibleAreaChanged(Rectangle visibleArea)
        {
            ViewModel vm = m_viewerContext.getViewModel();
            vm.setViewOffset(visibleArea.Location);
        }

        protected void onViewPortChanged(object sender, ViewPortChangedEventArgs e)
        {
            // Checked both here and after the hand-off to BrowserUI.RunUI, since the control can
            // be disposed before the handed-off call runs.
            if (Disposing || IsDisposed) return;
            BrowserUI.RunUI<ViewPortChangedEventArgs>(onViewPortChangedOnUI, e);
        }

        protected void onViewPortChangedOnUI(ViewPortChangedEventArgs e)
        {
            if (Disposing || IsDisposed) return;

            // One event can carry offset and zoom changes together, so both flags are tested
            // independently.
            if(e.Contains(ViewPortChange.OFFSET)) {

                Point offset = m_viewerContext.getStackViewModel().getViewOffset();
                m_galleryControl.VisibleAreaTopLeft = offset;
            }

            if(e.Contains(ViewPortChange.ZOOM)) {
                setScale(m_viewerContext.getStackViewModel().getZoomFactor());
            }

        }

        protected void onMouseWheel(object sender, MouseEventArgs args)
        {
            ViewModel vm = m_viewerContext.getViewModel();
            if (vm == null) return;

            // The wheel delta is counted in notches. Each notch adds a halving increment to the
            // zoom multiplier: 1 notch gives 1.05, 2 give 1.575, 3 give 1.8375, and the sum never
            // reaches 2.1. A partial notch still counts as one step.
            int delta = SystemInformation.MouseWheelScrollDelta;

            double oldZoom = vm.getZoomFactor();
            double zoom = oldZoom;
            double f = 1.05;
            double changeFactor = 0.0;
            double steps = Math.Abs(args.Delta) / (double)delta;
            if (steps > 0.0) {
                do {
                    changeFactor += f;
                    f = f * 0.5;
                    --steps;
                } while (steps > 0);
            }

            // Forward multiplies the zoom and backward divides it by the same factor; with a zero
            // delta the factor stays 0 but neither branch runs, so nothing is divided by zero and
            // the zoom is unchanged.
            if (args.Delta > 0)
                zoom = changeFactor * oldZoom;
            else if (args.Delta < 0)
                zoom = oldZoom / changeFactor;

            if (zoom != oldZoom) {

                Point p = Cursor.Position;
                p = PointToClient(p);

                Rectangle oldRect = vm.getViewBounds();
                Rectangle resultRect = oldRect;
                RectUtil.Zoom(ref resultRect, oldZoom / zoom);

                StackViewModelCommands.SetZoom(null, zoom, false);
            }
        }

        protected override void Dispose(bool disposing)
        {
            // base.Dispose runs in finally so the control is disposed even if releasing resources
            // throws.
            if (disposing) {
                try {
                    releaseResources();
                } finally {
                    base.Dispose(true);
                }
            } else {
                base.Dispose(false);
            }
        }
    }
}
