/*
 * Supplies the menu identity, toolbar placement, icons and default cursor for the place-objects
 * tool. The ToolMultiplexer base is parameterised with DropObjectTool as its per-instance type.
 */
using calnera.visionui.tools;
using BrowserControls;
using TeltaTec.Resources;
using calnera.browser.util;
using System.Drawing;

namespace calnera.objectstoreui.tools
{
  class DropObjectToolInfo : ToolMultiplexer<DropObjectTool>
  {
    public DropObjectToolInfo()
    {
      id = "calnera.objectstoreui.tools.DropTool";
      label = "Place Objects Tool";
      tooltip = "Place New Objects";
      toolbarPath = "Tools:Objects";
      sortLabel = "010_PlaceNewObjectTool";

      Image image = calnera.objectstoreui.Resources.add_object_tool_icon_16;
      // The 16-pixel icon is the base image, and the 24, 32 and 48 pixel icons are its larger
      // variants.
      this.image = new MultiresolutionImage(image, new Image[] { Resources.add_object_tool_icon_24, Resources.add_object_tool_icon_32, Resources.add_object_tool_icon_48 });

      toolDefaultCursor = CursorFactory.LoadCursor(Resources.cross_cursor);
    }
  }
}
