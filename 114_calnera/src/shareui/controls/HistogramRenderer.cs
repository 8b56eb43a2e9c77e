namespace calnera.shareui.controls
{
    using System;
    using System.Windows;
    using System.Windows.Media;

    /// <summary>
    /// Contains the implementation of rendering mechanisms for a <see cref="HistogramView"/>.
    /// </summary>
    public class HistogramRenderer
    {
        /// <summary>
        /// Gets the default background color <see cref="Brush"/>.
        /// </summary>
        /// <returns>Returns the default background color.</returns>
        public static Brush GetDefaultBackground()
        {
            return new SolidColorBrush(Colors.Black);
        }

        /// <summary>
        /// Gets the default <see cref="Pen"/> for rendering grid lines.
        /// </summary>
        /// <returns>Returns the default <see cref="Pen"/> configuration for grid line pen.</returns>
        public static Pen GetDefaultGrid()
        {
            var pen = new Pen(new SolidColorBrush(Colors.White) { Opacity = 0.25 }, 1) { DashStyle = DashStyles.Dot };

            return pen;
        }

        /// <summary>
        /// Renders the background into the given <see cref="DrawingContext"/>.
        /// </summary>
        /// <param name="context">The target <see cref="DrawingContext"/>.</param>
        /// <param name="background">The background <see cref="Brush"/>.</param>
        /// <param name="grid">The pen for painting the background grid.</param>
        /// <param name="rect">The <see cref="Rect"/> to render the background to.</param>
        public static void RenderBackground(DrawingContext context, Brush background, Pen grid, Rect rect)
        {
            context.DrawRectangle(background, null, rect);

            if (grid != null)
            {
                // Grid lines sit at the quarter, half and three-quarter positions; rounding and
                // then adding 0.5 centres a 1-pixel pen on a device pixel so the dotted line stays
                // sharp instead of blurring across two pixels.
                var yOffsets = new[]
                {
                    Math.Round(rect.Y + rect.Height * 0.25) + 0.5,
                    Math.Round(rect.Y + rect.Height * 0.5) + 0.5,
                    Math.Round(rect.Y + rect.Height * 0.75) + 0.5
                };
                var xOffsets = new[]
                {
                    Math.Round(rect.X + rect.Width * 0.25) + 0.5,
                    Math.Round(rect.X + rect.Width * 0.5) + 0.5,
                    Math.Round(rect.X + rect.Width * 0.75) + 0.5
                };
                // The outer bounds are pushed half a pixel past the rounded edges so each grid
                // line reaches fully to both sides of the rect.
                var left = Math.Round(rect.Left) - 0.5;
                var right = Math.Round(rect.Right) + 0.5;
                var top = Math.Round(rect.Top) - 0.5;
                var bottom = Math.Round(rect.Bottom) + 0.5;

                foreach (var y in yOffsets)
                {
                    context.DrawLine(grid, new Point(left, y), new Point(right, y));
                }

                foreach (var x in xOffsets)
                {
                    context.DrawLine(grid, new Point(x, top), new Point(x, bottom));
                }
            }
        }

        /// <summary>
        /// Renders a histogram with given parameters into the given <see cref="DrawingContext"/>.
        /// </summary>
        /// <param name="context">The target <see cref="DrawingContext"/>.</param>
        /// <param name="rect">The <see cref="Rect"/> area to render the histogram into.</param>
        /// <param name="data">The <see cref="HistogramDisplayData"/> to render.</param>
        /// <param name="range">The <see cref="HistogramIntensityRange"/> to render.</param>
        /// <param name="logarithmicScaling">Indicates if the histogram should be rendered with logarithmic value scaling.</param>
        /// <param name="lineStyle">Indicates if the histogram should be rendered in line style.</param>
        public static void RenderHistogram(DrawingContext context, Rect rect, HistogramDisplayData data, HistogramIntensityRange range, bool logarithmicScaling, bool lineStyle)
        {
            if (data == null)
            {
                return;
            }

            // rescale the histogram data to match the rect size
            data.Resize(rect.Size, range, logarithmicScaling);

            // render each histogram
            foreach (var histogram in data.Rows)
            {
                RenderHistogramRow(context, rect, histogram, range, lineStyle);
            }
        }

        /// <summary>
        /// Returns null when there is no data or the point lies outside the rect; otherwise returns
        /// one entry for each row whose drawn area holds the point, which may be none.
        /// </summary>
        public static HistogramHitTestResult GetHitTest(Rect rect, HistogramDisplayData data, HistogramIntensityRange intensityRange, Point p)
        {
            if (data == null || !rect.Contains(p))
            {
                return null;
            }

            var result = new HistogramHitTestResult();

            foreach (var histogram in data.Rows)
            {
                var fullRes = histogram.RawData;
                var displayed = histogram.Resampled;

                if (displayed == null || displayed.Length == 0)
                {
                    continue;
                }

                // The row transform narrows the rect when the intensity range reaches past the
                // row's data, so a copy is passed to keep the full rect for the next row.
                var rect2 = rect;
                int start, end;
                double scaleX, scaleY;

                GetRenderTransform(histogram, intensityRange, ref rect2, out start, out end, out scaleX, out scaleY);

                if (end <= start || !rect2.Contains(p))
                {
                    continue;
                }

                // Maps the x position to a bin index: with rect2.X = 10, scaleX = 4 and start = 5,
                // a point at x = 23 gives 5 + 3 = 8.
                var index = start + (int)Math.Truncate((p.X - rect2.X) / scaleX);

                if (index < 0 || index >= displayed.Length)
                {
                    continue;
                }

                var range = histogram.RawDataRange;
                // Integer division, so factor is the whole number of raw bins per displayed bin;
                // e.g. 4096 raw and 256 displayed give 16, and the intensity span of bin 3 is
                // 3*16/4096 to 4*16/4096 of the range size, offset by range.Min.
                var factor = fullRes.Length / displayed.Length;
                var intensityStart = index * factor / (double)fullRes.Length * range.Size + range.Min;
                var intensityEnd = (index + 1) * factor / (double)fullRes.Length * range.Size + range.Min;

                result.Entries.Add(new HistogramHitTestResultEntry()
                {
                    Row = histogram,
                    Count = displayed[index],
                    IntensityStart = intensityStart,
                    IntensityEnd = intensityEnd,
                });
            }

            return result;
        }
        
        /// <summary>
        /// Renders a single histogram into the given <see cref="DrawingContext"/> using the given <see cref="HistogramIntensityRange"/>.
        /// </summary>
        /// <param name="context">The target <see cref="DrawingContext"/>.</param>
        /// <param name="rect">The <see cref="Rect"/> area to render the histogram into.</param>
        /// <param name="histogramData">The histogram to render.</param>
        /// <param name="intensityRange">The intensity range to clip the rendered histogram to.</param>
        /// <param name="lineStyle">Indicates if the histrogram should be rendered in line style.</param>
        private static void RenderHistogramRow(DrawingContext context, Rect rect, HistogramDisplayDataRow histogramData, HistogramIntensityRange intensityRange, bool lineStyle)
        {
            var data = histogramData.ScaledDisplayData;

            if (data == null)
            {
                return;
            }

            // both ScaledData and ranges are as wide as rect now

            int start, end;
            double scaleX, scaleY;

            GetRenderTransform(histogramData, intensityRange, ref rect, out start, out end, out scaleX, out scaleY);

            // value(scaledData[x]) should be rendered at (rect.X + x, rect.Y + rect.Height - value(scaledData[x])

            var x = rect.X;
            var y = rect.Y;
            var geometry = new StreamGeometry();

            // the the bottom left corner of the clip rect as the beginning of the shape

            using (var context2 = geometry.Open())
            {
                // The figure starts at the bottom-left corner so that the filled area runs down to
                // the baseline.
                context2.BeginFigure(new Point(x, y + rect.Height), isFilled: true, isClosed: false);

                // index walks the data from start to end while index2 counts the drawn steps from
                // the left edge of the rect.
                for (int index = start, index2 = 0; index < end; index++, index2++)
                {
                    var value = scaleY * data[index];

                    var point1 = new Point(x + index2 * scaleX, y + rect.Height - value);
                    var point2 = new Point(x + (index2 + 1) * scaleX, y + rect.Height - value);

                    // Each bin is drawn as a flat step between its left and right edge. The rising
                    // edge into the first bin is not stroked, so the outline pen never draws up
                    // the left side.
                    context2.LineTo(point1, (index2 > 0), false);
                    context2.LineTo(point2, true, false);
                }

                // close the shape at its bottom right corner

                context2.LineTo(new Point(x + (end - start) * scaleX, y + rect.Height), false, false);
            }

            // The outline pen is passed only in line style; otherwise only the fill is drawn.
            context.DrawGeometry(histogramData.Fill, lineStyle ? histogramData.TopLine : null, geometry);
        }

        /// <summary>
        /// Gets the render transformation for the supplied histogram and intensity range.
        /// </summary>
        /// <param name="histogramData">Histogram instance to get the transformation calculation for.</param>
        /// <param name="intensityRange">Intensity range instance.</param>
        /// <param name="rect">The <see cref="Rect"/> instance to render the histogram to.</param>
        /// <param name="start">The calulcated start index to render at.</param>
        /// <param name="end">The calculated end index to render at.</param>
        /// <param name="scaleX">The calculated horizontal histogram value to visual point scaling.</param>
        /// <param name="scaleY">The calculated vertical histogram value to visual point scaling.</param>
        private static void GetRenderTransform(HistogramDisplayDataRow histogramData, HistogramIntensityRange intensityRange, ref Rect rect, out int start, out int end, out double scaleX, out double scaleY)
        {
            var data = histogramData.ScaledDisplayData;

            if (data == null)
            {
                start = 0;
                end = 0;
                scaleX = 1;
                scaleY = 1;

                return;
            }

            var range = histogramData.RawDataRange;

            if (intensityRange != null)
            {
                // Maps the requested intensity range onto bin indices of the row's data, clamped
                // to the data; e.g. raw range 0..1000 with 200 bins and a requested 250..750 gives
                // start 50 and end 150.
                start = (int)Math.Round((intensityRange.Min - range.Min) / range.Size * data.Length);
                end = (int)Math.Round((intensityRange.Max - range.Min) / range.Size * data.Length);
                start = Math.Max(start, 0);
                end = Math.Min(end, data.Length);

                var offset1 = 0d;
                var offset2 = 0d;

                // When the requested range reaches past the data's own range, the part with no
                // data is cut from the rect so the bins stay aligned with their intensities; e.g.
                // requested 0..200 over data 100..200 moves the start to half the width.
                if (intensityRange.Min < range.Min)
                {
                    offset1 = (range.Min - intensityRange.Min) / intensityRange.Size * rect.Width;
                }

                if (intensityRange.Max > range.Max)
                {
                    offset2 = (intensityRange.Max - range.Max) / intensityRange.Size * rect.Width;
                }

                rect.X += offset1;
                // The width is reduced by no more than its own size, so it never becomes negative.
                rect.Width -= Math.Min(rect.Width, offset1 + offset2);
            }
            else
            {
                start = 0;
                end = data.Length;
            }

            // When no bin lies between start and end, scaleX is zero so nothing is drawn.
            scaleX = end > start ? rect.Width / (end - start) : 0;
            scaleY = rect.Height;
        }
    }
}
