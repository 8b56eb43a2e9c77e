using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms.DataVisualization.Charting;

namespace calnera.IntensityProfiler
{
    /// <summary>
    /// Draws the measurements of the measure tools over the profile chart (the saved ones and the
    /// one being made): a marker at each end, a line between them and a label with the distance
    /// and intensity difference. Also gives the colours the profiles of several objects take.
    /// </summary>
    internal class DrawMeasurement
    {
        private static readonly Color[] Colors =
        {
            Color.Red, Color.Lime, Color.DodgerBlue, Color.Orange, Color.Magenta, Color.Cyan,
            Color.Yellow, Color.MediumPurple, Color.SaddleBrown, Color.DeepPink, Color.Olive, Color.Teal
        };

        private const int MarkerSize = 6;

        private readonly IntensityProfilerWindow m_window;
        private readonly Chart m_chart;

        public DrawMeasurement(IntensityProfilerWindow window, Chart chart)
        {
            m_window = window;
            m_chart = chart;
        }

        /// <summary>
        /// The pen of the n-th colour; the colours repeat after the palette. A light pen is the
        /// same colour half transparent.
        /// </summary>
        public static Pen GetColor(int index, bool light)
        {
            Color color = Colors[Math.Abs(index) % Colors.Length];
            return new Pen(light ? Color.FromArgb(128, color) : color, 2);
        }

        /// <summary>Draws the saved measurements and the current one onto the chart area.</summary>
        public void DrawMeasurements(ChartPaintEventArgs e)
        {
            if (m_chart.ChartAreas.Count == 0)
                return;
            var measurements = new List<MeasurementInstance>(MeasureTool.m_savedMeasures) { MeasureTool.m_currentMeasurement };
            for (int i = 0; i < measurements.Count; i++)
            {
                using (Pen pen = GetColor(i, i == measurements.Count - 1))
                {
                    Draw(e.ChartGraphics, measurements[i], pen);
                }
            }
        }

        private void Draw(ChartGraphics graphics, MeasurementInstance measurement, Pen pen)
        {
            ChartArea area = m_chart.ChartAreas[0];
            PointF p1 = ToPixels(area, measurement.Rect1X, measurement.Rect1Y);
            PointF p2 = ToPixels(area, measurement.Rect2X, measurement.Rect2Y);
            Graphics g = graphics.Graphics;
            if (measurement.Rect1)
                g.DrawRectangle(pen, p1.X - MarkerSize / 2f, p1.Y - MarkerSize / 2f, MarkerSize, MarkerSize);
            if (measurement.Rect1 && measurement.Rect2)
            {
                g.DrawRectangle(pen, p2.X - MarkerSize / 2f, p2.Y - MarkerSize / 2f, MarkerSize, MarkerSize);
                g.DrawLine(pen, p1, p2);
                if (measurement.Label)
                {
                    PointF label = ToPixels(area, measurement.LabelX, measurement.LabelY);
                    string text = string.Format("d = {0:0.###} {1}\nΔI = {2:0.###}",
                        Math.Abs(measurement.Rect2X - measurement.Rect1X), m_window.m_unitSymbol,
                        measurement.Rect2Y - measurement.Rect1Y);
                    using (var brush = new SolidBrush(pen.Color))
                    {
                        g.DrawString(text, m_chart.Font, brush, label);
                    }
                }
            }
        }

        private static PointF ToPixels(ChartArea area, double x, double y)
        {
            return new PointF((float)area.AxisX.ValueToPixelPosition(x), (float)area.AxisY.ValueToPixelPosition(y));
        }
    }
}
