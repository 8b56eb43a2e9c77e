/*
 * Edits a kernel-size property through a slider, a text box and a unit combo box whose item 0 is
 * the model's unit and item 1 is "px". The slider holds an offset from MinimumKernelSize, not the
 * kernel size itself. Each control handler returns at once while m_updatingUI is set, writes to
 * KernelPropertyModel, then refreshes the other controls with m_updatingUI raised so those
 * programmatic changes don't loop back into the handlers. Model notifications come back through
 * HandlePropertyChanged, which routes each property name to the matching Update method.
 */
using calnera.analysis.ui.wpf;
using calnera.analysisui.settings;
using calnera.units;
using BrowserControls;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;

namespace calnera.vision.ui.wpf.deprecated
{
    /// <summary>
    /// Represents a user interface that allows user to work with building blocs user properties of type kernel like blur
    /// </summary>
    public partial class KernelPropertyView : PropertyView
    {
        /// <summary>
        /// Initializes a new instance of <see cref="KernelPropertyView" />.
        /// </summary>
        /// <param name="property">The property to be displayed/edited within the control.</param>
        public KernelPropertyView(KernelPropertyModel property)
            : base(property)
        {
            InitializeComponent();
        }

        /// <summary>
        /// Resolves to null when Property is not a KernelPropertyModel; the constructor only
        /// accepts that type, and every handler and update below dereferences it without checking.
        /// </summary>
        private KernelPropertyModel KernelProperty
        {
            get { return Property as KernelPropertyModel; }
        }
        /// <inheritdoc />
        public override int MinimumLabelWidth
        {
            get
            {
                // A hidden label, which UpdateName produces for an empty name, claims no width.
                if (!m_propertyLabel.Visible)
                    return 0;
                return IncreaseMinimumLabelWidth(m_propertyLabel.PreferredWidth);
            }
        }

        /// <inheritdoc />
        public override int LabelWidth
        {
            // Getter and setter go through the base Increase/Decrease helpers, so the stored label
            // minimum is the adjusted width; a minimum height of 0 leaves the height
            // unconstrained.
            get { return IncreaseMinimumLabelWidth(m_propertyLabel.MinimumSize.Width); }
            set { m_propertyLabel.MinimumSize = new Size(DecreaseMinimumLabelWidth(value), 0); }
        }

        /// <inheritdoc />
        protected override CheckBox ActiveStatusCheckBox
        {
            get { return m_activeStateCheckBox; }
        }

        /// <inheritdoc />
        protected override CheckBox ToolCheckBox
        {
            get { return m_toolCheckBoxButton; }
        }

        #region Events

        /// <summary>
        /// Committed slider move: the offset is mapped back to a kernel size, e.g. minimum 3 and
        /// slider 4 give KernelSize 7. The range and text are then refreshed because the model may
        /// have adjusted the value.
        /// </summary>
        private void m_slider_ValueChanged(object sender, EventArgs e)
        {
            if (m_updatingUI)
                return;

            m_updatingProperty = true;
            KernelProperty.KernelSize = m_slider.Value + KernelProperty.MinimumKernelSize.GetValueOrDefault();
            m_updatingProperty = false;

            m_updatingUI = true;
            UpdateSliderRange();
            UpdateText();
            m_updatingUI = false;
        }

        /// <summary>
        /// Live preview while dragging; nothing is written to the model. With "px" selected (index
        /// 1) the raw size is shown, otherwise size × PixelSize × m_valueScale, e.g. 7 × 0.5 × 1
        /// shows "3.5". G3 limits the display to three significant digits.
        /// </summary>
        private void m_slider_ValueChanging(object sender, EventArgs e)
        {
            if (m_updatingUI)
                return;

            m_updatingUI = true;

            var value = m_slider.Value + KernelProperty.MinimumKernelSize.GetValueOrDefault();
            var displayValue = m_unitComboBox.SelectedIndex == 1 ? value : value * KernelProperty.PixelSize * m_valueScale;
            m_textBox.Text = string.Format(CultureInfo.InvariantCulture, "{0:G3}", displayValue);

            m_updatingUI = false;
        }


        /// <summary>
        /// The model parses the typed text. If the setter throws, the finally clears
        /// m_updatingProperty, the exception propagates and no refresh happens; only a successful
        /// parse resyncs the controls.
        /// </summary>
        private void m_textBox_TextSubmitted(object sender, EventArgs e)
        {
            if (m_updatingUI)
                return;

            var success = false;
            try
            {
                m_updatingProperty = true;
                KernelProperty.ValueAsString = m_textBox.Text;
                success = true;
            }
            finally
            {
                m_updatingProperty = false;
            }

            if (success)
            {
                m_updatingUI = true;
                UpdateSliderRange();
                UpdateText();
                UpdateSlider();
                UpdateTooltip();
                m_updatingUI = false;
            }
        }

        /// <summary>
        /// Stores the selected index on the model, then redisplays the value and bounds.
        /// UpdateSliderDescription sets SelectedIndex again, which the m_updatingUI guard keeps
        /// from re-entering this handler.
        /// </summary>
        private void m_unitComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (m_updatingUI)
                return;

            KernelProperty.SelectedUnit = m_unitComboBox.SelectedIndex;

            m_updatingUI = true;
            UpdateSliderDescription();
            UpdateText();
            m_updatingUI = false;
        }

        /// <summary>
        /// Multiplier from model units to the displayed unit; it stays 1 until UpdateSliderRange
        /// first runs.
        /// </summary>
        private double m_valueScale = 1;

