/*
 * Draws a horizontal slider inside a tool strip item and keeps its Value clamped to the range 0 to
 * 1. Pressing or dragging with the left button over the item maps the pointer's X to a value.
 * After the first move over the item, mouse moves on the parent drop-down wired up by SetParent
 * keep adjusting the value until the parent's visibility changes or OnParentClosed is called. The
 * wheel on the parent steps the value by 0.05.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;

namespace calnera.analysis.ui.settings
{
    /// <summary>
    /// A custom ToolStripItem that hosts a custom slider control.
    /// </summary>
    public class SliderToolStripItem : ToolStripItem
    {
        private const int ThumbWidth = 10;
        private const int ThumbHeight = 3;
        private bool m_handleParentMouseMove;

        public SliderToolStripItem()
        {
            Size = new Size(150, 20);
            // The field initializer's 0.5 is overwritten here, so a new slider starts at 1.0.
            m_value = 1.0;
            Margin = new Padding(0);
            Padding = new Padding(0);
        }

        /// <summary>
        /// This item has no need for selection.
        /// </summary>
        public override bool CanSelect
        {
            get { return DesignMode; }
        }

        public override Size GetPreferredSize(Size constrainingSize)
        {
            Size size = base.GetPreferredSize(constrainingSize);
            size.Width = Math.Max(150, size.Width);
            size.Height = 17;

            return size;
        }

        private double m_value = 0.5;

        public double Value
        {
            get { return m_value; }
            set
            {
                // Clamping means -0.2 stores 0 and 1.3 stores 1. Owner is refreshed only on a real
                // change, but ValueChanged is raised on every set.
                var normalized = Math.Min(Math.Max(0.0, value), 1.0);
                if (normalized != m_value)
                {
                    m_value = normalized;
                    if (Owner != null)
                        Owner.Refresh();
                }
                OnValueChanged(EventArgs.Empty);
            }
        }
        
        public event EventHandler ValueChanged;
        
        public void SetParent(ToolStripDropDown parent)
        {
            parent.MouseMove += OnParentMouseMove;
            parent.MouseWheel += OnParentMouseWheel;
            // Hiding or showing the drop-down ends any drag carried over from the item.
            parent.VisibleChanged += (s, e) => { m_handleParentMouseMove = false; };
        }

        private void OnParentMouseMove(object sender, MouseEventArgs e)
        {
            if (m_handleParentMouseMove)
            {
                AdjustValue(e);
            }
        }

        private void OnParentMouseWheel(object sender, MouseEventArgs e)
        {
            // Only the sign of Delta is used, so each wheel event moves the value by 0.05, and
            // Value clamps the result.
            Value += (e.Delta < 0 ? -0.05 : 0.05);
        }

        public void OnParentClosed()
        {
            m_handleParentMouseMove = false;
        }

        /// <summary>
        /// Handle OnPaint to draw our slider control when the item needs to be painted.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPaint(PaintEventArgs e)
        {
            Rectangle sliderBounds = SliderRectangle;
            Rectangle trackBounds = new Rectangle(sliderBounds.X, sliderBounds.Height / 2, sliderBounds.Width, 3);
            TrackBarRenderer.DrawHorizontalTrack(e.Graphics, trackBounds);
            // With the constructor's 150 x 20 size, the slider area is 137 pixels wide starting at
            // X = 7. Value 0.5 gives Math.Round(68.5) = 68 (rounded to even), which puts the
            // thumb's left edge at 7 + 68 - 5 = 70.
            int thumbX = (int)Math.Round(sliderBounds.Width * Value);
            Rectangle thumbBounds = new Rectangle(
                sliderBounds.X + thumbX - (ThumbWidth / 2),
                sliderBounds.Y,
                ThumbWidth,
                sliderBounds.Height);
            TrackBarRenderer.DrawBottomPointingThumb(e.Graphics, thumbBounds, TrackBarThumbState.Pressed);
        }
        
        /// <summary>
        /// Allow the slider to be dragged to the new location by a mouse down event.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            AdjustValue(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            AdjustValue(e);
            // This is set after the first move over the item, so later moves reported by the
            // parent drop-down continue the drag.
            m_handleParentMouseMove = true;
        }

        protected virtual void OnValueChanged(EventArgs e)
        {
            EventHandler handler = ValueChanged;

            handler?.Invoke(this, e);
        }

        /// <summary>
        /// Gets the rectangle corresponding to the area that the slider should occupy.
        /// </summary>
        protected Rectangle SliderRectangle
        {
            get
            {
                Rectangle bounds = new Rectangle(Point.Empty, Size);
                // For a 150 x 20 item this gives X 7, Y 2, width 137 and height 16, leaving half a
                // thumb of room on each side so the thumb can reach both ends.
                return new Rectangle(
                    bounds.X + 2 + (ThumbWidth / 2), 
                    bounds.Y + 2,
                    bounds.Width - ThumbWidth - 3 /* one extra so we don't clip on the right-hand side */,
                    bounds.Height - 4);
            }
        }

        private void AdjustValue(MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                Rectangle sliderBounds = SliderRectangle;
                // With that rectangle, X = 7 gives 0 and X = 144 gives 1, and points outside are
                // clamped by Value; buttons other than the left one change nothing.
                Value = (double)(e.X - sliderBounds.Left) / sliderBounds.Width;
            }
        }
    }
}
