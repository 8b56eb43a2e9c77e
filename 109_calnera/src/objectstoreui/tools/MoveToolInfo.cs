/*
 * Describes the move tool to the tool framework: a fixed id, label, toolbar group and sort key, a
 * multi-resolution icon, and a cursor. The base type is parameterized by MoveTool, tying this
 * description to that class.
 */
using BrowserControls;

using calnera.browser;
using calnera.browser.commands;
using calnera.browser.util;

using calnera.visionui.tools;

namespace calnera.objectstoreui.tools
{
    class MoveToolInfo : ToolMultiplexer<MoveTool>
    {
        public MoveToolInfo()
        {
            id = "calnera.objectstoreui.tools.MoveTool";
            label = "Move Objects Tool";
            toolbarPath = "Tools:Objects";
            sortLabel = "030_MoveObjectsTool";
			image = new MultiresolutionImage(Resources.move_object_tool_icon_svg,
											 Resources.move_object_tool_icon_16, Resources.move_object_tool_icon_24, Resources.move_object_tool_icon_32, Resources.move_object_tool_icon_48);

			toolDefaultCursor = CursorFactory.LoadCursor(Resources.move_tool_cursor);
		}
    }
}
