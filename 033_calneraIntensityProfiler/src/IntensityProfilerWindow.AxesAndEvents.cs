/*
 * Keeps the profile chart's axes readable and connects the window to viewer and document events.
 * CalculateAxisLabels reads the zoomed view ranges of the first chart area and sets the intervals
 * and offsets of grid lines, labels, tick marks and cursors so that labels fall on round values.
 * It takes separate paths for integer and float pixel data, and for whether a mouse drag is
 * updating the chart. ConnectEvents and DisConnectEvents add and remove the same handlers on the
 * viewer context, the view selection and the current document, so they are meant to be called as a
 * pair. The remaining helpers pick a display unit for a length, keep a newest-first list of sample
 * values in a combo box, and enable or disable the add button.
 */
using System;
using System.Windows.Forms;
using calnera.browser;
using System.Windows.Forms.DataVisualization.Charting;



namespace calnera.IntensityProfiler
{
    internal partial class IntensityProfilerWindow : Form
    {
        /// <summary>
        /// Recomputes Y and X label spacing from ScaleView.ViewMinimum/ViewMaximum, so it must run
        /// after the view range changes. The Y label format and the cursor and scrollbar steps are
        /// set only if the X view range is non-empty.
        /// </summary>
        void CalculateAxisLabels() 
        {

            // Outside a drag, both the interval and the offset are computed from scratch. During a
            // drag, the current Y interval is mostly kept and only the offset is realigned, so
            // labels do not jump while the user moves the view.
            if (!m_ProfilerMouseDragUpdating)
            {
                if (!m_PixelTypeFloat)
                {
                    // we want an interval >=5, because we have 5 intervals.
                    // so lets do vmax-vmin >= 25
                    double allowScaleDifferenceMin = 0; 
                    
                    if (m_profileChart.ChartAreas[0].AxisY.ScaleView.ViewMaximum - m_profileChart.ChartAreas[0].AxisY.ScaleView.ViewMinimum >= 25) 
                    {
                        // if the difference is greater 25(5 intervals of 5 each) we do not allow smaller scale than 5.. all values are integers
                        
                        allowScaleDifferenceMin = m_profileChart.ChartAreas[0].AxisY.ScaleView.ViewMinimum % 5;
                        // The offset moves the first label up to the next multiple of 5. For
                        // example, ViewMinimum 13 gives 13 % 5 = 3, so the offset is 2 and labels
                        // start at 15.
                        allowScaleDifferenceMin = allowScaleDifferenceMin == 0 ? allowScaleDifferenceMin : 5 - allowScaleDifferenceMin;
                    }
                    else 
                    {
                        // if the difference is smaller we need to allow 1 each, otherwise we get an interval label only 3 times on the axis
                        allowScaleDifferenceMin = m_profileChart.ChartAreas[0].AxisY.ScaleView.ViewMinimum % 1;
                        allowScaleDifferenceMin = allowScaleDifferenceMin == 0 ? allowScaleDifferenceMin : 1 - allowScaleDifferenceMin;
                    }
                    
                    // Five steps across the view, rounded down to a multiple of 5. For example,
                    // view 3..103 gives 100 / 5 = 20, and 20 % 5 = 0, so the step stays 20.
                    double scale = (m_profileChart.ChartAreas[0].AxisY.ScaleView.ViewMaximum - m_profileChart.ChartAreas[0].AxisY.ScaleView.ViewMinimum) / (double)(5);

                    var mod = scale % (double)5;
                    scale -= mod;

                    // Ranges under 25 round down to 0, so they fall back to whole-number steps.
                    // View 0..12 gives 10*12/5 = 24, then 24/10 = 2.4, truncated to 2. View 0..3
                    // truncates to 0 and is raised to 1.
                    if (scale == 0)
                    {
                        scale = 10 * (m_profileChart.ChartAreas[0].AxisY.ScaleView.ViewMaximum - m_profileChart.ChartAreas[0].AxisY.ScaleView.ViewMinimum) / (double)(5);
                        scale = (int)(scale / 10.0);
                        if (scale == 0 ) 
                        {
                            scale = 1;
                        }
                    }

                        

                    // Writes the axis only when the step or the offset differs from what is
                    // already set, so redundant property changes are avoided. A zero step alone
                    // never triggers a write.
                    if ((scale != m_profileChart.ChartAreas[0].AxisY.MajorGrid.Interval && scale != 0) || m_profileChart.ChartAreas[0].AxisY.MajorGrid.IntervalOffset != allowScaleDifferenceMin)
                    {
                        {
                            m_profileChart.ChartAreas[0].AxisY.MajorGrid.Interval = scale;
                            m_profileChart.ChartAreas[0].AxisY.MajorGrid.IntervalOffset = allowScaleDifferenceMin;
                            m_profileChart.ChartAreas[0].AxisY.LabelStyle.Interval = scale;
                            m_profileChart.ChartAreas[0].AxisY.LabelStyle.IntervalOffset = allowScaleDifferenceMin;
                            m_profileChart.ChartAreas[0].AxisY.MajorTickMark.Interval = scale;
                            m_profileChart.ChartAreas[0].AxisY.MajorTickMark.IntervalOffset = allowScaleDifferenceMin;
                            m_profileChart.ChartAreas[0].AxisY.Interval = scale;
                            m_profileChart.ChartAreas[0].AxisY.IntervalOffset = allowScaleDifferenceMin;
                        }
                    }
                }
                else
                {
                    double allowScaleDifferenceMin = 0;

                    double pow = 1.0;
                    double vmax = m_profileChart.ChartAreas[0].AxisY.ScaleView.ViewMaximum;
                    double vmin = m_profileChart.ChartAreas[0].AxisY.ScaleView.ViewMinimum;

                    // Small float ranges are scaled up by powers of ten until they span at least
                    // 25, so the integer-style rounding below can be reused. For example, view
                    // 0..1.2 becomes 0..120 with pow = 100. The view range must be positive for
                    // this loop to end.
                    while (vmax - vmin < 25.0)
                    {
                        vmax *= 10.0;
                        vmin *= 10.0;
                        pow *= 10.0;
                    }

                    // see integer version from above
                    allowScaleDifferenceMin = vmin % 5.0;
                    allowScaleDifferenceMin = allowScaleDifferenceMin == 0 ? allowScaleDifferenceMin : 5 - allowScaleDifferenceMin;

                    // Continuing the example: 120 / 5 = 24, minus 24 % 5 = 4, gives 20. Dividing
                    // by pow gives a step of 0.2 in real units, and the offset is scaled back the
                    // same way.
                    double scale = (vmax - vmin) / 5;

                    var mod2 = scale % 5;
                    scale -= mod2;                        

                    scale /= pow;
                    allowScaleDifferenceMin /= pow;

                    if ((scale != m_profileChart.ChartAreas[0].AxisY.MajorGrid.Interval && scale != 0) || m_profileChart.ChartAreas[0].AxisY.MajorGrid.IntervalOffset != allowScaleDifferenceMin)
                    {
                        {
                            m_profileChart.ChartAreas[0].AxisY.MajorGrid.Interval = scale;
                            m_profileChart.ChartAreas[0].AxisY.MajorGrid.IntervalOffset = allowScaleDifferenceMin;
                            m_profileChart.ChartAreas[0].AxisY.LabelStyle.Interval = scale;
                            m_profileChart.ChartAreas[0].AxisY.LabelStyle.IntervalOffset = allowScaleDifferenceMin;
                            m_profileChart.ChartAreas[0].AxisY.MajorTickMark.Interval = scale;
                            m_profileChart.ChartAreas[0].AxisY.MajorTickMark.IntervalOffset = allowScaleDifferenceMin;
                            m_profileChart.ChartAreas[0].AxisY.Interval = scale;
                            m_profileChart.ChartAreas[0].AxisY.IntervalOffset = allowScaleDifferenceMin;
                        }
                    }
                }
            }
            else 
            {
                // During a float drag, the step is reset only when the current interval would give
                // more than ten labels. The new step is the tick-mark interval if that is smaller
                // than the view, otherwise a sixth of the view.
                if (m_PixelTypeFloat)
                {
                    double pow = 1.0;
                    double vmax = m_profileChart.ChartAreas[0].AxisY.ScaleView.ViewMaximum;
                    double vmin = m_profileChart.ChartAreas[0].AxisY.ScaleView.ViewMinimum;
                    double interval = m_profileChart.ChartAreas[0].AxisY.Interval;


                    if (interval * 10.0 < vmax - vmin)
                    {
                        if (m_profileChart.ChartAreas[0].AxisY.MajorTickMark.Interval < vmax - vmin) 
                        {
                            m_profileChart.ChartAreas[0].AxisY.Interval = m_profileChart.ChartAreas[0].AxisY.MajorTickMark.Interval;
                        }
                        else
                        {
                            double interval2 = (vmax - vmin) / 6.0;
                            m_profileChart.ChartAreas[0].AxisY.MajorTickMark.Interval = interval2;
                            m_profileChart.ChartAreas[0].AxisY.Interval = interval2;
                        }
                    }

                    // Scales the old interval value read above together with the view, so vmin %
                    // interval is taken at a magnitude of at least 25.
                    while (vmax - vmin < 25.0)
                    {
                        vmax *= 10.0;
                        vmin *= 10.0;
                        interval *= 10.0;
                        pow *= 10.0;
                    }

                    // When AxisY.Interval is 0, the existing IntervalOffset is used as the
                    // remainder instead of taking a modulo by zero.
                    double allowScaleDifferenceMin = m_profileChart.ChartAreas[0].AxisY.Interval == 0.0 ? m_profileChart.ChartAreas[0].AxisY.IntervalOffset : vmin % interval;
                    allowScaleDifferenceMin = allowScaleDifferenceMin == 0 && m_profileChart.ChartAreas[0].AxisY.Interval != 0.0 ? allowScaleDifferenceMin : interval - allowScaleDifferenceMin;
                    allowScaleDifferenceMin /= pow;

                    // Only the offsets change here. The label interval is copied from the tick
                    // marks so labels and ticks stay aligned.
                    if (m_profileChart.ChartAreas[0].AxisY.MajorGrid.IntervalOffset != allowScaleDifferenceMin)
                    {
                        m_profileChart.ChartAreas[0].AxisY.MajorGrid.IntervalOffset = allowScaleDifferenceMin;
                        m_profileChart.ChartAreas[0].AxisY.LabelStyle.Interval = m_profileChart.ChartAreas[0].AxisY.MajorTickMark.Interval;
                        m_profileChart.ChartAreas[0].AxisY.LabelStyle.IntervalOffset = allowScaleDifferenceMin;
                        m_profileChart.ChartAreas[0].AxisY.MajorTickMark.IntervalOffset = allowScaleDifferenceMin;
                        m_profileChart.ChartAreas[0].AxisY.IntervalOffset = allowScaleDifferenceMin;

                    }
                }
                else 
                {
                    double allowScaleDifferenceMin = 0;

                    // The offset aligns labels to the current interval, which is treated as at
                    // least 1 for integer data. For example, ViewMinimum 7 and Interval 5 give 7 %
                    // 5 = 2, so the offset is 3 and labels start at 10.
                    allowScaleDifferenceMin = m_profileChart.ChartAreas[0].AxisY.ScaleView.ViewMinimum % Math.Max(m_profileChart.ChartAreas[0].AxisY.Interval, 1.0);

                    allowScaleDifferenceMin = allowScaleDifferenceMin == 0 ? allowScaleDifferenceMin : Math.Max(m_profileChart.ChartAreas[0].AxisY.Interval, 1.0) - allowScaleDifferenceMin;

                    if (m_profileChart.ChartAreas[0].AxisY.MajorGrid.IntervalOffset != allowScaleDifferenceMin)
                    {
                        m_profileChart.ChartAreas[0].AxisY.MajorGrid.IntervalOffset = allowScaleDifferenceMin;


                        // Replaces the whole LabelStyle object rather than editing it, so its
                        // Format is reset. The Y format is assigned again further down only when
                        // the X view range is non-empty.
                        m_profileChart.ChartAreas[0].AxisY.LabelStyle = new LabelStyle { IntervalOffset = allowScaleDifferenceMin, Interval = m_profileChart.ChartAreas[0].AxisY.Interval };
                        
                        m_profileChart.ChartAreas[0].AxisY.MajorTickMark.IntervalOffset = allowScaleDifferenceMin;
                        m_profileChart.ChartAreas[0].AxisY.IntervalOffset = allowScaleDifferenceMin;
                    }
                }
            }
            


            double xScaleAllowDifferenceMin = 0;
            double xPow = 1.0;
            double xMax = m_profileChart.ChartAreas[0].AxisX.ScaleView.ViewMaximum;
            double xMin = m_profileChart.ChartAreas[0].AxisX.ScaleView.ViewMinimum;

            // An empty or inverted X view leaves the X axis as it is. A zero range would also
            // never reach 25 in the scaling loop below.
            if (xMax <= xMin)
                return;

            while (xMax - xMin < 25.0)
            {
                xMax *= 10.0;
                xMin *= 10.0;
                xPow *= 10.0;
            }




            // Each following test overwrites the earlier result, so the last threshold that the
            // scaled X range exceeds decides the label format.
            string format = "#################0.#####";
            if(xMax-xMin > 1000.0) format = "G4";
            if (xMax - xMin > 100.0) format = "###########";
            if (xMax - xMin > 10.0) format = "############0.#";
            if (xMax - xMin > 1.0) format = "############0.##";
            if (xMax - xMin > 0.1) format = "############0.###";
            if (xMax - xMin > 0.01) format = "############0.####";
            if (xMax - xMin > 0.001) format = "############0.#####";
            if (xMax - xMin > 0.0001) format = "############0.######";
            
            
            // Very large count ranges switch the Y labels to a four-significant-digit general
            // format. Other ranges show up to five decimals.
            if(m_profileChart.ChartAreas[0].AxisY.ScaleView.ViewMaximum-m_profileChart.ChartAreas[0].AxisY.ScaleView.ViewMinimum > 100000)
                m_profileChart.ChartAreas[0].AxisY.LabelStyle.Format = "G4"; // this is a hack, because for large numbers of counts (like 655350) on y axis, it does not display G format without changing the number format
            else
                m_profileChart.ChartAreas[0].AxisY.LabelStyle.Format = "#####################0.#####";

            // Same alignment as the float Y path: the offset to the next multiple of 5 and a step
            // of one fifth of the range, both scaled back by xPow.
            xScaleAllowDifferenceMin = xMin % 5.0;
            xScaleAllowDifferenceMin = xScaleAllowDifferenceMin == 0 ? xScaleAllowDifferenceMin : 5 - xScaleAllowDifferenceMin;

            double scaleX = (xMax - xMin) / 5;

            var mod3 = scaleX % 5;
            scaleX -= mod3;

            scaleX /= xPow;
            xScaleAllowDifferenceMin /= xPow;

            // Also rewrites the axis when the label interval differs from the computed step, since
            // the label style can be replaced independently of the tick marks.
            if ((scaleX != m_profileChart.ChartAreas[0].AxisX.MajorTickMark.Interval && scaleX != 0) || m_profileChart.ChartAreas[0].AxisX.MajorTickMark.IntervalOffset != xScaleAllowDifferenceMin || m_profileChart.ChartAreas[0].AxisX.LabelStyle.Interval != scaleX)
            {
                m_profileChart.ChartAreas[0].AxisX.MajorGrid.Interval = scaleX;
                m_profileChart.ChartAreas[0].AxisX.MajorGrid.IntervalOffset = xScaleAllowDifferenceMin;
                m_profileChart.ChartAreas[0].AxisX.LabelStyle.Interval = scaleX;
                m_profileChart.ChartAreas[0].AxisX.LabelStyle.IntervalOffset = xScaleAllowDifferenceMin;
                m_profileChart.ChartAreas[0].AxisX.LabelStyle.Format = format;
                m_profileChart.ChartAreas[0].AxisX.LabelStyle.IntervalType = DateTimeIntervalType.Number;
                m_profileChart.ChartAreas[0].AxisX.MajorTickMark.Interval = scaleX;
                m_profileChart.ChartAreas[0].AxisX.MajorTickMark.IntervalOffset = xScaleAllowDifferenceMin;
                m_profileChart.ChartAreas[0].AxisX.Interval = scaleX;
                m_profileChart.ChartAreas[0].AxisX.IntervalOffset = xScaleAllowDifferenceMin;
            }


            //axis cursor
            double x_interval = (m_profileChart.ChartAreas[0].AxisX.ScaleView.ViewMaximum - m_profileChart.ChartAreas[0].AxisX.ScaleView.ViewMinimum) / 100.0;
            double y_interval = (m_profileChart.ChartAreas[0].AxisY.ScaleView.ViewMaximum - m_profileChart.ChartAreas[0].AxisY.ScaleView.ViewMinimum) / 100.0;

            double vpcMaxViewX = m_profileChart.ChartAreas[0].AxisX.Maximum;
            double vpcMinViewX = m_profileChart.ChartAreas[0].AxisX.Minimum;
            double vpcMaxViewY = m_profileChart.ChartAreas[0].AxisY.Maximum;
            double vpcMinViewY = m_profileChart.ChartAreas[0].AxisY.Minimum;

            // Cursor steps are one hundredth of the visible range, but never finer than one
            // hundred-thousandth of the full axis range. For example, a full range of 0..1000
            // gives a floor of 0.01.
            x_interval = x_interval < (vpcMaxViewX - vpcMinViewX) / 100000.0 ? (vpcMaxViewX - vpcMinViewX) / 100000.0 : x_interval;
            if (m_PixelTypeFloat)
            {
                y_interval = y_interval < (vpcMaxViewY - vpcMinViewY) / 100000.0 ? (vpcMaxViewY - vpcMinViewY) / 100000.0 : y_interval;

            }
            else
            {
                // Integer pixel data keeps the Y cursor on whole values. For example, view 0..50
                // gives 0.5, which is raised to 1.
                if (y_interval < 1.0)
                    y_interval = 1.0;
            }

            m_profileChart.ChartAreas[0].CursorX.Interval = x_interval;
            m_profileChart.ChartAreas[0].CursorY.Interval = y_interval;


            // Lets small scroll steps go below whole units, so that zoomed-in, fractional ranges
            // can still scroll.
            m_profileChart.ChartAreas[0].AxisX.ScaleView.SmallScrollMinSizeType = DateTimeIntervalType.Milliseconds;
            m_profileChart.ChartAreas[0].AxisY.ScaleView.SmallScrollMinSizeType = DateTimeIntervalType.Milliseconds;

            // When a scrollbar is shown, its step is one hundredth of the visible range on that
            // axis.
            if (m_profileChart.ChartAreas[0].AxisX.ScrollBar.Enabled)
            {
                m_profileChart.ChartAreas[0].AxisX.ScrollBar.Axis.Interval = (m_profileChart.ChartAreas[0].AxisX.ScaleView.ViewMaximum - m_profileChart.ChartAreas[0].AxisX.ScaleView.ViewMinimum) / 100.0;
            }

            if (m_profileChart.ChartAreas[0].AxisY.ScrollBar.Enabled)
            {
                m_profileChart.ChartAreas[0].AxisY.ScrollBar.Axis.Interval = (m_profileChart.ChartAreas[0].AxisY.ScaleView.ViewMaximum - m_profileChart.ChartAreas[0].AxisY.ScaleView.ViewMinimum) / 100;
            }
        }

