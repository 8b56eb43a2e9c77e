/*
 * Builds the three selection-mode buttons of the options toolbar and keeps their checked states in
 * step with SelectionToolModel.SelectionMode. A button click only writes the mode into the model;
 * the PropertyChanged handler then checks the matching button and unchecks the others. A mode set
 * on the model from elsewhere therefore shows up the same way. The button names defined here are
 * the keys the handler uses to find the buttons again.
 */
using calnera.browser.tools;
using System;
using System.Drawing;
using System.Windows.Forms;
using SelectionMode = calnera.browser.tools.SelectionMode;

namespace calnera.eveviewer.tools
{
    internal static class SelectionInteractorToolbarBuilder
    {
        /// <summary>
        /// These names are given to the buttons in CreateModeButton and used as lookup keys in the
        /// event handler, so both uses must share the same constant.
        /// </summary>
        private const String reactButtonName = "RectButton";
        private const String freehandButtonName = "FreehandButton";
        private const String brushButtonName = "BrushButton";

        public static void AttachSelectionModeEventHandling(ToolStrip toolStrip, SelectionToolModel selectionModeModel)
        {
            // Each call adds another subscription, and the lambda keeps the toolStrip reachable
            // for as long as the model lives.
            selectionModeModel.PropertyChanged += (s, a) =>
            {
                // Other property changes, such as the brush radius, are ignored.
                if (a.PropertyName == nameof(SelectionToolModel.SelectionMode))
                {
                    // Items are found by Name; if any of the three is missing, the as-cast gives
                    // null and setting Checked throws, so all three buttons must be in the strip.
                    var rectButton = toolStrip.Items[reactButtonName] as ToolStripButton;
                    var freehandButton = toolStrip.Items[freehandButtonName] as ToolStripButton;
                    var brushButton = toolStrip.Items[brushButtonName] as ToolStripButton;

                    // A mode value outside these three cases leaves every button's checked state
                    // as it was.
                    switch (selectionModeModel.SelectionMode)
                    {
                        case SelectionMode.Rectangle:
                            rectButton.Checked = true;
                            freehandButton.Checked = false;
                            brushButton.Checked = false;
                            break;
                        case SelectionMode.Freehand:
                            rectButton.Checked = false;
                            freehandButton.Checked = true;
                            brushButton.Checked = false;
                            break;
                        case SelectionMode.Brush:
                            rectButton.Checked = false;
                            freehandButton.Checked = false;
                            brushButton.Checked = true;
                            break;
                    }
                }
            };
        }

        /// <summary>
        /// The initial checked state comes from the model's current mode, since the handler only
        /// reacts to later changes.
        /// </summary>
        public static void BuildSelectionModeComponent(ToolStrip toolStrip, SelectionToolModel selectionModeModel)
        {
            var selectionModesLabel = new ToolStripLabel("Modes:");
            var freehandModeButton = CreateModeButton(
                freehandButtonName,
                TeltaTec.Resources.Images.select_by_polygon_icon_32,
                @$"Freehand Mode (F){Environment.NewLine}Left click and drag to select fully included objects.",
                (_, _) =>
                {
                    selectionModeModel.SelectionMode = SelectionMode.Freehand;
                },
                selectionModeModel.SelectionMode == SelectionMode.Freehand);

            var rectangleModeButton = CreateModeButton(
                reactButtonName,
                TeltaTec.Resources.Images.select_by_rectangle_icon_32,
                @$"Rectangle Mode (R){Environment.NewLine}Left click and drag to select fully included objects.",
                (_, _) =>
                {
                    selectionModeModel.SelectionMode = SelectionMode.Rectangle;
                },
                selectionModeModel.SelectionMode == SelectionMode.Rectangle);

            var brushModeButton = CreateModeButton(
                brushButtonName,
                TeltaTec.Resources.Images.select_by_brush_icon_32,
                @$"Brush Mode (B){Environment.NewLine}Left click and drag to select partially intersected objects.",
                (_, _) =>
                {
                    selectionModeModel.SelectionMode = SelectionMode.Brush;
                },
                selectionModeModel.SelectionMode == SelectionMode.Brush);

            // Display order follows the Add order (label, rectangle, brush, freehand), not the
            // order the buttons were created in.
            toolStrip.Items.Add(selectionModesLabel);
            toolStrip.Items.Add(rectangleModeButton);
            toolStrip.Items.Add(brushModeButton);
            toolStrip.Items.Add(freehandModeButton);
        }

        /// <summary>
        /// The text "Mode Button" is not displayed because DisplayStyle is Image. CheckOnClick is
        /// left at its default of false, so a click does not toggle Checked; only the model's
        /// change handler does that.
        /// </summary>
        private static ToolStripButton CreateModeButton(String name, Bitmap icon, String tooltip, EventHandler action, Boolean checkedByDefault = false)
        {
            return new ToolStripButton("Mode Button", icon, action)
            {
                Name = name,
                DisplayStyle = ToolStripItemDisplayStyle.Image,
                ToolTipText = tooltip,
                Checked = checkedByDefault,
                Enabled = true
            };
        }
    }
}
