/*
 * Composes a Canvas, a horizontal scroll bar and three labels into a viewer that draws a
 * MultiCurveModel. A viewport change from the model shows or hides the scroll bar, sets its range,
 * refreshes the edge labels and invalidates the canvas; a content change only invalidates. In the
 * other direction, canvas resizes and scroll bar moves edit a copy of the viewport and assign it
 * back to the model, which raises the viewport event again. Canvas painting is handed to the model
 * inside the canvas padding. Mouse movement shows the native coordinate under the pointer in the
 * center label, and a private layout engine places the children by name.
 */
using Microsoft.Extensions.Logging;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.Layout;

namespace calnera.curvecontrol
{
    /// <summary>
    /// This class implements a control layout as follows:
    /// 
    /// 
    ///  +-Canvas-------------------------------------------+
    ///  |                                                  |
    ///  |                                                  |
    ///  |                                                  |
    ///  |                                                  |
    ///  +-HScrollBar---------------------------------------+
    ///  |                                                  |
    ///  +-m_leftL--------+-m_centerL--------+--m_rightL----+
    ///  
    /// </summary>
    [DesignerCategory("Generic")]
    public class MultiCurveControl : Panel
    {
        /// <summary>
        /// Chooses how edge and center labels are formatted; None leaves their text untouched.
        /// </summary>
        private MultiCurveLabelUpdate m_labelUpdate;
        private MultiCurveModel m_model;
        private System.Windows.Forms.Label m_leftLabel;
        private System.Windows.Forms.Label m_rightLabel;
        private System.Windows.Forms.Label m_centerLabel;
        private System.Windows.Forms.HScrollBar m_hScrollBar;
        private Canvas m_canvas;
        /// <summary>
        /// False until InitializeComponent has created the child controls; viewport handling is
        /// skipped while it is false.
        /// </summary>
        private bool m_controlInitialized;
        private bool m_showTextArea;

        public MultiCurveControl()
            : base()
        {
            m_controlInitialized = false;
            // The model is set before the child controls exist, and the cleared flag makes the
            // viewport handler return early instead of touching the scroll bar and canvas.
            Model = new MultiCurveModel();
            InitializeComponent();
            // LabelUpdate and ShowTextArea are set only after InitializeComponent because both
            // write to the labels.
            LabelUpdate = MultiCurveLabelUpdate.Integer;
            m_controlInitialized = true;
            ShowTextArea = true;
        }

        /// <summary>
        /// Returning the shared engine replaces the default anchor-based layout, so the Anchor and
        /// Location values in InitializeComponent are only starting values that the engine
        /// overrides.
        /// </summary>
        public override LayoutEngine LayoutEngine
        {
            get
            {
                return MultiCurveControlLayoutEngine.Instance;
            }
        }

        public MultiCurveLabelUpdate LabelUpdate
        {
            get
            {
                return m_labelUpdate;
            }
            set
            {
                if (m_labelUpdate == value) return;
                bool defined = value != MultiCurveLabelUpdate.None;
                m_labelUpdate = value;
                // Switching to None keeps whatever text the labels last showed instead of clearing
                // it; the other modes refresh the edge labels at once from the current viewport.
                if (defined && m_model != null) UpdateLabels(m_model.Viewport);
            }
        }

        public Canvas Canvas
        {
            get
            {
                return m_canvas;
            }
        }

        public String LeftText
        {
            get
            {
                return m_leftLabel.Text;
            }
            set
            {
                m_leftLabel.Text = value;
            }
        }

        public String RightText
        {
            get
            {
                return m_rightLabel.Text;
            }
            set
            {
                m_rightLabel.Text = value;
            }
        }

        public String CenterText
        {
            get
            {
                return m_centerLabel.Text;
            }
            set
            {
                m_centerLabel.Text = value;
            }
        }

        public bool ShowTextArea
        {
            get
            {
                return m_showTextArea;
            }
            set
            {
                // The layout engine reads this flag to decide whether to reserve room for the
                // labels below the canvas.
                m_showTextArea = value;
                m_centerLabel.Visible = value;
                m_leftLabel.Visible = value;
                m_rightLabel.Visible = value;
            }
        }