        /// <summary>
        /// Any change to the view selection reloads the profile channels from the icon provider's
        /// current selection.
        /// </summary>
        private void OnSelectionChanged(object sender, ViewSelectionEventArgs e)
        {
            
            ProfilerChannelChanged(m_iconProvider.SelectedChannels);  
        }

        /// <summary>
        /// Removes every handler that ConnectEvents adds. The handlers on the context's own events
        /// are removed through the parameter, while ColorBarStateChanged and DocumentChanged use
        /// m_ViewerContext, so both should refer to the same context.
        /// </summary>
        public void DisConnectEvents(ViewerContext viewerContext) 
        {
            viewerContext.ViewerTypeChanged -= OnViewerChanged;
            viewerContext.ScopeChanged -= OnScopeChanged;
            FormClosed -= OnProfileWindowClosed;
            m_ViewerContext.ColorBarStateChanged -= OnReloadProfile;
            m_ViewerContext.DocumentChanged -= OnDocumentChanged;
            viewerContext.ChannelVisibilityChanged -= OnChannelVisibilityChanged;
            if (m_ViewSelection != null)
            {
                m_ViewSelection.ViewSelectionChanged -= OnSelectionChanged;
            }
            // The mouse-move tooltip handler is detached only when the flag shows it was attached.
            if (m_ProfilerMouseMoveUpdating) 
            {
                m_profileChart.MouseMove -= OnProfilerMouseMoveUpdateToolTip;
            }
            // Document handlers are removed from whatever document the context holds now, which
            // should be the one they were attached to.
            if (this?.m_ViewerContext.getDocument() != null)
            {
                DisConnectEventsToDoc(this?.m_ViewerContext.getDocument());
            }
        }

