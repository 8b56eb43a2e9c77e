using System.Linq;
using calnera.browser;

namespace calnera.visionui
{
    /// <summary>
    /// Makes a viewer show what a tool just made: after an object of a type is created, the
    /// viewer's object settings show objects and their primary filter lets that type through.
    /// </summary>
    public static class ObjectSettingsHelper
    {
        /// <summary>Switches the objects of the view on (the filters stay as they are).</summary>
        public static void UpdateObjectSettings(StackViewModel stackViewModel)
        {
            if (stackViewModel == null)
                return;
            ObjectViewSettings settings = stackViewModel.ObjectSettings;
            settings.ShowObjects = true;
            stackViewModel.ObjectSettings = settings;
        }

        /// <summary>
        /// Switches the objects of the view on and adds the object type to the primary filter
        /// when the filter names types and this one is not among them.
        /// </summary>
        public static void UpdateObjectSettings(this StackViewModel stackViewModel, int objectType)
        {
            if (stackViewModel == null)
                return;
            ObjectViewSettings settings = stackViewModel.ObjectSettings;
            settings.ShowObjects = true;
            if (settings.Primary != null && !settings.Primary.HasObjectType(objectType))
            {
                ObjectFilterSettings primary = settings.Primary.Copy();
                primary.ObjectTypes = primary.ObjectTypes.Concat(new[] { objectType }).ToArray();
                settings.Primary = primary;
            }
            stackViewModel.ObjectSettings = settings;
        }

        /// <summary>Shows the tracks of the view (all of them if they were hidden), or hides them.</summary>
        public static void UpdateTrackSettings(StackViewModel stackViewModel, bool showTracks)
        {
            if (stackViewModel == null)
                return;
            ObjectViewSettings settings = stackViewModel.ObjectSettings;
            if (showTracks)
            {
                settings.ShowObjects = true;
                if (settings.TrackObjectVisibility == ObjectVisibility.None)
                    settings.TrackObjectVisibility = ObjectVisibility.All;
            }
            else
            {
                settings.TrackObjectVisibility = ObjectVisibility.None;
            }
            stackViewModel.ObjectSettings = settings;
        }
    }
}
