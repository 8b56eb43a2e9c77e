/*
 * Handles mouse and toolbar input for the intensity profile chart: panning the view, a coordinate
 * tooltip, moving measurement labels, switching measure tool modes and the toolbar commands. A
 * middle-button press subscribes OnMouseMoveDrag to the chart's MouseMove and the release
 * unsubscribes it, while a right click toggles a tooltip whose own MouseMove handler hides it once
 * the pointer strays. SetToolMode rewires the chart's MouseClick to one of MeasureTool's click
 * handlers and carries MeasureTool's static click counters across mode changes. The add, delete
 * and cursor commands read and reset the measurement state held statically in MeasureTool, so they
 * must stay in step with SetToolMode. UpdateProfileNames builds series names around a separator
 * that OnChangeColoringClicked later splits into object and channel text.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using calnera.ImageAbstraction;
using calnera.browser;
using calnera.units;
using BrowserControls;
using static calnera.BrowserUI;

namespace calnera.IntensityProfiler
{
    /// <summary>
    /// Main intensity profiler window.
    /// </summary>
    internal partial class IntensityProfilerWindow : Form
    {
        #region Mouse Down/Up

        /// <summary>
        /// Entry point for right and middle button presses on the chart; left clicks pass through
        /// the bounds check and then match neither branch.
        /// </summary>
        private void OnProfilerMouseDown(object sender, MouseEventArgs e)
        {
            // Remembers where the last click landed and clears the scroll bar hit flag only when
            // the click lands on a new pixel, so a repeated click on the same spot keeps the flag.
            if (m_LMC_XPos!=e.X || m_LMC_YPos != e.Y) {
                m_LMC_XPos = e.X;
                m_LMC_YPos = e.Y;
                m_LMC_HitScrollBar = false;
            }
            
            double mouseXPoint = 0.0;
            double mouseYPoint = 0.0;
            // InnerPlotPosition values are percentages, so multiplying by the chart's pixel size
            // and dividing by 100 yields pixel bounds; with a width of 800, X = 10 and Width = 80
            // the click must fall strictly between pixels 80 and 720. Any click outside the plot
            // on either axis returns before any state changes.
            if (m_profileChart.Size.Width * m_profileChart.ChartAreas[0].InnerPlotPosition.X / 100d < e.Location.X)
            {
                if (m_profileChart.Size.Width * (m_profileChart.ChartAreas[0].InnerPlotPosition.X + m_profileChart.ChartAreas[0].InnerPlotPosition.Width) / 100d > e.Location.X)
                {
                    if (m_profileChart.Size.Height * m_profileChart.ChartAreas[0].InnerPlotPosition.Y / 100d < e.Location.Y)
                    {
                        if (m_profileChart.Size.Height * (m_profileChart.ChartAreas[0].InnerPlotPosition.Y + m_profileChart.ChartAreas[0].InnerPlotPosition.Height) / 100d > e.Location.Y)
                        {
                            try
                            {
                                // Converts the click pixel to axis values; if the conversion
                                // throws, the click is ignored.
                                mouseXPoint = m_profileChart.ChartAreas[0].AxisX.PixelPositionToValue(e.X);
                                mouseYPoint = m_profileChart.ChartAreas[0].AxisY.PixelPositionToValue(e.Y);
                            }
                            catch
                            {
                                return;
                            }
                        }
                        else
                        {
                            return;
                        }
                    }
                    else
                    {
                        return;
                    }
                }
                else
                {
                    return;
                }
            }
            else
            {
                return;
            }

            //moves the label of a finished measurement
            if (e.Button == MouseButtons.Right)
            {
                // While the label-move flag is set, a right click moves the current measurement's
                // label to the clicked value, but only when the point lies strictly inside the
                // visible view on both axes.
                if (m_LabelChangeMouseDown)
                {
                    if ((mouseYPoint < m_profileChart.ChartAreas[0].AxisY.ScaleView.ViewMaximum) && (mouseYPoint > m_profileChart.ChartAreas[0].AxisY.ScaleView.ViewMinimum) && (mouseXPoint < m_profileChart.ChartAreas[0].AxisX.ScaleView.ViewMaximum) && (mouseXPoint > m_profileChart.ChartAreas[0].AxisX.ScaleView.ViewMinimum))
                    {
                        MeasureTool.m_currentMeasurement.LabelY = mouseYPoint;
                        MeasureTool.m_currentMeasurement.LabelX = mouseXPoint;
                        m_profileChart.Invalidate();
                        // Update forces an immediate repaint after Invalidate instead of waiting
                        // for the next paint message.
                        m_profileChart.Update();
                    }
                }
                else
                {
                    // Otherwise the right click toggles the coordinate tooltip: the first click
                    // shows it, the next hides it and detaches the move handler.
                    if (!m_mousePositionToolTip.Active)
                    {
                        m_mousePositionToolTip.Active = true;
                        Point mousePoint = e.Location;
                        m_mousePositionToolTip.RemoveAll();
                        HitTestResult[] results = m_profileChart.HitTest(mousePoint.X, mousePoint.Y, false, new ChartElementType[] { ChartElementType.PlottingArea });
                        foreach (HitTestResult result in results)
                        {
                            if (result.ChartElementType == ChartElementType.PlottingArea)
                            {
                                // X is shown one-based with up to two decimals (an axis value of
                                // 12.345 shows as "13.35") and Y with four significant digits
                                // (1234.567 shows as "1235"). The tooltip sits 15 pixels above the
                                // pointer.
                                m_mousePositionToolTip.Show("(" + (mouseXPoint + 1).ToString("####.##") + " ; " + (mouseYPoint).ToString("G4") + ")", m_profileChart, mousePoint.X, mousePoint.Y - 15);
                                m_ProfilerMouseMoveUpdating = true;
                                // The stored location is the reference point that
                                // OnProfilerMouseMoveUpdateToolTip measures the pointer's distance
                                // from.
                                m_toolTipLocation = mousePoint;
                                m_profileChart.MouseMove += new MouseEventHandler(OnProfilerMouseMoveUpdateToolTip);
                            }
                        }
                    }
                    else
                    {
                        m_mousePositionToolTip.Active = false;
                        m_profileChart.MouseMove -= new MouseEventHandler(OnProfilerMouseMoveUpdateToolTip);
                        m_mousePositionToolTip.RemoveAll();
                    }
                }
            }
            //start of a drag, that allows to move the profile
            else if (e.Button == MouseButtons.Middle)
            {
                // Starts a pan: the move handler is attached only while the middle button is held,
                // and the press position seeds the delta of the first move.
                m_ProfilerMouseDragUpdating = true;
                m_profileChart.MouseMove += new MouseEventHandler(OnMouseMoveDrag);
                m_LastMousePosX = e.X;
                m_LastMousePosY = e.Y;
            }
        }

        /// <summary>
        /// called by the OnMouseUp event. Depending on the middle mouse button this method stops the recalculation of the axis and the profile
        /// </summary>
        private void OnProfilerMouseUp(object sender, MouseEventArgs e)
        {
            // Only the middle button ends a pan, matching the press that attached the drag
            // handler.
            if (e.Button == MouseButtons.Middle)
            {
                m_ProfilerMouseDragUpdating = false;
                m_profileChart.MouseMove -= new MouseEventHandler(OnMouseMoveDrag);
                // -1 marks that no drag is in progress.
                m_LastMousePosX = -1;
                m_LastMousePosY = -1;
                // Axis labels are recomputed once more for the final view before the chart
                // repaints.
                CalculateAxisLabels();
                m_profileChart.Invalidate();
                m_profileChart.Update();
            }
        }
        #endregion //Mouse Down/Up

        #region ToolTip Functions

        /// <summary>
        /// Updates the tooltip location
        /// </summary>
        private void OnProfilerMouseMoveUpdateToolTip(object sender, MouseEventArgs e)
        {
            Point mousePoint = e.Location;
            // Hides the tooltip once the pointer is more than 10 pixels (Euclidean distance) from
            // where it appeared. From (100,100), moving to (106,108) is exactly 10 and keeps it;
            // (107,108) is about 10.6 and hides it.
            if (Math.Sqrt(Math.Pow(mousePoint.X - m_toolTipLocation.X, 2) + Math.Pow(mousePoint.Y - m_toolTipLocation.Y, 2)) > 10)
            {
                m_mousePositionToolTip.Active = false;
                // The handler detaches itself, so a later right click must attach it again.
                m_profileChart.MouseMove -= new MouseEventHandler(OnProfilerMouseMoveUpdateToolTip);
                m_mousePositionToolTip.RemoveAll();
            }
        }
        #endregion //ToolTip Functions

        #region Mouse Move

        /// <summary>
        /// if mouse move is enabled move the profile
        /// </summary>
        private void OnMouseMoveDrag(object sender, MouseEventArgs e)
        {
            //if mouse position changed
            if (m_LastMousePosX != e.X || m_LastMousePosY != e.Y)
            {
                // The delta is previous minus current, so dragging left gives a positive diffX and
                // shifts the view toward higher X values, letting the content follow the pointer.
                double diffX = m_LastMousePosX - e.X;
                double diffY = m_LastMousePosY - e.Y;
                double moveDistanceX = 0;
                double moveDistanceY = 0;
                try
                {
                    // The value span covered by |diff| pixels is the axis value at that pixel
                    // offset minus the value at pixel 0. On a normal Y axis values fall as pixels
                    // go down, so the Y span comes out negative, which makes the vertical pan
                    // follow the pointer too. If either conversion throws, the move is ignored.
                    moveDistanceX = m_profileChart.ChartAreas[0].AxisX.PixelPositionToValue(Math.Abs(diffX)) - m_profileChart.ChartAreas[0].AxisX.PixelPositionToValue(0);
                    moveDistanceY = m_profileChart.ChartAreas[0].AxisY.PixelPositionToValue(Math.Abs(diffY)) - m_profileChart.ChartAreas[0].AxisY.PixelPositionToValue(0);
                }
                catch
                {
                    return;
                }
                // invert movedistance for inverted diffs
                if (diffX < 0)
                {
                    // The span was measured from a positive pixel count, so the sign of the
                    // pointer delta is restored here.
                    moveDistanceX = -moveDistanceX;
                }
                if (diffY < 0)
                {
                    moveDistanceY = -moveDistanceY;
                }

                //check axis scalingminimum & maximum
                double xMinView = m_profileChart.ChartAreas[0].AxisX.ScaleView.ViewMinimum;
                double xMaxView = m_profileChart.ChartAreas[0].AxisX.ScaleView.ViewMaximum;
                double yMinView = m_profileChart.ChartAreas[0].AxisY.ScaleView.ViewMinimum;
                double yMaxView = m_profileChart.ChartAreas[0].AxisY.ScaleView.ViewMaximum;
                double yMin = m_profileChart.ChartAreas[0].AxisY.Minimum;
                double yMax = m_profileChart.ChartAreas[0].AxisY.Maximum;
                double xMin = m_profileChart.ChartAreas[0].AxisX.Minimum;
                double xMax = m_profileChart.ChartAreas[0].AxisX.Maximum;

                // Clamps the shift so the view stays inside the axis minimum and maximum while
                // keeping its width. With view [10,60], axis [0,100] and a shift of -15, the
                // minimum would become -5, so the shift becomes -10 and the view [0,50]. The
                // maximum checks run last and win when both sides overflow.
                if (xMinView + moveDistanceX < xMin)
                {
                    moveDistanceX = xMin - xMinView;
                }
                if (yMinView + moveDistanceY < yMin)
                {
                    moveDistanceY = yMin - yMinView;
                }
                if (xMaxView + moveDistanceX > xMax)
                {
                    moveDistanceX = xMax - xMaxView;
                }
                if (yMaxView + moveDistanceY > yMax)
                {
                    moveDistanceY = yMax - yMaxView;
                }
                // Zoom with the shifted bounds moves the visible window rather than changing its
                // size.
                m_profileChart.ChartAreas[0].AxisX.ScaleView.Zoom(xMinView + moveDistanceX, xMaxView + moveDistanceX);
                m_profileChart.ChartAreas[0].AxisY.ScaleView.Zoom(yMinView + moveDistanceY, yMaxView + moveDistanceY);

                //calculate Axis
                CalculateAxisLabels();
                m_profileChart.Invalidate();
                m_profileChart.Update();
                // Storing the new position makes the next move event pan by its own delta only,
                // not by the total drag distance.
                m_LastMousePosX = e.X;
                m_LastMousePosY = e.Y;
            }
            // Runs on every move event during a drag, even when the position has not changed.
            OnForceFocusChange(this, EventArgs.Empty);
        }

        #endregion //Mouse Move

        #region ToolMenu Functions

        /// <summary>
        /// Corrects the cursor position and updates the "Add Button"
        /// </summary>
        private void OnMeasureToolClicked(object sender, EventArgs e)
        {
            // Turning off the chart's own cursor and selection keeps its click handling from
            // competing with the measure tool.
            m_profileChart.ChartAreas[0].CursorX.IsUserEnabled = false;
            m_profileChart.ChartAreas[0].CursorX.IsUserSelectionEnabled = false;
            m_profileChart.ChartAreas[0].CursorY.IsUserEnabled = false;
            m_profileChart.ChartAreas[0].CursorY.IsUserSelectionEnabled = false;
            m_measurePanel.AutoSize = true;

            // Entering the measure tool from another tool always starts in intensity-distance
            // mode. When the button is already checked, the current mode is kept.
            if (!m_measureToolButton.Checked)
            {
                OnIntensityDistanceToolButtonClicked(this, EventArgs.Empty);
                m_measureToolButton.Checked = true;
            }
            m_cursorToolButton.Checked = false;
        }

        /// <summary>
        /// Returns to the plain cursor tool: it re-enables chart cursor selection, collapses the
        /// measure panel to zero height, hides the current measurement's parts and switches the
        /// tool mode to None, which also clears coordinates and counters.
        /// </summary>
        private void OnCursorToolClicked(object sender, EventArgs e)
        {
            m_profileChart.ChartAreas[0].CursorX.IsUserEnabled = true;
            m_profileChart.ChartAreas[0].CursorX.IsUserSelectionEnabled = true;
            m_profileChart.ChartAreas[0].CursorY.IsUserEnabled = true;
            m_profileChart.ChartAreas[0].CursorY.IsUserSelectionEnabled = true;
            m_measurePanel.AutoSize = false;
            m_measurePanel.Height = 0;

            m_measureToolButton.Checked = false;
            m_cursorToolButton.Checked = true;

            m_addButton.Enabled = false;
            MeasureTool.m_currentMeasurement.Label = false;
            MeasureTool.m_currentMeasurement.Rect1 = false;
            MeasureTool.m_currentMeasurement.Rect2 = false;

            SetToolMode(MeasureToolModes.None);
        }
        /// <summary>
        /// sets all drawing tool buttons to false, but the distance tool button
        /// </summary>
        private void OnDistanceToolButtonClicked(object sender, EventArgs e)
        {
            SetToolMode(MeasureToolModes.Distance);
        }

        /// <summary>
        /// sets all drawing tool buttons to false, but the intensity tool button
        /// </summary>
        private void OnIntensityToolButtonClicked(object sender, EventArgs e)
        {
            SetToolMode(MeasureToolModes.Intensity);
        }

        /// <summary>
        /// sets all drawing tool buttons to false, but the intensity distance tool button
        /// </summary>
        private void OnIntensityDistanceToolButtonClicked(object sender, EventArgs e)
        {
            SetToolMode(MeasureToolModes.IntensityDistance);
        }

        /// <summary>
        /// Toggles the "pin" button for the toolwindow. If pinned the window stays while other forms get the focus.
        /// </summary>
        private void OnPinButtonClicked(object sender, EventArgs e)
        {
            // Toggles between a tool window and a normal taskbar window. Both branches then
            // re-check the button that matches the current tool mode.
            if (m_pinWindowButton.IsPinned)
            {
                WindowManager.RemoveToolWindow(this);
                m_pinWindowButton.IsPinned = false;
                ShowInTaskbar = true;
                if (m_toolMode == MeasureToolModes.IntensityDistance)
                {
                    m_intensityDistanceToolButton.Checked = true;
                }
                if (m_toolMode == MeasureToolModes.Intensity)
                {
                    m_intensityToolButton.Checked = true;
                }
                if (m_toolMode == MeasureToolModes.Distance)
                {
                    m_distanceToolButton.Checked = true;
                }
            }
            else
            {
                WindowManager.MakeToolWindow(this);
                m_pinWindowButton.IsPinned = true;
                ShowInTaskbar = false;
                if (m_toolMode == MeasureToolModes.IntensityDistance)
                {
                    m_intensityDistanceToolButton.Checked = true;
                }
                if (m_toolMode == MeasureToolModes.Intensity)
                {
                    m_intensityToolButton.Checked = true;
                }
                if (m_toolMode == MeasureToolModes.Distance)
                {
                    m_distanceToolButton.Checked = true;
                }
            }
        }

        /// <summary>
        /// Sets the viewer back to the default
        /// </summary>
        private void OnZoomOutButtonClicked(object sender, EventArgs e)
        {
            // Resets both axes' views to the full axis range; the axis labels are then rebuilt for
            // that range.
            m_profileChart.ChartAreas[0].AxisX.ScaleView.Zoom(m_profileChart.ChartAreas[0].AxisX.Minimum, m_profileChart.ChartAreas[0].AxisX.Maximum);
            m_profileChart.ChartAreas[0].AxisY.ScaleView.Zoom(m_profileChart.ChartAreas[0].AxisY.Minimum, m_profileChart.ChartAreas[0].AxisY.Maximum);

            //calculate Axis
            CalculateAxisLabels();
        }

        /// <summary>
        /// Saves the measure tool measure instance as a new measurement in the measure tool buffer
        /// </summary>
        private void OnAddButtonClicked(object sender, EventArgs e)
        {
            //start of a new measurement (the two first points get set)
            MeasureTool.m_DistanceMeasureToolClicks = 0;
            MeasureTool.m_IntensityDistanceMeasureToolClicks = 0;
            m_LabelChangeMouseDown = false;

            MeasurementInstance saveMeasure = new MeasurementInstance();
            saveMeasure.Rect1X = MeasureTool.m_currentMeasurement.Rect1X;
            saveMeasure.Rect1Y = MeasureTool.m_currentMeasurement.Rect1Y;
            saveMeasure.Rect2X = MeasureTool.m_currentMeasurement.Rect2X;
            saveMeasure.Rect2Y = MeasureTool.m_currentMeasurement.Rect2Y;
            // Saved measurements always have both rectangles set, whatever the current flags were.
            saveMeasure.Rect1 = true;
            saveMeasure.Rect2 = true;
            saveMeasure.Label = MeasureTool.m_currentMeasurement.Label;
            // Label coordinates are copied only when a label exists; otherwise they keep the new
            // instance's defaults.
            if (MeasureTool.m_currentMeasurement.Label)
            {
                saveMeasure.LabelX = MeasureTool.m_currentMeasurement.LabelX;
                saveMeasure.LabelY = MeasureTool.m_currentMeasurement.LabelY;
            }
            // The flags record which kind of measurement the mode produced; intensity-distance
            // sets both, and None sets neither.
            if (m_toolMode == MeasureToolModes.IntensityDistance)
            {
                saveMeasure.IntensityMeasure = true;
                saveMeasure.DistanceMeasure = true;
            }
            else
            {
                saveMeasure.IntensityMeasure = (m_toolMode == MeasureToolModes.Intensity);
                saveMeasure.DistanceMeasure = (m_toolMode == MeasureToolModes.Distance);
            }

            //add the measurement to the saved list
            MeasureTool.m_savedMeasures.Add(saveMeasure);

            //reset the current measure and the "next" measure
            MeasureTool.m_DistanceMeasureToolClicks = 0;
            MeasureTool.m_IntensityDistanceMeasureToolClicks = 0;
            MeasureTool.m_currentMeasurement.Label = false;
            MeasureTool.m_currentMeasurement.Rect1 = false;
            MeasureTool.m_currentMeasurement.Rect2 = false;
            MeasureTool.m_nextMeasurement.Rect1 = false;

            // After a save, delete becomes available and add stays disabled until a new
            // measurement is complete.
            m_deleteButton.Enabled = true;
            m_addButton.Enabled = false;
        }

        /// <summary>
        /// Clears all measurements and resets all mouse click counters
        /// </summary>
        private void OnDeleteButtonClicked(object sender, EventArgs e)
        {
            // Unlike the cursor tool, this clears the saved list as well as the current and next
            // measurements, but it leaves the tool mode and its click handlers attached.
            m_addButton.Enabled = false;
            MeasureTool.m_DistanceMeasureToolClicks = 0;
            MeasureTool.m_IntensityDistanceMeasureToolClicks = 0;
            m_LabelChangeMouseDown = false;

            MeasureTool.m_currentMeasurement.Label = false;
            MeasureTool.m_currentMeasurement.Rect1 = false;
            MeasureTool.m_currentMeasurement.Rect2 = false;
            MeasureTool.m_nextMeasurement.Label = false;
            MeasureTool.m_nextMeasurement.Rect1 = false;
            MeasureTool.m_nextMeasurement.Rect2 = false;

            MeasureTool.m_savedMeasures.Clear();

            m_deleteButton.Enabled = false;
            m_profileChart.Invalidate();
            m_profileChart.Update();
        }

        /// <summary>
        /// Saves the screenshot of the profiler window to the clipboard
        /// </summary>
        private void OnScreenshotButtonClicked(object sender, EventArgs e)
        {
            Bitmap bmp = new Bitmap(Bounds.Width, Bounds.Height);
            // Derives the crop from the window and chart sizes: half the width difference is taken
            // as the side border, and the top offset is whatever lies above the chart beyond that
            // border. With a window of 816×639 and a chart of 800×600, xOffset is 8, yOffset is
            // 639 − 600 − 8 = 31, and the crop is (8, 31, 800, 600), exactly the chart's size.
            int xOffset = (int)((float)(Bounds.Width - m_profileChart.Width) / 2);
            int yOffset = Bounds.Height - m_profileChart.Height - xOffset;
            Rectangle toolbarBounds = new Rectangle(0, 0, Bounds.Width, Bounds.Height);
            // The whole form is drawn into the bitmap first, and only the chart region is then
            // cloned onto the clipboard.
            DrawToBitmap(bmp, toolbarBounds);
            Rectangle profileBounds = new Rectangle(xOffset, yOffset, Bounds.Width - (2 * xOffset), Bounds.Height - yOffset - xOffset);
            Clipboard.SetImage(bmp.Clone(profileBounds, bmp.PixelFormat));
        }

        /// <summary>
        /// Shows the legend if it were hidden and hides it if it were shown
        /// </summary>
        private void OnShowLegendButtonClicked(object sender, EventArgs e)
        {
            // Flags that the user changed legend visibility and flips it; UpdateLegend(true)
            // applies the new state.
            m_legendToggled = true;
            m_legendShowing = !m_legendShowing;
            m_showLegend.Checked = m_legendShowing;
            UpdateLegend(true);
        }

        /// <summary>
        /// choose your own colors for the profiler
        /// </summary>
        private void OnChangeColoringClicked(object sender, EventArgs e)
        {
            #region get profile names
            List<string> profileNames = new List<string>();

            // A fresh list is filled with each series' current color, so the prompt opens showing
            // the colors in use.
            ProfileColorPrompt.profileColors = new List<Color>(); ;//the colors need to start at default

            //get profile names
            foreach (Series serie in m_profileChart.Series.Reverse())//go from bottom to top
            {
                // Each series' color is read from its first data point, since points carry the
                // colors set below.
                Color serieColor = serie.Points[0].Color;
                // Finds the name separator built in UpdateProfileNames as a whole sequence.
                // Skipping 6 characters leaves out "[;;;]" plus the NUL and then keeps the
                // channel text.
                int junctorPos = serie.Name.IndexOf("[;;;]" + '\0', StringComparison.Ordinal);
                // With the name "Cell 1 [;;;]\0 Channel #2", junctorPos is 7: the channel text is
                // " Channel #2", the object text is "Cell 1 ", and the joined display name keeps
                // both spaces.
                string channelName = serie.Name.Substring(junctorPos + 6);
                string objectName = serie.Name.Remove(junctorPos, serie.Name.Count() - junctorPos);
                profileNames.Add(objectName + " " + channelName);
                ProfileColorPrompt.profileColors.Add(serieColor);
            }
            #endregion

            //Color prompt, which gets every profile
            if (DialogResult.OK == ProfileColorPrompt.ShowDialog(profileNames))
            {
                m_useCustomColorScheme = true;
                m_customColorScheme.Clear();

                // Reversing the collected colors in place restores chart series order, so
                // profileColors[i] below belongs to Series[i].
                ProfileColorPrompt.profileColors.Reverse();
                //change serie color
                for (int i = 0; i < m_profileChart.Series.Count; i++)
                {
                    // The custom scheme is stored index-aligned with the series and replaces any
                    // earlier scheme only when the dialog returns OK.
                    m_customColorScheme.Add(ProfileColorPrompt.profileColors[i]);
                    foreach (DataPoint point in m_profileChart.Series[i].Points)
                    {
                        // Every point gets the color, because the color was read from points
                        // rather than from the series.
                        point.Color = ProfileColorPrompt.profileColors[i];
                    }
                }
            }
            // The legend is refreshed even when the dialog is cancelled.
            UpdateLegend(true);
        }

        /// <summary>
        /// Exports the intensities on the objects track and the one on the slider and puts them in a spreadsheet 
        /// </summary>
        private void ExcelExport(object sender, EventArgs e)
        {
            Document doc = m_ViewerContext.getDocument();
            IImage5D image = m_ViewerContext.getStackViewModel().getScope();
            // Export needs both an open document and an image scope; without either it silently
            // does nothing.
            if (doc == null || image == null)
            {
                return;
            }
            // The dialog is created with the profiler's sampling rate, and the export itself runs
            // as a scheduled job that holds both the dialog and this window.
            ExportObjectsDialog dialog = new ExportObjectsDialog(m_SamplingRate);
            dialog.Init(doc);
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                dialog.SaveUsedFilePath();
                IntensityProfilerExportJob exportJob = new IntensityProfilerExportJob();
                exportJob.dialog = dialog;
                exportJob.m_profilerWindow = this;
                Browser.JobManager.schedule(exportJob, calnera.browser.jobs.JobSchedulingFlags.PriorityIsExportMeasurements);
            }
        }

        /// <summary>
        /// Updates the profile names, so they get numbered, if there are multiple objects. In addition the selected Channel will be shown.
        /// </summary>
        private void UpdateProfileNames()
        {
            StackViewModel model = m_ViewerContext?.getStackViewModel();
            if (model == null)
            {
                return;
            }
            IImage5D image = model.getScope();
            // Series are named in channel-major order: for each visible channel, one series per
            // displayed object. With 2 visible channels and 3 objects, series 4 is the second
            // channel's second object. The chart must hold at least channels × objects series.
            int seriesCounter = 0;

            foreach (uint currentVisibleChannel in model.getVisibleChannels())
            {
                int channel = (int)currentVisibleChannel;
                for (int j = 0; j < m_CurrentlyDisplayedGeometry.Count(); j++)
                {
                    string channelName = image.GetChannelSettings(channel).Name;
                    // An unnamed channel is labelled by its one-based index, so channel 0 becomes
                    // " Channel #1".
                    if (channelName == "")
                    {
                        m_profileChart.Series[seriesCounter].Name = m_CurrentObjectsNames[j][0] + " [;;;]" + '\0' + " Channel #" + (channel + 1);
                        m_profileChart.Series[seriesCounter].LabelToolTip = m_CurrentObjectsNames[j][0] + " [;;;]" + '\0' + " Channel #" + (channel + 1);
                    }
                    else
                    {
                        //channel names are not set unique
                        if (duplicateChannelNames(image, channel))
                        {
                            // A name shared with another channel gets the one-based index
                            // appended, so the two series stay apart.
                            channelName = channelName + " - Channel #" + (channel + 1);
                        }
                        // The " [;;;]" plus NUL separator is what OnChangeColoringClicked searches
                        // for to split object and channel text.
                        m_profileChart.Series[seriesCounter].Name = m_CurrentObjectsNames[j][0] + " [;;;]" + '\0' + " " + channelName;
                        m_profileChart.Series[seriesCounter].LabelToolTip = m_CurrentObjectsNames[j][0] + " [;;;]" + '\0' + channelName;
                    }
                    seriesCounter++;
                }
            }
        }

        /// <summary>
        /// Test if channel names are dupliates 
        /// </summary>
        /// <param name="image">The image</param>
        /// <param name="channel">index of current channel</param>
        public static bool duplicateChannelNames(IImage5D image, int channel)
        {
            // Compares the given channel's name with every other channel of the image using
            // ordinal equality and returns at the first match. With names "A", "B", "A", channel 0
            // returns true at i = 2, while channel 1 returns false.
            string channelName = image.GetChannelSettings(channel).Name;
            for (int i = 0; i < image.Bounds.SizeC; i++)
            {
                if (channel != i && string.Equals(image.GetChannelSettings(i).Name, channelName))
                {
                    return true;
                }
            }
            return false;
        }

        #endregion //ToolMenu Functions

        #region Tool Mode Setting

        /// <summary>
        /// central switch of the tool mode
        /// </summary>
        private void SetToolMode(MeasureToolModes newToolMode)
        {
            // OnDisabling current tool mode
            if (m_toolMode != MeasureToolModes.None)
            {
                // Detaches the click handler of the outgoing mode. When the new mode is the same,
                // it is re-attached below, so handlers never stack.
                if (m_toolMode == MeasureToolModes.Intensity || m_toolMode == MeasureToolModes.Distance)
                {
                    m_profileChart.MouseClick -= MeasureTool.OnMeasureToolMouseClick;
                }
                if (m_toolMode == MeasureToolModes.IntensityDistance)
                {
                    m_profileChart.MouseClick -= MeasureTool.OnIntensityDistanceToolMouseClick;
                }
                m_LabelChangeMouseDown = false;
            }

            // On a real change between modes, the next measurement's first rectangle and the
            // current label are dropped. When a label had been placed, the distance counter is set
            // to 2 before the counters are carried over below.
            if (m_toolMode != newToolMode && m_toolMode != MeasureToolModes.None)
            {
                MeasureTool.m_nextMeasurement.Rect1 = false;
                if (MeasureTool.m_currentMeasurement.Label)
                {
                    MeasureTool.m_DistanceMeasureToolClicks = 2;
                }
                MeasureTool.m_currentMeasurement.Label = false;
                MeasureTool.m_currentMeasurement.LabelX = 0.0;
                MeasureTool.m_currentMeasurement.LabelY = 0.0;
            }
            m_toolMode = newToolMode;

            // OnEnabling new tool mode and relate all measure tools to avoid unlabalced measurements
            switch (m_toolMode)
            {
                case MeasureToolModes.IntensityDistance:
                    if (MeasureTool.m_IntensityDistanceMeasureToolClicks == 0)
                    {
                        // Intensity-distance takes over the distance click count modulo 2 only if
                        // it has no clicks of its own: 3 becomes 1 and 2 becomes 0. The distance
                        // counter is then cleared.
                        MeasureTool.m_IntensityDistanceMeasureToolClicks = MeasureTool.m_DistanceMeasureToolClicks % 2;
                    }
                    MeasureTool.m_DistanceMeasureToolClicks = 0;
                    break;

                case MeasureToolModes.Intensity:
                    if (MeasureTool.m_DistanceMeasureToolClicks == 0)
                    {
                        // Intensity and distance modes share the distance counter and inherit the
                        // intensity-distance count when they have none. The intensity-distance
                        // counter is then cleared, so only one counter is active at a time.
                        MeasureTool.m_DistanceMeasureToolClicks = MeasureTool.m_IntensityDistanceMeasureToolClicks;
                    }
                    MeasureTool.m_IntensityDistanceMeasureToolClicks = 0;
                    break;

                case MeasureToolModes.Distance:
                    if (MeasureTool.m_DistanceMeasureToolClicks == 0)
                    {
                        MeasureTool.m_DistanceMeasureToolClicks = MeasureTool.m_IntensityDistanceMeasureToolClicks;
                    }
                    MeasureTool.m_IntensityDistanceMeasureToolClicks = 0;
                    break;

                case MeasureToolModes.None:
                    // Leaving all tools wipes both counters and every coordinate and flag of the
                    // current measurement. The saved measurements stay.
                    MeasureTool.m_DistanceMeasureToolClicks = 0;
                    MeasureTool.m_IntensityDistanceMeasureToolClicks = 0;
                    MeasureTool.m_currentMeasurement.Rect1 = false;
                    MeasureTool.m_currentMeasurement.Rect2 = false;
                    MeasureTool.m_currentMeasurement.Label = false;
                    MeasureTool.m_currentMeasurement.Rect1X = 0.0;
                    MeasureTool.m_currentMeasurement.Rect1Y = 0.0;
                    MeasureTool.m_currentMeasurement.Rect2X = 0.0;
                    MeasureTool.m_currentMeasurement.Rect2Y = 0.0;
                    MeasureTool.m_currentMeasurement.LabelX = 0.0;
                    MeasureTool.m_currentMeasurement.LabelY = 0.0;
                    break;
            }

            if (newToolMode != MeasureToolModes.None)
            {
                // MeasureTool's click handlers are static and work on these shared references, so
                // they are set before the handler is attached.
                MeasureTool.m_chart = m_profileChart;
                MeasureTool.m_profilerwindow = this;

                if (newToolMode == MeasureToolModes.IntensityDistance)
                {
                    m_profileChart.MouseClick += MeasureTool.OnIntensityDistanceToolMouseClick;
                }
                else
                {
                    m_profileChart.MouseClick += MeasureTool.OnMeasureToolMouseClick;
                }
            }

            if (m_toolMode != MeasureToolModes.None)
            {
                // Mouse-over behavior in MeasureTool is switched on for any active tool and off
                // for None.
                MeasureTool.SetMouseOver(true, this);
            }
            else
            {
                MeasureTool.SetMouseOver(false, this);
            }

            // The buttons are derived from the mode, so at most one drawing tool button ends up
            // checked.
            m_distanceToolButton.Checked = (m_toolMode == MeasureToolModes.Distance);
            m_intensityToolButton.Checked = (m_toolMode == MeasureToolModes.Intensity);
            m_intensityDistanceToolButton.Checked = (m_toolMode == MeasureToolModes.IntensityDistance);

            m_profileChart.Invalidate();
            m_profileChart.Update();
        }
        #endregion
    }
}