        public MultiCurveModel Model
        {
            get
            {
                return m_model;
            }
            set
            {
                // Unsubscribing from the old model first stops it from repainting or rescrolling
                // this control after it is replaced.
                if (m_model != null)
                {
                    m_model.ViewportChanged -= handleViewportChanged;
                    m_model.Changed -= HandleModelChanged;
                }
                m_model = value;
                if (m_model != null)
                {
                    m_model.ViewportChanged += handleViewportChanged;
                    m_model.Changed += HandleModelChanged;
                }
                // Runs the viewport handler once for the new model so scroll bar and labels match
                // it, except during construction when the flag is still false; a null model hides
                // the scroll bar.
                handleViewportChanged(m_model, EventArgs.Empty);
            }
        }

        private void HandleModelChanged(object? sender, ModelChangedEventArgs e)
        {
            // Content changes only need a repaint, so the canvas invalidate is passed to
            // BrowserUI.RunAsync instead of touching the scroll bar or labels.
            BrowserUI.RunAsync(m_canvas.Invalidate);
        }

        private void handleViewportChanged(object sender, EventArgs e)
        {
            if (!m_controlInitialized) return;
            if (m_model == null)
            {
                m_hScrollBar.Visible = false;
            }
            else
            {
                // Layout is suspended while the scroll bar's visibility changes and resumed with a
                // layout pass, so the engine resizes the canvas once, and that resize in turn
                // feeds handleResizeCanvas.
                SuspendLayout();
                Viewport viewport = m_model.Viewport;
                Rectangle scaled = Rectangle.Round(viewport.ScaledSize);
                Rectangle shown = Rectangle.Round(viewport.ViewSize);
                // The scroll bar appears only when the scaled content is wider than the view. For
                // scaled bounds 0 to 1000 and a view 250 wide starting at 300, it gets Minimum 0,
                // Maximum 1000, Value 300 and LargeChange 250, so its highest reachable Value is
                // 1000 - 250 + 1 = 751.
                if (viewport.ScaledSize.Width > viewport.ViewSize.Width)
                {
                    m_hScrollBar.Visible = true;
                    m_hScrollBar.Minimum = scaled.Left;
                    m_hScrollBar.Maximum = scaled.Right;
                    // Setting Value can raise ValueChanged and re-enter through
                    // handleScrollbarChanged, which assigns the viewport again; the model setter
                    // raises ViewportChanged only when the value differs.
                    m_hScrollBar.Value = shown.Left;
                    m_hScrollBar.LargeChange = shown.Width;
                }
                else
                {
                    m_hScrollBar.Visible = false;
                }
                UpdateLabels(viewport);
                m_canvas.Invalidate();
                ResumeLayout(true);
            }
        }

        private void UpdateLabels(Viewport viewport)
        {
            switch (LabelUpdate)
            {
                case MultiCurveLabelUpdate.None:
                    // Nothing!
                    break;
                // Integer mode widens the range outward to whole numbers and formats with group
                // separators of the current culture. Under an English culture, a native range of
                // 12.7 to 1234.2 shows 12 and 1,235.
                case MultiCurveLabelUpdate.Integer:
                    LeftText = Math.Floor(viewport.NativeViewSize.Left).ToString("N0");
                    RightText = Math.Ceiling(viewport.NativeViewSize.Right).ToString("N0");
                    break;
                case MultiCurveLabelUpdate.Float:
                    // Float mode prints the raw values with the default format.
                    LeftText = viewport.NativeViewSize.Left.ToString();
                    RightText = viewport.NativeViewSize.Right.ToString();
                    break;
            }
        }

