/*
 * Rasterizes scatterplot data into bitmaps: density height maps, a two-group comparison map, a
 * per-item colour map, and group trajectories or hulls. The three pixel-based methods follow one
 * pattern: scale each item, drop it if it lies outside RangeX/RangeY, map it to a pixel,
 * accumulate counts or colours in an array, then write BGRA bytes row by row into a locked bitmap.
 * CalculateGroupColorImage instead draws with a Graphics onto a transparent bitmap, choosing per
 * group among a hull, a gradient polyline or a single-colour polyline, all placed by ToPoint with
 * Y flipped. Each public method returns null when it has no items or the target size is zero.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Linq;
using static calnera.BrowserUI;
using calnera.objectstore.styles;

namespace calnera.objectstoreui.statistics
{
    public class ScatterplotRenderer
    {

        /// <summary>
        /// Background/selected colour pairs for pixels hit only by group 0, only by group 1, or by
        /// both, as chosen in CalculateComparisonHeightMap.
        /// </summary>
        public static Color BlueBackgroundColor = Color.FromArgb(255, 166, 206, 227);

        public static Color BlueSelectedColor = Color.FromArgb(255, 31, 120, 180);

        public static Color RedBackgroundColor = Color.FromArgb(255, 251, 154, 153);

        public static Color RedSelectedColor = Color.FromArgb(255, 227, 26, 28);

        public static Color CombinedBackgroundColor = Color.FromArgb(255, 202, 178, 214);

        public static Color CombinedSelectedColor = Color.FromArgb(255, 106, 61, 154);


        public const int ScatterPlotPixelation = 4;

        /// <summary>
        /// Half-size in pixels of the square drawn around each point before the hull is computed,
        /// so even a single point yields a visible outline.
        /// </summary>
        private const int ConvexHullInflation = 3;

        /// <summary>
        /// Upper cap on the darkening term in CalculateHeightMap, which bounds how dark a dense
        /// pixel can get.
        /// </summary>
        private const int MinBrightness = 96;

        private const int MaxBrightness = 120;

        /// <summary>
        /// Builds a grey density image: each pixel's shade darkens logarithmically with the number
        /// of items that land in it, across all groups together, and empty pixels are fully
        /// transparent.
        /// </summary>
        public static Image CalculateHeightMap(ScatterplotItemData data)
        {
            if (data.Items == null || data.Items.Count == 0 || data.Width == 0 || data.Height == 0)
            {
                return null;
            }

            // Pixels per data unit; width is an int but Diff makes this a double division. For
            // example, Width 400 with a Diff of 100 gives 4 pixels per unit.
            double conversionX = data.Width / data.RangeX.Diff;
            double conversionY = data.Height / data.RangeY.Diff;
            long[,] pixelValues = new long[data.Width, data.Height];
            foreach (var valuesPerGroup in data.Items.Values)
            {
                foreach (DataItem item in valuesPerGroup)
                {
                    // Items are multiplied by the scale factors before the range test, so
                    // RangeX/RangeY are in scaled units.
                    double value = item.X * data.ScaleX;
                    double value2 = item.Y * data.ScaleY;
                    if (!data.RangeX.Contains(value) || !data.RangeY.Contains(value2))
                    {
                        continue;
                    }


                    // A value that maps to exactly Width (the top of the range) would overflow the
                    // array, so it is clamped into the last column; the same applies to rows
                    // below.
                    int numX = (int)Math.Min(data.Width - 1, ((value - data.RangeX.Min) * conversionX));

                    int numY = (int)Math.Min(data.Height - 1, ((value2 - data.RangeY.Min) * conversionY));

                    pixelValues[numX, numY]++;
                }
            }

            var image = new Bitmap(data.Width, data.Height, PixelFormat.Format32bppArgb);

            BitmapData bitmapData = image.LockBits(new System.Drawing.Rectangle(0, 0, data.Width, data.Height),
                System.Drawing.Imaging.ImageLockMode.WriteOnly, image.PixelFormat);

            // With 32-bit pixels each row is Width*4 bytes, so a single running index can fill
            // rows back to back in the buffer.
            int size = Math.Abs(bitmapData.Stride) * data.Height;
            byte[] rgbValues = new byte[size];

            int index = 0;


            // Rows are written from the highest Y bucket first, because the first buffer row is
            // the top of the image; larger Y values therefore appear higher up.
            for (int y = data.Height - 1; y >= 0; --y)
            {
                for (int x = 0; x < data.Width; ++x)
                {
                    // Worked values: a count of 0 gives 32 (byte 223, but alpha 0), 99 gives 64
                    // (byte 191), 9999 gives 96 (byte 159), and anything denser is capped at 96,
                    // so 159 is the darkest grey.
                    byte color = (byte)Math.Min(MinBrightness,
                       32 + 32 * Math.Log(pixelValues[x, y] + 1, 100)); //32 base brightness + 32 for full 3 % in a pixel
                    byte colorValue = (byte)(255 - color);
                    // Bytes go in B, G, R, A order, which is how a little-endian 32bpp ARGB pixel
                    // is laid out in memory.
                    rgbValues[index++] = colorValue;
                    rgbValues[index++] = colorValue;
                    rgbValues[index++] = colorValue;
                    rgbValues[index++] = (byte)(pixelValues[x, y] == 0 ? 0 : 255);
                }
            }
            // Copy back
            Marshal.Copy(rgbValues, 0, bitmapData.Scan0, size);
            image.UnlockBits(bitmapData);
            return image;
        }

        /// <summary>
        /// Colours each pixel by which of groups 0 and 1 have items there; selected switches to the
        /// stronger palette. Keys index the third array dimension, so more than three groups or a
        /// key above 2 is rejected with null.
        /// </summary>
        public static Image CalculateComparisonHeightMap(ScatterplotItemData data, bool selected)
        {
            if (data.Items == null || data.Items.Count == 0 || data.Items.Count > 3 || data.Items.Keys.Max() > 2 ||
                data.Width == 0 || data.Height == 0)
            {
                return null;
            }

            double conversionX = data.Width / data.RangeX.Diff;
            double conversionY = data.Height / data.RangeY.Diff;
            var pixelValues = new long[data.Width, data.Height, 3];
            foreach (var kpv in data.Items)
            {
                foreach (DataItem item in kpv.Value)
                {
                    double value = item.X * data.ScaleX;
                    double value2 = item.Y * data.ScaleY;
                    if (!data.RangeX.Contains(value) || !data.RangeY.Contains(value2))
                    {
                        continue;
                    }

                    int numX = (int)Math.Min(data.Width - 1, ((value - data.RangeX.Min) * conversionX));

                    int numY = (int)Math.Min(data.Height - 1, ((value2 - data.RangeY.Min) * conversionY));

                    // Counts are kept per group key so a pixel can be tested for each group
                    // independently.
                    pixelValues[numX, numY, kpv.Key]++;
                }
            }

            var image = new Bitmap(data.Width, data.Height, PixelFormat.Format32bppArgb);

            BitmapData bitmapData = image.LockBits(new System.Drawing.Rectangle(0, 0, data.Width, data.Height),
                System.Drawing.Imaging.ImageLockMode.WriteOnly, image.PixelFormat);

            int size = Math.Abs(bitmapData.Stride) * data.Height;
            byte[] rgbValues = new byte[size];

            int index = 0;
            // Same bottom-up row order and BGRA layout as CalculateHeightMap; pixels with neither
            // group 0 nor group 1 stay fully transparent.
            for (int y = data.Height - 1; y >= 0; --y)
            {
                for (int x = 0; x < data.Width; ++x)
                {
                    Color color;
                    if (pixelValues[x, y, 0] > 0) //aka blue
                    {
                        if (pixelValues[x, y, 1] > 0) //aka red
                        {
                            color = selected ? CombinedSelectedColor : CombinedBackgroundColor;
                        }
                        else
                        {
                            color = selected ? BlueSelectedColor : BlueBackgroundColor;
                        }
                    }
                    else if (pixelValues[x, y, 1] > 0)
                    {
                        color = selected ? RedSelectedColor : RedBackgroundColor;
                    }
                    else
                    {
                        color = Color.Transparent;
                    }

                    rgbValues[index++] = color.B;
                    rgbValues[index++] = color.G;
                    rgbValues[index++] = color.R;
                    rgbValues[index++] = color.A;
                }
            }

            // Copy back
            Marshal.Copy(rgbValues, 0, bitmapData.Scan0, size);
            image.UnlockBits(bitmapData);
            return image;
        }

        /// <summary>
        /// Paints each occupied pixel with the colour of an item that falls in it, leaving other
        /// pixels transparent.
        /// </summary>
        public static Image CalculateColorMap(ScatterplotItemData data)
        {
            if (data.Items == null || data.Items.Count == 0 || data.Width == 0 || data.Height == 0)
            {
                return null;
            }

            double conversionX = data.Width / data.RangeX.Diff;
            double conversionY = data.Height / data.RangeY.Diff;

            // Every cell starts as Color.Transparent, which doubles as the "not yet painted"
            // marker tested below.
            var pixelValues = new Color[data.Width, data.Height];
            for (int i = 0; i < data.Width; ++i)
            {
                for (int j = 0; j < data.Height; ++j)
                {
                    pixelValues[i, j] = Color.Transparent;
                }
            }

            foreach (DataItem[] valuesPerGroup in data.Items.Values)
            {
                foreach (DataItem item in valuesPerGroup)
                {
                    double value = item.X * data.ScaleX;
                    double value2 = item.Y * data.ScaleY;
                    if (data.RangeX.Contains(value) && data.RangeY.Contains(value2))
                    {
                        int x = (int)Math.Min(data.Width - 1, ((value - data.RangeX.Min) * conversionX));
                        int y = (int)Math.Min(data.Height - 1, ((value2 - data.RangeY.Min) * conversionY));
                        // The first item reached in dictionary and array order claims the pixel;
                        // later items mapping to the same pixel are ignored rather than blended.
                        if (pixelValues[x, y] == Color.Transparent)
                        {
                            pixelValues[x, y] = Color.FromArgb(item.Color.ARGB);
                        }
                    }
                }
            }

            var image = new Bitmap(data.Width, data.Height, PixelFormat.Format32bppArgb);

            BitmapData bitmapData = image.LockBits(new System.Drawing.Rectangle(0, 0, data.Width, data.Height),
                System.Drawing.Imaging.ImageLockMode.WriteOnly, image.PixelFormat);
            int size = Math.Abs(bitmapData.Stride) * data.Height;
            byte[] rgbValues = new byte[size];
            int index = 0;
            // Rows are emitted top-down from the highest Y, as in the other pixel methods, so the
            // image is not upside down.
            for (int y = data.Height - 1; y >= 0; --y)
            {
                for (int x = 0; x < data.Width; ++x)
                {
                    rgbValues[index++] = pixelValues[x, y].B;
                    rgbValues[index++] = pixelValues[x, y].G;
                    rgbValues[index++] = pixelValues[x, y].R;
                    rgbValues[index++] = pixelValues[x, y].A;
                }
            }
            


            // Copy back
            Marshal.Copy(rgbValues, 0, bitmapData.Scan0, size);
            image.UnlockBits(bitmapData);
            return image;
        }

        /// <summary>
        /// Draws one outline or trajectory per non-empty group onto a transparent, antialiased
        /// bitmap; selected groups use a 2px line instead of 1px. A group is skipped entirely
        /// unless at least one of its items falls inside both ranges.
        /// </summary>
        public static Image CalculateGroupColorImage(ScatterPlotGroupData data, bool renderConvexHull, bool selected)
        {
            if (data.Groups == null || data.Groups.Count == 0 || data.Width == 0 || data.Height == 0)
            {
                return null;
            }

            double conversionX = data.Width / data.RangeX.Diff;
            double conversionY = data.Height / data.RangeY.Diff;
            var image = new Bitmap(data.Width, data.Height, PixelFormat.Format32bppArgb);
            using (Graphics g = Graphics.FromImage(image))
            {
                g.Clear(Color.Transparent);
                g.SmoothingMode = SmoothingMode.AntiAlias;
                float lineWidth = selected ? 2f : 1f;
                foreach (var valuesPerGroup in data.Groups)
                {
                    // The Length filter matters because RenderMultiColoredPolyline reads Items[0]
                    // unconditionally.
                    foreach (DataGroup group in valuesPerGroup.Value.Where(group => group.Items.Length > 0))
                    {
                        bool isGroupVisible = false;
                        foreach (DataItem item in group.Items)
                        {
                            double value = item.X * data.ScaleX;
                            double value2 = item.Y * data.ScaleY;
                            if (!data.RangeX.Contains(value) || !data.RangeY.Contains(value2))
                            {
                                continue;
                            }

                            isGroupVisible = true;
                            break;
                        }

                        if (!isGroupVisible)
                        {
                            continue;
                        }

                        // Precedence: a hull request overrides colouring, and the gradient path is
                        // used only when IsMultiColored agrees; everything else gets a
                        // single-colour line.
                        if (renderConvexHull)
                        {
                            RenderConvexHull(g, data, group, lineWidth, conversionX, conversionY, selected);
                        }
                        else if (IsMultiColored(data, group, selected))
                        {
                            RenderMultiColoredPolyline(g, data, group, lineWidth, conversionX, conversionY);
                        }
                        else
                        {
                            RenderPolyline(g, data, group, lineWidth, conversionX, conversionY, selected);
                        }
                    }
                }
            }

            return image;
        }

        /// <summary>
        /// Per-item colouring is shown only for selected groups. The time-track kind also needs
        /// MaxTimeX, because the time selector divides by it; with NaN the plain polyline is used
        /// instead.
        /// </summary>
        private static bool IsMultiColored(ScatterPlotGroupData data, DataGroup group, bool selected)
        {
            if (!selected)
            {
                return false;
            }

            if (group.Color.Kind == StyleColorKind.RandomEachObject)
            {
                return true;
            }

            if (group.Color.Kind == StyleColorKind.FromSegmentationTimeTrack && !double.IsNaN(data.MaxTimeX))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Outlines the group with the hull of squares around every finite item, including items
        /// outside the visible range, so the outline can extend past the image edges.
        /// </summary>
        private static void RenderConvexHull(Graphics g, ScatterPlotGroupData data, DataGroup group, float lineWidth, double xConversionFactor, double yConversionFactor, bool selected)
        {
            // Unselected groups are light grey; selected groups with per-object or time-track
            // colouring get a fixed grey because no single group colour applies, otherwise the
            // group's own colour.
            Color color = Color.LightGray;
            if (selected)
            {
                if (group.Color.Kind == StyleColorKind.RandomEachObject || group.Color.Kind == StyleColorKind.FromSegmentationTimeTrack)
                {
                    color = Color.FromArgb(255, 170, 170, 170);
                }
                else
                {
                    color = Color.FromArgb(group.Color.ARGB);
                }
            }

            using (var pen = new Pen(color, lineWidth))
            {
                var points = new List<PointF>();
                foreach (DataItem item in group.Items)
                {
                    if (!IsValid(item))
                    {
                        continue;
                    }

                    PointF p = ToPoint(data, xConversionFactor, yConversionFactor, item);
                    // Four corners of a ConvexHullInflation-sized square per point: with inflation
                    // 3, a point at (10, 20) contributes (7, 17), (7, 23), (13, 17) and (13, 23).
                    points.Add(new PointF(p.X - ConvexHullInflation, p.Y - ConvexHullInflation));
                    points.Add(new PointF(p.X - ConvexHullInflation, p.Y + ConvexHullInflation));
                    points.Add(new PointF(p.X + ConvexHullInflation, p.Y - ConvexHullInflation));
                    points.Add(new PointF(p.X + ConvexHullInflation, p.Y + ConvexHullInflation));
                }

                var hull = ConvexHull.CalculateHull(points, true);
                // DrawLines needs at least two points, so a degenerate hull draws nothing.
                if (hull.Length > 1)
                {
                    g.DrawLines(pen, hull);
                }
            }
        }

        /// <summary>
        /// Connects the group's in-range items in their stored order with one pen; items outside
        /// either range are dropped, so the line jumps straight across any gap they leave.
        /// </summary>
        private static void RenderPolyline(Graphics g, ScatterPlotGroupData data, DataGroup group, float lineWidth, double xConversionFactor, double yConversionFactor, bool selected)
        {
            // Colour choice matches RenderConvexHull so a group looks the same in either mode.
            Color color = Color.LightGray;
            if (selected)
            {
                if (group.Color.Kind == StyleColorKind.RandomEachObject ||
                    group.Color.Kind == StyleColorKind.FromSegmentationTimeTrack)
                {
                    color = Color.FromArgb(255, 170, 170, 170);
                }
                else
                {
                    color = Color.FromArgb(group.Color.ARGB);
                }
            }

            using (var pen = new Pen(color, lineWidth))
            {
                var points = new List<PointF>();
                foreach (DataItem item in group.Items.Where(item =>
                             data.RangeX.Contains(item.X * data.ScaleX) && data.RangeY.Contains(item.Y * data.ScaleY)))
                {
                    points.Add(ToPoint(data, xConversionFactor, yConversionFactor, item));
                }
                
                // A single remaining point is shown as a 1x1 rectangle because DrawLines cannot
                // draw one point; with no points nothing is drawn.
                if (points.Count > 1)
                {
                    g.DrawLines(pen, points.ToArray());
                }
                else if(points.Count == 1)
                {
                    g.DrawRectangle(pen, points[0].X, points[0].Y, 1.0f, 1.0f);
                }
            }
        }

        /// <summary>
        /// Draws each segment between consecutive items with a gradient from the earlier item's
        /// colour to the later one's. A segment is drawn only if both ends are finite and at least
        /// one end lies in range, so lines entering or leaving the view are kept while fully hidden
        /// ones are skipped.
        /// </summary>
        private static void RenderMultiColoredPolyline(Graphics g, ScatterPlotGroupData data, DataGroup group, float lineWidth, double xConversionFactor, double yConversionFactor)
        {
            // Per-object colouring reads each item's own colour; otherwise colour follows time,
            // scaled by MaxTimeX.
            TrackItemColorSelector selector = group.Color.Kind == StyleColorKind.RandomEachObject
                ? (TrackItemColorSelector) new SegmentBasedTrackItemColorSelector()
                : new TimeBasedTrackItemColorSelector { Max = data.MaxTimeX };

            // Requires a non-empty Items array, which the caller guarantees.
            DataItem lastItem = group.Items[0];
            Color lastColor = selector.GetColor(lastItem);
            PointF lastPoint = ToPoint(data, xConversionFactor, yConversionFactor, lastItem);

            var lastItemValid = IsValid(lastItem);
            var lastItemInRange = lastItemValid && data.RangeX.Contains(lastItem.X * data.ScaleX) && data.RangeY.Contains(lastItem.Y * data.ScaleY);
            
            if (group.Items.Length > 1)
            {
                foreach (DataItem item1 in group.Items.Skip(1))
                {
                    Color color = selector.GetColor(item1);
                    PointF p2 = ToPoint(data, xConversionFactor, yConversionFactor, item1);
                    var currentItemValid = IsValid(item1);
                    var currentItemInRange = currentItemValid && data.RangeX.Contains(item1.X * data.ScaleX) && data.RangeY.Contains(item1.Y * data.ScaleY);

                    if (lastItemValid && currentItemValid && (lastItemInRange || currentItemInRange))
                    {
                        float deltaX = Math.Abs(p2.X - lastPoint.X);
                        float deltaY = Math.Abs(p2.Y - lastPoint.Y);
                        // Very long segments (over 1000 px, e.g. from extreme off-screen points)
                        // are drawn solid in the start colour instead of with a gradient brush.
                        if(Math.Sqrt(deltaX * deltaX + deltaY * deltaY) > 1000)
                        {
                            using (var brush = new SolidBrush(lastColor))
                            {
                                using (var pen = new 
                                    Pen(brush, lineWidth) {LineJoin = LineJoin.Round})
                                {
                                    g.DrawLine(pen, lastPoint, p2);
                                }
                            }
                        }
                        else if (deltaX> 1 || deltaY > 1) //no need to render a gradient on one pixel
                        {
                            // TileFlipXY mirrors the gradient outside the start-end span, so pen
                            // caps and joins past the endpoints get an end colour instead of a
                            // wrapped-around one.
                            using (var brush = new LinearGradientBrush(lastPoint, p2, lastColor, color)
                            {
                                WrapMode = WrapMode.TileFlipXY
                            })
                            {
                                using (var pen = new Pen(brush, lineWidth) {LineJoin = LineJoin.Round})
                                {
                                    g.DrawLine(pen, lastPoint, p2);
                                }
                            }
                        }
                    }

                    // The current item becomes the start of the next segment whether or not this
                    // segment was drawn, keeping segments strictly between neighbours.
                    lastItem = item1;
                    lastColor = color;
                    lastPoint = p2;
                    lastItemInRange = currentItemInRange;
                    lastItemValid = currentItemValid;
                }
            }
            else
            {
                // A one-item group is marked with a 1x1 rectangle in that item's colour, drawn
                // without the validity or range checks used for segments.
                using (var pen = new Pen(lastColor, lineWidth))
                {
                    g.DrawRectangle(pen, lastPoint.X, lastPoint.Y, 1.0f, 1.0f);
                }
            }
        }

        /// <summary>
        /// Maps a track item to the colour used for its end of a gradient segment.
        /// </summary>
        private abstract class TrackItemColorSelector
        {
            public abstract Color GetColor(DataItem item);
        }

        private class TimeBasedTrackItemColorSelector : TrackItemColorSelector
        {
            /// <summary>
            /// Time value that corresponds to the end of the legend gradient; set from MaxTimeX.
            /// </summary>
            public double Max;

            public override Color GetColor(DataItem item)
            {
                // Uses the raw, unscaled X as the time: with X 50 and Max 200 the gradient is
                // sampled at 0.25.
                return LegendsManager.TrackLegend.Gradient.Gradient.GetRgbValue((float)(item.X / Max));
            }
        }

        private class SegmentBasedTrackItemColorSelector : TrackItemColorSelector
        {
            public override Color GetColor(DataItem item)
            {
                return Color.FromArgb(item.Color.ARGB);
            }
        }

        /// <summary>
        /// Rejects items whose X or Y is NaN or infinite on either axis, since these cannot be
        /// turned into usable drawing coordinates.
        /// </summary>
        private static bool IsValid(DataItem item)
        {
            if (double.IsInfinity(item.X))
            {
                return false;
            }

            if (double.IsNaN(item.X))
            {
                return false;
            }

            if (double.IsInfinity(item.Y))
            {
                return false;
            }

            if (double.IsNaN(item.Y))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Maps scaled data to image coordinates with Y inverted, so RangeY.Min lands on row
        /// Height-1 (the bottom). Unlike the bitmap methods the result is not clamped; out-of-range
        /// items give coordinates outside the image, which Graphics clips.
        /// </summary>
        private static PointF ToPoint(ScatterPlotGroupData data, double xConversionFactor, double yConversionFactor, DataItem item)
        {
            // Example: Width 400, RangeX 0 to 100, scaled X 25 gives x = 25 * 4 = 100.
            var x = ((float)((item.X * data.ScaleX - data.RangeX.Min) * xConversionFactor));
            var y = ((float)(data.Height - 1 - (item.Y * data.ScaleY - data.RangeY.Min) * yConversionFactor));
            return new PointF(x, y);
        }

    }
}
