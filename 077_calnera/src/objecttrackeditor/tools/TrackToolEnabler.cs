/*
 * Enables track tool actions only when the base data-available check passes and the active tool is
 * the track tool multiplexer.
 */
using calnera.browser;
using calnera.visionui.tools;

namespace calnera.objecttrackeditor.tools
{
    class TrackToolEnabler : DataAvailableActionEnabler
    {
        public override bool isEnabled(ViewerContext viewerContext)
        {
            if (!base.isEnabled(viewerContext))
            {
                return false;
            }

            if (BrowserUI.ToolManager.getActiveTool()?.Info is ToolMultiplexer<TrackTool>)
            {
                return true;
            }

            return false;
        }
    }
}
