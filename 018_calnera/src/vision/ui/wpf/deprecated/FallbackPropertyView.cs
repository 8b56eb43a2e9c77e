/*
 * Shows one PropertyModelBase as a WinForms row: an optional name label, an editable text box, an
 * active-state check box, a tool toggle and a hidden lock button. PerformInitialization fills the
 * row from the model. HandlePropertyChanged refreshes only the part named by each change
 * notification. Edits go the other way, from the text box's TextSubmitted event into
 * Property.ValueAsString. The m_updatingUI and m_updatingProperty flags keep these two directions
 * from feeding back into each other.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

using calnera.analysis.ui.wpf;
using calnera.analysis.ui.Properties;
using calnera.analysisui.settings;

using BrowserControls;

namespace calnera.vision.ui.wpf.deprecated
{
    public class FallbackPropertyView : PropertyView
    {
        #region Private fields

        private IContainer components;
        private TableLayoutPanel m_layoutPanel;
        private Label m_propertyLabel;
        private AutoSubmitTextBox m_propertyContent;
        private CheckBox m_toolCheckBoxButton;
        private Button m_lockButton;
        private CheckBox m_activeStateCheckBox;

        #endregion

        #region Public properties

        public override int MinimumLabelWidth
        {
            get
            {
                // A label hidden for an empty name claims no width, so it adds nothing when the
                // row widths are aligned.
                if (!m_propertyLabel.Visible)
                {
                    return 0;
                }

                int minimum = m_propertyLabel.PreferredWidth;

                return IncreaseMinimumLabelWidth(minimum);
            }
        }

        public override int LabelWidth
        {
            get
            {
                int minimum = m_propertyLabel.MinimumSize.Width;

                return IncreaseMinimumLabelWidth(minimum);
            }
            set
            {
                // The setter stores the width reduced by DecreaseMinimumLabelWidth, and the getter
                // adds it back through IncreaseMinimumLabelWidth. A height of 0 leaves the label's
                // minimum height unconstrained.
                m_propertyLabel.MinimumSize = new System.Drawing.Size(DecreaseMinimumLabelWidth(value), 0);
            }
        }

        protected override CheckBox ActiveStatusCheckBox
        {
            get
            {
                return m_activeStateCheckBox;
            }
        }

        protected override CheckBox ToolCheckBox
        {
            get
            {
                return m_toolCheckBoxButton;
            }
        }

        #endregion

        #region Constructor

        public FallbackPropertyView(PropertyModelBase property)
            : base(property)
        {
            InitializeComponent();
        }

        #endregion

        #region Event handling

        private void m_propertyContent_TextSubmitted(object sender, EventArgs e)
        {
            // While the view is pushing model values into its controls, a submission is an echo of
            // that update, not a user edit, so it is dropped.
            if (m_updatingUI)
            {
                return;
            }

            try
            {
                // The flag marks the change notifications raised by this write as coming from the
                // view. The finally block clears it even if the setter throws.
                m_updatingProperty = true;

                Property.ValueAsString = m_propertyContent.Text;

                UpdateTooltip();
            }
            finally
            {
                m_updatingProperty = false;
            }
        }

        #endregion

        #region Overrides

        protected override void PerformInitialization()
        {
            base.PerformInitialization();

            UpdateName();

            UpdateText();

            UpdateTooltip();

            UpdateReadOnlyState();

            // String values are left-aligned and every other model type is right-aligned.
            m_propertyContent.TextAlign = Property is StringPropertyModel
                ? System.Windows.Forms.HorizontalAlignment.Left
                : System.Windows.Forms.HorizontalAlignment.Right;

            m_propertyContent.Enabled = this.ContentEnabled;
            m_propertyLabel.Enabled = this.ContentEnabled;
        }

        protected override void HandlePropertyChanged(PropertyChangedEventArgs e)
        {
            base.HandlePropertyChanged(e);

            // A property name not listed here refreshes nothing. The enabled state below is still
            // reapplied after every change.
            switch (e.PropertyName)
            {
                case "Name":
                    UpdateName();
                    break;

                case "ValueAsString":
                    UpdateText();
                    break;

                case "Description":
                    UpdateTooltip();
                    break;

                case "IsReadOnly":
                    UpdateReadOnlyState();
                    break;
            }

            m_propertyContent.Enabled = this.ContentEnabled;
            m_propertyLabel.Enabled = this.ContentEnabled;
        }

        private void UpdateName()
        {
            // For a null or empty name the label is hidden and its old text is kept, which
            // MinimumLabelWidth then reports as 0.
            if (String.IsNullOrEmpty(Property.Name))
            {
                m_propertyLabel.Visible = false;
                return;
            }

            m_propertyLabel.Visible = true;
            m_propertyLabel.Text = PrepareTextForLabel(Property.Name);
        }

        private void UpdateText()
        {
            m_propertyContent.Text = Property.ValueAsString;
        }

        private void UpdateTooltip()
        {
            SetToolTip(m_propertyLabel, Property.Description);
            SetToolTip(m_propertyContent, Property.Description);
        }

        private void UpdateReadOnlyState()
        {
            // Only a StringPropertyModel can make the box read-only. Any other model type leaves
            // it editable.
            if (Property is StringPropertyModel spm && spm.IsReadOnly)
            {
                m_propertyContent.ReadOnly = true;
            }
            else
            {
                m_propertyContent.ReadOnly = false;
            }
        }

        protected override void HandleErrorsChangedCore(object sender, DataErrorsChangedEventArgs e)
        {
            base.HandleErrorsChangedCore(sender, e);

            // Errors are shown by tinting the text box. ResetBackColor returns it to its inherited
            // colour once the errors clear.
            if (Property.HasErrors)
            {
                m_propertyContent.BackColor = InfoPanel.ErrorBorderColor;
            }
            else
            {
                m_propertyContent.ResetBackColor();
            }
        }

        #endregion

        #region Windows Form Designer generated code

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // components holds designer-created components and may be null if none were created.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Column layout: 0 active check box, 1 label, 2 text box (takes all spare width), 3 tool
        /// toggle, 4 lock button, 5 a fixed 4-pixel spacer, all in one 27-pixel row. The text box
        /// raises TextSubmitted using the TimeInMilliSecondsForToolTipUpdate delay.
        /// </summary>
        private void InitializeComponent()
        {
            this.m_layoutPanel = new TableLayoutPanel();
            this.m_activeStateCheckBox = new CheckBox();
            this.m_lockButton = new Button();
            this.m_toolCheckBoxButton = new CheckBox();
            this.m_propertyLabel = new Label();
            this.m_propertyContent = new calnera.analysisui.settings.AutoSubmitTextBox();
            this.m_layoutPanel.SuspendLayout();
            this.SuspendLayout();
            this.m_layoutPanel.AutoSize = true;
            this.m_layoutPanel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.m_layoutPanel.ColumnCount = 6;
            this.m_layoutPanel.ColumnStyles.Add(
                new System.Windows.Forms.ColumnStyle());
            this.m_layoutPanel.ColumnStyles.Add(
                new System.Windows.Forms.ColumnStyle());
            this.m_layoutPanel.ColumnStyles.Add(
                new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.m_layoutPanel.ColumnStyles.Add(
                new System.Windows.Forms.ColumnStyle());
            this.m_layoutPanel.ColumnStyles.Add(
                new System.Windows.Forms.ColumnStyle());
            this.m_layoutPanel.ColumnStyles.Add(
                new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 4F));
            this.m_layoutPanel.Controls.Add(this.m_activeStateCheckBox, 0, 0);
            this.m_layoutPanel.Controls.Add(this.m_lockButton, 4, 0);
            this.m_layoutPanel.Controls.Add(this.m_toolCheckBoxButton, 3, 0);
            this.m_layoutPanel.Controls.Add(this.m_propertyLabel, 1, 0);
            this.m_layoutPanel.Controls.Add(this.m_propertyContent, 2, 0);
            this.m_layoutPanel.Dock = DockStyle.Fill;
            this.m_layoutPanel.Location = new System.Drawing.Point(0, 0);
            this.m_layoutPanel.Name = "m_layoutPanel";
            this.m_layoutPanel.RowCount = 1;
            this.m_layoutPanel.RowStyles.Add(
                new RowStyle(SizeType.Absolute, 27F));
            this.m_layoutPanel.Size = new System.Drawing.Size(162, 27);
            this.m_layoutPanel.TabIndex = 0;
            //
            // m_activeStateCheckBox
            // 
            this.m_activeStateCheckBox.AutoSize = true;
            this.m_activeStateCheckBox.Dock = DockStyle.Fill;
            this.m_activeStateCheckBox.Location = new System.Drawing.Point(3, 5);
            this.m_activeStateCheckBox.Margin = new Padding(3, 5, 0, 3);
            this.m_activeStateCheckBox.MaximumSize = new System.Drawing.Size(16, 0);
            this.m_activeStateCheckBox.Name = "m_activeStateCheckBox";
            this.m_activeStateCheckBox.Padding = new Padding(3, 0, 0, 0);
            this.m_activeStateCheckBox.Size = new System.Drawing.Size(16, 19);
            this.m_activeStateCheckBox.TabIndex = 0;
            this.m_activeStateCheckBox.UseVisualStyleBackColor = true;
            // 
            // m_lockButton
            // 
            this.m_lockButton.Dock = DockStyle.Fill;
            this.m_lockButton.Image = Resources.Link;
            this.m_lockButton.Location = new System.Drawing.Point(134, 2);
            this.m_lockButton.Margin = new System.Windows.Forms.Padding(0, 2, 2, 3);
            this.m_lockButton.MaximumSize = new System.Drawing.Size(22, 23);
            this.m_lockButton.MinimumSize = new System.Drawing.Size(22, 23);
            this.m_lockButton.Name = "m_lockButton";
            this.m_lockButton.Size = new System.Drawing.Size(22, 23);
            this.m_lockButton.TabIndex = 4;
            this.m_lockButton.UseVisualStyleBackColor = true;
            this.m_lockButton.Visible = false;
            // 
            // m_toolCheckBoxButton
            // 
            this.m_toolCheckBoxButton.Appearance = System.Windows.Forms.Appearance.Button;
            this.m_toolCheckBoxButton.AutoSize = true;
            this.m_toolCheckBoxButton.Dock = DockStyle.Fill;
            this.m_toolCheckBoxButton.Image = Resources.intensity_tool_icon_16;
            this.m_toolCheckBoxButton.Location = new System.Drawing.Point(110, 2);
            this.m_toolCheckBoxButton.Margin = new System.Windows.Forms.Padding(0, 2, 2, 3);
            this.m_toolCheckBoxButton.MaximumSize = new System.Drawing.Size(22, 23);
            this.m_toolCheckBoxButton.MinimumSize = new System.Drawing.Size(22, 23);
            this.m_toolCheckBoxButton.Name = "m_toolCheckBoxButton";
            this.m_toolCheckBoxButton.Size = new System.Drawing.Size(22, 23);
            this.m_toolCheckBoxButton.TabIndex = 3;
            this.m_toolCheckBoxButton.UseVisualStyleBackColor = true;
            // 
            // m_propertyLabel
            // 
            this.m_propertyLabel.AutoSize = true;
            this.m_propertyLabel.Dock = DockStyle.Fill;
            this.m_propertyLabel.Location = new System.Drawing.Point(22, 0);
            this.m_propertyLabel.Name = "m_propertyLabel";
            this.m_propertyLabel.Size = new System.Drawing.Size(75, 27);
            this.m_propertyLabel.TabIndex = 1;
            this.m_propertyLabel.Text = "Property Label";
            this.m_propertyLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // m_propertyContent
            // 
            this.m_propertyContent.AcceptsReturn = true;
            this.m_propertyContent.Dock = DockStyle.Fill;
            this.m_propertyContent.Location = new System.Drawing.Point(103, 3);
            this.m_propertyContent.MaximumSize = new System.Drawing.Size(0, 21);
            this.m_propertyContent.MinimumSize = new System.Drawing.Size(4, 21);
            this.m_propertyContent.Name = "m_propertyContent";
            this.m_propertyContent.Size = new System.Drawing.Size(4, 20);
            this.m_propertyContent.TabIndex = 2;
            this.m_propertyContent.Text = "10";
            this.m_propertyContent.TimeInMilliSecondsForEvent = TimeInMilliSecondsForToolTipUpdate;
            this.m_propertyContent.TextSubmitted += new System.EventHandler(this.m_propertyContent_TextSubmitted);
            // 
            // FallbackPropertyView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.Controls.Add(this.m_layoutPanel);
            this.Name = "FallbackPropertyView";
            this.Size = new System.Drawing.Size(162, 27);
            this.m_layoutPanel.ResumeLayout(false);
            this.m_layoutPanel.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        #endregion
    }
}
