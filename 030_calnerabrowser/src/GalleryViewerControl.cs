/*
 * Shows an image stack as thumbnails and keeps the stack view model in step with the selected
 * thumbnail. Selecting a thumbnail sets frame and plane, fits the view model zoom so the scope
 * fills the tile image, and reports the tile's on-screen offset, which doScrollTo updates while
 * scrolling. Viewer context events for active state, viewport and tool feed back into auto-select
 * and zoom. Settings-bar view model events change labels, provider type and thumbnail size. The
 * fields m_tileZoom, m_selectionLayoutAreaOffset and m_selectionJustChanged carry state between
 * these paths, and dispose() must run before Dispose to unhook context handlers.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using calnera.browser.gallery;
using calnera.browser.commands;
using calnera.shareui.controls;


namespace calnera.browser
{
    public partial class GalleryViewerControl : calnera.browser.gallery.GalleryControl, ViewerControl, ScreenshotProvider
    {
        /// <summary>
        /// Source of the view model and commands; handlers skip their work when its view model is
        /// not a GalleryStackViewModel.
        /// </summary>
        protected ViewerContext m_viewerContext;
        /// <summary>
        /// Layout-space location of the selected item's image bounds, set by
        /// updateViewModelForSelection; doScrollTo subtracts the visible top-left from it to get
        /// the on-screen offset.
        /// </summary>
        protected Point m_selectionLayoutAreaOffset = new Point();
        /// <summary>
        /// Zoom that fits the scope into the selected tile; onViewPortChanged writes it back
        /// whenever the view model's zoom differs from it.
        /// </summary>
        protected double m_tileZoom;
        /// <summary>
        /// True only while onSelectionChanged is changing frame and plane, which makes setSelection
        /// ignore any selection that arrives in that window.
        /// </summary>
        protected bool m_selectionJustChanged = false;
        BrowserControls.ContextHelpProvider m_contextHelpProvider;

        #region SettingsBar

        /// <summary>
        /// Settings object built in initializeSettingsBar and handed out by GetViewerSettings; null
        /// until that method runs.
        /// </summary>
        protected object m_galleryViewerSettings;

        protected GalleryViewerSettingsViewModel m_galleryViewerSettingsViewModel;

        #endregion

        /// <summary>
        /// The finally block runs even after the early return, so a disposing call releases the
        /// help provider and then calls base.Dispose(true); base.Dispose(false) is reached only
        /// when disposing is false.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                    if (m_contextHelpProvider != null)
                    {
                        m_contextHelpProvider.Dispose();
                    }
                    GC.KeepAlive(this);
                    return;
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            base.Dispose(false);
        }

        /// <summary>
        /// Unhooks the three viewer context handlers so the context stops calling into this
        /// control; GalleryViewerFactory calls this before Dispose.
        /// </summary>
        public override void dispose()
        {
            if (m_viewerContext != null)
            {
                m_viewerContext.ActiveStateChanged -= onContextActiveStateChange;
                m_viewerContext.ViewPortChanged -= onViewPortChanged;
                m_viewerContext.ToolChanged -= onToolChanged;
            }

            base.dispose();
        }

        /// <summary>
        /// Auto-select is on only when the context is active and the loupe flag is set; on
        /// activation, focusing is passed to BrowserUI.RunUI.
        /// </summary>
        public void onContextActiveStateChange(bool activated)
        {
            AutoSelect = activated && m_loupeToolActive;

            if (activated)
            {
                BrowserUI.RunUI(this.Focus);
            }

            GC.KeepAlive(this);
        }

        public void onViewPortChanged(object sender, ViewPortChangedEventArgs e)
        {
            // Only zoom changes are handled; other viewport changes return at once.
            if (!e.Contains(ViewPortChange.ZoomFactor))
            {
                GC.KeepAlive(this);
                return;

            }


            var vm = m_viewerContext.getViewModel() as GalleryStackViewModel;
            if (vm == null)
            {
                GC.KeepAlive(this);
                return;
            }

            double currentZoom = m_tileZoom;
            double vmZoom = vm.getZoomFactor();

            // If the view model zoom differs from the tile-fit zoom, for example 0.5 against an
            // m_tileZoom of 0.25, the view model is set back to 0.25 and a zoom change is fired,
            // pinning the zoom to the tile fit.
            if (currentZoom == vmZoom)
            {
                GC.KeepAlive(this);
                return;
            }

            vm.setZoomFactor(currentZoom);
            m_viewerContext.fireZoomChanged(m_tileZoom);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Any tool change clears the loupe flag, so AutoSelect always ends false here.
        /// </summary>
        public void onToolChanged(string toolId)
        {
            m_loupeToolActive = false;
            AutoSelect = m_viewerContext.isActive() && m_loupeToolActive;
        }


        public void onSelectionChanged(GalleryItemReference oldSelection, GalleryItemReference newSelection)
        {
            if (newSelection == null)
            {
                GC.KeepAlive(this);
                return;
            }

            // Only image stack groups carry a tick and plane; for other groups the view model is
            // left unchanged.
            ImageStackGalleryItemGroup itemGroup = newSelection.ItemGroup as ImageStackGalleryItemGroup;

            if (itemGroup != null)
            {
                TickPlaneSelection selection = itemGroup.getSelection(newSelection);
                uint tick = selection.Tick;
                uint plane = selection.Plane;

                GalleryStackViewModel vm = m_viewerContext.getViewModel() as GalleryStackViewModel;
                if (vm == null)
                {
                    GC.KeepAlive(this);
                    return;
                }
                // The flag brackets the frame and plane commands so any setSelection call made
                // during them is ignored instead of re-selecting.
                m_selectionJustChanged = true;

                // Commands are issued only for values that differ from the view model's current
                // tick or plane.
                if (tick != vm.getTick())
                    StackViewModelCommands.SetFrame(m_viewerContext, (int)tick);

                if (plane != vm.getPlane())
                    StackViewModelCommands.SetPlane(m_viewerContext, (int)plane);

                m_selectionJustChanged = false;
            }

        }

        /// <summary>
        /// Switches the current viewer to the 2D stack viewer, showing a wait cursor while the
        /// command runs.
        /// </summary>
        public void onSelectionDoubleClicked(GalleryItemReference selection)
        {
            if (selection == null)
            {
                GC.KeepAlive(this);
                return;
            }

            Cursor = Cursors.WaitCursor;

            string viewerTypeId = "stackviewmodule.viewer.2D";
            Browser.ExecuteCommand(BrowserUI.CommandFactory.getChangeViewerTypeCommand(viewerTypeId, m_viewerContext));
            Cursor = Cursors.Default;
            


            GC.KeepAlive(this);
        }

        public virtual Control getControl()
        {
            return this;
        }

        /// <summary>
        /// Mouse and key input are routed to the layout panel rather than the control itself, and
        /// getScreenshot captures that same panel.
        /// </summary>
        public virtual Control getMouseControl()
        {
            return getLayoutPanel();
        }

        public virtual Control getKeyControl()
        {
            return getLayoutPanel();
        }

        public virtual calnera.browser.drawing.LayeredPane getLayeredPane()
        {
            return m_layeredPane;
        }

        protected calnera.browser.drawing.LayeredPane m_layeredPane = null;

        public virtual object GetViewerSettings()
        {
            return m_galleryViewerSettings;
        }

        /// <summary>
        /// Draws the layout panel into a new bitmap of the panel's size; the caller owns the
        /// returned bitmap.
        /// </summary>
        public virtual Bitmap getScreenshot()
        {
            Control p = getMouseControl();

            Bitmap b = new Bitmap(p.Width, p.Height);
            Rectangle r = new Rectangle(0, 0, p.Width, p.Height);

            p.DrawToBitmap(b, r);

            GC.KeepAlive(this);
            return b;
        }

        /// <summary>
        /// Ignores calls made while frame or plane are being changed and calls that repeat the
        /// current selection; otherwise it selects and re-fits the view model to the new item.
        /// </summary>
        public override void setSelection(GalleryItemReference iref)
        {
            if (!m_selectionJustChanged && iref != getSelection())
            {
                base.setSelection(iref);
                updateViewModelForSelection(getSelection());
            }
        }

        bool m_loupeToolActive = false;

        int m_thumbnailZoom;
        public int ThumbnailZoom
        {
            get
            {
                return m_thumbnailZoom;
            }
            set
            {
                m_thumbnailZoom = value;

                // Tooltips are off only when thumbnails are at least 100 wide and the styler shows
                // labels; in every other case they are on.
                if (value >= 100 && ItemStyler.ShowLabel)
                {
                    UseToolTip = false;
                }
                else
                {
                    UseToolTip = true;
                }

                Size s = new Size(m_thumbnailZoom, m_thumbnailZoom);
                ItemThumbnailer.ThumbnailSize = s;

                int w;
                int h;

                w = m_thumbnailZoom;
                // Tiles are 80% as tall as they are wide, with the cast truncating; a zoom of 150
                // gives 150x120 tiles.
                h = (int)(w * 0.8);
                Size size = new Size(w, h);

                ItemLayouter.TileSize = size;

                GC.KeepAlive(this);
            }
        }

        protected override void initializeSelection()
        {
            // The base selection is set up first, then the provider's own selection state.
            base.initializeSelection();

            m_itemProvider.initializeSelection();
            GC.KeepAlive(this);
        }

        protected override void onItemGroupsChanged(GalleryItemProvider sender)
        {
            // A new fit-to-width layouter is built on each group change, using 10 pixels of
            // vertical spacing and the same tile size rule as ThumbnailZoom.
            GalleryLayouter layouter = new FitToWidthGalleryItemLayouter(m_itemProvider.ItemGroups);

            Point pos = new Point(0, 10);
            layouter.Spacing = pos;

            int w;
            int h;

            w = m_thumbnailZoom;
            h = (int)(w * 0.8);
            Size size = new Size(w, h);

            layouter.TileSize = size;
            ItemLayouter = layouter;

            base.onItemGroupsChanged(sender);
        }

        protected override void doScrollTo(Point newPos)
        {
            base.doScrollTo(newPos);

            var vm = m_viewerContext?.getViewModel() as GalleryStackViewModel;

            if (vm != null)
            {
                // Offset of the selected thumbnail from the visible top-left; a selection at (200,
                // 500) with the view scrolled to (0, 300) gives (200, 200).
                int dy = m_selectionLayoutAreaOffset.Y - VisibleAreaTopLeft.Y;
                int dx = m_selectionLayoutAreaOffset.X - VisibleAreaTopLeft.X;

                var offset = new Point(dx, dy);

                vm.setSelectedThumbOffset(offset);
            }

            GC.KeepAlive(this);
        }

        protected override void updateGallery()
        {
            // After every gallery update the view model is re-fitted to the current selection.
            base.updateGallery();
            updateViewModelForSelection(getSelection());
        }

        /// <summary>
        /// Casts ItemProvider, throwing if it is not an ImageStackGalleryItemProvider;
        /// GalleryViewerFactory supplies that type.
        /// </summary>
        ImageStackGalleryItemProvider m_itemProvider => (ImageStackGalleryItemProvider)ItemProvider;

        protected override void onMouseWheel(object sender, MouseEventArgs e)
        {
            // While the loupe tool flag is set, the wheel does not reach the base gallery
            // handling.
            if (!m_loupeToolActive)
            {
                base.onMouseWheel(sender, e);
            }
        }

        /// <summary>
        /// Fits the stack view to the selected tile, returning early on a null selection, a
        /// non-gallery view model or a view model without a document.
        /// </summary>
        protected void updateViewModelForSelection(GalleryItemReference iref)
        {
            if (iref == null)
            {
                GC.KeepAlive(this);
                return;
            }

            GalleryStackViewModel vm = m_viewerContext?.getViewModel() as GalleryStackViewModel;

            if (vm == null)
            {
                GC.KeepAlive(this);
                return;
            }

            if (vm.getDocument() == null)
            {
                GC.KeepAlive(this);
                return;
            }

            double zoom;

            ImageStackGalleryItemGroup itemGroup = iref.ItemGroup as ImageStackGalleryItemGroup;

            if (itemGroup != null)
            {
                itemGroup.getSelection(iref);


                Rectangle visibleArea = VisibleArea;
                Point pos = ItemLayouter.getPosition(iref);
                Size itemSize = ItemLayouter.TileSize;
                Rectangle itemRect = new Rectangle(pos, itemSize);
                // Zoom is measured against the image bounds the styler draws inside the tile, not
                // the whole tile rectangle.
                Rectangle itemRect2 = ItemStyler.getItemImageBounds(getItem(iref), itemRect);
                Rectangle scopeBounds = vm.getScope().Bounds.Bounds2D;

                double fx, fy;
                fx = (double)itemRect2.Width / scopeBounds.Width;
                fy = (double)itemRect2.Height / scopeBounds.Height;
                // The smaller ratio keeps the whole scope inside the image bounds; a 160x100 image
                // over a 640x480 scope gives 0.25 and about 0.208, so 0.208 is used.
                if (fx < fy)
                {
                    zoom = fx;
                }
                else
                {
                    zoom = fy;
                }

                // Stored so that onViewPortChanged can restore this zoom whenever the view model's
                // zoom changes.
                m_tileZoom = zoom;
                vm.setZoomFactor(zoom);
                m_viewerContext.fireZoomChanged(m_tileZoom);

                Point offset = itemRect2.Location;
                m_selectionLayoutAreaOffset = offset;
                // Same offset rule as doScrollTo, measured against the visible area at the time of
                // the call.
                int dy = m_selectionLayoutAreaOffset.Y - visibleArea.Y;
                int dx = m_selectionLayoutAreaOffset.X - visibleArea.X;

                var o = new Point(dx, dy);
                vm.setSelectedThumbOffset(o);

                // The view bounds are set to their maximum, and the view offset is then reset to
                // (0, 0).
                Rectangle bounds = vm.getViewBoundsMax();
                vm.setViewBounds(bounds);

                StackViewModelCommands.SetViewOffset(m_viewerContext, 0, 0);
            }

            GC.KeepAlive(this);
        }

        protected override void onItemThumbnailUpdated(GalleryItem item)
        {
            base.onItemThumbnailUpdated(item);

            // Re-fits only when the updated thumbnail is the selected one, because its image
            // bounds feed the zoom calculation.
            if (item.Reference == getSelection())
            {
                updateViewModelForSelection(getSelection());
            }
        }

        protected void initializeSettingsBar()
        {
            // Builds the settings view model with labels on, thumbnail size taken from
            // ThumbnailZoom and three layout choices defaulting to Planes, subscribes to its
            // events, then builds the settings object that GetViewerSettings returns.
            m_galleryViewerSettingsViewModel = new GalleryViewerSettingsViewModel();

            // Always show labels
            m_galleryViewerSettingsViewModel.IsLabelChecked = true;

            // Register to events from the settings bar
            m_galleryViewerSettingsViewModel.LabelCheckedChanged += OnLabelCheckedChanged;
            m_galleryViewerSettingsViewModel.ShowInSelectedItemChanged += OnShowInSelectedItemChanged;
            m_galleryViewerSettingsViewModel.ThumbnailSizeChanged += OnThumbnailSizeChanged;
            m_galleryViewerSettingsViewModel.IsDraggingChanged += OnIsDraggingChanged;

            m_galleryViewerSettingsViewModel.ThumbnailSize = ThumbnailZoom;

            GalleryTypeObject itemsType = new GalleryTypeObject("Planes", ImageStackGalleryItemProviderType.Planes);
            m_galleryViewerSettingsViewModel.ShowInItems.Add(itemsType);
            GalleryTypeObject seriesType = new GalleryTypeObject("Time Points", ImageStackGalleryItemProviderType.Ticks);
            m_galleryViewerSettingsViewModel.ShowInItems.Add(seriesType);
            GalleryTypeObject seriesPlanType = new GalleryTypeObject("Time Points & Planes", ImageStackGalleryItemProviderType.TicksAndPlanes);
            m_galleryViewerSettingsViewModel.ShowInItems.Add(seriesPlanType);


            m_galleryViewerSettingsViewModel.ShowInSelectedItem = itemsType;

            m_galleryViewerSettings = calnera.shareui.controls.ViewerSettingsBuilder.GetGalleryViewerSettings(m_galleryViewerSettingsViewModel);

            GC.KeepAlive(this);
        }

        protected void OnLabelCheckedChanged(object sender, bool checked_)
        {
            var vm = sender as GalleryViewerSettingsViewModel;

            // Label changes take effect only with an ImageStackGalleryItemStyler; the tooltip rule
            // matches ThumbnailZoom's, and the panel image is rebuilt before repainting.
            var la = ItemStyler as ImageStackGalleryItemStyler;
            if (la != null)
            {
                la.ShowLabel = vm.IsLabelChecked;

                if (ThumbnailZoom >= 100 && la.ShowLabel)
                {
                    UseToolTip = false;
                }
                else
                {
                    UseToolTip = true;
                }

                refreshPanelImage();
                this.Refresh();
            }
        }

        protected void OnShowInSelectedItemChanged(object sender, GalleryTypeObject type)
        {
            var vm = sender as GalleryViewerSettingsViewModel;

            // The new type is read from the sender's selected item rather than the type argument,
            // and the selection is cleared before the provider type changes.
            var selectedItem = vm.ShowInSelectedItem;
            setSelection(null);

            // Update item provider
            m_itemProvider.Type = selectedItem.Type;
            GC.KeepAlive(this);
        }

        protected void OnThumbnailSizeChanged(object sender, int size)
        {
            ThumbnailZoom = size;
        }

        protected void OnIsDraggingChanged(object sender, bool dragging)
        {
            // Cache invalidation, panel rebuild and re-fit run only once dragging ends; while
            // dragging, this handler does nothing.
            if (!dragging)
            {
                invalidateCacheItems();
                refreshPanelImage();
                updateViewModelForSelection(getSelection());
            }
        }
    }
}
