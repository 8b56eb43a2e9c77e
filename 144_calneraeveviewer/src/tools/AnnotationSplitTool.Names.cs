using calnera.browser;
using calnera.browser.util;
using BrowserControls;
using calnera.eveviewer.Properties;

namespace calnera.eveviewer.tools
{
    // The names the annotation split tool takes its id, texts, icon and cursor by: the viewer's id prefix, its
    // texts, its split tool icon and cursor from the resources (as the other tools of the viewer have them).
    internal static class WindowUI
    {
        public const string ID_PREFIX = "eveviewer.";
    }

    internal static class locale
    {
        public const string AnnotationSplitLabel = "4D Split Tool";
        public const string AnnotationSplitTooltip = "Split Tool\nDraw a line across a segment to split it.";
    }

    internal static class BrowserIcons
    {
        public static MultiresolutionImage annotationSplit => new MultiresolutionImage(Resources.split_tool_icon_svg,
            Resources.split_tool_icon_16, Resources.split_tool_icon_24, Resources.split_tool_icon_32, Resources.split_tool_icon_48);
    }

    internal static class utilities
    {
        public static System.Windows.Forms.Cursor CreateCursor(byte[] cursor) => CursorFactory.LoadCursor(cursor);
    }
}
