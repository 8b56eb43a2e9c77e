using System;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;
using System.Collections.Generic;
using System.Timers;
using analysisoperations.classifier;
using analysisoperations.classifier.jobs;
using analysisoperations.classifier.model;
using calnera.analysis.classifier;
using static calnera.Browser;
using calnera.browser.cudamanagement;
using calnera.browser.jobs;
using calnera.browser.MachineLearningPalette.model;
using calnera.browser.MachineLearningPalette.viewmodels;
using calnera.ImageAbstraction;
using calnera.ImageAbstraction.ImageExportTypes;
using calnera.browser.MachineLearningPalette.Properties;
using calnera.units;
using Vision.Wpf.Controls;
using Rectangle = System.Drawing.Rectangle;
using BrowserControls;

namespace calnera.browser.MachineLearningPalette.usercontrols
{
    using Resources = calnera.browser.MachineLearningPalette.Properties.Resources;
    public partial class MLFeatureSelectionDialog
    {
        #region Windows Form Designer generated code

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose( bool disposing )
        {
            if( disposing && ( components != null ) )
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MLFeatureSelectionDialog));
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            BrowserControls.SegmentedControl.Segment segment1 = new BrowserControls.SegmentedControl.Segment();
            BrowserControls.SegmentedControl.Segment segment2 = new BrowserControls.SegmentedControl.Segment();
            this.contentPanel = new System.Windows.Forms.Panel();
            this.defaultImage = new System.Windows.Forms.Label();
            this.tableLayoutPanel6 = new System.Windows.Forms.TableLayoutPanel();
            this.legendLabelSelected = new System.Windows.Forms.Label();
            this.legend_selected_PictureBox = new System.Windows.Forms.PictureBox();
            this.legend_unselected_PictureBox = new System.Windows.Forms.PictureBox();
            this.legendLabelUnselected = new System.Windows.Forms.Label();
            this.buttonPanel = new BrowserControls.DialogButtonPanel();
            this.m_cancelButton = new System.Windows.Forms.Button();
            this.m_upgradeButton = new System.Windows.Forms.Button();
            this.dataGridView1 = new System.Windows.Forms.DataGridView();
            this.Column1 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Column2 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Column3 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Column4 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Column5 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Column6 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Column7 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Column8 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.m_layoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.templateLabel = new System.Windows.Forms.Label();
            this.featureDimensionLabel = new System.Windows.Forms.Label();
            this.m_dataResolutionLabelPanel = new System.Windows.Forms.TableLayoutPanel();
            this.dataResolutionLabel = new System.Windows.Forms.Label();
            this.imageButton2 = new BrowserControls.ImageButton();
            this.m_featureLabelPanel = new System.Windows.Forms.TableLayoutPanel();
            this.featureMatrixLabel = new System.Windows.Forms.Label();
            this.imageButton1 = new BrowserControls.ImageButton();
            this.m_FeatureTemplatePanel = new System.Windows.Forms.TableLayoutPanel();
            this.featureSetSelectionComboBox = new BrowserControls.SafeComboBox();
            this.m_autoFeatureOptionButton = new System.Windows.Forms.Button();
            this.m_2D3DButtonPanel = new System.Windows.Forms.TableLayoutPanel();
            this.threeDTwoDButton = new BrowserControls.SegmentedControl.SegmentedControl();
            this.onlyTwoDActiveLabel = new System.Windows.Forms.Label();
            this.dataResolutionComboBox = new BrowserControls.SafeComboBox();
            this.helpTextLabel = new System.Windows.Forms.Label();
            this.m_pictureLabelPanel = new System.Windows.Forms.TableLayoutPanel();
            this.previewWarning = new BrowserControls.ImageButton();
            this.PreviewImageLabel = new System.Windows.Forms.Label();
            this.PreviewPicture = new System.Windows.Forms.PictureBox();
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.contentPanel.SuspendLayout();
            this.tableLayoutPanel6.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.legend_selected_PictureBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.legend_unselected_PictureBox)).BeginInit();
            this.buttonPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).BeginInit();
            this.m_layoutPanel.SuspendLayout();
            this.m_dataResolutionLabelPanel.SuspendLayout();
            this.m_featureLabelPanel.SuspendLayout();
            this.m_FeatureTemplatePanel.SuspendLayout();
            this.m_2D3DButtonPanel.SuspendLayout();
            this.m_pictureLabelPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.PreviewPicture)).BeginInit();
            this.SuspendLayout();
            // 
            // contentPanel
            // 
            this.contentPanel.AutoSize = true;
            this.contentPanel.BackColor = System.Drawing.SystemColors.Control;
            this.contentPanel.Controls.Add(this.tableLayoutPanel6);
            this.contentPanel.Controls.Add(this.dataGridView1);
            this.contentPanel.Controls.Add(this.m_layoutPanel);
            this.contentPanel.Controls.Add(this.defaultImage);
            this.contentPanel.Controls.Add(this.m_pictureLabelPanel);
            this.contentPanel.Controls.Add(this.PreviewPicture);
            this.contentPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.contentPanel.Location = new System.Drawing.Point( 0, 0);
            this.contentPanel.Name = "contentPanel";
            this.contentPanel.Padding = new System.Windows.Forms.Padding(5, 20, 5, 20);
            this.contentPanel.Size = new System.Drawing.Size(1047, 409);
            this.contentPanel.TabIndex = 4;
            // 
            // defaultImage
            // 
            this.defaultImage.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.defaultImage.ForeColor = System.Drawing.SystemColors.GrayText;
            this.defaultImage.Location = new System.Drawing.Point(730, 41);
            this.defaultImage.Name = "defaultImage";
            this.defaultImage.Size = new System.Drawing.Size(300, 300);
            this.defaultImage.TabIndex = 3;
            this.defaultImage.Text = "Loading feature preview...";
            this.defaultImage.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.defaultImage.Paint += new System.Windows.Forms.PaintEventHandler(this.DefaultImage_Paint);
            // 
            // tableLayoutPanel6
            // 
            this.tableLayoutPanel6.BackColor = System.Drawing.Color.Transparent;
            this.tableLayoutPanel6.ColumnCount = 4;
            this.tableLayoutPanel6.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 27F));
            this.tableLayoutPanel6.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 111F));
            this.tableLayoutPanel6.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 27F));
            this.tableLayoutPanel6.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 455F));
            this.tableLayoutPanel6.Controls.Add(this.legendLabelSelected, 3, 0);
            this.tableLayoutPanel6.Controls.Add(this.legend_selected_PictureBox, 2, 0);
            this.tableLayoutPanel6.Controls.Add(this.legend_unselected_PictureBox, 0, 0);
            this.tableLayoutPanel6.Controls.Add(this.legendLabelUnselected, 1, 0);
            this.tableLayoutPanel6.Location = new System.Drawing.Point(241, 345);
            this.tableLayoutPanel6.Name = "tableLayoutPanel6";
            this.tableLayoutPanel6.RowCount = 1;
            this.tableLayoutPanel6.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 25F));
            this.tableLayoutPanel6.Size = new System.Drawing.Size(265, 18);
            this.tableLayoutPanel6.TabIndex = 5;
            // 
            // legendLabelSelected
            // 
            this.legendLabelSelected.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.legendLabelSelected.AutoSize = true;
            this.legendLabelSelected.ForeColor = System.Drawing.SystemColors.GrayText;
            this.legendLabelSelected.Location = new System.Drawing.Point(165, 0);
            this.legendLabelSelected.Margin = new System.Windows.Forms.Padding(0, 0, 3, 5);
            this.legendLabelSelected.Name = "legendLabelSelected";
            this.legendLabelSelected.Size = new System.Drawing.Size(452, 20);
            this.legendLabelSelected.TabIndex = 1;
            this.legendLabelSelected.Text = "used in training";
            this.legendLabelSelected.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // legend_selected_PictureBox
            // 
            this.legend_selected_PictureBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.legend_selected_PictureBox.BackgroundImage = global::calnera.browser.MachineLearningPalette.Properties.Resources.selected;
            this.legend_selected_PictureBox.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.legend_selected_PictureBox.Location = new System.Drawing.Point(138, 0);
            this.legend_selected_PictureBox.Margin = new System.Windows.Forms.Padding(0);
            this.legend_selected_PictureBox.Name = "legend_selected_PictureBox";
            this.legend_selected_PictureBox.Size = new System.Drawing.Size(27, 25);
            this.legend_selected_PictureBox.TabIndex = 3;
            this.legend_selected_PictureBox.TabStop = false;
            // 
            // legend_unselected_PictureBox
            // 
            this.legend_unselected_PictureBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.legend_unselected_PictureBox.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("legend_unselected_PictureBox.BackgroundImage")));
            this.legend_unselected_PictureBox.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.legend_unselected_PictureBox.Location = new System.Drawing.Point(0, 0);
            this.legend_unselected_PictureBox.Margin = new System.Windows.Forms.Padding(0);
            this.legend_unselected_PictureBox.Name = "legend_unselected_PictureBox";
            this.legend_unselected_PictureBox.Size = new System.Drawing.Size(27, 25);
            this.legend_unselected_PictureBox.TabIndex = 2;
            this.legend_unselected_PictureBox.TabStop = false;
            // 
            // legendLabelUnselected
            // 
            this.legendLabelUnselected.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.legendLabelUnselected.AutoSize = true;
            this.legendLabelUnselected.ForeColor = System.Drawing.SystemColors.GrayText;
            this.legendLabelUnselected.Location = new System.Drawing.Point(27, 0);
            this.legendLabelUnselected.Margin = new System.Windows.Forms.Padding(0, 0, 3, 5);
            this.legendLabelUnselected.Name = "legendLabelUnselected";
            this.legendLabelUnselected.Size = new System.Drawing.Size(108, 20);
            this.legendLabelUnselected.TabIndex = 0;
            this.legendLabelUnselected.Text = "not used in training";
            this.legendLabelUnselected.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // buttonPanel
            // 
            this.buttonPanel.BorderStyle = BrowserControls.DialogButtonPanel.DialogButtonPanelBorderStyle.Top;
            this.buttonPanel.Controls.Add(this.m_cancelButton);
            this.buttonPanel.Controls.Add(this.m_upgradeButton);
            this.buttonPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.buttonPanel.Location = new System.Drawing.Point( 0, 366);
            this.buttonPanel.Margin = new System.Windows.Forms.Padding(0);
            this.buttonPanel.Name = "buttonPanel";
            this.buttonPanel.Padding = new System.Windows.Forms.Padding(10, 10, 20, 10);
            this.buttonPanel.Size = new System.Drawing.Size(1050, 43);
            this.buttonPanel.TabIndex = 1;
            // 
            // m_cancelButton
            // 
            this.m_cancelButton.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.m_cancelButton.AutoSize = true;
            this.m_cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.m_cancelButton.Location = new System.Drawing.Point(955, 10);
            this.m_cancelButton.Margin = new System.Windows.Forms.Padding(8, 0, 0, 0);
            this.m_cancelButton.Name = "m_cancelButton";
            this.m_cancelButton.Size = new System.Drawing.Size(75, 23);
            this.m_cancelButton.TabIndex = 1;
            this.m_cancelButton.Text = "Cancel";
            // 
            // m_upgradeButton
            // 
            this.m_upgradeButton.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.m_upgradeButton.AutoSize = true;
            this.m_upgradeButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.m_upgradeButton.Location = new System.Drawing.Point(872, 10);
            this.m_upgradeButton.Margin = new System.Windows.Forms.Padding(8, 0, 0, 0);
            this.m_upgradeButton.Name = "m_upgradeButton";
            this.m_upgradeButton.Size = new System.Drawing.Size(75, 23);
            this.m_upgradeButton.TabIndex = 0;
            this.m_upgradeButton.Text = "OK";
            // 
            // dataGridView1
            // 
            this.dataGridView1.AllowUserToAddRows = false;
            this.dataGridView1.AllowUserToDeleteRows = false;
            this.dataGridView1.AllowUserToResizeColumns = false;
            this.dataGridView1.AllowUserToResizeRows = false;
            this.dataGridView1.AutoSizeRowsMode = System.Windows.Forms.DataGridViewAutoSizeRowsMode.AllCells;
            this.dataGridView1.BackgroundColor = System.Drawing.SystemColors.ScrollBar;
            this.dataGridView1.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.dataGridView1.CellBorderStyle = System.Windows.Forms.DataGridViewCellBorderStyle.Raised;
            this.dataGridView1.ClipboardCopyMode = System.Windows.Forms.DataGridViewClipboardCopyMode.Disable;
            dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle1.BackColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle1.Font = new System.Drawing.Font("Segoe UI", 9F);
            dataGridViewCellStyle1.ForeColor = System.Drawing.SystemColors.ControlText;
            dataGridViewCellStyle1.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle1.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle1.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.dataGridView1.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle1;
            this.dataGridView1.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridView1.ColumnHeadersVisible = false;
            this.dataGridView1.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.Column1,
            this.Column2,
            this.Column3,
            this.Column4,
            this.Column5,
            this.Column6,
            this.Column7,
            this.Column8});
            this.dataGridView1.EditMode = System.Windows.Forms.DataGridViewEditMode.EditProgrammatically;
            this.dataGridView1.Enabled = false;
            this.dataGridView1.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.dataGridView1.Location = new System.Drawing.Point(16, 150);
            this.dataGridView1.MultiSelect = false;
            this.dataGridView1.Name = "dataGridView1";
            this.dataGridView1.RowHeadersVisible = false;
            this.dataGridView1.RowHeadersWidth = 30;
            this.dataGridView1.RowTemplate.Height = 30;
            this.dataGridView1.RowTemplate.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.dataGridView1.ScrollBars = System.Windows.Forms.ScrollBars.None;
            this.dataGridView1.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.CellSelect;
            this.dataGridView1.ShowEditingIcon = false;
            this.dataGridView1.Size = new System.Drawing.Size(688, 190);
            this.dataGridView1.TabIndex = 0;
            this.dataGridView1.CellClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.handleCellValueChanged);
            this.dataGridView1.CellFormatting += new System.Windows.Forms.DataGridViewCellFormattingEventHandler(this.dataGridView1_CellFormatting);
            this.dataGridView1.CellMouseEnter += new System.Windows.Forms.DataGridViewCellEventHandler(this.handleFeatureViewMouseEnter);
            this.dataGridView1.CellMouseLeave += new System.Windows.Forms.DataGridViewCellEventHandler(this.handleFeatureViewMouseLeave);
            this.dataGridView1.CellPainting += new System.Windows.Forms.DataGridViewCellPaintingEventHandler(this.dataGridView_CellPainting);
            // 
            // Column1
            // 
            this.Column1.HeaderText = "Column1";
            this.Column1.Name = "Column1";
            this.Column1.ReadOnly = true;
            this.Column1.Width = 128;
            // 
            // Column2
            // 
            this.Column2.HeaderText = "Column2";
            this.Column2.Name = "Column2";
            this.Column2.ReadOnly = true;
            this.Column2.Width = 128;
            // 
            // Column3
            // 
            this.Column3.HeaderText = "Column3";
            this.Column3.Name = "Column3";
            this.Column3.ReadOnly = true;
            this.Column3.Width = 128;
            // 
            // Column4
            // 
            this.Column4.HeaderText = "Column4";
            this.Column4.Name = "Column4";
            this.Column4.ReadOnly = true;
            this.Column4.Width = 128;
            // 
            // Column5
            // 
            this.Column5.HeaderText = "Column5";
            this.Column5.Name = "Column5";
            this.Column5.ReadOnly = true;
            this.Column5.Width = 128;
            // 
            // Column6
            // 
            this.Column6.HeaderText = "Column6";
            this.Column6.Name = "Column6";
            this.Column6.ReadOnly = true;
            this.Column6.Width = 128;
            // 
            // Column7
            // 
            this.Column7.HeaderText = "Column7";
            this.Column7.Name = "Column7";
            this.Column7.ReadOnly = true;
            this.Column7.Width = 128;
            // 
            // Column8
            // 
            this.Column8.HeaderText = "Column8";
            this.Column8.Name = "Column8";
            this.Column8.ReadOnly = true;
            this.Column8.Width = 128;
            // 
            // m_layoutPanel
            // 
            this.m_layoutPanel.ColumnCount = 2;
            this.m_layoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 145F));
            this.m_layoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 543F));
            this.m_layoutPanel.Controls.Add(this.tableLayoutPanel1, 0, 4);
            this.m_layoutPanel.Controls.Add(this.templateLabel, 0, 0);
            this.m_layoutPanel.Controls.Add(this.featureDimensionLabel, 0, 1);
            this.m_layoutPanel.Controls.Add(this.m_dataResolutionLabelPanel, 0, 2);
            this.m_layoutPanel.Controls.Add(this.m_featureLabelPanel, 0, 3);
            this.m_layoutPanel.Controls.Add(this.m_FeatureTemplatePanel, 1, 0);
            this.m_layoutPanel.Controls.Add(this.m_2D3DButtonPanel, 1, 1);
            this.m_layoutPanel.Controls.Add(this.dataResolutionComboBox, 1, 2);
            this.m_layoutPanel.Controls.Add(this.helpTextLabel, 1, 0);
            this.m_layoutPanel.Location = new System.Drawing.Point(16, 8);
            this.m_layoutPanel.Name = "m_layoutPanel";
            this.m_layoutPanel.RowCount = 5;
            this.m_layoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 27F));
            this.m_layoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.m_layoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 27F));
            this.m_layoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 27F));
            this.m_layoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.m_layoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.m_layoutPanel.Size = new System.Drawing.Size(688, 136);
            this.m_layoutPanel.TabIndex = 0;
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 139F));
            this.tableLayoutPanel1.Location = new System.Drawing.Point(148, 114);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.Size = new System.Drawing.Size(139, 14);
            this.tableLayoutPanel1.TabIndex = 0;
            // 
            // templateLabel
            // 
            this.templateLabel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.templateLabel.Location = new System.Drawing.Point(3, 0);
            this.templateLabel.Name = "templateLabel";
            this.templateLabel.Size = new System.Drawing.Size(139, 27);
            this.templateLabel.TabIndex = 2;
            this.templateLabel.Text = "Feature set:";
            this.templateLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // featureDimensionLabel
            // 
            this.featureDimensionLabel.AutoSize = true;
            this.featureDimensionLabel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.featureDimensionLabel.Location = new System.Drawing.Point(3, 57);
            this.featureDimensionLabel.Name = "featureDimensionLabel";
            this.featureDimensionLabel.Size = new System.Drawing.Size(139, 27);
            this.featureDimensionLabel.TabIndex = 2;
            this.featureDimensionLabel.Text = "Feature Dimension:";
            this.featureDimensionLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // m_dataResolutionLabelPanel
            // 
            this.m_dataResolutionLabelPanel.AutoSize = true;
            this.m_dataResolutionLabelPanel.BackColor = System.Drawing.SystemColors.Control;
            this.m_dataResolutionLabelPanel.ColumnCount = 2;
            this.m_dataResolutionLabelPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.m_dataResolutionLabelPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.m_dataResolutionLabelPanel.Controls.Add(this.dataResolutionLabel, 0, 0);
            this.m_dataResolutionLabelPanel.Controls.Add(this.imageButton2, 1, 0);
            this.m_dataResolutionLabelPanel.Location = new System.Drawing.Point(0, 84);
            this.m_dataResolutionLabelPanel.Margin = new System.Windows.Forms.Padding(0);
            this.m_dataResolutionLabelPanel.Name = "m_dataResolutionLabelPanel";
            this.m_dataResolutionLabelPanel.RowCount = 1;
            this.m_dataResolutionLabelPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_dataResolutionLabelPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 21F));
            this.m_dataResolutionLabelPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 21F));
            this.m_dataResolutionLabelPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 21F));
            this.m_dataResolutionLabelPanel.Size = new System.Drawing.Size(67, 21);
            this.m_dataResolutionLabelPanel.TabIndex = 3;
            // 
            // dataResolutionLabel
            // 
            this.dataResolutionLabel.AutoSize = true;
            this.dataResolutionLabel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dataResolutionLabel.Location = new System.Drawing.Point(3, 0);
            this.dataResolutionLabel.Name = "dataResolutionLabel";
            this.dataResolutionLabel.Size = new System.Drawing.Size(45, 21);
            this.dataResolutionLabel.TabIndex = 2;
            this.dataResolutionLabel.Text = "Scaling:";
            this.dataResolutionLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // imageButton2
            // 
            this.imageButton2.BackgroundImage = Resources.Help;
            this.imageButton2.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.imageButton2.Location = new System.Drawing.Point(51, 0);
            this.imageButton2.Margin = new System.Windows.Forms.Padding(0);
            this.imageButton2.Name = "imageButton2";
            this.imageButton2.OwnsImages = false;
            this.imageButton2.Size = new System.Drawing.Size(16, 21);
            this.imageButton2.TabIndex = 7;
            this.imageButton2.Text = "imageButton2";
            this.toolTip.SetToolTip(this.imageButton2, "Use the same scaling in the analysis Input ROI for correct results.");
            // 
            // m_featureLabelPanel
            // 
            this.m_featureLabelPanel.AutoSize = true;
            this.m_featureLabelPanel.BackColor = System.Drawing.SystemColors.Control;
            this.m_featureLabelPanel.ColumnCount = 2;
            this.m_featureLabelPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.m_featureLabelPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.m_featureLabelPanel.Controls.Add(this.featureMatrixLabel, 0, 0);
            this.m_featureLabelPanel.Controls.Add(this.imageButton1, 1, 0);
            this.m_featureLabelPanel.Location = new System.Drawing.Point(0, 111);
            this.m_featureLabelPanel.Margin = new System.Windows.Forms.Padding(0);
            this.m_featureLabelPanel.Name = "m_featureLabelPanel";
            this.m_featureLabelPanel.RowCount = 1;
            this.m_featureLabelPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_featureLabelPanel.Size = new System.Drawing.Size(98, 21);
            this.m_featureLabelPanel.TabIndex = 4;
            // 
            // featureMatrixLabel
            // 
            this.featureMatrixLabel.AutoSize = true;
            this.featureMatrixLabel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.featureMatrixLabel.Location = new System.Drawing.Point(3, 0);
            this.featureMatrixLabel.Name = "featureMatrixLabel";
            this.featureMatrixLabel.Size = new System.Drawing.Size(76, 21);
            this.featureMatrixLabel.TabIndex = 2;
            this.featureMatrixLabel.Text = "Feature matrix:";
            this.featureMatrixLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // imageButton1
            // 
            this.imageButton1.BackgroundImage = Resources.Help;
            this.imageButton1.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.imageButton1.Location = new System.Drawing.Point(82, 0);
            this.imageButton1.Margin = new System.Windows.Forms.Padding(0);
            this.imageButton1.Name = "imageButton1";
            this.imageButton1.OwnsImages = false;
            this.imageButton1.Size = new System.Drawing.Size(16, 21);
            this.imageButton1.TabIndex = 6;
            this.imageButton1.Text = "imageButton1";
            this.toolTip.SetToolTip(this.imageButton1, "Selecting more features can improve results but takes longer to compute.");
            // 
            // m_FeatureTemplatePanel
            // 
            this.m_FeatureTemplatePanel.AutoSize = true;
            this.m_FeatureTemplatePanel.BackColor = System.Drawing.SystemColors.Control;
            this.m_FeatureTemplatePanel.ColumnCount = 2;
            this.m_FeatureTemplatePanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.m_FeatureTemplatePanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.m_FeatureTemplatePanel.Controls.Add(this.featureSetSelectionComboBox, 0, 0);
            this.m_FeatureTemplatePanel.Controls.Add(this.m_autoFeatureOptionButton, 1, 0);
            this.m_FeatureTemplatePanel.Location = new System.Drawing.Point(145, 0);
            this.m_FeatureTemplatePanel.Margin = new System.Windows.Forms.Padding(0);
            this.m_FeatureTemplatePanel.Name = "m_FeatureTemplatePanel";
            this.m_FeatureTemplatePanel.RowCount = 1;
            this.m_FeatureTemplatePanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_FeatureTemplatePanel.Size = new System.Drawing.Size(325, 27);
            this.m_FeatureTemplatePanel.TabIndex = 5;
            // 
            // featureSetSelectionComboBox
            // 
            this.featureSetSelectionComboBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left)));
            this.featureSetSelectionComboBox.BackColor = System.Drawing.SystemColors.Control;
            this.featureSetSelectionComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.featureSetSelectionComboBox.FormattingEnabled = true;
            this.featureSetSelectionComboBox.Location = new System.Drawing.Point(3, 3);
            this.featureSetSelectionComboBox.Name = "featureSetSelectionComboBox";
            this.featureSetSelectionComboBox.Size = new System.Drawing.Size(239, 21);
            this.featureSetSelectionComboBox.TabIndex = 3;
            this.featureSetSelectionComboBox.SelectedIndexChanged += new System.EventHandler(this.FeatureSetSelectionComboBox_SelectedValueChanged);
            // 
            // m_autoFeatureOptionButton
            // 
            this.m_autoFeatureOptionButton.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left)));
            this.m_autoFeatureOptionButton.Location = new System.Drawing.Point(248, 2);
            this.m_autoFeatureOptionButton.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.m_autoFeatureOptionButton.Name = "m_autoFeatureOptionButton";
            this.m_autoFeatureOptionButton.Size = new System.Drawing.Size(74, 23);
            this.m_autoFeatureOptionButton.TabIndex = 0;
            this.m_autoFeatureOptionButton.Text = "Configure...";
            this.m_autoFeatureOptionButton.Click += new System.EventHandler(this.m_autoFeatureOptionButton_Click);
            // 
            // m_2D3DButtonPanel
            // 
            this.m_2D3DButtonPanel.AutoSize = true;
            this.m_2D3DButtonPanel.BackColor = System.Drawing.SystemColors.Control;
            this.m_2D3DButtonPanel.ColumnCount = 2;
            this.m_2D3DButtonPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.m_2D3DButtonPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.m_2D3DButtonPanel.Controls.Add(this.threeDTwoDButton, 0, 0);
            this.m_2D3DButtonPanel.Controls.Add(this.onlyTwoDActiveLabel, 1, 0);
            this.m_2D3DButtonPanel.Location = new System.Drawing.Point(145, 57);
            this.m_2D3DButtonPanel.Margin = new System.Windows.Forms.Padding(0);
            this.m_2D3DButtonPanel.Name = "m_2D3DButtonPanel";
            this.m_2D3DButtonPanel.RowCount = 1;
            this.m_2D3DButtonPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_2D3DButtonPanel.Size = new System.Drawing.Size(271, 27);
            this.m_2D3DButtonPanel.TabIndex = 5;
            // 
            // threeDTwoDButton
            // 
            this.threeDTwoDButton.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left)));
            this.threeDTwoDButton.ImageMargins = new System.Windows.Forms.Padding(0, 4, 0, 4);
            this.threeDTwoDButton.Location = new System.Drawing.Point(3, 3);
            this.threeDTwoDButton.Name = "threeDTwoDButton";
            segment1.Label = "2D";
            segment1.Width = 60;
            segment2.Label = "3D";
            segment2.Width = 60;
            this.threeDTwoDButton.Segments.Add(segment1);
            this.threeDTwoDButton.Segments.Add(segment2);
            this.threeDTwoDButton.SelectedIndex = 0;
            this.threeDTwoDButton.Size = new System.Drawing.Size(120, 24);
            this.threeDTwoDButton.TabIndex = 5;
            this.threeDTwoDButton.Text = "segmentedControl1";
            this.threeDTwoDButton.Visible = false;
            this.threeDTwoDButton.SelectionChanged += new BrowserControls.SegmentedControl.SelectionChangedEventHandler(this.ThreeDTwoDButton_SelectionChanged);
            // 
            // onlyTwoDActiveLabel
            // 
            this.onlyTwoDActiveLabel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.onlyTwoDActiveLabel.Enabled = false;
            this.onlyTwoDActiveLabel.Location = new System.Drawing.Point(129, 0);
            this.onlyTwoDActiveLabel.Name = "onlyTwoDActiveLabel";
            this.onlyTwoDActiveLabel.Size = new System.Drawing.Size(139, 30);
            this.onlyTwoDActiveLabel.TabIndex = 2;
            this.onlyTwoDActiveLabel.Text = "2D features";
            this.onlyTwoDActiveLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // dataResolutionComboBox
            // 
            this.dataResolutionComboBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left)));
            this.dataResolutionComboBox.BackColor = System.Drawing.SystemColors.Control;
            this.dataResolutionComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.dataResolutionComboBox.FormattingEnabled = true;
            this.dataResolutionComboBox.Location = new System.Drawing.Point(148, 87);
            this.dataResolutionComboBox.Name = "dataResolutionComboBox";
            this.dataResolutionComboBox.Size = new System.Drawing.Size(120, 21);
            this.dataResolutionComboBox.TabIndex = 4;
            this.dataResolutionComboBox.SelectedIndexChanged += new System.EventHandler(this.DataResolutionComboBox_SelectedIndexChanged);
            // 
            // helpTextLabel
            // 
            this.helpTextLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.helpTextLabel.AutoSize = true;
            this.m_layoutPanel.SetColumnSpan(this.helpTextLabel, 2);
            this.helpTextLabel.ForeColor = System.Drawing.SystemColors.GrayText;
            this.helpTextLabel.Location = new System.Drawing.Point(3, 27);
            this.helpTextLabel.Name = "helpTextLabel";
            this.helpTextLabel.Padding = new System.Windows.Forms.Padding(145, 0, 0, 0);
            this.helpTextLabel.Size = new System.Drawing.Size(682, 30);
            this.helpTextLabel.TabIndex = 6;
            this.helpTextLabel.Text = "With an untrained training the table shows all features. After the first training" +
    " is shows only the relevant features.";
            this.helpTextLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // m_pictureLabelPanel
            // 
            this.m_pictureLabelPanel.ColumnCount = 3;
            this.m_pictureLabelPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 0F));
            this.m_pictureLabelPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.m_pictureLabelPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.m_pictureLabelPanel.Controls.Add(this.previewWarning, 0, 0);
            this.m_pictureLabelPanel.Controls.Add(this.PreviewImageLabel, 1, 0);
            this.m_pictureLabelPanel.Location = new System.Drawing.Point(730, 18);
            this.m_pictureLabelPanel.Name = "m_pictureLabelPanel";
            this.m_pictureLabelPanel.RowCount = 1;
            this.m_pictureLabelPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 21F));
            this.m_pictureLabelPanel.Size = new System.Drawing.Size(294, 21);
            this.m_pictureLabelPanel.TabIndex = 4;
            // 
            // previewWarning
            // 
            this.previewWarning.BackgroundImage = global::TeltaTec.Resources.Images16.Warning;
            this.previewWarning.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.previewWarning.Location = new System.Drawing.Point(0, 0);
            this.previewWarning.Margin = new System.Windows.Forms.Padding(0);
            this.previewWarning.Name = "previewWarning";
            this.previewWarning.OwnsImages = false;
            this.previewWarning.Size = new System.Drawing.Size(20, 20);
            this.previewWarning.TabIndex = 7;
            this.toolTip.SetToolTip(this.previewWarning, "The preview is inaccurate due to the zoom. Change to 100% zoom for optimal result" +
        "s.");
            this.previewWarning.Visible = false;
            // 
            // PreviewImageLabel
            // 
            this.PreviewImageLabel.BackColor = System.Drawing.Color.Transparent;
            this.PreviewImageLabel.ForeColor = System.Drawing.SystemColors.ActiveCaptionText;
            this.PreviewImageLabel.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.PreviewImageLabel.Location = new System.Drawing.Point(0, 0);
            this.PreviewImageLabel.Margin = new System.Windows.Forms.Padding(0);
            this.PreviewImageLabel.Name = "PreviewImageLabel";
            this.PreviewImageLabel.Size = new System.Drawing.Size(248, 20);
            this.PreviewImageLabel.TabIndex = 2;
            this.PreviewImageLabel.Text = "Preview:";
            this.PreviewImageLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // PreviewPicture
            // 
            this.PreviewPicture.Location = new System.Drawing.Point(730, 41);
            this.PreviewPicture.Name = "PreviewPicture";
            this.PreviewPicture.Size = new System.Drawing.Size(300, 300);
            this.PreviewPicture.TabIndex = 1;
            this.PreviewPicture.TabStop = false;
            // 
            // MLFeatureSelectionDialog
            // 
            this.AcceptButton = this.m_upgradeButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.BackColor = System.Drawing.SystemColors.ScrollBar;
            this.ClientSize = new System.Drawing.Size(1047, 409);
            this.Controls.Add(this.contentPanel);
            this.Controls.Add(this.buttonPanel);
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "MLFeatureSelectionDialog";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Feature";
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.MLFeatureSelectionDialog_KeyDown);
            this.contentPanel.ResumeLayout(false);
            this.contentPanel.PerformLayout();
            this.tableLayoutPanel6.ResumeLayout(false);
            this.tableLayoutPanel6.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.legend_selected_PictureBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.legend_unselected_PictureBox)).EndInit();
            this.buttonPanel.ResumeLayout(false);
            this.buttonPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).EndInit();
            this.m_layoutPanel.ResumeLayout(false);
            this.m_layoutPanel.PerformLayout();
            this.m_dataResolutionLabelPanel.ResumeLayout(false);
            this.m_dataResolutionLabelPanel.PerformLayout();
            this.m_featureLabelPanel.ResumeLayout(false);
            this.m_featureLabelPanel.PerformLayout();
            this.m_FeatureTemplatePanel.ResumeLayout(false);
            this.m_2D3DButtonPanel.ResumeLayout(false);
            this.m_pictureLabelPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.PreviewPicture)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.TableLayoutPanel m_layoutPanel;
        private System.Windows.Forms.TableLayoutPanel m_pictureLabelPanel;
        private System.Windows.Forms.TableLayoutPanel m_featureLabelPanel;
        private System.Windows.Forms.TableLayoutPanel m_dataResolutionLabelPanel;
        private System.Windows.Forms.TableLayoutPanel m_2D3DButtonPanel;
        private System.Windows.Forms.TableLayoutPanel m_FeatureTemplatePanel;
        private System.Windows.Forms.Button m_cancelButton;
        private System.Windows.Forms.Button m_upgradeButton;
        private System.Windows.Forms.Button m_autoFeatureOptionButton;
        private System.Windows.Forms.Panel contentPanel;
        private System.Windows.Forms.PictureBox PreviewPicture;
        private System.Windows.Forms.DataGridView dataGridView1;
        private System.Windows.Forms.Label PreviewImageLabel;
        private System.Windows.Forms.Label defaultImage;
        private System.Windows.Forms.Label templateLabel;
        private System.Windows.Forms.Label onlyTwoDActiveLabel;
        private System.Windows.Forms.Label dataResolutionLabel;
        private System.Windows.Forms.Label featureDimensionLabel;
        private System.Windows.Forms.Label featureMatrixLabel;
        private System.Windows.Forms.DataGridViewTextBoxColumn Column1;
        private System.Windows.Forms.DataGridViewTextBoxColumn Column2;
        private System.Windows.Forms.DataGridViewTextBoxColumn Column3;
        private System.Windows.Forms.DataGridViewTextBoxColumn Column4;
        private System.Windows.Forms.DataGridViewTextBoxColumn Column5;
        private System.Windows.Forms.DataGridViewTextBoxColumn Column6;
        private System.Windows.Forms.DataGridViewTextBoxColumn Column7;
        private System.Windows.Forms.DataGridViewTextBoxColumn Column8;
        private BrowserControls.DialogButtonPanel buttonPanel;
        private BrowserControls.SafeComboBox featureSetSelectionComboBox;
        private BrowserControls.SafeComboBox dataResolutionComboBox;
        private BrowserControls.SegmentedControl.SegmentedControl threeDTwoDButton;
        private BrowserControls.ImageButton imageButton1;
        private BrowserControls.ImageButton imageButton2;
        private BrowserControls.ImageButton previewWarning;
        private System.Windows.Forms.ToolTip toolTip;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.Label legendLabelUnselected;
        private System.Windows.Forms.Label legendLabelSelected;
        private System.Windows.Forms.PictureBox legend_unselected_PictureBox;
        private System.Windows.Forms.PictureBox legend_selected_PictureBox;
        private System.Windows.Forms.Label helpTextLabel;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel6;
    }
}