        private void handlePaintCanvas(object sender, PaintEventArgs e)
        {
            try
            {
                // create canvas padding
                Padding padding = m_canvas.Padding;
                Rectangle area = m_canvas.ClientRectangle;
                Region savedRegion = null;
                // With padding, the Graphics is clipped to the inner area and its origin is moved
                // to the padding corner, so the model draws from (0,0) in view coordinates. The
                // clip is one pixel wider and taller than the inner area, which matches the model
                // filling ViewSize plus one. A 379 pixel wide canvas with 5 pixels of padding per
                // side gets a view width of 369 from handleResizeCanvas and a clip 370 wide
                // starting at x 5.
                if (padding.Horizontal > 0 || padding.Vertical > 0)
                {
                    // Saved so the clip can be put back once the model has drawn.
                    savedRegion = e.Graphics.Clip;
                    area.X += padding.Left;
                    area.Y += padding.Top;
                    area.Width -= padding.Horizontal - 1;
                    area.Height -= padding.Vertical - 1;
                    e.Graphics.Clip = new Region(area);
                    e.Graphics.TranslateTransform(padding.Left, padding.Top);
                }

                // issue paint call
                Model.Paint(e);

                // restore padding
                if (padding.Horizontal > 0 || padding.Vertical > 0)
                {
                    // Undoing the translation and clip matters because Canvas.OnPaint hands the
                    // same Graphics to its tools after this Paint event, and they draw in unpadded
                    // canvas coordinates.
                    e.Graphics.TranslateTransform(-padding.Left, -padding.Top);
                    e.Graphics.Clip = savedRegion;
                }
            }
            catch (Exception ex)
            {
                // If the model's paint fails, an error line is drawn at the top left and a log
                // entry is written, instead of the exception escaping the paint handler.
                e.Graphics.DrawString("Error while updating curve.", this.Font, Brushes.DarkRed, 5.0f, 5.0f);
                LogManager.GetLogger(GetType()).Error("Error while painting MultiCurveControl", ex); 
            }
        }

        /// <summary>
        /// Runs on both Resize and PaddingChanged, so the view matches the canvas area inside the
        /// padding. Assigning the edited viewport back raises ViewportChanged when it differs,
        /// which refreshes the scroll bar and labels.
        /// </summary>
        private void handleResizeCanvas(object sender, EventArgs e)
        {
            Viewport viewport = Model.Viewport;
            System.Drawing.SizeF newSize = m_canvas.ClientSize;
            Padding padding = m_canvas.Padding;
            newSize.Width -= padding.Horizontal;
            newSize.Height -= padding.Vertical;
            viewport.ResizeView(newSize);
            Model.Viewport = viewport;
        }

        private void handleScrollbarChanged(object sender, EventArgs e)
        {
            Viewport viewport = Model.Viewport;
            // Only the horizontal position is driven by the scroll bar; the view moves to the
            // bar's Value with a vertical position of 0.
            viewport.MoveViewTo(m_hScrollBar.Value, 0);
            Model.Viewport = viewport;
        }

        private void handleCanvasMouseMove(object sender, MouseEventArgs e)
        {
            Padding padding = m_canvas.Padding;
            // Mouse coordinates are shifted by the padding to match the origin the model paints
            // from.
            PointF point = new Point(e.X - padding.Left, e.Y - padding.Top);
            Viewport viewport = Model.Viewport;
            PointF native = viewport.ViewToNative(point);
            RectangleF range = viewport.NativeViewSize;

            // Outside the native range the center label is cleared rather than showing a
            // coordinate beyond the data.
            if (native.X < range.Left || native.X > range.Right ||
                native.Y < range.Top || native.Y > range.Bottom)
            {
                m_centerLabel.Text = string.Empty;
                return;
            }
            
            // Native Y is mirrored within the viewport's Size so that values grow upward on
            // screen; with Size running from 0 to 255, a native Y of 55 becomes 200.
            native.Y = viewport.Size.Bottom - (native.Y - viewport.Size.Top);
            // Truncation drops the fraction, so 12.9 shows as 12 in Integer mode, while Float mode
            // keeps the unrounded values.
            Point roundPoint = Point.Truncate(native);
            switch (LabelUpdate)
            {
                case MultiCurveLabelUpdate.None:
                    m_centerLabel.Text = String.Empty;
                    break;
                case MultiCurveLabelUpdate.Integer:
                    m_centerLabel.Text = roundPoint.X.ToString() + "," + roundPoint.Y.ToString();
                    break;
                case MultiCurveLabelUpdate.Float:
                    m_centerLabel.Text = native.X.ToString() + "," + native.Y.ToString();
                    break;
            }
        }

