/*
 * Places the profile chart's plot area and legend within the chart, switches a group of toolbar
 * controls on or off together, and releases designer components on disposal. AdaptToSize stores
 * the current window size, then either puts the legend at the right edge with the plot area beside
 * it, or widens the plot area when no legend is shown.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms;
using calnera.objectstore.geometry;
using System.Windows.Forms.DataVisualization.Charting;

namespace calnera.IntensityProfiler
{
    internal partial class IntensityProfilerWindow : Form
    {
        private void AdaptToSize()
        {
            if (m_instance != null)
            {
                m_oldWindowSize = m_instance.Size;
            }

            // If any link in this chain is null, the comparison is false and layout is skipped.
            if (m_instance?.m_profileChart?.ChartAreas?.Count > 0)
            {
                if (m_CurrentlyDisplayedGeometry.Count > 0
                    && m_instance.m_profileChart.Legends.Count > 0
                    && m_legendShowing)
                {
                    // The legend is updated before its position and width are read below.
                    UpdateLegend(false);
                    ElementPosition chartArea = m_instance.m_profileChart.ChartAreas[0].Position;
                    ElementPosition legendArea = m_instance.m_profileChart.Legends[0].Position;
                    // Positions are percentages of the chart: a legend width of 20 puts the legend
                    // at X 80 and gives the plot area a width of 79.
                    legendArea.X = 100 - legendArea.Width;
                    legendArea.Y = 1;
                    chartArea.X = 0;
                    chartArea.Y = 2;
                    chartArea.Width = 99 - legendArea.Width;
                    chartArea.Height = 98;
                }
                else
                {
                    ElementPosition chartArea = m_instance.m_profileChart.ChartAreas[0].Position;
                    chartArea.X = 0;
                    chartArea.Width = 98;
                    chartArea.Y = 2;
                    chartArea.Height = 98;
                    m_instance.m_profileChart.ChartAreas[0].Position = chartArea;
                }
            }

        }

        /// <summary>
        /// Sets all six controls to the same state.
        /// </summary>
        private void ButtonEnablement(bool enable)
        {
            m_showColoringWindow.Enabled = enable;
            m_excelExport.Enabled = enable;
            m_measureToolButton.Enabled = enable;
            m_sampleComboBox.Enabled = enable;
            m_showLegend.Enabled = enable;
            m_zoomOutButton.Enabled = enable;
        }

        protected override void Dispose(bool disposing)
        {
            // Designer components are released only on an explicit dispose, not during
            // finalization.
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
