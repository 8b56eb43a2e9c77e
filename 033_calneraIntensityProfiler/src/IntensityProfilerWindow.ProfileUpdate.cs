/*
 * Builds and refreshes the window's intensity-profile chart from the line geometry of the objects
 * selected in the stack view. SetProfile rebuilds everything for a new selection: it collects each
 * selected object's geometry and drops objects with fewer than two line points. It takes the
 * longest line for the length unit, asks GetProfile for a series per visible channel and object,
 * numbers duplicate series names, then sets legend and axes and calls UpdateProfile.
 * ResetSamplingRate rebuilds series for the held geometry while keeping the sampling rate, and
 * does nothing while SetProfile runs. UpdateProfile only enables or disables the existing series
 * by the channels in m_channel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using calnera.ImageAbstraction;
using calnera.browser;
using calnera.objectstore;
using calnera.objectstore.geometry;
using calnera.visionui;
using calnera.units;



namespace calnera.IntensityProfiler
{
    internal partial class IntensityProfilerWindow : Form
    {
        /// <summary>
        /// sets profile for selected object
        ///  prepares for resampling and rescaling if allowed
        ///  removes old profiles (ones without updated geometry) and sets new settings: plots/line-locations/axis settings
        ///  handles show/hide legend
        ///  calculates new conversion rate
        /// </summary>
        /// <param name="ResetSamplingRate"> allows reset of sampling rate, used when different object</param>
        private void SetProfile(bool ResetSamplingRate = true)
        {
            m_colorCount = 0;
            // Stops ResetSamplingRate from rebuilding the chart while this method runs; it is set
            // back to true once the axes have been recalculated further down.
            m_ResamplingAllowed = false;
            m_profileChart.Series.Clear();

            // Measurements placed on the old profiles no longer apply, so the measure tool's click
            // counters, current-measurement flags and saved list are cleared and deleting is
            // disabled.
            MeasureTool.m_DistanceMeasureToolClicks = 0;
            MeasureTool.m_IntensityDistanceMeasureToolClicks = 0;
            MeasureTool.m_currentMeasurement.Label = false;
            MeasureTool.m_currentMeasurement.Rect1 = false;
            MeasureTool.m_currentMeasurement.Rect2 = false;
            MeasureTool.m_savedMeasures.Clear();
            m_deleteButton.Enabled = false;
            // Intensity Profile only for StackView
            StackViewModel stackViewModel = m_ViewerContext?.getStackViewModel();
            // Without a stack view model the method returns with the chart already cleared, and
            // neither the legend nor the axes are touched.
            if (stackViewModel == null)
                return;
            IImage5D img = stackViewModel.getScope();
            m_profileChart.Series.Clear();
            Series serie = new Series();

            if (!stackViewModel.getViewSelection().IsEmpty)
            {
                // The handler is detached from the previous selection before attaching to the
                // current one, so OnSelectionChanged is not subscribed twice when both are the
                // same object.
                if (m_ViewSelection != null)
                {
                    m_ViewSelection.ViewSelectionChanged -= OnSelectionChanged;
                }
                m_ViewSelection = stackViewModel.getViewSelection();
                m_ViewSelection.ViewSelectionChanged += OnSelectionChanged;
                var selectedIds = stackViewModel.getViewSelection().ToArray();

                // Geometry and names are rebuilt as one list per selected id, in selection order;
                // index i in the loops below refers to this order.
                m_CurrentlyDisplayedGeometry.Clear();
                m_CurrentObjectsNames.Clear();
                Document doc = m_ViewerContext.getDocument();
                ObjectViewSettings settings = stackViewModel.ObjectSettings;

                var foo = doc.GetObjectStoreFactory(settings.UseAnalysis);
                using (IObjectStoreCommands commands = foo.CreateCommands())
                {
                    foreach (var element in selectedIds)
                    {
                        List<Geometry> geos = commands.GetGeometry(element).ToList();
                        m_CurrentlyDisplayedGeometry.Add(geos);
                        string name = commands.GetObject(element)?.Name;
                        // An object with no name gets an empty list, so there is still one names
                        // entry per selected id.
                        List<string> names = name != null ? [name] : [];
                        m_CurrentObjectsNames.Add(names);

                    }
                    double maxlength = 0;
                    bool anyProfile = false;

                    for (int i = 0; i < m_CurrentlyDisplayedGeometry.Count; i++)
                    {
                        List<calnera.objectstore.geometry.Point3D> points = new List<calnera.objectstore.geometry.Point3D>();

                        for (int j = 0; j < m_CurrentlyDisplayedGeometry[i].Count(); j++)
                        {
                            // Only geometries whose runtime type name is exactly Line3DGeometry
                            // contribute; the points of several such lines on one object are
                            // joined into one point list.
                            if (m_CurrentlyDisplayedGeometry[i][j].GetType().Name == "Line3DGeometry")
                            {
                                Line3DGeometry x = (Line3DGeometry)m_CurrentlyDisplayedGeometry[i][j];
                                points.AddRange(x.Line.ToList());
                            }
                        }
                        // A profile needs at least two points; otherwise the object's geometry
                        // entry is removed and i is stepped back so the entry that moves into slot
                        // i is still checked.
                        if (points.Count > 1)
                        {
                            double currentLength = ReadProfile.GetLength3DinPixelSize(img, points);
                            // Only a line longer than every earlier one resets the scale: its
                            // pixel-size length becomes a micrometer unit value whose base value
                            // goes to SetConversionRate, and m_CurrentMaxLength keeps its plain 3D
                            // length.
                            if (currentLength > maxlength)
                            {

                                maxlength = currentLength;
                                var n = calnera.units.Length.Micrometers(currentLength).AsUnitValue();
                                m_CurrentMaxLength = ReadProfile.GetLength3D(points);
                                SetConversionRate(n.NumericBaseValue);
                                anyProfile = true;
                            }
                        }

                        else
                        {
                            m_CurrentlyDisplayedGeometry.RemoveAt(i);
                            i--;
                        }
                    }
                    // Set after the loop, so the title uses m_unitSymbol as it stands after the
                    // last SetConversionRate call.
                    m_profileChart.ChartAreas[0].AxisX.Title = "Length in " + m_unitSymbol;

                    // With no usable line the chart is hidden behind the no-selection label, the
                    // cursor tool is selected again and the tool buttons are disabled.
                    if (!anyProfile)
                    {

                        m_profileChart.Visible = false;
                        m_noSelectionLabel.Visible = true;
                        OnCursorToolClicked(this, System.EventArgs.Empty);
                        ButtonEnablement(false);
                    }
                    else
                    {
                        m_noSelectionLabel.Visible = false;
                        m_profileChart.Visible = true;
                        ButtonEnablement(true);
                    }

                    if (anyProfile)
                    {
                        // Series are added channel by channel and, within a channel, object by
                        // object; the channel enabling in UpdateProfile and ResetSamplingRate
                        // finds series by this order.
                        foreach (uint k in stackViewModel.getVisibleChannels())
                        {
                            int ch = (int)k;

                            for (int i = 0; i < m_CurrentlyDisplayedGeometry.Count; i++)
                            {
                                // The caller's ResetSamplingRate flag is passed on, so GetProfile
                                // may pick a new sampling rate here, while ResetSamplingRate
                                // always passes false.
                                serie = GetProfile(img, (int)stackViewModel.getTick(), (int)stackViewModel.getPlane(), ch, i, m_CurrentlyDisplayedGeometry.Count, ResetSamplingRate);

                                // A series with fewer than two points is not added to the chart.
                                if (serie.Points.Count > 1)
                                {
                                    bool found = false;
                                    int count = 0;

                                    while (!found)
                                    {
                                        bool isDouble = false;
                                        for (int c = 0; c < m_profileChart.Series.Count; c++)
                                        {
                                            if (m_profileChart.Series[c].Name == serie.Name)
                                            {
                                                isDouble = true;
                                            }
                                        }
                                        if (isDouble)
                                        {
                                            // The separator is the first '[', ';', ']' or NUL
                                            // character; the suffix is placed just before the
                                            // character preceding it.
                                            int indexoffirstbracket = serie.Name.IndexOfAny("[;;;]\0".ToArray());
                                            // The name must have text before the separator and
                                            // more than six characters after it; other names take
                                            // the prefix branch below.
                                            if (indexoffirstbracket > 0 && indexoffirstbracket + 6 < serie.Name.Length)
                                            {

                                                // Removes the suffix added in the previous pass: "
                                                // #1" to " #9" are three characters, " #10" and up
                                                // are four, and on the first pass (count 0) nothing
                                                // is removed.
                                                if (count > 0 && count < 10)
                                                {
                                                    serie.Name = serie.Name.Substring(0, indexoffirstbracket - 3) + serie.Name.Substring(indexoffirstbracket, serie.Name.Length - indexoffirstbracket);
                                                    indexoffirstbracket = indexoffirstbracket - 3;
                                                }
                                                else if (count >= 10)
                                                {
                                                    serie.Name = serie.Name.Substring(0, indexoffirstbracket - 4) + serie.Name.Substring(indexoffirstbracket, serie.Name.Length - indexoffirstbracket);
                                                    indexoffirstbracket = indexoffirstbracket - 4;
                                                }
                                                count++;
                                                serie.Name = serie.Name.Insert(indexoffirstbracket - 1, " #" + count.ToString());
                                                continue;
                                            }
                                            else
                                            {
                                                // No continue is needed: found is still false, so
                                                // the loop tests the changed name again; count is
                                                // not increased on this branch.
                                                serie.Name = serie.Name.Insert(0, " #" + count.ToString());
                                            }
                                        }
                                        else
                                        {
                                            m_profileChart.Series.Add(serie);
                                            found = true;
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
                m_CurrentlyDisplayedGeometry.Clear();

                m_profileChart.Visible = false;
                m_noSelectionLabel.Visible = true;
                OnCursorToolClicked(this, System.EventArgs.Empty);

                ButtonEnablement(false);
            }
            // Unless the user has toggled the legend, it is shown only when more than one object
            // has a profile.
            if (m_legendToggled == false)
            {
                if (m_CurrentlyDisplayedGeometry.Count() > 1)
                {
                    m_legendShowing = true;
                    m_showLegend.Checked = true;
                }
                else
                {
                    m_legendShowing = false;
                    m_showLegend.Checked = false;
                }
            }
            UpdateLegend(true);

            // NaN minimum and zero intervals make the chart compute them again for the new series
            // when the scale is recalculated.
            m_profileChart.ChartAreas[0].AxisY.Minimum = Double.NaN;
            m_profileChart.ChartAreas[0].AxisY.Interval = 0;

            m_profileChart.ChartAreas[0].AxisX.Interval = 0;
            m_profileChart.ChartAreas[0].RecalculateAxesScale();

            // The automatic ranges are captured here and used for the zoom at the end, before any
            // change to the Y minimum below.
            double oldminY = m_profileChart.ChartAreas[0].AxisY.Minimum;
            double oldmaxY = m_profileChart.ChartAreas[0].AxisY.Maximum;
            double oldminX = m_profileChart.ChartAreas[0].AxisX.Minimum;
            double oldmaxX = m_profileChart.ChartAreas[0].AxisX.Maximum;

            // From here on ResetSamplingRate may rebuild the chart.
            m_ResamplingAllowed = true;

            // When the automatic Y minimum is negative and the axis does not cross there, crossing
            // and minimum move to the lowest Y value.
            if (m_profileChart.ChartAreas[0].AxisY.Crossing != m_profileChart.ChartAreas[0].AxisY.Minimum && m_profileChart.ChartAreas[0].AxisY.Minimum < 0)
            {
                // Starts at 0, so the new minimum is never above zero even if every value is
                // positive.
                double min = 0;
                foreach (Series series in m_profileChart.Series)
                {
                    foreach (DataPoint point in series.Points)
                    {
                        if (min > point.YValues[0])
                        {
                            min = point.YValues[0];
                        }
                    }
                }

                m_profileChart.ChartAreas[0].AxisY.Crossing = min;
                m_profileChart.ChartAreas[0].AxisY.Minimum = min;
            }
            // Zooms to the ranges captured after the automatic recalculation, so the first view
            // shows all data.
            m_profileChart.ChartAreas[0].AxisX.ScaleView.Zoom(oldminX, oldmaxX);
            m_profileChart.ChartAreas[0].AxisY.ScaleView.Zoom(oldminY, oldmaxY);
            m_profileChart.Invalidate();
            m_profileChart.Update();

            CalculateAxisLabels();
            // Applies the current channel filter to the series just built.
            UpdateProfile();
        }

        /// <summary>
        /// recreates the profiles of the current geometry without resetting the sampling rate, restores the channel selection
        /// and zooms to the full range again if the whole range was shown before; calls AdaptToSize if resampling is allowed
        /// </summary>
        private void ResetSamplingRate()
        {
            m_colorCount = 0;

            // False while SetProfile is running, so calls arriving during it do nothing.
            if (m_ResamplingAllowed)
            {
                bool zoomedin = false;

                // zoomedin is true when the current view covers the whole range on both axes; only
                // then is the view reset to the full range after rebuilding.
                if (this.m_profileChart.ChartAreas[0].AxisX.Maximum <= this.m_profileChart.ChartAreas[0].AxisX.ScaleView.ViewMaximum && this.m_profileChart.ChartAreas[0].AxisY.Maximum <= this.m_profileChart.ChartAreas[0].AxisY.ScaleView.ViewMaximum && this.m_profileChart.ChartAreas[0].AxisX.Minimum <= this.m_profileChart.ChartAreas[0].AxisX.ScaleView.ViewMinimum && this.m_profileChart.ChartAreas[0].AxisY.Minimum <= this.m_profileChart.ChartAreas[0].AxisY.ScaleView.ViewMinimum)
                {
                    zoomedin = true;
                }

                bool anyObject = false;
                // Remembers whether any series existed; if not, no new series are built and only
                // the channel filter, resizing and labels run.
                if (this != null && this.m_profileChart.Series.Count > 0)
                {
                    anyObject = true;
                }

                this.m_profileChart.Series.Clear();

                StackViewModel stackViewModel = m_ViewerContext?.getStackViewModel();
                if (stackViewModel == null)
                    return;
                IImage5D img = stackViewModel.getScope();

                this.m_profileChart.Series.Clear();
                Series serie = new Series();
                if (m_ViewSelection != null)
                {
                    m_ViewSelection.ViewSelectionChanged -= OnSelectionChanged;
                }
                m_ViewSelection = stackViewModel.getViewSelection();
                m_ViewSelection.ViewSelectionChanged += OnSelectionChanged;
                stackViewModel.getViewSelection();

                if (anyObject)
                {
                    foreach (uint j in stackViewModel.getVisibleChannels())
                    {
                        int ch = (int)j;

                        for (int i = 0; i < m_CurrentlyDisplayedGeometry.Count; i++)
                        {
                            // Passes false so GetProfile keeps the current sampling rate; series
                            // naming and order match SetProfile.
                            serie = GetProfile(img, (int)stackViewModel.getTick(), (int)stackViewModel.getPlane(), ch, i, m_CurrentlyDisplayedGeometry.Count, false);

                            if (serie.Points.Count > 1)
                            {

                                bool found = false;
                                int count = 0;

                                while (!found)
                                {
                                    bool isDouble = false;
                                    for (int c = 0; c < m_profileChart.Series.Count; c++)
                                    {
                                        if (m_profileChart.Series[c].Name == serie.Name)
                                        {
                                            isDouble = true;
                                        }
                                    }

                                    if (isDouble)
                                    {
                                        int indexoffirstbracket = serie.Name.IndexOfAny("[;;;]\0".ToArray());
                                        if (indexoffirstbracket > 0 && indexoffirstbracket + 6 < serie.Name.Length)
                                        {

                                            if (count > 0 && count < 10)
                                            {
                                                serie.Name = serie.Name.Substring(0, indexoffirstbracket - 3) + serie.Name.Substring(indexoffirstbracket, serie.Name.Length - indexoffirstbracket);
                                                indexoffirstbracket = indexoffirstbracket - 3;
                                            }
                                            else if (count >= 10)
                                            {
                                                serie.Name = serie.Name.Substring(0, indexoffirstbracket - 4) + serie.Name.Substring(indexoffirstbracket, serie.Name.Length - indexoffirstbracket);
                                                indexoffirstbracket = indexoffirstbracket - 4;
                                            }
                                            count++;
                                            serie.Name = serie.Name.Insert(indexoffirstbracket - 1, " #" + count.ToString());
                                            continue;
                                        }
                                        else
                                        {
                                            serie.Name = serie.Name.Insert(0, " #" + count.ToString());
                                        }
                                    }
                                    else
                                    {
                                        m_profileChart.Series.Add(serie);
                                        found = true;
                                    }
                                }
                            }
                        }
                    }
                }

                // A non-empty m_channel enables only matching series at position objects*ch+i;
                // with 3 objects and ch 2 these are series 6, 7 and 8. Positions past the end are
                // skipped.
                if (m_channel.Count() > 0)
                {
                    for (int j = 0; j < m_profileChart.Series.Count(); j++)
                    {
                        m_profileChart.Series[j].Enabled = false;
                    }
                    foreach (int ch in this.m_channel)
                    {
                        for (int i = 0; i < m_CurrentlyDisplayedGeometry.Count; i++)
                        {
                            if (m_profileChart.Series.Count() > (m_CurrentlyDisplayedGeometry.Count * ch + i))
                            {
                                m_profileChart.Series[m_CurrentlyDisplayedGeometry.Count * ch + i].Enabled = true;
                            }
                        }
                    }
                }
                else
                {
                    // An empty channel list means all series are shown.
                    for (int j = 0; j < m_profileChart.Series.Count(); j++)
                    {
                        m_profileChart.Series[j].Enabled = true;
                    }
                }

                // Called after the series exist and before labels and redraw.
                AdaptToSize();

                CalculateAxisLabels();

                m_profileChart.Invalidate();
                m_profileChart.Update();

                // Restores the full-range view only if the full range was shown before the
                // rebuild; otherwise the chart keeps its current view after the redraw.
                if (zoomedin)
                {
                    this.m_profileChart.ChartAreas[0].AxisX.ScaleView.Zoom(this.m_profileChart.ChartAreas[0].AxisX.Minimum, this.m_profileChart.ChartAreas[0].AxisX.Maximum);
                    this.m_profileChart.ChartAreas[0].AxisY.ScaleView.Zoom(this.m_profileChart.ChartAreas[0].AxisY.Minimum, this.m_profileChart.ChartAreas[0].AxisY.Maximum);
                }
            }
        }


        /// <summary>
        /// used if sampling rate stays the same; limits profiles to selected channels 
        /// </summary>
        private void UpdateProfile()
        {
            // Only switches series on or off by channel, with no rebuilding, so it depends on
            // SetProfile or ResetSamplingRate having created the series first.
            m_colorCount = 0;

            StackViewModel stackViewModel = this != null ? m_ViewerContext?.getStackViewModel() : null;
            if (stackViewModel == null)
                return;
            IImage5D img = stackViewModel.getScope();

            // Same layout as in ResetSamplingRate: series index is object count times channel plus
            // object index, and out-of-range indices are skipped.
            if (m_channel.Count() > 0)
            {
                for (int i = 0; i < m_profileChart.Series.Count(); i++)
                {
                    m_profileChart.Series[i].Enabled = false;
                }
                foreach (int ch in m_channel)
                {
                    for (int i = 0; i < m_CurrentlyDisplayedGeometry.Count; i++)
                    {
                        if (m_profileChart.Series.Count() > (m_CurrentlyDisplayedGeometry.Count * ch + i))
                        {
                            m_profileChart.Series[m_CurrentlyDisplayedGeometry.Count * ch + i].Enabled = true;
                        }
                    }
                }
            }
            else
            {
                for (int i = 0; i < m_profileChart.Series.Count(); i++)
                {
                    m_profileChart.Series[i].Enabled = true;
                }
            }


            // Redraws the chart with the new Enabled states.
            m_profileChart.Update();
        }
    }
}
