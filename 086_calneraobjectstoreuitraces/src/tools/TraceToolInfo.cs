/*
 * Registers the trace tool's metadata with the ToolMultiplexer base: the constructor only fills
 * inherited fields with an identifier, label, tooltip, toolbar path, sort key, icon and default
 * cursor.
 */
using calnera.browser;
using calnera.visionui.tools;
using BrowserControls;
// Note: MultiresolutionImage is provided by BrowserControls namespace
using System.Windows.Forms;

namespace calnera.objectstoreui.traces.tools
{
    class TraceToolInfo : ToolMultiplexer<TraceTool>
    {
        public TraceToolInfo() : base()
        {
            // The identifier is TraceTool's full type name, so renaming that class or moving its
            // namespace changes it.
            id = typeof(TraceTool).FullName;
            label = "Trace Tool";
            tooltip = "Trace Tool\nExplore, create, and edit traces.";
            toolbarPath = "Tools:Objects";
            sortLabel = "060_TraceTool";
            image = new MultiresolutionImage(Properties.Resources.trace_tool_icon_16,
                Properties.Resources.trace_tool_icon_24,
                Properties.Resources.trace_tool_icon_32,
                Properties.Resources.trace_tool_icon_48
            );
            toolDefaultCursor = TraceTool.SelectCursor;
        }
    }
}
