using System;
using System.Windows.Forms;

namespace calnera.browser.gallery
{
    /// <summary>
    /// A change of items: one item (ItemReference), every item of a group (ItemGroup), or every
    /// item of the provider (neither given). All is true unless a single item changed.
    /// </summary>
    public class ItemChangedEventArgs : EventArgs
    {
        public ItemChangedEventArgs()
        {
            All = true;
        }

        public ItemChangedEventArgs(GalleryItemReference iref)
        {
            ItemReference = iref;
        }

        public ItemChangedEventArgs(GalleryItemGroup group)
        {
            ItemGroup = group;
            All = true;
        }

        public bool All { get; }

        public GalleryItemGroup ItemGroup { get; }

        public GalleryItemReference ItemReference { get; }
    }

    /// <summary>The item count of a group changed; the group is null when the provider's groups
    /// changed as a whole.</summary>
    public class ItemCountChangedEventArgs : EventArgs
    {
        public ItemCountChangedEventArgs(GalleryItemGroup group)
        {
            ItemGroup = group;
        }

        public GalleryItemGroup ItemGroup { get; }
    }

    /// <summary>A layouter whose layout can be scaled; it tells when its scale changes.</summary>
    public interface ScalableLayouter
    {
        delegate void LayoutScaleChangedEventHandler(ScalableLayouter sender, LayoutScaleChangedEventArgs e);

        event LayoutScaleChangedEventHandler LayoutScaleChangedEvent;
    }

    /// <summary>Names the items worth fetching ahead of the user: around a selected item or
    /// around the visible part of the layout.</summary>
    public interface GalleryCachingStrategy
    {
        System.Collections.Generic.IEnumerable<GalleryItemReference> getItemsToPrefetchAround(GalleryItemReference selectedItem);

        System.Collections.Generic.IEnumerable<GalleryItemReference> getItemsToPrefetchAround(VisibleGalleryItemCollection visibleItems);
    }

    /// <summary>Dragging scrolls the gallery always, or only while Control is held.</summary>
    public enum DragToScrollMode
    {
        Enabled,
        Auto
    }

    /// <summary>What a handler may do with the gallery it serves.</summary>
    public interface GalleryInteractionProvider
    {
        void makeVisible(GalleryItemReference iref);

        System.Collections.Generic.List<GalleryItemReference> getSelections();

        GalleryItemReference getSelection();

        void addSelection(GalleryItemReference selectedItem);

        void setSelection(GalleryItemReference item, bool makevisible);
    }

    /// <summary>
    /// Gets the gallery's mouse and key input first; a handler that returns true has handled it
    /// and the gallery does not.
    /// </summary>
    public interface GalleryInteractionHandler
    {
        bool handleDoubleClick(GalleryInteractionProvider sender, GalleryItemReference item);

        bool handleClick(GalleryInteractionProvider sender, GalleryItemReference item, MouseButtons button);

        bool handleHover(GalleryInteractionProvider sender, GalleryItemReference item);

        bool handleWheel(GalleryInteractionProvider sender, System.Drawing.Point position, int delta);

        bool handleDrag(GalleryInteractionProvider sender, GalleryItemReference item, System.Drawing.Point position);

        bool handleDragFinished(GalleryInteractionProvider sender, GalleryItemReference item, System.Drawing.Point position);

        bool handleKeyDown(GalleryInteractionProvider sender, int keyValue);

        bool handleSelection(GalleryInteractionProvider sender, GalleryItemReference itemToSelect, bool add);
    }
}
