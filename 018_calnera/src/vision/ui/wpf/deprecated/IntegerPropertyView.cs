/*
 * A WinForms property row that edits an integer property model through a NumericUpDown, beside a
 * label, an active-state checkbox and a tool toggle laid out by the designer part.
 * PerformInitialization fills in the name, value range and tooltips, and HandlePropertyChanged
 * refreshes only the part named by each model notification, then reapplies the enabled state. User
 * edits go back to the model through the ValueChanged handler. The m_updatingUI and
 * m_updatingProperty flags, shared with the base class, keep updates from the model to the box and
 * from the box to the model from echoing back.
 */
using System;
using System.ComponentModel;
using BrowserControls;

namespace calnera.vision.ui.wpf.deprecated
{
    public partial class IntegerPropertyView : PropertyView
    {
        /// <summary>
        /// Casts the base Property and yields null when the model is some other type.
        /// </summary>
        public calnera.analysis.ui.wpf.IntegerPropertyModel IntegerProperty => Property as calnera.analysis.ui.wpf.IntegerPropertyModel;

        public override int MinimumLabelWidth
        {
            get
            {
                // A hidden label (empty name, see UpdateName) claims no width at all.
                if (!m_propertyLabel.Visible)
                    return 0;
                return IncreaseMinimumLabelWidth(m_propertyLabel.PreferredWidth);
            }
        }
        public override int LabelWidth
        {
            // The setter stores the value passed through DecreaseMinimumLabelWidth as the label's
            // minimum width, with height 0 so the height stays unconstrained. The getter maps it
            // back through IncreaseMinimumLabelWidth.
            get { return IncreaseMinimumLabelWidth(m_propertyLabel.MinimumSize.Width); }
            set { m_propertyLabel.MinimumSize = new System.Drawing.Size(DecreaseMinimumLabelWidth(value), 0); }
        }

        protected override System.Windows.Forms.CheckBox ActiveStatusCheckBox
        {
            get { return m_activeStateCheckBox; }
        }

        protected override System.Windows.Forms.CheckBox ToolCheckBox
        {
            get { return m_toolCheckBoxButton; }
        }

        public IntegerPropertyView(analysis.ui.wpf.IntegerPropertyModel property)
            : base(property)
        {
            InitializeComponent();
        }

        private void m_propertyContent_ValueChanged(object sender, System.EventArgs e)
        {
            // Returns while the base class marks a UI refresh in progress, so values written into
            // the box by code are not pushed back into the model.
            if (m_updatingUI)
                return;
            try
            {
                // The flag is raised before the model is written so the change notification it
                // triggers can be recognised as self-caused, and the finally clears it even if the
                // setter throws.
                m_updatingProperty = true;
                IntegerProperty.Value = (int)m_propertyContent.Value;
                UpdateTooltip();
            }
            finally
            {
                m_updatingProperty = false;
            }
        }

        protected override void PerformInitialization()
        {
            base.PerformInitialization();

            UpdateName();
            UpdateValue();
            UpdateTooltip();

            m_propertyContent.Enabled = ContentEnabled;
        }

        protected override void HandlePropertyChanged(PropertyChangedEventArgs e)
        {
            base.HandlePropertyChanged(e);

            switch (e.PropertyName)
            {
                case "Name":
                    UpdateName();
                    break;
                case "Minimum":
                case "Maximum":
                case "Value":
                    UpdateValue();
                    break;
                case "Description":
                    UpdateTooltip();
                    break;
            }

            // Runs after every notification, including names the switch ignores.
            m_propertyContent.Enabled = ContentEnabled;
        }

        private void UpdateName()
        {
            if (String.IsNullOrEmpty(Property.Name))
            {
                m_propertyLabel.Visible = false;
                return;
            }

            m_propertyLabel.Visible = true;
            m_propertyLabel.Text = PrepareTextForLabel(Property.Name);
        }

        private void UpdateValue()
        {
            // Without a bound the box offers the int range, which the value handler can hold.
            decimal newMaximumValue = int.MaxValue;
            decimal newMinimumValue = int.MinValue;

            if (IntegerProperty.Minimum != null)
            {
                // The bounds are nullable doubles. Clamping them to the decimal range first avoids
                // the OverflowException a cast from an out-of-range double throws. For example, a
                // Minimum of -1e30 becomes decimal.MinValue.
                if (IntegerProperty.Minimum.Value <= (double)decimal.MinValue)
                    newMinimumValue = Decimal.MinValue;
                else if (IntegerProperty.Minimum.Value >= (double)decimal.MaxValue)
                    newMinimumValue = Decimal.MaxValue;
                else
                    newMinimumValue = (decimal)IntegerProperty.Minimum.Value;
            }

            if (IntegerProperty.Maximum != null)
            {
                if (IntegerProperty.Maximum.Value <= (double)decimal.MinValue)
                    newMaximumValue = Decimal.MinValue;
                else if (IntegerProperty.Maximum.Value >= (double)decimal.MaxValue)
                    newMaximumValue = Decimal.MaxValue;
                else
                    newMaximumValue = (decimal)IntegerProperty.Maximum.Value;
            }

            // Inverted bounds such as Minimum 10 and Maximum 5 collapse to 5..5, so the box holds
            // a single value.
            if (newMinimumValue > newMaximumValue)
                newMinimumValue = newMaximumValue;

            m_propertyContent.Minimum = newMinimumValue;
            m_propertyContent.Maximum = newMaximumValue;

            // NumericUpDown.Value throws outside Minimum..Maximum, so the model value is clamped
            // first. For example, 12 with a range of 0..10 shows as 10.
            if (IntegerProperty.Value <= (double)newMinimumValue)
                m_propertyContent.Value = m_propertyContent.Minimum;
            else if (IntegerProperty.Value >= (double)newMaximumValue)
                m_propertyContent.Value = m_propertyContent.Maximum;
            else
                m_propertyContent.Value = (decimal)IntegerProperty.Value;
        }

        private void UpdateTooltip()
        {
            SetToolTip(m_propertyLabel, Property.Description);
            SetToolTip(m_propertyContent, Property.Description);
        }

        protected override void HandleErrorsChangedCore(object sender, DataErrorsChangedEventArgs e)
        {
            base.HandleErrorsChangedCore(sender, e);

            // While errors exist, the box background takes the error colour. ResetBackColor
            // restores the default once they clear.
            if (Property.HasErrors)
                m_propertyContent.BackColor = InfoPanel.ErrorBorderColor;
            else
                m_propertyContent.ResetBackColor();
        }
    }
}
