using calnera.analysis;
using calnera.analysisui.settings;
using calnera.browser;
using calnera.shareui.controls;
using calnera.units;
using BrowserControls;
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Windows.Forms;

namespace analysis.operations.ui.grouping
{
  public class GroupByFeatureInitForm : WizardDialog
  {
    public GroupByFeatureInitForm ()
    {
      InitializeComponent();
      m_messageText = InfoMessage;
      StartPosition = FormStartPosition.CenterParent;
      AcceptButton = ButtonPanel.FinishButton;
      AcceptButton.DialogResult = DialogResult.OK;
      CancelButton = ButtonPanel.CancelButton;
    }

    public calnera.units.UnitValue Minimum
    {
      get { return m_minField.UnitValue; }
      set { m_minField.UnitValue = value; }
    }

    public calnera.units.UnitValue Maximum
    {
      get { return m_maxField.UnitValue; }
      set { m_maxField.UnitValue = value; }
    }

    public int GroupCount
    {
      get { return (int)m_groupCountUpDown.Value; }
      set { m_groupCountUpDown.Value = value; }
    }

    public int ContextHelpId { get; set; }

    protected override void OnHelpRequested (HelpEventArgs hevent)
    {
      if (!HelpIds.IsValid( ContextHelpId ))
      {
        base.OnHelpRequested( hevent );
        return;
      }
      ContextHelpProvider.ShowHelp( ContextHelpId );
      hevent.Handled = true;
    }

    private void HandleInputValueChanged (object sender, EventArgs e)
    {
      ValidateInput();
    }

    private void HandleUnitFieldValueChanged (object sender, PropertyChangedEventArgs e)
    {
      ValidateInput();
    }

    private void ValidateInput ()
    {
      string error = string.Empty;

      if (Minimum is null || !Minimum.IsValid)
        error += $"Minimum is invalid. ";

      if (Maximum is null || !Maximum.IsValid)
        error += $"Maximum is invalid. ";

      if (Maximum is not null && Minimum is not null && Maximum.NumericBaseValue < Minimum.NumericBaseValue)
        error += $"Minimum must not be greater than maximum. ";

      if (string.IsNullOrEmpty( error ))
      {
        ButtonPanel.FinishButton.Enabled = true;
        InfoMessage = m_messageText;
        MessageStyle = InfoPanelMessageStyle.Info;
      }
      else
      {
        ButtonPanel.FinishButton.Enabled = false;
        InfoMessage = error;
        MessageStyle = InfoPanelMessageStyle.Error;
      }
    }

    protected override void Dispose (bool disposing)
    {
      if (disposing && components != null)
        components.Dispose();
      base.Dispose( disposing );
    }