        /// <summary>
        /// Subscribes to viewer, form, view-selection and current-document events. Calling this
        /// twice without DisConnectEvents in between would attach each handler twice.
        /// </summary>
        public void ConnectEvents(ViewerContext viewerContext) 
        {
            viewerContext.ViewerTypeChanged += OnViewerChanged;
            viewerContext.ScopeChanged += OnScopeChanged;
            viewerContext.ChannelVisibilityChanged += OnChannelVisibilityChanged;

            FormClosed += OnProfileWindowClosed;
            m_ViewerContext.ColorBarStateChanged += OnReloadProfile;
            m_ViewerContext.DocumentChanged += OnDocumentChanged;
            // Caches the view selection so DisConnectEvents can later detach from the same object.
            m_ViewSelection = viewerContext?.getStackViewModel()?.getViewSelection();
            m_ViewSelection.ViewSelectionChanged += OnSelectionChanged;

            if (this?.m_ViewerContext.getDocument() != null)
            {
                ConnectEventsToDoc(this?.m_ViewerContext.getDocument());
            }
        }
        /// <summary>
        /// Attaches the per-document handlers. RegionModified shares the OnReloadProfile handler
        /// with ColorBarStateChanged, and DisConnectEventsToDoc removes the same six handlers.
        /// </summary>
        void ConnectEventsToDoc(Document doc) 
        {
            doc.ObjectChanged += OnAnnotatoinChanged;
            doc.RegionModified += OnReloadProfile;
            doc.ColorSettingsChanged += OnColorSettingChanged;
            doc.StructureChanged += OnStructureChanged;
            doc.PixelSizeChanged += OnPixelSizeChanged;
            doc.ChannelNameChanged += OnChannelNameChanged;
        }

