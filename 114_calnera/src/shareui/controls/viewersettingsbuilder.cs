/*
 * Creates the settings panel for each viewer kind with the given view model as its DataContext, so
 * the panel's bindings read from and write to that model. Each call returns a new panel typed as
 * object.
 */
using System.Windows.Controls;

namespace calnera.shareui.controls
{
    public static class ViewerSettingsBuilder
    {
        public static object GetProjectionViewerSettings(ProjectionViewerSettingsViewModel model)
        {
            var settings = new ProjectionViewerSettings()
            {
                DataContext = model 
            };

            return settings;
        }

        public static object GetWellViewerSettings(WellViewerSettingsViewModel model)
        {
            var settings = new WellViewerSettings()
            {
                DataContext = model
            };

            return settings;
        }

        public static object GetGalleryViewerSettings(GalleryViewerSettingsViewModel model)
        {
            var settings = new GalleryViewerSettings()
            {
                DataContext = model
            };

            return settings;
        }
    }
}
