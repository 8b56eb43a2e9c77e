/*
 * Builds and keeps in sync a WinForms panel for a colour-transfer transformation: an output pixel
 * type selector, one output intensity slider, and one dual slider per selected input channel. Each
 * change in the UI is written into the shared DataTransformationConfigurationProperties by numeric
 * id: 0 is the pixel type, 1 and 2 are the output range, and from 3 on there are two ids per
 * channel slider. Refresh runs the other way, from the properties back into the controls, with
 * m_isUpdating set so the change handlers do not write those values back. A property or
 * channel-range change rebuilds the channel sliders only when their count differs, then calls
 * Refresh to relabel them and set their limits.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using calnera.browser;
using calnera.browser.filter;
using calnera.ImageAbstraction;
using calnera.data.transformation.control.interaction;

using BrowserControls;


namespace calnera.data.transformation.general
{
    public class ColorTransferTransformationUI : UserControl
    {
        /// <summary>
        /// Set only while Refresh pushes property values into the controls, so the change handlers
        /// ignore the events this causes.
        /// </summary>
        private bool m_isUpdating;

        /// <summary>
        /// False until the output slider's limits match the current pixel type; pixelTypeChanged
        /// clears it and Refresh rebuilds the slider when it is false.
        /// </summary>
        private bool m_normalizationUptodate;

        private DataTransformationConfigurationProperties m_properties;

        private ChannelSubRangeSelectionControl m_channelSubRangeSelectionControl;

        /// <summary>
        /// One slider per channel of the selected sub-range, in sub-range order; the array index
        /// fixes which property pair the slider edits.
        /// </summary>
        private DualSliderTextBoxControl[] m_channelControls;

        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

        private Label label1;
        private SafeComboBox m_pixelTypeComboBox;
        private Panel m_channelControlsPanel;
        private ToolTip toolTip;
        private DualSliderTextBoxControl m_normalizeSliderControl;
        private Panel panel1;
        private Label label2;

        /// <summary>
        /// Yields the slider's position in m_channelControls, which sliderChanged turns into
        /// property ids.
        /// </summary>
        public int getChannelOffset(DualSliderTextBoxControl control)
        {
            return Array.IndexOf(m_channelControls, control);
        }
        /// <summary>
        /// Shared label width; the sub-range selector gets 19 less, so 120 becomes 101.
        /// </summary>
        private int labelWidth = 120;
        public ColorTransferTransformationUI(DataTransformationConfigurationProperties properties)
        {
            InitializeComponent();

            // Must run before the selector's event is hooked below, because it creates the
            // selector.
            InitializeAdditionalComponents();

            m_properties = properties;
            m_properties.OnPropertiesChanged += handlePropertiesChanged;

            m_channelSubRangeSelectionControl.ChannelRangeChanged += handleChannelRangeChanged;
            // A null Range leaves the selector with no available channels.
            m_channelSubRangeSelectionControl.AvailableRange = m_properties.Range == null ? null : m_properties.Range.Channels;

            // Items are added before SelectedIndexChanged is hooked, so filling the list causes no
            // property writes.
            initializePixelTypeComboBox();

            initializeChannelControls();
            Refresh();
        }

        private void InitializeAdditionalComponents()
        {
            m_channelSubRangeSelectionControl = new ChannelSubRangeSelectionControl();
            m_channelSubRangeSelectionControl.AutoSize = true;
            m_channelSubRangeSelectionControl.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            m_channelSubRangeSelectionControl.Dock = DockStyle.Top;
            m_channelSubRangeSelectionControl.LabelWidth = labelWidth - 19;
            m_channelSubRangeSelectionControl.TabIndex = 0;
        }

        /// <summary>
        /// The selector's channel list follows the properties' range, then the channel sliders are
        /// checked and refreshed as after a range change.
        /// </summary>
        void handlePropertiesChanged(object sender, EventArgs args)
        {
            m_channelSubRangeSelectionControl.AvailableRange = m_properties.Range == null ? null : m_properties.Range.Channels;
            handleChannelRangeChanged(sender, EventArgs.Empty);
        }

        /// <summary>
        /// Sliders are rebuilt only when their count no longer matches the sub-range; same-size
        /// changes only relabel and re-limit them in Refresh.
        /// </summary>
        void handleChannelRangeChanged(object sender, EventArgs args)
        {
            int cntControls = m_channelControls == null ? 0 : m_channelControls.Length;
            int cntRange = m_channelSubRangeSelectionControl.SubRangeCount;
            if (cntControls != cntRange)
            {
                initializeChannelControls();
            }
            Refresh();
        }

        /// <summary>
        /// Writes the chosen pixel type to property 0 and marks the output slider stale, so the
        /// next Refresh gives it limits for the new type.
        /// </summary>
        void pixelTypeChanged(object sender, EventArgs e)
        {
            if (m_isUpdating || !m_properties.PropertiesAvailable)
            {
                return;
            }

            if(m_pixelTypeComboBox.SelectedItem == null) return;
            m_normalizationUptodate = false;

            PixelTypeWrapper wrapper = (PixelTypeWrapper)m_pixelTypeComboBox.SelectedItem;
            m_properties.setValue(0, wrapper);
        }

        /// <summary>
        /// e.Left and e.Right tell which thumb moved; only those values go to properties 1 and 2.
        /// </summary>
        void normalizationChanged(object sender, RangeEventArgs e)
        {
            if (m_isUpdating || !m_properties.PropertiesAvailable)
            {
                return;
            }

            // The one or two writes are bracketed as one complex update on the properties object.
            m_properties.informComplexUpdateStart();

            if (e.Left)
            {
                m_properties.setValue(1, m_normalizeSliderControl.LeftValue);
            }
            if (e.Right)
            {
                m_properties.setValue(2, m_normalizeSliderControl.RightValue);
            }

            m_properties.informComplexUpdateFinished();
        }

        /// <summary>
        /// Each channel slider owns two ids: left at 3 + 2 * offset, right one above it; the slider
        /// at offset 2 uses ids 7 and 8.
        /// </summary>
        void sliderChanged(object sender, RangeEventArgs e)
        {
            if (m_isUpdating || !m_properties.PropertiesAvailable)
            {
                return;
            }

            DualSliderTextBoxControl control = (DualSliderTextBoxControl)sender;
            int offset = getChannelOffset(control);

            int propId = 3 + 2 * offset;

            m_properties.informComplexUpdateStart();
            if (e.Left)
            {
                m_properties.setValue(propId, control.LeftValue);
            }
            if (e.Right)
            {
                m_properties.setValue(propId + 1, control.RightValue);
            }
            m_properties.informComplexUpdateFinished();
        }

        private void initializePixelTypeComboBox()
        {
            PixelTypeWrapperEnumConverter converter = new PixelTypeWrapperEnumConverter();
            foreach (object value in converter.GetStandardValues())
            {
                m_pixelTypeComboBox.Items.Add(value);
            }
            m_pixelTypeComboBox.SelectedIndexChanged += pixelTypeChanged;
        }

        /// <summary>
        /// The limits come from the pixel type in property 0, while the thumb positions come from
        /// properties 1 and 2.
        /// </summary>
        public void initializeNormalizationControl()
        {
            double minimum = 0;
            double maximum = 0;
            double left = 0;
            double right = 0;
            double min = 0;
            double max = 0;

            bool isFloat = false;

            PixelTypeWrapper pixelTypeWrapper = m_properties.getValue<PixelTypeWrapper>(0);
            // minimum/maximum bound the slider and min/max are the default thumb values; a type
            // not listed leaves all four at 0.
            switch (pixelTypeWrapper)
            {
                case PixelTypeWrapper.UInt8: max = maximum = 255; break;
                // For UInt10, UInt12 and UInt14 the slider spans 0 to 65535 while the default
                // right value is lower: 1024, 4096 and 0x4000.
                case PixelTypeWrapper.UInt10: max = 1024; maximum = 65535; break;
                case PixelTypeWrapper.UInt12: max = 4096; maximum = 65535; break;
                case PixelTypeWrapper.UInt14: max = 0x4000; maximum = 65535; break;
                case PixelTypeWrapper.UInt16: max = maximum = 65535; break;
                // isFloat is set for UInt32 and Float32 only; the other types get integer slider
                // steps.
                case PixelTypeWrapper.UInt32: max = maximum = 4294967295.0; isFloat = true; break;
                case PixelTypeWrapper.Float32: min = minimum = 0; max = maximum = 1; isFloat = true; break;
            }

            left = m_properties.getValue<double>(1);
            right = m_properties.getValue<double>(2);

            m_normalizeSliderControl.setRange(minimum,maximum,left,right,isFloat);
            m_normalizeSliderControl.DefaultLeftValue = min;
            m_normalizeSliderControl.DefaultRightValue = max;
            // Stops Refresh from rebuilding this slider until the pixel type changes again.
            m_normalizationUptodate = true;
        }

        /// <summary>
        /// Reuses the first min(old, new) sliders and disposes of the rest, so existing sliders
        /// keep their state when the sub-range only grows or shrinks.
        /// </summary>
        public void initializeChannelControls()
        {
            int cntRange = m_channelSubRangeSelectionControl.SubRangeCount;

            DualSliderTextBoxControl[] newControls = new DualSliderTextBoxControl[cntRange];

            // Only update existing controls ...
            int cntUpdatable = 0;
            if (m_channelControls != null)
            {
                cntUpdatable = Math.Min(m_channelControls.Length, cntRange);

                for (int i = 0; i < cntUpdatable; i++)
                {
                    newControls[i] = m_channelControls[i];
                }

                // Sliders past the new count are disposed of; when the count grows this loop does
                // nothing.
                for (int i = cntUpdatable; i < m_channelControls.Length; i++)
                {
                    m_channelControls[i].Dispose();
                }
            }
            // ... and create new ones, if necessary
            for (int i = cntUpdatable; i < cntRange; i++)
            {
                // Only slots past the reused ones get a new slider, here from cntUpdatable up to
                // cntRange.
                newControls[i] = new DualSliderTextBoxControl();
                newControls[i].TabIndex = i;
                newControls[i].LabelWidth = labelWidth;
                newControls[i].Dock = DockStyle.Top;
                newControls[i].SliderToolTip = "This control allows you to define the lower and upper value for normalizing the data.";
            }

            // The panel is emptied and refilled so it holds just the current sliders and the
            // selector.
            m_channelControlsPanel.Controls.Clear();
            // WinForms docks the last-added control first; adding sliders in reverse and the
            // selector last puts the selector at the top and channel 0 just below it.
            for (int i = cntRange - 1; i >= 0; i--)
            {
                // Removing before adding keeps a reused slider from getting the handler twice.
                newControls[i].RangeChanged -= sliderChanged;
                newControls[i].RangeChanged += sliderChanged;
                m_channelControlsPanel.Controls.Add(newControls[i]);
            }
            m_channelControlsPanel.Controls.Add(m_channelSubRangeSelectionControl);

            // The new array replaces the old only after the panel is filled.
            m_channelControls = newControls;
        }



        /// <summary>
        /// Pushes property values into the controls; it does nothing until a range with an image,
        /// properties and the channel sliders all exist.
        /// </summary>
        public override void Refresh()
        {
            base.Refresh();
            if (!m_properties.RangeAvailable || m_properties.Range.Image == null || !m_properties.PropertiesAvailable || m_channelControls == null)
            {
                return;
            }

            // Set before any control value changes and cleared at the end, so the handlers skip
            // the events these assignments cause.
            m_isUpdating = true;

            m_pixelTypeComboBox.SelectedItem = m_properties.getValue<PixelTypeWrapper>(0);
            if (!m_normalizationUptodate)
            {
                initializeNormalizationControl();
            }
            // Thumb positions are set after the slider's limits may have been rebuilt for a new
            // pixel type.
            m_normalizeSliderControl.LeftValue = m_properties.getValue<double>(1);
            m_normalizeSliderControl.RightValue = m_properties.getValue<double>(2);

            // default values for selected input channels based on pixel type
            double minimum = 0;
            double maximum = 255;
            bool isDouble = false;
            // Channel slider limits depend on the input image's component type, not on the chosen
            // output type; UInt8 and other types keep 0 to 255.
            PixelType componentType = m_properties.Range.Image.PixelType.Info().ComponentType;
            switch (componentType)
            {
            case PixelType.UInt16:
                maximum = 65535;
                isDouble = false;
                break;
            case PixelType.UInt32:
                maximum = 4294967295.0;
                isDouble = true;
                break;
            case PixelType.Float32:
                minimum = Double.PositiveInfinity;
                maximum = Double.NegativeInfinity;
                isDouble = true;
                // For Float32 the limits are the lowest RangeMin and highest RangeMax over all
                // available channels, not only the selected ones.
                foreach (int ch in m_channelSubRangeSelectionControl.AvailableRange)
                {
                    minimum = Math.Min(minimum, m_properties.Range.Image.GetChannelSettings(ch).RangeMin);
                    maximum = Math.Max(maximum, m_properties.Range.Image.GetChannelSettings(ch).RangeMax);
                }
                break;
            default:break; // UInt8, ...
            }

            int idx = 0;
            // Sub-range channels and m_channelControls are walked in step; idx is both the slider
            // index and the property pair index.
            foreach (int ch in m_channelSubRangeSelectionControl.SubRange)
            {
                DualSliderTextBoxControl control = m_channelControls[idx];

                string label = m_properties.Range.Image.GetChannelSettings(ch).Name;
                if (String.IsNullOrWhiteSpace(label))
                {
                    // A channel with a blank name is shown by its 1-based number, so channel 0
                    // reads "Channel #1".
                    label = String.Format("Channel #{0}", ch + 1);
                }
                control.Label = label;

                double left = minimum;
                double right = maximum;
                double defMin = minimum;
                double defMax = maximum;
                int propId = 3 + 2 * idx;
                left = m_properties.getValue<double>(propId);
                right = m_properties.getValue<double>(propId + 1);
                defMin = m_properties.Range.Image.GetChannelSettings(ch).RangeMin;
                defMax = m_properties.Range.Image.GetChannelSettings(ch).RangeMax;
                // Left and right come from properties 3 + 2 * idx and the next id; the channel's
                // own RangeMin and RangeMax become the default thumb values.
                control.setRange(minimum, maximum, left, right, isDouble);
                control.DefaultLeftValue = defMin;
                control.DefaultRightValue = defMax;

                idx++;
            }

            m_isUpdating = false;
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // components holds the designer-made ToolTip; it is disposed of only on an explicit
            // Dispose call.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            label1 = new Label();
            m_pixelTypeComboBox = new SafeComboBox();
            m_channelControlsPanel = new Panel();
            toolTip = new ToolTip(components);
            panel1 = new Panel();
            label2 = new Label();
            m_normalizeSliderControl = new DualSliderTextBoxControl();
            panel1.SuspendLayout();
            SuspendLayout();
            // 
            // label1
            // 
            label1.Location = new Point(3, 7);
            label1.Name = "label1";
            label1.Size = new Size(92, 13);
            label1.TabIndex = 0;
            label1.Text = "Output Pixel Type";
            // 
            // m_pixelTypeComboBox
            // 
            m_pixelTypeComboBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            m_pixelTypeComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            m_pixelTypeComboBox.FormattingEnabled = true;
            m_pixelTypeComboBox.Location = new Point(127, 4);
            m_pixelTypeComboBox.Name = "m_pixelTypeComboBox";
            m_pixelTypeComboBox.Size = new Size(181, 21);
            m_pixelTypeComboBox.TabIndex = 1;
            toolTip.SetToolTip(m_pixelTypeComboBox, "This control allows you to select the target pixel type.");
            // 
            // m_channelControlsPanel
            // 
            m_channelControlsPanel.AutoSize = true;
            m_channelControlsPanel.Dock = DockStyle.Top;
            m_channelControlsPanel.Location = new Point(0, 117);
            m_channelControlsPanel.MinimumSize = new Size(300, 50);
            m_channelControlsPanel.Name = "m_channelControlsPanel";
            m_channelControlsPanel.Size = new Size(311, 50);
            m_channelControlsPanel.TabIndex = 1;
            // 
            // panel1
            // 
            panel1.Controls.Add(label2);
            panel1.Controls.Add(m_pixelTypeComboBox);
            panel1.Controls.Add(m_normalizeSliderControl);
            panel1.Controls.Add(label1);
            panel1.Dock = DockStyle.Top;
            panel1.Location = new Point(0, 0);
            panel1.Name = "panel1";
            panel1.Size = new Size(311, 117);
            panel1.TabIndex = 0;
            // 
            // label2
            // 
            label2.Location = new Point(3, 101);
            label2.Name = "label2";
            label2.Size = new Size(92, 13);
            label2.TabIndex = 4;
            label2.Text = "Input Channels";
            // 
            // m_normalizeSliderControl
            // 
            m_normalizeSliderControl.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            m_normalizeSliderControl.DefaultLeftValue = 0D;
            m_normalizeSliderControl.DefaultRightValue = 10D;
            m_normalizeSliderControl.UseHighResolution = false;
            m_normalizeSliderControl.IsZeroBased = true;
            m_normalizeSliderControl.Label = "Output Intensity Range";
            m_normalizeSliderControl.LabelWidth = 120;
            m_normalizeSliderControl.LeftValue = 0D;
            m_normalizeSliderControl.Location = new Point(0, 27);
            m_normalizeSliderControl.Maximum = 1024D;
            m_normalizeSliderControl.Minimum = 0D;
            m_normalizeSliderControl.MinimumSize = new Size(300, 50);
            m_normalizeSliderControl.Name = "m_normalizeSliderControl";
            m_normalizeSliderControl.RightValue = 1024D;
            m_normalizeSliderControl.Size = new Size(311, 50);
            m_normalizeSliderControl.TabIndex = 3;
            toolTip.SetToolTip(m_normalizeSliderControl, "This control allows you to define the target minimum and maximum intensity values for normalizing the data.");
            m_normalizeSliderControl.RangeChanged += normalizationChanged;
            // 
            // ColorTransferTransformationUI
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            AutoScroll = true;
            AutoSize = true;
            Controls.Add(m_channelControlsPanel);
            Controls.Add(panel1);
            Name = "ColorTransferTransformationUI";
            Size = new Size(311, 167);
            panel1.ResumeLayout(false);
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
