// The images, cursors and texts of calnera.objecttrackeditor, looked up by name in the assembly's
// embedded resources "calnera.objecttrackeditor.Properties.Resources" (Resources.resx).
namespace calnera.objecttrackeditor.Properties
{
    internal static class Resources
    {
        private static System.Resources.ResourceManager s_resourceManager;

        internal static System.Resources.ResourceManager ResourceManager =>
            s_resourceManager ??= new System.Resources.ResourceManager("calnera.objecttrackeditor.Properties.Resources", typeof(Resources).Assembly);

        private static object GetObject(string name) => ResourceManager.GetObject(name);

        internal static System.Drawing.Bitmap FlatList_16x => (System.Drawing.Bitmap)GetObject(nameof(FlatList_16x));
        internal static System.Drawing.Bitmap GotoRow_16x => (System.Drawing.Bitmap)GetObject(nameof(GotoRow_16x));
        internal static System.Drawing.Bitmap Intersect_16x => (System.Drawing.Bitmap)GetObject(nameof(Intersect_16x));
        internal static System.Drawing.Bitmap Search_16xMD => (System.Drawing.Bitmap)GetObject(nameof(Search_16xMD));
        internal static System.Drawing.Bitmap SplitScreenHorizontal_16x => (System.Drawing.Bitmap)GetObject(nameof(SplitScreenHorizontal_16x));
        internal static System.Drawing.Bitmap Union_16x => (System.Drawing.Bitmap)GetObject(nameof(Union_16x));
        internal static System.Drawing.Bitmap clear_filter_icon_16 => (System.Drawing.Bitmap)GetObject(nameof(clear_filter_icon_16));
        internal static System.Drawing.Bitmap connect_button_icon_16 => (System.Drawing.Bitmap)GetObject(nameof(connect_button_icon_16));
        internal static byte[] cross_cursor => (byte[])GetObject(nameof(cross_cursor));
        internal static System.Drawing.Bitmap free_spots_icon_16 => (System.Drawing.Bitmap)GetObject(nameof(free_spots_icon_16));
        internal static System.Drawing.Bitmap free_track_icon_16 => (System.Drawing.Bitmap)GetObject(nameof(free_track_icon_16));
        internal static System.Drawing.Bitmap lineage_track_icon_16 => (System.Drawing.Bitmap)GetObject(nameof(lineage_track_icon_16));
        internal static System.Drawing.Bitmap linear_track_icon_16 => (System.Drawing.Bitmap)GetObject(nameof(linear_track_icon_16));
        internal static System.Drawing.Bitmap magic_wand_icon_16 => (System.Drawing.Bitmap)GetObject(nameof(magic_wand_icon_16));
        internal static System.Drawing.Bitmap move_button_icon_16 => (System.Drawing.Bitmap)GetObject(nameof(move_button_icon_16));
        internal static System.Drawing.Bitmap new_track_icon_16 => (System.Drawing.Bitmap)GetObject(nameof(new_track_icon_16));
        internal static System.Drawing.Bitmap next_icon_16 => (System.Drawing.Bitmap)GetObject(nameof(next_icon_16));
        internal static System.Drawing.Bitmap previous_icon_16 => (System.Drawing.Bitmap)GetObject(nameof(previous_icon_16));
        internal static System.Drawing.Bitmap select_object_icon_16 => (System.Drawing.Bitmap)GetObject(nameof(select_object_icon_16));
        internal static byte[] select_tool_cursor => (byte[])GetObject(nameof(select_tool_cursor));
        internal static System.Drawing.Bitmap split_and_connect_button_icon_16 => (System.Drawing.Bitmap)GetObject(nameof(split_and_connect_button_icon_16));
        internal static System.Drawing.Bitmap spot_marker_16 => (System.Drawing.Bitmap)GetObject(nameof(spot_marker_16));
        internal static System.Drawing.Bitmap spot_sphere_16 => (System.Drawing.Bitmap)GetObject(nameof(spot_sphere_16));
        internal static System.Drawing.Bitmap track_tool_icon_16 => (System.Drawing.Bitmap)GetObject(nameof(track_tool_icon_16));
        internal static System.Drawing.Bitmap track_tool_icon_24 => (System.Drawing.Bitmap)GetObject(nameof(track_tool_icon_24));
        internal static System.Drawing.Bitmap track_tool_icon_32 => (System.Drawing.Bitmap)GetObject(nameof(track_tool_icon_32));
        internal static System.Drawing.Bitmap track_tool_icon_48 => (System.Drawing.Bitmap)GetObject(nameof(track_tool_icon_48));
        internal static byte[] cursorConnect => (byte[])GetObject(nameof(cursorConnect));
        internal static byte[] cursorDefault => (byte[])GetObject(nameof(cursorDefault));
        internal static byte[] cursorInvalid => (byte[])GetObject(nameof(cursorInvalid));
        internal static byte[] cursorMove => (byte[])GetObject(nameof(cursorMove));
        internal static byte[] cursorSplit => (byte[])GetObject(nameof(cursorSplit));
        internal static byte[] cursorSplitAndConnect => (byte[])GetObject(nameof(cursorSplitAndConnect));
        internal static System.Drawing.Bitmap remove_and_split_button_icon_16 => (System.Drawing.Bitmap)GetObject(nameof(remove_and_split_button_icon_16));
        internal static System.Drawing.Bitmap remove_button_icon_16 => (System.Drawing.Bitmap)GetObject(nameof(remove_button_icon_16));
        internal static System.Drawing.Bitmap split_after_button_icon_16 => (System.Drawing.Bitmap)GetObject(nameof(split_after_button_icon_16));
        internal static System.Drawing.Bitmap split_before_button_icon_16 => (System.Drawing.Bitmap)GetObject(nameof(split_before_button_icon_16));
        internal static System.Drawing.Bitmap split_button_icon_16 => (System.Drawing.Bitmap)GetObject(nameof(split_button_icon_16));
        internal static System.Drawing.Bitmap trackeditor_icon_16 => (System.Drawing.Bitmap)GetObject(nameof(trackeditor_icon_16));
        internal static System.Drawing.Bitmap trackeditor_icon_24 => (System.Drawing.Bitmap)GetObject(nameof(trackeditor_icon_24));
        internal static System.Drawing.Bitmap trackeditor_icon_32 => (System.Drawing.Bitmap)GetObject(nameof(trackeditor_icon_32));
        internal static System.Drawing.Bitmap trackeditor_icon_48 => (System.Drawing.Bitmap)GetObject(nameof(trackeditor_icon_48));
        internal static byte[] trackeditor_icon_svg => (byte[])GetObject(nameof(trackeditor_icon_svg));
        internal static string JobName_ChangeCenterType => (string)GetObject(nameof(JobName_ChangeCenterType));
        internal static string JobName_UnifyCenterType => (string)GetObject(nameof(JobName_UnifyCenterType));
    }
}
