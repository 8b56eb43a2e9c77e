/*
 * Handles the tool window's events for the intensity profile chart. A pixel-size change clears the
 * measurements and rebuilds every chart series from the line geometry now shown. Channel, scope,
 * document and visibility changes each build a new ChannelIconProvider for the channel selector.
 * Resize and mouse-wheel handlers lay out and zoom m_profileChart directly. All handlers share
 * m_profileChart, m_CurrentlyDisplayedGeometry, m_ViewSelection and m_iconProvider, and most pass
 * their body as a lambda to BrowserUI.RunUI.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using calnera.browser;
using calnera.ImageAbstraction;
using calnera.objectstore.geometry;
using calnera.shareui.controls;
using calnera.units;
using calnera.visionui;
using BrowserControls;
using ExcelExportUI;

using Point3D = calnera.objectstore.geometry.Point3D;
namespace calnera.IntensityProfiler
{
    internal partial class IntensityProfilerWindow : Form
    {
        #region Callbacks for Toolwindow Events

        /// <summary>
        /// Callback if PixelSize changes.
        /// </summary>
        private void OnPixelSizeChanged(object sender, EventArgs e)
        {
            // The reset runs before any model check, so a missing viewer context still leaves an
            // empty chart and no saved measures. m_ResamplingAllowed stays false until the axes
            // are recalculated near the end.
            BrowserUI.RunUI(() =>
            {
                m_colorCount = 0;
                m_ResamplingAllowed = false;
                m_profileChart.Series.Clear();
                MeasureTool.m_currentMeasurement.Label = false;
                MeasureTool.m_currentMeasurement.Rect1 = false;
                MeasureTool.m_currentMeasurement.Rect2 = false;
                MeasureTool.m_savedMeasures.Clear();

                // The null-conditional returns here when there is no viewer context or stack view
                // model.
                StackViewModel model = m_ViewerContext?.getStackViewModel();
                if (model == null)
                    return;
                IImage5D img = model.getScope();

                m_profileChart.Series.Clear();
                Series newProfile = new Series();

                // Only a non-empty view selection rebuilds the profiles; otherwise the else branch
                // shows the no-selection label and disables the buttons.
                if (!model.getViewSelection().IsEmpty)
                {
                    // Unsubscribing the previous selection first keeps OnSelectionChanged attached
                    // once, even when the model returns the same selection object again.
                    if (m_ViewSelection != null)
                        m_ViewSelection.ViewSelectionChanged -= OnSelectionChanged;
                    m_ViewSelection = model.getViewSelection();

                    m_ViewSelection.ViewSelectionChanged += OnSelectionChanged;
                    model.getViewSelection();

                    using (var objStore = m_ViewerContext.getDocument().GetObjectStoreFactory(model.ObjectSettings.UseAnalysis).CreateStore())
                    {
                        double maxLength = 0;
                        bool noMeasure = false;

                        // Per geometry group, gathers the points of the Line3DGeometry items. The
                        // group with the greatest pixel-size length sets m_CurrentMaxLength and
                        // the conversion rate. Example: group lengths 12.5 then 30 give maxLength
                        // 30, taken from the second group.
                        for (int i = 0; i < m_CurrentlyDisplayedGeometry.Count; i++)
                        {
                            List<Point3D> pnts = new List<Point3D>();

                            for (int j = 0; j < m_CurrentlyDisplayedGeometry[i].Count(); j++)
                            {
                                // The comparison is on the exact runtime type name, so a subclass
                                // of Line3DGeometry with another name is not collected.
                                if (m_CurrentlyDisplayedGeometry[i][j].GetType().Name == "Line3DGeometry")
                                {
                                    Line3DGeometry geo = (Line3DGeometry)m_CurrentlyDisplayedGeometry[i][j];
                                    pnts.AddRange(geo.Line.ToList<Point3D>());
                                }
                            }

                            double compareLength = ReadProfile.GetLength3DinPixelSize(img, pnts);

                            if (compareLength > maxLength)
                            {
                                maxLength = compareLength;
                                // compareLength is read as micrometres, and its base numeric value
                                // goes to SetConversionRate.
                                UnitValue length = calnera.units.Length.Micrometers(compareLength).AsUnitValue();
                                m_CurrentMaxLength = ReadProfile.GetLength3D(pnts);
                                SetConversionRate(length.NumericBaseValue);
                                // noMeasure becomes true only when at least one group has a length
                                // above zero, because maxLength starts at 0.
                                noMeasure = true;
                            }
                        }


                        // The axis title uses m_unitSymbol as it stands after the loop.
                        m_profileChart.ChartAreas[0].AxisX.Title = "Length in " + m_unitSymbol;

                        if (!noMeasure)
                        {
                            m_profileChart.Visible = false;
                            m_noSelectionLabel.Visible = true;
                            OnCursorToolClicked(this, EventArgs.Empty);
                            ButtonEnablement(false);
                        }
                        else
                        {
                            m_noSelectionLabel.Visible = false;
                            m_profileChart.Visible = true;
                            ButtonEnablement(true);
                        }

                        if (noMeasure)
                        {
                            // Builds one series per visible channel and geometry group. A series
                            // with fewer than two points is dropped, so every added series has a
                            // Points[0].
                            foreach (uint ch in model.getVisibleChannels())
                            {
                                int channel = (int)ch;

                                for (int j = 0; j < m_CurrentlyDisplayedGeometry.Count; j++)
                                {
                                    newProfile = GetProfile(img, (int)model.getTick(), (int)model.getPlane(), channel, j, m_CurrentlyDisplayedGeometry.Count, true);
                                    if (newProfile.Points.Count > 1)
                                    {
                                        bool nameSet = false;
                                        int counter = 0;

                                        // Loops until the series name differs from every existing
                                        // series name. Only then is the series added, so chart
                                        // series names stay unique.
                                        while (!nameSet)
                                        {
                                            bool nameExists = false;

                                            for (int i = 0; i < m_profileChart.Series.Count; i++)
                                            {
                                                if (m_profileChart.Series[i].Name == newProfile.Name)
                                                    nameExists = true;
                                            }

                                            if (nameExists)
                                            {
                                                // Finds the first '[', ';', ']' or NUL character.
                                                // The " #n" suffix goes just before the character in
                                                // front of it.
                                                int indexex = newProfile.Name.IndexOfAny("[;;;]\0".ToArray());

                                                // Example with the name "Ab [1;2;3]": the first
                                                // clash gives "Ab #1 [1;2;3]". The next clash cuts
                                                // the three characters " #1" and inserts " #2". From
                                                // counter 10 on, the suffix has two digits, so four
                                                // characters are cut.
                                                if (indexex > 0 && indexex + 6 < newProfile.Name.Length)
                                                {
                                                    if (counter > 0 && counter < 10)
                                                    {
                                                        newProfile.Name = newProfile.Name.Substring(0, indexex - 3) + newProfile.Name.Substring(indexex, newProfile.Name.Length - indexex);
                                                        indexex -= 3;
                                                    }
                                                    else if (counter >= 10)
                                                    {
                                                        newProfile.Name = newProfile.Name.Substring(0, indexex - 4) + newProfile.Name.Substring(indexex, newProfile.Name.Length - indexex);
                                                        indexex -= 4;
                                                    }

                                                    counter++;
                                                    newProfile.Name = newProfile.Name.Insert(indexex - 1, " #" + counter.ToString());
                                                }
                                                else
                                                    newProfile.Name = newProfile.Name.Insert(0, " #" + counter.ToString());
                                            }
                                            else
                                            {
                                                m_profileChart.Series.Add(newProfile);
                                                nameSet = true;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    m_profileChart.Visible = false;
                    m_noSelectionLabel.Visible = true;
                    OnCursorToolClicked(this, EventArgs.Empty);                    
                    ButtonEnablement(false);
                }

                // A legend is built only for more than one geometry group. Each series takes the
                // colour of its first point so that the legend swatch matches the plotted colour.
                m_profileChart.Legends.Clear();

                if (m_CurrentlyDisplayedGeometry.Count > 1)
                {
                    m_profileChart.Legends.Add(new Legend("Measure Objects"));

                    for (int legendCount = 0; legendCount < m_profileChart.Series.Count; legendCount++)
                    {
                        m_profileChart.Series[legendCount].Color = m_profileChart.Series[legendCount].Points[0].Color;
                        m_profileChart.Series[legendCount].Legend = "Measure Objects";
                        m_profileChart.Series[legendCount].IsVisibleInLegend = true;
                    }
                }

                // In the chart control, a NaN minimum and zero intervals mean automatic.
                // RecalculateAxesScale then fills in the automatic bounds, which are read back
                // below.
                m_profileChart.ChartAreas[0].AxisY.Minimum = double.NaN;
                m_profileChart.ChartAreas[0].AxisY.Interval = 0;
                m_profileChart.ChartAreas[0].AxisX.Interval = 0;

                m_profileChart.ChartAreas[0].RecalculateAxesScale();

                double minY = m_profileChart.ChartAreas[0].AxisY.Minimum;
                double maxY = m_profileChart.ChartAreas[0].AxisY.Maximum;
                double minX = m_profileChart.ChartAreas[0].AxisX.Minimum;
                double maxX = m_profileChart.ChartAreas[0].AxisX.Maximum;

                m_ResamplingAllowed = true;

                // Zooming to the full recalculated range resets any earlier zoom on both axes.
                m_profileChart.ChartAreas[0].AxisX.ScaleView.Zoom(minX, maxX);
                m_profileChart.ChartAreas[0].AxisY.ScaleView.Zoom(minY, maxY);

                m_profileChart.Invalidate();
                m_profileChart.Update();

                // Labels and the profile are refreshed only after the chart has been redrawn with
                // its new scale.
                CalculateAxisLabels();
                UpdateProfile();
            });
        }

        private void OnChannelNameChanged(object sender, EventArgs e)
        {
            BrowserUI.RunUI(() =>
            {
                // The series names and the legend are refreshed first. FireItemsChanged then makes
                // the channel selector show the changed channel names.
                UpdateProfileNames();
                UpdateLegend(true);

                m_iconProvider.FireItemsChanged();
            });
        }

        private void OnResize(object sender, EventArgs e)
        {
            Size newWindowSize = new Size(0, 0);

            if (m_instance != null)
                newWindowSize = m_instance.Size;

            // The factors are old size divided by new size. Example: a width going from 800 to 400
            // gives newXFactor 2. On the first call m_oldWindowSize is zero and both factors stay
            // 1.
            float newXFactor = 1, newYFactor = 1;

            if (m_oldWindowSize.Height != 0 && m_oldWindowSize.Width != 0)
            {
                newXFactor = (float)m_oldWindowSize.Width / newWindowSize.Width;
                newYFactor = (float)m_oldWindowSize.Height / newWindowSize.Height;
            }

            // The stored size is updated before the early return, so the next resize compares
            // against this size.
            m_oldWindowSize = newWindowSize;

            if ((m_instance?.m_profileChart) == null || ((m_instance.m_profileChart.ChartAreas?.Count) ?? 0) <= 0)
            {
                return;
            }

            // The legend layout applies only while a legend is showing and geometry is displayed.
            // Positions are percentages of the chart size.
            if (m_CurrentlyDisplayedGeometry.Count > 0 && m_instance.m_profileChart.Legends.Count > 0 && m_legendShowing)
            {
                ElementPosition newChartAreaPosition = m_instance.m_profileChart.ChartAreas[0].Position;
                ElementPosition newLegendPosition = m_instance.m_profileChart.Legends[0].Position;

                // Caps the legend at 180 pixels. Example: legend width 30% in a 1000-pixel window
                // is 300 pixels, so the factor becomes 18000/30000 = 0.6, giving 18%, which is 180
                // pixels.
                if (newLegendPosition.Width * newXFactor * newWindowSize.Width / 100 > 180)
                {
                    newXFactor = 18000 / (newLegendPosition.Width * newWindowSize.Width);
                }

                UpdateLegend(true);

                // The legend is pinned to the right edge, and the chart area takes the rest of the
                // width less one percent.
                newLegendPosition.Width = Math.Min(newLegendPosition.Width * newXFactor, 98);
                newLegendPosition.X = 100 - newLegendPosition.Width;
                newLegendPosition.Y = 1;
                newLegendPosition.Height = Math.Min(newLegendPosition.Height * newYFactor, 98);

                newChartAreaPosition.X = 0;
                newChartAreaPosition.Y = 2;
                newChartAreaPosition.Width = 99 - newLegendPosition.Width;
                newChartAreaPosition.Height = 98;
                return;
            }

            // Without a legend, the chart area spans 98% of the width from the left edge, starting
            // 2% down.
            ElementPosition cleanPosition = m_instance.m_profileChart.ChartAreas[0].Position;

            cleanPosition.X = 0;
            cleanPosition.Width = 98;
            cleanPosition.Y = 2;
            cleanPosition.Height = 98;

            m_instance.m_profileChart.ChartAreas[0].Position = cleanPosition;
        }

        private void OnViewerChanged(object sender, EventArgs e)
        {

            BrowserUI.RunUI(() =>
            {
                // When there is no viewer context or model, the current selection subscription is
                // left as it is.
                StackViewModel model = m_ViewerContext?.getStackViewModel();

                if (model == null)
                    return;

                if (m_ViewSelection != null)
                    m_ViewSelection.ViewSelectionChanged -= OnSelectionChanged;
                m_ViewSelection = model.getViewSelection();

                m_ViewSelection.ViewSelectionChanged += OnSelectionChanged;
            });
        }

        public void OnDocumentChanged(object sender, DocumentChangedEventArgs e)
        {
            BrowserUI.RunUI(() =>
            {
                // Event hooks move from the old document to the new one. When there is no new
                // document, the chart is hidden and the buttons are disabled.
                if (e.OldDocument != null)
                    DisConnectEventsToDoc(e.OldDocument);

                if (e.NewDocument != null)
                    ConnectEventsToDoc(e.NewDocument);

                if (e.NewDocument == null)
                {
                    m_profileChart.Visible = false;
                    m_noSelectionLabel.Visible = true;
                    OnCursorToolClicked(this, EventArgs.Empty);                    
                    ButtonEnablement(false);
                }

                // The channel provider is rebuilt in every case, from the current stack view
                // model's scope.
                StackViewModel model = m_ViewerContext.getStackViewModel();

                m_iconProvider = new ChannelIconProvider(m_ViewModel.getDocument(), model.getScope());

                m_iconProvider.ShowAllChannelsItem = true;
                m_iconProvider.EnableContextMenu = false;
                m_iconProvider.ShowOnlyVisibleChannels = true;
                m_iconProvider.VisibleChannels = model.getVisibleChannels().Select(x => (int)x).AsEnumerable();
                m_iconProvider.SelectionChanged += OnSelectionChanged;
                // Enumerable.Repeat(0, 1) yields the single index 0, so the first item is
                // selected.
                m_iconProvider.SelectedIndices = Enumerable.Repeat(0, 1);

                m_channelSelector.ItemProvider = m_iconProvider;
            });
        }

        private void OnScopeChanged(object sender, EventArgs e)
        {
            BrowserUI.RunUI(() =>
            {
                StackViewModel model = m_ViewerContext.getStackViewModel();
                // Builds the same provider setup as OnDocumentChanged, for the new scope, and
                // again selects index 0.
                m_iconProvider = new ChannelIconProvider(m_ViewModel.getDocument(), model.getScope());

                m_iconProvider.ShowAllChannelsItem = true;
                m_iconProvider.EnableContextMenu = false;
                m_iconProvider.VisibleChannels = model.getVisibleChannels().Select(x => (int)x).AsEnumerable();
                m_iconProvider.ShowOnlyVisibleChannels = true;
                m_iconProvider.SelectionChanged += OnSelectionChanged;
                m_iconProvider.SelectedIndices = Enumerable.Repeat(0, 1);

                m_channelSelector.ItemProvider = m_iconProvider;
            });
        }

        private void OnChannelVisibilityChanged(object sender, ChannelVisibilityChangedEventArgs e)
        {
            BrowserUI.RunUI(() =>
            {
                StackViewModel model = m_ViewerContext.getStackViewModel();

                // The selection is read from the old provider before it is replaced, so it can be
                // restored if it still applies.
                IEnumerable<int> visibleChannels = m_iconProvider.SelectedChannels;

                m_iconProvider = new ChannelIconProvider(m_ViewModel.getDocument(), model.getScope());

                m_iconProvider.ShowAllChannelsItem = true;
                m_iconProvider.EnableContextMenu = false;
                m_iconProvider.ShowOnlyVisibleChannels = true;
                m_iconProvider.VisibleChannels = model.getVisibleChannels().Select(x => (int)x).AsEnumerable();
                m_iconProvider.SelectionChanged += OnSelectionChanged;

                bool isVisible = true;

                // Keeps the previous selection only if each of its channels is still visible.
                // Example: with {1,2} selected and channels {0,1} visible, channel 2 is missing
                // and the selection resets to index 0.
                foreach (int channel in visibleChannels)
                    if (!m_iconProvider.VisibleChannels.Contains(channel))
                    {
                        isVisible = false;
                        break;
                    }

                if (isVisible)
                    m_iconProvider.SelectedChannels = visibleChannels;
                else
                    m_iconProvider.SelectedIndices = Enumerable.Repeat(0, 1);

                m_channelSelector.ItemProvider = m_iconProvider;

                // Redraws the profile for the resulting channel selection.
                SetProfile(false);
            });
        }

        private void OnProfilerMouseWheel(object sender, MouseEventArgs e)
        {
            // Each wheel notch scales the view span by 1.25 around the cursor, either in or out.
            const double zoomStep = 1.25;
            double zoomIn = zoomStep * 1;
            double zoomOut = 1 / zoomStep;

            double axisX, axisY;

            // The plot bounds in pixels come from the chart width less the legend share. Example:
            // width 1000 with a 20% legend gives 800, and an inner plot at X 10 with Width 80
            // accepts only x between 80 and 720.
            double areaRightMargin = m_profileChart.Size.Width;

            if (m_profileChart.Legends.Count > 0)
                areaRightMargin = (1 - m_profileChart.Legends[0].Position.Width / 100) * areaRightMargin;

            if (areaRightMargin * m_profileChart.ChartAreas[0].InnerPlotPosition.X / 100 >= e.Location.X || areaRightMargin * (m_profileChart.ChartAreas[0].InnerPlotPosition.X + m_profileChart.ChartAreas[0].InnerPlotPosition.Width) / 100 <= e.Location.X
                || m_profileChart.Size.Height * m_profileChart.ChartAreas[0].InnerPlotPosition.Y / 100 >= e.Location.Y || m_profileChart.Size.Height * (m_profileChart.ChartAreas[0].InnerPlotPosition.Y + m_profileChart.ChartAreas[0].InnerPlotPosition.Height) / 100 <= e.Location.Y)
                return;

            // Wheel events to the right of the legend's left edge are also ignored.
            if (m_profileChart.Legends.Count > 0)
                if (m_profileChart.Size.Width * m_profileChart.Legends[0].Position.X / 100 < e.Location.X)
                    return;

            // Any exception from the pixel-to-value conversion drops the wheel event without
            // zooming.
            try
            {
                axisX = m_profileChart.ChartAreas[0].AxisX.PixelPositionToValue(e.Location.X);
                axisY = m_profileChart.ChartAreas[0].AxisY.PixelPositionToValue(e.Location.Y);
            }
            catch
            {
                return;
            }

            double newMinX = m_profileChart.ChartAreas[0].AxisX.ScaleView.ViewMinimum;
            double newMaxX = m_profileChart.ChartAreas[0].AxisX.ScaleView.ViewMaximum;
            double newMinY = m_profileChart.ChartAreas[0].AxisY.ScaleView.ViewMinimum;
            double newMaxY = m_profileChart.ChartAreas[0].AxisY.ScaleView.ViewMaximum;

            double oldMinY = m_profileChart.ChartAreas[0].AxisY.Minimum;
            double oldMaxY = m_profileChart.ChartAreas[0].AxisY.Maximum;

            double oldMinX = m_profileChart.ChartAreas[0].AxisX.Minimum;
            double oldMaxX = m_profileChart.ChartAreas[0].AxisX.Maximum;

            if (e.Delta > 0)
            {
                // Distances from the cursor shrink by 1.25. Example: view 0..100 with the cursor
                // at 50 becomes 10..90.
                newMinX = axisX - (axisX - newMinX) / zoomIn;
                newMaxX = axisX + (newMaxX - axisX) / zoomIn;
                newMinY = axisY - (axisY - newMinY) / zoomIn;
                newMaxY = axisY + (newMaxY - axisY) / zoomIn;
                // A window that crosses 0 or the axis maximum is shifted back inside and then
                // clipped, so its width is kept where possible.
                if (newMinX < 0)
                {
                    newMaxX -= newMinX;
                    newMinX = 0;

                    if (newMaxX > m_profileChart.ChartAreas[0].AxisX.Maximum)
                        newMaxX = m_profileChart.ChartAreas[0].AxisX.Maximum;
                }
                else if (newMaxX > m_profileChart.ChartAreas[0].AxisX.Maximum)
                {
                    newMinX -= newMaxX - m_profileChart.ChartAreas[0].AxisX.Maximum;
                    newMaxX = m_profileChart.ChartAreas[0].AxisX.Maximum;
                    if (newMinX < 0)
                        newMinX = 0;
                }

                if (newMinY < 0)
                {
                    newMaxY -= newMinY;
                    newMinY = 0;

                    if (newMaxY > m_profileChart.ChartAreas[0].AxisY.Maximum)
                        newMaxY = m_profileChart.ChartAreas[0].AxisY.Maximum;
                }
                else if (newMaxY > m_profileChart.ChartAreas[0].AxisY.Maximum)
                {
                    newMinY -= newMaxY - m_profileChart.ChartAreas[0].AxisY.Maximum;
                    newMaxY = m_profileChart.ChartAreas[0].AxisY.Maximum;
                    if (newMinY < 0)
                        newMinY = 0;
                }
            }
            else
            {

                // Distances from the cursor grow by 1.25. Example: 10..90 with the cursor at 50
                // returns to 0..100.
                newMinX = axisX - (axisX - newMinX) / zoomOut;
                newMaxX = axisX + (newMaxX - axisX) / zoomOut;
                newMinY = axisY - (axisY - newMinY) / zoomOut;
                newMaxY = axisY + (newMaxY - axisY) / zoomOut;

                if (newMinX < 0)
                {
                    newMaxX -= newMinX;
                    newMinX = 0;

                    if (newMaxX > m_profileChart.ChartAreas[0].AxisX.Maximum)
                        newMaxX = m_profileChart.ChartAreas[0].AxisX.Maximum;
                }
                else if (newMaxX > m_profileChart.ChartAreas[0].AxisX.Maximum)
                {
                    newMinX -= newMaxX - m_profileChart.ChartAreas[0].AxisX.Maximum;
                    newMaxX = m_profileChart.ChartAreas[0].AxisX.Maximum;
                    if (newMinX < 0)
                        newMinX = 0;
                }

                // When zooming out, the Y window is bounded below by the axis minimum rather than
                // by 0.
                if (newMinY < oldMinY)
                {
                    newMaxY -= newMinY;
                    newMinY = oldMinY;

                    if (newMaxY > m_profileChart.ChartAreas[0].AxisY.Maximum)
                        newMaxY = m_profileChart.ChartAreas[0].AxisY.Maximum;
                }
                else if (newMaxY > m_profileChart.ChartAreas[0].AxisY.Maximum)
                {
                    newMinY -= newMaxY - m_profileChart.ChartAreas[0].AxisY.Maximum;
                    newMaxY = m_profileChart.ChartAreas[0].AxisY.Maximum;
                    if (newMinY < oldMinY)
                        newMinY = oldMinY;
                }
            }

            bool notReachedMaxZoomX = true, notReachedMaxZoomY = true;

            // Zooming in stops once a span falls below 2 units. For Y this applies only to pixel
            // types that are not float.
            if (!m_PixelTypeFloat && newMaxY - newMinY < 2 && e.Delta > 0)
            {
                notReachedMaxZoomY = false;
            }

            if (newMaxX - newMinX < 2 && e.Delta > 0)
            {
                notReachedMaxZoomX = false;
            }

            // Y zoom-in also stops once the span drops below one ten-thousandth of the full Y
            // range.
            double interval = (oldMaxY - oldMinY) / 10000;

            if (newMaxY - newMinY < interval && e.Delta > 0)
            {
                notReachedMaxZoomY = false;
            }

            // A zoom is applied only while the full span is less than 100000 times the new span.
            if ((oldMaxX - oldMinX) / (newMaxX - newMinX) < 100000 && notReachedMaxZoomX)
                m_profileChart.ChartAreas[0].AxisX.ScaleView.Zoom(newMinX, newMaxX);

            if ((oldMaxY - oldMinY) / (newMaxY - newMinY) < 100000 && notReachedMaxZoomY)
                m_profileChart.ChartAreas[0].AxisY.ScaleView.Zoom(newMinY, newMaxY);

            // Labels are recalculated for the new view before the chart is invalidated and
            // redrawn.
            CalculateAxisLabels();
            m_profileChart.Invalidate();
            m_profileChart.Update();
        }
        #endregion


    }
}
