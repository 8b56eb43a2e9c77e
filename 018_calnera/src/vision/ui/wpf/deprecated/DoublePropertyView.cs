/*
 * Shows one floating-point property from the model as a labelled numeric spin box and keeps the
 * two in step in both directions. Edits in the box are written back through DoubleProperty, and
 * model change notifications are routed by property name to UpdateName, UpdateValue or
 * UpdateTooltip. UpdateValue maps the model's nullable double bounds onto the control's decimal
 * range, clamping wherever the decimal type cannot hold a value. The flags m_updatingUI and
 * m_updatingProperty, shared with the base view, keep each direction of the update from looping
 * back into the other.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;
using calnera.analysis.ui.wpf;
using BrowserControls;

namespace calnera.vision.ui.wpf.deprecated {
  public class DoublePropertyView : PropertyView {
    private System.ComponentModel.IContainer components = null;
    private System.Windows.Forms.TableLayoutPanel m_layoutPanel;
    private System.Windows.Forms.Label m_propertyLabel;
    private System.Windows.Forms.CheckBox m_toolCheckBoxButton;
    private System.Windows.Forms.Button m_lockButton;
    private System.Windows.Forms.CheckBox m_activeStateCheckBox;
    private System.Windows.Forms.NumericUpDown m_propertyContent;

    /// <summary>
    /// Yields null when the bound model is not a DoublePropertyModel, so every member that reads it
    /// assumes the constructor's argument type.
    /// </summary>
    public calnera.analysis.ui.wpf.DoublePropertyModel DoubleProperty {
      get {
        return Property as calnera.analysis.ui.wpf.DoublePropertyModel;

      }
    }

    /// <summary>
    /// A hidden label, one whose model has no name, takes up no width.
    /// </summary>
    public override int MinimumLabelWidth {
      get {
        if (!m_propertyLabel.Visible) {
          return 0;
        }
        return IncreaseMinimumLabelWidth(m_propertyLabel.PreferredWidth);
      }
    }

    public override int LabelWidth {
      get {
        return IncreaseMinimumLabelWidth(m_propertyLabel.MinimumSize.Width);
      }
      set {
        m_propertyLabel.MinimumSize = new Size(DecreaseMinimumLabelWidth(value), 0);
      }
    }
    protected override CheckBox ActiveStatusCheckBox {
      get { return m_activeStateCheckBox; }
    }

    protected override CheckBox ToolCheckBox {
      get { return m_toolCheckBoxButton; }
    }

    public DoublePropertyView(calnera.analysis.ui.wpf.DoublePropertyModel property)
      : base(property) {
      InitializeComponent();
    }

    /// <summary>
    /// Skipped while m_updatingUI is set; m_updatingProperty is raised around the model write and
    /// cleared in finally, even if the setter throws.
    /// </summary>
    private void m_propertyContent_ValueChanged(object sender, EventArgs e) {
      if (m_updatingUI)
        return;

      try {
        m_updatingProperty = true;

        DoubleProperty.Value = (double)m_propertyContent.Value;
        UpdateTooltip();

      } finally {
        m_updatingProperty = false;
      }
    }

    protected override void PerformInitialization() {
      base.PerformInitialization();

      UpdateName();
      UpdateValue();
      UpdateTooltip();
      m_propertyContent.Enabled = ContentEnabled;
    }

    protected override void HandlePropertyChanged(PropertyChangedEventArgs e) {
      base.HandlePropertyChanged(e);
      switch (e.PropertyName) {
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

      // Runs after every notification, whatever its name, so the enabled state follows any model
      // change.
      m_propertyContent.Enabled = ContentEnabled;
    }

    private void UpdateName() {
      if (string.IsNullOrEmpty(Property.Name)) {
        m_propertyLabel.Visible = false;
      } else {
        m_propertyLabel.Visible = true;
        m_propertyLabel.Text = PrepareTextForLabel(Property.Name);
      }
    }

    /// <summary>
    /// Unset bounds fall back to plus or minus decimal.MaxValue. A bound at or beyond the decimal
    /// range is clamped to its edge first, because casting such a double to decimal throws
    /// OverflowException.
    /// </summary>
    private void UpdateValue() {

      const decimal decimalMaximum = decimal.MaxValue;
      decimal currentMax = decimalMaximum;
      const decimal decimalMinimum = 0 - decimalMaximum;
      decimal currentMin = decimalMinimum;

      if (DoubleProperty.Minimum.HasValue) {
        if (DoubleProperty.Minimum.Value <= -7.922816251426434E+28) {
          currentMin = decimalMinimum;

        } else if (DoubleProperty.Minimum.Value >= 7.922816251426434E+28) {
          currentMin = decimalMaximum;

        } else {
          currentMin = (decimal)(DoubleProperty.Minimum.Value);
        }
      }

      if (DoubleProperty.Maximum.HasValue) {
        if (DoubleProperty.Maximum.Value <= -7.922816251426434E+28) {
          currentMax = decimalMinimum;

        } else if (DoubleProperty.Maximum.Value >= 7.922816251426434E+28) {
          currentMax = decimalMaximum;

        } else {
          currentMax = (decimal)(DoubleProperty.Maximum.Value);
          
        }
      }

      // An inverted range is collapsed onto the maximum: Minimum 5 and Maximum 2 give a range of 2
      // to 2.
      if (currentMin > currentMax)
        currentMin = currentMax;

      // The bounds are set before Value because NumericUpDown throws ArgumentOutOfRangeException
      // for a value outside its current range.
      m_propertyContent.Minimum = currentMin;
      m_propertyContent.Maximum = currentMax;

      // The model value is clamped only in the control, not in the model: a value of 12.5 with a
      // maximum of 10 shows 10.
      if (DoubleProperty.Value <= (double)currentMin) {
        m_propertyContent.Value = m_propertyContent.Minimum;
      } else if (DoubleProperty.Value >= (double)currentMax) {
        m_propertyContent.Value = m_propertyContent.Maximum;
      } else {
        m_propertyContent.Value = (decimal)DoubleProperty.Value;
      }
    }

    private void UpdateTooltip() {
      SetToolTip(m_propertyLabel, Property.Description);
      SetToolTip(m_propertyContent, Property.Description);
    }

    protected override void HandleErrorsChangedCore(object sender, DataErrorsChangedEventArgs e) {
      base.HandleErrorsChangedCore(sender, e);

      // A model with errors tints the box with the error colour; clearing the errors restores the
      // default background.
      if (Property.HasErrors)
        m_propertyContent.BackColor = InfoPanel.ErrorBorderColor;
      else
        m_propertyContent.ResetBackColor();
    }

    /// <summary> 
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing) {
      if (disposing && (components != null)) {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Komponenten-Designer generierter Code

    /// <summary> 
    /// Erforderliche Methode für die Designerunterstützung. 
    /// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
    /// </summary>
    private void InitializeComponent() {
      this.m_layoutPanel = new System.Windows.Forms.TableLayoutPanel();
      this.m_propertyLabel = new System.Windows.Forms.Label();
      this.m_activeStateCheckBox = new System.Windows.Forms.CheckBox();
      this.m_lockButton = new System.Windows.Forms.Button();
      this.m_toolCheckBoxButton = new System.Windows.Forms.CheckBox();
      this.m_propertyContent = new System.Windows.Forms.NumericUpDown();
      this.m_layoutPanel.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.m_propertyContent)).BeginInit();
      this.SuspendLayout();
      // 
      // m_layoutPanel
      // 
      this.m_layoutPanel.AutoSize = true;
      this.m_layoutPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
      this.m_layoutPanel.ColumnCount = 6;
      this.m_layoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
      this.m_layoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
      this.m_layoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
      this.m_layoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
      this.m_layoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
      this.m_layoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 4F));
      this.m_layoutPanel.Controls.Add(this.m_propertyLabel, 1, 0);
      this.m_layoutPanel.Controls.Add(this.m_activeStateCheckBox, 0, 0);
      this.m_layoutPanel.Controls.Add(this.m_lockButton, 4, 0);
      this.m_layoutPanel.Controls.Add(this.m_toolCheckBoxButton, 3, 0);
      this.m_layoutPanel.Controls.Add(this.m_propertyContent, 2, 0);
      this.m_layoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
      this.m_layoutPanel.Location = new System.Drawing.Point(0, 0);
      this.m_layoutPanel.Name = "m_layoutPanel";
      this.m_layoutPanel.RowCount = 1;
      this.m_layoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 27F));
      this.m_layoutPanel.Size = new System.Drawing.Size(278, 27);
      this.m_layoutPanel.TabIndex = 0;
      // 
      // m_propertyLabel
      // 
      this.m_propertyLabel.AutoSize = true;
      this.m_propertyLabel.Dock = System.Windows.Forms.DockStyle.Fill;
      this.m_propertyLabel.Location = new System.Drawing.Point(22, 0);
      this.m_propertyLabel.Name = "m_propertyLabel";
      this.m_propertyLabel.Size = new System.Drawing.Size(75, 27);
      this.m_propertyLabel.TabIndex = 1;
      this.m_propertyLabel.Text = "Property Label";
      this.m_propertyLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
      // 
      // m_activeStateCheckBox
      // 
      this.m_activeStateCheckBox.AutoSize = true;
      this.m_activeStateCheckBox.Dock = System.Windows.Forms.DockStyle.Fill;
      this.m_activeStateCheckBox.Location = new System.Drawing.Point(3, 5);
      this.m_activeStateCheckBox.Margin = new System.Windows.Forms.Padding(3, 5, 0, 3);
      this.m_activeStateCheckBox.MaximumSize = new System.Drawing.Size(16, 0);
      this.m_activeStateCheckBox.Name = "m_activeStateCheckBox";
      this.m_activeStateCheckBox.Padding = new System.Windows.Forms.Padding(3, 0, 0, 0);
      this.m_activeStateCheckBox.Size = new System.Drawing.Size(16, 19);
      this.m_activeStateCheckBox.TabIndex = 0;
      this.m_activeStateCheckBox.UseVisualStyleBackColor = true;

      this.m_lockButton.Dock = System.Windows.Forms.DockStyle.Fill;
      this.m_lockButton.Image = calnera.analysis.ui.Properties.Resources.Link;
      this.m_lockButton.Location = new System.Drawing.Point(250, 2);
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
      this.m_toolCheckBoxButton.Dock = System.Windows.Forms.DockStyle.Fill;
      this.m_toolCheckBoxButton.Image = calnera.analysis.ui.Properties.Resources.intensity_tool_icon_16;
      this.m_toolCheckBoxButton.Location = new System.Drawing.Point(226, 2);
      this.m_toolCheckBoxButton.Margin = new System.Windows.Forms.Padding(0, 2, 2, 3);
      this.m_toolCheckBoxButton.MaximumSize = new System.Drawing.Size(22, 23);
      this.m_toolCheckBoxButton.MinimumSize = new System.Drawing.Size(22, 23);
      this.m_toolCheckBoxButton.Name = "m_toolCheckBoxButton";
      this.m_toolCheckBoxButton.Size = new System.Drawing.Size(22, 23);
      this.m_toolCheckBoxButton.TabIndex = 3;
      this.m_toolCheckBoxButton.UseVisualStyleBackColor = true;
      // 
      // m_propertyContent
      // 
      this.m_propertyContent.DecimalPlaces = 4;
      this.m_propertyContent.Dock = System.Windows.Forms.DockStyle.Fill;
      this.m_propertyContent.Increment = new decimal(new int[] {
            1,
            0,
            0,
            65536});
      this.m_propertyContent.Location = new System.Drawing.Point(103, 3);
      this.m_propertyContent.Maximum = new decimal(new int[] {
            10000,
            0,
            0,
            0});
      this.m_propertyContent.Minimum = new decimal(new int[] {
            10000,
            0,
            0,
            -2147483648});
      this.m_propertyContent.Name = "m_propertyContent";
      this.m_propertyContent.Size = new System.Drawing.Size(120, 20);
      this.m_propertyContent.TabIndex = 2;
      this.m_propertyContent.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
      this.m_propertyContent.ValueChanged += new System.EventHandler(this.m_propertyContent_ValueChanged);
      // 
      // DoublePropertyView
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.AutoSize = true;
      this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
      this.Controls.Add(this.m_layoutPanel);
      this.Name = "DoublePropertyView";
      this.Size = new System.Drawing.Size(278, 27);
      this.m_layoutPanel.ResumeLayout(false);
      this.m_layoutPanel.PerformLayout();
      ((System.ComponentModel.ISupportInitialize)(this.m_propertyContent)).EndInit();
      this.ResumeLayout(false);
      this.PerformLayout();

    }

    #endregion
  }
}
