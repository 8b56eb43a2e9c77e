/*
 * Registers the selection tool with the browser's tool system. On activation it hands the viewer's
 * shared selection interactor a fresh SelectionToolModel seeded from the saved preferences, and
 * builds an options bar whose mode buttons and brush-radius control edit that same model.
 * Deactivation disengages the interactor.
 */
using calnera.browser;
using calnera.browser.tools;
using calnera.browser.util;
using calnera.eveviewer.Properties;
using calnera.eveviewer.tools.Interactors;
using calnera.eveviewer.tools.Interactors.Selection;
using BrowserControls;
using System.Windows.Forms;
using TeltaTec.Resources;

using static calnera.eveviewer.tools.Interactors.Selection.SelectionCursors;

namespace calnera.eveviewer.tools
{
    internal class SelectionInteractorTool : ToolInfo
    {
        public const string ID = "eveviewer.interactor.selection";
        private Interactors.SelectionToolOptionsBar? optionsbar = null;


        public SelectionInteractorTool()
        {
            id = ID;
            label = "4D Selection Tool";
            tooltip = "Select Tool\nLeft click or left click and drag to select. Right click and drag to rotate.";
            toolbarPath = "Tools:Basic";

            image = new BrowserControls.MultiresolutionImage(Resources.pointer_tool_icon_svg, Resources.pointer_tool_icon_16, Resources.pointer_tool_icon_24,
                Resources.pointer_tool_icon_32, Resources.pointer_tool_icon_48);

            toolDefaultCursor = DefaultSelectCursor;
        }


        /// <summary>
        /// Returns false and changes nothing when the viewer's model is not an EveViewerModel.
        /// </summary>
        public override bool onActivateTool(Tool tool, bool resume, object userState)
        {
            if (tool.getViewerContext().getViewModel() is not EveViewerModel viewerModel)
            {
                return false;
            }

            // A new model is made on each activation; because its setters write back to the
            // preferences, the chosen mode and radius carry over to the next activation.
            var selectionModeModel = new SelectionToolModel
            {
                SelectionMode = SelectionModePreferences.Current.CurrentSelectionMode,
                BrushRadius = SelectionModePreferences.Current.BrushSelectionRadius
            };

            viewerModel.SelectionInteractor.SetParent(tool);
            viewerModel.SelectionInteractor.SetModeModel(selectionModeModel);

            // The toolbar gets the same model instance as the interactor, so changes made in the
            // toolbar land in the object the interactor was given.
            BuildToolbar(tool, selectionModeModel);

            viewerModel.SetActiveInteractor(viewerModel.SelectionInteractor);
            return true;
        }



        private void BuildToolbar(Tool tool, SelectionToolModel selectionModeModel)
        {
            var modeToolstrip = BuildSelectionModeToolstrip(selectionModeModel);

            var brushRadiusControl = new BrushRadiusControl(selectionModeModel);
            
            var panel = new TableLayoutPanel()
            {
                Height = 25,
                Width = 600,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                ColumnCount = 4,
                Margin = new Padding(0)
            };

            panel.ColumnStyles.Add(new ColumnStyle()); // Selection mode buttons
            panel.ColumnStyles.Add(new ColumnStyle()); // Brush controls

            // One row: the mode strip goes in column 0 and the brush radius control in column 1.
            panel.Controls.Add(modeToolstrip, 0, 0);
            panel.Controls.Add(brushRadiusControl, 1, 0);

            // The panel lives in the tool's own options bar container.
            tool.OptionsBar.Container.Controls.Add(panel);
        }

        private ToolStrip BuildSelectionModeToolstrip(SelectionToolModel selectionModeModel)
        {
            var toolStrip = new ToolStrip()
            {
                BackColor = System.Drawing.SystemColors.Control,
                GripStyle = ToolStripGripStyle.Hidden
            };

            SelectionInteractorToolbarBuilder.BuildSelectionModeComponent(toolStrip, selectionModeModel);
            // The handler finds the buttons by name whenever the mode changes, so it relies on the
            // buttons that BuildSelectionModeComponent has just added.
            SelectionInteractorToolbarBuilder.AttachSelectionModeEventHandling(toolStrip, selectionModeModel);

            var verticalSeparator = new ToolStripSeparator()
            {
                Margin = new Padding(3, 0, 0, 0)
            };

            // The separator follows the mode buttons and divides them from the brush control in
            // the next column.
            toolStrip.Items.Add(verticalSeparator);

            return toolStrip;
        }


        public override bool onDeactivateTool(Tool tool, bool suspend)
        {
            var viewerModel = tool.getViewerContext().getViewModel() as EveViewerModel;
            // The null-conditionals let deactivation succeed even when the model is not an
            // EveViewerModel; the method always returns true.
            viewerModel?.SelectionInteractor?.disengage(false);

            return true;
        }
        
    }
}
