/*
 * Shows one boolean property model as a checkbox labelled with the property's name, plus the tool
 * toggle button from the designer layout. Changes flow both ways: ticking the box writes Value
 * into the model, and model notifications relayed by the base PropertyView update the text, check
 * state, tooltip and enabled state. The base class's m_updatingUI and m_updatingProperty flags
 * keep each direction from echoing back into the other.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using calnera.analysis.ui.wpf;
using BrowserControls;
using calnera.analysis.ui.Properties;
using Color = System.Drawing.Color;

namespace calnera.vision.ui.wpf.deprecated
{
    public partial class BooleanPropertyView : PropertyView
    {
        private BooleanPropertyModel? BooleanProperty => Property as BooleanPropertyModel;

        /// <summary>
        /// Handing the designer's toggle button to the base class lets PropertyView.Initialize show
        /// it, set its image and wire it when the property has a tool.
        /// </summary>
        protected override CheckBox ToolCheckBox => m_toolCheckBoxButton;

        public BooleanPropertyView(BooleanPropertyModel property) : base(property)
        {
            if (string.IsNullOrEmpty(property.Name))
                throw new ArgumentNullException("property.Name");
            InitializeComponent();
        }

        private void m_propertyContent_CheckedChanged(object sender, EventArgs e)
        {
            if (m_updatingUI)
                return;
            try
            {
                // Set so the base PropertyView.HandlePropertyChanged ignores the Value
                // notification this assignment raises instead of pushing it back into the
                // checkbox.
                m_updatingProperty = true;

                BooleanProperty!.Value = m_propertyContent.Checked;

                SetToolTip(m_propertyContent, Property.Description);

            }
            finally
            {
                m_updatingProperty = false;
            }
        }

        protected override void PerformInitialization()
        {
            base.PerformInitialization();

            m_propertyContent.Text = Property.Name;
            m_propertyContent.Checked = BooleanProperty!.Value;

            SetToolTip(m_propertyContent, Property.Description);
            m_propertyContent.Enabled = ContentEnabled;
        }

        protected override void HandlePropertyChanged(PropertyChangedEventArgs e)
        {
            base.HandlePropertyChanged(e);

            switch (e.PropertyName)
            {
                case nameof(Property.Name):
                    m_propertyContent.Text = Property.Name;
                    break;
                case nameof(BooleanPropertyModel.Value):
                    // Runs with m_updatingUI set by the base dispatcher, so the CheckedChanged
                    // this triggers is ignored.
                    m_propertyContent.Checked = BooleanProperty!.Value;
                    break;
                case nameof(BooleanPropertyModel.Description):
                    SetToolTip(m_propertyContent, Property.Description);
                    break;
            }

            m_propertyContent.Enabled = ContentEnabled;
        }

        protected override void HandleErrorsChangedCore(object? sender, DataErrorsChangedEventArgs e)
        {
            base.HandleErrorsChangedCore(sender, e);
            if (Property.HasErrors)
                m_propertyContent.BackColor = InfoPanel.ErrorBorderColor;
            else m_propertyContent.ResetBackColor();
        }


    }
}
