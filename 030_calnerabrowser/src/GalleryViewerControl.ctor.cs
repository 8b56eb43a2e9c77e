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
            : base(itemProvider, itemStyler, itemThumbnailer, createLayouter(itemProvider))
        {
            m_viewerContext = viewerContext;

            ThumbnailZoom = DefaultThumbnailZoom;
            try
            {
                initializeSettingsBar();
            }
            catch (System.TypeLoadException)
            {
                // The settings bar is a WPF view; where WPF cannot load (Mono) the gallery shows
                // without it.
            }

            SelectionChangedEvent += onSelectionChanged;
            SelectionDoubleClickedEvent += onSelectionDoubleClicked;
            m_viewerContext.ActiveStateChanged += onContextActiveStateChange;
            m_viewerContext.ViewPortChanged += onViewPortChanged;
            m_viewerContext.ToolChanged += onToolChanged;
        }

        // The layout of the groups, with the spacing and tile size of the starting thumbnail size
        // (tiles 80% as tall as wide), so the gallery the base constructor lays out has tiles.
        private static GalleryLayouter createLayouter(ImageStackGalleryItemProvider itemProvider)
        {
            GalleryLayouter layouter = new FitToWidthGalleryItemLayouter(itemProvider.ItemGroups);
            layouter.Spacing = new Point(0, 10);
            layouter.TileSize = new Size(DefaultThumbnailZoom, (int)(DefaultThumbnailZoom * 0.8));
            return layouter;
        }
    }
}
