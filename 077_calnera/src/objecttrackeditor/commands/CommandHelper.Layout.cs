using calnera.objectstore;

namespace calnera.objecttrackeditor.commands
{
    static partial class CommandHelper
    {
        /// <summary>
        /// Writes an edited layout back under its track's id (the layout row is replaced).
        /// </summary>
        public static void UpdateTrackLayout(IObjectStoreCommands commands, TrackLayout trackLayout)
        {
            commands.UpdateTrackLayout(trackLayout);
        }
    }
}
