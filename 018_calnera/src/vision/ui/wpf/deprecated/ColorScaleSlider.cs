/*
 * Paints a slider track with GDI+ using a color gradient taken from a ColorGradient's control
 * points, plus a thin histogram band drawn just above the track. The three drawing overrides each
 * build a ColorBlend from GetBlendColors and fill either the whole track or only the selected part
 * with a brush that spans the full track (or, for the track in some modes, a light gray brush).
 * Each then calls RenderHistogram with that same brush. RenderHistogram shrinks the histogram with
 * ResampleHistogram to fit the track width and passes it to the normal or two-tone renderer chosen
 * by m_renderMode. An optional range rectangle limits which histogram blocks are drawn.
 */
using calnera.ImageAbstraction;
using BrowserControls;
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using Color = System.Drawing.Color;

namespace calnera.vision.ui.wpf.deprecated
{
    /// <summary>
    /// Mutable pair of a gradient position and a color; GetBlendColors works on copies of the
    /// provider's control points so it can move positions without changing the provider.
    /// </summary>
    internal class ColorBlendColor
    {
        public float Position;

        public Color Color;

        /// <summary>
        /// Returns a gray copy at the same position whose level is the HSL brightness scaled to
        /// 0-255 and clamped; for example, pure red has brightness 0.5 and becomes gray 127. The
        /// three-argument FromArgb makes the result opaque, so the original alpha is not kept.
        /// </summary>
        public ColorBlendColor Desaturated()
        {
            int bwValue = (int)Math.Max(0, Math.Min(255, Color.GetBrightness() * 255));
            return new ColorBlendColor
            {
                Position = Position,
                Color = Color.FromArgb(bwValue, bwValue, bwValue),
            };
        }
    }

    public class ColorScaleSlider : SliderControl
    {
        /// <summary>
        /// Selects the histogram renderer in both RenderHistogram overloads; a value that matches
        /// neither case draws no histogram.
        /// </summary>
        private ColorScaleSliderHistogramRenderMode m_renderMode;

        /// <summary>
        /// Source of the gradient stops; when it is null or has no control points, the track is
        /// drawn in flat DeepSkyBlue.
        /// </summary>
        public ColorGradient ColorScaleProvider { get; set; }

        /// <summary>
        /// Sample bell-shaped counts that are shown until a histogram is assigned.
        /// </summary>
        ulong[] m_histogram = { 1, 2, 4, 7, 10, 7, 4, 2, 1 };
        public ulong[] Histogram
        {
            get => m_histogram;
            // Repaints only when a different array reference is assigned; changing entries of the
            // current array in place does not trigger Refresh.
            set
            {
                if (m_histogram != value)
                {
                    m_histogram = value;
                    Refresh();
                }
            }
        }

        public double MinimumValue { get; set; }
        public double MaximumValue { get; set; }

        /// <summary>
        /// Builds the gradient stops for the current state: a flat InactiveCaption pair when
        /// disabled, a flat DeepSkyBlue pair when the provider has no stops, and otherwise copies
        /// of the provider's control points. Provider positions are passed through unchanged, so
        /// they must be ascending and run from 0 to 1, as GDI+ requires of a ColorBlend.
        /// </summary>
        private ColorBlendColor[] GetBlendColors(System.Windows.Forms.Orientation orientation)
        {
            if (!Enabled)
            {
                return
                [
                    new ColorBlendColor
                    {
                        Color = Color.FromKnownColor(KnownColor.InactiveCaption),
                        Position = 0
                    },
                    new ColorBlendColor()
                    {
                        Color = Color.FromKnownColor(KnownColor.InactiveCaption),
                        Position = 1
                    }
                ];
            }
            if (ColorScaleProvider == null || ColorScaleProvider.ControlPoints.Length == 0)
            {
                return
                [
                    new ColorBlendColor
                    {
                        Color = Color.FromKnownColor(KnownColor.DeepSkyBlue),
                        Position = 0
                    },
                    new ColorBlendColor()
                    {
                        Color = Color.FromKnownColor(KnownColor.DeepSkyBlue),
                        Position = 1
                    }
                ];
            }
            // ToArray creates the copies once; with a deferred Select, the loop below would change
            // objects that a later enumeration recreates, and the flip would be lost.
            System.Collections.Generic.IEnumerable<ColorBlendColor> colorBlendColors = ColorScaleProvider.ControlPoints.Select(stop => new ColorBlendColor
            {
                Position = stop.Position,
                Color = stop.Color
            }).ToArray();
            // A vertical LinearGradientMode runs from top to bottom, so positions are mirrored
            // (0.25 becomes 0.75) to put the first stop at the bottom, then re-sorted so they stay
            // ascending.
            if (orientation == System.Windows.Forms.Orientation.Vertical)
            {
                foreach (var blendColor in colorBlendColors)
                {
                    blendColor.Position = 1 - blendColor.Position;
                }
                colorBlendColors = colorBlendColors.OrderBy(blendColor => blendColor.Position);
            }
            if (!Enabled)
            {
                colorBlendColors = colorBlendColors.Select(color => color.Desaturated());
            }
            return colorBlendColors.ToArray();
        }

