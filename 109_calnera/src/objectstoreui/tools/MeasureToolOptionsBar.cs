/*
 * Toolbar control that shows and sets the mode of a MeasureToolModel. Each of the three buttons
 * writes its mode into the model. The model's PropertyChanged event then drives RefreshUI, which
 * checks the button matching the mode. The buttons never set their own checked state, so the model
 * alone decides which is active. A model must be assigned before a button is clicked or the bar is
 * refreshed, since the handlers and RefreshUI read it directly.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using BrowserControls;

namespace calnera.objectstoreui.tools
{
    internal class MeasureToolOptionsBar : UserControl
    {
        private MeasureToolModel m_model;
        private IContainer components;
        private BrowserToolStrip m_toolstrip;
        private ToolStripButton m_line;
        private ToolStripButton m_rectangle;
        private ToolStripButton m_polygon;

        public MeasureToolOptionsBar()
        {
            InitializeComponent();

            // The designer gives the buttons text labels; here they are switched to image-only
            // display with their icons.
            m_line.DisplayStyle = ToolStripItemDisplayStyle.Image;
            m_line.Image = Resources.measure_distance;
            m_rectangle.DisplayStyle = ToolStripItemDisplayStyle.Image;
            m_rectangle.Image = Resources.measure_rectangle;
            m_polygon.DisplayStyle = ToolStripItemDisplayStyle.Image;
            m_polygon.Image = Resources.measure_polygone;
        }

        public MeasureToolModel Model
        {
            get { return m_model; }
            set
            {
                // Unhooking the old model stops its mode changes from updating this bar after it
                // is replaced.
                if (m_model != null)
                {
                    m_model.PropertyChanged -= OnModelPropertyChanged;
                }
                m_model = value;
                if (m_model != null)
                {
                    m_model.PropertyChanged += OnModelPropertyChanged;
                    // Refreshing at once makes the buttons match the new model's mode without
                    // waiting for a change.
                    RefreshUI();
                }
            }
        }

        protected override void OnHelpRequested(HelpEventArgs hevent)
        {
            ContextHelpProvider.ShowHelp(10003);
            hevent.Handled = true;
        }

        private void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RefreshUI();
        }

        private void RefreshUI()
        {
            // Exactly one button is checked when the mode is Line, Rectangle or Polygon; any other
            // mode leaves all three unchecked.
            m_line.Checked = m_model.Mode == MeasureToolMode.Line;
            m_rectangle.Checked = m_model.Mode == MeasureToolMode.Rectangle;
            m_polygon.Checked = m_model.Mode == MeasureToolMode.Polygon;
        }

        private void OnLineClick(object sender, EventArgs e)
        {
            // The mode is set through the model so the check marks update via RefreshUI; clicking
            // the already active button changes nothing.
            m_model.Mode = MeasureToolMode.Line;
        }

        private void OnRectangleClick(object sender, EventArgs e)
        {
            m_model.Mode = MeasureToolMode.Rectangle;
        }

        private void OnPolygonClick(object sender, EventArgs e)
        {
            m_model.Mode = MeasureToolMode.Polygon;
        }

        #region Component Designer generated code

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.m_toolstrip = new BrowserToolStrip();
            this.m_line = new System.Windows.Forms.ToolStripButton();
            this.m_rectangle = new System.Windows.Forms.ToolStripButton();
            this.m_polygon = new System.Windows.Forms.ToolStripButton();
            this.m_toolstrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_toolstrip
            // 
            this.m_toolstrip.BackColor = System.Drawing.SystemColors.Control;
            this.m_toolstrip.Dock = System.Windows.Forms.DockStyle.Top;
            this.m_toolstrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.m_toolstrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.m_line,
            this.m_rectangle,
            this.m_polygon});
            this.m_toolstrip.Location = new System.Drawing.Point(0, 0);
            this.m_toolstrip.Name = "m_toolstrip";
            this.m_toolstrip.Padding = new System.Windows.Forms.Padding(0, 0, 2, 0);
            this.m_toolstrip.Size = new System.Drawing.Size(186, 25);
            this.m_toolstrip.TabIndex = 1;
            // 
            // m_line
            // 
            this.m_line.Name = "m_line";
            this.m_line.Size = new System.Drawing.Size(33, 22);
            this.m_line.Text = "Line";
            this.m_line.Click += new System.EventHandler(this.OnLineClick);
            // 
            // m_rectangle
            // 
            this.m_rectangle.Name = "m_rectangle";
            this.m_rectangle.Size = new System.Drawing.Size(63, 22);
            this.m_rectangle.Text = "Rectangle";
            this.m_rectangle.Click += new System.EventHandler(this.OnRectangleClick);
            // 
            // m_polygon
            // 
            this.m_polygon.Name = "m_polygon";
            this.m_polygon.Size = new System.Drawing.Size(55, 22);
            this.m_polygon.Text = "Polygon";
            this.m_polygon.Click += new System.EventHandler(this.OnPolygonClick);
            // 
            // MeasureToolOptionsBar
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.Controls.Add(this.m_toolstrip);
            this.Margin = new System.Windows.Forms.Padding(6);
            this.Name = "MeasureToolOptionsBar";
            this.Size = new System.Drawing.Size(186, 25);
            this.m_toolstrip.ResumeLayout(false);
            this.m_toolstrip.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
