/*
 * Builds histogram bars on a chart area from DataItem values, each scaled and then counted into
 * equal-width bins across a DataRange. Both public methods first remove every series bound to that
 * area, draw one invisible placeholder point when both dictionaries are empty, and otherwise
 * derive a power-of-two bin count from the accessor's reported size. The simple form draws
 * selected counts in one series and the all-items counts, minus the selected counts, in a light
 * gray series. The comparison form gives each dictionary key its own bar slot inside every bin, so
 * the series of different keys sit side by side.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms.DataVisualization.Charting;

namespace calnera.objectstoreui.statistics
{
    public class HistogramRenderer
    {
        /// <summary>
        /// Keys 0 to 2 get fixed colors; any other key is cast straight to KnownColor.
        /// </summary>
        static Color SeriesColor(int series)
        {
            return series == 0 ? ScatterplotRenderer.BlueSelectedColor : series == 1 ? ScatterplotRenderer.RedSelectedColor :
                series == 2 ? Color.Green : Color.FromKnownColor((KnownColor)series);
        }

        static Color SeriesAllColor(int series)
        {
            return series == 0 ? ScatterplotRenderer.BlueBackgroundColor : series == 1 ? ScatterplotRenderer.RedBackgroundColor :
                series == 2 ? Color.LightGreen : Color.FromKnownColor((KnownColor)series);
        }

        /// <summary>
        /// Gives one more than the largest key in either dictionary, because keys are used directly
        /// as slot indices; keys {0, 2} give 3 slots, and two empty dictionaries give 1.
        /// </summary>
        static int MaxHistogramSeriesCount(System.Collections.Generic.Dictionary<int, DataItem[]> allItems, 
                                            System.Collections.Generic.Dictionary<int, DataItem[]> selectedItems)
        {
            if (allItems.Count == 0 && selectedItems.Count == 0)
                return 1;
            if (allItems.Count == 0)
                return selectedItems.Keys.Max() + 1;
            if (selectedItems.Count == 0)
                return allItems.Keys.Max() + 1;
            return Math.Max(allItems.Keys.Max(), selectedItems.Keys.Max()) + 1;
        }

        public static void CalculateSimpleHistogram(Chart chart, ChartArea histogram, DataRange range, double scale, 
                                                    System.Collections.Generic.Dictionary<int, DataItem[]> allItems,
                                                    System.Collections.Generic.Dictionary<int, DataItem[]> selectedItems,
                                                    HistogramDataAccessor accessor)
        {
            // ToArray takes a snapshot first, so the removals do not change the collection being
            // enumerated.
            foreach (Series s in chart.Series.Where(s => s.ChartArea == histogram.Name).ToArray())
                chart.Series.Remove(s);
            
            if (allItems.Count == 0 && selectedItems.Count == 0)
            {
                Series series = new Series();
                series.ChartArea = histogram.Name;
                series.ChartType = accessor.SeriesType();
                // Alpha is zero, so the single point at (0, 0) is invisible but the area still
                // holds a series.
                series.Color = Color.FromArgb(0, 64, 128, 255);
                series.Points.AddXY(0, 0);
                chart.Series.Add(series);
                return;
            }

            // Worked example: a reported size of 800 gives 800 * 0.85 / 6 = 113, floor(log2 113) =
            // 6, 2^6 = 64 bins; a size of 100 gives 14, then 8, and Max raises it to 32.
            int size = (int)(accessor.GetHistogramSize(chart, histogram) * 0.85 / 6);
            size = (int)Math.Ceiling(Math.Max(32, Math.Pow(2, Math.Floor(Math.Log(size, 2)))));
            // Bins per unit of value; xData holds each bin's center, so a range of 0 to 64 with 64
            // bins puts bin 0 at 0.5.
            double scaleX = size / (range.Max - range.Min);
            double[] xData = new double[size];
            for (int i = 0; i < size; i++)
                xData[i] = range.Min + (i + 0.5) / scaleX;

            // On a logarithmic Y axis a white series with value 1 at every bin is added before the
            // data series.
            if (histogram.AxisY.IsLogarithmic)
            {
                Series minimum = new Series();
                minimum.ChartArea = histogram.Name;
                minimum.ChartType = accessor.SeriesType();
                minimum.Color = Color.White;
                for (int j = 0; j < size; j++)
                    minimum.Points.AddXY(xData[j], 1);
                chart.Series.Add(minimum);
            }

            long[] all = new long[size];
            if (selectedItems.Count > 0)
            {
                long[] selected = new long[size];
                foreach (var item in selectedItems)
                {
                    foreach (DataItem i in item.Value)
                    {
                        double val = accessor.GetValue(i) * scale;
                        if (range.Contains(val))
                        {
                            // A value at exactly range.Max would give index size, so Min clamps it
                            // into the last bin.
                            int index = (int)Math.Min(size - 1, (val - range.Min) * scaleX);
                            selected[index] += 1;
                        }
                    }
                }

                Series series = new Series();
                series.ChartArea = histogram.Name;
                series.ChartType = accessor.SeriesType();
                series.Color = SeriesColor(0);
                for (int j = 0; j < size; j++)
                {
                    series.Points.AddXY(xData[j], selected[j]);
                    // The all array starts at zero, so this leaves each bin at minus its selected
                    // count; the all-items loop below then adds its own counts, and the gray bar
                    // shows the all count minus the selected count.
                    all[j] -= selected[j];
                }
                chart.Series.Add(series);
            }
            // When only selected items exist, no gray series is drawn.
            if (allItems.Count > 0)
            {
                foreach (var item in allItems)
                {
                    foreach (DataItem i in item.Value)
                    {
                        double val = accessor.GetValue(i) * scale;
                        if (range.Contains(val))
                        {
                            int index = (int)Math.Min(size - 1, (val - range.Min) * scaleX);
                            all[index] += 1;
                        }
                    }
                }

                Series series = new Series();
                series.ChartArea = histogram.Name;
                series.ChartType = accessor.SeriesType();
                series.Color = Color.LightGray;

                for (int j = 0; j < size; j++)
                    series.Points.AddXY(xData[j], all[j]);

                chart.Series.Add(series);
            }
        }

        public static void CalculateComparisonHistogram(Chart chart, ChartArea histogram, DataRange range, double scale,
                                                        System.Collections.Generic.Dictionary<int, DataItem[]> allItems,
                                                        System.Collections.Generic.Dictionary<int, DataItem[]> selectedItems,
                                                        HistogramDataAccessor accessor)
        {
            foreach (Series s in chart.Series.Where(s => s.ChartArea == histogram.Name).ToArray())
                chart.Series.Remove(s);

            if (allItems.Count == 0 && selectedItems.Count == 0)
            {
                Series series = new Series();
                series.ChartArea = histogram.Name;
                series.ChartType = accessor.SeriesType();
                series.Color = Color.FromArgb(0, 64, 128, 255);
                series.Points.AddXY(0, 0);
                chart.Series.Add(series);
                return;
            }

            int numSeries = MaxHistogramSeriesCount(allItems, selectedItems);
            
            int size = (int)(accessor.GetHistogramSize(chart, histogram) * 0.85 / 6);
            // The bin count is divided among the key slots and rounded up: 64 bins with 3 slots
            // gives ceil(21.33) = 22 bins and 66 slots in total.
            size = (int)Math.Ceiling(Math.Max(32, Math.Pow(2, Math.Floor(Math.Log(size, 2)))) / numSeries);
            int fullSize = size * numSeries;

            // scaleX spaces the slot centers across all fullSize slots, while qualityX maps values
            // onto the coarser size bins; bin j of key k sits at slot j * numSeries + k.
            double scaleX = fullSize / (range.Max - range.Min);
            double qualityX = size / (range.Max - range.Min);
            double[] xData = new double[fullSize];
            for (int i = 0; i < fullSize; i++)
                xData[i] = range.Min + (i + 0.5) / scaleX;

            if (histogram.AxisY.IsLogarithmic)
            {
                Series minimum = new Series();
                minimum.ChartArea = histogram.Name;
                minimum.ChartType = accessor.SeriesType();
                minimum.Color = Color.White;
                for (int j = 0; j < fullSize; j++)
                    minimum.Points.AddXY(xData[j], 1);
                chart.Series.Add(minimum);
            }

            // Indexed as [bin, key], so each key keeps its own column of counts.
            long[,] counts = new long[size, numSeries];
            
            foreach (var item in selectedItems)
            {
                long[] selected = new long[size];

                foreach (DataItem i in item.Value)
                {
                    double val = accessor.GetValue(i) * scale;
                    if (range.Contains(val))
                    {
                        int index = (int)Math.Min(size - 1, (val - range.Min) * qualityX);
                        selected[index] += 1;
                    }
                }

                Series series = new Series();
                series.ChartArea = histogram.Name;
                series.ChartType = accessor.SeriesType();
                series.Color = SeriesColor(item.Key);
                for (int j = 0; j < size; j++)
                {
                    for (int k = 0; k < numSeries; k++)
                        series.Points.AddXY(xData[j * numSeries + k], (k == item.Key ? selected[j] : 0));
                    // Subtracts from the same key's column, so that key's all-items bar later
                    // shows the all count minus the selected count.
                    counts[j, item.Key] -= selected[j];
                }
                chart.Series.Add(series);
            }
            if (allItems.Count > 0)
            {
                foreach (var item in allItems)
                {
                    foreach (DataItem i in item.Value)
                    {
                        double val = accessor.GetValue(i) * scale;
                        if (range.Contains(val))
                        {
                            int index = (int)Math.Min(size - 1, (val - range.Min) * qualityX);
                            counts[index, item.Key] += 1;
                        }
                    }
                }

                foreach (int i in allItems.Keys)
                {
                    Series series = new Series();
                    series.ChartArea = histogram.Name;
                    series.ChartType = accessor.SeriesType();
                    // A lone all-items key is drawn light gray; with several keys each gets its
                    // own background color.
                    series.Color = allItems.Count == 1 ? Color.LightGray : SeriesAllColor(i);

                    for (int j = 0; j < size; j++)
                        for (int k = 0; k < numSeries; k++)
                            series.Points.AddXY(xData[j * numSeries + k], (k == i ? counts[j, i] : 0));

                    chart.Series.Add(series);
                }
            }
        }
    }
}
