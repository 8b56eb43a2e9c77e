using System.Windows.Forms.DataVisualization.Charting;

namespace calnera.objectstoreui.statistics
{
    /// <summary>
    /// Interface of a helper object to create a histogram
    /// </summary>
    public interface HistogramDataAccessor
    {
        /// <summary>
        /// Gets the expected histogram size
        /// </summary>
        /// <remarks>
        /// Use chart and chart area to determine the suitable count of supporting points.
        /// </remarks>
        /// <param name="chart">Target chart</param>
        /// <param name="histogram">Target chart area</param>
        /// <returns>Number of points in the histogram</returns>
        int GetHistogramSize(Chart chart, ChartArea histogram);

        /// <summary>
        /// Gets the value of the supporting item
        /// </summary>
        /// <param name="item">Data item with all required features</param>
        /// <returns>Value of the supporting point</returns>
        double GetValue(DataItem item);

        /// <summary>
        /// Gets the series type
        /// </summary>
        /// <returns>A value for series rendering</returns>
        SeriesChartType SeriesType();
    }
}