        void DisConnectEventsToDoc(Document doc)
        { 
            doc.ObjectChanged -= OnAnnotatoinChanged;
            doc.RegionModified -= OnReloadProfile;
            doc.StructureChanged -= OnStructureChanged;
            doc.ColorSettingsChanged -= OnColorSettingChanged;
            doc.PixelSizeChanged -= OnPixelSizeChanged;
            doc.ChannelNameChanged -= OnChannelNameChanged;
        }

        /// <summary>
        /// Copies the standard length measure under a new name and asks the unit converter for the
        /// best unit to display the given length. The result is stored as the unit symbol and a
        /// conversion rate.
        /// </summary>
        private void SetConversionRate(double length) 
        {
            var originalMeasure = calnera.units.KnownMeasureInfos.Length;
            var newUnitMeasure = new calnera.units.MeasureInfo("Cropped Pixel Size", originalMeasure.Items, originalMeasure.BaseUnitIndex, originalMeasure.DefaultUnitIndex, originalMeasure.Dimensions);

            var unitItem = calnera.units.text.UnitConverter.findBestUnitItem(length, newUnitMeasure);
            this.m_unitSymbol = unitItem.Symbol;
            // The rate is 1 / (Factor * 1,000,000). For example, a Factor of 0.001 gives a rate of
            // 0.001.
            this.m_UnitConversionRate = 1.0 / (unitItem.Factor * 1000000.0);
        }