        /// <summary>
        /// Fills the whole track background. asGradient starts true and is cleared for InRange or
        /// OutsideRange on a non-Single slider, and for AboveValue or BelowValue on a Single
        /// slider. In those cases the track is light gray and the gradient appears only where
        /// drawRange or drawSingleRange paint it.
        /// </summary>
        protected override void drawTrackGradient(
            Graphics g,
            System.Windows.Forms.Orientation orientation,
            Rectangle trackRect,
            Blend gradientBlend)
        {
            if (trackRect.IsEmpty)
            {
                return;
            }
            bool asGradient = true;
            switch (RangeVisualizationInTrack)
            {
                case RangeVisualizationType.InRange:
                case RangeVisualizationType.OutsideRange:
                    asGradient = (Type == SliderType.Single);
                    break;
                case RangeVisualizationType.AboveValue:
                case RangeVisualizationType.BelowValue:
                    asGradient = (Type != SliderType.Single);
                    break;
            }
            if (asGradient)
            {
                ColorBlendColor[] blendColors = GetBlendColors(orientation);

                ColorBlend colorBlend = new()
                {
                    Positions = blendColors.Select(blendColor => blendColor.Position).ToArray(),
                    Colors = blendColors.Select(blendColor => blendColor.Color).ToArray()
                };
                using LinearGradientBrush brush = new(
                    trackRect,
                    Color.Black,
                    Color.Black,
                    orientation == System.Windows.Forms.Orientation.Horizontal ? LinearGradientMode.Horizontal : LinearGradientMode.Vertical);
                // Assigning InterpolationColors replaces the constructor's two-color black blend
                // with the stops from GetBlendColors, spread across trackRect in the chosen
                // direction.
                brush.InterpolationColors = colorBlend;
                g.FillRectangle(brush, trackRect);
                // The histogram uses the same brush, so in normal mode each bar takes the gradient
                // color at its position.
                RenderHistogram(g, brush, orientation, trackRect);
            }
            else
            {
                using SolidBrush solidBrush = new(Color.LightGray);
                g.FillRectangle(solidBrush, trackRect);
                RenderHistogram(g, solidBrush, orientation, trackRect);
            }
        }

