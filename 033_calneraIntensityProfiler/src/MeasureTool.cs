namespace calnera.IntensityProfiler {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Forms.DataVisualization.Charting;
    using System.Windows.Forms;



    /// <summary>
    /// A mutable pair of double coordinates. (-1, -1) is used as the "no point" result.
    /// </summary>
    internal class PointD {
        public PointD(double x, double y) {
            this.X = x;
            this.Y = y;
        }

        public double X { get; set; }
        public double Y { get; set; }
    }

    // This class contains the methods and parameters necessary to execute measurements between cursor clicks on charts
    internal static class MeasureTool {

        /// <summary>
        /// These counters hold the current step of each tool's state machine. They are static, so
        /// all charts share them through m_chart and m_profilerwindow. Both must be set before any
        /// handler runs.
        /// </summary>
        public static int m_DistanceMeasureToolClicks = 0;
        public static int m_IntensityDistanceMeasureToolClicks = 0;

        /// <summary>
        /// m_currentMeasurement is updated in place by clicks, hover and scrollbar undo. It is the
        /// object that gets repainted.
        /// </summary>
        public static MeasurementInstance m_currentMeasurement = new MeasurementInstance();  // The characterization of the currently visible measurement
        /// <summary>
        /// A start point set here with Rect1 true replaces the current start on the next hover in
        /// the end state.
        /// </summary>
        public static MeasurementInstance m_nextMeasurement = new MeasurementInstance();
        public static List<MeasurementInstance> m_savedMeasures = new List<MeasurementInstance>(); // List of saved measurements

        public static Chart m_chart { get; set; }
        public static IntensityProfilerWindow m_profilerwindow { get; set; }

        // Function in response of mouse clicks on chart while in IntensityDistance mode
        public static void OnIntensityDistanceToolMouseClick(object sender, MouseEventArgs e) {
            if (m_chart.HitTest(e.X, e.Y) != null) {
                // A click is ignored only when it lands at the last scrollbar position while
                // HitScrollBar is still set. This prevents a scrollbar click from also advancing
                // the measurement.
                if (m_profilerwindow.m_LMC_XPos != e.X || m_profilerwindow.m_LMC_YPos != e.Y || m_profilerwindow.m_LMC_HitScrollBar == false) {
                    if (e.Button == MouseButtons.Left && m_chart.Series.Count > 0) {
                        double xVal, yVal;
                        PointD newPoint;

                        // State machine defines measurement behaviour
                        bool updateGUI = true;
                        switch (m_IntensityDistanceMeasureToolClicks) {
                            case 0:     // Start Measurement
                                try {
                                    // PixelPositionToValue can throw, for example before the chart
                                    // has been laid out. Returning here leaves the state unchanged
                                    // and also skips recording the click position.
                                    xVal = m_chart.ChartAreas[0].AxisX.PixelPositionToValue(e.X); // convert pixel position to rectangle position on chart
                                    yVal = m_chart.ChartAreas[0].AxisY.PixelPositionToValue(e.Y); // convert pixel position to rectangle position on chart
                                }
                                catch {
                                    return;
                                }
                                // The start snaps to the nearest visible data point. If no point
                                // qualifies, the state stays at 0.
                                newPoint = ConvertPositionToClosestPoint(xVal, yVal);
                                if (newPoint.X != -1 && newPoint.Y != -1) {
                                    m_currentMeasurement.Rect1 = true;
                                    m_currentMeasurement.Rect1X = newPoint.X;
                                    m_currentMeasurement.Rect1Y = newPoint.Y;
                                }
                                else {
                                    updateGUI = false;
                                }
                                // Reset Label state
                                m_profilerwindow.m_LabelChangeMouseDown = false;
                                m_currentMeasurement.Rect2 = false;
                                m_currentMeasurement.Rect2X = 0;
                                m_currentMeasurement.Rect2Y = 0;
                                m_currentMeasurement.Label = false;
                                m_currentMeasurement.LabelX = 0;
                                m_currentMeasurement.LabelY = 0;

                                // Invalidate followed by Update repaints immediately rather than
                                // waiting for the next paint cycle.
                                m_chart.Invalidate();
                                m_chart.Update();

                                // The Add button stays disabled until a valid end point exists.
                                m_profilerwindow.ToogleAddButton(false);
                                break;
                            case 1: // End Measurement
                                try {
                                    xVal = m_chart.ChartAreas[0].AxisX.PixelPositionToValue(e.X); // convert pixel position to rectangle position on chart
                                    yVal = m_chart.ChartAreas[0].AxisY.PixelPositionToValue(e.Y); // convert pixel position to rectangle position on chart
                                }
                                catch {
                                    return;
                                }
                                newPoint = ConvertPositionToClosestPoint(xVal, yVal);
                                // An end point equal to the start is rejected, so a measurement
                                // never has zero length. The state then stays at 1, waiting for a
                                // different point.
                                if (m_currentMeasurement.Rect1X != newPoint.X || m_currentMeasurement.Rect1Y != newPoint.Y) {
                                    if (newPoint.X != -1 && newPoint.Y != -1) {
                                        m_currentMeasurement.Rect2 = true;
                                        m_currentMeasurement.Rect2X = newPoint.X;
                                        m_currentMeasurement.Rect2Y = newPoint.Y;
                                        m_profilerwindow.ToogleAddButton(true);
                                    }
                                    else {
                                        updateGUI = false;
                                    }
                                }
                                else {
                                    updateGUI = false;
                                }
                                break;
                        }

                        if (updateGUI) {
                            // This tool has two states, start and end. After the end is set, the
                            // next click begins a new measurement.
                            m_IntensityDistanceMeasureToolClicks = (m_IntensityDistanceMeasureToolClicks + 1) % 2;
                        }
                    }
                }
                // record the XY location of the last left click on chart so we can detect when we are clicking on the scrollbar
                if (m_profilerwindow.m_LMC_XPosTool != e.X || m_profilerwindow.m_LMC_YPosTool != e.Y) {
                    m_profilerwindow.m_LMC_XPosTool = e.X;
                    m_profilerwindow.m_LMC_YPosTool = e.Y;
                    m_profilerwindow.m_LMC_HitScrollBar = false;
                }
            }
        }

        // Function in response of mouse clicks on chart while in Measure mode
        public static void OnMeasureToolMouseClick(object sender, MouseEventArgs e) {
            if (m_chart.HitTest(e.X, e.Y) != null) {
                // This uses the same scrollbar filter as the intensity-distance handler.
                if (m_profilerwindow.m_LMC_XPos != e.X || m_profilerwindow.m_LMC_YPos != e.Y || m_profilerwindow.m_LMC_HitScrollBar == false) {
                    if (e.Button == MouseButtons.Left && m_chart.Series.Count > 0) {
                        double xVal, yVal;
                        PointD newPoint;
                        bool updateGUI = true;
                        switch (m_DistanceMeasureToolClicks) {
                            case 0:     // Start Measurement
                                try {
                                    xVal = m_chart.ChartAreas[0].AxisX.PixelPositionToValue(e.X); // convert pixel position to rectangle position on chart
                                    yVal = m_chart.ChartAreas[0].AxisY.PixelPositionToValue(e.Y); // convert pixel position to rectangle position on chart
                                }
                                catch {
                                    return;
                                }
                                newPoint = ConvertPositionToClosestPoint(xVal, yVal);
                                // Unlike the intensity-distance tool, a failed snap here leaves
                                // the previous measurement untouched.
                                if (newPoint.X != -1 && newPoint.Y != -1) {
                                    m_currentMeasurement.Rect1 = true;
                                    m_currentMeasurement.Rect1X = newPoint.X;
                                    m_currentMeasurement.Rect1Y = newPoint.Y;
                                    // Reset Label state
                                    m_profilerwindow.m_LabelChangeMouseDown = false;
                                    m_currentMeasurement.Rect2 = false;
                                    m_currentMeasurement.Rect2X = 0;
                                    m_currentMeasurement.Rect2Y = 0;
                                    m_currentMeasurement.Label = false;
                                    m_currentMeasurement.LabelX = 0;
                                    m_currentMeasurement.LabelY = 0;

                                    m_chart.Invalidate();
                                    m_chart.Update();

                                    m_profilerwindow.ToogleAddButton(false);
                                }
                                else {
                                    updateGUI = false;
                                }
                                break;
                            case 1: // End Measurement
                                try {
                                    xVal = m_chart.ChartAreas[0].AxisX.PixelPositionToValue(e.X); // convert pixel position to rectangle position on chart
                                    yVal = m_chart.ChartAreas[0].AxisY.PixelPositionToValue(e.Y); // convert pixel position to rectangle position on chart
                                }
                                catch {
                                    return;

                                }
                                newPoint = ConvertPositionToClosestPoint(xVal, yVal);
                                // As in the other tool, an end point equal to the start keeps the
                                // state at 1.
                                if (m_currentMeasurement.Rect1X != newPoint.X || m_currentMeasurement.Rect1Y != newPoint.Y) {
                                    if (newPoint.X != -1 && newPoint.Y != -1) {
                                        m_currentMeasurement.Rect2 = true;
                                        m_currentMeasurement.Rect2X = newPoint.X;
                                        m_currentMeasurement.Rect2Y = newPoint.Y;
                                        m_profilerwindow.ToogleAddButton(true);
                                    }
                                    else {
                                        updateGUI = false;
                                    }
                                }
                                else {
                                    updateGUI = false;
                                }
                                
                                break;
                            case 2: // Set label
                                try {
                                    xVal = m_chart.ChartAreas[0].AxisX.PixelPositionToValue(e.X); // convert pixel position to rectangle position on chart
                                    yVal = m_chart.ChartAreas[0].AxisY.PixelPositionToValue(e.Y); // convert pixel position to rectangle position on chart
                                }
                                catch {
                                    return;
                                }
                                // The label must lie strictly inside the visible view. A click on
                                // or beyond an edge leaves the state at 2.
                                if (yVal < m_chart.ChartAreas[0].AxisY.ScaleView.ViewMaximum &&
                                    yVal > m_chart.ChartAreas[0].AxisY.ScaleView.ViewMinimum &&
                                    xVal < m_chart.ChartAreas[0].AxisX.ScaleView.ViewMaximum &&
                                    xVal > m_chart.ChartAreas[0].AxisX.ScaleView.ViewMinimum) {
                                    m_currentMeasurement.Label = true;
                                    m_currentMeasurement.LabelX = xVal;
                                    m_currentMeasurement.LabelY = yVal;
                                    m_chart.Invalidate();
                                    m_chart.Update();

                                    // This flag marks the label as placed. State 0 clears it again
                                    // when the next measurement starts.
                                    m_profilerwindow.m_LabelChangeMouseDown = true;
                                }
                                else {
                                    updateGUI = false;
                                }
                                break;
                        }
                        if (updateGUI) {
                            // This tool has three states: start, end and label. It returns to 0
                            // after the label is placed.
                            m_DistanceMeasureToolClicks = (m_DistanceMeasureToolClicks + 1) % 3;
                        }
                    }
                }
                // record the XY location of the last left click on chart so we can detect when we are clicking on the scrollbar
                if (m_profilerwindow.m_LMC_XPosTool != e.X || m_profilerwindow.m_LMC_YPosTool != e.Y) {
                    m_profilerwindow.m_LMC_XPosTool = e.X;
                    m_profilerwindow.m_LMC_YPosTool = e.Y;
                    m_profilerwindow.m_LMC_HitScrollBar = false;
                }
            }
        }

        public static void SetMouseOver(bool mode, IntensityProfilerWindow window) {
            // The flag stops the handler from being attached twice, which would run each hover
            // update twice. It also stops a detach that never had a matching attach.
            if (mode == true && window.m_MouseMoveMeasure == false) {
                window.m_profileChart.MouseMove += OnMouseMoveMeasure;
                window.m_MouseMoveMeasure = true;
            }
            else if (mode == false && window.m_MouseMoveMeasure == true) {
                window.m_profileChart.MouseMove -= OnMouseMoveMeasure;
                window.m_MouseMoveMeasure = false;
            }
        }

        public static void OnScrollBarClick(object sender, System.Windows.Forms.DataVisualization.Charting.ScrollBarEventArgs e) {
            if (m_profilerwindow != null) {
                // A second scrollbar event at the same position as the previous one, at a position
                // where the tool has not yet recorded a chart click, means the preceding chart
                // click came from the scrollbar. That stray step is undone.
                if (m_profilerwindow.m_LMC_XPos == e.MousePositionX && m_profilerwindow.m_LMC_YPos == e.MousePositionY) {
                    if (m_profilerwindow.m_LMC_XPosTool != e.MousePositionX || m_profilerwindow.m_LMC_YPosTool != e.MousePositionY) {
                        // Both counters step back, and they never go below zero.
                        if (m_IntensityDistanceMeasureToolClicks > 0)
                            m_IntensityDistanceMeasureToolClicks--;
                        if (m_DistanceMeasureToolClicks > 0)
                            m_DistanceMeasureToolClicks--;
                        // Only the most recently set part is cleared: the label first, then the
                        // end, then the start.
                        if (m_currentMeasurement.Label)
                            m_currentMeasurement.Label = false;
                        else if (m_currentMeasurement.Rect2)
                            m_currentMeasurement.Rect2 = false;
                        else
                            m_currentMeasurement.Rect1 = false;
                    }
                }
                // record the XY location of the last left click on chart so we can detect when we are clicking on the scrollbar
                m_profilerwindow.m_LMC_XPos = e.MousePositionX;
                m_profilerwindow.m_LMC_YPos = e.MousePositionY;
                m_profilerwindow.m_LMC_HitScrollBar = true;
            }
        }


        // Internal function that "Snaps" distance measure tool on the closest chart data point
        public static void OnMouseMoveMeasure(object sender, MouseEventArgs e) {
            double xVal, yVal;
            try {
                xVal = m_chart.ChartAreas[0].AxisX.PixelPositionToValue(e.X); // convert pixel position to rectangle position on chart
                yVal = m_chart.ChartAreas[0].AxisY.PixelPositionToValue(e.Y); // convert pixel position to rectangle position on chart
            }
            catch {
                return;
            }

            // The bounds are strict, so a cursor exactly on the view edge produces no preview or
            // repaint.
            if (m_chart.ChartAreas[0].AxisX.ScaleView.ViewMaximum > xVal &&
                m_chart.ChartAreas[0].AxisX.ScaleView.ViewMinimum < xVal &&
                m_chart.ChartAreas[0].AxisY.ScaleView.ViewMaximum > yVal &&
                m_chart.ChartAreas[0].AxisY.ScaleView.ViewMinimum < yVal) {
                // This rounded X is only a fallback. Without a snapped Y, no marker is updated.
                double closestX = Math.Round(xVal);
                double? closestY = null;

                PointD closestPoint = ConvertPositionToClosestPoint(xVal, yVal);

                if (closestPoint.X != -1 && closestPoint.Y != -1) {
                    closestX = closestPoint.X;
                    closestY = closestPoint.Y;
                }
                // Before the first click, the start marker tracks the cursor. Once Rect2 is set, a
                // finished measurement stays on screen instead of being overwritten by hover.
                if (m_DistanceMeasureToolClicks + m_IntensityDistanceMeasureToolClicks == 0 && !m_currentMeasurement.Rect2) {
                    if (closestY != null) {
                        m_currentMeasurement.Rect1X = closestX;
                        m_currentMeasurement.Rect1Y = (double)closestY;
                        m_currentMeasurement.Rect1 = true;
                    }
                }
                else if (m_DistanceMeasureToolClicks + m_IntensityDistanceMeasureToolClicks == 1) {
                    // Rewriting the end is skipped when the snapped point has not changed. This
                    // avoids needless state changes while the cursor moves within one snap target.
                    if (closestY != null && ((double)closestY != m_currentMeasurement.Rect2Y || closestX != m_currentMeasurement.Rect2X)) {
                        // A pending start held in m_nextMeasurement replaces the current start. It
                        // is then consumed, so it is applied only once.
                        if (m_nextMeasurement.Rect1) {
                            m_currentMeasurement.Rect1X = m_nextMeasurement.Rect1X;
                            m_currentMeasurement.Rect1Y = m_nextMeasurement.Rect1Y;
                        }
                        m_currentMeasurement.Rect2X = closestX;
                        m_currentMeasurement.Rect2Y = (double)closestY;
                        m_currentMeasurement.Rect2 = true;
                        m_nextMeasurement.Rect1 = false;
                    }
                }
                else if (m_DistanceMeasureToolClicks + m_IntensityDistanceMeasureToolClicks == 2) {
                    // In the label step the label follows the raw cursor position without
                    // snapping.
                    m_currentMeasurement.LabelX = xVal;
                    m_currentMeasurement.LabelY = yVal;
                    m_currentMeasurement.Label = true;
                }

                m_chart.Invalidate();
                m_chart.Update();
            }
        }


        // Helper function to project mouse coordinates to closest known data point with value in chart
        private static PointD ConvertPositionToClosestPoint(double xVal, double yVal) {

            // Locate the current data point indexes in the series that are close to the Xposition
            List<int> dataPointIndex = new List<int>();
            for (int i = 0; i < m_chart.Series.Count; i++)
                dataPointIndex.Add((int)((xVal / m_chart.Series[i].Points[m_chart.Series[i].Points.Count - 1].XValue) * m_chart.Series[i].Points.Count));

            // Calculate the number of points that need to be tested (largest point count of all series).
            int maxChannels = 1;
            for (int i = 0; i < m_chart.Series.Count; i++) {
                if (m_chart.Series[i].Points.Count > maxChannels)
                    maxChannels = m_chart.Series[i].Points.Count;
            }

            // define final projected point
            double? finalYpos = null;
            double finalXpos = 0;

            // Variables for weight functions (using normalized X and Y to account for log scaling)
            double xfirst, xlast, yfirst, ylast, nxfirst, nxlast, nyfirst, nylast, dx, dy, pixelsPerXUnitOnCurrentScale, pixelsPerYUnitOnCurrentScale;

            // Calculate the distance of the mouse to the closest point on the profile across all the objects and masks.
            double distance = double.MaxValue;

            // Calculate the weight function that relates pixels position to values in the axes
            xfirst = m_chart.ChartAreas[0].AxisX.ScaleView.ViewMinimum;
            xlast = m_chart.ChartAreas[0].AxisX.ScaleView.ViewMaximum;
            yfirst = m_chart.ChartAreas[0].AxisY.ScaleView.ViewMinimum;
            ylast = m_chart.ChartAreas[0].AxisY.ScaleView.ViewMaximum;
            nxfirst = Math.Abs(m_chart.ChartAreas[0].AxisX.ValueToPixelPosition(xfirst) - m_chart.ChartAreas[0].AxisX.ValueToPixelPosition(xlast));
            nxlast = Math.Abs(xlast - xfirst);
            nyfirst = Math.Abs(m_chart.ChartAreas[0].AxisY.ValueToPixelPosition(yfirst) - m_chart.ChartAreas[0].AxisY.ValueToPixelPosition(ylast));
            nylast = Math.Abs(ylast - yfirst);
            // These factors turn axis units into screen pixels, so distances are compared as they
            // look on screen. For example, 400 pixels across a view of 0..100 gives 4 pixels per
            // unit.
            pixelsPerXUnitOnCurrentScale = nxfirst / nxlast;
            pixelsPerYUnitOnCurrentScale = nyfirst / nylast;
            dx = 0;

            // dx stays 0 when series 0 has two or fewer points. The early break below then never
            // fires, and the walk runs all maxChannels offsets.
            if (m_chart.Series.Count > 0 && m_chart.Series[0].Points.Count > 2)
                dx = m_chart.Series[0].Points[1].XValue - m_chart.Series[0].Points[0].XValue;

            // The factors are squared because they multiply squared differences inside the square
            // root. With 4 pixels per unit the weight is 16, so a difference of 2 units counts as
            // 8 pixels.
            pixelsPerXUnitOnCurrentScale = pixelsPerXUnitOnCurrentScale * pixelsPerXUnitOnCurrentScale;
            pixelsPerYUnitOnCurrentScale = pixelsPerYUnitOnCurrentScale * pixelsPerYUnitOnCurrentScale;

            double xmax = m_chart.ChartAreas[0].AxisX.ScaleView.ViewMaximum;
            double xmin = m_chart.ChartAreas[0].AxisX.ScaleView.ViewMinimum;
            double ymax = m_chart.ChartAreas[0].AxisY.ScaleView.ViewMaximum;
            double ymin = m_chart.ChartAreas[0].AxisY.ScaleView.ViewMinimum;

            // Test the first data point for each object
            for (int i = 0; i < m_chart.Series.Count(); i++) {
                // Only test the first datapoint we found earlier. (maybe there are other points on the profile that are closer)
                if (dataPointIndex[i] >= 0 && dataPointIndex[i] < m_chart.Series[i].Points.Count) {

                    // Before even testing, make sure the Object and Mask Round Object are currently displayed on the chart.
                    bool validDisplayedObject = false;
                    // An empty channel list means every series is a candidate.
                    if (m_profilerwindow.m_channel.Count() == 0)
                        validDisplayedObject = true;
                    else {
                        for (int j = 0; j < m_profilerwindow.m_channel.Count(); j++) {
                            for (int k = 0; k < m_profilerwindow.m_CurrentlyDisplayedGeometry.Count; k++) {
                                // Series are laid out channel by channel, with one series per
                                // displayed geometry. With 3 geometries, channel 2 owns series 6,
                                // 7 and 8. A series is tested only if its index matches one of the
                                // selected channels.
                                if (m_profilerwindow.m_CurrentlyDisplayedGeometry.Count * m_profilerwindow.m_channel.ElementAt(j) + k == i)
                                    validDisplayedObject = true;
                            }
                        }
                    }

                    if (validDisplayedObject) {
                        // Calculate distance with respect to pixels (normalized w.r.t. axes)
                        double yData = m_chart.Series[i].Points[dataPointIndex[i]].YValues[0];
                        double xData = m_chart.Series[i].Points[dataPointIndex[i]].XValue;

                        // Candidates outside the visible view are ignored, so a click never snaps
                        // to a point that has been scrolled or zoomed away.
                        if (distance > Math.Sqrt(pixelsPerYUnitOnCurrentScale * (yVal - yData) * (yVal - yData) + pixelsPerXUnitOnCurrentScale * (xData - xVal) * (xData - xVal)) &&
                            yData <= ymax && yData >= ymin && xData <= xmax && xData >= xmin) {

                            distance = Math.Sqrt(pixelsPerYUnitOnCurrentScale * (yVal - yData) * (yVal - yData) + pixelsPerXUnitOnCurrentScale * (xData - xVal) * (xData - xVal));
                            finalYpos = yData;
                            finalXpos = xData;
                        }
                    }
                }
            }
            // Test the data points for each object between the maximum XDistance
            for (int numChannel = 1; numChannel < maxChannels; numChannel++) {
                for (int j = 0; j < m_chart.Series.Count(); j++) {
                    // Before even testing, make sure the Object and Mask Round Object are currently displayed on the chart.
                    bool validDisplayedObject = false;
                    if (m_profilerwindow.m_channel.Count() == 0)
                        validDisplayedObject = true;
                    else {
                        for (int k = 0; k < m_profilerwindow.m_channel.Count(); k++) {
                            for (int l = 0; l < m_profilerwindow.m_CurrentlyDisplayedGeometry.Count; l++) {
                                if (m_profilerwindow.m_CurrentlyDisplayedGeometry.Count * m_profilerwindow.m_channel.ElementAt(k) + l == j)
                                    validDisplayedObject = true;
                            }
                        }
                    }

                    if (validDisplayedObject) { // Only test the right Object or Mask
                        // Test the point to the right of the mouse click position
                        if ((dataPointIndex[j] + numChannel >= 0) && (dataPointIndex[j] + numChannel < m_chart.Series[j].Points.Count())) {
                            // Calculate distance with respect to pixels (normalized w.r.t. axes)
                            double yData = m_chart.Series[j].Points[dataPointIndex[j] + numChannel].YValues[0];
                            double xData = m_chart.Series[j].Points[dataPointIndex[j] + numChannel].XValue;

                            if (distance > Math.Sqrt(pixelsPerYUnitOnCurrentScale * (yVal - yData) * (yVal - yData) +
                                pixelsPerXUnitOnCurrentScale * (xData - xVal) * (xData - xVal)) && yData <= ymax &&
                                yData >= ymin && xData <= xmax && xData >= xmin) {

                                distance = Math.Sqrt(pixelsPerYUnitOnCurrentScale * (yVal - yData) * (yVal - yData) + pixelsPerXUnitOnCurrentScale * (xData - xVal) * (xData - xVal));
                                finalYpos = yData;
                                finalXpos = xData;
                            }
                        }
                        // Test the point to the left of the mouse click position
                        if ((dataPointIndex[j] - numChannel >= 0) && (dataPointIndex[j] - numChannel < m_chart.Series[j].Points.Count())) {
                            // Calculate distance with respect to pixels (normalized w.r.t. axes)
                            double yData = m_chart.Series[j].Points[dataPointIndex[j] - numChannel].YValues[0];
                            double xData = m_chart.Series[j].Points[dataPointIndex[j] - numChannel].XValue;

                            if (distance > Math.Sqrt(pixelsPerYUnitOnCurrentScale * (yVal - yData) * (yVal - yData) +
                                pixelsPerXUnitOnCurrentScale * (xData - xVal) * (xData - xVal)) && yData <= ymax &&
                                yData >= ymin && xData <= xmax && xData >= xmin) {

                                distance = Math.Sqrt(pixelsPerYUnitOnCurrentScale * (yVal - yData) * (yVal - yData) + pixelsPerXUnitOnCurrentScale * (xData - xVal) * (xData - xVal));
                                finalYpos = yData;
                                finalXpos = xData;
                            }
                        }
                    }
                }
                // This ends the outward walk once numChannel times the first spacing of series 0,
                // in pixels, exceeds the best distance so far.
                if (numChannel * dx * Math.Sqrt(pixelsPerXUnitOnCurrentScale) > distance) {
                    break;
                }
            }
            // finalYpos starts as null so that a real point at (0, 0) is not mistaken for "nothing
            // found".
            if (finalYpos != null) {
                return new PointD(finalXpos, (double)finalYpos);
            }
            // (-1, -1) is the "no point found" sentinel. Callers check both coordinates against -1
            // rather than checking for null.
            return new PointD(-1, -1);
        }

    }


}
