/*
 * Registers the machine-learning drawing tool with the tool framework. The constructor fills in
 * the identity, label, tooltip, icon and cursor that the base multiplexer exposes for the
 * DrawToolML tools it wraps.
 */
using calnera.visionui.tools;
using calnera.browser.util;
using calnera.browser.MachineLearningPalette.drawTool;

namespace calnera.browser.MachineLearningPalette.tool
{
    /// <summary>
    /// Describes the ContributionInfo of the DrawObjectTool aggregation
    /// </summary>
    internal class DrawToolInfoML : ToolMultiplexer<DrawToolML>
    {
        public static string ID = "calnera.browser.MachineLearningPalette.tool.brushtoolML";

        public DrawToolInfoML()
            : base()
        {
            this.id = ID;
            this.label = "Draw 2D Objects Tool";
            this.tooltip = "Brushing for Machine Learning";
            // The icon comes as one SVG plus raster versions at 16, 24, 32 and 48 pixels, so the
            // image can pick the size that matches the display.
            this.image = new BrowserControls.MultiresolutionImage(ToolResources.draw_object_tool_icon_svg,
                ToolResources.draw_object_tool_icon_16, ToolResources.draw_object_tool_icon_24,
                ToolResources.draw_object_tool_icon_32, ToolResources.draw_object_tool_icon_48);
            toolDefaultCursor = CursorFactory.LoadCursor(ToolResources.draw_tool_cursor);
            CanSuspend = true;
        }
    }
}
