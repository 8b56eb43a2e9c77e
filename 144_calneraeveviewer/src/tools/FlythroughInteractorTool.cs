/*
 * Registers the flythrough toolbar tool with its label, tooltip, icon sizes and default cursor.
 * When activated, it switches the viewer's shared ExtendedRotationInteractor to the Flythrough
 * profile, binds it to this tool and makes it the active interactor. Deactivation changes nothing,
 * so the profile stays until another tool sets its own.
 */
using System;

using calnera.browser;
using calnera.browser.util;
using calnera.eve;
using calnera.eveviewer.Properties;
using calnera.eveviewer.tools;

using BrowserControls;

using SharpDX;

namespace calnera.eveviewer.tools
{
    class FlythroughInteractorTool : ToolInfo
    {
        internal const String ID = "eveviewer.interactor.flythrough";

        public FlythroughInteractorTool()
        {
            id = ID;
            label = "4D Flythrough Tool";
            tooltip = "Fly Through Tool\nPress W, A, S or D to fly through the image. Move your mouse to change your orientation.";
            toolbarPath = "Tools:Basic";

            image = new MultiresolutionImage(Resources.flythrough_tool_icon_svg, 
                Resources.flythrough_tool_icon_16, 
                Resources.flythrough_tool_icon_24, 
                Resources.flythrough_tool_icon_32, 
                Resources.flythrough_tool_icon_48 
            );
            toolDefaultCursor = CursorFactory.LoadCursor(Resources.flythroughCursor);
        }

        public override bool onActivateTool(Tool tool, bool resume, object userState)
        {
            var viewModel = tool.getViewerContext().getViewModel() as EveViewerModel;
            // Returns false without touching any interactor when the view model is not an
            // EveViewerModel.
            if (viewModel == null)
                return false;

            // The profile and parent are set before the interactor is activated, so it is fully
            // configured by the time it becomes active.
            viewModel.ExtendedRotationInteractor.CurrentButtonMapping = InteractionProfile.Flythrough;
            viewModel.ExtendedRotationInteractor.SetParent(tool);

            viewModel.SetActiveInteractor(viewModel.ExtendedRotationInteractor);

            return true;
        }

        /// <summary>
        /// Nothing is restored here. Tools activated later must set their own button mapping.
        /// </summary>
        public override bool onDeactivateTool(Tool tool, bool suspend)
        {
            return true;
        }
    }
}