        /// <summary>
        /// Paints the selected interval of a two-thumb slider. The brush always spans the full
        /// trackRect, so each color stays tied to its track position whichever sub-rectangle is
        /// filled.
        /// </summary>
        protected override void drawRange(
            Graphics g,
            System.Windows.Forms.Orientation orientation,
            Rectangle trackRect,
            SolidBrush rangeBrush,
            bool asGradient,
            Blend gradientBlend)
        {
            if (trackRect.IsEmpty)
            {
                return;
            }
            ColorBlendColor[] blendColors = GetBlendColors(orientation);

            ColorBlend colorBlend = new()
            {
                Positions = blendColors.Select(blendColor => blendColor.Position).ToArray(),
                Colors = blendColors.Select(blendColor => blendColor.Color).ToArray()
            };

            // OutsideRange fills the two pieces outside the thumbs instead of the part between
            // them.
            if (RangeVisualizationInTrack == RangeVisualizationType.OutsideRange)
            {
                Rectangle rect1;
                Rectangle rect2;

                if (orientation == System.Windows.Forms.Orientation.Horizontal)
                {
                    // Horizontally, the pieces stop one pixel short of each thumb, are clamped to
                    // the track ends and are inset one pixel at top and bottom. Example: with
                    // track Left 10 and Right 110 and the thumbs at 40 and 80, rect1 starts at 10
                    // with width 29, and rect2 starts at 81 with width 28.
                    int x = Math.Max(valueToPos(LeftValue) - 1, trackRect.Left);
                    int p0 = Math.Min(valueToPos(RightValue) + 1, trackRect.Right);
                    rect1 = new Rectangle(trackRect.Left, trackRect.Top + 1, x - trackRect.Left, trackRect.Height - 2);
                    rect2 = new Rectangle(p0, trackRect.Top + 1, trackRect.Right - 1 - p0, trackRect.Height - 2);
                }
                else
                {
                    // Vertically, the RightValue position is taken as the upper boundary and the
                    // LeftValue position as the lower one: rect1 runs from the track top down to
                    // the first, and rect2 runs from the second down to the bottom.
                    int y = Math.Max(valueToPos(RightValue), trackRect.Top);
                    int y2 = Math.Min(valueToPos(LeftValue), trackRect.Bottom);
                    rect1 = new Rectangle(trackRect.Left, trackRect.Top, trackRect.Width, y - trackRect.Top);
                    rect2 = new Rectangle(trackRect.Left, y2, trackRect.Width, trackRect.Bottom - y2);
                }
                using LinearGradientBrush brush = new(
                    trackRect,
                    Color.Black,
                    Color.Black,
                    orientation == System.Windows.Forms.Orientation.Horizontal ? LinearGradientMode.Horizontal : LinearGradientMode.Vertical);
                brush.InterpolationColors = colorBlend;

                g.FillRectangle(brush, rect1);
                g.FillRectangle(brush, rect2);
                // Each piece gets its own histogram pass, limited to that piece's horizontal
                // extent.
                RenderHistogram(g, brush, orientation, trackRect, rect1);
                RenderHistogram(g, brush, orientation, trackRect, rect2);
            }
            else
            {
                Rectangle rect;
                if (orientation == System.Windows.Forms.Orientation.Horizontal)
                {
                    // Between the thumbs, x is clamped to the left end and the right edge to the
                    // last track pixel; for example, thumbs at 40 and 80 on a 10..110 track give a
                    // rectangle 40 wide starting at 40.
                    int x = Math.Max(valueToPos(LeftValue), trackRect.Left);
                    int w = Math.Min(valueToPos(RightValue), trackRect.Right - 1) - x;
                    rect = new Rectangle(x, trackRect.Top + 1, w, trackRect.Height - 2);
                }
                else
                {
                    // Vertically, the rectangle runs from the RightValue position down to the
                    // LeftValue position, clamped to the track.
                    int y = Math.Max(valueToPos(RightValue), trackRect.Top);
                    int h1 = Math.Min(valueToPos(LeftValue), trackRect.Bottom) - y;
                    rect = new Rectangle(trackRect.Left, y, trackRect.Width, h1);
                }
                using LinearGradientBrush brush = new(
                    trackRect,
                    Color.Black,
                    Color.Black,
                    orientation == System.Windows.Forms.Orientation.Horizontal ? LinearGradientMode.Horizontal : LinearGradientMode.Vertical);
                brush.InterpolationColors = colorBlend;

                g.FillRectangle(brush, rect);
                RenderHistogram(g, brush, orientation, trackRect, rect);
            }
        }

        /// <summary>
        /// Paints the filled part of a one-thumb slider with the track-wide gradient. Horizontally,
        /// BelowValue fills from the thumb to the right end and any other mode fills from the left
        /// end to the thumb. Vertically, AboveValue fills from the thumb to the bottom and any
        /// other mode fills from the top to the thumb.
        /// </summary>
        protected override void drawSingleRange(
            Graphics g,
            System.Windows.Forms.Orientation orientation,
            Rectangle trackRect,
            SolidBrush rangeBrush,
            bool asGradient,
            Blend gradientBlend)
        {
            if (trackRect.IsEmpty)
            {
                return;
            }
            ColorBlendColor[] blendColors = GetBlendColors(orientation);

            ColorBlend colorBlend = new()
            {
                Positions = blendColors.Select(blendColor => blendColor.Position).ToArray(),
                Colors = blendColors.Select(blendColor => blendColor.Color).ToArray()
            };

            Rectangle rect;
            if (orientation == System.Windows.Forms.Orientation.Horizontal)
            {
                int x, w;
                if (RangeVisualizationInTrack == RangeVisualizationType.BelowValue)
                {
                    x = Math.Max(valueToPos(Value), trackRect.Left);
                    w = trackRect.Right - 1 - x;
                }
                else
                {
                    x = trackRect.Left;
                    w = Math.Min(valueToPos(Value), trackRect.Right - 1) - x;
                }
                rect = new Rectangle(x, trackRect.Top + 1, w, trackRect.Height - 2);
            }
            else
            {
                int y, h;
                if (RangeVisualizationInTrack == RangeVisualizationType.AboveValue)
                {
                    y = Math.Max(valueToPos(Value), trackRect.Top);
                    h = trackRect.Bottom - y;
                }
                else
                {
                    y = trackRect.Top;
                    h = Math.Min(valueToPos(Value), trackRect.Bottom) - y;
                }
                rect = new Rectangle(trackRect.Left, y, trackRect.Width, h);
            }
            using LinearGradientBrush brush = new(
                trackRect,
                Color.Black,
                Color.Black,
                orientation == System.Windows.Forms.Orientation.Horizontal ? LinearGradientMode.Horizontal : LinearGradientMode.Vertical);
            brush.InterpolationColors = colorBlend;

            g.FillRectangle(brush, rect);
            RenderHistogram(g, brush, orientation, trackRect, rect);
        }

