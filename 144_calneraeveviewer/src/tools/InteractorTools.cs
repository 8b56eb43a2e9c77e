/*
 * Sets up two toolbar tools, panning and rotation, that drive the same extended rotation
 * interactor held by the viewer model and differ only in the button profile they give it, plus
 * their label, icon and cursors. On activation each tool takes the EveViewerModel from its viewer
 * context, fails if there is none, then sets the profile, parents the interactor under itself and
 * makes it the active interactor, in that order. Deactivation changes nothing and reports success.
 */
using calnera.browser;
using calnera.browser.tools;
using calnera.browser.util;
using calnera.eve;
using calnera.eveviewer.Properties;
using calnera.eveviewer.tools.Interactors;
using BrowserControls;
using EveCore3.Desktop;
using TeltaTec.Resources;
using Cursors = TeltaTec.Resources.Cursors;
using Forms = System.Windows.Forms;

namespace calnera.eveviewer.tools
{
    /// <summary>
    /// EVE 3.0 tool for 4D panning of objects in the scene
    /// </summary>
    internal class PanningInteractorTool : ToolInfo
    {
        /// <summary>
        /// Standard constructor
        /// </summary>
        /// <remarks>Sets tool properties and default cursor, required by UI</remarks>
        public PanningInteractorTool()
        {
            id = "eveviewer.interactor.panning";
            label = "4D Panning Tool";
            tooltip = "Pan Tool\nLeft click and drag to pan.";
            toolbarPath = "Tools:Basic";
            image = new MultiresolutionImage(
                Images.drag_tool_icon_svg,
                Images.drag_tool_icon_16,
                Images.drag_tool_icon_24,
                Images.drag_tool_icon_32,
                Images.drag_tool_icon_48);
            toolDefaultCursor = CursorFactory.LoadCursor(Cursors.hand_open_cursor);
        }

        /// <summary>
        /// Activates the tool
        /// </summary>
        public override bool onActivateTool(Tool tool, bool resume, object userState)
        {
            // The as cast yields null for any other view model type; returning false then reports
            // a failed activation before any interactor state is touched.
            var model = tool.getViewerContext().getViewModel() as EveViewerModel;
            if (model == null) return false;

            // Both tools share this one interactor instance, so this assignment replaces whatever
            // profile the rotation tool set; it happens before SetActiveInteractor so the
            // interactor only becomes active once it carries the panning mapping.
            model.ExtendedRotationInteractor.CurrentButtonMapping = InteractionProfile.Panning;
            model.ExtendedRotationInteractor.SetParent(tool);
            model.SetActiveInteractor(model.ExtendedRotationInteractor);
            return true;
        }

        /// <summary>
        /// Deactivates the tool
        /// </summary>
        public override bool onDeactivateTool(Tool tool, bool suspend)
        {
            // Leaves the shared interactor, its parent and its profile untouched; they stay as
            // they are until another tool's activation replaces them.
            return true;
        }

        /// <summary>
        /// Closed-hand cursor kept apart from the open-hand default set in the constructor; as a
        /// static it is loaded once for the type, not per tool instance.
        /// </summary>
        public static Forms.Cursor PanActiveCursor = CursorFactory.LoadCursor(Cursors.hand_closed_cursor);
    }

    /// <summary>
    /// Eve3.0 tool for 4D rotation of volumes in the scene
    /// </summary>
    internal class RotationInteractorTool : ToolInfo
    {
        /// <summary>
        /// These four cursors are loaded once as statics; the free rotation one also serves as this
        /// tool's default cursor in the constructor.
        /// </summary>
        public static Forms.Cursor RotateFreeCursor = CursorFactory.LoadCursor(Cursors.rotate_free_cursor);
        public static Forms.Cursor RotateXCursor = CursorFactory.LoadCursor(Cursors.rotate_x_cursor);
        public static Forms.Cursor RotateYCursor = CursorFactory.LoadCursor(Cursors.rotate_y_cursor);
        public static Forms.Cursor RotateZCursor = CursorFactory.LoadCursor(Cursors.rotate_z_cursor);

        /// <summary>
        /// Standard constructor. 
        /// </summary>
        /// <remarks>Sets tool properties and default cursor, required by UI</remarks>
        public RotationInteractorTool()
        {
            id = "eveviewer.interactor.rotation";
            label = "4D Rotation Tool";
            tooltip = "Rotate Tool\nLeft click and drag to rotate.";
            toolbarPath = "Tools:Basic";
            image = new MultiresolutionImage(
                Resources.rotate_tool_icon_svg,
                Resources.rotate_tool_icon_16,
                Resources.rotate_tool_icon_24,
                Resources.rotate_tool_icon_32,
                Resources.rotate_tool_icon_48);
            toolDefaultCursor = RotateFreeCursor;
        }

        /// <summary>
        /// Activates the tool
        /// </summary>
        public override bool onActivateTool(Tool tool, bool resume, object userState)
        {
            var model = tool.getViewerContext().getViewModel() as EveViewerModel;
            if (model == null) return false;

            // Same sequence as the panning tool, but with the rotation profile, which overwrites
            // any panning mapping left on the shared interactor.
            model.ExtendedRotationInteractor.CurrentButtonMapping = InteractionProfile.Rotation;
            model.ExtendedRotationInteractor.SetParent(tool);
            model.SetActiveInteractor(model.ExtendedRotationInteractor);
            return true;
        }

        /// <summary>
        /// Deactivates the tool
        /// </summary>
        public override bool onDeactivateTool(Tool tool, bool suspend)
        {
            return true;
        }
    }
}
