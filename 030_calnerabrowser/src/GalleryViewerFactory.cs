/*
 * Describes the gallery viewer to the host with its id, icons and labels, and creates and destroys
 * its parts. Each viewer control gets its own image stack item provider, styler and thumbnailer,
 * paired with a GalleryStackViewModel.
 */
using BrowserControls;

namespace calnera.browser
{
    public class GalleryViewerFactory : ViewerFactory
    {
        public GalleryViewerFactory()
        {
            // Must stay equal to the viewer type id used by ShowGalleryViewAction to switch to
            // this viewer.
            Id = "galleryviewplugin.viewer.gallery";

            image = new MultiresolutionImage(
                GalleryViewResources.gallery_viewer_icon_16,
                GalleryViewResources.gallery_viewer_icon_32,
                GalleryViewResources.gallery_viewer_icon_64);
            Label = GalleryViewResources.gallery_viewer;
            ShortLabel = GalleryViewResources.gallery_viewer_short;
            // The sort key is the label prefixed with "010-"; for a label L it is "010-L".
            SortLabel = "010" + "-" + Label;
            ShowInViewToolbar = true;
        }

        public override ViewModel createViewModel(ViewModelEventHandler eventHandler)
        {
            return new GalleryStackViewModel(eventHandler);
        }

        /// <summary>
        /// Frees the gallery stack view model handed back by the host.
        /// </summary>
        public override void disposeViewModel(ViewModel viewModelToDispose)
        {
            (viewModelToDispose as GalleryStackViewModel).Free();
        }

        public override ViewerControl createViewerControl(ViewerContext viewerContext)
        {
            ImageStackGalleryItemProvider provider = new ImageStackGalleryItemProvider(viewerContext);

            ImageStackGalleryItemStyler styler = new ImageStackGalleryItemStyler();
            // The styler is built with reflection turned off before the control receives it.
            styler.UseReflection = false;

            ImageStackGalleryItemThumbnailer thumbnailer = new ImageStackGalleryItemThumbnailer();

            return new GalleryViewerControl(provider, thumbnailer, styler, viewerContext);
        }

        /// <summary>
        /// Calls dispose() first, unhooking the viewer context handlers, and then Dispose, which
        /// releases the help provider and the base control; other control types are ignored.
        /// </summary>
        public override void disposeViewerControl(ViewerControl viewerControl)
        {
            GalleryViewerControl control = viewerControl as GalleryViewerControl;
            if (control != null)
            {
                control.dispose();
                control.Dispose();
            }
        }
    }
}
