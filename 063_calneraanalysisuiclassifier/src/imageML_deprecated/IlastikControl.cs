/*
 * A WinForms settings panel for an Ilastik segmentation operation that shows one of two layouts.
 * Without a training configuration it shows a start table holding only the load button. Once a
 * configuration is present it shows a main panel with the training name, a one-line summary and a
 * multichannel selector. UpdateTrainingPanelUI switches between the two layouts, and
 * UpdateVisibility collapses the summary row whenever no configuration is present.
 * UpdateUIControls maps each settings change onto refreshes of the channel selector. m_drawBorder
 * is set by the layout switch and read by the name label's paint handler.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;
using calnera.analysis.classifier.operation.vigra;
using calnera.analysis.classifier;
using calnera.analysis.classifier.model;
using calnera.analysis.core;
// using calnera.analysis.ui.classifier.lib;
// using calnera.analysis.config;
using BrowserControls;
using TeltaTec.Resources;

namespace calnera.analysis.ui.classifier.imageML_deprecated;

public class IlastikControl : IlastikBaseControl, IOutputSettingsControl
{
    private System.ComponentModel.IContainer components;

    private System.Windows.Forms.Label m_infoLabel;
    private System.Windows.Forms.TableLayoutPanel mainPanel;
    private System.Windows.Forms.TableLayoutPanel buttonLabelPanel;
    private System.Windows.Forms.Label m_trainingLabel;
    private System.Windows.Forms.Label m_channelLabel;
    private System.Windows.Forms.Panel m_trainingPanel;

    private IlastikMultiChannelSelector m_channelSelectionControl;
    private System.Windows.Forms.Button m_multiChannelSelectionButton;
    private BrowserControls.BrowserToolStrip miniToolStrip;

    private System.Windows.Forms.ToolTip toolTip1;

    private PaletteSettingsToolStrip m_openButton;
    private TableLayoutPanel StartTableLayyout;
    private System.Windows.Forms.Label m_trainingNameLabel;
    /// <summary>
    /// Initializes a new instance of the <see cref="IlastikControl"/> class.
    /// </summary>
    public IlastikControl()
    {
        // InitializeComponent has to run first, because UpdateVisibility indexes
        // mainPanel.RowStyles, which are created there.
        InitializeComponent();
        UpdateVisibility();

        // The import icon becomes index 0 of a new image list, which the settings button selects
        // below; opening its drop-down runs OpenButton_Click.
        this.m_openButton.ImageList = new System.Windows.Forms.ImageList();
        this.m_openButton.ImageList.Images.Add(Images16.FileImport);
        
        this.m_openButton.SettingsButton.DropDownOpening += new System.EventHandler(this.OpenButton_Click);
        this.m_openButton.SettingsButton.ImageIndex = 0;

        // The starting width is stored so that GetPreferredSize can detect later resizes.
        m_lastWidth = Width;
        m_channelSelectionControl.UpdateChannelSelection(false);
    }

    public override IlastikMultiChannelSelector IlastikMultiChannelSelector
    {
        get
        {
            return this.m_channelSelectionControl;
        }
    }

    public override PaletteSettingsToolStrip OpenButton
    {
        get
        {
            return m_openButton;
        }
    }

    public override Size GetPreferredSize(Size proposedSize)
    {
        // no training selected:
        if (m_MLoperation?.Configuration == null)
        {
            // The height is fixed at 30 whatever height is proposed, which fits only the start
            // row.
            return new Size(proposedSize.Width, 30);
        }
        
        // Channel selection is redone only when the width has changed since the last call; a
        // change from 189 to 250 triggers one update and stores 250.
        if (m_lastWidth != Width)
        {
            this.m_channelSelectionControl.UpdateChannelSelection(false);
            m_lastWidth = Width;
        }
    
        return base.GetPreferredSize(proposedSize);
    }
    
    public override void InitializeOperation()
    {
        // Connects the operation's first input port through the shared helper.
        SettingsControlGeneralInitializations.ConnectInputPort(this.m_operation.InputPorts[0], 1, 0);
    }

    public override void UpdateUIControls(SettingsControlChanges changes)
    {
        // Returns early while the operation itself is being updated, so changes this control makes
        // do not loop back into it.
        if (m_operation == null || m_isUpdatingOperation)
        {
            return;
        }
        IlastikSegmentationOperation vigraSegOp = (IlastikSegmentationOperation)this.m_operation;
        // SetChannelOpenInPipeline acts as a one-shot request: the adapter is refreshed once and
        // the flag is cleared.
        if ((vigraSegOp != null) && (vigraSegOp.SetChannelOpenInPipeline))
        {
            this.m_channelSelectionControl.RefreshAdapater();
            vigraSegOp.SetChannelOpenInPipeline = false;
        }

        // Channel matching waits until the primary input is connected, and the flag is then
        // cleared so the matching runs only once.
        if (this.m_performChannelMatchWhenConnected && this.m_operation.GetPrimaryInputPort().IsConnected)
        {
            this.m_channelSelectionControl.PerformChannelMatching();
            this.m_performChannelMatchWhenConnected = false;
        }

        // Each comparison is an equality test, so at most one of these three branches runs per
        // call.
        if (changes == SettingsControlChanges.PARAMETER_NEWTESTIMAGE)
        {
            this.m_channelSelectionControl.OnPipelineChanged(null, null);
            this.m_channelSelectionControl.UpdateChannelSelection(false);
        }

        if (changes == SettingsControlChanges.PARAMETER_NUMBER_OF_INPUTCHANNELS_CHANGED)
        {
            // update mapping
            this.m_channelSelectionControl.UpdateChannelSelection(false);
        }

        if (changes == SettingsControlChanges.PARAMETER_CHANNELMAPPING_CHANGED)
        {
            this.m_channelSelectionControl.UpdateChannelSelection(false);
        }
        
        // Row visibility is recomputed on every call that is not skipped, even when no branch
        // above matched.
        UpdateVisibility();
    }

    protected override void OnBackColorChanged(EventArgs e)
    {
        base.OnBackColorChanged(e);
        m_openButton.BackColor = BackColor;
        // The name label stays near-white whatever colour the control has.
        m_trainingNameLabel.BackColor = Color.FromArgb(255,250,250,250);
    }
    protected override void UpdateTrainingPanelUI(VigraConfiguration configuration = null)
    {
        // A null configuration selects the start layout.
        if (configuration != null)
        {
            StartTableLayyout.Visible = false;
            mainPanel.Visible = true;
            
            // extend width of trainingName/Button
            mainPanel.SetColumnSpan(this.buttonLabelPanel, 3);
            // Widens buttonLabelPanel over three columns and the name label over two.
            buttonLabelPanel.SetColumnSpan(m_trainingNameLabel, 2);
            
            // update text
            this.m_trainingNameLabel.Text = configuration.Name;
            // With 3 channels, 3D features and a FeatureZoom of 0.5, the summary reads "3 channel,
            // 3D features, 50% scaling".
            String text = configuration.Channels.Count().ToString() + " channel, ";
            if (configuration.Use3DFeatures)
            {
                text += "3D features, ";
            }
            else
            {
                text += "2D features, ";
            }
            
            text += (configuration.FeatureZoom * 100).ToString() + "% scaling";
            
            this.m_infoLabel.Text = text;
            m_trainingNameLabel.TextAlign = ContentAlignment.MiddleLeft;
            
            //place button
            m_openButton.Anchor = AnchorStyles.None;
            
            // The border is drawn only in the start layout.
            m_drawBorder = false;
            
            // column widths
            mainPanel.ColumnStyles[0].SizeType = SizeType.AutoSize;
            // Column 1 takes all remaining width, and columns 0 and 2 shrink to their content.
            mainPanel.ColumnStyles[1].SizeType = SizeType.Percent;
            mainPanel.ColumnStyles[1].Width = 100;
            mainPanel.ColumnStyles[2].SizeType = SizeType.AutoSize;
        }
        else
        {
            StartTableLayyout.Visible = true;
            mainPanel.Visible = false;
            
            // start table
            m_openButton.Anchor = AnchorStyles.Left;
            m_drawBorder = true;
            
            // The start layout splits the columns 30/40/30 percent.
            mainPanel.ColumnStyles[0].SizeType = SizeType.Percent;
            mainPanel.ColumnStyles[0].Width = 30;
            mainPanel.ColumnStyles[1].SizeType = SizeType.Percent;
            mainPanel.ColumnStyles[1].Width = 40;
            mainPanel.ColumnStyles[2].SizeType = SizeType.Percent;
            mainPanel.ColumnStyles[2].Width = 30;

            // Resets the spans to 1, undoing the widening applied when a configuration is shown.
            mainPanel.SetColumnSpan(this.buttonLabelPanel, 1);
            buttonLabelPanel.SetColumnSpan(m_trainingNameLabel, 1);
            
        }
    }

    private void trainingNameLabel_Paint(object sender, PaintEventArgs e)
    {
        if (this.m_drawBorder)
        {
            ControlPaint.DrawBorder(e.Graphics, this.m_trainingNameLabel.DisplayRectangle, System.Drawing.SystemColors.ControlDark, ButtonBorderStyle.Solid);
        }
    }

    private void UpdateVisibility()
    {
        bool active = this.m_MLoperation?.Configuration != null;
        // Row 1 holds m_infoLabel, so a height of 0 hides the summary.
        this.mainPanel.RowStyles[1].Height = active ? 33 : 0;
    }

    /// <summary> 
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing)
    {
        // components owns the tooltip, so disposing it releases that tooltip too.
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
        this.components = new Container();
        this.mainPanel = new TableLayoutPanel();
        this.m_trainingLabel = new Label();
        this.buttonLabelPanel = new TableLayoutPanel();
        this.m_trainingNameLabel = new Label();
        this.m_infoLabel = new Label();
        this.m_channelLabel = new Label();
        this.m_channelSelectionControl = new IlastikMultiChannelSelector();
        this.m_openButton = new PaletteSettingsToolStrip();
        this.m_trainingPanel = new Panel();
        this.m_multiChannelSelectionButton = new Button();
        this.miniToolStrip = new BrowserToolStrip();
        this.toolTip1 = new ToolTip(this.components);
        this.StartTableLayyout = new TableLayoutPanel();
        this.mainPanel.SuspendLayout();
        this.buttonLabelPanel.SuspendLayout();
        this.StartTableLayyout.SuspendLayout();
        this.SuspendLayout();
        // 
        // mainPanel
        // 
        this.mainPanel.AutoSize = true;
        this.mainPanel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
        this.mainPanel.ColumnCount = 4;
        this.mainPanel.ColumnStyles.Add(new ColumnStyle());
        this.mainPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
        this.mainPanel.ColumnStyles.Add(new ColumnStyle());
        this.mainPanel.ColumnStyles.Add(new ColumnStyle());
        this.mainPanel.Controls.Add(this.m_trainingLabel, 0, 0);
        this.mainPanel.Controls.Add(this.buttonLabelPanel, 1, 0);
        this.mainPanel.Controls.Add(this.m_infoLabel, 1, 1);
        mainPanel.Controls.Add(m_channelSelectionControl, 0, 2);
        this.mainPanel.Dock = DockStyle.Fill;
        this.mainPanel.Location = new System.Drawing.Point(0, 0);
        this.mainPanel.Margin = new Padding(0, 0, 5, 0);
        this.mainPanel.Name = "mainPanel";
        this.mainPanel.RowCount = 3;
        this.mainPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 28F));
        this.mainPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 28F));
        this.mainPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 33F));
        this.mainPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 20F));
        this.mainPanel.Size = new System.Drawing.Size(189, 89);
        this.mainPanel.TabIndex = 0;
        // 
        // m_trainingLabel
        // 
        this.m_trainingLabel.AutoSize = true;
        this.m_trainingLabel.Dock = DockStyle.Fill;
        this.m_trainingLabel.Location = new System.Drawing.Point(3, 0);
        this.m_trainingLabel.MinimumSize = new System.Drawing.Size(0, 21);
        this.m_trainingLabel.Name = "m_trainingLabel";
        this.m_trainingLabel.Padding = new Padding(4, 0, 0, 0);
        this.m_trainingLabel.Size = new System.Drawing.Size(65, 28);
        this.m_trainingLabel.TabIndex = 10;
        this.m_trainingLabel.Text = "Training:";
        this.m_trainingLabel.TextAlign = ContentAlignment.MiddleLeft;
        // 
        // buttonLabelPanel
        //
        this.buttonLabelPanel.AutoSize = true;
        this.buttonLabelPanel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
        this.buttonLabelPanel.ColumnStyles.Add(new ColumnStyle());
        this.buttonLabelPanel.Controls.Add(this.m_trainingNameLabel, 0, 0);
        this.buttonLabelPanel.Dock = DockStyle.Fill;
        this.buttonLabelPanel.Location = new System.Drawing.Point(71, 0);
        this.buttonLabelPanel.Margin = new Padding(0, 0, 0, 1);
        this.buttonLabelPanel.Name = "buttonLabelPanel";
        this.buttonLabelPanel.RowCount = 1;
        this.buttonLabelPanel.RowStyles.Add(new RowStyle());
        this.buttonLabelPanel.Size = new System.Drawing.Size(83, 27);
        this.buttonLabelPanel.TabIndex = 0;
        // 
        // trainingNameLabel
        //
        this.m_trainingNameLabel.AutoEllipsis = true;
        this.m_trainingNameLabel.BackColor = Color.FromArgb(250, 250, 250);
        this.m_trainingNameLabel.Dock = DockStyle.Fill;
        this.m_trainingNameLabel.Location = new System.Drawing.Point(2, 4);
        this.m_trainingNameLabel.Margin = new Padding(2, 4, 2, 2);
        this.m_trainingNameLabel.MinimumSize = new System.Drawing.Size(0, 21);
        this.m_trainingNameLabel.Name = "m_trainingNameLabel";
        this.m_trainingNameLabel.Size = new System.Drawing.Size(79, 21);
        this.m_trainingNameLabel.TabIndex = 10;
        this.m_trainingNameLabel.Text = "Create Training";
        this.m_trainingNameLabel.TextAlign = ContentAlignment.MiddleCenter;
 
        this.m_trainingNameLabel.Paint += new PaintEventHandler(trainingNameLabel_Paint);
        // 
        // m_infoLabel
        // 
        this.m_infoLabel.AutoSize = true;
        this.mainPanel.SetColumnSpan(this.m_infoLabel, 3);
        this.m_infoLabel.Dock = DockStyle.Fill;
        this.m_infoLabel.ForeColor = System.Drawing.SystemColors.GrayText;
        this.m_infoLabel.Location = new System.Drawing.Point(74, 28);
        this.m_infoLabel.MinimumSize = new System.Drawing.Size(0, 21);
        this.m_infoLabel.Name = "m_infoLabel";
        this.m_infoLabel.Size = new System.Drawing.Size(112, 28);
        this.m_infoLabel.TabIndex = 10;
        this.m_infoLabel.Text = "Info Info";
        this.m_infoLabel.TextAlign = ContentAlignment.MiddleLeft;
        // 
        // m_channelSelectionPanel
        // 
        this.m_channelSelectionControl.AutoSize = true;
        this.mainPanel.SetColumnSpan(this.m_channelSelectionControl, 4);
        this.m_channelSelectionControl.Dock = DockStyle.Fill;
        this.m_channelSelectionControl.Location = new System.Drawing.Point(74, 59);
        this.m_channelSelectionControl.Name = "m_channelSelectionPanel";
        this.m_channelSelectionControl.Padding = new Padding(0);
        this.m_channelSelectionControl.Margin = new Padding(0);
        this.m_channelSelectionControl.Size = new System.Drawing.Size(152, 33);
        this.m_channelSelectionControl.TabIndex = 13;
        // 
        // m_OpenButton
        // 
        this.m_openButton.Anchor = AnchorStyles.None;
        this.m_openButton.BackColor = System.Drawing.SystemColors.Control;
        this.m_openButton.CanOverflow = false;
        this.m_openButton.Dock = DockStyle.None;
        this.m_openButton.GripStyle = ToolStripGripStyle.Hidden;
        this.m_openButton.Location = new System.Drawing.Point(118, 32);
        this.m_openButton.Name = "m_openButton";
        this.m_openButton.Padding = new Padding(1, 0, 8, 0);
        this.m_openButton.RightToLeft = RightToLeft.No;
        this.m_openButton.Size = new System.Drawing.Size(40, 25);
        this.m_openButton.TabIndex = 2;
        this.m_openButton.Text = "Load a Training";
        // 
        // trainingPanel
        // 
        this.m_trainingPanel.Location = new System.Drawing.Point(0, 0);
        this.m_trainingPanel.Name = "m_trainingPanel";
        this.m_trainingPanel.Size = new System.Drawing.Size(200, 100);
        this.m_trainingPanel.TabIndex = 0;
        // 
        // miniToolStrip
        // 
        this.miniToolStrip.AccessibleName = "New item selection";
        this.miniToolStrip.AccessibleRole = AccessibleRole.ButtonDropDown;
        this.miniToolStrip.AutoSize = false;
        this.miniToolStrip.BackColor = System.Drawing.SystemColors.Control;
        this.miniToolStrip.CanOverflow = false;
        this.miniToolStrip.Dock = DockStyle.None;
        this.miniToolStrip.GripStyle = ToolStripGripStyle.Hidden;
        this.miniToolStrip.Location = new System.Drawing.Point(20, 22);
        this.miniToolStrip.Name = "miniToolStrip";
        this.miniToolStrip.Padding = new Padding(20, 0, 1, 0);
        this.miniToolStrip.Size = new System.Drawing.Size(53, 21);
        this.miniToolStrip.TabIndex = 2;
        // 
        // StartTableLayyout
        // 
        this.StartTableLayyout.AutoSizeMode = AutoSizeMode.GrowAndShrink;
        this.StartTableLayyout.ColumnCount = 4;
        this.StartTableLayyout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 20F));
        this.StartTableLayyout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 60F));
        this.StartTableLayyout.ColumnStyles.Add(new ColumnStyle());
        this.StartTableLayyout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 20F));
        this.StartTableLayyout.Controls.Add(this.m_openButton, 2, 0);
        this.StartTableLayyout.Dock = DockStyle.Fill;
        this.StartTableLayyout.Location = new System.Drawing.Point(0, 0);
        this.StartTableLayyout.Name = "StartTableLayyout";
        this.StartTableLayyout.RowCount = 1;
        this.StartTableLayyout.RowStyles.Add(new RowStyle(SizeType.Absolute, 28F));
        this.StartTableLayyout.Size = new System.Drawing.Size(189, 89);
        this.StartTableLayyout.TabIndex = 3;
        // 
        // MLControl
        // 
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = AutoScaleMode.Font;
        this.AutoSize = true;
        this.AutoSizeMode = AutoSizeMode.GrowAndShrink;
        this.Controls.Add(this.StartTableLayyout);
        this.Controls.Add(this.mainPanel);
        this.Name = "MLControl";
        this.Size = new System.Drawing.Size(189, 89);
        this.mainPanel.ResumeLayout(false);
        this.mainPanel.PerformLayout();
        this.buttonLabelPanel.ResumeLayout(false);
        this.StartTableLayyout.ResumeLayout(false);
        this.StartTableLayyout.PerformLayout();
        this.ResumeLayout(false);
        this.PerformLayout();
    }
    #endregion
}
