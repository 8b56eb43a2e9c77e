/*
 * Shows an options property as one row of WinForms controls: a check box, a name label, a
 * drop-down list of typed options and up to three buttons in a seven-column table.
 * PerformInitialization fills the label, items, selection, tooltips and second tool from the
 * model. Later property-change notifications refresh only the matching part, and both paths then
 * re-apply the combo's enabled state. Choosing an item writes it back to the model while
 * m_updatingProperty is set. The second tool, taken from Tools[1], is subscribed to so its button
 * follows that tool's state until DisposePropertyView unsubscribes it.
 */
using calnera.analysis.ui.wpf;
using calnera.analysis.ui.wpf.tools;
using calnera.analysis.utils;
using BrowserControls;
using TeltaTec.Resources;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

namespace calnera.vision.ui.wpf.deprecated
{
    public partial class OptionsPropertyWithExButtonView<T> : calnera.vision.ui.wpf.deprecated.PropertyView
    {
        private System.ComponentModel.IContainer components = null;
        private TableLayoutPanel m_layoutPanel;

        private Label m_propertyLabel;
        private ComboBoxLight m_propertyContent;
        private CheckBox m_activeStateCheckBox;
        /// <summary>
        /// Second tool button; it is shown only when Tools has a non-null entry at index 1.
        /// </summary>
        private CheckBox m_secondToolButton;
        private CheckBox m_toolButton;
        private Button m_lockButton;

        /// <summary>
        /// Null when Property is some other model type; the members below dereference it with !,
        /// relying on the constructor's typed parameter.
        /// </summary>
        private OptionsPropertyModel<T>? OptionsProperty => Property as OptionsPropertyModel<T>;

        public override int MinimumLabelWidth
        {
            // A hidden label reports 0, so a row without a name asks for no label width.
            get => m_propertyLabel.Visible ? IncreaseMinimumLabelWidth(m_propertyLabel.PreferredWidth) : 0;
        }

        public override int LabelWidth
        {
            get => IncreaseMinimumLabelWidth(m_propertyLabel.MinimumSize.Width);
            // The setter stores the value after DecreaseMinimumLabelWidth and the getter applies
            // IncreaseMinimumLabelWidth when reading it back; a height of 0 leaves the minimum
            // height unconstrained.
            set => m_propertyLabel.MinimumSize = new System.Drawing.Size(DecreaseMinimumLabelWidth(value), 0);
        }

        protected override CheckBox? ActiveStatusCheckBox => m_activeStateCheckBox;

        protected override CheckBox? ToolCheckBox => m_toolButton;

        public OptionsPropertyWithExButtonView(OptionsPropertyModel<T> property) : base(property)
        {
            InitializeComponent();
        }

        public override void DisposePropertyView()
        {
            // Removes the handler that UpdateSecondTool attached, using the same three checks, so
            // the tool model no longer references this view.
            if (Property.Tools != null
                && Property.Tools.Length >= 2
                && Property.Tools[1] is not null)
                Property.Tools[1].PropertyChanged -= HandleSecondToolStatusChanged;

            base.DisposePropertyView();
        }

        private void m_propertyContent_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            // Selection changes raised while the UI is being filled from the model are ignored, so
            // they are not written back.
            if (m_updatingUI)
                return;

            if (!m_propertyContent.Focused)
                m_propertyContent.Focus();

            try
            {
                // The flag is held only around the write; finally clears it even if the setter
                // throws.
                m_updatingProperty = true;
                // A selected item that is not an OptionItem<T> is written as null.
                OptionsProperty!.SelectedTypedOption = m_propertyContent.SelectedItem as OptionItem<T>;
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
            // Items must be loaded before the selection is set, because SelectedItem can only pick
            // an object already in the list.
            UpdateAvailableOptions();
            UpdateSelectedOption();
            UpdateTooltip();
            UpdateSecondTool();
            // Applied last, after the content has been filled.
            m_propertyContent.Enabled = ContentEnabled;
        }

        protected override void HandlePropertyChanged(PropertyChangedEventArgs e)
        {
            base.HandlePropertyChanged(e);

            switch (e.PropertyName)
            {
                case nameof(OptionsPropertyModel<T>.Name):
                    UpdateName();
                    break;
                case nameof(OptionsPropertyModel<T>.AvailableTypedOptions):
                    UpdateAvailableOptions();
                    break;
                case nameof(OptionsPropertyModel<T>.SelectedTypedOption):
                    UpdateSelectedOption();
                    break;
                case nameof(OptionsPropertyModel<T>.Description):
                    UpdateTooltip();
                    break;
            }
            // Runs for every property name, including names the switch does not handle, so any
            // model change refreshes the enabled state.
            m_propertyContent.Enabled = ContentEnabled;
        }

