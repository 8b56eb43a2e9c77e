/*
 * Edits the resample settings held in a shared DataTransformationConfigurationProperties object:
 * slot 0 holds the interpolation mode, and slots 1, 2 and 3 hold scale ratios (1.0 meaning 100%)
 * for the x-axis, the y-axis and the planes. Absolute spinners are turned into percentages, and
 * percentage spinners are turned into ratios and written to the properties. A target byte size can
 * also be turned back into a common ratio for the checked axes. Whenever the properties raise
 * OnPropertiesChanged, Refresh rewrites every control. It does so under m_isUpdating so the
 * control events it fires are ignored and nothing is written back.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

using calnera.data.transformation.control.interaction;
using calnera.data.transformation.util;
using calnera.ImageAbstraction;
using calnera.units;

namespace calnera.data.transformation.general
    {
    /// <summary>
    /// This is the user control for the simple resample transformation.
    /// It allows the selection of the interpolation method and a desired
    /// size.
    /// </summary>
    public partial class ResampleTransformationUI : UserControl
    {
        /// <summary>Keep track of updates so that we prevent recursion.</summary>
        private bool m_isUpdating;
        /// <summary>
        /// Set only while updateSize writes ratios, so that any Refresh running during those writes
        /// leaves the size box holding the user's entry.
        /// </summary>
        private bool m_isUpdatingSize;

        /// <summary>
        /// Shared settings store read by Refresh and written through setValue with slot indices 0
        /// to 3; its Range supplies the original extents.
        /// </summary>
        private DataTransformationConfigurationProperties m_properties;

        
        /// <summary>
        /// Constructor.
        /// </summary>
        public ResampleTransformationUI(DataTransformationConfigurationProperties properties)
        {
            // Must run first, because the subscription and Refresh below read and write the
            // designer-created controls.
            InitializeComponent();

            m_properties = properties;
            // From here on, every properties change re-runs Refresh.
            m_properties.OnPropertiesChanged += new EventHandler(handlePropertiesChanged);      
        
            // Filled before Refresh so that assigning SelectedItem there can match an existing
            // item.
            initializeInterpolationComboBox();
            // If no range or properties are available yet, Refresh returns early and the controls
            // keep their designer defaults (100%, 1024 px, 256 planes).
            Refresh();
        }

        /// <summary>
        /// This handler gets invoked when the properties are updated/changed.
        /// </summary>
        private void handlePropertiesChanged(object sender, EventArgs args)
        {
            Refresh();
        }

        #region Ui-handler
        /// <summary>
        /// Pretty prints values when leaving the numeric up downs.
        /// </summary>
        private void numericLeft(object sender, EventArgs e)
        {
            NumericUpDown n = (NumericUpDown)sender;
            // Acts only when the box was left blank, restoring the text from the unchanged Value.
            if (string.IsNullOrWhiteSpace(n.Text))
            {
                if (n.DecimalPlaces == 0)
                {
                    n.Text = string.Format("{0}", n.Value);
                }
                else
                {
                    // Spinners with decimals show two places, so a Value of 100 becomes "100.00".
                    n.Text = string.Format("{0:0.00}", n.Value);
                }
            }
        }

        /// <summary>
        /// Selects the whole text when entering the numeric up down.
        /// </summary>
        private void numericEnter(object sender, EventArgs e)
        {
            NumericUpDown n = (NumericUpDown)sender;
            // Selecting all the text lets typing replace the old number.
            n.Select(0, n.Text.Length);
        }

        /// <summary>
        /// Callback for the interpolation combo box.
        /// </summary>
        private void interpolationChanged(object sender, EventArgs e)
        {
            // Refresh assigns SelectedItem itself; without this guard that assignment would be
            // written straight back to slot 0.
            if (m_isUpdating || !m_properties.PropertiesAvailable)
            {
                return;
            }

            // Items come from InterpolationModeEnumConverter, so the selected object can be cast
            // back to InterpolationMode.
            var item = (calnera.geometry.transformation.InterpolationMode)m_interpolationComboBox.SelectedItem;
            m_properties.setValue<calnera.geometry.transformation.InterpolationMode>(0, item);
        }

        /// <summary>
        /// Callback for the x, y, or plane absolute up downs.
        /// </summary>
        private void absoluteUpdated(object sender, EventArgs e)
        {
            // Percentages are derived from Range extents, so nothing can be computed without a
            // range.
            if (m_isUpdating || m_properties.Range == null || !m_properties.PropertiesAvailable)
            {
                return;
            }

            NumericUpDown n = (NumericUpDown)sender;

            // The x-axis limits serve all three axes; the designer gives every percentage spinner
            // the same Maximum of 1600.
            decimal min = m_xAxisPercentage.Minimum;
            decimal max = m_xAxisPercentage.Maximum;

            if (n == m_xAxisAbsolute)
            {
                // Width 512 and 1024 px give 200%. The Max(1.0, …) keeps an empty extent from
                // dividing by zero, and 20000 px on 512 would give 3906%, clamped to 1600. Setting
                // Value raises percentageUpdated when it changes, which is how an absolute entry
                // reaches the properties.
                double perc = 100.0 * Convert.ToDouble(m_xAxisAbsolute.Value) / Math.Max(1.0, m_properties.Range.Bounds.Width);
                m_xAxisPercentage.Value = Math.Max(min, Math.Min(max, (decimal)perc));
            }
            else if (n == m_yAxisAbsolute)
            {
                double perc = 100.0 * Convert.ToDouble(m_yAxisAbsolute.Value) / Math.Max(1.0, m_properties.Range.Bounds.Height);
                m_yAxisPercentage.Value = Math.Max(min, Math.Min(max, (decimal)perc));
            }
            else if (n == m_planesAbsolute)
            {
                double perc = 100.0 * Convert.ToDouble(m_planesAbsolute.Value) / Math.Max(1.0, m_properties.Range.Planes.Count);
                m_planesPercentage.Value = Math.Max(min, Math.Min(max, (decimal)perc));
            }
        }

        /// <summary>
        /// Callback for the x, y, or plane percentage up downs.
        /// </summary>
        private void percentageUpdated(object sender, EventArgs e)
        {
            if (m_isUpdating || !m_properties.PropertiesAvailable)
            {
                return;
            }

            NumericUpDown n = (NumericUpDown)sender;
            // Converts the percentage into the stored ratio, e.g. 150 becomes 1.5.
            double perc = Convert.ToDouble(n.Value) / 100.0;

            // Axis numbers double as property slots; any sender other than the y or planes spinner
            // is treated as the x-axis.
            int axis = 1;
            if (n == m_yAxisPercentage)
            {
                axis = 2;
            }
            else if (n == m_planesPercentage)
            {
                axis = 3;
            }

            updateValue(axis, perc);
        }

        /// <summary>
        /// Updates the value for the given axis along with the other axes if
        /// the aspect ratio is preserved.
        /// </summary>
        private void updateValue(int axis, double percentage)
        {
            // Linking happens only when the edited axis is itself checked. Then every checked axis
            // receives the same ratio.
            bool lock_ratio = false;
            if (axis == 1)
            {
                lock_ratio = (m_lockXAxisButton.Checked);
            }
            else if (axis == 2)
            {
                lock_ratio = (m_lockYAxisButton.Checked);
            }
            else if (axis == 3)
            {
                lock_ratio = (m_lockPlanesButton.Checked);
            }


            // Example: with x and y checked and planes unchecked, setting x to 50% writes 0.5 to
            // slots 1 and 2 and leaves slot 3 alone; editing planes writes only slot 3.
            if (lock_ratio)
            {
                // Brackets the several writes so the properties treat them as one grouped update;
                // Start and Finished must stay paired.
                m_properties.informComplexUpdateStart();
                if (m_lockXAxisButton.Checked)
                {
                    m_properties.setValue<double>(1, percentage);
                }
                if (m_lockYAxisButton.Checked)
                {
                    m_properties.setValue<double>(2, percentage);
                }
                if (m_lockPlanesButton.Checked)
                {
                    m_properties.setValue<double>(3, percentage);
                }
                m_properties.informComplexUpdateFinished();
            }
            else
            {
                m_properties.setValue<double>(axis, percentage);
            }
        }

        /// <summary>
        /// Callback for the size unit text box.
        /// </summary>
        private void m_sizeUnitTextBox_UnitValuePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (m_isUpdating || m_properties.Range == null || !m_properties.PropertiesAvailable)
            {
                return;
            }

            // Recomputes the ratios of the checked axes from the typed target size.
            updateSize();
        }

        /// <summary>
        /// Callback for the size unit text box.
        /// </summary>
        private void m_sizeUnitTextBox_Leave(object sender, EventArgs e)
        {
            if (m_isUpdating || m_properties.Range == null || !m_properties.PropertiesAvailable)
            {
                return;
            }

            // On leaving, the box is overwritten with the size the rounded absolute values
            // actually produce.
            m_sizeUnitTextBox.UnitValue = new UnitValue(estimateSize(), FileSizeUnit.FileSizeMeasureInfo);
        }

        /// <summary>
        /// Updates the size depending on what `lock ratio` buttons are checked.
        /// </summary>
        private void updateSize()
        {
            int lockCount = 0;
            // Starts from bytes per frame-channel pixel. Each checked axis then multiplies in its
            // original extent, and each unchecked axis its current absolute target. The product is
            // the size at ratio 1 on the checked axes, which scales as ratio^lockCount.
            double bytesNotLocked = (double)m_properties.Range.Frames.Count * (double)m_properties.Range.Channels.Count * m_properties.Range.Image.PixelType.Info().SizeInBytes;

            if (m_lockXAxisButton.Checked)
            {
                bytesNotLocked *= m_properties.Range.Bounds.Width;
                lockCount++;
            }
            else
            {
                bytesNotLocked *= Convert.ToDouble(m_xAxisAbsolute.Value);
            }

            if (m_lockYAxisButton.Checked)
            {
                bytesNotLocked *= m_properties.Range.Bounds.Height;
                lockCount++;
            }
            else
            {
                bytesNotLocked *= Convert.ToDouble(m_yAxisAbsolute.Value);
            }

            if (m_lockPlanesButton.Checked)
            {
                bytesNotLocked *= m_properties.Range.Planes.Count;
                lockCount++;
            }
            else
            {
                bytesNotLocked *= Convert.ToDouble(m_planesAbsolute.Value);
            }

            // With no axis checked there is no ratio to solve for. The box is reset to the
            // estimate under m_isUpdating so its own change event is ignored.
            if (lockCount == 0)
            {
                m_isUpdating = true;
                m_sizeUnitTextBox.UnitValue = new UnitValue(estimateSize(), FileSizeUnit.FileSizeMeasureInfo);
                m_isUpdating = false;

                return;
            }

            // Example: 1 frame, 1 channel, 2 bytes, 512×512 checked, 10 unchecked planes gives
            // 5,242,880; a target of 20,971,520 gives 4. With lockCount 2 the root is 2, i.e.
            // 200%.
            double ratiosRaw = m_sizeUnitTextBox.UnitValue.NumericBaseValue / bytesNotLocked;
            ratiosRaw = Math.Pow(ratiosRaw, 1.0 / lockCount);

            // Clamps the ratio to the percentage spinner range expressed as a ratio, 0 to 16.
            ratiosRaw = Math.Max(Convert.ToDouble(m_xAxisPercentage.Minimum) / 100.0, Math.Min(Convert.ToDouble(m_xAxisPercentage.Maximum) / 100.0, ratiosRaw));
            // Keeps Refresh from replacing the size the user typed while the ratios are written.
            m_isUpdatingSize = true;
            m_properties.informComplexUpdateStart();
            if (m_lockXAxisButton.Checked)
            {
                m_properties.setValue<double>(1, ratiosRaw);
            }
            if (m_lockYAxisButton.Checked)
            {
                m_properties.setValue<double>(2, ratiosRaw);
            }
            if (m_lockPlanesButton.Checked)
            {
                m_properties.setValue<double>(3, ratiosRaw);
            }                    
            m_properties.informComplexUpdateFinished();
            m_isUpdatingSize = false;
        }

        /// <summary>
        /// Callback for the reset buttons.
        /// </summary>
        private void resetClicked(object sender, EventArgs e)
        {
            // Ignored while Refresh is running or before properties exist.
            if (m_isUpdating || !m_properties.PropertiesAvailable)
            {
                return;
            }

            int axis = 1;
            if (sender == m_resetYAxisButton)
            {
                axis = 2;
            }
            else if (sender == m_resetPlanesButton)
            {
                axis = 3;
            }

            // Routed through updateValue, so resetting a checked axis resets every checked axis to
            // 100%.
            updateValue(axis, 1.0);
        }

        /// <summary>
        /// Fills the interpolation combo box with the interpolators from the
        /// converter.
        /// </summary>
        private void initializeInterpolationComboBox()
        {
            // Guards the combo's change handler while items are added.
            m_isUpdating = true;
            calnera.geometry.transformation.InterpolationModeEnumConverter c = new calnera.geometry.transformation.InterpolationModeEnumConverter();
            foreach (var s in c.GetStandardValues())
            {
                m_interpolationComboBox.Items.Add(s);
            }
            m_isUpdating = false;
        }
        #endregion Ui-handler
        
        #region Override methods
        /// <summary>
        /// Updates all control to reflect the current underlying state.
        /// </summary>
        public override void Refresh()
        {
            base.Refresh();

            // Without a range no extents exist for the absolute values, so the controls are left
            // as they are.
            if (!m_properties.RangeAvailable || !m_properties.PropertiesAvailable)
            {
                return;
            }

            m_isUpdating = true;

            // get interpolator from properties
            m_interpolationComboBox.SelectedItem = 
                m_properties.getValue<calnera.geometry.transformation.InterpolationMode>(0);

            // min and max are in percent; minR and maxR are the same limits as ratios.
            double min = (double)m_xAxisPercentage.Minimum;
            double max = (double)m_xAxisPercentage.Maximum;
            double minR = min / 100.0;
            double maxR = max / 100.0;

            // Maxima are set before the values so that the values assigned below fit, e.g. width
            // 500 × 16 gives 8000.
            m_xAxisAbsolute.Maximum = (decimal)Math.Ceiling(m_properties.Range.Bounds.Width * maxR);
            m_yAxisAbsolute.Maximum = (decimal)Math.Ceiling(m_properties.Range.Bounds.Height * maxR);
            m_planesAbsolute.Maximum = (decimal)Math.Ceiling(m_properties.Range.Planes.Count * maxR);

            // Stored ratios are clamped into the spinner range before display.
            double setting_xAxis = Math.Max(minR, Math.Min(maxR, m_properties.getValue<double>(1)));
            double setting_yAxis = Math.Max(minR, Math.Min(maxR, m_properties.getValue<double>(2)));
            double setting_planes = Math.Max(minR, Math.Min(maxR, m_properties.getValue<double>(3)));

            // Rounded to whole pixels and raised to at least 1, matching Minimum 1. Math.Round
            // rounds halves to even, so 0.5 × 333 = 166.5 gives 166.
            m_xAxisAbsolute.Value = (decimal)Math.Max(1.0, Math.Round(setting_xAxis * m_properties.Range.Bounds.Width));
            m_xAxisPercentage.Value = (decimal)Math.Max(min, setting_xAxis * 100.0);

            m_yAxisAbsolute.Value = (decimal)Math.Max(1.0, Math.Round(setting_yAxis * m_properties.Range.Bounds.Height));
            m_yAxisPercentage.Value = (decimal)Math.Max(min, setting_yAxis * 100.0);

            m_planesAbsolute.Value = (decimal)Math.Max(1.0, Math.Round(setting_planes * m_properties.Range.Planes.Count));
            m_planesPercentage.Value = (decimal)Math.Max(min, setting_planes * 100.0);

            // set up target size
            if (!m_isUpdatingSize)
            {
                // Skipped during updateSize so the typed target is not replaced mid-edit.
                m_sizeUnitTextBox.UnitValue = new UnitValue(estimateSize(), FileSizeUnit.FileSizeMeasureInfo);
            }

            m_isUpdating = false;
        }
        #endregion Override methods

        /// <summary>
        /// Estimates the size in bytes of the resulting image based on the
        /// given target size and the current range.
        /// </summary>
        protected double estimateSize()
        {
            // Multiplies the absolute x, y and plane targets by frames, channels and bytes per
            // pixel; 1024 × 1024 × 256 × 1 × 1 × 2 gives 536,870,912 bytes.
            return (double)m_xAxisAbsolute.Value * (double)m_yAxisAbsolute.Value * (double)m_planesAbsolute.Value *
                   m_properties.Range.Frames.Count * m_properties.Range.Channels.Count * m_properties.Range.Image.PixelType.Info().SizeInBytes;
        }
    }
}
