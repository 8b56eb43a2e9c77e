using System.Linq;

namespace calnera.visionui
{
    /// <summary>Keeps an object a tool just created in sight of the view it was made in.</summary>
    public static class ObjectSettingsHelper
    {
        /// <summary>
        /// The view shows objects, and its primary filter, where it names object types, takes the created
        /// object's type in; the changed settings are given back to the view (which publishes them).
        /// </summary>
        public static void UpdateObjectSettings(calnera.browser.StackViewModel viewModel, byte objectType)
        {
            if (viewModel == null)
                return;
            ObjectViewSettings settings = viewModel.ObjectSettings;
            settings.ShowObjects = true;
            ObjectFilterSettings primary = settings.Primary;
            if (primary?.ObjectTypes != null && primary.ObjectTypes.Length > 0 && !primary.ObjectTypes.Contains(objectType))
            {
                primary = primary.Copy();
                primary.ObjectTypes = primary.ObjectTypes.Concat(new int[] { objectType }).ToArray();
                settings.Primary = primary;
            }
            viewModel.ObjectSettings = settings;
        }
    }
}
