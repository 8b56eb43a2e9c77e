/*
 * Builds the intensity-profile chart series and the custom legend for the profiler window.
 * GetProfile gathers the points of an object's 3D lines, samples pixel values along them through
 * ReadProfile, scales the X axis to the physical line length and picks a series color. Each series
 * name joins the object name and the channel label with a "[;;;]\0" separator, which UpdateLegend
 * later splits to group the legend rows by channel. ProfilerChannelChanged turns selected channel
 * ids into visible-channel indices stored in m_channel, which UpdateLegend reads to decide which
 * groups to show. The color counter m_colorCount is shared state that each colored series
 * advances.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using calnera.browser;
using ExcelExportUI;
using calnera.ImageAbstraction;
using calnera.objectstore.geometry;
using calnera.shareui.controls;

using Point3D = calnera.objectstore.geometry.Point3D;
namespace calnera.IntensityProfiler;

internal partial class IntensityProfilerWindow : Form
{
    /// <summary>
    /// Builds one line series for a geometry object and a channel; returns an empty series when the
    /// object has no Line3DGeometry entries. When customSamplingRate is set, the sample count
    /// follows m_CurrentMaxLength, capped at 1000, and the sample combo box is updated to match.
    /// </summary>
    private Series GetProfile(IImage5D image, int frame, int plane, int channel, int geometry,
        int geometryCount, bool customSamplingRate)
    {
        Series profile = new Series();
        List<Point3D> list = new List<Point3D>();
        GeometryBounds geometryBounds = new GeometryBounds();
        bool flag = true;
        for (int i = 0; i < m_CurrentlyDisplayedGeometry[geometry].Count(); i++)
        {
            Type type = m_CurrentlyDisplayedGeometry[geometry][i].GetType();
            // Only entries whose runtime type name is "Line3DGeometry" contribute points and
            // bounds; other entries are skipped.
            if (!(type.Name == "PolygonGeometry") && type.Name == "Line3DGeometry")
            {
                Line3DGeometry line3DGeometry = (Line3DGeometry)m_CurrentlyDisplayedGeometry[geometry][i];
                list.AddRange(line3DGeometry.Line.ToList());
                // The first line seeds the bounds and each later line widens them, so the result
                // encloses all lines of this object.
                if (flag)
                {
                    geometryBounds = line3DGeometry.Bounds.Copy();
                    flag = false;
                }
                else
                {
                    GeometryBounds bounds = line3DGeometry.Bounds;
                    if (bounds.X1 < geometryBounds.X1)
                    {
                        geometryBounds.X1 = bounds.X1;
                    }

                    if (bounds.X2 > geometryBounds.X2)
                    {
                        geometryBounds.X2 = bounds.X2;
                    }

                    if (bounds.Y1 < geometryBounds.Y1)
                    {
                        geometryBounds.Y1 = bounds.Y1;
                    }

                    if (bounds.Y2 > geometryBounds.Y2)
                    {
                        geometryBounds.Y2 = bounds.Y2;
                    }

                    if (bounds.Z1 < geometryBounds.Z1)
                    {
                        geometryBounds.Z1 = bounds.Z1;
                    }

                    if (bounds.Z2 > geometryBounds.Z2)
                    {
                        geometryBounds.Z2 = bounds.Z2;
                    }
                }
            }
        }

        if (list.Count == 0)
        {
            return profile;
        }

        ReadProfile.GetLength3D(list);
        double length3DinPixelSize = ReadProfile.GetLength3DinPixelSize(image, list);
        // Converts the length in pixel units to the display unit, so X values come out in that
        // unit.
        length3DinPixelSize *= m_UnitConversionRate;
        long num = m_SamplingRate;
        if (customSamplingRate)
        {
            num = (int)m_CurrentMaxLength;
            if (num > 1000L)
            {
                num = 1000L;
                m_sampleComboBox.SelectedItem = num.ToString();
            }
            else
            {
                AddValueToSampleComboBox(num);
            }
        }

        m_PixelTypeFloat = image.PixelType == PixelType.Float;
        double[] profile2 = ReadProfile.GetProfile(image, geometryBounds, list, frame, plane, channel, num);
        DataPoint dataPoint = new DataPoint();
        ColorGradient gradient = image.GetChannelSettings(channel).Gradient;
        Color color2;
        // A custom scheme is used in order and falls back to the DrawMeasurement palette once
        // exhausted; several objects use the palette; a single object uses the top color of the
        // channel gradient.
        if (m_useCustomColorScheme)
        {
            if (m_colorCount < m_customColorScheme.Count)
            {
                color2 = m_customColorScheme[m_colorCount];
            }
            else
            {
                color2 = DrawMeasurement.GetColor(m_colorCount, false).Color;
            }

            m_colorCount++;
        }
        else if (geometryCount > 1)
        {
            color2 = DrawMeasurement.GetColor(m_colorCount, false).Color;
            m_colorCount++;
        }
        else
        {
            color2 = gradient.GetRgbValue(1f);
            // Near-black or near-white gradient tops are swapped for a grey that depends on the
            // object index: with geometryCount 2, object 0 gives 63.75 + 0.5 * 1.0 * 255 = 191.25,
            // cast to 191, and object 1 gives 63.75 + 0.5 * 0.5 * 255 = 127.5, cast to 127.
            if (gradient.GetRgbValue(1f).R < 25 && gradient.GetRgbValue(1f).G < 25 &&
                gradient.GetRgbValue(1f).B < 25)
            {
                color2 = Color.FromArgb(255, (int)(63.75 + 0.5 *
                                                   ((float)(geometryCount - geometry) / (float)geometryCount) * 255.0),
                    (int)(63.75 + 0.5 * ((float)(geometryCount - geometry) / (float)geometryCount) * 255.0),
                    (int)(63.75 + 0.5 * ((float)(geometryCount - geometry) / (float)geometryCount) * 255.0));
            }

            if (gradient.GetRgbValue(1f).R > 240 && gradient.GetRgbValue(1f).G > 240 &&
                gradient.GetRgbValue(1f).B > 240)
            {
                color2 = Color.FromArgb(255, (int)(63.75 + 0.5 *
                                                   ((float)(geometryCount - geometry) / (float)geometryCount) * 255.0),
                    (int)(63.75 + 0.5 * ((float)(geometryCount - geometry) / (float)geometryCount) * 255.0),
                    (int)(63.75 + 0.5 * ((float)(geometryCount - geometry) / (float)geometryCount) * 255.0));
            }
        }

        // At least two samples are needed, since X positions divide by num - 1.
        if (m_CurrentlyDisplayedGeometry[geometry].Count > 0 && profile2.Length > 1)
        {
            double v = profile2[0];
            dataPoint.XValue = 0.0;
            dataPoint.YValues[0] = v;
            dataPoint.Color = color2;
            // The same DataPoint is reused for every sample, so each is cloned before being added
            // to keep the earlier points unchanged.
            profile.Points.Add(dataPoint.Clone());
            for (int j = 1; j < profile2.Length; j++)
            {
                v = profile2[j];
                dataPoint.YValues[0] = v;
                dataPoint.Color = color2;
                // Spreads the samples evenly over the line length: with num 5 and a length of 8.0,
                // sample j = 2 lands at 2 / 4 * 8.0 = 4.0.
                dataPoint.XValue = j / (double)(num - 1L) * length3DinPixelSize;
                profile.Points.Add(dataPoint.Clone());
            }
        }

        profile.ChartType = SeriesChartType.Line;
        profile.IsXValueIndexed = false;
        profile.XValueType = ChartValueType.Double;
        string name = image.GetChannelSettings(channel).Name;
        // An unnamed channel is labelled by its one-based number; a named channel gets the number
        // appended only when duplicateChannelNames reports another channel with the same name.
        if (name == "")
        {
            profile.Name = m_CurrentObjectsNames[geometry][0] + " [;;;]\0 Channel #" + (channel + 1);
            profile.LabelToolTip = m_CurrentObjectsNames[geometry][0] + " [;;;]\0 Channel #" + (channel + 1);
        }
        else
        {
            if (duplicateChannelNames(image, channel))
            {
                name = name + " - Channel #" + (channel + 1);
            }

            profile.Name = m_CurrentObjectsNames[geometry][0] + " [;;;]\0 " + name;
            profile.LabelToolTip = m_CurrentObjectsNames[geometry][0] + " [;;;]\0" + name;
        }

        profile.XAxisType = AxisType.Primary;
        profile.YAxisType = AxisType.Primary;
        // Integer pixel types get integer Y values and a plain number format, float images get
        // doubles with four significant digits; any other pixel type leaves the series and axis
        // settings unchanged.
        switch (image.PixelType)
        {
            case PixelType.UInt8:
                profile.YValueType = ChartValueType.UInt32;
                m_profileChart.ChartAreas[0].AxisY.LabelStyle.Format = "#####0.##";
                break;
            case PixelType.UInt16:
                profile.YValueType = ChartValueType.UInt32;
                m_profileChart.ChartAreas[0].AxisY.LabelStyle.Format = "#####0.##";
                break;
            case PixelType.UInt32:
                profile.YValueType = ChartValueType.UInt32;
                m_profileChart.ChartAreas[0].AxisY.LabelStyle.Format = "#####0.##";
                break;
            case PixelType.Float:
                profile.YValueType = ChartValueType.Double;
                m_profileChart.ChartAreas[0].AxisY.LabelStyle.Format = "G4";
                break;
        }

        return profile;
    }

    /// <summary>
    /// Maps each selected channel id to its index within the visible channels: with visible
    /// channels [3, 5, 7] and a selection of {5, 7}, m_channel becomes [1, 2]. The profile and
    /// legend are then rebuilt on m_instance.
    /// </summary>
    public void ProfilerChannelChanged(IEnumerable<int> channel)
    {
        List<int> list = new List<int>();
        for (int i = 0; i < m_iconProvider.VisibleChannels.Count(); i++)
        {
            if (channel.Contains(m_iconProvider.VisibleChannels.ElementAt(i)))
            {
                list.Add(i);
            }
        }

        if (m_instance != null)
        {
            (m_instance).m_channel = list;
            m_instance.OnForceFocusChange(m_instance, EventArgs.Empty);
            m_instance.UpdateProfile();
            m_instance.UpdateLegend();
        }

        AdaptToSize();
    }

    /// <summary>
    /// Rebuilds the legend as custom items, giving each channel a header row followed by one row
    /// per object. The groups are counted in order of the series, so series sharing a channel label
    /// must be adjacent for each channel to get a single header.
    /// </summary>
    private void UpdateLegend(bool adaptToSize = true)
    {
        int num = -1;
        bool flag = true;
        m_profileChart.Legends.Clear();
        if (m_CurrentlyDisplayedGeometry.Count > 0 && m_legendShowing)
        {
            string previousName = "";
            m_profileChart.Legends.Add(new Legend("Measure Objects"));
            for (int i = 0; i < m_profileChart.Series.Count; i++)
            {
                LegendItem legendItem = new LegendItem();
                // Takes the legend color from the first point, so every series here is expected to
                // hold at least one point.
                legendItem.Color = m_profileChart.Series[i].Points[0].Color;
                legendItem.Cells.Add(LegendCellType.SeriesSymbol, "", ContentAlignment.MiddleLeft);
                // Locates the separator as a whole sequence; the object name is everything before
                // it and the channel label follows the separator and its NUL.
                int num2 = m_profileChart.Series[i].Name.IndexOf("[;;;]\0", StringComparison.Ordinal);
                // Skips the six characters of the separator, the five bracket characters plus the
                // NUL, to get the channel label.
                string val = m_profileChart.Series[i].Name.Substring(num2 + 6);
                string text = m_profileChart.Series[i].Name.Remove(num2,
                    m_profileChart.Series[i].Name.Count() - num2);
                legendItem.Cells.Add(LegendCellType.Text, text, ContentAlignment.MiddleLeft);
                // A new channel label starts a new group; num counts the groups from 0, and the
                // group is shown when its index is in m_channel or when m_channel is empty.
                if (previousName != val)
                {
                    num++;
                    previousName = val;
                    LegendItem legendItem2 = new LegendItem();
                    legendItem2.Cells.Add(LegendCellType.Text, "", ContentAlignment.MiddleCenter);
                    legendItem2.Cells.Add(LegendCellType.Text, val + ":", ContentAlignment.MiddleLeft);
                    flag = m_channel.Contains(num) || m_channel.Count() == 0;
                    if (flag)
                    {
                        m_profileChart.Legends[0].CustomItems.Add(legendItem2);
                    }
                }

                // flag keeps its value until the next header row, so each object row follows the
                // visibility decided for its channel group.
                if (flag)
                {
                    m_profileChart.Legends[0].CustomItems.Add(legendItem);
                }

                m_profileChart.Series[i].Color = m_profileChart.Series[i].Points[0].Color;
                m_profileChart.Series[i].Legend = "Measure Objects";
                // The series are hidden from the automatic legend, so only the custom items built
                // above are listed.
                m_profileChart.Series[i].IsVisibleInLegend = false;
            }

            m_profileChart.Legends[0].IsTextAutoFit = false;
            m_profileChart.Legends[0].LegendStyle = LegendStyle.Column;
            // The chart is updated before the legend position is read, and a legend under 90
            // percent of the chart height is made 5 percent taller.
            m_profileChart.Update();
            ElementPosition position = m_instance.m_profileChart.Legends[0].Position;
            if (position.Height < 90.0)
            {
                position.Height += 5f;
            }
        }

        if (adaptToSize)
        {
            AdaptToSize();
        }
    }

    /// <summary>
    /// Returns early when there is no viewer context or it has no stack view model.
    /// </summary>
    private void UpdateColorSelectionControl()
    {
        StackViewModel stackViewModel = m_ViewerContext?.getStackViewModel();
        if (stackViewModel == null)
        {
            return;
        }

        stackViewModel.getScope();
    }
}
