using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using BrowserControls;
using static BrowserControls.SliderControl;


namespace calnera.eveviewer.highres
{
    /// <summary>
    /// A slider control that visualizes video memory cache usage.
    /// </summary>
    /// <remarks>
    /// The track area of the slider consists of three areas:
    /// * The left area is colored green and represents GPU video memory. This area can be rendered at interactive frame rates.
    /// * The center area is colored yellow and represents host memory (RAM). Loading data from there is slower than from GPU memory.
    /// * The right area is colored red and represents disk or even network drives. This mode can be really slow and should be avoided.
    /// The thumb handle is always positioned at the right of the green/yellow/red area and represents the current cache size and data resolution.
    /// In addition to the green/yellow/red position, there can also be a marker which overrides the usual thumb position (and the next green/yellow/red area).
    /// This can be used to highlight the minimum cache size required to display data at the desired (native) resolution.
    /// </remarks>
    [DesignerCategory("Generic")]
    internal class DataResolutionSlider : SliderControl
    {
        public float GreenPos = 0.0f;
        public float YellowPos = 0.4f;
        public float MarkerPos = float.NaN;

        /// <summary>
        /// Tooltip text is set once through the base implementation, because the overrides below
        /// ignore later tooltip calls.
        /// </summary>
        public DataResolutionSlider()
        {
            this.ShowCurrentValueToolTip = true;
            string toolTip = "Green: Fastest rendering using graphics memory\r\nYellow: Fast rendering using system memory\r\nRed: Slow rendering, reloading data from disk";
            base.showToolTip(null, toolTip);
            this.ShowCurrentValueToolTip = false; // Don't override manual tooltip content
        }

        protected override Blend createGradientBlend()
        {
            // No gradient blend is used; the track is painted as solid green, yellow and red bands
            // instead.
            return null;
        }

        protected override void drawTrackGradient(Graphics g, Orientation orientation, Rectangle trackRect, Blend gradientBlend)
        {
            Rectangle green = trackRect;
            Rectangle yellow = trackRect;
            Rectangle red = trackRect;

            switch (orientation)
            {
                case Orientation.Horizontal:
                    // GreenPos and YellowPos are fractions from 0 to 1 of the track length. Red
                    // takes the rest, so rounding never leaves a gap at the end.
                    green.Width = (int)Math.Round(trackRect.Width * GreenPos);
                    yellow.X = green.Right;
                    yellow.Width = (int)Math.Round(trackRect.Width * (YellowPos - GreenPos));
                    red.X = yellow.Right;
                    red.Width = trackRect.Right - red.X;
                    break;

                case Orientation.Vertical:
                    green.Height = (int)Math.Round(trackRect.Height * GreenPos);
                    yellow.Y = green.Bottom;
                    yellow.Height = (int)Math.Round(trackRect.Height * (YellowPos - GreenPos));
                    red.Y = yellow.Bottom;
                    red.Height = trackRect.Bottom - red.Y;
                    break;
            }

            g.FillRectangle(Brushes.Green, green);
            g.FillRectangle(Brushes.Yellow, yellow);
            g.FillRectangle(Brushes.Red, red);

            // Draw marker
            if (!float.IsNaN(MarkerPos))
            {
                // The marker is placed along the track width and drawn as a small triangle just
                // above the track. It assumes horizontal orientation even when the bands are drawn
                // vertically.
                int x = trackRect.Left + (int)Math.Round((trackRect.Width - 1) * MarkerPos);
                int yt = trackRect.Top - 3;
                Point[] points = new Point[] { new Point(x, yt), new Point(x + 3, yt - 3), new Point(x - 3, yt - 3) };
                g.DrawPolygon(Pens.DarkGray, points);
                g.FillPolygon(Brushes.DarkGray, points);
            }
        }

        /// <summary>
        /// The overrides do nothing, so value tooltips never replace the fixed colour legend.
        /// </summary>
        protected override void showToolTip(object tag, string text)
        {
        }

        protected override void hideToolTip()
        {
        }
    }
}
