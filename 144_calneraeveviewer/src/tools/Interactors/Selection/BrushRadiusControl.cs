/*
 * Shows a one-row panel with a label, slider and numeric box that edit
 * SelectionToolModel.BrushRadius in both directions, and shows the panel only while the selection
 * mode is Freehand. The slider's ValueChanging and the numeric box's ValueChanged write the radius
 * to the model. The model's PropertyChanged writes it back to both controls and toggles visibility
 * on mode changes. Both controls are limited to 3–150.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using calnera.browser.tools;
using BrowserControls;

namespace calnera.eveviewer.tools.Interactors.Selection
{
    internal class BrushRadiusControl : TableLayoutPanel
    {
        readonly SelectionToolModel selectionToolModel;
        SliderControl brushRadiusSlider;
        NumericUpDown brushRadiusNud;
        Label brushRadiusLabel;


        public BrushRadiusControl(SelectionToolModel toolModel)
        {
            selectionToolModel = toolModel;

            // Layout is suspended while the child controls are built and added, then laid out
            // once.
            SuspendLayout();
            BuildUi();
            ResumeLayout();

            // Handlers are attached only after BuildUi, so the initial Value assignments there do
            // not write back into the model.
            selectionToolModel.PropertyChanged += selectionToolModel_PropertyChanged;

            brushRadiusSlider.ValueChanging += brushRadiusSlider_ValueChanging;
            brushRadiusNud.ValueChanged += brushRadiusNud_ValueChanged;

            // Initial visibility; later mode changes are handled in
            // selectionToolModel_PropertyChanged.
            Visible = selectionToolModel.SelectionMode == calnera.browser.tools.SelectionMode.Freehand;
        }

        void brushRadiusNud_ValueChanged(object sender, EventArgs e)
        {
            selectionToolModel.BrushRadius = (int)brushRadiusNud.Value;
        }

        void brushRadiusSlider_ValueChanging(object sender, EventArgs e)
        {
            // Uses ValueChanging so the model follows the slider while it is dragged, not only at
            // release.
            selectionToolModel.BrushRadius = brushRadiusSlider.Value;
        }

        void selectionToolModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "BrushRadius":
                    // Both controls are updated so they agree whichever one, or the model itself,
                    // changed the radius. A NumericUpDown throws when given a value outside its
                    // 3–150 range.
                    brushRadiusSlider.Value = selectionToolModel.BrushRadius;
                    brushRadiusNud.Value = selectionToolModel.BrushRadius;
                    break;
                case "SelectionMode":
                    Visible = selectionToolModel.SelectionMode == calnera.browser.tools.SelectionMode.Freehand;
                    break;
            }
        }

        private void BuildUi()
        {
            brushRadiusLabel = new Label
            {
                Text = "Brush Radius:",
                Anchor = AnchorStyles.Left,
                TextAlign = System.Drawing.ContentAlignment.MiddleRight,
                Margin = new Padding(0),
                Padding = new Padding(0),
                AutoSize = true
            };

            // Same 3–150 range as the numeric box, so both can always show the model's radius.
            brushRadiusSlider = new SliderControl
            {
                AutoSize = false,
                Width = 127,
                Height = 15,
                Minimum = 3,
                Maximum = 150,
                Value = selectionToolModel.BrushRadius,
                Anchor = AnchorStyles.Left,
                TickStyle = TickStyle.None,
                Margin = new Padding(0),
                Padding = new Padding(0)
            };

            brushRadiusNud = new NumericUpDown
            {
                Minimum = 3,
                Maximum = 150,
                AutoSize = true,
                Value = selectionToolModel.BrushRadius,
                InterceptArrowKeys = true
            };

            // ToolTips
            ToolTip toolTip = new ToolTip();
            // One tooltip text is shared by the label, slider and numeric box.
            string toolTipText = "Size of the selection brush\n" +
                                 "Press and hold B key and use the mouse wheel to adjust the brush radius.";

            toolTip.SetToolTip(brushRadiusLabel, toolTipText);
            toolTip.SetToolTip(brushRadiusSlider, toolTipText);
            toolTip.SetToolTip(brushRadiusNud, toolTipText);

            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            // Three auto-sized columns in a single row: label, slider, numeric box.
            ColumnCount = 3;
            ColumnStyles.Add(new ColumnStyle { SizeType = SizeType.AutoSize });
            ColumnStyles.Add(new ColumnStyle { SizeType = SizeType.AutoSize });
            ColumnStyles.Add(new ColumnStyle { SizeType = SizeType.AutoSize });
            RowCount = 1;
            RowStyles.Add(new RowStyle { SizeType = SizeType.Percent, Height = 100 });
            Controls.Add(brushRadiusLabel, 0, 0);
            Controls.Add(brushRadiusSlider, 1, 0);
            Controls.Add(brushRadiusNud, 2, 0);
            Margin = new Padding(0);
            Padding = new Padding(0);
            Height = 15;
        }
    }
}