        private void handleCanvasMouseLeave(object sender, EventArgs e)
        {
            // Clears the coordinate readout when the pointer leaves, since no further MouseMove
            // would do so.
            m_centerLabel.Text = String.Empty;
        }

        /// <summary>
        /// Creates the children and wires their events. The Name strings set here are the keys the
        /// layout engine uses to find each child, so renaming one breaks layout.
        /// </summary>
        private void InitializeComponent()
        {
            m_leftLabel = new System.Windows.Forms.Label();
            m_rightLabel = new System.Windows.Forms.Label();
            m_centerLabel = new System.Windows.Forms.Label();
            m_hScrollBar = new System.Windows.Forms.HScrollBar();
            m_canvas = new calnera.curvecontrol.Canvas();
            this.SuspendLayout();
            //
            // m_leftLabel
            // 
            m_leftLabel.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Left)));
            m_leftLabel.AutoSize = true;
            m_leftLabel.Location = new System.Drawing.Point(3, 177);
            m_leftLabel.Name = "m_leftLabel";
            m_leftLabel.Size = new System.Drawing.Size(35, 13);
            m_leftLabel.TabIndex = 0;
            m_leftLabel.Text = "";
            // 
            // m_rightLabel
            // 
            m_rightLabel.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            m_rightLabel.AutoSize = true;
            m_rightLabel.Location = new System.Drawing.Point(341, 177);
            m_rightLabel.Name = "m_rightLabel";
            m_rightLabel.Size = new System.Drawing.Size(35, 13);
            m_rightLabel.TabIndex = 1;
            m_rightLabel.Text = "";
            m_rightLabel.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // m_centerLabel
            // 
            m_centerLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom)));
            m_centerLabel.AutoEllipsis = true;
            m_centerLabel.Location = new System.Drawing.Point(44, 177);
            m_centerLabel.Name = "m_centerLabel";
            m_centerLabel.Size = new System.Drawing.Size(291, 13);
            m_centerLabel.TabIndex = 2;
            m_centerLabel.Text = "";
            m_centerLabel.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // m_hScrollBar
            // 
            m_hScrollBar.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            m_hScrollBar.Location = new System.Drawing.Point(0, 164);
            m_hScrollBar.Name = "m_hScrollBar";
            m_hScrollBar.Size = new System.Drawing.Size(379, 13);
            m_hScrollBar.TabIndex = 3;
            m_hScrollBar.ValueChanged += new System.EventHandler(this.handleScrollbarChanged);
            // 
            // m_canvas
            // 
            m_canvas.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right));
            m_canvas.Location = new System.Drawing.Point(0, 0);
            m_canvas.Margin = new System.Windows.Forms.Padding(0);
            m_canvas.Name = "m_canvas";
            m_canvas.Size = new System.Drawing.Size(379, 164);
            m_canvas.TabIndex = 4;
            m_canvas.Paint += new System.Windows.Forms.PaintEventHandler(this.handlePaintCanvas);
            m_canvas.Resize += new System.EventHandler(this.handleResizeCanvas);
            m_canvas.PaddingChanged += new System.EventHandler(this.handleResizeCanvas);
            m_canvas.MouseMove += new System.Windows.Forms.MouseEventHandler(this.handleCanvasMouseMove);
            m_canvas.MouseLeave += new System.EventHandler(this.handleCanvasMouseLeave);
            // 
            // MultiCurveControl
            // 
            this.Controls.Add(m_hScrollBar);
            this.Controls.Add(m_centerLabel);
            this.Controls.Add(m_rightLabel);
            this.Controls.Add(m_leftLabel);
            this.Controls.Add(m_canvas);
            this.Name = "MultiCurveControl";
            this.Size = new System.Drawing.Size(379, 190);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }

    /// <summary>
    /// Places the edge labels in the bottom corners, the center label between them, the scroll bar
    /// above the labels when it is visible, and the canvas over the rest.
    /// </summary>
    internal class MultiCurveControlLayoutEngine : LayoutEngine
    {
        /// <summary>
        /// One instance serves every control, since the engine keeps no per-control state.
        /// </summary>
        public static LayoutEngine Instance = new MultiCurveControlLayoutEngine();

        private MultiCurveControlLayoutEngine() : base()
        { }

        public override bool Layout(object container, LayoutEventArgs layoutEventArgs)
        {
            // The container must be a MultiCurveControl whose children carry the names set in
            // InitializeComponent.
            MultiCurveControl control = (container as MultiCurveControl);
            Size containerSize = control.ClientSize;
            Control leftLabel = control.Controls["m_leftLabel"];
            Control rightLabel = control.Controls["m_rightLabel"];
            Control centerLabel = control.Controls["m_centerLabel"];
            Control hScrollBar = control.Controls["m_hScrollBar"];
            Control canvas = control.Controls["m_canvas"];

            // Edge labels are measured against half the client width, less the center label's
            // margins, and a 13 pixel height.
            Size reserveSize = new Size(containerSize.Width / 2 - centerLabel.Margin.Horizontal, 13);
            Rectangle leftBounds = new Rectangle(Point.Empty, leftLabel.GetPreferredSize(reserveSize));
            Rectangle rightBounds = new Rectangle(Point.Empty, rightLabel.GetPreferredSize(reserveSize));
            Rectangle centerBounds = new Rectangle(Point.Empty, Size.Empty);

            // The union of two rectangles at the origin takes the larger width and the larger
            // height, so both edge labels get the same size: 40x13 and 60x15 give 60x15 for each,
            // which keeps the center label centred.
            leftBounds = Rectangle.Union(leftBounds, rightBounds);
            rightBounds = leftBounds;

            leftBounds.Y = containerSize.Height - leftBounds.Height;
            rightBounds.Y = leftBounds.Y;
            centerBounds.Y = leftBounds.Y;
            leftLabel.Bounds = leftBounds;

            rightBounds.X = containerSize.Width - leftBounds.Width;
            rightLabel.Bounds = rightBounds;

            Padding centerMargin = centerLabel.Margin;
            centerBounds.X = leftBounds.Right + centerMargin.Left;
            // The center label takes what the two edge labels and its own margins leave. At a
            // width of 379, with 60 pixel edge labels and margins of 3 per side, the center label
            // is 253 wide and starts at x 63.
            centerBounds.Width = containerSize.Width - leftBounds.Width - rightBounds.Width - centerMargin.Horizontal;
            centerBounds.Height = leftBounds.Height;
            centerLabel.Bounds = centerBounds;

            Padding canvasMargin = canvas.Margin;
            // With the text area hidden, the labels are still placed but no space is reserved for
            // them, so the scroll bar or canvas reaches the bottom edge.
            int labelsTop = control.ShowTextArea ? leftBounds.Top : containerSize.Height;
            // A hidden scroll bar is not moved, and its space goes to the canvas.
            if (hScrollBar.Visible)
            {
                hScrollBar.Left = canvasMargin.Left;
                hScrollBar.Width = containerSize.Width - canvasMargin.Horizontal;
                hScrollBar.Top = labelsTop - hScrollBar.Height;
                canvas.Height = hScrollBar.Top - canvasMargin.Vertical;
            }
            else
            {
                canvas.Height = labelsTop - canvasMargin.Vertical;
            }
            canvas.Left = canvasMargin.Left;
            canvas.Top = canvasMargin.Top;
            canvas.Width = containerSize.Width - canvasMargin.Horizontal;

            // False tells the parent that no further layout pass is needed.
            return false;
        }
    }
}