        private void UpdateName()
        {
            // A null or empty name hides the label, which also makes MinimumLabelWidth report 0.
            if (string.IsNullOrEmpty(Property!.Name))
            {
                m_propertyLabel.Visible = false;
                return;
            }
            m_propertyLabel.Visible = true;
            m_propertyLabel.Text = PrepareTextForLabel(Property.Name);
        }

        private void UpdateAvailableOptions()
        {
            // Clearing drops the current selection, so it is restored after the refill, and the
            // drop-down width is then recomputed for the new items.
            m_propertyContent.Items.Clear();
            m_propertyContent.Items.AddRange(OptionsProperty!.AvailableTypedOptions);
            UpdateSelectedOption();

            SetComboBoxDropDownWidth(m_propertyContent);
        }

        private void UpdateSelectedOption()
        {
            m_propertyContent.SelectedItem = OptionsProperty!.SelectedTypedOption;
        }

        private void UpdateTooltip()
        {
            SetToolTip(m_propertyLabel, Property!.Description);
            SetToolTip(m_propertyContent, Property.Description);
        }

        private void UpdateSecondTool()
        {
            if (Property.Tools == null
                || Property.Tools.Length < 2
                || Property.Tools[1] == null)
            {
                m_secondToolButton.Visible = false;
                return;
            }

            var model = Property.Tools[1];

            // safety measure; first unserscribe to prevent from double subscribition
            model.PropertyChanged -= HandleSecondToolStatusChanged;
            model.PropertyChanged += HandleSecondToolStatusChanged;

            // Splits on ';', '/' and '.', trims the parts and drops empty ones. The first part
            // picks the resource set and the second-to-last part names the image, so at least two
            // parts are needed. Example: "AnalysisGenericUI;Icons/Lock.png" gives
            // [AnalysisGenericUI, Icons, Lock, png], so the image is "Lock" from
            // PropertyUIResources.
            var imageParts = model.Image.Split(new[] { ";", "/", "." }, System.StringSplitOptions.None).Select(s => s.Trim()).Where(s => s.Length > 0).ToArray();

            // Any other first part leaves the image set by the designer.
            switch (imageParts[0])
            {
                case "AnalysisGenericUI":
                    m_secondToolButton.Image = (System.Drawing.Bitmap?)global::calnera.analysis.ui.Resources.PropertyUIResources.ResourceManager.GetObject(imageParts[^2]);
                    break;
                case "AnalysisUICS":
                    m_secondToolButton.Image = (System.Drawing.Bitmap?)global::calnera.analysisui.Resources.OperationPartResources.ResourceManager.GetObject(imageParts[^2]);
                    break;
            }
            m_secondToolButton.Visible = true;

            SetToolTip(m_secondToolButton, model.Description);
            // Called once directly so the button shows the tool's current state before any change
            // event arrives.
            HandleSecondToolStatusChanged(model, EventArgs.Empty);
        }

        protected override void HandleErrorsChangedCore(object? sender, DataErrorsChangedEventArgs e)
        {
            base.HandleErrorsChangedCore(sender, e);
            // While errors exist the combo takes the error colour; ResetBackColor restores the
            // default once they clear.
            if (Property.HasErrors)
                m_propertyContent.BackColor = InfoPanel.ErrorBorderColor;
            else
                m_propertyContent.ResetBackColor();
        }

        /// <summary>
        /// Calculates the width required to fully display the longest option and sets the DropDownWidth of the ComboBox.
        /// </summary>
        public static void SetComboBoxDropDownWidth(ComboBox comboBox)
        {
            // Prepend(0) makes Max work on an empty list; the width is then raised to 1, the
            // least the drop-down accepts. Otherwise the widest item text, measured in the combo's
            // font, is used.
            var max = comboBox.Items.OfType<object>().Select(obj => TextRenderer.MeasureText(comboBox.GetItemText(obj), comboBox.Font).Width).Prepend(0).Max();
            // The width is clamped between 1 and the primary screen's working-area width. Example:
            // items measuring 80 and 420 pixels on a 1920-pixel working area give 420.
            comboBox.DropDownWidth = Math.Max(1, Math.Min(Screen.PrimaryScreen!.WorkingArea.Width, max));
        }

