using System.Drawing;
using calnera.browser.gallery;

namespace calnera.browser
{
    // The construction of the gallery viewer: its parts, the settings bar and the events it follows.
    public partial class GalleryViewerControl
    {
        /// <summary>Thumbnail edge length a new gallery starts with.</summary>
        private const int DefaultThumbnailZoom = 120;

        public GalleryViewerControl(ImageStackGalleryItemProvider itemProvider, ImageStackGalleryItemThumbnailer itemThumbnailer,
            ImageStackGalleryItemStyler itemStyler, ViewerContext viewerContext)
            : base(itemProvider, itemStyler, itemThumbnailer, new FitToWidthGalleryItemLayouter(itemProvider.ItemGroups))
        {
            m_itemProvider = itemProvider;
            m_viewerContext = viewerContext;

            ItemLayouter.Spacing = new Point(0, 10);
            ThumbnailZoom = DefaultThumbnailZoom;
            initializeSettingsBar();

            SelectionChangedEvent += onSelectionChanged;
            SelectionDoubleClickedEvent += onSelectionDoubleClicked;
            m_viewerContext.ActiveStateChanged += onContextActiveStateChange;
            m_viewerContext.ViewPortChanged += onViewPortChanged;
            m_viewerContext.ToolChanged += onToolChanged;
        }
    }
}
