/*
 * Registers the track tool with the browser: id, label, tooltip, toolbar placement, icons at four
 * sizes and default cursor, while ToolMultiplexer provides the per-viewer TrackTool instances.
 */
using System.Windows.Forms;

using calnera.browser.util;
using calnera.visionui.tools;

namespace calnera.objecttrackeditor.tools
{
    class TrackToolInfo : ToolMultiplexer<TrackTool>
    {
        public TrackToolInfo()
        {
            id = "calnera.objecttrackeditor.tools.TrackTool";
            label = "Track Tool";
            tooltip = "Track Tool\nExplore, create, and edit tracks.";
            toolbarPath = "Tools:Objects";
            sortLabel = "070_TrackTool";
            image = new BrowserControls.MultiresolutionImage(
                calnera.objecttrackeditor.Properties.Resources.track_tool_icon_16
                , calnera.objecttrackeditor.Properties.Resources.track_tool_icon_24
                , calnera.objecttrackeditor.Properties.Resources.track_tool_icon_32
                , calnera.objecttrackeditor.Properties.Resources.track_tool_icon_48
            );
            // The default cursor is the same cross cursor TrackTool shows while creating spots.
            toolDefaultCursor = TrackTool.CrossCursor;
        }
    }
}