        protected virtual void HandleSecondToolStatusChanged(object? sender, EventArgs args)
        {
            if (m_secondToolButton == null)
                return;

            if (Property.Tools == null
                || Property.Tools.Length < 2
                || Property.Tools[1] == null)
                return;

            var pModel = Property.Tools[1];
            if (pModel is not null)
            {
                // The button is usable only when both this view's content and the tool itself are
                // enabled.
                m_secondToolButton.Enabled = ContentEnabled && pModel.IsEnabled;
                m_secondToolButton.Checked = pModel.IsActive;
            }
            SetToolTip(m_secondToolButton, pModel!.Description);
        }

        private void M_secondToolButton_Click(object sender, System.EventArgs e)
        {
            if (Property.Tools == null
                || Property.Tools.Length < 2
                || Property.Tools[1] == null)
                return;

            var pModel = Property.Tools[1];
            // A click only ever sets IsActive to true. The button's checked state then comes back
            // from IsActive when the model reports the change.
            pModel.IsActive = true;
        }

        protected override void Dispose(bool disposing)
        {
            // Only managed disposal releases the designer container.
            if (disposing && (components != null))
                components.Dispose();

            base.Dispose(disposing);
        }

        /// <summary>
        /// The columns are: 0 active check box, 1 label, 2 combo taking the remaining width, 3 tool
        /// button, 4 second tool button, 5 hidden lock button, and 6 a fixed 5-pixel gap.
        /// </summary>
        private void InitializeComponent()
        {
            this.m_layoutPanel = new TableLayoutPanel();
            this.m_lockButton = new Button();
            this.m_toolButton = new CheckBox();
            this.m_secondToolButton = new CheckBox();
            this.m_activeStateCheckBox = new CheckBox();
            this.m_propertyLabel = new Label();
            this.m_propertyContent = new ComboBoxLight();
            this.m_layoutPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_layoutPanel
            // 
            this.m_layoutPanel.AutoSize = true;
            this.m_layoutPanel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.m_layoutPanel.ColumnCount = 7;
            this.m_layoutPanel.ColumnStyles.Add(new ColumnStyle());
            this.m_layoutPanel.ColumnStyles.Add(new ColumnStyle());
            this.m_layoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.m_layoutPanel.ColumnStyles.Add(new ColumnStyle());
            this.m_layoutPanel.ColumnStyles.Add(new ColumnStyle());
            this.m_layoutPanel.ColumnStyles.Add(new ColumnStyle());
            this.m_layoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 5F));
            this.m_layoutPanel.Controls.Add(this.m_lockButton, 5, 0);
            this.m_layoutPanel.Controls.Add(this.m_toolButton, 3, 0);
            this.m_layoutPanel.Controls.Add(this.m_secondToolButton, 4, 0);
            this.m_layoutPanel.Controls.Add(this.m_activeStateCheckBox, 0, 0);
            this.m_layoutPanel.Controls.Add(this.m_propertyLabel, 1, 0);
            this.m_layoutPanel.Controls.Add(this.m_propertyContent, 2, 0);
            this.m_layoutPanel.Dock = DockStyle.Fill;
            this.m_layoutPanel.Location = new System.Drawing.Point(0, 0);
            this.m_layoutPanel.Margin = new Padding(4, 3, 4, 3);
            this.m_layoutPanel.Name = "m_layoutPanel";
            this.m_layoutPanel.RowCount = 1;
            this.m_layoutPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 31F));
            this.m_layoutPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 20F));
            this.m_layoutPanel.Size = new System.Drawing.Size(344, 31);
            this.m_layoutPanel.TabIndex = 0;
            // 
            // m_lockButton
            // 
            this.m_lockButton.Dock = DockStyle.Fill;
            this.m_lockButton.Image = global::calnera.analysis.ui.Properties.Resources.Link;
            this.m_lockButton.Location = new System.Drawing.Point(311, 2);
            this.m_lockButton.Margin = new Padding(0, 2, 2, 3);
            this.m_lockButton.MaximumSize = new System.Drawing.Size(26, 27);
            this.m_lockButton.MinimumSize = new System.Drawing.Size(26, 27);
            this.m_lockButton.Name = "m_lockButton";
            this.m_lockButton.Size = new System.Drawing.Size(26, 27);
            this.m_lockButton.TabIndex = 4;
            this.m_lockButton.UseVisualStyleBackColor = true;
            this.m_lockButton.Visible = false;
            // 
            // m_toolButton
            // 
            this.m_toolButton.Appearance = Appearance.Button;
            this.m_toolButton.AutoSize = true;
            this.m_toolButton.Dock = DockStyle.Fill;
            this.m_toolButton.Image = Images16.Reset;
            this.m_toolButton.Location = new System.Drawing.Point(255, 2);
            this.m_toolButton.Margin = new Padding(0, 2, 2, 3);
            this.m_toolButton.MaximumSize = new System.Drawing.Size(26, 27);
            this.m_toolButton.MinimumSize = new System.Drawing.Size(26, 27);
            this.m_toolButton.Name = "m_refreshButton";
            this.m_toolButton.Size = new System.Drawing.Size(26, 27);
            this.m_toolButton.TabIndex = 8;
            this.m_toolButton.UseVisualStyleBackColor = true;
            // 
            // m_toolCheckBoxButton
            // 
            this.m_secondToolButton.Appearance = Appearance.Button;
            this.m_secondToolButton.AutoSize = true;
            this.m_secondToolButton.Dock = DockStyle.Fill;
            this.m_secondToolButton.Image = Images16.Reset;
            this.m_secondToolButton.Location = new System.Drawing.Point(283, 2);
            this.m_secondToolButton.Margin = new Padding(0, 2, 2, 3);
            this.m_secondToolButton.MaximumSize = new System.Drawing.Size(26, 27);
            this.m_secondToolButton.MinimumSize = new System.Drawing.Size(26, 27);
            this.m_secondToolButton.Name = "m_toolCheckBoxButton";
            this.m_secondToolButton.Size = new System.Drawing.Size(26, 27);
            this.m_secondToolButton.TabIndex = 3;
            this.m_secondToolButton.UseVisualStyleBackColor = true;
            this.m_secondToolButton.Click += M_secondToolButton_Click;
            // 
            // m_activeStateCheckBox
            // 
            this.m_activeStateCheckBox.AutoSize = true;
            this.m_activeStateCheckBox.Dock = DockStyle.Fill;
            this.m_activeStateCheckBox.Location = new System.Drawing.Point(4, 6);
            this.m_activeStateCheckBox.Margin = new Padding(4, 6, 0, 3);
            this.m_activeStateCheckBox.MaximumSize = new System.Drawing.Size(19, 0);
            this.m_activeStateCheckBox.Name = "m_activeStateCheckBox";
            this.m_activeStateCheckBox.Padding = new Padding(4, 0, 0, 0);
            this.m_activeStateCheckBox.Size = new System.Drawing.Size(19, 22);
            this.m_activeStateCheckBox.TabIndex = 0;
            this.m_activeStateCheckBox.UseVisualStyleBackColor = true;
            // 
            // m_propertyLabel
            // 
            this.m_propertyLabel.AutoSize = true;
            this.m_propertyLabel.Dock = DockStyle.Fill;
            this.m_propertyLabel.Location = new System.Drawing.Point(27, 0);
            this.m_propertyLabel.Margin = new Padding(4, 0, 4, 0);
            this.m_propertyLabel.Name = "m_propertyLabel";
            this.m_propertyLabel.Size = new System.Drawing.Size(87, 31);
            this.m_propertyLabel.TabIndex = 1;
            this.m_propertyLabel.Text = "Property Name";
            this.m_propertyLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // m_propertyContent
            // 
            this.m_propertyContent.Dock = DockStyle.Fill;
            this.m_propertyContent.DropDownStyle = ComboBoxStyle.DropDownList;
            this.m_propertyContent.FormattingEnabled = true;
            this.m_propertyContent.Location = new System.Drawing.Point(122, 3);
            this.m_propertyContent.Margin = new Padding(4, 3, 4, 3);
            this.m_propertyContent.Name = "m_propertyContent";
            this.m_propertyContent.Size = new System.Drawing.Size(129, 23);
            this.m_propertyContent.TabIndex = 2;
            this.m_propertyContent.SelectedIndexChanged += m_propertyContent_SelectedIndexChanged;
            // 
            // OptionsPropertyWithExButtonView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.Controls.Add(this.m_layoutPanel);
            this.Margin = new Padding(0);
            this.Name = "OptionsPropertyWithExButtonView";
            this.Size = new System.Drawing.Size(344, 31);
            this.m_layoutPanel.ResumeLayout(false);
            this.m_layoutPanel.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