        /// <summary>
        /// Draws the histogram as a band histThickness (2) pixels high directly above trackRect,
        /// starting one pixel inside its left edge and trackRect.Width - 2 pixels wide. A null or
        /// empty histogram draws nothing.
        /// </summary>
        protected void RenderHistogram(Graphics g, Brush brush, System.Windows.Forms.Orientation orientation, Rectangle trackRect)
        {
            if (m_histogram == null || m_histogram.Length == 0) return;

            int histStart, histThickness, histEnd, histOffset;
            histStart = trackRect.Left + 1;
            histThickness = 2;
            histEnd = trackRect.Width - 2;
            histOffset = trackRect.Top - histThickness;

            // histEnd is passed as the target width, so at most about half as many bins as pixels
            // are kept.
            ulong[] resampledHistogram = ResampleHistogram(histEnd);

            switch (m_renderMode)
            {
                case ColorScaleSliderHistogramRenderMode.TwoTone: RenderTwoToneHistogram(g, resampledHistogram, histStart, histOffset, histEnd, histThickness); break;
                case ColorScaleSliderHistogramRenderMode.Normal: RenderNormalHistogram(g, brush, resampledHistogram, histStart, histOffset, histEnd, histThickness); break;
            }
        }

        /// <summary>
        /// Uses the same layout as the overload above but passes rangeRect's left and right edges,
        /// so only blocks overlapping that horizontal span are drawn.
        /// </summary>
        protected void RenderHistogram(Graphics g, Brush brush, System.Windows.Forms.Orientation orientation, Rectangle trackRect, Rectangle rangeRect)
        {
            if (m_histogram == null || m_histogram.Length == 0) return;

            int histStart, histThickness, histEnd, histOffset;
            histStart = trackRect.Left + 1;
            histThickness = 2;
            histEnd = trackRect.Width - 2;
            histOffset = trackRect.Top - histThickness;

            ulong[] resampledHistogram = ResampleHistogram(histEnd);

            switch (m_renderMode)
            {
                case ColorScaleSliderHistogramRenderMode.TwoTone: RenderTwoToneHistogram(g, resampledHistogram, histStart, histOffset, histEnd, histThickness, rangeRect.Left, rangeRect.Right); break;
                case ColorScaleSliderHistogramRenderMode.Normal: RenderNormalHistogram(g, brush, resampledHistogram, histStart, histOffset, histEnd, histThickness, rangeRect.Left, rangeRect.Right); break;
            }
        }

        /// <summary>
        /// Returns the stored array itself when width is at least the bin count; otherwise it sums
        /// bins into a power-of-two count no larger than half the width. Example: width 100 and 300
        /// bins give 2^floor(log2(50)) = 32 bins and a factor of 32/300, so bin 299 lands in
        /// floor(31.9) = 31. Totals are kept.
        /// </summary>
        protected ulong[] ResampleHistogram(int width)
        {
            if (width >= m_histogram.Length) return m_histogram;
           
            int newSize = (int)Math.Ceiling(Math.Pow(2, Math.Floor(Math.Log(width / 2, 2))));
            var newHistogram = new ulong[newSize];
            // newSize is at most width/2, which is below the bin count, so the factor is under 1
            // and every i * factor stays below newSize.
            double resampleFactor = (double)newSize / m_histogram.Length;
            for (int i = 0; i < m_histogram.Length; i++)
            {
                int newIndex = (int)Math.Floor(i * resampleFactor);
                newHistogram[newIndex] += m_histogram[i];
            }
            return newHistogram;
        }