    [SuppressMessage( "ReSharper", "ParameterHidesMember" )]
    [GeneratedCode( "", "" )]
    private void InitializeComponent ()
    {
      m_groupCountUpDown = new NumericUpDown();
      label1 = new Label();
      tableLayoutPanel1 = new TableLayoutPanel();
      label2 = new Label();
      label3 = new Label();
      m_maxField = new SplitUnitField();
      m_minField = new SplitUnitField();
      ( (ISupportInitialize)m_groupCountUpDown ).BeginInit();
      tableLayoutPanel1.SuspendLayout();
      SuspendLayout();
      // 
      // m_groupCountUpDown
      // 
      m_groupCountUpDown.Location = new Point( 128, 3 );
      m_groupCountUpDown.Maximum = new decimal( new[]
      {
        12,
        0,
        0,
        0
      } );
      m_groupCountUpDown.Minimum = new decimal( new[]
      {
        1,
        0,
        0,
        0
      } );
      m_groupCountUpDown.Name = "m_groupCountUpDown";
      m_groupCountUpDown.Size = new Size( 156, 20 );
      m_groupCountUpDown.TabIndex = 4;
      m_groupCountUpDown.TextAlign = HorizontalAlignment.Right;
      m_groupCountUpDown.Value = new decimal( new[]
      {
        2,
        0,
        0,
        0
      } );
      m_groupCountUpDown.ValueChanged += HandleInputValueChanged;
      // 
      // label1
      // 
      label1.Anchor = AnchorStyles.Right;
      label1.AutoSize = true;
      label1.Location = new Point( 28, 6 );
      label1.Name = "label1";
      label1.Size = new Size( 94, 13 );
      label1.TabIndex = 5;
      label1.Text = "Number of groups:";
      // 
      // tableLayoutPanel1
      // 
      tableLayoutPanel1.AutoSize = true;
      tableLayoutPanel1.AutoSizeMode = AutoSizeMode.GrowAndShrink;
      tableLayoutPanel1.ColumnCount = 2;
      tableLayoutPanel1.ColumnStyles.Add( new ColumnStyle() );
      tableLayoutPanel1.ColumnStyles.Add( new ColumnStyle( SizeType.Percent,
                                                           100F ) );
      tableLayoutPanel1.Controls.Add( label1,
                                      0,
                                      0 );
      tableLayoutPanel1.Controls.Add( m_groupCountUpDown,
                                      1,
                                      0 );
      tableLayoutPanel1.Controls.Add( label2,
                                      0,
                                      1 );
      tableLayoutPanel1.Controls.Add( label3,
                                      0,
                                      2 );
      tableLayoutPanel1.Controls.Add( m_maxField,
                                      1,
                                      2 );
      tableLayoutPanel1.Controls.Add( m_minField,
                                      1,
                                      1 );
      tableLayoutPanel1.Location = new Point( 55, 89 );
      tableLayoutPanel1.Name = "tableLayoutPanel1";
      tableLayoutPanel1.RowCount = 4;
      tableLayoutPanel1.RowStyles.Add( new RowStyle( SizeType.Percent,
                                                     100F ) );
      tableLayoutPanel1.RowStyles.Add( new RowStyle() );
      tableLayoutPanel1.RowStyles.Add( new RowStyle() );
      tableLayoutPanel1.RowStyles.Add( new RowStyle( SizeType.Absolute,
                                                     20F ) );
      tableLayoutPanel1.Size = new Size( 287, 100 );
      tableLayoutPanel1.TabIndex = 6;
      // 
      // label2
      // 
      label2.Anchor = AnchorStyles.Right;
      label2.AutoSize = true;
      label2.Location = new Point( 6, 33 );
      label2.Name = "label2";
      label2.Size = new Size( 116, 13 );
      label2.TabIndex = 6;
      label2.Text = "Minimum feature value:";
      // 
      // label3
      // 
      label3.Anchor = AnchorStyles.Right;
      label3.AutoSize = true;
      label3.Location = new Point( 3, 60 );
      label3.Name = "label3";
      label3.Size = new Size( 119, 13 );
      label3.TabIndex = 7;
      label3.Text = "Maximum feature value:";
      // 
      // m_maxField
      // 
      m_maxField.AutoSizeMode = AutoSizeMode.GrowAndShrink;
      m_maxField.Location = new Point( 128, 56 );
      m_maxField.MinimumSize = new Size( 20, 21 );
      m_maxField.Name = "m_maxField";
      m_maxField.NumberFormat = null;
      m_maxField.Size = new Size( 156, 21 );
      m_maxField.TabIndex = 9;
      m_maxField.UnitValue = null;
      m_maxField.UnitValuePropertyChanged += HandleUnitFieldValueChanged;
      // 
      // m_minField
      // 
      m_minField.AutoSizeMode = AutoSizeMode.GrowAndShrink;
      m_minField.Location = new Point( 128, 29 );
      m_minField.MinimumSize = new Size( 20, 21 );
      m_minField.Name = "m_minField";
      m_minField.NumberFormat = null;
      m_minField.Size = new Size( 156, 21 );
      m_minField.TabIndex = 8;
      m_minField.UnitValue = null;
      m_minField.UnitValuePropertyChanged += HandleUnitFieldValueChanged;
      // 
      // GroupByFeatureInitForm
      // 
      AutoScaleDimensions = new SizeF( 6F, 13F );
      AutoScaleMode = AutoScaleMode.Font;
      ClientSize = new Size( 404, 244 );
      Controls.Add( tableLayoutPanel1 );
      FinishButtonText = "&OK";
      InfoHeader = "Define groups based on feature values";
      InfoMessage = "The number of groups represent the number of bins (or intervals) into which " +
                    "objects between your min and max feature values will be categorized";
      Name = "GroupByFeatureInitForm";
      Text = "Create Groups";
      Controls.SetChildIndex( tableLayoutPanel1,
                              0 );
      ( (ISupportInitialize)m_groupCountUpDown ).EndInit();
      tableLayoutPanel1.ResumeLayout( false );
      tableLayoutPanel1.PerformLayout();
      ResumeLayout( false );
      PerformLayout();
    }

    private string m_messageText;
    private IContainer components;
    private NumericUpDown m_groupCountUpDown;
    private Label label1;
    private TableLayoutPanel tableLayoutPanel1;
    private Label label2;
    private Label label3;
    private SplitUnitField m_minField;
    private SplitUnitField m_maxField;
  }
}