        /// <summary>
        /// Shared by the tool and lock buttons: a hidden button's column is set to an absolute
        /// width of 0, so the layout closes the gap, and it returns to auto-size when the button is
        /// shown.
        /// </summary>
        private void m_ButtonVisibleChanged(object sender, EventArgs e)
        {
            var button = sender as Control;
            var columnIndex = m_layoutPanel.GetColumn(sender as Control);
            if (button.Visible)
                m_layoutPanel.ColumnStyles[columnIndex].SizeType = SizeType.AutoSize;
            else
            {
                m_layoutPanel.ColumnStyles[columnIndex].SizeType = SizeType.Absolute;
                m_layoutPanel.ColumnStyles[columnIndex].Width = 0;
            }
        }

        #endregion Events

        #region Overrides

        /// <summary>
        /// Performs initializing the control which does not involve creation of actual controls.
        /// </summary>
        protected override void PerformInitialization()
        {
            base.PerformInitialization();

            UpdateName();
            // UpdateSliderRange comes before UpdateSlider so the value is clamped against the
            // current maximum.
            UpdateSliderRange();
            UpdateSliderDescription();
            UpdateSlider();
            UpdateText();
            UpdateTooltip();

            m_slider.Enabled = ContentEnabled;
            m_textBox.Enabled = ContentEnabled;
        }

        /// <summary>
        /// Is triggered when a properties model has changed
        /// </summary>
        /// <param name="e"></param>
        protected override void HandlePropertyChanged(PropertyChangedEventArgs e)
        {
            base.HandlePropertyChanged(e);

            switch (e.PropertyName)
            {
                case "Name":
                    UpdateName();
                    break;
                // A unit or bound change rebuilds the slider range and combo items; a SelectedUnit
                // change only needs new labels and a new selection.
                case "Unit":
                case nameof(KernelProperty.MinimumKernelSize):
                case nameof(KernelProperty.MaximumKernelSize):
                    UpdateSliderRange();
                    UpdateSliderDescription();
                    break;
                case "SelectedUnit":
                    UpdateSliderDescription();
                    break;
                case "ValueAsString":
                    UpdateText();
                    UpdateSlider();
                    break;
                case "Description":
                    UpdateTooltip();
                    break;
            }

            // Enabled state is resynced after every notification, whatever property name it
            // carries.
            m_slider.Enabled = ContentEnabled;
            m_textBox.Enabled = ContentEnabled;
        }

        /// <summary>
        /// Is triggered when a changes occured in the error collection.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected override void HandleErrorsChangedCore(object sender, DataErrorsChangedEventArgs e)
        {
            base.HandleErrorsChangedCore(sender, e);

            // The text box background shows the error color while the model has errors;
            // ResetBackColor restores the default.
            if (Property.HasErrors)
            {
                m_textBox.BackColor = InfoPanel.ErrorBorderColor;
            }
            else
            {
                m_textBox.ResetBackColor();
            }
        }

        #endregion Overrides

        #region Updates

        private void UpdateName()
        {
            if (string.IsNullOrEmpty(Property.Name))
                m_propertyLabel.Visible = false;
            else
            {
                m_propertyLabel.Visible = true;
                m_propertyLabel.Text = PrepareTextForLabel(Property.Name);
            }
        }

        private void UpdateText()
        {
            m_textBox.Text = KernelProperty.ValueAsString;
        }

        private void UpdateSliderRange()
        {
            var bestUnitItem = KernelProperty.GetBestUnitItemForRange();
            // Scale is 1e-06 divided by the unit factor, e.g. a factor of 1e-3 gives 1e-3.
            m_valueScale = 1e-06 / bestUnitItem.Factor;

            m_slider.Minimum = 0;
            // Slider runs from 0 to accessible maximum minus minimum, e.g. 31 − 3 gives 0..28; a
            // missing maximum counts as 512 and a missing minimum as 0.
            m_slider.Maximum = KernelProperty.AccessibleMaximumKernelSize.GetValueOrDefault(512) - KernelProperty.MinimumKernelSize.GetValueOrDefault();

            // Clearing the items drops the selection, so UpdateSliderDescription is called below
            // to select SelectedUnit again.
            m_unitComboBox.Items.Clear();

            m_unitComboBox.Items.Add(KernelProperty.Unit);
            m_unitComboBox.Items.Add("px");

            UpdateSliderDescription();
        }

        private void UpdateSliderDescription()
        {
            m_minimumLabel.Text = $"{KernelProperty.MinimumAsString}";
            m_maximumLabel.Text = $"{KernelProperty.AccessibleMaximumAsString}";

            m_unitComboBox.SelectedIndex = KernelProperty.SelectedUnit;
        }


        private void UpdateSlider()
        {
            // Clamps the offset into the slider range, e.g. KernelSize 40 with minimum 3 gives 37,
            // limited to a maximum of 28.
            m_slider.Value = Math.Max(m_slider.Minimum, Math.Min(m_slider.Maximum, KernelProperty.KernelSize - KernelProperty.MinimumKernelSize.GetValueOrDefault()));
        }

        private void UpdateTooltip()
        {
            // The same description text is used as the tooltip on the label, slider and text box.
            SetToolTip(m_propertyLabel, Property.Description);
            SetToolTip(m_slider, Property.Description);
            SetToolTip(m_textBox, Property.Description);
        }

        #endregion Updates
    }
}
