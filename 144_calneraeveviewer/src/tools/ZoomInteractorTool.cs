/*
 * Registers the zoom tool. Activation reuses the viewer's shared ExtendedRotationInteractor,
 * switching its button mapping to the zoom profile before making it the active interactor.
 */
using calnera.browser;
using calnera.browser.util;
using calnera.eveviewer.Properties;
using BrowserControls;

namespace calnera.eveviewer.tools
{
    internal class ZoomInteractorTool : ToolInfo
    {
        public ZoomInteractorTool()
        {
            id = "eveviewer.interactor.zoom";
            label = "4D Zoom Tool";
            tooltip = "Zoom Tool\nLeft click and drag to zoom.";
            toolbarPath = "Tools:Basic";

            image = new BrowserControls.MultiresolutionImage(Resources.zoom_tool_icon_svg, Resources.zoom_tool_icon_16, Resources.zoom_tool_icon_24,
                Resources.zoom_tool_icon_32, Resources.zoom_tool_icon_48);

            toolDefaultCursor = CursorFactory.LoadCursor(Resources.zoomCursor);
        }

        /// <summary>
        /// Returns false and changes nothing when the viewer's model is not an EveViewerModel.
        /// </summary>
        public override bool onActivateTool(Tool tool, bool resume, object? userState)
        {
            if (tool.getViewerContext().getViewModel() is not EveViewerModel viewerModel)
            {
                return false;
            }

            // The mapping is set before activation; because the interactor is shared, it keeps the
            // Zoom mapping until something else assigns a different one.
            viewerModel.ExtendedRotationInteractor.CurrentButtonMapping = InteractionProfile.Zoom;
            viewerModel.ExtendedRotationInteractor.SetParent(tool);
            viewerModel.SetActiveInteractor(viewerModel.ExtendedRotationInteractor);
            return true;
        }

        public override bool onDeactivateTool(Tool tool, bool suspend)
        {
            // Deactivation undoes nothing, including the button mapping, and always returns true.
            return true;
        }
    }
}
