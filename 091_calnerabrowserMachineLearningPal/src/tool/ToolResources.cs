// The images and cursor of the machine-learning draw tool, looked up by name in the assembly's
// embedded resources "calnera.browser.MachineLearningPalette.drawTool.ToolResources" (ToolResources.resx).
namespace calnera.browser.MachineLearningPalette.drawTool
{
    internal static class ToolResources
    {
        private static System.Resources.ResourceManager s_resourceManager;

        internal static System.Resources.ResourceManager ResourceManager =>
            s_resourceManager ??= new System.Resources.ResourceManager("calnera.browser.MachineLearningPalette.drawTool.ToolResources", typeof(ToolResources).Assembly);

        private static object GetObject(string name) => ResourceManager.GetObject(name);

        internal static byte[] draw_object_tool_icon_svg => (byte[])GetObject(nameof(draw_object_tool_icon_svg));
        internal static System.Drawing.Bitmap draw_object_tool_icon_16 => (System.Drawing.Bitmap)GetObject(nameof(draw_object_tool_icon_16));
        internal static System.Drawing.Bitmap draw_object_tool_icon_24 => (System.Drawing.Bitmap)GetObject(nameof(draw_object_tool_icon_24));
        internal static System.Drawing.Bitmap draw_object_tool_icon_32 => (System.Drawing.Bitmap)GetObject(nameof(draw_object_tool_icon_32));
        internal static System.Drawing.Bitmap draw_object_tool_icon_48 => (System.Drawing.Bitmap)GetObject(nameof(draw_object_tool_icon_48));
        internal static byte[] draw_tool_cursor => (byte[])GetObject(nameof(draw_tool_cursor));
    }
}
