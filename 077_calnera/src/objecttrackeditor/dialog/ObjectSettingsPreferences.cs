using calnera.visionui;

namespace calnera.objecttrackeditor.dialog
{
    /// <summary>
    /// The object view settings the editor uses when no viewer is attached.
    /// </summary>
    internal static class ObjectSettingsPreferences
    {
        /// <summary>
        /// The settings a new stack view starts with: objects shown, no filter.
        /// </summary>
        public static ObjectViewSettings GetDefault()
        {
            return new ObjectViewSettings { ShowObjects = true };
        }
    }
}
