using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace calnera.browser.gallery
{
    // The panel image (backing store), the refresh helpers and the mouse click/move/wheel handlers
    // of GalleryControl: the part the converted code calls but does not contain.
    public partial class GalleryControl
    {
        // Runs UI work on the thread of the program's main window (this library cannot reach
        // calnera.BrowserUI, whose assembly references this one).
        private static class BrowserUI
        {
            private static Control UIControl
            {
                get
                {
                    FormCollection forms = Application.OpenForms;
                    Control control = forms.Count > 0 ? forms[0] : null;
                    return control != null && !control.IsDisposed && control.IsHandleCreated ? control : null;
                }
            }

            public static void RunUI(Action action)
            {
                Control control = UIControl;
                if (control != null && control.InvokeRequired)
                    control.Invoke(action);
                else
                    action();
            }

            public static void RunUI<T>(Action<T> action, T arg)
            {
                RunUI(() => action(arg));
            }
        }

        // (Re)creates the backing image for the current chunk of visible items and paints it.
        protected void preparePanelImage()
        {
            Rectangle chunk = getLayoutArea();
            Size size = new Size(Math.Max(chunk.Width, m_panel.Width), Math.Max(chunk.Height, m_panel.Height));
            if (size.Width <= 0 || size.Height <= 0)
                return;

            lock (m_panelImageLockObject)
            {
                if (m_panelImage == null || m_panelImage.Size != size)
                {
                    Image old = m_panelImage;
                    m_panelImage = new Bitmap(size.Width, size.Height);
                    if (old != null)
                        old.Dispose();
                }
            }
            refreshPanelImage();
        }

        // Repaints the whole backing image.
        protected void refreshPanelImage()
        {
            if (m_suspendLayout)
            {
                m_refreshPanelImagePostponed = true;
                return;
            }
            m_refreshPanelImagePostponed = false;
            refreshPanelImage(getLayoutArea());
        }

        // Repaints the items within the region (layout coordinates) into the backing image and
        // returns the repainted area in coordinates of the backing image (empty if nothing drawn).
        protected Rectangle refreshPanelImage(Rectangle region)
        {
            VisibleGalleryItemCollection visibleItems = m_visibleItems;
            if (region.IsEmpty || visibleItems == null || m_itemStyler == null || m_itemLayouter == null)
                return Rectangle.Empty;

            Point origin = visibleItems.getLayoutArea().Location;
            Rectangle imageRegion = region;
            imageRegion.Offset(-origin.X, -origin.Y);

            lock (m_panelImageLockObject)
            {
                if (m_panelImage == null)
                    return Rectangle.Empty;
                imageRegion.Intersect(new Rectangle(Point.Empty, m_panelImage.Size));
                if (imageRegion.IsEmpty)
                    return Rectangle.Empty;

                using (Graphics g = Graphics.FromImage(m_panelImage))
                {
                    g.SetClip(imageRegion);
                    if (m_backgroundBrush != null)
                        g.FillRectangle(m_backgroundBrush, imageRegion);
                    else
                        g.Clear(m_itemStyler.BackgroundColor);

                    bool hasFocus = m_panel.hasFocus();
                    GalleryItemGroup previousGroup = null;
                    List<GalleryItemReference> items;
                    lock (m_visibleItemsLockObject)
                        items = new List<GalleryItemReference>(visibleItems);
                    foreach (GalleryItemReference iref in items)
                    {
                        if (iref == null || !iref.ItemGroup.Visible)
                            continue;
                        Rectangle bounds = m_itemLayouter.getItemBounds(iref);
                        bounds.Offset(-origin.X, -origin.Y);

                        // a line between the items of two groups
                        if (m_DrawGroupSeparators && previousGroup != null && iref.ItemGroup != previousGroup)
                        {
                            using (Pen pen = new Pen(m_itemStyler.ForegroundColor))
                                g.DrawLine(pen, bounds.Left - 1, bounds.Top, bounds.Left - 1, bounds.Bottom);
                        }
                        previousGroup = iref.ItemGroup;

                        if (!bounds.IntersectsWith(imageRegion))
                            continue;
                        GalleryItem item = getItem(iref);
                        if (item != null)
                            m_itemStyler.paintItem(item, isSelected(iref), hasFocus, g, bounds);
                    }
                }
            }
            GC.KeepAlive(this);
            return imageRegion;
        }

        // Repaints the whole panel from the backing image, from any thread.
        protected void safeRefresh()
        {
            if (m_suspendLayout || m_isDisposed)
                return;
            try
            {
                BrowserUI.RunUI(() =>
                {
                    if (!IsDisposed)
                    {
                        m_panel.Invalidate(true);
                        m_panel.Update();
                    }
                });
            }
            catch (InvalidOperationException)
            {
            }
        }

        // left click: select the item (with Ctrl added to the selection when multi-selection is on)
        protected virtual void onMouseClick(Object sender, MouseEventArgs e)
        {
            m_lastMouseClickLocation = e.Location;
            if (m_recentlyDraggedToScroll)
            {
                m_recentlyDraggedToScroll = false;
                return;
            }
            if (m_visibleItems == null)
                return;

            GalleryItemReference item = getItemAt(e.Location, true);
            if (m_interactionHandler != null && m_interactionHandler.handleClick(this, item, e.Button))
                return;
            if (e.Button != MouseButtons.Left || item == null)
                return;

            bool add = m_useMultiSelect && (Control.ModifierKeys & Keys.Control) == Keys.Control;
            if (m_interactionHandler != null && m_interactionHandler.handleSelection(this, item, add))
                return;
            if (add)
                addSelection(item);
            else
                setSelection(item, true);
        }

        // dragging scrolls the view (drag-to-scroll) or drags the item through the interaction
        // handler; otherwise the item below the mouse gets its tool tip
        protected virtual void onMouseMove(Object sender, MouseEventArgs e)
        {
            if (m_mouseDown && e.Button == MouseButtons.Left)
            {
                if (m_useDragToScroll || m_lastMouseDownItem == null)
                {
                    if (m_useDragToScroll)
                    {
                        m_panel.Cursor = m_dragInProgressCursor;
                        Point newTopLeft = new Point(m_lastMouseDownPosition.X - e.X, m_lastMouseDownPosition.Y - e.Y);
                        if (newTopLeft != VisibleAreaTopLeft)
                        {
                            m_recentlyDraggedToScroll = true;
                            VisibleAreaTopLeft = newTopLeft;
                        }
                    }
                }
                else if (m_interactionHandler != null)
                {
                    if (m_mouseDragStartLocation == null)
                        m_mouseDragStartLocation = m_lastMouseDownLocation;
                    m_lastDraggedItem = m_lastMouseDownItem;
                    Point itemLocation = new Point(e.X + m_lastMouseDownItemDeltaLocation.X, e.Y + m_lastMouseDownItemDeltaLocation.Y);
                    m_interactionHandler.handleDrag(this, m_lastDraggedItem, itemLocation);
                }
                return;
            }

            m_mouseDragStartLocation = null;
            GalleryItemReference item = getItemAt(e.Location);
            if (item != m_lastItemMouseBelowMouse)
            {
                m_lastItemMouseBelowMouse = item;
                if (m_useToolTip)
                {
                    GalleryItem galleryItem = item != null ? getItem(item) : null;
                    if (galleryItem != null)
                        showToolTip(item, galleryItem.ToolTip ?? galleryItem.Label);
                    else
                        hideToolTip();
                }
            }
        }

        // the wheel scrolls the view by one tile per notch unless the interaction handler takes it
        protected virtual void onMouseWheel(Object sender, MouseEventArgs e)
        {
            m_mouseWheelStartLocation = e.Location;
            if (m_interactionHandler != null && m_interactionHandler.handleWheel(this, e.Location, e.Delta))
                return;
            if (m_itemLayouter == null || m_visibleItems == null)
                return;

            int step = m_itemLayouter.TileSize.Height + m_itemLayouter.Spacing.Y;
            Point topLeft = VisibleAreaTopLeft;
            VisibleAreaTopLeft = new Point(topLeft.X, topLeft.Y - e.Delta / 120 * step);
        }
    }

    // The two drag cursors the gallery loads by their resource number (103 drag, 104 dragging).
    internal static class CursorLoader
    {
        public static Cursor LoadCursor(object module, int id)
        {
            return id == 104 ? Cursors.SizeAll : Cursors.Hand;
        }
    }
}