        /// <summary>
        /// Draws one bottom-aligned bar per bin with height = height * (bin/max)^0.2; the fifth
        /// root lifts small bins, so a bin at 1/32 of the maximum gets half the height. An all-zero
        /// histogram gives scaleFactor 0 and no visible bars.
        /// </summary>
        private void RenderNormalHistogram(Graphics g, Brush brush, ulong[] resampledHistogram, int x, int y, int width, int height, int leftBorder = int.MinValue, int rightBorder = int.MaxValue)
        {
            float blockWidth = (float)width / resampledHistogram.Length;
            ulong maxBin = resampledHistogram.Max();
            float scaleFactor = maxBin == 0 ? 0f : 1f / maxBin;
            float histX = x;
            float histY = y + height;
            for (int i = 0; i < resampledHistogram.Length; i++)
            {
                // Blocks are skipped until one reaches past leftBorder, and the loop stops once a
                // block starts beyond rightBorder. A block that straddles a border is drawn whole,
                // and the default borders let every block through.
                if (histX > rightBorder) break;
                if (histX + blockWidth > leftBorder)
                {
                    float heightOfBlock = (float)(height * Math.Pow(scaleFactor * resampledHistogram[i], 0.2));
                    g.FillRectangle(brush, histX, histY - heightOfBlock, blockWidth, heightOfBlock);
                }
                histX += blockWidth;
            }
        }

        /// <summary>
        /// Shows each bin's size as shading across the full band height instead of as bar height.
        /// The colors run from BackColor through light to dark grays, and the scaled value (0 to 5
        /// band heights) picks a pair of neighbouring colors.
        /// </summary>
        private void RenderTwoToneHistogram(Graphics g, ulong[] resampledHistogram, int x, int y, int width, int height, int leftBorder = int.MinValue, int rightBorder = int.MaxValue)
        {
            System.Drawing.Color baseColor = System.Drawing.Color.DarkGray;
            System.Drawing.Color[] colors = [BackColor, System.Windows.Forms.ControlPaint.Light(baseColor, 0.8f), System.Windows.Forms.ControlPaint.Light(baseColor, 0.4f), baseColor, System.Windows.Forms.ControlPaint.Dark(baseColor, 0.2f), System.Windows.Forms.ControlPaint.Dark(baseColor, 0.6f)];
            float blockWidth = (float)width / resampledHistogram.Length;
            ulong maxBin = resampledHistogram.Max();
            float scaleFactor = maxBin == 0 ? 0f : 1f / maxBin;
            // Spans colors.Length - 1 = 5 band heights, one for each step between neighbouring
            // colors.
            float heightMultiplier = (float)height * (colors.Length - 1);
            float histX = x;
            float histY = y + height;
            Brush[] brushes = [.. (from color in colors select new System.Drawing.SolidBrush(color))];
            for (int i = 0; i < resampledHistogram.Length; i++)
            {
                if (histX > rightBorder) break;
                if (histX + blockWidth > leftBorder)
                {
                    float heightOfBlock = (float)(heightMultiplier * Math.Pow(scaleFactor * resampledHistogram[i], 0.2));
                    // Example with height 2: a bin at 1/32 of the maximum gives 10 * 0.5 = 5,
                    // brushIndex 2 and remainder 1, so the top pixel uses colors[2] and the bottom
                    // pixel uses colors[3]. Bins equal to the maximum reach index 5, where
                    // brushIndex + 1 would run past the array, so they are painted entirely in the
                    // darkest color.
                    int brushIndex = (int)(heightOfBlock / height);
                    if (brushIndex == colors.Length - 1)
                    {
                        g.FillRectangle(brushes[brushIndex], histX, y, blockWidth, height);
                    }
                    else
                    {
                        float remainderHeightOfBlock = heightOfBlock % height;
                        g.FillRectangle(brushes[brushIndex], histX, y, blockWidth, height - remainderHeightOfBlock);
                        g.FillRectangle(brushes[brushIndex + 1], histX, histY - remainderHeightOfBlock, blockWidth, remainderHeightOfBlock);
                    }
                }
                histX += blockWidth;
            }
            // The brushes are created on every call, so they are disposed here once all blocks are
            // drawn.
            foreach (var brush in brushes)
            {
                brush.Dispose();
            }
        }
    }
}
