// The images, cursors and texts of calnera.objectstoreui, looked up by name in the assembly's
// embedded resources "calnera.objectstoreui.Resources" (Resources.resx).
namespace calnera.objectstoreui
{
    internal static class Resources
    {
        private static System.Resources.ResourceManager s_resourceManager;

        internal static System.Resources.ResourceManager ResourceManager =>
            s_resourceManager ??= new System.Resources.ResourceManager("calnera.objectstoreui.Resources", typeof(Resources).Assembly);

        private static object GetObject(string name) => ResourceManager.GetObject(name);

        internal static byte[] AI_mode_cursor => (byte[])GetObject(nameof(AI_mode_cursor));
        internal static System.Drawing.Bitmap AI_mode_icon_16 => (System.Drawing.Bitmap)GetObject(nameof(AI_mode_icon_16));
        internal static System.Drawing.Bitmap AutoSum_16xMD => (System.Drawing.Bitmap)GetObject(nameof(AutoSum_16xMD));
        internal static System.Drawing.Bitmap CheckBox_16x => (System.Drawing.Bitmap)GetObject(nameof(CheckBox_16x));
        internal static System.Drawing.Bitmap CheckboxUncheck_16x => (System.Drawing.Bitmap)GetObject(nameof(CheckboxUncheck_16x));
        internal static System.Drawing.Bitmap ColumnDetail_16x => (System.Drawing.Bitmap)GetObject(nameof(ColumnDetail_16x));
        internal static System.Drawing.Bitmap FlatList_16x => (System.Drawing.Bitmap)GetObject(nameof(FlatList_16x));
        internal static System.Drawing.Bitmap GotoRow_16x => (System.Drawing.Bitmap)GetObject(nameof(GotoRow_16x));
        internal static System.Drawing.Bitmap MasterDetails_16x => (System.Drawing.Bitmap)GetObject(nameof(MasterDetails_16x));
        internal static System.Drawing.Bitmap OfficeExcel2013Logo_16x => (System.Drawing.Bitmap)GetObject(nameof(OfficeExcel2013Logo_16x));
        internal static System.Drawing.Bitmap ComputedColumn_16x => (System.Drawing.Bitmap)GetObject(nameof(ComputedColumn_16x));
        internal static System.Drawing.Bitmap EditCommandColumn_16x => (System.Drawing.Bitmap)GetObject(nameof(EditCommandColumn_16x));
        internal static System.Drawing.Bitmap Rename_16x => (System.Drawing.Bitmap)GetObject(nameof(Rename_16x));
        internal static System.Drawing.Bitmap Search_16xMD => (System.Drawing.Bitmap)GetObject(nameof(Search_16xMD));
        internal static System.Drawing.Bitmap SplitScreenHorizontal_16x => (System.Drawing.Bitmap)GetObject(nameof(SplitScreenHorizontal_16x));
        internal static System.Drawing.Bitmap add_object_tool_icon_24 => (System.Drawing.Bitmap)GetObject(nameof(add_object_tool_icon_24));
        internal static System.Drawing.Bitmap add_object_tool_icon_32 => (System.Drawing.Bitmap)GetObject(nameof(add_object_tool_icon_32));
        internal static System.Drawing.Bitmap add_object_tool_icon_48 => (System.Drawing.Bitmap)GetObject(nameof(add_object_tool_icon_48));
        internal static System.Drawing.Bitmap bar_chart_icon_16 => (System.Drawing.Bitmap)GetObject(nameof(bar_chart_icon_16));
        internal static System.Drawing.Bitmap brush_tool_icon_16 => (System.Drawing.Bitmap)GetObject(nameof(brush_tool_icon_16));
        internal static System.Drawing.Bitmap column_chart_icon_16 => (System.Drawing.Bitmap)GetObject(nameof(column_chart_icon_16));
        internal static byte[] cross_cursor => (byte[])GetObject(nameof(cross_cursor));
        internal static System.Drawing.Bitmap draw_object_tool_icon_16 => (System.Drawing.Bitmap)GetObject(nameof(draw_object_tool_icon_16));
        internal static System.Drawing.Bitmap draw_object_tool_icon_24 => (System.Drawing.Bitmap)GetObject(nameof(draw_object_tool_icon_24));
        internal static System.Drawing.Bitmap draw_object_tool_icon_32 => (System.Drawing.Bitmap)GetObject(nameof(draw_object_tool_icon_32));
        internal static System.Drawing.Bitmap draw_object_tool_icon_48 => (System.Drawing.Bitmap)GetObject(nameof(draw_object_tool_icon_48));
        internal static byte[] draw_object_tool_icon_svg => (byte[])GetObject(nameof(draw_object_tool_icon_svg));
        internal static byte[] draw_tool_cursor => (byte[])GetObject(nameof(draw_tool_cursor));
        internal static System.Drawing.Bitmap ellipse_annotation => (System.Drawing.Bitmap)GetObject(nameof(ellipse_annotation));
        internal static System.Drawing.Bitmap eraser_tool_icon_16 => (System.Drawing.Bitmap)GetObject(nameof(eraser_tool_icon_16));
        internal static System.Drawing.Bitmap grid_group_16 => (System.Drawing.Bitmap)GetObject(nameof(grid_group_16));
        internal static System.Drawing.Bitmap grid_line3d_16 => (System.Drawing.Bitmap)GetObject(nameof(grid_line3d_16));
        internal static System.Drawing.Bitmap grid_marker_16 => (System.Drawing.Bitmap)GetObject(nameof(grid_marker_16));
        internal static System.Drawing.Bitmap grid_region_16 => (System.Drawing.Bitmap)GetObject(nameof(grid_region_16));
        internal static System.Drawing.Bitmap grid_segment_16 => (System.Drawing.Bitmap)GetObject(nameof(grid_segment_16));
        internal static System.Drawing.Bitmap grid_surface_16 => (System.Drawing.Bitmap)GetObject(nameof(grid_surface_16));
        internal static System.Drawing.Bitmap grid_trace_16 => (System.Drawing.Bitmap)GetObject(nameof(grid_trace_16));
        internal static System.Drawing.Bitmap grid_track_16 => (System.Drawing.Bitmap)GetObject(nameof(grid_track_16));
        internal static System.Drawing.Bitmap line_plot_icon_16 => (System.Drawing.Bitmap)GetObject(nameof(line_plot_icon_16));
        internal static string magicwand_isUseHoles_tooltip => (string)GetObject(nameof(magicwand_isUseHoles_tooltip));
        internal static string magicwand_tolerance_tooltip => (string)GetObject(nameof(magicwand_tolerance_tooltip));
        internal static byte[] marker_tool_cursor => (byte[])GetObject(nameof(marker_tool_cursor));
        internal static byte[] magic_tool_cursor => (byte[])GetObject(nameof(magic_tool_cursor));
        internal static byte[] magic_tool_icon_svg => (byte[])GetObject(nameof(magic_tool_icon_svg));
        internal static System.Drawing.Bitmap magic_tool_icon_16 => (System.Drawing.Bitmap)GetObject(nameof(magic_tool_icon_16));
        internal static System.Drawing.Bitmap magic_tool_icon_24 => (System.Drawing.Bitmap)GetObject(nameof(magic_tool_icon_24));
        internal static System.Drawing.Bitmap magic_tool_icon_32 => (System.Drawing.Bitmap)GetObject(nameof(magic_tool_icon_32));
        internal static System.Drawing.Bitmap magic_tool_icon_48 => (System.Drawing.Bitmap)GetObject(nameof(magic_tool_icon_48));
        internal static System.Drawing.Bitmap measure_distance => (System.Drawing.Bitmap)GetObject(nameof(measure_distance));
        internal static System.Drawing.Bitmap measure_polygone => (System.Drawing.Bitmap)GetObject(nameof(measure_polygone));
        internal static System.Drawing.Bitmap measure_rectangle => (System.Drawing.Bitmap)GetObject(nameof(measure_rectangle));
        internal static byte[] measure_tool_cursor => (byte[])GetObject(nameof(measure_tool_cursor));
        internal static System.Drawing.Bitmap measure_tool_icon_16 => (System.Drawing.Bitmap)GetObject(nameof(measure_tool_icon_16));
        internal static System.Drawing.Bitmap measure_tool_icon_24 => (System.Drawing.Bitmap)GetObject(nameof(measure_tool_icon_24));
        internal static System.Drawing.Bitmap measure_tool_icon_32 => (System.Drawing.Bitmap)GetObject(nameof(measure_tool_icon_32));
        internal static System.Drawing.Bitmap measure_tool_icon_48 => (System.Drawing.Bitmap)GetObject(nameof(measure_tool_icon_48));
        internal static byte[] measure_tool_icon_svg => (byte[])GetObject(nameof(measure_tool_icon_svg));
        internal static System.Drawing.Bitmap move_object_tool_icon_16 => (System.Drawing.Bitmap)GetObject(nameof(move_object_tool_icon_16));
        internal static System.Drawing.Bitmap move_object_tool_icon_24 => (System.Drawing.Bitmap)GetObject(nameof(move_object_tool_icon_24));
        internal static System.Drawing.Bitmap move_object_tool_icon_32 => (System.Drawing.Bitmap)GetObject(nameof(move_object_tool_icon_32));
        internal static System.Drawing.Bitmap move_object_tool_icon_48 => (System.Drawing.Bitmap)GetObject(nameof(move_object_tool_icon_48));
        internal static byte[] move_object_tool_icon_svg => (byte[])GetObject(nameof(move_object_tool_icon_svg));
        internal static byte[] move_tool_cursor => (byte[])GetObject(nameof(move_tool_cursor));
        internal static System.Drawing.Bitmap objects_icon_16 => (System.Drawing.Bitmap)GetObject(nameof(objects_icon_16));
        internal static System.Drawing.Bitmap objects_icon_24 => (System.Drawing.Bitmap)GetObject(nameof(objects_icon_24));
        internal static System.Drawing.Bitmap objects_icon_32 => (System.Drawing.Bitmap)GetObject(nameof(objects_icon_32));
        internal static System.Drawing.Bitmap objects_icon_48 => (System.Drawing.Bitmap)GetObject(nameof(objects_icon_48));
        internal static byte[] objects_icon_svg => (byte[])GetObject(nameof(objects_icon_svg));
        internal static System.Drawing.Bitmap objects_settings_icon_16 => (System.Drawing.Bitmap)GetObject(nameof(objects_settings_icon_16));
        internal static System.Drawing.Bitmap objects_settings_icon_24 => (System.Drawing.Bitmap)GetObject(nameof(objects_settings_icon_24));
        internal static System.Drawing.Bitmap objects_settings_icon_32 => (System.Drawing.Bitmap)GetObject(nameof(objects_settings_icon_32));
        internal static System.Drawing.Bitmap objects_settings_icon_48 => (System.Drawing.Bitmap)GetObject(nameof(objects_settings_icon_48));
        internal static System.Drawing.Bitmap polyline_annotation => (System.Drawing.Bitmap)GetObject(nameof(polyline_annotation));
        internal static System.Drawing.Bitmap scatterplot_icon_16 => (System.Drawing.Bitmap)GetObject(nameof(scatterplot_icon_16));
        internal static System.Drawing.Bitmap screenshot_icon_16 => (System.Drawing.Bitmap)GetObject(nameof(screenshot_icon_16));
        internal static System.Drawing.Bitmap select_object_icon_16 => (System.Drawing.Bitmap)GetObject(nameof(select_object_icon_16));
        internal static System.Drawing.Bitmap shape_list_icon_16 => (System.Drawing.Bitmap)GetObject(nameof(shape_list_icon_16));
        internal static byte[] sphere_tool_cursor => (byte[])GetObject(nameof(sphere_tool_cursor));
        internal static System.Drawing.Bitmap zoom_16 => (System.Drawing.Bitmap)GetObject(nameof(zoom_16));
        internal static System.Drawing.Bitmap zoom_reset_16 => (System.Drawing.Bitmap)GetObject(nameof(zoom_reset_16));
        internal static System.Drawing.Bitmap add_object_tool_icon_16 => (System.Drawing.Bitmap)GetObject(nameof(add_object_tool_icon_16));
        internal static System.Drawing.Bitmap drill_down_down_16x => (System.Drawing.Bitmap)GetObject(nameof(drill_down_down_16x));
        internal static System.Drawing.Bitmap drill_down_top_16x => (System.Drawing.Bitmap)GetObject(nameof(drill_down_top_16x));
        internal static System.Drawing.Bitmap drill_down_up_16x => (System.Drawing.Bitmap)GetObject(nameof(drill_down_up_16x));
        internal static System.Drawing.Bitmap marker_tool_icon_16 => (System.Drawing.Bitmap)GetObject(nameof(marker_tool_icon_16));
        internal static System.Drawing.Bitmap measure_object_tool_icon_16 => (System.Drawing.Bitmap)GetObject(nameof(measure_object_tool_icon_16));
        internal static System.Drawing.Bitmap region_tool_icon_16 => (System.Drawing.Bitmap)GetObject(nameof(region_tool_icon_16));
        internal static System.Drawing.Bitmap sphere_tool_icon_16 => (System.Drawing.Bitmap)GetObject(nameof(sphere_tool_icon_16));
    }
}
