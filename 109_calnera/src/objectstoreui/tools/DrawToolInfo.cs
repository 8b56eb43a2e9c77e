/*
 * Registers the draw objects tool with the browser. It gives the full name of DrawTool as the tool
 * id, sets the label, tooltip, toolbar path and sort key, and supplies a multi-resolution icon
 * (SVG plus 16, 24, 32 and 48 pixel images) and a custom default cursor loaded from resources.
 */
using calnera.browser.drawing;
using calnera.browser.util;
using calnera.objectstore.geometry;
using calnera.objectstore.regionmask;
using calnera.visionui.tools;
using TeltaTec;
using TeltaTec.Resources;
using BrowserControls;
using System.Windows.Forms;

namespace calnera.objectstoreui.tools {
    internal class DrawToolInfo : ToolMultiplexer<DrawTool> {
        public DrawToolInfo() {
            id = typeof(DrawTool).FullName;
            label = "Draw Objects Tool";
            tooltip = "Draw Objects Tool\nCreates an object by drawing slices at different planes.";
            toolbarPath = "Tools:Objects";
            sortLabel = "020_DrawObjectsTool";
            image = new MultiresolutionImage(
                Resources.draw_object_tool_icon_svg,
                Resources.draw_object_tool_icon_16,
                Resources.draw_object_tool_icon_24,
                Resources.draw_object_tool_icon_32,
                Resources.draw_object_tool_icon_48);

            toolDefaultCursor = CursorFactory.LoadCursor(Resources.draw_tool_cursor);
        }
    }
}
