/*
 * Describes the measure tool for the toolbar: its id, label, toolbar group, sort key, icon and
 * default cursor, with the base class parameterized by MeasureTool.
 */
using System.Drawing;
using calnera.visionui.tools;
using calnera.browser;
using calnera.browser.util;
using BrowserControls;
using calnera.browser.drawing;
using calnera.objectstore.figures;
using calnera.objectstore.geometry;

namespace calnera.objectstoreui.tools
{
    internal class MeasureToolInfo : ToolMultiplexer<MeasureTool>
    {
        public MeasureToolInfo() : base()
        {
            id = "calnera.objectstoreui.tools.MeasureTool";
            label = "Measure Tool";
            toolbarPath = "Tools:Objects";
            sortLabel = "050_MeasureTool";
            // One SVG source plus bitmaps at 16, 24, 32 and 48 pixels let the icon be shown at
            // several sizes.
            image = new MultiresolutionImage(
                        Resources.measure_tool_icon_svg,
                        new Image[] {
                            Resources.measure_tool_icon_16,
                            Resources.measure_tool_icon_24,
                            Resources.measure_tool_icon_32,
                            Resources.measure_tool_icon_48
                        });
            toolDefaultCursor = CursorFactory.LoadCursor(Resources.measure_tool_cursor);
        }

    }

    
}