        /// <summary>
        /// Keeps m_sampleComboBox.Items and m_addedSampleRateEntries as parallel lists, newest
        /// first. Existing values are only selected and are not moved to the front.
        /// </summary>
        void AddValueToSampleComboBox(long val)
        {
            bool foundEntry = false;
            foreach (string it in this.m_sampleComboBox.Items) 
            {
                if (it == val.ToString()) 
                {
                    foundEntry = true;
                }
            }
            
            if(!foundEntry)
            {
                // At capacity, the oldest entry at the end is dropped from both lists so they keep
                // matching indices. For example, with a maximum of 5 the entry at index 4 is
                // removed.
                if (m_sampleComboBox.Items.Count == m_MaxSampleRateEntries) 
                {
                    m_sampleComboBox.Items.RemoveAt(m_MaxSampleRateEntries - 1);
                    m_addedSampleRateEntries.RemoveAt(m_MaxSampleRateEntries-1);
                }
                
                // New values go to the front of both lists and become the selection, which can
                // raise the combo box's selection-changed event.
                m_addedSampleRateEntries.Insert(0,val);
                m_sampleComboBox.Items.Insert(0, val.ToString());
                m_sampleComboBox.SelectedItem = val.ToString();
            }
            else 
            {
                m_sampleComboBox.SelectedItem = val.ToString();
            }
        }
        /// <summary>
        /// Enables or disables the add button.
        /// </summary>
        public void ToogleAddButton(bool b) 
        {
            m_addButton.Enabled = b;
        }


    }
}
