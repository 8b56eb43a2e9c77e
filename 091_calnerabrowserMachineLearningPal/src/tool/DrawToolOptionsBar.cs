/*
 * Provides the options bar of the brush tool: Brush and Erase buttons, and a brush-radius slider
 * with a linked number box. Button clicks and radius edits write into the attached DrawToolModel.
 * Every model PropertyChanged calls RefreshUI, which copies mode and radius back into the
 * controls, so the model is the single source that both radius controls follow. Commands that the
 * model does not handle are reported to the owner through ActionTriggered, and only Jump carries
 * an argument.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;
using calnera.browser.util;
using BrowserControls;
using BrowserControls.Dialogs;
using System.Linq;

using TeltaTec.Resources;

namespace calnera.browser.MachineLearningPalette.tool
{
    /// <summary>
    /// Custom control for the Options bar of the DrawTool
    /// </summary>
    internal class DrawToolOptionsBar : UserControl
    {
        public enum Action
        {
            Finish,
            Cancel,
            Copy,
            Paste,
            Delete,
            Clear,
            Jump
        };

        /// <summary>
        /// This is the argument passed with Action.Jump. Plane and ShapeIdx are zero-based, as
        /// given to CreateShapeEntry.
        /// </summary>
        public struct JumpActionAgument
        {
            public int Plane;
            public int ShapeIdx;
        }

        /// <summary>
        /// Used for handling of button events
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="action">The action.</param>
        /// <param name="argument">Additional action arguments</param>
        public delegate void ActionTriggerEventHandler(Object sender, Action action, Object argument);
        public event ActionTriggerEventHandler ActionTriggered;
        /// <summary>
        /// Raises the event with a null argument, which is what every action except Jump uses.
        /// </summary>
        protected void OnActionTriggered(Action action)
        {
            OnActionTriggered(action, null);
        }
        protected void OnActionTriggered(Action action, Object argument)
        {
            if (ActionTriggered != null)
            {
                ActionTriggered(this, action, argument);
            }
        }

        /// <summary>
        /// Constructor. Initializes components
        /// </summary>
        public DrawToolOptionsBar()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Polymorphism- Gets called when help requested.
        /// </summary>
        /// <param name="hevent">The hevent.</param>
        protected override void OnHelpRequested(HelpEventArgs hevent)
        {
            // Marks the request handled so that parent controls do not also respond to it.
            ContextHelpProvider.ShowHelp(10000);
            hevent.Handled = true;
        }

        /// <summary>
        /// DrawToolOptionsBar Model-Setter
        /// </summary>
        public DrawToolModel Model
        {
            get { return m_model; }
            set
            {
                // The handler is detached from the previous model, so an old model can no longer
                // refresh this bar.
                if (m_model != null)
                {
                    m_model.PropertyChanged -= OnModelPropertyChanged;
                }
                m_model = value;
                if (m_model != null)
                {
                    // The range is copied from the model before any value is written into the
                    // controls. This replaces the 5..100 slider range set at design time with the
                    // model's 5..50. NumericUpDown throws if Value is set outside its range, so
                    // RefreshUI must run after this.
                    m_radiusSlider.Minimum = m_model.BrushRadiusMin;
                    m_radiusSlider.Maximum = m_model.BrushRadiusMax;
                    m_radiusNumericUpDown.Minimum = m_model.BrushRadiusMin;
                    m_radiusNumericUpDown.Maximum = m_model.BrushRadiusMax;
                    m_model.PropertyChanged += OnModelPropertyChanged;
                    // If PreventHoles was true, this raises PropertyChanged, which already
                    // refreshes the UI once before the explicit call.
                    m_model.PreventHoles = false;
                    RefreshUI();
                }
            }
        }

        private DrawToolModel m_model;

        /// <summary>
        /// Called when [model property changed].
        /// </summary> 
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.ComponentModel.PropertyChangedEventArgs"/> instance containing the event data.</param>
        private void OnModelPropertyChanged(Object sender, PropertyChangedEventArgs e)
        {
            RefreshUI();
        }

        /// <summary>
        /// Updates the checkbox and radio controls from m_model.
        /// </summary>
        private void RefreshUI()
        {
            // A mode other than Brush or Erase, such as Ellipse, unchecks both buttons and hides
            // the radius panel.
            m_brush.Checked = m_model.Mode == DrawToolMode.Brush;
            m_erase.Checked = m_model.Mode == DrawToolMode.Erase;
            m_radiusPanel.Visible = m_brush.Checked || m_erase.Checked;
            if (m_radiusPanel.Visible)
            {
                int radius = m_model.BrushRadius;
                // The values are written only when they differ. Setting a control value raises its
                // change event, which writes the value back into the model. The model ignores a
                // value it already has, so the round trip stops there.
                if (m_radiusSlider.Value != radius)
                {
                    m_radiusSlider.Value = radius;
                }
                if (m_radiusNumericUpDown.Value != radius)
                {
                    m_radiusNumericUpDown.Value = radius;
                }
            }
        }
                
        private void OnBrushClick(object sender, EventArgs e)
        {
            // Each of these three assignments can raise its own PropertyChanged, so RefreshUI may
            // run up to three times for one click.
            m_model.IsDirty = false;
            m_model.Function = FunctionStyle.Create;
            m_model.Mode = DrawToolMode.Brush;
        }

        private void OnEraseClick(object sender, EventArgs e)
        {
            m_model.IsDirty = false;
            m_model.Function = FunctionStyle.Edit;
            m_model.Mode = DrawToolMode.Erase;
        }

        /// <summary>
        /// Unlike Brush and Erase, this handler and the next two change only Mode and leave
        /// Function and IsDirty as they are.
        /// </summary>
        private void OnEllipseClick(object sender, EventArgs e)
        {
            m_model.Mode = DrawToolMode.Ellipse;
        }

        private void OnPolygonClick(object sender, EventArgs e)
        {
            m_model.Mode = DrawToolMode.Polygon;
        }

        private void OnSelectClick(object sender, EventArgs e)
        {
            m_model.Mode = DrawToolMode.Select;
        }

        private void OnFinishButtonClick(object sender, EventArgs e)
        {
            OnActionTriggered(Action.Finish);
        }

        private void OnCancelButtonClick(object sender, EventArgs e)
        {
            OnActionTriggered(Action.Cancel);
        }

        private void OnCopyButtonClick(object sender, EventArgs e)
        {
            OnActionTriggered(Action.Copy);
        }

        private void OnPasteButtonClick(object sender, EventArgs e)
        {
            OnActionTriggered(Action.Paste);
        }

        /// <summary>
        /// Radii the slider_ value changing.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void m_radiusSlider_ValueChanging(object sender, EventArgs e)
        {
            // The model drops values outside its own range. When that happens no event comes back,
            // and the slider keeps showing the rejected value until the next refresh.
            m_model.BrushRadius = m_radiusSlider.Value;
        }

        /// <summary>
        /// Radii the numeric up down_ value changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void m_radiusNumericUpDown_ValueChanged(object sender, EventArgs e)
        {
            // The control's decimal value is converted to int for the integer radius.
            m_model.BrushRadius = Convert.ToInt32(m_radiusNumericUpDown.Value);
        }

        private void OnDeleteButtonClick(object sender, EventArgs e)
        {
            OnActionTriggered(Action.Delete);
        }

        private void OnClearButtonClick(object sender, EventArgs e)
        {
            OnActionTriggered(Action.Clear);
        }

        // Helper function for CreateShapeEntry
        private void CreateShapeEntry(ToolStripItemCollection target, int shapeIdx, int plane)
        {
            // Labels are one-based although the indices are zero-based. For example, plane 0 and
            // shape 2 show as "Shape 1-3".
            ToolStripMenuItem item = new ToolStripMenuItem(String.Format("Shape {0}-{1}", plane+1, shapeIdx+1));
            // The anonymous handler captures plane and shapeIdx, so each menu item reports its own
            // position when clicked.
            item.Click += delegate(Object o, EventArgs k)
            {
                DrawToolOptionsBar.JumpActionAgument res = new DrawToolOptionsBar.JumpActionAgument();
                res.Plane = plane;
                res.ShapeIdx = shapeIdx;
                OnActionTriggered(Action.Jump, res);
            };            
            Image editMarker = null;
            // A marker is shown only for the working plane, and only when the index lies inside
            // the current plane figures. Entries on other planes are never marked.
            if (plane == m_model.WorkingPlane &&
                shapeIdx < m_model.PlaneFigures.Count)
            {
                // check if desired figure is the currently edited one
                DrawToolFigure figure = m_model.PlaneFigures.ElementAt(shapeIdx);
                if (figure != null)
                {
                    if (figure == m_model.EditFigure)
                        editMarker = Images.bullet_blue_16;
                }
            }            
            if (editMarker != null)
            {
                item.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
                item.Image = editMarker;
                item.ImageScaling = ToolStripItemImageScaling.None;
            }
            else
            {
                item.DisplayStyle = ToolStripItemDisplayStyle.Text;
            }
            target.Add(item);
        }

        // Helper function for MenuStrip
        private void CreatePlaneCategory(ToolStripItemCollection target, int plane)
        {
            // Writes a one-based plane heading, such as "Plane 1" for plane 0.
            target.Add(new ToolStripMenuCategory(String.Format("Plane {0}", plane+1)));
        }

        private IContainer components;
        private FlowLayoutPanel m_radiusPanel;
        private SliderControl m_radiusSlider;
        private NumericUpDown m_radiusNumericUpDown;
        private BrowserToolStrip m_subToolToolstrip;
        private ToolStripButton m_brush;
        private ToolStripButton m_erase;
        private Separator separator2;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The three-column table places the sub-tool strip in column 0 and the radius panel in
        /// column 2. The third column takes the remaining width. The slider starts at 20 within
        /// 5..100 here, and those values are replaced once a model is attached.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.Windows.Forms.TableLayoutPanel tableLayoutPanel;
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DrawToolOptionsBar));
            this.m_subToolToolstrip = new BrowserControls.BrowserToolStrip();
            this.m_brush = new System.Windows.Forms.ToolStripButton();
            this.m_erase = new System.Windows.Forms.ToolStripButton();
            this.m_radiusPanel = new System.Windows.Forms.FlowLayoutPanel();
            this.m_radiusSlider = new BrowserControls.SliderControl();
            this.m_radiusNumericUpDown = new System.Windows.Forms.NumericUpDown();
            this.separator2 = new BrowserControls.Dialogs.Separator();
            tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            System.Windows.Forms.Label radiusLabel = new System.Windows.Forms.Label();
            System.Windows.Forms.ToolTip toolTip = new System.Windows.Forms.ToolTip(this.components);
            tableLayoutPanel.SuspendLayout();
            this.m_subToolToolstrip.SuspendLayout();
            this.m_radiusPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_radiusNumericUpDown)).BeginInit();
            this.SuspendLayout();
            // 
            // tableLayoutPanel
            // 
            tableLayoutPanel.AutoSize = true;
            tableLayoutPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            tableLayoutPanel.ColumnCount = 3;
            tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            tableLayoutPanel.Controls.Add(this.m_subToolToolstrip, 0, 0);
            tableLayoutPanel.Controls.Add(this.m_radiusPanel, 2, 0);
            tableLayoutPanel.Location = new System.Drawing.Point(0, 0);
            tableLayoutPanel.Margin = new System.Windows.Forms.Padding(0);
            tableLayoutPanel.MinimumSize = new System.Drawing.Size(20, 20);
            tableLayoutPanel.Name = "tableLayoutPanel";
            tableLayoutPanel.RowCount = 1;
            tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            tableLayoutPanel.Size = new System.Drawing.Size(462, 25);
            tableLayoutPanel.TabIndex = 2;
            // 
            // m_subToolToolstrip
            // 
            this.m_subToolToolstrip.BackColor = System.Drawing.SystemColors.Control;
            this.m_subToolToolstrip.Dock = System.Windows.Forms.DockStyle.None;
            this.m_subToolToolstrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.m_subToolToolstrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.m_brush,
            this.m_erase});
            this.m_subToolToolstrip.Location = new System.Drawing.Point(0, 0);
            this.m_subToolToolstrip.Name = "m_subToolToolstrip";
            this.m_subToolToolstrip.Size = new System.Drawing.Size(49, 25);
            this.m_subToolToolstrip.TabIndex = 1;
            this.m_subToolToolstrip.Text = "Edit Tools";
            // 
            // m_brush
            // 
            this.m_brush.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.m_brush.Image = ((System.Drawing.Image)(resources.GetObject("m_brush.Image")));
            this.m_brush.Name = "m_brush";
            this.m_brush.Size = new System.Drawing.Size(23, 22);
            this.m_brush.Text = "Brush";
            this.m_brush.Click += new System.EventHandler(this.OnBrushClick);
            // 
            // m_erase
            // 
            this.m_erase.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.m_erase.Image = ((System.Drawing.Image)(resources.GetObject("m_erase.Image")));
            this.m_erase.Name = "m_erase";
            this.m_erase.Size = new System.Drawing.Size(23, 22);
            this.m_erase.Text = "Erase Brush";
            this.m_erase.Click += new System.EventHandler(this.OnEraseClick);
            // 
            // m_radiusPanel
            // 
            this.m_radiusPanel.AutoSize = true;
            this.m_radiusPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.m_radiusPanel.Controls.Add(radiusLabel);
            this.m_radiusPanel.Controls.Add(this.m_radiusSlider);
            this.m_radiusPanel.Controls.Add(this.m_radiusNumericUpDown);
            this.m_radiusPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_radiusPanel.Location = new System.Drawing.Point(134, 0);
            this.m_radiusPanel.Margin = new System.Windows.Forms.Padding(0);
            this.m_radiusPanel.Name = "m_radiusPanel";
            this.m_radiusPanel.Size = new System.Drawing.Size(328, 25);
            this.m_radiusPanel.TabIndex = 3;
            this.m_radiusPanel.WrapContents = false;
            // 
            // radiusLabel
            // 
            radiusLabel.Anchor = System.Windows.Forms.AnchorStyles.Left;
            radiusLabel.AutoSize = true;
            radiusLabel.Location = new System.Drawing.Point(3, 5);
            radiusLabel.Margin = new System.Windows.Forms.Padding(3, 2, 3, 0);
            radiusLabel.Name = "radiusLabel";
            radiusLabel.Size = new System.Drawing.Size(73, 13);
            radiusLabel.TabIndex = 0;
            radiusLabel.Text = "Brush Radius:";
            toolTip.SetToolTip(radiusLabel, "Size of the brush");
            // 
            // m_radiusSlider
            // 
            this.m_radiusSlider.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.m_radiusSlider.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.m_radiusSlider.IsEditEnabled = true;
            this.m_radiusSlider.LeftValue = 5;
            this.m_radiusSlider.Location = new System.Drawing.Point(79, 4);
            this.m_radiusSlider.Margin = new System.Windows.Forms.Padding(0, 1, 0, 0);
            this.m_radiusSlider.Maximum = 100;
            this.m_radiusSlider.Minimum = 5;
            this.m_radiusSlider.Name = "m_radiusSlider";
            this.m_radiusSlider.RightValue = 100;
            this.m_radiusSlider.RangeVisualizationInTrack = default(BrowserControls.SliderControl.RangeVisualizationType);
            this.m_radiusSlider.Size = new System.Drawing.Size(127, 15);
            this.m_radiusSlider.TabIndex = 1;
            this.m_radiusSlider.TickStyle = System.Windows.Forms.TickStyle.None;
            toolTip.SetToolTip(this.m_radiusSlider, "Size of the brush");
            this.m_radiusSlider.Value = 20;
            this.m_radiusSlider.ValueToLabelConversion = null;
            this.m_radiusSlider.ValueChanging += new System.EventHandler(this.m_radiusSlider_ValueChanging);
            // 
            // m_radiusNumericUpDown
            // 
            this.m_radiusNumericUpDown.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.m_radiusNumericUpDown.AutoSize = true;
            this.m_radiusNumericUpDown.Location = new System.Drawing.Point(206, 2);
            this.m_radiusNumericUpDown.Margin = new System.Windows.Forms.Padding(0, 2, 0, 0);
            this.m_radiusNumericUpDown.Minimum = new decimal(new int[] {
            5,
            0,
            0,
            0});
            this.m_radiusNumericUpDown.Name = "m_radiusNumericUpDown";
            this.m_radiusNumericUpDown.Size = new System.Drawing.Size(41, 20);
            this.m_radiusNumericUpDown.TabIndex = 2;
            toolTip.SetToolTip(this.m_radiusNumericUpDown, "Size of the brush");
            this.m_radiusNumericUpDown.Value = new decimal(new int[] {
            20,
            0,
            0,
            0});
            this.m_radiusNumericUpDown.ValueChanged += new System.EventHandler(this.m_radiusNumericUpDown_ValueChanged);
            // 
            // separator2
            // 
            this.separator2.AutoSize = true;
            this.separator2.Font = new System.Drawing.Font("Segoe UI", 11.25F);
            this.separator2.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(51)))), ((int)(((byte)(153)))));
            this.separator2.Location = new System.Drawing.Point(2, 24);
            this.separator2.Name = "separator2";
            this.separator2.Size = new System.Drawing.Size(80, 20);
            this.separator2.TabIndex = 2;
            this.separator2.Text = "separator2";
            // 
            // DrawToolOptionsBar
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.Controls.Add(tableLayoutPanel);
            this.Name = "DrawToolOptionsBar";
            this.Size = new System.Drawing.Size(462, 25);
            tableLayoutPanel.ResumeLayout(false);
            tableLayoutPanel.PerformLayout();
            this.m_subToolToolstrip.ResumeLayout(false);
            this.m_subToolToolstrip.PerformLayout();
            this.m_radiusPanel.ResumeLayout(false);
            this.m_radiusPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_radiusNumericUpDown)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
