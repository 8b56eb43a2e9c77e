namespace calnera.data.transformation.control.interaction;

using calnera.shareui.controls;
using System.ComponentModel;
using System.Windows.Forms;

partial class CompactResizeControl
{
#pragma warning disable IDE1006 // Naming Styles
  private System.ComponentModel.IContainer components = null;

  /// <summary> 
  /// Clean up any resources being used.
  /// </summary>
  protected override void Dispose(bool disposing)
  {
    if (disposing && (components != null))
    {
      components.Dispose();
    }
    base.Dispose(disposing);
  }

  #region Component Designer generated code

  /// <summary> 
  /// Required method for Designer support - do not modify 
  /// the contents of this method with the code editor.
  /// </summary>
  private void InitializeComponent()
  {
    m_interpolationComboBox = new BrowserControls.SafeComboBox();
    label11 = new Label();
    label6 = new Label();
    label5 = new Label();
    label4 = new Label();
    m_resetScalingButton = new Button();
    m_yAxisPercentage = new NumericUpDown();
    m_planesPercentage = new NumericUpDown();
    m_xAxisPercentage = new NumericUpDown();
    label1 = new Label();
    label3 = new Label();
    label2 = new Label();
    panel1 = new Panel();
    panel2 = new Panel();
    panel3 = new Panel();
    m_sizeUnitTextBox = new UnitTextBox();
    label12 = new Label();
    label7 = new Label();
    ((System.ComponentModel.ISupportInitialize)m_yAxisPercentage).BeginInit();
    ((System.ComponentModel.ISupportInitialize)m_planesPercentage).BeginInit();
    ((System.ComponentModel.ISupportInitialize)m_xAxisPercentage).BeginInit();
    panel1.SuspendLayout();
    panel2.SuspendLayout();
    panel3.SuspendLayout();
    SuspendLayout();
    // 
    // m_interpolationComboBox
    // 
    m_interpolationComboBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
    m_interpolationComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
    m_interpolationComboBox.FormattingEnabled = true;
    m_interpolationComboBox.Location = new System.Drawing.Point(122, 30);
    m_interpolationComboBox.Name = "m_interpolationComboBox";
    m_interpolationComboBox.Size = new System.Drawing.Size(255, 21);
    m_interpolationComboBox.TabIndex = 1;
    m_interpolationComboBox.SelectedIndexChanged += m_interpolationComboBox_SelectedIndexChanged;
    // 
    // label11
    // 
    label11.AutoSize = true;
    label11.Location = new System.Drawing.Point(3, 33);
    label11.Name = "label11";
    label11.Size = new System.Drawing.Size(65, 13);
    label11.TabIndex = 0;
    label11.Text = "Interpolation";
    // 
    // label6
    // 
    label6.Anchor = AnchorStyles.Top | AnchorStyles.Right;
    label6.AutoSize = true;
    label6.Location = new System.Drawing.Point(363, 9);
    label6.Name = "label6";
    label6.Size = new System.Drawing.Size(15, 13);
    label6.TabIndex = 10;
    label6.Text = "%";
    // 
    // label5
    // 
    label5.Anchor = AnchorStyles.Top;
    label5.AutoSize = true;
    label5.Location = new System.Drawing.Point(221, 9);
    label5.Name = "label5";
    label5.Size = new System.Drawing.Size(15, 13);
    label5.TabIndex = 7;
    label5.Text = "%";
    //
    // label4
    // 
    label4.AutoSize = true;
    label4.Location = new System.Drawing.Point(81, 9);
    label4.Name = "label4";
    label4.Size = new System.Drawing.Size(15, 13);
    label4.TabIndex = 4;
    label4.Text = "%";
    // 
    // m_resetScalingButton
    // 
    m_resetScalingButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
    m_resetScalingButton.Image = calnera.data.transformation.Properties.Resources.reset;
    m_resetScalingButton.Location = new System.Drawing.Point(386, 7);
    m_resetScalingButton.Name = "m_resetScalingButton";
    m_resetScalingButton.Size = new System.Drawing.Size(20, 20);
    m_resetScalingButton.TabIndex = 11;
    m_resetScalingButton.UseVisualStyleBackColor = true;
    m_resetScalingButton.Click += resetClicked;
    // 
    // m_yAxisPercentage
    // 
    m_yAxisPercentage.Anchor = AnchorStyles.Top;
    m_yAxisPercentage.DecimalPlaces = 2;
    m_yAxisPercentage.Location = new System.Drawing.Point(157, 7);
    m_yAxisPercentage.Maximum = new decimal(new int[] { 1600, 0, 0, 0 });
    m_yAxisPercentage.Name = "m_yAxisPercentage";
    m_yAxisPercentage.Size = new System.Drawing.Size(64, 20);
    m_yAxisPercentage.TabIndex = 6;
    m_yAxisPercentage.TextAlign = HorizontalAlignment.Right;
    m_yAxisPercentage.Value = new decimal(new int[] { 100, 0, 0, 0 });
    m_yAxisPercentage.ValueChanged += m_yAxisPercentage_ValueChanged;
    m_yAxisPercentage.Enter += numericEnter;
    m_yAxisPercentage.Leave += numericLeft;
    // 
    // m_planesPercentage
    // 
    m_planesPercentage.Anchor = AnchorStyles.Top | AnchorStyles.Right;
    m_planesPercentage.DecimalPlaces = 2;
    m_planesPercentage.Location = new System.Drawing.Point(299, 7);
    m_planesPercentage.Maximum = new decimal(new int[] { 1600, 0, 0, 0 });
    m_planesPercentage.Name = "m_planesPercentage";
    m_planesPercentage.Size = new System.Drawing.Size(64, 20);
    m_planesPercentage.TabIndex = 9;
    m_planesPercentage.TextAlign = HorizontalAlignment.Right;
    m_planesPercentage.Value = new decimal(new int[] { 100, 0, 0, 0 });
    m_planesPercentage.ValueChanged += m_planesPercentage_ValueChanged;
    m_planesPercentage.Enter += numericEnter;
    m_planesPercentage.Leave += numericLeft;
    // 
    // m_xAxisPercentage
    // 
    m_xAxisPercentage.DecimalPlaces = 2;
    m_xAxisPercentage.Location = new System.Drawing.Point(17, 7);
    m_xAxisPercentage.Maximum = new decimal(new int[] { 1600, 0, 0, 0 });
    m_xAxisPercentage.Name = "m_xAxisPercentage";
    m_xAxisPercentage.Size = new System.Drawing.Size(64, 20);
    m_xAxisPercentage.TabIndex = 3;
    m_xAxisPercentage.TextAlign = HorizontalAlignment.Right;
    m_xAxisPercentage.Value = new decimal(new int[] { 100, 0, 0, 0 });
    m_xAxisPercentage.ValueChanged += m_xAxisPercentage_ValueChanged;
    m_xAxisPercentage.Enter += numericEnter;
    m_xAxisPercentage.Leave += numericLeft;
    // 
    // label1
    // 
    label1.AutoSize = true;
    label1.Location = new System.Drawing.Point(3, 9);
    label1.Name = "label1";
    label1.Size = new System.Drawing.Size(14, 13);
    label1.TabIndex = 2;
    label1.Text = "X";
    // 
    // label3
    // 
    label3.Anchor = AnchorStyles.Top | AnchorStyles.Right;
    label3.AutoSize = true;
    label3.Location = new System.Drawing.Point(285, 9);
    label3.Name = "label3";
    label3.Size = new System.Drawing.Size(14, 13);
    label3.TabIndex = 8;
    label3.Text = "Z";
    // 
    // label2
    // 
    label2.Anchor = AnchorStyles.Top;
    label2.AutoSize = true;
    label2.Location = new System.Drawing.Point(143, 9);
    label2.Name = "label2";
    label2.Size = new System.Drawing.Size(14, 13);
    label2.TabIndex = 5;
    label2.Text = "Y";
    // 
    // panel1
    // 
    panel1.Controls.Add(label7);
    panel1.Controls.Add(m_interpolationComboBox);
    panel1.Controls.Add(label11);
    panel1.Dock = DockStyle.Top;
    panel1.Location = new System.Drawing.Point(0, 0);
    panel1.Name = "panel1";
    panel1.Size = new System.Drawing.Size(409, 56);
    panel1.TabIndex = 5;
    // 
    // panel2
    // 
    panel2.Controls.Add(label3);
    panel2.Controls.Add(label2);
    panel2.Controls.Add(label6);
    panel2.Controls.Add(label1);
    panel2.Controls.Add(label5);
    panel2.Controls.Add(m_xAxisPercentage);
    panel2.Controls.Add(label4);
    panel2.Controls.Add(m_planesPercentage);
    panel2.Controls.Add(m_resetScalingButton);
    panel2.Controls.Add(m_yAxisPercentage);
    panel2.Dock = DockStyle.Top;
    panel2.Location = new System.Drawing.Point(0, 56);
    panel2.Margin = new System.Windows.Forms.Padding(0);
    panel2.Name = "panel2";
    panel2.Size = new System.Drawing.Size(409, 33);
    panel2.TabIndex = 6;
    // 
    // panel3
    // 
    panel3.Controls.Add(m_sizeUnitTextBox);
    panel3.Controls.Add(label12);
    panel3.Dock = DockStyle.Top;
    panel3.Location = new System.Drawing.Point(0, 89);
    panel3.Name = "panel3";
    panel3.Size = new System.Drawing.Size(409, 30);
    panel3.TabIndex = 7;
    // 
    // m_sizeUnitTextBox
    // 
    m_sizeUnitTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
    m_sizeUnitTextBox.AutoSizeMode = AutoSizeMode.GrowAndShrink;
    m_sizeUnitTextBox.Location = new System.Drawing.Point(122, 5);
    m_sizeUnitTextBox.MinimumSize = new System.Drawing.Size(20, 21);
    m_sizeUnitTextBox.Name = "m_sizeUnitTextBox";
    m_sizeUnitTextBox.NumberFormat = "";
    m_sizeUnitTextBox.Size = new System.Drawing.Size(255, 21);
    m_sizeUnitTextBox.TabIndex = 27;
    m_sizeUnitTextBox.UnitValue = null;
    m_sizeUnitTextBox.UnitValuePropertyChanged += m_sizeUnitTextBox_UnitValuePropertyChanged;
    m_sizeUnitTextBox.Leave += m_sizeUnitTextBox_Leave;
    // 
    // label12
    // 
    label12.AutoSize = true;
    label12.Location = new System.Drawing.Point(3, 9);
    label12.Name = "label12";
    label12.Size = new System.Drawing.Size(61, 13);
    label12.TabIndex = 26;
    label12.Text = "Target Size";
    // 
    // label7
    // 
    label7.AutoSize = true;
    label7.Location = new System.Drawing.Point(3, 7);
    label7.Name = "label7";
    label7.Size = new System.Drawing.Size(91, 13);
    label7.TabIndex = 2;
    label7.Text = "Additional Resampling";
    // 
    // CompactResizeControl
    // 
    AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
    AutoScaleMode = AutoScaleMode.Font;
    AutoSize = true;
    Controls.Add(panel3);
    Controls.Add(panel2);
    Controls.Add(panel1);
    Name = "CompactResizeControl";
    Size = new System.Drawing.Size(409, 119);
    ((System.ComponentModel.ISupportInitialize)m_yAxisPercentage).EndInit();
    ((System.ComponentModel.ISupportInitialize)m_planesPercentage).EndInit();
    ((System.ComponentModel.ISupportInitialize)m_xAxisPercentage).EndInit();
    panel1.ResumeLayout(false);
    panel1.PerformLayout();
    panel2.ResumeLayout(false);
    panel2.PerformLayout();
    panel3.ResumeLayout(false);
    panel3.PerformLayout();
    ResumeLayout(false);
  }

  private BrowserControls.SafeComboBox m_interpolationComboBox;
  private Label label11;
  private Label label6;
  private Label label5;
  private Label label4;
  private Button m_resetScalingButton;
  private NumericUpDown m_yAxisPercentage;
  private NumericUpDown m_planesPercentage;
  private NumericUpDown m_xAxisPercentage;
  private Label label1;
  private Label label3;
  private Label label2;
  private Panel panel1;
  private Panel panel2;
  private Panel panel3;
  private UnitTextBox m_sizeUnitTextBox;
  private Label label12;
  private Label label7;
  #endregion
}
