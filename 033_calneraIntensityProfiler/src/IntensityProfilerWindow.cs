/*
 * Plots intensity profiles along the active viewer's geometries in a single tool window, with one
 * chart series per channel and geometry, and lets the user pick channels, a sampling rate and
 * measurement tools. ShowInstance creates or reactivates the one static instance. The constructor
 * builds the channel selector and the chart area, and ShowInstance then connects viewer events and
 * loads the first profile. Viewer, annotation, structure and channel-selection events all lead to
 * OnReloadProfile, which calls SetProfile(true) through BrowserUI.RunUI. The sample-rate combo box
 * and m_addedSampleRateEntries are updated together, with the latest choice moved to the front,
 * and paint and view-change handlers keep cursor steps and axis labels matched to the current
 * zoom.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using calnera.browser;
using calnera.ImageAbstraction;
using System.Windows.Forms.DataVisualization.Charting;
using calnera.shareui.controls;
using calnera.objectstore.geometry;
using BrowserControls;
using System.Linq;

namespace calnera.IntensityProfiler
{
    internal partial class IntensityProfilerWindow : Form
    {
        #region Import IContainer from Designer
        private System.ComponentModel.IContainer components;
        internal Chart m_profileChart;
        private ToolTip m_mousePositionToolTip;
        private Label m_noSelectionLabel;
        private Label channelLabel;
        private MultiIconControl m_channelSelector;
        private ComboBox m_sampleComboBox;
        private BrowserControls.ToolStripPinButton m_pinWindowButton;
        private ToolStripButton m_screenshotButton;
        private Label m_sampleRateLabel;
        private ToolStripButton m_zoomOutButton;
        private ToolStripButton m_cursorToolButton;
        private ToolStripButton m_intensityDistanceToolButton;
        private ToolStripButton m_intensityToolButton;
        private ToolStripButton m_distanceToolButton;
        private ToolStripButton m_addButton;
        private ToolStripButton m_deleteButton;
        private ToolStripButton m_measureToolButton;
        private TableLayoutPanel m_measurePanel;
        private BrowserControls.BrowserToolStrip measureToolStrip;
        private ToolStripButton m_showLegend;
        private ToolStripButton m_showColoringWindow;
        private ToolStripButton m_excelExport;


        #endregion
        /// <summary>
        /// The one open profiler window; ShowInstance reuses it while it exists, and
        /// OnProfileWindowClosed sets it back to null so the next call builds a new one.
        /// </summary>
        private static IntensityProfilerWindow m_instance;
        /// <summary>
        /// Current sampling rate, starting at 1000, which is one of the preset combo entries. It
        /// changes when a committed combo value differs from it, or when the Delete key falls back
        /// to a neighbouring entry.
        /// </summary>
        internal long m_SamplingRate = 1000;
        /// <summary>
        /// Raised while combo items are reordered, so that reselecting an item does not run the
        /// value-changed logic a second time.
        /// </summary>
        private bool m_ignoreSelectedIndexChanged;

        // measure feature
        private MeasureToolModes m_toolMode;
        private Point m_toolTipLocation = new Point(0, 0);
        internal double m_LMC_XPos = 0;
        internal double m_LMC_YPos = 0;
        internal double m_LMC_XPosTool = 0;
        internal double m_LMC_YPosTool = 0;
        internal bool m_LMC_HitScrollBar = false;
        internal bool m_legendShowing = false;
        internal bool m_legendToggled = false;
        internal bool m_LabelChangeMouseDown = false; // if mouse down & moving /abs(x,y) - save, true/false for restriction

        internal bool m_MouseMoveMeasure = false;
        private bool m_ProfilerMouseDragUpdating = false; // if mouse down & moving, true/false for restriction

        internal string m_unitSymbol = "";               // this represents the new unit symbol 
        internal double m_UnitConversionRate = 1;        // And this number is the factor by which all plot data
        internal ViewerContext m_ViewerContext;
        private browser.ViewModel m_ViewModel;
        private browser.ViewSelection m_ViewSelection;
        private ChannelIconProvider m_iconProvider;

        // We need to know the geometry rois in order to get the line profiles upon request
        internal List<List<Geometry>> m_CurrentlyDisplayedGeometry = new List<List<Geometry>>();
        internal List<List<string>> m_CurrentObjectsNames = new List<List<string>>();
        private bool m_ResamplingAllowed = true;
        private bool m_ProfilerMouseMoveUpdating = false;
        private double m_CurrentMaxLength = 0;
        private double m_LastMousePosX = 0;
        private double m_LastMousePosY = 0;
        private int m_colorCount = 0;
        /// <summary>
        /// Numeric copy of the sample-rate combo entries, updated alongside the combo items: the
        /// presets go into both, a committed rate moves to the front of both, and removals at the
        /// last slot are applied to both.
        /// </summary>
        private List<long> m_addedSampleRateEntries = new List<long>();
        internal IEnumerable<int> m_channel = Enumerable.Empty<int>();
        internal bool m_PixelTypeFloat = false;

        /// <summary>
        /// Draws the measurements after each chart area paint; it holds this window and the chart.
        /// </summary>
        private DrawMeasurement m_drawMeasurement;
        //ColorCode Settings
        bool m_useCustomColorScheme;
        private List<Color> m_customColorScheme;

        private Size m_oldWindowSize = new Size(0, 0);

        // m_instance can be created by opening the window through the menu
        // and by selecting a structure from the Structure Window
        // which may vary in channel size (it is the channel dimension 
        // that tells us the number of plots to be shown in the IPTool)
        /// <summary>
        /// Private constructor
        /// </summary>
        /// <param name="viewerContext"></param>
        private IntensityProfilerWindow(ViewerContext viewerContext)
        {
            // The designer controls must exist before the combo box, channel selector and chart
            // are configured below.
            InitializeComponent();
            m_useCustomColorScheme = false;
            m_customColorScheme = new List<Color>();

            // combo box init
            m_ignoreSelectedIndexChanged = false;
            // Preset rates go into the combo box as text and into m_addedSampleRateEntries as
            // numbers, in the same order, so the two lists start in step.
            foreach (int x in new int[] { 100, 250, 500, 1000, 5000 })
            {
                m_sampleComboBox.Items.Add(x.ToString());
                m_addedSampleRateEntries.Add(x);
            }
            
            // Setup the viewer context.
            m_ViewerContext = viewerContext;
            m_ViewModel = m_ViewerContext.getViewModel();
            StackViewModel stackViewModel = viewerContext.getStackViewModel();
            // creates an IconProvider whith icons for each channel
            m_iconProvider = new ChannelIconProvider(m_ViewModel.getDocument(), stackViewModel.getScope());
            m_iconProvider.ShowAllChannelsItem = true;
            m_iconProvider.EnableContextMenu = false;
            m_iconProvider.ShowOnlyVisibleChannels = true;
            m_iconProvider.VisibleChannels = stackViewModel.getVisibleChannels().Select(x => (int)x).AsEnumerable();
            m_iconProvider.SelectionChanged += new EventHandler(OnSelectionChanged);
            // Starts with the item at index 0 selected.
            m_iconProvider.SelectedIndices = Enumerable.Repeat(0, 1);
            m_channelSelector.ItemProvider = m_iconProvider;

            // The only chart area; every handler in this window reaches it as ChartAreas[0], so it
            // has to stay first in the collection.
            ChartArea area1 = new ChartArea("Profile");
            m_profileChart.ChartAreas.Add(area1);
            area1.AxisX.MajorGrid.Enabled = false;
            area1.AxisY.MajorGrid.Enabled = true;
            area1.AxisX.IsStartedFromZero = true;
            area1.AxisY.IsStartedFromZero = true;
            area1.AxisX.IsMarginVisible = false;
            // Position the y-Axis at the left side
            area1.AxisY.Minimum = 0.0;
            area1.AxisY.Crossing = 0.0;

            // Position the x-Axis at the bottom
            area1.AxisX.Minimum = 0.0;
            area1.AxisX.Crossing = 0.0;

            // Zero-width cursor lines keep the cursors invisible while range selection on both
            // axes stays available.
            area1.CursorX.LineWidth = 0;
            area1.CursorY.LineWidth = 0;
            area1.CursorX.IsUserEnabled = true;
            area1.CursorX.IsUserSelectionEnabled = true;
            // The cursor step is one hundredth of the visible range; OnAxisViewChanging recomputes
            // the Y step whenever the view changes.
            area1.CursorX.Interval = (area1.AxisX.ScaleView.ViewMaximum - area1.AxisX.ScaleView.ViewMinimum) / 100;
            area1.CursorY.IsUserEnabled = true;
            area1.CursorY.IsUserSelectionEnabled = true;
            area1.CursorY.Interval = (area1.AxisY.ScaleView.ViewMaximum - area1.AxisY.ScaleView.ViewMinimum) / 100;
            area1.AxisX.IntervalType = DateTimeIntervalType.Number;
            // m_unitSymbol is still empty at this point, so the title reads "Length in " until a
            // unit symbol is assigned and the title is rewritten.
            area1.AxisX.Title = "Length in " + m_unitSymbol;
            area1.AxisY.Title = "Intensity Values";
            m_drawMeasurement = new DrawMeasurement(this, m_profileChart);

            // reset width to hide measurement panel
            m_measurePanel.AutoSize = false;
            // With AutoSize off, a height of zero hides the measure panel; the cursor tool is the
            // initial tool.
            m_measurePanel.Height = 0;
            m_cursorToolButton.Checked = true;
            // Scroll bar clicks go to the static MeasureTool handler rather than to a method of
            // this instance.
            m_profileChart.AxisScrollBarClicked += new EventHandler<ScrollBarEventArgs>(MeasureTool.OnScrollBarClick);
        }

        #region Help
        protected override void OnHelpRequested(HelpEventArgs hevent)
        {
            ContextHelpProvider.ShowHelp((int)ContextHelpTopicId.IntensityProfiler);
            // Marking the event handled keeps the default help handling from also running.
            hevent.Handled = true;
        }
        #endregion 


        /// <summary>
        /// Shows the Profiler using the given <paramref name="viewerContext"/>.
        /// </summary>
        /// <param name="viewerContext"></param>
        public static void ShowInstance(ViewerContext viewerContext)
        {
            // Close if the Viewer or Document has changed
            if (m_instance != null && ((m_instance.m_ViewerContext != viewerContext) || (m_instance.m_ViewModel != viewerContext.getViewModel())))
                m_instance.Close();

            // Reached on first use or after the window above was closed. The window is registered
            // with the window manager before events are connected, and the first profile is loaded
            // only after those events are in place.
            if (m_instance == null)
            {
                m_instance = new IntensityProfilerWindow(viewerContext);
                m_instance.ShowInTaskbar = false;
                BrowserUI.WindowManager.openToolWindow(m_instance);
                m_instance.ConnectEvents(viewerContext);
                m_instance.SetProfile(true);
                m_instance.UpdateColorSelectionControl();
                m_instance.AdaptToSize();
            }
            else
            {
                // bring window to the front by using the 
                // Activate() method instead of Show()
                m_instance.Activate();
                // if instance has been minimized before,
                // restore its original size
                if (m_instance.WindowState == FormWindowState.Minimized)
                    m_instance.WindowState = FormWindowState.Normal;
            }
        }


        /// <summary>
        /// Reflects the state (tools) of the measure toolbar
        /// </summary>
        public MeasureToolModes ToolMode
        {
            get { return m_toolMode; }
        }

        /// <summary>
        /// Reflects the state (updating) of the profiler
        /// </summary>
        public bool IsMouseDragUpdating
        {
            get { return m_ProfilerMouseDragUpdating; }
        }

        /// <summary>
        /// Property to access the UnitSymbol
        /// </summary>
        public string UnitSymbol
        {
            get { return m_unitSymbol; }
        }

        #region browser events/callbacks
        /// <summary>
        /// When the Chart control is repainted, we take that opportunity to update the AxisY labels and the cursor state
        /// </summary>
        private void OnProfilerPaint(object sender, ChartPaintEventArgs e)
        {
            BrowserUI.RunUI((Action)delegate
            {
                // Paint events arrive for every chart element; only chart area paints recompute
                // labels and cursor state.
                if (e.ChartElement is ChartArea)
                {
                    CalculateAxisLabels();

                    double axisYMin = m_profileChart.ChartAreas[0].AxisY.Minimum;
                    double axisYMax = m_profileChart.ChartAreas[0].AxisY.Maximum;
                    double axisXMin = m_profileChart.ChartAreas[0].AxisX.Minimum;
                    double axisXMax = m_profileChart.ChartAreas[0].AxisX.Maximum;

                    double axisXMinView = m_profileChart.ChartAreas[0].AxisX.ScaleView.ViewMinimum;
                    double axisXMaxView = m_profileChart.ChartAreas[0].AxisX.ScaleView.ViewMaximum;
                    double axisYMinView = m_profileChart.ChartAreas[0].AxisY.ScaleView.ViewMinimum;
                    double axisYMaxView = m_profileChart.ChartAreas[0].AxisY.ScaleView.ViewMaximum;
                    // The limit is one ten-thousandth of the full axis range. For a Y axis from 0
                    // to 50000 the limit is 5, so a view narrower than 5 units counts as too
                    // small.
                    double checkIfTooSmallY = (axisYMax - axisYMin) / 10000;
                    double checkIfTooSmallX = (axisXMax - axisXMin) / 10000;


                    // A view that is too narrow on either axis switches off the user cursors and
                    // selection on both axes.
                    if (((axisYMaxView - axisYMinView) < checkIfTooSmallY) || ((axisXMaxView - axisXMinView) < checkIfTooSmallX))
                    {
                        // disable CurorX/Y if they are too small
                        m_profileChart.ChartAreas[0].CursorX.IsUserEnabled = false;
                        m_profileChart.ChartAreas[0].CursorX.IsUserSelectionEnabled = false;
                        m_profileChart.ChartAreas[0].CursorY.IsUserEnabled = false;
                        m_profileChart.ChartAreas[0].CursorY.IsUserSelectionEnabled = false;
                    }
                    else
                    {
                        // Cursors come back only when no measure tool is active; with a tool
                        // selected, the cursor state is left as it is.
                        if (m_toolMode == MeasureToolModes.None)
                        {
                            // situation where CursorY/Y were disabled before ,but ar no longer too small
                            m_profileChart.ChartAreas[0].CursorX.IsUserEnabled = true;
                            m_profileChart.ChartAreas[0].CursorX.IsUserSelectionEnabled = true;
                            m_profileChart.ChartAreas[0].CursorY.IsUserEnabled = true;
                            m_profileChart.ChartAreas[0].CursorY.IsUserSelectionEnabled = true;
                        }
                    }
                }
            });
        }

        /// <summary>
        /// After painting the chart delegate control to MeasureTool class
        /// </summary>
        private void ProfileChartPostPaint(object sender, ChartPaintEventArgs e)
        {
            // Measurements are drawn in the post-paint of the chart area, so they appear on top of
            // the plotted series.
            if (e.ChartElement is ChartArea)
            {
                BrowserUI.RunUI(m_drawMeasurement.DrawMeasurements, e);
            }
        }

        /// <summary>
        /// When the annotations have changed, reload the profile
        /// </summary>
        public void OnAnnotatoinChanged(Object sender, ObjectEventArgs args)
        {
            // Removing an annotation does not reload the profile; any other change does.
            if (args.Change != ObjectChangeType.Removed)
                BrowserUI.RunUI(OnReloadProfile, this, EventArgs.Empty);
        }

        /// <summary>
        /// on each axis view change, the cursor interval is calculated and new y-labels are written
        /// </summary>
        private void OnAxisViewChanging(object sender, ViewEventArgs e)
        {
            BrowserUI.RunUI((Action)(() =>
            {   
                //setting the interval of the cursor according to yAxis scaling
                if (((m_profileChart.ChartAreas[0].AxisY.ScaleView.ViewMaximum - m_profileChart.ChartAreas[0].AxisY.ScaleView.ViewMinimum) * 100000) < (m_profileChart.ChartAreas[0].AxisY.Maximum - m_profileChart.ChartAreas[0].AxisY.Minimum))
                {
                    m_profileChart.ChartAreas[0].CursorY.Interval = (m_profileChart.ChartAreas[0].AxisY.Maximum - m_profileChart.ChartAreas[0].AxisY.Minimum) / 1000000;
                }
                else
                {
                    m_profileChart.ChartAreas[0].CursorY.Interval = (m_profileChart.ChartAreas[0].AxisY.ScaleView.ViewMaximum - m_profileChart.ChartAreas[0].AxisY.ScaleView.ViewMinimum) / 100;
                }

                CalculateAxisLabels();
            }));
        }

        /// <summary>
        /// Shared reload path for the handlers in this window; SetProfile(true) is called through
        /// BrowserUI.RunUI.
        /// </summary>
        private void OnReloadProfile(Object sender, EventArgs args)
        {
            BrowserUI.RunUI((Action)(() =>
            {
                SetProfile(true);
            }));
        }


        private void OnSelectionChanged(Object sender, EventArgs args)
        {
            // Refreshes the channel icons and the selector, then reloads the profile for the new
            // channel choice.
            m_iconProvider.FireItemsChanged();
            m_channelSelector.Refresh();
            if (this != null) OnReloadProfile(this, EventArgs.Empty);
            // measure tool sanity
            m_addButton.Enabled = false;

            MeasureTool.m_DistanceMeasureToolClicks = 0;
            MeasureTool.m_IntensityDistanceMeasureToolClicks = 0;
            MeasureTool.m_currentMeasurement.Label = false;
            MeasureTool.m_currentMeasurement.Rect1 = false;
            MeasureTool.m_currentMeasurement.Rect2 = false;
            MeasureTool.m_nextMeasurement.Rect1 = false;
            MeasureTool.m_nextMeasurement.Rect2 = false;
            MeasureTool.m_nextMeasurement.Label = false;
        }

        private void OnProfileWindowClosed(object sender, FormClosedEventArgs e)
        {
            BrowserUI.RunUI((Action)(() =>
            {
                // Disconnect the events from the window
                DisConnectEvents(m_ViewerContext);

                // Dispose the instance
                m_instance = null;
            }));
        }

        private void OnSampleComboBoxValueChanged(object sender, EventArgs e)
        {
            // Avoid reentrace through event while sortying of combobox
            if (m_ignoreSelectedIndexChanged) return;

            CultureInfo ic = CultureInfo.InvariantCulture;

            string sampleComboBoxText = m_sampleComboBox.Text;
            long result;
            // A value that does not parse as a whole number is not committed.
            if (!long.TryParse(sampleComboBoxText, NumberStyles.AllowDecimalPoint, ic, out result)) return;

            // Nothing happens if no window is open or the parsed value already equals the current
            // rate.
            if (m_instance != null && result != m_SamplingRate)
            {
                // Reordering and reselecting the item would raise this handler again; with the
                // flag set, that nested call returns at once.
                m_ignoreSelectedIndexChanged = true;
                // Find item in list and move to top
                m_sampleComboBox.Items.Remove(sampleComboBoxText);
                m_sampleComboBox.Items.Insert(0, sampleComboBoxText);
                m_sampleComboBox.SelectedItem = sampleComboBoxText;
                m_ignoreSelectedIndexChanged = false;

                // Find item in shown sample rates list and move to top
                m_addedSampleRateEntries.Remove(result);
                m_addedSampleRateEntries.Insert(0, result);

                // Update sample rate variable to commit new value
                m_SamplingRate = result;

                // Notify that new sample rate has been selected, to reload the profile
                ResetSamplingRate();
            }
        }

        /// <summary>
        /// Handles Enter, which validates the typed rate, adds it and commits it, and Delete, which
        /// removes the displayed rate from the list.
        /// </summary>
        private void OnSampleComboBoxValueAdded(object sender, KeyEventArgs e)
        {
            CultureInfo ic = CultureInfo.InvariantCulture;

            // Store currently selected item
            object selectedItem = m_sampleComboBox.SelectedItem;

            switch (e.KeyValue)
            {
                case 13: // 'Enter' key
                    string sampleComboBoxText = m_sampleComboBox.Text;

                    // try parsing, if fails selected value shall be left unchanged
                    float result;
                    // Acts only on text that parses as a number while a window is open; a value
                    // equal to the current rate leaves everything unchanged.
                    if ((float.TryParse(sampleComboBoxText, NumberStyles.AllowDecimalPoint, ic, out result)) && (m_instance != null))
                    {
                        if (result != m_SamplingRate)
                        {
                            // Accepted values run from 2 up to m_MaxSamples inclusive; larger
                            // values are clamped to m_MaxSamples, and anything at 1 or below
                            // restores the earlier selection.
                            if ((result <= m_MaxSamples) && (result > 1))
                            {
                                bool alreadyContained = false;
                                // Duplicates are found by exact string comparison with the item
                                // texts.
                                foreach (var x in m_sampleComboBox.Items)
                                {
                                    if ((string)x == sampleComboBoxText) alreadyContained = true;
                                }

                                if (!alreadyContained)
                                {
                                    // remove last sample rate entry if full
                                    if (m_sampleComboBox.Items.Count == m_MaxSampleRateEntries)
                                    {
                                        m_sampleComboBox.Items.RemoveAt(m_MaxSampleRateEntries - 1);
                                        m_addedSampleRateEntries.RemoveAt(m_MaxSampleRateEntries - 1);
                                    }
                                    // Add new user-value to list and select it
                                    m_addedSampleRateEntries.Insert(0, (long)result);
                                    m_sampleComboBox.Items.Insert(0, sampleComboBoxText);
                                    m_sampleComboBox.SelectedItem = sampleComboBoxText;
                                }

                                // Commits the combo text through the value-changed handler, which
                                // moves the entry to the front, updates m_SamplingRate and resets
                                // the sampling.
                                OnSampleComboBoxValueChanged(this, EventArgs.Empty);

                                // Marking the key handled and suppressing it keeps the Enter press
                                // from reaching the control itself.
                                e.Handled = true;
                                e.SuppressKeyPress = true;

                            }
                            else if (result > m_MaxSamples)
                            {
                                // The clamped value replaces the typed text. If m_MaxSamples were
                                // 10000, typing 20000 would give the entry "10000", which is
                                // selected when already listed and inserted at the front
                                // otherwise.
                                result = (float)m_MaxSamples;
                                sampleComboBoxText = m_MaxSamples.ToString();
                                bool alreadyContained = false;
                                string current = string.Empty;
                                foreach (var x in m_sampleComboBox.Items)
                                {
                                    if ((string)x == sampleComboBoxText)
                                    {
                                        alreadyContained = true;
                                        current = sampleComboBoxText;
                                    }
                                }

                                if (alreadyContained)
                                {
                                    m_sampleComboBox.SelectedItem = current;
                                }

                                if (!alreadyContained)
                                {
                                    // remove last sample rate entry if full
                                    if (m_sampleComboBox.Items.Count == m_MaxSampleRateEntries)
                                    {
                                        m_sampleComboBox.Items.RemoveAt(m_MaxSampleRateEntries - 1);
                                        m_addedSampleRateEntries.RemoveAt(m_MaxSampleRateEntries - 1);
                                    }
                                    // Add new user-value to list and select it
                                    m_addedSampleRateEntries.Insert(0, (long)result);
                                    m_sampleComboBox.Items.Insert(0, sampleComboBoxText);
                                    m_sampleComboBox.SelectedItem = sampleComboBoxText;
                                }

                                OnSampleComboBoxValueChanged(this, EventArgs.Empty);
                            }
                            else // result < 2
                            {
                                m_sampleComboBox.SelectedItem = selectedItem;
                            }
                        }
                    }
                    else // not parsed
                    {
                        // Show last showed value
                        m_sampleComboBox.SelectedItem = selectedItem;
                    }

                    break;
                case 46: // 'Delete' key
                    // Delete removes an entry only when the shown text is exactly the selected
                    // item, so pressing Delete while the text differs from the selection is left
                    // to the control.
                    if (m_sampleComboBox.Text == (string)m_sampleComboBox.SelectedItem)
                    {
                        string currentlyDisplayed = m_sampleComboBox.Text;
                        // The parsed number is used only to find the matching entry in
                        // m_addedSampleRateEntries; if parsing fails, it is 0.
                        float.TryParse(currentlyDisplayed, NumberStyles.AllowDecimalPoint, ic, out float toolTipValueAsF);
                        // Position of the selected item, found by reference, so that the entry
                        // before it can be chosen after the removal.
                        int selInx = -1;
                        for (int i = 0; i < m_sampleComboBox.Items.Count; i++)
                        {
                            if (m_sampleComboBox.SelectedItem == m_sampleComboBox.Items[i]) selInx = i;
                        }
                        // Remove currently selected item
                        m_sampleComboBox.Items.Remove(currentlyDisplayed);
                        if (m_addedSampleRateEntries.Contains((long)toolTipValueAsF))
                            m_addedSampleRateEntries.RemoveAt(m_addedSampleRateEntries.IndexOf((long)toolTipValueAsF));
                        // Select the previous item
                        if (selInx > 0)
                        {
                            // After the removal, selInx - 1 still points at the entry that came
                            // before the deleted one; deleting the first entry selects the new
                            // first entry instead. The sampling rate is parsed from the chosen
                            // text.
                            m_sampleComboBox.SelectedItem = m_sampleComboBox.Items[selInx - 1];
                            m_sampleComboBox.Text = (string)m_sampleComboBox.Items[selInx - 1];
                            long.TryParse((string)m_sampleComboBox.Items[selInx - 1], NumberStyles.AllowDecimalPoint, ic, out m_SamplingRate);
                        }
                        else if (m_sampleComboBox.Items.Count > 0)
                        {
                            m_sampleComboBox.SelectedItem = m_sampleComboBox.Items[0];
                            m_sampleComboBox.Text = (string)m_sampleComboBox.Items[0];
                            long.TryParse((string)m_sampleComboBox.Items[0], NumberStyles.AllowDecimalPoint, ic, out m_SamplingRate);
                        }
                        else
                        {
                            // Deleting the last remaining entry puts back the default of 1000, so
                            // the list is never left empty.
                            m_addedSampleRateEntries.Add(1000);
                            m_sampleComboBox.Items.Add("1000");
                            m_sampleComboBox.SelectedItem = m_sampleComboBox.Items[0];
                            m_sampleComboBox.Text = "1000";
                            m_SamplingRate = 1000;
                        }
                        e.Handled = true;
                        e.SuppressKeyPress = true;
                    }
                    break;
            }
        }

        private void OnSampleComboBoxFocusLost(object sender, EventArgs e)
        {
            // Leaving the combo box is handled like pressing Enter, so a typed value is validated
            // and committed the same way.
            KeyEventArgs ea = new KeyEventArgs(Keys.Enter);
            OnSampleComboBoxValueAdded(sender, ea);
            return;
        }

        private void OnForceFocusChange(object sender, EventArgs e)
        {
            if(m_sampleComboBox.ContainsFocus)
            {
                // Moving focus to the label first ends the editing, and the Enter handling then
                // runs on the text.
                m_sampleRateLabel.Focus();
                OnSampleComboBoxFocusLost(this, EventArgs.Empty);
            }
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            // Subscribed once the form is shown and removed in OnFormClosed. Passing a new
            // delegate instance to -= still unsubscribes, because delegates compare equal by
            // target and method.
            BrowserUI.ViewerManager.ViewerContextActivated += new calnera.browser.ViewerContextEvent(OnViewerContextActivated);
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            base.OnFormClosed(e);
            BrowserUI.ViewerManager.ViewerContextActivated -= new calnera.browser.ViewerContextEvent(OnViewerContextActivated);
        }

        private void OnViewerContextActivated(calnera.browser.ViewerContext viewerContext)
        {
            BrowserUI.RunUI((Action)(() =>
            {
                // A null context or the context already attached is ignored. Otherwise events move
                // to the new context and the view model and selection are replaced before the
                // profile reloads.
                if (viewerContext != null && viewerContext != m_ViewerContext)
                {
                    DisConnectEvents(m_ViewerContext);
                    m_ViewerContext = viewerContext;
                    m_ViewModel = viewerContext.getViewModel();
                    m_ViewSelection = m_ViewModel.getViewSelection();
                    ConnectEvents(viewerContext);
                    OnReloadProfile(this, EventArgs.Empty);

                    StackViewModel stackViewModel = viewerContext.getStackViewModel();
                    // The channel selector is rebuilt for the new document's scope and visible
                    // channels, with the same settings as in the constructor.
                    m_iconProvider = new ChannelIconProvider(m_ViewModel.getDocument(), stackViewModel.getScope());
                    m_iconProvider.ShowAllChannelsItem = true;
                    m_iconProvider.EnableContextMenu = false;
                    m_iconProvider.ShowOnlyVisibleChannels = true;
                    m_iconProvider.VisibleChannels = stackViewModel.getVisibleChannels().Select(x => (int)x).AsEnumerable();
                    m_iconProvider.SelectionChanged += new EventHandler(OnSelectionChanged);
                    m_iconProvider.SelectedIndices = Enumerable.Repeat(0, 1);
                    m_channelSelector.ItemProvider = m_iconProvider;

                }
            }));
        }
        #endregion

        #region for return to base settings
        /// <summary> 
        /// Recolors the plots of the visible channels according to the current color settings
        /// </summary>
        private void OnColorSettingChanged(object sender, ColorSettingsEventArgs e)
        {
            BrowserUI.RunUI((Action)(() =>
            {
                // Series are laid out channel by channel, with one series per geometry inside each
                // channel, so the index is chInx * numGeometries + gmInx; channel 2 with 3
                // geometries and geometry 1 uses series 7.
                int numGeometries = this.m_CurrentlyDisplayedGeometry.Count;
                for (int chInx = 0; chInx < e.Image.Bounds.SizeC; chInx++)
                {
                    // To prevent changes on unselected plots
                    if (m_iconProvider.VisibleChannels.Contains(chInx))
                    {
                        // get gradient
                        ColorGradient cDef = e.Image.GetChannelSettings(chInx).Gradient;
                        Color color;

                        // The gradient's value at 1 serves as the channel's main color.
                        System.Drawing.Color mainColor = cDef.GetRgbValue(1);

                        for (int gmInx = 0; gmInx < numGeometries; gmInx++)
                        {
                            // With several geometries, each color is half the main color plus a
                            // white share that falls as the index rises. For 2 geometries and R =
                            // 200, geometry 0 gets 100 + 127.5, which the byte cast truncates to
                            // 227, and geometry 1 gets 100 + 63.75, giving 163.
                            if (numGeometries > 1)
                            {
                                //*Mix
                                color = System.Drawing.Color.FromArgb(255,
                                              (byte)(0.5 * mainColor.R + (0.5 * ((float)(
                                              numGeometries - gmInx) / (float)numGeometries) * 255.0)),
                                              (byte)(0.5 * mainColor.G + (0.5 * ((float)(
                                              numGeometries - gmInx) / (float)numGeometries) * 255.0)),
                                              (byte)(0.5 * mainColor.B + (0.5 * ((float)(
                                              numGeometries - gmInx) / (float)numGeometries) * 255.0)));
                            }
                            else
                            {
                                //*Same
                                color = mainColor;
                            }

                            // grey if mainColor.R/G/B<25
                            if ((mainColor.R < 25) && (mainColor.G < 25) && (mainColor.B < 25))
                            {
                                // A main color with every component below 25 is replaced by a grey
                                // ramp: 63.75 plus the same white share, which gives 191 for
                                // geometry 0 of 2 and 127 for geometry 1, and 191 for a single
                                // geometry.
                                color = System.Drawing.Color.FromArgb(255,
                                              (byte)(63.75 + (0.5 * ((float)(
                                              numGeometries - gmInx) / (float)numGeometries) * 255.0)),
                                              (byte)(63.75 + (0.5 * ((float)(
                                              numGeometries - gmInx) / (float)numGeometries) * 255.0)),
                                              (byte)(63.75 + (0.5 * ((float)(
                                              numGeometries - gmInx) / (float)numGeometries) * 255.0)));
                            }

                            // grey if mainColor.R/G/B>240
                            if ((mainColor.R > 240) && (mainColor.G > 240) && (mainColor.B > 240))
                            {
                                // A main color with every component above 240 gets the same grey
                                // ramp.
                                color = System.Drawing.Color.FromArgb(255,
                                              (byte)(63.75 + (0.5 * ((float)(
                                              numGeometries - gmInx) / (float)numGeometries) * 255.0)),
                                              (byte)(63.75 + (0.5 * ((float)(
                                              numGeometries - gmInx) / (float)numGeometries) * 255.0)),
                                              (byte)(63.75 + (0.5 * ((float)(
                                              numGeometries - gmInx) / (float)numGeometries) * 255.0)));
                            }

                            // set color for the defined profiles
                            if  ( (numGeometries > 0) && (m_profileChart.Series[chInx * numGeometries + gmInx].Points.Count() > 1) &&
                                  (m_profileChart.Series[chInx * numGeometries + gmInx].Points[0].Color != color) )
                            {
                                for (int i = 0; i < m_profileChart.Series[chInx * numGeometries + gmInx].Points.Count; i++)
                                {
                                    m_profileChart.Series[chInx * numGeometries + gmInx].Points[i].Color = color;
                                }
                            }
                        }
                    }
                }
            }));
        }

        // when a structure like an annotation is added, the document structure changes
        private void OnStructureChanged(object sender, DocumentStructureChangedEventArgs e)
        {
            // Any change to the document structure reloads the whole profile.
            OnReloadProfile(this, EventArgs.Empty);
        }
        #endregion

    }
}
